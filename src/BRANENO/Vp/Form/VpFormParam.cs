/*
 * Plain parameter holder with public fields only: a VpCommonParam, integer settings and two
 * CoreTable references, no methods.
 */
using BRANENO.Lib.MathEx;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Table;
using BRANENO.Vp.Base;
using BRANENO.Lib.Noise;

namespace BRANENO.Vp.Form
{
    // フォームレタッチ変換パラメータ
    public class VpFormParam:object
    {
        public VpCommonParam Common;
        public int FractalDim;
        public int WightL;
        public int WightH;
        public int ZoomRect;
        public int ZoomPoint;
        public int Aspect;
        public int Cardioid;
        public int Shear;
        public int Zigzag;
        public int Skelton;
        public int Rift;
        public int Relax;
        /// <summary>
        /// Both table fields stay null until a caller assigns them.
        /// </summary>
        public CoreTable TblRelax;
        public CoreTable TblFocus;
    }
}
