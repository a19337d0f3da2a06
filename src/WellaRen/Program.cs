/*
 * Starts the application as a single instance: a named mutex keyed on the product name lets only
 * the first process run FormMain, and later ones exit without showing anything.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using BRANENO.Lib.ControlDT;

namespace WellaRen
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            CoreLocale.SetLocaleUs();
            // Under Mono a named mutex does not reach other processes; a locked byte of a file in
            // the temp folder does, there as on Windows, until this process ends.
            FileStream lockFile = new FileStream(Path.Combine(Path.GetTempPath(), Application.ProductName + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            try { lockFile.Lock(0, 1); }
            catch (IOException) { return; }
            Mutex MyMutex;
            try
            {
                MyMutex = new Mutex(false, Application.ProductName);
            }
            catch (ApplicationException)
            {
                return;
            }
            // WaitOne(0) tests ownership without waiting; the owner releases the mutex after the
            // message loop ends.
            if (MyMutex.WaitOne(0, false))
            {
                Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new FormMain());
                MyMutex.ReleaseMutex();
            }
            MyMutex.Close();
        }

        /// <summary>
        /// An unhandled UI-thread exception shows its message and then always ends the application,
        /// even if the message box itself fails.
        /// </summary>
        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            try
            {
                MessageBox.Show(e.Exception.Message, "キャッチできなかった例外");
            }
            finally
            {
                Application.Exit();
            }
        }
    }
}
