/*
 * Builds a small analysis image of a picture, with twelve byte channels per pixel, and fills it in
 * stages: brush-smoothed colour, palette code, skin weight, texture, edge strength, a focus map,
 * foreground rectangles and a foreground mask. Setup is the entry point. It scales the picture
 * into Abstract and runs the stages in a fixed order up to the requested level. Later stages read
 * channels that earlier ones wrote: edges subtract texture, focus combines edge, skin and texture,
 * and regions average focus. The LAYER_WORK channels are scratch space reused from stage to stage.
 * The Seed and Stroke arrays are shared by both scanline flood fills, so SkinFill must not run
 * between SetupRegion and the contour scoring. Results stay in public fields: FocusPoint,
 * AwareRect with its scores, AwareElement colour lists, the LAYER_MASK channel and MaskScore.
 */
using System;
using System.Linq;

using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Color;
using BRANENO.Lib.Geometric;
using BRANENO.Lib.Palette;
using BRANENO.Lib.Table;
using BRANENO.Lib.ProgBase;
using BRANENO.Lib.MathEx;

namespace BRANENO.Lib.Abstract
{
	public partial class CoreAbstract
	{
		/// <summary>
		/// Setup compares Level with &gt;=, so each level also runs the stages of the lower ones,
		/// and the colour, code and skin stages run at any level.
		/// </summary>
		public const int LEVEL_FOCUS = 1;//フォーカスマップだけ生成
		public const int LEVEL_AWARE = 2;//認識レクタングルまで生成
		public const int LEVEL_MASK = 3;//画像の３領域マスクまで生成

		public const int LAYER_MARGIN = 8;

		/// <summary>
		/// Each pixel holds NUM_LAYER bytes; pointer loops step by Abstract.SizeP between pixels
		/// and add a LAYER_ constant to reach a channel, so every LAYER_ value must stay below
		/// NUM_LAYER.
		/// </summary>
		public const int NUM_LAYER = 12;//アブストラクト画像のチャンネル数
		/// <summary>
		/// MakeDir writes the smoothed colour back into channels 0-2, and later code reads them in
		/// the order SetRgb(channel 2, channel 1, channel 0).
		/// </summary>
		public const int LAYER_BLUE = 0;//各コードにおける黒色率
		public const int LAYER_GREEN = 1;//各コードにおける緑色率
		public const int LAYER_RED = 2;//各コードにおける赤色率
		public const int LAYER_CODE = 3;//全体コード(0-63)
		public const int LAYER_SKIN = 4;//肌色率
		public const int LAYER_EDGE = 5;//エッジ率
		public const int LAYER_TEXTURE = 6;//テクスチャー率
		public const int LAYER_FOCUS = 7;//フォーカス値(0-255)
		public const int LAYER_MASK = 8;//判定マスク領域
		/// <summary>
		/// Scratch channels: MakeDir's buffer, the blur and morphology calls, the flood-fill
		/// visited marks and the contour mask all reuse them, so their contents do not carry from
		/// one stage to the next.
		/// </summary>
		public const int LAYER_WORK1 = 9;
		public const int LAYER_WORK2 = 10;
		public const int LAYER_WORK3 = 11;
		/// <summary>
		/// Flag bits on the code channel: BIT_FLAG1 marks pixels already taken by RegionFill and is
		/// cleared at the end of SetupRegion, and BIT_FLAG2 is set by SetMaskIntoCode; MASK_CODE
		/// strips both, leaving codes 0-63, which covers the MAX_CODE 48 palette entries.
		/// </summary>
		public const int BIT_FLAG1 = 0x80;
		public const int BIT_FLAG2 = 0x40;
		public const int MASK_CODE = 0x3f;//コードマスク
		public const int MAX_CODE = 48;//パレットの色数
		/// <summary>
		/// Caps both the aware rectangles MakeAware keeps and the user focus rectangles Setup
		/// copies.
		/// </summary>
		public const int MAX_RECT = 8;
		/// <summary>
		/// MakeAware keeps at most this many codes per side in AwareElement; it is also passed to
		/// Palette.Setup.
		/// </summary>
		public const int MAX_ELEMENT = 16;//色の塊
		/// <summary>
		/// MakeFocusPoint cuts the image into this many columns and rows and yields at most one
		/// point per cell, hence the 36 FocusPoint entries.
		/// </summary>
		public const int NUM_FOCUS_GRID = 6;//NUM_FOCUS_GRID×NUM_FOCUS_GRIDの格子によるフォーカスレベルマップで認識
		public const int RADIUS_DEVIDE = 64;

		/// <summary>
		/// Region.Status values: MakeContour sets 1 for fore and 0 for back, ScoreContour tests
		/// them, and MakeAware uses them as side indices.
		/// </summary>
		public const int CONTOUR_BACK = 0;
		public const int CONTOUR_FORE = 1;
		
		/// <summary>
		/// Length in use of the radius tables; Setup rebuilds them only when its size argument
		/// differs from this, and RegionFill and MakeFocus index them with Size*x/SizeX, which
		/// stays in 0..Size-1 for x below SizeX.
		/// </summary>
		public int Size;//生成可能最大サイズ
		/// <summary>
		/// Diagonal of the abstract in pixels, used to scale the skin closing and the focus blur;
		/// 400 by 300 gives 500.
		/// </summary>
		public int SizeR;//対角距離
		public int SizeX;
		public int SizeY;
		/// <summary>
		/// Setup sets 1, and MakeDir then replaces it with the value of GetSoftImageID.
		/// </summary>
		public uint ImageID;

		/// <summary>
		/// Setup sizes this to SizeX by SizeY with NUM_LAYER channels; every stage reads and writes
		/// its Bitmap in place.
		/// </summary>
		public CoreBitmapLayer Abstract = new CoreBitmapLayer(LAYER_MARGIN);
		public CorePalette Palette = new CorePalette();

		/// <summary>
		/// Codes found inside (row CONTOUR_FORE) and outside (row CONTOUR_BACK) the aware
		/// rectangles, most frequent first; NumberOfAwareElement tells how many entries of each row
		/// MakeAware filled.
		/// </summary>
		public int[] NumberOfAwareElement = new int[2];
		public AbstractElementSt[,] AwareElement = new AbstractElementSt[2, MAX_ELEMENT];

		public CoreRect AwareWholeRect = new CoreRect();//前景認識結果をすべて含む最小サイズのレクタングル
		public CoreRectSt[] AwareRect = new CoreRectSt[MAX_RECT];//最大8個の前景認識レクタングル。８個を上限として認識するのであって、必ずしも格納される訳ではない。
		/// <summary>
		/// Per-mille share of focus for the AwareRect entry with the same index.
		/// </summary>
		public int[] ScoreAwareRect = new int[MAX_RECT];
		public int MaskScore;

		public int NumberOfAwareRect;//実際に認識されたレクタングル個数

		private const int BitDone = 0x80;

		private CoreTable Table = new CoreTable();

		public int NumberOfFocusPoint;

		public CorePointSt[] FocusPoint = new CorePointSt[NUM_FOCUS_GRID * NUM_FOCUS_GRID];//使用中は最高輝度を持つ認識結果。

		public int NumberOfFocusRect;
		/// <summary>
		/// Setup stores these already rescaled from original pixels to abstract pixels.
		/// </summary>
		public CoreRect[] FocusRect = new CoreRect[MAX_RECT];//使用中はユーザーが指定するレクタングル。最大８個を上限として指定されるが、実際に指定された個数が格納されている。
		public int[] FocusRotation = new int[MAX_RECT];
		public int FocusRectScale;

		/// <summary>
		/// The eight neighbour directions in a fixed order; the even indices are the four axis
		/// directions, which MakeTexture picks with n*2.
		/// </summary>
		private int[] VecX = new int[] { 1, 1, 0, -1, -1, -1, 0, 1 };
		private int[] VecY = new int[] { 0, 1, 1, 1, 0, -1, -1, -1 };
		/// <summary>
		/// Byte offsets in Abstract.Bitmap for one step in each VecX/VecY direction; Setup refills
		/// them after Abstract.Setup because they depend on SizeP and SizeL.
		/// </summary>
		private int[] VecP = new int[8];//Vec.P

		private CoreColorXYZ Color = new CoreColorXYZ(1);
		private CoreConstPalette ConstPalette = new CoreConstPalette();

