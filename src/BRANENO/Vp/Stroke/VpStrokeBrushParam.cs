/*
 * Holds a set of brush settings as public, mutable fields with no constructor, methods or checks,
 * so any range or consistency rules must be kept by the code that fills or reads them.
 */
using System;
using BRANENO.Vp.Base;
using BRANENO.Lib.Table;

namespace BRANENO.Vp.Stroke
{
    public class VpStrokeBrushParam
    {
        /// <summary>
        /// Starts null, like Name and both tables, until a caller assigns it; every int field
        /// starts at zero.
        /// </summary>
        public VpCommonParam Common;
        public String Name;
        public int DoAntiAlias;
        public int MaskingMode;
        public int Scale;
        public int ScalePower;
        public int MinLength;
        public int Wight;
        public int TexPow;
        public int WaveAmp;
        public int WaveFrq;
        public int MinF;
        public int MaxF;
        public int MinL;
        public int MaxL;
        public int ContrastMode;
        public int RandRGB;
        public int RandH;
        public int RandC;
        public int RandLU;
        public int RandLD;
        public int AddH;
        public int AddL;
        public int AddC;
        public int EscWight;
        public int EscTexture;
        /// <summary>
        /// Uses the same CoreTable type as the scan and trace parameter classes.
        /// </summary>
        public CoreTable TblContrast;
        public CoreTable TblTexture;
    }
}
