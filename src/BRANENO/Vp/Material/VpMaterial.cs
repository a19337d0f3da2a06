/*
 * Applies a grayscale texture (a "material") to the colour channels of a shared canvas bitmap.
 * Setup copies the parameters and loads the texture only when the name changes. It then rebuilds a
 * size×size material layer and two wave-noise fields, leaving Size at 0 when no usable source
 * exists. PreProcess fills or paints bytes 0–2 of each pixel and blends them by weight.
 * PostProcess shifts lightness and saturation by how far each texture value lies from the header
 * median M, then optionally adds HSL noise. Make builds a source from a bitmap, and Load and Save
 * move it through a file with a 48-byte header.
 */
using BRANENO.Lib;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Color;
using BRANENO.Lib.File;
using BRANENO.Lib.FileDT;
using BRANENO.Lib.Geometric;
using BRANENO.Lib.MathEx;
using BRANENO.Lib.Noise;
using BRANENO.Lib.Table;
using BRANENO.Vp.Base;

namespace BRANENO.Vp.Material
{
	/// <summary>
	/// マテリアル編集モジュールパラメータ
	/// </summary>
	public class VpMaterialParam
	{
		public VpCommonParam	Common;				//共通パラメータ
		public string			Name;				//ファイル名
		public int				Function;			//ファンクション
		public int				Wight;				//影響度
		public int				R;					//赤
		public int				G;					//緑
		public int				B;					//青
		public int				NoisePowH;			//ノイズ強度 色相
		public int				NoisePowS;			//ノイズ強度 彩度
		public int				NoisePowL;			//ノイズ強度 明度
		public int				NoiseDimH;			//ノイズ密度 色相
		public int				NoiseDimS;			//ノイズ密度 彩度
		public int				NoiseDimL;			//ノイズ密度 明度
		public int				Scale;				//スケール
		public int				Hue;				//色相転移
		public int				VecBL;				//明度ベクトル 基準値
		public int				VecDL;				//明度ベクトル 差分値
		public int				VecBS;				//彩度ベクトル 基準値
		public int				VecDS;				//彩度ベクトル 差分値
		public int				CurveP;				//カーブ 係数
		public int				CurveM;				//カーブ 位置
		public int				EscWight;			//排他影響度
		public int				CodeRotation;		//符号による回転
		public int				CodeMoveX;			//符号によるXオフセット
		public int				CodeMoveY;			//符号によるYオフセット

		/// <summary>
		/// Per-focus lookup tables indexed by the pixel's byte 9 (0–255). A value of 16 or less
		/// leaves the pixel untouched. TblCopy drives the detailed blend in PreProcess, TblWight
		/// drives the material pass in PostProcess and TblNoise drives its noise pass.
		/// </summary>
		public CoreTable			TblCopy;
		public CoreTable			TblWight;
		public CoreTable			TblNoise;

		/// <summary>
		/// other の内容で初期化
		/// </summary>
		/// <param name="other">コピー元</param>
		public void Copy(VpMaterialParam other)
		{
			Common			= other.Common;			//共通パラメータ
			Name			= other.Name;			//ファイル名
			Function		= other.Function;		//ファンクション
			Wight			= other.Wight;			//影響度
			R				= other.R;				//赤
			G				= other.G;				//緑
			B				= other.B;				//青
			NoisePowH		= other.NoisePowH;		//ノイズ強度 色相
			NoisePowS		= other.NoisePowS;		//ノイズ強度 彩度
			NoisePowL		= other.NoisePowL;		//ノイズ強度 明度
			NoiseDimH		= other.NoiseDimH;		//ノイズ密度 色相
			NoiseDimS		= other.NoiseDimS;		//ノイズ密度 彩度
			NoiseDimL		= other.NoiseDimL;		//ノイズ密度 明度
			Scale			= other.Scale;			//スケール
			Hue				= other.Hue;			//色相転移
			VecBL			= other.VecBL;			//明度ベクトル 基準値
			VecDL			= other.VecDL;			//明度ベクトル 差分値
			VecBS			= other.VecBS;			//彩度ベクトル 基準値
			VecDS			= other.VecDS;			//彩度ベクトル 差分値
			CurveP			= other.CurveP;			//カーブ 係数
			CurveM			= other.CurveM;			//カーブ 位置
			EscWight		= other.EscWight;		//排他影響度
			CodeRotation	= other.CodeRotation;	//符号による回転
			CodeMoveX		= other.CodeMoveX;		//符号によるXオフセット
			CodeMoveY		= other.CodeMoveY;		//符号によるYオフセット

			// The tables get new CoreTable instances filled through CoreTable.Copy instead of
			// sharing other's table objects, while every other field is assigned directly.
			TblCopy = new CoreTable();
			TblCopy.Copy(other.TblCopy);
			TblWight = new CoreTable();
			TblWight.Copy(other.TblWight);
			TblNoise = new CoreTable();
			TblNoise.Copy(other.TblNoise);
		}
	}

