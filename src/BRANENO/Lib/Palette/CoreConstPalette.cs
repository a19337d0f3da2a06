using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Clustering;
using BRANENO.Lib.Color;

namespace BRANENO.Lib.Palette
{
    //definition of constant palette ---------------
    public class CoreConstPalette
    {
        public const int CONST_PALETTE_RANGE = 43;           //for const palette
        private int[] CONST_PALETTE_THL = new int[] { 15, 59, 105, 151, 197, 241, 256 };

        public CoreColorXYZ Color = new CoreColorXYZ(1);

        public int[] PalR = new int[256];
        public int[] PalG = new int[256];
        public int[] PalB = new int[256];
        public byte[] CodeWight = new byte[256];

        public CoreConstPalette()
        {
            //定数パレットを準備
            for (int i = 0; i < CONST_PALETTE_RANGE; i++)
            {
                int l = 0;
                int h = 0;
                int s = 0;
                if (i >= 1)
                {
                    if (i < 5)
                    {
                        l = CONST_PALETTE_THL[0] + ((128 * (CONST_PALETTE_THL[1] - CONST_PALETTE_THL[0])) >> 8);
                        if (i == 1)
                            h = s = 0;
                        else
                        {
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
                    s = 170;
                    int hh = MathEx.CoreMath.Circular((h + 21) / 42, 6);
                    h = hh * 42;
                    code = 13 + hh;
                }
                else
                {
                    s = 255;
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
                code = 42;
                h = s = 0;
                l = 255;
            }
            Color.SetRgb(PalR[code], PalG[code], PalB[code]);
            return (code);
        }

        public void SetCodeWight(int code, byte wight, bool isFirst = false)
        {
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
        public byte[] Data = new byte[8];

        public int NumberOfColor;
        public int NumberOfPalette;
        public int[] PalR = new int[256];
        public int[] PalG = new int[256];
        public int[] PalB = new int[256];
        public int[] PalH = new int[256];
        public int[] PalS = new int[256];
        public int[] PalL = new int[256];
        public int BackCode;
        public int MaxDistance;

        public int[] Histgram = new int[256];
        public byte[,] Distance = new byte[256, 256];

        private CoreColorXYZ Color = new CoreColorXYZ(1);
        private CoreClustering Cluster = new CoreClustering();
        private CoreConstPalette ConstPalette = new CoreConstPalette();
        public int GetCode(int r, int g, int b)
        {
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
            return (Distance[code1, code2]);
        }

    }   //class
}       //namespace
