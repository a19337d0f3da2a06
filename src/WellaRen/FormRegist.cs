/*
 * Collects a licence name and key and checks them with CoreNameRegist. On success it records the
 * key in AppVp.SettingApp and saves both name and key to regist.txt under PathAppData. The other
 * buttons open help or browser pages taken from the localized resources.
 */
using System;
using System.Windows.Forms;

using BRANENO.App.Vp6Desktop;
using BRANENO.Lib.ControlDT;
using BRANENO.Lib.RegistApp;
using System.Resources;

namespace WellaRen
{
    public partial class FormRegist : Form
    {
        private FormMain ParentWindow;
        private ResourceManager LocRM;
        private AppVp6Desktop AppVp;
        private CoreNameRegist Resist;
        /// <summary>
        /// Failed attempts in this window: two wrong entries show a message and keep it open, the
        /// third closes it, and a new window starts again at zero.
        /// </summary>
        private int CountError;

        public FormRegist(FormMain parentWindow,AppVp6Desktop vp)
        {
            InitializeComponent();

            ParentWindow = parentWindow;
            LocRM = ParentWindow.LocRM;
            AppVp = vp;

            Resist=new CoreNameRegist(8,672, 2);
        }

        private void FormRegist_Shown(object sender, EventArgs e)
        {
            // A registered install shows its saved key; the name box is not prefilled.
            if (AppVp.SettingApp.IsRegistered != 0)
            {
                textBoxPass.Text = AppVp.SettingApp.KeyCode;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            AppVp.SettingApp.IsRegistered = 0;
            if (Resist.CheckValid(textBoxName.Text, textBoxPass.Text) == true)
            {
                AppVp.SettingApp.IsRegistered = 1;
            }
            if (AppVp.SettingApp.IsRegistered !=0)
            {
                AppVp.SettingApp.KeyCode = textBoxPass.Text;

                //Set
                int i, indexSlot;
                // After a successful check every rack whose slot is Regular has SlotSignature
                // cleared; other slot kinds keep theirs.
                for (i = 0; i < AppVp.SettingApp.NumberOfRack; i++)
                {
                    indexSlot = AppVp.SettingApp.RackIndexSlot[i];
                    if (AppVp.SettingApp.SlotStatus[indexSlot] == BRANENO.App.Vp6Desktop.SLOT_STATUS.Regular)
                    {
                        AppVp.SettingApp.SlotSignature[indexSlot] = false;
                    }
                }

                // The file is written only in this successful branch; a failed check does not
                // touch it.
                string path=AppVp.PathAppData + "\\regist.txt";
                Resist.Save(path, textBoxName.Text, textBoxPass.Text);
                MessageBox.Show(LocRM.GetString("MessageRegistOk"));
                Close();
            }
            else
            {
                MessageBox.Show(LocRM.GetString("MessageRegistNg"));
                ++CountError;
                if(CountError >= 3)
                {
                    Close();
                }
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void buttonHelp_Click(object sender, EventArgs e)
        {
            ParentWindow.OpenHelp("license",this);
        }

        private void buttonBuy_Click(object sender, EventArgs e)
        {
            CoreBrowser.ExeBrowser(LocRM.GetString("UrlPurchase"), null);
        }

        private void buttonTelrarex_Click(object sender, EventArgs e)
        {
            CoreBrowser.ExeBrowser(LocRM.GetString("UrlHome"), null);
        }
    }
}
