/*
 * Rasterizes polygons with anti-aliasing into a layered byte bitmap, using a scanline fill over a
 * supersampled grid. Decode takes the points in a CorePolygonParam, scales them to subpixels and
 * turns each edge into an entry of the Fill edge table. It does this either directly through
 * AddLine or, when isExpand is set, as short pieces of rounded corners from Expand. Several Decode
 * calls can add to one shape: isFirst resets the bounds and the edge table, and isLast runs
 * FillPolygon. FillPolygon walks every sub-row, keeps the crossing edges in Act, adds span
 * coverage per pixel column to Ajag and blends each finished pixel row into the bitmap.
 */
using System;
using System.Linq;

using BRANENO.Lib.Bitmap;
using BRANENO.Lib.MathEx;
using BRANENO.Lib.Geometric;
using System.Runtime.InteropServices;


namespace BRANENO.Lib.Polygon
{
    /// <summary>
    /// The edge, active-edge and coverage tables are instance fields reused across calls, so calls
    /// on one instance share them.
    /// </summary>
    internal class CorePolygon
    {
        #region unsafeを使わないときに防ぐ

        /// <summary>
        /// Active-edge state for FillPolygon, stepped one sub-row at a time with integer Bresenham
        /// arithmetic.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct CorePolygonActSt
        {
            /// <summary>
            /// Current x of the edge in subpixel units.
            /// </summary>
            public int ax;
            /// <summary>
            /// Sub-rows left before the edge is dropped; it goes below zero after the last row it
            /// covers.
            /// </summary>
            public int ayleft;
            /// <summary>
            /// Length along the major axis after the swap in FillPolygon: absolute dx for shallow
            /// edges, absolute dy for steep ones.
            /// </summary>
            public int adx;
            /// <summary>
            /// Length along the minor axis.
            /// </summary>
            public int ady;
            /// <summary>
            /// Bresenham error term, started at 2*minor - major.
            /// </summary>
            public int ae;
            /// <summary>
            /// 1 when the edge is steep (|dy| &gt; |dx|), so x moves at most one step per row; 0
            /// when x may move several steps per row.
            /// </summary>
            public int aic;
            /// <summary>
            /// Direction x moves: -1, 0 or 1.
            /// </summary>
            public int axs;
            /// <summary>
            /// Not this edge's own x: after sorting, entry i holds the i-th smallest ax of the
            /// current row.
            /// </summary>
            public int aox;
        }
        /// <summary>
        /// Edge-table entry written by AddLine, always oriented so that dy is positive.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct CorePolygonFillSt
        {
            /// <summary>
            /// Upper endpoint x; the edge joins the active table at sub-row y.
            /// </summary>
            public int x;
            public int y;
            /// <summary>
            /// Signed x change and positive y change from the upper to the lower endpoint.
            /// </summary>
            public int dx;
            public int dy;
            /// <summary>
            /// 1 removes the bottom row from the edge's span, so a vertex shared with the
            /// continuing edge is counted once; 0 keeps the bottom row.
            /// </summary>
            public int sign;
        }

        #endregion

        /// <summary>
        /// Set by each Decode call and read by FillPolygon for the bitmap, colours, layer indices
        /// and Bold.
        /// </summary>
        CorePolygonParam Param;
        /// <summary>
        /// Bounding box of all vertices, in subpixel units, across the Decode calls of one shape.
        /// </summary>
        private CoreRect Boundary = new CoreRect();
        /// <summary>
        /// Edges collected since the last isFirst call; the array grows by 1000 entries when full.
        /// </summary>
        private CorePolygonFillSt[] Fill = new CorePolygonFillSt[1000];
        private int NumberOfFill;
        /// <summary>
        /// Edges crossing the current sub-row; the array grows by 100 entries when full.
        /// </summary>
        private CorePolygonActSt[] Act = new CorePolygonActSt[100];
        private int NumberOfAct;
        /// <summary>
        /// Coverage per pixel column of the pixel row being built, counted in subpixels and clamped
        /// to AjagTotal when written.
        /// </summary>
        private int[] Ajag = new int[1000];
        /// <summary>
        /// Subpixels per pixel along each axis, from 1 to 16.
        /// </summary>
        private int AjagScale;
        /// <summary>
        /// Zero means no subsampling, which FillPolygon handles separately.
        /// </summary>
        private int AjagMask;
        /// <summary>
        /// Subpixels in one pixel, which is full coverage: 16 for scale 4.
        /// </summary>
        private int AjagTotal;
        /// <summary>
        /// Bitmap size in subpixels.
        /// </summary>
        private int AjagSizeX;
        private int AjagSizeY;

