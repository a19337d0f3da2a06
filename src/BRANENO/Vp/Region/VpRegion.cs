/*
 * Splits a layer into 4-connected areas of equal region code and records, for each area, its
 * horizontal runs, bounding box, average colour, focus, edge and texture, and how much it touches
 * the image border. Exe chooses the canvas or the abstract layer, along with the matching channel
 * offsets from the two enums, and resets the work layer. It scans for unmarked pixels and calls
 * RegionFill, which marks pixels through its seed stack and RegionFillSearch. The area touching
 * the border most supplies BackColor. On the canvas, Paint and Blur then reuse the recorded runs
 * to recolour or enlarge each area.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Geometric;
using BRANENO.Lib.Color;
using BRANENO.Lib.Table;
using BRANENO.Vp.Base;

namespace BRANENO.Vp.Base
{
    /// <summary>
    /// 領域処理が読むキャンバスのレイヤー番地 (VpIF.LAYER_*)
    /// </summary>
    public enum OrBitmapField
    {
        /// <summary>
        /// Channel offsets inside a canvas pixel, used when IsReal is true.
        /// </summary>
        Blue = VpIF.LAYER_SRC_B,
        Green = VpIF.LAYER_SRC_G,
        Red = VpIF.LAYER_SRC_R,
        RegionCode = VpIF.LAYER_CODE,
        Edge = VpIF.LAYER_EDGE,
        Tex = VpIF.LAYER_TEXTURE,
        Focus = VpIF.LAYER_FOCUS,
        Work = VpIF.LAYER_WORK1
    }
    /// <summary>
    /// 領域処理が読むアブストラクトのレイヤー番地 (CoreAbstract.LAYER_*)
    /// </summary>
    public enum OrAbstractField
    {
        /// <summary>
        /// Channel offsets inside an abstract pixel, used when IsReal is false.
        /// </summary>
        Blue = BRANENO.Lib.Abstract.CoreAbstract.LAYER_BLUE,
        Green = BRANENO.Lib.Abstract.CoreAbstract.LAYER_GREEN,
        Red = BRANENO.Lib.Abstract.CoreAbstract.LAYER_RED,
        RegionCode = BRANENO.Lib.Abstract.CoreAbstract.LAYER_CODE,
        Edge = BRANENO.Lib.Abstract.CoreAbstract.LAYER_EDGE,
        Tex = BRANENO.Lib.Abstract.CoreAbstract.LAYER_TEXTURE,
        Focus = BRANENO.Lib.Abstract.CoreAbstract.LAYER_FOCUS,
        Work = BRANENO.Lib.Abstract.CoreAbstract.LAYER_WORK1
    }
}

namespace BRANENO.Vp.Region
{
    /// <summary>
    /// VpRegion用パラメータ
    /// </summary>
    public class VpRegionParam
    {
        /// <summary>
        /// Common supplies the canvas, the abstract layer and the cancellation token. Func is a
        /// mask of FUNC_BIT_* values, and TblWight, when valid, maps a region's average focus to a
        /// Paint blend weight.
        /// </summary>
        public VpCommonParam Common;
        public int Func;
        public CoreTable TblWight;
    }
    public partial class VpRegion
    {
        /// <summary>
        /// クラス定数値
        /// </summary>
        public const int BIT_DONE = 0x80;
        public const int BIT_OBJ  = 0x40;
        public const int BIT_PROC = 0x20;
        /// <summary>
        /// Exe runs Paint and then Blur for each bit set in Func, and only when IsReal is true.
        /// </summary>
        public const int FUNC_BIT_NON   = 0x00;
        public const int FUNC_BIT_PAINT = 0x01;
        public const int FUNC_BIT_BLUR  = 0x02;

        /// <summary>
        /// 外部から参照するフィールド
        /// </summary>
        public VpRegionSt[] Region = new VpRegionSt[ 100 ];
        public int NumberOfRegion;
        /// <summary>
        /// Runs of region i occupy Stroke[IndexStroke] up to, but not including,
        /// IndexStroke+NumberOfStroke, because each fill appends its runs in one block. Region
        /// grows by 100 entries and Stroke and Seed by 1000 through Array.Resize.
        /// </summary>
        public CoreStrokeSt[] Stroke = new CoreStrokeSt[ 100 ];
        public int NumberOfStroke;
        public CorePointSt[] Seed = new CorePointSt[ 100 ];
        public int NumberOfSeed;
        public CoreBitmapLayer Target;
        public bool IsReal;
        /// <summary>
        /// Copied from Target at the start of Exe. SizeP is the byte step from one pixel to the
        /// next and SizeL the step to the next row, as the pointer walks use them.
        /// </summary>
        public int SizeX,SizeY,SizeP,SizeL,SizeR,IndexCode;
        public int IndexFocus,IndexEdge,IndexTex,IndexRed,IndexGreen,IndexBlue,IndexWork;
        public CoreRect Boundary = new CoreRect();
        public CoreColorSt BackColor;
        /// <summary>
        /// Index of the region with the most border contact; BackColor is copied from that region
        /// after the scan.
        /// </summary>
        public int BackIndex;
        /// <summary>
        /// Each region adds its pixel count at its own average focus value.
        /// </summary>
        public int[] HistgramFocus = new int[ 256 ];
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public VpRegion(bool isReal)
        {
            IsReal = isReal;
        }
        /// <summary>
        /// Largest border-contact score so far in this run; it is reset to 0 before the scan.
        /// </summary>
        private int MaxOutside;
        /// <summary>
        /// 実行処理
        /// </summary>
        public unsafe void Exe(VpRegionParam param)
        {
            NumberOfRegion = NumberOfStroke = 0;
            if ( IsReal )
            {
                Target = param.Common.Canvas;
                IndexCode = (int)OrBitmapField.RegionCode;
                IndexFocus = (int)OrBitmapField.Focus;
                IndexEdge = (int)OrBitmapField.Edge;
                IndexTex = (int)OrBitmapField.Tex;
                IndexRed = (int)OrBitmapField.Red;
                IndexGreen = (int)OrBitmapField.Green;
                IndexBlue = (int)OrBitmapField.Blue;
                IndexWork = (int)OrBitmapField.Work;
            }
            else
            {
                Target = param.Common.Abstract;
                IndexCode = (int)OrAbstractField.RegionCode;
                IndexFocus = (int)OrAbstractField.Focus;
                IndexEdge = (int)OrAbstractField.Edge;
                IndexTex = (int)OrAbstractField.Tex;
                IndexRed = (int)OrAbstractField.Red;
                IndexGreen = (int)OrAbstractField.Green;
                IndexBlue = (int)OrAbstractField.Blue;
                IndexWork = (int)OrAbstractField.Work;
            }
            SizeX = Target.SizeX;
            SizeY = Target.SizeY;
            SizeL = Target.SizeL;
            SizeP = Target.SizeP;
            SizeR = Target.SizeR;
            BackIndex = 0;
            MaxOutside = 0;
            NumberOfRegion = NumberOfStroke = 0;

            int x,y,t;
            for (x = 0; x < 256; x++) HistgramFocus[x] = 0;

            // The work layer holds the BIT_DONE marks, so it is set to 0 before the scan starts.
            Target.Set( 0, IndexWork, null);
            fixed ( byte *SrcPt = &Target.Bitmap[ 0 ] )
            {
                byte *SrcReadPt;
                // Rows are visited from both ends toward the middle. With SizeY 5, y runs 0..2 and
                // covers rows 0/4, 1/3 and 2/2; the second look at row 2 finds BIT_DONE already
                // set and starts nothing.
                for(y=0;y<=SizeY/2;y++)
                {
                    for(x=0;x<SizeX;x++)
                    {
                        SrcReadPt = SrcPt + Target.GetIndex(x,y,0);
                        // An unmarked pixel starts a new region with its own code. RegionFill
                        // marks every pixel it reaches, so no pixel is counted in two regions.
                        if( ( SrcReadPt[ IndexWork ] & BIT_DONE ) == 0 )
                            RegionFill( x, y, SrcReadPt[ IndexCode ] );
                        t = SizeY - 1 - y;
                        SrcReadPt = SrcPt + Target.GetIndex(x,t,0);
                        if( ( SrcReadPt[ IndexWork ] & BIT_DONE ) == 0 )
                            RegionFill( x, t, SrcReadPt[ IndexCode ] );
                    }
                }
            }
            BackColor.R = Region[ BackIndex ].R;
            BackColor.G = Region[ BackIndex ].G;
            BackColor.B = Region[ BackIndex ].B;
            BackColor.A = Region[ BackIndex ].A;
            // Cancellation is checked once, after labelling and before the optional Paint and Blur
            // passes.
            param.Common.CancelToken.ThrowIfCancellationRequested();
            if ( IsReal )
            {
                if ( ( param.Func & FUNC_BIT_PAINT ) != 0 ) this.Paint( param );
                if ( ( param.Func & FUNC_BIT_BLUR ) != 0 ) this.Blur( param );
            }
        }
        /// <summary>
        /// 指定点を含む同一コードの連結領域を塗りつぶし、ストロークと領域情報を記録する
        /// </summary>
        public unsafe void RegionFill(int x, int y, int code)
        {
            int x1, x2, xs, n, outside;
            int pixels = 0;
            long sr = 0, sg = 0, sb = 0, sf = 0, se = 0, st = 0;

            // The slot is committed only by the NumberOfRegion++ at the end, so a call that covers
            // no pixels leaves it to be overwritten.
            if ( NumberOfRegion >= Region.Length ) Array.Resize( ref Region, NumberOfRegion + 100 );
            Region[ NumberOfRegion ].IndexStroke = NumberOfStroke;
            Boundary.InitBound();
            outside = 0;
            // Seeds form a last-in, first-out stack that restarts from the given point on each
            // call.
            NumberOfSeed = 1;
            Seed[ 0 ].x = x;
            Seed[ 0 ].y = y;
            fixed ( byte *SrcPt = &Target.Bitmap[ 0 ] )
            {
                while ( NumberOfSeed > 0 )
                {
                    NumberOfSeed--;
                    xs = Seed[ NumberOfSeed ].x;
                    y = Seed[ NumberOfSeed ].y;
                    byte *p0 = SrcPt + Target.GetIndex( xs, y, 0 );
                    // One run can be seeded from both the row above and the row below; this test
                    // drops the copy that arrives after the run is already filled.
                    if ( ( p0[ IndexWork ] & BIT_DONE ) != 0 ) continue;
                    // 左右の端を探す
                    byte *p = p0;
                    // The walk moves left while the next pixel is unmarked and has the same code,
                    // so x1 ends on the leftmost match. For example, codes equal at 3..7 with xs 5
                    // give x1 3, and the right walk gives x2 7.
                    for ( x1 = xs; x1 > 0; x1-- )
                    {
                        p -= SizeP;
                        if ( ( p[ IndexWork ] & BIT_DONE ) != 0 || p[ IndexCode ] != code ) break;
                    }
                    p = p0;
                    for ( x2 = xs; x2 < SizeX - 1; x2++ )
                    {
                        p += SizeP;
                        if ( ( p[ IndexWork ] & BIT_DONE ) != 0 || p[ IndexCode ] != code ) break;
                    }
                    // 記録して集計
                    p = SrcPt + Target.GetIndex( x1, y, 0 );
                    // Each pixel of the run is marked and its channels are added to long sums,
                    // which become averages at the end.
                    for ( n = x1; n <= x2; n++ )
                    {
                        p[ IndexWork ] |= BIT_DONE;
                        sr += p[ IndexRed ];
                        sg += p[ IndexGreen ];
                        sb += p[ IndexBlue ];
                        sf += p[ IndexFocus ];
                        se += p[ IndexEdge ];
                        st += p[ IndexTex ];
                        p += SizeP;
                    }
                    pixels += x2 - x1 + 1;
                    // Border score: 1 for touching the left edge, 1 for the right edge, and the
                    // whole run length on the top or bottom row. A region filling a 10x10 image
                    // scores 10*2 + 10 + 10 = 40.
                    if ( x1 == 0 ) outside++;
                    if ( x2 == SizeX - 1 ) outside++;
                    if ( y == 0 || y == SizeY - 1 ) outside += x2 - x1 + 1;
                    Boundary.SetBound( x1, y );
                    Boundary.SetBound( x2, y );
                    if ( NumberOfStroke >= Stroke.Length ) Array.Resize( ref Stroke, NumberOfStroke + 1000 );
                    Stroke[ NumberOfStroke ].x1 = x1;
                    Stroke[ NumberOfStroke ].x2 = x2;
                    Stroke[ NumberOfStroke ].y = y;
                    NumberOfStroke++;
                    // 上下の行から続きの種を拾う
                    if ( y > 0 ) RegionFillSearch( x1, x2, y - 1, code );
                    if ( y < SizeY - 1 ) RegionFillSearch( x1, x2, y + 1, code );
                }
            }
            // This guard keeps the averages below from dividing by zero.
            if ( pixels <= 0 ) return;
            Boundary.FixBound();
            Region[ NumberOfRegion ].NumberOfStroke = NumberOfStroke - Region[ NumberOfRegion ].IndexStroke;
            Region[ NumberOfRegion ].Pixels = pixels;
            Region[ NumberOfRegion ].x1 = Boundary.x1;
            Region[ NumberOfRegion ].y1 = Boundary.y1;
            Region[ NumberOfRegion ].x2 = Boundary.x2;
            Region[ NumberOfRegion ].y2 = Boundary.y2;
            // Averages truncate; for example, a red sum of 1000 over 3 pixels gives 333.
            Region[ NumberOfRegion ].R = (byte)( sr / pixels );
            Region[ NumberOfRegion ].G = (byte)( sg / pixels );
            Region[ NumberOfRegion ].B = (byte)( sb / pixels );
            Region[ NumberOfRegion ].A = 255;
            Region[ NumberOfRegion ].Code = (byte)code;
            Region[ NumberOfRegion ].Focus = (byte)( sf / pixels );
            Region[ NumberOfRegion ].Edge = (byte)( se / pixels );
            Region[ NumberOfRegion ].Texture = (byte)( st / pixels );
            HistgramFocus[ Region[ NumberOfRegion ].Focus ] += pixels;
            // 画像の縁に最も多く接する領域を背景とする
            if ( outside > MaxOutside )
            {
                MaxOutside = outside;
                BackIndex = NumberOfRegion;
            }
            NumberOfRegion++;
        }
        /// <summary>
        /// 指定点から左右に自領域探し
        /// </summary>
        public unsafe void RegionFillSearch(int x1, int x2, int y, int code)
        {
            int x;
            // readFlag stays true while inside a run of unmarked same-code pixels, so one seed is
            // pushed per run. Matches at 2..4 and 7..9 push seeds at 2 and 7.
            bool readFlag = false;
            fixed ( byte *SrcPt = &Target.Bitmap[ 0 ] )
            {
                byte* SrcReadPt = SrcPt + Target.GetIndex(x1,y,0);
                for (x = x1; x <= x2; x++)
                {
                    if ( ! readFlag )
                    {
                        if ( ( SrcReadPt[ IndexWork ] & BIT_DONE ) == 0 && SrcReadPt[ IndexCode ] == code )
                        {
                            readFlag = true;
                            if ( NumberOfSeed >= Seed.Length) Array.Resize( ref Seed, NumberOfSeed + 1000 );
                            Seed[NumberOfSeed].x = x;
                            Seed[NumberOfSeed].y = y;
                            NumberOfSeed++;
                        }
                    }
                    else
                    {
                        if ( ( SrcReadPt[ IndexWork ] & BIT_DONE ) != 0 || SrcReadPt [ IndexCode ] != code ) readFlag= false;
                    }
                    SrcReadPt += SizeP;
                }
            }
        }
        /// <summary>
        /// Recolours each region through its runs, writing bytes 2, 1 and 0 as red, green and blue.
        /// With a valid TblWight a pixel moves toward the region average by (Tbl[focus]+1)/256: for
        /// example, channel 100, average 200 and entry 127 give 100 + 100*128/256 = 150. Otherwise
        /// the pixel takes the average.
        /// </summary>
        public unsafe void Paint( VpRegionParam param )
        {
            if (IsReal)
            {
                int i,x,y,wight,R,G,B;

                fixed ( byte *SrcPt = &Target.Bitmap[ 0 ] )
                {
                    byte *SrcReadPt;

                    for ( i = 0; i < NumberOfRegion; i++)
                    {
                        R = Region[ i ].R;
                        G = Region[ i ].G;
                        B = Region[ i ].B;
                        if ( param.TblWight.IsValid )
                        {
                            wight = param.TblWight.Tbl[ Region[ i ].Focus ] + 1;
                            for ( y = Region[ i ].IndexStroke; y < Region[ i ].IndexStroke + Region[ i ].NumberOfStroke; y++ )
                            {
                                SrcReadPt = SrcPt + Target.GetIndex(Stroke[ y ].x1,Stroke[ y ].y,0);
                                for ( x = Stroke[ y ].x1; x <= Stroke[ y ].x2; x++ )
                                {
                                    SrcReadPt[ 2 ] = (byte)( SrcReadPt[ 2 ] + ( ( R - SrcReadPt[ 2 ] ) * wight / 256 ) );
                                    SrcReadPt[ 1 ] = (byte)( SrcReadPt[ 1 ] + ( ( G - SrcReadPt[ 1 ] ) * wight / 256 ) );
                                    SrcReadPt[ 0 ] = (byte)( SrcReadPt[ 0 ] + ( ( B - SrcReadPt[ 0 ] ) * wight / 256 ) );
                                    SrcReadPt += SizeP;
                                }
                            }
                        }
                        else
                        {
                            for ( y = Region[ i ].IndexStroke; y < Region[ i ].IndexStroke + Region[ i ].NumberOfStroke; y++ )
                            {
                                SrcReadPt = SrcPt + Target.GetIndex(Stroke[ y ].x1,Stroke[ y ].y,0);
                                for ( x = Stroke[ y ].x1; x <= Stroke[ y ].x2; x++ )
                                {
                                    SrcReadPt[ 2 ] = (byte)R;
                                    SrcReadPt[ 1 ] = (byte)G;
                                    SrcReadPt[ 0 ] = (byte)B;
                                    SrcReadPt += SizeP;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Draws each region enlarged over its own surroundings. The bounding box grows by a
        /// sixteenth of its width and height on each side, and each pixel of the grown box is
        /// mapped back into the original box. The region's colour there, bilinearly interpolated,
        /// is blended over the pixel.
        /// </summary>
        public unsafe void Blur( VpRegionParam param )
        {
            int i,x,y,ix,iy,ibx,iby;
            int rD,gD,bD;
            int rD0,gD0,bD0,rD10,gD10,bD10;
            int rD1Wk,gD1Wk,bD1Wk;
            CoreRect RectOrg = new CoreRect();
            CoreRect RectBlur = new CoreRect();
            if ( IsReal )
            {
                fixed ( byte *SrcPt = &Target.Bitmap[ 0 ] )
                {
                    byte *SrcReadPt;
                    for ( i = 0; i < NumberOfRegion; i++)
                    {
                        RectOrg.Set( Region[ i ].x1, Region[ i ].y1, Region[ i ].x2, Region[ i ].y2 );
                        RectBlur.x1 = RectOrg.x1 - RectOrg.Width() / 16;
                        RectBlur.y1 = RectOrg.y1 - RectOrg.Height() / 16;
                        RectBlur.x2 = RectOrg.x2 + RectOrg.Width() / 16;
                        RectBlur.y2 = RectOrg.y2 + RectOrg.Height() / 16;
                        // Inside the original box the work layer is reset and then set to 255 on
                        // this region's runs, so only its own pixels are sampled below.
                        Target.Set( 0, (int)OrBitmapField.Work, RectOrg );
                        for ( y = Region[ i ].IndexStroke; y < Region[ i ].IndexStroke + Region[ i ].NumberOfStroke; y++ )
                        {
                            SrcReadPt = SrcPt + Target.GetIndex(Stroke[ y ].x1,Stroke[ y ].y,(int)OrBitmapField.Work);
                            for ( x = Stroke[ y ].x1; x <= Stroke[ y ].x2; x++ )
                            {
                                *SrcReadPt = 255;
                                SrcReadPt += SizeP;
                            }
                        }
                        rD1Wk = 200;
                        gD1Wk = 200;
                        bD1Wk = 200;
                        for ( y = RectBlur.y1; y < RectBlur.y2; y++ )
                        {
                            // Rows and columns of the grown box that lie outside the image are
                            // skipped.
                            if ( y < 0 || y >= SizeY ) continue;
                            // The mapping uses 8 fractional bits: the high part is the source
                            // offset and the low byte is the blend fraction. With original x
                            // 100..164 and grown x 96..168, x 133 gives 256*64*37/72 = 8419, which
                            // is source column 132 with fraction 227/256.
                            iy = ( 256 * ( RectOrg.y2 - RectOrg.y1 ) * ( y - RectBlur.y1 ) / ( RectBlur.y2 - RectBlur.y1 ) );
                            iby = iy & 0xFF;
                            iy = iy / 256 + RectOrg.y1;
                            for ( x = RectBlur.x1; x < RectBlur.x2; x++ )
                            {
                                if ( x < 0 || x >= SizeX ) continue;
                                ix = ( 256 * ( RectOrg.x2 - RectOrg.x1 ) * ( x - RectBlur.x1 ) / ( RectBlur.x2 - RectBlur.x1 ) );
                                ibx = ix & 0xFF;
                                ix = ix / 256 + RectOrg.x1;
                                SrcReadPt = SrcPt + Target.GetIndex(ix,iy,0);
                                if ( SrcReadPt[ (int)OrBitmapField.Work ] == 0 ) continue;
                                // Interpolates along x on the sampled row and on the next row
                                // (SizeL ahead), then along y between the two results.
                                rD0 = SrcReadPt[ 2 ] + ( ( SrcReadPt[ SizeP + 2 ] - SrcReadPt[ 2 ] ) * ibx / 256 );
                                gD0 = SrcReadPt[ 1 ] + ( ( SrcReadPt[ SizeP + 1 ] - SrcReadPt[ 1 ] ) * ibx / 256 );
                                bD0 = SrcReadPt[ 0 ] + ( ( SrcReadPt[ SizeP + 0 ] - SrcReadPt[ 0 ] ) * ibx / 256 );
                                rD10 = SrcReadPt[ SizeL + 2 ] + ( (SrcReadPt[ SizeL + SizeP + 2 ] - SrcReadPt[ SizeL + 2 ] ) * ibx / 256 );
                                gD10 = SrcReadPt[ SizeL + 1 ] + ( ( SrcReadPt[ SizeL + SizeP + 1 ] - SrcReadPt[ SizeL + 1 ] ) * ibx / 256 );
                                bD10 = SrcReadPt[ SizeL + 0 ] + ( ( SrcReadPt[ SizeL + SizeP + 0 ] - SrcReadPt[ SizeL + 0 ] ) * ibx / 256 );
                                rD = rD0 + ( ( rD10 - rD0 ) * iby / 256 );
                                gD = gD0 + ( ( gD10 - gD0 ) * iby / 256 );
                                bD = bD0 + ( ( bD10 - bD0 ) * iby / 256 );
                                SrcReadPt = SrcPt + Target.GetIndex(x,y,0);
                                // Blends toward the sample with a fixed weight of 200/256; a
                                // destination of 40 and a sample of 200 give 40 + 160*200/256 =
                                // 165.
                                SrcReadPt[ 2 ] = (byte)( SrcReadPt[ 2 ] + ( ( rD - SrcReadPt[ 2 ] ) * rD1Wk / 256 ) );
                                SrcReadPt[ 1 ] = (byte)( SrcReadPt[ 1 ] + ( ( gD - SrcReadPt[ 1 ] ) * gD1Wk / 256 ) );
                                SrcReadPt[ 0 ] = (byte)( SrcReadPt[ 0 ] + ( ( bD - SrcReadPt[ 0 ] ) * bD1Wk / 256 ) );
                            }
                        }
                    }
                }
            }
        }
    }
}
