/*
 * Keeps an editable copy of a procedure list for one slot and converts it to and from a score
 * image. A score image is a bitmap of gray frames that hold class pictures, property pictures,
 * value bars, curve graphs and embedded bitmaps. LoadOverride, or CreateOverride for a new slot,
 * fills Procedure from slot files and copies it into BaseProcedure; later property reads compare
 * against that copy to report IsModified. OverrideValue is the single get/set entry point, and the
 * property table built by DefineOverride routes each call to a volume, table or bitmap handler.
 * EncodeScore lays out and draws BitmapScoore in three passes over GetScoreProperty. DecodeScore
 * flood-fills the gray regions of BitmapScoore, matches pictures to find class and property codes,
 * and writes values back through OverrideValue; procedures can also travel as a seeded binary
 * block, and MakeScoreHash derives an ID that is checked against a signature.
 */
using System;
using System.Windows.Forms;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.Geometric;
using BRANENO.Lib.Argument;
using BRANENO.Lib.ColorMap;
using BRANENO.Lib.FileDT;
using BRANENO.Lib.File;
using BRANENO.Lib.BitmapDT;
using BRANENO.Lib.Table;
using BRANENO.Lib.Noise;
using BRANENO.Lib.Score;
using BRANENO.Vp.Proc;
using BRANENO.Vp.Brush;
using BRANENO.Lib.CodeSigning;
using BRANENO.Lib.MathEx;


namespace BRANENO.Vp.Score
{
	public partial class VpProcScore : VpProcEditor
	{
		/// <summary>
		/// RSA public key in the XML key-value format. MakeScoreHash passes it to
		/// CoreSigning.VerifyDigitalSignature to check Header.CodeSign against the freshly computed
		/// Header.ID.
		/// </summary>
		public const string PublicKey =  "<RSAKeyValue>" +
		 "<Modulus>27YmhmwmVZyQIuKaTMdJhUng5mhQb+vzpIqr4Z7mO6QiOQM7jSR4bUyb" +
		 "LMA3nvvaUPnpSLJ9mpNQ//lKS7Qrmufs6Cy3yfYLXgvjErxODBItUPVZmtXrcEfP" +
		 "TL2sa3xGRqaGtL5K3H3RP0KiWgIZJbzQm5l5XOaYCR4jWck5+sk=</Modulus>" +
		 "<Exponent>AQAB</Exponent>" +
		 "</RSAKeyValue>" ;
		/// <summary>
		/// Result of the last hash and signature check. MakeScoreHash sets Inactive when the header
		/// carries no signature, Active when the signature verifies against the new ID, and
		/// Modified when it does not. DecodeScore sets Error before decoding, so a decode that
		/// stops early leaves Error in place.
		/// </summary>
		public enum SCORE_STATUS
		{
			Inactive,
			Active,
			Modified,
			Error
		}
		public SCORE_STATUS ScoreStatus;
		/// <summary>
		/// Identifier kept across a decode. MakeScoreHash(true) copies the new Header.ID here.
		/// DecodeScore stores the header ID as decoded and then calls MakeScoreHash(false), so
		/// ScoreID and Header.ID can differ afterwards.
		/// </summary>
		public string ScoreID;
		public const int FlagModifiedVolume = 0x01;
		public const int FlagModifiedTable	= 0x02;
		public const int FlagModifiedBitmap	= 0x04;

		//**************
		// パラメータ定数
		//**************
		public const int NumberOfPainter		= 16;
		public const int NumberOfScoreProcedure	= 32;
		public const int NumberOfBase			= 16;
		public const int NumberOfClass			= 16;
		public const int NumberOfSuffix			= 8;
		public const int NumberOfAtr			= 3;
		public const int NumberOfProperty		= 79;
		public const int MinIndexProc			= 1;
		public const int MaxIndexProc			= 15;
		public const int MaxOverrideLevel		= 5;
		/// <summary>
		/// Gray levels of the score image. ColorClass (0xc0) marks class frames, ColorProperty
		/// (0x74) marks property frames and ColorSpace (0xff) is the white background. All three
		/// are exact grays (R = G = B), which DecodeScore relies on when it assigns region codes.
		/// </summary>
		public const int ColorFrame				= 0x00;
		public const int ColorSpace				= 0xff;
		public const int ColorBase				= 0xff;
		public const int ColorClass				= 0xc0;
		public const int ColorProperty			= 0x74;
		/// <summary>
		/// Bar colour EncodeBar uses for the filled part of a volume bar. It is not gray, so
		/// decoding gives these pixels no region code.
		/// </summary>
		public const int ColorBar_R				= 0x33;
		public const int ColorBar_G				= 0x99;
		public const int ColorBar_B				= 0xff;
		/// <summary>
		/// Fill colour of the table graphs EncodeTable draws. DecodePropertyTable finds a column's
		/// height by scanning until it meets a pixel whose channels sum to at least 3*ColorSpace,
		/// which is pure white.
		/// </summary>
		public const int ColorTable_R			= 0x33;
		public const int ColorTable_G			= 0x99;
		public const int ColorTable_B			= 0xff;
		/// <summary>
		/// Full scale of a volume as shown on the score. Get results are clamped to
		/// 0..ValueResolution, and properties whose divide exceeds this value are rescaled into
		/// that range.
		/// </summary>
		public const int ValueResolution		=  100;
		/// <summary>
		/// NumBinaryBlock, SizeBinaryBlock and SeedBinaryBlock configure ScoreWriter.SetupBlock
		/// identically in SaveProcedureWithBinaryBlock and LoadProcedureWithBinaryBlock. Changing
		/// them on one side only would make stored blocks unreadable.
		/// </summary>
		public const int NumBinaryBlock			=  300;
		public const int SizeBinaryBlock		=  1;
		public const int SeedBinaryBlock		=  12345;
		/// <summary>
		/// Pixel margin between a frame edge and the picture inside it. EncodeAddClass and
		/// EncodeAddProperty place pictures ScoreSpace inside the frame corner, and IsScoreImage,
		/// SearchClassPict and SearchPropertyPict look for them at the same offset.
		/// </summary>
		public const int ScoreSpace				=  5;

		/// <summary>
		/// Sizes of the value layers GetScoreProperty builds: a volume bar is 128x32 and a table
		/// graph is 128x128.
		/// </summary>
		public const int ScoreVolumeSizeX		= 128;
		public const int ScoreVolumeSizeY		=  32;
		public const int ScoreTableSizeX		= 128;
		public const int ScoreTableSizeY		= 128;
		/// <summary>
		/// Minimum width of the score image. It is also the row width within which the layout lets
		/// a volume or table property have a neighbour beside it.
		/// </summary>
		public const int ScoreSizeX				= 400;

		//***********
		// プロパティ接点コード
		//***********
		public const int CodeProp_AgentBanner	=  1;
		/// <summary>
		/// Property codes index the rows DefineOverride builds. Codes 1 to 4 are the header bitmaps
		/// (banner, info, sample, binary), 52 is P_BrushBitmap and 74 is P_DetailBitmap. Codes
		/// CodeProp_BrushTop..CodeProp_BrushBottom (52..62) belong to the brush procedure placed in
		/// front of a wipe or trace procedure, and OverrideValue redirects IndexBaseProc for them.
		/// </summary>
		public const int CodeProp_AgentInfo		=  2;
		public const int CodeProp_Cmp			=  3;
		public const int CodeProp_AgentCode		=  4;
		public const int CodeProp_Brs			= 52;
		public const int CodeProp_Mat			= 74;
		public const int CodeProp_BrushTop		= 52;
		public const int CodeProp_BrushBottom	= 62;

		//**********
		// 水準フラグ
		//**********
		protected const int FlagClass			= 0x20;
		/// <summary>
		/// Bits kept in each score pixel's LayerFlag byte while decoding. FlagClass marks pixels
		/// taken by a class fill, and a property fill sets both FlagClass and FlagProperty.
		/// SearchPropertyRect tests for the exact combined value to recognise property frame
		/// pixels.
		/// </summary>
		protected const int FlagProperty		= 0x40;
		protected const int FlagDone			= 0x80;
		/// <summary>
		/// Reset to 0 by every MakeScoreHash call.
		/// </summary>
		public int ScoreFlagModified;

		//**************
		// イメージ配列番号
		//**************
		public const int LayerB					= 0;
		/// <summary>
		/// Byte offsets inside one pixel of a CoreBitmapLayer; pixels are SizeP bytes apart and
		/// lines SizeL bytes apart. The first four are the B, G, R and A channels. DecodeScore
		/// stores a gray-level region code at LayerCode and the fill flags at LayerFlag.
		/// </summary>
		public const int LayerG					= 1;
		public const int LayerR					= 2;
		public const int LayerA					= 3;
		public const int LayerCode				= 4;
		public const int LayerFlag				= 5;

		public OrSkeleton SkeletonMode;
		/// <summary>
		/// Shared request object that DecodeProperty and GetScoreProperty reuse for every
		/// OverrideValue call. Its fields are overwritten on each request, so results must be read
		/// before the next call.
		/// </summary>
		public VpScoreInterface ScoreData;

		/// <summary>
		/// Block encoder and decoder. After SaveProcedureWithBinaryBlock, its Layer holds the
		/// encoded image, which EncodeScore saves as Binary_OR.png.
		/// </summary>
		public CoreScore ScoreWriter;
		/// <summary>
		/// Copy of the procedures taken by LoadOverride after Base.vps is loaded and before OR.vps.
		/// The volume and table handlers compare against it to set IsModified, and a missing entry
		/// makes them report modified.
		/// </summary>
		public VpProcManager.VpProcSt[] BaseProcedure;
		/// <summary>
		/// Copy made by StorePreviousProcedure; it is reallocated with NumberOfProcedure entries on
		/// each call.
		/// </summary>
		public VpProcManager.VpProcSt[] PreviousProcedure;

		/// <summary>
		/// Dirty flag. Every OverrideValue Set sets it, and it is cleared once LoadOverride or
		/// SaveOverride brings OR.vps in line with memory.
		/// </summary>
		public bool IsOverrideModified;
		/// <summary>
		/// Set when a header-only decode re-reads the procedure list from the binary block;
		/// DecodeScore then skips TrimProcedureWithScore.
		/// </summary>
		public bool IsSkeletonModified;
		/// <summary>
		/// Per flow entry: the procedure index and class code that the encoding passes read. The
		/// arrays hold PROC_MAX entries, but only the first NumberOfFlow are read.
		/// </summary>
		public int[] OverrideProcedureIndex;
		public int[] OverrideClassPict;
		public int[] OverrideClassSuffix;
		/// <summary>
		/// Per property code 0..79, filled by DefineOverride: the value kind, the parameter index
		/// inside the procedure, the divide (its magnitude is the full scale, and a negative value
		/// means signed) and the level used to filter class lists.
		/// </summary>
		public OrType[] OverridePropertyType;
		public int[] OverridePropertyIndex;
		/// <summary>
		/// Per class code, the property codes shown for that class at the current level.
		/// UpdateOverrideLevel fills only classes 0–5, 8, 10, 11 and 13–15; the other entries stay
		/// null.
		/// </summary>
		public int[][] OverridePropertyPict;
		public int[] OverridePropertyDivide;
		public int[] OverridePropertyLevel;

		//********************
		// ビットマップイメージ
		//********************
		public CoreBitmapLayer[] BitmapPictBase;
		/// <summary>
		/// Reference pictures that decoding matches pixel for pixel and encoding stamps into the
		/// score. BitmapPictProperty is indexed by property code minus one, and BitmapPictSuffix[k]
		/// is the instance-number picture for instance k+1.
		/// </summary>
		public CoreBitmapLayer[] BitmapPictClass;
		public CoreBitmapLayer[] BitmapPictSuffix;
		public CoreBitmapLayer[] BitmapPictAtr;
		public CoreBitmapLayer[] BitmapPictProperty;
		public string[] TextClass;
		public string[] TextProperty;
		/// <summary>
		/// The score image itself. EncodeScore builds it, and DecodeScore reads it and writes
		/// LayerCode and LayerFlag bytes into it while decoding.
		/// </summary>
		public CoreBitmapLayer BitmapScoore;
		/// <summary>
		/// Scratch layer that SaveOverrideBrush crops into before converting and encoding a brush.
		/// </summary>
		public CoreBitmapLayer BitmapOverrideBrush;

		//********
		// 検知情報
		//********
		public int[] DetectedPictBase;
		/// <summary>
		/// Hit counters from picture matching. RegionClassFill zeroes them at the start of each
		/// class region, and DecodeClass takes the first non-zero class and suffix entries.
		/// </summary>
		public int[] DetectedPictClass;
		public int[] DetectedPictSuffix;
		public int[] DetectedPictAtr;
		public int[] DetectedPictProperty;
		/// <summary>
		/// Indexed by procedure code. It stays -1 until DecodeScore sees a class of that code, then
		/// counts that class's instances that carried properties. TrimProcedureWithScore deletes
		/// wipe and trace procedures beyond that count.
		/// </summary>
		public int[] DetectedInstance;

		//**********
		// 状態情報
		//**********
		public int NumberOfFlow;
		/// <summary>
		/// Brush serial chosen by OverrideBitmapCore. SaveOverrideBrush writes OR{serial}.brs, so
		/// this must be set before that call.
		/// </summary>
		public int CurrentSuffixBrush;
		public OrBitmap CurrentBitmapType;

		/// <summary>
		/// Set by InitOverride. SlotName is "Slot" followed by index+1 and names both the slot
		/// folder and the file prefix in GetSlotFilename.
		/// </summary>
		public int IndexSlot;
		public string SlotName;

		/// <summary>
		/// Name of the source the slot was created from; CreateOverride builds asset and cache file
		/// names from it.
		/// </summary>
		public string RegularName;
		public string RegularInfo;

		public CoreFileDT AppFile;
		public string PathData;

		/// <summary>
		/// Decode mode. When set, only the header class is read, and an AgentCode Set re-reads the
		/// procedure list from the binary block.
		/// </summary>
		protected bool IsDecodeHeadOnly;
		/// <summary>
		/// State of the class region being decoded: the class code, the 1-based instance number
		/// taken from the suffix picture, and the matched procedure index (-1 when none).
		/// DecodeProperty reads this state.
		/// </summary>
		protected int IndexClass;
		protected int SuffixClass;
		protected int IndexProcedure;
		/// <summary>
		/// Explicit stacks for the scanline flood fills; they start at 1000 entries and grow by
		/// 1000 when full. RegionPropertyFill and BrushEncodeFill share PropertySeed, so those two
		/// fills must not run interleaved.
		/// </summary>
		protected int NumberOfClassSeed;
		protected CorePointSt[] ClassSeed;
		protected int NumberOfPropertySeed;
		protected CorePointSt[] PropertySeed;
		protected int IndexBinaryBlockX;
		protected int IndexBinaryBlockY;
		protected int IndexBinaryBlockC;

		/// <summary>
		/// Allocates every fixed-size table, then calls DefineOverride so the property table and
		/// the level-3 class lists exist before any load. Property arrays have NumberOfProperty+1
		/// entries because code 0 is the P_Invaild placeholder and real codes run 1..79.
		/// DetectedPictProperty has only NumberOfProperty entries because it is indexed by picture
		/// index, which is code minus one.
		/// </summary>
		public VpProcScore(CoreFileDT appFile, string pathData)
		{
			ScoreID = "";
			AppFile = appFile;
			PathData = pathData;

			ScoreWriter = new CoreScore();
			ScoreData = new VpScoreInterface();

			BaseProcedure = new VpProcManager.VpProcSt[PROC_MAX];
			PreviousProcedure = new VpProcManager.VpProcSt[PROC_MAX];

			// オーバーライド定義
			OverrideProcedureIndex = new int[PROC_MAX];
			OverrideClassPict = new int[PROC_MAX];
			OverrideClassSuffix = new int[PROC_MAX];
			OverridePropertyType = new OrType[NumberOfProperty+1];
			OverridePropertyIndex = new int[NumberOfProperty+1];
			OverridePropertyPict = new int[NumberOfClass][];
			OverridePropertyDivide = new int[NumberOfProperty+1];
			OverridePropertyLevel = new int[NumberOfProperty+1];

			// 接点画面
			BitmapPictBase = new CoreBitmapLayer[NumberOfBase];
			BitmapPictClass = new CoreBitmapLayer[NumberOfClass];
			BitmapPictSuffix = new CoreBitmapLayer[NumberOfSuffix];
			BitmapPictAtr = new CoreBitmapLayer[NumberOfAtr];
			BitmapPictProperty = new CoreBitmapLayer[NumberOfProperty+1];
			BitmapScoore = new CoreBitmapLayer(10);
			BitmapOverrideBrush = new CoreBitmapLayer(10);
			TextClass = new string[NumberOfClass];
			TextProperty = new string[NumberOfProperty+1];

			// 検知情報
			DetectedPictBase = new int[NumberOfBase];
			DetectedPictClass = new int[NumberOfClass];
			DetectedPictSuffix = new int[NumberOfSuffix];
			DetectedPictAtr = new int[NumberOfAtr];
			DetectedPictProperty = new int[NumberOfProperty];
			DetectedInstance = new int[PROC_NUM];

			//**********
			// ブロック
			//**********
			ClassSeed = new CorePointSt[1000];
			PropertySeed = new CorePointSt[1000];

			// オーバーライド定義の初期化
			DefineOverride();
		}

		/// <summary>
		/// Creates the slot's layer on first use and then initialises it from layer with Setup.
		/// Indexes outside 0..NumberOfBase-1 return without effect; the four methods below follow
		/// the same pattern.
		/// </summary>
		public void SetupPictBase(int index, CoreBitmapLayer layer)
		{
			if (index < 0 || index >= NumberOfBase) return;

			if (BitmapPictBase[index] == null)
			{
				BitmapPictBase[index] = new CoreBitmapLayer(2);
			}
			BitmapPictBase[index].Setup(layer);
		}

		public void SetupPictClass(int index, CoreBitmapLayer layer)
		{
			if (index < 0 || index >= NumberOfClass) return;

			if (BitmapPictClass[index] == null)
			{
				BitmapPictClass[index] = new CoreBitmapLayer(2);
			}
			BitmapPictClass[index].Setup(layer);
		}

		public void SetupPictSuffix(int index, CoreBitmapLayer layer)
		{
			if (index < 0 || index >= NumberOfSuffix) return;

			if (BitmapPictSuffix[index] == null)
			{
				BitmapPictSuffix[index] = new CoreBitmapLayer(2);
			}
			BitmapPictSuffix[index].Setup(layer);
		}

		public void SetupPictAtr(int index, CoreBitmapLayer layer)
		{
			if (index < 0 || index >= NumberOfAtr) return;

			if (BitmapPictAtr[index] == null)
			{
				BitmapPictAtr[index] = new CoreBitmapLayer(2);
			}
			BitmapPictAtr[index].Setup(layer);
		}

		/// <summary>
		/// index is the picture index, i.e. property code minus one, so only 0..78 are accepted
		/// even though the array has 80 slots.
		/// </summary>
		public void SetupPictProperty(int index, CoreBitmapLayer layer)
		{
			if (index < 0 || index >= NumberOfProperty) return;

			if (BitmapPictProperty[index] == null)
			{
				BitmapPictProperty[index] = new CoreBitmapLayer(2);
			}

			BitmapPictProperty[index].Setup(layer);
		}