        /// <summary>
        /// Adds the edges of one closed polygon: NumberOfPoint points of Param.PolygonData starting
        /// at OffsetData, moved by MoveX/MoveY and scaled. Calls with isFirst false keep earlier
        /// edges, so several polygons, such as an outline and its holes, are filled together by the
        /// call with isLast.
        /// </summary>
        public void Decode(CorePolygonParam param, bool isFirst, bool isLast, bool isExpand = false)
        {
            Param = param;

            if (isFirst)
            {
                Boundary.InitBound();
                NumberOfFill = 0;
            }

            int n;
            int Offset = Param.OffsetData;
            int SizeX = Param.Bitmap.SizeX;
            int SizeY = Param.Bitmap.SizeY;

            // With scale 4, AjagTotal is 16 and a bitmap 100 pixels wide becomes 400 subpixels.
            AjagScale = CoreMath.MinMax(Param.AjagScale, 1, 16);
            AjagMask = AjagScale - 1;
            AjagTotal = AjagScale * AjagScale;
            AjagSizeX = AjagScale * SizeX;
            AjagSizeY = AjagScale * SizeY;

            int SizePoly;
            int p3, p0, p1, p2;
            int x0, y0, x1, y1, x2, y2, x3, y3;
            int mx = Param.MoveX;
            int my = Param.MoveY;
            int Coef;

            // With IsScaled the points are already subpixels; otherwise x 10 with MoveX 2 and
            // scale 4 becomes 48.
            if (Param.IsScaled)
            {
                Coef = 1;
            }
            else
            {
                Coef = AjagScale;
            }

            SizePoly = Param.NumberOfPoint;
            // Fewer than three points add no edges, though isLast still fills what earlier calls
            // collected.
            if (SizePoly > 2)
            {
                // The window holds the point before, the current point and the two after it, with
                // indices from CoreMath.Circular. AddLine needs the neighbours to decide how the
                // edge end is counted, and Expand needs them to round both corners.
                p0 = Offset + CoreMath.Circular(-1, SizePoly);
                p1 = Offset;
                p2 = Offset + CoreMath.Circular(1, SizePoly);
                p3 = Offset + CoreMath.Circular(2, SizePoly);
                x0 = (Param.PolygonData[p0].x + mx) * Coef;
                y0 = (Param.PolygonData[p0].y + my) * Coef;
                x1 = (Param.PolygonData[p1].x + mx) * Coef;
                y1 = (Param.PolygonData[p1].y + my) * Coef;
                x2 = (Param.PolygonData[p2].x + mx) * Coef;
                y2 = (Param.PolygonData[p2].y + my) * Coef;
                x3 = (Param.PolygonData[p3].x + mx) * Coef;
                y3 = (Param.PolygonData[p3].y + my) * Coef;

                // Each pass handles the edge from point 1 to point 2, then shifts the window by
                // one point and loads a new fourth point.
                for (n = 0; n < SizePoly; n++)
                {
                    // Only point 1 of each window is added to the bounds; over the loop that takes
                    // in every vertex.
                    Boundary.SetBound(x1, y1);
                    if (isExpand)
                    {
                        Expand(x0, y0, x1, y1, x2, y2, x3, y3);
                    }
                    else
                    {
                        AddLine(x0, y0, x1, y1, x2, y2, x3, y3);
                    }

                    p3 = Offset + CoreMath.Circular(n + 3, SizePoly);
                    x0 = x1;
                    y0 = y1;
                    x1 = x2;
                    y1 = y2;
                    x2 = x3;
                    y2 = y3;

                    x3 = (Param.PolygonData[p3].x + mx) * Coef;
                    y3 = (Param.PolygonData[p3].y + my) * Coef;
                }
            }

            if (isLast)
            {
                // An empty boundary, with no vertex since isFirst, skips the fill.
                if (Boundary.x1 <= Boundary.x2 &&
                    Boundary.y1 <= Boundary.y2
                )
                {
                    // The fill writes a pixel row only when a sub-row is a multiple of AjagScale,
                    // so one more pixel's worth of sub-rows is scanned to flush the last row.
                    Boundary.y2 = Boundary.y2 + AjagScale;
                    FillPolygon();
                }
            }
        }

