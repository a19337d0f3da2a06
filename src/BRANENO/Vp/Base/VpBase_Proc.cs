/*
 * Turns each entry of the procedure list into a call on one painting stage. `EntryProc` walks the
 * list in order, reporting progress and checking cancellation before each step, and dispatches on
 * the procedure code. Each `Proc` method resolves its integer parameters through `GetRequest`,
 * builds its curves into the shared `TableProc` slots through `MakeTable`, and passes them with
 * `Common` to its stage. Steps depend on state left by earlier ones: `ProcAware` sets the
 * dilation, smoothing and focus curve reused by `ProcForm`, `ProcRegion` sets the mask checked by
 * `ProcPlane`, and `ProcLow` replaces the shared palette. Two test views repaint the canvas from
 * its focus or code channel.
 */
namespace BRANENO.Vp.Base
{
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.ProgBase;

using BRANENO.Vp.Proc;
using BRANENO.Lib.Table;

using BRANENO.Lib.Color;
using BRANENO.Vp.Material;
using BRANENO.Vp.Form;
using BRANENO.Vp.Region;
using BRANENO.Vp.Plane;
using BRANENO.Vp.Line;
using BRANENO.Vp.Blot;
using BRANENO.Vp.Blur;
using BRANENO.Vp.Stroke;
using BRANENO.Vp.Detail;
using BRANENO.Vp.Color;
using BRANENO.Lib.Abstract;

using BRANENO.Lib.Geometric;
using BRANENO.Lib.MathEx;
using BRANENO.Vp.Low;

public partial class VpBase
	{
	public void EntryProc()
		{
		try
		{
		int i;
		VpProcManager.VpProcSt pr = new VpProcManager.VpProcSt();

		// Steps run strictly in list order, because later stages read canvas channels, palette and
		// region state written by earlier ones.
		for (i=0;i<ProcManager.NumberOfProcedure;i++)
			{
			ProcManager.SetPoint(i);
			ProcManager.Get(pr);

			if (Progress != null)
				Progress.ProgressObj.Report(100 * (Progress.Count + i) / Progress.NumberOfCalls);

			// Throws before the step starts. The catch below turns this into `IsCancel`, so the
			// remaining steps and `Material.PostProcess` are skipped.
			Setting.CancelToken.ThrowIfCancellationRequested();

			switch (pr.ProcedureCode)
				{
				case VpProcManager.PROC_AWARE:	ProcAware(pr);				break;
				case VpProcManager.PROC_COLOR:	ProcColor(pr);				break;
				case VpProcManager.PROC_FORM:	ProcForm(pr);				break;
				case VpProcManager.PROC_GROUND:	ProcGround(pr);				break;
				case VpProcManager.PROC_LOW:	ProcLow(pr);				break;
				case VpProcManager.PROC_REGION:	ProcRegion(pr);				break;
				case VpProcManager.PROC_PLANE:	ProcPlane(pr);				break;
				case VpProcManager.PROC_LINE:	ProcLine(pr);				break;
				case VpProcManager.PROC_RENDER:	ProcRender(pr);				break;
				case VpProcManager.PROC_BLOT:	ProcBlot(pr);				break;
				case VpProcManager.PROC_FILTER:	ProcFilter(pr);			break;
				case VpProcManager.PROC_BRUSH:	ProcBrush(pr);				break;
				case VpProcManager.PROC_BRUSH_WIPE:	ProcBrushWipe(pr);			break;
				case VpProcManager.PROC_BRUSH_TRACE:	ProcBrushTrace(pr);			break;
				case VpProcManager.PROC_DETAIL:	ProcDetail(pr);			break;
				}
			}

		// The ground stage prepares in `ProcGround` and finishes here, after all other steps, only
		// when its function flags include `PostTrans`.
		if ((Material.Param.Function & VpMaterial.PostTrans) > 0)
			Material.PostProcess();
		}
		catch (System.OperationCanceledException)
			{
			IsCancel = true;
			}
		}
	
	
//--------------------

	
	public int GetRequest(VpProcManager.VpProcSt procParam,int index,double kMin=0.0,double kMax=0.0)
		{
		// Category 0 means the parameter ignores the user's request value.
		int category = procParam.CategoryInt[index];
		int request,value;

		// In override mode only the middle value is used. When `kMin` or `kMax` is non-zero, it is
		// scaled toward `value × kMin` as the request falls to 0, or toward `value × kMax` as it
		// rises to 100. For example, value 100 with kMax 2 at request 75 gives 100 + (200 − 100) ×
		// 25 / 50 = 150. With kMin 0 at request 25, it gives 50.
		if (NameOverride != null)
			{
			value = procParam.ParamInt[index,1];
			if (category != 0 && (kMin != 0 || kMax != 0))
				{
				request = Setting.Request[category];
				if (request != 50)
					{
					double v = value;
					if (request < 50) value = (int)(v + (v*kMin - v)*(50-request)/50);
					else              value = (int)(v + (v*kMax - v)*(request-50)/50);
					}
				}
			}
		else if (category != 0)
			{
			request = Setting.Request[category];
			// The three columns hold the values for requests 0, 50 and 100, with linear
			// interpolation between them and integer truncation. For example, 10, 20 and 60 at
			// request 75 give 20 + 40 × 25 / 50 = 40.
			if (request <= 50) value = procParam.ParamInt[index,0] + (procParam.ParamInt[index,1] - procParam.ParamInt[index,0]) * request / 50;
			else               value = procParam.ParamInt[index,1] + (procParam.ParamInt[index,2] - procParam.ParamInt[index,1]) * (request - 50) / 50;
			}
		else value = procParam.ParamInt[index,1];

		return value;
		}

	
	public void MakeTable(int index,VpProcManager.VpProcSt procParam)
		{
		int category = procParam.CategoryTable[index];
		int request;
		double k,p,c1,c2;

		// A negative position value in any of the three request columns marks the curve invalid.
		// In normal mode the table is then only initialised and no sigmoid is applied.
		if (procParam.ParamTable[index,0,1] < 0 ||
		    procParam.ParamTable[index,1,1] < 0 ||
		    procParam.ParamTable[index,2,1] < 0)
			TableProc[index].IsValid = false;
		else	TableProc[index].IsValid = true;

		// Override mode copies the precomputed middle curve as it stands and ignores both the
		// validity flag and the request.
		if (NameOverride != null)
			{
			for (int i=0;i<256;i++)
				TableProc[index].Tbl[i] = procParam.TableExpand[index,1,i];
			}
		else
			{
			TableProc[index].Init();

			if (TableProc[index].IsValid == true)
				{
				if (category != 0)
					{
					request = Setting.Request[category];
					if (request <= 50)
						{
						// The same three-point interpolation as `GetRequest`, done in double for
						// the four curve parameters.
						k  = procParam.ParamTable[index,0,0] + (procParam.ParamTable[index,1,0] - procParam.ParamTable[index,0,0]) * (double)request / 50;
						p  = procParam.ParamTable[index,0,1] + (procParam.ParamTable[index,1,1] - procParam.ParamTable[index,0,1]) * (double)request / 50;
						c1 = procParam.ParamTable[index,0,2] + (procParam.ParamTable[index,1,2] - procParam.ParamTable[index,0,2]) * (double)request / 50;
						c2 = procParam.ParamTable[index,0,3] + (procParam.ParamTable[index,1,3] - procParam.ParamTable[index,0,3]) * (double)request / 50;
						}
					else
						{
						k  = procParam.ParamTable[index,1,0] + (procParam.ParamTable[index,2,0] - procParam.ParamTable[index,1,0]) * (double)(request - 50) / 50;
						p  = procParam.ParamTable[index,1,1] + (procParam.ParamTable[index,2,1] - procParam.ParamTable[index,1,1]) * (double)(request - 50) / 50;
						c1 = procParam.ParamTable[index,1,2] + (procParam.ParamTable[index,2,2] - procParam.ParamTable[index,1,2]) * (double)(request - 50) / 50;
						c2 = procParam.ParamTable[index,1,3] + (procParam.ParamTable[index,2,3] - procParam.ParamTable[index,1,3]) * (double)(request - 50) / 50;
						}
					}
				else
					{
					k  = procParam.ParamTable[index,1,0];
					p  = procParam.ParamTable[index,1,1];
					c1 = procParam.ParamTable[index,1,2];
					c2 = procParam.ParamTable[index,1,3];
					}

				// The stored values are scaled integers. A k of 5000 becomes 5.0, and p, c1 and c2
				// of 50 become 0.5.
				k  *= 0.001;
				p  *= 0.01;
				c1 *= 0.01;
				c2 *= 0.01;

				// The sign of k selects the curve shape: a negative k builds a twin sigmoid with
				// the magnitude of k.
				if (k >= 0)
					TableProc[index].Sigmoid(k,p,c1,c2);
				else	TableProc[index].TwinSigmoid(-k,p,c1,c2);
				}
			}
		}


