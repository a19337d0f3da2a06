using BRANENO.Lib;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.File;
using BRANENO.Lib.Geometric;
using BRANENO.Lib.MathEx;
using BRANENO.Lib.Noise;
using BRANENO.Lib.Table;
using BRANENO.Vp.Base;

namespace BRANENO.Vp.Plane
{
	/// <summary>
	/// 面分割エンコードモジュールパラメータ
	/// </summary>
	public class VpPlaneEncodeParam
	{
		public VpCommonParam		Common;			//共通使用パラメータ
		public int					Target;			//対象アトリビュート
		public int					Atr;			//アトリビュート調整
		public int					Merge;			//マージ
		public int					MinFocus;		//最小フォーカス
		public int					MaxFocus;		//最大フォーカス
		public int					MinSpaceL;		//最小空間 上限値
		public int					MinSpaceH;		//最小空間 下限値
		public int					ScaleL;			//スケール 上限値
		public int					ScaleH;			//スケール 下限値
		public int					ErosionL;		//侵食度 上限値
		public int					ErosionH;		//侵食度 下限値
		public int					MeltPowerL;		//溶着度 Power 上限値
		public int					MeltPowerH;		//溶着度 Power 下限値
		public int					MeltAngleL;		//溶着度 Angle 上限値
		public int					MeltAngleH;		//溶着度 Angle 下限値
		public int					MeltLock;		//溶着度 Lock角度
		public int					NoiseA;			//ノイズ 角度
		public int					NoiseF;			//ノイズ 細かさ

		public CoreTable			TblMerge;		//マージ対象マスクテーブル
		public CoreTable			TblSpace;		//空間
		public CoreTable			TblScale;		//スケール
		public CoreTable			TblErosion;		//侵食
		public CoreTable			TblMelt;		//溶融
		public CoreTable			TblNoise;		//ノイズ
	}

	/// <summary>
	/// 面分割デコードモジュールパラメータ
	/// </summary>
	public class VpPlaneDecodeParam
	{
		public VpCommonParam	Common;				//共通パラメータ

		public int				LayerBit;			//実施対象レイヤービット
		public int				MinFocus;			//ぼけ指数 最小焦点
		public int				MaxFocus;			//ぼけ指数 最大焦点
		public int				WriteToCode;		//コードとして書き込む
		public int				ShadowWight;		//影影響度
		public int				ShadowDist;			//影オフセット距離
		public int				ShadowDiffuse;		//影拡散度

		public CoreTable		TblWightFocus;		//デフォーカス影響度
	}
}
