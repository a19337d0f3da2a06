/*
 * Turns plane outlines or canvas tone into vector strokes and draws them back. Encode appends one
 * layer per call to the shared CoreDraw point list. MakeLine walks the outlines of selected
 * planes, splits them where edge strength falls off, sets each point's radius from focus, edge and
 * taper, smooths the strokes with Trans and can add thorns. MakeTone lays noisy vertical hatch
 * lines whose width follows darkness. Points are in 1/16 pixel, and a negative radius closes a
 * stroke; Decode replays the layers selected by LayerBit onto the canvas.
 */
using System;
using BRANENO.Lib.MathEx;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Draw;
using BRANENO.Lib.Geometric;
using BRANENO.Lib.Noise;
using BRANENO.Lib.Abstract;

using BRANENO.Vp.Plane;

namespace BRANENO.Vp.Line
{
	public class VpLine
	{
		public CoreDraw Draw = new CoreDraw();

		public CoreDrawParam DrawParam = new CoreDrawParam();

		/// <summary>
		/// Added to the image ID to seed the tone noise.
		/// </summary>
		public const int RANDOM_MAGIC = 23;

		/// <summary>
		/// Capacity of Layer; each Encode call fills the entry at NumberOfLayer and then advances
		/// it.
		/// </summary>
		public const int MAX_LAYER = 6;

		public const int PARAM_ABST = 0;
		public const int PARAM_REAL = 1;
		public const int PARAM_TONE = 2;

		/// <summary>
		/// Count of completed layers; Layer[NumberOfLayer] is the one being built.
		/// </summary>
		int NumberOfLayer;
		/// <summary>
		/// Each entry records a colour and a contiguous range (IndexPoint, NumberOfPoint) of Draw's
		/// point list.
		/// </summary>
		VpLineLayer[] Layer = new VpLineLayer[MAX_LAYER];

		VpPlane Plane;
		CoreBitmapLayer Canvas;
		CoreBitmapLayer Abstract;
		CoreAbstract Awareness;

		UInt32 ImageID;

		FractalNoise Noise = new FractalNoise();

		/// <summary>
		/// Boundary measures segment extents in MakeLine and the melted stroke in Trans;
		/// OrgBoundary keeps a stroke's extent before melting.
		/// </summary>
		CoreRect Boundary = new CoreRect();
		CoreRect OrgBoundary = new CoreRect();

		/// <summary>
		/// Point buffer reused for every AddPoint call.
		/// </summary>
		CoreDrawPointSt DrawPointData = new CoreDrawPointSt();

		CoreAngle Angle = new CoreAngle();

