/*
 * Smears the canvas by pulling colour from noise-displaced positions. It does this first on a copy
 * reduced to the abstract layer's size, then at full size, and finally pushes edge pixels through
 * a contrast table. Exe runs these stages in that order, with cancellation checks between them.
 * Spread performs both displacement passes and takes its weights from a separate field layer, so
 * the reduced pass can follow the abstract layer's focus and edge channels. The two FractalNoise
 * fields are instance state rebuilt inside Spread.
 */
using BRANENO.Vp.Base;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Table;
using BRANENO.Lib.MathEx;
using BRANENO.Lib.Noise;
using BRANENO.Lib.Geometric;
using BRANENO.Lib.Abstract;

namespace BRANENO.Vp.Blot
{
	/// <summary>
	/// AbstLength is in parts per 10000 of the abstract layer's SizeR, while DetailLength is used
	/// directly as canvas pixels; both Frac values are divided by 100 before going to
	/// FractalNoise.Setup.
	/// </summary>
	public class VpBlotParam
	{
		public VpCommonParam Common;
		public int NumberOfLoops;

		public int AbstLength;
		public int DetailLength;
		public int Refresh;
		public int AbstFrac;
		public int DetailFrac;

		public CoreTable TblAbstFocus;
		public CoreTable TblAbstEdge;
		public CoreTable TblAbstApply;
		public CoreTable TblRealFocus;
		public CoreTable TblRealEdge;
		public CoreTable TblEdgeWight;
		public CoreTable TblEdgeContrast;
	}

	public class VpBlot
	{
		#region 見かけ消し
		private const int RandomMagic = 31;

		private FractalNoise NoiseX = new FractalNoise();
		private FractalNoise NoiseY = new FractalNoise();

		/// <summary>
		/// Blends RGB toward tblContrast's output by the edge weight: r 100, table value 140 and
		/// weight 64 give 100 + 40*64/256 = 110. A weight of 0 or less leaves the pixel unchanged.
		/// </summary>
		private unsafe void ContrastEdge(CoreBitmapLayer canvas, int indexRgb, int indexEdge, CoreTable tblEdgeWight, CoreTable tblContrast)
		{
			fixed (byte* p = &canvas.Bitmap[0])
			{
				for (int y = 0; y < canvas.SizeY; y++)
				{
					byte* pY = p + canvas.GetIndex(0, y, 0);
					for (int x = 0; x < canvas.SizeX; x++)
					{
						int weight = tblEdgeWight.Tbl[pY[indexEdge]];
						if (weight > 0)
						{
							int r = pY[indexRgb];
							int g = pY[indexRgb + 1];
							int b = pY[indexRgb + 2];

							r += (tblContrast.Tbl[r] - r) * weight / 256;
							g += (tblContrast.Tbl[g] - g) * weight / 256;
							b += (tblContrast.Tbl[b] - b) * weight / 256;

							pY[indexRgb] = (byte)r;
							pY[indexRgb + 1] = (byte)g;
							pY[indexRgb + 2] = (byte)b;
						}
						pY += canvas.SizeP;
					}
				}
			}
		}
		#endregion

		//----
		// にじみ: 縮小画像での大きなにじみを重ね、実寸で細かくにじませ、縁を残して内側を明るくする
		public unsafe void Exe(VpBlotParam param)
		{
			CoreBitmapLayer canvas = param.Common.Canvas;
			CoreBitmapLayer abst = param.Common.Abstract;

			// 縮小版 (長さは縮小版対角の 1/10000 単位)
			if (param.AbstLength > 0 && abst.SizeX > 0)
			{
				CoreBitmapLayer small = new CoreBitmapLayer(1);
				small.Setup(abst.SizeX, abst.SizeY, 3);
				small.Copy(canvas, 3, 0, null, 0, null, null);
				// SizeR 500 and AbstLength 200 give a reach of 10 pixels, with a floor of 1.
				Spread(param, small, abst, CoreAbstract.LAYER_FOCUS, CoreAbstract.LAYER_EDGE, param.TblAbstFocus, param.TblAbstEdge,
					CoreMath.Max(1, abst.SizeR * param.AbstLength / 10000), param.AbstFrac, 0);

				// 実寸に戻してフォーカス別に重ねる
				CoreBitmapLayer large = new CoreBitmapLayer(0);
				large.Setup(canvas.SizeX, canvas.SizeY, 3);
				// The reduced result is scaled back to canvas size and blended in by TblAbstApply
				// of the canvas focus channel: c 100, l 200 and weight 128 give 150.
				large.CopyLinear(small, 3, 0, null, 0, null, null);
				fixed (byte* pc = &canvas.Bitmap[0], pl = &large.Bitmap[0])
				{
					for (int y = 0; y < canvas.SizeY; y++)
					{
						byte* c = pc + canvas.GetIndex(0, y, 0);
						byte* l = pl + large.GetIndex(0, y, 0);
						for (int x = 0; x < canvas.SizeX; x++)
						{
							int w = param.TblAbstApply.Tbl[c[VpIF.LAYER_FOCUS]];
							for (int i = 0; i < 3; i++)
							{
								c[i] = (byte)(c[i] + (l[i] - c[i]) * w / 256);
							}
							c += canvas.SizeP;
							l += large.SizeP;
						}
					}
				}
			}
			param.Common.CancelToken.ThrowIfCancellationRequested();

			// 実寸
			if (param.DetailLength > 0)
			{
				Spread(param, canvas, canvas, VpIF.LAYER_FOCUS, VpIF.LAYER_EDGE, param.TblRealFocus, param.TblRealEdge,
					param.DetailLength, param.DetailFrac, 2);
			}

			// 縁の濃淡
			if (param.TblEdgeWight.IsValid && param.TblEdgeContrast.IsValid)
			{
				ContrastEdge(canvas, 0, VpIF.LAYER_EDGE, param.TblEdgeWight, param.TblEdgeContrast);
			}
		}

