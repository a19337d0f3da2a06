/*
 * Reduces an image to a small palette of colour codes, then smooths the code map. Exe clamps the
 * colour count, builds the palette from the Abstract bitmap and writes a code per pixel into layer
 * 6 of Canvas. It can then coarsen each code according to the per-pixel value in layer 9, and runs
 * two filters that use layer 10 as scratch. It ends with Abstract.CopyNearest reading layer 6.
 * LevelPalette and WorkHist are instance state, so calls on one instance must not overlap.
 */
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Palette;
using BRANENO.Lib.Table;
using BRANENO.Lib.MathEx;

using BRANENO.Vp.Base;

namespace BRANENO.Vp.Low
{
	/// <summary>
	/// Settings for one Exe call; the two tables are indexed by the byte in Canvas layer 9.
	/// </summary>
	public class VpLowParam
	{
		public VpCommonParam Common;

		/// <summary>
		/// Lowest colour count TransLevelPalette may reduce a pixel to, clamped into [2,
		/// NumberOfColor].
		/// </summary>
		public int MinPalette;
		/// <summary>
		/// Clamped by Exe into [2, MAX_COLOR - 1].
		/// </summary>
		public int MaxPalette;
		/// <summary>
		/// Bit set of the OPTION_ constants.
		/// </summary>
		public int Option;
		/// <summary>
		/// Number of majority-filter passes; zero skips the filter.
		/// </summary>
		public int FilterMajor;
		/// <summary>
		/// Number of symmetric-filter passes; zero skips the filter.
		/// </summary>
		public int FilterSymmetric;

		public int ClusterMinD;

		public CoreTable TblPalette;
		public CoreTable TblFilter;
	}

	public partial class VpLow
	{
		/// <summary>
		/// Sizes LevelPalette and WorkHist, so the palette is capped at MAX_COLOR - 1 colours.
		/// </summary>
		const int MAX_COLOR = 16;

		const int OPTION_MASK = 0x01;
		const int OPTION_FIXPALETTE = 0x02;
		const int OPTION_INPUT_DST = 0x04;

		public CorePalette Palette = new CorePalette();
		/// <summary>
		/// Row L maps each original code to its replacement when only about L + 2 colours remain;
		/// row NumberOfColor - 2 is the identity.
		/// </summary>
		byte[,] LevelPalette = new byte[MAX_COLOR, MAX_COLOR];
		/// <summary>
		/// Histogram copy that absorbs the counts of merged colours while LevelPalette is built.
		/// </summary>
		int[] WorkHist = new int[MAX_COLOR];