		public VpLine(VpPlane plane)
		{
			Plane = plane;
			Init();
		}
		/// <summary>
		/// Clears all points and presets layer 0 to opaque black with no points.
		/// </summary>
		public void Init()
		{
			Draw.ClearPoint();
			NumberOfLayer = 0;
			Layer[0].IndexPoint = 0;
			Layer[0].NumberOfPoint = 0;
			Layer[0].R = 0;
			Layer[0].G = 0;
			Layer[0].B = 0;
			Layer[0].A = 255;
		}
		public void Encode(VpLineEncodeParam param)
		{
			ImageID = param.Common.ImageID;
			Canvas = param.Common.Canvas;
			Abstract = param.Common.Abstract;
			Awareness = param.Common.Awareness;
			if (param.ToneStep == 0)
			{
				MakeLine(param);
			}
			else
			{
				MakeTone(param);
			}
		}
		/// <summary>
		/// Builds one stroke layer from the planes of every plane layer selected by LayerBit,
		/// keeping only planes whose focus and luminance lie inside the given ranges. Each element
		/// of a plane is a run of outline points that becomes one or more strokes, each smoothed by
		/// Trans and optionally given thorns. If Draw refuses a point, the layer is closed at that
		/// point and the method returns.
		/// </summary>
		public void MakeLine(VpLineEncodeParam param)
		{
			bool useAtr = false;
			bool useThorn = false;

			int i, k, x, y;

			int resolution;
			int focus;
			int light;
			int radius;
			int limitX;
			int limitY;
			int inv_wightF;
			int inv_wightE;
			int edge;
			int weight;
			int taper;
			int n;
			int layerCount;

			int numberOfPair;
			int pairCount = 0;

			int length_ajag;
			int radiusMin;
			int radiusMax;
			int indexDrawPoint;

			int thornRadiusMin;
			int thornRadiusMax;
			int thornLength;
			int thornRange;

			int indexDrawPointS;
			int indexDrawPointE;

			Layer[NumberOfLayer].IndexPoint = Draw.NumberOfPoint;
			Layer[NumberOfLayer].R = param.R;
			Layer[NumberOfLayer].G = param.G;
			Layer[NumberOfLayer].B = param.B;
			Layer[NumberOfLayer].A = param.A;
			inv_wightF = param.WightF;
			inv_wightE = param.WightE;

			// Edge attributes are used only if the planes carry them and either edge weighting or
			// a minimum-edge table asks for them; otherwise the edge term is forced to zero.
			if (Plane.IsAtr && ((inv_wightE > 0) || (param.TblMinEdge.IsValid)))
			{
				useAtr = true;
			}
			else
			{
				useAtr = false;
				inv_wightE = edge = 0;
			}

			// Taper above 255 is clamped, so 256 - Taper in the taper formula stays at least 1.
			CoreMath.MaxLimit(ref param.Taper, 255);

			param.MinRadius = Math.Max(1, Math.Abs(param.MinRadius));
			param.MaxRadius = Math.Max(1, Math.Abs(param.MaxRadius));
			// Limits are in 1/16 pixel, the unit of plane points; LIMIT_OFFSET insets them by 2
			// pixels.
			limitX = 16 * Canvas.SizeX;
			limitY = 16 * Canvas.SizeY;

			const int LIMIT_OFFSET = 16 * 2;
			int limitMinX = LIMIT_OFFSET;
			int limitMinY = LIMIT_OFFSET;
			int limitMaxX = limitX - LIMIT_OFFSET;
			int limitMaxY = limitY - LIMIT_OFFSET;
			// Radii are per 100000 of SizeR, in 1/16 pixel, plus 1: e.g. SizeR 1000 and MinRadius
			// 200 give 1000*16*200/100000 + 1 = 33.
			radiusMin = Canvas.SizeR * 16 * param.MinRadius / 100000 + 1;
			radiusMax = Canvas.SizeR * 16 * param.MaxRadius / 100000 + 1;
			// Minimum segment extent, per 1000 of SizeR in 1/16 pixel; shorter segments are
			// dropped when edges are used.
			length_ajag = Canvas.SizeR * 16 * param.MinLength / 1000;

			// At most eight segments are kept from one run.
			const int WORK_SIZE_PAIR = 8;
			int[] pairStart = new int[WORK_SIZE_PAIR];
			int[] pairEnd = new int[WORK_SIZE_PAIR];

			resolution = -1;

			thornRadiusMin = Canvas.SizeR * 16 * param.ThornLenL / 100000 + 1;
			thornRadiusMax = Canvas.SizeR * 16 * param.ThornLenH / 100000 + 1;
			thornRange = param.ThornMaxL - param.ThornMinL;
			useThorn = (thornRange > 0);

			for (layerCount = 0; layerCount < Plane.NumberOfLayer; layerCount++)
			{
				// Bit layerCount + 1 selects plane layer layerCount; bit 0 is not tested, the same
				// i + 1 scheme Decode uses.
				if ((param.LayerBit & (1 << (layerCount + 1))) != 0)
				{
					for (i = Plane.Layer[layerCount].IndexPlane; i < Plane.Layer[layerCount].IndexPlane + Plane.Layer[layerCount].NumberOfPlane; i++)
					{
						focus = (Plane.Plane[i].Focus);
						if ((focus >= param.MinFocus) && (focus <= param.MaxFocus))
						{
							// Luminance weights 77, 151 and 28 sum to 256; e.g. R=G=B=200 gives
							// 200.
							light = (Plane.Plane[i].R * 77 + Plane.Plane[i].G * 151 + Plane.Plane[i].B * 28) / 256;
							if ((light >= param.MinLight) && (light <= param.MaxLight))
							{
								edge = 0;
								// Weight grows as focus falls, so less focused planes draw thicker
								// lines.
								weight = inv_wightF * (255 - focus);
								for (n = 0; n < Plane.Plane[i].NumberOfElement; n++)
								{
									indexDrawPoint = Plane.Plane[i].IndexElement + n;
									// Element[index] and Element[index + 1] bound the run's
									// points, the end being exclusive.
									indexDrawPointS = Plane.Element[indexDrawPoint];
									indexDrawPointE = Plane.Element[indexDrawPoint + 1];

									if (useAtr)
									{
										// A segment opens at a point inside the inset limits whose
										// edge reaches TblMinEdge for this focus. It closes at the
										// first point that leaves the limits or drops below that
										// edge. A closed segment is kept only if the longer side
										// of its bounding box exceeds length_ajag.
										numberOfPair = 0;
										bool flgOnFloat = false;
										Boundary.InitBound();
										for (k = indexDrawPointS; k < indexDrawPointE; k++)
										{
											x = Plane.Point[k].x;
											y = Plane.Point[k].y;
											if (!flgOnFloat)
											{
												if ((x >= limitMinX) && (x <= limitMaxX)
													&& (y >= limitMinY) && (y <= limitMaxY)
													&& (Plane.PointAtr[k].Edge >= param.TblMinEdge.Tbl[focus]))
												{
													flgOnFloat = true;
													pairStart[numberOfPair] = k;
													Boundary.SetBound(x, y);
												}
											}
											else
											{
												if ((x < limitMinX) || (x > limitMaxX)
													|| (y < limitMinY) || (y > limitMaxY)
													|| (Plane.PointAtr[k].Edge < param.TblMinEdge.Tbl[focus]))
												{
													flgOnFloat = false;
													if (CoreMath.Max(Boundary.Width(), Boundary.Height()) > length_ajag)
													{
														pairEnd[numberOfPair] = k - 1;
														numberOfPair++;
														if (numberOfPair >= WORK_SIZE_PAIR)
														{
															// The break comes right after flgOnFloat was
															// cleared, so the tail check below never writes a
															// ninth pair.
															break;
														}
													}
													Boundary.InitBound();
												}
												else
												{
													Boundary.SetBound(x, y);
												}
											}
										}
										// A segment still open at the end of the run closes on the
										// run's last point.
										if ((flgOnFloat) && (CoreMath.Max(Boundary.Width(), Boundary.Height()) > length_ajag))
										{
											pairEnd[numberOfPair] = indexDrawPointE - 1;
											numberOfPair++;
										}
									}
									else
									{
										pairStart[0] = indexDrawPointS;
										pairEnd[0] = indexDrawPointE - 1;
										numberOfPair = 1;
									}

									int firstRadius = 0;
									int firstX = 0;
									int firstY = 0;
									int spc = 0;

									for (pairCount = 0; pairCount < numberOfPair; pairCount++)
									{
										// Segments of a single point are skipped.
										if (pairEnd[pairCount] - pairStart[pairCount] > 0)
										{
											int indexDrawPointSx = Draw.NumberOfPoint;
											for (k = pairStart[pairCount]; k <= pairEnd[pairCount]; k++)
											{
												x = Plane.Point[k].x;
												y = Plane.Point[k].y;
												if (useAtr)
												{
													edge = Plane.PointAtr[k].Edge;
													edge = inv_wightE * edge;
												}

												if ((inv_wightF + inv_wightE) > 0)
												{
													// Blends the radius by the normalised sum of focus
													// and edge weight: with WightF 1, WightE 0 and focus
													// 0, weight 255 gives radiusMin + (radiusMax -
													// radiusMin) * 255 / 256.
													radius = radiusMin + (radiusMax - radiusMin) * (weight + edge) / (256 * (inv_wightF + inv_wightE));
												}
												else
												{
													radius = radiusMin;
												}
												// taper runs 0..256 along the stroke; the table
												// index rises to 255 at the Taper position and falls
												// back toward 0 at the end. With Taper 0 the first
												// branch never runs, because taper is never
												// negative, so it can't divide by zero.
												if ((radius > radiusMin) && (param.TblTaper.IsValid))
												{
													taper = (256 * (k - pairStart[pairCount]) / (pairEnd[pairCount] - pairStart[pairCount]));
													if (taper < param.Taper)
													{
														radius = (radius * param.TblTaper.Tbl[255 * taper / param.Taper]) / 256;
													}
													else
													{
														radius = (radius * param.TblTaper.Tbl[255 * (256 - taper) / (256 - param.Taper)]) / 256;
													}
													radius = Math.Max(radius, radiusMin);
												}

												// Remembers the run's first point so a closed
												// outline can end exactly where it began.
												if ((pairCount == 0) && (k == indexDrawPointS))
												{
													firstX = x;
													firstY = y;
													firstRadius = radius;
												}
												if (k == pairEnd[pairCount])
												{
													if ((!useAtr) && (k == indexDrawPointE - 1))
													{
														x = firstX;
														y = firstY;
														radius = firstRadius;
													}
													// The last point of each stroke gets a negative
													// radius, as the closing points in AddThorn and
													// MakeTone do.
													radius = -Math.Abs(radius);
												}
												x = CoreMath.MinMax(x, 0, limitX);
												y = CoreMath.MinMax(y, 0, limitY);
												DrawPointData.x = x;
												DrawPointData.y = y;
												DrawPointData.r = radius;
												// When AddPoint refuses a point, the partial layer
												// is recorded and counted before returning, so
												// Decode still draws what fit.
												if (!Draw.AddPoint(DrawPointData, resolution))
												{
													Layer[NumberOfLayer].NumberOfPoint = Draw.NumberOfPoint - Layer[NumberOfLayer].IndexPoint;
													NumberOfLayer++;
													return;
												}
											}
											int indexDrawPointEx = Draw.NumberOfPoint - 1;

											if (param.TblMelt.IsValid)
											{
												// The melt table picks Trans's focus argument from
												// this plane's focus; without it Trans uses the low
												// ends of its ranges.
												Trans(param, indexDrawPointSx, indexDrawPointEx, param.TblMelt.Tbl[focus]);
											}
											else
											{
												Trans(param, indexDrawPointSx, indexDrawPointEx, 0);
											}

											// Thorns need more than 11 points in the stroke.
											// Length and spacing both interpolate over the plane's
											// luminance within ThornMinL..ThornMaxL, and the
											// spacing is then taken per 10000 of the point count;
											// e.g. 200 points and 500 give every 10th point.
											if ((useThorn) && ((indexDrawPointEx - indexDrawPointSx) > 10))
											{
												int thornLight = (Plane.Plane[i].R * 77 + Plane.Plane[i].G * 151 + Plane.Plane[i].B * 28) / 256;
												if ((thornLight >= param.ThornMinL) && (thornLight <= param.ThornMaxL))
												{
													thornLength = thornRadiusMin + (thornRadiusMax - thornRadiusMin) * (thornLight - param.ThornMinL) / thornRange;
													spc = param.ThornStepL + (param.ThornStepH - param.ThornStepL) * (thornLight - param.ThornMinL) / thornRange;
													spc = Math.Max(2, (indexDrawPointEx - indexDrawPointSx + 1) * spc / 10000);
													AddThorn(indexDrawPointSx, indexDrawPointEx, spc, thornLength);
												}
											}
										}
									}
								}
							}
						}
					}
					// Stores the running total after each selected plane layer; IndexPoint is
					// fixed, so the last store covers all of them.
					Layer[NumberOfLayer].NumberOfPoint = Draw.NumberOfPoint - Layer[NumberOfLayer].IndexPoint;
				}
				param.Common.CancelToken.ThrowIfCancellationRequested();
			}
			NumberOfLayer++;
		}
		/// <summary>
		/// Adds short side strokes along points indexS..indexE of Draw. It samples every step-th
		/// point, centred so the leftover points split evenly between the ends. For each sample it
		/// adds a two-point stroke from that point sideways by (-dy, dx) * length, where (dx, dy)
		/// is the step to the next point in the first half and from the previous point in the
		/// second. The thorn's length therefore also scales with the local point spacing.
		/// </summary>
		public void AddThorn(int indexS, int indexE, int step, int length)
		{
			CoreMath.MinLimit(ref step, 2);

			int j, dx, dy;
			int index_mid = (indexS + indexE) / 2;

			if (step > index_mid)
			{
				return;
			}

			int numOfSpc = (indexE - indexS + 1) / step;
			// Example: 103 points with step 10 give 10 samples and ofs 1.
			int ofs = (indexE - indexS + 1 - (numOfSpc * step)) / 2;

			for (j = indexS + ofs; j <= indexE; j += step)
			{
				// The sampled point is added again as the start of the thorn, keeping its radius.
				DrawPointData = Draw.Point[j];
				if (!Draw.AddPoint(DrawPointData, -1))
				{
					return;
				}
				if (j <= index_mid)
				{
					dy = Draw.Point[j + 1].y - DrawPointData.y;
					dx = Draw.Point[j + 1].x - DrawPointData.x;
				}
				else
				{
					dy = DrawPointData.y - Draw.Point[j - 1].y;
					dx = DrawPointData.x - Draw.Point[j - 1].x;
				}
				DrawPointData.x = DrawPointData.x - dy * length;
				DrawPointData.y = DrawPointData.y + dx * length;
				// r = -1 ends the thorn at its tip.
				DrawPointData.r = -1;
				if (!Draw.AddPoint(DrawPointData, -1))
				{
					return;
				}
			}


		}
		/// <summary>
		/// Lays vertical hatch strokes every step pixels across the canvas, each wobbling sideways
		/// by a noise field, drawn only over pixels whose focus byte (offset 9) is in range. A
		/// first pass builds a gray histogram over the same sample positions to find the level
		/// under which ToneOccupy/256 of the in-focus samples lie. The second pass sizes each point
		/// by how much darker than that level it is.
		/// </summary>
		public unsafe void MakeTone(VpLineEncodeParam param)
		{
			int i;
			int j;
			int amount;
			int limit;
			int color_r;
			int color_g;
			int color_b;
			int gray;
			int focus;
			int radiusMax;
			int xr;

			int p_weight;

			int radius;
			int radiusMin;

			int focusMin;
			int focusMax;
			int step;
			int intensity;
			bool flgFull = false;
			int *histgram = stackalloc int[256];

			// Column spacing per 3000 of SizeR, at least 2 pixels.
			step = Canvas.SizeR * param.ToneStep / 3000;
			step = CoreMath.Max(2, step);

			focusMin = param.MinFocus;

			focusMax = param.MaxFocus;

			radiusMin = Canvas.SizeR * 16 * param.MinRadius / 100000 + 1;
			radiusMax = Canvas.SizeR * 16 * param.MaxRadius / 100000 + 1;
			// Sideways wobble amplitude is ToneFractalPower/256 of the column spacing.
			p_weight = step * param.ToneFractalPower / 256;
			Noise.Setup(param.ToneFractalDim * 0.01, 255);
			Noise.New(Canvas.SizeX, Canvas.SizeY, false, ImageID + RANDOM_MAGIC);

			amount = 0;
			for (i = 0; i < 256; i++)
			{
				histgram[i] = 0;
			}
			fixed (byte* pBitmap = &Canvas.Bitmap[0])
			{
				for (i = 0; i < Canvas.SizeX; i += step)
				{
					for (j = 0; j < Canvas.SizeY; j++)
					{
						xr = i + p_weight * (Noise.SmoothGet(i, j) - 128) / 128;
						xr = CoreMath.MinMax(xr, 0, Canvas.SizeX - 1);
						byte* pBmp = pBitmap + Canvas.GetIndex(xr, j, 0);
						focus = pBmp[9];
						if ((focus >= focusMin) && (focus <= focusMax))
						{
							// Gray weights bytes 5, 4 and 3 as 2:4:1; the maximum (2*255 + 4*255 +
							// 255) / 7 = 255 fits the histogram.
							gray = ((pBmp[5] * 2 + pBmp[4] * 4 + pBmp[3]) / 7);
							histgram[gray]++;
							amount++;
						}
					}
				}
			}

			// Example: 10000 samples and ToneOccupy 64 give limit 2500; intensity becomes the
			// first gray level whose cumulative count passes 2500.
			limit = amount * param.ToneOccupy / 256;
			amount = 0;
			for (i = 0; i < 256; i++)
			{
				amount += histgram[i];
				if (amount > limit)
				{
					break;
				}
			}

			// If the loop never breaks, i is 256; the floor of 1 keeps the radius formula from
			// dividing by zero.
			intensity = Math.Max(1, i);

			Layer[NumberOfLayer].IndexPoint = Draw.NumberOfPoint;
			Layer[NumberOfLayer].R = 0;
			Layer[NumberOfLayer].G = 0;
			Layer[NumberOfLayer].B = 0;
			Layer[NumberOfLayer].A = 255;
			fixed (byte* pBitmap = &Canvas.Bitmap[0])
			{
				for (i = 0; i < Canvas.SizeX; i += step)
				{
					xr = 0;
					bool flgOnTone = false;
					for (j = 0; j < Canvas.SizeY; j++)
					{
						xr = i + p_weight * (Noise.SmoothGet(i, j) - 128) / 128;
						xr = CoreMath.MinMax(xr, 0, Canvas.SizeX - 1);
						byte* pBmp = pBitmap + Canvas.GetIndex(xr, j, 0);
						color_r = pBmp[5];
						color_g = pBmp[4];
						color_b = pBmp[3];
						focus = pBmp[9];

						if ((focus >= focusMin) && (focus <= focusMax))
						{
							gray = ((color_r * 2 + color_g * 4 + color_b) / 7);
							// Pixels darker than intensity grow the radius toward radiusMax, and
							// lighter ones shrink it, far enough to zero or below, which ends the
							// stroke. E.g. intensity 100 and gray 50 give the midpoint of the two
							// radii.
							radius = radiusMin + (radiusMax - radiusMin) * (intensity - gray) / intensity;
						}
						else
						{
							radius = 0;
						}

						// A stroke opens at the first point with a positive radius, continues
						// while radii stay positive, and closes with r = -1 at the first point
						// without one.
						if (!flgOnTone)
						{
							if (radius <= 0)
							{
								continue;
							}
							flgOnTone = true;
							DrawPointData.x = xr * 16;
							DrawPointData.y = j * 16;
							DrawPointData.r = radius;
							if (!Draw.AddPoint(DrawPointData, -1))
							{
								flgFull = true;
								break;
							}
						}
						else
						{
							if (radius > 0)
							{
								DrawPointData.x = xr * 16;
								DrawPointData.y = j * 16;
								DrawPointData.r = radius;
								if (!Draw.AddPoint(DrawPointData, step * 16))
								{
									flgFull = true;
									break;
								}
							}
							else
							{
								flgOnTone = false;
								DrawPointData.x = xr * 16;
								DrawPointData.y = j * 16;
								DrawPointData.r = -1;
								if (!Draw.AddPoint(DrawPointData, -1))
								{
									flgFull = true;
									break;
								}
							}
						}
					}
					if (flgFull)
					{
						break;
					}
					// A stroke still open at the bottom is closed one row below the last, at y =
					// SizeY * 16.
					if (flgOnTone)
					{
						DrawPointData.x = xr * 16;
						DrawPointData.y = j * 16;
						DrawPointData.r = -1;
						if (!Draw.AddPoint(DrawPointData, -1))
						{
							break;
						}
					}
				}
			}
			Layer[NumberOfLayer].NumberOfPoint = Draw.NumberOfPoint - Layer[NumberOfLayer].IndexPoint;
			NumberOfLayer++;
		}

