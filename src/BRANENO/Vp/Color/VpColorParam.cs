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

namespace BRANENO.Vp.Color
{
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
        const int RandomMagic = 101;
        private CoreColorXYZ ColorHcl = new CoreColorXYZ(CoreColorXYZ.COLOR_XYZ.HCL);
        private CoreColorXYZ Color = new CoreColorXYZ(CoreColorXYZ.COLOR_XYZ.RGB);
        private CoreColorMap ColorMap = new CoreColorMap();
        private CoreConstPalette ConstPalette = new CoreConstPalette();
        private CoreTable TblHistL = new CoreTable();
    }
}   