		// フラクタルノイズでずらした位置の色を、フォーカスの重みで、エッジの分だけ控えて取り込む
		// (NumberOfLoops 回、ノイズは Refresh 回ごとに作り直す)
		private unsafe void Spread(VpBlotParam param, CoreBitmapLayer layer, CoreBitmapLayer field, int indexFocus, int indexEdge,
			CoreTable tblFocus, CoreTable tblEdge, int length, int frac, int seed)
		{
			// work is copied again at the start of every loop, so each pixel samples colours from
			// the previous iteration rather than from pixels already changed in this pass.
			CoreBitmapLayer work = new CoreBitmapLayer(0);
			work.Setup(layer.SizeX, layer.SizeY, 3);
			int refresh = CoreMath.Max(1, param.Refresh);

			for (int loop = 0; loop < param.NumberOfLoops; loop++)
			{
				param.Common.CancelToken.ThrowIfCancellationRequested();
				// Noise is rebuilt every refresh loops, and the seed advances by 2 per rebuild
				// because NoiseY uses s+1.
				if (loop % refresh == 0)
				{
					uint s = (uint)(param.Common.ImageID + RandomMagic + seed + 2 * (loop / refresh));
					NoiseX.Setup(frac / 100.0);
					NoiseY.Setup(frac / 100.0);
					NoiseX.New(layer.SizeX, layer.SizeY, false, s);
					NoiseY.New(layer.SizeX, layer.SizeY, false, s + 1);
				}
				work.Copy(layer, 3, 0, null, 0, null, null);
				fixed (byte* pl = &layer.Bitmap[0], pw = &work.Bitmap[0], pf = &field.Bitmap[0])
				{
					for (int y = 0; y < layer.SizeY; y++)
					{
						byte* l = pl + layer.GetIndex(0, y, 0);
						byte* f = pf + field.GetIndex(0, y, 0);
						for (int x = 0; x < layer.SizeX; x++)
						{
							// The focus weight, or 256 when that table is invalid, is reduced by
							// the edge table: focus 200 and edge 64 give 200*192/256 = 150. A
							// weight of zero or less skips the pixel.
							int w = tblFocus.IsValid ? tblFocus.Tbl[f[indexFocus]] : 256;
							if (tblEdge.IsValid) w = w * (256 - tblEdge.Tbl[f[indexEdge]]) / 256;
							if (w > 0)
							{
								// Noise 128 means no shift, and noise 192 with length 10 gives +5;
								// the resulting position is clamped to the layer.
								int sx = CoreMath.MinMax(x + (NoiseX.SmoothGet(x, y) - 128) * length / 128, 0, layer.SizeX - 1);
								int sy = CoreMath.MinMax(y + (NoiseY.SmoothGet(x, y) - 128) * length / 128, 0, layer.SizeY - 1);
								byte* s = pw + work.GetIndex(sx, sy, 0);
								for (int i = 0; i < 3; i++)
								{
									l[i] = (byte)(l[i] + (s[i] - l[i]) * w / 256);
								}
							}
							l += layer.SizeP;
							f += field.SizeP;
						}
					}
				}
			}
		}
	}
}
