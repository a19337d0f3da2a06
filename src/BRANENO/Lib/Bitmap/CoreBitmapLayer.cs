/*
 * Stores an image as one byte array of interleaved 8-bit channels (layers), with Margin extra
 * pixels on every side and each row padded to a multiple of four bytes, and changes it in place.
 * Setup fixes the layout (SizeX, SizeY, Layers and the derived SizeL, SizeP and Size), and every
 * other method reaches pixels through GetIndex using those fields. Input and Output move pixels to
 * and from tightly packed four-byte-per-pixel buffers. Most other methods fill, remap, blend,
 * smooth or copy a rectangle chosen by SetArea, which defaults to the whole image and leaves out
 * its right and bottom bounds. Copy picks a copy method from the relative sizes of the two areas,
 * and PointRotation maps coordinates through the same four orientations that
 * OutputResizeWithRotation uses for pixels.
 */
using System.Drawing;
using System;
using BRANENO.Lib.Geometric;
using BRANENO.Lib.MathEx;

namespace BRANENO.Lib.Bitmap
{
    public partial class CoreBitmapLayer
    {
        /// <summary>
        /// Selects how OutputResizeWithRotation and PointRotation map coordinates. Non and any
        /// other value scale without turning, Clock and AntiClock swap the x and y axes in opposite
        /// senses, and Reverse mirrors both axes.
        /// </summary>
        public enum Orientation
        {
            Non = 0,
            Clock = 1,
            AntiClock = 2,
            Reverse = 3
        };

        /// <summary>
        /// Starts with one element so that the fixed statements taking &amp;this.Bitmap[0] still
        /// have an element to point at before Setup has sized the array.
        /// </summary>
        public byte[] Bitmap = new byte[1];
        public int Margin;
        /// <summary>
        /// SizeL is the row stride in bytes, including both margins and the row padding. SizeP is
        /// the number of bytes per pixel, Size is the number of bytes the current layout uses, and
        /// SizeR is the diagonal length truncated to an int. For example, 10x5 pixels with 3 layers
        /// and Margin 1 gives SizeP 3, SizeL 36 and Size 252.
        /// </summary>
        public int Layers, Size, SizeX, SizeY, SizeR, SizeL, SizeP;
        public int Bpp;

        private bool IsReadyCubicTbl;
        private int[,] CubicTbl = new int[4, 256];

        /// <summary>
        /// Only the margin is set here. All size fields stay zero until Setup is called.
        /// </summary>
        public CoreBitmapLayer(int margin = 0)
        {
            this.Margin = margin;
        }

        /// <summary>
        /// Rounds a bit count up to a whole number of 32-bit words and returns that number in
        /// bytes. For example, 240 bits gives (240+31)/32 = 8 words, which is 32 bytes, not 30.
        /// </summary>
        public static int WidthBytes(int bits)
        {
            return ((bits + 31) / 32 * 4);
        }

        /// <summary>
        /// Non-positive sizes are ignored. The buffer only grows unless isReduce is set, so
        /// Bitmap.Length can be larger than Size. Array.Resize keeps existing bytes at the same
        /// array offsets, so after a change of SizeL the old bytes no longer line up with the same
        /// pixels.
        /// </summary>
        public void Setup(int sizeX, int sizeY, int layers, bool isReduce = false)
        {
            if (sizeX <= 0 || sizeY <= 0 || layers <= 0)
                return;
            // Returns early when the requested size matches the current one. Margin is not part of
            // this test.
            if (sizeX == this.SizeX && sizeY == this.SizeY && layers == this.Layers)
                return;
            this.SizeX = sizeX;
            this.SizeY = sizeY;
            // Sums in double so that squaring large sizes cannot overflow int. A 10x5 image gives
            // sqrt(125) = 11.18, which truncates to 11.
            this.SizeR = (int)Math.Sqrt((double)(this.SizeX * this.SizeX) + (double)(this.SizeY * this.SizeY));
            this.Layers = layers;
            this.Bpp = 8 * layers;
            // Each row covers the image width plus a margin on both sides, at Bpp bits per pixel,
            // rounded up by WidthBytes. With SizeX 10, Margin 1 and 3 layers this is
            // WidthBytes(12*24 = 288) = 36 bytes.
            this.SizeL = WidthBytes((this.SizeX + this.Margin * 2) * this.Bpp);
            this.SizeP = Math.Max(1, this.Bpp / 8);
            this.Size = this.SizeL * (this.SizeY + this.Margin * 2);
            // Shrinks only when isReduce is set; otherwise a smaller layout reuses the larger
            // existing array.
            if (this.Size > this.Bitmap.Length || isReduce)
                Array.Resize(ref this.Bitmap, this.Size);
        }

        /// <summary>
        /// Passes isReduce as true so the array ends up exactly src.Size long. CopyMove is then
        /// called with its defaults, so it copies every layer of the whole image.
        /// </summary>
        public void Setup(CoreBitmapLayer src)
        {
            this.Setup(src.SizeX, src.SizeY, src.Layers, true);
            this.CopyMove(src);
        }

        /// <summary>
        /// Trims any surplus left behind when Setup was called without isReduce.
        /// </summary>
        public void ReduceMemory()
        {
            if (this.Size < this.Bitmap.Length)
                Array.Resize(ref this.Bitmap, this.Size);
        }

        /// <summary>
        /// Maps an image coordinate to a byte offset, shifting by Margin so that x and y can go as
        /// low as -Margin. For example, with Margin 1, SizeL 36 and SizeP 3, the point (2,0) on
        /// layer 1 is at 1*36 + 3*3 + 1 = 46.
        /// </summary>
        public int GetIndex(int x, int y, int layer = 0)
        {
            return (y + this.Margin) * this.SizeL + (x + this.Margin) * this.SizeP + layer;
        }

