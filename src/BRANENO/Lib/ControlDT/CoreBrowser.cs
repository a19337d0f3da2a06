/*
 * Opens a URL with the system's handler and manages this program's entry in the current user's
 * FEATURE_BROWSER_EMULATION registry key. ExeBrowser launches the URL through xdg-open on Unix and
 * through shell execution elsewhere, briefly raising an optional form to topmost. Regist and
 * RegistForDebug write a DWORD value named after the executing assembly's file, or its .vshost.exe
 * variant, and Delete removes the plain-file-name value again. Every method catches all exceptions
 * and reports them on the console.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Microsoft.Win32;


namespace BRANENO.Lib.ControlDT
{
    public class CoreBrowser
    {
        /// <summary>
        /// URISource
        /// </summary>
        public static bool ExeBrowser(string url, Form topWin = null)
        {
            // The form is raised to topmost before the launch and lowered afterwards on both the
            // success and the exception path. True means only that Process.Start returned without
            // throwing.
            try
            {
                if (topWin != null)
                {
                    topWin.TopMost = true;

                }
                // Mono cannot shell-execute a URL; on Unix the desktop's opener takes it.
                if (System.Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    System.Diagnostics.Process.Start("xdg-open", url);
                }
                else
                {
                    System.Diagnostics.Process.Start(url);
                }
                if (topWin != null)
                {
                    topWin.TopMost = false;

                }
                return true;
            }
            catch (Exception e)
            {
                if (topWin != null)
                {
                    topWin.TopMost = false;
                }
                System.Console.WriteLine(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Rewrite the browser kernel of ActiveX control
        /// </summary>
        public static void Regist()
        {
            try
            {
                Assembly asmbly = Assembly.GetEntryAssembly();
                // The entry assembly's name is used only in this console line; the registry value
                // below is named after the executing assembly instead.
                string strKey = Path.GetFileName(asmbly.Location);
                System.Console.WriteLine(string.Format("CoreBrowser Regist:{0}", strKey));

                Assembly asmbly2 = Assembly.GetExecutingAssembly();
                string strKey2 = Path.GetFileName(asmbly2.Location);
                string keyName = @"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
                // Registry.SetValue creates the key if it is missing and overwrites any existing
                // value of this name.
                Registry.SetValue(keyName, strKey2,
                    8000, RegistryValueKind.DWord);
                System.Console.WriteLine(string.Format("CoreBrowser Regist:{0} {1}", keyName, strKey2));
            }
            catch (Exception e)
            {
                System.Console.WriteLine(string.Format("CoreBrowser Regist exception:{0}", e.Message));
            }
        }
        /// <summary>
        /// Writes the same value as Regist, but named after the Visual Studio hosting process: for
        /// App.exe the value name becomes App.vshost.exe.
        /// </summary>
        public static void RegistForDebug()
        {
            try
            {
                Assembly asmbly2 = Assembly.GetExecutingAssembly();
                string strKey = Path.GetFileNameWithoutExtension(asmbly2.Location);
                strKey += ".vshost.exe";
                string keyName = @"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
                Registry.SetValue(keyName, strKey,
                    8000, RegistryValueKind.DWord);
                System.Console.WriteLine(string.Format("CoreBrowser RegistForDebug:{0} {1}", keyName, strKey));
            }
            catch (Exception e)
            {
                System.Console.WriteLine(string.Format("CoreBrowser RegistForDebug exception:{0}", e.Message));
            }
        }

        /// <summary>
        /// Delete ActiveX control browser kernels
        /// </summary>
        public static void Delete()
        {
            try
            {
                Assembly asmbly = Assembly.GetExecutingAssembly();
                string strKey = Path.GetFileName(asmbly.Location);
                string keyName = @"HKEY_CURRENT_USER\Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
                // OpenSubKey takes a path relative to the hive, so the hive prefix is cut off, and
                // the key is opened writable so DeleteValue may change it. A missing key gives
                // null and nothing is deleted; passing false to DeleteValue keeps a missing value
                // from throwing. Only the plain-file-name value is removed, not the .vshost.exe
                // one written by RegistForDebug.
                RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName.Substring(@"HKEY_CURRENT_USER\".Length), true);
                if (key != null)
                {
                    key.DeleteValue(strKey, false);
                    key.Close();
                }
                System.Console.WriteLine(string.Format("CoreBrowser Delete:{0} {1}", keyName, strKey));
            }
            catch (Exception e)
            {
                System.Console.WriteLine(string.Format("CoreBrowser Delete exception:{0}", e.Message));
            }
        }
    }

}