	/// <summary>
	/// マテリアルモジュールクラス
	/// </summary>
	public class VpMaterial
	{
		/// <summary>
		/// Param.Function &amp; 7 selects the PreProcess fill: PreMaterial paints the texture,
		/// while PreFlat and every other value fill with Param.R, G and B.
		/// </summary>
		public const int		PreFlat = 1;			//ビット 効果 平面化
		public const int		PreMaterial = 2;			//ビット 効果 マテリアル

		public const int		PostNon = 0;			//ビット 効果 編集なし
		public const int		PostTrans = 16;			//合成する

		/// <summary>
		/// Added to ImageID to seed the noise fields (+0 and +1 for the wave fields, +2 to +4 for
		/// the H, S and L noise), so each field differs but repeats for the same image.
		/// </summary>
		private const int		RandomMagic = 53;
		private const
		int			Margin = 5;				//マテリアルサイズ マージン

		public VpMaterialParam	Param = new VpMaterialParam();		//処理パラメータ

		public CoreBitmapLayer	Canvas;					//キャンバス

		public bool				IsValidSource;			//読込み済みフラグ
		public VpMaterialHeadSt	Head = new VpMaterialHeadSt();		//ヘッダ
		/// <summary>
		/// Edge length of the square material layer. Zero means there is no usable material, so
		/// Paint clears the canvas and PostProcess skips the lightness and saturation pass.
		/// </summary>
		public int				Size;					//マテリアルサイズ
		/// <summary>
		/// Copied from Param.Wight in Setup. PreProcess fills only while it is below 256 and blends
		/// only while it is above 0, unless TblCopy is valid.
		/// </summary>
		private int				Wight;					//影響度

		public CoreBitmapLayer	Material = new CoreBitmapLayer(Margin);		//編集前マテリアル
		public CoreBitmapLayer	Source = new CoreBitmapLayer(Margin);		//ソースマテリアル

		/// <summary>
		/// Starts empty, so the first Setup with a non-empty name triggers a load, while a repeated
		/// name skips reloading.
		/// </summary>
		private string			Name = "";					//編集対象マテリアル
		private CoreColor		Color = new CoreColor(1);		//ワーク色
		private CoreTable		Table = new CoreTable();		//ワークテーブル

		//アニメーション関連
		private FractalNoise	NoiseX = new FractalNoise();		//ノイズX
		private FractalNoise	NoiseY = new FractalNoise();		//ノイズY

		private FractalNoise	NoiseH = new FractalNoise();		//ノイズ密度 色相
		private FractalNoise	NoiseS = new FractalNoise();		//ノイズ密度 彩度
		private FractalNoise	NoiseL = new FractalNoise();		//ノイズ密度 明度

