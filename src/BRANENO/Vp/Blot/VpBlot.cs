using BRANENO.Vp.Base;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Table;
using BRANENO.Lib.MathEx;
using BRANENO.Lib.Noise;
using BRANENO.Lib.Geometric;

namespace BRANENO.Vp.Blot
{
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

	}
}
