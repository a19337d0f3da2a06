/*
 * Runs a chain of blur stages in place on the canvas held in the Bitmap field. Exe first copies
 * colour between channel sets 0-2 and 3-5 according to Channel. It then optionally drags colour
 * along the smoothest direction (Slick), smooths with edge-limited four-way sweeps (Gauss),
 * exaggerates local contrast against a blurred copy (Contrast), and blurs each colour channel with
 * table-shaped results (Blur). Finally, Output blends the two channel sets. Channel 9 indexes most
 * weight tables, channel 10 is scratch, and 11 is passed as the second channel to Bitmap.Blur.
 * Bitmap and the size fields are set only in Exe, so the other public methods rely on Exe having
 * run.
 */
using System;
using BRANENO.Vp.Base;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Table;
using BRANENO.Lib.MathEx;
using BRANENO.Lib.Color;
using BRANENO.Lib.Noise;
using BRANENO.Lib.Geometric;
using System.Security.Cryptography;

namespace BRANENO.Vp.Blur
{
	#region パラメータ
	/// <summary>
	/// BlurL, BlurH, SlickLen, SlickSkip and Spot are scaled by SizeR/400. Most tables are indexed
	/// by channel 9, but TblSpot is indexed by a difference, and TblBlurRgbL and TblBlurRgbH are
	/// applied through Bitmap.Table.
	/// </summary>
	public class VpBlurParam
	{
		public VpCommonParam Common;
		public int Channel;		// ぼかし対象チャンネル（0：カラー＋本体に反映、１：カラー、２：本体に反映）
		public int BlurL;
		public int BlurH;
		public int Soft;
		public int SoftMinW;
		public int SlickLoop;	// こすり回数
		public int SlickSkip;
		public int SlickDir;	// ぼかし方向数
		public int SlickLen;
		public int SlickMinLen;
		public int SlickCapa;
		public int Spot;	// 細密効果

		public CoreTable TblWight;
		public CoreTable TblBlurLH;
		public CoreTable TblBlurRgbL;
		public CoreTable TblBlurRgbH;
		public CoreTable TblSoftCapa;
		public CoreTable TblSlickLen;
		public CoreTable TblSlickCapa;
		public CoreTable TblSpot;
	}
	#endregion

	public partial class VpBlur
	{
		#region ぼかし
		/// <summary>
		/// Bit flags tested against Channel: ChannelInDst picks which CopyChannel order Exe runs
		/// between sets 0-2 and 3-5, and ChannelOutSrc makes Output write into 3-5 instead of 0-2.
		/// </summary>
		public const int ChannelInDst = 1;
		public const int ChannelOutSrc = 2;

		/// <summary>
		/// A single converter reused for every pixel on Contrast's negative-Spot path, so it holds
		/// no meaning between calls.
		/// </summary>
		private CoreColorXYZ Color = new CoreColorXYZ(1);
		private CoreBitmapLayer Bitmap;
		private int SizeX;
		private int SizeY;
		/// <summary>
		/// SizeP is the pointer step from one pixel to the next within a row; Gauss uses SizeL as
		/// the offset to its second neighbour.
		/// </summary>
		private int SizeP;
		private int SizeL;

		// 正常
		public void Exe(VpBlurParam param)
		{
			Bitmap = param.Common.Canvas;
			SizeX = Bitmap.SizeX;
			SizeY = Bitmap.SizeY;
			SizeL = Bitmap.SizeL;
			SizeP = Bitmap.SizeP;

			// チャンネルコピー
			if ((param.Channel & ChannelInDst) == 0)
			{
				Bitmap.CopyChannel(0, 3, 3);
			}
			else
			{
				Bitmap.CopyChannel(3, 0, 3);
			}

			// こすり
			if (param.SlickLoop > 0 && param.SlickLen != 0 && param.SlickDir > 0)
			{
				Slick(param);
			}

			// Cancellation is seen only between stages and inside Slick's loop, so a running
			// Gauss, Contrast or Blur always completes before a cancel takes effect.
			param.Common.CancelToken.ThrowIfCancellationRequested();

			// ソフト
			if (param.Soft > 0)
			{
				Gauss(param);
			}

			param.Common.CancelToken.ThrowIfCancellationRequested();

			// スポット
			if (param.Spot != 0)
			{
				Contrast(param);
			}

			param.Common.CancelToken.ThrowIfCancellationRequested();

			// ぼかし
			if (param.BlurL > 0 || param.BlurH > 0)
			{
				Blur(param);
			}

			param.Common.CancelToken.ThrowIfCancellationRequested();

			// パラメータ出力
			Output(param);
		}

