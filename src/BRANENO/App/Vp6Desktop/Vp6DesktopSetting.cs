/*
 * Holds the desktop application's settings as public fields in a [Serializable] class whose
 * parameterless constructor fills in defaults. The per-slot arrays each have 32 entries and are
 * indexed in parallel by slot number. Default file paths are built from CoreFileDT locations.
 * TitleInfo separately groups the bitmaps, text and font data for a sign block and an info block.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using BRANENO.Lib.FileDT;

namespace BRANENO.App.Vp6Desktop
{
	[Serializable]
	public class Vp6DesktopSetting
	{
		public int VersionSetting;
		public int IsRegistered;
		public int TimesExe;
		public string UserName;
		public string KeyCode;
		public Version NewVersion;
		public string PathUpdater;

		public int NumberOfRack;
		public int IndexRack;

		public int[] RackIndexSlot;
		public int[] SlotIndexPainter;

		public SLOT_STATUS[] SlotStatus;
		public int[,] SlotRequest;
		public bool[] SlotSignature;

		public int[] ScoreRegisterd;
		public string[] ScoreTitle;
		public string[] ScoreDescription;
		public string[] ScoreAuthor;
		public string[] ScoreCopyright;
		public string[] ScoreUrl;
		public string[] ScoreBaseAgent;
		public string[] ScoreExtention;
		public string ScoreFolder;

		public string MotifFolder;
		public string PathMotif;

		public string PathPaint;
		public int PaintMotifSizeX;
		public int PaintMotifSizeY;
		public uint MotifSoftID;
		public int PaintLimitX;
		public int PaintLimitY;

		public int NumberOfFocusRect;
		public Rectangle[] FocusRect;
		public int[] FocusRotation;
		public bool[] IsDoneMessage;
		public bool IsViewMaterial;

		public Rectangle WindowMain;
		public bool IsWindowMainMaximized;
		public Rectangle WindowPainters;
		public bool IsWindowPaintersMaximized;
		public Rectangle WindowMaterial;
		public bool IsWindowMaterialMaximized;
		public Rectangle WindowPainting;

		public Vp6DesktopSetting()
		{
			// Stamps each new instance with the current Globals.VersionSetting value.
			VersionSetting = Globals.VersionSetting;
			IsRegistered = 0;

			RackIndexSlot = new int[32];
			SlotIndexPainter = new int[32];

			SlotStatus = new SLOT_STATUS[32];
			// The array has 32 slot rows and 8 columns per slot.
			SlotRequest = new int[32, 8];
			SlotSignature = new bool[32];

			ScoreRegisterd = new int[32];
			ScoreTitle = new string[32];
			ScoreDescription = new string[32];
			ScoreAuthor = new string[32];
			ScoreCopyright = new string[32];
			ScoreUrl = new string[32];
			ScoreBaseAgent = new string[32];

			// The rack count defaults to 16, while the slot arrays hold 32 entries.
			NumberOfRack = 16;
			// Every slot gets Regular status and a request row of 0 in column 0, 50 in columns 1
			// to 5, and 0 in columns 6 and 7. Each text field is set to an empty string, so none
			// of them is null after construction.
			for (int i = 0; i < 32; i++)
			{
				SlotStatus[i] = SLOT_STATUS.Regular;
				SlotRequest[i, 0] = 0;
				for (int j = 1; j <= 5; j++)
				{
					SlotRequest[i, j] = 50;
				}
				ScoreTitle[i] = "";
				ScoreDescription[i] = "";
				ScoreAuthor[i] = "";
				ScoreCopyright[i] = "";
				ScoreUrl[i] = "";
				ScoreBaseAgent[i] = "";
			}

			NumberOfFocusRect = 0;
			// These arrays are sized by Globals.NumberOfFocusRect, while the NumberOfFocusRect
			// field separately starts at 0.
			FocusRect = new Rectangle[Globals.NumberOfFocusRect];
			FocusRotation = new int[Globals.NumberOfFocusRect];

			string AppDataRoot;
			CoreFileDT.MakePath(out AppDataRoot, CoreFileDT.LocationType.AppDataRoot);
			String AppDataAssets;
			CoreFileDT.MakePath(out AppDataAssets, CoreFileDT.LocationType.Assets);

			// With an app-data root R, the default motif path becomes "R\SampleMotif.jpg".
			PathMotif = string.Format("{0}\\SampleMotif.jpg", AppDataRoot);

			IsViewMaterial = true;
			// All flags start false.
			IsDoneMessage = new bool[Globals.NumberOfDoneMessage];
		}
	}

	/// <summary>
	/// Has no constructor, so its bitmap and string fields stay null until assigned.
	/// </summary>
	public class TitleInfo
	{
		public Bitmap SignBitmap;
		public string SignText;
		public string SignFontName;
		public FontStyle SignFontStyle;
		public Color SignFontColor;
		public Bitmap SignBackBitmap;

		public Bitmap InfoBitmap;
		public string InfoText;
		public string InfoFontName;
		public FontStyle InfoFontStyle;
		public Color InfoFontColor;
		public Bitmap InfoBackBitmap;
	}
}