		/// <summary>
		/// Distance-from-middle curves over 0..Size-1, cubic and square, scaled to 0-255; Setup
		/// shows worked values.
		/// </summary>
		private byte[] Radius3 = new byte[400];
		private byte[] Radius2 = new byte[400];
		/// <summary>
		/// Lookup tables indexed by a 0-255 value, filled from Sigmoid curves by the constructor
		/// (FocusTblSpecify by MakeFocusSpecify).
		/// </summary>
		private byte[] FocusTblDistD = new byte[256];
		private byte[] FocusTblDistU = new byte[256];
		private byte[] FocusTblTexture = new byte[256];
		private byte[] FocusTblEdge = new byte[256];
		private byte[] FocusTblCorH = new byte[256];
		private byte[] FocusTblCorL = new byte[256];
		private byte[] FocusTblSpecify = new byte[256];
		/// <summary>
		/// Regions found by SetupRegion; each one points into Stroke through IndexStroke and
		/// NumberOfStroke.
		/// </summary>
		private AbstractRegionSt[] Region = new AbstractRegionSt[1000];
		private int NumberOfRegion;
		/// <summary>
		/// Horizontal runs recorded by the flood fills. SkinFill resets the count for each lump,
		/// while SetupRegion resets it once and keeps the runs of every region for ScoreContour to
		/// repaint.
		/// </summary>
		private CoreStrokeSt[] Stroke = new CoreStrokeSt[1000];
		private int NumberOfStroke;
		/// <summary>
		/// Stack of pending run starts for both flood fills; it grows by 1000 whenever it fills up.
		/// </summary>
		private CorePointSt[] Seed = new CorePointSt[1000];
		private int NumberOfSeed;
		private CoreTable TableSpace = new CoreTable();
		private int Level;

		/// <summary>
		/// Each Sigmoid call reshapes the one shared Table and Out copies it into a byte array, so
		/// every Out must directly follow its own Sigmoid call.
		/// </summary>
		public CoreAbstract()
		{
			NumberOfAwareRect = 0;
			NumberOfFocusPoint = 0;
			NumberOfStroke = 0;
			NumberOfSeed = 0;
			NumberOfAwareElement[0] = 0;
			NumberOfAwareElement[1] = 0;

			Table.IsValid = true;

			Table.Sigmoid(0.01, 1.0, 0, 1.0);
			Table.Out(FocusTblDistD);
			Table.Sigmoid(0.01, 0, 0, 1.0);
			Table.Out(FocusTblDistU);

			Table.Sigmoid(0.04, 0.2, 1.0, 0.1);
			Table.Out(FocusTblTexture);

			Table.Sigmoid(0.04, 0.5, 1.0, 0.5);
			Table.Out(FocusTblEdge);

			Table.Sigmoid(0.03, 0.3, 0, 1.0);
			Table.Out(FocusTblCorH);
			Table.Sigmoid(0.03, 1.0, 0, 1.0);
			Table.Out(FocusTblCorL);

			// Default falloff width for MakeFocusSpecify; Setup leaves it unchanged.
			FocusRectScale = 800;
			for (int n = 0; n < MAX_RECT; n++)
			{
				// Setup writes into these objects, so all MAX_RECT slots are created here.
				FocusRect[n] = new CoreRect();
			}
		}

		/// <summary>
		/// Takes SizeX and SizeY from a size by size rectangle that CorrectProportion fits to the
		/// original's proportions, each at least 10, and then runs the stages. When focusRect is
		/// given it must hold at least numberOfFocusRect entries (capped at 8), and so must
		/// focusRotation when given. A progress whose Step returns false stops the run after that
		/// stage and leaves the later channels as they were.
		/// </summary>
		public void Setup(CoreBitmapLayer original, int level = LEVEL_MASK, int size = 400, int numberOfFocusRect = 0, CoreRect[] focusRect = null, int[] focusRotation = null, CoreProgBase progress = null)
		{
			CoreRect rect = new CoreRect();
			Level = level;

			ImageID = 1;//リニアUV図として扱われるGetPatchRgb()用の符号により、１以外はNG。
			rect.Set(0, 0, size, size);
			rect.CorrectProportion(original.SizeX, original.SizeY, CoreRect.ProportionType.Normal);
			SizeX = CoreMath.Max(10, rect.Width());
			SizeY = CoreMath.Max(10, rect.Height());
			SizeR = (int)Math.Sqrt(SizeX * SizeX + SizeY * SizeY);

			Abstract.Setup(SizeX, SizeY, NUM_LAYER);
			Abstract.CopyNearest(original, 3);

			NumberOfAwareRect = 0;
			NumberOfFocusPoint = 0;

			NumberOfStroke = 0;
			NumberOfSeed = 0;

			NumberOfFocusRect = 0;
			if (focusRect != null)
			{
				// Rectangles are rescaled by integer multiply then divide; x1 = 800 on a 1600-wide
				// original with SizeX 400 becomes 200.
				NumberOfFocusRect = CoreMath.Min(MAX_RECT, numberOfFocusRect);
				for (int n = 0; n < NumberOfFocusRect; n++)
				{
					FocusRect[n].x1 = SizeX * focusRect[n].x1 / original.SizeX;
					FocusRect[n].y1 = SizeY * focusRect[n].y1 / original.SizeY;
					FocusRect[n].x2 = SizeX * focusRect[n].x2 / original.SizeX;
					FocusRect[n].y2 = SizeY * focusRect[n].y2 / original.SizeY;
					if (focusRotation != null)
					{
						FocusRotation[n] = focusRotation[n];
					}
					else
					{
						FocusRotation[n] = 0;
					}
				}
			}

			// The radius tables depend only on Size, so they are rebuilt only when it changes;
			// they grow to Size entries when Size exceeds their length, and otherwise keep their
			// length and use the first Size entries.
			if (size != Size)
			{
				Size = size;
				if (Size > Radius2.Length)
				{
					System.Array.Resize(ref Radius3, Size);
					System.Array.Resize(ref Radius2, Size);
				}

				int i, j;
				double d, a;
				d = 3.0;
				j = Size / 2;
				a = Math.Pow(j, d);
				for (i = 0; i < Size; i++)
				{
					// Radius3[i] = 255 x (|i - j| / j)^3 with j = Size/2, capped at 255; for Size
					// 400, i = 0 gives 255, i = 100 gives 31 and i = 200 gives 0.
					Radius3[i] = (byte)(CoreMath.Min(255.0, 255.0 * Math.Pow(Math.Abs(i - j), d) / a));
				}
				d = 2.0;
				j = Size / 2;
				a = Math.Pow(j, d);
				for (i = 0; i < Size; i++)
				{
					// Same shape with a square: for Size 400, i = 100 gives 63.
					Radius2[i] = (byte)(CoreMath.Min(255.0, 255.0 * Math.Pow(Math.Abs(i - j), d) / a));
				}
			}

			for (int i = 0; i < 8; i++)
			{
				// Offsets depend on the layout that Abstract.Setup has just made, so they are
				// recomputed on every Setup.
				VecP[i] = VecX[i] * Abstract.SizeP + VecY[i] * Abstract.SizeL;
			}

			// The count must match the Step calls below: three for colour, code and skin, three
			// more for the focus stages, and one each for aware and mask.
			if (progress != null)
			{
				progress.NumberOfCalls += 3;
				if (Level >= LEVEL_FOCUS)
				{
					progress.NumberOfCalls += 3;
				}
				if (Level >= LEVEL_AWARE)
				{
					progress.NumberOfCalls += 1;
				}
				if (Level >= LEVEL_MASK)
				{
					progress.NumberOfCalls += 1;
				}
			}

			// Order matters: MakeDir smooths the colour that MakeCode and MakeSkin read, and
			// MakeEdge subtracts the texture that MakeTexture writes just before it.
			MakeDir();
			if (progress != null && progress.Step() == false)
			{
				return;
			}

			MakeCode();
			if (progress != null && progress.Step() == false)
			{
				return;
			}

			MakeSkin();
			if (progress != null && progress.Step() == false)
			{
				return;
			}

			if (Level >= LEVEL_FOCUS)
			{
				MakeTexture();
				MakeEdge();
				if (progress != null && progress.Step() == false)
				{
					return;
				}

				// These two calls rework LAYER_CODE after MakeTexture has read it, so texture sees
				// the codes as MakeCode left them.
				Abstract.CodeSymmetric12(1, LAYER_CODE, LAYER_WORK1);
				Abstract.CodeMajor(1, LAYER_CODE, Palette.NumberOfPalette);
				if (progress != null && progress.Step() == false)
				{
					return;
				}

				// MakeFocus needs the edge, skin and texture channels, and MakeFocusPoint and
				// every later stage read the focus it writes.
				MakeFocus();
				MakeFocusPoint();
				if (progress != null && progress.Step() == false)
				{
					return;
				}
			}

			if (Level >= LEVEL_AWARE)
			{
				MakeAware();
				if (progress != null && progress.Step() == false)
				{
					return;
				}
			}

			if (Level >= LEVEL_MASK)
			{
				// SetupRegion reads LAYER_FOCUS and records the strokes that MakeContour's scoring
				// repaints, so it runs after MakeFocus and after the last SkinFill.
				SetupRegion();
				MakeContour();
				if (progress != null)
				{
					progress.Step();
				}
			}
		}

