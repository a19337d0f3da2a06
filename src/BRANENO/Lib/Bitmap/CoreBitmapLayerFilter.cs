/*
 * Gives CoreBitmapLayer operations that read and write its Bitmap byte array through GetIndex
 * offsets and the SizeP pixel step. They cover nearest and Catmull-Rom bicubic resampling between
 * areas of two layers, filling the margin ring from the picture's edges, and per-layer filters
 * clipped to an area from SetArea: a 3x3 minimum or maximum, a box blur and a 3x3 code majority.
 * Both resampling copies bound their layer count through CopyLayers, and the bicubic copy builds
 * the instance's CubicTbl weights on first use. Erosion, Dilation and Blur run a horizontal pass
 * into a scratch plane chosen by WorkPlane and then a vertical pass back into the layer, so a work
 * layer other than the filtered one is overwritten.
 */
using System;
using BRANENO.Lib.Geometric;
using BRANENO.Lib.MathEx;

namespace BRANENO.Lib.Bitmap
{
    // Resampling copies, margin, blur, morphology and code filters of CoreBitmapLayer
    public partial class CoreBitmapLayer
    {
        // channel of a picture layer: the program keeps B, G, R in layers 0, 1, 2 (VpIF.LAYER_DST_*)
        public const int BLUE = 0;
        public const int GREEN = 1;
        public const int RED = 2;

        //----
        // number of layers a copy between two layers moves: 0 or less is all of them,
        // never more than either side holds from its first index
        private int CopyLayers(CoreBitmapLayer src, int numLayer, int indexLayerDst, int indexLayerSrc)
        {
            if (numLayer <= 0)
                numLayer = this.Layers;
            // For example, a request for 0 layers with 4 layers here from index 1 and 3 layers in
            // src from index 0 gives Min(4, Min(3, 3)) = 3. A result of 0 or less means an index
            // is at or past its side's layer count.
            return Math.Min(numLayer, Math.Min(this.Layers - indexLayerDst, src.Layers - indexLayerSrc));
        }

        //----
        // nearest neighbour copy from the area of src into the area of this (any sizes);
        // each destination pixel takes the source pixel under its centre
        public unsafe void CopyNearest(CoreBitmapLayer src, int numLayer = 0, int indexLayerDst = 0, CoreRect areaDst = null, int indexLayerSrc = 0, CoreRect areaSrc = null, byte[] tbl = null)
        {
            if (this.Size <= 0 || src.Size <= 0)
                return;
            numLayer = this.CopyLayers(src, numLayer, indexLayerDst, indexLayerSrc);
            if (numLayer <= 0)
                return;
            int x1Dst, y1Dst, x2Dst, y2Dst;
            int x1Src, y1Src, x2Src, y2Src;
            this.SetArea(out x1Dst, out y1Dst, out x2Dst, out y2Dst, areaDst);
            src.SetArea(out x1Src, out y1Src, out x2Src, out y2Src, areaSrc);
            int maxSrcX = x2Src - x1Src;
            int maxSrcY = y2Src - y1Src;
            int maxDstX = x2Dst - x1Dst;
            int maxDstY = y2Dst - y1Dst;
            // Source column offsets are worked out once per destination column and reused on every
            // row.
            int[] ofsX = new int[maxDstX];
            for (int x = 0; x < maxDstX; x++)
                ofsX[x] = (x1Src + (int)((2L * x + 1) * maxSrcX / (2L * maxDstX))) * src.SizeP;
            fixed (byte* ptrDst = &this.Bitmap[0], ptrSrc = &src.Bitmap[0])
            {
                int x, y, lay;
                for (y = 0; y < maxDstY; y++)
                {
                    // The row uses the same centre mapping. crow points at column 0 of that source
                    // row, and ofsX already includes x1Src, so the two are added directly.
                    int sy = y1Src + (int)((2L * y + 1) * maxSrcY / (2L * maxDstY));
                    byte* pix = ptrDst + this.GetIndex(x1Dst, y1Dst + y, indexLayerDst);
                    byte* crow = ptrSrc + src.GetIndex(0, sy, indexLayerSrc);
                    for (x = 0; x < maxDstX; x++)
                    {
                        byte* cpix = crow + ofsX[x];
                        // When tbl is given, each copied byte value indexes tbl on the way;
                        // without it the bytes are copied unchanged.
                        if (tbl != null)
                            for (lay = 0; lay < numLayer; lay++)
                                pix[lay] = tbl[cpix[lay]];
                        else
                            for (lay = 0; lay < numLayer; lay++)
                                pix[lay] = cpix[lay];
                        pix += this.SizeP;
                    }
                }
            }
        }