        /// <summary>
        /// ポリゴン描画
        /// </summary>
        public void Expand(int x0, int y0, int x1, int y1, int x2, int y2, int x3, int y3)
        {
            // Holds 15 points: the outer neighbours A and D at the two ends, seven samples of the
            // curve at B, then six of the curve at C.
            int[] xx = new int[256];
            int[] yy = new int[256];
            int i, n, ns;
            // Interior samples per curve; the curves are sampled at s = 0, 1/6, …, 1.
            int trns = 5;

            n = 2 * trns + 1;
            ns = 4 + n;

            xx[0] = x0;
            yy[0] = y0;
            xx[ns - 1] = x3;
            yy[ns - 1] = y3;

            double xA = x0;
            double yA = y0;
            double xB = x1;
            double yB = y1;
            double xC = x2;
            double yC = y2;
            double xD = x3;
            double yD = y3;

            double a, b, c, d, p, q, r, t, s;

            // The value from CoreGeometric.AngleInnerProduct maps to s = 0.5 at -0.9 or below and
            // to 1.0 at -0.8 or above; -0.85 gives 0.75.
            double an = CoreGeometric.AngleInnerProduct(xA, yA, xB, yB, xC, yC);
            s = 0.5 + 0.5 * (an - (-0.9)) / (-0.9 - -1);
            s = CoreMath.MinMax(s, 0.5, 1.0);

            // The curve at B is a quadratic Bezier with B as its control point, written as a + p*s
            // + r*s*s. It runs from the point at fraction s along A→B to the point at fraction s
            // along C→B. With s = 1 both ends fall on B and the corner stays sharp; with s = 0.5
            // the rounding starts at the edge midpoints.
            a = xA + (xB - xA) * s;
            b = yA + (yB - yA) * s;
            c = xC + (xB - xC) * s;
            d = yC + (yB - yC) * s;
            p = 2.0 * (xB - a);
            q = 2.0 * (yB - b);
            r = a - 2.0 * xB + c;
            t = b - 2.0 * yB + d;

            // Samples go to xx[1]..xx[7], truncated to int.
            for (i = 0; i < trns + 2; i++)
            {
                s = (double)i / (trns + 1);
                xx[1 + i] = (int)(a + p * s + r * s * s);
                yy[1 + i] = (int)(b + q * s + t * s * s);
            }

            // The curve at C is built the same way from B, C and D.
            an = CoreGeometric.AngleInnerProduct(xB, yB, xC, yC, xD, yD);
            s = 0.5 + 0.5 * (an - (-0.9)) / (-0.9 - -1);
            s = CoreMath.MinMax(s, 0.5, 1.0);

            a = xB + (xC - xB) * s;
            b = yB + (yC - yB) * s;
            c = xD + (xC - xD) * s;
            d = yD + (yC - yD) * s;
            p = 2.0 * (xC - a);
            q = 2.0 * (yC - b);
            r = a - 2.0 * xC + c;
            t = b - 2.0 * yC + d;

            // Starting at i = 1 skips the curve's first point, so xx[8]..xx[13] hold s = 1/6 to 1.
            for (i = 1; i < trns + 2; i++)
            {
                s = (double)i / (trns + 1);
                xx[1 + trns + 1 + i] = (int)(a + p * s + r * s * s);
                yy[1 + trns + 1 + i] = (int)(b + q * s + t * s * s);
            }

            // The segments run from xx[2] to xx[8]: the curve at B from s = 1/6 to its end, then
            // the straight piece to s = 1/6 on the curve at C. The next vertex's call recomputes
            // the curve at C from the same three points and starts at that same point, so the
            // pieces meet. The outer entries serve only as neighbours for AddLine.
            for (i = 1; i < trns + 2; i++)
            {
                AddLine(xx[i], yy[i], xx[i + 1], yy[i + 1], xx[i + 2], yy[i + 2], xx[i + 3], yy[i + 3]);
            }
        }