		//*** Pickup()用 *******************************************************************************************************

		public int GetValue(int x, int y, int indexLayer, int sizeCanvasX, int sizeCanvasY)
		{
			// Maps a point on a canvas of the given size to the proportional abstract pixel and
			// clamps it; x = 799 on an 800-wide canvas with SizeX 400 reads column 399.
			int xp, yp;
			xp = SizeX * x / sizeCanvasX;
			yp = SizeY * y / sizeCanvasY;
			xp = CoreMath.MinMax(xp, 0, SizeX - 1);
			yp = CoreMath.MinMax(yp, 0, SizeY - 1);
			return (Abstract.Bitmap[Abstract.GetIndex(xp, yp, indexLayer)]);
		}


		//*** 画像方向性（ブラシ方向）の生成 *********************************************************************

		public void MakeDir()
		{
			// For each pixel, tries the directions whose point four steps away lies inside the
			// picture, takes the five pixels from it along that direction, and keeps the mean
			// colour of the direction whose summed blue, green and red variance is lowest. The
			// means are buffered in the work channels and copied back in a second pass, so every
			// pixel is judged on unsmoothed colours.
			int x, y, rr, gg, bb, n, p, xn, yn, pn, rd;
			int rrn, ggn, bbn, variance, minVariance, srr, sgg, sbb, rr2, gg2, bb2;

			unsafe
			{
				fixed (byte* pb = &Abstract.Bitmap[0])
				{
					// Number of samples per direction, steps 0 to 4.
					rd = 5;
					bbn = ggn = rrn = 0;
					y = 0;
					while (y < SizeY)
					{
						p = Abstract.GetIndex(0, y, 0);
						byte* ptr = pb + p;
						x = 0;
						while (x < SizeX)
						{
							minVariance = int.MaxValue;
							n = 0;
							while (n < 8)
							{
								xn = x + VecX[n] * 4;
								yn = y + VecY[n] * 4;
								if (xn >= 0 && xn < SizeX && yn >= 0 && yn < SizeY)
								{
									rr = bb = gg = 0;
									srr = sbb = sgg = 0;

									byte* ptr2 = ptr;
									for (pn = 0; pn <= 4; pn++)
									{
										rr2 = *(ptr2 + LAYER_RED);
										gg2 = *(ptr2 + LAYER_GREEN);
										bb2 = *(ptr2 + LAYER_BLUE);

										rr += rr2;
										gg += gg2;
										bb += bb2;

										srr += rr2 * rr2;
										sgg += gg2 * gg2;
										sbb += bb2 * bb2;

										ptr2 += VecP[n];
									}
									// 256 times the variance, E[v^2] - E[v]^2, in integers:
									// samples 0,0,0,0,10 give 256 x 100 / 5 - 256 x 100 / 25 =
									// 4096, that is 256 x 16.
									srr = 256 * srr / rd - 256 * rr * rr / (rd * rd);
									sgg = 256 * sgg / rd - 256 * gg * gg / (rd * rd);
									sbb = 256 * sbb / rd - 256 * bb * bb / (rd * rd);
									rr /= rd;
									gg /= rd;
									bb /= rd;
									variance = srr + sgg + sbb;

									// A strict comparison keeps the earlier direction in VecX
									// order on a tie.
									if (variance < minVariance)
									{
										minVariance = variance;
										rrn = rr;
										ggn = gg;
										bbn = bb;
									}
								}
								n++;
							}
							*(ptr + LAYER_WORK1) = (byte)bbn;
							*(ptr + LAYER_WORK2) = (byte)ggn;
							*(ptr + LAYER_WORK3) = (byte)rrn;
							ptr += Abstract.SizeP;
							x++;
						}
						y++;
					}

					// Second pass: copy the buffered means over the colour channels.
					y = 0;
					while (y < SizeY)
					{
						p = Abstract.GetIndex(0, y, 0);
						byte* ptr = pb + p;
						x = 0;
						while (x < SizeX)
						{
							*(ptr + LAYER_BLUE) = *(ptr + LAYER_WORK1);
							*(ptr + LAYER_GREEN) = *(ptr + LAYER_WORK2);
							*(ptr + LAYER_RED) = *(ptr + LAYER_WORK3);
							ptr += Abstract.SizeP;
							x++;
						}
						y++;
					}

					ImageID = Abstract.GetSoftImageID(2);
				}
			}
		}


		//*** 画像コード（代表色インデックス）の生成 *********************************************************************************

		public void MakeCode()
		{
			// Builds the palette from Abstract with MAX_CODE and MAX_ELEMENT among its limits and
			// fills LAYER_CODE through it, and MakeBackCode then reworks that channel.
			Palette.Setup(Abstract, MAX_CODE, 2, 1, 0, 1, MAX_ELEMENT, 20, 2, 2, true);
			Palette.MakeCode(Abstract, LAYER_CODE, 2, 1, 0, -1);
			Palette.MakeBackCode(Abstract, LAYER_CODE);
		}


		//*** 肌色の抽出 **********************************************************************************************

		public void MakeSkin()
		{
			// Converts each pixel through Color to HH, SS and LL, takes the CodeWight of the index
			// ConstPalette.SetHsl returns as its skin weight, and counts the pixels that get a
			// full 255. The weight map is then closed, and every lump of equal nonzero weight goes
			// through SkinFill, which clears it, keeps it or promotes it, before a final blur.
			int x, y, index, count, erodeLevel, dilateLevel;
			int kind;

			count = 0;

			unsafe
			{
				fixed (byte* pb = &Abstract.Bitmap[0])
				{
					for (y = 0; y < SizeY; y++)
					{
						byte* ptr = pb + Abstract.GetIndex(0, y, 0);
						for (x = 0; x < SizeX; x++)
						{
							Color.SetRgb(*(ptr + 2), *(ptr + 1), *(ptr + 0));
							index = ConstPalette.SetHsl(Color.HH, Color.SS, Color.LL);
							*(ptr + LAYER_SKIN) = ConstPalette.CodeWight[index];
							if (ConstPalette.CodeWight[index] == 255)
							{
								count++;
							}
							ptr += Abstract.SizeP;
						}
					}
				}

				erodeLevel = 2;
				// The closing radius grows with the diagonal, clamped to 6..24: 400 x 300 gives 12
				// x 500 / 480 = 12, so dilate by 12 and erode by 10.
				dilateLevel = CoreMath.MinMax(12 * SizeR / 480, 6, 24);

				// The erosion is two steps shorter than the dilation, so lumps end up grown as
				// well as closed.
				Abstract.Dilation(dilateLevel, LAYER_SKIN, LAYER_WORK1);
				Abstract.Erosion(dilateLevel - erodeLevel, LAYER_SKIN, LAYER_WORK1);

				// LAYER_WORK1 becomes the visited map for SkinFill: 0 means unvisited, 255 taken.
				Abstract.Set(0, LAYER_WORK1, null);

				fixed (byte* pb = &Abstract.Bitmap[0])
				{
					for (y = 0; y < SizeY; y++)
					{
						for (x = 0; x < SizeX; x++)
						{
							byte* ptr = pb + Abstract.GetIndex(x, y, 0);
							if (*(ptr + LAYER_WORK1) == 0)
							{
								kind = *(ptr + LAYER_SKIN);
								if (kind != 0)
								{
									// count is the number of full-weight pixels measured before
									// the closing, which SkinFill uses as the picture's total
									// skin.
									SkinFill(x, y, kind, count);
								}
							}
						}
					}
				}

				Abstract.Blur(5, LAYER_SKIN, LAYER_WORK1);
			}
		}