        //----
        // weights of the four taps of a Catmull-Rom cubic for each 1/256 step, in 1/256 (sum 256)
        private void SetupCubicTbl()
        {
            // CubicTbl and its ready flag live on this instance, so the table is built by the
            // first CopyCubic and reused by later ones.
            if (this.IsReadyCubicTbl)
                return;
            for (int i = 0; i < 256; i++)
            {
                double t = i / 256.0;
                double t2 = t * t;
                double t3 = t2 * t;
                // Rows 0..3 hold the weights of the taps at floor-1, floor, floor+1 and floor+2
                // for fraction t. For example, t=0 gives 0,256,0,0, the pixel itself, and t=0.5
                // gives -16,144,144,-16. The negative outer weights are what can push a result
                // outside 0..255.
                int w0 = (int)Math.Round(256.0 * (-t3 + 2.0 * t2 - t) / 2.0);
                int w2 = (int)Math.Round(256.0 * (-3.0 * t3 + 4.0 * t2 + t) / 2.0);
                int w3 = (int)Math.Round(256.0 * (t3 - t2) / 2.0);
                this.CubicTbl[0, i] = w0;
                // This weight is taken as the remainder, not rounded on its own, so each column
                // sums to exactly 256 and a flat area stays unchanged.
                this.CubicTbl[1, i] = 256 - w0 - w2 - w3;
                this.CubicTbl[2, i] = w2;
                this.CubicTbl[3, i] = w3;
            }
            this.IsReadyCubicTbl = true;
        }

        // source position of each destination pixel centre, in 1/256 of a source pixel from the area's start
        private static int CubicPos(int d, int maxSrc, int maxDst)
        {
            // This is CopyNearest's centre mapping in 1/256 units. Subtracting 128, half a pixel,
            // measures the position from the first source pixel's centre, so p>>8 is the left of
            // the two middle taps and p&255 the fraction. For example, 2 source to 4 destination
            // pixels: d=1 gives 192-128=64 (tap 0, fraction 64), while d=0 gives -64 and d=3 gives
            // 320, which are clamped below to 0 and 256.
            long p = (2L * d + 1) * maxSrc * 256 / (2L * maxDst) - 128;
            // The clamp makes the first and last destination pixels land exactly on the end source
            // pixels with fraction 0, so those copy unblended.
            return (int)Math.Max(0L, Math.Min(p, 256L * (maxSrc - 1)));
        }

