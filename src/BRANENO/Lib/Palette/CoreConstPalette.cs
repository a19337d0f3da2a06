/*
 * Maps colours to small integer codes. CoreConstPalette builds a fixed 43-colour palette from
 * bands of lightness, hue and saturation, and its SetHsl quantizes any HSL colour to one code of
 * that layout. CorePalette.Setup builds a picture's palette in one of two ways: by clustering
 * sampled pixels in XYZ space, or by picking the picture's most frequent constant-palette colours.
 * It then appends a white back code and fills the HSL and distance tables. GetCode and MakeCode
 * label pixels through the same clustering, MakeBackCode can pick the back code from the border,
 * and PaintCode writes palette colours back into the RGB layers.
 */
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Clustering;
using BRANENO.Lib.Color;

namespace BRANENO.Lib.Palette
{
    //definition of constant palette ---------------
    public class CoreConstPalette
    {
        /// <summary>
        /// Codes 0..42 are laid out as follows: 0 is black, 1-4 and 5-11 are the two dark bands,
        /// 12-30 the middle band, 31-37 and 38-41 the two light bands, and 42 is white; in each
        /// band the first code is grey.
        /// </summary>
        public const int CONST_PALETTE_RANGE = 43;           //for const palette
        /// <summary>
        /// Lightness thresholds that separate the bands in SetHsl; each band's palette colour takes
        /// the lightness halfway into it.
        /// </summary>
        private int[] CONST_PALETTE_THL = new int[] { 15, 59, 105, 151, 197, 241, 256 };

        /// <summary>
        /// Converter used to build the palette; it is also left holding the colour of the last code
        /// SetHsl returned.
        /// </summary>
        public CoreColorXYZ Color = new CoreColorXYZ(1);

        public int[] PalR = new int[256];
        public int[] PalG = new int[256];
        public int[] PalB = new int[256];
        /// <summary>
        /// Per-code weight set by SetCodeWight; the constructor leaves every code it does not name
        /// at 0.
        /// </summary>
        public byte[] CodeWight = new byte[256];

        public CoreConstPalette()
        {
            //定数パレットを準備
            for (int i = 0; i < CONST_PALETTE_RANGE; i++)
            {
                int l = 0;
                int h = 0;
                int s = 0;
                // Code 0 keeps h, s and l at 0, which is black.
                if (i >= 1)
                {
                    if (i < 5)
                    {
                        // Halfway into the band: 15 + (128·(59 - 15) >> 8) = 15 + 22 = 37; the
                        // other dark and light bands give 82, 174 and 219 the same way.
                        l = CONST_PALETTE_THL[0] + ((128 * (CONST_PALETTE_THL[1] - CONST_PALETTE_THL[0])) >> 8);
                        if (i == 1)
                            h = s = 0;
                        else
                        {
                            // Codes 2-4 take hues 0, 84 and 168 at full saturation.
                            h = (i - 2) * 84;
                            s = 255;
                        }
                    }
                    else if (i < 12)
                    {
                        l = CONST_PALETTE_THL[1] + ((128 * (CONST_PALETTE_THL[2] - CONST_PALETTE_THL[1])) >> 8);
                        if (i == 5)
                            h = s = 0;
                        else
                        {
                            // Codes 6-11 take six hues 42 apart.
                            h = (i - 6) * 42;
                            s = 255;
                        }
                    }
                    else if (i < 31)
                    {
                        l = 128;
                        if (i == 12)
                            h = s = 0;
                        else if (i < 19)
                        {
                            // Codes 13-18 take six hues at saturation 170; codes 19-30 take twelve
                            // hues 21 apart at full saturation.
                            h = (i - 13) * 42;
                            s = 170;
                        }
                        else
                        {
                            h = (i - 19) * 21;
                            s = 255;
                        }
                    }
                    else if (i < 38)
                    {
                        l = CONST_PALETTE_THL[3] + ((128 * (CONST_PALETTE_THL[4] - CONST_PALETTE_THL[3])) >> 8);
                        if (i == 31)
                            h = s = 0;
                        else
                        {
                            h = (i - 32) * 42;
                            s = 255;
                        }
                    }
                    else if (i < 42)
                    {
                        l = CONST_PALETTE_THL[4] + ((128 * (CONST_PALETTE_THL[5] - CONST_PALETTE_THL[4])) >> 8);
                        if (i == 38)
                            h = s = 0;
                        else
                        {
                            h = (i - 39) * 84;
                            s = 255;
                        }
                    }
                    else
                        l = 255;
                }

                // The 0-255 values go through Color's TblXyzToHsl tables before SetHsl, and the
                // resulting RGB is stored for the code.
                h = Color.TblXyzToHslH[h];
                l = Color.TblXyzToHslL[l];
                s = Color.TblXyzToHslS[s];
                Color.SetHsl(h, s, l);
                PalR[i] = Color.R;
                PalG[i] = Color.G;
                PalB[i] = Color.B;
            }

            //記述用カラーの微調整(白、黒、赤を見やすく)

            SetCodeWight(2, 255, true);		//赤を賞目して、255
            SetCodeWight(6, 255);
            SetCodeWight(7, 128);
            SetCodeWight(12, 128);
            SetCodeWight(13, 255);
            SetCodeWight(14, 255);
            SetCodeWight(20, 128);
            SetCodeWight(31, 128);
            SetCodeWight(32, 255);
            SetCodeWight(33, 255);
            SetCodeWight(38, 128);
            SetCodeWight(39, 255);
            SetCodeWight(40, 128);
            SetCodeWight(41, 128);
            SetCodeWight(42, 128);
        }

