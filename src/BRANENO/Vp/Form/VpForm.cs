/*
 * Warps an image through a coarse mesh of control points stored in 1/256-pixel units. Exe sets the
 * shared fields and builds an even mesh over the canvas. It moves the mesh by a fixed sequence of
 * deformations driven by the awareness data (focus layer, focus points, whole rect), then clamps
 * the mesh into the image. The mesh is then used to resample both the canvas colours and the
 * abstract layer. Each deformation does nothing at degree zero, and all except Relax set
 * IsDeformed. Only when IsDeformed is set do Fix and the two mapping passes do any work; otherwise
 * the abstract layer is copied straight through.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using BRANENO.Lib;
using BRANENO.Lib.Geometric;
using BRANENO.Lib.MathEx;
using BRANENO.Lib.Noise;
using BRANENO.Lib.Table;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Abstract;

namespace BRANENO.Vp.Form
{
	public class VpForm
	{
		/// <summary>
		/// Added to the image ID to seed the two noise fields in Zigzag, so the same image always
		/// gets the same warp.
		/// </summary>
		const int RandomMagic = 7;
		/// <summary>
		/// Cell count on the longer image side; the shorter side gets a proportional count of at
		/// least GRIDMIN.
		/// </summary>
		const int GRIDSIZE = 128;
		const int GRIDMIN = 20;

		/// <summary>
		/// Fixed-point factor: grid coordinates are pixel positions times SCALE, and degree values
		/// are read as fractions of SCALE (64 means a quarter).
		/// </summary>
		const int SCALE = 256;
		const int MARGIN = 1;
		/// <summary>
		/// Row stride of Grid: GRIDSIZE+1 nodes plus one margin node on each side, so a pointer at
		/// a node can read x±1 and y±SCAN without leaving the array.
		/// </summary>
		const int SCAN = GRIDSIZE + 2 * MARGIN + 1;

		VpFormParam Param;
		CoreBitmapLayer Canvas;
    CoreBitmapLayer Abstract;
    private CoreAbstract Awareness;

		/// <summary>
		/// Indexed [row, column]; methods pin Grid[MARGIN, MARGIN] and address node (x, y) as me0 +
		/// y * SCAN + x.
		/// </summary>
		CorePointSt[,] Grid = new CorePointSt[SCAN, SCAN];

    int GridXn;
		int GridYn;
		int SizeX;
		int SizeY;
		FractalNoise NoiseX = new FractalNoise();
		FractalNoise NoiseY = new FractalNoise();
		/// <summary>
		/// Scratch bound shared by ZoomRect, Shear, Aspect and FitBoundRect; its contents hold only
		/// until the next of these calls.
		/// </summary>
		CoreRect WorkRect = new CoreRect();
		/// <summary>
		/// Set by each deformation that runs with a nonzero degree, except Relax; gates Fix,
		/// MapReal, MapAbstract and the choice of final channel copy.
		/// </summary>
		bool IsDeformed;

		public void Exe(VpFormParam param)
		{
			Param = param;

			Canvas = Param.Common.Canvas;
			Abstract = Param.Common.Abstract;
			Awareness = Param.Common.Awareness;

			SizeX = Canvas.SizeX;
			SizeY = Canvas.SizeY;

			// Example: a 1920 x 1080 canvas gives GridXn = 128 and GridYn = 128 * 1080 / 1920 =
			// 72; a 2000 x 100 strip would give 6, raised to GRIDMIN.
			if (SizeX >= SizeY)
			{
				GridXn = GRIDSIZE;
				GridYn = CoreMath.Max(GRIDMIN, GridXn * SizeY / SizeX);
			}
			else
			{
				GridYn = GRIDSIZE;
				GridXn = CoreMath.Max(GRIDMIN, GridYn * SizeX / SizeY);
			}

			// Init resets the mesh to an even grid and clears IsDeformed, so each call starts from
			// an undeformed state.
			Init();

			// The order matters: Aspect, Shear and Cardioid take their centre from the mesh as
			// left by the steps before them, and Relax smooths the sum of all earlier moves.
			ZoomRect(Param.ZoomRect);
			ZoomPoint(Param.ZoomPoint);
			Aspect(Param.Aspect);
			Skelton(Param.Skelton);
			Cardioid(Param.Cardioid);
			Rift(Param.Rift);
			Shear(Param.Shear);
			Zigzag(Param.Zigzag, 200, SCALE, 128);
			Relax(Param.Relax);
			// Clamping before mapping keeps source coordinates non-negative, so the / and % splits
			// in the mappers give fractions in 0..255.
			Fix();
			param.Common.CancelToken.ThrowIfCancellationRequested();
			MapReal();
			MapAbstract();
			param.Common.CancelToken.ThrowIfCancellationRequested();

			//マッピング完了画像をキャンバスレイヤーにしてライン抽出処理を行う為、各レイヤーの切り替えを行う。
			if (IsDeformed)
			{
				// MapReal writes the warped colours at byte offsets 3..5 only when deformed, so
				// the two branches move three channels between offsets 0 and 3 in opposite
				// directions.
				Canvas.CopyChannel(0, 3, 3, null, null);
			}
			else
			{
				Canvas.CopyChannel(3, 0, 3, null, null);
			}
		}
		/// <summary>
		/// Lays nodes evenly from 0 to SCALE * Size on each axis, then copies the edge nodes into
		/// the margin columns and rows so neighbour reads around edge nodes see a copy of the edge.
		/// </summary>
		public unsafe void Init()
		{
			int x;
			int y;

			IsDeformed = false;

			fixed (CorePointSt* me0 = &Grid[MARGIN, MARGIN])
			{
				CorePointSt* me;

				for (y = 0; y <= GridYn; y++)
				{
					me = me0 + y * SCAN;
					for (x = 0; x <= GridXn; x++)
					{
						// The long cast holds SCALE * SizeX * x; node GridXn lands exactly on
						// SCALE * SizeX, e.g. 256 * 1920 = 491520 for the right edge.
						me->x = (int)((long)SCALE * SizeX * x / GridXn);
						me->y = (int)((long)SCALE * SizeY * y / GridYn);
						me++;
					}
				}

				me = me0;
				for (y = 0; y <= GridYn; y++)
				{
					*(me - 1) = *me;
					me[GridXn + 1] = me[GridXn];
					me += SCAN;
				}

				me = me0;
				for (x = 0; x <= GridXn; x++)
				{
					*(me - SCAN) = *me;
					me[(GridYn + 1) * SCAN] = me[GridYn * SCAN];
					me++;
				}
			}
		}
		/// <summary>
		/// Clamps each node to 0..SCALE * Size on each axis; skipped when nothing deformed, since
		/// Init already leaves nodes in range.
		/// </summary>
		public unsafe void Fix()
		{
			int x;
			int y;
			if (IsDeformed)
			{
				fixed (CorePointSt* me0 = &Grid[MARGIN, MARGIN])
				{
					for (y = 0; y <= GridYn; y++)
					{
						CorePointSt* me = me0 + y * SCAN;
						for (x = 0; x <= GridXn; x++)
						{
							CoreMath.MinMaxLimit(ref me->x, 0, SCALE * SizeX);
							CoreMath.MinMaxLimit(ref me->y, 0, SCALE * SizeY);
							me++;
						}
					}
				}
			}
		}
		#region GetBound/FitBound
		/// <summary>
		/// Fills bound with the extent of all nodes in grid units; InitBound resets it first so
		/// earlier contents don't leak in.
		/// </summary>
		public unsafe void GetBoundRect(ref CoreRect bound)
		{
			int x;
			int y;

			bound.InitBound();

			fixed (CorePointSt* me0 = &Grid[MARGIN, MARGIN])
			{
				for (y = 0; y <= GridYn; y++)
				{
					CorePointSt* me = me0 + y * SCAN;
					for (x = 0; x <= GridXn; x++)
					{
						bound.SetBound(me->x, me->y);
						me++;
					}
				}
			}
		}
		/// <summary>
		/// Linearly rescales the mesh so its current bound maps onto dstBound. Widths are reduced
		/// to whole pixels before the ratio is formed; e.g. a mesh 600 px wide fitted to 500 px
		/// moves a node lying 300 px right of the left edge to 250 px. The long products hold
		/// fixed-point offsets times pixel widths.
		/// </summary>
		public unsafe void FitBoundRect(CoreRect dstBound)
		{
			int x;
			int y;
			int w0;
			int h0;
			int w1;
			int h1;

			// This overwrites WorkRect, which is why Cardioid passes its own rect as dstBound.
			GetBoundRect(ref WorkRect);

			w0 = WorkRect.Width() / SCALE;
			h0 = WorkRect.Height() / SCALE;
			w1 = dstBound.Width() / SCALE;
			h1 = dstBound.Height() / SCALE;

			fixed (CorePointSt* me0 = &Grid[MARGIN, MARGIN])
			{
				for (y = 0; y <= GridYn; y++)
				{
					CorePointSt* me = me0 + y * SCAN;
					for (x = 0; x <= GridXn; x++)
					{
						me->x = dstBound.x1 + (int)((long)(me->x - WorkRect.x1) * w1 / w0);
						me->y = dstBound.y1 + (int)((long)(me->y - WorkRect.y1) * h1 / h0);
						me++;
					}
				}
			}
		}
		#endregion
		/// <summary>
		/// Pulls every node toward the centre of the awareness whole rect by degree/SCALE of its
		/// distance; degree 64 moves each node a quarter of the way, and a negative degree pushes
		/// nodes outward.
		/// </summary>
		public unsafe void ZoomRect(int degree)
		{
			int x;
			int y;
			int cx;
			int cy;

			if (degree != 0)
			{
				IsDeformed = true;

				// Converts the rect from awareness pixel units into this canvas's grid units.
				WorkRect.x1 = SCALE * SizeX * Awareness.AwareWholeRect.x1 / Awareness.SizeX;
				WorkRect.y1 = SCALE * SizeY * Awareness.AwareWholeRect.y1 / Awareness.SizeY;

				WorkRect.x2 = SCALE * SizeX * Awareness.AwareWholeRect.x2 / Awareness.SizeX;
				WorkRect.y2 = SCALE * SizeY * Awareness.AwareWholeRect.y2 / Awareness.SizeY;

				cx = WorkRect.CenterX();
				cy = WorkRect.CenterY();

				fixed (CorePointSt* me0 = &Grid[MARGIN, MARGIN])
				{
					for (y = 0; y <= GridYn; y++)
					{
						CorePointSt* me = me0 + y * SCAN;
						for (x = 0; x <= GridXn; x++)
						{
							me->x = me->x + ((cx - me->x) * degree / SCALE);
							me->y = me->y + ((cy - me->y) * degree / SCALE);
							me++;
						}
					}
				}
			}
		}

    /// <summary>
    /// Parameters for CardioidCore: Power is the radial distortion strength, Cx/Cy the centre, and
    /// Kx/Ky and Mx/My a scale and offset applied after the distortion.
    /// </summary>
    public struct VpFormCardioidParam
    {
      public double Power;
      public double Cx;
      public double Cy;
      public double Kx;
      public double Ky;
      public double Mx;
      public double My;
    }

    /// <summary>
    /// For each node, finds the nearest focus point by Manhattan distance in grid units (ties keep
    /// the lower index) and pulls the node toward it by degree/SCALE of the gap.
    /// </summary>
    public unsafe void ZoomPoint(int degree)
		{
			int x;
			int y;
			int i;
			int vx;
			int vy;
			int nearY;
			int nearX;
			int nearDist;
			int dist;

			if (degree != 0 && Awareness.NumberOfFocusPoint > 0)
			{
				IsDeformed = true;

				fixed (CorePointSt* me0 = &Grid[MARGIN, MARGIN])
				{
					for (y = 0; y <= GridYn; y++)
					{
						CorePointSt* me = me0 + y * SCAN;
						for (x = 0; x <= GridXn; x++)
						{
							nearX = nearY = 0;
							nearDist = int.MaxValue;
							for (i = 0; i < Awareness.NumberOfFocusPoint; i++)
							{
								vx = SCALE * SizeX * Awareness.FocusPoint[i].x / Awareness.SizeX;
								vy = SCALE * SizeY * Awareness.FocusPoint[i].y / Awareness.SizeY;
								dist = Math.Abs(me->x - vx) + Math.Abs(me->y - vy);
								if (dist < nearDist)
								{
									nearDist = dist;
									nearX = vx;
									nearY = vy;
								}
							}

							me->x = me->x + ((nearX - me->x) * degree / SCALE);
							me->y = me->y + ((nearY - me->y) * degree / SCALE);
							me++;
						}
					}
				}
			}
		}
		/// <summary>
		/// Shifts each node horizontally by degree/SCALE of its vertical distance from the mesh's
		/// centre line: with a positive degree, nodes above the centre move right and nodes below
		/// move left, while the centre row stays put.
		/// </summary>
		public unsafe void Shear(int degree)
		{
			int x;
			int y;
			int vk;

			if (degree != 0)
			{
				IsDeformed = true;

				GetBoundRect(ref WorkRect);
				vk = WorkRect.CenterY();

				fixed (CorePointSt* me0 = &Grid[MARGIN, MARGIN])
				{
					for (y = 0; y <= GridYn; y++)
					{
						CorePointSt* me = me0 + y * SCAN;
						for (x = 0; x <= GridXn; x++)
						{
							me->x = me->x + ((vk - me->y) * degree / SCALE);
							me++;
						}
					}
				}
			}
		}
		/// <summary>
		/// Applies CardioidCore to every node around the centre of the current bound, then refits
		/// the mesh to that same bound, so the distortion reshapes the image without changing its
		/// overall extent. degree is a percentage: 50 gives Power 0.5.
		/// </summary>
		public unsafe void Cardioid(int degree)
		{
			int x;
			int y;
			double xe;
			double ye;
			// kx and ky stay 1.0, so the rescale around the centre after CardioidCore leaves its
			// result unchanged.
			double kx = 1.0;
			double ky = 1.0;

			// A rect of its own rather than WorkRect, because FitBoundRect refills WorkRect with
			// the distorted bound.
			var wk = new CoreRect();

			if (degree != 0)
			{
				IsDeformed = true;

				VpFormCardioidParam param;
				GetBoundRect(ref wk);

				param.Power = degree * 0.01;
				param.Cx = wk.CenterX();
				param.Cy = wk.CenterY();
				// Unit scale and zero offset make CardioidCore a pure radial distortion.
				param.Kx = 1.0;
				param.Ky = 1.0;
				param.Mx = 0.0;
				param.My = 0.0;

				fixed (CorePointSt* me0 = &Grid[MARGIN, MARGIN])
				{
					for (y = 0; y <= GridYn; y++)
					{
						CorePointSt* me = me0 + y * SCAN;
						for (x = 0; x <= GridXn; x++)
						{
							xe = me->x;
							ye = me->y;
							CardioidCore(param, ref xe, ref ye);
							me->x = (int)(param.Cx + (xe - param.Cx) * kx);
							me->y = (int)(param.Cy + (ye - param.Cy) * ky);
							me++;
						}
					}
				}

				FitBoundRect(wk);
			}
		}
		/// <summary>
		/// Scales the point's offset from the centre by k = 1 - sin(th) * Power, where th =
		/// atan(dy/|dx|) is the angle below (positive dy) or above the horizontal. With Power 0.5,
		/// a point straight below the centre at distance 100 moves to 50, one straight above moves
		/// to 150, and points level with the centre keep their place.
		/// </summary>
		public void CardioidCore(VpFormCardioidParam param, ref double x, ref double y)
		{
			double dx = x - param.Cx;
			double dy = y - param.Cy;
			double th;
			double k;

			// Vertical offsets take the limit of sin(th), ±1, directly instead of dividing by
			// zero; the centre itself gets 1 + Power, but its zero offset stays zero.
			if (dx == 0)
			{
				if (dy > 0)
				{
					k = 1 - param.Power;
				}
				else
				{
					k = 1 + param.Power;
				}
			}
			else
			{
				th = Math.Atan(dy / Math.Abs(dx));
				k = 1 - (Math.Sin(th) * param.Power);
			}

			x = (param.Cx + (dx * k)) * param.Kx + param.Mx;
			y = (param.Cy + (dy * k)) * param.Ky + param.My;
		}
		/// <summary>
		/// Displaces each node by two smooth noise fields, one per axis, with an amplitude that
		/// blends from wightL toward wightH as the focus value at the node rises. Exe passes 256
		/// and 128, so out-of-focus areas move about twice as far as fully focused ones.
		/// </summary>
		public unsafe void Zigzag(int degree, int dim, int wightL, int wightH)
		{
			int x;
			int y;
			int degw;
			int w;
			int v;

			if (degree != 0)
			{
				IsDeformed = true;

				NoiseX.Setup(dim * 0.01, SCALE - 1);
				NoiseY.Setup(dim * 0.01, SCALE - 1);
				// Noise tables hold one value per node and are seeded from the image ID, the Y
				// seed one higher so the axes differ but repeat for the same image.
				NoiseX.New(GridXn + 1, GridYn + 1, false, Param.Common.ImageID + RandomMagic);
				NoiseY.New(GridXn + 1, GridYn + 1, false, Param.Common.ImageID + RandomMagic + 1);

				// Peak displacement in grid units is degree/SCALE of the longer side; e.g. degree
				// 8 on a 1920-pixel side gives 8 * 1920 = 15360, i.e. 60 px.
				degw = SCALE * CoreMath.Max(SizeX, SizeY) * degree / SCALE;

				fixed (CorePointSt* me0 = &Grid[MARGIN, MARGIN])
				{
					for (y = 0; y <= GridYn; y++)
					{
						CorePointSt* me = me0 + y * SCAN;
						for (x = 0; x <= GridXn; x++)
						{
							w = Awareness.GetValue(me->x, me->y, CoreAbstract.LAYER_FOCUS, SCALE * SizeX, SCALE * SizeY);

							v = wightL + ((wightH - wightL) * w / SCALE);

							w = degw * v / SCALE;

							// The noise value is centred on 128 and divided by 128, so each axis
							// moves by roughly -w to +w.
							me->x += w * (NoiseX.SmoothGet(x, y) - 128) / 128;
							me->y += w * (NoiseY.SmoothGet(x, y) - 128) / 128;

							me++;
						}
					}
				}
			}
		}
		/// <summary>
		/// Uses the focus value at each node to squeeze one axis and stretch the other around the
		/// mesh centre. For w above 128 the node moves toward the centre in x and away from it in y
		/// by degree*(w-128)/128 out of SCALE; below 128 the signs flip. Example: degree 64, w 255
		/// gives 63, so x closes 63/256 of its gap and y widens by the same share.
		/// </summary>
		public unsafe void Aspect(int degree)
		{
			int x;
			int y;
			int cx;
			int cy;
			int w1;
			int w2;
			int w;

			if (degree != 0)
			{
				IsDeformed = true;

				GetBoundRect(ref WorkRect);
				cx = WorkRect.CenterX();
				cy = WorkRect.CenterY();

				fixed (CorePointSt* me0 = &Grid[MARGIN, MARGIN])
				{
					for (y = 0; y <= GridYn; y++)
					{
						CorePointSt* me = me0 + y * SCAN;
						for (x = 0; x <= GridXn; x++)
						{
							w = Awareness.GetValue(me->x, me->y, CoreAbstract.LAYER_FOCUS, SCALE * SizeX, SCALE * SizeY);

							if (w < 128)
							{
								w1 = -degree * (128 - w) / 128;
								w2 = -w1;
							}
							else
							{
								w1 = degree * (w - 128) / 128;
								w2 = -w1;
							}

							me->x = me->x + ((cx - me->x) * w1 / SCALE);
							me->y = me->y + ((cy - me->y) * w2 / SCALE);
							me++;
						}
					}
				}
			}
		}
		/// <summary>
		/// Moves nodes along the gradient of a channel of the awareness abstract layer, scaled by
		/// degree and by the channel value at the node; with a positive degree, nodes drift toward
		/// higher values, fastest where the value is already high.
		/// </summary>
		public unsafe void Skelton(int degree)
		{
			int x;
			int y;
			int vx;
			int vy;
			int w;
			int step;
			int gapy;
			int gx;
			int gy;

			if (degree != 0)
			{
				IsDeformed = true;

				// Prepares the channel read below at offset 9 of each pixel: a channel copy
				// between offsets 9 and 7, then the Gaussian call.
				Awareness.Abstract.CopyChannel(9, 7, 1, null, null);
				Awareness.Abstract.Gaussian(32, 9, null);

				step = Awareness.Abstract.SizeP;
				gapy = Awareness.Abstract.SizeL;

				fixed (CorePointSt* me0 = &Grid[MARGIN, MARGIN])
				fixed (byte* px0 = &Awareness.Abstract.Bitmap[0])
				{
					for (y = 0; y <= GridYn; y++)
					{
						CorePointSt* me = me0 + y * SCAN;
						byte* px;

						for (x = 0; x <= GridXn; x++)
						{
							// Maps the node to an awareness pixel and clamps it one pixel inside
							// the border, so the ±step and ±gapy neighbour reads stay in the
							// bitmap.
							vx = Awareness.SizeX * me->x / (SizeX * SCALE);
							vy = Awareness.SizeY * me->y / (SizeY * SCALE);

							vx = CoreMath.MinMax(vx, 1, Awareness.SizeX - 2);
							vy = CoreMath.MinMax(vy, 1, Awareness.SizeY - 2);

							px = px0 + Awareness.Abstract.GetIndex(vx, vy, 9);

							w = *px;

							// Central differences across one pixel (step bytes) horizontally and
							// one line (gapy bytes) vertically, scaled by canvas size over SCALE
							// into grid units.
							gx = SizeX * (px[step] - px[-step]) / SCALE;
							gy = SizeY * (px[gapy] - px[-gapy]) / SCALE;

							me->x = me->x + (gx * degree * w);
							me->y = me->y + (gy * degree * w);

							me++;
						}
					}
				}
			}
		}
		/// <summary>
		/// Splits the mesh at its middle column: nodes left of GridXn/2 move up and the rest move
		/// down by degree/SCALE of the image height; e.g. degree 16 on a 1080-pixel image shifts
		/// each half by about 67 px.
		/// </summary>
		public unsafe void Rift(int degree)
		{
			int x;
			int y;
			int vk;

			if (degree != 0)
			{
				IsDeformed = true;

				vk = (int)((long)SCALE * SizeY * degree / SCALE);

				fixed (CorePointSt* me0 = &Grid[MARGIN, MARGIN])
				{
					for (y = 0; y <= GridYn; y++)
					{
						CorePointSt* me = me0 + y * SCAN;
						for (x = 0; x <= GridXn; x++)
						{
							if (x < GridXn / 2)
							{
								me->y = me->y - vk;
							}
							else
							{
								me->y = me->y + vk;
							}
							me++;
						}
					}
				}
			}
		}
		/// <summary>
		/// Smooths the mesh by repeated weighted Laplacian steps: each interior node moves toward
		/// the average of its four neighbours by w/SCALE. Each of the degree iterations runs a
		/// forward and then a backward sweep in place, so changes spread both ways within one
		/// iteration. IsDeformed is left unchanged, so relaxing alone does not trigger mapping.
		/// </summary>
		public unsafe void Relax(int degree)
		{
			int x;
			int y;
			int n;
			int w;

			if (degree > 0)
			{
				fixed (CorePointSt* me0 = &Grid[MARGIN, MARGIN])
				fixed (byte* px0 = &Awareness.Abstract.Bitmap[0])
				{
					for (n = 0; n < degree; n++)
					{
						byte* px;

						for (y = 0; y <= GridYn; y++)
						{
							CorePointSt* me = me0 + y * SCAN;
							for (x = 0; x <= GridXn; x++)
							{
								// Node (x, y) samples the awareness pixel at the same relative
								// position; dividing by GridXn + 1 keeps the last node inside the
								// bitmap.
								px = px0 + Awareness.Abstract.GetIndex(Awareness.Abstract.SizeX * x / (GridXn + 1), Awareness.Abstract.SizeY * y / (GridYn + 1), 0);
								// Without TblRelax, the byte weight 0..255 becomes 1..256, so
								// weight 0 still moves a node 1/256 of the way and 255 moves it
								// fully onto the average.
								w = px[7];
								if (Param.TblRelax.IsValid)
								{
									w = Param.TblRelax.Tbl[w] + 1;
								}
								else
								{
									w++;
								}

								// Edge nodes are pinned to the image border on the axis across the
								// edge, and the margin cell outside takes the node's other
								// coordinate, so the four-neighbour average along the edge counts
								// the node itself in place of the missing neighbour.
								if (x == 0)
								{
									me->x = 0;
									me[-1].y = me->y;
								}
								else if (x == GridXn)
								{
									me->x = SCALE * SizeX;
									me[1].y = me->y;
								}
								else
								{
									me->x = me->x + (((me[1].x + me[SCAN].x + me[-1].x + me[-SCAN].x) / 4 - me->x) * w / SCALE);
								}

								if (y == 0)
								{
									me->y = 0;
									me[-SCAN].x = me->x;
								}
								else if (y == GridYn)
								{
									me->y = SCALE * SizeY;
									me[SCAN].x = me->x;
								}
								else
								{
									me->y = me->y + (((me[1].y + me[SCAN].y + me[-1].y + me[-SCAN].y) / 4 - me->y) * w / SCALE);
								}

								me++;
							}
						}

						// The backward sweep applies the same update from the last node to the
						// first.
						for (y = GridYn; y >= 0; y--)
						{
							CorePointSt* me = me0 + y * SCAN + GridXn;
							for (x = GridXn; x >= 0; x--)
							{
								px = px0 + Awareness.Abstract.GetIndex(Awareness.Abstract.SizeX * x / (GridXn + 1), Awareness.Abstract.SizeY * y / (GridYn + 1), 0);
								w = px[7];
								if (Param.TblRelax.IsValid)
								{
									w = Param.TblRelax.Tbl[w] + 1;
								}
								else
								{
									w++;
								}

								if (x == 0)
								{
									me->x = 0;
									me[-1].y = me->y;
								}
								else if (x == GridXn)
								{
									me->x = SCALE * SizeX;
									me[1].y = me->y;
								}
								else
								{
									me->x = me->x + (((me[1].x + me[SCAN].x + me[-1].x + me[-SCAN].x) / 4 - me->x) * w / SCALE);
								}

								if (y == 0)
								{
									me->y = 0;
									me[-SCAN].x = me->x;
								}
								else if (y == GridYn)
								{
									me->y = SCALE * SizeY;
									me[SCAN].x = me->x;
								}
								else
								{
									me->y = me->y + (((me[1].y + me[SCAN].y + me[-1].y + me[-SCAN].y) / 4 - me->y) * w / SCALE);
								}

								me--;
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Resamples the canvas through the mesh. For each output pixel it finds the mesh cell and
		/// fraction, then interpolates the four corner nodes bilinearly to get a source position.
		/// It then samples colour bytes 0..2 bilinearly at that position and writes them to bytes
		/// 3..5 of the output pixel. Reading and writing different offsets of one bitmap keeps the
		/// source intact while the output is filled.
		/// </summary>
		public unsafe void MapReal()
		{
			int sx;
			int sy;
			int dx;
			int dy;
			int ux;
			int uy;
			int lx;
			int ly;
			int rx;
			int ry;
			int ix;
			int iy;
			int fx;
			int fy;
			int hx;
			int hy;
			int gx;
			int gy;
			int vx;
			int vy;
			int tl0;
			int tl1;
			int tl2;
			int tr0;
			int tr1;
			int tr2;
			int bl0;
			int bl1;
			int bl2;
			int br0;
			int br1;
			int br2;

			if (IsDeformed)
			{
				fixed (CorePointSt* me0 = &Grid[MARGIN, MARGIN])
				fixed (byte* px0 = &Canvas.Bitmap[0])
				{
					for (dy = 0; dy < SizeY; dy++)
					{
						byte* px1;
						byte* px2 = px0 + Canvas.GetIndex(0, dy, 0);

						// Example: SizeY 1080, GridYn 72, dy 100 gives hy = 256*72*100/1080 =
						// 1706, so cell row 6 at fraction 170/256. Since dy < SizeY, gy stays
						// below GridYn and the +SCAN reads stay on real nodes.
						hy = SCALE * GridYn * dy / SizeY;
						gy = hy / SCALE;
						vy = hy % SCALE;

						for (dx = 0; dx < SizeX; dx++)
						{
							hx = SCALE * GridXn * dx / SizeX;
							gx = hx / SCALE;
							vx = hx % SCALE;

							CorePointSt* me = me0 + gy * SCAN + gx;
							sx = me->x;
							sy = me->y;
							ux = me[1].x;
							uy = me[1].y;
							lx = me[SCAN].x;
							ly = me[SCAN].y;
							rx = me[SCAN + 1].x;
							ry = me[SCAN + 1].y;

							// Interpolates along the top and bottom edges of the cell by vx, then
							// between them by vy.
							sx += (ux - sx) * vx / SCALE;
							sy += (uy - sy) * vx / SCALE;
							lx += (rx - lx) * vx / SCALE;
							ly += (ry - ly) * vx / SCALE;
							sx += (lx - sx) * vy / SCALE;
							sy += (ly - sy) * vy / SCALE;

							ix = sx / SCALE;
							iy = sy / SCALE;
							fx = sx % SCALE;
							fy = sy % SCALE;

							// Clamping to Size-2 keeps the +SizeP and next-row reads inside the
							// bitmap; a node on the right edge, SCALE * SizeX, would otherwise
							// index past the last pixel.
							ix = CoreMath.MinMax(ix, 0, SizeX - 2);
							iy = CoreMath.MinMax(iy, 0, SizeY - 2);

							px1 = px0 + Canvas.GetIndex(ix, iy, 0);
							tl0 = px1[0];
							tl1 = px1[1];
							tl2 = px1[2];
							tr0 = px1[Canvas.SizeP];
							tr1 = px1[Canvas.SizeP + 1];
							tr2 = px1[Canvas.SizeP + 2];

							// When fy is zero the lower row gets no weight, so it isn't read.
							if (fy > 0)
							{
								px1 = px0 + Canvas.GetIndex(ix, iy + 1, 0);
								bl0 = px1[0];
								bl1 = px1[1];
								bl2 = px1[2];
								br0 = px1[Canvas.SizeP];
								br1 = px1[Canvas.SizeP + 1];
								br2 = px1[Canvas.SizeP + 2];

								tl0 += (bl0 - tl0) * fy / SCALE;
								tl1 += (bl1 - tl1) * fy / SCALE;
								tl2 += (bl2 - tl2) * fy / SCALE;
								tr0 += (br0 - tr0) * fy / SCALE;
								tr1 += (br1 - tr1) * fy / SCALE;
								tr2 += (br2 - tr2) * fy / SCALE;
							}

							px2[3] = (byte)(tl0 + (tr0 - tl0) * fx / SCALE);
							px2[4] = (byte)(tl1 + (tr1 - tl1) * fx / SCALE);
							px2[5] = (byte)(tl2 + (tr2 - tl2) * fx / SCALE);

							px2 += Canvas.SizeP;
						}
					}
				}
			}
		}
		/// <summary>
		/// Resamples the awareness abstract layer into Abstract with the same mesh, at the abstract
		/// layer's own resolution. Node positions are scaled by abstSize/Size, bytes 0..4 are
		/// copied unblended, and bytes 5..7 are interpolated bilinearly. Byte 7 also goes through
		/// TblFocus. The undeformed path copies the layer and applies the same table to offset 7,
		/// so both paths remap that channel.
		/// </summary>
		public unsafe void MapAbstract()
		{
			int abstSizeX = Awareness.Abstract.SizeX;
			int abstSizeY = Awareness.Abstract.SizeY;
			int step = Awareness.Abstract.SizeP;
			int gapy = Awareness.Abstract.SizeL;

			if (IsDeformed)
			{
				int sx;
				int sy;
				int dx;
				int dy;
				int vx;
				int vy;
				int ux;
				int uy;
				int lx;
				int ly;
				int rx;
				int ry;
				int ix;
				int iy;
				int fx;
				int fy;
				int hx;
				int hy;
				int gx;
				int gy;
				int c0;
				int c1;
				int c2;
				int c3;
				int c4;
				int tl5;
				int tr5;
				int bl5;
				int br5;
				int tl6;
				int tr6;
				int bl6;
				int br6;
				int tl7;
				int tr7;
				int bl7;
				int br7;

				fixed (CorePointSt* me0 = &Grid[MARGIN, MARGIN])
				{
					fixed (byte* px0 = &Abstract.Bitmap[0], py0 = &Awareness.Abstract.Bitmap[0])
					{
						for (dy = 0; dy < abstSizeY; dy++)
						{
							byte* px1 = px0 + Abstract.GetIndex(0, dy, 0);
							byte* px2;
							{
								hy = SCALE * GridYn * dy / abstSizeY;
								gy = hy / SCALE;
								vy = hy % SCALE;
							}

							for (dx = 0; dx < abstSizeX; dx++)
							{
								hx = SCALE * GridXn * dx / abstSizeX;
								gx = hx / SCALE;
								vx = hx % SCALE;

								CorePointSt* me = me0 + gy * SCAN + gx;
								sx = me->x;
								sy = me->y;
								ux = me[1].x;
								uy = me[1].y;
								lx = me[SCAN].x;
								ly = me[SCAN].y;
								rx = me[SCAN + 1].x;
								ry = me[SCAN + 1].y;

								sx += (ux - sx) * vx / SCALE;
								sy += (uy - sy) * vx / SCALE;
								lx += (rx - lx) * vx / SCALE;
								ly += (ry - ly) * vx / SCALE;
								sx += (lx - sx) * vy / SCALE;
								sy += (ly - sy) * vy / SCALE;

								// Converts the canvas-space source position into abstract-layer
								// units, still fixed point; e.g. a 1920-wide canvas and a 480-wide
								// abstract layer divide x by 4.
								sx = sx * abstSizeX / SizeX;
								sy = sy * abstSizeY / SizeY;

								ix = sx / SCALE;
								iy = sy / SCALE;
								fx = sx % SCALE;
								fy = sy % SCALE;

								ix = CoreMath.MinMax(ix, 0, abstSizeX - 2);
								iy = CoreMath.MinMax(iy, 0, abstSizeY - 2);

								px2 = py0 + Awareness.Abstract.GetIndex(ix, iy, 0);

								// Bytes 0..4 come from the top-left source pixel without blending.
								c0 = px2[0];
								c1 = px2[1];
								c2 = px2[2];
								c3 = px2[3];
								c4 = px2[4];
								tl5 = px2[5];
								tl6 = px2[6];
								tl7 = px2[7];
								tr5 = px2[step + 5];
								tr6 = px2[step + 6];
								tr7 = px2[step + 7];
								if (fy > 0)
								{
									bl5 = px2[gapy + 5];
									bl6 = px2[gapy + 6];
									bl7 = px2[gapy + 7];
									br5 = px2[gapy + step + 5];
									br6 = px2[gapy + step + 6];
									br7 = px2[gapy + step + 7];

									tl5 += (bl5 - tl5) * fy / SCALE;
									tr5 += (br5 - tr5) * fy / SCALE;
									tl6 += (bl6 - tl6) * fy / SCALE;
									tr6 += (br6 - tr6) * fy / SCALE;
									tl7 += (bl7 - tl7) * fy / SCALE;
									tr7 += (br7 - tr7) * fy / SCALE;
								}
								*px1 = (byte)c0;
								px1[1] = (byte)c1;
								px1[2] = (byte)c2;
								px1[3] = (byte)c3;
								px1[4] = (byte)c4;
								px1[5] = (byte)(tl5 + (tr5 - tl5) * fx / SCALE);
								px1[6] = (byte)(tl6 + (tr6 - tl6) * fx / SCALE);
								// Both corners are bytes and the fractions stay below SCALE, so
								// the interpolated value is at most 255 and always a valid table
								// index.
								px1[7] = Param.TblFocus.Tbl[tl7 + (tr7 - tl7) * fx / SCALE];

								px1 += Abstract.SizeP;
							}
						}
					}
				}
			}
			else
			{
				Abstract.CopyMove(Awareness.Abstract, 12, 0, null, 0, null, null);
				Abstract.Table(7, Param.TblFocus.Tbl, null);
			}
		}
	}
}