		//***************
		// オーバーライド用
		//***************
		public void DefineOverride()
		{
			// Builds the property table in a fixed order. Each DefineOverrideCore call takes the
			// next code, so a call's position is its property code, and both the class ranges in
			// UpdateOverrideLevel and the CodeProp_ constants depend on this order. The arguments
			// after the name are type, level, parameter index and divide.
			int pc = 0;

			// Code 0 is a placeholder, so real codes start at 1.
			DefineOverrideCore(ref pc, "P_Invaild"				, OrType.Invaild	, 0);
			// Codes 1 to 4 are the header bitmaps. Their parameter index is -1 because they are
			// not bound to a procedure parameter.
			DefineOverrideCore(ref pc, "P_HeadBunner"			, OrType.Bitmap		, 0		, -1	, 0);
			DefineOverrideCore(ref pc, "P_HeadInfo"				, OrType.Bitmap		, 0		, -1	, 0);
			DefineOverrideCore(ref pc, "P_HeadSample"			, OrType.Bitmap		, 0		, -1	, 0);
			DefineOverrideCore(ref pc, "P_HeadBinary"			, OrType.Bitmap		, 0		, -1	, 0);

			DefineOverrideCore(ref pc, "P_Focus_Focus"			, OrType.Table		, 5		, 0		, 0);
			DefineOverrideCore(ref pc, "P_FocusDiffusion"		, OrType.Volume		, 5		, 1		, ValueResolution/2);

			DefineOverrideCore(ref pc, "P_ColorMaster"			, OrType.Volume		, 1		, 1		, PROC_MAX);
			DefineOverrideCore(ref pc, "P_ColorTone"			, OrType.Volume		, 2		, 2		, PROC_MAX);
			DefineOverrideCore(ref pc, "P_ColorR_R"				, OrType.Table		, 3		, 0		, 0);
			DefineOverrideCore(ref pc, "P_ColorG_G"				, OrType.Table		, 3		, 1		, 0);
			DefineOverrideCore(ref pc, "P_ColorB_B"				, OrType.Table		, 3		, 2		, 0);
			DefineOverrideCore(ref pc, "P_ColorS_S"				, OrType.Table		, 1		, 3		, 0);
			DefineOverrideCore(ref pc, "P_ColorL_L"				, OrType.Table		, 1		, 4		, 0);
			DefineOverrideCore(ref pc, "P_ColorFR_R"			, OrType.Table		, 3		, 11	, 0);
			DefineOverrideCore(ref pc, "P_ColorFG_G"			, OrType.Table		, 3		, 12	, 0);
			DefineOverrideCore(ref pc, "P_ColorFB_B"			, OrType.Table		, 3		, 13	, 0);
			DefineOverrideCore(ref pc, "P_ColorFS_S"			, OrType.Table		, 1		, 14	, 0);
			DefineOverrideCore(ref pc, "P_ColorFL_L"			, OrType.Table		, 1		, 15	, 0);
			DefineOverrideCore(ref pc, "P_ColorW_Focus"			, OrType.Table		, 1		, 10	, 0);

			// A negative divide marks a signed volume. P_FormRect with -100 stores values from
			// -100 to 100, and EncodeBar draws negative values from the right edge.
			DefineOverrideCore(ref pc, "P_FormRect"				, OrType.Volume		, 1		, 0		, -100);
			DefineOverrideCore(ref pc, "P_FormPoint"			, OrType.Volume		, 1		, 1		, -256);
			DefineOverrideCore(ref pc, "P_FormAspect"			, OrType.Volume		, 1		, 2		, -100);
			DefineOverrideCore(ref pc, "P_FormShear"			, OrType.Volume		, 1		, 3		, -256);
			DefineOverrideCore(ref pc, "P_FormCardioid"			, OrType.Volume		, 1		, 4		, -50);
			DefineOverrideCore(ref pc, "P_FormZigzag"			, OrType.Volume		, 1		, 5		, -50);
			DefineOverrideCore(ref pc, "P_FormSkelton"			, OrType.Volume		, 1		, 6		, -50);
			DefineOverrideCore(ref pc, "P_FormRelax"			, OrType.Volume		, 2		, 8		, PROC_MAX);
			DefineOverrideCore(ref pc, "P_FormRelax_Focus"		, OrType.Table		, 2		, 0		, 0);

			DefineOverrideCore(ref pc, "P_GroundScale"			, OrType.Volume		, 4		, 11	, PROC_MAX);
			DefineOverrideCore(ref pc, "P_GroundNoiseLA"		, OrType.Volume		, 3		, 7		, ValueResolution);
			DefineOverrideCore(ref pc, "P_GroundNoiseLF"		, OrType.Volume		, 4		, 10	, ValueResolution);
			DefineOverrideCore(ref pc, "P_GroundNoiseHA"		, OrType.Volume		, 3		, 5		, ValueResolution);
			DefineOverrideCore(ref pc, "P_GroundNoiseHF"		, OrType.Volume		, 4		, 8		, ValueResolution);
			DefineOverrideCore(ref pc, "P_GroundWight_Focus"	, OrType.Table		, 5		, 1		, 0);
			DefineOverrideCore(ref pc, "P_GroundNoise_Focus"	, OrType.Table		, 5		, 2		, 0);

			DefineOverrideCore(ref pc, "P_FilterSlick"			, OrType.Volume		, 3		, 8		, ValueResolution/2);
			DefineOverrideCore(ref pc, "P_FilterSoft"			, OrType.Volume		, 3		, 3		, ValueResolution/10);
			DefineOverrideCore(ref pc, "P_FilterSpot"			, OrType.Volume		, 3		, 11	, -100);
			DefineOverrideCore(ref pc, "P_FilterSlick_Focus"	, OrType.Table		, 4		, 6		, 0);
			DefineOverrideCore(ref pc, "P_FilterSoft_Focus"		, OrType.Table		, 4		, 4		, 0);
			DefineOverrideCore(ref pc, "P_FilterSpot_Dist"		, OrType.Table		, 5		, 7		, 0);

			DefineOverrideCore(ref pc, "P_LowFlat"				, OrType.Volume		, 5		, 4		, ValueResolution/2);
			DefineOverrideCore(ref pc, "P_LowPalettes_Focus"	, OrType.Table		, 5		, 0		, 0);
			DefineOverrideCore(ref pc, "P_LowFlat_Focus"		, OrType.Table		, 5		, 1		, 0);

			// Divide above ValueResolution: P_LineWidth stores 0..1000, and a stored 500 reads
			// back as volume 50 (see OverrideVolumeCore).
			DefineOverrideCore(ref pc, "P_LineWidth"			, OrType.Volume		, 5		, 9		, 1000);
			DefineOverrideCore(ref pc, "P_LineFlat"				, OrType.Volume		, 5		, 12	, ValueResolution/2);
			DefineOverrideCore(ref pc, "P_LineDepth"			, OrType.Volume		, 4		, 29	, ValueResolution);

			DefineOverrideCore(ref pc, "P_BlotDistance"			, OrType.Volume		, 2		, 1		, 1000);
			DefineOverrideCore(ref pc, "P_BlotDirectivity"		, OrType.Volume		, 5		, 4		, ValueResolution);
			DefineOverrideCore(ref pc, "P_BlotDiffusion_Focus"	, OrType.Table		, 2		, 2		, 0);
			DefineOverrideCore(ref pc, "P_BlotRGB_RGB"			, OrType.Table		, 3		, 6		, 0);

			// Code 52, equal to CodeProp_Brs and CodeProp_BrushTop, starts the block 52..62 that
			// addresses the brush procedure.
			DefineOverrideCore(ref pc, "P_BrushBitmap"			, OrType.Bitmap		, 1		, 1		, 0);
			DefineOverrideCore(ref pc, "P_BrushMask"			, OrType.Volume		, 5		, 3		, ValueResolution/50);
			DefineOverrideCore(ref pc, "P_BrushScale"			, OrType.Volume		, 1		, 5		, NumBinaryBlock);
			DefineOverrideCore(ref pc, "P_BrushOpacity"			, OrType.Volume		, 2		, 8		, ValueResolution);
			DefineOverrideCore(ref pc, "P_BrushShading"			, OrType.Volume		, 2		, 9		, PROC_MAX);
			DefineOverrideCore(ref pc, "P_BrushSwing"			, OrType.Volume		, 2		, 10	, 200);
			DefineOverrideCore(ref pc, "P_BrushFrequency"		, OrType.Volume		, 2		, 11	, 1000);

			DefineOverrideCore(ref pc, "P_WipeBrightness"		, OrType.Volume		, 1		, 22	, -256);
			DefineOverrideCore(ref pc, "P_WipeVividness"		, OrType.Volume		, 1		, 23	, -256);
			DefineOverrideCore(ref pc, "P_WipeColorMutation"	, OrType.Volume		, 1		, 16	, PROC_MAX);
			// Code 62 is CodeProp_BrushBottom, the last code redirected to the brush procedure.
			DefineOverrideCore(ref pc, "P_WipeRGB_RGB"			, OrType.Table		, 5		, 0		, 0);
			DefineOverrideCore(ref pc, "P_WipeHStride"			, OrType.Volume		, 1		, 2		, 500);
			DefineOverrideCore(ref pc, "P_WipeHMutation"		, OrType.Volume		, 3		, 4		, PROC_MAX);
			DefineOverrideCore(ref pc, "P_WipeVStride"			, OrType.Volume		, 1		, 3		, 500);
			DefineOverrideCore(ref pc, "P_WipeVMutation"		, OrType.Volume		, 3		, 5		, PROC_MAX);
			DefineOverrideCore(ref pc, "P_WipeAppearance"		, OrType.Volume		, 1		, 1		, ValueResolution);
			DefineOverrideCore(ref pc, "P_WipeMinVar"			, OrType.Table		, 2		, 0		, 0);
			DefineOverrideCore(ref pc, "P_WipeMaxVar"			, OrType.Table		, 2		, 1		, 0);

			DefineOverrideCore(ref pc, "P_TraceStride"			, OrType.Volume		, 4		, 1		, PROC_MAX);
			DefineOverrideCore(ref pc, "P_TraceFlat"			, OrType.Volume		, 5		, 2		, ValueResolution);
			DefineOverrideCore(ref pc, "P_TraceColor_Focus"		, OrType.Table		, 5		, 3		, 0);
			DefineOverrideCore(ref pc, "P_TraceBright_Focus"	, OrType.Table		, 5		, 4		, 0);

			// Code 74 is CodeProp_Mat.
			DefineOverrideCore(ref pc, "P_DetailBitmap"			, OrType.Bitmap		, 1		, -1	, 0);
			DefineOverrideCore(ref pc, "P_DetailSwing"			, OrType.Volume		, 2		, 3		, ValueResolution);
			DefineOverrideCore(ref pc, "P_DetailWight_BW"		, OrType.Table		, 2		, 1		, 0);
			DefineOverrideCore(ref pc, "P_DetailEdge_Focus"		, OrType.Table		, 3		, 3		, 0);
			DefineOverrideCore(ref pc, "P_DetailFill_Focus"		, OrType.Table		, 3		, 5		, 0);
			DefineOverrideCore(ref pc, "P_DetailBright_Bright"	, OrType.Table		, 2		, 6		, 0);

			// Level 3 drops every property of level 4 or 5 from the class lists. For example, both
			// focus properties are level 5, so C_Focus ends up empty.
			UpdateOverrideLevel(3);
		}

		/// <summary>
		/// Writes one row at indexProp and advances it, so the caller's counter equals the number
		/// of rows defined; at most NumberOfProperty+1 rows fit.
		/// </summary>
		public void DefineOverrideCore(ref int indexProp, string name, OrType type, int level, int codeProp = -1, int divide = 0)
		{
			TextProperty[indexProp] = name;
			OverridePropertyType[indexProp] = type;
			OverridePropertyIndex[indexProp] = codeProp;
			OverridePropertyDivide[indexProp] = divide;
			OverridePropertyLevel[indexProp] = level;

			indexProp++;
		}

		/// <summary>
		/// Starts an empty list for a class and resets the shared count, which
		/// DefineOverrideClassAdd then uses as the next free slot.
		/// </summary>
		public void DefineOverrideClassInit(int indexClass, string name, ref int count)
		{
			count = 0;
			OverridePropertyPict[indexClass] = new int[0];
			TextClass[indexClass] = name;
		}

		/// <summary>
		/// Appends each code in the inclusive range whose level is at most level, growing the array
		/// by one element each time. Example at level 3: range 5..6 (levels 5 and 5) adds nothing,
		/// while range 7..8 (levels 1 and 2) adds both.
		/// </summary>
		public void DefineOverrideClassAdd(int indexClass, int level, int indexPropS, int indexPropE, ref int count)
		{
			for (int np=indexPropS; np<=indexPropE; np++)
			{
				if (OverridePropertyLevel[np] <= level)
				{
					Array.Resize(ref OverridePropertyPict[indexClass], count + 1);
					OverridePropertyPict[indexClass][count] = np;
					count++;
				}
			}
		}

		/// <summary>
		/// Rebuilds each class's property list for a level; the ranges are inclusive property
		/// codes. Class indexes are procedure codes, since DecodeClass compares them with
		/// ProcedureCode. C_Trace takes brush codes 52–56, 59–60 and 62 from the wipe range, which
		/// OverrideValue maps to the brush procedure in front.
		/// </summary>
		public void UpdateOverrideLevel(int level)
		{
			int count = 0;

			DefineOverrideClassInit(0, "C_Header"		, ref count);
			DefineOverrideClassAdd(0, level, 1, 4		, ref count);

			DefineOverrideClassInit(1, "C_Focus"		, ref count);
			DefineOverrideClassAdd(1, level, 5, 6		, ref count);

			DefineOverrideClassInit(2, "C_Color"		, ref count);
			DefineOverrideClassAdd(2, level, 7, 19		, ref count);

			DefineOverrideClassInit(3, "C_Form"			, ref count);
			DefineOverrideClassAdd(3, level, 20, 28		, ref count);

			DefineOverrideClassInit(4, "C_Ground"		, ref count);
			DefineOverrideClassAdd(4, level, 29, 35		, ref count);

			DefineOverrideClassInit(11, "C_Filter"		, ref count);
			DefineOverrideClassAdd(11, level, 36, 41	, ref count);

			DefineOverrideClassInit(5, "C_Mask"			, ref count);
			DefineOverrideClassAdd(5, level, 42, 44		, ref count);

			DefineOverrideClassInit(8, "C_Line"			, ref count);
			DefineOverrideClassAdd(8, level, 45, 47		, ref count);

			DefineOverrideClassInit(10, "C_Blot"		, ref count);
			DefineOverrideClassAdd(10, level, 48, 51	, ref count);

			DefineOverrideClassInit(13, "C_Wipe"		, ref count);
			DefineOverrideClassAdd(13, level, 52, 69	, ref count);

			DefineOverrideClassInit(14, "C_Trace"		, ref count);
			DefineOverrideClassAdd(14, level, 52, 56	, ref count);
			DefineOverrideClassAdd(14, level, 59, 60	, ref count);
			DefineOverrideClassAdd(14, level, 62, 62	, ref count);	// BrushBottom
			DefineOverrideClassAdd(14, level, 70, 73	, ref count);

			DefineOverrideClassInit(15, "C_Detail"		, ref count);
			DefineOverrideClassAdd(15, level, 74, 79	, ref count);
		}

		/// <summary>
		/// Records the slot and source identity, then loads or creates the slot's files unless
		/// isLoad is false. The return value is LoadOverride's created flag, or true when loading
		/// is skipped; indexSlot 0 gives SlotName "Slot1".
		/// </summary>
		public bool InitOverride(int indexSlot, int indexPainter, string painterName, string painterInfo, bool isLoad = true)
		{
			IndexSlot = indexSlot;
			RegularName = painterName;
			RegularInfo = painterInfo;

			SlotName = string.Format("Slot{0}", indexSlot + 1);

			if (!isLoad) return true;

			return LoadOverride();
		}

		/// <summary>
		/// Builds PathData\SlotName\SlotName_name. For example, PathData "data", SlotName "Slot1"
		/// and name "OR.vps" give data\Slot1\Slot1_OR.vps.
		/// </summary>
		public string GetSlotFilename(string name)
		{
			return string.Format("{0}\\{1}\\{1}_{2}", PathData, SlotName, name);
		}

		//**************
		// 初期インストール
		//**************
		public void CreateOverride()
		{
			//********
			// タイトル
			//********
			Console.WriteLine(string.Format("***オーバーライド初期化 ＜from レギュラー＞SlotName:{0} NumberOfProcedure:{1}", SlotName, NumberOfProcedure));

			// Initialises a new slot from the source. Every file is written twice: as an _OR/OR
			// working copy and as a _Base/Base reference copy, which RestoreOverrideFile later
			// copies back. An absent asset is only logged, and an exception ends the method after
			// logging, keeping whatever files were already written.
			try
			{
				string fileID;
				string nameSrc;

				// タイトル
				fileID = string.Format("Score\\{0}_Plus.png", RegularName);

				// MakePath resolves the asset location; on failure nameSrc is still logged.
				if (CoreFileDT.MakePath(out nameSrc, fileID, CoreFileDT.LocationType.Assets))
				{
					AppFile.Load(nameSrc);
					AppFile.Save(GetSlotFilename("Title_OR.png"));
					AppFile.Save(GetSlotFilename("Title_Base.png"));
				}
				else
				{
					Console.WriteLine(string.Format("err Load Resource:{0}", nameSrc));
				}

				// タイトル情報
				fileID = string.Format("Score\\{0}_Info.png", RegularName);

				if (CoreFileDT.MakePath(out nameSrc, fileID, CoreFileDT.LocationType.Assets))
				{
					AppFile.Load(nameSrc);
					AppFile.Save(GetSlotFilename("Info_OR.png"));
					AppFile.Save(GetSlotFilename("Info_Base.png"));
				}
				else
				{
					Console.WriteLine(string.Format("err Load Resource:{0}", nameSrc));
				}

				// サンプル画像
				fileID = string.Format("{0}.cmp", RegularName);

				// The .cmp file comes from the file cache into AppFile.FileData and is saved
				// twice.
				if (AppFile.FileData.LoadCache(fileID))
				{
					AppFile.Save(GetSlotFilename("OR.cmp"));
					AppFile.Save(GetSlotFilename("Base.cmp"));
				}
				else
				{
					Console.WriteLine(string.Format("err LoadCache:{0}", fileID));
				}

				fileID = string.Format("Score\\{0}_Cmp.png", RegularName);

				if (CoreFileDT.MakePath(out nameSrc, fileID, CoreFileDT.LocationType.Assets))
				{
					AppFile.Load(nameSrc);
					AppFile.Save(GetSlotFilename("Cmp_OR.png"));
					AppFile.Save(GetSlotFilename("Cmp_Base.png"));
				}
				else
				{
					Console.WriteLine(string.Format("err Load Resource:{0}", nameSrc));
				}

			
				// バイナリ		
				AppFile.FileData.LoadCache(string.Format("{0}.vps", RegularName));
				// Loads the source procedure list into Procedure; the following steps must run in
				// this order. OverrideCorrect copies brush and mat files and normalises the
				// tables, and OverrideConvertTable then regenerates curves from the corrected
				// parameters. MakeScoreHash computes the ID last, from the final values.
				LoadSourceCore(AppFile.FileData);

				OverrideCorrect(true);

				OverrideConvertTable();

				// isResetID copies the new ID into ScoreID. The status it sets reflects the
				// signature loaded from the source, because CodeSign is only cleared below.
				MakeScoreHash(true);

				// The header now describes the slot. With CodeSign emptied, a later MakeScoreHash
				// reports Inactive.
				Header.Title = RegularName;
				Header.Description = RegularInfo;
				Header.Copyright = "";
				Header.Url = "http://www.painter-maker.example";
				Header.BaseAgent = RegularName;
				Header.CodeSign = "";

				// OR.vps and Base.vps start identical, and LoadOverride takes Base.vps as the
				// reference copy.
				SaveSource(GetSlotFilename("OR.vps"));
				SaveSource(GetSlotFilename("Base.vps"));

				// Encodes all procedures into ScoreWriter's block layer; nothing is written to
				// disk here.
				SaveProcedureWithBinaryBlock(-1);
			}
			catch (Exception ex)
			{
				Console.WriteLine(string.Format("exception InstallDefaultOverride:{0}", ex.Message));
			}
		}