	/// <summary>
	/// Used only in override mode. It composes the curve with a second sigmoid, using the m
	/// parameters below request 50 and the p parameters above it, and blends by the distance from
	/// 50.
	/// </summary>
	public void CorrectOverrideRequestTable(int index,VpProcManager.VpProcSt procParam,
	                                        double m1,double m2,double m3,double m4,
	                                        double p1,double p2,double p3,double p4)
		{
		int category = procParam.CategoryTable[index];
		// Request 50 leaves the curve unchanged, and requests 0 or 100 apply the full composition.
		int request = Setting.Request[category];
		
		if (request != 50)
			{
			if (request < 50)
				{
				TableRequest.Sigmoid(m1,m2,m3,m4);	
				for (int i=0;i<256;i++)
					{
					int v1 = TableProc[index].Tbl[i];
					int v2 = TableRequest.Tbl[v1];
					// For example, v1 100 and v2 200 at request 25 give 100 + 100 × 25 / 50 = 150.
					TableProc[index].Tbl[i] = (byte)(v1 + (v2 - v1) * (50 - request) / 50);
					}
				}
			else
				{
				TableRequest.Sigmoid(p1,p2,p3,p4);	
				for (int i=0;i<256;i++)
					{
					int v1 = TableProc[index].Tbl[i];
					int v2 = TableRequest.Tbl[v1];
					TableProc[index].Tbl[i] = (byte)(v1 + (v2 - v1) * (request - 50) / 50);
					}
				}
			}
		}