		private CoreTable		TblLightD = new CoreTable();	//マテリアルによる明度 暗方向
		private CoreTable		TblLightU = new CoreTable();	//マテリアルによる明度 明方向
		private CoreTable		TblCromaD = new CoreTable();	//マテリアルによる彩度 暗方向
		private CoreTable		TblCromaU = new CoreTable();	//マテリアルによる彩度 明方向
		private CoreAngle		Angle = new CoreAngle();
		/// <summary>
		/// Rotation and offsets per palette code, filled in Setup for codes below NumberOfPalette
		/// and indexed in PostProcess by the code byte at offset 6.
		/// </summary>
		private int[]			AffinAngle = new int[256];
		private int[]			AffineMoveX = new int[256];
		private int[]			AffineMoveY = new int[256];

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public VpMaterial()
		{
			Clear();
		}

		/// <summary>
		/// Returns to the no-material state: Size 0 and IsValidSource false keep Paint and
		/// PostProcess from sampling, and the header gets defaults (Blot 100, colour 255/255/255, M
		/// 128).
		/// </summary>
		public void Clear()
		{
			Size = 0;
			IsValidSource = false;
			Name = "";

			Head.Power = 0;
			Head.Scale = 0;
			Head.Frequency = 0;
			Head.Blot = 100;	//染み込み度
			Head.WaveF = 0;
			Head.WaveA = 0;
			Head.Thickness = 0;
			Head.SizeX = 0;
			Head.SizeY = 0;
			Head.MaxV = 0;
			Head.MinV = 0;
			Head.R = 255;
			Head.G = 255;
			Head.B = 255;
			Head.M = 128;
		}

		/// <summary>
		/// マテリアルを設定する
		/// </summary>
		/// <param name="param">処理パラメータ</param>
		public void Setup(VpMaterialParam param)
		{
			Param.Copy(param);
			Canvas = param.Common.Canvas;
			Wight = param.Wight;

			//マテリアル読込
			if(Name.CompareTo(param.Name) != 0)
			{
				// Invalidated before the load so that a failed load, or an empty name that skips
				// loading, leaves IsValidSource false.
				IsValidSource = false;
				Name = param.Name;

				if(Name.Length > 0)
					Load(param.Common.FileData, $"{Name}.mat");
			}

			// Reset on every call, so Size stays 0 unless all the checks below pass.
			Size = 0;

			// Requires a loaded source, a positive canvas SizeR and a non-empty source bitmap.
			if(IsValidSource && Canvas.SizeR > 0 && Source.SizeX > 0 && Source.SizeY > 0)
			{
				// Tile size scales with Param.Scale, canvas SizeR and Head.Scale; the long cast
				// keeps the triple product from overflowing int. For example, Scale 100, SizeR
				// 1200 and Head.Scale 100 give 100*1200*100/120000 = 100 pixels.
				int size = (int)((long)Param.Scale * Canvas.SizeR * Head.Scale / 120000);
				CoreMath.MinLimit(ref size, 8);
				// After the floor of 8, the size is rounded down to a multiple of Head.Frequency
				// when that exceeds 1, and kept at least 2*Frequency. For example, with Frequency
				// 3 a size of 100 becomes 99.
				if(Head.Frequency > 1)
					size = (size / Head.Frequency) * Head.Frequency;
				size = CoreMath.Max(2 * Head.Frequency, size);

				if(size == Size) return;
				Size = size;

				Material.Setup(size, size, 1);
				Material.Copy(Source);

				// Both wave fields use frequency WaveF/100 but get seeds one apart, so the x and y
				// displacements differ yet repeat for the same ImageID.
				NoiseX.Setup(Head.WaveF / 100d);
				NoiseY.Setup(Head.WaveF / 100d);

				NoiseX.New(Canvas.SizeX, Canvas.SizeY, false, param.Common.ImageID + RandomMagic);
				NoiseY.New(Canvas.SizeX, Canvas.SizeY, false, param.Common.ImageID + RandomMagic + 1);

				for(int i = 0; i < param.Common.Palette.NumberOfPalette; i++)
				{
					// Code i gets i/NumberOfPalette of the full rotation and offsets. For example,
					// with 4 palette entries, CodeMoveX 128 and a 400-wide canvas, code 2 shifts
					// by (400*128/256)*2/4 = 100.
					AffinAngle[i]  = (Param.CodeRotation) * i / param.Common.Palette.NumberOfPalette;
					AffineMoveX[i] = (Canvas.SizeX * Param.CodeMoveX / 256) * i / param.Common.Palette.NumberOfPalette;
					AffineMoveY[i] = (Canvas.SizeY * Param.CodeMoveY / 256) * i / param.Common.Palette.NumberOfPalette;
				}
			}
		}