		/// <summary>
		/// Scanline flood fill over the lump of LAYER_SKIN pixels equal to code that contains (x,
		/// y). Each popped seed is extended left and right into a run, marked in LAYER_WORK1,
		/// recorded in Stroke and bounded in rect, and SkinFillSearch pushes seeds from the rows
		/// above and below. Along the way it counts the lump's pixels, its contact with the picture
		/// border and the sum of the weights just past each run end.
		/// </summary>
		public void SkinFill(int x, int y, int code, int numberOfSkin)
		{
			int x1, y1, x2, y2, n, sum, xn, xm, xs, pixels, border;
			CoreRect rect = new CoreRect();

			// Central box, 20% to 80% of each side, that a full-weight lump must reach to be kept.
			x1 = SizeX * 20 / 100;
			y1 = SizeY * 20 / 100;
			x2 = SizeX * 80 / 100;
			y2 = SizeY * 80 / 100;

			// Resets the shared Stroke list, so the strokes of any earlier fill, SetupRegion's
			// included, are lost.
			NumberOfStroke = 0;
			NumberOfSeed = 1;
			Seed[0].x = x;
			Seed[0].y = y;
			xn = 0;
			pixels = border = n = sum = xn;
			rect.InitBound();

			unsafe
			{
				fixed (byte* pb = &Abstract.Bitmap[0])
				{
					while (NumberOfSeed > 0)
					{
						NumberOfSeed--;
						xs = Seed[NumberOfSeed].x;
						y = Seed[NumberOfSeed].y;
						byte* ptr0 = pb + Abstract.GetIndex(xs, y, 0);
						if (*(ptr0 + LAYER_WORK1) == 0)
						{
							*(ptr0 + LAYER_WORK1) = 255;
							byte* ptr = ptr0 - Abstract.SizeP;
							for (x = xs - 1; x >= 0; x--)
							{
								if (*(ptr + LAYER_SKIN) != code || *(ptr + LAYER_WORK1) != 0)
								{
									// A run that ends at the picture edge adds nothing to sum; one
									// that stops on a different or visited pixel adds that pixel's
									// weight.
									sum += *(ptr + LAYER_SKIN);
									break;
								}
								*(ptr + LAYER_WORK1) = 255;
								ptr -= Abstract.SizeP;
							}
							xm = x + 1;
							ptr = ptr0 + Abstract.SizeP;
							for (x = xs + 1; x < SizeX; x++)
							{
								if (*(ptr + LAYER_SKIN) != code || *(ptr + LAYER_WORK1) != 0)
								{
									sum += *(ptr + LAYER_SKIN);
									break;
								}
								*(ptr + LAYER_WORK1) = 255;
								ptr += Abstract.SizeP;
							}
							xn = x - 1;

							Stroke[NumberOfStroke].x1 = xm;
							Stroke[NumberOfStroke].x2 = xn;
							Stroke[NumberOfStroke].y = y;
							NumberOfStroke++;
							if (NumberOfStroke >= Stroke.Length)
							{
								Array.Resize(ref Stroke, NumberOfStroke + 1000);
							}
							rect.SetBound(xm, y);
							rect.SetBound(xn, y);
							pixels += xn - xm + 1;
							// border: one for each run touching the left or right edge, plus the
							// whole length of any run on the first or last row.
							if (xm <= 0)
							{
								border++;
							}
							if (xn >= SizeX - 1)
							{
								border++;
							}
							if (y <= 0 || y >= SizeY - 1)
							{
								border += xn - xm + 1;
							}

							if (y > 0)
							{
								SkinFillSearch(xm, xn, y - 1, code);
							}
							if (y < SizeY - 1)
							{
								SkinFillSearch(xm, xn, y + 1, code);
							}
						}
					}
				}

				if (NumberOfStroke > 0)
				{
					rect.FixBound();
					if (code == 255)
					{
						// A full-weight lump whose bounds miss the central box is cleared.
						if (rect.x2 < x1 || rect.x1 > x2 || rect.y2 < y1 || rect.y1 > y2)
						{
							//exclude
							SkinFillStroke(0);
							return;
						}
						else
						{
							// Otherwise it is cleared when it hugs the border and holds under half
							// of the picture's full-weight pixels; bounds 100 by 60 need a border
							// over 80.
							if (border > (rect.Width() + rect.Height()) / 2 && pixels < numberOfSkin / 2)
							{
								//exclude
								SkinFillStroke(0);
								return;
							}
						}
					}
					else
					{
						byte val = 0;
						// A partial-weight lump becomes all 255 when the mean weight around it
						// (sum over two ends per run) is above 130 and its bounds pass the edge
						// checks, else all 0; 10 runs with sum 2800 give 140, so it is promoted.
						if ((sum / (NumberOfStroke * 2) > 130) && rect.x1 > 0 && rect.x2 < SizeX && rect.y1 > 0 && rect.y2 < SizeY)
						{
							val = 255;
						}
						SkinFillStroke(val);
					}

				}
			}
		}

		/// <summary>
		/// Scans row y from x1 to x2 and pushes one seed at the start of each stretch of unvisited
		/// pixels of weight code; a row reading match, match, other, match from x1 pushes x1 and x1
		/// + 3. A popped seed is checked again against LAYER_WORK1, so a stretch reached twice is
		/// filled once.
		/// </summary>
		public void SkinFillSearch(int x1, int x2, int y, int code)
		{
			int n;
			bool f;

			unsafe
			{
				fixed (byte* pb = &Abstract.Bitmap[0])
				{
					byte* ptr = pb + Abstract.GetIndex(x1, y, 0);
					f = false;
					for (n = x1; n <= x2; n++)
					{
						if (f == false)
						{
							if (*(ptr + LAYER_SKIN) == code && *(ptr + LAYER_WORK1) == 0)
							{
								f = true;
								Seed[NumberOfSeed].x = n;
								Seed[NumberOfSeed].y = y;
								NumberOfSeed++;
								if (NumberOfSeed >= Seed.Length)
								{
									Array.Resize(ref Seed, NumberOfSeed + 1000);
								}
							}
						}
						else
						{
							if (*(ptr + LAYER_SKIN) != code || *(ptr + LAYER_WORK1) != 0)
							{
								f = false;
							}
						}
						ptr += Abstract.SizeP;
					}
				}
			}
		}

		/// <summary>
		/// Writes val over every run of the current SkinFill, so the whole lump is cleared with 0
		/// or promoted with 255.
		/// </summary>
		public void SkinFillStroke(byte val)
		{
			int xn, n;

			unsafe
			{
				fixed (byte* pb = &Abstract.Bitmap[0])
				{
					for (n = 0; n < NumberOfStroke; n++)
					{
						byte* ptr = pb + Abstract.GetIndex(Stroke[n].x1, Stroke[n].y, 0);
						for (xn = Stroke[n].x1; xn <= Stroke[n].x2; xn++)
						{
							*(ptr + LAYER_SKIN) = val;
							ptr += Abstract.SizeP;
						}
					}
				}
			}
		}


		//*** 画像テクスチャー度の生成 **********************************************************

		public void MakeTexture()
		{
			// Walks eight steps along each axis direction whose eighth step is inside, counting
			// samples equal to the pixel's own code (same) and changes between consecutive
			// samples. The direction with the most same samples supplies its change count, and
			// texture = 255 x changes / 8. From code 5, the codes 5,5,7,7,5,5,5,5 give same 6,
			// changes 2, texture 63, and a pixel whose directions all have same 0 gets 0.
			int x, y, n, j, k, kn, xn, yn, pn, v, prev, first, same, maxSame, changes, bestChanges;

			unsafe
			{
				fixed (byte* pb = &Abstract.Bitmap[0])
				{
					y = 0;
					while (y < SizeY)
					{
						byte* ptr = pb + Abstract.GetIndex(0, y, 0);
						x = 0;
						while (x < SizeX)
						{
							bestChanges = maxSame = 0;
							n = 0;
							while (n < 4)
							{
								j = VecX[n * 2];
								k = VecY[n * 2];
								kn = VecP[n * 2];
								xn = x + j * 8;
								yn = y + k * 8;
								if (xn >= 0 && xn < SizeX && yn >= 0 && yn < SizeY)
								{
									same = changes = 0;
									xn = x + j;
									yn = y + k;
									byte* ptr2 = ptr + kn + LAYER_CODE;
									prev = *(ptr + LAYER_CODE);
									first = prev;
									pn = 0;
									while (pn < 8)
									{
										v = *ptr2;
										if (v == first)
										{
											same++;
										}
										if (v != prev)
										{
											changes++;
											prev = v;
										}
										xn += j;
										yn += k;
										ptr2 += kn;
										pn++;
									}
									// A strict comparison keeps the earliest direction on a tie.
									if (same > maxSame)
									{
										maxSame = same;
										bestChanges = changes;
									}
								}
								n++;
							}
							*(ptr + LAYER_TEXTURE) = (byte)(255 * bestChanges / 8);
							ptr += Abstract.SizeP;
							x++;
						}
						y++;
					}
				}
				Abstract.Blur(2, LAYER_TEXTURE, LAYER_WORK1);
				Abstract.OpenClosing(1, LAYER_TEXTURE, LAYER_WORK1);
				Abstract.Blur(4, LAYER_TEXTURE, LAYER_WORK1);
			}
		}