	unsafe public void OR_TestViewFocus()
		{
		int x,y;

		// Pixels are blended toward white, the value 255.
		int PalW = 255;

		int rr,gg,bb;
		int t;

		fixed (byte* pCanvas0 = &Canvas.Bitmap[0])
		for (y=0;y<Canvas.SizeY;y++)
			{
			// Each row starts at the offset from `GetIndex`, and pixels then advance by `SizeP`
			// bytes.
			byte* pCanvas = pCanvas0 + Canvas.GetIndex(0,y,0);

			for (x=0;x<Canvas.SizeX;x++)
				{
				// Weight t runs from 1 to 256 from channel 9. At 256 the colour is kept; at 1 it
				// is almost white. For example, blue 55 with t 129 gives 255 + (55 − 255) × 129 /
				// 256 = 155 after truncation.
				t = *(pCanvas+9) + 1;

				bb = *(pCanvas+0);
				gg = *(pCanvas+1);
				rr = *(pCanvas+2);

				*(pCanvas+0) = (byte)(PalW + (bb - PalW)*t/256);
				*(pCanvas+1) = (byte)(PalW + (gg - PalW)*t/256);
				*(pCanvas+2) = (byte)(PalW + (rr - PalW)*t/256);

				pCanvas += Canvas.SizeP;
				}
			}
		}


	unsafe public void OR_TestViewCode()
		{
		int x,y;

		int o;

		fixed (byte* pCanvas0 = &Canvas.Bitmap[0])
		for (y=0;y<Canvas.SizeY;y++)
			{
			byte* pCanvas = pCanvas0 + Canvas.GetIndex(0,y,0);

			for (x=0;x<Canvas.SizeX;x++)
				{
				// Channel 6 is used as an index into the palette built by the low stage, and its
				// colour replaces the pixel.
				o = *(pCanvas+6);

				*(pCanvas+0) = (byte)Low.Palette.PalB[o];
				*(pCanvas+1) = (byte)Low.Palette.PalG[o];
				*(pCanvas+2) = (byte)Low.Palette.PalR[o];

				pCanvas += Canvas.SizeP;
				}
			}
		}


//	aware

	public void ProcAware(VpProcManager.VpProcSt procParam)
		{
		// A positive value dilates the focus layer and a negative one erodes it by the magnitude.
		// `ProcForm` reuses both values later.
		AwareDilation = GetRequest(procParam,0);	// 拡がり
		AwareSmooth   = GetRequest(procParam,1);	// 滑らかさ

		MakeTable(0,procParam);

		if (NameOverride != null)
			CorrectOverrideRequestTable(0,procParam,0,0,1,1,0.1,1,0,1);

		// Copied so `ProcForm` can pass this focus curve on after `TableProc` has been rebuilt by
		// other steps.
		TableFocus.Copy(TableProc[0]);
		
		// The order matters: dilation or erosion, then Gaussian smoothing of the focus and edge
		// layers, then the focus curve.
		if (AwareDilation != 0)
			{
			if (AwareDilation > 0) Abstract.Dilation(AwareDilation,CoreAbstract.LAYER_FOCUS,CoreAbstract.LAYER_WORK1);
			else                   Abstract.Erosion(-AwareDilation,CoreAbstract.LAYER_FOCUS,CoreAbstract.LAYER_WORK1);
			}

		if (AwareSmooth > 0)
			{
			Abstract.Gaussian(AwareSmooth,CoreAbstract.LAYER_FOCUS);
			Abstract.Gaussian(AwareSmooth,CoreAbstract.LAYER_EDGE);
			}
		
		Abstract.Table(CoreAbstract.LAYER_FOCUS,TableFocus.Tbl);

		// A smaller abstract is upscaled with linear interpolation; otherwise nearest-neighbour
		// copying is used.
		if (Abstract.SizeR < Canvas.SizeR)
			{
			Canvas.CopyLinear (Abstract,1,VpIF.LAYER_EDGE,null,CoreAbstract.LAYER_EDGE,null,null);
			Canvas.CopyLinear (Abstract,1,VpIF.LAYER_TEXTURE,null,CoreAbstract.LAYER_TEXTURE,null,null);
			Canvas.CopyLinear (Abstract,1,VpIF.LAYER_FOCUS,null,CoreAbstract.LAYER_FOCUS,null,null);
			}
		else
			{
			Canvas.CopyNearest (Abstract,1,VpIF.LAYER_EDGE,null,CoreAbstract.LAYER_EDGE,null,null);
			Canvas.CopyNearest (Abstract,1,VpIF.LAYER_TEXTURE,null,CoreAbstract.LAYER_TEXTURE,null,null);
			Canvas.CopyNearest (Abstract,1,VpIF.LAYER_FOCUS,null,CoreAbstract.LAYER_FOCUS,null,null);
			}
		}
	

//	color