        //----
        // bicubic (Catmull-Rom) copy from the area of src into the area of this (any sizes);
        // taps beyond the source area repeat its edge pixels
        public unsafe void CopyCubic(CoreBitmapLayer src, int numLayer = 0, int indexLayerDst = 0, CoreRect areaDst = null, int indexLayerSrc = 0, CoreRect areaSrc = null, byte[] tbl = null)
        {
            if (this.Size <= 0 || src.Size <= 0)
                return;
            numLayer = this.CopyLayers(src, numLayer, indexLayerDst, indexLayerSrc);
            if (numLayer <= 0)
                return;
            this.SetupCubicTbl();
            int x1Dst, y1Dst, x2Dst, y2Dst;
            int x1Src, y1Src, x2Src, y2Src;
            this.SetArea(out x1Dst, out y1Dst, out x2Dst, out y2Dst, areaDst);
            src.SetArea(out x1Src, out y1Src, out x2Src, out y2Src, areaSrc);
            int maxSrcX = x2Src - x1Src;
            int maxSrcY = y2Src - y1Src;
            int maxDstX = x2Dst - x1Dst;
            int maxDstY = y2Dst - y1Dst;
            int[,] ofsX = new int[maxDstX, 4];
            int[] fracX = new int[maxDstX];
            int k;
            for (int x = 0; x < maxDstX; x++)
            {
                int p = CubicPos(x, maxSrcX, maxDstX);
                fracX[x] = p & 255;
                for (k = 0; k < 4; k++)
                    ofsX[x, k] = (x1Src + CoreMath.MinMax((p >> 8) - 1 + k, 0, maxSrcX - 1)) * src.SizeP;
            }
            int[] h = new int[4];
            byte*[] rows = new byte*[4];
            // CubicTbl is a rectangular [4,256] array laid out row by row, so wt[k*256+f] is
            // CubicTbl[k, f].
            fixed (byte* ptrDst = &this.Bitmap[0], ptrSrc = &src.Bitmap[0])
            fixed (int* wt = &this.CubicTbl[0, 0])
            {
                int x, y, lay;
                for (y = 0; y < maxDstY; y++)
                {
                    int p = CubicPos(y, maxSrcY, maxDstY);
                    int fy = p & 255;
                    for (k = 0; k < 4; k++)
                        rows[k] = ptrSrc + src.GetIndex(0, y1Src + CoreMath.MinMax((p >> 8) - 1 + k, 0, maxSrcY - 1), indexLayerSrc);
                    byte* pix = ptrDst + this.GetIndex(x1Dst, y1Dst + y, indexLayerDst);
                    for (x = 0; x < maxDstX; x++)
                    {
                        int fx = fracX[x];
                        int o0 = ofsX[x, 0], o1 = ofsX[x, 1], o2 = ofsX[x, 2], o3 = ofsX[x, 3];
                        for (lay = 0; lay < numLayer; lay++)
                        {
                            for (k = 0; k < 4; k++)
                            {
                                byte* r = rows[k] + lay;
                                // The horizontal pass gives h[k], row k interpolated at this
                                // column, in 1/256 of a byte value.
                                h[k] = wt[fx] * r[o0] + wt[256 + fx] * r[o1] + wt[512 + fx] * r[o2] + wt[768 + fx] * r[o3];
                            }
                            // The vertical pass over the four h values brings the scale to
                            // 1/65536; adding 32768 before the shift rounds to nearest. The clamp
                            // below removes overshoot, so tbl is only indexed with 0..255.
                            int v = (wt[fy] * h[0] + wt[256 + fy] * h[1] + wt[512 + fy] * h[2] + wt[768 + fy] * h[3] + 32768) >> 16;
                            v = CoreMath.MinMax(v, 0, 255);
                            pix[lay] = tbl != null ? tbl[v] : (byte)v;
                        }
                        pix += this.SizeP;
                    }
                }
            }
        }

        //----
        // fills the margin around the picture, all layers, by repeating its edge pixels
        public void CopyMargin()
        {
            if (this.Margin <= 0 || this.Size <= 0)
                return;
            int x, y, lay;
            for (y = 0; y < this.SizeY; y++)
            {
                // For each picture row, every byte of the first and last pixel is copied outward
                // Margin times, to left minus x pixel steps and right plus x steps.
                int left = this.GetIndex(0, y);
                int right = this.GetIndex(this.SizeX - 1, y);
                for (x = 1; x <= this.Margin; x++)
                {
                    for (lay = 0; lay < this.SizeP; lay++)
                    {
                        this.Bitmap[left - x * this.SizeP + lay] = this.Bitmap[left + lay];
                        this.Bitmap[right + x * this.SizeP + lay] = this.Bitmap[right + lay];
                    }
                }
            }
            // This runs after the sides so that copying the widened first and last rows, which
            // start at x = -Margin and span both margins, also fills the four corners with the
            // corner pixels.
            int lenRow = (this.SizeX + this.Margin * 2) * this.SizeP;
            int top = this.GetIndex(-this.Margin, 0);
            int bottom = this.GetIndex(-this.Margin, this.SizeY - 1);
            for (y = 1; y <= this.Margin; y++)
            {
                // Each margin row above takes the first row, and each row below takes the last,
                // one SizeL stride further per step.
                Buffer.BlockCopy(this.Bitmap, top, this.Bitmap, top - y * this.SizeL, lenRow);
                Buffer.BlockCopy(this.Bitmap, bottom, this.Bitmap, bottom + y * this.SizeL, lenRow);
            }
        }

