/*
 * The help window. FormMain.OpenHelp and RefreshApp create it and call SetPage with the help
 * folder from the string table plus a page name ("Help/main"). Pages are plain-text files shipped
 * under Assets (Assets/Help/main.txt) and are shown read-only in a RichTextBox.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

using BRANENO.Lib.FileDT;

namespace WellaRen
{
    public class FormHelp : Form
    {
        private RichTextBox textPage;

        public FormHelp()
        {
            textPage = new RichTextBox();
            textPage.Dock = DockStyle.Fill;
            textPage.ReadOnly = true;
            textPage.BackColor = Color.White;
            textPage.BorderStyle = BorderStyle.None;
            textPage.WordWrap = true;
            Controls.Add(textPage);

            Text = "Help";
            ClientSize = new Size(560, 480);
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
        }

        /// <summary>
        /// Shows the page at Assets/(page).txt, e.g. "Help/index".
        /// </summary>
        public void SetPage(string page)
        {
            string path;
            if (CoreFileDT.MakePath(out path, page, "txt", CoreFileDT.LocationType.Assets) == true)
            {
                textPage.Text = File.ReadAllText(path);
            }
            else
            {
                textPage.Text = string.Format("Help page not found: {0}", path);
            }
            textPage.Select(0, 0);
            if (Visible == true)
            {
                Activate();
            }
        }
    }
}