	public void ProcColor(VpProcManager.VpProcSt procParam)
		{
		VpColorParam a = new VpColorParam();

		a.Common = this.Common;

		if (NameOverride != null)
			a.Name = string.Format("{0}",NameOverride);
		else
			{
			// In normal mode the colour set is chosen by index, clamped to 0–31 before indexing
			// `NameColor`.
			int index = CoreMath.MinMax(GetRequest(procParam,0),0,31);
			a.Name = ProcManager.NameColor[index];
			}

		a.Master           = GetRequest(procParam,1,0,2);
		a.WightMap         = GetRequest(procParam,2,0,2);
		a.WightSkin        = GetRequest(procParam,3);
		a.ShiftHue         = GetRequest(procParam,4);
		a.TwinTblCx        = GetRequest(procParam,5);
		a.TwinTblCy        = GetRequest(procParam,6);
		a.ForeHue          = GetRequest(procParam,7);
		a.ForeHueWight     = GetRequest(procParam,8);
		a.ForeHistgram     = GetRequest(procParam,9);
		a.ForeTwinTblCx    = GetRequest(procParam,10);
		a.ForeTwinTblCy    = GetRequest(procParam,11);

		// Eighteen curves are built in slots 0 to 17 and mapped one-to-one onto the colour
		// parameters below.
		for (int i=0;i<18;i++) MakeTable(i,procParam);

		if (NameOverride != null)
			CorrectOverrideRequestTable(8,procParam,0,0,0,0,0,0,1,1);

		a.TblMapR   = TableProc[0];
		a.TblMapG   = TableProc[1];
		a.TblMapB   = TableProc[2];
		a.TblMapS   = TableProc[3];
		a.TblMapL   = TableProc[4];
		a.TblMapL1  = TableProc[5];
		a.TblMapL2  = TableProc[6];
		a.TblShiftHue   = TableProc[7];
		a.TblEdgeWight  = TableProc[8];
		a.TblEdgeContrast = TableProc[9];
		a.TblForeWight  = TableProc[10];
		
		a.TblForeR  = TableProc[11];
		a.TblForeG  = TableProc[12];
		a.TblForeB  = TableProc[13];
		a.TblForeS  = TableProc[14];
		a.TblForeL  = TableProc[15];
		a.TblForeL1 = TableProc[16];
		a.TblForeL2 = TableProc[17];

		ColorEx.Exe(a);
		}


	public void ProcForm(VpProcManager.VpProcSt procParam)
		{
		VpFormParam a = new VpFormParam();

		a.Common = Common;

		a.ZoomRect      = GetRequest(procParam,0,0,1.5);
		a.ZoomPoint     = GetRequest(procParam,1,0,1.5);
		a.Aspect        = GetRequest(procParam,2,0,1.5);
		a.Shear         = GetRequest(procParam,3,0,1.5);
		a.Cardioid      = GetRequest(procParam,4,0,1.5);
		a.Zigzag        = GetRequest(procParam,5,0,1.5);
		a.Skelton       = GetRequest(procParam,6,0,1.5);
		a.Rift          = GetRequest(procParam,7,0,1.5);
		a.Relax         = GetRequest(procParam,8);

		for (int i=0;i<1;i++)
			MakeTable(i,procParam);

		// Uses the curve saved by the latest `ProcAware`, not a slot of `TableProc`.
		a.TblFocus = TableFocus;
		a.TblRelax  = TableProc[0];

		Form.Exe(a);
		
		// After the form change, the code layer is rebuilt from the source colour channels and
		// background codes are added.
		Awareness.Palette.MakeCode (Canvas,VpIF.LAYER_CODE,VpIF.LAYER_SRC_R,VpIF.LAYER_SRC_G,VpIF.LAYER_SRC_B);	
		Awareness.Palette.MakeBackCode(Canvas,VpIF.LAYER_CODE);

		// Dilation and smoothing are redone on the abstract with the values stored by `ProcAware`,
		// and the edge, texture and focus layers are copied back to the canvas.
		if (AwareDilation != 0)
			{
			if (AwareDilation > 0) Abstract.Dilation(AwareDilation,CoreAbstract.LAYER_FOCUS,CoreAbstract.LAYER_WORK1,null);
			else                   Abstract.Erosion (-AwareDilation,CoreAbstract.LAYER_FOCUS,CoreAbstract.LAYER_WORK1,null);
			}

		if (AwareSmooth > 0)
			{
			Abstract.Gaussian(AwareSmooth,CoreAbstract.LAYER_FOCUS);
			Abstract.Gaussian(AwareSmooth,CoreAbstract.LAYER_EDGE);
			}

		if (Abstract.SizeR < Canvas.SizeR)
			{
			Canvas.CopyLinear (Abstract,1,VpIF.LAYER_EDGE,null,CoreAbstract.LAYER_EDGE,null,null);
			Canvas.CopyLinear (Abstract,1,VpIF.LAYER_TEXTURE,null,CoreAbstract.LAYER_TEXTURE,null,null);	
			Canvas.CopyLinear (Abstract,1,VpIF.LAYER_FOCUS,null,CoreAbstract.LAYER_FOCUS,null,null);	
			}
		else	
			{
			Canvas.CopyNearest (Abstract,1,VpIF.LAYER_EDGE,null,CoreAbstract.LAYER_EDGE,null,null);
			Canvas.CopyNearest (Abstract,1,VpIF.LAYER_TEXTURE,null,CoreAbstract.LAYER_TEXTURE,null,null);	
			Canvas.CopyNearest (Abstract,1,VpIF.LAYER_FOCUS,null,CoreAbstract.LAYER_FOCUS,null,null);	
			}
		}


