/*
 * Renders debug views into a region of a CoreBitmapLayer: images fitted to their aspect ratio,
 * palette-coded channels, and 256-entry tables as graphs. Setup chooses the region RectScreen.
 * Each image method first fits RectObj inside it for the object's size, fills the rest with a
 * checkerboard through MakeBackground, then writes pixels within RectObj. TransPosScreenToBitmap
 * maps a point through the last RectObj, so it refers to the most recently displayed object.
 */
using System;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Geometric;
using BRANENO.Lib.MathEx;

namespace BRANENO.Lib.Debug
{
    //! Debug用モニタクラス
    public class CoreMonitor
    {
        public CoreBitmapLayer Screen;

        public CoreRect RectScreen = new CoreRect();      //! モニタスクリーン。
        /// <summary>
        /// Recomputed by each image method and read afterwards by TransPosScreenToBitmap.
        /// </summary>
        public CoreRect RectObj = new CoreRect();     //! オブジェのアスペクト比を保ったスクリーン。

        public int SizeObjX = 0;
        public int SizeObjY = 0;

        /// <summary>
        /// A given rect is copied and clamped to 0 and the screen's size; without one, the whole
        /// screen is used.
        /// </summary>
        public void Setup(CoreBitmapLayer screen, CoreRect rect = null)
        {
            Screen = screen;
            if (rect != null)
            {
                RectScreen.Set(rect);
                CoreMath.MinLimit(ref  RectScreen.x1, 0);
                CoreMath.MaxLimit(ref  RectScreen.x2, Screen.SizeX);
                CoreMath.MinLimit(ref  RectScreen.y1, 0);
                CoreMath.MaxLimit(ref  RectScreen.y2, Screen.SizeY);
            }
            else
            {
                RectScreen.Set(0, 0, Screen.SizeX, Screen.SizeY);
            }
            RectObj.Set(RectScreen);
        }

        //============================================================================================
        //  入力ビットマップ (RGB.)
        //============================================================================================
        public unsafe void DispBitmapRGB(CoreBitmapLayer obj, int index = 0)
        {
            SizeObjX = obj.SizeX;
            SizeObjY = obj.SizeY;
            RectObj.Set(RectScreen);
            RectObj.CorrectProportion(obj.SizeX, obj.SizeY);
            MakeBackground();
            Screen.CopyNearest(obj, 3, 0, RectObj, index, null);
        }

        //============================================================================================
        //  入力ビットマップ (アルファ)
        //============================================================================================
        public unsafe void DispBitmapAlpha(CoreBitmapLayer obj, int index = 0)
        {
            SizeObjX = obj.SizeX;
            SizeObjY = obj.SizeY;
            RectObj.Set(RectScreen);
            RectObj.CorrectProportion(obj.SizeX, obj.SizeY);
            MakeBackground();
            Screen.CopyNearest(obj, 1, 0, RectObj, index, null);
            Screen.CopyChannel(1, 0, 1, RectObj);
            Screen.CopyChannel(2, 0, 1, RectObj);
        }

        //============================================================================================
        //  入力ビットマップ
        //============================================================================================
        public unsafe void DispBitmapPal(CoreBitmapLayer obj, int index, int[] palR, int[] palG, int[] palB)
        {
            // Samples obj nearest-neighbour by hand and colours each pixel through the three
            // palettes. Each palette needs an entry for every byte code that occurs.
            SizeObjX = obj.SizeX;
            SizeObjY = obj.SizeY;
            RectObj.Set(RectScreen);
            RectObj.CorrectProportion(obj.SizeX, obj.SizeY);
            MakeBackground();

            int x;
            int y;
            int objXs;
            int objYs;
            byte code;
            fixed (byte* v = &Screen.Bitmap[0])
            fixed (byte* u = &obj.Bitmap[0])
            {
                for (y = RectScreen.y1; y < RectScreen.y2; ++y)
                {
                    byte* pv = v + Screen.GetIndex(RectScreen.x1, y, 0);
                    for (x = RectScreen.x1; x < RectScreen.x2; ++x)
                    {
                        if (RectObj.In(x, y) == true)
                        {
                            // Maps a screen pixel to its source pixel by ratio. Example: obj 100
                            // wide and RectObj starting at 50 with width 200; x = 150 gives 100 *
                            // 100 / 200 = 50.
                            objXs = obj.SizeX * (x - RectObj.x1) / RectObj.Width();
                            objYs = obj.SizeY * (y - RectObj.y1) / RectObj.Height();
                            byte* pu = u + obj.GetIndex(objXs, objYs, 0);
                            // The byte at offset index within the source pixel is used as the
                            // palette code.
                            code = pu[index];
                            pv[CoreBitmapLayer.RED] = (byte)palR[code];
                            pv[CoreBitmapLayer.GREEN] = (byte)palG[code];
                            pv[CoreBitmapLayer.BLUE] = (byte)palB[code];
                        }
                        // Advances for every pixel, inside RectObj or not, so pv stays on column
                        // x.
                        pv += Screen.SizeP;
                    }
                }
            }
        }