		/// <summary>
		/// 前処理
		/// </summary>
		public unsafe void PreProcess()
		{
			// The colour fill is skipped only when Wight is 256 or more and no TblCopy table is
			// set.
			if(Wight < 256 || Param.TblCopy.IsValid)
			{
				//機能選択
				switch(Param.Function & 7)
				{
					case PreFlat:
						// Writes the flat colour into channels 2, 1 and 0, the bytes PostProcess
						// later reads as r, g and b.
						Canvas.Set(Param.R, 2, 1, null);
						Canvas.Set(Param.G, 1, 1, null);
						Canvas.Set(Param.B, 0, 1, null);
						break;

					case PreMaterial:
						if(Size > 0)
						{
							//マテリアル展開
							Paint();
						}
						else
						{
							// Same fallback as the no-material branch of Paint.
							Canvas.Set(255, 0, 3, null);	//キャンバス クリア
						}
						break;

					default:
						Canvas.Set(Param.R, 2, 1, null);
						Canvas.Set(Param.G, 1, 1, null);
						Canvas.Set(Param.B, 0, 1, null);
						break;
				}
			}

			// TblCopy takes priority over Wight and gives each focus value its own blend weight;
			// without it, CopyChannel uses the single Wight.
			if(Wight > 0 || Param.TblCopy.IsValid)
			{
				if(Param.TblCopy.IsValid)
				{
					//詳細指定
					fixed(byte* bp = &Canvas.Bitmap[0])
					{
						for(int y = 0; y < Canvas.SizeY; y++)
						{
							byte* bs = bp + Canvas.GetIndex(0, y);
							for(int x = 0; x < Canvas.SizeX; x++)
							{
								// Byte 9 is the focus value used as the table index; weights of 16
								// or less leave the pixel as it is.
								int m = bs[9];
								int w = Param.TblCopy.Tbl[m];

								if(w > 16)
								{
									// The increment lets weight 255 become 256, which moves bytes
									// 0–2 fully onto bytes 3–5. For example, w 127 becomes 128,
									// and a value of 100 blended toward 200 gives 100 +
									// 100*128/256 = 150.
									w++;
									bs[0] = (byte)(bs[0] + ((bs[3] - bs[0]) * w / 256));
									bs[1] = (byte)(bs[1] + ((bs[4] - bs[1]) * w / 256));
									bs[2] = (byte)(bs[2] + ((bs[5] - bs[2]) * w / 256));
								}
								// Steps by the pixel stride; each row start comes from GetIndex,
								// not from continuing the pointer.
								bs += Canvas.SizeP;
							}
						}
					}
				}
				else
				{
					//影響度指定
					Canvas.CopyChannel(0, 3, 3, Wight);
				}
			}
		}