        //----
        // scratch plane for the two-pass filters: the work layer when it is another layer,
        // otherwise a buffer of the area's size
        private void WorkPlane(int indexLayer, int indexLayerWork, int w, int h, out byte[] buf, out int stepP, out int stepL)
        {
            // Only a different, existing layer can serve as scratch. The filtered layer itself or
            // an out-of-range index falls back to a new buffer, which is what the defaults
            // (indexLayer 0 and indexLayerWork 0) get.
            if (indexLayerWork != indexLayer && indexLayerWork >= 0 && indexLayerWork < this.Layers)
            {
                buf = this.Bitmap;
                stepP = this.SizeP;
                stepL = this.SizeL;
            }
            else
            {
                // The buffer has at least one byte so the caller's fixed on buf[0] has an element
                // for an empty area. It is packed at 1 byte per pixel and w bytes per row.
                buf = new byte[Math.Max(1, w * h)];
                stepP = 1;
                stepL = w;
            }
        }

        //----
        // numLoops times the 3x3 minimum (Erosion) or maximum (Dilation) of one layer in the area;
        // pixels outside the area take no part
        private unsafe void MinMaxFilter(bool isMax, int numLoops, int indexLayer, int indexLayerWork, CoreRect area)
        {
            if (numLoops <= 0 || this.Size <= 0)
                return;
            int x, y, xw1, yw1, xw2, yw2;
            this.SetArea(out xw1, out yw1, out xw2, out yw2, area);
            int w = xw2 - xw1;
            int h = yw2 - yw1;
            byte[] buf;
            int stepP, stepL;
            this.WorkPlane(indexLayer, indexLayerWork, w, h, out buf, out stepP, out stepL);
            fixed (byte* ptr = &this.Bitmap[0], ptrW = &buf[0])
            {
                // work0 addresses the area's first pixel in the scratch plane: the work layer at
                // (xw1, yw1) when the scratch is the bitmap, otherwise the buffer's start.
                byte* work0 = buf == this.Bitmap ? ptrW + this.GetIndex(xw1, yw1, indexLayerWork) : ptrW;
                // A 3x3 minimum or maximum splits into a 1x3 pass and a 3x1 pass, and each loop
                // widens the reach by one pixel. For example, one bright pixel in a dark area
                // becomes a 5x5 square after two Dilation loops.
                for (int loop = 0; loop < numLoops; loop++)
                {
                    // across: layer -> work
                    for (y = 0; y < h; y++)
                    {
                        byte* pix = ptr + this.GetIndex(xw1, yw1 + y, indexLayer);
                        byte* wpix = work0 + y * stepL;
                        for (x = 0; x < w; x++)
                        {
                            int v = pix[0];
                            // Neighbours past the area's edges are skipped rather than repeated,
                            // so an edge pixel uses only the neighbours inside the area.
                            if (x > 0)
                                v = isMax ? Math.Max(v, pix[-this.SizeP]) : Math.Min(v, pix[-this.SizeP]);
                            if (x < w - 1)
                                v = isMax ? Math.Max(v, pix[this.SizeP]) : Math.Min(v, pix[this.SizeP]);
                            *wpix = (byte)v;
                            pix += this.SizeP;
                            wpix += stepP;
                        }
                    }
                    // down: work -> layer
                    for (y = 0; y < h; y++)
                    {
                        // This pass reads only the work plane completed by the first pass, so it
                        // can write the layer in place.
                        byte* pix = ptr + this.GetIndex(xw1, yw1 + y, indexLayer);
                        byte* wpix = work0 + y * stepL;
                        for (x = 0; x < w; x++)
                        {
                            int v = wpix[0];
                            if (y > 0)
                                v = isMax ? Math.Max(v, wpix[-stepL]) : Math.Min(v, wpix[-stepL]);
                            if (y < h - 1)
                                v = isMax ? Math.Max(v, wpix[stepL]) : Math.Min(v, wpix[stepL]);
                            *pix = (byte)v;
                            pix += this.SizeP;
                            wpix += stepP;
                        }
                    }
                }
            }
        }