	public void ProcGround(VpProcManager.VpProcSt procParam)
		{
		VpMaterialParam a = new VpMaterialParam();

		a.Common = Common;

		// The material comes from the caller's setting, not from the procedure parameters.
		a.Name = ProcManager.NameMaterial[Setting.IndexMaterial];
		a.Function       = GetRequest(procParam, 0);
		a.Wight          = GetRequest(procParam, 1);
		a.R              = GetRequest(procParam, 2);
		a.G              = GetRequest(procParam, 3);
		a.B              = GetRequest(procParam, 4);
		a.NoisePowH      = GetRequest(procParam, 5);	
		a.NoisePowS      = GetRequest(procParam, 6);	
		a.NoisePowL      = GetRequest(procParam, 7);	
		a.NoiseDimH      = GetRequest(procParam, 8);	
		a.NoiseDimS      = GetRequest(procParam, 9);	
		a.NoiseDimL      = GetRequest(procParam, 10);	
		a.Scale          = GetRequest(procParam, 11);	
		a.Hue            = GetRequest(procParam, 12);	
		a.VecBL          = GetRequest(procParam, 13);	
		a.VecDL          = GetRequest(procParam, 14);	
		a.VecBS          = GetRequest(procParam, 15);	
		a.VecDS          = GetRequest(procParam, 16);	
		a.CurveP         = GetRequest(procParam, 17);	
		a.CurveM         = GetRequest(procParam, 18);	
		a.EscWight       = GetRequest(procParam, 19);	
		a.CodeRotation   = GetRequest(procParam, 20);	
		a.CodeMoveX      = GetRequest(procParam, 21);	
		a.CodeMoveY      = GetRequest(procParam, 22);	

		for (int i=0;i<3;i++)
			MakeTable(i,procParam);

		a.TblCopy  = TableProc[0];
		a.TblWight = TableProc[1];
		a.TblNoise = TableProc[2];

		Material.Setup(a);
		// `EntryProc` calls the matching `PostProcess` after the last step when the `PostTrans`
		// flag is set.
		Material.PreProcess();
		}


	public void ProcLow(VpProcManager.VpProcSt procParam)
		{
		VpLowParam a = new VpLowParam();

		a.Common = Common;

		a.Option     = GetRequest(procParam, 0);	
		a.MinPalette = GetRequest(procParam, 1);	
		a.MaxPalette = GetRequest(procParam, 2);	
		a.FilterMajor = GetRequest(procParam, 3);	
		a.FilterSymmetric = GetRequest(procParam, 4);	
		a.ClusterMinD = GetRequest(procParam, 5);	

		for (int i=0;i<2;i++)
			MakeTable(i,procParam);

		a.TblPalette = TableProc[0];
		a.TblFilter  = TableProc[1];

		Low.Exe(a);

		// From here on every stage sharing `Common` uses the low-stage palette instead of the
		// awareness palette.
		Common.Palette = Low.Palette;
		}


//	plane

	public void ProcRegion(VpProcManager.VpProcSt procParam)
		{
		VpRegionParam a = new VpRegionParam();
		a.Common = Common;

		ValidRegion = GetRequest(procParam,0);
		a.Func        = GetRequest(procParam,1);	

		for (int i=0;i<1;i++)
			MakeTable(i,procParam);

		a.TblWight = TableProc[0];

		// Bit 1 builds the abstract region and bit 2 the real one. The same mask later gates
		// `ProcPlane`.
		if ((ValidRegion & 1) > 0)
			RegionAbst.Exe(a);
		if ((ValidRegion & 2) > 0)
			RegionReal.Exe(a);
		}