		/// <summary>
		/// 後処理
		/// </summary>
		public unsafe void PostProcess()
		{
			//明度・彩度の計算
			if(Size > 0)
			{
				// Distances from the median M to the recorded minimum and maximum, floored at 1 so
				// the divisions below never divide by zero.
				int rangeLow = CoreMath.Max(1, Head.M - Head.MinV);
				int rangeHigh = CoreMath.Max(1, Head.MaxV - Head.M);

				int hue = Param.Hue;

				// The vectors are scaled by Head.Power as a percentage, and the dark-side terms
				// are negated. Same-signed parameters therefore push pixels below M and above M in
				// opposite directions.
				int vbl = Param.VecBL * Head.Power / 100;
				int vdl = -Param.VecDL * Head.Power / 100;
				int vbs = Param.VecBS * Head.Power / 100;
				int vds = -Param.VecDS * Head.Power / 100;

				int ew  = Param.EscWight;
				int pal = Param.Common.Palette.BackCode;

				// Curve slope in thousandths and position in hundredths; Table.Sigmoid builds one
				// table from them, and it is copied into all four direction tables.
				double p = Param.CurveP * 0.001;
				double m = Param.CurveM * 0.01;

				bool IsAffine = false;

				if(Param.CodeRotation != 0 || Param.CodeMoveX != 0 || Param.CodeMoveY != 0)
				{
					IsAffine = true;
				}

				Table.Sigmoid(p, m, 0, 1);

				TblLightD.Copy(Table);
				TblLightU.Copy(Table);
				TblCromaD.Copy(Table);
				TblCromaU.Copy(Table);

				fixed(byte* cp = &Canvas.Bitmap[0], mp = &Material.Bitmap[0])
				{
					for(int j = 0; j < Canvas.SizeY; j++)
					{
						byte* cs = cp + Canvas.GetIndex(0, j);
						for(int i = 0; i < Canvas.SizeX; i++)
						{
							//影響度
							int focus = cs[9];

							// Material-pass weight for this pixel's focus; 16 or less skips the
							// pixel.
							int we = Param.TblWight.Tbl[focus];

							if(we > 16)
							{
								//排他影響度がある場合
								if(ew != 0)
								{
									// For a positive EscWight, pixels whose code (byte 6) equals
									// the palette BackCode are weakened by (256-ew)/256. For a
									// negative one, every other code is weakened by (256+ew)/256.
									// For example, ew 128 halves the weight of back-code pixels,
									// so the weight is rechecked against 16.
									int a = cs[6];
									if(ew > 0)
									{
										//パレットは排除対象外
										if(a == pal) we = we * (256 - ew) / 256;
									}
									else
									{
										if(a != pal) we = we * (256 + ew) / 256;
									}
								}

								if(we > 16)
								{
									int r = cs[2]; int g = cs[1]; int b = cs[0];
									Color.SetRgb(r, g, b);

									//アフィン変換
									int ax = i;
									int ay = j;

									// Rotates the sampling position by AffinAngle[code] using the
									// CoreAngle sine and cosine helpers, then adds the offsets for
									// that code, so areas with different codes read differently
									// placed texture.
									if(IsAffine)
									{
										//コードによるアフィン
										int code = cs[6];
										ax = Angle.CosX(AffinAngle[code], i) - Angle.SinX(AffinAngle[code], j) + AffineMoveX[code];
										ay = Angle.SinX(AffinAngle[code], i) + Angle.CosX(AffinAngle[code], j) + AffineMoveY[code];
									}

									// WaveA scales the smoothed noise (divided by 256) into a
									// displacement, and Circular wraps the result into the
									// material size so the texture repeats across the canvas.
									int cx = CoreMath.Circular(ax + Head.WaveA * NoiseX.SmoothGet(i, j) / 256, Material.SizeX);
									int cy = CoreMath.Circular(ay + Head.WaveA * NoiseY.SmoothGet(i, j) / 256, Material.SizeY);

									//線密度
									byte* ms = mp + Material.GetIndex(cx, cy);
									// The material has one byte per pixel; only that byte is read.
									int mv = *ms;
									int bm, cm;

									//明度
									if(mv < Head.M)
									{
										// Below the median, tv measures how far toward MinV the
										// value lies, on a 0–255 scale. For example, M 128 and
										// MinV 28 (rangeLow 100) with mv 78 give 255*50/100 = 127,
										// which indexes the dark-side tables.
										int tv = CoreMath.MinMax(255 * (Head.M - mv) / rangeLow, 0, 255);

										bm = vdl * TblLightD.Tbl[tv] / 256;
										cm = vds * TblCromaD.Tbl[tv] / 256;
									}
									else
									{
										// Above the median, the same mapping runs toward MaxV and
										// uses the bright-side vectors vbl and vbs.
										int tv = CoreMath.MinMax(255 * (mv - Head.M) / rangeHigh, 0, 255);

										bm = vbl * TblLightU.Tbl[tv] / 256;
										cm = vbs * TblCromaU.Tbl[tv] / 256;
									}

									// The hue comes from the original colour; only saturation and
									// lightness are shifted and clamped to 0–255.
									int ch	= (Color.H);
									int cs2 = CoreMath.MinMax(Color.S + cm, 0, 255);
									int cl	= CoreMath.MinMax(Color.L + bm, 0, 255);

									//色相転移
									if(hue > 0)
									{
										// The hue shift blends the original RGB toward the header
										// colour by hue/256 and keeps only the hue of the result;
										// hue 128 takes the hue of the midpoint colour.
										int zr = r + (Head.R - r) * hue / 256;
										int zg = g + (Head.G - g) * hue / 256;
										int zb = b + (Head.B - b) * hue / 256;

										Color.SetRgb(zr, zg, zb);
										ch = Color.H;
									}

									//Hsl設定
									Color.SetHsl(ch, cs2, cl);

									//合成
									cs[0] = (byte)(b + ((Color.B - b) * we / 256));
									// Bytes 0–2 (b, g, r) move toward the new colour by we/256 of
									// the difference.
									cs[1] = (byte)(g + ((Color.G - g) * we / 256));
									cs[2] = (byte)(r + ((Color.R - r) * we / 256));
								}
							}
							cs += Canvas.SizeP;
						}
					}
				}
			}

			//マテリアル ノイズ 色相
			if(Param.NoisePowH > 0 || Param.NoisePowS > 0 || Param.NoisePowL > 0)
			{
				// The densities are percentages turned into fractions, and the three fields are
				// regenerated on every call that has non-zero noise power.
				NoiseH.Setup(Param.NoiseDimH * 0.01);
				NoiseS.Setup(Param.NoiseDimS * 0.01);
				NoiseL.Setup(Param.NoiseDimL * 0.01);

				NoiseH.New(Canvas.SizeX, Canvas.SizeY, false, Param.Common.ImageID + RandomMagic + 2);
				NoiseS.New(Canvas.SizeX, Canvas.SizeY, false, Param.Common.ImageID + RandomMagic + 3);
				NoiseL.New(Canvas.SizeX, Canvas.SizeY, false, Param.Common.ImageID + RandomMagic + 4);

				fixed(byte* cp = &Canvas.Bitmap[0])
				{
					for(int j = 0; j < Canvas.SizeY; j++)
					{
						byte* cs = cp + Canvas.GetIndex(0, j);
						for(int i = 0; i < Canvas.SizeX; i++)
						{
							//影響度
							int focus = cs[9];

							// Noise-pass weight for this pixel's focus, separate from the
							// material-pass weight.
							int we = Param.TblNoise.Tbl[focus];

							if(we > 16)
							{
								int r = cs[2]; int g = cs[1]; int b = cs[0];
								Color.SetRgb(r, g, b);

								// Noise samples are centred on 128 and scaled by power/256. Hue
								// wraps with period 252, while saturation and lightness go through
								// CoreMath.Limited with 256. For example, a sample of 192 with
								// NoisePowH 64 shifts hue by 64*64/256 = 16.
								int th = CoreMath.Circular((Color.H) + (NoiseH.Get(i, j) - 128) * Param.NoisePowH / 256, 252);
								int ts = CoreMath.Limited(Color.S + (NoiseS.Get(i, j) - 128) * Param.NoisePowS / 256, 256);
								int tl = CoreMath.Limited(Color.L + (NoiseL.Get(i, j) - 128) * Param.NoisePowL / 256, 256);

								Color.SetHsl(th, ts, tl);

								//合成
								cs[0] = (byte)(b + ((Color.B - b) * we / 256));
								// Blends the same way as the material pass, by we/256 of the
								// difference.
								cs[1] = (byte)(g + ((Color.G - g) * we / 256));
								cs[2] = (byte)(r + ((Color.R - r) * we / 256));
							}
							cs += Canvas.SizeP;
						}
					}
				}
			}
		}