        // shrinks the bright parts of a layer by numLoops pixels (indexLayerWork is overwritten)
        public void Erosion(int numLoops = 1, int indexLayer = 0, int indexLayerWork = 0, CoreRect area = null)
        {
            this.MinMaxFilter(false, numLoops, indexLayer, indexLayerWork, area);
        }

        // grows the bright parts of a layer by numLoops pixels (indexLayerWork is overwritten)
        public void Dilation(int numLoops = 1, int indexLayer = 0, int indexLayerWork = 0, CoreRect area = null)
        {
            this.MinMaxFilter(true, numLoops, indexLayer, indexLayerWork, area);
        }

        //----
        // box blur of one layer: each pixel becomes the mean of the square of the given radius
        // around it, clipped to the area (indexLayerWork is overwritten)
        public unsafe void Blur(int radius, int indexLayer = 0, int indexLayerWork = 0, CoreRect area = null)
        {
            if (radius <= 0 || this.Size <= 0)
                return;
            int x, y, xw1, yw1, xw2, yw2;
            this.SetArea(out xw1, out yw1, out xw2, out yw2, area);
            int w = xw2 - xw1;
            int h = yw2 - yw1;
            byte[] buf;
            int stepP, stepL;
            this.WorkPlane(indexLayer, indexLayerWork, w, h, out buf, out stepP, out stepL);
            // sum holds a row's prefix sums (w+1 entries) in the first pass and the column sums (w
            // entries) in the second, hence its size.
            int[] sum = new int[Math.Max(w, h) + 1];
            fixed (byte* ptr = &this.Bitmap[0], ptrW = &buf[0])
            fixed (int* s = &sum[0])
            {
                byte* work0 = buf == this.Bitmap ? ptrW + this.GetIndex(xw1, yw1, indexLayerWork) : ptrW;
                // across: running sums of each row, layer -> work
                for (y = 0; y < h; y++)
                {
                    byte* pix = ptr + this.GetIndex(xw1, yw1 + y, indexLayer);
                    s[0] = 0;
                    for (x = 0; x < w; x++)
                    {
                        // s[x+1] is the sum of the first x+1 pixels, so any window's sum is the
                        // difference of two entries.
                        s[x + 1] = s[x] + *pix;
                        pix += this.SizeP;
                    }
                    byte* wpix = work0 + y * stepL;
                    for (x = 0; x < w; x++)
                    {
                        // The window [a, b) is clipped to the row, so the mean is over the pixels
                        // actually inside, with half the count added to round. For example, radius
                        // 1 over 10, 20, 60 gives s = 0,10,30,90 and the results (30+1)/2=15,
                        // (90+1)/3=30 and (80+1)/2=40.
                        int a = Math.Max(0, x - radius);
                        int b = Math.Min(w, x + radius + 1);
                        *wpix = (byte)((s[b] - s[a] + (b - a) / 2) / (b - a));
                        wpix += stepP;
                    }
                }
                // down: a sum per column over the rows of the window, work -> layer
                int n = 0;
                for (x = 0; x < w; x++)
                    s[x] = 0;
                for (y = 0; y < Math.Min(h, radius); y++)
                {
                    AddRow(s, work0 + y * stepL, stepP, w, 1);
                    n++;
                }
                for (y = 0; y < h; y++)
                {
                    // Each step adds the row entering at the bottom and drops the row that left at
                    // the top. Row y itself is always in the window, so n is at least 1 at the
                    // division.
                    if (y + radius < h)
                    {
                        AddRow(s, work0 + (y + radius) * stepL, stepP, w, 1);
                        n++;
                    }
                    if (y - radius - 1 >= 0)
                    {
                        AddRow(s, work0 + (y - radius - 1) * stepL, stepP, w, -1);
                        n--;
                    }
                    byte* pix = ptr + this.GetIndex(xw1, yw1 + y, indexLayer);
                    for (x = 0; x < w; x++)
                    {
                        *pix = (byte)((s[x] + n / 2) / n);
                        pix += this.SizeP;
                    }
                }
            }
        }