        //*****************************************************************
        // 定数コード生成
        //*****************************************************************

        public int SetHsl(int h, int s, int l)
        {
            // Picks the band holding l, then the hue step nearest h, or that band's grey when s is
            // below 64. Example: l = 100, s = 200, h = 100 falls in the second band (59 ≤ l < 105)
            // and gives hh = (100 + 21) / 42 = 2, so code 8.
            int code;

            if (l < CONST_PALETTE_THL[0])
            {
                code = h = l = s = 0;
            }
            else if (l < CONST_PALETTE_THL[1])
            {
                l = CONST_PALETTE_THL[0] + ((128 * (CONST_PALETTE_THL[1] - CONST_PALETTE_THL[0])) >> 8);
                if (s < 64)
                {
                    h = s = 0;
                    code = 1;
                }
                else
                {
                    s = 255;
                    // Adding half a step rounds h to the nearest of three hues 84 apart; Circular
                    // is given the count of 3 steps.
                    int hh = MathEx.CoreMath.Circular((h + 42) / 84, 3);
                    h = hh * 84;
                    code = 2 + hh;
                }
            }
            else if (l < CONST_PALETTE_THL[2])
            {
                l = CONST_PALETTE_THL[1] + ((128 * (CONST_PALETTE_THL[2] - CONST_PALETTE_THL[1])) >> 8);
                if (s < 64)
                {
                    h = s = 0;
                    code = 5;
                }
                else
                {
                    s = 255;
                    int hh = MathEx.CoreMath.Circular((h + 21) / 42, 6);
                    h = hh * 42;
                    code = 6 + hh;
                }
            }
            else if (l < CONST_PALETTE_THL[3])
            {
                l = 128;
                if (s < 64)
                {
                    h = s = 0;
                    code = 12;
                }
                else if (s < 160)
                {
                    // Saturation 64..159 maps to the six-hue row at 170; 160 and above maps to the
                    // twelve-hue row at full saturation.
                    s = 170;
                    int hh = MathEx.CoreMath.Circular((h + 21) / 42, 6);
                    h = hh * 42;
                    code = 13 + hh;
                }
                else
                {
                    s = 255;
                    // Twelve hues 21 apart: h = 100 gives (100 + 10) / 21 = 5, so code 24.
                    int hh = MathEx.CoreMath.Circular((h + 10) / 21, 12);
                    h = hh * 21;
                    code = 19 + hh;
                }
            }
            else if (l < CONST_PALETTE_THL[4])
            {
                l = CONST_PALETTE_THL[3] + ((128 * (CONST_PALETTE_THL[4] - CONST_PALETTE_THL[3])) >> 8);
                if (s < 64)
                {
                    code = 31;
                    h = s = 0;
                }
                else
                {
                    s = 255;
                    int hh = MathEx.CoreMath.Circular((h + 21) / 42, 6);
                    h = hh * 42;
                    code = 32 + hh;
                }
            }
            else if (l < CONST_PALETTE_THL[5])
            {
                l = CONST_PALETTE_THL[4] + ((128 * (CONST_PALETTE_THL[5] - CONST_PALETTE_THL[4])) >> 8);
                if (s < 64)
                {
                    code = 38;
                    h = s = 0;
                }
                else
                {
                    s = 255;
                    int hh = MathEx.CoreMath.Circular((h + 42) / 84, 3);
                    h = hh * 84;
                    code = 39 + hh;
                }
            }
            else
            {
                // Any l of 241 and above is white, code 42, whatever h and s are.
                code = 42;
                h = s = 0;
                l = 255;
            }
            // Color is left holding the stored RGB of the chosen code.
            Color.SetRgb(PalR[code], PalG[code], PalB[code]);
            return (code);
        }