		//*** 画像エッジ度の生成 **********************************************************

		public void MakeEdge()
		{
			// First pass: the square root of the largest Color.Distance from a pixel to its eight
			// neighbours, less its texture, clamped to 0..255. Second pass, on interior pixels
			// only: from a copy of that map, average the pixel with up to six steps in each
			// direction, keep the mean of the direction with the least variance, and map it
			// through the sigmoid table t. The outermost rows and columns keep their first-pass
			// values.
			int x, y, n, v, dm, minVariance, rr, xn, yn;

			unsafe
			{
				fixed (byte* pb = &Abstract.Bitmap[0])
				{
					byte* kn;
					y = 0;
					while (y < SizeY)
					{
						byte* ptr = pb + Abstract.GetIndex(0, y, 0);
						x = 0;
						while (x < SizeX)
						{
							dm = 0;

							Color.SetRgb(*(ptr + 2), *(ptr + 1), *(ptr + 0));
							n = 0;
							while (n < 8)
							{
								xn = x + VecX[n];
								yn = y + VecY[n];
								if (xn >= 0 && xn < SizeX && yn >= 0 && yn < SizeY)
								{
									kn = ptr + VecP[n];
									v = Color.Distance(*(kn + 2), *(kn + 1), *(kn + 0));
									if (v > dm)
									{
										dm = v;
									}
								}
								n++;
							}
							v = (int)Math.Sqrt(dm) - *(ptr + LAYER_TEXTURE);
							*(ptr + LAYER_EDGE) = (byte)(CoreMath.MinMax(v, 0, 255));
							ptr += Abstract.SizeP;
							x++;
						}
						y++;
					}

					int yy, s, ss, mean, variance, val;
					CoreTable t = new CoreTable();
					t.Sigmoid(0.06, 0.1, 0, 1.0);

					// 近傍は書き換え前のエッジ率を読む（その場で書き換えた値を読むと走査順に偏る）
					Abstract.CopyChannel(LAYER_WORK1, LAYER_EDGE, 1, null, null);

					y = 1;
					while (y < SizeY - 1)
					{
						byte* ptr = pb + Abstract.GetIndex(1, y, 0);
						x = 1;
						while (x < SizeX - 1)
						{
							dm = 0;
							minVariance = int.MaxValue;

							rr = *(ptr + LAYER_WORK1);
							n = 0;
							while (n < 8)
							{
								s = 1;
								val = rr;
								ss = rr * rr;
								xn = x + VecX[n];
								yn = y + VecY[n];
								kn = ptr + VecP[n];
								// The walk stops early only at the picture edge; s counts the
								// centre plus the samples taken, so a direction blocked after two
								// steps averages three values.
								for (yy = 1; yy <= 6; yy++)
								{
									if (xn < 0 || xn >= SizeX || yn < 0 || yn >= SizeY)
									{
										break;
									}
									v = *(kn + LAYER_WORK1);
									val += v;
									ss += v * v;
									s++;
									xn += VecX[n];
									yn += VecY[n];
									kn += VecP[n];
								}

								mean = val / s;
								// 256 times the variance, as in MakeDir; on a tie the earlier
								// direction is kept.
								variance = 256 * ss / s - 256 * val * val / (s * s);
								if (variance < minVariance)
								{
									minVariance = variance;
									dm = mean;
								}

								n++;
							}

							*(ptr + LAYER_EDGE) = t.Tbl[dm];
							ptr += Abstract.SizeP;
							x++;
						}
						y++;
					}
				}
			}
		}


		//*** 画像焦点の生成 **********************************************************

		//焦点ルールの考察
		//・顔映り込みの場合、耳当りでエッジを持つフォーカスマップになる。しかし範囲的には中心となっていることに注目する。*****

		public void MakeFocusPoint()
		{
			// Blurs a copy of the focus map and cuts it into a 6 by 6 grid. In each cell it finds
			// the highest value of at least 240 and averages the positions of the pixels holding
			// exactly that value. Cells with no pixel reaching 240 give no point, so
			// NumberOfFocusPoint is 0 to 36, listed row by row.
			int x, y, xp, yp, kk;
			int[,] dx = new int[NUM_FOCUS_GRID, NUM_FOCUS_GRID];
			int[,] dy = new int[NUM_FOCUS_GRID, NUM_FOCUS_GRID];
			int[,] dr = new int[NUM_FOCUS_GRID, NUM_FOCUS_GRID];
			int[,] ds = new int[NUM_FOCUS_GRID, NUM_FOCUS_GRID];

			//アズレをぼかしておくことで、不規則なコードの領域が重なって（図形的に見える）ことを回避して、全体が正円状に近くなるようにしたい。
			Abstract.CopyChannel(LAYER_WORK1, LAYER_FOCUS, 1, null, null);

			//ブラーをかけないと小さな１ドット白が一番目立つようなフォーカスマップになってしまうことがある。
			//ライトボール系などの極めて集中焦点の像は、川筋になる確率が高く、それにフォーカスラインを合わせると焦点が分散してしまい、
			//トリミングポイントが捉えにくくなる。
			//それゆえ、画像全体がピンボケしていて値が小さい場合に敏感に反応してしまう。
			Abstract.Blur(8, LAYER_WORK1, LAYER_WORK2);

			for (y = 0; y < NUM_FOCUS_GRID; y++)
			{
				for (x = 0; x < NUM_FOCUS_GRID; x++)
				{
					dx[x, y] = 0;
					dy[x, y] = 0;
					dr[x, y] = 0;
					ds[x, y] = 0;
				}
			}

			unsafe
			{
				fixed (byte* pb = &Abstract.Bitmap[0])
				{
					y = 0;
					while (y < SizeY)
					{
						// Grid row from position: with SizeY 300, y = 299 gives 6 x 299 / 300 = 5.
						yp = NUM_FOCUS_GRID * y / SizeY;
						byte* ptr = pb + Abstract.GetIndex(0, y, 0);
						x = 0;
						while (x < SizeX)
						{
							xp = NUM_FOCUS_GRID * x / SizeX;
							kk = *(ptr + LAYER_WORK1);
							if (kk >= 0xF0)
							{
								// A higher value restarts the cell's sums and an equal one adds to
								// them; two pixels of 250 at (10,10) and (12,10) give the point
								// (11,10).
								if (kk > dr[xp, yp])
								{
									dx[xp, yp] = x;
									dy[xp, yp] = y;
									dr[xp, yp] = kk;
									ds[xp, yp] = 1;

								}
								else if (kk == dr[xp, yp])
								{
									dx[xp, yp] += x;
									dy[xp, yp] += y;
									ds[xp, yp] ++;
								}
							}
							ptr += Abstract.SizeP;
							x++;
						}
						y++;
					}
				}
			}

			NumberOfFocusPoint = 0;
			for (yp = 0; yp < NUM_FOCUS_GRID; yp++)
			{
				for (xp = 0; xp < NUM_FOCUS_GRID; xp++)
				{
					if (ds[xp, yp] > 0)
					{
						FocusPoint[NumberOfFocusPoint].x = dx[xp, yp] / ds[xp, yp];
						FocusPoint[NumberOfFocusPoint].y = dy[xp, yp] / ds[xp, yp];
						NumberOfFocusPoint++;
					}
				}
			}
		}

		//領域判定はその近辺の値を含めて判定しないと、ノイズの影響が出てしまう。
		//いったん大きくして、オープニングして、小さくして、またオープニングするのが良い。

		//1.4.1 抽出したコードの ぼかし→保持判定
		public void SetupRegion()
		{
			// Splits the picture into regions of connected pixels that share the same code byte
			// and the same distance band from the centre. BIT_FLAG1 in LAYER_CODE marks pixels
			// already taken and is removed by the And with 0x7f at the end.
			int x, y, n4;

			NumberOfRegion = 0;
			NumberOfStroke = 0;
			NumberOfSeed = 0;

			TableSpace.Gauss(60, 0.66, 0, 1);

			unsafe
			{
				fixed (byte* pb = &Abstract.Bitmap[0])
				{
					for (y = 0; y < SizeY; y++)
					{
						byte* ptr = pb + Abstract.GetIndex(0, y, 0);
						for (x = 0; x < SizeX; x++)
						{
							n4 = *(ptr + LAYER_CODE);
							if ((n4 & BIT_FLAG1) == 0)//領域処理済みチェック
							{
								RegionFill(x, y, n4);
							}
							ptr += Abstract.SizeP;
						}
					}
				}
			}

			Abstract.And(0x7f, LAYER_CODE);
		}