        //============================================================================================
        //  透明部分の背景作成作成
        //============================================================================================
        public unsafe void MakeBackground()
        {
            int x;
            int y;
            // Square size is a fortieth of the longer side, but at least 4 pixels; an 800x600
            // region gives 20.
            int size = System.Math.Max(4, (System.Math.Max(RectScreen.Width(), RectScreen.Height()) / 40));
            byte vr;
            byte vg;
            byte vb;
            fixed (byte* v = &Screen.Bitmap[0])
            {
                for (y = RectScreen.y1; y < RectScreen.y2; ++y)
                {
                    byte* pv = v + Screen.GetIndex(RectScreen.x1, y, 0);

                    for (x = RectScreen.x1; x < RectScreen.x2; ++x)
                    {
                        if (RectObj.In(x, y) == false)
                        {
                            // Squares alternate grey 128 and white 255 by absolute coordinates, so
                            // the pattern lines up with the screen origin rather than with
                            // RectScreen.
                            if ((x / size) % 2 == ((y / size) % 2))
                            {
                                vb = vg = vr = 128;
                            }
                            else
                            {
                                vb = vg = vr = 255;
                            }

                            pv[CoreBitmapLayer.RED] = vr;
                            pv[CoreBitmapLayer.GREEN] = vg;
                            pv[CoreBitmapLayer.BLUE] = vb;
                        }
                        pv += Screen.SizeP;
                    }
                }
            }
        }

        //============================================================================================
        //  表示関数テーブル
        //============================================================================================
        public unsafe void DispTable(byte[] table)
        {
            // Plots a 256-entry table over RectScreen. Each column maps to a table index and each
            // row to a value, from 0 at the top rising towards 256 at the bottom.
            int x;
            int y;
            int tableX;
            int value;
            byte vb;
            byte vg;
            byte vr;
            fixed (byte* v = &Screen.Bitmap[0])
            {
                for (y = RectScreen.y1; y < RectScreen.y2; ++y)
                {
                    // Row value; the table is compared against it for every pixel in this row.
                    value = (256 * (y - RectScreen.y1)) / RectScreen.Height();
                    byte* pv = v + Screen.GetIndex(RectScreen.x1, y, 0);

                    for (x = RectScreen.x1; x < RectScreen.x2; ++x)
                    {
                        vr = vg = vb = 0;

                        //	斜め線表示。
                        if ((256 * (x - RectScreen.x1)) / RectScreen.Width() == ((256 * (y - RectScreen.y1)) / RectScreen.Height()))
                        {
                            // Blue where the column's index equals the row's value, drawing the
                            // identity line.
                            vb = 255;
                        }
                        else
                        {
                            //	テーブルを模した通過エリア表示。
                            tableX = (256 * (x - RectScreen.x1)) / RectScreen.Width();
                            // Red where the entry is at least the row value, so red fills down
                            // from the top to each entry's value. Example: a region 512 wide gives
                            // tableX = column / 2.
                            if (table[tableX] >= value)
                            {
                                vr = 255;
                            }
                        }

                        pv[CoreBitmapLayer.RED] = vr;
                        pv[CoreBitmapLayer.GREEN] = vg;
                        pv[CoreBitmapLayer.BLUE] = vb;
                        pv += Screen.SizeP;
                    }
                }
            }
        }

        public void TransPosScreenToBitmap(ref CorePointSt pos)
        {
            // Converts a screen point to 0..9999 units within RectObj, clamped to that range.
            // Example: RectObj starting at x 100 with width 200; x 200 gives 5000.
            pos.x = CoreMath.MinMax(10000 * (pos.x - RectObj.x1) / RectObj.Width(), 0, 9999);
            pos.y = CoreMath.MinMax(10000 * (pos.y - RectObj.y1) / RectObj.Height(), 0, 9999);
            // Flips y so that the bottom of the image is 0 and the top is 9999.
            pos.y = 9999 - pos.y;
        }
    }
}