		// こすり: 格子点ごとに色のばらつきが最も小さい向きへ絵具を引きずる
		// 長さ・間隔は対角 400 画素あたりの値、SlickMinLen より短い所と SlickCapa を超えて色が変わる所はこすらない
		public unsafe void Slick(VpBlurParam param)
		{
			CoreAngle angle = new CoreAngle();
			int numDir = CoreMath.MinMax(param.SlickDir, 1, 64);
			// Length and grid step scale with SizeR per 400, so SizeR 800 and SlickLen 20 give 40
			// pixels. The sign of SlickLen is ignored, and both values have a floor of 1.
			int length = CoreMath.Max(1, CoreMath.Abs(param.SlickLen) * Bitmap.SizeR / 400);
			int step = CoreMath.Max(1, param.SlickSkip * Bitmap.SizeR / 400);
			int[] dirX = new int[numDir];
			int[] dirY = new int[numDir];
			for (int d = 0; d < numDir; d++)
			{
				// The numDir directions are spaced evenly over the angle argument range 0 to 256.
				dirX[d] = angle.CosX(256 * d / numDir, 256);
				dirY[d] = angle.SinX(256 * d / numDir, 256);
			}

			fixed (byte* p = &Bitmap.Bitmap[0])
			{
				for (int loop = 0; loop < param.SlickLoop; loop++)
				{
					param.Common.CancelToken.ThrowIfCancellationRequested();
					// 回ごとに格子をずらす
					int ofs = step * loop / param.SlickLoop;
					for (int y = ofs; y < SizeY; y += step)
					{
						for (int x = (ofs * 3) % step; x < SizeX; x += step)
						{
							byte* p0 = p + Bitmap.GetIndex(x, y, 0);
							int len = length;
							int capa = param.SlickCapa;
							// Channel 9 scales length and capacity per grid point. Points shorter
							// than SlickMinLen, or shorter than one pixel, are skipped.
							if (param.TblSlickLen.IsValid) len = len * param.TblSlickLen.Tbl[p0[9]] / 256;
							if (param.TblSlickCapa.IsValid) capa = capa * param.TblSlickCapa.Tbl[p0[9]] / 256;
							if (len < param.SlickMinLen || len < 1) continue;

							// 最も色の変わらない向き
							int best = -1;
							// dev sums squared differences divided by 4 over 4 samples and 3
							// channels. This limit therefore accepts a direction whose mean
							// squared change per channel and sample is about capa squared or less.
							// Because the test uses <=, ties go to the later direction.
							int bestDev = 3 * capa * capa;
							for (int d = 0; d < numDir; d++)
							{
								int dev = 0;
								for (int s = 1; s <= 4; s++)
								{
									// The fourth sample falls where the drag ends, since
									// dirX*len*4/1024 equals dirX*len/256, so the samples sit at
									// the quarter points of the stroke.
									int sx = x + dirX[d] * len * s / 1024;
									int sy = y + dirY[d] * len * s / 1024;
									if (sx < 0 || sx >= SizeX || sy < 0 || sy >= SizeY)
									{
										// A direction with any sample outside the image gets the
										// largest possible deviation and is never chosen.
										dev = int.MaxValue;
										break;
									}
									byte* ps = p + Bitmap.GetIndex(sx, sy, 0);
									for (int i = 0; i < 3; i++)
									{
										dev += (ps[i] - p0[i]) * (ps[i] - p0[i]) / 4;
									}
								}
								if (dev <= bestDev)
								{
									bestDev = dev;
									best = d;
								}
							}
							if (best < 0) continue;

							// 始点の色を運びながら薄めていく
							int cb = p0[0], cg = p0[1], cr = p0[2];
							for (int k = 1; k <= len; k++)
							{
								byte* ps = p + Bitmap.GetIndex(x + dirX[best] * k / 256, y + dirY[best] * k / 256, 0);
								// The blend weight falls linearly from 128 toward 128/len; for len
								// 4 it runs 128, 96, 64, 32. The carried colour also moves a
								// quarter of the way toward each pixel it passes, so the stroke
								// fades and picks up the colours it crosses.
								int w = 128 * (len - k + 1) / len;
								ps[0] = (byte)(ps[0] + (cb - ps[0]) * w / 256);
								ps[1] = (byte)(ps[1] + (cg - ps[1]) * w / 256);
								ps[2] = (byte)(ps[2] + (cr - ps[2]) * w / 256);
								cb += (ps[0] - cb) / 4;
								cg += (ps[1] - cg) / 4;
								cr += (ps[2] - cr) / 4;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// With TblWight valid, each channel becomes channel 3+i moved toward channel i by TblWight
		/// of channel 9. Weight 256 yields channels 0-2 and weight 0 yields 3-5, and the result is
		/// written to 0-2, or to 3-5 when ChannelOutSrc is set. Without the table, the
		/// ChannelOutSrc case runs a CopyChannel between the sets and the other case changes
		/// nothing.
		/// </summary>
		public unsafe void Output(VpBlurParam param)
		{
			// ソースのチャンネル
			int indexSrc;
			if ((param.Channel & ChannelOutSrc) == 0)
			{
				indexSrc = 0;
			}
			else
			{
				indexSrc = 3;
			}

			// ブレンド
			if (param.TblWight.IsValid)
			{
				fixed (byte* p = &Bitmap.Bitmap[0])
				{
					for (int y = 0; y < SizeY; y++)
					{
						byte* pY = p + Bitmap.GetIndex(0, y, 0);
						for (int x = 0; x < SizeX; x++)
						{
							int waRgb = param.TblWight.Tbl[pY[9]];
							for (int i = 0; i < 3; i++)
							{
								pY[indexSrc + i] = (byte)(pY[3 + i] + (pY[i] - pY[3 + i]) * waRgb / 256);
							}
							pY += SizeP;
						}
					}
				}
			}
			else if (indexSrc != 0)
			{
				Bitmap.CopyChannel(indexSrc, 0, 3);
			}
		}

		/// <summary>
		/// The blur radius is |Spot| per 400 of SizeR. A positive Spot works on each colour channel
		/// separately. A negative Spot works on the L value of CoreColorXYZ and rebuilds RGB
		/// through SetHsl, keeping H and S unchanged.
		/// </summary>
		public unsafe void Contrast(VpBlurParam param)
		{
			int blurLength = CoreMath.Max(1, CoreMath.Abs(param.Spot) * Bitmap.SizeR / 400);
			int i, X, dif;

			// RGBそれぞれ
			if (param.Spot >= 0)
			{
				for (i = 0; i < 3; i++)
				{
					// 一時保存
					Bitmap.CopyChannel(10, i, 1);

					// ぼかしてRGBそれぞれに独立して拡張減少
					Bitmap.Blur(blurLength, 10, 11);

					fixed (byte* p = &Bitmap.Bitmap[0])
					{
						for (int y = 0; y < SizeY; y++)
						{
							byte* pY = p + Bitmap.GetIndex(0, y, 0);
							for (X = 0; X < SizeX; X++)
							{
								// The difference from the blurred value in channel 10 is pushed
								// further by TblSpot and clamped to 0..255: value 120, blurred 100
								// and TblSpot[20] of 10 give 130.
								dif = pY[i] - pY[10];
								if (dif != 0)
								{
									if (dif > 0)
									{
										dif = CoreMath.Min(255, pY[i] + param.TblSpot.Tbl[dif]);
									}
									else
									{
										dif = CoreMath.Max(0, pY[i] - param.TblSpot.Tbl[-dif]);
									}
									pY[i] = (byte)dif;
								}
								pY += SizeP;
							}
						}
					}
				}
			}
			else
			{
				fixed (byte* p = &Bitmap.Bitmap[0])
				{
					// 輝度化
					for (int y = 0; y < SizeY; y++)
					{
						byte* pY = p + Bitmap.GetIndex(0, y, 0);
						for (X = 0; X < SizeX; X++)
						{
							// SetRgb receives channels 2, 1 and 0 in that order, and the
							// write-back below uses the same mapping.
							Color.SetRgb(pY[2], pY[1], pY[0]);
							pY[10] = (byte)Color.L;
							pY += SizeP;
						}
					}

					// ぼかす
					Bitmap.Blur(blurLength, 10, 11);

					// 中低周波輝度
					for (int y = 0; y < SizeY; y++)
					{
						byte* pY = p + Bitmap.GetIndex(0, y, 0);
						for (X = 0; X < SizeX; X++)
						{
							Color.SetRgb(pY[2], pY[1], pY[0]);

							dif = Color.L - pY[10];
							if (dif != 0)
							{
								if (dif > 0)
								{
									Color.L = CoreMath.Min(255, Color.L + param.TblSpot.Tbl[dif]);
								}
								else
								{
									Color.L = CoreMath.Max(0, Color.L - param.TblSpot.Tbl[-dif]);
								}
								// Pixels with zero difference keep their original bytes and skip
								// the round trip through SetHsl.
								Color.SetHsl(Color.H, Color.S, Color.L);
								pY[2] = (byte)Color.R;
								pY[1] = (byte)Color.G;
								pY[0] = (byte)Color.B;
							}
							pY += SizeP;
						}
					}
				}
			}
		}

		// リニア
		public unsafe void Gauss(VpBlurParam param)
		{
			// Each loop runs four sweeps in different scan orders, and each pixel is averaged with
			// two neighbours the sweep has already updated, so smoothing spreads along the sweep
			// direction. TblSoftCapa is pinned without an IsValid check, so it must have an entry
			// for every channel 9 value.
			int soft = param.SoftMinW;	// 0～256
			fixed (byte* p = &Bitmap.Bitmap[0], tCapa = &param.TblSoftCapa.Tbl[0])
			{
				int y;

				// こする
				for (int loop = 0; loop < param.Soft; loop++)
				{
					// 右下を両辺加算
					Bitmap.CopyMargin();
					// This sweep skips the first row and column because it reads with minus
					// offsets; the sweeps that read with plus offsets start at SizeX-2 or SizeY-2
					// instead.
					for (y = 1; y < SizeY; y++)
					{
						byte* pY = p + Bitmap.GetIndex(1, y, 0);
						for (int x = 1; x < SizeX; x++)
						{
							int capa = tCapa[pY[9]];
							if (capa > 0)
							{
								int c = pY[0];
								int cU = *(pY - SizeP);
								int cL = *(pY - SizeL);
								int u = pY[1];
								int uU = *(pY - SizeP + 1);
								int uL = *(pY - SizeL + 1);
								int v = pY[2];
								int vU = *(pY - SizeP + 2);
								int vL = *(pY - SizeL + 2);
								// dif takes the larger neighbour difference per channel, weighted
								// 28, 151 and 77 for channels 0, 1 and 2. These weights sum to
								// 256, so dif stays within 0..255.
								int dif = (28 * System.Math.Max(System.Math.Abs(cU - c), System.Math.Abs(cL - c)) + 151 * System.Math.Max(System.Math.Abs(uU - u), System.Math.Abs(uL - u)) + 77 * System.Math.Max(System.Math.Abs(vU - v), System.Math.Abs(vL - v))) / 256;
								if (dif <= capa)
								{
									// The weight goes from 256 at dif 0 down to SoftMinW at dif
									// equal to capa: capa 40, dif 10 and SoftMinW 64 give 64 +
									// 192*30/40 = 208. Pixels above capa, or with capa 0, are left
									// alone, which also avoids dividing by zero.
									int weight = soft + (256 - soft) * (capa - dif) / capa;
									if (weight > 0)
									{
										pY[0] = (byte)(c + ((cU + cL) / 2 - c) * weight / 256);
										pY[1] = (byte)(u + ((uU + uL) / 2 - u) * weight / 256);
										pY[2] = (byte)(v + ((vU + vL) / 2 - v) * weight / 256);
									}
								}
							}
							pY += SizeP;
						}
					}

					// 左下を両辺加算
					Bitmap.CopyMargin();
					// The second sweep runs right to left and bottom to top, reading the plus
					// SizeP and plus SizeL neighbours.
					for (y = SizeY - 2; y >= 0; y--)
					{
						byte* pY = p + Bitmap.GetIndex(SizeX - 2, y, 0);
						for (int x = SizeX - 2; x >= 0; x--)
						{
							int capa = tCapa[pY[9]];
							if (capa > 0)
							{
								int c = pY[0];
								int cU = pY[SizeP];
								int cL = pY[SizeL];
								int u = pY[1];
								int uU = *(pY + SizeP + 1);
								int uL = *(pY + SizeL + 1);
								int v = pY[2];
								int vU = *(pY + SizeP + 2);
								int vL = *(pY + SizeL + 2);
								int dif = (28 * System.Math.Max(System.Math.Abs(cU - c), System.Math.Abs(cL - c)) + 151 * System.Math.Max(System.Math.Abs(uU - u), System.Math.Abs(uL - u)) + 77 * System.Math.Max(System.Math.Abs(vU - v), System.Math.Abs(vL - v))) / 256;
								if (dif <= capa)
								{
									int weight = soft + (256 - soft) * (capa - dif) / capa;
									if (weight > 0)
									{
										pY[0] = (byte)(c + ((cU + cL) / 2 - c) * weight / 256);
										pY[1] = (byte)(u + ((uU + uL) / 2 - u) * weight / 256);
										pY[2] = (byte)(v + ((vU + vL) / 2 - v) * weight / 256);
									}
								}
							}
							pY -= SizeP;
						}
					}

					// 右上を両辺加算
					Bitmap.CopyMargin();
					// The third sweep runs top to bottom but right to left, pairing plus SizeP
					// with minus SizeL.
					for (y = 1; y < SizeY; y++)
					{
						byte* pY = p + Bitmap.GetIndex(SizeX - 2, y, 0);
						for (int x = SizeX - 2; x >= 0; x--)
						{
							int capa = tCapa[pY[9]];
							if (capa > 0)
							{
								int c = pY[0];
								int cU = pY[SizeP];
								int cL = *(pY - SizeL);
								int u = pY[1];
								int uU = *(pY + SizeP + 1);
								int uL = *(pY - SizeL + 1);
								int v = pY[2];
								int vU = *(pY + SizeP + 2);
								int vL = *(pY - SizeL + 2);
								int dif = (28 * System.Math.Max(System.Math.Abs(cU - c), System.Math.Abs(cL - c)) + 151 * System.Math.Max(System.Math.Abs(uU - u), System.Math.Abs(uL - u)) + 77 * System.Math.Max(System.Math.Abs(vU - v), System.Math.Abs(vL - v))) / 256;
								if (dif <= capa)
								{
									int weight = soft + (256 - soft) * (capa - dif) / capa;
									if (weight > 0)
									{
										pY[0] = (byte)(c + ((cU + cL) / 2 - c) * weight / 256);
										pY[1] = (byte)(u + ((uU + uL) / 2 - u) * weight / 256);
										pY[2] = (byte)(v + ((vU + vL) / 2 - v) * weight / 256);
									}
								}
							}
							pY -= SizeP;
						}
					}

					// 左上を両辺加算
					Bitmap.CopyMargin();
					// The fourth sweep runs bottom to top and left to right, pairing minus SizeP
					// with plus SizeL.
					for (y = SizeY - 2; y >= 0; y--)
					{
						byte* pY = p + Bitmap.GetIndex(1, y, 0);
						for (int x = 1; x < SizeX; x++)
						{
							int capa = tCapa[pY[9]];
							if (capa > 0)
							{
								int c = pY[0];
								int cU = *(pY - SizeP);
								int cL = pY[SizeL];
								int u = pY[1];
								int uU = *(pY - SizeP + 1);
								int uL = *(pY + SizeL + 1);
								int v = pY[2];
								int vU = *(pY - SizeP + 2);
								int vL = *(pY + SizeL + 2);
								int dif = (28 * System.Math.Max(System.Math.Abs(cU - c), System.Math.Abs(cL - c)) + 151 * System.Math.Max(System.Math.Abs(uU - u), System.Math.Abs(uL - u)) + 77 * System.Math.Max(System.Math.Abs(vU - v), System.Math.Abs(vL - v))) / 256;
								if (dif <= capa)
								{
									int weight = soft + (256 - soft) * (capa - dif) / capa;
									if (weight > 0)
									{
										pY[0] = (byte)(c + ((cU + cL) / 2 - c) * weight / 256);
										pY[1] = (byte)(u + ((uU + uL) / 2 - u) * weight / 256);
										pY[2] = (byte)(v + ((vU + vL) / 2 - v) * weight / 256);
									}
								}
							}
							pY += SizeP;
						}
					}
				}
			}
		}

		/// <summary>
		/// Radii are per 400 of SizeR, so SizeR 800 and BlurL 10 give 20. A positive setting never
		/// yields less than 1, and zero or below disables that part.
		/// </summary>
		public unsafe void Blur(VpBlurParam param)
		{
			// チャンネル処理
			int blurRadiusL, blurRadiusH;
			if (param.BlurL > 0)
			{
				blurRadiusL = CoreMath.Max(1, param.BlurL * Bitmap.SizeR / 400);
			}
			else
			{
				blurRadiusL = 0;
			}

			if (param.BlurH > 0)
			{
				blurRadiusH = CoreMath.Max(1, param.BlurH * Bitmap.SizeR / 400);
			}
			else
			{
				blurRadiusH = 0;
			}

			// RGBそれぞれ
			for (int i = 0; i < 3; i++)
			{
				// The low part blurs channel i in place and then reshapes it with TblBlurRgbL.
				if (blurRadiusL > 0)
				{
					// ぼかす
					Bitmap.Blur(blurRadiusL, i, 11);

					// 加算
					Bitmap.Table(i, param.TblBlurRgbL.Tbl);
				}

				// The high part runs only when TblBlurLH is valid. CopyChannel pairs channel 3+i
				// with scratch channel 10, which may then be blurred with radius H and reshaped by
				// TblBlurRgbH. Channel i is then moved toward channel 10 by TblBlurLH of channel
				// 9, where 256 takes channel 10 fully.
				if (param.TblBlurLH.IsValid)
				{
					// 一時保存
					Bitmap.CopyChannel(10, 3 + i, 1);

					if (blurRadiusH > 0)
					{
						// ぼかす
						Bitmap.Blur(blurRadiusH, 10, 11);

						// 加算
						Bitmap.Table(10, param.TblBlurRgbH.Tbl);
					}

					// 中低周波輝度による混合
					fixed (byte* p = &Bitmap.Bitmap[0])
					{
						for (int y = 0; y < SizeY; y++)
						{
							byte* pY = p + Bitmap.GetIndex(0, y, 0);
							for (int x = 0; x < SizeX; x++)
							{
								int weightLH = param.TblBlurLH.Tbl[pY[9]];
								pY[i] = (byte)(pY[i] + (pY[10] - pY[i]) * weightLH / 256);
								pY += SizeP;
							}
						}
					}
				}
			}
		}
		#endregion
	}
}
