/*
 * Edits the rack of avatar slots stored in AppVp.SettingApp, where each rack position maps through
 * RackIndexSlot to a slot and each slot through SlotIndexPainter to a painter. The constructor
 * stores the parent window and app, and the Shown handler builds the menus before UpdateList runs,
 * because UpdateList writes to those menu fields. Every edit (add, reset, delete, reorder, drag)
 * calls an AppVp slot method and then rebuilds the list from the stored data. UiLocker is held
 * while the list is rebuilt, so that checkbox changes made by code are not written back. Adding a
 * score goes through a file dialog, a bitmap copy and a staged decode, and the new slot is deleted
 * again if decoding fails.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using System.IO;

using BRANENO.Lib.ControlDT;
using BRANENO.Lib.FileDT;
using BRANENO.Lib.BitmapDT;
using BRANENO.Vp.Score;
using BRANENO.App.Vp6Desktop;

namespace WellaRen
{
    public class FormManager : Form
    {
        // ==============================================================
        #region member

        private FormMain ParentWindow;
        /// <summary>
        /// Owns the setting arrays and slot operations that this dialog reads and changes; the
        /// dialog keeps no copy of rack data except the banner images held in the list.
        /// </summary>
        private AppVp6Desktop AppVp;
        /// <summary>
        /// Locked for the length of UpdateList; checkSignature_CheckedChanged tests IsLock so that
        /// setting the checkbox from code does not write a value back into the settings.
        /// </summary>
        private CoreLockUI UiLocker = new CoreLockUI();
        /// <summary>
        /// Taken from the parent window; every menu caption, message and default path part is
        /// looked up through it.
        /// </summary>
        private ResourceManager LocRM;

        /// <summary>
        /// Set by MouseDown and cleared by MouseUp. MouseMove reorders rows only while it is set,
        /// and repeated MouseDown events are ignored until MouseUp.
        /// </summary>
        private bool IsButtonDown;
        private int DragIndexFrom;   // ドラッグ開始時のアイテムの番号
        private int DragIndexTo;   // ドラッグしているアイテムの番号
        /// <summary>
        /// DrawItem draws a focus rectangle around the row at this index. UpdateList resets it to
        /// -1, so no row gets the rectangle after a rebuild.
        /// </summary>
        private int HotIndex;
        private const int ComboHeight = 40;
        private const int ListHeight = 30;
        /// <summary>
        /// Inset in pixels on every side of a row. With ItemHeight 34 the banner is drawn 34 - 2*2
        /// = 30 pixels tall.
        /// </summary>
        private const int ListSpace = 2;
        private ToolStripMenuItem MenuInit;
        private ToolStripMenuItem MenuAdd;
        /// <summary>
        /// One entry per built-in painter, 0 to 15. The array position is the painter index given
        /// to GetPainterName and passed on to SlotAdd.
        /// </summary>
        private ToolStripMenuItem[] MenuAddRegularItem;
        private ToolStripMenuItem MenuAddScore;
        private ToolStripMenuItem MenuDelete;
        private ToolStripMenuItem MenuOrderUp;
        private ToolStripMenuItem MenuOrderDown;
        private ToolStripMenuItem MenuRegist;
        private ToolStripMenuItem MenuHelp;
        private int[] IndexRegularSource = new int[16];

        #endregion
        // ==============================================================
        #region Windows 作成コード

        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormManager));
            this.listBoxPainter = new System.Windows.Forms.ListBox();
            this.pictureScoreInfo = new System.Windows.Forms.PictureBox();
            this.toolTipScore = new System.Windows.Forms.ToolTip(this.components);
            this.checkSignature = new System.Windows.Forms.CheckBox();
            this.openFileDialogScore = new System.Windows.Forms.OpenFileDialog();
            this.menuStripScore = new System.Windows.Forms.MenuStrip();
            this.menuRoot = new System.Windows.Forms.ToolStripMenuItem();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureScoreSign = new System.Windows.Forms.PictureBox();
            this.buttonLicense = new System.Windows.Forms.Button();
            this.pictureRecipe = new System.Windows.Forms.PictureBox();
            this.menuHelpBase = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonOK = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureScoreInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureRecipe)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureScoreSign)).BeginInit();
            this.menuStripScore.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // listBoxPainter
            // 
            this.listBoxPainter.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.listBoxPainter.Cursor = System.Windows.Forms.Cursors.Hand;
            this.listBoxPainter.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.listBoxPainter.FormattingEnabled = true;
            resources.ApplyResources(this.listBoxPainter, "listBoxPainter");
            this.listBoxPainter.Name = "listBoxPainter";
            this.listBoxPainter.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.listBoxPainter_DrawItem);
            this.listBoxPainter.MouseDown += new System.Windows.Forms.MouseEventHandler(this.listBoxPainter_MouseDown);
            this.listBoxPainter.MouseMove += new System.Windows.Forms.MouseEventHandler(this.listBoxPainter_MouseMove);
            this.listBoxPainter.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listBoxPainter_MouseUp);
            // 
            // pictureScoreInfo
            // 
            this.pictureScoreInfo.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.pictureScoreInfo, "pictureScoreInfo");
            this.pictureScoreInfo.Name = "pictureScoreInfo";
            this.pictureScoreInfo.TabStop = false;
            // 
            // checkSignature
            // 
            resources.ApplyResources(this.checkSignature, "checkSignature");
            this.checkSignature.Name = "checkSignature";
            this.toolTipScore.SetToolTip(this.checkSignature, resources.GetString("checkSignature.ToolTip"));
            this.checkSignature.UseVisualStyleBackColor = true;
            this.checkSignature.CheckedChanged += new System.EventHandler(this.checkSignature_CheckedChanged);
            // 
            // menuStripScore
            // 
            this.menuStripScore.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.menuStripScore, "menuStripScore");
            this.menuStripScore.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menuStripScore.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuRoot,
            this.menuHelpBase});
            this.menuStripScore.Name = "menuStripScore";
            // 
            // menuRoot
            // 
            this.menuRoot.Name = "menuRoot";
            this.menuRoot.Padding = new System.Windows.Forms.Padding(4, 0, 4, 4);
            resources.ApplyResources(this.menuRoot, "menuRoot");
            // 
            // pictureBox1
            // 
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // pictureScoreSign
            // 
            resources.ApplyResources(this.pictureScoreSign, "pictureScoreSign");
            this.pictureScoreSign.Name = "pictureScoreSign";
            this.pictureScoreSign.TabStop = false;
            // 
            // buttonLicense
            // 
            this.buttonLicense.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.buttonLicense, "buttonLicense");
            this.buttonLicense.Name = "buttonLicense";
            this.toolTipScore.SetToolTip(this.buttonLicense, resources.GetString("buttonLicense.ToolTip"));
            this.buttonLicense.UseVisualStyleBackColor = true;
            this.buttonLicense.Click += new System.EventHandler(this.buttonLicense_Click);
            // 
            // pictureRecipe
            // 
            this.pictureRecipe.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.pictureRecipe, "pictureRecipe");
            this.pictureRecipe.Name = "pictureRecipe";
            this.pictureRecipe.TabStop = false;
            this.toolTipScore.SetToolTip(this.pictureRecipe, resources.GetString("pictureRecipe.ToolTip"));
            this.pictureRecipe.Click += new System.EventHandler(this.pictureRecipe_Click);
            // 
            // menuHelpBase
            // 
            this.menuHelpBase.Name = "menuHelpBase";
            resources.ApplyResources(this.menuHelpBase, "menuHelpBase");
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // openFileDialogScore
            // 
            resources.ApplyResources(this.openFileDialogScore, "openFileDialogScore");
            // 
            // FormManager
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.pictureRecipe);
            this.Controls.Add(this.buttonLicense);
            this.Controls.Add(this.pictureScoreSign);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.checkSignature);
            this.Controls.Add(this.pictureScoreInfo);
            this.Controls.Add(this.listBoxPainter);
            this.Controls.Add(this.menuStripScore);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MainMenuStrip = this.menuStripScore;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormManager";
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.FormManager_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureScoreInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureRecipe)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureScoreSign)).EndInit();
            this.menuStripScore.ResumeLayout(false);
            this.menuStripScore.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        private System.Windows.Forms.ListBox listBoxPainter;
        private System.Windows.Forms.PictureBox pictureScoreInfo;
        private System.Windows.Forms.ToolTip toolTipScore;
        private System.Windows.Forms.CheckBox checkSignature;
        private System.Windows.Forms.OpenFileDialog openFileDialogScore;
        private System.Windows.Forms.MenuStrip menuStripScore;
        private System.Windows.Forms.ToolStripMenuItem menuRoot;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureScoreSign;
        private System.Windows.Forms.Button buttonLicense;
        private System.Windows.Forms.PictureBox pictureRecipe;
        private System.Windows.Forms.ToolStripMenuItem menuHelpBase;
        private System.Windows.Forms.Button buttonOK;

        #endregion
        // ==============================================================
        #region 初期化

        public FormManager(FormMain parentWindow, AppVp6Desktop vp)
        {
            // Builds the designer controls before any field that refers to them is used.
            InitializeComponent();

            // 親とアプリ
            ParentWindow = parentWindow;
            AppVp = vp;
            // The dialog borrows the parent's resource manager instead of loading its own, so its
            // text follows the parent's language.
            LocRM = ParentWindow.LocRM;
        }

        /// <summary>
        /// Menus are built here rather than in the constructor, and InitMenu has to run before
        /// UpdateList because UpdateList sets Enabled on MenuOrderUp, MenuDelete and the painter
        /// items.
        /// </summary>
        private void FormManager_Shown(object sender, EventArgs e)
        {
            // 初期化
            IsButtonDown = false;

            // メニュー
            InitMenu();

            // スロット
            UpdateList();
        }

        #endregion
        // ==============================================================
        #region リストコントロール

        // ▽閉じる
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // 抜ける
            this.Close();
        }

        // ▽スロット初期化＆リスト作成
        private void UpdateList()
        {
            // ロック開始
            UiLocker.Lock(true);

            // ドラッグ、ホットを無効に
            DragIndexFrom = DragIndexTo = HotIndex = -1;

            // リストを作成
            listBoxPainter.ItemHeight = 34;
            // Rows hold Image objects only; DrawItem casts each row back to Image, so nothing else
            // may be added to this list. The rows' images are made for the list, and go with it.
            foreach (Image img in listBoxPainter.Items)
            {
                img.Dispose();
            }
            listBoxPainter.Items.Clear();

            // 登録数だけ
            for (int i = 0; i < AppVp.SettingApp.NumberOfRack; i++)
            {
                // Called for every rack before its RackSign entry is read, so the row image
                // reflects the current state of that rack.
                AppVp.LoadVpBanner(i);

                // サインとそれなりのカードを作成
                if (AppVp.RackSign[i] != null)
                {
                    // A rack whose RackSign is null adds no row, and any later rows then sit one
                    // index lower than their rack number. Banners are scaled to 26 pixels tall.
                    Image img = MakeBannerImage(AppVp.RackSign[i], 26);
                    listBoxPainter.Items.Add(img);
                }
            }

            // ラックとカレントのスコアをUI設定
            AppVp.SettingApp.IndexRack = Math.Max(0, Math.Min(AppVp.SettingApp.IndexRack, AppVp.SettingApp.NumberOfRack - 1));
            // The line above clamps IndexRack into 0..NumberOfRack-1. For example, IndexRack 5
            // with 3 racks becomes min(5, 2) = 2, and with 0 racks min gives -1, which Max raises
            // to 0. Selecting the row here happens while the UI is still locked.
            listBoxPainter.SelectedIndex = AppVp.SettingApp.IndexRack;

            // 現在登録中に使われているなら不可にしておく
            for (int i = 0; i < Globals.NumberOfPainter; i++)
            {
                // 登録中か
                bool active = false;
                // Painter i counts as in use if any rack leads to it through the chain rack →
                // RackIndexSlot → SlotIndexPainter.
                for (int r = 0; r < AppVp.SettingApp.NumberOfRack; r++)
                {
                    int indexSlot = AppVp.SettingApp.RackIndexSlot[r];
                    int indexPainter = AppVp.SettingApp.SlotIndexPainter[indexSlot];
                    if (indexPainter == i)
                    {
                        active = true;
                        break;
                    }
                }

                // 禁止しておく
                if (MenuAddRegularItem[i] != null)
                {
                    // Painters already placed in a rack are shown ticked and disabled, so each
                    // built-in painter can be added only once from this menu.
                    MenuAddRegularItem[i].Checked = active;
                    MenuAddRegularItem[i].Enabled = !active;
                }
            }

            // スロット制御可否
            MenuOrderUp.Enabled = AppVp.SettingApp.IndexRack > 0;
            // Up is disabled on the first rack and Down on the last. Delete needs at least two
            // racks, and both add entries stop at 32 racks, the same limit that MenuAddCheck_Click
            // and pictureRecipe_Click check.
            MenuOrderDown.Enabled = AppVp.SettingApp.IndexRack < AppVp.SettingApp.NumberOfRack - 1;
            MenuDelete.Enabled = AppVp.SettingApp.NumberOfRack > 1;
            MenuAdd.Enabled = AppVp.SettingApp.NumberOfRack < Globals.NumberOfSlot;
            MenuAddScore.Enabled = AppVp.SettingApp.NumberOfRack < Globals.NumberOfSlot;

            // サインとそれなりのカードを作成
            UpdateSignAndCard();

            // ロック解除
            UiLocker.UnLock(true);
        }

        // ▽サインとそれなりのカードを作成
        private void UpdateSignAndCard()
        {
            int indexRack = AppVp.SettingApp.IndexRack;
            // Per-slot settings such as signature and status are indexed by slot, not by rack
            // position, so the rack index has to be translated first.
            int indexSlot = AppVp.SettingApp.RackIndexSlot[indexRack];

            // サインとカード
            CoreBitmapControl.SetBitmap(pictureScoreSign, AppVp.RackSign[indexRack]);
            CoreBitmapControl.SetBitmap(pictureScoreInfo, AppVp.RackCard[indexRack]);

            // サイン
            checkSignature.Checked = AppVp.SettingApp.SlotSignature[indexSlot];
            // The signature option can only be changed once IsRegistered is nonzero. The license
            // button below is shown only for slots whose status is Score, which is the same test
            // OpenLicense makes. Outside UiLocker, setting Checked writes back the value just
            // read, so the stored flag stays the same.
            checkSignature.Enabled = AppVp.SettingApp.IsRegistered != 0; // 登録済み

            // ライセンス
            buttonLicense.Visible = AppVp.SettingApp.SlotStatus[indexSlot] == SLOT_STATUS.Score;
        }

        // ▽スロットスロット画像作成
        private Image MakeBannerImage(Bitmap bitmap, int sizeY)
        {
            // Width keeps the bitmap's aspect ratio with integer division. A 200x100 bitmap at
            // sizeY 26 gives 26*200/100 = 52. Math.Max(1, …) prevents a divide by zero for a
            // zero-height bitmap.
            int sizeX = (sizeY * bitmap.Width) / Math.Max(1, bitmap.Height);
            return CoreThumbnail.CreateThumbnail(bitmap, sizeX, sizeY, 2, false, CoreThumbnail.PosType.Center, true);
        }

        #endregion
        // ==============================================================
        #region リストメニュー

        // 初期化
        private void InitMenu()
        {
            //  サスペンド
            this.SuspendLayout();
            // Form and menu strip layout are suspended while the items are rebuilt and resumed
            // together at the end.
            menuStripScore.SuspendLayout();

            // メニューツリー
            menuRoot.DropDownItems.Clear();

            // 初期化
            MenuInit = new ToolStripMenuItem();
            MenuInit.Text = LocRM.GetString("MenuReset");
            MenuInit.Click += new EventHandler(MenuInit_Click);
            menuRoot.DropDownItems.Add(MenuInit);

            // 追加
            MenuAdd = new ToolStripMenuItem();
            MenuAdd.Text = LocRM.GetString("MenuAddRegular");
            // This click only warns when the rack is full. Adding happens through the painter
            // sub-items below it.
            MenuAdd.Click += new EventHandler(MenuAddCheck_Click);
            menuRoot.DropDownItems.Add(MenuAdd);

            // 追加子アイテム
            MenuAddRegularItem = new ToolStripMenuItem[Globals.NumberOfPainter];
            // Sub-item text comes from the painter of the same index, and MenuAddRegular_Click
            // later finds the index again by comparing references.
            for (int i = 0; i < Globals.NumberOfPainter; i++)
            {
                MenuAddRegularItem[i] = new ToolStripMenuItem();
                MenuAddRegularItem[i].Text = AppVp.Vp.GetPainterName(i);
                MenuAddRegularItem[i].Click += new EventHandler(MenuAddRegular_Click);
                MenuAdd.DropDownItems.Add(MenuAddRegularItem[i]);
            }

            // スコア追加
            MenuAddScore = new ToolStripMenuItem();
            MenuAddScore.Text = LocRM.GetString("MenuAddScore");
            MenuAddScore.Click += new EventHandler(MenuAddScore_Click);
            menuRoot.DropDownItems.Add(MenuAddScore);

            // 削除
            MenuDelete = new ToolStripMenuItem();
            MenuDelete.Text = LocRM.GetString("MenuDelete");
            MenuDelete.Click += new EventHandler(MenuDel_Click);
            menuRoot.DropDownItems.Add(MenuDelete);

            // 上移動
            MenuOrderUp = new ToolStripMenuItem();
            MenuOrderUp.Text = LocRM.GetString("MenuOrderUp");
            MenuOrderUp.Click += new EventHandler(MenuUp_Click);
            menuRoot.DropDownItems.Add(MenuOrderUp);

            // 下移動
            MenuOrderDown = new ToolStripMenuItem();
            MenuOrderDown.Text = LocRM.GetString("MenuOrderDown");
            MenuOrderDown.Click += new EventHandler(MenuDown_Click);
            menuRoot.DropDownItems.Add(MenuOrderDown);

            // ヘルプ
            MenuHelp = new ToolStripMenuItem();
            MenuHelp.Text = LocRM.GetString("MenuHelp");
            // F1 opens the help even while the menu is closed, because the item sits in the form's
            // MainMenuStrip.
            MenuHelp.ShortcutKeys = Keys.F1;
            MenuHelp.ShowShortcutKeys = true;
            MenuHelp.Click += new EventHandler(MenuHelp_Click);
            menuHelpBase.DropDownItems.Add(MenuHelp);

            // 登録
            if (AppVp.SettingApp.IsRegistered == 0)
            {
                // The registration entry exists only while the app is unregistered, so MenuRegist
                // stays null otherwise.
                MenuRegist = new ToolStripMenuItem();
                MenuRegist.Text = LocRM.GetString("MenuRegistration");
                MenuRegist.Click += new EventHandler(MenuRegist_Click);
                menuHelpBase.DropDownItems.Add(MenuRegist);
            }

            //  サスペンド解除
            menuStripScore.ResumeLayout(false);
            // Resumes the menu strip before the form, in the reverse order of the suspend calls.
            menuStripScore.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void MenuInit_Click(object sender, EventArgs e)
        {
            // Asks for confirmation first. Only on Yes is InstallSlot called and the list rebuilt
            // from the new slot data.
            string message = LocRM.GetString("MessageSureReset");
            if (MessageBox.Show(message, this.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                AppVp.InstallSlot();
                UpdateList();
            }
        }

        // ラックが満杯か
        private void MenuAddCheck_Click(object sender, EventArgs e)
        {
            // Only reports that the rack is full; nothing is added here.
            if (AppVp.SettingApp.NumberOfRack >= Globals.NumberOfSlot)
            {
                String msg = LocRM.GetString("MessageFullRack");
                MessageBox.Show(msg, this.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }


        // ペインター追加
        private void MenuAddRegular_Click(object sender, EventArgs e)
        {
            // ペインター検索
            int indexRegular = -1;
            // Finds which sub-item was clicked by reference identity. If none matches,
            // indexRegular stays -1 and is passed on as is.
            for (int i = 0; i < MenuAddRegularItem.Length; i++)
            {
                if (sender == MenuAddRegularItem[i])
                {
                    indexRegular = i;
                    break;
                }
            }

            // 追加処理
            AddRegular(indexRegular);
        }

        private void MenuAddScore_Click(object sender, EventArgs e)
        {
            LoadScoreEntry();
        }

        private void MenuDel_Click(object sender, EventArgs e)
        {
            // 削除
            if (AppVp.SlotDelete())
            {
                // The list is refreshed only when the app reports that the delete happened, and
                // the selection is then resynced to the IndexRack chosen by the app.
                UpdateList();
                listBoxPainter.SelectedIndex = AppVp.SettingApp.IndexRack;
            }
        }

        private void MenuUp_Click(object sender, EventArgs e)
        {
            // true moves the current rack up and false moves it down. The list is rebuilt only
            // when the app reports that a move took place.
            if (AppVp.SlotOrder(true))
            {
                UpdateList();
                listBoxPainter.SelectedIndex = AppVp.SettingApp.IndexRack;
            }
        }

        private void MenuDown_Click(object sender, EventArgs e)
        {
            if (AppVp.SlotOrder(false))
            {
                UpdateList();
                listBoxPainter.SelectedIndex = AppVp.SettingApp.IndexRack;
            }
        }

        // 登録
        private void MenuRegist_Click(object sender, EventArgs e)
        {
            // The registration dialog is modal and disposed right after it closes.
            // UpdateSignAndCard then re-reads IsRegistered so the signature checkbox can become
            // enabled.
            FormRegist subWindow = new FormRegist(ParentWindow, AppVp);
            subWindow.ShowDialog(this);
            subWindow.Dispose();

            // ラベル更新
            UpdateSignAndCard();
        }

        // メインメニュー
        private void MenuHelp_Click(object sender, EventArgs e)
        {
            // Opens the help topic for this dialog, with this form as owner.
            ParentWindow.OpenHelp("manager", this);
        }

        // ライセンス
        private void OpenLicense()
        {
            // スコアだけ
            int indexRack = AppVp.SettingApp.IndexRack;
            int indexSlot = AppVp.SettingApp.RackIndexSlot[indexRack];
            // Only slots with status Score have a license to show; for any other slot the click
            // does nothing.
            if (AppVp.SettingApp.SlotStatus[indexSlot] == SLOT_STATUS.Score)
            {
                FormLicenseScore subWindow = new FormLicenseScore(ParentWindow, AppVp);
                subWindow.ShowDialog(this);
                subWindow.Dispose();
            }
        }

        #endregion
        // ==============================================================
        #region リスト処理

        private void buttonLicense_Click(object sender, EventArgs e)
        {
            OpenLicense();
        }

        /// <summary>
        /// IsButtonDown keeps duplicate MouseDown events from restarting the drag. Capture keeps
        /// MouseMove and MouseUp coming after the pointer leaves the list, which is what lets a
        /// drop outside it be detected.
        /// </summary>
        private void listBoxPainter_MouseDown(object sender, MouseEventArgs e)
        {
            // リストボックス? - なぜか重複する
            if (IsButtonDown == false)
            {
                IsButtonDown = true;
                listBoxPainter.Capture = true;
                DragIndexFrom = DragIndexTo = -1;

                // 先頭の左クリックか？
                if (e.Button == MouseButtons.Left)
                {
                    // IndexFromPoint returns -1 on empty space below the last row. The drag then
                    // has no source, so MouseMove does nothing and MouseUp will not move or
                    // delete.
                    DragIndexTo = ((ListBox)sender).IndexFromPoint(e.X, e.Y);
                    DragIndexFrom = DragIndexTo;
                }
            }
        }

        private void listBoxPainter_MouseMove(object sender, MouseEventArgs e)
        {
            // リストボックス? - なぜか重複する
            if (IsButtonDown)
            {
                // 入れ替え
                int n = ((ListBox)sender).IndexFromPoint(e.X, e.Y);
                // Only the on-screen rows are reordered while moving; the stored racks change on
                // MouseUp. Nothing happens until the pointer reaches a different row.
                if (DragIndexTo >= 0 && n >= 0 && n != DragIndexTo)
                {
                    // Moving down: a copy goes in after row n and the original, still above it, is
                    // removed, leaving it at n. With rows A B C D, dragging A from 0 to 2 gives A
                    // B C A D, and then B C A D. Moving up: the copy goes in at n, which pushes
                    // the original to DragIndexTo+1, and that row is removed. Dragging D from 3 to
                    // 1 gives A D B C D, and then A D B C.
                    if (DragIndexTo < n)
                    {
                        ((ListBox)sender).Items.Insert(n + 1, ((ListBox)sender).Items[DragIndexTo]);
                        ((ListBox)sender).SelectedIndex = n + 1;
                        ((ListBox)sender).Items.RemoveAt(DragIndexTo);
                    }
                    else
                    {
                        ((ListBox)sender).Items.Insert(n , ((ListBox)sender).Items[DragIndexTo]);
                        ((ListBox)sender).SelectedIndex = n;
                        ((ListBox)sender).Items.RemoveAt(DragIndexTo + 1);
                    }

                    // 入れ替え位置入替
                    DragIndexTo = n;
                }
            }
        }

        /// <summary>
        /// Ends the drag and releases capture before deciding between a move, a plain selection or
        /// a delete.
        /// </summary>
        private void listBoxPainter_MouseUp(object sender, MouseEventArgs e)
        {
            // リストボックス? - なぜか重複する
            if (IsButtonDown)
            {
                IsButtonDown = false;
                listBoxPainter.Capture = false;

                // ▽リスト外なら削除する
                Point point = new Point(e.X, e.Y);
                // A drop inside the list area (width and height of the control) is a move or a
                // selection. A drop anywhere outside falls through to deleting the rack the drag
                // started on.
                if (point.X >= 0 && point.X < ((ListBox)sender).Bounds.Width)
                {
                    if (point.Y >= 0 && point.Y < ((ListBox)sender).Bounds.Height)
                    {
                        int n = ((ListBox)sender).IndexFromPoint(point);
                        if (n >= 0)
                        {
                            // スロット入れ替え
                            if (DragIndexFrom >= 0 && n != DragIndexFrom)
                            {
                                AppVp.SettingApp.IndexRack = DragIndexFrom;
                                AppVp.SlotMove(n);
                                UpdateList();
                            }

                            // スロットインデックス
                            if (AppVp.SettingApp.IndexRack != n)
                            {
                                AppVp.SettingApp.IndexRack = n;
                                UpdateSignAndCard();
                            }

                            // ボックスも再設定
                            listBoxPainter.SelectedIndex = AppVp.SettingApp.IndexRack;
                        }
                        // Any release inside the list ends here, even over empty space, so a rack
                        // is deleted only when the drop is outside the list.
                        return;
                    }
                }

                // 見つからない
                if (DragIndexFrom >= 0)
                {
                    // The source rack is made current before SlotDelete, which works on the
                    // current rack. The list is rebuilt only when the delete succeeds.
                    AppVp.SettingApp.IndexRack = DragIndexFrom;
                    if (AppVp.SlotDelete())
                    {
                        UpdateList();
                        listBoxPainter.SelectedIndex = AppVp.SettingApp.IndexRack;
                    }
                }
            }
        }

        private void listBoxPainter_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Index is -1 when the list has no rows but still paints, so there is no image to
            // draw.
            if (e.Index == -1)
            {
                return;
            }
            e.DrawBackground();

            // 画像だけ
            Image img = (Image)listBoxPainter.Items[e.Index];
            // The banner is stretched into the row minus the inset. A 26-pixel thumbnail is drawn
            // 30 pixels tall, and across the full list width less 4 pixels whatever its aspect
            // ratio.
            e.Graphics.DrawImage(img, e.Bounds.X + ListSpace, e.Bounds.Y + ListSpace, e.Bounds.Width - ListSpace * 2, e.Bounds.Height - ListSpace * 2);

            // プレセレクティブ
            if (e.Index == HotIndex)
            {
                ControlPaint.DrawFocusRectangle(e.Graphics, e.Bounds);
            }
        }

        // スコア追加
        private void pictureRecipe_Click(object sender, EventArgs e)
        {
            // Same 32-rack limit as the Add Score menu item, but this path shows a message instead
            // of being disabled.
            if (AppVp.SettingApp.NumberOfRack < Globals.NumberOfSlot)
            {
                LoadScoreEntry();
            }
            else
            {
                String msg = LocRM.GetString("MessageFullRack");
                MessageBox.Show(msg, this.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        // サイン表示
        private void checkSignature_CheckedChanged(object sender, EventArgs e)
        {
            // 通常は？
            if (!UiLocker.IsLock)
            {
                // サインを作成
                int indexRack = AppVp.SettingApp.IndexRack;
                // The checkbox value is stored only for user changes; during UpdateList the lock
                // skips this write.
                int indexSlot = AppVp.SettingApp.RackIndexSlot[indexRack];
                AppVp.SettingApp.SlotSignature[indexSlot] = checkSignature.Checked;
            }
        }

        #endregion
        // ==============================================================
        #region 追加

        // レギュラーを追加実行
        private void AddRegular(int indexRegularPainter)
        {
            // 追加する
            if (AppVp.SlotAdd(indexRegularPainter))
            {
                // 最後の行を読込む
                AppVp.LoadVpBanner(AppVp.SettingApp.IndexRack);
                // The banner for the rack at IndexRack is loaded after a successful add, and then
                // the list is rebuilt, which also refreshes the painter checkmarks.
                UpdateList();
            }
        }

        // スコアを選んで追加
        private void LoadScoreEntry()
        {
            // 警告
            if (AppVp.SettingApp.IsDoneMessage[Globals.IndexDoneMessageRecipe] == false)
            {
                // メッセージのみ
                FormMessage messageWindow = new FormMessage(LocRM);
                // The notice appears until the user marks it as read. IsDone is read after
                // Dispose, and storing it in IsDoneMessage[0] stops the notice once it is true.
                String title = LocRM.GetString("MessageScoreTitle");
                String message = LocRM.GetString("MessageScoreDescription");
                String reading = LocRM.GetString("MessageReadDone");
                messageWindow.SetMessage(title, message, reading);
                messageWindow.ShowDialog(this);
                messageWindow.Dispose();

                AppVp.SettingApp.IsDoneMessage[Globals.IndexDoneMessageRecipe] = messageWindow.IsDone;
            }

            // デフォ
            if (AppVp.SettingApp.ScoreFolder == null || AppVp.SettingApp.ScoreFolder.Length <= 0)
            {
                string path;
                CoreFileDT.MakePath(out path, CoreFileDT.LocationType.Assets);
                // A null or empty folder falls back to the assets location plus the localized help
                // folder plus recipe.
                AppVp.SettingApp.ScoreFolder = String.Format("{0}\\{1}\\recipe", path, LocRM.GetString("PathHelp"));
            }

            // 開く
            openFileDialogScore.InitialDirectory = AppVp.SettingApp.ScoreFolder;
            openFileDialogScore.Title = LocRM.GetString("TitleOpenScore");
            // The chosen file's folder is remembered as the next InitialDirectory even if loading
            // fails later.
            if (openFileDialogScore.ShowDialog() == DialogResult.OK)
            {
                // The bitmap is loaded before a slot is added, and SlotAdd(-1) creates the rack
                // for a score rather than a built-in painter. ScoreLoad and SlotDelete both act on
                // the rack at IndexRack.
                AppVp.SettingApp.ScoreFolder = Path.GetDirectoryName(openFileDialogScore.FileName);

                // 一時バッファにロード
                Bitmap bitmap = CoreBitmapLayerDT.LoadBitmap(openFileDialogScore.FileName);

                // 追加する
                if (AppVp.SlotAdd(-1))
                {
                    // スコアとして読み込む
                    if (ScoreLoad(bitmap) == false)
                    {
                        // A failed decode removes the rack that was just added. The list is
                        // rebuilt whether the decode succeeded or failed.
                        AppVp.SlotDelete();
                    }
                    UpdateList();
                }
                if (bitmap != null)
                {
                    bitmap.Dispose();
                }
            }
        }

        // スコア読込
        private bool ScoreLoad(Bitmap bitmap)
        {
            // A file that is no picture gives no bitmap, or one that cannot be read, and no score.
            try
            {
                // 一時バッファにコピー
                AppVp.Manager.BitmapScoore.Setup(bitmap.Width, bitmap.Height, 6, false);
                // Copies the loaded bitmap into the manager's buffer, which was just sized to the
                // bitmap's width and height, so the parameterless ScoreLoad can read it. Four
                // layers: the decoder saves the pictures it finds with LayerA as their alpha.
                CoreBitmapLayerDT.Input(AppVp.Manager.BitmapScoore, bitmap, null, 4, 0, null, true);
            }
            catch (System.Exception e)
            {
                Console.WriteLine("exception ScoreLoad:" + e.Message);
                return false;
            }

            // 読込
            return ScoreLoad();
        }

        // スコア読込
        private bool ScoreLoad()
        {
            // Any exception in the decode chain is caught below and turns into false, so the
            // caller deletes the new slot.
            try
            {
                // パスと該当ペインター
                int indexRack = AppVp.SettingApp.IndexRack;
                int indexSlot = AppVp.SettingApp.RackIndexSlot[indexRack];
                // Slot and painter are resolved from the current rack, which is the one SlotAdd
                // created.
                int indexPainter = AppVp.SettingApp.SlotIndexPainter[indexSlot];

                // スコアだけ仮宣言
                bool isDecoded = false;

                // スコアの画像フレームか？
                String message;
                // First stage: the image must be recognised as a score frame before any decoding.
                if (!AppVp.Manager.IsScoreImage())
                {
                    message = LocRM.GetString("MessageIsnotScore");
                    MessageBox.Show(message, this.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // ベース差分スコア
                if (AppVp.Manager.DecodeScore(true) && AppVp.Manager.IsSkeletonModified)
                {
                    // スケルトンが探せない場合はオーバーライドで修正
                    if (AppVp.Manager.Header.BaseAgent.Length > 0)
                    {
                        // If the header names a base agent, it becomes RegularName, an override is
                        // created and the partial decode runs again against that override.
                        AppVp.Manager.RegularName = AppVp.Manager.Header.BaseAgent;
                        AppVp.Manager.CreateOverride();
                        AppVp.Manager.DecodeScore(true);
                    }

                    // The banner is loaded at the end, once the slot is saved: LoadVpBanner reloads
                    // the slot's files (InitOverride), which would drop the decoded recipe and header.
                    // isDecoded is set only when the first partial decode returned true and
                    // IsSkeletonModified was true; any other result leads to the not-full-score
                    // message.
                    isDecoded = true;
                }

                // 通常スコア
                if (!isDecoded)
                {
                    message = LocRM.GetString("MessageIsnotFullScore");
                    MessageBox.Show(message, this.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // 完全デコード
                bool isPerfectDecoded = AppVp.Manager.DecodeScore(false);
                // Second stage: a full decode (false). It fails if it returns false or if the
                // resulting status is Error.
                if (!isPerfectDecoded || AppVp.Manager.ScoreStatus == VpProcScore.SCORE_STATUS.Error)
                {
                    message = LocRM.GetString("MessageInvalidScore");
                    MessageBox.Show(message, this.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                // スコアをアプリ情報に反映
                AppVp.SettingApp.SlotStatus[indexSlot] = SLOT_STATUS.Score;
                // Setting the status to Score makes the license button visible and lets
                // OpenLicense proceed. The signature overlay starts out enabled for a new score.
                AppVp.SettingApp.SlotSignature[indexSlot] = true;

                // スコア情報
                AppVp.SettingApp.ScoreTitle[indexSlot] = AppVp.Manager.Header.Title;
                // Header text fields are copied into the slot's own arrays and indexed by slot, so
                // they stay with the slot whatever its rack position.
                AppVp.SettingApp.ScoreDescription[indexSlot] = AppVp.Manager.Header.Description;
                AppVp.SettingApp.ScoreAuthor[indexSlot] = AppVp.Manager.Header.Author;
                AppVp.SettingApp.ScoreCopyright[indexSlot] = AppVp.Manager.Header.Copyright;
                AppVp.SettingApp.ScoreUrl[indexSlot] = AppVp.Manager.Header.Url;
                AppVp.SettingApp.ScoreBaseAgent[indexSlot] = AppVp.Manager.Header.BaseAgent;

                // 登録状況
                if (AppVp.Manager.ScoreStatus == VpProcScore.SCORE_STATUS.Active)
                {
                    // Active becomes 1 and every other non-error status becomes 0.
                    AppVp.SettingApp.ScoreRegisterd[indexSlot] = 1;
                }
                else
                {
                    AppVp.SettingApp.ScoreRegisterd[indexSlot] = 0;
                }


                // ソースを保存しておく
                AppVp.Manager.SaveSource(AppVp.Manager.GetSlotFilename("Base.vps"));
                // The decoded source is written under two slot file names, Base.vps and OR.vps.
                AppVp.Manager.SaveSource(AppVp.Manager.GetSlotFilename("OR.vps"));

                // オーバーライド生成完了
                AppVp.Manager.IsSkeletonModified = isDecoded;

                // キャッシュを再設定
                AppVp.SetupOverrideVpCache();

                // 最後の行を読込む(ローカルに代入しないとだめ)
                AppVp.LoadVpBanner(indexRack);
                // Success is returned only after the settings, source files, cache and banner have
                // all been updated.
                return true;
            }
            catch (System.Exception e)
            {
                // The failure is only written to the console; no message box is shown for
                // exceptions.
                Console.WriteLine("exception ScoreLoad:" + e.Message);
            }
            return false;
        }


        #endregion
    }
}