        public void SetCodeWight(int code, byte wight, bool isFirst = false)
        {
            // Out-of-range codes are clamped into 0..42 rather than rejected. isFirst clears every
            // weight first, so the first call of a set starts from all zeros.
            MathEx.CoreMath.MinMaxLimit(ref code, 0, CONST_PALETTE_RANGE - 1);
            if (isFirst)
            {
                for (int i = 0; i < CONST_PALETTE_RANGE; i++)
                {
                    CodeWight[i] = 0;
                }
            }
            CodeWight[code] = wight;
        }
    }

    /// <summary>
    /// Holds Setup's settings together with a bitmap, code and focus layer indices, and spot sizes.
    /// </summary>
    public class CorePaletteParam
    {
        public CoreBitmapLayer Bitmap;
        public int NumberOfColor;
        public int LayerR;
        public int LayerG;
        public int LayerB;
        public int LayerCode;
        public int LayerFocus;
        public int Step;
        public int MinDist;
        public int Loops;
        public int Merge;
        public int Reso;
        public bool UseConstPalette;
        public int SpotSizeMin;
        public int SpotSizeMax;
        public BRANENO.Lib.Table.CoreTable TblSpotSize;
    }
    //----------------------------------------------

    public class CorePalette
    {
        /// <summary>
        /// Buffer for one sample: bytes 0-2 take a colour's X, Y and Z before it goes to Cluster,
        /// and every call reuses it.
        /// </summary>
        public byte[] Data = new byte[8];

        public int NumberOfColor;
        public int NumberOfPalette;
        /// <summary>
        /// Palette colours per code; Setup sets entries 0..NumberOfPalette - 1, the last being the
        /// white back code.
        /// </summary>
        public int[] PalR = new int[256];
        public int[] PalG = new int[256];
        public int[] PalB = new int[256];
        public int[] PalH = new int[256];
        public int[] PalS = new int[256];
        public int[] PalL = new int[256];
        /// <summary>
        /// Code that PaintCode paints white. Setup sets it to NumberOfColor; MakeBackCode, and
        /// MakeCode with a mask, can change it.
        /// </summary>
        public int BackCode;
        /// <summary>
        /// Largest code-to-code distance found by Setup, taken before the table entries are capped
        /// at 255.
        /// </summary>
        public int MaxDistance;

        /// <summary>
        /// Pixel count per code, reset by Setup and counted by MakeCode.
        /// </summary>
        public int[] Histgram = new int[256];
        public byte[,] Distance = new byte[256, 256];

