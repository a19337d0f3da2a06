/*
 * Shows a titled notice with an optional agreement checkbox and a button that opens the "UrlHome"
 * resource address in the browser. The caller fills it with SetMessage, shows it, and reads IsDone
 * once it has closed.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Resources;

using BRANENO.Lib.ControlDT;

namespace WellaRen
{
    public partial class FormMessage : Form
    {
        public bool IsDone;

        private ResourceManager LocRM;

        public FormMessage(ResourceManager rm)
        {
            InitializeComponent();

            LocRM = rm;
        }

        public void SetMessage(string title,string message, string agree= null)
        {
            labelTitle.Text = title;
            textBoxMessage.Text = message;
            if(agree != null)
            {
                checkDone.Text = agree;
                checkDone.Visible = true;
            }
            else
            {
                checkDone.Visible = false;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void FormMessage_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Set only in FormClosed, so IsDone holds the user's choice only after the window
            // closes; when agree was null the hidden box still supplies its Checked value.
            IsDone = checkDone.Checked;
        }

        private void buttonTelrarex_Click(object sender, EventArgs e)
        {
            CoreBrowser.ExeBrowser(LocRM.GetString("UrlHome"), null);
        }
    }
}
