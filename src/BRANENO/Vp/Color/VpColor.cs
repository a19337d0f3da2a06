/*
 * Retouches the B, G, R bytes of the shared canvas in place, pixel by pixel, in a fixed order. The
 * steps are an optional painter's colour map fitted to a grid sample of the canvas, a hue shift, a
 * foreground recolouring weighted by the focus layer, an edge contrast weighted by the edge layer,
 * and a final blend toward the result by Master. VpColorParam carries the tables and strengths,
 * and a table that is not valid leaves its step out or passes values through. TwinTable builds the
 * lightness tables used by both the map and the foreground.
 */
using System.Windows.Forms;
using System.Drawing;

using BRANENO.Lib.Bitmap;
using BRANENO.Lib.MathEx;
using BRANENO.Lib.Noise;
using BRANENO.Lib.File;
using BRANENO.Lib.Color;
using BRANENO.Lib.Table;
using BRANENO.Lib.Palette;
using BRANENO.Lib.ColorMap;
using BRANENO.Vp.Base;
using BRANENO.Lib.Abstract;

namespace BRANENO.Vp.Color
{
    /// <summary>
    /// Settings for one VpColor.Exe call. Master, WightMap/WightSkin, ForeHueWight and ForeHistgram
    /// are 1/256 strengths clamped where they are used. ShiftHue and ForeHue are in
    /// CoreColor.COLOR_HUE_RANGE units, and the tables are indexed by a byte value.
    /// </summary>
    public class VpColorParam:object
    {
        public VpCommonParam Common;
		public string Name;
		public int Master;
		public int WightMap;
		public int WightSkin;
		public int  ShiftHue;
		public int  TwinTblCx;
		public int  TwinTblCy;
		public int  ForeHue;
		public int  ForeHueWight;
		public int  ForeHistgram;
		public int  ForeTwinTblCx;
		public int  ForeTwinTblCy;
        public CoreTable TblMapR;
        public CoreTable TblMapG;
        public CoreTable TblMapB;
        public CoreTable TblMapS;
        public CoreTable TblMapL;
        public CoreTable TblMapL1;
        public CoreTable TblMapL2;
        public CoreTable TblShiftHue;
        public CoreTable TblEdgeWight;
        public CoreTable TblEdgeContrast;
        public CoreTable TblForeWight;
        public CoreTable TblForeR;
        public CoreTable TblForeG;
        public CoreTable TblForeB;
        public CoreTable TblForeS;
        public CoreTable TblForeL;
        public CoreTable TblForeL1;
        public CoreTable TblForeL2;
    }
    //カラーレタッチ作業領域
    public class VpColor:object
    {
        /// <summary>
        /// Added to the image ID to seed the colour map's optimisation, so the seed changes with
        /// the image.
        /// </summary>
        const int RandomMagic = 101;
        /// <summary>
        /// ColorHcl serves the hue shift, and Color (HSL) serves the histogram and foreground
        /// steps. These fields and TblHistL are overwritten by every Exe, so one instance should
        /// run one call at a time.
        /// </summary>
        private CoreColorXYZ ColorHcl = new CoreColorXYZ(CoreColorXYZ.COLOR_SPACE_HCL);
        private CoreColorXYZ Color = new CoreColorXYZ(CoreColorXYZ.COLOR_SPACE_HSL);
        private CoreColorMap ColorMap = new CoreColorMap();
        private CoreConstPalette ConstPalette = new CoreConstPalette();
        private CoreTable TblHistL = new CoreTable();