        /// <summary>
        /// Stores the edge from point 1 to point 2 in Fill, turned so that it runs toward larger y.
        /// Points 0 and 3 are only used to see whether the lower end is a local extreme.
        /// </summary>
        public void AddLine(int x0, int y0, int x1, int y1, int x2, int y2, int x3, int y3)
        {
            // A horizontal edge would add no crossings, so it is dropped.
            if (y1 == y2)
                return;

            int ay0, ay1, ay2, aytmp;

            // ay0, ay1 and ay2 become the y of the lower endpoint and of its two neighbours. In
            // the else branch the endpoints are swapped so that (x1, y1) is the upper one.
            if (y1 < y2)
            {
                ay0 = y1;
                ay1 = y2;
                ay2 = y3;
            }
            else
            {
                ay0 = y0;
                ay1 = y1;
                ay2 = y2;
                aytmp = x1;
                x1 = x2;
                x2 = aytmp;
                aytmp = y1;
                y1 = y2;
                y2 = aytmp;
            }

            int dx = x2 - x1;
            int dy = y2 - y1;

            int sign;

            // When the lower endpoint has greater y than both neighbours, as at the tip of a V,
            // sign is 0 and both edges ending there cover the bottom row. Otherwise sign 1 leaves
            // that row to the edge that continues from the vertex.
            if ((ay1 > ay0 && ay1 > ay2) || (ay1 < ay0 && ay1 < ay2))
            {
                sign = 0;
            }
            else
            {
                sign = 1;
            }

            if (NumberOfFill >= Fill.Length)
            {
                Array.Resize(ref Fill, NumberOfFill + 1000);
            }

            Fill[NumberOfFill].x = x1;
            Fill[NumberOfFill].y = y1;
            Fill[NumberOfFill].dx = dx;
            Fill[NumberOfFill].dy = dy;
            Fill[NumberOfFill].sign = sign;
            NumberOfFill++;
        }