        private CoreColorXYZ Color = new CoreColorXYZ(1);
        private CoreClustering Cluster = new CoreClustering();
        private CoreConstPalette ConstPalette = new CoreConstPalette();
        //----
        // builds the palette of a picture: its colours (every step-th pixel of layers R, G, B)
        // clustered in XYZ space into at most numberOfColor codes (samples nearer than minDist
        // count once; loops, merge and reso go to the clustering), or with useConstPalette the
        // numberOfColor constant-palette colours most frequent in it. Code NumberOfColor is left
        // for the back (white); NumberOfPalette counts it.
        public unsafe void Setup(
            CoreBitmapLayer bitmap,
            int numberOfColor,
            int layerR,
            int layerG,
            int layerB,
            int step,
            int minDist,
            int loops,
            int merge,
            int reso,
            bool useConstPalette)
        {
            // Capped at 254 colours, so with the back code appended at index NumberOfColor every
            // code fits a byte layer and the 256-entry tables.
            numberOfColor = MathEx.CoreMath.MinMax(numberOfColor, 2, 254);
            step = MathEx.CoreMath.Max(1, step);
            int i, j, x, y;
            // Samples are every step-th pixel in each direction, rounded up: a 100 by 50 picture
            // with step 3 gives 34·17 = 578.
            int numSample = ((bitmap.SizeX + step - 1) / step) * ((bitmap.SizeY + step - 1) / step);
            if (bitmap.Size <= 0 || numSample <= 0)
                numSample = 0;

            if (useConstPalette)
            {
                // Per constant code, the number of sampled pixels that SetHsl maps to it.
                int[] count = new int[CoreConstPalette.CONST_PALETTE_RANGE];
                if (numSample > 0)
                {
                    fixed (byte* pSrc = &bitmap.Bitmap[0])
                    {
                        for (y = 0; y < bitmap.SizeY; y += step)
                        {
                            byte* p = pSrc + bitmap.GetIndex(0, y);
                            for (x = 0; x < bitmap.SizeX; x += step)
                            {
                                Color.SetRgb(p[layerR], p[layerG], p[layerB]);
                                count[ConstPalette.SetHsl(Color.HH, Color.SS, Color.LL)]++;
                                // Moves p on by step pixels of SizeP bytes each.
                                p += bitmap.SizeP * step;
                            }
                        }
                    }
                }
                int[] order = new int[CoreConstPalette.CONST_PALETTE_RANGE];
                for (i = 0; i < order.Length; i++)
                    order[i] = i;
                // Puts the most frequent codes first, with the lower code first on a tie.
                System.Array.Sort(order, (a, b) => count[a] != count[b] ? count[b] - count[a] : a - b);
                int n = 0;
                // Takes codes in that order up to numberOfColor, stopping at the first code no
                // pixel took, but always takes at least 2. A picture of one constant colour gets
                // that code plus the lowest-numbered code with no pixels.
                while (n < order.Length && n < numberOfColor && (count[order[n]] > 0 || n < 2))
                    n++;
                Cluster.Setup(3, n, 0, 10, 0);
                for (i = 0; i < n; i++)
                {
                    int c = order[i];
                    Color.SetRgb(ConstPalette.PalR[c], ConstPalette.PalG[c], ConstPalette.PalB[c]);
                    Data[0] = (byte)Color.X;
                    Data[1] = (byte)Color.Y;
                    Data[2] = (byte)Color.Z;
                    // Each chosen constant colour becomes cluster i in XYZ, and palette entry i
                    // takes its exact RGB, so codes are positions in this order, not
                    // constant-palette codes.
                    Cluster.SetFixed(i, Data);
                    PalR[i] = ConstPalette.PalR[c];
                    PalG[i] = ConstPalette.PalG[c];
                    PalB[i] = ConstPalette.PalB[c];
                }
                Cluster.Optimize();
                NumberOfColor = n;
            }
            else
            {
                // Every sample is added before Exe, and NumberOfColor is then the cluster count
                // Exe leaves.
                Cluster.Setup(3, 0, numberOfColor, numSample, minDist, 3);
                if (numSample > 0)
                {
                    fixed (byte* pSrc = &bitmap.Bitmap[0])
                    {
                        for (y = 0; y < bitmap.SizeY; y += step)
                        {
                            byte* p = pSrc + bitmap.GetIndex(0, y);
                            for (x = 0; x < bitmap.SizeX; x += step)
                            {
                                Color.SetRgb(p[layerR], p[layerG], p[layerB]);
                                Data[0] = (byte)Color.X;
                                Data[1] = (byte)Color.Y;
                                Data[2] = (byte)Color.Z;
                                Cluster.AddSample(Data);
                                p += bitmap.SizeP * step;
                            }
                        }
                    }
                }
                Cluster.Exe(MathEx.CoreMath.Max(1, loops), merge, reso);
                NumberOfColor = Cluster.NumberOfCluster;

                // each code's colour: the mean of the picture's colours that take it
                long[] sumR = new long[NumberOfColor];
                // The sums are long so that many sampled bytes cannot overflow them.
                long[] sumG = new long[NumberOfColor];
                long[] sumB = new long[NumberOfColor];
                int[] num = new int[NumberOfColor];
                if (numSample > 0)
                {
                    fixed (byte* pSrc = &bitmap.Bitmap[0])
                    {
                        for (y = 0; y < bitmap.SizeY; y += step)
                        {
                            byte* p = pSrc + bitmap.GetIndex(0, y);
                            for (x = 0; x < bitmap.SizeX; x += step)
                            {
                                // Each sample is labelled again with GetCode, so a code's colour
                                // is the RGB mean of the pixels the finished clustering assigns to
                                // it; this can differ from the cluster centre.
                                int c = GetCode(p[layerR], p[layerG], p[layerB]);
                                sumR[c] += p[layerR];
                                sumG[c] += p[layerG];
                                sumB[c] += p[layerB];
                                num[c]++;
                                p += bitmap.SizeP * step;
                            }
                        }
                    }
                }
                for (i = 0; i < NumberOfColor; i++)
                {
                    if (num[i] > 0)
                    {
                        PalR[i] = (int)(sumR[i] / num[i]);
                        PalG[i] = (int)(sumG[i] / num[i]);
                        PalB[i] = (int)(sumB[i] / num[i]);
                    }
                    else
                    {
                        // A code that no sample took falls back to its cluster centre converted
                        // from XYZ and clamped to 0..255.
                        Color.SetXyz(Cluster.GetCluster(i, 0), Cluster.GetCluster(i, 1), Cluster.GetCluster(i, 2));
                        PalR[i] = MathEx.CoreMath.MinMax(Color.R, 0, 255);
                        PalG[i] = MathEx.CoreMath.MinMax(Color.G, 0, 255);
                        PalB[i] = MathEx.CoreMath.MinMax(Color.B, 0, 255);
                    }
                }
            }

            // the back code
            PalR[NumberOfColor] = PalG[NumberOfColor] = PalB[NumberOfColor] = 255;
            // NumberOfPalette counts the back code; BackCode is reset here even if MakeBackCode
            // set it before.
            NumberOfPalette = NumberOfColor + 1;
            BackCode = NumberOfColor;
            // H, S and L of every entry are read from Color after SetRgb, and the histogram is
            // cleared for MakeCode.
            for (i = 0; i < NumberOfPalette; i++)
            {
                Color.SetRgb(PalR[i], PalG[i], PalB[i]);
                PalH[i] = Color.H;
                PalS[i] = Color.S;
                PalL[i] = Color.L;
                Histgram[i] = 0;
            }

            // distance of every two codes in XYZ space, 0-255
            MaxDistance = 0;
            for (i = 0; i < NumberOfPalette; i++)
            {
                Color.SetRgb(PalR[i], PalG[i], PalB[i]);
                for (j = 0; j < NumberOfPalette; j++)
                {
                    // Color.Distance is measured from the colour set for row i, and its square
                    // root is truncated; MaxDistance keeps the largest value, while the byte table
                    // caps entries at 255.
                    int d = (int)System.Math.Sqrt(Color.Distance(PalR[j], PalG[j], PalB[j]));
                    MaxDistance = MathEx.CoreMath.Max(MaxDistance, d);
                    Distance[i, j] = (byte)MathEx.CoreMath.Min(255, d);
                }
            }
        }