		public void Exe(VpLowParam param)
		{
			int maxColor = CoreMath.MinMax(param.MaxPalette, 2, MAX_COLOR - 1);
			int layerR = 5;
			int layerG = 4;
			int layerB = 3;
			bool flgFixPalette = false;

			if ((param.Option & OPTION_FIXPALETTE) != 0)
			{
				flgFixPalette = true;
			}
			// With this option the colour layers are read from 2, 1, 0 after copying Canvas into
			// Abstract, instead of 5, 4, 3.
			if ((param.Option & OPTION_INPUT_DST) != 0)
			{
				param.Common.Abstract.Copy(param.Common.Canvas, 3, 0
					, null, 0, null, null);

				layerR = 2;
				layerG = 1;
				layerB = 0;
			}
			Palette.Setup(param.Common.Abstract , maxColor
				, 2, 1, 0, 2, param.ClusterMinD
				, 20, 2, 2, flgFixPalette
				);
			// Cancellation is checked between stages, so a cancelled run leaves Canvas partly
			// processed.
			param.Common.CancelToken.ThrowIfCancellationRequested();
			Palette.MakeCode(param.Common.Canvas , 6 , layerR, layerG
				, layerB, -1);
			Palette.MakeBackCode(param.Common.Canvas , 6);
			// A flat table would give every pixel the same level, so it is skipped.
			if (param.TblPalette.IsValid && !param.TblPalette.IsFlat)
			{
				TransLevelPalette(param.Common.Canvas, 6, 9, param.MinPalette
					, param.TblPalette);
			}
			param.Common.CancelToken.ThrowIfCancellationRequested();
			if (param.FilterMajor > 0)
			{
				Major(param);
			}
			param.Common.CancelToken.ThrowIfCancellationRequested();
			if (param.FilterSymmetric > 0)
			{
				Symmetric(param);
			}
			param.Common.Abstract.CopyNearest(param.Common.Canvas, 1, 3, null, 6, null, null);
		}
		/// <summary>
		/// Builds LevelPalette by repeatedly merging the closest pair of still-used colours, then
		/// picks a row per pixel from its focus value.
		/// </summary>
		unsafe public void TransLevelPalette(CoreBitmapLayer bitmap, int layerCode, int layerFocus, int minPal, CoreTable tblPalette)
		{
			int maxLevel = Palette.NumberOfColor - 2;
			int iMinLevel = CoreMath.MinMax(minPal, 2, Palette.NumberOfColor) - 2;
			int i, j;
			for (j = 0; j < Palette.NumberOfPalette; j++)
			{
				WorkHist[j] = Palette.Histgram[j];
				LevelPalette[maxLevel, j] = (byte)j;
			}
			// Each row copies the row above and adds one merge, so row maxLevel - i has had i
			// merges.
			for (i = 1; i <= maxLevel; i++)
			{
				for (j = 0; j < Palette.NumberOfPalette; j++)
				{
					LevelPalette[maxLevel - i, j] = LevelPalette[maxLevel - i + 1, j];
				}
				int distance;
				int distanceOnMin = 256;
				int iMin0 = 0, iMin1 = 0, codeMin0 = 0, codeMin1 = 0, index0, index1;

				// Only colours with a nonzero count take part; merged colours had their count
				// zeroed.
				for (index0 = 0; index0 < Palette.NumberOfColor; index0++)
				{
					if (WorkHist[index0] > 0)
					{
						int c0 = LevelPalette[maxLevel - i, index0];

						for (index1 = index0 + 1; index1 < Palette.NumberOfColor; index1++)
						{
							if (WorkHist[index1] > 0)
							{
								int c1 = LevelPalette[maxLevel - i, index1];

								distance = Palette.GetDistance(c0, c1);
								if (distance < distanceOnMin)
								{
									distanceOnMin = distance;
									iMin0 = index0;
									iMin1 = index1;

									codeMin0 = c0;
									codeMin1 = c1;
								}
							}
						}
					}
				}

				// The colour with fewer pixels is folded into the one with more, which keeps the
				// larger count.
				if (WorkHist[iMin0] < WorkHist[iMin1])
				{
					CoreMath.Swap(ref codeMin0, ref codeMin1);
					CoreMath.Swap(ref iMin0, ref iMin1);
				}
				for (j = 0; j < Palette.NumberOfColor; j++)
				{
					if (LevelPalette[maxLevel - i, j] == (byte)codeMin1)
					{
						LevelPalette[maxLevel - i, j] = (byte)codeMin0;

						WorkHist[iMin0] += WorkHist[j];
						WorkHist[j] = 0;
					}
				}
			}
			int x, y;
			fixed (byte* pBitmap = &bitmap.Bitmap[0])
			{
				for (y = 0; y < bitmap.SizeY; y++)
				{
					byte* pBitmapY = pBitmap + bitmap.GetIndex(0, y, 0);

					for (x = 0; x < bitmap.SizeX; x++)
					{
						int code = pBitmapY[layerCode];
						int focus = pBitmapY[layerFocus];

						// Example: 10 colours gives maxLevel 8; minPal 4 gives iMinLevel 2. A
						// table value of 255 gives level 2 + 6*256/256 = 8, the full palette, and
						// 0 gives 2 + 6/256 = 2, four colours. Table bytes never exceed 255, so
						// level stays at most maxLevel.
						int level = iMinLevel + ((maxLevel - iMinLevel) * (tblPalette.Tbl[focus] + 1) / 256);
						pBitmapY[layerCode] = LevelPalette[level, code];
						pBitmapY += bitmap.SizeP;
					}
				}
			}
		}
		//----
		// 多数決フィルタ: 3x3 近傍で最も多いコードに置き換える (FilterMajor 回、TblFilter はフォーカス別の回数)
		unsafe public void Major(VpLowParam param)
		{
			CoreBitmapLayer bitmap = param.Common.Canvas;
			// Byte offsets of the 3x3 neighbourhood: SizeL steps a row, SizeP a pixel.
			int[] ofs = {
				-bitmap.SizeL - bitmap.SizeP, -bitmap.SizeL, -bitmap.SizeL + bitmap.SizeP,
				-bitmap.SizeP, 0, bitmap.SizeP,
				bitmap.SizeL - bitmap.SizeP, bitmap.SizeL, bitmap.SizeL + bitmap.SizeP };
			int[] count = new int[256];
			bool flgTbl = param.TblFilter.IsValid;

			fixed (byte* pBitmap0 = &bitmap.Bitmap[0], pTbl = &param.TblFilter.Tbl[0])
			{
				for (int iter = 0; iter < param.FilterMajor; iter++)
				{
					// 6 → 10 に多数決、10 → 6 に戻す
					for (int y = 1; y < bitmap.SizeY - 1; y++)
					{
						byte* pBitmap = pBitmap0 + bitmap.GetIndex(1, y, 0);
						for (int x = 1; x < bitmap.SizeX - 1; x++)
						{
							byte code = pBitmap[6];
							// Gates the pass by focus. With FilterMajor 4 and a table value of 128
							// the limit is 2, so passes 0 to 2 run. Because of <= every pixel gets
							// pass 0.
							if (!flgTbl || iter <= param.FilterMajor * pTbl[pBitmap[9]] / 256)
							{
								int best = 0;
								// Only the nine counters about to be used are cleared, not all
								// 256.
								for (int n = 0; n < ofs.Length; n++)
								{
									count[pBitmap[6 + ofs[n]]] = 0;
								}
								for (int n = 0; n < ofs.Length; n++)
								{
									int c = pBitmap[6 + ofs[n]];
									count[c]++;
									// A tie keeps the centre code; otherwise the first code to
									// reach the top count wins.
									if (count[c] > best || (count[c] == best && c == pBitmap[6]))
									{
										best = count[c];
										code = (byte)c;
									}
								}
							}
							pBitmap[10] = code;
							pBitmap += bitmap.SizeP;
						}
					}
					// Results go to layer 10 first so every vote in a pass reads unmodified
					// neighbours.
					for (int y = 1; y < bitmap.SizeY - 1; y++)
					{
						byte* pBitmap = pBitmap0 + bitmap.GetIndex(1, y, 0);
						for (int x = 1; x < bitmap.SizeX - 1; x++)
						{
							pBitmap[6] = pBitmap[10];
							pBitmap += bitmap.SizeP;
						}
					}
				}
			}
		}
		/// <summary>
		/// For each interior pixel, takes the code of the first listed neighbour pair whose two
		/// codes match, or keeps its own code if none match.
		/// </summary>
		unsafe public void Symmetric(VpLowParam param)
		{
			CoreBitmapLayer bitmap = param.Common.Canvas;

			int ofs00p = bitmap.SizeP;
			int ofs0lp = bitmap.SizeL + bitmap.SizeP;
			int ofs0l0 = bitmap.SizeL;
			int ofs0ln = bitmap.SizeL - bitmap.SizeP;
			int ofs00n = -bitmap.SizeP;
			int ofs0nn = -bitmap.SizeL - bitmap.SizeP;
			int ofs0n0 = -bitmap.SizeL;
			int ofs0np = -bitmap.SizeL + bitmap.SizeP;

			// The first four pairs are opposite neighbours through the centre; the remaining eight
			// pair each corner with an edge neighbour not adjacent to it.
			int[] ofsPair0 = { ofs00n, ofs0n0, ofs0nn, ofs0np, ofs0nn, ofs0nn, ofs0np, ofs0np, ofs0ln, ofs0ln, ofs0lp, ofs0lp };
			int[] ofsPair1 = { ofs00p, ofs0l0, ofs0lp, ofs0ln, ofs00p, ofs0l0, ofs00n, ofs0l0, ofs00p, ofs0n0, ofs00n, ofs0n0 };

			fixed (byte* pBitmap0 = &bitmap.Bitmap[0], pTbl = &param.TblFilter.Tbl[0])
			{
				int x, y, n;
				int iter;
				int layerIn, layerOut;
				byte code;
				byte* pBitmap;
				bool flgTbl = param.TblFilter.IsValid;

				for (iter = 0; iter < param.FilterSymmetric; iter++)
				{
					layerIn = 6;
					layerOut = 10;
					for (y = 1; y < bitmap.SizeY - 1; y++)
					{
						pBitmap = pBitmap0 + bitmap.GetIndex(1, y, 0);
						for (x = 1; x < bitmap.SizeX - 1; x++)
						{
							code = pBitmap[layerIn];
							if (!flgTbl || iter <= param.FilterSymmetric * pTbl[pBitmap[9]] / 256)
							{
								for (n = 0; n < ofsPair0.Length; n++)
								{
									if (pBitmap[layerIn + ofsPair0[n]] == pBitmap[layerIn + ofsPair1[n]])
									{
										code = pBitmap[layerIn + ofsPair0[n]];
										break;
									}
								}
							}
							pBitmap[layerOut] = code;
							pBitmap += bitmap.SizeP;
						}
					}

					// The second sweep reads layer 10 and writes back to layer 6, in reverse
					// order. Each iteration is therefore two filter sweeps, and the result ends in
					// layer 6.
					layerIn = 10;
					layerOut = 6;
					for (y = bitmap.SizeY - 2; y >= 1; y--)
					{
						pBitmap = pBitmap0 + bitmap.GetIndex(bitmap.SizeX - 2, y, 0);
						for (x = bitmap.SizeX - 2; x >= 1; x--)
						{
							code = pBitmap[layerIn];
							if (!flgTbl || iter <= param.FilterSymmetric * pTbl[pBitmap[9]] / 256)
							{
								for (n = 0; n < ofsPair0.Length; n++)
								{
									if (pBitmap[layerIn + ofsPair0[n]] == pBitmap[layerIn + ofsPair1[n]])
									{
										code = pBitmap[layerIn + ofsPair0[n]];
										break;
									}
								}
							}
							pBitmap[layerOut] = code;
							pBitmap -= bitmap.SizeP;
						}
					}
				}
			}
		}
	}
}