		/// <summary>
		/// マテリアル展開
		/// </summary>
		public unsafe void Paint()
		{
			if(Size > 0)
			{
				//マテリアル展開
				fixed(byte* cp = &Canvas.Bitmap[0], mp = &Material.Bitmap[0])
				{
					for(int j = 0; j < Canvas.SizeY; j++)
					{
						byte* cs = cp + Canvas.GetIndex(0, j);
						for(int i = 0; i < Canvas.SizeX; i++)
						{
							// Uses the same wave displacement as PostProcess, but wraps the
							// position with the % operator.
							int x = (i + Head.WaveA * NoiseX.SmoothGet(i, j) / 256) % Material.SizeX;
							int y = (j + Head.WaveA * NoiseY.SmoothGet(i, j) / 256) % Material.SizeY;

							byte* ms = mp + Material.GetIndex(x, y);
							int v = *ms;
							// The material value scales the header colour. For example, Head.R 255
							// and v 128 give 255*128/256 = 127.
							cs[0] = (byte)(Head.B * v / 256);
							cs[1] = (byte)(Head.G * v / 256);
							cs[2] = (byte)(Head.R * v / 256);
							cs += Canvas.SizeP;
						}
					}
				}
			}
			else
			{
				//キャンバス クリア
				Canvas.Set(255, 0, 3, null);
			}
		}

