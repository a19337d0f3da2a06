/*
 * Runs one painting pass for the VpBase engine. The constructor allocates a 12-channel working
 * canvas, an abstract layer, the shared parameter block `Common` and one processor object per
 * stage. `Entry` copies the caller's layer into the canvas and builds or reuses the awareness
 * abstraction. It fills `Common` so every stage sees the same canvas, abstract and palette, then
 * runs the procedure list through `EntryProc`. If the run was not cancelled, `Entry` writes the
 * canvas back into the caller's layer, cropped toward the aware region when trimming is requested.
 * Lookup helpers map painter indices to names, resource file names and stored descriptions, and
 * `SetOverride` switches the parameter rules used by the procedure steps.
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
using BRANENO.Vp.Low;
using BRANENO.Vp.Blot;
using BRANENO.Vp.Blur;
using BRANENO.Vp.Stroke;
using BRANENO.Vp.Detail;
using BRANENO.Vp.Color;
using BRANENO.Lib.Abstract;
using BRANENO.Lib.File;
using BRANENO.Lib.MathEx;
using BRANENO.Lib.Geometric;
using BRANENO.Vp.Progress;

public partial class VpBase
	{
	public CoreFileData FileData;

	/// <summary>
	/// Upper bound checked by `GetResourceFile`. It must equal the highest case there plus one: 106
	/// covers cases 0 through 105.
	/// </summary>
	public int NumberOfResourceFiles;	

	public CoreProgBase Progress;
	public VpProgBase ProgressImage;	
	
	public CoreAbstract Awareness;

	/// <summary>
	/// Kept from `Entry`; the procedure steps read `Request`, `CancelToken` and `IndexMaterial`
	/// from it for the rest of the run.
	/// </summary>
	VpSettingSt Setting;	
	
	/// <summary>
	/// One instance is handed to every stage's parameter object, so each stage works on the same
	/// canvas, abstract, palette and regions.
	/// </summary>
	VpCommonParam Common;	

	/// <summary>
	/// After `Entry` it holds 12 channels per pixel. The test views treat bytes 0 to 2 as blue,
	/// green and red, byte 6 as a palette code and byte 9 as a weight.
	/// </summary>
	public CoreBitmapLayer Canvas;
	CoreBitmapLayer Abstract;

	int SizeR;
	int SizeX;
	int SizeY;
	int SizeStandard;

	int AwareDilation;
	int AwareSmooth;

	/// <summary>
	/// Bit mask set by `ProcRegion`: bit 1 means the abstract region was built, bit 2 the real one.
	/// `Entry` resets it to 0, so `ProcPlane` encodes nothing until a region step has run.
	/// </summary>
	int ValidRegion;

	VpProcManager ProcManager;

	/// <summary>
	/// Scratch curve used only inside `CorrectOverrideRequestTable`.
	/// </summary>
	CoreTable TableRequest;	

	CoreColorXYZ Color;	

	/// <summary>
	/// Focus curve kept from the latest `ProcAware`, so that `ProcForm` can pass the same curve to
	/// the form stage.
	/// </summary>
	CoreTable TableFocus;	
	/// <summary>
	/// 32 scratch curves rebuilt by `MakeTable` at each step. Stage parameters receive references
	/// to these objects, so a later step overwrites the curves an earlier step passed on.
	/// </summary>
	CoreTable[] TableProc;	

	VpMaterial Material;	
	VpForm Form;	
	VpColor ColorEx;
	VpLow Low;		
	VpRegion RegionAbst;
	VpRegion RegionReal;

	VpPlane Plane;
	VpLine Line;	
	VpBlot Blot;
	VpBlur Blur;	
	VpStroke Stroke;

	VpDetail Detail;		

	/// <summary>
	/// When non-null, `GetRequest`, `MakeTable` and the color, brush and detail steps use the
	/// alternate override rules instead of the three-point parameter interpolation.
	/// </summary>
	string NameOverride;
	bool IsCancel;

	public enum OR_TestView
		{
		Non,
		Src,
		Focus,
		Code
		}

	/// <summary>
	/// Read by `Entry` after all procedures have run. `Non` leaves the painted canvas untouched.
	/// </summary>
	public OR_TestView OR_TestViewMode;

	/// <summary>
	/// Twenty slots filled through `SetPainterDescription`; a slot stays null until it is set.
	/// </summary>
	public string[] PainterDescription;
	
//----
	

	public VpBase()
		{
		// Matches the 106 cases, 0 to 105, listed in `GetResourceFile`.
		NumberOfResourceFiles = 106;

		Common      = new VpCommonParam();
		Canvas      = new CoreBitmapLayer(8);
		Abstract    = new CoreBitmapLayer(8);
		Awareness   = new CoreAbstract();
		ProcManager = new VpProcManager();
		Color       = new CoreColorXYZ(1);

		TableRequest = new CoreTable();
		TableFocus   = new CoreTable();
		TableProc    = new CoreTable[32];
		for (int i=0;i<32;i++)
			TableProc[i] = new CoreTable();

		Material   = new VpMaterial();
		Form       = new VpForm();
		ColorEx    = new VpColor();
		Low        = new VpLow();
		RegionAbst  = new VpRegion(false);
		RegionReal = new VpRegion(true);

		Plane = new VpPlane();
		// `Line` is constructed with the `Plane` instance, so line work refers to the planes of
		// this same object.
		Line  = new VpLine(Plane);		
		Blot  = new VpBlot();
		Blur  = new VpBlur();		
		Stroke = new VpStroke();

		Detail = new VpDetail();		

		ProgressImage  = new VpProgBase();
		OR_TestViewMode = OR_TestView.Non;
		PainterDescription = new string[20];
		}


//	resource


	public string GetPainterName(int index)
		{
		string s="";

		// Indices 0 to 16 name the painters, in the same order as the .vps and .cmp entries in
		// `GetResourceFile`. Any other index gives "unknown".
		switch (index)
			{
			case  0:	s = "Rabica";	break;
			case  1:	s = "Purts";	break;
			case  2:	s = "Quapeo";	break;
			case  3:	s = "Plince";	break;
			case  4:	s = "Saplet";	break;
			case  5:	s = "Patomis";	break;
			case  6:	s = "Ponit";	break;
			case  7:	s = "Liks";		break;
			case  8:	s = "Estpa";	break;
			case  9:	s = "Illena";	break;
			case 10:	s = "Ira";		break;
			case 11:	s = "Gotchi";	break;
			case 12:	s = "Edleen";	break;
			case 13:	s = "Vufea";	break;
			case 14:	s = "Parmi";	break;
			case 15:	s = "Farica";	break;
			case 16:	s = "Zefeer";	break;
			default:	s = "unknown";	break;
			}

		return s;
		}


	public string GetResourceFile(int index)
		{
		string s="";

		// Out-of-range indices return the empty string without reaching the switch.
		if (index >= 0 && index < this.NumberOfResourceFiles)
			{
			switch (index)
				{
				// vps			
				case  0:	s = "Rabica.vps";	break;
				case  1:	s = "Purts.vps";		break;
				case  2:	s = "Quapeo.vps";	break;
				case  3:	s = "Plince.vps";	break;
				case  4:	s = "Saplet.vps";	break;
				case  5:	s = "Patomis.vps";	break;
				case  6:	s = "Ponit.vps";		break;
				case  7:	s = "Liks.vps";		break;
				case  8:	s = "Estpa.vps";		break;
				case  9:	s = "Illena.vps";	break;
				case 10:	s = "Ira.vps";		break;
				case 11:	s = "Gotchi.vps";	break;
				case 12:	s = "Edleen.vps";	break;
				case 13:	s = "Vufea.vps";		break;
				case 14:	s = "Parmi.vps";		break;
				case 15:	s = "Farica.vps";	break;	
				case 16:	s = "Zefeer.vps";	break;	

				// cmp
				case 17:	s = "Rabica.cmp";	break;
				case 18:	s = "Purts.cmp";		break;
				case 19:	s = "Quapeo.cmp";	break;
				case 20:	s = "Plince.cmp";	break;
				case 21:	s = "Saplet.cmp";	break;
				case 22:	s = "Patomis.cmp";	break;
				case 23:	s = "Ponit.cmp";		break;
				case 24:	s = "Liks.cmp";		break;
				case 25:	s = "Estpa.cmp";		break;
				case 26:	s = "Illena.cmp";	break;
				case 27:	s = "Ira.cmp";		break;
				case 28:	s = "Gotchi.cmp";	break;
				case 29:	s = "Edleen.cmp";	break;
				case 30:	s = "Vufea.cmp";		break;
				case 31:	s = "Parmi.cmp";		break;
				case 32:	s = "Farica.cmp";	break;

				// brs
				case 33:	s = "Edleen1.brs";	break;
				case 34:	s = "Edleen2.brs";	break;
				case 35:	s = "Edleen3.brs";	break;
				case 36:	s = "Edleen4.brs";	break;
				case 37:	s = "Edleen5.brs";	break;
				case 38:	s = "Gotchi1.brs";	break;
				case 39:	s = "Gotchi2.brs";	break;
				case 40:	s = "Gotchi3.brs";	break;
				case 41:	s = "Gotchi4.brs";	break;
				case 42:	s = "Gotchi5.brs";	break;
				case 43:	s = "Gotchi6.brs";	break;
				case 44:	s = "Patomis1.brs";	break;
				case 45:	s = "Patomis2.brs";	break;
				case 46:	s = "Patomis3.brs";	break;
				case 47:	s = "Patomis4.brs";	break;
				case 48:	s = "Patomis5.brs";	break;
				case 49:	s = "Patomis6.brs";	break;
				case 50:	s = "Plince1.brs";	break;
				case 51:	s = "Plince2.brs";	break;
				case 52:	s = "Plince3.brs";	break;
				case 53:	s = "Plince4.brs";	break;
				case 54:	s = "Plince5.brs";	break;
				case 55:	s = "Ponit1.brs";	break;
				case 56:	s = "Ponit2.brs";	break;
				case 57:	s = "Ponit3.brs";	break;
				case 58:	s = "Ponit4.brs";	break;
				case 59:	s = "Purts1.brs";	break;
				case 60:	s = "Purts2.brs";	break;
				case 61:	s = "Purts3.brs";	break;
				case 62:	s = "Saplet1.brs";	break;
				case 63:	s = "Saplet2.brs";	break;
				case 64:	s = "Saplet3.brs";	break;
				case 65:	s = "Saplet4.brs";	break;
				case 66:	s = "Vufea1.brs";	break;
				case 67:	s = "Vufea2.brs";	break;
				case 68:	s = "Vufea3.brs";	break;
				case 69:	s = "Vufea4.brs";	break;

				// mat
				case 70:	s = "PaperMedium.mat";	break;
				case 71:	s = "PaperRough.mat";	break;
				case 72:	s = "Washi.mat";		break;
				case 73:	s = "PaperPastel.mat";	break;
				case 74:	s = "CanvasFine.mat";	break;
				case 75:	s = "CanvasMedium.mat";	break;
				case 76:	s = "CanvasLoose.mat";		break;
				case 77:	s = "CanvasCrossed.mat";		break;
				case 78:	s = "CanvasHemp.mat";	break;
				case 79:	s = "StuccoSmooth.mat";	break;
				case 80:	s = "StuccoRough.mat";	break;
				case 81:	s = "SandFine.mat";		break;
				case 82:	s = "SandRough.mat";		break;
				case 83:	s = "Plaster.mat";	break;
				case 84:	s = "CorkNatural.mat";		break;
				case 85:	s = "CorkMarble.mat";		break;
				case 86:	s = "WoodSmooth.mat";	break;
				case 87:	s = "WoodRough.mat";	break;
				case 88:	s = "Stone.mat";		break;

				case 89:	s = "nop.mat";		break;
				case 90:	s = "x0.mat";		break;
				case 91:	s = "x1.mat";		break;
				case 92:	s = "x2.mat";		break;
				case 93:	s = "y0.mat";		break;
				case 94:	s = "y1.mat";		break;
				case 95:	s = "y2.mat";		break;
				case 96:	s = "xy1.mat";		break;
				case 97:	s = "xy2.mat";		break;
				case 98:	s = "yx1.mat";		break;
				case 99:	s = "yx2.mat";		break;
				case 100:	s = "dot1.mat";		break;
				case 101:	s = "dot2.mat";		break;
				case 102:	s = "quad1.mat";		break;
				case 103:	s = "quad2.mat";		break;
				case 104:	s = "diamond1.mat";		break;
				case 105:	s = "diamond2.mat";		break;
				}
			}

		return s;
		}


	public void SetPainterDescription(int index,string text)
		{
		// Writes outside 0 to 19 are ignored silently.
		if (index >= 0 && index < PainterDescription.Length)
			PainterDescription[index] = text;
		}


	public string GetPainterDescription(int index)
		{
		// An unset slot in range returns null, not the empty string.
		if (index >= 0 && index < PainterDescription.Length)
			return PainterDescription[index];

		return "";
		}
	

	public void SetOverride(string name)
		{
		NameOverride = name;
		}


	/// <summary>
	/// Replaces the canvas, `Common` and every stage object with fresh instances so the previous
	/// buffers can be collected. `Abstract`, `Awareness`, `ProcManager` and the tables are kept,
	/// and `Entry` must run again before any stage is used.
	/// </summary>
	public void ReduceMemory()
		{
		Canvas = new CoreBitmapLayer(8);

		Common = new VpCommonParam();

		Material = new VpMaterial();
		Form     = new VpForm();
		ColorEx  = new VpColor();
		Low      = new VpLow();
		RegionAbst = new VpRegion(false);
		RegionReal = new VpRegion(true);

		Plane  = new VpPlane();
		// Rebuilt after `Plane` so that it refers to the new `Plane` rather than the discarded
		// one.
		Line   = new VpLine(Plane);
		Blot   = new VpBlot();
		Blur   = new VpBlur();
		Stroke = new VpStroke();

		Detail = new VpDetail();
		}		


	public void Entry(VpSettingSt setting)
		{
		try
		{
		Setting = setting;

		FileData = Setting.FileData;

		SizeX = Setting.Canvas.SizeX;
		SizeY = Setting.Canvas.SizeY;
		SizeR = Setting.Canvas.SizeR;
		// `SizeR` is also the base for sizes scaled per mille, such as the blot detail length in
		// `ProcBlot`.
		SizeStandard = SizeR;

		// Twelve channels are needed because later stages and the test views read channels beyond
		// the three colour bytes.
		Canvas.Setup (SizeX,SizeY,12,false);
		// Copies three channels from the caller's layer at `IndexLayerB` into canvas channel 0
		// onward, resampling nearest-neighbour if the sizes differ.
		Canvas.CopyNearest(Setting.Canvas,3,0,null,Setting.IndexLayerB,null,null);
		if (Setting.ProcOnDevelop != null)
			ProcManager.Copy(Setting.ProcOnDevelop);		

		IsCancel = false;

		if (Setting.Progress != null)
			{
			Progress = new CoreProgBase();

			Progress.CancelToken = Setting.CancelToken;
			Progress.ProgressObj = Setting.Progress;
			// `EntryProc` divides by this count, so the floor of 1 keeps a list with no procedures
			// from dividing by zero.
			Progress.NumberOfCalls = CoreMath.Max(1,ProcManager.NumberOfProcedure);
			Progress.Count = 0;
			}
		else Progress = null;


		// Skipped when no new abstract is required, in which case the result of the previous
		// `Awareness.Setup` is reused. The abstract size is clamped to 100–800.
		if (Setting.RequireMakeAbstract == true)
			Awareness.Setup(Canvas,CoreAbstract.LEVEL_MASK,CoreMath.MinMax(Setting.SizeAbstract,100,800),Setting.NumberOfFocusRect,Setting.FocusRect,Setting.FocusRotation,Progress);

		// Loaded from `Awareness.Abstract` on every run, so the procedure steps never modify the
		// awareness result directly.
		Abstract.Setup(Awareness.Abstract);

		Common.CancelToken = Setting.CancelToken;
		Common.ImageID    = Awareness.ImageID;
		Common.Canvas     = Canvas;
		Common.Abstract   = Abstract;
		Common.Awareness  = Awareness;
		Common.Palette    = Awareness.Palette;
		Common.FileData   = FileData;
		Common.RegionAbst  = RegionAbst;
		Common.RegionReal = RegionReal;

		// No region is valid until a `ProcRegion` step sets bits here.
		ValidRegion = 0;

		// Resets state left by a previous run, since the same objects are reused across calls to
		// `Entry`.
		TableFocus.Init();
		Plane.Init();
		Line.Init();

		EntryProc();

		// On cancellation the caller's layer is left unwritten and no 100% progress is reported.
		if (IsCancel == true)	
			return;

		switch (OR_TestViewMode)
			{
			case OR_TestView.Src:
				Canvas.CopyChannel(0,3,3,null,null);
				break;
			case OR_TestView.Focus:
				OR_TestViewFocus();
				break;
			case OR_TestView.Code:
				OR_TestViewCode();
				break;
			}


		if (IsCancel == false)
			{
			// Each crop edge moves from the canvas edge toward the aware rectangle by `Rate`
			// percent. For example, with width 1000, x1 200, x2 800 and Rate 50, x1 becomes 100
			// and x2 becomes 1000 + (800 − 1000) × 50 / 100 = 900. Rate 100 crops exactly to the
			// rectangle.
			int Rate = CoreMath.MinMax(Setting.Triming,0,100);

			if (Rate > 0)
				{       
				CoreRect Rect = new CoreRect();

				// The aware rectangle is in the abstraction's coordinates, so it is scaled to the
				// output canvas size first.
				Rect.x1 = Awareness.AwareWholeRect.x1 * Setting.Canvas.SizeX / Awareness.SizeX;
				Rect.y1 = Awareness.AwareWholeRect.y1 * Setting.Canvas.SizeY / Awareness.SizeY;
				Rect.x2 = Awareness.AwareWholeRect.x2 * Setting.Canvas.SizeX / Awareness.SizeX;
				Rect.y2 = Awareness.AwareWholeRect.y2 * Setting.Canvas.SizeY / Awareness.SizeY;

				Rect.x1 = Rect.x1*Rate/100;
				Rect.x2 = Setting.Canvas.SizeX + (Rect.x2 - Setting.Canvas.SizeX) * Rate/100;
				Rect.y1 = Rect.y1 * Rate/100;
				Rect.y2 = Setting.Canvas.SizeY + (Rect.y2 - Setting.Canvas.SizeY) * Rate/100;

				// The caller's layer is resized to the crop rectangle with three channels before
				// the cropped copy is written into it.
				Setting.Canvas.Setup(Rect.Width(),Rect.Height(),3,false);
				Setting.Canvas.CopyNearest(Canvas,3,Setting.IndexLayerB,null,0,Rect,null);
				}
			else
				Setting.Canvas.CopyNearest(Canvas,3,Setting.IndexLayerB,null,0,null,null);
			}

		if (Setting.Progress != null)
			Setting.Progress.Report(100);
		}
		catch (System.OperationCanceledException)
			{
			}
		}
	}
}