		/// <summary>
		/// Smooths the stroke Draw.Point[indexDrawPointS..indexDrawPointE] in place. Coordinates
		/// are multiplied by 256 for sub-unit precision, and points are pulled toward their
		/// neighbours' midpoint for meltLoops passes. Radii are then averaged and an optional
		/// spiral offset is added. The stroke is finally rescaled to its original bounding box, so
		/// none of this changes its overall extent. focus/256 moves each setting from its L value
		/// toward its H value.
		/// </summary>
		public unsafe void Trans(VpLineEncodeParam param, int indexDrawPointS, int indexDrawPointE, int focus)
		{
			int meltLoops, fixedEnds;
			int j;
			int m;
			int n, n1, n2;
			int x;
			int y, y_chg;
			int meltLock;
			int spiral;

			int draw_len = indexDrawPointE - indexDrawPointS + 1;

			// The number of smoothing passes scales with stroke length: 50 points at power 40 give
			// 20 passes.
			meltLoops = draw_len * (param.MeltPowerL + (param.MeltPowerH - param.MeltPowerL) * focus / 256) / 100;
			meltLock = param.MeltLock;
			spiral = param.SpiralL + (param.SpiralH - param.SpiralL) * focus / 256;

			// Rescales the interpolated angle so that 180 maps to 128, the scale it is compared at
			// against Angle.GetSub.
			int CriticalAngle = 128 * (param.MeltAngleL + (param.MeltAngleH - param.MeltAngleL) * focus / 256) / 180;

			fixed (CoreDrawPointSt* pDrawPoint = &Draw.Point[0])
			{
				// Ends closer than 80 units (5 pixels) on both axes mark a closed loop, and every
				// point is smoothed with wrap-around neighbours; otherwise fixedEnds keeps the
				// first and last points still.
				if (Math.Abs(pDrawPoint[indexDrawPointS].x - pDrawPoint[indexDrawPointE].x) < 80
					&& Math.Abs(pDrawPoint[indexDrawPointS].y - pDrawPoint[indexDrawPointE].y) < 80)
				{
					fixedEnds = 0;
				}
				else
				{
					fixedEnds = 1;
				}

				OrgBoundary.InitBound();
				for (m = indexDrawPointS; m <= indexDrawPointE; m++)
				{
					n = pDrawPoint[m].x;
					n2 = pDrawPoint[m].y;
					OrgBoundary.SetBound(n, n2);
					pDrawPoint[m].x = n * 256;
					pDrawPoint[m].y = n2 * 256;
				}
				OrgBoundary.FixBound();

				CoreDrawPointSt* pDrawPointSub = pDrawPoint + indexDrawPointS;
				for (j = 0; j < meltLoops; j++)
				{
					for (m = fixedEnds; m < draw_len - fixedEnds; m++)
					{
						n1 = CoreMath.Circular(m - 1, draw_len);
						n2 = CoreMath.Circular(m + 1, draw_len);
						x = pDrawPointSub[n1].x;
						y = pDrawPointSub[n1].y;
						int X_R = pDrawPointSub[m].x;
						int Y_R = pDrawPointSub[m].y;
						int X_R_2 = pDrawPointSub[n2].x;
						int Y_R_2 = pDrawPointSub[n2].y;
						// Within the critical angle the point moves fully to its neighbours'
						// midpoint; otherwise it moves only meltLock/256 of the way.
						if (Angle.GetSub(x, y, X_R, Y_R, X_R_2, Y_R_2) <= CriticalAngle)
						{
							pDrawPointSub[m].x = (x + X_R_2) / 2;
							pDrawPointSub[m].y = (y + Y_R_2) / 2;
						}
						else
						{
							pDrawPointSub[m].x = (X_R + ((x + X_R_2) / 2 - X_R) * meltLock / 256);
							pDrawPointSub[m].y = (Y_R + ((y + Y_R_2) / 2 - Y_R) * meltLock / 256);
						}
					}
					// The reverse pass repeats the update from the other end.
					for (m = draw_len - fixedEnds - 1; m >= fixedEnds; m--)
					{
						n1 = CoreMath.Circular(m - 1, draw_len);
						n2 = CoreMath.Circular(m + 1, draw_len);
						x = pDrawPointSub[n1].x;
						y = pDrawPointSub[n1].y;
						int X_R = pDrawPointSub[m].x;
						int Y_R = pDrawPointSub[m].y;
						int X_R_2 = pDrawPointSub[n2].x;
						int Y_R_2 = pDrawPointSub[n2].y;
						if (Angle.GetSub(x, y, X_R, Y_R, X_R_2, Y_R_2) <= CriticalAngle)
						{
							pDrawPointSub[m].x = (x + X_R_2) / 2;
							pDrawPointSub[m].y = (y + Y_R_2) / 2;
						}
						else
						{
							pDrawPointSub[m].x = (X_R + ((x + X_R_2) / 2 - X_R) * meltLock / 256);
							pDrawPointSub[m].y = (Y_R + ((y + Y_R_2) / 2 - Y_R) * meltLock / 256);
						}
					}
				}

				pDrawPointSub = pDrawPoint + indexDrawPointS;
				for (j = 0; j < param.MeltRadius; j++)
				{
					// Only radii whose neighbours are all positive are averaged, so the negative
					// end marker and the points beside it keep their values.
					for (m = 1; m < draw_len - 1; m++)
					{
						int r_m_1 = pDrawPointSub[m - 1].r;
						int r_m = pDrawPointSub[m].r;
						int r_m_2 = pDrawPointSub[m + 1].r;
						if ((r_m > 0) && (r_m_1 > 0) && (r_m_2 > 0))
						{
							pDrawPointSub[m].r = Math.Max(1, (r_m_1 + r_m_2) / 2);
						}
					}
				}

				// Each point moves perpendicular to its outgoing segment by spiral * m / draw_len
				// of that segment, so the shift grows along the stroke; the last point reuses the
				// previous shift.
				if (spiral != 0)
				{
					x = y_chg = 0;
					for (m = 0; m < draw_len - 1; m++)
					{
						int X_Start = pDrawPointSub[m].x;
						int Y_Start = pDrawPointSub[m].y;
						int X_End = pDrawPointSub[m + 1].x;
						int Y_End = pDrawPointSub[m + 1].y;

						x = -spiral * (Y_End - Y_Start) * m / draw_len;
						y_chg = spiral * (X_End - X_Start) * m / draw_len;

						pDrawPointSub[m].x += x;
						pDrawPointSub[m].y += y_chg;
					}
					pDrawPointSub[m].x += x;
					pDrawPointSub[m].y += y_chg;
				}
				m = 0;
				for (; m < draw_len; m++)
				{
					pDrawPointSub[m].x = (pDrawPointSub[m].x / 256);
					pDrawPointSub[m].y = (pDrawPointSub[m].y / 256);
				}

				Boundary.InitBound();
				for (m = 0; m < draw_len; m++)
				{
					Boundary.SetBound(pDrawPointSub[m].x, pDrawPointSub[m].y);
				}
				Boundary.FixBound();

				// Maps the melted bound back onto the original in long arithmetic, restoring the
				// stroke's position and size.
				for (m = 0; m < draw_len; m++)
				{
					pDrawPointSub[m].x = OrgBoundary.x1 + (int)((long)(pDrawPointSub[m].x - Boundary.x1) * OrgBoundary.Width() / Boundary.Width());
					pDrawPointSub[m].y = OrgBoundary.y1 + (int)((long)(pDrawPointSub[m].y - Boundary.y1) * OrgBoundary.Height() / Boundary.Height());
				}
			}
		}

