/*
 * Turns a brush image into run-length stamp data and uses it to paint the canvas in two ways: Scan
 * lays dabs on a regular grid that sweeps the canvas in one of four directions, and Trace places
 * twisted dabs at strong edge points. SetupBrush must run before either, because it calls Setup to
 * bind the canvas, loads the brush, fills BrushCode and the run arrays, and prepares the colour
 * and option tables that both painters read. Each dab averages the colour under its footprint from
 * bytes 3 to 5 of each canvas pixel and blends that colour into bytes 0 to 2, weighted per brush
 * pixel. Byte 6 serves as a mask code, byte 7 as edge strength and byte 9 as a focus value that
 * indexes most per-dab tables. All random choices come from the one Random instance seeded in
 * Setup.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.MathEx;
using BRANENO.Lib.Color;
using BRANENO.Lib.Noise;
using BRANENO.Vp.Brush;
using BRANENO.Vp.Base;

namespace BRANENO.Vp.Stroke
{
	public partial class VpStroke
	{
		/// <summary>
		/// Passed to Brush.Load by SetupBrush; its size and bytes are read only while building
		/// BrushCode.
		/// </summary>
		private VpBrush Brush = new VpBrush();
		private CoreBitmapLayer LayerBrush = new CoreBitmapLayer( 10 );
		/// <summary>
		/// Scratch colour for RGB and HSL round trips in Scan and Twist; both set it with SetRgb
		/// before reading it.
		/// </summary>
		private CoreColor Color = new CoreColor( 1 );

		/// <summary>
		/// Every random decision in Scan and Twist draws from this generator, which Setup reseeds
		/// for each brush.
		/// </summary>
		private RandomMD Random = new RandomMD();
		/// <summary>
		/// Collect the X and Y coordinates of brush pixels above the threshold in SetupBrush; their
		/// sums place the brush origin and their Length() results become BrushSizeX and BrushSizeY.
		/// </summary>
		private CoreStat StatX = new CoreStat();
		private CoreStat StatY = new CoreStat();

		private const int RandomMagic = 127;

		/// <summary>
		/// Length of BrushRunWave in units of BrushIndexNum; SetSinWave fills 4 + 2 + 1 = 7 such
		/// blocks.
		/// </summary>
		public const int BRUSH_WAVE = 7;

		//スキャンディレクション

		public const int DOWN_RIGHT = 0x00;
		/// <summary>
		/// Values of VpStrokeScanParam.Direction; any other value makes Scan return without
		/// painting.
		/// </summary>
		public const int UP_RIGHT = 0x01;
		public const int DOWN_LEFT = 0x02;
		public const int UP_LEFT = 0x03;

		//マスキングモード

		public const int MASK_OFF = 0x00;
		/// <summary>
		/// MASK_ON and MASK_OVER both sample only pixels whose byte 6 matches the dab's centre
		/// pixel; MASK_OVER also paints over pixels that do not match.
		/// </summary>
		public const int MASK_ON = 0x01;
		public const int MASK_OVER = 0x02;

		//ツイストモード

		public const int TWIST_OFF = 0x00;
		/// <summary>
		/// Bit flags for VpStrokeTraceParam.Mode: TWIST_TOP shifts runs before the centre run,
		/// TWIST_BOTTOM those after it, and TWIST_BOTH sets both bits.
		/// </summary>
		public const int TWIST_TOP = 0x01;
		public const int TWIST_BOTTOM = 0x02;
		public const int TWIST_BOTH = 0x03;

		//コントラストモード

		public const int CONTRAST_OFF = 0x00;
		/// <summary>
		/// CONTRAST_RGB maps each averaged channel through TblContrast; CONTRAST_LIGHT maps only
		/// the HSL lightness.
		/// </summary>
		public const int CONTRAST_RGB = 0x01;
		public const int CONTRAST_LIGHT = 0x02;

		//メイン描画機能の追加設定

		public int BrushPixel = 0;

		//ブラシのダイレクト設定データ

		private byte[] BrushCode = new byte[256];
		/// <summary>
		/// Per-run data indexed by run number: BrushRunStart is the run's first pixel along the run
		/// axis relative to the brush origin, BrushRunLength its pixel count, and BrushRunSkip
		/// marks runs dropped in the current dab. BrushCode above holds two bytes per run pixel,
		/// weight then texture, with runs stored back to back in run order.
		/// </summary>
		private int[] BrushRunStart = new int[256];
		private int[] BrushRunLength = new int[256];
		private int[] BrushRunSkip = new int[256];

		//ブラシ転送時の条件設定

		private int SizeX = 0;
		/// <summary>
		/// Canvas width and height copied in Setup; every bounds check in Scan and Twist uses them.
		/// </summary>
		private int SizeY = 0;

		private CoreBitmapLayer Canvas = null;

		//ブラシ作成情報

		private int BrushSizeX = 0;
		/// <summary>
		/// BrushSizeX and BrushSizeY scale grid steps and wave amplitude; BrushIndexNum is the
		/// number of runs and BrushIndexStart the index-axis offset of run 0 from the brush origin.
		/// </summary>
		private int BrushSizeY = 0;
		private int BrushRunWaveNum = 0;
		private int BrushIndexNum = 0;
		private int BrushIndexStart = 0;
		/// <summary>
		/// True when the brush layer is narrower than it is tall: runs then lie along X, one per
		/// row; otherwise runs lie along Y, one per column.
		/// </summary>
		private bool BrushIsXrun = false;

		//筆先の乱れ発生装置

		private int[] BrushRunWave = new int[256];
		/// <summary>
		/// Sideways displacement per run sampled from SetSinWave; BrushRunWave holds the
		/// whole-pixel part and BrushRunWaveFrac the fractional part scaled to 0..255, used for
		/// anti-aliasing.
		/// </summary>
		private byte[] BrushRunWaveFrac = new byte[256];

		//パレット有効配列

		private bool[] PalValid = new bool[256];

		//ブラシ作成時のオプション設定

		private bool DoAntiAlias = false;								//ブラシのアンチエイリアスを行う
		/// <summary>
		/// DoEsc below can only be true when masking is on.
		/// </summary>
		private bool DoMasking = false;									//ブラシにマスクキングを指定
		private bool DoOverMask = false;								//ブラシに指定したマスキングを無視

		//ブラシオプション定数

		private int[] TblMaxVariance = new int[256];						//上限しきい値
		/// <summary>
		/// Variance limits per focus value, stored as the squared table value times 3 so they
		/// compare with a variance summed over three channels; 0x7fffffff means no upper limit.
		/// </summary>
		private int[] TblMinVariance = new int[256];						//下限しきい値

		//1piに対する全体の描画確率

		private int[] TblSkipProb = new int[256];							//Size当たりの１ipスキップ確率

		//スキャンオプション設定

		private int ModeContrast = 0;										//輝度の表現
		/// <summary>
		/// Set when any hue, chroma or lightness offset or random width is non-zero; Scan then
		/// converts each dab colour through the TblColor tables.
		/// </summary>
		private bool DoHCL = false;											//HSL処理が発生

		//スキャンオプション定数
		private byte[] TblContrast = new byte[256];							//コントラストテーブル

		/// <summary>
		/// Per-focus scale for the brush texture, applied only when IsValidTblTexture is set.
		/// </summary>
		private byte[] TblTexture = new byte[256];							//テクスチャテーブル
		private bool IsValidTblTexture = false;

		//スキャン範囲

		private int ScanMinF = 0;					//サンプリングフレーム下限
		/// <summary>
		/// ScanMinF and ScanMaxF bound the focus byte of every pixel a dab touches; ScanMinL and
		/// ScanMaxL bound the dithered R+G+B sum of its average colour.
		/// </summary>
		private int ScanMaxF = 0;					//サンプリングフレーム上限
		private int ScanMinL = 0;					//サンプリング範囲下限
		private int ScanMaxL = 0;					//サンプリング範囲上限

		//ランダム範囲指定

		private int ScanRandomRGB = 0;				//RGBランダム

		/// <summary>
		/// Random hue, chroma and lightness widths, clamped to zero or more in SetupBrush.
		/// </summary>
		private int ScanRandomHue = 0;				//ランダム色相幅
		private int ScanRandomCroma = 0;			//ランダム彩度幅
		private int ScanRandomLightUp = 0;			//ランダム明度幅アップ
		private int ScanRandomLightDown = 0;		//ランダム明度幅ダウン

		/// <summary>
		/// Lookup tables built in SetupBrush, each mapping a 0..255 component to its adjusted
		/// value: H, C and L add the fixed offsets, HU and HD also add or subtract the hue width,
		/// LU and LD also add the lightness up width or subtract the down width.
		/// </summary>
		private byte[] TblColorH = new byte[256];
		private byte[] TblColorC = new byte[256];
		private byte[] TblColorL = new byte[256];

		private byte[] TblColorHU = new byte[256];
		private byte[] TblColorHD = new byte[256];
		private byte[] TblColorLU = new byte[256];
		private byte[] TblColorLD = new byte[256];

		//RGB色相・彩度・明度加算(経験による加算の場合に有効)

		private int ScanAddHue = 0;					//スキャン時色相加算
		/// <summary>
		/// Fixed offsets applied to hue, chroma and lightness through the TblColor tables.
		/// </summary>
		private int ScanAddCroma = 0;				//スキャン時彩度加算
		private int ScanAddLight = 0;				//スキャン時明度加算

		//エスケープ

		private bool DoEsc = false;							//エスケープが発生
		/// <summary>
		/// EscCode is the palette back code; when the dab's mask equals it, positive EscWight and
		/// EscTexture weaken weight and texture, otherwise negative values do.
		/// </summary>
		private int EscCode = 0;							//テクスチャの紙色を指定
		private int EscWight = 0;							//描画エスケープの強さ指定
		private int EscTexture = 0;							//テクスチャエスケープの強さ指定

		//ディザマトリクス

		private int[] DitherBase = new int[]{
			-382, 26, -280, 128,
			230, -178, 332, -76,
			-230, 178, -332, 76,
			382, -26, 280, -128 };

		/// <summary>
		/// DitherBase divided by DitherDivide at the start of each Scan, indexed by the dab's grid
		/// column and row modulo 4.
		/// </summary>
		private int[] Dither = new int[16];							//ディザバッファ

		//初期化

		public void Setup( VpCommonParam param )
		{
			// Cleared here so that a SetupBrush which fails early leaves Scan and Trace with
			// nothing to paint.
			BrushPixel = 0;

			// Reseeded for every brush from the image id plus RandomMagic.
			Random.Randomize( param.ImageID + RandomMagic );

			Canvas = param.Canvas;
			SizeX = param.Canvas.SizeX;
			SizeY = param.Canvas.SizeY;
		}

		//ブラシの作成と作成オプションの設定

		public unsafe int SetupBrush( VpStrokeBrushParam param )
		{
			// Binds the canvas and resets BrushPixel first, so an early -1 return leaves no usable
			// brush.
			Setup( param.Common );

			//ブラシのロード

			double power = param.ScalePower / 1000.0;

			// The brush diagonal is (SizeR × Scale / 1000) raised to ScalePower / 1000; e.g. SizeR
			// 1000, Scale 50 and ScalePower 1000 give 50, while ScalePower 1200 gives about 109.
			double size = (double)param.Common.Canvas.SizeR * param.Scale / 1000.0;

			int diagonal = (int)System.Math.Pow( size, power );

			// Returns -1 when the brush file cannot be loaded.
			if( Brush.Load( param.Common.FileData, $"{param.Name}.brs", LayerBrush, diagonal, param.MinLength ) == false ) return -1;

			int sizex = LayerBrush.SizeX;
			int sizey = LayerBrush.SizeY;

			// Runs go along the shorter side; a 10 × 30 layer gives 30 runs along X, each at most
			// 10 pixels long.
			if( sizex < sizey )
			{
				BrushIsXrun = true;
				BrushIndexNum = sizey;
			}
			else
			{
				BrushIsXrun = false;
				BrushIndexNum = sizex;
			}

			// Room for the three SetSinWave segments plus the BrushIndexNum entries read past the
			// random offset in Scan.
			BrushRunWaveNum = BrushIndexNum * BRUSH_WAVE;

			// Two bytes are reserved per brush pixel, the most BrushCode can receive since no run
			// is longer than its line.
			CoreMath.InitArray( ref BrushCode, (byte)0, 2 * sizex * sizey );
			CoreMath.InitArray( ref BrushRunStart, 0, BrushIndexNum );
			CoreMath.InitArray( ref BrushRunLength, 0, BrushIndexNum );
			CoreMath.InitArray( ref BrushRunSkip, 0, BrushIndexNum );
			CoreMath.InitArray( ref BrushRunWave, 0, BrushRunWaveNum );
			CoreMath.InitArray( ref BrushRunWaveFrac, (byte)0, BrushRunWaveNum );
			
			//スキャニングの初期化

			int wight = CoreMath.MinMax( 256 * param.Wight / 100, 0, 256 );
			int texPow = CoreMath.Max( 0, 256 * param.TexPow / 100 );
			int numj;
			int numi;

			// j walks runs and i walks pixels along a run, whichever axis that is.
			if( BrushIsXrun == true )
			{
				numj = sizey;
				numi = sizex;
			}
			else
			{
				numj = sizex;
				numi = sizey;
			}

			StatX.Init();
			StatY.Init();

			fixed(byte* ptrsrc = &LayerBrush.Bitmap[0], ptrdst = &BrushCode[0] )
			{
				BrushPixel = 0;

				int x = 0;
				int y = 0;

				byte* ptrs;

				byte* ptrd  = ptrdst;

				for( int j = 0; j < numj; j++ )
				{
					if( BrushIsXrun == true )
					{
						y = j;
					}
					else
					{
						x = j;
					}

					// s0 starts past the end and s1 at 0; with no pixel above 32 in this line, rl
					// becomes 1 − numi, is clamped to 0, and the copy loop below does nothing.
					int s0 = numi;
					int s1 = 0;

					for( int i = 0; i < numi; i++ )
					{
						if( BrushIsXrun == true )
						{
							x = i;
						}
						else
						{
							y = i;
						}

						ptrs = ptrsrc + LayerBrush.GetIndex( x, y, 0 );

						// Brush channel 2 above 32 counts as covered; only those pixels set the
						// run bounds and feed StatX and StatY.
						if( ptrs[ 2 ] > 32 )
						{
							CoreMath.MaxLimit( ref s0, i );
							CoreMath.MinLimit( ref s1, i );

							StatX.Set( x );
							StatY.Set( y );
						}
					}

					// Gaps inside a run are kept, so rl counts every pixel from s0 to s1, not just
					// the covered ones.
					int rl = s1 - s0 + 1;
					if( rl < 0 ) rl = 0;

					for( int i = s0; i <= s1; i++ )
					{
						if( BrushIsXrun == true )
						{
							x = i;
						}
						else
						{
							y = i;
						}

						ptrs = ptrsrc + LayerBrush.GetIndex( x, y, 0 );

						// Weight scales the brush's channel 2 by wight, e.g. 200 with wight 128
						// gives 100; texture keeps channel 1 centred at 128 and scales its
						// deviation by texPow, e.g. 160 with texPow 128 gives 144.
						int f = wight * ptrs[ 2 ] / 256;

						int g = 128 + ( ptrs[ 1 ] - 128 ) * texPow / 256;

						CoreMath.MinMaxLimit( ref g, 0, 255 );

						*ptrd++ = (byte)f;
						*ptrd++ = (byte)g;
					}

					// BrushRunStart is still measured from the layer edge here; the position
					// correction below moves it.
					BrushRunLength[ j ] = rl;
					BrushRunStart[ j ] = s0;

					BrushPixel += rl;
				}
			}

			// With no covered pixel this returns -1 and BrushPixel stays 0, so Scan and Trace
			// paint nothing.
			if( BrushPixel <= 0 ) return -1;


			//位置補正

			if( BrushPixel > 0 )
			{
				// The coordinate sums are divided by BrushPixel, the total run length;
				// BrushIndexStart becomes the negated value on the index axis and every run start
				// is reduced by the value on the run axis, so dab positions are relative to this
				// point rather than to the layer's corner.
				int statcx = StatX.Sum / BrushPixel;
				int statcy = StatY.Sum / BrushPixel;

				if( BrushIsXrun == true )
				{
					BrushIndexStart = -statcy;
				}
				else
				{
					BrushIndexStart = -statcx;
				}

				for( int n = 0; n < BrushIndexNum; n++ )
				{
					if( BrushIsXrun == true )
					{
						BrushRunStart[ n ] -= statcx;
					}
					else
					{
						BrushRunStart[ n ] -= statcy;
					}
				}

				BrushSizeX = StatX.Length();
				BrushSizeY = StatY.Length();
			}


			//オプション処理・スキャンフレーム

			DoAntiAlias = ( param.DoAntiAlias != 0 );
			// MASK_OVER also sets DoMasking, since it differs from MASK_ON only in Scan's painting
			// test.
			DoMasking = ( param.MaskingMode != MASK_OFF );
			if( param.MaskingMode == MASK_OVER )
			{
				DoOverMask = true;
			}
			else
			{
				DoOverMask = false;
			}

			ModeContrast = param.ContrastMode;

			EscCode = param.Common.Palette.BackCode;
			EscWight = param.EscWight;
			EscTexture = param.EscTexture;

			// Escape applies only with masking, because it compares the dab's mask code with
			// EscCode.
			if( DoMasking == true && ( EscWight != 0 || EscTexture != 0 ) )
			{
				DoEsc = true;
			}
			else
			{
				DoEsc = false;
			}

			ScanMinF = param.MinF;
			ScanMaxF = param.MaxF;
			// The lightness frame is converted to the scale of the dithered R+G+B sum; e.g. MinL 0
			// gives −382 and MaxL 255 gives 1148, while that sum ranges from −382 to 1147 with
			// DitherDivide 1.
			ScanMinL = param.MinL * 6 - 0x17E;
			ScanMaxL = param.MaxL * 6 - 0x17E;

			ScanRandomRGB = CoreMath.Max( 0, param.RandRGB );

			ScanRandomHue = CoreMath.Max( 0, param.RandH );
			ScanRandomCroma = CoreMath.Max( 0, param.RandC );
			ScanRandomLightUp = CoreMath.Max( 0, param.RandLU );
			ScanRandomLightDown = CoreMath.Max( 0, param.RandLD );

			ScanAddHue = param.AddH;
			ScanAddCroma = param.AddC;
			ScanAddLight = param.AddL;

			// Any HCL offset or width turns on the HSL step; otherwise all seven tables become
			// identity maps and the step is skipped.
			if(
				ScanRandomHue != 0 || ScanRandomCroma != 0 || ScanRandomLightUp != 0 || ScanRandomLightDown != 0 ||
				ScanAddHue != 0 || ScanAddCroma != 0 || ScanAddLight != 0 )
			{
				DoHCL = true;

				for( int i = 0; i < 256; i++ )
				{
					// Hue goes through CoreMath.Circular with 252, while chroma and lightness are
					// clamped to 0..255.
					TblColorH[ i ] = (byte)CoreMath.Circular( i + ScanAddHue, 252 );

					int vc = i + ScanAddCroma;
					CoreMath.MinMaxLimit( ref vc, 0, 255 );
					TblColorC[ i ] = (byte)vc;

					int vl = i + ScanAddLight;
					CoreMath.MinMaxLimit( ref vl, 0, 255 );
					TblColorL[ i ] = (byte)vl;

					// HU and HD shift hue by ±ScanRandomHue, and LU and LD move lightness by the
					// up and down widths; Scan picks one mix per dab by grid parity.
					TblColorHU[ i ] = (byte)CoreMath.Circular( i + ScanAddHue + ScanRandomHue, 252 );
					TblColorHD[ i ] = (byte)CoreMath.Circular( i + ScanAddHue - ScanRandomHue, 252 );
					int vlu = i + ScanAddLight + ScanRandomLightUp;
					CoreMath.MinMaxLimit( ref vlu, 0, 255 );
					TblColorLU[ i ] = (byte)vlu;
					int vld = i + ScanAddLight - ScanRandomLightDown;
					CoreMath.MinMaxLimit( ref vld, 0, 255 );
					TblColorLD[ i ] = (byte)vld;
				}
			}
			else
			{
				DoHCL = false;

				for( int i = 0; i < 256; i++ )
				{
					TblColorH[ i ] = (byte)i;
					TblColorC[ i ] = (byte)i;
					TblColorL[ i ] = (byte)i;
					TblColorHU[ i ] = (byte)i;
					TblColorHD[ i ] = (byte)i;
					TblColorLU[ i ] = (byte)i;
					TblColorLD[ i ] = (byte)i;
				}
			}


			// Copies the caller's contrast and texture tables into this instance's arrays.
			param.TblContrast.Out( TblContrast );
			param.TblTexture.Out( TblTexture );
			IsValidTblTexture = param.TblTexture.IsValid;


			//筆運びの初期化

			if( param.WaveAmp > 0 ) SetSinWave( param.WaveAmp * 0.01, param.WaveFrq * 0.01 );

			return 0;
		}

		//筆運びのユニファイド初期化

		public void SetSinWave( double amp, double frq )
		{
			// Amplitude is a fraction of the brush extent along the runs, since the wave shifts
			// each run along its own axis.
			if( BrushIsXrun == true )
			{
				amp *= BrushSizeX;
			}
			else
			{
				amp *= BrushSizeY;
			}

			// frq becomes the total phase, about 2π per unit, spent over each segment.
			frq *= 6.28;

			int begin;
			int end;

			double num = 0;

			begin = 0;
			// The first segment covers 4 × BrushIndexNum entries, with amplitude falling linearly
			// from amp to amp/2.
			end = BrushIndexNum * 4;

			double dt;
			double d;
			double ampbuf;

			double start = amp / 1;
			double last = amp / 2;

			// Each segment gets the same total phase frq, so shorter segments oscillate faster per
			// entry.
			dt = frq / ( end - begin );

			for( int i = begin; i < end; i++ )
			{
				d = start + ( last - start ) * ( i - begin ) / ( end - begin );
				ampbuf = d * System.Math.Sin( num );
				BrushRunWave[ i ] = (int)ampbuf;

				// Fraction of the displacement scaled to 0..255; e.g. 2.25 gives wave 2 and frac
				// 64.
				int b = (int)( 256.0 * ( ampbuf - System.Math.Floor( ampbuf ) ) );
				BrushRunWaveFrac[ i ] = (byte)b;

				num += dt;
			}

			// The second segment, 2 × BrushIndexNum entries, falls from amp/2 to amp/4; num keeps
			// running, so the phase carries on from the first segment.
			begin = end;
			end += BrushIndexNum * 2;

			start = last;
			last = amp / 4;

			dt = frq / ( end - begin );

			for( int i = begin; i < end; i++ )
			{
				d = start + ( last - start ) * ( i - begin ) / ( end - begin );
				ampbuf = d * System.Math.Sin( num );
				BrushRunWave[ i ] = (int)ampbuf;

				int b = (int)( 256.0 * ( ampbuf - System.Math.Floor( ampbuf ) ) );
				BrushRunWaveFrac[ i ] = (byte)b;

				num += dt;
			}

			// The last segment, BrushIndexNum entries, falls from amp/4 to amp/8 and ends at 7 ×
			// BrushIndexNum entries.
			begin = end;
			end += BrushIndexNum ;

			start = last;
			last = amp / 8;

			dt = frq / ( end - begin );

			for( int i = begin; i < end; i++ )
			{
				d = start + ( last - start ) * ( i - begin ) / ( end - begin );
				ampbuf = d * System.Math.Sin( num );
				BrushRunWave[ i ] = (int)ampbuf;

				int b = (int)( 256.0 * ( ampbuf - System.Math.Floor( ampbuf ) ) );
				BrushRunWaveFrac[ i ] = (byte)b;

				num += dt;
			}
		}

		//スキャニング（ブラシ転送）

		public unsafe void Scan( VpStrokeScanParam param )
		{
			int vector = param.SkipVector;
			int vnoise = param.NoiseF;

			// The grid step is StepX or StepY percent of the brush extent, at least 1 pixel;
			// jitter widths are RandX or RandY percent of that step.
			int offx = CoreMath.Max( 1, BrushSizeX * param.StepX / 100 );
			int offy = CoreMath.Max( 1, BrushSizeY * param.StepY / 100 );
			int rndx = offx * param.RandX / 100;
			int rndy = offy * param.RandY / 100;
			int ditherDivide;

			// Nothing to paint without a built brush.
			if( BrushPixel <= 0 ) return;

			ditherDivide = CoreMath.Max( 1, param.DitherDivide );

			//ディザマトリックスの割り算

			for( int i = 0; i < 16; i++ )
			{
				// A larger DitherDivide weakens the dither; e.g. with 2, −382 becomes −191.
				Dither[ i ] = DitherBase[ i ] / ditherDivide;
			}


			//フレーム、スキップ確率、ランダム幅の算出

			int paintProb = (int)( 65536.0 * param.Probably / 100.0 );

			// Probabilities are scaled to 16-bit fixed point to compare with
			// Random.RandomShift(16); e.g. Probably 50 gives 32768.
			int minskip = 65536 * param.MinSkipProb / 100;
			int maxskip = 65536 * param.MaxSkipProb / 100;

			for( int i = 0; i < 256; i++ )
			{
				// The per-focus run skip probability interpolates between MinSkipProb and
				// MaxSkipProb by the table value over 256.
				TblSkipProb[ i ] = minskip + ( maxskip - minskip ) * param.TblSkipProb.Tbl[ i ] / 256;

				if( param.TblMinVariance.IsValid == true )
				{
					// E.g. a table value of 20 gives 1200, compared with the three-channel
					// variance.
					TblMinVariance[ i ] = param.TblMinVariance.Tbl[ i ] * param.TblMinVariance.Tbl[ i ] * 3;
				}
				else
				{
					TblMinVariance[ i ] = 0;
				}

				// A maximum table value of 0xff, or no table, disables the upper limit.
				if( param.TblMaxVariance.IsValid == true && param.TblMaxVariance.Tbl[ i ] < 0xff )
				{
					TblMaxVariance[ i ] = param.TblMaxVariance.Tbl[ i ] * param.TblMaxVariance.Tbl[ i ] * 3;
				}
				else
				{
					TblMaxVariance[ i ] = 0x7fffffff;
				}
			}


			int stepx;
			int fromx;
			int tox;
			int sizex;

			int stepy;
			int fromy;
			int toy;
			int sizey;

			// Each direction sets the sweep start, end and signed step on both axes, reaching half
			// a brush past the edges; an unknown direction returns.
			switch( param.Direction )
			{
				case DOWN_RIGHT:
					stepx = offx;
					fromx = 0;
					tox = SizeX + BrushSizeX / 2;
					stepy = -offy;
					fromy = SizeY + BrushSizeY / 2;
					toy = -BrushSizeY / 2;
					break;
				case UP_RIGHT:
					stepx = offx;
					fromx = -BrushSizeX / 2;
					tox = SizeX + BrushSizeX / 2;
					stepy = offy;
					fromy = -BrushSizeY / 2;
					toy = SizeY + BrushSizeY / 2;
					break;
				case DOWN_LEFT:
					stepx = -offx;
					fromx = SizeX + BrushSizeX / 2;
					tox = -BrushSizeX / 2;
					stepy = -offy;
					fromy = SizeY + BrushSizeY / 2;
					toy = -BrushSizeY / 2;
					break;
				case UP_LEFT:
					stepx = -offx;
					fromx = SizeX + BrushSizeX / 2;
					tox = -BrushSizeX / 2;
					stepy = offy;
					fromy = -BrushSizeY / 2;
					toy = SizeY + BrushSizeY / 2;
					break;
				default:
					return;
			}

			// Number of grid positions per axis; e.g. UP_RIGHT with SizeX 100, BrushSizeX 20 and
			// offx 10 runs from −10 to 110 and gives 13 columns.
			sizex = Math.Abs( tox - fromx ) / offx + 1;
			sizey = Math.Abs( toy - fromy ) / offy + 1;

			int cx = SizeX / 2;
			int cy = SizeY / 2;

			int frac = 0;

			// −1 means no mask filtering; otherwise mask holds the code from byte 6 of the dab's
			// centre pixel.
			int mask = -1;

			fixed( byte* ptrdst = &Canvas.Bitmap[ 0 ], ptrsrc = &BrushCode[ 0 ] )
			{
				int i;
				int j;

				for( int n = 0; n < sizey; n++ )
				{
					for( int m = 0; m < sizex; m++ )
					{
						// Each grid position is painted with probability paintProb / 65536.
						if( Random.RandomShift( 16 ) <= paintProb )
						{
							//座標確定

							int px = fromx + stepx * m;
							int py = fromy + stepy * n;
		
							// Jitter spans about ±rnd/4; e.g. rndx 40 moves x by −10 with a draw
							// of 0 and by +9 with a draw of 255.
							int x = px + rndx * Random.RandomInt( 0x100 ) / 0x200 - rndx / 4;
							int y = py + rndy * Random.RandomInt( 0x100 ) / 0x200 - rndy / 4;

							//雛形ブラシ波あて

							int offset = ( BrushRunWaveNum - BrushIndexNum ) * Random.RandomShift( 16 ) / 0x10000;

							//ブラシを当てる座標の算出

							int bxs = CoreMath.MinMax( x, 0, SizeX - 1 );
							// bxs and bys clamp the dab point into the canvas only to read its
							// centre pixel; the runs still use the unclamped x and y. The offset
							// above scales a 16-bit draw into the first 6 × BrushIndexNum wave
							// entries, so offset + j stays inside the 7 × BrushIndexNum filled by
							// SetSinWave.
							int bys = CoreMath.MinMax( y, 0, SizeY - 1 );

							if( param.TblPeripheralProb.IsValid == true )
							{
								// Distance from the canvas centre is scaled so each half-axis
								// counts up to 128; at a corner the sum reaches 256 and is capped
								// at 255. The dab is dropped when a 0..255 draw exceeds the table
								// value.
								int idc = CoreMath.Min( 0xff, 256 * Math.Abs( x - cx ) / SizeX + 256 * Math.Abs( y - cy ) / SizeY );
								if( Random.RandomInt( 256 ) > param.TblPeripheralProb.Tbl[ idc ] ) goto next;
							}

							byte* ptrs = ptrdst + Canvas.GetIndex( bxs, bys, 0 );

							// Byte 9 of the centre pixel selects this dab's skip probability.
							int focus = ptrs[ 9 ];

							int skipProb = TblSkipProb[ focus ];


							//塗りのピクセルの取得

							long sdc = 0;
							// Sampling state: sums and squared sums of the source colour, the
							// focus sum, and the focus range over counted pixels.
							int skipped = 0;
							int sampledRuns = 0;
							int focusMin = 255;
							int focusMax = 0;
							int cnt = 0;
							int csr = 0;
							int csg = 0;
							int csb = 0;
							int sr = 0;
							int sg = 0;
							int sb = 0;
							int runStart;
							int ry;
							int rx;
							int step;
							int runEnd;
							int paintSkipped;
							int cr;
							int cg;
							int cb;
							int wgt;
							int tex;
							int sum = 0;

							// With masking on, only pixels whose byte 6 equals the centre pixel's
							// code are sampled.
							mask = -1;
							if( DoMasking == true ) mask = ptrs[ 6 ];

							// Skip marks are cleared only when skips can happen; with skipProb 0
							// the stale marks are never read, because the painting loop tests
							// skipProb first.
							if( skipProb > 0 )
							{
								for( j = 0; j < BrushIndexNum; j++ )
								{
									BrushRunSkip[ j ] = 0;
								}
							}

							for( j = 0; j < BrushIndexNum; j++ )
							{
								// Run 0 is never skipped and no two adjacent runs are; each skip
								// pulls the following runs back one step on the index axis and
								// skipped × SkipVector along the run axis.
								if( j > 0 && BrushRunSkip[ j - 1 ] == 0 && Random.RandomShift( 16 ) < skipProb )
								{
									BrushRunSkip[ j ] = 1;
									skipped++;
								}
								else if( BrushIsXrun == true )
								{
									//Xランスキャン

									ry = y + BrushIndexStart - skipped + j;
									if( ry >= 0 && ry < SizeY )
									{
										// The run start is clamped to 0 and the end to the canvas
										// width, so sampling covers only the visible part.
										runStart = CoreMath.Max( 0, x + BrushRunStart[ j ] + BrushRunWave[ offset + j ] - skipped * vector );
										runEnd = CoreMath.Min( SizeX, runStart + BrushRunLength[ j ] );

										ptrs = ptrdst + Canvas.GetIndex( runStart, ry, 0 );

										for( i = runStart; i < runEnd; i++ )
										{
											//編集可能フレームチェック

											int pixelFocus = ptrs[ 9 ];

											// A single pixel outside the focus frame abandons the
											// whole dab.
											if( pixelFocus < ScanMinF || pixelFocus > ScanMaxF )
											{
												goto next;
											}

											if( mask < 0 || ptrs[ 6 ] == mask )
											{
												cb = ptrs[ 3 ];
												cg = ptrs[ 4 ];
												cr = ptrs[ 5 ];

												csb += cb;
												csg += cg;
												csr += cr;

												// The squared sum feeds the variance test below.
												sdc += cb * cb + cg * cg + cr * cr;

												cnt++;

												sum += pixelFocus;

												CoreMath.MinLimit( ref focusMax, pixelFocus );
												CoreMath.MaxLimit( ref focusMin, pixelFocus );
											}

											// Moves to the next pixel along the X run.
											ptrs += Canvas.SizeP;
										}
									}
								}
								else
								{
									//Yランスキャン

									rx = x + BrushIndexStart - skipped + j;
									if( rx >= 0 && rx < SizeX )
									{
										// Y-run sampling mirrors the X case with the axes swapped,
										// recomputing the pointer for each pixel.
										runStart = CoreMath.Max( 0, y + BrushRunStart[ j ] + BrushRunWave[ offset + j ] - skipped * vector );
										runEnd = CoreMath.Min( SizeY, runStart + BrushRunLength[ j ] );

										for( i = runStart; i < runEnd; i++ )
										{
											ptrs = ptrdst + Canvas.GetIndex( rx, i, 0 );

											//編集可能フレームチェック

											int pixelFocus = ptrs[ 9 ];

											if( pixelFocus < ScanMinF || pixelFocus > ScanMaxF )
											{
												goto next;
											}

											if( mask < 0 || ptrs[ 6 ] == mask )
											{
												cb = ptrs[ 3 ];
												cg = ptrs[ 4 ];
												cr = ptrs[ 5 ];

												csb += cb;
												csg += cg;
												csr += cr;

												sdc += cb * cb + cg * cg + cr * cr;

												cnt++;

												sum += pixelFocus;

												CoreMath.MinLimit( ref focusMax, pixelFocus );
												CoreMath.MaxLimit( ref focusMin, pixelFocus );
											}
										}
									}
								}

								// Skipped runs are counted too; when painting is reached this
								// equals BrushIndexNum, since every early exit jumps to next.
								sampledRuns++;
							}

							if( cnt > 0 )
							{
								sr = csr / cnt;
								sg = csg / cnt;
								sb = csb / cnt;

								//編集明度をフレームチェック

								int sc = sr + sg + sb + Dither[ ( m & 0x03 ) + ( ( n & 0x03 ) << 2 ) ];
								// sc is the average R+G+B plus the dither entry at (m mod 4) + 4 ×
								// (n mod 4); the dab is dropped outside the lightness frame.
								if( sc < ScanMinL || sc > ScanMaxL )
								{
									goto next;
								}
		

								//ブラシの明度
	
								int scy = sum / cnt;

								if( vnoise > 0 )
								{
									scy += Random.RandomPlusMinus( vnoise );
									CoreMath.MinMaxLimit( ref scy, 0, 255 );
								}

								//しきい値
	
								if( param.TblMinVariance.IsValid == true || param.TblMaxVariance.IsValid == true )
								{
									// Variance summed over channels is (squared sum − cnt ×
									// squared mean) / cnt; e.g. blue values 0 and 20 give (400 − 2
									// × 100) / 2 = 100.
									sdc = ( sdc - cnt * ( sr * sr + sg * sg + sb * sb ) ) / cnt;
		
									// The upper limit is looked up at the highest focus seen and
									// the lower limit at the lowest.
									if( sdc > TblMaxVariance[ focusMax ] || sdc < TblMinVariance[ focusMin ] )
									{
										goto next;
									}
								}
	

								//コントラストテーブルで変化

								if( ModeContrast == VpStroke.CONTRAST_RGB )
								{
									sr = TblContrast[ sr ];
									sg = TblContrast[ sg ];
									sb = TblContrast[ sb ];
								}
								else if( ModeContrast == VpStroke.CONTRAST_LIGHT )
								{
									// Lightness-only contrast converts to HSL, maps L and converts
									// back.
									Color.SetRgb( sr, sg, sb );
									Color.SetHsl( Color.H, Color.S, TblContrast[ Color.L ] );

									sr = Color.R;
									sg = Color.G;
									sb = Color.B;
								}


								//HSL処理

								if( DoHCL == true )
								{
									Color.SetRgb( sr, sg, sb );

									// Grid parity picks one of four mixes per 2 × 2 cell (hue up,
									// lightness up, lightness down, hue down), so neighbouring
									// dabs vary in opposite directions.
									switch( ( m & 0x01 ) + ( ( n & 0x01 ) << 1 ) )
									{
										case 0:
											Color.H = TblColorHU[ Color.H ];
											Color.S = TblColorC[ Color.S ];
											Color.L = TblColorL[ Color.L ];
											break;
										case 1:
											Color.H = TblColorH[ Color.H ];
											Color.S = TblColorC[ Color.S ];
											Color.L = TblColorLU[ Color.L ];
											break;
										case 2:
											Color.H = TblColorH[ Color.H ];
											Color.S = TblColorC[ Color.S ];
											Color.L = TblColorLD[ Color.L ];
											break;
										case 3:
											Color.H = TblColorHD[ Color.H ];
											Color.S = TblColorC[ Color.S ];
											Color.L = TblColorL[ Color.L ];
											break;
									}

									Color.SetHsl( Color.H, Color.S, Color.L );

									sr = Color.R;
									sg = Color.G;
									sb = Color.B;
								}


								//RGB要素のランダム変化

								if( ScanRandomRGB > 0 )
								{
									// Channels may leave 0..255 here; they are clamped when
									// texture is added during painting.
									sr += Random.RandomPlusMinus( ScanRandomRGB );
									sg += Random.RandomPlusMinus( ScanRandomRGB );
									sb += Random.RandomPlusMinus( ScanRandomRGB );
								}
							
								//ランランループ・制御は最初に

								paintSkipped = 0;

								fixed( byte* ptrwc = &BrushCode[ 0 ] )
								{
									// ptrw walks BrushCode in the order SetupBrush wrote it, so
									// every skipped or off-canvas run must still advance it by 2 ×
									// its length.
									byte* ptrw = ptrwc;

									for( i = 0; i < sampledRuns; i++ )
									{
										if( skipProb > 0 && BrushRunSkip[ i ] != 0 )
										{
											paintSkipped++;

											ptrw += 2 * BrushRunLength[ i ];
										}
										else if( BrushIsXrun == true )
										{
											// Runs are placed from the unclamped x and y, so parts
											// off the canvas are passed over pixel by pixel.
											ry = y + BrushIndexStart - paintSkipped + i;

											if( ry >= 0 && ry < SizeY )
											{
												//フラクセット

												step = BrushRunWave[ offset + i ];
												frac = BrushRunWaveFrac[ offset + i ];

												//X方向スタートポジション

												runStart = x + BrushRunStart[ i ] + step - paintSkipped * vector;

												//転送ピクセル数

												runEnd = runStart + BrushRunLength[ i ];

												// ptrw advances one pair per run pixel whether or
												// not that pixel is painted.
												for( j = runStart; j < runEnd; j++ )
												{
													ptrs = ptrdst + Canvas.GetIndex( j, ry, 0 );

													if( j >= 0 && j < SizeX )
													{
														if( DoOverMask == true || mask < 0 || ptrs[ 6 ] == mask )
														{
															wgt = ptrw[ 0 ];
															tex = ptrw[ 1 ];
															if( DoAntiAlias == true )
															{
																// Anti-aliasing blends each pair with its neighbour
																// by the wave fraction: with a non-negative step
																// toward the previous pair by frac, otherwise toward
																// the next by 256 − frac; e.g. frac 64, weight 200
																// and previous weight 100 give 175. The pixel at
																// that end of a run has no such neighbour and is
																// left unblended.
																if( step >= 0 )
																{
																	if( j > runStart )
																	{
																		wgt = wgt + ( ptrw[ -2 ] - wgt ) * frac / 256;
																		tex = tex + ( ptrw[ -1 ] - tex ) * frac / 256;
																	}
																}
																else
																{
																	if( j < runEnd - 1 )
																	{
																		wgt = wgt + ( ptrw[ 2 ] - wgt ) * ( 256 - frac ) / 256;
																		tex = tex + ( ptrw[ 3 ] - tex ) * ( 256 - frac ) / 256;
																	}
																}
															}
	
															// Texture is centred on 0, then scaled by the focus
															// texture table when present.
															tex -= 128;

															if( IsValidTblTexture == true )
															{
																tex = tex * TblTexture[ ptrs[ 9 ] ] / 256;
															}

															//エスケープ処理

															if( DoEsc == true )
															{
																// E.g. EscWight 64 turns weight 200 into 150 on
																// back-code pixels; a negative value instead weakens
																// all other pixels.
																if( mask == EscCode )
																{
																	if( EscTexture > 0 )
																	{
																		tex = tex * ( 256 - EscTexture ) / 256;
																	}
																	if( EscWight > 0 )
																	{
																		wgt = wgt * ( 256 - EscWight ) / 256;
																	}
																}
																else
																{
																	if( EscTexture < 0 )
																	{
																		tex = tex * ( 256 + EscTexture ) / 256;
																	}
																	if( EscWight < 0 )
																	{
																		wgt = wgt * ( 256 + EscWight ) / 256;
																	}
																}
															}

															// Texture shifts all three channels equally before
															// clamping.
															cr = CoreMath.MinMax( sr + tex, 0, 255 );
															cg = CoreMath.MinMax( sg + tex, 0, 255 );
															cb = CoreMath.MinMax( sb + tex, 0, 255 );

															// Each channel moves toward the target by wgt/256;
															// e.g. current 100, target 200 and weight 128 give
															// 150. Bytes 0, 1 and 2 receive blue, green and red.
															ptrs[ 0 ] = (byte)( ptrs[ 0 ] + ( cb - ptrs[ 0 ] ) * wgt / 256 );
															ptrs[ 1 ] = (byte)( ptrs[ 1 ] + ( cg - ptrs[ 1 ] ) * wgt / 256 );
															ptrs[ 2 ] = (byte)( ptrs[ 2 ] + ( cr - ptrs[ 2 ] ) * wgt / 256 );
														}
													}

													ptrw += 2;
												}
											}
											else
											{
												ptrw += 2 * BrushRunLength[ i ];
											}
										}
										else
										{
											// Y-run painting mirrors the X case with the axes
											// swapped.
											rx = x + BrushIndexStart - paintSkipped + i;

											if( rx >= 0 && rx < SizeX )
											{
												//フラクセット

												step = BrushRunWave[ offset + i ];
												frac = BrushRunWaveFrac[ offset + i ];

												//Y方向スタートポジション

												runStart = y + BrushRunStart[ i ] + step - paintSkipped * vector;

												//転送ピクセル数
												runEnd = runStart + BrushRunLength[ i ];

												for( j = runStart; j < runEnd; j++ )
												{
													ptrs = ptrdst + Canvas.GetIndex( rx, j, 0 );

													if( j >= 0 && j < SizeY )
													{
														if( DoOverMask == true || mask < 0 || ptrs[ 6 ] == mask )
														{
															wgt = ptrw[ 0 ];
															tex = ptrw[ 1 ];
															if( DoAntiAlias == true )
															{
																if( step >= 0 )
																{
																	if( j > runStart )
																	{
																		wgt = wgt + ( ptrw[ -2 ] - wgt ) * frac / 256;
																		tex = tex + ( ptrw[ -1 ] - tex ) * frac / 256;
																	}
																}
																else
																{
																	if( j < runEnd - 1 )
																	{
																		wgt = wgt + ( ptrw[ 2 ] - wgt ) * ( 256 - frac ) / 256;
																		tex = tex + ( ptrw[ 3 ] - tex ) * ( 256 - frac ) / 256;
																	}
																}
															}
	
															tex -= 128;

															if( IsValidTblTexture == true )
															{
																tex = tex * TblTexture[ ptrs[ 9 ] ] / 256;
															}

															//エスケープ処理

															if( DoEsc == true )
															{
																if( mask == EscCode )
																{
																	if( EscWight > 0 )
																	{
																		wgt = wgt * ( 256 - EscWight ) / 256;
																	}
																	if( EscTexture > 0 )
																	{
																		tex = tex * ( 256 - EscTexture ) / 256;
																	}
																}
																else
																{
																	if( EscWight < 0 )
																	{
																		wgt = wgt * ( 256 + EscWight ) / 256;
																	}
																	if( EscTexture < 0 )
																	{
																		tex = tex * ( 256 + EscTexture ) / 256;
																	}
																}
															}

															cr = CoreMath.MinMax( sr + tex, 0, 255 );
															cg = CoreMath.MinMax( sg + tex, 0, 255 );
															cb = CoreMath.MinMax( sb + tex, 0, 255 );

															ptrs[ 0 ] = (byte)( ptrs[ 0 ] + ( cb - ptrs[ 0 ] ) * wgt / 256 );
															ptrs[ 1 ] = (byte)( ptrs[ 1 ] + ( cg - ptrs[ 1 ] ) * wgt / 256 );
															ptrs[ 2 ] = (byte)( ptrs[ 2 ] + ( cr - ptrs[ 2 ] ) * wgt / 256 );
														}
													}
												
													ptrw += 2;
												}
											}
											else
											{
												ptrw += 2 * BrushRunLength[ i ];
											}
										}
									}
								}
							}
						}

						// Every rejected test jumps here, ending the dab and moving on to the next
						// grid position.
						next: ;
					}
				}
			}
		}
	
		//ツイスト: 横ランのブラシ (ランは X 方向、Y 方向に並ぶ)

		public void TwistX( VpStrokeTraceParam param )
		{
			Twist( param, true );
		}

		//ツイスト: 縦ランのブラシ (ランは Y 方向、X 方向に並ぶ)

		public void TwistY( VpStrokeTraceParam param )
		{
			Twist( param, false );
		}

		//エッジに沿ってブラシをねじりながら置く (升目ごとに最も強いエッジの点へ)
		//  Step[f]: 升目の幅 (ブラシの大きさ×Step%)、Edge[f]: エッジ強度に掛ける置く確率、Length[f]: ランの並びのうち描く長さ
		//  Smooth: 向きを測る半径 (ブラシの長さの%)、Mode: ねじる側 (TWIST_*)、Diff: 絵との差がこれ以下なら置かない

		private unsafe void Twist( VpStrokeTraceParam param, bool isXrun )
		{
			// center is the middle run; radius is the gradient sampling distance, Smooth percent
			// of the run count and at least 1.
			int center = BrushIndexNum / 2;
			int radius = CoreMath.Max( 1, BrushIndexNum * param.Smooth / 100 );
			int[] shift = new int[ BrushIndexNum ];
			int[] runOffset = new int[ BrushIndexNum ];
			int baseX = CoreMath.Max( 1, BrushSizeX * param.Step / 100 );
			int baseY = CoreMath.Max( 1, BrushSizeY * param.Step / 100 );

			// Prefix sums of 2 × run length give each run's start in BrushCode; e.g. lengths 3 and
			// 5 give offsets 0, 6 and 16.
			for( int j = 1; j < BrushIndexNum; j++ )
			{
				runOffset[ j ] = runOffset[ j - 1 ] + 2 * BrushRunLength[ j - 1 ];
			}

			fixed( byte* ptrdst = &Canvas.Bitmap[ 0 ], ptrcode = &BrushCode[ 0 ] )
			{
				// Cells are baseY rows tall; their width varies per cell through TblStep.
				for( int py = 0; py < SizeY; py += baseY )
				{
					// Cancellation is checked once per row of cells.
					param.Common.CancelToken.ThrowIfCancellationRequested();

					int px = 0;
					while( px < SizeX )
					{
						byte* ptrc = ptrdst + Canvas.GetIndex( px, py, 0 );
						int focus = ptrc[ 9 ];
						// Cell width is baseX scaled by TblStep at the focus of the cell's
						// top-left pixel, at least 1.
						int step = CoreMath.Max( 1, param.TblStep.IsValid ? baseX * param.TblStep.Tbl[ focus ] / 256 : baseX );

						//升目の中で最も強いエッジの点に置く

						int x = px, y = py, edge = -1;
						// The pixel with the largest byte 7 in the cell is chosen; ties keep the
						// first one found.
						for( int cy = py; cy < CoreMath.Min( SizeY, py + baseY ); cy++ )
						{
							for( int cx = px; cx < CoreMath.Min( SizeX, px + step ); cx++ )
							{
								int e = ptrdst[ Canvas.GetIndex( cx, cy, 7 ) ];
								if( e > edge )
								{
									edge = e;
									x = cx;
									y = cy;
								}
							}
						}
						// px advances before any continue below, so rejected cells cannot stall
						// the loop.
						px += step;

						ptrc = ptrdst + Canvas.GetIndex( x, y, 0 );
						focus = ptrc[ 9 ];
						// The chosen point must lie inside the focus frame.
						if( focus < ScanMinF || focus > ScanMaxF ) continue;

						//エッジの強さで置くかどうか

						if( param.TblEdge.IsValid ) edge = edge * param.TblEdge.Tbl[ focus ] / 256;
						// The chance of placing is the edge value, optionally scaled by TblEdge,
						// over 256.
						if( Random.RandomInt( 256 ) >= edge ) continue;

						//輪郭の向き (明度の勾配に直交)

						int gx = Light( ptrdst, x + radius, y ) - Light( ptrdst, x - radius, y );
						int gy = Light( ptrdst, x, y + radius ) - Light( ptrdst, x, y - radius );
						// trun and tidx are the contour direction's components along the run axis
						// and along the index axis, so trun / tidx is how far a run moves per run
						// index.
						int trun = isXrun ? -gy : gx;
						int tidx = isXrun ? gx : -gy;

						//ランごとのずらし量 (ねじり)

						int half = BrushIndexNum / 2;
						// half sets how many runs on each side of center are used, scaled by
						// TblLength at the point's focus.
						if( param.TblLength.IsValid ) half = half * param.TblLength.Tbl[ focus ] / 256;
						for( int j = 0; j < BrushIndexNum; j++ )
						{
							shift[ j ] = 0;
							// Runs before the centre twist with TWIST_TOP and runs after it with
							// TWIST_BOTTOM; the centre run never moves, and a zero tidx leaves all
							// runs unshifted.
							bool twist = ( j < center && ( param.Mode & TWIST_TOP ) != 0 ) || ( j > center && ( param.Mode & TWIST_BOTTOM ) != 0 );
							if( twist && tidx != 0 )
							{
								// Shift grows with distance from the centre; e.g. 20 runs, j 0,
								// trun 5 and tidx 10 give −5. It is clamped to ±BrushIndexNum.
								shift[ j ] = CoreMath.MinMax( ( j - center ) * trun / tidx, -BrushIndexNum, BrushIndexNum );
							}
						}

						//足跡の色 (元画像)

						int mask = DoMasking ? ptrc[ 6 ] : -1;
						int cnt = 0, sr = 0, sg = 0, sb = 0;
						// Averages the source colour over the twisted footprint, skipping
						// off-canvas pixels and, with masking, pixels of another mask code.
						for( int j = center - half; j <= center + half; j++ )
						{
							if( j < 0 || j >= BrushIndexNum ) continue;
							for( int i = 0; i < BrushRunLength[ j ]; i++ )
							{
								int rx, ry;
								RunPoint( isXrun, x, y, j, i, shift[ j ], out rx, out ry );
								if( rx < 0 || rx >= SizeX || ry < 0 || ry >= SizeY ) continue;
								byte* ptrs = ptrdst + Canvas.GetIndex( rx, ry, 0 );
								if( mask >= 0 && ptrs[ 6 ] != mask ) continue;
								sb += ptrs[ 3 ];
								sg += ptrs[ 4 ];
								sr += ptrs[ 5 ];
								cnt++;
							}
						}
						// If no pixel was counted there is nothing to paint at this point.
						if( cnt <= 0 ) continue;
						sr /= cnt;
						sg /= cnt;
						sb /= cnt;

						if( param.TblContrastRgb.IsValid )
						{
							// Stretches each channel away from 128; e.g. 200 with table value 128
							// gives 236.
							sr = CoreMath.MinMax( sr + ( sr - 128 ) * param.TblContrastRgb.Tbl[ focus ] / 256, 0, 255 );
							sg = CoreMath.MinMax( sg + ( sg - 128 ) * param.TblContrastRgb.Tbl[ focus ] / 256, 0, 255 );
							sb = CoreMath.MinMax( sb + ( sb - 128 ) * param.TblContrastRgb.Tbl[ focus ] / 256, 0, 255 );
						}
						if( param.TblContrastHsl.IsValid )
						{
							Color.SetRgb( sr, sg, sb );
							// The same stretch is applied to HSL lightness only.
							Color.SetHsl( Color.H, Color.S, CoreMath.MinMax( Color.L + ( Color.L - 128 ) * param.TblContrastHsl.Tbl[ focus ] / 256, 0, 255 ) );
							sr = Color.R;
							sg = Color.G;
							sb = Color.B;
						}

						//すでに絵がその色なら置かない

						if( param.Diff > 0 && Math.Abs( sr - ptrc[ 2 ] ) + Math.Abs( sg - ptrc[ 1 ] ) + Math.Abs( sb - ptrc[ 0 ] ) <= param.Diff ) continue;

						//ブラシ転送

						for( int j = center - half; j <= center + half; j++ )
						{
							// The Diff test above compares the new colour with bytes 0..2 at the
							// chosen point by summed absolute difference; e.g. Diff 30 skips when
							// the channels differ by 30 or less in total. Runs outside
							// 0..BrushIndexNum−1 are skipped here as in sampling.
							if( j < 0 || j >= BrushIndexNum ) continue;
							// Each run starts at its own offset in BrushCode, so runs left out by
							// half need no pointer stepping.
							byte* ptrw = ptrcode + runOffset[ j ];
							for( int i = 0; i < BrushRunLength[ j ]; i++, ptrw += 2 )
							{
								int rx, ry;
								RunPoint( isXrun, x, y, j, i, shift[ j ], out rx, out ry );
								if( rx < 0 || rx >= SizeX || ry < 0 || ry >= SizeY ) continue;
								byte* ptrs = ptrdst + Canvas.GetIndex( rx, ry, 0 );
								// Masking is enforced here unless MASK_OVER is set.
								if( !DoOverMask && mask >= 0 && ptrs[ 6 ] != mask ) continue;

								int wgt = ptrw[ 0 ];
								// Twist uses the stored weight and texture directly, with no wave
								// displacement, anti-aliasing or escape.
								int tex = ptrw[ 1 ] - 128;
								if( IsValidTblTexture == true )
								{
									tex = tex * TblTexture[ ptrs[ 9 ] ] / 256;
								}
								int cr = CoreMath.MinMax( sr + tex, 0, 255 );
								int cg = CoreMath.MinMax( sg + tex, 0, 255 );
								int cb = CoreMath.MinMax( sb + tex, 0, 255 );

								// Same weighted blend as in Scan.
								ptrs[ 0 ] = (byte)( ptrs[ 0 ] + ( cb - ptrs[ 0 ] ) * wgt / 256 );
								ptrs[ 1 ] = (byte)( ptrs[ 1 ] + ( cg - ptrs[ 1 ] ) * wgt / 256 );
								ptrs[ 2 ] = (byte)( ptrs[ 2 ] + ( cr - ptrs[ 2 ] ) * wgt / 256 );
							}
						}
					}
				}
			}
		}

		//ラン j の i 番目の画素の位置

		private void RunPoint( bool isXrun, int x, int y, int j, int i, int shift, out int rx, out int ry )
		{
			// Places pixel i of run j relative to the dab point: along the run axis from the run
			// start plus the twist shift, and across it at BrushIndexStart + j.
			if( isXrun )
			{
				rx = x + BrushRunStart[ j ] + shift + i;
				ry = y + BrushIndexStart + j;
			}
			else
			{
				rx = x + BrushIndexStart + j;
				ry = y + BrushRunStart[ j ] + shift + i;
			}
		}

		//元画像の明るさ (範囲外は端の値)

		private unsafe int Light( byte* ptrdst, int x, int y )
		{
			// Coordinates are clamped to the canvas, so samples past an edge repeat the edge
			// pixel; the result counts byte 4 twice and ranges from 0 to 1020.
			byte* p = ptrdst + Canvas.GetIndex( CoreMath.MinMax( x, 0, SizeX - 1 ), CoreMath.MinMax( y, 0, SizeY - 1 ), 0 );
			return p[ 3 ] + 2 * p[ 4 ] + p[ 5 ];
		}

		//エッジトレーサー

		public void Trace( VpStrokeTraceParam param )
		{
			// Without a built brush Trace does nothing; otherwise the run axis picks TwistX or
			// TwistY, and both end in Twist.
			if( BrushPixel > 0 )
			{
				if( BrushIsXrun == true )
				{
					TwistX( param );
				}
				else
				{
					TwistY( param );
				}
			}
		}
	}
}