	public void ProcPlane(VpProcManager.VpProcSt procParam)
		{
		VpPlaneEncodeParam a = new VpPlaneEncodeParam();

		a.Common = Common;

		a.Target         = GetRequest(procParam,0);	
		a.Atr            = GetRequest(procParam,1);	
		a.Merge          = GetRequest(procParam,2);	
		a.MinFocus       = GetRequest(procParam,3);	
		a.MaxFocus       = GetRequest(procParam,4);	
		a.MinSpaceL      = GetRequest(procParam,5);	
		a.MinSpaceH      = GetRequest(procParam,6);	
		a.ScaleL         = GetRequest(procParam,7);	
		a.ScaleH         = GetRequest(procParam,8);	
		a.ErosionL       = GetRequest(procParam,9);	
		a.ErosionH       = GetRequest(procParam,10);	
		a.MeltPowerL     = GetRequest(procParam,11);	
		a.MeltPowerH     = GetRequest(procParam,12);	
		a.MeltAngleL     = GetRequest(procParam,13);	
		a.MeltAngleH     = GetRequest(procParam,14);	
		a.MeltLock       = GetRequest(procParam,15);	
		a.NoiseA         = GetRequest(procParam,16);	
		a.NoiseF         = GetRequest(procParam,17);	

		for (int i=0;i<6;i++)
			MakeTable(i,procParam);

		a.TblMerge   = TableProc[0];
		a.TblSpace   = TableProc[1];
		a.TblScale   = TableProc[2];
		a.TblErosion = TableProc[3];
		a.TblMelt    = TableProc[4];
		a.TblNoise   = TableProc[5];

		// Encodes only when the target bits overlap the regions built by `ProcRegion`. With
		// `ValidRegion` 0, nothing is encoded.
		if ((ValidRegion & a.Target) > 0)
			Plane.Encode(a);			
		}


	public void ProcLine(VpProcManager.VpProcSt procParam)
		{
		VpLineEncodeParam a = new VpLineEncodeParam();

		// Nothing is encoded when no planes exist, and parameters and curves are not evaluated.
		if (Plane.NumberOfPlane <= 0)
			return;

		a.Common = Common;

		a.LayerBit       = GetRequest(procParam,0);	
		a.Taper          = GetRequest(procParam,1);	
		a.WightF         = GetRequest(procParam,2);	
		a.WightE         = GetRequest(procParam,3);	
		a.MinFocus       = GetRequest(procParam,4);	
		a.MaxFocus       = GetRequest(procParam,5);	
		a.MinLight       = GetRequest(procParam,6);	
		a.MaxLight       = GetRequest(procParam,7);	
		a.MinRadius      = GetRequest(procParam,8);	
		a.MaxRadius      = GetRequest(procParam,9);	
		a.MinLength      = GetRequest(procParam,10);	
		a.MeltPowerL     = GetRequest(procParam,11);	
		a.MeltPowerH     = GetRequest(procParam,12);	
		a.MeltAngleL     = GetRequest(procParam,13);	
		a.MeltAngleH     = GetRequest(procParam,14);	
		a.MeltLock       = GetRequest(procParam,15);	
		a.MeltRadius     = GetRequest(procParam,16);	
		a.SpiralL        = GetRequest(procParam,17);	
		a.SpiralH        = GetRequest(procParam,18);	
		a.ThornMinL      = GetRequest(procParam,19);	
		a.ThornMaxL      = GetRequest(procParam,20);	
		a.ThornLenL      = GetRequest(procParam,21);	
		a.ThornLenH      = GetRequest(procParam,22);	
		a.ThornStepL     = GetRequest(procParam,23);	
		a.ThornStepH     = GetRequest(procParam,24);	
		a.ToneStep       = GetRequest(procParam,25);	
		a.ToneOccupy     = GetRequest(procParam,26);	
		a.ToneFractalDim = GetRequest(procParam,27);	
		a.ToneFractalPower = GetRequest(procParam,28);
		// The percentage becomes a byte alpha: 50 gives 127 and 100 gives 255.
		a.A              = (byte)(255 * GetRequest(procParam,29)/100);

		for (int i=0;i<3;i++)
			MakeTable(i,procParam);

		a.TblMinEdge = TableProc[0];
		a.TblTaper   = TableProc[1];
		a.TblMelt   = TableProc[2];

		Line.Encode(a);			
		}