		/// <summary>
		/// Draws every recorded layer whose bit i + 1 is set in LayerBit, in that layer's colour.
		/// Coordinates are read in 1/16 pixel (AjagScale 16), with focus taken from byte 9 and
		/// weighted by TblFocus; empty layers are skipped.
		/// </summary>
		public void Decode(VpLineDecodeParam param)
		{
			DrawParam.IsScaled = true;
			DrawParam.AjagScale = 16;
			DrawParam.Bitmap = param.Common.Canvas;
			DrawParam.IndexLayerRGB = 0;
			DrawParam.IndexLayerAlpha = -1;
			DrawParam.IndexLayerFocus = 9;
			DrawParam.TblWightFocus = param.TblFocus;
			for (int i = 0; i < NumberOfLayer; i++)
			{
				if ((param.LayerBit & (1 << (i + 1))) != 0)
				{
					DrawParam.ColorR = Layer[i].R;
					DrawParam.ColorG = Layer[i].G;
					DrawParam.ColorB = Layer[i].B;
					DrawParam.ColorA = Layer[i].A;
					DrawParam.IndexPointS = Layer[i].IndexPoint;
					DrawParam.IndexPointE = Layer[i].IndexPoint + Layer[i].NumberOfPoint - 1;
					if (DrawParam.IndexPointS <= DrawParam.IndexPointE)
					{
						Draw.Decode(DrawParam);
					}
				}
			}
		}
	}
}
