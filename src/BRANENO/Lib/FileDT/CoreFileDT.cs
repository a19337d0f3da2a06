/*
 * Builds paths into the working directory, its Assets folder, the user's Pictures folder or the
 * application data folder, and moves whole files through a CoreFileData buffer. Paths are
 * assembled with backslashes and then converted to the platform separator. The MakePath overloads
 * report whether the folder or file exists. Load, Save and LoadResource transfer a complete file
 * or embedded resource and set Fullpath. Static helpers copy Assets files into the application
 * data folder without its version part, and wait until a file can be opened without sharing.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

using BRANENO.Lib.String;
using BRANENO.Lib.MathEx;
using BRANENO.Lib.File;

namespace BRANENO.Lib.FileDT {
	public class CoreFileDT {
		/// <summary>
		/// 指定された場所のフォルダパスを返します。
		/// （戻り値はそのフォルダが存在するかどうか）
		/// </summary>
		public static bool MakePath(out string fullpath, LocationType location)
		{
			string root = "";
			switch (location)
			{
			case LocationType.Exe:
				// Exe means the current working directory, which need not be the executable's
				// folder.
				root = System.Environment.CurrentDirectory;
				break;
			case LocationType.Assets:
				root = string.Format("{0}\\Assets", System.Environment.CurrentDirectory);
				break;
			case LocationType.Picture:
				root = System.Environment.GetFolderPath (System.Environment.SpecialFolder.MyPictures);
				break;
			case LocationType.AppData:
				root = Application.UserAppDataPath;
				break;
			case LocationType.AppDataRoot:
				root = Application.UserAppDataPath;
				Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
				string versionDir = string.Format("{0}{1}", System.IO.Path.DirectorySeparatorChar, assembly.GetName().Version);
				int pos = root.IndexOf(versionDir, 0, System.StringComparison.OrdinalIgnoreCase);
				if (pos > 0) {
					root = root.Substring(0, pos);
				}
				break;
			}
			// Backslashes become the platform separator, so the same format strings serve every
			// system.
			fullpath = root.Replace('\\', System.IO.Path.DirectorySeparatorChar);
			return System.IO.Directory.Exists(fullpath);
		}

		/// <summary>
		/// 指定された場所にあるファイルのパスを返します。
		/// （戻り値はそのファイルが存在するかどうか）
		/// </summary>
		public static bool MakePath(out string fullpath, string name, LocationType location)
		{
			// Only Exe, Assets and Picture are handled here; any other location leaves the path
			// empty and returns false.
			string root = "";
			switch (location)
			{
			case LocationType.Exe:
				root = string.Format("{0}\\{1}", System.Environment.CurrentDirectory, name);
				break;
			case LocationType.Assets:
				root = string.Format("{0}\\Assets\\{1}", System.Environment.CurrentDirectory, name);
				break;
			case LocationType.Picture:
				root = string.Format("{0}\\{1}", System.Environment.GetFolderPath (System.Environment.SpecialFolder.MyPictures), name);
				break;
			}
			fullpath = root.Replace('\\', System.IO.Path.DirectorySeparatorChar);
			return System.IO.File.Exists(fullpath);
		}

		/// <summary>
		/// 指定された場所にある、拡張子付きファイルのパスを返します。
		/// （戻り値はそのファイルが存在するかどうか）
		/// </summary>
		public static bool MakePath(out string fullpath, string name, string ext, LocationType location)
		{
			string root = "";
			switch (location)
			{
			case LocationType.Exe:
				root = string.Format("{0}\\{1}.{2}", System.Environment.CurrentDirectory, name, ext);
				break;
			case LocationType.Assets:
				root = string.Format("{0}\\Assets\\{1}.{2}", System.Environment.CurrentDirectory, name, ext);
				break;
			case LocationType.Picture:
				root = string.Format("{0}\\{1}.{2}", System.Environment.GetFolderPath (System.Environment.SpecialFolder.MyPictures), name, ext);
				break;
			}
			fullpath = root.Replace('\\', System.IO.Path.DirectorySeparatorChar);
			return System.IO.File.Exists(fullpath);
		}

		public enum LocationType {
			Exe = 0,
			Assets = 1,
			Picture = 2,
			AppData = 3,
			AppDataRoot = 4,
		};

		public CoreFileData FileData = new CoreFileData();
		public string Fullpath = "";

		public bool Load(string path) {
			try {
				System.IO.FileStream fs = new System.IO.FileStream (path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				// Only FileNotFoundException is caught; other I/O errors reach the caller.
				this.FileData.Alloc ((int)fs.Length);
				fs.Read (this.FileData.Data, 0, this.FileData.Size);
				fs.Close ();
				fs = null;
				this.Fullpath = path;
				return true;
			}
			catch (System.IO.FileNotFoundException) {
				return false;
			}
		}

		public bool Save(string path) {
			try {
				// Fullpath is set before the file is opened, so it changes even if opening throws.
				this.Fullpath = string.Copy (path);
				// FileMode.Create replaces any existing file.
				System.IO.FileStream fs = new System.IO.FileStream (path, System.IO.FileMode.Create, System.IO.FileAccess.Write);
				// Load・LoadCache は Size にデータ長をセットする（バッファはそれより長いことがある）。Set* で書いた場合は Size が 0 のままで、バッファが書いた長さになる
				fs.Write (this.FileData.Data, 0, (this.FileData.Size > 0) ? this.FileData.Size : this.FileData.Data.Length);
				fs.Close ();
				fs = null;
				return true;
			}
			catch (System.IO.FileNotFoundException) {
				return false;
			}
		}

		public bool LoadResource(Assembly assembly, string path) {
			try {
				// A missing resource name yields a null stream and false.
				System.IO.Stream s = assembly.GetManifestResourceStream (path);
				if (s == null) {
					return false;
				}
				this.FileData.Alloc ((int)s.Length);
				s.Read (this.FileData.Data, 0, this.FileData.Size);
				s.Close ();
				this.Fullpath = path;
				s = null;
				return true;
			}
			catch (System.IO.FileNotFoundException e) {
				System.Console.WriteLine ("LoadResource exception:{0}", e.Message);
				return false;
			}
		}

		public static bool CheckEnableFile(string path) {
			System.IO.Stream stream = null;
			// Makes up to 10 attempts to open with FileShare.None, sleeping one second after each
			// failure, so the call can block for about ten seconds. True means an exclusive open
			// succeeded, and that stream is closed again.
			for (int i = 0; i < 10; i++) {
				try
				{
					stream = System.IO.File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);
					if (stream != null)
						break;
				}
				catch
				{
					System.Threading.Thread.Sleep(1000);
				}
			}
			if (stream != null) {
				stream.Close();
				return true;
			}
			return false;
		}

		public static void CopyAssetToUserFiles(string folderSrc, string folderDst, bool isNewerOnly = true) {
			try {
				string src;
				if (folderSrc != null && folderSrc.Length > 0) {
					src = string.Format("{0}\\Assets\\{1}", System.Environment.CurrentDirectory, folderSrc);
				}
				else {
					src = string.Format ("{0}\\Assets", System.Environment.CurrentDirectory);
				}

				string dst;
				// The destination is the application data folder without its version folder.
				CoreFileDT.MakePath (out dst, LocationType.AppDataRoot);
				if (folderDst != null && folderDst.Length > 0) {
					dst = dst + "\\" + folderDst;
				}
				if (!System.IO.Directory.Exists (dst)) {
					System.IO.Directory.CreateDirectory (dst);
				}

				// Only files directly in the source folder are copied, not subfolders.
				string[] files = System.IO.Directory.GetFiles (src);
				foreach (string file in files) {
					string file2 = dst + "\\" + System.IO.Path.GetFileName (file);
					// With isNewerOnly, a file is copied only when the destination is missing or
					// has an older last-write time, and the existing file is then overwritten.
					if (!isNewerOnly || !System.IO.File.Exists (file2) || System.IO.File.GetLastWriteTime (file2) < System.IO.File.GetLastWriteTime (file)) {
						System.IO.File.Copy (file, file2, true);
					}
				}
			}
			catch (System.IO.IOException e) {
				// IOException is written to the console and otherwise ignored; other exceptions
				// propagate.
				System.Console.WriteLine (e.Message);
			}
		}

		/// <summary>
		/// Reports whether filename in Assets needs copying. That holds if the destination folder
		/// was just created, the file is missing, or it is older than the source; with isDoCopy the
		/// copy is made as well.
		/// </summary>
		public static bool CheckAssetToUserFiles(string folderSrc, string folderDst, string filename, bool isDoCopy) {
			try {
				bool result = false;
				string src =  string.Format ("{0}\\Assets", System.Environment.CurrentDirectory);
				if (folderSrc != null && folderSrc.Length > 0) {
					src = src + "\\" + folderSrc;
				}
				string src2 = src + "\\" + filename;

				string dst;
				CoreFileDT.MakePath (out dst, LocationType.AppDataRoot);
				if (folderDst != null && folderDst.Length > 0) {
					dst = dst + "\\" + folderDst;
					// The destination folder is created only when folderDst is given.
					if (!System.IO.Directory.Exists (dst)) {
						System.IO.Directory.CreateDirectory (dst);
						result = true;
					}
				}
				string dst2 = dst + "\\" + filename;

				if (!System.IO.File.Exists (dst2) || System.IO.File.GetLastWriteTime (dst2) < System.IO.File.GetLastWriteTime (src2)) {
					result = true;
				}
				if (result) {
					if (isDoCopy) {
						System.IO.File.Copy (src2, dst2, true);
					}
				}
				return result;
			}
			catch (System.IO.IOException e) {
				// After an IOException the method falls through and returns true.
				System.Console.WriteLine (e.Message);
			}
			return true;
		}
	}
}