		/// <summary>
		/// Flood-fills one region from (x, y) like SkinFill, but a pixel belongs only if its whole
		/// code byte equals code and its band, (Radius3 of column + Radius3 of row) / 64, equals
		/// the seed's. With Size and SizeX 400, the centre is band 0 and the middle of the left
		/// edge is (255 + 0) / 64 = 3. Taken pixels get BIT_FLAG1, so their byte no longer equals
		/// code and later runs stop there. The region keeps its stroke range, pixel count, mean
		/// texture and focus, and centroid.
		/// </summary>
		public void RegionFill(int x, int y, int code)
		{
			int x1, x2, xs;
			int radiusY;
			int sumY, pixels, sumTexture, sumFocus, radius, sumX;
			unsafe
			{
				fixed (byte* pb = &Abstract.Bitmap[0])
				{
					if (Region[NumberOfRegion] == null) Region[NumberOfRegion] = new AbstractRegionSt();//AbstractRegionSt is a class: the slots start empty
					Region[NumberOfRegion].Status = 0;//未処理状態で初期化
					Region[NumberOfRegion].Code = (byte)code;
					// The region's runs start at the current end of the shared Stroke list, which
					// SetupRegion does not rewind between regions.
					Region[NumberOfRegion].IndexStroke = NumberOfStroke;
					NumberOfSeed = 1;
					Seed[0].x = x;
					Seed[0].y = y;
					sumX = pixels = sumY = sumTexture = sumFocus = radius = 0;
					radius = (Radius3[Size * x / SizeX] + Radius3[Size * y / SizeY]) / 64;

					while (NumberOfSeed > 0)
					{
						NumberOfSeed--;
						xs = Seed[NumberOfSeed].x;
						y = Seed[NumberOfSeed].y;
						byte* ptr0 = pb + Abstract.GetIndex(xs, y, 0);
						if ((*(ptr0 + LAYER_CODE) & BIT_FLAG1) == 0)
						{
							radiusY = Radius3[Size * y / SizeY];
							byte* ptr = ptr0 - Abstract.SizeP;
							for (x = xs - 1; x >= 0; x--)
							{
								if (*(ptr + LAYER_CODE) != code || (Radius3[Size * x / SizeX] + radiusY) / 64 != radius)
								{
									break;
								}
								ptr -= Abstract.SizeP;
							}
							x1 = x + 1;
							ptr = ptr0 + Abstract.SizeP;
							for (x = xs + 1; x < SizeX; x++)
							{
								if (*(ptr + LAYER_CODE) != code || (Radius3[Size * x / SizeX] + radiusY) / 64 != radius)
								{
									break;
								}
								ptr += Abstract.SizeP;
							}
							x2 = x - 1;

							ptr = pb + Abstract.GetIndex(x1, y, 0);
							for (x = x1; x <= x2; x++)
							{
								*(ptr + LAYER_CODE) = (byte)(*(ptr + LAYER_CODE) | BIT_FLAG1);
								sumTexture += *(ptr + LAYER_TEXTURE);
								sumFocus += *(ptr + LAYER_FOCUS);

								sumX += x;
								sumY += y;
								ptr += Abstract.SizeP;
							}
							pixels += x2 - x1 + 1;

							Stroke[NumberOfStroke].x1 = x1;
							Stroke[NumberOfStroke].x2 = x2;
							Stroke[NumberOfStroke].y = y;
							NumberOfStroke++;
							if (NumberOfStroke >= Stroke.Length)
							{
								Array.Resize(ref Stroke, NumberOfStroke + 1000);
							}

							if (y > 0)
							{
								RegionFillSearch(x1, x2, y - 1, code, radius);
							}
							if (y < SizeY - 1)
							{
								RegionFillSearch(x1, x2, y + 1, code, radius);
							}
						}
					}

					if (pixels > 0)
					{
						Region[NumberOfRegion].NumberOfStroke = NumberOfStroke - Region[NumberOfRegion].IndexStroke;
						Region[NumberOfRegion].Pixels = pixels;
						// Integer means over the region's pixels: a focus sum of 2550 over 20
						// pixels gives 127.
						Region[NumberOfRegion].Texture = (byte)(sumTexture / pixels);
						Region[NumberOfRegion].Focus = (byte)(sumFocus / pixels);
						Region[NumberOfRegion].Gravity.x = sumX / pixels;
						Region[NumberOfRegion].Gravity.y = sumY / pixels;
						NumberOfRegion++;
						if (NumberOfRegion >= Region.Length)
						{
							Array.Resize(ref Region, NumberOfRegion + 1000);
						}
					}
				}
			}
		}

		/// <summary>
		/// Same seeding as SkinFillSearch, with RegionFill's band test in place of the visited
		/// test; flagged pixels fail the equality with code.
		/// </summary>
		public void RegionFillSearch(int x1, int x2, int y, int code, int radius)
		{
			int x, radiusY;
			bool f;

			unsafe
			{
				fixed (byte* pb = &Abstract.Bitmap[0])
				{
					radiusY = Radius3[Size * y / SizeY];
					byte* ptr = pb + Abstract.GetIndex(x1, y, 0);
					f = false;
					for (x = x1; x <= x2; x++)
					{
						if (f == false)
						{
							if (*(ptr + LAYER_CODE) == code && (Radius3[Size * x / SizeX] + radiusY) / 64 == radius)
							{
								f = true;
								Seed[NumberOfSeed].x = x;
								Seed[NumberOfSeed].y = y;
								NumberOfSeed++;
								if (NumberOfSeed >= Seed.Length)
								{
									Array.Resize(ref Seed, NumberOfSeed + 1000);
								}
							}
						}
						else
						{
							if (*(ptr + LAYER_CODE) != code || (Radius3[Size * x / SizeX] + radiusY) / 64 != radius)
							{
								f = false;
							}
						}
						ptr += Abstract.SizeP;
					}
				}
			}
		}


		//*** 前景のコンター抽出 *************************************************

		public void MakeContour()
		{
			// Tries each focus threshold from 8 to 247: regions whose mean focus reaches it are
			// fore, the rest back, and the split is scored only when both sides hold more than 1%
			// of the pixels. The best threshold, the lowest on a tie, is applied again so
			// ScoreContour repaints its mask. If no threshold qualifies, bestLevel stays 0, every
			// region is fore, the mask is all 255 and MaskScore is 0.
			int mm, nn, bestScore, bestLevel;
			int n;
			int minPixels = SizeX * SizeY / 100;//%

			bestScore = int.MinValue;
			bestLevel = 0;
			for (n = 0 + 8; n < 256 - 8; n++)
			{
				mm = nn = 0;
				for (int i = 0; i < NumberOfRegion; i++)
				{
					if (Region[i].Focus >= n)
					{
						Region[i].Status = 1;
						nn += Region[i].Pixels;
					}
					else
					{
						Region[i].Status = 0;
						mm += Region[i].Pixels;
					}
				}

				if (mm > minPixels && nn > minPixels)
				{
					mm = ScoreContour();
					if (mm > bestScore)
					{
						bestScore = mm;
						bestLevel = n;
					}
				}
			}
			for (int i = 0; i < NumberOfRegion; i++)
			{
				if (Region[i].Focus >= bestLevel)
				{
					Region[i].Status = 1;
				}
				else
				{
					Region[i].Status = 0;
				}
			}
			// Score per 1% of the picture: for 400 x 300 the divisor is 1 + 1200 = 1201.
			MaskScore = ScoreContour() / (1 + SizeX * SizeY / 100);

			// The fore painted by the last ScoreContour becomes the mask, 255 over fore and 0
			// elsewhere, before the Gaussian softens it.
			Abstract.CopyChannel(LAYER_MASK, LAYER_WORK1, 1, null, null);
			Abstract.Gaussian(2, LAYER_MASK);
			// Clears BIT_FLAG1 and BIT_FLAG2 from every code.
			Abstract.And(MASK_CODE, LAYER_CODE);
		}


		//*** 焦点マップの生成 (LAYER_FOCUS) **********************************************************
		// the eye goes to edges and skin, less to busy texture and less to the rim of the picture;
		// the map is spread, stretched to 0-255 (max 255), and the user's ellipses lead where there are any