        //----
        // the back code: the code most frequent along the picture's border (lowest on a tie)
        public unsafe void MakeBackCode(CoreBitmapLayer bitmap, int layerCode)
        {
            // An empty bitmap leaves BackCode unchanged.
            if (bitmap.Size <= 0)
                return;
            int[] count = new int[256];
            int x, y;
            fixed (byte* pSrc = &bitmap.Bitmap[0])
            {
                for (x = 0; x < bitmap.SizeX; x++)
                {
                    // The top and bottom rows include the corners; the size checks stop a one-row
                    // or one-column picture from counting the same pixels twice.
                    count[pSrc[bitmap.GetIndex(x, 0, layerCode)]]++;
                    if (bitmap.SizeY > 1)
                        count[pSrc[bitmap.GetIndex(x, bitmap.SizeY - 1, layerCode)]]++;
                }
                // The side columns skip the first and last rows, which are already counted, so a 3
                // by 3 picture counts 3 + 3 + 1 + 1 = 8 border pixels.
                for (y = 1; y < bitmap.SizeY - 1; y++)
                {
                    count[pSrc[bitmap.GetIndex(0, y, layerCode)]]++;
                    if (bitmap.SizeX > 1)
                        count[pSrc[bitmap.GetIndex(bitmap.SizeX - 1, y, layerCode)]]++;
                }
            }
            int best = 0;
            // Only a strictly larger count replaces best, so the lowest code wins a tie.
            for (int c = 1; c < 256; c++)
            {
                if (count[c] > count[best])
                    best = c;
            }
            BackCode = best;
        }