		/// <summary>
		/// マテリアル作成
		/// </summary>
		/// <param name="bitmap">ビットマップ配列</param>
		/// <returns>true:正常終了 false:異常</returns>
		public unsafe bool Make(CoreBitmapLayer bitmap)
		{
			// Histogram of source values, used below to find the median M.
			int[] hg = new int[256];

			// Accepts only 1–1023 pixels per side, the same limits Load applies.
			if( bitmap.SizeX > 0 && bitmap.SizeX	< 1024	&&
				bitmap.SizeY > 0 && bitmap.SizeY	< 1024	)
			{
				Source.Setup(bitmap.SizeX, bitmap.SizeY, 1, false);

				Head.SizeX = bitmap.SizeX;
				Head.SizeY = bitmap.SizeY;
				Head.MaxV = 0;
				// MinV starts at 255 and MaxV at 0, so the first pixel sets both.
				Head.MinV = 255;

				//素材ファイルコピー
				for(int i = 0; i < 256; i++) hg[i] = 0;

				fixed(byte* sp = &Source.Bitmap[0], dp = &bitmap.Bitmap[0])
				{
					for(int y = 0; y < bitmap.SizeY; y++)
					{
						byte* ss = sp + Source.GetIndex(0, y);
						byte* ds = dp + bitmap.GetIndex(0, y);
						for(int x = 0; x < bitmap.SizeX; x++)
						{
							// Only byte 0 of each input pixel is used.
							int v = ds[0];

							//ヘッダ作成
							CoreMath.MaxLimit(ref Head.MinV, v);
							CoreMath.MinLimit(ref Head.MaxV, v);

							ss[0] = (byte)v; hg[v]++;
							ds += bitmap.SizeP;
							ss += Source.SizeP;
						}
					}
				}

				// Walks the histogram until half the pixel count is used up; the value at which
				// that happens becomes M. For example, 16 pixels give s = 8, and counts of 5 at
				// value 10 and 4 at value 20 stop at mv = 20.
				int s = bitmap.SizeX * bitmap.SizeY / 2;
				int mv = 0;

				for(; mv < 256; mv++)
				{
					s -= hg[mv];
					if(s <= 0) break;
				}

				Head.M = (byte)mv;
				// Leaves Paint and PostProcess without a material until the next Setup rebuilds
				// it.
				Size = 0;

				return true;
			}
			return false;
		}

