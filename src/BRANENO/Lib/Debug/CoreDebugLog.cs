/*
 * Writes text lines to a log file in Shift_JIS. The constructor overwrites the file with the
 * current date and time. Each later Write appends a CRLF-terminated line, unless isNew truncates
 * the file first.
 */
using System;
using System.IO;
using System.Text;

namespace BRANENO.Lib.Debug
{
    using File = System.IO.File;
    public class CoreDebugLog
    {

        private string Logfile;
        private Encoding Enc;

        public CoreDebugLog(string path)
        {
            Logfile = path;
            Enc = Encoding.GetEncoding("shift_jis");
            Write(DateTime.Now.ToString("F"), true);
        }

        public void Write(string text, bool isNew = false)
        {
            if(isNew)
            {
                File.WriteAllText(Logfile, text + "\r\n", Enc);
            }
            else
            {
                File.AppendAllText(Logfile, text + "\r\n", Enc);
            }
        }

    }
}