        //----
        // 色彩: 画家の色マップ "<Name>.cmp" と各テーブルで、レイヤー 0-2 の絵を塗り替える
        public unsafe void Exe(VpColorParam param)
        {
            CoreBitmapLayer canvas = param.Common.Canvas;
            CoreBitmapLayer abst = param.Common.Abstract;
            CoreFileData file = param.Common.FileData;
            // At master 0 every pixel would stay unchanged, so the pass is skipped; above 256
            // master is capped, and at 256 the retouched colour is written fully.
            int master = CoreMath.MinMax(param.Master, 0, 256);
            if (master <= 0) return;

            // 色マップ: キャッシュになければ使わない (前に読んだファイルのバイトを読まない)
            bool isMap = file.LoadCache(param.Name + ".cmp") && ColorMap.LoadCore(file);
            if (isMap)
            {
                ColorMap.SetTransTable(param.TblMapR, param.TblMapG, param.TblMapB, param.TblMapS,
                    TwinTable(param.TblMapL, param.TblMapL1, param.TblMapL2, param.TwinTblCx, param.TwinTblCy));
                ColorMap.InitSrc();
                fixed (byte* p0 = &canvas.Bitmap[0])
                {
                    for (int i = 0; i < CoreColorMap.SAMPLES; i++)
                    {
                        for (int j = 0; j < CoreColorMap.SAMPLES; j++)
                        {
                            // Samples SAMPLES x SAMPLES points on an even grid over the canvas and
                            // passes the stored B, G, R bytes as R, G, B.
                            byte* p = p0 + canvas.GetIndex(canvas.SizeX * j / CoreColorMap.SAMPLES, canvas.SizeY * i / CoreColorMap.SAMPLES, 0);
                            ColorMap.AddSrc(p[2], p[1], p[0]);
                        }
                    }
                }
                ColorMap.FixSrc();
                // The optimisation is seeded from ImageID plus RandomMagic.
                ColorMap.OptimizeMap(10000, (uint)(param.Common.ImageID + RandomMagic));
            }

            // 前景 (フォーカス別の重み) の明度テーブルとヒストグラムの平坦化
            bool isFore = param.TblForeWight.IsValid;
            CoreTable foreL = TwinTable(param.TblForeL, param.TblForeL1, param.TblForeL2, param.ForeTwinTblCx, param.ForeTwinTblCy);
            TblHistL.Init();
            // Without a histogram strength, TblHistL stays as Init left it.
            if (isFore && param.ForeHistgram > 0)
            {
                int[] hist = new int[256];
                fixed (byte* p0 = &canvas.Bitmap[0])
                {
                    for (int y = 0; y < canvas.SizeY; y++)
                    {
                        byte* p = p0 + canvas.GetIndex(0, y, 0);
                        for (int x = 0; x < canvas.SizeX; x++)
                        {
                            Color.SetRgb(p[2], p[1], p[0]);
                            // Builds a histogram of HSL lightness where each pixel counts by its
                            // foreground weight from the focus layer, so pixels with weight 0
                            // don't shape it.
                            hist[Color.L] += param.TblForeWight.Tbl[p[VpIF.LAYER_FOCUS]];
                            p += canvas.SizeP;
                        }
                    }
                }
                CoreTable flat = new CoreTable();
                flat.FlatHistgram(hist, 4, 0);
                int power = CoreMath.MinMax(param.ForeHistgram, 0, 256);
                for (int i = 0; i < 256; i++)
                {
                    // Blends the identity and the flattened curve by power/256; for example,
                    // i=100, flat 140 and power 128 give 100+40*128/256 = 120.
                    TblHistL.Tbl[i] = (byte)(i + (flat.Tbl[i] - i) * power / 256);
                }
            }

            // Skin weighting needs an abstract picture that has a skin layer.
            bool isSkin = abst.SizeX > 0 && abst.Layers > CoreAbstract.LAYER_SKIN;
            bool isEdge = param.TblEdgeWight.IsValid && param.TblEdgeContrast.IsValid;
            fixed (byte* p0 = &canvas.Bitmap[0], a0 = &abst.Bitmap[0])
            {
                for (int y = 0; y < canvas.SizeY; y++)
                {
                    // Cancellation is checked once per row, and a throw leaves the rows already
                    // done retouched.
                    param.Common.CancelToken.ThrowIfCancellationRequested();
                    byte* p = p0 + canvas.GetIndex(0, y, 0);
                    for (int x = 0; x < canvas.SizeX; x++)
                    {
                        int focus = p[VpIF.LAYER_FOCUS];
                        byte b = p[0], g = p[1], r = p[2];

                        // 色マップ (肌色の所は WightSkin)
                        if (isMap)
                        {
                            int wight = param.WightMap;
                            if (isSkin)
                            {
                                // The canvas coordinates are scaled down to the abstract picture's
                                // size to read its skin value.
                                int skin = a0[abst.GetIndex(x * abst.SizeX / canvas.SizeX, y * abst.SizeY / canvas.SizeY, CoreAbstract.LAYER_SKIN)];
                                // The weight moves from WightMap at skin 0 to WightSkin at skin
                                // 255. For example, 200 and 40 with skin 128 give 200 +
                                // (-160*128/255) = 120, which is then clamped to 0..256.
                                wight += (param.WightSkin - param.WightMap) * skin / 255;
                            }
                            ColorMap.Trans(ref r, ref g, ref b, CoreMath.MinMax(wight, 0, 256));
                        }

                        // 色相の移動
                        if (param.ShiftHue != 0)
                        {
                            int shift = param.ShiftHue;
                            // When TblShiftHue is valid, its entry for the focus value scales the
                            // shift by entry/256.
                            if (param.TblShiftHue.IsValid) shift = shift * param.TblShiftHue.Tbl[focus] / 256;
                            ColorHcl.SetRgb(r, g, b);
                            ColorHcl.SetHsl(CoreMath.Circular(ColorHcl.H + shift, CoreColor.COLOR_HUE_RANGE), ColorHcl.S, ColorHcl.L);
                            r = (byte)ColorHcl.R; g = (byte)ColorHcl.G; b = (byte)ColorHcl.B;
                        }

                        // 前景
                        int wf = isFore ? param.TblForeWight.Tbl[focus] : 0;
                        if (wf > 0)
                        {
                            int fr = param.TblForeR.IsValid ? param.TblForeR.Tbl[r] : r;
                            int fg = param.TblForeG.IsValid ? param.TblForeG.Tbl[g] : g;
                            int fb = param.TblForeB.IsValid ? param.TblForeB.Tbl[b] : b;
                            Color.SetRgb(fr, fg, fb);
                            int h = Color.H;
                            if (param.ForeHueWight > 0)
                            {
                                // dh is the signed hue difference toward ForeHue, taken the short
                                // way round the circle, in -range/2..range/2-1, so hues on either
                                // side of the wrap point don't swing the long way.
                                int dh = CoreMath.Circular(param.ForeHue - h + CoreColor.COLOR_HUE_RANGE / 2, CoreColor.COLOR_HUE_RANGE) - CoreColor.COLOR_HUE_RANGE / 2;
                                h = CoreMath.Circular(h + dh * CoreMath.MinMax(param.ForeHueWight, 0, 256) / 256, CoreColor.COLOR_HUE_RANGE);
                            }
                            int s = param.TblForeS.IsValid ? param.TblForeS.Tbl[Color.S] : Color.S;
                            // Lightness goes through the combined foreground table and then the
                            // histogram table.
                            int l = TblHistL.Tbl[foreL.Tbl[Color.L]];
                            Color.SetHsl(h, s, l);
                            // Blends toward the recoloured pixel by wf/256, after clamping the
                            // converted values to bytes.
                            r = (byte)(r + (CoreMath.MinMax(Color.R, 0, 255) - r) * wf / 256);
                            g = (byte)(g + (CoreMath.MinMax(Color.G, 0, 255) - g) * wf / 256);
                            b = (byte)(b + (CoreMath.MinMax(Color.B, 0, 255) - b) * wf / 256);
                        }

                        // エッジのコントラスト
                        if (isEdge)
                        {
                            int we = param.TblEdgeWight.Tbl[p[VpIF.LAYER_EDGE]];
                            r = (byte)(r + (param.TblEdgeContrast.Tbl[r] - r) * we / 256);
                            g = (byte)(g + (param.TblEdgeContrast.Tbl[g] - g) * we / 256);
                            b = (byte)(b + (param.TblEdgeContrast.Tbl[b] - b) * we / 256);
                        }

                        // 全体の強さ
                        p[0] = (byte)(p[0] + (b - p[0]) * master / 256);
                        p[1] = (byte)(p[1] + (g - p[1]) * master / 256);
                        p[2] = (byte)(p[2] + (r - p[2]) * master / 256);
                        p += canvas.SizeP;
                    }
                }
            }
        }