		public void MakeFocus()
		{
			// Per pixel, focus = max(edge, skin) x FocusTblTexture[texture] / 255 x place / 255,
			// where place looks up FocusTblDistU at 255 in the centre (both Radius2 values 0) and
			// 0 in a corner. Edge 200, a texture factor of 128 and place 255 give 200 x 128 / 255
			// = 100, then 100; the product is worked left to right, so each /255 truncates.
			int x, y, v;
			unsafe
			{
				fixed (byte* pb = &Abstract.Bitmap[0])
				{
					for (y = 0; y < SizeY; y++)
					{
						byte* ptr = pb + Abstract.GetIndex(0, y, 0);
						int ry = Radius2[Size * y / SizeY];
						for (x = 0; x < SizeX; x++)
						{
							int place = FocusTblDistU[255 - (Radius2[Size * x / SizeX] + ry) / 2];
							v = CoreMath.Max(*(ptr + LAYER_EDGE), *(ptr + LAYER_SKIN));
							v = v * FocusTblTexture[*(ptr + LAYER_TEXTURE)] / 255 * place / 255;
							*(ptr + LAYER_FOCUS) = (byte)v;
							ptr += Abstract.SizeP;
						}
					}
				}
			}
			// The blur radius is a sixteenth of the diagonal: 31 for a 500-pixel diagonal.
			Abstract.Blur(CoreMath.Max(1, SizeR / 16), LAYER_FOCUS, LAYER_WORK1);//edges around a subject fill it

			//伸張: a busy picture (high mean) keeps only its strongest parts (CorL), a plain one takes in more (CorH)
			int[] hist = new int[256];
			HistgramLayer(LAYER_FOCUS, hist);
			// max is the highest level present (at least 1), and mean is the average level
			// rescaled so that max reads 255; with max 128 and an average of 64, mean is 127.
			int max = 1;
			long sum = 0;
			for (v = 0; v < 256; v++)
			{
				if (hist[v] > 0) max = v;
				sum += (long)hist[v] * v;
			}
			max = CoreMath.Max(1, max);
			int mean = CoreMath.MinMax((int)(sum * 255 / max / CoreMath.Max(1, SizeX * SizeY)), 0, 255);
			byte[] tbl = new byte[256];
			for (v = 0; v < 256; v++)
			{
				// Levels are stretched so that max maps to 255, then CorH and CorL are blended
				// with weights 255 - mean and mean; with max 128, v = 128 gives n = 255.
				int n = CoreMath.Min(255, v * 255 / max);
				tbl[v] = (byte)((FocusTblCorH[n] * (255 - mean) + FocusTblCorL[n] * mean) / 255);
			}
			Abstract.Table(LAYER_FOCUS, tbl);

			// The user ellipses are applied last, on the stretched map.
			if (NumberOfFocusRect > 0)
			{
				MakeFocusSpecify();
			}
		}

		// the user's ellipses (FocusRect turned by FocusRotation degrees, as drawn on the screen; the
		// abstract keeps the picture bottom row first): 255 inside, falling off outside over
		// FocusRectScale/1000 of the radius; the picture's own focus counts half outside them
		private void MakeFocusSpecify()
		{
			// Rebuilds FocusTblSpecify through the shared Table, leaving Table in this shape
			// afterwards.
			Table.Sigmoid(0.03, 0.5, 1.0, 0);
			Table.Out(FocusTblSpecify);
			double[] cx = new double[NumberOfFocusRect];
			double[] cy = new double[NumberOfFocusRect];
			double[] rx = new double[NumberOfFocusRect];
			double[] ry = new double[NumberOfFocusRect];
			double[] cs = new double[NumberOfFocusRect];
			double[] sn = new double[NumberOfFocusRect];
			int n;
			for (n = 0; n < NumberOfFocusRect; n++)
			{
				cx[n] = (FocusRect[n].x1 + FocusRect[n].x2) / 2.0;
				cy[n] = (FocusRect[n].y1 + FocusRect[n].y2) / 2.0;
				rx[n] = Math.Max(1.0, Math.Abs(FocusRect[n].x2 - FocusRect[n].x1) / 2.0);
				ry[n] = Math.Max(1.0, Math.Abs(FocusRect[n].y2 - FocusRect[n].y1) / 2.0);
				cs[n] = Math.Cos(FocusRotation[n] * Math.PI / 180.0);
				sn[n] = Math.Sin(FocusRotation[n] * Math.PI / 180.0);
			}
			// scale turns the distance beyond the ellipse edge into a table index: with
			// FocusRectScale 800 it is 1.25, so d = 1.4 gives 0.4 x 1.25 x 255 = 127 and d = 1.8
			// reaches 255.
			double scale = 1000.0 / CoreMath.Max(1, FocusRectScale);
			unsafe
			{
				fixed (byte* pb = &Abstract.Bitmap[0])
				{
					for (int y = 0; y < SizeY; y++)
					{
						byte* ptr = pb + Abstract.GetIndex(0, y, 0);
						for (int x = 0; x < SizeX; x++)
						{
							int s = 0;
							for (n = 0; n < NumberOfFocusRect; n++)
							{
								double dx = x - cx[n];
								double dy = y - cy[n];
								// Turns the offset into the ellipse's frame and divides by the
								// half-sizes, so d is 1 on the edge; with rotation 90, u = -dy /
								// rx and w = dx / ry.
								double u = (dx * cs[n] - dy * sn[n]) / rx[n];
								double w = (dx * sn[n] + dy * cs[n]) / ry[n];
								double d = Math.Sqrt(u * u + w * w);
								int t = d <= 1.0 ? 0 : (int)Math.Min(255.0, (d - 1.0) * scale * 255.0);
								// Overlapping ellipses take the strongest value, not a sum.
								s = CoreMath.Max(s, FocusTblSpecify[t]);
							}
							int f = *(ptr + LAYER_FOCUS);
							*(ptr + LAYER_FOCUS) = (byte)(s + (255 - s) * f / 510);
							ptr += Abstract.SizeP;
						}
					}
				}
			}
		}

		/// <summary>
		/// Counts one channel's values over the SizeX by SizeY pixels; hist must hold 256 entries
		/// and is cleared first.
		/// </summary>
		private void HistgramLayer(int indexLayer, int[] hist)
		{
			Array.Clear(hist, 0, hist.Length);
			for (int y = 0; y < SizeY; y++)
			{
				int p = Abstract.GetIndex(0, y, indexLayer);
				for (int x = 0; x < SizeX; x++)
				{
					hist[Abstract.Bitmap[p]]++;
					p += Abstract.SizeP;
				}
			}
		}


		//*** 前景認識 (AwareRect) **********************************************************
		// the focus map cut at its Otsu threshold; the connected parts with the most focus
		// (at least 1/400 of the picture) are the aware rectangles, best first, with their share
		// of focus in 1/1000; AwareWholeRect holds them all (the whole picture when none).
		// AwareElement[CONTOUR_FORE] and [CONTOUR_BACK]: the codes most frequent inside and
		// outside them (Pos the code, Score its share in 1/1000).

