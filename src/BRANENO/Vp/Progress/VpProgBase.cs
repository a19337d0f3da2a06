/*
 * Draws a mosaic into the destination layer by splitting a rectangle into quarters again and
 * again. Setup binds the destination and a colour source, which is the destination itself when no
 * source is given, and prepares the focus layer. Exe or Flat then turns a 0–100 percentage into
 * depth limits and a focus threshold and starts Devide at level 0. Devide shares the Area field
 * with its own recursive calls, and each cell that stops splitting is filled with the source
 * colour at its centre.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Geometric;
using BRANENO.Lib.Table;
using BRANENO.Vp.Base;

namespace BRANENO.Vp.Progress
{
    public class VpProgBase
    {
        private CoreBitmapLayer Source = new CoreBitmapLayer(0);
        private CoreBitmapLayer Abstract = new CoreBitmapLayer(0);
        private CoreBitmapLayer Canvas;
        private CoreRect Area = new CoreRect();
        private CoreTable TblProgress = new CoreTable();
        /// <summary>
        /// 前準備
        /// </summary>
        public void Setup(CoreBitmapLayer dst, CoreBitmapLayer src, CoreBitmapLayer abst)
        {
            Canvas = dst;
            if ( src != null ) Source.Setup(src); else Source.Setup(dst);
            // With a focus source, Blur runs on its focus layer with SizeR / 8 as first argument.
            // Without one, Abstract keeps its initial setup, yet Exe still reads it whenever its
            // threshold is positive.
            if ( abst != null ) { Abstract.Setup(abst); Abstract.Blur(Abstract.SizeR / 8, (int)OrAbstractField.Focus, 9, null); }
            TblProgress.Sigmoid( 0.02, 0, 0, 1);
        }
        private int LevelMin,LevelMax,ThFocus;
        /// <summary>
        /// 実行
        /// </summary>
        public void Exe(int persent)
        {
            // Worked values: 0 gives LevelMin 1, LevelMax 1, ThFocus 128; 50 gives 3, 4 (7*50/100
            // truncates to 3) and 32; 100 gives 5, 8 and -64, a threshold Devide ignores because
            // it tests focus only when ThFocus is positive.
            LevelMin = 1 + 4 * persent / 100;
            LevelMax = 1 + 7 * persent / 100;
            ThFocus = 128 - 192 * persent / 100;
            Area.Set(0, 0, Canvas.SizeX, Canvas.SizeY);
            this.Devide( 0 );
        }
        /// <summary>
        /// 実行
        /// </summary>
        public void Flat(int persent)
        {
            // A threshold of 0 switches off the focus test, so cells split evenly until level
            // exceeds LevelMax or a side is 2 pixels or less; percentage 0 stops at level 2 with
            // 16 cells.
            LevelMin = 1;
            LevelMax = 1 + 8 * persent / 100;
            ThFocus = 0;
            Area.Set(0, 0, Canvas.SizeX, Canvas.SizeY);
            this.Devide( 0 );
        }
        /// <summary>
        /// 再帰処理
        /// </summary>
        public unsafe void Devide(int level)
        {
            int x, y;
            // Corners are copied to locals because each recursive call overwrites the shared Area;
            // the four children are rebuilt from these copies.
            int x1 = Area.x1;
            int y1 = Area.y1;
            int x2 = Area.x2;
            int y2 = Area.y2;
            int CenterX = Area.CenterX();
            int CenterY = Area.CenterY();
            int SubX1 = x1 + (x2 - x1) * 10 / 100;
            int SubY1 = y1 + (y2 - y1) * 10 / 100;
            int SubX2 = x1 + (x2 - x1) * 90 / 100;
            int SubY2 = y1 + (y2 - y1) * 90 / 100;
            
            bool HitFlag = false;

            // Below LevelMin a cell always splits; from there it is filled when depth passes
            // LevelMax, when it is too thin to split, or when its mean focus is under ThFocus.
            if ( level >= LevelMin )
            {
                if ( level > LevelMax || Area.Width() <= 2 || Area.Height() <= 2 ) HitFlag = true;
                else if ( ThFocus > 0 )
                {
                    fixed (byte* pt = &Abstract.Bitmap[0])
                    {
                        // Five points (centre plus the 10%/90% corners) are scaled into Abstract
                        // coordinates and averaged, e.g. CenterX 400 on an 800-wide canvas reads
                        // column 100 of a 200-wide Abstract.
                        int Focus = ( pt[ Abstract.GetIndex( Abstract.SizeX * CenterX / Canvas.SizeX, Abstract.SizeY * CenterY / Canvas.SizeY, 7 ) ] + pt[ Abstract.GetIndex( Abstract.SizeX * SubX1 / Canvas.SizeX, Abstract.SizeY * SubY1 / Canvas.SizeY, 7 ) ] + pt[ Abstract.GetIndex( Abstract.SizeX * SubX2 / Canvas.SizeX, Abstract.SizeY * SubY1 / Canvas.SizeY, 7 ) ] + pt[ Abstract.GetIndex( Abstract.SizeX * SubX1 / Canvas.SizeX, Abstract.SizeY * SubY2 / Canvas.SizeY, 7 ) ] + pt[ Abstract.GetIndex( Abstract.SizeX * SubX2 / Canvas.SizeX, Abstract.SizeY * SubY2 / Canvas.SizeY, 7 ) ] ) / 5;
                        if ( Focus < ThFocus ) HitFlag = true;
                    }
                }
            }
            if (HitFlag)
            {
                fixed ( byte *dt = &Canvas.Bitmap[ 0 ], st = &Source.Bitmap[ 0 ] )
                {
                    byte* ptDt;
                    byte* ptSt = st + Source.GetIndex( Source.SizeX * CenterX / Canvas.SizeX, Source.SizeY * CenterY / Canvas.SizeY, 0 );
                    byte oR = ptSt[ 2 ];
                    byte oG = ptSt[ 1 ];
                    byte oB = ptSt[ 0 ];
                    // Filling is half-open (x1..x2-1, y1..y2-1), so cells sharing a centre line do
                    // not overwrite each other.
                    for ( y = y1; y < y2; y++ )
                    {
                        ptDt = dt + Canvas.GetIndex( x1, y, 0 );
                        for (x = x1; x < x2; x++)
                        {
                            ptDt[ 0 ] = oB;
                            ptDt[ 1 ] = oG;
                            ptDt[ 2 ] = oR;
                            ptDt += Canvas.SizeP;
                        }
                    }
                }
                return;
            }
            else
            {
                Area.Set( x1, y1, CenterX, CenterY );
                Devide( level + 1 );
                Area.Set( CenterX, y1, x2, CenterY );
                Devide( level + 1 );
                Area.Set( x1, CenterY, CenterX, y2 );
                Devide( level + 1 );
                Area.Set( CenterX, CenterY, x2, y2 );
                Devide( level + 1 );
            }
        }
    }
}