        /// <summary>
        /// Adds (sign 1) or subtracts (sign -1) one row of the work plane, read every stepP bytes,
        /// into the column sums.
        /// </summary>
        private static unsafe void AddRow(int* s, byte* row, int stepP, int w, int sign)
        {
            for (int x = 0; x < w; x++)
            {
                s[x] += sign * *row;
                row += stepP;
            }
        }

        //----
        // majority filter of a code layer: numLoops times each pixel takes the code most frequent
        // in its 3x3 neighbourhood (its own code on a tie); codes from numberOfCode up stay as they are
        // and are not counted
        public unsafe void CodeMajor(int numLoops = 1, int indexLayer = 0, int numberOfCode = 256, CoreRect area = null)
        {
            if (numLoops <= 0 || this.Size <= 0)
                return;
            int x, y, xw1, yw1, xw2, yw2;
            this.SetArea(out xw1, out yw1, out xw2, out yw2, area);
            int w = xw2 - xw1;
            int h = yw2 - yw1;
            // Codes are bytes, so the number of codes is kept in 1..256; at 256 every code is
            // counted.
            numberOfCode = CoreMath.MinMax(numberOfCode, 1, 256);
            byte[] org = new byte[w * h];
            int[] count = new int[256];
            fixed (byte* ptr = &this.Bitmap[0], po = &org[0])
            {
                // Each loop first copies the area into org, so every pixel of a loop votes on the
                // previous loop's codes, not on codes already changed in this loop.
                for (int loop = 0; loop < numLoops; loop++)
                {
                    for (y = 0; y < h; y++)
                    {
                        byte* pix = ptr + this.GetIndex(xw1, yw1 + y, indexLayer);
                        for (x = 0; x < w; x++)
                        {
                            po[y * w + x] = *pix;
                            pix += this.SizeP;
                        }
                    }
                    for (y = 0; y < h; y++)
                    {
                        byte* pix = ptr + this.GetIndex(xw1, yw1 + y, indexLayer);
                        int ny1 = Math.Max(0, y - 1), ny2 = Math.Min(h - 1, y + 1);
                        for (x = 0; x < w; x++)
                        {
                            int code = po[y * w + x];
                            if (code < numberOfCode)
                            {
                                int nx1 = Math.Max(0, x - 1), nx2 = Math.Min(w - 1, x + 1);
                                int ny, nx, c;
                                // Only the counters of codes present in the neighbourhood are
                                // cleared, not all 256.
                                for (ny = ny1; ny <= ny2; ny++)
                                    for (nx = nx1; nx <= nx2; nx++)
                                        count[po[ny * w + nx]] = 0;
                                // Counts the neighbourhood codes below numberOfCode; code follows
                                // the first one to reach the highest count in scan order. Edge
                                // pixels have a clipped neighbourhood of 4 or 6 pixels.
                                int best = 0;
                                for (ny = ny1; ny <= ny2; ny++)
                                {
                                    for (nx = nx1; nx <= nx2; nx++)
                                    {
                                        c = po[ny * w + nx];
                                        if (c >= numberOfCode)
                                            continue;
                                        count[c]++;
                                        if (count[c] > best)
                                        {
                                            best = count[c];
                                            code = c;
                                        }
                                    }
                                }
                                // The pixel's own code counts itself, so best is at least 1, and
                                // on a tie the pixel keeps its own code. For example, own code 5
                                // with four 5s (self included), four 2s and one 7 stays 5.
                                if (count[po[y * w + x]] == best)
                                    code = po[y * w + x];
                                *pix = (byte)code;
                            }
                            pix += this.SizeP;
                        }
                    }
                }
            }
        }
    }
}