		public void MakeAware()
		{
			// Focus and the low six code bits are first copied into flat row-major arrays, index y
			// x SizeX + x, so the labelling can step by plain indices.
			int x, y, i, n;
			int num = SizeX * SizeY;
			int[] hist = new int[256];
			HistgramLayer(LAYER_FOCUS, hist);
			// The Otsu level is limited to 32..224 before use.
			int th = CoreMath.MinMax(Otsu(hist), 32, 224);

			byte[] focus = new byte[num];
			byte[] code = new byte[num];
			for (y = 0; y < SizeY; y++)
			{
				int p = Abstract.GetIndex(0, y, 0);
				for (x = 0; x < SizeX; x++)
				{
					focus[y * SizeX + x] = Abstract.Bitmap[p + LAYER_FOCUS];
					code[y * SizeX + x] = (byte)(Abstract.Bitmap[p + LAYER_CODE] & MASK_CODE);
					p += Abstract.SizeP;
				}
			}

			// connected parts over the threshold (4-neighbours)
			int[] label = new int[num];
			// label holds each pixel's part id from 1, or 0 when unlabelled; a pixel is labelled
			// when pushed, so the stack never needs more than num entries.
			int[] stack = new int[num];
			var parts = new System.Collections.Generic.List<long[]>();//id, score, pixels, x1, y1, x2, y2
			long total = 0;
			for (i = 0; i < num; i++)
			{
				if (focus[i] < th || label[i] != 0) continue;
				int id = parts.Count + 1;
				long[] part = new long[] { id, 0, 0, SizeX, SizeY, -1, -1 };
				int sp = 0;
				stack[sp++] = i;
				label[i] = id;
				while (sp > 0)
				{
					int q = stack[--sp];
					x = q % SizeX;
					y = q / SizeX;
					part[1] += focus[q];
					part[2]++;
					part[3] = Math.Min(part[3], x);
					part[4] = Math.Min(part[4], y);
					part[5] = Math.Max(part[5], x);
					part[6] = Math.Max(part[6], y);
					if (x > 0) Push(q - 1, id, th, focus, label, stack, ref sp);
					if (x < SizeX - 1) Push(q + 1, id, th, focus, label, stack, ref sp);
					if (y > 0) Push(q - SizeX, id, th, focus, label, stack, ref sp);
					if (y < SizeY - 1) Push(q + SizeX, id, th, focus, label, stack, ref sp);
				}
				// total includes parts that are later dropped as too small, so the kept scores can
				// sum to less than 1000.
				total += part[1];
				parts.Add(part);
			}
			bool[] fore = new bool[parts.Count + 2];		// indexed by every id, small parts included
			// Parts under num / 400 pixels are dropped, 300 for a 400 by 300 picture; the rest are
			// sorted by focus sum, largest first.
			parts.RemoveAll(part => part[2] < CoreMath.Max(1, num / 400));
			parts.Sort((a, b) => b[1].CompareTo(a[1]));

			NumberOfAwareRect = CoreMath.Min(MAX_RECT, parts.Count);
			AwareWholeRect.Set(0, 0, SizeX, SizeY);
			for (n = 0; n < NumberOfAwareRect; n++)
			{
				long[] part = parts[n];
				fore[part[0]] = true;
				AwareRect[n].x1 = (int)part[3];
				AwareRect[n].y1 = (int)part[4];
				// x2 and y2 are one past the last pixel.
				AwareRect[n].x2 = (int)part[5] + 1;
				AwareRect[n].y2 = (int)part[6] + 1;
				ScoreAwareRect[n] = (int)(1000 * part[1] / Math.Max(1, total));
				if (n == 0)
				{
					AwareWholeRect.Set(AwareRect[0].x1, AwareRect[0].y1, AwareRect[0].x2, AwareRect[0].y2);
				}
				else
				{
					AwareWholeRect.x1 = CoreMath.Min(AwareWholeRect.x1, AwareRect[n].x1);
					AwareWholeRect.y1 = CoreMath.Min(AwareWholeRect.y1, AwareRect[n].y1);
					AwareWholeRect.x2 = CoreMath.Max(AwareWholeRect.x2, AwareRect[n].x2);
					AwareWholeRect.y2 = CoreMath.Max(AwareWholeRect.y2, AwareRect[n].y2);
				}
			}

			// colour lumps inside and outside
			int[,] count = new int[2, 256];
			int[] sideTotal = new int[2];
			for (i = 0; i < num; i++)
			{
				// Pixels of dropped or unkept parts, and pixels under the threshold, count as
				// back.
				int side = (label[i] != 0 && label[i] < fore.Length && fore[label[i]]) ? CONTOUR_FORE : CONTOUR_BACK;
				count[side, code[i]]++;
				sideTotal[side]++;
			}
			for (int side = 0; side < 2; side++)
			{
				NumberOfAwareElement[side] = 0;
				bool[] used = new bool[256];
				// Picks codes by falling count, up to MAX_ELEMENT per side, lower code first on a
				// tie; Score = 1000 x count / side total, so 3000 of 12000 pixels gives 250.
				while (NumberOfAwareElement[side] < MAX_ELEMENT)
				{
					int best = -1;
					for (int c = 0; c < 256; c++)
					{
						if (!used[c] && count[side, c] > 0 && (best < 0 || count[side, c] > count[side, best])) best = c;
					}
					if (best < 0) break;
					used[best] = true;
					AwareElement[side, NumberOfAwareElement[side]].Pos = best;
					AwareElement[side, NumberOfAwareElement[side]].Score = 1000 * count[side, best] / CoreMath.Max(1, sideTotal[side]);
					NumberOfAwareElement[side]++;
				}
			}
		}

		/// <summary>
		/// Labels on push rather than on pop, so each pixel enters the stack at most once.
		/// </summary>
		private static void Push(int q, int id, int th, byte[] focus, int[] label, int[] stack, ref int sp)
		{
			if (label[q] == 0 && focus[q] >= th)
			{
				label[q] = id;
				stack[sp++] = q;
			}
		}

		// Otsu's threshold of a histogram: the level that best parts it in two
		private static int Otsu(int[] hist)
		{
			// For each cut t, class 0 is the levels below t and class 1 the rest, and t maximises
			// n0 x n1 x (mean0 - mean1)^2, the earliest t on a tie. With equal counts only at 10
			// and 200, every t from 11 to 200 ties and 11 is returned; a single occupied level
			// allows no cut and returns 128.
			long num = 0, sum = 0;
			for (int i = 0; i < 256; i++)
			{
				num += hist[i];
				sum += (long)hist[i] * i;
			}
			long n0 = 0, s0 = 0;
			double best = -1;
			int th = 128;
			for (int t = 1; t < 256; t++)
			{
				n0 += hist[t - 1];
				s0 += (long)hist[t - 1] * (t - 1);
				long n1 = num - n0;
				if (n0 == 0 || n1 == 0) continue;
				double d = (double)s0 / n0 - (double)(sum - s0) / n1;
				double v = (double)n0 * n1 * d * d;
				if (v > best)
				{
					best = v;
					th = t;
				}
			}
			return th;
		}


		//*** コンターの評価 **********************************************************
		// paints LAYER_WORK1 255 over the regions whose Status is CONTOUR_FORE and 0 elsewhere, and
		// scores that parting: pixels(fore) x pixels(back) / pixels x the gap of their mean focus,
		// less up to a half for the share of the picture's border that the fore covers

		public int ScoreContour()
		{
			// Clears LAYER_WORK1 before painting, so each call leaves the mask of the current
			// Status values, even when it returns 0 because one side is empty.
			long nF = 0, nB = 0, fF = 0, fB = 0, border = 0;
			Abstract.Set(0, LAYER_WORK1, null);
			for (int i = 0; i < NumberOfRegion; i++)
			{
				if (Region[i].Status == CONTOUR_FORE)
				{
					nF += Region[i].Pixels;
					fF += (long)Region[i].Focus * Region[i].Pixels;
					for (int n = Region[i].IndexStroke; n < Region[i].IndexStroke + Region[i].NumberOfStroke; n++)
					{
						CoreStrokeSt st = Stroke[n];
						int p = Abstract.GetIndex(st.x1, st.y, LAYER_WORK1);
						for (int x = st.x1; x <= st.x2; x++)
						{
							Abstract.Bitmap[p] = 255;
							p += Abstract.SizeP;
						}
						// Border contact per run: the whole run on the first or last row,
						// otherwise one for each end on the left or right edge.
						if (st.y == 0 || st.y == SizeY - 1) border += st.x2 - st.x1 + 1;
						else border += (st.x1 == 0 ? 1 : 0) + (st.x2 == SizeX - 1 ? 1 : 0);
					}
				}
				else
				{
					nB += Region[i].Pixels;
					fB += (long)Region[i].Focus * Region[i].Pixels;
				}
			}
			if (nF == 0 || nB == 0) return 0;
			double gap = (double)fF / nF - (double)fB / nB;
			// Example: 30000 fore and 90000 back pixels with a focus gap of 100 give 22500 x 100 =
			// 2250000, and half the perimeter covered makes that 2250000 x 0.75 = 1687500.
			double score = (double)nF * nB / (nF + nB) * gap;
			// Perimeter in pixels, with each of the four corners counted once.
			double share = (double)border / Math.Max(1, 2 * (SizeX + SizeY) - 4);
			return (int)(score * (1.0 - Math.Min(1.0, share) / 2));
		}


		/// <summary>
		/// Sets BIT_FLAG2 on the code of every pixel whose mask is exactly 0; a later MakeContour
		/// clears it again through its And with MASK_CODE.
		/// </summary>
		public void SetMaskIntoCode()
		{
			int x, y;
			unsafe
			{
				fixed (byte* pb = &Abstract.Bitmap[0])
				{
					for (y = 0; y < SizeY; y++)
					{
						byte* ptr = pb + Abstract.GetIndex(0, y, 0);
						for (x = 0; x < SizeX; x++)
						{
							if (*(ptr + LAYER_MASK) == 0)
							{
								*(ptr + LAYER_CODE) = (byte)(*(ptr + LAYER_CODE) | BIT_FLAG2);
							}
							ptr += Abstract.SizeP;
						}
					}
				}
			}
		}
	}
}