        public int GetCode(int r, int g, int b)
        {
            // Needs Setup first: the label comes from the clustering Setup built.
            Color.SetRgb(r, g, b);
            Data[0] = (byte)Color.X;
            Data[1] = (byte)Color.Y;
            Data[2] = (byte)Color.Z;
            return (Cluster.GetLabel(Data));
        }

        public unsafe void MakeCode(
            CoreBitmapLayer bitmap,
            int layerCode,
            int layerR,
            int layerG,
            int layerB,
            int layerMask = -1)
        {
            // Only the NumberOfPalette entries that Setup made are cleared here.
            for (int i = 0; i < NumberOfPalette; i++)
            {
                Histgram[i] = 0;
            }

            fixed (byte* pSrc = &bitmap.Bitmap[0])
            {
                for (int y = 0; y < bitmap.SizeY; y++)
                {
                    byte* p = pSrc + bitmap.GetIndex(0, y);
                    for (int x = 0; x < bitmap.SizeX; x++)
                    {
                        int code;
                        // With no mask (layerMask < 0) every pixel is labelled. With a mask,
                        // pixels whose mask byte is 0 get code NumberOfColor, and BackCode is set
                        // to it after the pass.
                        if (layerMask < 0 || p[layerMask] > 0)
                        {
                            Color.SetRgb(p[layerR], p[layerG], p[layerB]);
                            Data[0] = (byte)Color.X;
                            Data[1] = (byte)Color.Y;
                            Data[2] = (byte)Color.Z;
                            code = Cluster.GetLabel(Data);
                        }
                        else
                            code = NumberOfColor;

                        // The code goes into the pixel's code layer, so the same buffer holds both
                        // colours and codes.
                        p[layerCode] = (byte)(code);
                        Histgram[code]++;
                        p += bitmap.SizeP;
                    }
                }
                if (layerMask >= 0)
                    BackCode = NumberOfColor;
            }

        }

        public unsafe void PaintCode(
            CoreBitmapLayer bitmap,
            int layerCode,
            int layerR,
            int layerG,
            int layerB)
        {
            fixed (byte* pSrc = &bitmap.Bitmap[0])
            {
                for (int y = 0; y < bitmap.SizeY; y++)
                {
                    byte* p = pSrc + bitmap.GetIndex(0, y);
                    for (int x = 0; x < bitmap.SizeX; x++)
                    {
                        // Reads codes written by MakeCode or set by hand: BackCode pixels are
                        // painted pure white whatever PalR holds, and other codes take their
                        // palette RGB.
                        int code = p[layerCode];
                        if (code != BackCode)
                        {
                            p[layerR] = (byte)PalR[code];
                            p[layerG] = (byte)PalG[code];
                            p[layerB] = (byte)PalB[code];
                        }
                        else
                        {
                            p[layerR] = 255;
                            p[layerG] = 255;
                            p[layerB] = 255;
                        }
                        p += bitmap.SizeP;
                    }
                }
            }
        }

        // CLUT カラー距離の取得

        public byte GetDistance(int code1, int code2)
        {
            // Holds for codes below NumberOfPalette, the rows and columns that Setup filled.
            return (Distance[code1, code2]);
        }

    }   //class
}       //namespace
