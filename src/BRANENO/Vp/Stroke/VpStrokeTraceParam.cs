/*
 * Holds trace settings as public fields without methods; references stay null and integers zero
 * until a caller sets them.
 */
using BRANENO.Vp.Base;
using BRANENO.Lib.Table;

namespace BRANENO.Vp.Stroke
{
    public class VpStrokeTraceParam
    {
        public VpCommonParam Common;
        public int Mode;
        public int Step;
        public int Smooth;
        public int Diff;
        public int ContrastRGB;
        public int ContrastS;
        public int ContrastL;
        /// <summary>
        /// Each of these five fields is a separate reference that may be null.
        /// </summary>
        public CoreTable TblStep;
        public CoreTable TblLength;
        public CoreTable TblEdge;
        public CoreTable TblContrastRgb;
        public CoreTable TblContrastHsl;
    }
}
