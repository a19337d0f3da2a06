/*
 * Compresses a three-channel brush bitmap into a byte stream of per-line run-length codes, then
 * rebuilds and rescales it from that stream. Encode sizes each channel with CulcXRun and CulcYRun,
 * picks row order, column order or none for that channel, records the choice in Head and writes
 * the runs into Data with AddXRun or AddYRun. Load and SaveCore move Head and Data through a file
 * as nine 32-bit header fields followed by the stream. Load then calls Decode, which refills
 * Bitmap and calls ScaleBrush to build the sized output from channels 0, 1 and 2 (DirH, DirT,
 * DirM).
 */
using System;

using BRANENO.Lib.Noise;
using BRANENO.Lib.MathEx;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.File;

namespace BRANENO.Vp.Brush
{
    /// <summary>
    /// Every method works on these shared fields, so Encode or Load must fill Head and Data before
    /// Decode or ScaleBrush reads them.
    /// </summary>
    public class VpBrush
    {
        public VpBrushHeadSt Head;
        /// <summary>
        /// Full-size decoded bitmap with three channels: channel 0 is described by DirH, 1 by DirT
        /// and 2 by DirM.
        /// </summary>
        public CoreBitmapLayer Bitmap = new CoreBitmapLayer(BitmapLayerType.NO_ALPHA);
        /// <summary>
        /// BitmapM, BitmapT and BitmapH are one-channel bitmaps filled by ScaleBrush; BitmapT and
        /// BitmapH are only set up when their channel was stored.
        /// </summary>
        public CoreBitmapLayer BitmapM = new CoreBitmapLayer(BitmapLayerType.NO_ALPHA);
        public CoreBitmapLayer BitmapT = new CoreBitmapLayer(BitmapLayerType.NO_ALPHA);
        public CoreBitmapLayer BitmapH = new CoreBitmapLayer(BitmapLayerType.NO_ALPHA);
        /// <summary>
        /// Stored channels in channel order. Encode sizes it to SizeData plus 100 bytes; Load sizes
        /// it to exactly SizeData.
        /// </summary>
        public byte[] Data = new byte[1000];
        /// <summary>
        /// Decode writes indices 0 to 2 only; a channel with direction 0 keeps 0 and 255.
        /// </summary>
        public int[] ValMax = new int[4];
        public int[] ValMin = new int[4];
        //----
        //エンコード
        public void Encode(CoreBitmapLayer bitmap, int mask)
        {
            // Both zoom factors are reset to 100, which makes ScaleBrush size texture and hole
            // bitmaps exactly like the output.
            Head.SizeX = bitmap.SizeX;
            Head.SizeY = bitmap.SizeY;
            Head.SizeData = 0;
            Head.TextureZoom = 100;
            Head.HoleZoom = 100;
            // First pass counts the bytes row runs and column runs would take. Both counts are 0
            // when every pixel equals the first, so that channel gets direction 0 and adds
            // nothing. Otherwise the shorter wins, rows on a tie; e.g. 120 bytes by rows and 90 by
            // columns gives direction 2.
            for (int layer = 0; layer < 3; layer++)
            {
                int xRunSize = CulcXRun(bitmap, layer, mask);
                int yRunSize = CulcYRun(bitmap, layer, mask);
                int dir;
                if ((xRunSize <= 0) ||
                    (yRunSize <= 0))
                {
                    dir = 0;
                }
                else if (xRunSize <= yRunSize)
                {
                    dir = 1;
                    Head.SizeData += xRunSize;
                }
                else
                {
                    dir = 2;
                    Head.SizeData += yRunSize;
                }
                // Decode and the second pass read the directions back with this same channel
                // mapping.
                switch (layer)
                {
                    case 0:	Head.DirH=dir; break;
                    case 1:	Head.DirT=dir;break;
                    case 2:	Head.DirM=dir;break;
                }
            }
            // Resize keeps existing bytes; the Culc methods count exactly the bytes the Add
            // methods write, so the stream fits with 100 bytes to spare.
            Array.Resize(ref Data, Head.SizeData + 100);
            int offset = 0;
            // Stored channels are written back to back, each starting where the previous ended,
            // which is the order Decode reads them in.
            for (int layer = 0; layer < 3; layer++)
            {
                int dir;
                switch (layer)
                {
                    case 0: dir = Head.DirH; break;
                    case 1: dir = Head.DirT; break;
                    case 2: dir = Head.DirM; break;
                    default: dir = Head.DirM; break;
                }
                if (dir != 0)
                {
                    if (dir == 1)
                    {
                        offset += AddXRun(offset, bitmap, layer, mask);
                    }
                    else
                    {
                        offset += AddYRun(offset, bitmap, layer, mask);
                    }
                }
            }
        }
        //----
        //Xラン追加
        public unsafe int AddXRun(int offset, CoreBitmapLayer bitmap, int layer, int mask)
        {
            // Writes one channel row by row into Data from offset and returns the bytes written.
            // Each row is a native-endian 16-bit run count, then runs: a value byte whose low bit
            // is 1 when a count byte follows, or 0 for a single pixel. Values are rescaled from
            // 0..mask to 0..255, so mask must be nonzero, and the low bit is lost to the flag.
            int x, y;
            int len;
            int same;
            int val, lst;
            int runcnt = 0;
            fixed (byte* bp = &bitmap.Bitmap[0])
            fixed (byte* ap = &Data[ offset ]) {
                byte* p, ptr = ap;
                for (y = 0; y < Head.SizeY; y++) {
                    // GetIndex gives the byte offset of the row's first pixel; p then steps by
                    // SizeP, the pixel stride.
                    p = bp + bitmap.GetIndex(0, y, 0);
                    byte* s = ptr;
                    // Reserves the run count slot, filled once the row is done.
                    ptr += 2;
                    same = len = lst = 0;
                    // Goes one step past the row end; the value -1 there never equals a masked
                    // value, so the last run is always flushed.
                    for (x = 0; x <= Head.SizeX; x++) {
                        if (x < Head.SizeX) {
                            val = p[ layer ] & mask;
                        } else {
                            val = -1;
                        }
                        if (x > 0) {
                            // A run also ends at 255 pixels, the most a count byte holds; e.g. 300
                            // equal pixels give runs of 255 and 45.
                            if ((val != lst) || (same == 0xff)) {
                                // With mask 0xff, three pixels of 200 write 201 then 3; one pixel
                                // of 201 writes 200.
                                if (same > 1) {
                                    *ptr++ = (byte)(0xff * lst / mask | 0x01);
                                    *ptr++ = (byte)same;
                                } else {
                                    *ptr++ = (byte)(0xff * lst / mask & 0xfe);
                                }
                                same = 0;
                                len++;
                            }
                        }
                        // No run is emitted at x 0, so the starting lst of 0 is never written.
                        lst = val;
                        same++;
                        p += bitmap.SizeP;
                    }
                    *(short*)s = (short)len;
                    // Adds this row's bytes, its 2-byte count included.
                    runcnt += (int)(ptr - s);
                }
            }
            return runcnt;
        }
        //----
        //Yラン追加
        public unsafe int AddYRun(int offset, CoreBitmapLayer bitmap, int layer, int mask)
        {
            // Same encoding as AddXRun but by columns: each column gets its own count, and p steps
            // by SizeL, the line stride, to walk down the column.
            int x, y;
            int len;
            int same;
            int val, lst;
            int runcnt = 0;
            fixed (byte* bp = &bitmap.Bitmap[0])
            fixed (byte* ap = &Data[ offset ]) {
                byte* p, ptr = ap;
                for (x = 0; x < Head.SizeX; x++) {
                    p = bp + bitmap.GetIndex(x, 0, 0);
                    byte* s = ptr;
                    ptr += 2;
                    same = len = lst = 0;
                    // The extra step at y == SizeY flushes the column's last run.
                    for (y = 0; y <= Head.SizeY; y++) {
                        if (y < Head.SizeY) {
                            val = p[ layer ] & mask;
                        } else {
                            val = -1;
                        }
                        if (y > 0) {
                            if ((val != lst) || (same == 0xff)) {
                                if (same > 1) {
                                    *ptr++ = (byte)(0xff * lst / mask | 0x01); 
                                    *ptr++ = (byte)same;
                                } else {
                                    *ptr++ = (byte)(0xff * lst / mask & 0xfe); 
                                }
                                same = 0;
                                len++;
                            }
                        }
                        lst = val;
                        same++;
                        p += bitmap.SizeL;
                    }
                    *(short*)s = (short)len;
                    runcnt += (int)(ptr - s);
                }
            }
            return runcnt;
        }
        //----
        //総ランサイズ計算
        public unsafe int CulcXRun(CoreBitmapLayer bitmap, int layer, int mask)
        {
            // Counts, without writing, the bytes AddXRun would produce: 2 per row, plus 2 for a
            // run longer than one pixel and 1 for a single pixel. It also notes whether any masked
            // value differs from the pixel at (0, 0).
            int x, y;
            int len;
            int same;
            int val, lst;
            int first;
            int runcnt;
            bool diffent = false;
            runcnt = 0;
            fixed (byte* p1 = &bitmap.Bitmap[ 0 ]) {
                byte* p = p1 + bitmap.GetIndex( 0, 0, 0 );
                first = p[ layer ] & mask;
                for (y = 0; y < Head.SizeY; ++y) {
                    p = p1 + bitmap.GetIndex( 0, y, 0 );
                    same = len = lst = 0;
                    runcnt += 2;
                    for (x = 0; x <= Head.SizeX; x++) {
                        if (x < Head.SizeX) {
                            val = p[ layer ] & mask;
                            if (val != first) {
                                diffent = true;
                            }
                        } else {
                            val = -1;
                        }
                        if (x > 0) {
                            // Same split rule as AddXRun, so the count matches byte for byte; e.g.
                            // a 4-pixel row 5,5,5,9 adds 2 + 2 + 1 = 5.
                            if (val != lst || (same == 0xff)) {
                                if (same > 1) {
                                    runcnt += 2;
                                } else {
                                    runcnt++;
                                }
                                same = 0;
                                len++;
                            }
                        }
                        lst = val;
                        same++;
                        p += bitmap.SizeP;
                    }
                }
            }
            // A uniform channel reports 0, which makes Encode store it with direction 0.
            if (!diffent) {
                runcnt = 0;
            }
            return runcnt;
        }
        //----
        //総ランサイズ計算
        public unsafe int CulcYRun(CoreBitmapLayer bitmap, int layer, int mask)
        {
            // Column-order counterpart of CulcXRun, matching AddYRun's output size; the uniformity
            // result is the same in either order.
            int x, y;
            int len;
            int same;
            int val, lst;
            int first;
            int runcnt;
            bool diffent = false;
            runcnt = 0;
            fixed (byte* p1 = &bitmap.Bitmap[ 0 ]) {
                byte* p = p1 + bitmap.GetIndex( 0, 0, 0 );
                first = p[ layer ] & mask;
                for (x = 0; x < Head.SizeX; x++) {
                    p = p1 + bitmap.GetIndex( x, 0, 0 );
                    same = len = lst = 0;
                    runcnt += 2;
                    for (y = 0; y <= Head.SizeY; y++) {
                        if (y < Head.SizeY) {
                            val = p[ layer ] & mask;
                            if (val != first) {
                                diffent = true;
                            }
                        } else {
                            val = -1;
                        }
                        if (y > 0) {
                            if (val != lst || (same == 0xff)) {
                                if (same > 1) {
                                    runcnt += 2;
                                } else {
                                    runcnt++;
                                }
                                same = 0;
                                len++;
                            }
                        }
                        lst = val;
                        same++;
                        p += bitmap.SizeL;
                    }
                }
            }
            if (diffent == false) {
                runcnt = 0;
            }
            return runcnt;
        }
          //----
        //デコード
        public unsafe bool Decode(CoreBitmapLayer brushBitmap, int diagonal, int minLength)
        {
            // Returns false before touching Bitmap; Load lets SizeData 0 through, so a brush whose
            // channels were all uniform fails here.
            if (Head.SizeData <= 0 ||
                Head.SizeX <= 0 ||
                Head.SizeY <= 0) {
                return (false);
            }
            // The check after Setup confirms the last pixel's offset fits in Bitmap's buffer
            // before any write.
            Bitmap.Setup(Head.SizeX, Head.SizeY, 3, false);
            if (Data.Length <= 0 ||
                (long)(Head.SizeY - 1) * Bitmap.SizeL + (long)Head.SizeX * Bitmap.SizeP > Bitmap.Bitmap.Length) {
                return (false);
            }

            fixed (byte* bp = &Bitmap.Bitmap[0])
            fixed (byte* ap = &Data[0]) {
                byte* p = bp + Bitmap.GetIndex(0, 0, 0);
                // ptr runs across all channels; a channel with direction 0 consumes no bytes.
                byte* ptr = ap;
                byte* end = ap + Data.Length;
                for (int layer = 0; layer < 3; ++layer) {
                    int dir;
                    switch (layer) {
                        case 0: dir = Head.DirH; break;
                        case 1: dir = Head.DirT; break;
                        case 2: dir = Head.DirM; break;
                        default: dir = Head.DirM; break;
                    }
                    // Reset per channel before its runs are read.
                    ValMax[layer] = 0;
                    ValMin[layer] = 255;
                    if (dir != 0) {
                        int x, y;
                        int len;
                        int val, cnt;
                        if (dir == 1) {
                            for (y = 0; y < Head.SizeY; ++y) {
                                p = bp + Bitmap.GetIndex(0, y, 0);
                                // Every read is checked against the end of Data; a short stream
                                // returns false partway, leaving Bitmap partly written.
                                if (end - ptr < 2) {
                                    return (false);
                                }
                                // Run count for this row, read as the native 16-bit value the
                                // encoder wrote.
                                len = *(short*)ptr; ptr += 2;
                                x = 0;
                                for (int i = 0; i < len; i++) {
                                    if (ptr >= end) {
                                        return (false);
                                    }
                                    val = *ptr++;
                                    // Low bit set means a count byte follows; otherwise the run is
                                    // one pixel.
                                    if ((val & 0x01) != 0) {
                                        if (ptr >= end) {
                                            return (false);
                                        }
                                        cnt = *ptr++;
                                    } else {
                                        cnt = 1;
                                    }
                                    // Rejects a run past the row end, e.g. a count of 10 with 4
                                    // pixels left.
                                    if (cnt > Head.SizeX - x) {
                                        return (false);
                                    }
                                    // Restores the flag bit as 1, so decoded values are odd except
                                    // that stored 0 and 1 both give 0; e.g. stored 200 or 201 both
                                    // decode to 201.
                                    val |= 0x01;
                                    if (val == 1) {
                                        val = 0;
                                    }
                                    for (int xx = x; xx < x + cnt; xx++) {
                                        p[layer] = (byte)val;
                                        p += Bitmap.SizeP;
                                    }
                                    x += cnt;
                                    CoreMath.MinLimit(ref ValMax[layer], val);
                                    CoreMath.MaxLimit(ref ValMin[layer], val);
                                }
                            }
                        } else {
                            // Column order: same format, with p stepping down by SizeL and each
                            // column bounded by SizeY.
                            for (x = 0; x < Head.SizeX; ++x) {
                                p = bp + Bitmap.GetIndex(x, 0, 0);
                                if (end - ptr < 2) {
                                    return (false);
                                }
                                len = *(short*)ptr; ptr += 2;
                                y = 0;
                                for (int i = 0; i < len; i++) {
                                    if (ptr >= end) {
                                        return (false);
                                    }
                                    val = *ptr++;
                                    if ((val & 0x01) != 0) {
                                        if (ptr >= end) {
                                            return (false);
                                        }
                                        cnt = *ptr++;
                                    } else {
                                        cnt = 1;
                                    }
                                    if (cnt > Head.SizeY - y) {
                                        return (false);
                                    }
                                    val |= 0x01;
                                    if (val == 1) {
                                        val = 0;
                                    }
                                    for (int yy = y; yy < y + cnt; yy++) {
                                        p[layer] = (byte)val;
                                        p += Bitmap.SizeL;
                                    }
                                    y += cnt;
                                    CoreMath.MinLimit(ref ValMax[layer], val);
                                    CoreMath.MaxLimit(ref ValMin[layer], val);
                                }
                            }
                        }
                    }
                }
            }
            // Reached only when every stored channel decoded.
            ScaleBrush(brushBitmap, diagonal, minLength);
            return (true);
        }
        //----
        //スケール
        public unsafe void ScaleBrush(CoreBitmapLayer brushBitmap, int diagonal, int minLength)
        {
            // Scales so the output diagonal is about diagonal pixels: a 30x40 brush has diag 50,
            // so diagonal 100 gives 60x80. diag is kept at least 1 for the divisions below.
            int diag = (int)Math.Sqrt((double)(Head.SizeX * Head.SizeX) + (double)(Head.SizeY * Head.SizeY));
            diag = CoreMath.Max(diag, 1);
            int sizex = Head.SizeX * diagonal / diag;
            int sizey = Head.SizeY * diagonal / diag;
            CoreMath.MinLimit(ref sizex, minLength);
            CoreMath.MinLimit(ref sizey, minLength);
            CoreMath.MinLimit(ref sizex, 2);
            CoreMath.MinLimit(ref sizey, 2);
            // The output's channel 0 is zeroed, channel 1 takes the texture bitmap and channel 2
            // the BitmapM value less the BitmapH value.
            brushBitmap.Setup(sizex, sizey, 3, false);

            int texturex = 0, texturey = 0, holex = 0, holey = 0;
            BitmapM.Setup(sizex, sizey, 1, false);
            // The CopyCubic arguments 2, 1 and 0 follow the channels that DirM, DirT and DirH
            // describe.
            BitmapM.CopyCubic(Bitmap, 1, 0, null, 2, null, null);
            if (Head.DirT != 0) {
                // Moves from the stored size toward sizex by TextureZoom percent: 100 gives sizex;
                // 200 with 30 stored and 60 output gives 90.
                texturex = Head.SizeX +
                           (sizex - Head.SizeX) * Head.TextureZoom / 100;
                texturey = Head.SizeY +
                           (sizey - Head.SizeY) * Head.TextureZoom / 100;
                CoreMath.MinLimit(ref texturex, sizex);
                CoreMath.MinLimit(ref texturey, sizey);
                BitmapT.Setup(texturex, texturey, 1, false);
                BitmapT.CopyCubic(Bitmap, 1, 0, null, 1, null, null);
            }
            if (Head.DirH != 0) {
                // Hole size follows the same rule with HoleZoom.
                holex = Head.SizeX +
                        (sizex - Head.SizeX) * Head.HoleZoom / 100;
                holey = Head.SizeY +
                        (sizey - Head.SizeY) * Head.HoleZoom / 100;
                CoreMath.MinLimit(ref holex, sizex);
                CoreMath.MinLimit(ref holey, sizey);
                BitmapH.Setup(holex, holey, 1, false);
                BitmapH.CopyCubic(Bitmap, 1, 0, null, 0, null, null);
            }
            int x, y;
            int val1, val2;
            // Centres the output window in a larger bitmap; e.g. texture width 90 for output 60
            // starts reading at x 15. Used only when that channel exists.
            int shiftx1 = (texturex - sizex) / 2;
            int shifty1 = (texturey - sizey) / 2;
            int shiftx2 = (holex - sizex) / 2;
            int shifty2 = (holey - sizey) / 2;

            fixed (byte* bp = &brushBitmap.Bitmap[0])
            fixed (byte* massp = &BitmapM.Bitmap[0])
            fixed (byte* texturep = &BitmapT.Bitmap[0])
            fixed (byte* holep = &BitmapH.Bitmap[0]) {
                byte* p;
                byte* mp, tp = null, hp = null;
                for (y = 0; y < sizey; ++y) {
                    p = bp + brushBitmap.GetIndex(0, y, 0);
                    mp = massp + BitmapM.GetIndex(0, y, 0);
                    // texturex and holex stay 0 when their channel was not stored, so tp and hp
                    // are then never set or read.
                    if (texturex > 0) {
                        tp = texturep + BitmapT.GetIndex(shiftx1, shifty1 + y, 0);
                    }
                    if (holex > 0) {
                        hp = holep + BitmapH.GetIndex(shiftx2, shifty2 + y, 0);
                    }
                    for (x = 0; x < sizex; ++x) {
                        if (texturex > 0) {
                            val1 = *tp;
                        } else {
                            // Without a texture channel, output channel 1 is a flat 128.
                            val1 = 128;
                        }
                        if (holex > 0) {
                            // With a hole channel, H is subtracted from M; without one, M is used
                            // as is.
                            val2 = *mp - *hp;
                            CoreMath.MinLimit(ref val2, 0);
                        } else {
                            val2 = *mp;
                        }
                        p[0] = 0;
                        p[1] = (byte)val1;
                        p[2] = (byte)val2;
                        p += brushBitmap.SizeP;
                        mp += BitmapM.SizeP;
                        tp += BitmapT.SizeP;
                        hp += BitmapH.SizeP;
                    }
                }
            }
        }
        //----
        //素材データロード
        public bool Load(CoreFileData file, string filename, CoreBitmapLayer bitmap,
                         int diagonal, int minLength)
        {
            // Nine 32-bit header values in SaveCore's order; the seventh goes into padding and is
            // not used.
            int padding;
            if (file.LoadCache(filename) == false) {
                return (false);
            }
            file.InitPointer(0);
            Head.SizeData = file.GetInt32();
            Head.SizeX = file.GetInt32();
            Head.SizeY = file.GetInt32();
            Head.DirH = file.GetInt32();
            Head.DirT = file.GetInt32();
            Head.DirM = file.GetInt32();
            padding = file.GetInt32();
            Head.TextureZoom = file.GetInt32();
            Head.HoleZoom = file.GetInt32();
            // Accepts a size from 0 to 999999 that fits after the 36-byte header; Data is then
            // resized to exactly that and filled from offset 36.
            if (Head.SizeData >= 0 && Head.SizeData < 1000000 && 4 * 9 + Head.SizeData <= file.Size)
            {
                Array.Resize(ref Data, Head.SizeData);
                Array.Copy(file.Data, 4 * 9, Data, 0, Head.SizeData);
                // Decode also rescales into bitmap, so Load's result covers reading, decoding and
                // scaling.
                return (Decode(bitmap,diagonal,minLength));
            }
            else
            {
                return (false);
            }
        }
        //----
        //素材データセーブ
        public void SaveCore(CoreFileData filedata)
        {
            // Writes the nine-field layout Load reads, with 0 in the seventh slot, then the first
            // SizeData bytes of Data.
            filedata.InitPointer(0);
            filedata.SetInt32(Head.SizeData);
            filedata.SetInt32(Head.SizeX);
            filedata.SetInt32(Head.SizeY);
            filedata.SetInt32(Head.DirH);
            filedata.SetInt32(Head.DirT);
            filedata.SetInt32(Head.DirM);
            filedata.SetInt32(0);
            filedata.SetInt32(Head.TextureZoom);
            filedata.SetInt32(Head.HoleZoom);
            filedata.SetByteArray(Data, Head.SizeData, 0);
        }
    }
}
