/*
 * Shows the header of the score in the current rack's slot, as ScoreLoad copied it into
 * AppVp.SettingApp: title, description, author, copyright, URL, base painter and whether the score
 * is registered. It only reads the settings; OK closes it.
 */
using System;
using System.Windows.Forms;

using BRANENO.App.Vp6Desktop;

namespace WellaRen
{
    /// <summary>
    /// Dialog that fills its labels once, in the constructor, from the current slot's score fields
    /// in AppVp.SettingApp, and never writes back to them.
    /// </summary>
    public class FormLicenseScore : Form
    {
        // ==============================================================
        #region member

        private AppVp6Desktop AppVp;

        #endregion
        // ==============================================================
        #region コンポーネント

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Releases the component container when disposing, then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a fixed 400 by 260 layout; the value labels get no text here and are filled by
        /// the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelTitle = new System.Windows.Forms.Label();
            this.textBoxDescription = new System.Windows.Forms.TextBox();
            this.labelAuthorName = new System.Windows.Forms.Label();
            this.labelAuthor = new System.Windows.Forms.Label();
            this.labelCopyrightName = new System.Windows.Forms.Label();
            this.labelCopyright = new System.Windows.Forms.Label();
            this.labelUrlName = new System.Windows.Forms.Label();
            this.labelUrl = new System.Windows.Forms.Label();
            this.labelBaseAgentName = new System.Windows.Forms.Label();
            this.labelBaseAgent = new System.Windows.Forms.Label();
            this.labelRegistered = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.AutoEllipsis = true;
            this.labelTitle.Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont.FontFamily, 12F, System.Drawing.FontStyle.Bold);
            this.labelTitle.Location = new System.Drawing.Point(12, 12);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(376, 24);
            // 
            // textBoxDescription
            // 
            this.textBoxDescription.BackColor = System.Drawing.Color.White;
            this.textBoxDescription.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.textBoxDescription.Location = new System.Drawing.Point(12, 42);
            this.textBoxDescription.Multiline = true;
            this.textBoxDescription.Name = "textBoxDescription";
            this.textBoxDescription.ReadOnly = true;
            this.textBoxDescription.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxDescription.Size = new System.Drawing.Size(376, 72);
            this.textBoxDescription.TabStop = false;
            // 
            // labelAuthorName
            // 
            this.labelAuthorName.Location = new System.Drawing.Point(12, 124);
            this.labelAuthorName.Name = "labelAuthorName";
            this.labelAuthorName.Size = new System.Drawing.Size(90, 20);
            this.labelAuthorName.Text = "Author";
            // 
            // labelAuthor
            // 
            this.labelAuthor.AutoEllipsis = true;
            this.labelAuthor.Location = new System.Drawing.Point(108, 124);
            this.labelAuthor.Name = "labelAuthor";
            this.labelAuthor.Size = new System.Drawing.Size(280, 20);
            // 
            // labelCopyrightName
            // 
            this.labelCopyrightName.Location = new System.Drawing.Point(12, 148);
            this.labelCopyrightName.Name = "labelCopyrightName";
            this.labelCopyrightName.Size = new System.Drawing.Size(90, 20);
            this.labelCopyrightName.Text = "Copyright";
            // 
            // labelCopyright
            // 
            this.labelCopyright.AutoEllipsis = true;
            this.labelCopyright.Location = new System.Drawing.Point(108, 148);
            this.labelCopyright.Name = "labelCopyright";
            this.labelCopyright.Size = new System.Drawing.Size(280, 20);
            // 
            // labelUrlName
            // 
            this.labelUrlName.Location = new System.Drawing.Point(12, 172);
            this.labelUrlName.Name = "labelUrlName";
            this.labelUrlName.Size = new System.Drawing.Size(90, 20);
            this.labelUrlName.Text = "URL";
            // 
            // labelUrl
            // 
            this.labelUrl.AutoEllipsis = true;
            this.labelUrl.Location = new System.Drawing.Point(108, 172);
            this.labelUrl.Name = "labelUrl";
            this.labelUrl.Size = new System.Drawing.Size(280, 20);
            // 
            // labelBaseAgentName
            // 
            this.labelBaseAgentName.Location = new System.Drawing.Point(12, 196);
            this.labelBaseAgentName.Name = "labelBaseAgentName";
            this.labelBaseAgentName.Size = new System.Drawing.Size(90, 20);
            this.labelBaseAgentName.Text = "Base painter";
            // 
            // labelBaseAgent
            // 
            this.labelBaseAgent.AutoEllipsis = true;
            this.labelBaseAgent.Location = new System.Drawing.Point(108, 196);
            this.labelBaseAgent.Name = "labelBaseAgent";
            this.labelBaseAgent.Size = new System.Drawing.Size(280, 20);
            // 
            // labelRegistered
            // 
            this.labelRegistered.Location = new System.Drawing.Point(12, 226);
            this.labelRegistered.Name = "labelRegistered";
            this.labelRegistered.Size = new System.Drawing.Size(280, 20);
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(308, 222);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(80, 26);
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // FormLicenseScore
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(400, 260);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.textBoxDescription);
            this.Controls.Add(this.labelAuthorName);
            this.Controls.Add(this.labelAuthor);
            this.Controls.Add(this.labelCopyrightName);
            this.Controls.Add(this.labelCopyright);
            this.Controls.Add(this.labelUrlName);
            this.Controls.Add(this.labelUrl);
            this.Controls.Add(this.labelBaseAgentName);
            this.Controls.Add(this.labelBaseAgent);
            this.Controls.Add(this.labelRegistered);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormLicenseScore";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Score license";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.TextBox textBoxDescription;
        private System.Windows.Forms.Label labelAuthorName;
        private System.Windows.Forms.Label labelAuthor;
        private System.Windows.Forms.Label labelCopyrightName;
        private System.Windows.Forms.Label labelCopyright;
        private System.Windows.Forms.Label labelUrlName;
        private System.Windows.Forms.Label labelUrl;
        private System.Windows.Forms.Label labelBaseAgentName;
        private System.Windows.Forms.Label labelBaseAgent;
        private System.Windows.Forms.Label labelRegistered;
        private System.Windows.Forms.Button buttonOK;

        #endregion
        // ==============================================================
        #region 初期化

        public FormLicenseScore(FormMain parentWindow, AppVp6Desktop vp)
        {
            // Must run first, since it creates the labels and text box that the lines below write
            // to.
            InitializeComponent();

            AppVp = vp;

            // 現在のラックのスロット
            int indexRack = AppVp.SettingApp.IndexRack;
            // The rack's current slot indexes every score array below, so each array must hold an
            // entry for that slot.
            int indexSlot = AppVp.SettingApp.RackIndexSlot[indexRack];

            labelTitle.Text = AppVp.SettingApp.ScoreTitle[indexSlot];
            textBoxDescription.Text = AppVp.SettingApp.ScoreDescription[indexSlot];
            labelAuthor.Text = AppVp.SettingApp.ScoreAuthor[indexSlot];
            labelCopyright.Text = AppVp.SettingApp.ScoreCopyright[indexSlot];
            labelUrl.Text = AppVp.SettingApp.ScoreUrl[indexSlot];
            labelBaseAgent.Text = AppVp.SettingApp.ScoreBaseAgent[indexSlot];

            // 登録状況 (ScoreLoad: Active は 1, それ以外は 0)
            if (AppVp.SettingApp.ScoreRegisterd[indexSlot] == 1)
            {
                // Only the value 1 counts as registered; any other value shows the unregistered
                // text.
                labelRegistered.Text = "Registered score";
            }
            else
            {
                labelRegistered.Text = "Unregistered score";
            }
        }

        #endregion
        // ==============================================================
        #region イベント

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Pressing Enter also reaches this handler, because the button is the AcceptButton;
            // its DialogResult is OK.
            Close();
        }

        #endregion
    }
}
