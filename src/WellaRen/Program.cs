/*
 * Starts the application as a single instance: a named mutex keyed on the product name lets only
 * the first process run FormMain, and later ones exit without showing anything.
 */
using System;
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