	public void ProcRender(VpProcManager.VpProcSt procParam)
		{
		VpPlaneDecodeParam a = new VpPlaneDecodeParam();
		VpLineDecodeParam  b = new VpLineDecodeParam();

		int key1 = GetRequest(procParam,0);
		int key2 = GetRequest(procParam,1);

		// A `key1` of 0 renders planes; any other value renders lines. In both cases the low seven
		// bits of `key2` must be non-zero and there must be something to draw.
		if (key1 == 0)
			{
			if ((key2 & 127) != 0 && Plane.NumberOfPlane > 0)
				{
				a.Common = Common;

				a.LayerBit      = key2;
				a.MinFocus      = GetRequest(procParam,2);	
				a.MaxFocus      = GetRequest(procParam,3);	
				a.WriteToCode   = GetRequest(procParam,4);	
				a.ShadowWight   = GetRequest(procParam,5);	
				a.ShadowDist    = GetRequest(procParam,6);	
				a.ShadowDiffuse = GetRequest(procParam,7);	

				for (int i=0;i<1;i++)
					MakeTable(i,procParam);

				a.TblWightFocus = TableProc[0];

				Plane.Decode(a);
				}
			}
		else
			{
			if ((key2 & 127) != 0 && Line.Draw.NumberOfPoint > 0)
				{
				b.Common = Common;

				b.LayerBit = key2;
				b.MinFocus      = GetRequest(procParam,2);	
				b.MaxFocus      = GetRequest(procParam,3);	

				for (int i=0;i<1;i++)
					MakeTable(i,procParam);

				b.TblFocus = TableProc[0];

				Line.Decode(b);
				}
			}
		}

	
	public void ProcBlot(VpProcManager.VpProcSt procParam)
		{
		VpBlotParam a = new VpBlotParam();

		a.Common = Common;
		a.NumberOfLoops = GetRequest(procParam,0);	
		a.AbstLength    = GetRequest(procParam,1,0,2);	
		// The length is per mille of `SizeR`. For example, `SizeR` 2000 with parameter 5 gives 10.
		a.DetailLength  = (int)(SizeR * GetRequest(procParam,2) * 0.001);	
		a.Refresh       = GetRequest(procParam,3);	
		a.AbstFrac      = GetRequest(procParam,4);	
		a.DetailFrac    = GetRequest(procParam,5);	

		for (int i=0;i<7;i++)
			MakeTable(i,procParam);

		if (NameOverride != null)
			CorrectOverrideRequestTable(2,procParam,0,0,0,0,0.1,0,0.5,1.0);

		a.TblAbstFocus = TableProc[0];
		a.TblAbstEdge   = TableProc[1];
		a.TblAbstApply   = TableProc[2];
		a.TblRealFocus = TableProc[3];
		a.TblRealEdge   = TableProc[4];
		a.TblEdgeWight   = TableProc[5];
		a.TblEdgeContrast   = TableProc[6];

		// Parameter 1 is read again without scaling, so the blot runs only when there are loops
		// and the base length is positive.
		if (a.NumberOfLoops > 0 && GetRequest(procParam,1) > 0)
			Blot.Exe(a);
		}

	
	public void ProcFilter(VpProcManager.VpProcSt procParam)
		{
		VpBlurParam a = new VpBlurParam();

		a.Common = Common;

		a.Channel   = GetRequest(procParam, 0);	

		a.BlurL     = GetRequest(procParam, 1,0.5,2);	
		a.BlurH     = GetRequest(procParam, 2,0.5,2);	
		a.Soft      = GetRequest(procParam, 3,0.5,2);	
		a.SoftMinW  = GetRequest(procParam, 4);	
		a.SlickLoop = GetRequest(procParam, 5);	
		a.SlickSkip = GetRequest(procParam, 6);
		a.SlickDir = GetRequest(procParam,7);	
		a.SlickLen  = GetRequest(procParam,8,0.5,2);	
		a.SlickMinLen = GetRequest(procParam,9);	
		a.SlickCapa   = GetRequest(procParam,10);	
		a.Spot        = GetRequest(procParam,11,0.8,1.2);	

		for (int i=0;i<8;i++)
			MakeTable(i,procParam);

		a.TblWight = TableProc[0];
		a.TblBlurLH = TableProc[1];
		a.TblBlurRgbL = TableProc[2];
		a.TblBlurRgbH = TableProc[3];
		a.TblSoftCapa = TableProc[4];
		a.TblSlickLen  = TableProc[5];
		a.TblSlickCapa = TableProc[6];
		a.TblSpot = TableProc[7];

		Blur.Exe(a);
		}