        /// <summary>
        /// Scans sub-rows Boundary.y1 to Boundary.y2 and fills between pairs of sorted edge
        /// crossings, which is the even–odd rule. Coverage builds up per column in Ajag and is
        /// blended into Param.Bitmap one pixel row at a time.
        /// </summary>
        unsafe public void FillPolygon()
        {
            int i, j, k, step;
            int im, jstart, jstop;
            int aox1, aox2;
            int ly, done, lx;
            int s;

            int SizeX = Param.Bitmap.SizeX;
            int SizeY = Param.Bitmap.SizeY;

            // Ajag keeps its size between calls and only grows; only the first SizeX entries are
            // cleared and used.
            if (SizeX > Ajag.Length)
            {
                Array.Resize(ref Ajag, SizeX);
            }
            for (i = 0; i < SizeX; i++)
            {
                Ajag[i] = 0;
            }

            // Columns touched since the last flush; MaxValue and MinValue mean none.
            int lxs = Int32.MaxValue;
            int lxe = Int32.MinValue;

            // The bitmap array is pinned for the whole scan so that the raw pointers into it stay
            // valid.
            fixed (byte* pos0 = &Param.Bitmap.Bitmap[0])
            {

            NumberOfAct = 0;
            for (step = Boundary.y1; step <= Boundary.y2; step++)
            {
                // Every stored edge is checked on each sub-row; edges whose top y equals step join
                // the active table.
                for (im = 0; im < NumberOfFill; im++)
                {
                    if (step == Fill[im].y)
                    {
                        if (NumberOfAct >= Act.Length)
                        {
                            Array.Resize(ref Act, NumberOfAct + 100);
                        }

                        Act[NumberOfAct].ax = Fill[im].x;
                        // The edge stays for dy - sign + 1 sub-rows: dy 8 with sign 1 covers rows
                        // y to y+7.
                        Act[NumberOfAct].ayleft = Fill[im].dy - Fill[im].sign;
                        Act[NumberOfAct].adx = Math.Abs(Fill[im].dx);
                        Act[NumberOfAct].ady = Math.Abs(Fill[im].dy);
                        Act[NumberOfAct].axs = Fill[im].dx == 0 ? 0 : Fill[im].dx > 0 ? 1 : -1;

                        // Steep edges swap the lengths so that adx is always the longer one; aic
                        // records the swap.
                        if (Act[NumberOfAct].ady > Act[NumberOfAct].adx)
                        {
                            Act[NumberOfAct].aic = 1;
                            k = Act[NumberOfAct].adx;
                            Act[NumberOfAct].adx = Act[NumberOfAct].ady;
                            Act[NumberOfAct].ady = k;
                        }
                        else
                        {
                            Act[NumberOfAct].aic = 0;
                        }

                        Act[NumberOfAct].ae = Act[NumberOfAct].ady + Act[NumberOfAct].ady - Act[NumberOfAct].adx;
                        NumberOfAct++;
                    }
                }

                // Insertion into aox builds the ascending list of current x values without moving
                // the edges, so Act keeps its insertion order.
                if (NumberOfAct != 0)
                {
                    Act[0].aox = Act[0].ax;
                    for (im = 1; im < NumberOfAct; im++)
                    {
                        for (i = 0; i <= im; i++)
                        {
                            if (Act[im].ax < Act[i].aox)
                            {
                                for (j = im - 1; j >= i; j--)
                                {
                                    Act[j + 1].aox = Act[j].aox;
                                }
                                Act[i].aox = Act[im].ax;
                                goto OUT300;
                            }
                        }
                        Act[im].aox = Act[im].ax;
                    OUT300:;
                    }

                    // Sorted x values are paired as span start and end: crossings 5, 14, 30, 40
                    // give spans 5–14 and 30–40.
                    for (im = 0; im < NumberOfAct; im += 2)
                    {
                        aox1 = Act[im].aox;
                        aox2 = Act[im + 1].aox;

                        // Bold widens each span by Bold subpixels on both sides, and a negative
                        // Bold narrows it. A span that would invert collapses to its midpoint.
                        if (Param.Bold != 0)
                        {
                            aox1 -= Param.Bold;
                            aox2 += Param.Bold;
                            if (aox1 > aox2)
                            {
                                aox1 = aox2 = (aox1 + aox2) / 2;
                            }
                        }

                        // A span lying wholly outside the width ends with aox2 < aox1 after
                        // clipping and is skipped.
                        aox1 = CoreMath.Max(0, aox1);
                        aox2 = CoreMath.Min(AjagSizeX - 1, aox2);

                        if (aox2 >= aox1 && step >= 0 && step <= AjagSizeY)
                        {
                            ly = step / AjagScale;
                            jstart = aox1 / AjagScale;
                            jstop = aox2 / AjagScale;
                            lxs = CoreMath.Min(jstart, lxs);
                            lxe = CoreMath.Max(jstop, lxe);

                            // With subsampling the span counts as [aox1, aox2). With scale 4, aox1
                            // = 5 and aox2 = 14 add 3 to column 1, 4 to column 2 and 2 to column
                            // 3. Ends in one column, such as 5 and 7, add 3 then -1, net 2.
                            if (AjagMask > 0)
                            {
                                s = aox1 % AjagScale;
                                Ajag[jstart] += AjagScale - s;
                                s = aox2 % AjagScale;
                                Ajag[jstop] += jstart == jstop ? s - AjagScale : s; // 両端が同じピクセルなら、その幅だけ
                                for (j = jstart + 1; j < jstop; j++)
                                {
                                    Ajag[j] += AjagScale;
                                }
                            }
                            else
                            {
                                // Without subsampling every column from jstart to jstop, both
                                // included, gets one.
                                for (j = jstart; j <= jstop; j++)
                                {
                                    Ajag[j]++;
                                }
                            }
                        }
                    }

                    // An edge whose ayleft goes negative is removed by shifting the later entries
                    // down; im-- revisits the slot that now holds the next edge.
                    for (im = 0; im < NumberOfAct; im++)
                    {
                        Act[im].ayleft--;
                        if (Act[im].ayleft < 0)
                        {
                            for (j = im; j < NumberOfAct - 1; j++)
                            {
                                Act[j] = Act[j + 1];
                            }
                            NumberOfAct--;
                            im--;
                            continue;
                        }

                        // Bresenham step to the next sub-row. A steep edge makes one pass and
                        // moves x by at most one. A shallow edge moves x one step per pass until a
                        // pass begins with a non-negative error term, which marks the y step.
                        done = 0;
                        while (done == 0)
                        {
                            if (Act[im].ae >= 0)
                            {
                                if (Act[im].aic == 1)
                                {
                                    Act[im].ax = Act[im].ax + Act[im].axs;
                                }
                                else
                                {
                                    done = 1;
                                }
                                Act[im].ae = Act[im].ae - (2 * Act[im].adx);
                            }
                            if (Act[im].aic == 1)
                            {
                                done = 1;
                            }
                            else
                            {
                                Act[im].ax = Act[im].ax + Act[im].axs;
                            }
                            Act[im].ae = Act[im].ae + (2 * Act[im].ady);
                        }
                    }
                }

                // Spans of the current step are already in Ajag, so with scale 4 the flush at step
                // 8 writes pixel row 1 from steps 5 to 8; ly is clamped into the bitmap.
                if ((step % AjagScale) == 0 && lxs <= lxe)
                {
                    ly = (step / AjagScale) - 1;
                    ly = CoreMath.MinMax(ly, 0, SizeY - 1);
                    // The layer indices pick the mode: alpha only, colour only, or colour plus
                    // alpha.
                    if (Param.IndexLayerRGB < 0)
                    {
                        if (Param.IndexLayerAlpha >= 0)
                        {
                            //a-layer
                            byte* pos;
                            // Alpha only: each alpha byte moves toward ColorA by the covered
                            // fraction, so coverage 8 of 16 moves it halfway; coverage above
                            // AjagTotal from overlapping spans is clamped.
                            pos = pos0 + Param.Bitmap.GetIndex(lxs, ly, Param.IndexLayerAlpha);
                            for (lx = lxs; lx <= lxe; lx++)
                            {
                                *pos = (byte)(*pos + ((Param.ColorA - *pos) * CoreMath.Min(Ajag[lx], AjagTotal) / AjagTotal));
                                pos += Param.Bitmap.SizeP;
                                Ajag[lx] = 0;
                            }
                        }
                    }
                    else
                    {
                        if (Param.IndexLayerAlpha < 0)
                        {
                            //2-layer
                            byte* pos;
                            pos = pos0 + Param.Bitmap.GetIndex(lxs, ly, Param.IndexLayerRGB);
                            for (lx = lxs; lx <= lxe; lx++)
                            {
                                // s is ColorA scaled by coverage, so ColorA acts as opacity. Each
                                // byte, blue first, moves s/256 of the way toward its colour, so
                                // ColorA 255 at full coverage moves it 255/256 of the way.
                                s = Param.ColorA * CoreMath.Min(Ajag[lx], AjagTotal) / AjagTotal;
                                *pos = (byte)(*pos + ((Param.ColorB - *pos) * s / 256));
                                *(pos + 1) = (byte)(*(pos + 1) + ((Param.ColorG - *(pos + 1)) * s / 256));
                                *(pos + 2) = (byte)(*(pos + 2) + ((Param.ColorR - *(pos + 2)) * s / 256));
                                pos += Param.Bitmap.SizeP;
                                Ajag[lx] = 0;
                            }
                        }
                        else
                        {
                            //4-layer
                            byte* pos;
                            // pos points at layer 0 of the pixel, and both layer indices are used
                            // as offsets from it.
                            pos = pos0 + Param.Bitmap.GetIndex(lxs, ly, 0);
                            for (lx = lxs; lx <= lxe; lx++)
                            {
                                s = Param.ColorA * CoreMath.Min(Ajag[lx], AjagTotal) / AjagTotal;
                                pos[Param.IndexLayerRGB] = (byte)(pos[Param.IndexLayerRGB] + ((Param.ColorB - pos[Param.IndexLayerRGB]) * s / 256));
                                *(pos + Param.IndexLayerRGB + 1) = (byte)(*(pos + Param.IndexLayerRGB + 1) + ((Param.ColorG - *(pos + Param.IndexLayerRGB + 1)) * s / 256));
                                *(pos + Param.IndexLayerRGB + 2) = (byte)(*(pos + Param.IndexLayerRGB + 2) + ((Param.ColorR - *(pos + Param.IndexLayerRGB + 2)) * s / 256));
                                // With a negative Code the alpha layer gets the opacity s.
                                // Otherwise Code is written only where s exceeds 128, and other
                                // pixels keep their alpha.
                                if (Param.Code < 0)
                                {
                                    pos[Param.IndexLayerAlpha] = (byte)s;
                                }
                                else if (s > 128)
                                {
                                    pos[Param.IndexLayerAlpha] = (byte)Param.Code;
                                }
                                pos += Param.Bitmap.SizeP;
                                Ajag[lx] = 0;
                            }
                        }
                    }
                    // Reset the touched range for the next pixel row.
                    lxs = Int32.MaxValue;
                    lxe = Int32.MinValue;
                }
            }
            }
        }
    }
}
