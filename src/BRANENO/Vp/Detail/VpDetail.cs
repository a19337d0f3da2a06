/*
 * Blends a per-pixel source color into the canvas wherever that color differs from the pixel's
 * current color or an edge value is strong, with the strength shaped by lookup tables, focus and
 * an optional material texture. Exe loads the material named in the parameters, caching it by name
 * between calls. It seeds two fractal noise fields from the image ID and checks for cancellation.
 * It then runs its own blend pass or, for contrast mode 10, hands the whole pass to Tone. Both
 * passes read the same per-pixel byte layout, sample the material at noise-displaced coordinates,
 * and write a pixel only where its tone exceeds the material's level.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using BRANENO.Lib.Bitmap;
using BRANENO.Lib.MathEx;
using BRANENO.Lib.Noise;
using BRANENO.Lib.File;
using BRANENO.Lib.Color;
using BRANENO.Lib.Table;
using BRANENO.Vp.Material;
using BRANENO.Vp.Base;

namespace BRANENO.Vp.Detail
{
    /// <summary>
    /// Settings for one detail pass; Exe and Tone read the canvas, file data, image ID and cancel
    /// token through Common, and every shaping curve through the tables.
    /// </summary>
    public class VpDetailParam:object
    {
        public VpCommonParam Common;
        public string Name;
        /// <summary>
        /// A value above zero turns on the material texture and the two noise fields; zero or less
        /// blends with no texture, as if every material level were 0 and every brush weight 256.
        /// </summary>
        public int Index;
        /// <summary>
        /// Exe treats CONTRAST_OFF and CONTRAST_LIGHT specially and any other nonzero value as a
        /// per-channel remap; the value 10 sends the whole pass to Tone instead.
        /// </summary>
        public int ContrastMode;
        /// <summary>
        /// Divided by 100 before it reaches the noise setup, so 150 becomes 1.5.
        /// </summary>
        public int FractalDim;
        /// <summary>
        /// Each sampled noise value is multiplied by this and divided by 256 to give a pixel offset
        /// into the material.
        /// </summary>
        public int FractalPower;
        public CoreTable TblLevel;	//0-255	0:ｼｬｰﾌﾟ 128:ｰﾉｰﾏﾙ 255:調和
        public CoreTable TblBrush;	//0-255	128:黒
        public CoreTable TblEdge;		//0-255
        public CoreTable TblEdgeFocus;	//0-255 原点０白４９０
        public CoreTable TblDist;		//0-255
        public CoreTable TblDistFocus;	//0-255 原点０白４９０
        public CoreTable TblContrast;	//0-255
    }
    public partial class VpDetail
    {
        /// <summary>
        /// Added to the image ID to seed the random generator and, with +2 and +3, the two noise
        /// fields, so a given image gets the same noise on every run.
        /// </summary>
        const int RandomMagic = 997;

        public const int CONTRAST_OFF = 0;
        public const int CONTRAST_RGB = 1;
        public const int CONTRAST_LIGHT = 2;

        /// <summary>
        /// Texture sampled by both passes; it keeps the last successful Load until another one
        /// succeeds.
        /// </summary>
        private CoreBitmapLayer Material=new CoreBitmapLayer(BitmapLayerType.NONE);
        private VpMaterialHeadSt Head;
        public string Name = "";
        /// <summary>
        /// One converter shared by every pixel: each SetRgb or SetHsl replaces its H, S, L, X, Y, Z
        /// and R, G, B, so values needed later are copied out first.
        /// </summary>
        private CoreColorXYZ Color = new CoreColorXYZ(CoreColorXYZ.COLOR_SPACE_HSL);
        private RandomMD Random = new RandomMD();
        private FractalNoise NoiseX = new FractalNoise();
        private FractalNoise NoiseY = new FractalNoise();

        //実行
        public unsafe void Exe(VpDetailParam param)
        {
            int x, y;
            int r1, g1, b1;
            int r2, g2, b2;
            int h1, s1, l1;
            int sl1;
            int sl2;
            int sdist, sedge;
            int distval, edgeval;
            int mototone;
            int focus;
            int materialtone=0;
            int materialx, materialy, opas;
            int materialValue;

            CoreBitmapLayer imageBitmap = param.Common.Canvas;

            //データの有無
            if (param.Index>0) {
                // The file is read only when the requested name differs from the cached one; Name
                // is set only after a successful load, so a failed name is retried next call and
                // the canvas is left untouched.
                if (Name.CompareTo(param.Name)!=0) {
                    string filename=param.Name+".mat";
                    if (Load(param.Common.FileData,filename)==false) {
                        return;
                    }
                    Name=param.Name;
                }
                // Both noise fields are rebuilt on every call that uses material, sized to the
                // canvas so SmoothGet can be read at each canvas x and y.
                NoiseX.Setup(param.FractalDim/100.0,255);
                NoiseY.Setup(param.FractalDim/100.0,255);
                NoiseX.New(imageBitmap.SizeX,imageBitmap.SizeY,false,
                          (uint)(param.Common.ImageID+RandomMagic+2));
                NoiseY.New(imageBitmap.SizeX,imageBitmap.SizeY,false,
                          (uint)(param.Common.ImageID+RandomMagic+3));
            }
            Random.Randomize((uint)(param.Common.ImageID+RandomMagic));
            // Checked once before the pixel loop; neither pass checks again while it runs.
            if (param.Common.CancelToken.IsCancellationRequested) {
                param.Common.CancelToken.ThrowIfCancellationRequested();
            }
            // Mode 10 replaces the normal pass completely; there the contrast table scales texture
            // coordinates by focus instead of remapping color.
            if (param.ContrastMode==10) {
                Tone(param);
                return;
            }

            //ノーマル
            fixed (byte* imagep=&imageBitmap.Bitmap[0])
            fixed (byte* materialp1=&Material.Bitmap[0]) {
                byte* workp;
                for (y=0;y<imageBitmap.SizeY;y++) {
                    // Start of row y; each pixel then advances by SizeP bytes, with the written
                    // color at offsets 0-2, the source color at 3-5, an edge value at 7 and focus
                    // at 9.
                    workp=imagep+imageBitmap.GetIndex(0,y,0);
                    for (x=0;x<imageBitmap.SizeX;x++) {

                        //モト
                        focus = *(workp+9);
                        r1 = *(workp+5);
                        g1 = *(workp+4);
                        b1 = *(workp+3);
                        // The source color's values are copied out here because the next SetRgb
                        // overwrites them.
                        Color.SetRgb(r1,g1,b1);
                        h1=Color.H;
                        s1=Color.S;
                        l1=Color.L;
                        sl1=Color.X; 
                        sdist = Color.Y;
                        sedge = Color.Z;
                        //ライナー
                        r2 = *(workp+2);
                        g2 = *(workp+1);
                        b2 = *(workp+0);
                        Color.SetRgb(r2,g2,b2);
                        // Difference term: the largest of the absolute X, Y and rescaled Z
                        // differences between the two colors, clamped to 255, indexes TblDist;
                        // e.g. differences 40, 90 and 30 give index 90.
                        sl2 = Math.Abs(Color.X - sl1);
                        sdist = Math.Abs(Color.Y - sdist);
                        sedge = Math.Abs(Color.Z - sedge) * Color.ScaleZ / 256;
                        distval = param.TblDist.Tbl[CoreMath.Min(255, CoreMath.Max(sl2,CoreMath.Max(sdist,sedge)))];
                        // Focus weights each term by table/256, so a focus entry of 128 halves it
                        // and 256 keeps it whole.
                        distval = distval * param.TblDistFocus.Tbl[focus]/256;
                        edgeval = param.TblEdge.Tbl[(*(workp+7))];
                        edgeval = edgeval * param.TblEdgeFocus.Tbl[focus]/256;
                        // The stronger of the difference and edge terms becomes the blend weight.
                        mototone = CoreMath.Max(distval, edgeval);

                        //レベル調整
                        if(mototone>0) {
                            if (param.Index>0) {
                                // The texture is read at the pixel position shifted by noise times
                                // FractalPower/256, then passed through CoreMath.Circular with the
                                // material size; e.g. x 10, noise 64, power 512 gives 10+128 = 138
                                // before that step.
                                materialx = CoreMath.Circular(
                                                    x+param.FractalPower*NoiseX.SmoothGet(x,y)/256,
                                                    Material.SizeX );
                                materialy = CoreMath.Circular(
                                                    y+param.FractalPower*NoiseY.SmoothGet(x,y)/256,
                                                    Material.SizeY );
                                materialValue = materialp1[Material.GetIndex(materialx,materialy,0)];
                                // One texel gives both the threshold, through TblLevel, and the
                                // weight, through TblBrush read at 255 minus the value.
                                materialtone = param.TblLevel.Tbl[materialValue];
                                opas = param.TblBrush.Tbl[255-materialValue];
                            } else {
                                materialtone = 0;
                                opas = 256;
                            }
                            // Pixels whose weight does not exceed the texture level are left
                            // unchanged, which lets the texture break up the blend.
                            if(mototone>materialtone) {
                                mototone=mototone*opas/256;
                                // Each channel moves from the current value toward the source by
                                // weight/256 with truncating division; e.g. current 100, source
                                // 200, weight 128 gives 150.
                                if(mototone>0) {
                                    if (param.ContrastMode!=CONTRAST_OFF) {
                                        if (param.ContrastMode==CONTRAST_LIGHT) {
                                            // Light mode remaps only lightness and rebuilds RGB
                                            // through the shared converter, keeping the saved hue
                                            // and saturation.
                                            l1 = param.TblContrast.Tbl[l1];
                                            Color.SetHsl(h1,s1,l1);
                                            r1=Color.R;
                                            g1=Color.G;
                                            b1=Color.B;
                                        } else {
                                            r1 = param.TblContrast.Tbl[r1];
                                            g1 = param.TblContrast.Tbl[g1];
                                            b1 = param.TblContrast.Tbl[b1];
                                        }
                                    }
                                    *(workp+2)=
                                              (byte)(r2+((r1-r2)*mototone/256));
                                    *(workp+1)=
                                              (byte)(g2+((g1-g2)*mototone/256));
                                    *(workp+0)=
                                              (byte)(b2+((b1-b2)*mototone/256));
                                }
                            }
                        }
                        // SizeP is the byte step between neighbouring pixels, so the offsets above
                        // stay relative to the current pixel.
                        workp+=imageBitmap.SizeP;
                    }
                }
            }
        }
        //----
        //テクスチャ読込み (VpMaterial.Save の形)
        public bool Load(CoreFileData file, string filename)
        {
            // On failure this returns false before touching Head or Material, so the previous
            // texture stays in use.
            BRANENO.Vp.Material.VpMaterial texture = new BRANENO.Vp.Material.VpMaterial();
            if (!texture.Load(file, filename)) {
                return false;
            }
            Head = texture.Head;
            Material.Setup(texture.Source);         // size and pixels
            return true;
        }
        //----
        //デコラティブ処理
        public unsafe void Tone(VpDetailParam param)
        {
            int x, y;
            int r1, g1, b1;
            int r2, g2, b2;
            int l;
            int distval, edgeval;
            int mototone;
            int focus;
            int materialtone = 0;
            int materialx, materialy, opas;
            int materialValue;

            // Unlike Exe, this pass blends toward black, and its difference term is the source
            // lightness alone rather than a difference between two colors.
            CoreBitmapLayer imageBitmap = param.Common.Canvas;

            //ノーマル
            fixed (byte* imagep = &imageBitmap.Bitmap[0])
            fixed (byte* materialp1 = &Material.Bitmap[0]) {
                byte* workp;
                for (y = 0; y < imageBitmap.SizeY; y++) {
                    workp = imagep + imageBitmap.GetIndex(0, y, 0);
                    for (x = 0; x < imageBitmap.SizeX; x++) {
                        r2 = *(workp + 2);
                        g2 = *(workp + 1);
                        b2 = *(workp + 0);
                        focus = *(workp + 9);
                        //モト
                        r1 = *(workp + 5);
                        g1 = *(workp + 4);
                        b1 = *(workp + 3);
                        Color.SetRgb(r1,g1,b1);
                        l = Color.L;
                        distval = param.TblDist.Tbl[l];
                        distval = distval *
                                  param.TblDistFocus.Tbl[focus] / 256;
                        edgeval = param.TblEdge.Tbl[*(workp + 7)];
                        edgeval = edgeval *
                                  param.TblEdgeFocus.Tbl[focus] / 256;
                        mototone = CoreMath.Max(distval, edgeval);
                        //レベル調整
                        if (mototone > 0) {
                            if (param.Index > 0) {
                                // TblContrast at this focus scales texture coordinates by value/32
                                // before the noise offset is added: 32 samples the texture 1:1,
                                // while 64 steps through it twice as fast so it looks half as
                                // large.
                                materialx = CoreMath.Circular(
                                                    x * param.TblContrast.Tbl[focus] / 32 +
                                                param.FractalPower * NoiseX.SmoothGet(x, y) / 256,
                                                    Material.SizeX);
                                materialy = CoreMath.Circular(
                                                    y * param.TblContrast.Tbl[focus] / 32 +
                                                param.FractalPower * NoiseY.SmoothGet(x, y) / 256,
                                                    Material.SizeY);
                                materialValue = materialp1[Material.GetIndex(materialx,materialy,0)];
                                materialtone = param.TblLevel.Tbl[materialValue];
                                opas = param.TblBrush.Tbl[255-materialValue];
                            } else {
                                materialtone = 0;
                                opas = 256;
                            }
                            if (mototone > materialtone) {
                                mototone = mototone * opas / 256;
                                if (mototone > 0) {
                                    // The target is black, so each channel drops by weight/256 of
                                    // itself; e.g. 200 at weight 64 becomes 150.
                                    b1 = g1 = r1 = 0;
                                    *(workp + 2) =
                                              (byte)(r2 + ((r1 - r2) * mototone / 256));
                                    *(workp + 1) =
                                              (byte)(g2 + ((g1 - g2) * mototone / 256));
                                    *(workp + 0) =
                                              (byte)(b2 + ((b1 - b2) * mototone / 256));
                                }
                            }
                        }
                        workp += imageBitmap.SizeP;
                    }
                }
            }
        }
    }
}