	public void ProcBrush(VpProcManager.VpProcSt procParam)
		{
		VpStrokeBrushParam a = new VpStrokeBrushParam();

		a.Common = Common;

		if (NameOverride != null)
			a.Name = string.Format("{0}{1}",NameOverride,System.Math.Abs(GetRequest(procParam,1)));
		else
			{
			// The stored index is one-based and is clamped to 0–31 after subtracting one. The
			// brush name is the base name followed by the variant number.
			int index = GetRequest(procParam,0) - 1;
			CoreMath.MinMaxLimit(ref index,0,31);
			a.Name = string.Format("{0}{1}",ProcManager.NameBrush[index],GetRequest(procParam,1));
			}

		a.DoAntiAlias   = GetRequest(procParam, 2);	
		a.MaskingMode   = GetRequest(procParam, 3);	
		a.ContrastMode  = GetRequest(procParam, 4);	
		a.Scale         = GetRequest(procParam, 5,0.8,1.2);	
		a.ScalePower    = GetRequest(procParam, 6);	
		a.MinLength     = GetRequest(procParam, 7);	
		a.Wight         = GetRequest(procParam, 8);	
		a.TexPow        = GetRequest(procParam, 9,0.25,1.5);	
		a.WaveAmp       = GetRequest(procParam, 10,0.5,1.2);	
		a.WaveFrq       = GetRequest(procParam, 11);	
		a.MinF          = GetRequest(procParam, 12);	
		a.MaxF          = GetRequest(procParam, 13);	
		a.MinL          = GetRequest(procParam, 14);	
		a.MaxL          = GetRequest(procParam, 15);	
		a.RandRGB       = GetRequest(procParam, 16,0.25,1.5);
		a.RandH         = GetRequest(procParam, 17,0.25,1.5);	
		a.RandC         = GetRequest(procParam, 18,0.25,1.5);	
		a.RandLU        = GetRequest(procParam, 19,0.25,1.5);	
		a.RandLD        = GetRequest(procParam, 20,0.25,1.5);	
		a.AddH          = GetRequest(procParam, 21);	
		a.AddL          = GetRequest(procParam, 22);	
		a.AddC          = GetRequest(procParam, 23);	
		a.EscWight      = GetRequest(procParam, 24);	
		a.EscTexture    = GetRequest(procParam, 25);	

		for (int i=0;i<2;i++)
			MakeTable(i,procParam);

		a.TblContrast = TableProc[0];
		a.TblTexture  = TableProc[1];

		Stroke.SetupBrush(a);
		}


	public void ProcBrushWipe(VpProcManager.VpProcSt procParam)
		{
		VpStrokeScanParam a = new VpStrokeScanParam();

		a.Common = Common;
		a.Direction    = GetRequest(procParam, 0);	
		a.Probably     = GetRequest(procParam, 1);	
		a.StepX        = GetRequest(procParam, 2);	
		a.StepY        = GetRequest(procParam, 3);	
		a.RandX        = GetRequest(procParam, 4);	
		a.RandY        = GetRequest(procParam, 5);	
		a.MinSkipProb  = GetRequest(procParam, 6);	
		a.MaxSkipProb  = GetRequest(procParam, 7);	
		a.NoiseF       = GetRequest(procParam, 8);	
		a.DitherDivide = GetRequest(procParam, 9);	
		a.SkipVector   = GetRequest(procParam, 10);	

		for (int i=0;i<4;i++)
			MakeTable(i,procParam);

		a.TblMinVariance = TableProc[0];
		a.TblMaxVariance = TableProc[1];
		a.TblSkipProb = TableProc[2];
		a.TblPeripheralProb = TableProc[3];

		if (NameOverride != null)
			CorrectOverrideRequestTable(8,procParam,0,0,0,0,0,0,1,1);

		Stroke.Scan(a);
		}


	public void ProcBrushTrace(VpProcManager.VpProcSt procParam)
		{
		VpStrokeTraceParam a = new VpStrokeTraceParam();

		a.Common = Common;
		a.Mode         = GetRequest(procParam, 0);	
		a.Step         = GetRequest(procParam, 1);	
		a.Smooth       = GetRequest(procParam, 2);	
		a.Diff         = GetRequest(procParam, 3);	

		for (int i=0;i<5;i++)
			MakeTable(i,procParam);

		a.TblStep = TableProc[0];
		a.TblLength = TableProc[1];
		a.TblEdge = TableProc[2];
		a.TblContrastRgb = TableProc[3];
		a.TblContrastHsl = TableProc[4];

		Stroke.Trace(a);
		}		
			

	public void ProcDetail(VpProcManager.VpProcSt procParam)
		{
		VpDetailParam a = new VpDetailParam();

		a.Common = Common;

		if (NameOverride != null)
			{
			// Override mode fixes the index at 1, takes its name from the override and clears the
			// name held by `Detail`.
			a.Index = 1;
			a.Name = string.Format("{0}",NameOverride);
			Detail.Name = "";
			}
		else
			{
			a.Index = GetRequest(procParam,0);
			// Clamped to 0–31 before it indexes `NameDetail`.
			CoreMath.MinMaxLimit(ref a.Index,0,31);
			a.Name  = ProcManager.NameDetail[a.Index];
			}

		a.ContrastMode = GetRequest(procParam, 1);	
		a.FractalDim  = GetRequest(procParam, 2);	
		a.FractalPower = GetRequest(procParam, 3);	

		for (int i=0;i<7;i++)
			MakeTable(i,procParam);

		a.TblLevel     = TableProc[0];
		a.TblBrush     = TableProc[1];
		a.TblEdge      = TableProc[2];
		a.TblEdgeFocus = TableProc[3];
		a.TblDist      = TableProc[4];
		a.TblDistFocus = TableProc[5];
		a.TblContrast  = TableProc[6];

		Detail.Exe(a);
		}
	

//------

	public void DebugDispHashCanvas(string title)
		{
		}
	}
}