        // 明度テーブル: tbl に、暗部 tbl1 と明部 tbl2 を (cx, cy) でつないだ二重テーブルを重ねる (無効なものは素通し)
        private CoreTable TwinTable(CoreTable tbl, CoreTable tbl1, CoreTable tbl2, int cx, int cy)
        {
            CoreTable result = new CoreTable();
            CoreTable flat = new CoreTable();
            CoreTable twin = new CoreTable();
            // The twin table is built only when one half is valid; a missing half is replaced by
            // the untouched new table flat.
            if (tbl1.IsValid || tbl2.IsValid)
            {
                twin.Connect(tbl1.IsValid ? tbl1.Tbl : flat.Tbl, tbl2.IsValid ? tbl2.Tbl : flat.Tbl,
                    (byte)CoreMath.MinMax(cx, 1, 255), (byte)CoreMath.MinMax(cy, 0, 255));
            }
            for (int i = 0; i < 256; i++)
            {
                // tbl is applied first, and twin maps its output.
                result.Tbl[i] = twin.Tbl[tbl.IsValid ? tbl.Tbl[i] : i];
            }
            // The result is valid when any of the three inputs is, so the caller applies it
            // whenever any of them is set.
            result.IsValid = tbl.IsValid || tbl1.IsValid || tbl2.IsValid;
            return result;
        }
    }
}   
