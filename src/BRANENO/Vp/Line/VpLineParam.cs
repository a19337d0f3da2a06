/*
 * Carries the settings for the line stage. The encode set holds focus, light, radius and length
 * limits, paired low and high ranges, tone values, three lookup tables and a byte RGBA color. The
 * smaller decode set holds a layer bit, a focus range and a focus table, and both share the common
 * parameters.
 */
using System.Windows.Forms;
using System.Drawing.Imaging;
using BRANENO.Lib;
using BRANENO.Lib.Geometric;
using BRANENO.Lib.MathEx;
using BRANENO.Lib.Noise;
using BRANENO.Lib.Table;
using BRANENO.Lib.Bitmap;
using BRANENO.Vp.Base;

namespace BRANENO.Vp.Line
{
	public class VpLineEncodeParam
	{
    public VpCommonParam Common;
    public int LayerBit; //アウトラインの描画レイヤビット
		public int Taper; //先端細り率
		public int WightF; //太さ変動係数
		public int WightE; //太さ変動係数
		public int MinFocus; //ラインを描画する最低限のフォーカス
		public int MaxFocus;
		public int MinLight;
		public int MaxLight;
		public int MinRadius;
		public int MaxRadius;
		public int MinLength;

		public int MeltPowerL; //融合円半径
		public int MeltPowerH; //融合円半径最大
		public int MeltAngleL; //融合角度
		public int MeltAngleH; //融合角度最大
		public int MeltLock; //エッジ保護レンジ

		public int MeltRadius; //合流開始時の円サイズ倍率

		public int SpiralL; //スパイラル強度
		public int SpiralH; //スパイラル強度

		public int ThornMinL;
		public int ThornMaxL;
		public int ThornLenL;
		public int ThornLenH;
		public int ThornStepL;
		public int ThornStepH;

		public int ToneStep; //１ピクセルのステップ

		public int ToneOccupy; //１ピクセルができるだけ埋められる割合
		public int ToneFractalDim; //フラクタル次元
		public int ToneFractalPower; //フラクタル強度
		public CoreTable TblMinEdge;
		public CoreTable TblTaper;
		public CoreTable TblMelt;

		/// <summary>
		/// Color components stored as single bytes, each 0 to 255.
		/// </summary>
		public byte R;
		public byte G;
		public byte B;
		public byte A;

	}

	public class VpLineDecodeParam
	{
    public VpCommonParam Common;
    public int LayerBit;
		public int MinFocus;
		public int MaxFocus;
		public CoreTable TblFocus;
	}
}
