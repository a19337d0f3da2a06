/*
 * Holds the desktop app's state and drives painting runs with the Vp engine. The settings object
 * keeps slots by slot index, and RackIndexSlot maps each visible rack position to a slot, so most
 * methods first turn a rack position into a slot index and then into a painter index. Startup
 * loads or initializes settings, InstallSlot prepares 32 slot folders, and SetupVpCache fills the
 * file cache with embedded resources followed by each racked slot's override files. ExeVp turns
 * the selected slot, focus rectangles and requests into a VpSettingSt, runs Vp.Entry on
 * LayerPaint, and then draws the signature and trial mark. Cancel and ExeVp share a lock and a
 * CancellationTokenSource so that a running paint can be stopped.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;
using System.Drawing;
using System.Windows.Forms;
using System.Threading.Tasks;
using BRANENO.Lib.Bitmap;
using BRANENO.Lib.BitmapDT;
using BRANENO.Lib.ControlDT;
using BRANENO.Lib.FileDT;
using BRANENO.Lib.Geometric;
using BRANENO.Lib.Table;
using BRANENO.Lib.Signature;
using BRANENO.Lib.MathEx;
using BRANENO.Lib.Noise;
using BRANENO.Vp.Base;
using BRANENO.Vp.Proc;
using BRANENO.Vp.Score;

namespace BRANENO.App.Vp6Desktop
{
	/// <summary>
	/// One instance owns the settings, bitmaps, layers, engine and cache, and every method works on
	/// this shared state.
	/// </summary>
	public class AppVp6Desktop
	{


		/* 各種メンバ変数
		 * --------------------------------------------------------------------------- */




		public string PathAppData;

		// シーケンスデータ (VpDesktopSetting)
		public Vp6DesktopSetting SettingApp;

		// バナーアイコン
		public Bitmap[] RackSign = new Bitmap[32];
		/// <summary>
		/// Info card images indexed by rack position, filled by LoadVpBanner alongside RackSign.
		/// </summary>
		public Bitmap[] RackCard = new Bitmap[32];
		// 試用版ロゴ
		public Bitmap BitmapOtameshi;

		/// <summary>
		/// Source image for a run; ExeVp sets LayerPaint up from this layer before painting.
		/// </summary>
		public CoreBitmapLayer LayerMotif = new CoreBitmapLayer(10);
		/// <summary>
		/// Receives the engine output, the signature and the trial mark on each ExeVp run.
		/// </summary>
		public CoreBitmapLayer LayerPaint = new CoreBitmapLayer(10); // Vpの画像生成処理ではない　iOSでは異なる（キャンバスのコピー）
		public string MotifName;

		// Vpエンジン  ・・・　Data.cpp から移動
		public VpBase Vp = new VpBase();

		// ファイルデータ・  ・・・　Data.cpp から移動
		public CoreFileDT File = new CoreFileDT();
		/// <summary>
		/// Replaced with a new source under lock at the start of each ExeVp run; Cancel triggers
		/// the current one.
		/// </summary>
		public CancellationTokenSource CancelToken;
		/// <summary>
		/// Reused across runs; ExeVp reassigns each field it uses before calling Vp.Entry.
		/// </summary>
		private VpSettingSt Setting = new VpSettingSt();

		// procマネージャー
		public VpProcScore Manager;
		private VpProcManager.VpProcSt ProcData = new VpProcManager.VpProcSt();

		// キャッシュ・・・　Data.cpp から移動
		private int NumberOfOverrideCacheStart;
		/// <summary>
		/// Cache count and size recorded right after the embedded resources are loaded, so
		/// SetupOverrideVpCache can roll the cache back to this point and reload the slot files.
		/// </summary>
		private int SizeOfOverrideCacheStart;

		// Vp_WorkDataから移動
		public int NumberOfFocusRect;
		/// <summary>
		/// Pixel versions of FocusRect, recomputed by ExeVp on every run.
		/// </summary>
		public CoreRect[] FocusRectWork = new CoreRect[Globals.NumberOfFocusRect];
		/// <summary>
		/// Focus areas in units of 1/10000 of the canvas, with y measured from the bottom edge;
		/// only the first NumberOfFocusRect entries are used.
		/// </summary>
		public CoreRect[] FocusRect;
		/// <summary>
		/// Passed to the engine unchanged, one entry per focus rectangle.
		/// </summary>
		public int[] FocusRotation = new int[Globals.NumberOfFocusRect];
		private CoreRect RectWork = new CoreRect();
		
		// Vp_MakeiOS.cppから移動
		CoreTable Table = new CoreTable();
		int[] ProcCode = new int[17];
		public TitleInfo TitleData = new TitleInfo();

		// Painting.cpp から移動
		public CoreSignatureDraw SignDraw = new CoreSignatureDraw();
		/// <summary>
		/// Draws the trial mark; it is configured only in SetupSignAndSeal.
		/// </summary>
		public CoreSignatureDraw OtameshiDraw = new CoreSignatureDraw();
		/// <summary>
		/// Set up in the constructor on a layer of its own.
		/// </summary>
		public CoreSignatureDraw InfoDraw = new CoreSignatureDraw();
		public CoreSignatureDraw SampleDraw = new CoreSignatureDraw();
		/// <summary>
		/// Re-entry guard: ExeVp returns at once while this is true and clears it when it finishes,
		/// including after an exception.
		/// </summary>
		public bool IsWorking;
		/// <summary>
		/// True only after a run that was not cancelled has finished drawing.
		/// </summary>
		public bool IsFinishPaint;
		/// <summary>
		/// Set by Cancel and reset under lock at the start of each ExeVp run.
		/// </summary>
		public bool IsCancel;
		/// <summary>
		/// When true, runs use the slot's override procedure, the given test view and fixed
		/// requests instead of the stored ones.
		/// </summary>
		public bool IsScoreEditing;


		// メインウインドウ位置
		public CoreRect WindowMain = new CoreRect();
		// 自由制作エリア
		public CoreRect WindowPainting = new CoreRect();

		public int StopProc;



		// コンストラクタ
		public AppVp6Desktop()
		{
			// フォルダ確認
			CoreFileDT.MakePath(out PathAppData, CoreFileDT.LocationType.AppDataRoot);

			// シーケンス
			SettingApp = new Vp6DesktopSetting();

			// Vpエンジジン
			Manager = new VpProcScore(File, PathAppData);

			// 自由制作エリア
			FocusRect = new CoreRect[Globals.NumberOfFocusRect];
			// The field initializers leave these arrays full of nulls, so they are rebuilt here
			// and every entry gets a rectangle object.
			FocusRectWork = new CoreRect[Globals.NumberOfFocusRect];
			for (int i = 0; i < Globals.NumberOfFocusRect; i++)
			{
				FocusRect[i] = new CoreRect();
				FocusRectWork[i] = new CoreRect();
			}

			// 署名関連
			CoreBitmapLayer infoLayer = new CoreBitmapLayer(10);
			// Each draw object gets its own layer created here, and that layer is reachable only
			// through the draw object.
			infoLayer.Setup(300, 150, 3, false);
			InfoDraw.SetupSign(infoLayer, 2000, 0, 100, 100, 0, 256);
			CoreBitmapLayer sampleLayer = new CoreBitmapLayer(10);
			sampleLayer.Setup(100, 100, 3, false);
			SampleDraw.SetupSign(sampleLayer, 2000, 0, 100, 100, 0, 256);

			// 範囲描画ソフトウインドウ座標
			WindowMain = new CoreRect();
			WindowPainting = new CoreRect();

		}

		/// <summary>
		/// 設定ファイルの保存
		/// </summary>
		public void SaveSetting(string path)
		{
			// Copies the live focus and window rectangles into SettingApp first, so the file holds
			// the current state; only the first NumberOfFocusRect focus entries are copied.
			System.Console.WriteLine($"SaveSetting:{path}");
			try
			{
				// AppVp6Desktopの自由制作枠データをシーケンスデータにコピー
				SettingApp.NumberOfFocusRect = NumberOfFocusRect;
				for (int i = 0; i < NumberOfFocusRect; i++)
				{
					CoreRectangle.SetRect(ref SettingApp.FocusRect[i], FocusRect[i]);
					SettingApp.FocusRotation[i] = FocusRotation[i];
				}

				// AppVp6Desktopのウインドウ枠データをシーケンスデータにコピー
				CoreRectangle.SetRect(ref SettingApp.WindowMain, WindowMain);
				CoreRectangle.SetRect(ref SettingApp.WindowPainting, WindowPainting);

				// Any exception is written to the console and swallowed, so the caller gets no
				// sign of failure.
				BinaryFormatter bf = new BinaryFormatter();
				FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write);
				bf.Serialize(fs, SettingApp);
				fs.Close();
			}
			catch (Exception ex)
			{
				System.Console.WriteLine($"SaveSetting exception:{ex.Message}");
			}
		}

		/// <summary>
		/// 設定ファイルの読み込み
		/// </summary>
		public void LoadSetting(string path)
		{
			System.Console.WriteLine($"LoadSetting:{path}");
			try
			{
				// When no file exists, the current SettingApp is kept and only its requests are
				// reset through InitRequest.
				if (System.IO.File.Exists(path))
				{
					BinaryFormatter bf = new BinaryFormatter();
					FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
					var setting = (Vp6DesktopSetting)bf.Deserialize(fs);
					fs.Close();

					if (setting != null)
					{
						// A file whose version differs is ignored in full, and the current
						// settings stay in place.
						if (setting.VersionSetting == Globals.VersionSetting)
						{
							SettingApp = setting;

							// 自由制作枠データ
							NumberOfFocusRect = SettingApp.NumberOfFocusRect;
							// The stored count is used as it stands, so it must not exceed the
							// length of the FocusRect and FocusRotation arrays.
							for (int i = 0; i < NumberOfFocusRect; i++)
							{
								CoreRectangle.SetRect(FocusRect[i], SettingApp.FocusRect[i]);
								FocusRotation[i] = SettingApp.FocusRotation[i];
							}

							// シーケンスデータからAppVp6Desktopのウインドウ枠データをコピー
							CoreRectangle.SetRect(WindowMain, SettingApp.WindowMain);
							CoreRectangle.SetRect(WindowPainting, SettingApp.WindowPainting);

						}
						else
						{
							System.Console.WriteLine("VersionSetting不一致");
						}
					}
				}
				else
				{
					InitRequest();
				}

				// Reached on every path without an exception, including a missing file, so
				// IndexRack always ends within 0 to 31.
				CoreMath.MinMaxLimit(ref SettingApp.IndexRack, 0, 31);
			}
			catch (Exception ex)
			{

				System.Console.WriteLine($"LoadSetting exception:{ex.Message}");
			}
		}




		/// <summary>
		/// リクエストの初期化
		/// </summary>
		public void InitRequest()
		{
			// Resets requests only for slots that are currently in the rack, resolving each rack
			// position to its slot and painter.
			int maxSlot = SettingApp.NumberOfRack;
			int indexSlot, indexPainter;

			for (int indexRack = 0; indexRack < maxSlot; indexRack++)
			{
				indexSlot = SettingApp.RackIndexSlot[indexRack];
				indexPainter = SettingApp.SlotIndexPainter[indexSlot];

				// Entries 1 to 5 are request values set to 50; entry 0 holds the material index
				// that ExeVp passes as IndexMaterial.
				for (int i = 1; i <= 5; i++)
				{
					SettingApp.SlotRequest[indexSlot, i] = 50;
				}
				int mtl;
				// Picks a default material per painter, using the same indices as GetMaterialName:
				// painter 1 gives 6 ("CanvasMedium"), and any painter outside 0 to 15 gives 0
				// ("PaperSmooth").
				switch (indexPainter)
				{
					case 0: mtl = 1; break;
					case 1: mtl = 6; break;
					case 2: mtl = 2; break;
					case 3: mtl = 0; break;
					case 4: mtl = 4; break;
					case 5: mtl = 8; break;
					case 6: mtl = 2; break;
					case 7: mtl = 0; break;
					case 8: mtl = 4; break;
					case 9: mtl = 3; break;
					case 10: mtl = 0; break;
					case 11: mtl = 8; break;
					case 12: mtl = 5; break;
					case 13: mtl = 9; break;
					case 14: mtl = 7; break;
					case 15: mtl = 5; break;
					default: mtl = 0; break;
				}
				SettingApp.SlotRequest[indexSlot, 0] = mtl;
				SettingApp.SlotSignature[indexSlot] = true;

			}
		}



		// 作品制作でセットアップ 
		public void LoadScoreImage(string assets)
		{

			// Loads one PNG per base painter, named after the painter; a missing file is skipped
			// without an error.
			for (int i = 0; i < VpProcScore.NumberOfBase; i++)
			{
				string relativeSource = $"Score\\{Vp.GetPainterName(i)}";
				string path;
				if (CoreFileDT.MakePath(out path, relativeSource, "png", CoreFileDT.LocationType.Assets))
				{
					Bitmap bitmap = new Bitmap(path);
					CoreBitmapLayer layer = new CoreBitmapLayer(2);
					layer.Setup(bitmap.Width, bitmap.Height, 3, false);
					// Channels 0 to 2 are set to 255 before the alpha-aware input; the other four
					// image groups instead use plain Input onto a fresh layer.
					layer.Set(255, 0, null);
					layer.Set(255, 1, null);
					layer.Set(255, 2, null);

					CoreBitmapLayerDT.InputWithAlpha(layer, bitmap, null, 0, 0, null, true);
					Manager.SetupPictBase(i, layer);

				}
			}

			for (int i = 0; i < VpProcScore.NumberOfClass; i++)
			{
				// Class images are numbered from 0 (c0), while the suffix, attribute and property
				// images start at 1, so array index 0 loads s1, a1 and p1.
				string relativeSource = $"Score\\c{i}";
				string path;
				if (CoreFileDT.MakePath(out path, relativeSource, "png", CoreFileDT.LocationType.Assets))
				{
					Bitmap bitmap = new Bitmap(path);
					CoreBitmapLayer layer = new CoreBitmapLayer(2);
					layer.Setup(bitmap.Width, bitmap.Height, 3, false);

					CoreBitmapLayerDT.Input(layer, bitmap, null, 0, 0, null, true);
					Manager.SetupPictClass(i, layer);

				}
			}

			for (int i = 0; i < VpProcScore.NumberOfSuffix; i++)
			{
				string relativeSource = $"Score\\s{i + 1}";
				string path;
				if (CoreFileDT.MakePath(out path, relativeSource, "png", CoreFileDT.LocationType.Assets))
				{
					Bitmap bitmap = new Bitmap(path);
					CoreBitmapLayer layer = new CoreBitmapLayer(2);
					layer.Setup(bitmap.Width, bitmap.Height, 3, false);

					CoreBitmapLayerDT.Input(layer, bitmap, null, 0, 0, null, true);
					Manager.SetupPictSuffix(i, layer);
				}
			}

			for (int i = 0; i < VpProcScore.NumberOfAtr; i++)
			{
				string relativeSource = $"Score\\a{i + 1}";
				string path;
				if (CoreFileDT.MakePath(out path, relativeSource, "png", CoreFileDT.LocationType.Assets))
				{
					Bitmap bitmap = new Bitmap(path);
					CoreBitmapLayer layer = new CoreBitmapLayer(2);
					layer.Setup(bitmap.Width, bitmap.Height, 3, false);

					CoreBitmapLayerDT.Input(layer, bitmap, null, 0, 0, null, true);
					Manager.SetupPictAtr(i, layer);
				}
			}

			for (int i = 0; i < VpProcScore.NumberOfProperty; i++)
			{
				string relativeSource = $"Score\\p{i + 1}";
				string path;
				if (CoreFileDT.MakePath(out path, relativeSource, "png", CoreFileDT.LocationType.Assets))
				{
					Bitmap bitmap = new Bitmap(path);
					CoreBitmapLayer layer = new CoreBitmapLayer(2);
					layer.Setup(bitmap.Width, bitmap.Height, 3, false);

					CoreBitmapLayerDT.Input(layer, bitmap, null, 0, 0, null, true);
					Manager.SetupPictProperty(i, layer);
				}
			}
		}


		//	
		// シーケンス操作
		//	
		// ---------------------------------------------------------------------------

		/// <summary>
		/// 個々のバナーで画調マテリアル画像の選択時の名前取得
		/// </summary>
		public string GetMaterialName(int index)
		{
			string name;
			// Covers indices 0 to 19; any other value falls back to "PaperSmooth", the same result
			// as 0.
			switch (index)
			{

				case 0: name = "PaperSmooth"; break;
				case 1: name = "PaperMedium"; break;
				case 2: name = "PaperRough"; break;
				case 3: name = "Washi"; break;
				case 4: name = "PaperPastel"; break;
				case 5: name = "CanvasFine"; break;
				case 6: name = "CanvasMedium"; break;
				case 7: name = "CanvasLoose"; break;
				case 8: name = "CanvasCrossed"; break;
				case 9: name = "CanvasHemp"; break;
				case 10: name = "StuccoSmooth"; break;
				case 11: name = "StuccoRough"; break;
				case 12: name = "SandFine"; break;
				case 13: name = "SandRough"; break;
				case 14: name = "Plaster"; break;
				case 15: name = "CorkNatural"; break;
				case 16: name = "CorkMarble"; break;
				case 17: name = "WoodSmooth"; break;
				case 18: name = "WoodRough"; break;
				case 19: name = "Stone"; break;
				default: name = "PaperSmooth"; break;
			}

			return name;

		}

		/// <summary>
		/// バナー画像ファイル名の取得
		/// </summary>
		public string GetVpBannerFilename(int indexPainter)
		{
			string relativeSource = $"Score\\{Vp.GetPainterName(indexPainter)}.png";
			string path;
			// The result of MakePath is ignored, so a path is returned even when the file does not
			// exist; LoadVpBanner checks for it before loading.
			CoreFileDT.MakePath(out path, relativeSource, CoreFileDT.LocationType.Assets);
			return path;
		}

		/// <summary>
		/// インフォ画像ファイル名の取得
		/// </summary>
		public string GetVpInfoFilename(int indexPainter)
		{
			string relativeSource = $"Score\\{Vp.GetPainterName(indexPainter)}_Info.png";
			string path;
			CoreFileDT.MakePath(out path, relativeSource, CoreFileDT.LocationType.Assets);
			return path;
		}
		// ---------------------------------------------------------------------------

		/// <summary>
		/// 個々のバナーのロード
		/// </summary>
		public void LoadVpBanner(int indexRack)
		{
			try
			{
				int indexSlot, indexPainter;
				string pathName;
				string pathInfo;
				indexSlot = SettingApp.RackIndexSlot[indexRack];
				indexPainter = SettingApp.SlotIndexPainter[indexSlot];
				// The manager's override data for the slot is initialized on every banner load,
				// before the image files are chosen.
				Manager.InitOverride(indexSlot, indexPainter, Vp.GetPainterName(indexPainter), Vp.GetPainterDescription(indexPainter));
				// Regular slots show the asset images named after the painter; score and other
				// slots show Title_OR.png and Info_OR.png from the slot through the manager.
				if (SettingApp.SlotStatus[indexSlot] == SLOT_STATUS.Regular)
				{
					pathName = GetVpBannerFilename(indexPainter);
					pathInfo = GetVpInfoFilename(indexPainter);
				}
				else
				{
					pathName = Manager.GetSlotFilename("Title_OR.png");
					pathInfo = Manager.GetSlotFilename("Info_OR.png");
				}

				// A missing file leaves the previous bitmap at this rack position in place.
				if (System.IO.File.Exists(pathName))
				{
					// Backslashes are changed to the platform separator, and the copy lets the
					// file-backed bitmap be disposed at once, so the image file is not kept open.
					Bitmap bm = new Bitmap(pathName.Replace('\\', Path.DirectorySeparatorChar));
					RackSign[indexRack] = new Bitmap(bm);
					bm.Dispose();
					bm = null;
				}
				if (System.IO.File.Exists(pathInfo))
				{
					Bitmap bm = new Bitmap(pathInfo.Replace('\\', Path.DirectorySeparatorChar));
					RackCard[indexRack] = new Bitmap(bm);
					bm.Dispose();
					bm = null;
				}

			}
			catch (Exception e)
			{
				// Unlike the other methods here, this one reports failures in a message box.
				MessageBox.Show($"LoadVpBanner exception:{e.Message}");
			}
		}


		/// <summary>
		/// 試作版のときは巡回パターンを画像上に重ねる
		/// </summary>
		public void PutOtameshiMark(Bitmap bitmap, int scale = 100)
		{
			// Does nothing when no trial logo is loaded; scale is passed through, with a default
			// of 100.
			if (BitmapOtameshi != null)
			{
				CoreThumbnail.OverwriteBitmap(bitmap, BitmapOtameshi, scale);
			}
		}


		/// <summary>
		/// キャッシュのアップデート
		/// </summary>
		public void SetupVpCache(string assets)
		{
			// Resources are read from the executing assembly under the name assets + "." + file
			// and cached under the plain file name.
			Assembly vpAssembly = Assembly.GetExecutingAssembly();

			// procテーブル
			for (int i = 0; i < Vp.NumberOfResourceFiles; i++)
			{
				var resoucefile = Vp.GetResourceFile(i);

				String relativeSource = assets + "." + resoucefile;
				File.LoadResource(vpAssembly, relativeSource);
				File.FileData.AddIntoCache(resoucefile);
			}

			// Taken after the embedded resources and before any slot files are added; this is the
			// rollback point for SetupOverrideVpCache.
			NumberOfOverrideCacheStart = File.FileData.NumberOfCache;
			SizeOfOverrideCacheStart = File.FileData.SizeOfCache;

			SetupOverrideVpCache();
		}

		/// <summary>
		/// 上書き可能VPキャッシュのアップデート
		/// </summary>
		public void SetupOverrideVpCache()
		{
			// Resetting the count and size drops the previously cached slot files, so repeated
			// calls replace them instead of appending again.
			File.FileData.NumberOfCache = NumberOfOverrideCacheStart;
			File.FileData.SizeOfCache = SizeOfOverrideCacheStart;

			SetupOverrideVpCacheCore("*.vps");
			SetupOverrideVpCacheCore("*.cmp");
			SetupOverrideVpCacheCore("*.brs");
			SetupOverrideVpCacheCore("*.mat");
		}

		/// <summary>
		/// 上書き可能VPキャッシュのアップデート
		/// </summary>
		private void SetupOverrideVpCacheCore(string ext)
		{
			// Only slots that are currently in the rack are read, from the folder
			// PathAppData\SlotN with N = slot index + 1; Directory.GetFiles throws if that folder
			// is missing.
			for (int i = 0; i < SettingApp.NumberOfRack; i++)
			{
				int indexSlot = SettingApp.RackIndexSlot[i];

				string absoluteSource = PathAppData + "\\" + "Slot" + (indexSlot + 1);
				var names = Directory.GetFiles(absoluteSource, ext);
				for (int j = 0; j < names.Length; j++)
				{
					File.Load(names[j]);
					// Stored under the file name alone, without its folder.
					File.FileData.AddIntoCache(Path.GetFileName(names[j]));
				}
			}
		}

		// ---------------------------------------------------------------------------

		/// <summary>
		/// スロットのインストール
		/// </summary>
		public void InstallSlot()
		{
			// Prepares all 32 slot folders: each one is created if missing, or emptied by
			// SlotDeleteFiles if it exists.
			for (int indexSlot = 0; indexSlot < 32; indexSlot++)
			{
				// スロット格納用フォルダ
				string path = $"{PathAppData}\\Slot{indexSlot + 1}";
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
				else
				{
					SlotDeleteFiles(indexSlot);
				}

				// Slots 0 to 15 become regular slots with painter i at rack position i; slots 16
				// to 31 are marked empty with painter -1.
				if (indexSlot < 16)
				{
					SettingApp.SlotStatus[indexSlot] = SLOT_STATUS.Regular;
					SettingApp.RackIndexSlot[indexSlot] = indexSlot;
					SettingApp.SlotIndexPainter[indexSlot] = indexSlot;
				}
				else
				{
					SettingApp.SlotStatus[indexSlot] = SLOT_STATUS.Empty;
					SettingApp.RackIndexSlot[indexSlot] = 0;
					SettingApp.SlotIndexPainter[indexSlot] = -1;
				}

				SettingApp.SlotSignature[indexSlot] = true;
			}

			SettingApp.NumberOfRack = 16;
			SettingApp.IndexRack = 0;

			// Called after NumberOfRack is set to 16, so requests are reset for exactly those 16
			// rack entries.
			InitRequest();
		}


		/// <summary>
		/// 指定スロットの名前
		/// </summary>
		public string GetSlotName(int indexRack)
		{
			string name;

			int indexSlot = SettingApp.RackIndexSlot[indexRack];
			// Score slots, and any slot while editing, use the folder-style name "SlotN" (slot 2
			// gives "Slot3"), to which ExeVp appends "_OR"; regular slots use the painter name,
			// with the index clamped to 0 to 15.
			if ((SettingApp.SlotStatus[indexSlot] != SLOT_STATUS.Regular) || IsScoreEditing)
			{
				name = $"Slot{indexSlot + 1}";   // overrideを見る
			}
			else
			{
				int indexPainter = SettingApp.SlotIndexPainter[indexSlot];
				CoreMath.MinMaxLimit(ref indexPainter, 0, 15);

				name = Vp.GetPainterName(indexPainter);
			}

			return name;
		}


		/// <summary>
		/// スロットの追加
		/// </summary>
		public bool SlotAdd(int indexRegularPainter = -1)
		{
			// The rack holds at most 32 entries.
			if (SettingApp.NumberOfRack < 32)
			{
				int indexSlot;
				// Picks the lowest-numbered empty slot, regardless of rack order.
				for (indexSlot = 0; indexSlot < 32; indexSlot++)
				{
					if (SettingApp.SlotStatus[indexSlot] == SLOT_STATUS.Empty)
					{
						break;
					}
				}
				if (indexSlot >= 32)
				{
					return false;
				}

				System.Console.WriteLine($"----------------find empty slot:{indexSlot + 1}");

				// The new entry is appended at the end of the rack and becomes the selected entry.
				SettingApp.NumberOfRack++;
				SettingApp.IndexRack = SettingApp.NumberOfRack - 1;
				SettingApp.RackIndexSlot[SettingApp.IndexRack] = indexSlot; ;

				// A painter index of 0 or more makes a regular slot; otherwise it becomes a score
				// slot with painter -1, and the manager is initialized with painter 0.
				if (indexRegularPainter >= 0)
				{
					SettingApp.SlotStatus[indexSlot] = SLOT_STATUS.Regular;
					SettingApp.SlotIndexPainter[indexSlot] = indexRegularPainter;
					Manager.InitOverride(indexSlot, indexRegularPainter, Vp.GetPainterName(indexRegularPainter), Vp.GetPainterDescription(indexRegularPainter));
				}
				else
				{
					SettingApp.SlotStatus[indexSlot] = SLOT_STATUS.Score;
					SettingApp.SlotIndexPainter[indexSlot] = -1;
					Manager.InitOverride(indexSlot, 0, "score", "description");
				}

				// Material 0 and requests of 50, as in InitRequest; unlike SlotSet, no override
				// files are written here.
				SettingApp.SlotRequest[indexSlot, 0] = 0;
				for (int i = 1; i <= 5; i++)
				{
					SettingApp.SlotRequest[indexSlot, i] = 50;
				}
				SettingApp.SlotSignature[indexSlot] = true;

				return true;
			}
			return false;
		}

		/// <summary>
		/// スロットのセット
		/// </summary>
		public void SlotSet(int indexRegularPainter = -1)
		{
			// Changes the slot at the selected rack position in place; the regular branch builds
			// and saves the override files, then reloads the override cache so later runs find
			// them.
			int indexSlot = SettingApp.RackIndexSlot[SettingApp.IndexRack];
			if (indexRegularPainter >= 0)
			{
				SettingApp.SlotStatus[indexSlot] = SLOT_STATUS.Regular;
				SettingApp.SlotIndexPainter[indexSlot] = indexRegularPainter;
				Manager.InitOverride(indexSlot, indexRegularPainter, Vp.GetPainterName(indexRegularPainter), Vp.GetPainterDescription(indexRegularPainter));
				Manager.CreateOverride();
				Manager.SaveOverride();
				SetupOverrideVpCache();
			}
			else
			{
				SettingApp.SlotStatus[indexSlot] = SLOT_STATUS.Score;
				SettingApp.SlotIndexPainter[indexSlot] = -1;
				Manager.InitOverride(indexSlot, 0, "score", "description");
			}

			SettingApp.SlotRequest[indexSlot, 0] = 0;
			for (int i = 1; i <= 5; i++)
			{
				SettingApp.SlotRequest[indexSlot, i] = 50;
			}
		}

		/// <summary>
		/// スロットの削除
		/// </summary>
		public bool SlotDelete()
		{
			// At least one rack entry always remains.
			if (SettingApp.NumberOfRack > 1)
			{
				int indexSlot = SettingApp.RackIndexSlot[SettingApp.IndexRack];
				SettingApp.SlotStatus[indexSlot] = SLOT_STATUS.Empty;

				// Slot00フォルダ中のファイルを削除
				SlotDeleteFiles(indexSlot);

				// Shifts the later entries left by one and reloads their banners. With rack
				// [5,2,7] and IndexRack 1, the rack becomes [5,7] and position 1 is reloaded.
				for (int i = SettingApp.IndexRack; i < SettingApp.NumberOfRack - 1; i++)
				{
					SettingApp.RackIndexSlot[i] = SettingApp.RackIndexSlot[i + 1];
					LoadVpBanner(i);
				}
				SettingApp.NumberOfRack--;
				// Keeps the selection in range, so deleting the last entry selects the new last
				// one.
				CoreMath.MinMaxLimit(ref SettingApp.IndexRack, 0, SettingApp.NumberOfRack - 1);
				return true;
			}
			return false;
		}

		private void SlotDeleteFiles(int indexSlot)
		{
			try
			{
				var slotFolder = $"{PathAppData}\\Slot{indexSlot + 1}";
				// The folder is emptied only when SlotN_Base.vps exists in it; a folder without
				// that file is left untouched.
				string testFile = $"{slotFolder}\\Slot{indexSlot + 1}_Base.vps";
				if (System.IO.File.Exists(testFile))
				{

					var names = Directory.GetFiles(slotFolder);
					foreach (string name in names)
					{
						System.IO.File.Delete(name);
					}
				}
			}
			catch (Exception e)
			{
				// Errors are logged, and the caller carries on as if the files had been deleted.
				System.Console.WriteLine($"SlotDeleteFiles exception:{e.Message}");
			}

		}

		/// <summary>
		/// スロットの順序の入れ替え
		/// </summary>
		public bool SlotOrder(bool isUp)
		{
			int indexTemp;
			// Swaps the selected entry with its neighbour, reloads both banners, and moves the
			// selection with the entry; it returns false at either end of the rack.
			if (isUp)
			{
				if (SettingApp.IndexRack > 0)
				{
					indexTemp = SettingApp.RackIndexSlot[SettingApp.IndexRack - 1];
					SettingApp.RackIndexSlot[SettingApp.IndexRack - 1] = SettingApp.RackIndexSlot[SettingApp.IndexRack];
					SettingApp.RackIndexSlot[SettingApp.IndexRack] = indexTemp;

					LoadVpBanner(SettingApp.IndexRack - 1);
					LoadVpBanner(SettingApp.IndexRack);

					SettingApp.IndexRack--;
					return true;
				}
			}
			else
			{
				if (SettingApp.IndexRack < SettingApp.NumberOfRack - 1)
				{
					indexTemp = SettingApp.RackIndexSlot[SettingApp.IndexRack + 1];
					SettingApp.RackIndexSlot[SettingApp.IndexRack + 1] = SettingApp.RackIndexSlot[SettingApp.IndexRack];
					SettingApp.RackIndexSlot[SettingApp.IndexRack] = indexTemp;

					LoadVpBanner(SettingApp.IndexRack + 1);
					LoadVpBanner(SettingApp.IndexRack);

					SettingApp.IndexRack++;
					return true;
				}
			}
			return false;
		}

		public bool SlotMove(int indexNew)
		{
			int indexOld = SettingApp.IndexRack;

			// Rotates the entries between the old and new positions. For example, rack [A,B,C,D]
			// with IndexRack 3 and SlotMove(1) becomes [A,D,B,C], positions 1 to 3 are reloaded,
			// and IndexRack becomes 1.
			if ((indexNew >= 0) && (indexNew < SettingApp.NumberOfRack) && (indexNew != indexOld))
			{

				int indexTemp;
				if (indexNew < indexOld)
				{
					indexTemp = SettingApp.RackIndexSlot[indexOld];
					for (int i = indexOld; i > indexNew; i--)
					{
						SettingApp.RackIndexSlot[i] = SettingApp.RackIndexSlot[i - 1];
					}
					SettingApp.RackIndexSlot[indexNew] = indexTemp;

					for (int i = indexNew; i <= indexOld; i++)
					{
						LoadVpBanner(i);
					}

				}
				else
				{
					indexTemp = SettingApp.RackIndexSlot[indexOld];
					for (int i = indexOld; i < indexNew; i++)
					{
						SettingApp.RackIndexSlot[i] = SettingApp.RackIndexSlot[i + 1];
					}
					SettingApp.RackIndexSlot[indexNew] = indexTemp;

					for (int i = indexOld; i <= indexNew; i++)
					{
						LoadVpBanner(i);
					}
				}
				SettingApp.IndexRack = indexNew;
				return true;
			}
			return false;
		}


		//	
		// Rand描画
		//	
		// ---------------------------------------------------------------------------
		/// <summary>
		/// 署名と割印の描画 Painting.cppから移動
		/// </summary>
		public void SetupSignAndSeal(int indexRack)
		{
			// 署名
			CoreBitmapLayer signLayer = new CoreBitmapLayer(10);
			// The signature comes from the rack's banner bitmap, and its scale, anchor, position,
			// rotation and weight come from Manager.Header, the header of the procedure the
			// manager currently holds.
			if (RackSign[indexRack] != null)
			{

				signLayer.Setup(RackSign[indexRack].Width, RackSign[indexRack].Height, 4, false);
				CoreBitmapLayerDT.Input(signLayer, RackSign[indexRack], null, 0, 0, null, true);

				VpProcManager.VpProcHeaderSt headerDst = Manager.Header;

				SignDraw.SetupSign(signLayer,
									headerDst.SignatureScale, headerDst.SignatureTypeAnchor, headerDst.SignaturePosX, headerDst.SignaturePosY,
									headerDst.SignatureRotation, headerDst.SignatureWight);
			}
			else
			{
				System.Console.WriteLine("RackSign[indexRack] == null");
			}

			// 割印
			if (BitmapOtameshi != null)
			{
				signLayer.Setup(BitmapOtameshi.Width, BitmapOtameshi.Height, 4, false);
				CoreBitmapLayerDT.Input(signLayer, BitmapOtameshi, null, 0, 0, null, true);

				RandomMD rand = new RandomMD();
				// The trial mark is placed at 3000 plus RandomInt(4000) on each axis, so its
				// position changes from run to run.
				int px = 3000 + rand.RandomInt(4000);
				int py = 3000 + rand.RandomInt(4000);

				OtameshiDraw.SetupSign(signLayer, 5000, 6, px, py, 0, 256);

				rand = null;


			}
		}

		/// <summary>
		/// 試作版かどうかのチェック Vp_Data.cppから移動
		/// </summary>
		public bool IsOtameshi(int indexSlot)
		{
			// The result depends only on IsRegistered: it is true when that value is 0.
			return SettingApp.IsRegistered == 0;
		}

		public void LoadProcedure(int indexPainter)
		{
			String str = Vp.GetPainterName(indexPainter);

			// Only files already placed in the cache by SetupVpCache or SetupOverrideVpCache can
			// be found here.
			File.FileData.LoadCache($"{str}.vps");
			Manager.LoadSourceCore(File.FileData);

		}

		/// <summary>
		/// 手描きShachを描く
		/// </summary>
		public Task ExeVpAsync(
			int indexRack, bool isMakeAbstract, VpBase.OR_TestView testView = VpBase.OR_TestView.Non,
			IProgress<int> progress = null, bool isDrawOtameshi = false, bool isDrawSignSeal = true)
		{
			// Runs ExeVp on the thread pool; progress goes through the given IProgress, and
			// ExeVp's IsWorking guard still applies.
			return Task.Run(() =>
			{
				ExeVp(indexRack, isMakeAbstract, testView, progress, isDrawOtameshi, isDrawSignSeal);
			});
		}

		/// <summary>
		/// 手描きShachを描く
		/// </summary>
		public void ExeVp(
			int indexRack, bool isMakeAbstract, VpBase.OR_TestView testView = VpBase.OR_TestView.Non,
			IProgress<int> progress = null, bool isDrawOtameshi = false, bool isDrawSignSeal = true)
		{
			// A second call made while a run is in progress returns without doing anything.
			if (IsWorking)
			{
				return;
			}
			IsWorking = true;

			IsFinishPaint = false;
			// Shares its lock with Cancel, so a new token and a cleared flag are seen together.
			lock (this)
			{
				IsCancel = false;
				CancelToken = new CancellationTokenSource();
			}

			try

			{

				CoreBitmapLayer layer;
				int[] request = new int[8];

				// 指定スロットのパラメータ
				int indexSlot = SettingApp.RackIndexSlot[indexRack];
				int indexPainter = SettingApp.SlotIndexPainter[indexSlot];

				// A score slot's painter of -1 is clamped to 0 here.
				CoreMath.MinMaxLimit(ref indexPainter, 0, 15);

				// Both branches set LayerPaint up from LayerMotif, so each run starts from the
				// motif image.
				if (IsScoreEditing)
				{
					layer = LayerPaint;
					layer.Setup(LayerMotif);
				}
				else
				{
					layer = LayerPaint;
					layer.Setup(LayerMotif);
				}

				// 本物のslot名
				String name = GetSlotName(indexRack);

				// いったん解除
				Vp.SetOverride(null);

				// 描画Vpを取得
				if ((SettingApp.SlotStatus[indexSlot] != SLOT_STATUS.Regular) || IsScoreEditing)
				{
					name += "_OR";
					Vp.SetOverride(name);
				}

				// While editing, the test view and fixed requests of 50 are used; otherwise the
				// named procedure is loaded from the cache and the slot's stored requests are
				// used. Entries 0, 6 and 7 stay 0 in both cases.
				if (IsScoreEditing)
				{
					Vp.OR_TestViewMode = testView;  // Score

					for (int i = 1; i <= 5; i++)
					{
						request[i] = 50;
					}
				}
				else
				{
					// 手描きShachを描く
					File.FileData.LoadCache($"{name}.vps");
					Manager.LoadSourceCore(File.FileData);

					Vp.OR_TestViewMode = VpBase.OR_TestView.Non;

					for (int i = 1; i <= 5; i++)
					{
						request[i] = SettingApp.SlotRequest[indexSlot, i];
					}
				}

				// focusRectをピクセルに変換する
				for (int i = 0; i < NumberOfFocusRect; i++)
				{
					// Converts to pixels with y flipped. On a 2000x1000 canvas, a rectangle
					// (2500,1000)-(7500,4000) becomes x 500 to 1500 and y 600 to 900, so y1 stays
					// above y2 in top-down pixel rows.
					FocusRectWork[i].x1 = layer.SizeX * FocusRect[i].x1 / 10000;
					FocusRectWork[i].y1 = layer.SizeY * (10000 - FocusRect[i].y2) / 10000;
					FocusRectWork[i].x2 = layer.SizeX * FocusRect[i].x2 / 10000;
					FocusRectWork[i].y2 = layer.SizeY * (10000 - FocusRect[i].y1) / 10000;

				}


				Setting.FileData = File.FileData;

				Setting.Canvas = layer;
				Setting.SizeCanvasX = layer.SizeX;
				Setting.SizeCanvasY = layer.SizeY;
				// Channel 2 is red, 1 is green and 0 is blue.
				Setting.IndexLayerR = 2;
				Setting.IndexLayerG = 1;
				Setting.IndexLayerB = 0;

				// Uses the longer canvas side, capped at 400: a 2000x1000 canvas gives 400, and a
				// 300x200 canvas gives 300.
				Setting.SizeAbstract = Math.Min(400, Math.Max(layer.SizeX, layer.SizeY));
				Setting.Triming = 0;
				Setting.IndexMaterial = SettingApp.SlotRequest[indexSlot, 0];
				Setting.Request = request;
				Setting.NumberOfFocusRect = NumberOfFocusRect;
				Setting.FocusRect = FocusRectWork;
				Setting.FocusRotation = FocusRotation;

				Setting.RequireMakeAbstract = isMakeAbstract;

				Setting.ProcOnDevelop = Manager;

				Setting.Progress = progress;
				// Lets the engine observe a Cancel call during Vp.Entry.
				Setting.CancelToken = CancelToken.Token;

				Vp.Entry(Setting);

				// After a cancelled run, no signature or trial mark is drawn and IsFinishPaint
				// stays false.
				if (IsCancel == false)
				{
					// 署名と割り印
					if (isDrawSignSeal && SettingApp.SlotSignature[indexSlot])
					{
						// Draws only when the caller asks for it and the slot's signature flag is
						// set.
						SetupSignAndSeal(indexRack);

						// ここで描く
						SignDraw.SetupCanvas(LayerPaint, null);
						SignDraw.Draw();
					}

					// OtameshiDraw is set up only inside SetupSignAndSeal, so here it draws with
					// whatever setup it last received.
					if (isDrawOtameshi && IsOtameshi(indexSlot))
					{
						OtameshiDraw.SetupCanvas(LayerPaint, null);
						OtameshiDraw.Draw();
					}

					// 終了
					IsFinishPaint = true;
				}
			}
			catch (Exception e)
			{

				// Exceptions are logged and swallowed; IsWorking is still cleared below, so later
				// runs are not blocked.
				System.Console.WriteLine($"exception ExeVp:{e.Message}");
			}

			IsWorking = false;
		}

		//  ---------------------------------------------------------------------------
		/// <summary>
		/// 手描きShachの生成を中止
		/// </summary>
		public void Cancel()
		{
			// Only the first call during a run cancels the token; before the first run,
			// CancelToken is null and nothing is cancelled.
			lock (this)
			{
				if (IsCancel == false)
				{
					IsCancel = true;
					if (CancelToken != null)
					{
						CancelToken.Cancel();
					}
				}
			}
		}

	}
}