        /// <summary>
        /// Reads a source buffer of SizeX*SizeY pixels, four bytes each with no row padding, and
        /// copies numLayer of those bytes into this bitmap's layers starting at indexLayerDst.
        /// Margin bytes are left unchanged. src must hold at least SizeX*SizeY*4 bytes.
        /// </summary>
        public void Input(byte[] src, int numLayer = 3, int indexLayerDst = 0, bool isRvsY = true, bool isRvsC = false)
        {
            unsafe
            {
                fixed (byte* ptrDst = &this.Bitmap[0], ptrSrc = &src[0])
                {
                    int x, y, iLayer;
                    byte* pixDst;
                    // The source pointer only ever advances, so source rows are consumed in order
                    // while the destination row is chosen separately for each y.
                    byte* pixSrc = ptrSrc;
                    if (isRvsC == false)
                    {
                        for (y = 0; y < this.SizeY; y++)
                        {
                            // With isRvsY set, the first source row goes to the last bitmap row,
                            // which stores the image bottom-up.
                            if (isRvsY)
                                pixDst = ptrDst + this.GetIndex(0, this.SizeY - 1 - y, indexLayerDst);
                            else
                                pixDst = ptrDst + this.GetIndex(0, y, indexLayerDst);
                            for (x = 0; x < this.SizeX; x++)
                            {
                                for (iLayer = 0; iLayer < numLayer; iLayer++)
                                    *(pixDst + iLayer) = *(pixSrc + iLayer);
                                pixDst += this.SizeP;
                                // The source stride is always four bytes, whatever numLayer is, so
                                // the fourth byte is skipped when fewer layers are copied.
                                pixSrc += 4;
                            }
                        }
                    }
                    else
                    {
                        // Destination layer i takes source byte convertCol[i]. Bytes 0 and 2 swap
                        // places while 1 and 3 keep theirs, which reverses the order of the first
                        // three channels.
                        int[] convertCol = { 2, 1, 0, 3 };
                        for (y = 0; y < this.SizeY; y++)
                        {
                            if (isRvsY)
                                pixDst = ptrDst + this.GetIndex(0, this.SizeY - 1 - y, indexLayerDst);
                            else
                                pixDst = ptrDst + this.GetIndex(0, y, indexLayerDst);
                            for (x = 0; x < this.SizeX; x++)
                            {
                                for (iLayer = 0; iLayer < numLayer; iLayer++)
                                    *(pixDst + iLayer) = *(pixSrc + convertCol[iLayer]);
                                pixDst += this.SizeP;
                                pixSrc += 4;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does the reverse of Input. Each pixel becomes four packed bytes in dst, taken from
        /// numLayer layers starting at indexLayerSrc, and the rows are flipped the same way when
        /// isRvsY is set. dst must hold SizeX*SizeY*4 bytes.
        /// </summary>
        public void Output(byte[] dst, int numLayer = 3, int indexLayerSrc = 0, bool isRvsY = true)
        {
            unsafe
            {
                fixed (byte* ptrSrc = &Bitmap[0], ptrDst = &dst[0])
                {
                    int x, y, i;
                    byte* pixDst = ptrDst;
                    for (y = 0; y < this.SizeY; y++)
                    {
                        byte* pixSrc;
                        if (isRvsY)
                            pixSrc = ptrSrc + this.GetIndex(0, this.SizeY - 1 - y, indexLayerSrc);
                        else
                            pixSrc = ptrSrc + this.GetIndex(0, y, indexLayerSrc);
                        for (x = 0; x < this.SizeX; x++)
                        {
                            for (i = 0; i < numLayer; i++)
                                *(pixDst + i) = *(pixSrc + i);
                            // When fewer than four layers are copied, the fourth output byte is
                            // filled with 255 so that every output pixel has a fully set last
                            // byte.
                            if (numLayer < 4)
                                *(pixDst + 3) = 0xff;
                            pixSrc += this.SizeP;
                            pixDst += 4;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Nearest-neighbour resampling of layers 0 to 2 into a packed four-byte dst of sizeDstX by
        /// sizeDstY pixels. The chosen orientation decides which source coordinate feeds each
        /// destination pixel. Byte 3 is always 255, and isRGBA swaps bytes 0 and 2.
        /// </summary>
        public void OutputResizeWithRotation(byte[] dst, int sizeDstX, int sizeDstY, CoreBitmapLayer.Orientation dir, bool isRGBA = false, bool isRvsY = true)
        {
            unsafe
            {
                fixed (byte* ptrSrc = &this.Bitmap[0], ptrDst = &dst[0])
                {
                    int x, y, xSrc, ySrc;
                    byte* pixDst = ptrDst;
                    for (y = 0; y < sizeDstY; y++)
                    {
                        for (x = 0; x < sizeDstX; x++)
                        {
                            byte* pixSrc;
                            switch (dir)
                            {
                                default:
                                    // Scales by truncating division. For example, with SizeX 100
                                    // and sizeDstX 40, destination x 39 reads source x 100*39/40 =
                                    // 97.
                                    xSrc = this.SizeX * x / sizeDstX;
                                    ySrc = this.SizeY * y / sizeDstY;
                                    break;
                                // The destination x axis runs along the source y axis and the
                                // destination y axis runs backwards along the source x axis. With
                                // a 100x50 source and a 50x100 destination, destination (0,0)
                                // reads source (99,0).
                                case Orientation.Clock:
                                    xSrc = this.SizeX * (sizeDstY - 1 - y) / sizeDstY;
                                    ySrc = this.SizeY * (x) / sizeDstX;
                                    break;
                                case Orientation.AntiClock:
                                    xSrc = this.SizeX * (y) / sizeDstY;
                                    ySrc = this.SizeY * (sizeDstX - 1 - x) / sizeDstX;
                                    break;
                                case Orientation.Reverse:
                                    xSrc = this.SizeX * (sizeDstX - 1 - x) / sizeDstX;
                                    ySrc = this.SizeY * (sizeDstY - 1 - y) / sizeDstY;
                                    break;
                            }
                            // The flip is applied after the orientation mapping, so ySrc is
                            // counted in the same bottom-up order that Input and Output use.
                            if (isRvsY)
                                pixSrc = ptrSrc + this.GetIndex(xSrc, this.SizeY - 1 - ySrc, 0);
                            else
                                pixSrc = ptrSrc + this.GetIndex(xSrc, ySrc, 0);
                            // Three bytes are read from every source pixel, starting at its layer
                            // 0.
                            if (isRGBA == false)
                            {
                                *(pixDst + 0) = *(pixSrc + 0);
                                *(pixDst + 1) = *(pixSrc + 1);
                                *(pixDst + 2) = *(pixSrc + 2);
                                *(pixDst + 3) = 0xff;
                            }
                            else
                            {
                                *(pixDst + 0) = *(pixSrc + 2);
                                *(pixDst + 1) = *(pixSrc + 1);
                                *(pixDst + 2) = *(pixSrc + 0);
                                *(pixDst + 3) = 0xff;
                            }
                            pixDst += 4;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts a point in an orgSizeX by orgSizeY image into this bitmap's size, applying dir.
        /// The mapping is the inverse of OutputResizeWithRotation: for Clock with a 100x50 original
        /// and this bitmap at 50x100, (99,0) maps to (0,0), which is the destination pixel that
        /// reads source (99,0). Non-positive original sizes leave the point unchanged.
        /// </summary>
        public void PointRotation(ref CorePointSt point, int orgSizeX, int orgSizeY, CoreBitmapLayer.Orientation dir, bool isRvsY = true, bool isRvsAngle = false)
        {
            // Works from a copy because point.x is overwritten before point.y is computed, and
            // both results must come from the original coordinates.
            var pt = point;
            if (orgSizeX <= 0 || orgSizeY <= 0) return;
            // Flips y within the original image before mapping. The result is not flipped back.
            if (isRvsY) pt.y = orgSizeY - 1 - pt.y;
            // isRvsAngle exchanges Clock and AntiClock so that the opposite turn can be mapped.
            // Reverse and Non are unaffected.
            if (isRvsAngle)
            {
                if (dir == CoreBitmapLayer.Orientation.Clock) dir = CoreBitmapLayer.Orientation.AntiClock;
                else if (dir == CoreBitmapLayer.Orientation.AntiClock) dir = CoreBitmapLayer.Orientation.Clock;
            }
            switch (dir)
            {
                default:
                    point.x = SizeX * pt.x / orgSizeX;
                    point.y = SizeY * pt.y / orgSizeY;
                    break;
                case CoreBitmapLayer.Orientation.Clock:
                    point.x = SizeX * pt.y / orgSizeY;
                    point.y = SizeY * (orgSizeX - 1 - pt.x) / orgSizeX;
                    break;
                case CoreBitmapLayer.Orientation.AntiClock:
                    point.x = SizeX * (orgSizeY - 1 - pt.y) / orgSizeY;
                    point.y = SizeY * (pt.x) / orgSizeX;
                    break;
                case CoreBitmapLayer.Orientation.Reverse:
                    point.x = SizeX * (orgSizeX - 1 - pt.x) / orgSizeX;
                    point.y = SizeY * (orgSizeY - 1 - pt.y) / orgSizeY;
                    break;
            }
        }

        /// <summary>
        /// Maps both corners through the point overload, then rebuilds the rectangle from them. A
        /// turn or flip can swap which corner is the upper-left one.
        /// </summary>
        public void PointRotation(ref CoreRect rect, int orgSizeX, int orgSizeY, CoreBitmapLayer.Orientation dir, bool isRvsY = true, bool isRvsAngle = false)
        {
            CorePointSt pt1 = new CorePointSt { x = rect.x1, y = rect.y1 };
            this.PointRotation(ref pt1, orgSizeX, orgSizeY, dir, isRvsY, isRvsAngle);
            CorePointSt pt2 = new CorePointSt { x = rect.x2, y = rect.y2 };
            this.PointRotation(ref pt2, orgSizeX, orgSizeY, dir, isRvsY, isRvsAngle);

            // CoreMath.Min goes into x1 and y1 and CoreMath.Max into x2 and y2, taken separately
            // for each axis from the two mapped corners.
            rect.x1 = CoreMath.Min(pt1.x, pt2.x);
            rect.y1 = CoreMath.Min(pt1.y, pt2.y);
            rect.x2 = CoreMath.Max(pt1.x, pt2.x);
            rect.y2 = CoreMath.Max(pt1.y, pt2.y);
        }

        /// <summary>
        /// Writes val, cast to a byte (300 becomes 44), into layer indexLayer of every margin
        /// pixel, meaning any pixel with x or y outside 0..SizeX-1 or 0..SizeY-1. When Margin is
        /// zero there is no margin and nothing is written.
        /// </summary>
        public void SetMargin(int val, int indexLayer)
        {
            if (this.Margin > 0)
            {
                unsafe
                {
                    fixed (byte* ptr = &this.Bitmap[0])
                    {
                        int x, y;
                        byte* pix;
                        byte val2 = (byte)val;
                        // Walks the full padded rectangle from -Margin to Size+Margin on both
                        // axes. Interior pixels are visited but skipped by the test below.
                        for (y = -this.Margin; y < this.SizeY + this.Margin; y++)
                        {
                            pix = ptr + this.GetIndex(-this.Margin, y, indexLayer);
                            for (x = -this.Margin; x < this.SizeX + this.Margin; x++)
                            {
                                if (y < 0 || y >= this.SizeY || x < 0 || x >= this.SizeX)
                                    *pix = val2;
                                pix += this.SizeP;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Produces the rectangle that the pixel loops walk: x1 and y1 inclusive, x2 and y2
        /// exclusive. With no area it is the whole image. The area is not clipped, so callers must
        /// keep it within -Margin..SizeX+Margin and -Margin..SizeY+Margin.
        /// </summary>
        public void SetArea(out int x1, out int y1, out int x2, out int y2, CoreRect area = null)
        {
            if (area != null)
            {
                x1 = area.x1;
                y1 = area.y1;
                // Forces at least one pixel on each axis. An area with x1 5 and x2 5, or x2 3,
                // becomes x1 5 and x2 6.
                x2 = Math.Max(x1 + 1, area.x2);
                y2 = Math.Max(y1 + 1, area.y2);
            }
            else
            {
                x1 = 0;
                y1 = 0;
                x2 = Math.Max(1, this.SizeX);
                y2 = Math.Max(1, this.SizeY);
            }
        }

        /// <summary>
        /// Sums (x mod 256)*(y mod 256)*(value+1) over one layer of the area, wrapping at 2^32. Any
        /// change of value at a weighted position changes the result. Pixels in column 0 or row 0,
        /// modulo 256, add nothing. For example, value 9 at (2,3) adds 2*3*10 = 60.
        /// </summary>
        public unsafe uint GetHardImageID(int indexLayer = 0, CoreRect area = null)
        {
            int x, y, xw1, yw1, xw2, yw2;
            this.SetArea(out xw1, out yw1, out xw2, out yw2, area);
            uint result;
            fixed (byte* ptr = &this.Bitmap[0])
            {
                result = 0U;
                for (y = yw1; y < yw2; y++)
                {
                    byte* pix = ptr + this.GetIndex(xw1, y, indexLayer);
                    for (x = xw1; x < xw2; x++)
                    {
                        // The product is formed in long and cast to uint, so overflow wraps
                        // instead of throwing.
                        result = result + (uint)((long)(x % 256 * (y % 256)) * (long)((ulong)((uint)(*pix) + 1U)));
                        pix += this.SizeP;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Builds a coarse signature of one layer. The area is split into a 3x3 grid in row-major
        /// order, and each cell's mean value divided by 16 (range 0 to 15) is placed in its own
        /// 4-bit digit, with the first cell in the lowest digit. A cell mean of 200 therefore
        /// contributes digit 12.
        /// </summary>
        public unsafe uint GetSoftImageID(int indexLayer = 0, CoreRect area = null)
        {
            int x, y, xw1, yw1, xw2, yw2;
            this.SetArea(out xw1, out yw1, out xw2, out yw2, area);
            int x1, x2, y1, y2;
            uint total, num;
            uint result = 0U;
            uint num2 = 1U;
            fixed (byte* ptr = &this.Bitmap[0])
            {
                int i = 0;
                while (i < 3)
                {
                    // Cell bounds come from integer thirds of the area. If the area is only 2
                    // wide, x bounds are 0..0, 0..1 and 1..2, so the first column of cells is
                    // empty.
                    y1 = yw1 + (yw2 - yw1) * i / 3;
                    y2 = yw1 + (yw2 - yw1) * (i + 1) / 3;
                    int j = 0;
                    while (j < 3)
                    {
                        x1 = xw1 + (xw2 - xw1) * j / 3;
                        x2 = xw1 + (xw2 - xw1) * (j + 1) / 3;
                        total = (num = 0U);
                        for (y = y1; y < y2; y++)
                        {
                            byte* pix = ptr + this.GetIndex(x1, y, indexLayer);
                            for (x = x1; x < x2; x++)
                            {
                                total += (uint)(*pix);
                                num += 1U;
                                pix += this.SizeP;
                            }
                        }
                        if (num > 0U)
                        {
                            // Empty cells are skipped, so they contribute zero and avoid dividing
                            // by zero.
                            result += num2 * (total / num / 16U);
                        }
                        // Moves to the next 4-bit digit for the next cell.
                        num2 *= 16U;
                        j++;
                    }
                    i++;
                }
            }
            return result;
        }

        /// <summary>
        /// Writes val, cast to a byte, into one layer of each pixel in the area, leaving the other
        /// layers unchanged.
        /// </summary>
        public unsafe void Set(int val, int indexLayer = 0, CoreRect area = null)
        {
            int x, y, xw1, yw1, xw2, yw2;
            this.SetArea(out xw1, out yw1, out xw2, out yw2, area);
            fixed (byte* ptr = &this.Bitmap[0])
            {
                byte val2 = (byte)val;
                for (y = yw1; y < yw2; y++)
                {
                    byte* pix = ptr + this.GetIndex(xw1, y, indexLayer);
                    for (x = xw1; x < xw2; x++)
                    {
                        *pix = val2;
                        pix += this.SizeP;
                    }
                }
            }
        }

        /// <summary>
        /// Writes val into numLayer consecutive bytes of each pixel, starting at indexLayer.
        /// numLayer is first passed to CoreMath.MinMaxLimit with bounds 1 and SizeP.
        /// </summary>
        public unsafe void Set(int val, int indexLayer, int numLayer, CoreRect area = null)
        {
            int x, y, xw1, yw1, xw2, yw2;
            this.SetArea(out xw1, out yw1, out xw2, out yw2, area);
            // The limits keep the fill within one pixel's byte count, although indexLayer plus
            // numLayer can still reach into the next pixel.
            CoreMath.MinMaxLimit(ref numLayer, 1, this.SizeP);
            fixed (byte* ptr = &this.Bitmap[0]) // unsafeで配列等の値を直接編集対象にする
            {
                byte val2 = (byte)val;
                for (y = yw1; y < yw2; y++)
                {
                    byte* pix = ptr + this.GetIndex(xw1, y, indexLayer);
                    for (x = xw1; x < xw2; x++)
                    {
                        int lay;
                        for (lay = 0; lay < numLayer; lay++)
                            pix[lay] = val2;
                        pix += this.SizeP;
                    }
                }
            }
        }

        /// <summary>
        /// Gives the same result as the single-layer Set but indexes the managed array, so an area
        /// outside the buffer raises IndexOutOfRangeException instead of writing through a pointer.
        /// </summary>
        public void SetA(int val, int indexLayer = 0, CoreRect area = null)
        {
            int x, y, xw1, yw1, xw2, yw2;
            this.SetArea(out xw1, out yw1, out xw2, out yw2, area);
            int index;
            var val2 = (byte)val;
            for (y = yw1; y < yw2; y++)
            {
                index = this.GetIndex(xw1, y, indexLayer);
                for (x = xw1; x < xw2; x++)
                {
                    // The index steps by SizeP, so only the chosen layer of each pixel is written.
                    this.Bitmap[index] = val2;
                    index += this.SizeP;
                }
            }
        }

        /// <summary>
        /// Blends val into numLayer bytes of each pixel with weight wight out of 256. A weight of
        /// zero or less returns at once, and a weight of 256 or more is first passed to the plain
        /// four-argument Set.
        /// </summary>
        public unsafe void Set(int val, int indexLayer, int numLayer, int wight, CoreRect area = null)
        {
            if (wight <= 0) return;
            if (wight >= 256)
            {
                Set(val, indexLayer, numLayer, area);
            }
            int x, y, xw1, yw1, xw2, yw2;
            this.SetArea(out xw1, out yw1, out xw2, out yw2, area);
            CoreMath.MinMaxLimit(ref numLayer, 1, this.SizeP);
            fixed (byte* ptr = &this.Bitmap[0]) // unsafeで配列等の値を直接編集対象にする
            {
                for (y = yw1; y < yw2; y++)
                {
                    byte* pix = ptr + this.GetIndex(xw1, y, indexLayer);
                    for (x = xw1; x < xw2; x++)
                    {
                        int lay;
                        // Integer blend that truncates toward zero. pix 100, val 200 and wight 128
                        // gives 100 + 100*128/256 = 150, and pix 200, val 100 and wight 128 gives
                        // 200 - 50 = 150.
                        for (lay = 0; lay < numLayer; lay++)
                            pix[lay] = (byte)(pix[lay] + ((val - pix[lay]) * wight) / 256);
                        pix += this.SizeP;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces each byte of one layer with tbl at that byte's value, so tbl needs 256 entries.
        /// For example, tbl[i] = 255 - i inverts the layer.
        /// </summary>
        public unsafe void Table(int indexLayer, byte[] tbl, CoreRect area = null)
        {
            int x, y, xw1, yw1, xw2, yw2;
            this.SetArea(out xw1, out yw1, out xw2, out yw2, area);
            fixed (byte* ptr = &this.Bitmap[0])
            {
                for (y = yw1; y < yw2; y++)
                {
                    byte* pix = ptr + this.GetIndex(xw1, y, indexLayer);
                    for (x = xw1; x < xw2; x++)
                    {
                        *pix = tbl[*pix];
                        pix += this.SizeP;
                    }
                }
            }
        }

        /// <summary>
        /// Clears, in one layer, every bit that is not set in the low byte of val. For example,
        /// 0xF0 keeps only the upper four bits of each value.
        /// </summary>
        public unsafe void And(int val, int indexLayer = 0, CoreRect area = null)
        {
            int x, y, xw1, yw1, xw2, yw2;
            this.SetArea(out xw1, out yw1, out xw2, out yw2, area);
            fixed (byte* ptr = &this.Bitmap[0])
            {
                byte val2 = (byte)val;
                for (y = yw1; y < yw2; y++)
                {
                    byte* pix = ptr + this.GetIndex(xw1, y, indexLayer);
                    for (x = xw1; x < xw2; x++)
                    {
                        *pix = (byte)(*pix & val2);
                        pix += this.SizeP;
                    }
                }
            }
        }

        /// <summary>
        /// Sets, in one layer, every bit that is set in the low byte of val.
        /// </summary>
        public unsafe void Or(int val, int indexLayer = 0, CoreRect area = null)
        {
            int x, y, xw1, yw1, xw2, yw2;
            this.SetArea(out xw1, out yw1, out xw2, out yw2, area);
            fixed (byte* ptr = &this.Bitmap[0])
            {
                byte val2 = (byte)val;
                for (y = yw1; y < yw2; y++)
                {
                    byte* pix = ptr + this.GetIndex(xw1, y, indexLayer);
                    for (x = xw1; x < xw2; x++)
                    {
                        *pix = (byte)(*pix | val2);
                        pix += this.SizeP;
                    }
                }
            }
        }

        /// <summary>
        /// Copies numLayer bytes inside each pixel, from srcLayer onward to dstLayer onward,
        /// optionally through the 256-entry tbl. Layers are copied in increasing order. With dst 1,
        /// src 0 and numLayer 2, byte 2 receives the new byte 1, which holds the old byte 0.
        /// </summary>
        public unsafe void CopyChannel(int dstLayer, int srcLayer, int numLayer = 1, CoreRect area = null, byte[] tbl = null)
        {
            int x, y, xw1, yw1, xw2, yw2;
            this.SetArea(out xw1, out yw1, out xw2, out yw2, area);
            int lay;
            fixed (byte* ptr = &this.Bitmap[0]) // unsafeで配列等の値を直接編集対象にする
            {
                if (tbl != null)
                {
                    for (y = yw1; y < yw2; y++)
                    {
                        byte* pix = ptr + this.GetIndex(xw1, y, 0);
                        for (x = xw1; x < xw2; x++)
                        {
                            // Offsets are taken from the pixel start (layer 0), so dstLayer and
                            // srcLayer are absolute layer numbers.
                            for (lay = 0; lay < numLayer; lay++)
                                *(pix + dstLayer + lay) = tbl[*(pix + srcLayer + lay)];
                            pix += this.SizeP;
                        }
                    }
                }
                else
                {
                    for (y = yw1; y < yw2; y++)
                    {
                        byte* pix = ptr + this.GetIndex(xw1, y, 0);
                        for (x = xw1; x < xw2; x++)
                        {
                            for (lay = 0; lay < numLayer; lay++)
                                *(pix + dstLayer + lay) = *(pix + srcLayer + lay);
                            pix += this.SizeP;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Like the four-argument CopyChannel, but blends toward the source (or its tbl value) with
        /// weight wight out of 256, using the same truncating formula as the weighted Set. A weight
        /// of zero or less leaves the image unchanged.
        /// </summary>
        public unsafe void CopyChannel(int dstLayer, int srcLayer, int numLayer, int wight, CoreRect area = null, byte[] tbl = null)
        {
            if (wight <= 0) return;
            if (wight >= 256)
            {
                CopyChannel(dstLayer, srcLayer, numLayer, area, tbl);
            }
            int x, y, xw1, yw1, xw2, yw2;
            this.SetArea(out xw1, out yw1, out xw2, out yw2, area);
            int lay;
            fixed (byte* ptr = &this.Bitmap[0]) // unsafeで配列等の値を直接編集対象にする
            {
                if (tbl != null)
                {
                    for (y = yw1; y < yw2; y++)
                    {
                        byte* pix = ptr + this.GetIndex(xw1, y, 0);
                        for (x = xw1; x < xw2; x++)
                        {
                            for (lay = 0; lay < numLayer; lay++)
                                *(pix + dstLayer + lay) = (byte)(*(pix + dstLayer + lay) + (tbl[*(pix + srcLayer + lay)] - *(pix + dstLayer + lay)) * wight / 256);
                            pix += this.SizeP;
                        }
                    }
                }
                else
                {
                    for (y = yw1; y < yw2; y++)
                    {
                        byte* pix = ptr + this.GetIndex(xw1, y, 0);
                        for (x = xw1; x < xw2; x++)
                        {
                            for (lay = 0; lay < numLayer; lay++)
                                *(pix + dstLayer + lay) = (byte)(*(pix + dstLayer + lay) + (*(pix + srcLayer + lay) - *(pix + dstLayer + lay)) * wight / 256);
                            pix += this.SizeP;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps, in dstLayer, the larger of the dstLayer and srcLayer bytes of each pixel.
        /// </summary>
        public unsafe void MaxChannel(int dstLayer, int srcLayer = 0, CoreRect area = null)
        {
            int x, y, xw1, yw1, xw2, yw2;
            this.SetArea(out xw1, out yw1, out xw2, out yw2, area);
            fixed (byte* ptr = &this.Bitmap[0])
            {
                for (y = yw1; y < yw2; y++)
                {
                    byte* pix = ptr + this.GetIndex(xw1, y, 0);
                    for (x = xw1; x < xw2; x++)
                    {
                        pix[dstLayer] = Math.Max(pix[dstLayer], pix[srcLayer]);
                        pix += this.SizeP;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps, in dstLayer, the smaller of the dstLayer and srcLayer bytes of each pixel.
        /// </summary>
        public unsafe void MinChannel(int dstLayer, int srcLayer = 0, CoreRect area = null)
        {
            int x, y, xw1, yw1, xw2, yw2;
            this.SetArea(out xw1, out yw1, out xw2, out yw2, area);
            fixed (byte* ptr = &this.Bitmap[0])
            {
                for (y = yw1; y < yw2; y++)
                {
                    byte* pix = ptr + this.GetIndex(xw1, y, 0);
                    for (x = xw1; x < xw2; x++)
                    {
                        pix[dstLayer] = Math.Min(pix[dstLayer], pix[srcLayer]);
                        pix += this.SizeP;
                    }
                }
            }
        }

        /// <summary>
        /// Smooths one layer in place with two sweeps per loop. The forward sweep averages each
        /// pixel with its left and upper neighbours, which have already been updated in that sweep.
        /// The backward sweep does the same with the right and lower neighbours. Each result is a
        /// rounded mean of three values: a sum of 61 gives 20 and a sum of 62 gives 21.
        /// </summary>
        public unsafe void Gaussian(int numLoops = 1, int indexLayer = 0, CoreRect area = null)
        {
            int x, y, xw1, yw1, xw2, yw2;
            this.SetArea(out xw1, out yw1, out xw2, out yw2, area);
            // Called before the sweeps because pixels on the area's edge read neighbours in the
            // row or column just outside it.
            this.CopyMargin();
            fixed (byte* ptr = &this.Bitmap[0])
            {
                int loop;
                for (loop = 0; loop < numLoops; loop++)
                {
                    for (y = yw1; y < yw2; y++)
                    {
                        byte* pix = ptr + this.GetIndex(xw1, y, indexLayer);
                        int dy = y > -this.Margin ? this.SizeL : 0; // without a margin an edge pixel stands in for its missing neighbour
                        for (x = xw1; x < xw2; x++)
                        {
                            // Only the column at -Margin has no left neighbour. dx is zero there,
                            // so the pixel is averaged with itself.
                            int dx = x > -this.Margin ? this.SizeP : 0;
                            *pix = (byte)((256 * (*pix + *(pix - dx) + *(pix - dy)) / 3 + 128) / 256);
                            pix += this.SizeP;
                        }
                    }
                    // The backward sweep starts at the last pixel so that each right and lower
                    // neighbour has already been updated in this sweep.
                    for (y = yw2 - 1; y >= yw1; y--)
                    {
                        byte* pix = ptr + this.GetIndex(xw2 - 1, y, indexLayer);
                        int dy = y < this.SizeY + this.Margin - 1 ? this.SizeL : 0;
                        for (x = xw2 - 1; x >= xw1; x--)
                        {
                            int dx = x < this.SizeX + this.Margin - 1 ? this.SizeP : 0;
                            *pix = (byte)((256 * (*pix + *(pix + dx) + *(pix + dy)) / 3 + 128) / 256);
                            pix -= this.SizeP;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same two sweeps as Gaussian, but a pixel is averaged only when the squared differences
        /// to its two neighbours sum to less than capa squared. This smooths gentle changes and
        /// leaves strong edges.
        /// </summary>
        public unsafe void GaussianCapa(int numLoops = 1, int indexLayer = 0, int capa = 16, CoreRect area = null)
        {
            int x, y, xw1, yw1, xw2, yw2;
            this.SetArea(out xw1, out yw1, out xw2, out yw2, area);
            this.CopyMargin();
            // With the default 16, the limit is 256. v 100 with neighbours 110 and 105 gives 100 +
            // 25 = 125, which is smoothed, while a neighbour of 120 alone gives 400, which is not.
            capa *= capa;
            fixed (byte* ptr = &this.Bitmap[0])
            {
                int loop;
                for (loop = 0; loop < numLoops; loop++)
                {
                    for (y = yw1; y < yw2; y++)
                    {
                        byte* pix = ptr + this.GetIndex(xw1, y, indexLayer);
                        int dy = y > -this.Margin ? this.SizeL : 0; // without a margin an edge pixel stands in for its missing neighbour
                        for (x = xw1; x < xw2; x++)
                        {
                            int v = *pix;
                            int vx = *(pix - (x > -this.Margin ? this.SizeP : 0));
                            int vy = *(pix - dy);
                            // The comparison uses this sweep's current values, so a pixel smoothed
                            // earlier in the same sweep affects the test for the next one.
                            if ((vx - v) * (vx - v) + (vy - v) * (vy - v) < capa)
                                *pix = (byte)((256 * (v + vx + vy) / 3 + 128) / 256);
                            pix += this.SizeP;
                        }
                    }
                    for (y = yw2 - 1; y >= yw1; y--)
                    {
                        byte* pix = ptr + this.GetIndex(xw2 - 1, y, indexLayer);
                        int dy = y < this.SizeY + this.Margin - 1 ? this.SizeL : 0;
                        for (x = xw2 - 1; x >= xw1; x--)
                        {
                            int v = *pix;
                            int vx = *(pix + (x < this.SizeX + this.Margin - 1 ? this.SizeP : 0));
                            int vy = *(pix + dy);
                            if ((vx - v) * (vx - v) + (vy - v) * (vy - v) < capa)
                                *pix = (byte)((256 * (v + vx + vy) / 3 + 128) / 256);
                            pix -= this.SizeP;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls Erosion and then Dilation with the same arguments. Swapping the order gives
        /// Closing.
        /// </summary>
        public void Opening(int numLoops = 1, int indexLayer = 0, int indexLayerWork = 0, CoreRect area = null)
        {
            this.Erosion(numLoops, indexLayer, indexLayerWork, area);
            this.Dilation(numLoops, indexLayer, indexLayerWork, area);
        }

        /// <summary>
        /// Calls Dilation and then Erosion with the same arguments.
        /// </summary>
        public void Closing(int numLoops = 1, int indexLayer = 0, int indexLayerWork = 0, CoreRect area = null)
        {
            this.Dilation(numLoops, indexLayer, indexLayerWork, area);
            this.Erosion(numLoops, indexLayer, indexLayerWork, area);
        }

        /// <summary>
        /// Calls Erosion, then Dilation with twice the loop count, then Erosion. The total erosion
        /// count equals the dilation count.
        /// </summary>
        public void OpenClosing(int numLoops = 1, int indexLayer = 0, int indexLayerWork = 0, CoreRect area = null)
        {
            this.Erosion(numLoops, indexLayer, indexLayerWork, area);
            this.Dilation(numLoops * 2, indexLayer, indexLayerWork, area);
            this.Erosion(numLoops, indexLayer, indexLayerWork, area);
        }

        /// <summary>
        /// For each pixel of the area except its one-pixel border, opposite neighbour pairs are
        /// checked in order: left/right, up/down, then the two diagonals. The first pair with equal
        /// values decides the new value. If no pair matches, the pixel keeps its own value. For
        /// example, if left and right are both 5, the pixel becomes 5 whatever its other neighbours
        /// are.
        /// </summary>
        public unsafe void CodeSymmetric4(int numLoops = 1, int indexLayer = 0, int indexLayerWork = 0, CoreRect area = null)
        {
            int x, y, xw1, yw1, xw2, yw2;
            // Precomputed byte offsets from a pixel's start to the indexLayer byte of each of its
            // eight neighbours. X is the step to the next pixel, Y is the step to the next row, P
            // means plus and M means minus.
            int indexLayerXP = this.SizeP + indexLayer;
            int indexLayerXPYP = this.SizeL + this.SizeP + indexLayer;
            int indexLayerYP = this.SizeL + indexLayer;
            int indexLayerXMYP = this.SizeL - this.SizeP + indexLayer;
            int indexLayerXM = -this.SizeP + indexLayer;
            int indexLayerXMYM = -this.SizeL - this.SizeP + indexLayer;
            int indexLayerYM = -this.SizeL + indexLayer;
            int indexLayerXPYM = -this.SizeL + this.SizeP + indexLayer;
            this.SetArea(out xw1, out yw1, out xw2, out yw2, area);
            fixed (byte* ptr = &this.Bitmap[0])
            {
                int loop;
                for (loop = 0; loop < numLoops; loop++)
                {
                    int v, va;
                    // Skipping the area's outer ring keeps every neighbour read within the area.
                    for (y = yw1 + 1; y < yw2 - 1; y++)
                    {
                        byte* pix = ptr + this.GetIndex(xw1 + 1, y, 0);
                        for (x = xw1 + 1; x < xw2 - 1; x++)
                        {
                            // va starts as the left neighbour. If the pair matches, va equals both
                            // members and is written as the result, so a match stops the chain.
                            va = *(pix + indexLayerXM);
                            v = *(pix + indexLayerXP);
                            if (va != v)
                            {
                                va = *(pix + indexLayerYM);
                                v = *(pix + indexLayerYP);
                                if (va != v)
                                {
                                    va = *(pix + indexLayerXMYM);
                                    v = *(pix + indexLayerXPYP);
                                    if (va != v)
                                    {
                                        va = *(pix + indexLayerXPYM);
                                        v = *(pix + indexLayerXMYP);
                                        if (va != v)
                                            va = *(pix + indexLayer);
                                    }
                                }
                            }
                            *(pix + indexLayerWork) = (byte)va;
                            pix += this.SizeP;
                        }
                    }
                    // Results are written first to indexLayerWork and copied back afterwards, so
                    // when the two layers differ each loop decides every pixel from the values the
                    // previous loop left.
                    for (y = yw1 + 1; y < yw2 - 1; y++)
                    {
                        byte* pix = ptr + this.GetIndex(xw1 + 1, y, 0);
                        for (x = xw1 + 1; x < xw2 - 1; x++)
                        {
                            *(pix + indexLayer) = *(pix + indexLayerWork);
                            pix += this.SizeP;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like CodeSymmetric4 but, after the four opposite pairs, checks eight more pairs.
        /// Each of these joins a diagonal neighbour with one of the two edge neighbours not next to
        /// it, such as upper-left with right. That gives twelve pairs in the order written, and the
        /// first matching pair wins.
        /// </summary>
        public unsafe void CodeSymmetric12(int numLoops = 1, int indexLayer = 0, int indexLayerWork = 0, CoreRect area = null)
        {
            int x, y, xw1, yw1, xw2, yw2;
            int indexLayerXP = this.SizeP + indexLayer;
            int indexLayerXPYP = this.SizeL + this.SizeP + indexLayer;
            int indexLayerYP = this.SizeL + indexLayer;
            int indexLayerXMYP = this.SizeL - this.SizeP + indexLayer;
            int indexLayerXM = -this.SizeP + indexLayer;
            int indexLayerXMYM = -this.SizeL - this.SizeP + indexLayer;
            int indexLayerYM = -this.SizeL + indexLayer;
            int indexLayerXPYM = -this.SizeL + this.SizeP + indexLayer;
            this.SetArea(out xw1, out yw1, out xw2, out yw2, area);
            fixed (byte* ptr = &this.Bitmap[0])
            {
                int loop;
                for (loop = 0; loop < numLoops; loop++)
                {
                    int v, va;
                    for (y = yw1 + 1; y < yw2 - 1; y++)
                    {
                        byte* pix = ptr + this.GetIndex(xw1 + 1, y, 0);
                        for (x = xw1 + 1; x < xw2 - 1; x++)
                        {
                            va = *(pix + indexLayerXM);
                            v = *(pix + indexLayerXP);
                            if (va != v)
                            {
                                va = *(pix + indexLayerYM);
                                v = *(pix + indexLayerYP);
                                if (va != v)
                                {
                                    va = *(pix + indexLayerXMYM);
                                    v = *(pix + indexLayerXPYP);
                                    if (va != v)
                                    {
                                        va = *(pix + indexLayerXPYM);
                                        v = *(pix + indexLayerXMYP);
                                        if (va != v)
                                        {
                                            // The extra pairs start here. Upper-left is compared
                                            // with right, then with lower, and the other three
                                            // diagonals follow the same pattern.
                                            va = *(pix + indexLayerXMYM);
                                            v = *(pix + indexLayerXP);
                                            if (va != v)
                                            {
                                                va = *(pix + indexLayerXMYM);
                                                v = *(pix + indexLayerYP);
                                                if (va != v)
                                                {
                                                    va = *(pix + indexLayerXPYM);
                                                    v = *(pix + indexLayerXM);
                                                    if (va != v)
                                                    {
                                                        va = *(pix + indexLayerXPYM);
                                                        v = *(pix + indexLayerYP);
                                                        if (va != v)
                                                        {
                                                            va = *(pix + indexLayerXMYP);
                                                            v = *(pix + indexLayerXP);
                                                            if (va != v)
                                                            {
                                                                va = *(pix + indexLayerXMYP);
                                                                v = *(pix + indexLayerYM);
                                                                if (va != v)
                                                                {
                                                                    va = *(pix + indexLayerXPYP);
                                                                    v = *(pix + indexLayerXM);
                                                                    if (va != v)
                                                                    {
                                                                        va = *(pix + indexLayerXPYP);
                                                                        v = *(pix + indexLayerYM);
                                                                        if (va != v)
                                                                            va = *(pix + indexLayer);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            *(pix + indexLayerWork) = (byte)va;
                            pix += this.SizeP;
                        }
                    }
                    for (y = yw1 + 1; y < yw2 - 1; y++)
                    {
                        byte* pix = ptr + this.GetIndex(xw1 + 1, y, 0);
                        for (x = xw1 + 1; x < xw2 - 1; x++)
                        {
                            *(pix + indexLayer) = *(pix + indexLayerWork);
                            pix += this.SizeP;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Directional smoothing of the first three layers of each pixel. Among numDirection line
        /// directions of the given length, it picks the one whose samples vary least, then replaces
        /// the pixel with the mean along the full, two-thirds or one-third line, whichever first
        /// passes a deviation limit based on capa. Otherwise the pixel is left as it was.
        /// </summary>
        public unsafe void LargeSlick(int length = 8, int capa = 32, int numDirection = 8, int indexLayer = 0, CoreRect area = null)
        {
            var dda = new CoreDDA();
            var angle = new CoreAngle();
            int r, v, x, y, xw1, yw1, xw2, yw2, k, s, n, sx, sy, th;
            int vr, vg, vb, orgR, orgG, orgB, orgSqR, orgSqG, orgSqB, sumR, sumG, sumB, sqR, sqG, sqB, dev;
            int[,] vx = new int[64, 64];
            int[,] vy = new int[64, 64];
            int[,] vo = new int[64, 64];
            int[] vn = new int[64];
            // Deviation limit checked against the mean weighted squared deviation. With capa 32 it
            // is 7*1024 = 7168.
            th = 7 * capa * capa;
            CoreMath.MinMaxLimit(ref numDirection, 4, 64);
            CoreMath.MinMaxLimit(ref length, 2, 64);
            // Builds, for each direction, the points dda yields from the origin toward (sx, sy),
            // skipping the origin itself. vx and vy hold pixel steps, vo holds byte offsets and vn
            // holds the count. The angle argument is 256*v/numDirection, so 8 directions give 0,
            // 32, 64 and so on.
            for (v = 0; v < numDirection; v++)
            {
                sx = angle.CosX(256 * v / numDirection, length);
                sy = angle.SinX(256 * v / numDirection, length);
                k = 0;
                dda.Setup(0, 0, sx, sy, true);
                do
                {
                    // The origin is left out so that the stored points are all neighbours. The
                    // pixel itself is added separately as sample zero.
                    if (dda.X != 0 || dda.Y != 0)
                    {
                        vx[v, k] = dda.X;
                        vy[v, k] = dda.Y;
                        vo[v, k] = dda.X * this.SizeP + dda.Y * this.SizeL;
                        k++;
                    }
                } while (dda.Next());
                vn[v] = k;
            }
            this.SetArea(out xw1, out yw1, out xw2, out yw2, area);
            fixed (byte* ptr = &this.Bitmap[0])
            {
                for (y = yw1; y < yw2; y++)
                {
                    byte* pix = ptr + this.GetIndex(xw1, y, indexLayer);
                    for (x = xw1; x < xw2; x++)
                    {
                        // mv and mr track the lowest variance found and its direction. If no
                        // direction's endpoint lies inside the image, mr stays 0.
                        int mv = int.MaxValue;
                        int mr = 0;
                        orgR = *(pix + 2);
                        vr = orgR;
                        orgG = *(pix + 1);
                        vg = orgG;
                        orgB = *(pix);
                        vb = orgB;
                        orgSqR = orgR * orgR;
                        orgSqG = orgG * orgG;
                        orgSqB = orgB * orgB;
                        byte* cpix;
                        // Only the line's endpoint is checked against the image bounds when a
                        // direction is scored.
                        for (r = 0; r < numDirection; r++)
                        {
                            k = vn[r] - 1;
                            sx = x + vx[r, k];
                            sy = y + vy[r, k];
                            // Directions whose far end falls outside 0..SizeX-1 or 0..SizeY-1 are
                            // not scored.
                            if (sx >= 0 && sx < this.SizeX && sy >= 0 && sy < this.SizeY)
                            {
                                sumR = orgR;
                                sumG = orgG;
                                sumB = orgB;
                                sqR = orgSqR;
                                sqG = orgSqG;
                                sqB = orgSqB;
                                // Samples the points at one, two and three thirds of the line,
                                // with index k*s/3, and adds them to the origin, giving four
                                // samples per channel.
                                for (s = 1; s < 4; s++)
                                {
                                    cpix = pix + vo[r, k * s / 3];
                                    vr = *(cpix + 2);
                                    vg = *(cpix + 1);
                                    vb = *(cpix);
                                    sumR += vr;
                                    sumG += vg;
                                    sumB += vb;
                                    sqR += vr * vr;
                                    sqG += vg * vg;
                                    sqB += vb * vb;
                                }
                                // Variance of the four samples scaled by 256, computed as the mean
                                // of squares minus the square of the mean. For example, values 0,
                                // 0, 0 and 4 give 256*16/4 - 256*16/16 = 768.
                                sqR = 256 * sqR / 4 - 256 * sumR * sumR / 16;
                                sqG = 256 * sqG / 4 - 256 * sumG * sumG / 16;
                                sqB = 256 * sqB / 4 - 256 * sumB * sumB / 16;
                                v = sqR + sqG + sqB;
                                // Strict less-than keeps the earliest direction when two
                                // directions tie.
                                if (v < mv)
                                {
                                    mv = v;
                                    mr = r;
                                }
                            }
                        }
                        // Tries line lengths of vn*(3/3), vn*(2/3) and vn*(1/3), each at least 2,
                        // longest first. The first length whose deviation passes wins. With vn 8
                        // the sample counts n are 8, 5 and 2.
                        for (k = 1; k <= 3; k++)
                        {
                            // The count includes the pixel itself, so the loop below adds only n-1
                            // line points.
                            n = CoreMath.Max(2, vn[mr] * (4 - k) / 3);
                            sumR = orgR;
                            sumG = orgG;
                            sumB = orgB;
                            for (s = 1; s < n; s++)
                            {
                                cpix = pix + vo[mr, s - 1];
                                vr = *(cpix + 2);
                                vg = *(cpix + 1);
                                vb = *(cpix);
                                sumR += vr;
                                sumG += vg;
                                sumB += vb;
                            }
                            sumR /= n;
                            sumG /= n;
                            sumB /= n;
                            dev = 0;
                            for (s = 0; s < n; s++)
                            {
                                if (s == 0)
                                {
                                    vr = orgR;
                                    vg = orgG;
                                    vb = orgB;
                                }
                                else
                                {
                                    cpix = pix + vo[mr, s - 1];
                                    vr = *(cpix + 2);
                                    vg = *(cpix + 1);
                                    vb = *(cpix);
                                }
                                // Channel weights are 1 for offset 0, 4 for offset 1 and 2 for
                                // offset 2, so a difference at offset 1 counts four times as much
                                // as one at offset 0.
                                dev += (vb - sumB) * (vb - sumB) + 4 * (vg - sumG) * (vg - sumG) + 2 * (vr - sumR) * (vr - sumR);
                            }
                            dev /= n;
                            // On success the truncated means are written. On failure the original
                            // values are restored before a shorter line is tried, so if all three
                            // fail the pixel stays unchanged.
                            if (dev <= th)
                            {
                                vr = sumR;
                                vg = sumG;
                                vb = sumB;
                                break;
                            }
                            // Reset needed because vr, vg and vb may still hold line samples from
                            // the selection loop.
                            vr = orgR;
                            vg = orgG;
                            vb = orgB;
                        }
                        *(pix + 2) = (byte)vr;
                        *(pix + 1) = (byte)vg;
                        *(pix) = (byte)vb;
                        pix += this.SizeP;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the pixel count when the areas have equal size, enlarges with CopyCubic when the
        /// source area has fewer pixels, and otherwise reduces with CopyMean. The test compares
        /// areas, not sides: a 100x10 source into a 20x60 destination (1000 &lt; 1200 pixels) goes
        /// to CopyCubic even though its width shrinks.
        /// </summary>
        public void Copy(CoreBitmapLayer src, int numLayer = 0, int indexLayerDst = 0, CoreRect areaDst = null, int indexLayerSrc = 0, CoreRect areaSrc = null, byte[] tbl = null)
        {
            int x1Dst, y1Dst, x2Dst, y2Dst;
            int x1Src, y1Src, x2Src, y2Src;
            this.SetArea(out x1Dst, out y1Dst, out x2Dst, out y2Dst, areaDst);
            src.SetArea(out x1Src, out y1Src, out x2Src, out y2Src, areaSrc);
            if (x2Dst - x1Dst == x2Src - x1Src && y2Dst - y1Dst == y2Src - y1Src)//同等サイズ
                this.CopyMove(src, numLayer, indexLayerDst, areaDst, indexLayerSrc, areaSrc, tbl);
            else
            {
                // Strictly fewer source pixels means enlarging. An equal pixel count with a
                // different shape reaches CopyMean.
                if ((x2Src - x1Src) * (y2Src - y1Src) < (x2Dst - x1Dst) * (y2Dst - y1Dst))//拡大
                {
                    this.CopyCubic(src, numLayer, indexLayerDst, areaDst, indexLayerSrc, areaSrc, tbl);
                }
                else//縮小
                    this.CopyMean(src, numLayer, indexLayerDst, areaDst, indexLayerSrc, areaSrc, tbl);
            }
        }

        /// <summary>
        /// Copies pixel for pixel, using the destination area's size. Only the source area's
        /// top-left corner is used. Each pixel copies numLayer bytes from indexLayerSrc in src to
        /// indexLayerDst here, optionally through tbl. The two bitmaps may have different SizeP and
        /// SizeL.
        /// </summary>
        public unsafe void CopyMove(CoreBitmapLayer src, int numLayer = 0, int indexLayerDst = 0, CoreRect areaDst = null, int indexLayerSrc = 0, CoreRect areaSrc = null, byte[] tbl = null)
        {
            // Zero or a negative number means every layer of this bitmap.
            if (numLayer <= 0)
                numLayer = this.Layers;
            int x1Dst, y1Dst, x2Dst, y2Dst;
            int x1Src, y1Src, x2Src, y2Src;
            this.SetArea(out x1Dst, out y1Dst, out x2Dst, out y2Dst, areaDst);
            src.SetArea(out x1Src, out y1Src, out x2Src, out y2Src, areaSrc);
            fixed (byte* ptrDst = &this.Bitmap[0], ptrSrc = &src.Bitmap[0]) // unsafeで配列等の値を直接編集対象にする
            {
                int x, y;
                byte* pix;
                byte* cpix;
                if (tbl != null)
                {
                    for (y = y1Dst; y < y2Dst; y++)
                    {
                        pix = ptrDst + this.GetIndex(x1Dst, y, indexLayerDst);
                        // The source row keeps the same offset from y1Src as the destination row
                        // has from y1Dst.
                        cpix = ptrSrc + src.GetIndex(x1Src, y1Src + (y - y1Dst), indexLayerSrc);
                        for (x = x1Dst; x < x2Dst; x++)
                        {
                            for (int lay = 0; lay < numLayer; lay++)
                                *(pix + lay) = tbl[*(cpix + lay)];
                            pix += this.SizeP;
                            cpix += src.SizeP;
                        }
                    }
                }
                else
                {
                    for (y = y1Dst; y < y2Dst; y++)
                    {
                        pix = ptrDst + this.GetIndex(x1Dst, y, indexLayerDst);
                        cpix = ptrSrc + src.GetIndex(x1Src, y1Src + (y - y1Dst), indexLayerSrc);
                        for (x = x1Dst; x < x2Dst; x++)
                        {
                            for (int lay = 0; lay < numLayer; lay++)
                                *(pix + lay) = *(cpix + lay);
                            pix += this.SizeP;
                            cpix += src.SizeP;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reduces by box averaging. Each destination pixel takes the truncated mean of the source
        /// block mapped onto it, then optionally passes it through tbl. Source width 10 into
        /// destination width 4 gives blocks 0..2, 2..5, 5..7 and 7..10.
        /// </summary>
        public unsafe void CopyMean(CoreBitmapLayer src, int numLayer = 0, int indexLayerDst = 0, CoreRect areaDst = null, int indexLayerSrc = 0, CoreRect areaSrc = null, byte[] tbl = null)
        {
            if (numLayer <= 0)
                numLayer = this.Layers;
            int x1Dst, y1Dst, x2Dst, y2Dst;
            int x1Src, y1Src, x2Src, y2Src;
            this.SetArea(out x1Dst, out y1Dst, out x2Dst, out y2Dst, areaDst);
            src.SetArea(out x1Src, out y1Src, out x2Src, out y2Src, areaSrc);
            int maxSrcX = x2Src - x1Src;
            int maxSrcY = y2Src - y1Src;
            int maxDstX = x2Dst - x1Dst;
            int maxDstY = y2Dst - y1Dst;
            fixed (byte* ptrDst = &this.Bitmap[0], ptrSrc = &src.Bitmap[0]) // unsafeで配列等の値を直接編集対象にする
            {
                int x, y;
                int lay;
                byte* pix;
                byte* cpix;
                int sxs, sxe, sys, sye;
                int sx, sy, vt, vd;
                for (y = y1Dst; y < y2Dst; y++)
                {
                    pix = ptrDst + this.GetIndex(x1Dst, y, indexLayerDst);
                    // The block is always at least one row and one column, so when enlarging this
                    // becomes nearest-neighbour sampling and vd never stays zero.
                    sys = y1Src + (y - y1Dst) * maxSrcY / maxDstY;
                    sye = Math.Max(sys + 1, y1Src + (y - y1Dst + 1) * maxSrcY / maxDstY);
                    for (x = x1Dst; x < x2Dst; x++)
                    {
                        sxs = x1Src + (x - x1Dst) * maxSrcX / maxDstX;
                        sxe = Math.Max(sxs + 1, x1Src + (x - x1Dst + 1) * maxSrcX / maxDstX);
                        // Each layer is averaged separately, rescanning the block from its
                        // top-left corner.
                        for (lay = 0; lay < numLayer; lay++)
                        {
                            vt = vd = 0;
                            cpix = ptrSrc + src.GetIndex(sxs, sys, indexLayerSrc + lay);
                            for (sy = sys; sy < sye; sy++)
                            {
                                byte* cpix2 = cpix;
                                for (sx = sxs; sx < sxe; sx++)
                                {
                                    vt += *cpix2;
                                    vd++;
                                    cpix2 += src.SizeP;
                                }
                                cpix += src.SizeL;
                            }
                            *(pix + lay) = tbl != null ? tbl[vt / vd] : (byte)(vt / vd);
                        }
                        pix += this.SizeP;
                    }
                }
            }
        }

        /// <summary>
        /// Bilinear resampling with 8-bit fractions, optionally passing each result through tbl
        /// after interpolation. Scaling by maxSrc-1 keeps the sample position below the last source
        /// row and column, so the +1 neighbours stay inside the source area whenever it is at least
        /// two pixels on that axis.
        /// </summary>
        public unsafe void CopyLinear(CoreBitmapLayer src, int numLayer = 0, int indexLayerDst = 0, CoreRect areaDst = null, int indexLayerSrc = 0, CoreRect areaSrc = null, byte[] tbl = null)
        {
            if (numLayer <= 0)
                numLayer = this.Layers;
            int x1Dst, y1Dst, x2Dst, y2Dst;
            int x1Src, y1Src, x2Src, y2Src;
            this.SetArea(out x1Dst, out y1Dst, out x2Dst, out y2Dst, areaDst);
            src.SetArea(out x1Src, out y1Src, out x2Src, out y2Src, areaSrc);
            int maxSrcX = x2Src - x1Src;
            int maxSrcY = y2Src - y1Src;
            int maxDstX = x2Dst - x1Dst;
            int maxDstY = y2Dst - y1Dst;
            fixed (byte* ptrDst = &this.Bitmap[0], ptrSrc = &src.Bitmap[0]) // unsafeで配列等の値を直接編集対象にする
            {
                int x, y;
                int lay;
                byte* pix;
                byte* cpix0, cpix1, cpix2, cpix3;
                int sx, sy, ry, rx, rv;
                for (y = y1Dst; y < y2Dst; y++)
                {
                    pix = ptrDst + this.GetIndex(x1Dst, y, indexLayerDst);
                    // Fixed-point source row with 8 fraction bits. With maxSrcY 3, maxDstY 4 and
                    // y-y1Dst 3, the value 256*2*3/4 = 384 gives row 1 with ry 128, halfway to row
                    // 2.
                    sy = (int)(256L * (maxSrcY - 1) * (y - y1Dst) / maxDstY);
                    ry = sy % 256;
                    sy /= 256;
                    for (x = x1Dst; x < x2Dst; x++)
                    {
                        sx = (int)(256L * (maxSrcX - 1) * (x - x1Dst) / maxDstX);
                        rx = sx % 256;
                        sx /= 256;
                        // cpix0 points at the top-left of the four source pixels around the sample
                        // position. The others sit one pixel right, one row down, and both.
                        cpix0 = ptrSrc + src.GetIndex(
                          x1Src + sx,
                          y1Src + sy,
                          indexLayerSrc);
                        for (lay = 0; lay < numLayer; lay++)
                        {
                            cpix1 = cpix0 + src.SizeP;
                            cpix2 = cpix0 + src.SizeL;
                            cpix3 = cpix0 + src.SizeL + src.SizeP;
                            // Interpolates along x in the top row first, then along y between that
                            // result and the bottom row's x interpolation.
                            rv = *(cpix0 + lay) + ((*(cpix1 + lay) - *(cpix0 + lay)) * rx) / 256;
                            *(pix + lay) = (byte)(rv + (((*(cpix2 + lay) + ((*(cpix3 + lay) - *(cpix2 + lay)) * rx) / 256)) - rv) * ry / 256);
                            // The table applies to the interpolated value, not to the four source
                            // samples.
                            if (tbl != null)
                                *(pix + lay) = tbl[*(pix + lay)];
                        }
                        pix += this.SizeP;
                    }
                }
            }
        }

        /// <summary>
        /// Darkens rows with a factor taken from tbl by relative row position. Each row is
        /// multiplied by (1 + tbl[i])/256, so entry 255 leaves the row unchanged and 0 nearly
        /// clears it. tbl needs 256 entries.
        /// </summary>
        public unsafe void ShadeY(byte[] tbl, int numLayer = 1, int indexLayer = 0, CoreRect area = null)
        {
            int x, y, xw1, yw1, xw2, yw2;
            this.SetArea(out xw1, out yw1, out xw2, out yw2, area);
            int lay;
            int v;
            fixed (byte* ptr = &this.Bitmap[0])
            {
                for (y = yw1; y < yw2; y++)
                {
                    // The index stays below 256 because it divides by height+1. A 3-row area uses
                    // entries 0, 64 and 128.
                    v = 1 + tbl[(256 * (y - yw1) / (yw2 - yw1 + 1))];
                    byte* pix = ptr + this.GetIndex(xw1, y, indexLayer);
                    for (x = xw1; x < xw2; x++)
                    {
                        // Truncating product. A value of 200 at tbl 127 gives 200*128/256 = 100.
                        for (lay = 0; lay < numLayer; lay++)
                            *(pix + lay) = (byte)(*(pix + lay) * v / 256);
                        pix += this.SizeP;
                    }
                }
            }
        }

        /// <summary>
        /// Alpha-blends src onto this bitmap, stretched by bilinear sampling as in CopyLinear.
        /// Source layer 3 is the alpha and its layers 0 to 2 are the colours, so src needs at least
        /// four bytes per pixel, and layers 0 to 2 here are written. wight scales the alpha, out of
        /// 256.
        /// </summary>
        public unsafe void Overlay(CoreBitmapLayer src, CoreRect areaDst = null, CoreRect areaSrc = null, int wight = 256)
        {
            int x1Dst, y1Dst, x2Dst, y2Dst;
            int x1Src, y1Src, x2Src, y2Src;
            this.SetArea(out x1Dst, out y1Dst, out x2Dst, out y2Dst, areaDst);
            src.SetArea(out x1Src, out y1Src, out x2Src, out y2Src, areaSrc);
            int maxSrcX = x2Src - x1Src;
            int maxSrcY = y2Src - y1Src;
            int maxDstX = x2Dst - x1Dst;
            int maxDstY = y2Dst - y1Dst;
            fixed (byte* ptrDst = &this.Bitmap[0], ptrSrc = &src.Bitmap[0]) // unsafeで配列等の値を直接編集対象にする
            {
                int x, y;
                byte* pix, cpix;
                byte* cpix0, cpix1, cpix2, cpix3;
                int sx, sy, ry, rx;
                int dv, dt, da;
                for (y = y1Dst; y < y2Dst; y++)
                {
                    pix = ptrDst + this.GetIndex(x1Dst, y, 0);
                    sy = (int)(256L * (maxSrcY - 1) * (y - y1Dst) / maxDstY);
                    ry = sy % 256;
                    sy /= 256;
                    for (x = x1Dst; x < x2Dst; x++)
                    {
                        sx = (int)(256L * (maxSrcX - 1) * (x - x1Dst) / maxDstX);
                        rx = sx % 256;
                        sx /= 256;
                        cpix = ptrSrc + src.GetIndex(
                        x1Src + sx,
                        y1Src + sy,
                        0);
                        // These four pointers first read the alpha layer of the four surrounding
                        // source pixels. They are reused below for the colour layers.
                        cpix0 = cpix + 3;
                        cpix1 = cpix + src.SizeP + 3;
                        cpix2 = cpix + src.SizeL + 3;
                        cpix3 = cpix + src.SizeL + src.SizeP + 3;
                        dv = *cpix0 + ((*cpix1 - *cpix0) * rx) / 256;
                        dt = *cpix2 + ((*cpix3 - *cpix2) * rx) / 256;
                        da = dv + ((dt - dv) * ry) / 256;
                        // With the default wight 256, alpha stays as interpolated. wight 128
                        // halves it.
                        da = (da * wight) / 256;
                        // Alpha of 8 or less leaves the destination pixel unchanged.
                        if (da > 8)
                        {
                            // Raising 255 to 256 makes a fully opaque source replace the
                            // destination exactly. An alpha of 128 blends with 129/256.
                            da++;
                            for (var lay = 0; lay < 3; lay++)
                            {
                                cpix0 = cpix + lay;
                                cpix1 = cpix + src.SizeP + lay;
                                cpix2 = cpix + src.SizeL + lay;
                                cpix3 = cpix + src.SizeL + src.SizeP + lay;
                                dv = *cpix0 + ((*cpix1 - *cpix0) * rx) / 256;
                                dt = *cpix2 + ((*cpix3 - *cpix2) * rx) / 256;
                                dt = dv + ((dt - dv) * ry) / 256;
                                cpix2 = pix + lay;
                                // cpix2 is reused to point at the destination byte. dt holds the
                                // interpolated source colour, and the pixel moves toward it by
                                // da/256.
                                dv = *cpix2;
                                *cpix2 = (byte)(dv + ((dt - dv) * da) / 256);
                            }
                        }
                        pix += this.SizeP;
                    }
                }
            }
        }
    }
}