		//*******
		// 読込後
		//*******
		public void OverrideCorrect(bool isFromRegular)
		{
			// Normalises a freshly loaded list so every table can be overridden. For each
			// procedure code, a table where any request has curve parameter 1 below zero gets
			// default curve parameters, some int parameters are clamped, and the bitmap flag
			// ParamInt[0,1] is cleared for colour, brush and detail. With isFromRegular it also
			// copies brush and mat files from the source into the slot, numbering brushes 1, 2, …
			// in list order.
			Console.WriteLine("* オーバーライド用にプロパティ値を修正（無効テーブルの有効化、スケルトンのない部分譜のデフォルト）*");

			int indexBrush;
			int onBrush = 0;

			for (int np = 0; np < NumberOfProcedure; np++)
			{
				int proc = Procedure[np].ProcedureCode;

				switch(proc)
				{
					case PROC_AWARE://------------------------------------------
					{
						// The four trailing arguments are curve parameters 0..3, which
						// OverrideConvertTableCore scales by 0.001 and 0.01.
						OverrideCheckInvalidTable(np, 0, 0, 0, 0, ValueResolution);
						break;
					}
					case PROC_COLOR://----------------------------------
					{
						// ParamInt[0,1] is the flag OverrideBitmapCore tests, and 0 reads as not
						// modified.
						Procedure[np].ParamInt[0, 1] = 0;

						OverrideCheckInvalidTable(np, 0, 0, 0, 0, ValueResolution);
						OverrideCheckInvalidTable(np, 1, 0, 0, 0, ValueResolution);
						OverrideCheckInvalidTable(np, 2, 0, 0, 0, ValueResolution);
						OverrideCheckInvalidTable(np, 3, 0, 0, 0, ValueResolution);
						OverrideCheckInvalidTable(np, 4, 0, 0, 0, ValueResolution);
						// A valid table 5 means tables 5 and 6 form two halves. They are joined
						// into table 4 at the point held in int parameters 5 and 6, after which
						// all three tables are flagged -1.
						if (Procedure[np].ParamTable[5, 1, 1] >= 0)
						{
							OverrideCorrect_MakeTwinTable(np, 4, 5, 6, 5, 6);
						}

						OverrideCheckInvalidTable(np, 7, 0, 0, ValueResolution, ValueResolution);

						OverrideCheckInvalidTable(np, 8, 0, 0, 0, 0);
						OverrideCheckInvalidTable(np, 9, 0, 0, 0, ValueResolution);
						OverrideCheckInvalidTable(np, 10, 0, 0, 0, 0);
						OverrideCheckInvalidTable(np, 11, 0, 0, 0, ValueResolution);
						OverrideCheckInvalidTable(np, 12, 0, 0, 0, ValueResolution);
						OverrideCheckInvalidTable(np, 13, 0, 0, 0, ValueResolution);
						OverrideCheckInvalidTable(np, 14, 0, 0, 0, ValueResolution);
						OverrideCheckInvalidTable(np, 15, 0, 0, 0, ValueResolution);
						// Same join for tables 16 and 17 into table 15, with int parameters 10 and
						// 11 as the join point.
						if (Procedure[np].ParamTable[16, 1, 1] >= 0)
						{
							OverrideCorrect_MakeTwinTable(np, 15, 16, 17, 10, 11);
						}

						break;
					}
					case PROC_FORM://------------------------------------
					{
						OverrideCheckInvalidTable(np, 0, 0, 0, ValueResolution, ValueResolution);
						break;
					}
					case PROC_GROUND://------------------------------------
					{
						OverrideCheckInvalidTable(np, 0, 0, 0, ValueResolution, ValueResolution);
						OverrideCheckInvalidTable(np, 1, 0, 0, 0, 0);
						OverrideCheckInvalidTable(np, 2, 0, 0, ValueResolution, ValueResolution);
						break;
					}
					case PROC_LOW://----------------------------------
					{
						OverrideCheckInvalidTable(np, 0, 0, 0, ValueResolution, ValueResolution);
						OverrideCheckInvalidTable(np, 1, 0, 0, ValueResolution, ValueResolution);
						break;
					}
					case PROC_REGION://----------------------------------
					{
						OverrideCheckInvalidTable(np, 0, 0, 0, ValueResolution, ValueResolution);
						break;
					}
					case PROC_PLANE://--------------------------------
					{
						OverrideCheckInvalidTable(np, 0, 0, 0, ValueResolution, ValueResolution);
						OverrideCheckInvalidTable(np, 1, 0, 0, ValueResolution, ValueResolution);
						OverrideCheckInvalidTable(np, 2, 0, 0, ValueResolution, ValueResolution);
						OverrideCheckInvalidTable(np, 3, 0, 0, ValueResolution, ValueResolution);
						OverrideCheckInvalidTable(np, 4, 0, 0, ValueResolution, ValueResolution);
						OverrideCheckInvalidTable(np, 5, 0, 0, ValueResolution, ValueResolution);
						break;
					}
					case PROC_LINE://---------------------------------
					{
						OverrideCheckInvalidTable(np, 0, 0, 0, ValueResolution, ValueResolution);
						OverrideCheckInvalidTable(np, 1, 0, 0, ValueResolution, ValueResolution);
						OverrideCheckInvalidTable(np, 2, 0, 0, ValueResolution, ValueResolution);
						break;
					}
					case PROC_RENDER://---------------------------------
					{
						OverrideCheckInvalidTable(np, 0, 0, 0, ValueResolution, ValueResolution);
						break;
					}
					case PROC_BLOT://--------------------------------
					{
						OverrideCheckInvalidTable(np, 0, 0, 0, ValueResolution, ValueResolution);
						OverrideCheckInvalidTable(np, 1, 0, 0, 0, 0);
						OverrideCheckInvalidTable(np, 2, 0, 0, ValueResolution, ValueResolution);
						OverrideCheckInvalidTable(np, 3, 0, 0, 0, 0);
						OverrideCheckInvalidTable(np, 4, 0, 0, 0, 0);
						OverrideCheckInvalidTable(np, 5, 0, 0, 0, 0);
						OverrideCheckInvalidTable(np, 6, 0, 0, 0, ValueResolution);
						break;
					}
					case PROC_FILTER://-------------------------------------
					{
						// Clamps int parameter 5 of all three requests to 1..10.
						OverrideCorrectInt(np, 5, 1, 10);
						OverrideCheckInvalidTable(np, 0, 0, 0, ValueResolution, ValueResolution);
						OverrideCheckInvalidTable(np, 1, 0, 0, 0, ValueResolution);
						OverrideCheckInvalidTable(np, 2, 0, 0, 0, ValueResolution);
						OverrideCheckInvalidTable(np, 3, 0, 0, 0, ValueResolution);
						OverrideCheckInvalidTable(np, 4, 0, 0, ValueResolution, ValueResolution);
						OverrideCheckInvalidTable(np, 5, 0, 0, ValueResolution, ValueResolution);
						OverrideCheckInvalidTable(np, 6, 0, 0, ValueResolution, ValueResolution);
						OverrideCheckInvalidTable(np, 7, 0, 0, 0, 0);
						break;
					}
					case PROC_BRUSH://----------------------------------------
					{
						// Copies the source brush file into the slot as OR{n}.brs, where n counts
						// brush procedures from 1 in list order, and sets the brush number to n.
						// If the file is not in the cache, the number is left as it was, but n
						// still advances.
						if (isFromRegular)
						{
							//**************
							// レギュラーブラシを抽出
							//**************
							indexBrush = Procedure[np].ParamInt[1, 1];
							// ParamInt[0,1] minus one, floored at 0, selects the NameBrush entry,
							// so both 1 and 0 give entry 0.
							int sAgent = System.Math.Max(0, Procedure[np].ParamInt[0, 1]-1);
							string fname = string.Format("{0}{1}.brs", NameBrush[sAgent], indexBrush);

							// ブラシファイルをロード&セーブ
							if (AppFile.FileData.LoadCache(fname))
							{
								AppFile.Save(GetSlotFilename(string.Format("OR{0}.brs", onBrush+1)));
								// With min equal to max, the clamp sets all three requests to
								// exactly n.
								OverrideCorrectInt(np, 1, onBrush+1, onBrush+1);
							}
							else
							{
								Console.WriteLine(string.Format("err LoadCache:{0}", fname));
							}
	
							// 拡張子PNG形式のサンプル画像をロード
							fname = string.Format("Score\\{0}_Brs{1}", RegularName, indexBrush);

							if (CoreFileDT.MakePath(out string image, fname, "png", CoreFileDT.LocationType.Assets))
							{
								AppFile.Load(image);
								AppFile.Save(GetSlotFilename(string.Format("Brs{0}_OR.png", onBrush+1)));
								AppFile.Save(GetSlotFilename(string.Format("Brs{0}_Base.png", onBrush+1)));
							}
							else
							{
								Console.WriteLine(string.Format("err Load Resource:{0}", image));
							}
							onBrush++;
						}

						// Cleared after extraction, so the bitmap reads as not modified.
						Procedure[np].ParamInt[0, 1] = 0;

						bool isAlways = false;
						// An int parameter 4 of 0 is replaced by 2, and table 0 is then reset to
						// defaults even if it was valid.
						if (Procedure[np].ParamInt[4, 1] == 0)
						{
							OverrideCorrectInt(np, 4, 2, 2);
							isAlways = true;
						}

						OverrideCheckInvalidTable(np, 0, 0, 0, 0, ValueResolution, isAlways);
						OverrideCheckInvalidTable(np, 1, 0, 0, ValueResolution, ValueResolution);
						break;
					}
					case PROC_BRUSH_WIPE://-----------------------------------
					{
						OverrideCheckInvalidTable(np, 0, 0, 0, 0, 0);
						OverrideCheckInvalidTable(np, 1, 0, 0, ValueResolution, ValueResolution);
						OverrideCheckInvalidTable(np, 2, 0, 0, 0, 0);
						OverrideCheckInvalidTable(np, 3, 0, 0, ValueResolution, ValueResolution);
						break;
					}
					case PROC_BRUSH_TRACE://----------------------------------
					{
						OverrideCheckInvalidTable(np, 0, 0, 0, ValueResolution, ValueResolution);
						OverrideCheckInvalidTable(np, 1, 0, 0, ValueResolution, ValueResolution);
						OverrideCheckInvalidTable(np, 2, 0, 0, ValueResolution, ValueResolution);
						OverrideCheckInvalidTable(np, 3, 0, 0, 0, 0);
						OverrideCheckInvalidTable(np, 4, 0, 0, 0, 0);
						break;
					}
					case PROC_DETAIL://----------------------------
					{
						if (isFromRegular)
						{
							//**************
							// レギュラーマットを抽出
							//**************
							int sAgent = System.Math.Max(0, Procedure[np].ParamInt[0, 1]);

							// Unlike the brush case, ParamInt[0,1] indexes NameDetail directly,
							// floored at 0.
							string fname = string.Format("{0}.mat", NameDetail[sAgent]);
							if (AppFile.FileData.LoadCache(fname))
							{
								AppFile.Save(GetSlotFilename("OR.mat"));
								AppFile.Save(GetSlotFilename("Base.mat"));
							}
							else
							{
								Console.WriteLine(string.Format("err LoadCache:{0}", fname));
							}

							// 拡張子PNG形式のサンプル画像をロード
							fname = string.Format("Score\\{0}_Mat.png", RegularName);

							if (CoreFileDT.MakePath(out string image, fname, CoreFileDT.LocationType.Assets))
							{
								AppFile.Load(image);
								AppFile.Save(GetSlotFilename("Mat_OR.png"));
								AppFile.Save(GetSlotFilename("Mat_Base.png"));
							}
							else
							{
								Console.WriteLine(string.Format("err Load Resource:{0}", image));
							}
						}

						Procedure[np].ParamInt[0, 1] = 0;

						OverrideCheckInvalidTable(np, 0, 0, 0, 0, ValueResolution);
						OverrideCheckInvalidTable(np, 1, 0, 0, ValueResolution, ValueResolution);
						OverrideCheckInvalidTable(np, 2, 0, 0, 0, ValueResolution);
						OverrideCheckInvalidTable(np, 3, 0, 0, ValueResolution, ValueResolution);
						OverrideCheckInvalidTable(np, 4, 0, 0, 0, ValueResolution);
						OverrideCheckInvalidTable(np, 5, 0, 0, ValueResolution, ValueResolution);
						OverrideCheckInvalidTable(np, 6, 0, 0, 0, ValueResolution);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Clamps one int parameter to minV..maxV in all three request slots (0, 1, 2).
		/// </summary>
		public void OverrideCorrectInt(int indexProc, int indexProp, int minV, int maxV)
		{
			CoreMath.MinMaxLimit(ref Procedure[indexProc].ParamInt[indexProp, 0], minV, maxV);
			CoreMath.MinMaxLimit(ref Procedure[indexProc].ParamInt[indexProp, 1], minV, maxV);
			CoreMath.MinMaxLimit(ref Procedure[indexProc].ParamInt[indexProp, 2], minV, maxV);
		}

		/// <summary>
		/// When any request's curve parameter 1 is negative, or always when isAlways is set, writes
		/// v1..v4 into curve parameters 0..3 of all three requests and returns true. TableExpand is
		/// not touched.
		/// </summary>
		public bool OverrideCheckInvalidTable(int indexProc, int indexProp, int v1, int v2, int v3, int v4, bool isAlways=false)
		{
			if (Procedure[indexProc].ParamTable[indexProp, 0, 1] < 0 || 
				Procedure[indexProc].ParamTable[indexProp, 1, 1] < 0 || 
				Procedure[indexProc].ParamTable[indexProp, 2, 1] < 0 || 
				isAlways)
			{
				for (int req=0; req<3; req++)
				{
					Procedure[indexProc].ParamTable[indexProp, req, 0] = v1;
					Procedure[indexProc].ParamTable[indexProp, req, 1] = v2;
					Procedure[indexProc].ParamTable[indexProp, req, 2] = v3;
					Procedure[indexProc].ParamTable[indexProp, req, 3] = v4;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Regenerates TableExpand for every table whose three requests all have parameter 1 &gt;=
		/// 0. Tables flagged -1, such as the joined ones, keep their expanded values.
		/// </summary>
		public void OverrideConvertTable()
		{
			for (int np=0; np<NumberOfProcedure; np++)
			{
				for (int npr=0; npr<Procedure[np].NumberOfTable; npr++)
				{
					if (Procedure[np].ParamTable[npr, 0, 1] >= 0 &&
						Procedure[np].ParamTable[npr, 1, 1] >= 0 &&
						Procedure[np].ParamTable[npr, 2, 1] >= 0 )
					{
						OverrideConvertTableCore(np, npr);
					}
				}
			}
		}

		/// <summary>
		/// For each request, scales the stored integers (parameter 0 by 0.001, the others by 0.01)
		/// and builds a curve. A non-negative strength uses Sigmoid and a negative one uses
		/// TwinSigmoid with its magnitude; for example, (-500, 50, 100, 100) gives TwinSigmoid(0.5,
		/// 0.5, 1.0, 1.0). The PROC_MAX generated samples replace TableExpand for that request.
		/// </summary>
		public void OverrideConvertTableCore(int nProc, int nProp)
		{
			CoreTable tbl = new CoreTable();

			for (int req = 0; req < 3; req++)
			{
				double sValue = Procedure[nProc].ParamTable[nProp, req, 0] * 0.001;
				double cX = Procedure[nProc].ParamTable[nProp, req, 1] * 0.01;
				double eX = Procedure[nProc].ParamTable[nProp, req, 2] * 0.01;
				double eY = Procedure[nProc].ParamTable[nProp, req, 3] * 0.01;

				if (sValue >= 0)
				{
					tbl.Sigmoid(sValue, cX, eX, eY);
				}
				else
				{
					tbl.TwinSigmoid(-sValue, cX, eX, eY);
				}

				for (int i = 0; i < PROC_MAX; i++)
				{
					Procedure[nProc].TableExpand[nProp, req, i] = tbl.Tbl[i];
				}
			}
		}

		/// <summary>
		/// For each request, builds curves from tables T1 and T2 and joins them at (cx, cy) taken
		/// from two int parameters, truncated to byte. The result goes into the destination table's
		/// TableExpand, and parameter 1 of all three tables is set to -1 so OverrideConvertTable
		/// will not rebuild them from their parameters.
		/// </summary>
		private void OverrideCorrect_MakeTwinTable(int nProc, int nPropDstT, int nPropT1, int nPropT2, int nPropCx, int nPropCy)
		{
			CoreTable tbl = new CoreTable();

			for (int req=0; req<3; req++)
			{
				CoreTable t1 = OverrideCorrect_MakeTableCore(nProc, nPropT1, req);
				CoreTable t2 = OverrideCorrect_MakeTableCore(nProc, nPropT2, req);

				int cx = Procedure[nProc].ParamInt[nPropCx, req];
				int cy = Procedure[nProc].ParamInt[nPropCy, req];

				tbl.Connect(t1.Tbl, t2.Tbl, (byte)cx, (byte)cy);

				for (int i = 0; i < PROC_MAX; i++)
				{
					Procedure[nProc].TableExpand[nPropDstT, req, i] = tbl.Tbl[i];
				}

				Procedure[nProc].ParamTable[nPropDstT, req, 1] = -1;
				Procedure[nProc].ParamTable[nPropT1, req, 1] = -1;
				Procedure[nProc].ParamTable[nPropT2, req, 1] = -1;
			}
		}

		/// <summary>
		/// Builds the same curve as OverrideConvertTableCore for a single request, but returns it
		/// instead of storing it.
		/// </summary>
		public CoreTable OverrideCorrect_MakeTableCore(int nProc, int nProp, int req)
		{
			CoreTable tbl = new CoreTable();

			double sValue = Procedure[nProc].ParamTable[nProp, req, 0] * 0.001;
			double cX = Procedure[nProc].ParamTable[nProp, req, 1] * 0.01;
			double eX = Procedure[nProc].ParamTable[nProp, req, 2] * 0.01;
			double eY = Procedure[nProc].ParamTable[nProp, req, 3] * 0.01;

			if (sValue >= 0)
			{
				tbl.Sigmoid(sValue, cX, eX, eY);
			}
			else
			{
				tbl.TwinSigmoid(-sValue, cX, eX, eY);
			}

			return tbl;
		}

		/// <summary>
		/// Builds Header.ID as three 8-digit hex words (24 characters): idb from brush and mat
		/// sample images, idc from table samples and ide from int parameters. Each word
		/// XOR-accumulates terms scaled by a running counter, so the same value at another position
		/// contributes differently. Values are coarsened first (tables /51, ints /32), so small
		/// edits can leave the ID unchanged. The signature in Header.CodeSign, if present, is then
		/// verified against the new ID to set ScoreStatus.
		/// </summary>
		public void MakeScoreHash(bool isResetID)
		{
			RandomMD rm = new RandomMD();
			uint idb = 0;
			uint idc = 0;
			uint ide = 0;
			uint mb, mc;
			uint me;
			uint nb = 1;
			uint nc = 1;
			uint ne = 1;

			for (int np = 0; np < NumberOfProcedure; np++)
			{
				//**********
				// ブラシ情報
				//**********
				string fname = "";
				// Procedure codes 12 and 15 select the brush sample Brs{n}_OR.png (n from
				// ParamInt[1,1]) and the mat sample Mat_OR.png; other codes add no image.
				switch(Procedure[np].ProcedureCode)
				{
					case 12://------------------------------------
					{
						int sfx = Procedure[np].ParamInt[1, 1];

						fname = GetSlotFilename(string.Format("Brs{0}_OR.png", sfx));
						break;
					}
					case 15://----------------------------
					{
						fname = GetSlotFilename("Mat_OR.png");
						break;
					}
				}

				if (fname.Length > 0 && System.IO.File.Exists(fname))
				{
					CoreBitmapLayer bmp = new CoreBitmapLayer(10);

					if (CoreBitmapLayerDT.Load(fname, bmp))
					{
						// Each loaded image contributes its GetSoftImageID multiplied by nb, a
						// counter that only advances when an image actually loads.
						mb = idb ^ (bmp.GetSoftImageID() * nb);

						idb = mb;
						nb++;
					}

					bmp = null;
				}

				//**********
				// プロパティ情報
				//**********
				for (int npr = 0; npr < Procedure[np].NumberOfTable; npr++)
				{
					// Samples the middle request at i = 0, 64, 128, … up to PROC_MAX, capping the
					// index at 255. Each sample is divided by 51 (0..50 gives 0, 51..101 gives 1),
					// plus one, times the counter, and seeds RandomMD, whose next value is XORed
					// in. Example: sample 100 with nc 3 seeds (1+1)*3 = 6.
					for (int i = 0; i <= PROC_MAX; i += 64)
					{
						rm.Randomize( (uint)(Procedure[np].TableExpand[npr, 1, System.Math.Min(255, i)]/51 + 1)*nc);
						mc = idc ^ (rm.RandomUlong());

						idc = mc;
						nc++;
					}
				}

				for (int npr = 0; npr < Procedure[np].NumberOfInt; npr++)
				{
					// Int parameters are divided by 32 plus one before seeding in the same way;
					// for example, 100 gives 100/32+1 = 4.
					rm.Randomize((uint)(Procedure[np].ParamInt[npr, 1]/32 + 1)*ne);
					me = ide ^ (rm.RandomUlong());

					ide = me;
					ne++;
				}
			}

			Header.ID = idb.ToString("X8") + idc.ToString("X8") + ide.ToString("X8");

			if (isResetID)
			{
				ScoreID = Header.ID;
			}

			// Without a signature the status stays Inactive. A signature is checked against the ID
			// just built, so any change that survives the coarsening gives Modified.
			ScoreStatus = SCORE_STATUS.Inactive;
			ScoreFlagModified = 0;
			if (Header.CodeSign != null && Header.CodeSign.Length > 0)
			{
				if (CoreSigning.VerifyDigitalSignature(Header.ID, Header.CodeSign, PublicKey))
				{
					ScoreStatus = SCORE_STATUS.Active;
				}
				else
				{
					ScoreStatus = SCORE_STATUS.Modified;
				}
			}
		}

		//*****
		// セーブ
		//*****
		public bool LoadOverride()
		{
			// Loads the slot: Base.vps becomes the reference copy in BaseProcedure, created from
			// the source by CreateOverride when absent. OR.vps, when present, is then loaded over
			// it as the working list. Returns true only when the slot was newly created; an
			// exception is logged and the current isCreated is returned.
			bool isCreated = false;

			try
			{
				string fullname = GetSlotFilename("Base.vps");

				if (System.IO.File.Exists(fullname))
				{
					Console.WriteLine(string.Format("ロードBaseオーバーライド:{0}", fullname));

					AppFile.Load(fullname);
					LoadSourceCore(AppFile.FileData);
				}
				else
				{
					Console.WriteLine(string.Format("新規インストール", fullname));

					CreateOverride();
					isCreated = true;
				}

				// 取込直後のプロシージャーをコピーしておく
				Console.WriteLine(string.Format("** 初期状態のコピー（変更点の抽出用）NumberOfProcedure:{0}", NumberOfProcedure));
				// Copies the first NumberOfProcedure entries. NumberOfProcedure must not exceed
				// PROC_MAX, the size of BaseProcedure.
				for (int np = 0; np < NumberOfProcedure; np++)
				{
					if (BaseProcedure[np] == null)
					{
						BaseProcedure[np] = new VpProcManager.VpProcSt();
					}

					BaseProcedure[np].Copy(Procedure[np]);
				}

				fullname = GetSlotFilename("OR.vps");

				if (System.IO.File.Exists(fullname))
				{
					AppFile.Load(fullname);
					LoadSourceCore(AppFile.FileData);
				}

				// Memory now matches OR.vps, or Base.vps when there is no OR.vps, so nothing is
				// pending.
				IsOverrideModified = false;
			}
			catch (Exception ex)
			{
				Console.WriteLine(string.Format("exception LoadOverride:{0}", ex.Message));
			}
			return isCreated;
		}

		/// <summary>
		/// Writes OR.vps only when an OverrideValue Set has happened since the last load or save;
		/// Base.vps is never rewritten here.
		/// </summary>
		public void SaveOverride()
		{
			try
			{
				// オーバーライドファイルをセーブ
				if (IsOverrideModified)
				{
					string name = GetSlotFilename("OR.vps");

					SaveSource(name);
					IsOverrideModified = false;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(string.Format("exception SaveOverride:{0}", ex.Message));
			}
		}
		//********
		// セット値
		//********
		public bool OverrideValue(VpScoreInterface data)
		{
			// data.CodeProp picks the handler through OverridePropertyType, and data.IndexBaseProc
			// and IndexBaseProp pick the procedure and parameter. The handler fills data.Volume,
			// data.Table, the file names and IsModified. The return value is true only for a Set
			// that changed a stored value or touched a bitmap, and any Set marks the override
			// dirty.
			bool isChange = false;

			int indexBaseProc = -1;
			// Brush-range codes (52..62) arrive with the index of a wipe or trace procedure, but
			// their values live in the brush procedure just before it. The index is lowered by one
			// while the handler runs and restored at the end. If the previous procedure is not a
			// brush, only a message is logged; an index of 0 is never redirected.
			if (data.CodeProp >= CodeProp_BrushTop && data.CodeProp <= CodeProp_BrushBottom && data.IndexBaseProc > 0)
			{
				if (System.Math.Abs(Procedure[data.IndexBaseProc-1].ProcedureCode) == PROC_BRUSH)
				{
					indexBaseProc = data.IndexBaseProc;
					data.IndexBaseProc--;
				}
				else
				{
					Console.WriteLine(string.Format("*** Error Not PROC_BRUSH *** codeProp:{0} data.IndexBaseProc:{1} prevCode:{2}", data.CodeProp, data.IndexBaseProc, System.Math.Abs(Procedure[data.IndexBaseProc-1].ProcedureCode)));
				}
			}

			// オーバーライド修正
			data.IsModified = false;
			// Only the volume handler sets IsSigned; other types leave it false.
			data.IsSigned = false;

			switch(OverridePropertyType[data.CodeProp])
			{
				case OrType.Bitmap://------------------------------------------
				{
					// Bitmap properties report a change for every operation; the Op check below
					// still turns this into false for anything but Set.
					isChange = true;
					switch(data.CodeProp)
					{
						case CodeProp_AgentCode:
						{
							OverrideTitleCore(data, OrBitmap.Binary);
							break;
						}
						case CodeProp_AgentBanner:
						{
							OverrideTitleCore(data, OrBitmap.Banner);
							data.IsModified = true;
							break;
						}
						case CodeProp_AgentInfo:
						{
							OverrideTitleCore(data, OrBitmap.Info);
							data.IsModified = true;
							break;
						}
						case CodeProp_Cmp:
						{
							OverrideBitmapCore(data, OrBitmap.Cmp);
							data.IsModified = true;
							break;
						}
						case CodeProp_Brs:
						{
							OverrideBitmapCore(data, OrBitmap.Brs);
							// A brush bitmap is forced to modified only when the score has no
							// BaseAgent; otherwise OverrideBitmapCore's ParamInt[0,1] test
							// decides.
							if (Header.BaseAgent.Length == 0)
							{
								data.IsModified = true;
							}
							break;
						}
						case CodeProp_Mat:
						{
							OverrideBitmapCore(data, OrBitmap.Mat);
							data.IsModified = true;
							break;
						}
					}
					break;
				}
				case OrType.Table://-------------------------------------------
				{
					isChange = OverrideTableCore(data);
					break;
				}
				case OrType.Volume://------------------------------------------
				{
					isChange = OverrideVolumeCore(data);
					break;
				}
			}

			// Only Set marks the override dirty; Get and Restore never report a change.
			if (data.Op == OrFunc.Set)
			{
				IsOverrideModified = true;
			}
			else
			{
				isChange = false;
			}

			if (indexBaseProc >= 0)
			{
				data.IndexBaseProc = indexBaseProc;
			}

			return isChange;
		}

		/// <summary>
		/// Converts between a stored int parameter (middle request) and a score volume in
		/// -100..100. With |divide| at most ValueResolution the value passes through unchanged;
		/// above it, Get maps 0..divide to about 0..100 and Set maps back. A negative divide makes
		/// the value signed. When data.Layer is set the value is also drawn as a bar, and
		/// IsModified compares against BaseProcedure.
		/// </summary>
		public bool OverrideVolumeCore(VpScoreInterface data)
		{
			bool isChange = false;

			int np = data.IndexBaseProc;
			int npr = data.IndexBaseProp;

			int div = OverridePropertyDivide[data.CodeProp];
			data.IsSigned = div < 0;
			div = System.Math.Abs(div);

			switch(data.Op)
			{
				case OrFunc.Get://---------------------
				{
					int nv = Procedure[np].ParamInt[npr, 1];
					data.Volume = System.Math.Abs(nv);

					if (data.Volume > div)
					{
						Console.WriteLine(string.Format("*** over range val:{0} divide:{1} class:{2} prop:{3}", data.Volume, div, Procedure[np].NameProc, Procedure[np].NameInt[npr]));
					}

					// Example with divide 1000: a stored 500 gives dv = max(1, 100/2002) = 1 and
					// volume 1 + 100*500/1001 = 50. Adding dv keeps any non-zero stored value from
					// reading as 0, while a stored 0 stays 0.
					if (data.Volume != 0 && div > ValueResolution)
					{
						int dv = System.Math.Max(1, ValueResolution/(2*(div+1)) );
						data.Volume = dv + ValueResolution * data.Volume / (div+1);
					}

					data.Volume = System.Math.Max(0, data.Volume);
					data.Volume = System.Math.Min(ValueResolution, data.Volume);

					// Example with divide -256: a stored -128 gives 1 + 100*128/257 = 50, returned
					// as -50.
					if (data.IsSigned && nv < 0)
					{
						data.Volume = -data.Volume;
					}
					break;
				}
				case OrFunc.Set://---------------------
				{
					int val = System.Math.Abs(data.Volume);
					// Inverse of Get: with divide 1000 a volume of 50 stores 1000*50/100 = 500,
					// and with divide 300 it stores 150. The result is clamped to 0..divide before
					// the sign is restored.
					if (div > ValueResolution)
					{
						val = div * System.Math.Abs(data.Volume) / ValueResolution;
						val = System.Math.Max(0, val);
						val = System.Math.Min(div, val);
					}

					// For unsigned properties, a negative volume is stored as its magnitude.
					if (data.IsSigned && data.Volume < 0)
					{
						val = -val;
					}

					// Only a real difference counts, so setting the same value again returns
					// false.
					if (Procedure[np].ParamInt[npr, 1] != val)
					{
						isChange = true;
						Procedure[np].ParamInt[npr, 1] = val;
					}
					break;
				}
			}

			// ビットマップ情報更新
			if (data.Layer != null)
			{
				// Rescaled properties draw on a 0..ValueResolution scale, because data.Volume is
				// already in that range; others draw against their own divide. Example: divide 50
				// and volume 25 fill half the bar.
				if (div > ValueResolution)
				{
					EncodeBar(data.Layer, data.Bound, data.Volume, ValueResolution);
				}
				else
				{
					EncodeBar(data.Layer, data.Bound, data.Volume, System.Math.Abs(div));
				}
			}

			// 変更されたか？
			data.IsModified = true;
			// Without a reference entry, the value is reported as modified.
			if (BaseProcedure != null && BaseProcedure.Length > np && BaseProcedure[np] != null)
			{
				data.IsModified = (Procedure[np].ParamInt[npr, 1] != BaseProcedure[np].ParamInt[npr, 1] );
			}

			return isChange;
		}

		/// <summary>
		/// Copies the middle request's expanded table (PROC_MAX bytes) to or from data.Table; Set
		/// reports a change only if some entry differs. The table in data is drawn when a layer is
		/// given, and IsModified is true if any entry differs from BaseProcedure. An exception is
		/// logged and returns false.
		/// </summary>
		public bool OverrideTableCore(VpScoreInterface data)
		{
			try
			{
				bool isChange = false;
				int np = data.IndexBaseProc;
				int npr = data.IndexBaseProp;

				//*********
				// 値設定
				//*********
				switch(data.Op)
				{
					case OrFunc.Get://---------------------
					{
						for (int i = 0; i < PROC_MAX; i++)
						{
							data.Table.Tbl[i] = Procedure[np].TableExpand[npr, 1, i];
						}
						break;
					}
					case OrFunc.Set://---------------------
					{
						for (int i = 0; i < PROC_MAX; i++)
						{
							if (Procedure[np].TableExpand[npr, 1, i] != data.Table.Tbl[i])
							{
								isChange = true;
								Procedure[np].TableExpand[npr, 1, i] = data.Table.Tbl[i];
							}
						}
						break;
					}
				}

				// ビットマップ情報更新
				if (data.Layer != null)
				{
					EncodeTable(data.Layer, data.Bound, data.Table.Tbl);
				}

				// 変更されたか？
				data.IsModified = true;
				if (BaseProcedure != null && BaseProcedure.Length > np && BaseProcedure[np] != null)
				{
					data.IsModified = false;
					for (int i = 0; i < PROC_MAX; i++)
					{
						if (Procedure[np].TableExpand[npr, 1, i] != BaseProcedure[np].TableExpand[npr, 1, i])
						{
							data.IsModified = true;
							break;
						}
					}
				}
				return isChange;
			}
			catch (Exception ex)
			{
				Console.WriteLine(string.Format("exception OverrideTableCore:{0}", ex.Message));
			}
			return false;
		}

		/// <summary>
		/// Uses the procedure's ParamInt[0,1] as a bitmap-overridden flag: Set stores 1, Restore
		/// stores 0, and Get reports any non-zero value as modified. The method publishes the
		/// working and reference file names for the kind, then writes or restores the slot file.
		/// For brushes, Set and Restore rebuild OR{n}.brs from data.Layer; for the colour map and
		/// mat, Set rebuilds OR.cmp or OR.mat and Restore copies them back from Base.
		/// </summary>
		public void OverrideBitmapCore(VpScoreInterface data, OrBitmap type)
		{
			try
			{
				int np = data.IndexBaseProc;
				data.IsModified = false;
				CurrentBitmapType = type;

				//*********
				// 値設定
				//*********
				switch(data.Op)
				{
					case OrFunc.Get://---------------------
					{
						if (Procedure[np].ParamInt[0, 1] != 0)
						{
							data.IsModified = true;
						}
						break;
					}
					case OrFunc.Set://---------------------
					{
						Procedure[np].ParamInt[0, 1] = 1;
						data.IsModified = true;
						break;
					}
					case OrFunc.Restore://-----------------
					{
						Procedure[np].ParamInt[0, 1] = 0;
						data.IsModified = false;
						break;
					}
				}

				switch(type)
				{
					case OrBitmap.Brs:
					{
						// Brush files are numbered by the brush procedure's serial in
						// ParamInt[1,1]. It is stored in CurrentSuffixBrush before
						// SaveOverrideBrush reads it.
						CurrentSuffixBrush = Procedure[np].ParamInt[1, 1];

						data.PropertyBitmapFilename = GetSlotFilename(string.Format("Brs{0}_OR.png", CurrentSuffixBrush));
						data.PropertyBitmapBaseFilename = GetSlotFilename(string.Format("Brs{0}_Base.png", CurrentSuffixBrush));

						if (data.Op == OrFunc.Set || data.Op == OrFunc.Restore)
						{
							SaveOverrideBrush(data.Layer, data.Bound);
						}
						break;
					}
					case OrBitmap.Cmp:
					{
						data.PropertyBitmapFilename = GetSlotFilename("Cmp_OR.png");
						data.PropertyBitmapBaseFilename = GetSlotFilename("Cmp_Base.png");

						switch(data.Op)
						{
							case OrFunc.Set:
							{
								SaveOverrideCmap(data.Layer, data.Bound);
								Console.WriteLine(string.Format("OverrideBitmapCore CMP file:{0}", data.PropertyBitmapFilename));
								break;
							}
							case OrFunc.Restore:
							{
								RestoreOverrideFile(type);
								break;
							}
						}
						break;
					}
					case OrBitmap.Mat:
					{
						data.PropertyBitmapFilename = GetSlotFilename("Mat_OR.png");
						data.PropertyBitmapBaseFilename = GetSlotFilename("Mat_Base.png");

						switch(data.Op)
						{
							case OrFunc.Set:
							{
								SaveOverrideMat(data.Layer, data.Bound);
								break;
							}
							case OrFunc.Restore:
							{
								RestoreOverrideFile(type);
								break;
							}
						}
						break;
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(string.Format("exception OverrideBitmapCore:{0}", ex.Message));
			}
		}

		/// <summary>
		/// Header bitmaps only publish their file names. CodeProp_AgentCode is always reported
		/// modified, and a Set during a header-only decode re-reads the whole procedure list from
		/// the binary block in data.Layer and marks the skeleton as modified.
		/// </summary>
		public void OverrideTitleCore(VpScoreInterface data, OrBitmap type)
		{
			data.IsModified = false;
			CurrentBitmapType = type;

			switch(data.CodeProp)
			{
				case CodeProp_AgentCode:
				{
					data.PropertyBitmapFilename = GetSlotFilename("Binary_OR.png");
					data.PropertyBitmapBaseFilename = GetSlotFilename("Binary_Base.png");
					data.IsModified = true;

					switch(data.Op)
					{
						case OrFunc.Set:
						{
							if (IsDecodeHeadOnly)
							{
								LoadProcedureWithBinaryBlock(data.Layer, data.Bound, -1);
								IsSkeletonModified = true;
							}
							break;
						}
					}
					break;
				}

				case CodeProp_AgentBanner:
				{
					data.PropertyBitmapFilename = GetSlotFilename("Title_OR.png");
					data.PropertyBitmapBaseFilename = GetSlotFilename("Title_Base.png");
					break;
				}
				case CodeProp_AgentInfo:
				{
					data.PropertyBitmapFilename = GetSlotFilename("Info_OR.png");
					data.PropertyBitmapBaseFilename = GetSlotFilename("Info_Base.png");
					break;
				}
			}
		}

		/// <summary>
		/// Reads procedures from a block image in the exact order SaveProcedureWithBinaryBlock
		/// wrote them. The stream holds the header length and header bytes (parsed into Header by
		/// GetHeader), then the procedure count when indexProc &lt; 0. Each procedure follows with
		/// its code, int and table counts, ints, four curve parameters per table and PROC_MAX table
		/// bytes, and every value is copied to all three request slots. The widths 2 and 1 passed
		/// to GetBlock must match the save side.
		/// </summary>
		public void LoadProcedureWithBinaryBlock(CoreBitmapLayer layer, CoreRect bound = null, int indexProc=-1)
		{
			try
			{
				if (bound==null)
				{
					bound = new CoreRect(0, 0, layer.SizeX, layer.SizeY);
				}

				bool isFirst = true;
				// The block origin is the bound's corner, so the block can sit anywhere inside a
				// larger layer.
				ScoreWriter.SetupBlock(NumBinaryBlock, SizeBinaryBlock, SeedBinaryBlock, 3, 0, bound.x1, bound.y1);

				int size = ScoreWriter.GetBlock(layer, 2, isFirst);
				isFirst = false;

				// A zero header length skips header parsing, but the rest of the stream is still
				// read.
				if (size > 0)
				{
					CoreArgument arg = new CoreArgument();
					CoreFileData files = new CoreFileData();
					files.Alloc(size);

					for (int i = 0; i < size; i++)
					{
						files.Data[i] = (byte)ScoreWriter.GetBlock(layer, 1, isFirst);
					}

					arg.LoadCore(files);
					GetHeader(arg);
				}

				int psI, peI, pI;
				if (indexProc >= 0)
				{
					psI = peI = indexProc;
				}
				else
				{
					NumberOfProcedure = ScoreWriter.GetBlock(layer, 2, isFirst);
					// The count is capped at PROC_MAX, and Procedure is only ever grown, never
					// shrunk.
					NumberOfProcedure = CoreMath.Min(PROC_MAX, NumberOfProcedure);
					isFirst = false;

					psI = 0;
					peI = NumberOfProcedure-1;

					if (NumberOfProcedure > Procedure.Length)
					{
						Array.Resize(ref Procedure, NumberOfProcedure);
					}
				}

				for (pI = psI; pI <= peI; pI++)
				{
					Procedure[pI].ProcedureCode = ScoreWriter.GetBlock(layer, 1, isFirst);

					//**************
					// プロシージャコード
					//**************
					if (indexProc<0)
					{
						// A full decode first resets each procedure to the defaults for its new
						// code, so parameters beyond the stored counts keep default values.
						Default(Procedure[pI]);
					}

					Procedure[pI].NumberOfInt	= ScoreWriter.GetBlock(layer, 2, false);
					isFirst = false;
					Procedure[pI].NumberOfTable	= ScoreWriter.GetBlock(layer, 2, false);

					//**************
					// Int型プロパティ
					//**************
					for (int npi = 0; npi < Procedure[pI].NumberOfInt; npi++)
					{
						Procedure[pI].ParamInt[npi, 1]	= Procedure[pI].ParamInt[npi, 0]	= Procedure[pI].ParamInt[npi, 2]	= ScoreWriter.GetBlock(layer, 2, false);
					}

					//**************
					// Table型プロパティ
					//**************
					for (int npi = 0; npi < Procedure[pI].NumberOfTable; npi++)
					{
						for (int curveParam = 0; curveParam < 4; curveParam++)
						{
							// Curve parameters were stored with +ValueResolution so negative
							// values survive; for example, a stored 99 reads back as -1, the
							// invalid-table marker.
							Procedure[pI].ParamTable[npi, 1, curveParam] = Procedure[pI].ParamTable[npi, 0, curveParam] = Procedure[pI].ParamTable[npi, 2, curveParam] = ScoreWriter.GetBlock(layer, 1, false) - ValueResolution;
						}

						for (int i = 0; i < PROC_MAX; i++)
						{
							Procedure[pI].TableExpand[npi, 1, i] = Procedure[pI].TableExpand[npi, 0, i] = Procedure[pI].TableExpand[npi, 2, i] = (byte)ScoreWriter.GetBlock(layer, 1, false);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(string.Format("exception LoadProcedureWithBinaryBlock:{0}", ex.Message));
			}
		}

		/// <summary>
		/// Copies each procedure with Copy into a fresh array sized to NumberOfProcedure, replacing
		/// the previous copy.
		/// </summary>
		public void StorePreviousProcedure()
		{
			try
			{
				PreviousProcedure = new VpProcManager.VpProcSt[NumberOfProcedure];
				for (int i = 0; i < NumberOfProcedure; i++)
				{
					if (PreviousProcedure[i] == null)
					{
						PreviousProcedure[i] = new VpProcManager.VpProcSt();
					}
					PreviousProcedure[i].Copy(Procedure[i]);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(string.Format("exception StorePreviousProcedure:{0}", ex.Message));
			}
		}

		/// <summary>
		/// Deletes one procedure. Deleting a wipe or trace also deletes the brush procedure
		/// directly in front of it and that brush's slot files, and moves every higher brush serial
		/// down by one, renaming its files to match. Example: with brushes 1, 2 and 3, deleting 2
		/// renames the Brs3/OR3 files to Brs2/OR2 and sets serial 3 to 2. If the procedure in front
		/// is not a brush, nothing is deleted.
		/// </summary>
		public void DeleteProcedure(int indexProc)
		{
			try
			{
				int code = System.Math.Abs(Procedure[indexProc].ProcedureCode);

				if (code == PROC_BRUSH_WIPE || code == PROC_BRUSH_TRACE)
				{
					// ブラシ削除
					int indexBrushProc = indexProc - 1;
					if (System.Math.Abs(Procedure[indexBrushProc].ProcedureCode) != PROC_BRUSH)
					{
						Console.WriteLine("DeleteClass invalid");
						return;
					}
					int sBrush = Procedure[indexBrushProc].ParamInt[1, 1];

					DeleteBrushSub(sBrush, true);

					// 後続のブラシシリアルを１つ繰り上げ
					for (int i=0; i<NumberOfProcedure; i++)
					{
						code = System.Math.Abs(Procedure[i].ProcedureCode);
						if (code == PROC_BRUSH)
						{
							int s = Procedure[i].ParamInt[1, 1];
							if (s > sBrush)
							{
								Procedure[i].ParamInt[1, 1]--;
								DeleteBrushSub(s, false);
							}
						}
					}

					// プロシージャも削除
					indexProc--;
					// Del runs at the brush's index first; the shared lines below then call Del at
					// that same index a second time.
					Console.WriteLine(string.Format("DeleteProcedure  {0}", Procedure[indexProc].NameProc));
					SetPoint(indexProc);
					Del();
				}
				Console.WriteLine(string.Format("DeleteProcedure  {0}", Procedure[indexProc].NameProc));
				SetPoint(indexProc);
				Del();

				Console.WriteLine(string.Format("NumberOfProcedure:{0} NumberOfFlow:{1}", NumberOfProcedure, NumberOfFlow));
			}
			catch (Exception ex)
			{
				Console.WriteLine(string.Format("exception DeleteProcedure:{0}", ex.Message));
			}
		}

		/// <summary>
		/// The four files kept per brush serial.
		/// </summary>
		private void DeleteBrushSub(int suffixBrush, bool isDelete)
		{
			DeleteBrushCore("Brs{0}_OR.png", suffixBrush, isDelete);
			DeleteBrushCore("Brs{0}_Base.png", suffixBrush, isDelete);
			DeleteBrushCore("OR{0}.brs", suffixBrush, isDelete);
			DeleteBrushCore("Base{0}.brs", suffixBrush, isDelete);
		}
		/// <summary>
		/// With isDelete, removes the file for suffixBrush. Otherwise the file moves to
		/// suffixBrush-1, after deleting any file already there; File.Delete does nothing for a
		/// file that does not exist. Nothing happens when the source file does not exist.
		/// </summary>
		private void DeleteBrushCore(string nameFormat, int suffixBrush, bool isDelete)
		{
			try
			{
				string nameSrc = GetSlotFilename(string.Format(nameFormat, suffixBrush));
				if (System.IO.File.Exists(nameSrc))
				{
					if (isDelete)
					{
						Console.WriteLine(string.Format("削除ブラシファイル:{0}", nameSrc));
						System.IO.File.Delete(nameSrc);
					}
					else
					{
						string nameDst = GetSlotFilename(string.Format(nameFormat, suffixBrush-1));
						System.IO.File.Delete(nameDst);

						Console.WriteLine(string.Format("リネームブラシファイル:{0} -> {1}", nameSrc, nameDst));
						System.IO.File.Move(nameSrc, nameDst);
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(string.Format("exception DeleteBrushCore:{0}", ex.Message));
			}
		}

		/// <summary>
		/// Appends a procedure with default parameters. A wipe or trace is inserted together with a
		/// new brush procedure directly in front of it, whose serial is the number of existing
		/// brushes plus one. It goes right after the last procedure of the same code; otherwise
		/// before the first blot, detail, or render with ParamInt[0,1] equal to 1, or before the
		/// brush of an existing trace, whichever comes first; otherwise at the end.
		/// </summary>
		public void AddProcedure(int codeProc)
		{
			Console.WriteLine("**------------------AddProcedure---------------------**");

			try
			{
				int pointInsert = NumberOfProcedure;
				int sameClass;

				VpProcManager.VpProcSt newProc = new VpProcManager.VpProcSt();

				if (codeProc == PROC_BRUSH_WIPE || codeProc == PROC_BRUSH_TRACE)
				{
					bool foundSameClass = false;
					sameClass = 1;

					int np;
					for (np=0; np<NumberOfProcedure; np++)
					{
						int code = System.Math.Abs(Procedure[np].ProcedureCode);
						if (code == PROC_BRUSH)
						{
							sameClass++;
						}

						if (code == codeProc)
						{
							foundSameClass = true;
							// Keeps overwriting, so the last matching procedure wins. Example: a
							// single wipe at index 6 (its brush at 5) gives pointInsert 7, so the
							// new brush lands at 7 and the new wipe at 8.
							pointInsert = np+1;
							Console.WriteLine("同じクラス");
						}
					}

					if (!foundSameClass)
					{
						for (np=0; np<NumberOfProcedure; np++)
						{
							int code = System.Math.Abs(Procedure[np].ProcedureCode);
							if (code == PROC_BLOT || code == PROC_DETAIL || (code == PROC_RENDER && Procedure[np].ParamInt[0, 1] == 1))
							{
								pointInsert = np;
								Console.WriteLine(string.Format("このコードの前に入れる:{0} {1}", code, Procedure[np].NameProc));
								break;
							}
							if (code == PROC_BRUSH_TRACE && np > 0)	// ブラシの前
							{
								if (System.Math.Abs(Procedure[np-1].ProcedureCode) == PROC_BRUSH)
								{
									pointInsert = np-1;
									Console.WriteLine("このコードの前に入れる(PROC_BRUSH)");
									break;
								}
							}
						}
					}

					VpProcManager.VpProcSt newProcBrush = new VpProcManager.VpProcSt();
					newProcBrush.ProcedureCode = PROC_BRUSH;
					Default(newProcBrush);
					newProcBrush.ParamInt[1, 1] = sameClass;

					Console.WriteLine(string.Format("pointInsert:{0} NumberOfProcedure:{1}", pointInsert, NumberOfProcedure));
					// When appending at the end, the current list is shown in a message box first.
					if (pointInsert==NumberOfProcedure)
					{
						Dump();
					}

					SetPoint(pointInsert);
					Insert(newProcBrush);

					// The procedure itself goes right after its new brush.
					pointInsert++;
				}

				newProc.ProcedureCode = codeProc;
				Default(newProc);

				if (pointInsert==NumberOfProcedure)
				{
					Dump();
				}
				SetPoint(pointInsert);
				Insert(newProc);

				Console.WriteLine(string.Format("NumberOfProcedure:{0} NumberOfFlow:{1}", NumberOfProcedure, NumberOfFlow));
			}
			catch (Exception ex)
			{
				Console.WriteLine(string.Format("exception AddProcedure:{0}", ex.Message));
			}
		}

		/// <summary>
		/// Shows the index, name and code of every procedure in a modal message box.
		/// </summary>
		public void Dump()
		{
			string mes = string.Format("NumberOfProcedure:{0}\n", NumberOfProcedure);
			for (int i=0; i<NumberOfProcedure; i++)
			{
				mes += string.Format("Proc:{0}.{1} code:{2}\n", i, Procedure[i].NameProc, Procedure[i].ProcedureCode);
			}
			MessageBox.Show(mes);
		}

		//********************
		// スコアにないプロシージャーをトリム
		//********************
		public void TrimProcedureWithScore()
		{
			// Removes wipe and trace procedures beyond the number of instances the decoded score
			// showed (DetectedInstance); codes the score never showed (-1) are left alone. Indices
			// shift after each deletion, so counting restarts from scratch. The loop ends after a
			// pass with no deletion, or when DeleteProcedure did not shorten the list. Example:
			// with three wipes and two detected, the third wipe and its brush are removed.
			int[] num = new int[PROC_NUM];

			while (true)
			{
				bool isDeleted = false;

				for (int i=0; i<PROC_NUM; i++)
				{
					num[i] = 0;
				}

				for (int np=0; np<NumberOfProcedure; np++)
				{
					int code = System.Math.Abs(Procedure[np].ProcedureCode);

					// Occurrence number of this code so far, counting from 1.
					num[code]++;

					if (DetectedInstance[code]>=0)
					{
						if (code==PROC_BRUSH_WIPE || code==PROC_BRUSH_TRACE)
						{
							if (num[code]>DetectedInstance[code])
							{
								int number = NumberOfProcedure;
								DeleteProcedure(np);
								if (NumberOfProcedure < number)
								{
									isDeleted = true;
									break;
								}
							}
						}
					}
				}

				if (!isDeleted)
				{
					break;
				}
			}
		}

		//********************
		// 不正なプロシージャコード修正
		//********************
		public void ResetFlagProcedureCode()
		{
			// Makes every procedure code non-negative and shows a message box for each one it
			// flips; many comparisons elsewhere use System.Math.Abs of the code.
			for (int np=0; np<NumberOfProcedure; np++)
			{
				if (Procedure[np].ProcedureCode < 0)
				{
					MessageBox.Show("負値コード");
					Procedure[np].ProcedureCode = System.Math.Abs(Procedure[np].ProcedureCode);
				}
			}
		}

		//********************
		// ブリードスケール補正
		//********************
		public void CorrectBrushScalePower()
		{
			// When more than one wipe or trace exists, rewrites int parameter 6 of the brush in
			// front of each. Trace brushes get 950, and wipe brushes get a value falling linearly
			// from 1000 for the first to 900 for the last, so three wipes give 1000, 950 and 900.
			// A single instance keeps its value.
			int[] num = new int[PROC_NUM];
			int[] sum = new int[PROC_NUM];

			for (int i=0; i<PROC_NUM; i++)
			{
				sum[i] = 0;
			}

			for (int np=0; np<NumberOfProcedure; np++)
			{
				int code = System.Math.Abs(Procedure[np].ProcedureCode);

				sum[code]++;
			}

			for (int i=0; i<PROC_NUM; i++)
			{
				num[i] = 0;
			}

			for (int np=0; np<NumberOfProcedure; np++)
			{
				int code = System.Math.Abs(Procedure[np].ProcedureCode);

				if (code==PROC_BRUSH_WIPE || code==PROC_BRUSH_TRACE)
				{
					if (sum[code]>1 && np>0)
					{
						VpProcManager.VpProcSt bProc = Procedure[np-1];
						if (System.Math.Abs(bProc.ProcedureCode) == PROC_BRUSH)
						{
							int prop = 6;
							int fmin = bProc.ParamInt[prop, 1];
							if (code == PROC_BRUSH_TRACE)
							{
								fmin = 950;
							}
							else
							{
								// Integer division truncates toward zero: with n = 4 and k = 1,
								// -100*1/3 = -33 gives 967.
								fmin = 1000 + -100 * num[code] / (sum[code]-1);
							}

							bProc.ParamInt[prop, 1] = fmin;
						}
					}
				}
				// Counted after the update, so the first instance uses k = 0.
				num[code]++;
			}
		}

		//************
		// オーバーライドファイル
		//************
		public void RestoreOverrideFile(OrBitmap type)
		{
			// Copies the Base reference file over the OR working file for the colour map or the
			// mat; other kinds are ignored.
			string nameSrc, nameDst;
			switch(type)
			{
				case OrBitmap.Cmp:
				{
					nameSrc = GetSlotFilename("Base.cmp");
					nameDst = GetSlotFilename("OR.cmp");

					AppFile.Load(nameSrc);
					AppFile.Save(nameDst);
					break;
				}
				case  OrBitmap.Mat:
				{
					nameSrc = GetSlotFilename("Base.mat");
					nameDst = GetSlotFilename("OR.mat");

					AppFile.Load(nameSrc);
					AppFile.Save(nameDst);
					break;
				}
			}
		}

		/// <summary>
		/// Crops bound from layer, converts it to the brush pixel format with BrushConvertFromRgba,
		/// encodes it with VpBrush and writes OR{CurrentSuffixBrush}.brs. A null layer is logged
		/// and skipped, and a null bound means the whole layer.
		/// </summary>
		public void SaveOverrideBrush(CoreBitmapLayer layer, CoreRect bound = null)
		{
			try
			{
				if (layer == null)
				{
					Console.WriteLine("Err MakeNewBrush layer:null");
					return;
				}

				if (bound==null)
				{
					bound = new CoreRect(0, 0, layer.SizeX, layer.SizeY);
				}

				//************
				// ファイルに保存
				//************
				CoreFileDT fDT = new CoreFileDT();
				CoreFileData file = fDT.FileData;

				//********************
				// 正式フォーマットの作成
				//********************
				BitmapOverrideBrush.Setup(bound.Width(), bound.Height(), LayerCode, false);
				BitmapOverrideBrush.CopyMove(layer, LayerCode, 0, null, 0, bound);

				BrushConvertFromRgba(BitmapOverrideBrush);

				// 初期化
				VpBrush bs = new VpBrush();

				int speed = 252;
				bs.Encode(BitmapOverrideBrush, speed);

				// セーブ
				bs.SaveCore(file);

				//********
				// ファイル保存
				//********
				string ofile = GetSlotFilename(string.Format("OR{0}.brs", CurrentSuffixBrush));
				fDT.Save(ofile);
			}
			catch (Exception ex)
			{
				Console.WriteLine(string.Format("exception SaveOverrideBrush:{0}", ex.Message));
			}
		}

		/// <summary>
		/// Writes a mat file: twelve Int32 header fields, all zero except the eighth and ninth
		/// (bound width and height), then one byte per pixel from the blue channel, row by row from
		/// bound.y1, left to right. A 64x32 bound thus gives 48 header bytes and 2048 pixel bytes.
		/// </summary>
		public void SaveOverrideMat(CoreBitmapLayer layer, CoreRect bound = null)
		{
			try
			{
				if (layer == null)
				{
					Console.WriteLine("Err SaveOverrideMat layer:null");
					return;
				}

				if (bound==null)
				{
					bound = new CoreRect(0, 0, layer.SizeX, layer.SizeY);
				}

				//************
				// ファイルに保存
				//************
				CoreFileDT fDT = new CoreFileDT();
				CoreFileData file = fDT.FileData;

				file.InitPointer(0);
				file.SetInt32(0);
				file.SetInt32(0);
				file.SetInt32(0);
				file.SetInt32(0);
				file.SetInt32(0);
				file.SetInt32(0);
				file.SetInt32(0);
				file.SetInt32(bound.Width());
				file.SetInt32(bound.Height());
				file.SetInt32(0);
				file.SetInt32(0);
				file.SetInt32(0);

				unsafe
				{
					fixed(byte *pBits = &layer.Bitmap[0])
					{
						byte *bt;
						for (int y=bound.y1; y< bound.y2; y++)
						{
							bt = pBits + layer.GetIndex(bound.x1, y, LayerB);
							for (int x=bound.x1; x< bound.x2; x++)
							{
								file.SetByte(*bt);
								bt += layer.SizeP;
							}
						}
					}
				}

				//********
				// ファイル保存
				//********
				string ofile = GetSlotFilename("OR.mat");
				fDT.Save(ofile);
			}
			catch (Exception ex)
			{
				Console.WriteLine(string.Format("exception SaveOverrideMat:{0}", ex.Message));
			}
		}

		/// <summary>
		/// Samples a 200x200 grid spread over bound and feeds each sample's R, G and B to a new
		/// colour map source. The source is finalised with FixSrc, one request is added, and the
		/// map is saved as OR.cmp. Grid positions use integer scaling: a 400-pixel-wide bound
		/// samples every second column, and a 100-pixel one samples each column twice.
		/// </summary>
		public void SaveOverrideCmap(CoreBitmapLayer layer, CoreRect bound = null)
		{
			try
			{
				if (layer == null)
				{
					Console.WriteLine("Err SaveOverrideCmap layer:null");
					return;
				}

				if (bound==null)
				{
					bound = new CoreRect(0, 0, layer.SizeX, layer.SizeY);
				}

				//************
				// ファイルに保存
				//************
				CoreFileDT fDT = new CoreFileDT();
				CoreFileData file = fDT.FileData;

				CoreColorMap cmap = new CoreColorMap();

				cmap.InitSrc();
				unsafe
				{
					fixed(byte *pBits = &layer.Bitmap[0])
					{
						byte *bt;
						int x, y;
						for (int yy=0; yy<200; yy++)
						{
							y = bound.y1+bound.Height()*yy/200;
							for (int xx=0; xx<200; xx++)
							{
								x = bound.x1+bound.Width()*xx/200;
								bt = pBits + layer.GetIndex(x, y, 0);
								// Channels are stored B, G, R in memory, so bt+2 is red.
								cmap.AddSrc(*(bt+2), *(bt+1), *(bt));
							}
						}
					}
				}
				cmap.FixSrc();

				cmap.InitReq();
				cmap.AddReq();

				cmap.SaveCore(file);

				//********
				// ファイル保存
				//********
				string ofile = GetSlotFilename("OR.cmp");
				Console.WriteLine(string.Format("SaveOverrideCmap:{0}", ofile));
				fDT.Save(ofile);
			}
			catch (Exception ex)
			{
				Console.WriteLine(string.Format("exception SaveOverrideCmap:{0}", ex.Message));
			}
		}

		/// <summary>
		/// Rewrites each pixel in place: the colour becomes gray at the old green value, and alpha
		/// becomes max(0, red − blue). Example: (R,G,B) = (200,120,50) becomes gray 120 with alpha
		/// 150.
		/// </summary>
		public void BrushFormatInToOut(CoreBitmapLayer layer)
		{
			int y, x;

			int rs, gs, bs, ts, cs;
			unsafe
			{
				fixed(byte* pBits = &layer.Bitmap[0])
				{
					byte* bt;
					for (y=0; y<layer.SizeY; y++)
					{
						bt = pBits + layer.GetIndex(0, y, 0);
						for (x=0; x<layer.SizeX; x++)
						{
							bs = *bt;
							gs = *(bt+1);
							rs = *(bt+2);
							ts = System.Math.Max(0, rs-bs);
							cs = gs;
							
							*bt= (byte)cs;
							*(bt+1)= (byte)cs;
							*(bt+2)= (byte)cs;
							*(bt+3)= (byte)ts;
							bt += layer.SizeP;
						}
					}
				}
			}
		}

		/// <summary>
		/// Converts an RGBA brush crop into the brush encoding in place. Red becomes a shape code:
		/// 0 for background reached from the edges through transparent pixels, the alpha value
		/// inside the brush, and 255 for enclosed transparent holes, which also get blue 255. Green
		/// becomes the luminance and alpha becomes opaque; the work is done on smap, a layer the
		/// size of bound.
		/// </summary>
		public void BrushConvertFromRgba(CoreBitmapLayer layer, CoreRect bound = null)
		{
			if (bound==null)
			{
				bound = new CoreRect(0, 0, layer.SizeX, layer.SizeY);
			}

			int x, y;
			int gs, cs;

			CoreBitmapLayer smap = new CoreBitmapLayer(10);
			smap.Setup(bound.Width(), bound.Height(), LayerCode, false);
			// smap starts with red 255 everywhere (a candidate for the background fill) and blue
			// 0, then takes layer data over bound; the passes below read its alpha.
			smap.Set(255, LayerR);
			smap.Set(0, LayerB);
			smap.Copy(layer, LayerG, LayerA, null, LayerA, bound);

			unsafe
			{
				fixed(byte* pBitsL = &layer.Bitmap[0], pBitss = &smap.Bitmap[0])
				{
					byte* btL, bts;
					//***************
					// ペイントする位置にシードを決める
					//***************
					for (y=0; y<smap.SizeY; y++)
					{
						// Every transparent pixel on the four borders seeds a flood fill that
						// zeroes red across the transparent area connected to it.
						bts = pBitss + smap.GetIndex(0, y, LayerB);
						if (*(bts+LayerA) == 0) BrushEncodeFill(smap, 0, y);
						if (*(bts+LayerA+(smap.SizeX-1)*smap.SizeP) == 0) BrushEncodeFill(smap, smap.SizeX-1, y);
					}
					for (x=0; x<smap.SizeX; x++)
					{
						bts = pBitss + smap.GetIndex(x, 0, LayerB);
						if (*(bts+LayerA) == 0) BrushEncodeFill(smap, x, 0);
						if (*(bts+LayerA+(smap.SizeY-1)*smap.SizeL) == 0) BrushEncodeFill(smap, x, smap.SizeY-1);
					}

					//***************
					// エッジ部分の色符号化
					//***************
					for (y=0; y<smap.SizeY; y++)
					{
						bts = pBitss + smap.GetIndex(0, y, LayerB);
						for (x=0; x<smap.SizeX; x++)
						{
							// Pixels whose red is still non-zero are either opaque, where red
							// takes the alpha value, or transparent but not connected to the
							// border, where red and blue are set to 255.
							if (*(bts+LayerR) > 0)
							{
								cs = *(bts+LayerA);
								if (cs == 0)
								{
									*(bts+LayerR) = 255;
									*bts = 255;
								}
								else
								{
									*(bts+LayerR) = (byte)cs;
								}
							}
							bts += smap.SizeP;
						}
					}

					//***************
					// 修正
					//***************
					for (y=bound.y1; y<bound.y2; y++)
					{
						btL = pBitsL + layer.GetIndex(bound.x1, y, 0);
						bts = pBitss + smap.GetIndex(0, y - bound.y1, 0);
						for (x=bound.x1; x<bound.x2; x++)
						{
							// Luminance uses weights 77, 151 and 28 (summing to 256) divided by
							// PROC_MAX; background pixels get a neutral 128.
							gs = (*(btL+LayerR)*77 + *(btL+LayerG)*151 + *(btL+LayerB)*28)/PROC_MAX;
							if (*(bts+LayerR) == 0) gs = 128;

							*(btL+LayerA)	= 255;
							*(btL+LayerR)	= *(bts+LayerR);
							*(btL+LayerG)	= (byte)gs;
							*(btL+LayerB)	= *bts;

							btL += layer.SizeP;
							bts += smap.SizeP;
						}
					}
				}
			}
		}

		/// <summary>
		/// Scanline flood fill over pixels with alpha 0 and non-zero red, setting red to 0; filled
		/// pixels no longer qualify, so red doubles as the visited mark. Each popped seed is
		/// extended left and right, and BrushEncodeFillSearch pushes seeds for the rows above and
		/// below the span. The fill uses the shared PropertySeed stack.
		/// </summary>
		private void BrushEncodeFill(CoreBitmapLayer layer, int x, int y)
		{
			NumberOfPropertySeed = 1;
			PropertySeed[0].x = x;
			PropertySeed[0].y = y;
			unsafe
			{
				fixed(byte* pBits = &layer.Bitmap[0])
				{

					int xx, yy, xs1, xs2;
					while (NumberOfPropertySeed > 0)
					{
						NumberOfPropertySeed--;

						xx = PropertySeed[NumberOfPropertySeed].x;
						yy = PropertySeed[NumberOfPropertySeed].y;
						byte *bt = pBits + layer.GetIndex(xx, yy, 0);
						if (*(bt+LayerA) == 0 && *(bt+LayerR) != 0)
						{

							//**********
							// 連結成分判定
							//**********
							*(sbyte *)(bt+LayerR) = 0;
							byte *bt1 = bt-layer.SizeP;
							for (x=xx-1; x>=0; x--)
							{
								if (*(bt1+LayerA) != 0 || *(bt1+LayerR) == 0) break;
								*(sbyte *)(bt1+LayerR) = 0;
								bt1 -= layer.SizeP;
							}
							xs1 = x+1;

							bt1 = bt+layer.SizeP;
							for (x=xx+1; x<layer.SizeX; x++)
							{
								if (*(bt1+LayerA) != 0 || *(bt1+LayerR) == 0) break;
								*(sbyte *)(bt1+LayerR) = 0;
								bt1 += layer.SizeP;
							}
							xs2 = x-1;

							if (yy > 0)
							{
								BrushEncodeFillSearch(layer, xs1, xs2, yy-1);
							}
							if (yy < layer.SizeY-1)
							{
								BrushEncodeFillSearch(layer, xs1, xs2, yy+1);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Pushes one seed for each run of qualifying pixels in x1..x2 on row y, growing the stack
		/// by 1000 when it fills up.
		/// </summary>
		private void BrushEncodeFillSearch(CoreBitmapLayer layer, int x1, int x2, int y)
		{
			int x;
			bool isSeed = false;
			unsafe
			{
				fixed(byte* pBits = &layer.Bitmap[0])
				{
					byte *bt = pBits + layer.GetIndex(x1, y, 0);

					for (x=x1; x<=x2; x++)
					{
						if (!isSeed)
						{
							if (*(bt+LayerA)==0 && *(bt+LayerR)!=0)
							{
								isSeed = true;

								PropertySeed[NumberOfPropertySeed].x = x;
								PropertySeed[NumberOfPropertySeed].y = y;
								NumberOfPropertySeed++;
								if (NumberOfPropertySeed >= PropertySeed.Length)
								{
									Array.Resize(ref PropertySeed, NumberOfPropertySeed + 1000);
								}
							}
						}
						else
						{
							if (*(bt+LayerA) != 0 || *(bt+LayerR) == 0)
							{
								isSeed = false;
							}
						}
						bt += layer.SizeP;
					}
				}
			}
		}

		/// <summary>
		/// Draws a volume as a horizontal bar in bound; only B, G and R are written. A positive
		/// value fills columns from the left where (x−x1)*divide &lt; width*val, with the first
		/// column black; a negative value fills from the right, with the last column black.
		/// Unfilled columns are white. Example: width 128, divide 100 and val 50 fill the first 64
		/// columns, the first of them black.
		/// </summary>
		public void EncodeBar(CoreBitmapLayer layer, CoreRect bound, int val, int divide)
		{
			if (bound==null)
			{
				bound = new CoreRect(0, 0, layer.SizeX, layer.SizeY);
			}
			bound.CenterX();

			unsafe
			{
				fixed(byte* pBits = &layer.Bitmap[0])
				{
					byte* bt;
					int r, g, b;
					for (int x=bound.x1; x<bound.x2; x++)
					{
						for (int y=bound.y1; y<bound.y2; y++)
						{
							bt = pBits + layer.GetIndex(x, y, 0);

							if (val >=0)
							{
								if (x==bound.x1 && val!=0)
								{
									b = 0;
									g = 0;
									r = 0;
								}
								else if ((x-bound.x1)*divide < bound.Width() * val)
								{
									b = ColorBar_B;
									g = ColorBar_G;
									r = ColorBar_R;
								}
								else
								{
									b = ColorSpace;
									g = ColorSpace;
									r = ColorSpace;
								}
							}
							else
							{
								// The black right-edge column is what SearchPropertyVolume reads
								// as the negative sign.
								if (x==bound.x2-1)
								{
									b = 0;
									g = 0;
									r = 0;
								}
								else if ((bound.x2-1-x)*divide < bound.Width() * -val)
								{
									b = ColorBar_B;
									g = ColorBar_G;
									r = ColorBar_R;
								}
								else
								{
									b = ColorSpace;
									g = ColorSpace;
									r = ColorSpace;
								}
							}
							*(bt) = (byte)(b);
							*(bt+1) = (byte)(g);
							*(bt+2) = (byte)(r);
						}
					}
				}
			}
		}

		/// <summary>
		/// Draws a table as a column graph in bound. For column x the table index is
		/// PROC_MAX*(x−x1)/width, and a pixel is filled when its row value PROC_MAX*(y−y1)/height
		/// is below that entry. Each column's filled run therefore starts at y1, with a length
		/// proportional to the entry. The last column, when right of centre, uses entry 255 raised
		/// by one when it is non-zero.
		/// </summary>
		public void EncodeTable(CoreBitmapLayer layer, CoreRect bound, byte[] tbl)
		{
			if (bound==null)
			{
				bound = new CoreRect(0, 0, layer.SizeX, layer.SizeY);
			}

			unsafe
			{
				fixed(byte* pBits = &layer.Bitmap[0])
				{
					byte* bt;
					int r, g, b;
					int v1, v2;
					for (int x=bound.x1; x<bound.x2; x++)
					{
						for (int y=bound.y1; y<bound.y2; y++)
						{
							bt = pBits + layer.GetIndex(x, y, 0);
							v1 = PROC_MAX*(y-bound.y1) / bound.Height();
							v2 = tbl[PROC_MAX*(x-bound.x1)/bound.Width()];

							if (x>bound.CenterX() && x == bound.x2-1)
							{
								v2 = tbl[255];
								if (v2 > 0)
								{
									v2++;
								}
							}

							if (v1 < v2 )
							{
								b = ColorTable_B;
								g = ColorTable_G;
								r = ColorTable_R;
							}
							else
							{
								b = ColorSpace;
								g = ColorSpace;
								r = ColorSpace;
							}
							*(bt) = (byte)(b);
							*(bt+1) = (byte)(g);
							*(bt+2) = (byte)(r);
						}
					}
				}
			}
		}

		//********************
		// S列への色誤判定を補正
		//********************
		public void CorrectColorInRecipe(System.Drawing.Bitmap bitmap)
		{
			// Converts a System.Drawing bitmap into a layer, applies the gray correction below,
			// and writes the result back into the same bitmap.
			CoreBitmapLayer sBmp = new CoreBitmapLayer(LayerCode);
			sBmp.Setup(bitmap.Width, bitmap.Height, LayerCode, false);
			CoreBitmapLayerDT.Input(sBmp, bitmap);

			CorrectColorInRecipe(sBmp);

			//*********
			// 出力変換
			//*********
			CoreBitmapLayerDT.Output(sBmp, bitmap);
			sBmp = null;
		}

		/// <summary>
		/// Moves every exactly gray pixel off gray by changing blue by one (up, or down when the
		/// value is 255): (128,128,128) gets blue 129 and white gets blue 254. DecodeScore gives
		/// region codes only to pixels with R = G = B, so corrected pixels are not taken for
		/// frames.
		/// </summary>
		public void CorrectColorInRecipe(CoreBitmapLayer layer, CoreRect bound = null)
		{
			if (layer == null)
			{
				Console.WriteLine("Err SaveOverrideCmap layer:null");
				return;
			}

			unsafe
			{
				fixed(byte *sbits = &layer.Bitmap[0])
				{
					byte *bs;
					int b, g, r;

					for (int y=0; y<layer.SizeY; y++)
					{
						bs = sbits + layer.GetIndex(0, y, 0);
						for (int x=0; x<layer.SizeX; x++)
						{
							r = *(bs+LayerR);
							g = *(bs+LayerG);
							b = *(bs+LayerB);

							if (b == g && g == r)
							{
								if (r < 255)
								{
									*(bs+LayerB) = (byte)(r+1);
								}
								else
								{
									*(bs+LayerB) = (byte)(r-1);
								}
								*(bs+LayerG) = (byte)(r);
								*(bs+LayerR) = (byte)(r);
							}
							bs += layer.SizeP;
						}
					}
				}
			}
		}

		//***********************
		// オーバーレイ用クラスの追加
		//***********************
		public void EncodeAddClass(int codeProc, int sizeX, int sizeY, int instance, int posX, int posY)
		{
			// Draws a class frame and its labels into BitmapScoore, with (posX, posY) as the
			// frame's top-left anchor; higher y is the top here, so the frame extends down to
			// posY−sizeY. It draws a ColorClass rectangle inset by ScoreSpace and the class
			// picture ScoreSpace inside its top-left corner. From the second instance on, the
			// suffix picture goes to the right; SearchClassPict and IsScoreImage check these same
			// offsets.
			int px1, py1, px2, py2;
			CoreRect temp = new CoreRect();

			// 枠
			px1 = posX + ScoreSpace;
			py1 = posY - sizeY;
			px2 = px1 + sizeX - ScoreSpace * 2;
			py2 = py1 + sizeY - ScoreSpace;
			temp.Set(px1, py1, px2, py2);
			BitmapScoore.Set(ColorClass, 0, temp);
			BitmapScoore.Set(ColorClass, 1, temp);
			BitmapScoore.Set(ColorClass, 2, temp);

			// タイトル
			px1 = posX + ScoreSpace*2;
			py1 = posY - ScoreSpace*2 - BitmapPictClass[codeProc].SizeY;
			px2 = px1 + BitmapPictClass[codeProc].SizeX;
			py2 = py1 + BitmapPictClass[codeProc].SizeY;
			temp.Set(px1, py1, px2, py2);
			BitmapScoore.CopyMove(BitmapPictClass[codeProc], 3, 0, temp);

			// 連番
			instance--;
			// instance is 1-based: instance 1 gets no suffix, and instance 2 uses
			// BitmapPictSuffix[1], which DecodeClass turns back into SuffixClass 2.
			if (instance > 0)
			{
				px1 = px2 + ScoreSpace;
				px2 = px1 + BitmapPictSuffix[instance].SizeX;
				py2 = py1 + BitmapPictSuffix[instance].SizeY;
				temp.Set(px1, py1, px2, py2);
				BitmapScoore.CopyMove(BitmapPictSuffix[instance], 3, 0, temp);
			}
		}

		//***********************
		// オーバーレイ用プロパティの追加
		//***********************
		public void EncodeAddProperty(bool isCalcSize, int codeProp, CoreBitmapLayer layerProp, int posX, int posY, out int sizeX, out int sizeY)
		{
			// Returns the footprint of a property block: picture width plus value width plus
			// 7*ScoreSpace, by the taller of the two plus 3*ScoreSpace. Unless isCalcSize, it also
			// draws a ColorProperty frame, the property picture ScoreSpace inside its top-left
			// corner and the value layer ScoreSpace to the right. Example: a 100x20 picture with a
			// 128x32 bar gives 263x47; on an exception the size is 0.
			try
			{
				codeProp--;
				sizeX = BitmapPictProperty[codeProp].SizeX + layerProp.SizeX + ScoreSpace * 7;
				sizeY = System.Math.Max(BitmapPictProperty[codeProp].SizeY, layerProp.SizeY) + ScoreSpace*3;

				if (!isCalcSize)
				{
					int px1, py1, px2, py2;
					int widthAll, heightAll;
					CoreRect temp = new CoreRect();

					// 枠
					widthAll = BitmapPictProperty[codeProp].SizeX + layerProp.SizeX + ScoreSpace*3;
					heightAll = System.Math.Max(BitmapPictProperty[codeProp].SizeY, layerProp.SizeY) + ScoreSpace*2;
					px1 = posX + ScoreSpace*2;
					py1 = posY - heightAll - ScoreSpace;
					px2 = px1 + widthAll;
					py2 = py1 + heightAll;
					temp.Set(px1, py1, px2, py2);
					BitmapScoore.Set(ColorProperty, 0, temp);
					BitmapScoore.Set(ColorProperty, 1, temp);
					BitmapScoore.Set(ColorProperty, 2, temp);

					// プロパティ
					widthAll = BitmapPictProperty[codeProp].SizeX;
					heightAll = BitmapPictProperty[codeProp].SizeY;
					px1 = posX + ScoreSpace*3;
					py1 = posY - heightAll - ScoreSpace*2;
					px2 = px1 + widthAll;
					py2 = py1 + heightAll;
					temp.Set(px1, py1, px2, py2);

					BitmapScoore.CopyMove(BitmapPictProperty[codeProp], 3, 0, temp);

					// 操作値
					widthAll = layerProp.SizeX;
					heightAll = layerProp.SizeY;
					px1 = px2 + ScoreSpace;
					py1 = posY - heightAll - ScoreSpace*2;
					px2 = px1 + widthAll;
					py2 = py1 + heightAll;
					temp.Set(px1, py1, px2, py2);
					BitmapScoore.CopyMove(layerProp, 4, 0, temp);
				}
			}
			catch (Exception ex)
			{
				sizeX = sizeY = 0;
				Console.WriteLine(string.Format("exception EncodeAddProperty:{0}", ex.Message));
			}
		}
		/// <summary>
		/// Encodes the header and procedures into ScoreWriter's block layer in the order
		/// LoadProcedureWithBinaryBlock reads them. It writes the header length (width 2) and
		/// header bytes, then the procedure count for a full save only. Each procedure follows with
		/// its code, counts, ints of the normal request and, per table, four curve parameters
		/// offset by +ValueResolution and PROC_MAX table bytes. The stream is written twice; the
		/// flag passed to SetBlock and SetBlockFinish is true only on the first pass.
		/// </summary>
		public void SaveProcedureWithBinaryBlock(int indexProc = -1)
		{
			try
			{
				ScoreWriter.SetupBlock(NumBinaryBlock, SizeBinaryBlock, SeedBinaryBlock, 3, 0, 0, 0);

				int ps, pe;
				if (indexProc >= 0)
				{
					ps = pe = indexProc;
				}
				else
				{
					ps = 0;
					pe = NumberOfProcedure-1;
				}

				for (int icHead = 0; icHead < 2; icHead ++)
				{
					bool isFirst = true;

					CoreArgument arg = new CoreArgument();
					arg.SetStart();
					SetHeader(arg);
					CoreFileData files = new CoreFileData();
					arg.SaveCore(files);

					ScoreWriter.SetBlock(files.Data.Length, 2, icHead==0, isFirst);
					isFirst = false;
					for (int i = 0; i < files.Data.Length; i ++)
					{
						ScoreWriter.SetBlock(files.Data[i], 1, icHead == 0, isFirst);
					}

					if (indexProc < 0)
					{
						ScoreWriter.SetBlock(NumberOfProcedure, 2, icHead == 0, isFirst);
						isFirst = false;
					}

					for (int pi = ps; pi <= pe; pi++)
					{
						ScoreWriter.SetBlock(Procedure[pi].ProcedureCode, 1, icHead == 0, isFirst);
						ScoreWriter.SetBlock(Procedure[pi].NumberOfInt, 2, icHead == 0, false);
						isFirst = false;
						ScoreWriter.SetBlock(Procedure[pi].NumberOfTable, 2, icHead == 0, false);

						//**********
						// Int型プロパティ
						//**********
						const int req = REQUEST_NORMAL;

						for (int pa = 0; pa < Procedure[pi].NumberOfInt; pa++)
						{
							ScoreWriter.SetBlock( Procedure[pi].ParamInt[pa, req], 2, icHead == 0, false);
						}

						//**********
						// Table型プロパティ
						//**********
						for (int pa = 0; pa < Procedure[pi].NumberOfTable; pa++)
						{
							for (int curveParam = 0; curveParam < 4; curveParam++)
							{
								int v = Procedure[pi].ParamTable[pa, req, curveParam] + ValueResolution;
								ScoreWriter.SetBlock(v, 1, icHead == 0, false);
							}

							for (int i = 0; i < PROC_MAX; i++)
							{
								ScoreWriter.SetBlock( Procedure[pi].TableExpand[pa, req, i], 1, icHead == 0, false);
							}
						}
					}
					ScoreWriter.SetBlockFinish(icHead == 0);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine( string.Format("exception CoreScore::SetBlock:{0}", ex.Message) );
			}
		}

		//*******
		// スコア
		//*******
		public bool IsScoreImage()
		{
			// Quick test run before decoding. It scans from the top row down for a ColorClass
			// pixel at the top-left corner of a class frame (no class colour to its left or
			// above). It returns true as soon as any class picture matches ScoreSpace inside that
			// corner; an empty image or an exception returns false.
			try
			{
				if (BitmapScoore.SizeX <= 0 || BitmapScoore.SizeY <= 0)
				{
					return false;
				}

				unsafe
				{
					fixed(byte * pBits = &BitmapScoore.Bitmap[0])
					{
						byte *bt;
						int x, y;

						//*******************
						// クラス枠の左上角を探し、ScoreSpace内側にクラス画像があればスコア
						//*******************
						for (y=BitmapScoore.SizeY-1; y>=0; y--)
						{
							bt = pBits + BitmapScoore.GetIndex(0, y, 0);
							for (x=0; x<BitmapScoore.SizeX; x++)
							{
								if (IsColorClass(bt))
								{
									bool isLeft = (x == 0 || !IsColorClass(bt - BitmapScoore.SizeP));
									bool isTop = (y == BitmapScoore.SizeY-1 || !IsColorClass(bt + BitmapScoore.SizeL));

									if (isLeft && isTop)
									{
										for (int i=0; i<NumberOfClass; i++)
										{
											CoreBitmapLayer pict = BitmapPictClass[i];
											// The frame's top edge is row y, so the picture hangs
											// down from y+1−ScoreSpace, the same offset
											// SearchClassPict uses.
											if (pict != null && IsMatchPict(pict, x + ScoreSpace, y+1 - ScoreSpace - pict.SizeY))
											{
												return true;
											}
										}
									}
								}
								bt += BitmapScoore.SizeP;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine( string.Format("exception IsScoreImage:{0}", ex.Message) );
			}
			return false;
		}

		/// <summary>
		/// True only for the exact ColorClass gray in all three channels.
		/// </summary>
		private unsafe bool IsColorClass(byte *bt)
		{
			return *(bt+LayerB) == ColorClass && *(bt+LayerG) == ColorClass && *(bt+LayerR) == ColorClass;
		}

		//*******************
		// 接点画像がスコアの(px1, py1)から一致するか
		//*******************
		private bool IsMatchPict(CoreBitmapLayer pict, int px1, int py1)
		{
			// Compares B, G and R exactly against BitmapScoore at (px1, py1), ignoring alpha. A
			// picture that does not fit inside the score never matches.
			if (px1 < 0 || py1 < 0 || px1 + pict.SizeX > BitmapScoore.SizeX || py1 + pict.SizeY > BitmapScoore.SizeY)
			{
				return false;
			}

			unsafe
			{
				fixed(byte * pBits = &BitmapScoore.Bitmap[0], pPict = &pict.Bitmap[0])
				{
					byte *bt, bp;
					for (int y=0; y<pict.SizeY; y++)
					{
						bt = pBits + BitmapScoore.GetIndex(px1, py1 + y, 0);
						bp = pPict + pict.GetIndex(0, y, 0);
						for (int x=0; x<pict.SizeX; x++)
						{
							if (*(bt+LayerB) != *(bp+LayerB) || *(bt+LayerG) != *(bp+LayerG) || *(bt+LayerR) != *(bp+LayerR))
							{
								return false;
							}
							bt += BitmapScoore.SizeP;
							bp += pict.SizeP;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Reads a score image back into the procedures. Each pixel first gets a region code (its
		/// gray level, with white moved to 254 so 255 can mean not gray) and a cleared flag. The
		/// image is then scanned from the top; each unvisited coded region is flood-filled and
		/// decoded as a class, whose properties are applied through OverrideValue Set calls.
		/// Returns false for a non-score image, for a header-only decode without a header class, or
		/// on an exception.
		/// </summary>
		public bool DecodeScore(bool isDecodeHeadOnly)
		{
			try
			{
				bool foundHead = false;
				ScoreID = "";
				ScoreStatus = SCORE_STATUS.Error;

				if (!IsScoreImage())
				{
					Console.WriteLine("Invalid score image.");
					return false;
				}

				IsDecodeHeadOnly = isDecodeHeadOnly;
				IsSkeletonModified = false;

				ResetFlagProcedureCode();

				for (int i=0; i<PROC_NUM; i++)
				{
					DetectedInstance[i] = -1;
				}

				unsafe
				{
					fixed(byte * pBits = &BitmapScoore.Bitmap[0])
					{
						byte *bt;
						int x, y;
						int vr, vg, vb;

						//*******************
						// （クラス）境界を統一
						//*******************
						for (y=0; y<BitmapScoore.SizeY; y++)
						{
							bt = pBits + BitmapScoore.GetIndex(0, y, 0);
							for (x=0; x<BitmapScoore.SizeX; x++)
							{
								vb = *bt;
								vg = *(bt+1);
								vr = *(bt+2);

								if (vr == vg && vg == vb)
								{
									// Mapping 255 to 254 keeps white a valid region code, distinct
									// from the non-gray marker 255 (-1 as a byte), which fails the
									// range test below.
									if (vr == ColorSpace)
									{
										vr = ColorSpace-1;
									}
									*(bt+LayerCode) = (byte)(vr);
								}
								else
								{
									*(sbyte *)(bt+LayerCode) = -1;
								}
								*(bt+LayerFlag) = 0;

								bt += BitmapScoore.SizeP;
							}
						}

						//*******************
						// クラス検知
						//*******************
						for (y=BitmapScoore.SizeY-1; y>=0; y--)
						{
							for (x=0; x<BitmapScoore.SizeX; x++)
							{
								bt = pBits + BitmapScoore.GetIndex(x, y, 0);
								if (*(bt+LayerFlag) == 0)
								{
									vr = *(bt + LayerCode);
									// Black (0) and non-gray pixels never seed a region.
									if (vr > 0 && vr < ColorSpace)
									{
										RegionClassFill(x, y, vr);
										// IndexClass is the class of the last successfully decoded
										// region. A header-only decode stops at the first
										// non-header class found after the header.
										if (IsDecodeHeadOnly)
										{
											if (IndexClass==0)
											{
												foundHead = true;
											}
											else if (foundHead)
											{
												return true;
											}
										}
									}
								}
							}
						}
						if (IsDecodeHeadOnly && !foundHead)
						{
							return false;
						}

						//********************
						// オーバーライド修正
						//********************
						if (!IsSkeletonModified)
						{
							// When the list was re-read from the binary block, trimming is
							// skipped; otherwise surplus wipe and trace procedures are removed
							// before parameters are corrected.
							if (DetectedInstance[PROC_BRUSH_WIPE]>=0 || DetectedInstance[PROC_BRUSH_TRACE]>=0)
							{
								TrimProcedureWithScore();
							}
						}
						OverrideCorrect(false);

						CorrectBrushScalePower();

						//******
						// 識別子
						//******
						ScoreID = Header.ID;
						// ScoreID, set just above, keeps the ID as decoded. This call recomputes
						// Header.ID from the decoded values and checks the signature against the
						// new ID.
						MakeScoreHash(false);
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				Console.WriteLine( string.Format("exception DecodeScore:{0}", ex.Message) );
				return false;
			}
		}

		/// <summary>
		/// Flood-fills the region of the seed's code, marking pixels with FlagClass and tracking
		/// the bounding box. It then decodes the class inside that box and finally writes code 128
		/// into every class-flagged pixel of it. Detection counters are zeroed first, so matches
		/// never carry over from one region to the next.
		/// </summary>
		private void RegionClassFill(int x, int y, int code)
		{
			try
			{
				int i, xs1, xs2;
				CoreRect bound = new CoreRect();

				for (i=0; i<DetectedPictBase.Length; i++) DetectedPictBase[i]=0;
				for (i=0; i<DetectedPictClass.Length; i++) DetectedPictClass[i]=0;
				for (i=0; i<DetectedPictSuffix.Length; i++) DetectedPictSuffix[i]=0;
				for (i=0; i<DetectedPictAtr.Length; i++) DetectedPictAtr[i]=0;
				for (i=0; i<DetectedPictProperty.Length; i++) DetectedPictProperty[i]=0;

				bound.InitBound();

				NumberOfClassSeed = 1;
				ClassSeed[0].x = x;
				ClassSeed[0].y = y;

				unsafe
				{
					fixed(byte * pBits = &BitmapScoore.Bitmap[0])
					{
						byte *bt, bt1;
						while (NumberOfClassSeed > 0)
						{
							NumberOfClassSeed--;
							int xx = ClassSeed[NumberOfClassSeed].x;
							int yy = ClassSeed[NumberOfClassSeed].y;

							bt = pBits + BitmapScoore.GetIndex(xx, yy, 0);

							if (*(bt+LayerFlag) == 0)
							{
								//**********
								// 連結成分判定
								//**********
								bt1 = bt - BitmapScoore.SizeP;
								for (x=xx-1; x>=0; x--)
								{
									// Stops at a different code or an already flagged pixel, so x
									// ends one past the span.
									if (*(bt1+LayerCode) != (byte)code || *(bt1+LayerFlag) != 0) break;
									bt1 -= BitmapScoore.SizeP;
								}
								xs1 = x+1;

								bt1 = bt + BitmapScoore.SizeP;
								for (x=xx+1; x<BitmapScoore.SizeX; x++)
								{
									if (*(bt1+LayerCode) != (byte)code || *(bt1+LayerFlag) != 0) break;
									bt1 += BitmapScoore.SizeP;
								}
								xs2 = x-1;

								//***********
								// 連結成分の水準を設定
								//***********
								bt1 = pBits + BitmapScoore.GetIndex(xs1, yy, 0);
								for (x=xs1; x<=xs2; x++)
								{
									*(bt1+LayerFlag) = (byte)(*(bt1+LayerFlag) | FlagClass);
									bt1 += BitmapScoore.SizeP;
								}
								bound.SetBound(xs1, yy);
								bound.SetBound(xs2, yy);

								//*****
								// 更新
								//*****
								if (yy > 0)
								{
									RegionClassFillSearch(xs1, xs2, yy-1, code);
								}
								if (yy < BitmapScoore.SizeY-1)
								{
									RegionClassFillSearch(xs1, xs2, yy+1, code);
								}
							}
						}
						bound.FixBound();
						DecodeClass(bound);

						FinishClassRegion(bound);
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine( string.Format("exception RegionClassFill:{0}", ex.Message) );
			}
		}

		/// <summary>
		/// Pushes one seed per run of matching, unflagged pixels on row y within x1..x2; the stack
		/// grows by 1000 when full.
		/// </summary>
		private void RegionClassFillSearch(int x1, int x2, int y, int code)
		{
			try
			{
				int x;
				bool isSeed = false;
				unsafe
				{
					fixed(byte * pBits = &BitmapScoore.Bitmap[0])
					{
						//********
						// 検査するライン
						//********
						byte *bt = pBits + BitmapScoore.GetIndex(x1, y, 0);
						for (x=x1; x<=x2; x++)
						{
							if (!isSeed)
							{
								if (*(bt+LayerCode) == (byte)code && *(bt+LayerFlag) == 0)
								{
									isSeed = true;

									ClassSeed[NumberOfClassSeed].x = x;
									ClassSeed[NumberOfClassSeed].y = y;
									NumberOfClassSeed++;
									if (NumberOfClassSeed >= ClassSeed.Length)
									{
										Array.Resize(ref ClassSeed, NumberOfClassSeed + 1000);
									}
								}
							}
							else
							{
								if (*(bt+LayerCode) != (byte)code || *(bt+LayerFlag) != 0)
								{
									isSeed = false;
								}
							}
							bt += BitmapScoore.SizeP;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine( string.Format("exception RegionClassFillSearch:{0}", ex.Message) );
			}
		}

		/// <summary>
		/// Sets LayerCode to 128 on class-flagged pixels inside bound, including property pixels,
		/// which also carry FlagClass.
		/// </summary>
		private void FinishClassRegion(CoreRect bound)
		{
			try
			{
				int x, y;

				unsafe
				{
					fixed(byte * pBits = &BitmapScoore.Bitmap[0])
					{
						for (y=bound.y1; y < bound.y2; y++)
						{
							byte *bt = pBits + BitmapScoore.GetIndex(bound.x1, y, 0);

							for (x=bound.x1; x < bound.x2; x++)
							{
								if ((*(bt+LayerFlag) & FlagClass) != 0)
								{
									*(bt+LayerCode) = 128;
								}
								bt += BitmapScoore.SizeP;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine( string.Format("exception FinishClassRegion:{0}", ex.Message) );
			}
		}

		/// <summary>
		/// Accepts a region larger than class picture 0 with a class picture in its corner, then
		/// takes the first detected class and suffix (1 when no suffix matched). It finds the
		/// SuffixClass-th procedure whose code equals the class. An absent wipe or trace instance
		/// is added to the list; other absent classes are ignored. Properties are then decoded, and
		/// DetectedInstance counts the instance if any were found; in header-only mode only class 0
		/// decodes properties.
		/// </summary>
		private bool DecodeClass(CoreRect bound)
		{
			try
			{
				if (bound.Width() > BitmapPictClass[0].SizeX && bound.Height() > BitmapPictClass[0].SizeY)
				{
					// クラス画像検索
					if (SearchClassPict(bound) > 0)
					{
						// クラス識別
						IndexClass = -1;
						for (int i=0; i<NumberOfClass; i++)
						{
							if (DetectedPictClass[i] > 0)
							{
								IndexClass = i;
								break;
							}
						}
						if (IndexClass < 0)
						{
							// エラー
							Console.WriteLine("Score Error: no class pict");
							return false;
						}

						SuffixClass = 1;
						for (int i=0; i<NumberOfSuffix; i++)
						{
							if (DetectedPictSuffix[i] > 0)
							{
								SuffixClass = i+1;
								break;
							}
						}
						IndexProcedure = -1;

						//***********************
						// パーツの連番を特定し、スコアの描画対象プロシージャを特定する
						//***********************
						if (IsDecodeHeadOnly)
						{
							if (IndexClass == 0)
							{
								SearchPropertyRegion(bound);
								return true;
							}
						}
						else
						{
							if (DetectedInstance[IndexClass] < 0)
							{
								// The first sighting of a class lifts its count from -1 (not seen)
								// to 0.
								DetectedInstance[IndexClass] = 0;
							}
							int suffix = 0;
							int np;
							for (np = 0; np < NumberOfProcedure; np++)
							{
								if (System.Math.Abs(Procedure[np].ProcedureCode) == IndexClass)
								{
									suffix++;
									// Example: SuffixClass 2 picks the second procedure of that
									// code in list order.
									if (suffix == SuffixClass)
									{
										IndexProcedure = np;
										break;
									}
								}
							}

							if (IndexProcedure < 0 && IndexClass != 0)
							{
								if (IndexClass == PROC_BRUSH_WIPE || IndexClass == PROC_BRUSH_TRACE)
								{
									Console.WriteLine(string.Format("現Proc[]には存在しないパートのスコアを追加します)：ProcCode:{0} SuffixClass:{1}", IndexClass, SuffixClass));
									AddProcedure(IndexClass);
									IndexProcedure = PointOfProcedure;
								}
								else
								{
									Console.WriteLine(string.Format("現Proc[]には存在しないパートのスコア(無視します)：ProcCode:{0} SuffixClass:{1}", IndexClass, SuffixClass));
									return false;
								}
							}

							bool found = SearchPropertyRegion(bound);
							if (found && DetectedInstance[IndexClass] >= 0)
							{
								DetectedInstance[IndexClass]++;
							}
						}
						return true;
					}
				}
				return false;
			}
			catch (Exception ex)
			{
				Console.WriteLine( string.Format("exception DecodeClass:{0}", ex.Message) );
				return false;
			}
		}

		//*******************
		// クラス枠(bound)の角からScoreSpace内側のクラス画像と、その右の連番画像
		//*******************
		private int SearchClassPict(CoreRect bound)
		{
			// Returns 0 when no class picture sits ScoreSpace inside the region's top-left corner
			// and 1 for a class picture alone. It returns 2 when a suffix picture also sits
			// ScoreSpace to its right with the same lower edge; only the first match of each kind
			// is counted.
			int found = 0;

			try
			{
				int px1 = bound.x1 + ScoreSpace;
				int py2 = bound.y2 - ScoreSpace;
				CoreBitmapLayer pict;

				for (int i=0; i<NumberOfClass; i++)
				{
					pict = BitmapPictClass[i];
					if (pict != null && IsMatchPict(pict, px1, py2 - pict.SizeY))
					{
						DetectedPictClass[i]++;
						found++;

						// 連番はタイトルの右、下端を揃える
						int sx1 = px1 + pict.SizeX + ScoreSpace;
						int sy1 = py2 - pict.SizeY;
						for (int k=0; k<NumberOfSuffix; k++)
						{
							CoreBitmapLayer pictSuffix = BitmapPictSuffix[k];
							if (pictSuffix != null && IsMatchPict(pictSuffix, sx1, sy1))
							{
								DetectedPictSuffix[k]++;
								found++;
								break;
							}
						}
						break;
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine( string.Format("exception SearchClassPict:{0}", ex.Message) );
			}
			return found;
		}

		/// <summary>
		/// Walks each row of the class box from the top, treating a gap of unflagged pixels between
		/// class-flagged ones as a hole in the class area. When the hole closes, the region
		/// starting at its first pixel is filled and decoded as a property. Filled pixels become
		/// flagged, so later rows do not start that region again. Returns true when any hole
		/// closed, even if none was decoded.
		/// </summary>
		private bool SearchPropertyRegion(CoreRect bound)
		{
			try
			{
				int x, y, xs, code;
				bool isPre;
				bool found = false;

				unsafe
				{
					fixed(byte * pBits = &BitmapScoore.Bitmap[0])
					{
						for (y = bound.y2-1; y >= bound.y1; y--)
						{
							byte *bt = pBits + BitmapScoore.GetIndex(bound.x1, y, 0);
							isPre = (*(bt+LayerFlag) & FlagClass) != 0;
							xs = -1;
							code = 0;

							for (x=bound.x1; x < bound.x2; x++)
							{
								if (isPre)
								{
									if ((*(bt+LayerFlag) & FlagClass) == 0)
									{
										isPre = false;
										xs = x;
										code = *(bt+LayerCode);
									}
								}
								else
								{
									if ((*(bt+LayerFlag) & FlagClass) != 0)
									{
										isPre = true;
										found = true;

										// プロパティ値を検索
										if (xs >= 0)
										{
											RegionPropertyFill(xs, y, code);
											xs = -1;
										}
									}
								}
								bt += BitmapScoore.SizeP;
							}
						}
					}
				}
				return found;
			}
			catch (Exception ex)
			{
				Console.WriteLine( string.Format("exception SearchPropertyRegion:{0}", ex.Message) );
			}
			return false;
		}

		/// <summary>
		/// Same scanline fill as RegionClassFill, but it marks FlagClass|FlagProperty and then
		/// decodes the filled box as a property. It uses the shared PropertySeed stack.
		/// </summary>
		private void RegionPropertyFill(int x, int y, int code)
		{
			try
			{
				int xx, yy, xs1, xs2;
				CoreRect bound = new CoreRect();
				bound.InitBound();

				NumberOfPropertySeed = 1;
				PropertySeed[0].x = x;
				PropertySeed[0].y = y;

				unsafe
				{
					fixed(byte * pBits = &BitmapScoore.Bitmap[0])
					{
						byte *bt, bt1;
						while (NumberOfPropertySeed > 0)
						{
							NumberOfPropertySeed--;

							xx = PropertySeed[NumberOfPropertySeed].x;
							yy = PropertySeed[NumberOfPropertySeed].y;
							bt = pBits + BitmapScoore.GetIndex(xx, yy, 0);

							if (*(bt+LayerFlag) == 0)
							{
								//**********
								// 連結成分判定
								//**********
								bt1 = bt - BitmapScoore.SizeP;
								for (x=xx-1; x>=0; x--)
								{
									if (*(bt1+LayerCode) != (byte)code || *(bt1+LayerFlag) != 0) break;
									bt1 -= BitmapScoore.SizeP;
								}
								xs1 = x+1;

								bt1 = bt + BitmapScoore.SizeP;
								for (x=xx+1; x<BitmapScoore.SizeX; x++)
								{
									if (*(bt1+LayerCode) != (byte)code || *(bt1+LayerFlag) != 0) break;
									bt1 += BitmapScoore.SizeP;
								}
								xs2 = x-1;

								//***********
								// 連結成分の水準を設定
								//***********
								bt1 = pBits + BitmapScoore.GetIndex(xs1, yy, 0);
								for (x=xs1; x<=xs2; x++)
								{
									*(bt1+LayerFlag) = (byte)(*(bt1+LayerFlag) | FlagClass | FlagProperty);
									bt1 += BitmapScoore.SizeP;
								}

								bound.SetBound(xs1, yy);
								bound.SetBound(xs2, yy);

								//*****
								// 更新
								//*****
								if (yy > 0)
								{
									RegionPropertyFillSearch(xs1, xs2, yy-1, code);
								}
								if (yy < BitmapScoore.SizeY-1)
								{
									RegionPropertyFillSearch(xs1, xs2, yy+1, code);
								}
							}
						}
						bound.FixBound();
						DecodeProperty(bound);
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine( string.Format("exception RegionPropertyFill:{0}", ex.Message) );
			}
		}

		/// <summary>
		/// Pushes one seed per matching run, as RegionClassFillSearch does.
		/// </summary>
		private void RegionPropertyFillSearch(int x1, int x2, int y, int code)
		{
			try
			{
				int x;
				bool isSeed = false;

				unsafe
				{
					fixed(byte * pBits = &BitmapScoore.Bitmap[0])
					{
						//********
						// 検査するライン
						//********
						byte *bt = pBits + BitmapScoore.GetIndex(x1, y, 0);

						for (x=x1; x<=x2; x++)
						{
							if (!isSeed)
							{
								if (*(bt+LayerCode) == (byte)code && *(bt+LayerFlag) == 0)
								{
									isSeed = true;

									PropertySeed[NumberOfPropertySeed].x = x;
									PropertySeed[NumberOfPropertySeed].y = y;
									NumberOfPropertySeed++;
									if (NumberOfPropertySeed >= PropertySeed.Length)
									{
										Array.Resize(ref PropertySeed, NumberOfPropertySeed + 1000);
									}
								}
							}
							else
							{
								if (*(bt+LayerCode) != (byte)code || *(bt+LayerFlag) != 0)
								{
									isSeed = false;
								}
							}
							bt += BitmapScoore.SizeP;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine( string.Format("exception RegionPropertyFillSearch:{0}", ex.Message) );
			}
		}

		/// <summary>
		/// For a box larger than property picture 0, identifies the property from the picture in
		/// its corner (picture index plus one is the code). It reads the value according to the
		/// property's type and applies it with an OverrideValue Set on the class's procedure. The
		/// colour-map sample (CodeProp_Cmp) goes to the first PROC_COLOR procedure instead.
		/// </summary>
		private void DecodeProperty(CoreRect bound)
		{
			try
			{
				if (bound.Width() > BitmapPictProperty[0].SizeX && bound.Height() > BitmapPictProperty[0].SizeY)
				{
					CoreRect boundObj = new CoreRect();
					int val = 123;

					int codeProp = SearchPropertyPict(bound);
					if (codeProp >= 0)
					{
						codeProp++;

						int proc = IndexProcedure;
						if (codeProp == CodeProp_Cmp)
						{
							for (int np=0; np<NumberOfProcedure; np++)
							{
								if (System.Math.Abs(Procedure[np].ProcedureCode) == PROC_COLOR)
								{
									proc = np;
									break;
								}
							}
						}

						VpScoreInterface data = ScoreData;

						//**************
						// 検知データ設定
						//**************
						data.Op = OrFunc.Set;
						if (proc < 0)
						{
							data.CodeProc = -1;
						}
						else
						{
							data.CodeProc = System.Math.Abs(Procedure[proc].ProcedureCode);
						}
						data.CodeProp = codeProp;
						data.IndexBaseProc = proc;
						data.IndexBaseProp = OverridePropertyIndex[codeProp];
						data.Layer = null;
						data.Bound = null;

						switch(OverridePropertyType[codeProp])
						{
							case OrType.Volume:
							{
								int div = OverridePropertyDivide[codeProp];
								if (System.Math.Abs(div) > ValueResolution)
								{
									// Volume readings are limited to ±ValueResolution because
									// OverrideVolumeCore rescales larger divides from that range.
									// Example: divide -256 becomes -100, so a half-filled bar
									// reads as 50 or -50 depending on the sign marker.
									div = ValueResolution * CoreMath.Sign(div);
								}
								if (SearchPropertyVolume(bound, div, ref val))
								{
									data.Volume = val;
									OverrideValue(data);
								}
								break;
							}
							case OrType.Table:
							{
								if (SearchPropertyTable(bound, data))
								{
									OverrideValue(data);
								}
								break;
							}
							case OrType.Bitmap:
							{
								if (SearchPropertyRect(bound, boundObj))
								{
									data.Layer = BitmapScoore;
									data.Bound = boundObj;
									// OverrideValue must run first, because it fills
									// ScoreData.PropertyBitmapFilename, under which the matched
									// area is then saved.
									OverrideValue(data);
									CoreBitmapLayerDT.SaveLayer(ScoreData.PropertyBitmapFilename, data.Layer, data.Bound, LayerCode);
								}
								break;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine( string.Format("exception DecodeProperty:{0}", ex.Message) );
			}
		}

		//*******************
		// プロパティ枠(bound)の角からScoreSpace内側のプロパティ画像の番号(なければ-1)
		//*******************
		private int SearchPropertyPict(CoreRect bound)
		{
			// Returns the index of the first property picture found ScoreSpace inside the box's
			// top-left corner, or -1 when none matches.
			try
			{
				int px1 = bound.x1 + ScoreSpace;
				int py2 = bound.y2 - ScoreSpace;

				for (int i=0; i<NumberOfProperty; i++)
				{
					CoreBitmapLayer pict = BitmapPictProperty[i];
					if (pict != null && IsMatchPict(pict, px1, py2 - pict.SizeY))
					{
						DetectedPictProperty[i]++;
						return i;
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine( string.Format("exception SearchPropertyPict:{0}", ex.Message) );
			}
			return -1;
		}

		/// <summary>
		/// Finds the value rectangle inside a property frame. Among unflagged pixels it counts, per
		/// column and per row, how many touch a frame pixel (flag exactly FlagClass|FlagProperty)
		/// on the left, right, below and above. For each edge it takes the column or row with the
		/// highest count. The result must be at least 8x8, with more than half its perimeter
		/// touching the frame (cnt &gt; width+height); a 128x32 rectangle needs over 160 of its 320
		/// edge pixels.
		/// </summary>
		private bool SearchPropertyRect(CoreRect bound, CoreRect boundObj)
		{
			byte flagBorder = FlagClass | FlagProperty;
			int x, y;
			int maxX1, maxX2, maxY1, maxY2, ix, iy;
			int cx1, cx2, cy1, cy2;
			int[] borderX1, borderX2, borderY1, borderY2;

			try
			{
				borderX1 = new int[bound.Width()];
				borderX2 = new int[bound.Width()];
				borderY1 = new int[bound.Height()];
				borderY2 = new int[bound.Height()];

				boundObj.InitBound();

				cx2 = cx1 = cy2 = cy1 = 0;

				ix = iy = 0;
				maxX1 = maxX2 = maxY1 = maxY2 = 0;
				for (x=0; x<bound.Width(); x++)
				{
					borderX1[x] = borderX2[x] = 0;
				}

				for (y=0; y<bound.Height(); y++)
				{
					borderY1[y] = borderY2[y] = 0;
				}

				unsafe
				{
					fixed(byte * pBits = &BitmapScoore.Bitmap[0])
					{
						for (y=bound.y1; y < bound.y2; y++)
						{
							iy = y - bound.y1;
							byte *bt = pBits + BitmapScoore.GetIndex(bound.x1, y, 0);

							for (x=bound.x1; x < bound.x2; x++)
							{
								ix = x - bound.x1;

								if (*(bt+LayerFlag) == 0)
								{
									// Neighbouring flag bytes sit SizeP bytes away horizontally
									// and SizeL bytes away vertically.
									if (*(bt+LayerFlag-BitmapScoore.SizeP) == flagBorder)
									{
										borderX1[ix]++;
										if (borderX1[ix] > maxX1)
										{
											maxX1 = borderX1[ix];
											cx1 = x;
										}
									}
									if (*(bt+LayerFlag+BitmapScoore.SizeP) == flagBorder)
									{
										borderX2[ix]++;
										if (borderX2[ix] > maxX2)
										{
											maxX2 = borderX2[ix];
											cx2 = x;
										}
									}
									if (*(bt+LayerFlag-BitmapScoore.SizeL) == flagBorder)
									{
										borderY1[iy]++;
										if (borderY1[iy] > maxY1)
										{
											maxY1 = borderY1[iy];
											cy1 = y;
										}
									}
									if (*(bt+LayerFlag+BitmapScoore.SizeL) == flagBorder)
									{
										borderY2[iy]++;
										if (borderY2[iy] > maxY2)
										{
											maxY2 = borderY2[iy];
											cy2 = y;
										}
									}
								}
								bt += BitmapScoore.SizeP;
							}
						}
						// The edges found are inclusive pixel positions, so one is added to the
						// right and top.
						boundObj.Set(cx1, cy1, cx2+1, cy2+1);

						if (boundObj.Width() >= 8 && boundObj.Height() >= 8)
						{
							int cnt = 0;
							byte *bt = pBits + BitmapScoore.GetIndex(boundObj.x1, boundObj.y1, 0);
							for (x=boundObj.x1; x < boundObj.x2; x++)
							{
								if (*(bt+LayerFlag) == 0 && *(bt+LayerFlag-BitmapScoore.SizeL) == flagBorder)
								{
									cnt++;
								}
								bt += BitmapScoore.SizeP;
							}

							bt = pBits + BitmapScoore.GetIndex(boundObj.x1, boundObj.y2-1, 0);
							for (x=boundObj.x1; x < boundObj.x2; x++)
							{
								if (*(bt+LayerFlag) == 0 && *(bt+LayerFlag+BitmapScoore.SizeL) == flagBorder)
								{
									cnt++;
								}
								bt += BitmapScoore.SizeP;
							}

							bt = pBits + BitmapScoore.GetIndex(boundObj.x1, boundObj.y1, 0);
							for (y=boundObj.y1; y < boundObj.y2; y++)
							{
								if (*(bt+LayerFlag) == 0 && *(bt+LayerFlag-BitmapScoore.SizeP) == flagBorder)
								{
									cnt++;
								}
								bt += BitmapScoore.SizeL;
							}

							bt = pBits + BitmapScoore.GetIndex(boundObj.x2-1, boundObj.y1, 0);
							for (y=boundObj.y1; y < boundObj.y2; y++)
							{
								if (*(bt+LayerFlag) == 0 && *(bt+LayerFlag+BitmapScoore.SizeP) == flagBorder)
								{
									cnt++;
								}
								bt += BitmapScoore.SizeL;
							}

							if (cnt > 2*(boundObj.Width()+boundObj.Height())/2)
							{
								return true;
							}
						}
						Console.WriteLine("value rect NG");
					}
				}
				return false;
			}
			catch (Exception ex)
			{
				Console.WriteLine( string.Format("exception SearchPropertyRect:{0}", ex.Message) );
			}
			return false;
		}

		/// <summary>
		/// Reads a bar: the value is the share of non-white pixels in the rectangle times |divide|.
		/// For signed properties it is negated when the pixel at the centre of the right edge is
		/// black. Example: a 128x32 bar with its first 64 columns coloured and divide 100 gives
		/// 100*2048/4096 = 50.
		/// </summary>
		private bool SearchPropertyVolume(CoreRect bound, int divide, ref int val)
		{
			try
			{
				int x, y;
				int sign;
				int total;
				CoreRect boundObj = new CoreRect();

				if (SearchPropertyRect(bound, boundObj))
				{
					sign = 1;
					total = 0;

					int size = boundObj.Width() * boundObj.Height();
					if (size > 0)
					{
						unsafe
						{
							fixed(byte * pBits = &BitmapScoore.Bitmap[0])
							{
								byte *bt;

								if (divide < 0 )
								{
									bt = pBits + BitmapScoore.GetIndex(boundObj.x2-1, boundObj.CenterY(), LayerB);
									if (*(bt+LayerR) == 0 && *(bt+LayerG) == 0 && *(bt+LayerB) == 0)
									{
										sign = -1;
									}
								}

								for (y=boundObj.y1; y < boundObj.y2; y++)
								{
									bt = pBits + BitmapScoore.GetIndex(boundObj.x1, y, 0);

									for (x=boundObj.x1; x < boundObj.x2; x++)
									{
										if (*(bt+LayerR) + *(bt+LayerG) + *(bt+LayerB) < 765)
										{
											total++;
										}
										bt += BitmapScoore.SizeP;
									}
								}
							}
						}
						val = sign*System.Math.Abs(divide)*total/size;
						return true;
					}
				}
				return false;
			}
			catch (Exception ex)
			{
				Console.WriteLine( string.Format("exception SearchPropertyVolume:{0}", ex.Message) );
				return false;
			}
		}

		/// <summary>
		/// Rejects rectangles smaller than 4x4, then decodes the graph into data.Table.
		/// </summary>
		private bool SearchPropertyTable(CoreRect bound, VpScoreInterface data)
		{
			try
			{
				int width;
				int height;
				CoreRect boundObj = new CoreRect();

				if (SearchPropertyRect(bound, boundObj))
				{
					width = boundObj.Width();
					height = boundObj.Height();

					if (width >= 4 && height >= 4)
					{
						DecodePropertyTable(data, BitmapScoore, boundObj);
						return true;
					}
				}
				return false;
			}
			catch (Exception ex)
			{
				Console.WriteLine( string.Format("exception SearchPropertyTable:{0}", ex.Message) );
				return false;
			}
		}

		/// <summary>
		/// Inverts EncodeTable: for each column it measures the run of non-white pixels from y1 and
		/// maps column and height to table index and value, both scaled by PROC_MAX and capped at
		/// 255. Indexes that no column maps to take the previous value, or the first column's value
		/// before any. Eight right-to-left passes then average them between neighbours. Without a
		/// layer or bound it falls back to data.Layer and data.Bound, then to the whole layer, and
		/// returns when there is no layer at all.
		/// </summary>
		public void DecodePropertyTable(VpScoreInterface data, CoreBitmapLayer layer = null, CoreRect bound = null)
		{
			try
			{
				int x, y;
				int ix, iy;
				int width, height;

				int[] decodedY = new int[PROC_MAX];

				if (layer == null)
				{
					if (data.Layer != null)
					{
						layer = data.Layer;
					}
					else
					{
						return;
					}
				}

				if (bound==null)
				{
					if (data.Bound != null)
					{
						bound = data.Bound;
					}
					else
					{
						bound = new CoreRect(0, 0, layer.SizeX, layer.SizeY);
					}
				}

				width = bound.Width();
				height = bound.Height();

				if (width <=0 ||height <= 0) return;

				for (x=0; x<PROC_MAX; x++)
				{
					decodedY[x] = -1;
				}
				int lastY = -1;

				unsafe
				{
					fixed(byte* pBits = &layer.Bitmap[0])
					{
						byte *bt;

						// 解読!
						for (x=bound.x1; x< bound.x2; x++)
						{
							for (y=bound.y1; y< bound.y2; y++)
							{
								bt = pBits + layer.GetIndex(x, y, 0);
								// A column with no white pixel leaves y at y2, which reads as the
								// maximum.
								if ((*(bt+LayerB) + *(bt+LayerG) + *(bt+LayerR)) >= ColorSpace*3) break;
							}

							ix = CoreMath.Min(PROC_MAX*(x-bound.x1) / width, 255);
							iy = CoreMath.Min(PROC_MAX*(y-bound.y1) / height, 255);
							decodedY[ix] = iy;

							if (lastY < 0)
							{
								lastY = iy;
							}
						}

						// 未検出点は直前の値で埋める
						for (x=0; x<PROC_MAX; x++)
						{
							if (decodedY[x] >= 0)
							{
								data.Table.Tbl[x] = (byte)decodedY[x];
								lastY = decodedY[x];
							}
							else
							{
								data.Table.Tbl[x] = (byte)lastY;
							}
						}

						// 介在する無点を線形補間
						for (int j = 0; j < 8; j++)
						{
							// Each pass replaces an undetected entry with the mean of its
							// neighbours; entries 0 and 255 are never changed here.
							for (x=254; x>0; x--)
							{
								if (decodedY[x] < 0)
								{
									data.Table.Tbl[x] = (byte)((data.Table.Tbl[x-1] + data.Table.Tbl[x+1]) /2 );
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine( string.Format("exception DecodePropertyTable:{0}", ex.Message) );
			}
		}

		//*********
		// エンコード
		//*********
		public void EncodeScore(bool isFull, bool isIncludeBinary, bool[] mask = null)
		{
			// Renders the score in three passes over the flow entries: count each class's
			// properties by type, lay out the class boxes and size BitmapScoore, then draw. isFull
			// shows every property; otherwise only modified ones are shown. A mask, when given,
			// hides classes and reduces the header (class 0) to its frame, and isIncludeBinary
			// also rebuilds the binary block and saves it as Binary_OR.png.
			int[,] numProp = new int[NumberOfFlow, 3];
			CoreRect[] rectClass = new CoreRect[NumberOfFlow];
			CoreBitmapLayer layerProp = new CoreBitmapLayer(10);

			// バイナリブロック
			if (isIncludeBinary)
			{
				SaveProcedureWithBinaryBlock(-1);
				CoreBitmapLayerDT.SaveLayer(GetSlotFilename("Binary_OR.png"), ScoreWriter.Layer, null);
			}

			// アトリビュートと、要素情報の取得
			EncodeScoreGetItems(isFull, numProp, layerProp, mask);
				
			// レイアウトの計算
			EncodeScoreLayoutItems(isFull, numProp, rectClass, layerProp, mask);

			// 描画点
			EncodeScoreDrawItems(isFull, numProp, rectClass, layerProp, mask);
		}

		//************
		// アトリビュートと、要素情報の取得
		//************
		private void EncodeScoreGetItems(bool isFull, int[,] numProp, CoreBitmapLayer layerProp, bool[] mask = null)
		{
			// Counts, per flow entry and type (0 bitmap, 1 volume, 2 table), how many properties
			// GetScoreProperty would show. The layout and draw passes use these counts to spot the
			// last property of a type. With a mask, hidden classes and the header are not counted.
			int x, y, w, h;
			bool isCalcSize = true;

			for (int i = 0; i < NumberOfFlow; i++)
			{
				int code = OverrideClassPict[i];

				//******
				// マスクによる抑制
				//******
				if (mask != null)
				{
					if (!mask[code] || code == 0)
					{
						continue;
					}
				}

				//******
				// 位置
				//******
				x = y = w = h = 0;

				//******
				// 属性
				//******
				for (int sc = 0; sc < 3; sc++)
				{
					OrType type;
					switch(sc)
					{
						case 0:
						{
							type = OrType.Bitmap;
							break;
						}
						case 1:
						{
							type = OrType.Volume;
							break;
						}
						case 2:
						{
							type = OrType.Table;
							break;
						}
						default:
						{
							type = OrType.Invaild;
							break;
						}
					}

					//**************
					// パートの配置を特定
					//**************
					for (int j = 0; j < OverridePropertyPict[code].Length; j++)
					{
						int px, py;
						// x and y stay 0 here, since only sizes are needed.
						if (GetScoreProperty(isCalcSize, i, j, isFull, type, layerProp, x, y, out px, out py))
						{
							numProp[i, sc]++;
							w = System.Math.Max(w, px);
							h = System.Math.Max(h, py);
						}
					}
				}
			}
		}

		//************
		// レイアウトの計算
		//************
		private void EncodeScoreLayoutItems(bool isFull, int[,] numProp, CoreRect[] rectClass, CoreBitmapLayer layerProp, bool[] mask = null)
		{
			// Computes each visible class box top-down, advancing the row by each shown property's
			// height. A volume or table can instead have the next one placed beside it, when its
			// right edge stays within ScoreSizeX and it is not the last of its type. A class box
			// adds the class picture height plus 3*ScoreSpace. The width is ScoreSizeX or the
			// widest property, and BitmapScoore is then allocated and filled white and opaque.
			int x, y, w, h;
			bool isCalcSize = true;

			int xo = x = y = w = h = 0;
			w = ScoreSizeX;

			for (int i = 0; i < NumberOfFlow; i++)
			{
				int code = OverrideClassPict[i];
				bool isPlay = false;
				rectClass[i] = new CoreRect(0, 0, 0, 0);

				if (mask != null)
				{
					if (!mask[code])
					{
						continue;
					}
					if (code == 0)
					{
						isPlay = true;
					}
				}

				if (!isPlay)
				{
					for (int sc = 0; sc < 3; sc++)
					{
						OrType type;
						switch(sc)
						{
							case 0:
							{
								type = OrType.Bitmap;
								break;
							}
							case 1:
							{
								type = OrType.Volume;
								break;
							}
							case 2:
							{
								type = OrType.Table;
								break;
							}
							default:
							{
								type = OrType.Invaild;
								break;
							}
						}

						int cnt = 0;
						int besideCount = 0;

						//**************
						// パートの配置を特定
						//**************
						for (int j = 0; j < OverridePropertyPict[code].Length; j++)
						{
							int px, py;
							if (GetScoreProperty(isCalcSize, i, j, isFull, type, layerProp, x, y, out px, out py))
							{
								isPlay = true;
								cnt++;

								w = System.Math.Max(w, px);

								if (type == OrType.Volume || type == OrType.Table)
								{
									// Example with two volumes 180 wide: the first fits (180 ≤
									// 400), so the second starts at x = 165 on the same row. A
									// third goes to a new row because besideCount is already 1.
									if ((x-xo+px) <= ScoreSizeX && cnt < numProp[i, sc] && besideCount < 1)
									{
										x += px-ScoreSpace*3;
										besideCount++;
										continue;
									}
								}
								y += py;
								x = xo;
								besideCount = 0;
							}
						}
					}
				}
				// Classes with nothing to show keep the empty rectangle, and the draw pass skips
				// them.
				if (isPlay)
				{
					y += BitmapPictClass[code].SizeY + ScoreSpace*3;
					rectClass[i].Set(xo, h, xo+w, y);
					h = y;
				}
			}

			x = w;
			y = System.Math.Max(y, h);
			y += ScoreSpace;

			// Width is ScoreSizeX or more; height is the stacked boxes plus ScoreSpace.
			BitmapScoore.Setup(x, y, LayerCode, false);
			BitmapScoore.Set(255, 0);
			BitmapScoore.Set(255, 1);
			BitmapScoore.Set(255, 2);
			BitmapScoore.Set(255, 3);
		}

		//**********
		// 描画点へ
		//**********
		private void EncodeScoreDrawItems(bool isFull, int[,] numProp, CoreRect[] rectClass, CoreBitmapLayer layerProp, bool[] mask = null)
		{
			// Repeats the layout walk with drawing on. Layout y values count from the top, so they
			// are flipped with SizeY-1-y. Each class gets its frame, picture and 1-based instance
			// number per class code, and its properties are then drawn downward.
			bool isCalcSize = false;
			int x, y;
			int[] suffix = new int[NumberOfClass];

			//*************
			// スコアの描画
			//*************
			for (int i = 0; i < NumberOfFlow; i++)
			{
				int code = OverrideClassPict[i];
				bool isPlay = false;

				if (rectClass[i].Width() > 0 && rectClass[i].Height() > 0)
				{
					// Instance numbers count per class code in flow order, which matches the
					// SuffixClass lookup on decode.
					suffix[code]++;
					x = rectClass[i].x1;
					y = BitmapScoore.SizeY-1 - rectClass[i].y1;
					EncodeAddClass(code, rectClass[i].Width(), rectClass[i].Height(), suffix[code], x, y);
					y -= BitmapPictClass[code].SizeY + ScoreSpace*2;

					bool isHead = false;
					if (mask != null)
					{
						if (!mask[code])
						{
							continue;
						}
						if (code == 0)
						{
							isPlay = true;
							isHead = true;
						}
					}

					if (!isHead)
					{
						for (int sc = 0; sc < 3; sc++)
						{
							OrType type;
							switch(sc)
							{
								case 0:
								{
									type = OrType.Bitmap;
									break;
								}
								case 1:
								{
									type = OrType.Volume;
									break;
								}
								case 2:
								{
									type = OrType.Table;
									break;
								}
								default:
								{
									type = OrType.Invaild;
									break;
								}
							}

							int cnt = 0;
							int besideCount = 0;

							//**************
							// パートの配置を特定
							//**************
							for (int j = 0; j < OverridePropertyPict[code].Length; j++)
							{
								int px, py;
								if (GetScoreProperty(isCalcSize, i, j, isFull, type, layerProp, x, y, out px, out py))
								{
									isPlay = true;
									cnt++;

									if (type == OrType.Volume || type == OrType.Table)
									{
										if ((x-rectClass[i].x1+px) <= ScoreSizeX && cnt < numProp[i, sc] && besideCount < 1)
										{
											x += px-ScoreSpace*3;
											besideCount++;
											continue;
										}
									}
									y -= py;
									x = rectClass[i].x1;
									besideCount = 0;
								}
							}
						}
					}
					if (isPlay)
					{
						y -= ScoreSpace;
					}
				}
			}
		}

		/// <summary>
		/// Shows property nProp of flow entry nProc's class when it is modified or isFull and its
		/// type is the one requested. It returns its footprint through EncodeAddProperty (sizing,
		/// or drawing at posX, posY), or false with size 0. A first OverrideValue Get decides
		/// IsModified. For volumes and tables a second Get, now with a fresh value layer, draws the
		/// bar or graph; bitmaps are loaded from the working file that OverrideValue named.
		/// </summary>
		private bool GetScoreProperty(bool isCalcSize, int nProc, int nProp, bool isFull, OrType type, CoreBitmapLayer layerProp, int posX, int posY, out int sizeX, out int sizeY)
		{
			VpScoreInterface data = ScoreData;

			int codeClass = OverrideClassPict[nProc];
			int codeProp = OverridePropertyPict[codeClass][nProp];

			//******
			// Get値
			//******
			data.Op = OrFunc.Get;
			data.Layer = null;
			data.Bound = null;
			data.CodeProc = OverrideClassPict[nProc];
			data.CodeProp = OverridePropertyPict[data.CodeProc][nProp];
			data.IndexBaseProc = OverrideProcedureIndex[nProc];
			data.IndexBaseProp = OverridePropertyIndex[data.CodeProp];
			data.Layer = null;
			data.Bound = null;

			OverrideValue(data);

			if (data.IsModified || isFull)
			{
				if (OverridePropertyType[codeProp] == type)
				{
					switch(OverridePropertyType[codeProp])
					{
						case OrType.Bitmap:
						{
							string nameSrc = ScoreData.PropertyBitmapFilename;
							if (System.IO.File.Exists(nameSrc))
							{
								CoreBitmapLayerDT.Load(nameSrc, layerProp, null, LayerCode);
							}
							break;
						}
						case OrType.Volume:
						{
							layerProp.Setup(ScoreVolumeSizeX, ScoreVolumeSizeY, LayerCode, false);
							layerProp.Set(255, 3);
							data.Layer = layerProp;
							OverrideValue(data);
							break;
						}
						case OrType.Table:
						{
							layerProp.Setup(ScoreTableSizeX, ScoreTableSizeY, LayerCode, false);
							layerProp.Set(255, 3);
							data.Layer = layerProp;
							OverrideValue(data);
							break;
						}
					}
					EncodeAddProperty(isCalcSize, codeProp, layerProp, posX, posY, out sizeX, out sizeY);
					return true;
				}
			}
			sizeX = sizeY = 0;
			return false;
		}
	}
}