		/// <summary>
		/// マテリアルファイル読込み
		/// </summary>
		/// <param name="file">読込みファイルデータ</param>
		/// <param name="filename">読込みファイル名</param>
		/// <returns>true:正常終了 false:異常</returns>
		public unsafe bool Load(CoreFileData file, string filename)
		{
			IsValidSource = false;

			if(file.LoadCache(filename))
			{
				// Header layout: eleven 4-byte integers at offsets 0–43, then the bytes R, G, B
				// and M at 44–47, matching Save; pixel bytes start at offset 48.
				file.InitPointer(0);
				//ヘッダコピー
				Head.Power		= file.GetInt32();
				Head.Scale		= file.GetInt32();
				Head.Frequency	= file.GetInt32();
				Head.Blot		= file.GetInt32();
				Head.WaveF		= file.GetInt32();
				Head.WaveA		= file.GetInt32();
				Head.Thickness	= file.GetInt32();
				Head.SizeX		= file.GetInt32();
				Head.SizeY		= file.GetInt32();
				Head.MinV		= file.GetInt32();
				Head.MaxV		= file.GetInt32();
				Head.R			= file.GetByte();
				Head.G			= file.GetByte();
				Head.B			= file.GetByte();
				Head.M			= file.GetByte();

				// Pixels are accepted only when both sides are 1–1023 and the buffer holds 48 +
				// SizeX*SizeY bytes; otherwise the method returns false and IsValidSource stays
				// false.
				if(Head.SizeX > 0 && Head.SizeX < 1024 && Head.SizeY > 0 && Head.SizeY < 1024 &&
					file.Data != null && 48 + Head.SizeX * Head.SizeY <= file.Data.Length)
				{
					Source.Setup(Head.SizeX, Head.SizeY, 1, false);

					fixed(byte* dp = &Source.Bitmap[0], sp = &file.Data[0])
					{
						byte* ds = dp;
						byte* ss = sp + 48;

						for(int y = 0; y < Head.SizeY; y++)
						{
							ds = dp + Source.GetIndex(0, y); 
							// Pixels are stored row by row, one byte each, with no gaps between
							// rows.
							for(int x = 0; x < Head.SizeX; x++) *ds++ = *ss++;
						}
					}

					IsValidSource = true;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// マテリアルファイル保存
		/// </summary>
		/// <param name="file">保存ファイルデータ</param>
		/// <param name="filename">保存ファイル名</param>
		/// <returns>true 正常終了  false　異常</returns>
		public unsafe bool Save(CoreFileDT file, string filename)
		{
			// The header sizes come from Source, so the saved dimensions match the pixel block
			// written below.
			Head.SizeX = Source.SizeX;
			Head.SizeY = Source.SizeY;

			// Writes straight into the existing FileData buffer, which must already hold 48 +
			// SizeX*SizeY bytes.
			fixed(byte* dp = &file.FileData.Data[0])
			{
				//ヘッダ保存
				*(int*)(dp +  0) = Head.Power;
				*(int*)(dp +  4) = Head.Scale;
				*(int*)(dp +  8) = Head.Frequency;
				*(int*)(dp + 12) = Head.Blot;
				*(int*)(dp + 16) = Head.WaveF;
				*(int*)(dp + 20) = Head.WaveA;
				*(int*)(dp + 24) = Head.Thickness;
				*(int*)(dp + 28) = Head.SizeX;
				*(int*)(dp + 32) = Head.SizeY;
				*(int*)(dp + 36) = Head.MinV;
				*(int*)(dp + 40) = Head.MaxV;
				*(dp + 44) = Head.R;
				*(dp + 45) = Head.G;
				*(dp + 46) = Head.B;
				*(dp + 47) = Head.M;

				fixed(byte* sp = &Source.Bitmap[0])
				{
					byte* ss;
					byte* ds	= dp + 48;

					for(int y = 0; y < Head.SizeY; y++)
					{
						ss = sp + Source.GetIndex(0, y);
						for(int x = 0; x < Head.SizeX; x++) *ds++ = *ss++;
					}
				}
			}
			return file.Save(filename);
		}
	}
}
