namespace WellaRen
{
    partial class FormMain
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.comboPainter = new System.Windows.Forms.ComboBox();
            this.picturePainterInfo = new System.Windows.Forms.PictureBox();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelParamFocus = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.trackBarP1 = new System.Windows.Forms.TrackBar();
            this.trackBarP2 = new System.Windows.Forms.TrackBar();
            this.trackBarP3 = new System.Windows.Forms.TrackBar();
            this.trackBarP4 = new System.Windows.Forms.TrackBar();
            this.trackBarP5 = new System.Windows.Forms.TrackBar();
            this.labelP1 = new System.Windows.Forms.Label();
            this.labelP2 = new System.Windows.Forms.Label();
            this.labelP3 = new System.Windows.Forms.Label();
            this.labelP4 = new System.Windows.Forms.Label();
            this.labelP5 = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.timerFlow = new System.Windows.Forms.Timer(this.components);
            this.toolTipBalloon = new System.Windows.Forms.ToolTip(this.components);
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.menuStripMain = new System.Windows.Forms.MenuStrip();
            this.menuItemTop = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemPaste = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemView = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemViewMat = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemPaint = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemPainters = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemMaterial = new System.Windows.Forms.ToolStripMenuItem();
            this.sizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuComboLimitX = new System.Windows.Forms.ToolStripComboBox();
            this.menuComboLimitY = new System.Windows.Forms.ToolStripComboBox();
            this.menuItemExe = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemManager = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemHelpBase = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.picturePaintSample = new System.Windows.Forms.PictureBox();
            this.pictureWaitPaint = new System.Windows.Forms.PictureBox();
            this.toolTipMain = new System.Windows.Forms.ToolTip(this.components);
            this.openFileDialogInput = new System.Windows.Forms.OpenFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.picturePainterInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarP1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarP2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarP3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarP4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarP5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.menuStripMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picturePaintSample)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureWaitPaint)).BeginInit();
            this.SuspendLayout();
            // 
            // comboPainter
            // 
            resources.ApplyResources(this.comboPainter, "comboPainter");
            this.comboPainter.Cursor = System.Windows.Forms.Cursors.Hand;
            this.comboPainter.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboPainter.DropDownHeight = 768;
            this.comboPainter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboPainter.FormattingEnabled = true;
            this.comboPainter.Name = "comboPainter";
            this.comboPainter.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboPainter_DrawItem);
            this.comboPainter.SelectedIndexChanged += new System.EventHandler(this.comboPainter_SelectedIndexChanged);
            // 
            // picturePainterInfo
            // 
            resources.ApplyResources(this.picturePainterInfo, "picturePainterInfo");
            this.picturePainterInfo.Cursor = System.Windows.Forms.Cursors.Hand;
            this.picturePainterInfo.Name = "picturePainterInfo";
            this.picturePainterInfo.TabStop = false;
            this.picturePainterInfo.Click += new System.EventHandler(this.picturePainterInfo_Click);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.BackColor = System.Drawing.Color.White;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // labelParamFocus
            // 
            resources.ApplyResources(this.labelParamFocus, "labelParamFocus");
            this.labelParamFocus.Name = "labelParamFocus";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // trackBarP1
            // 
            resources.ApplyResources(this.trackBarP1, "trackBarP1");
            this.trackBarP1.LargeChange = 10;
            this.trackBarP1.Maximum = 100;
            this.trackBarP1.Name = "trackBarP1";
            this.trackBarP1.TickFrequency = 50;
            this.trackBarP1.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarP1.ValueChanged += new System.EventHandler(this.trackBarP1_ValueChanged);
            // 
            // trackBarP2
            // 
            resources.ApplyResources(this.trackBarP2, "trackBarP2");
            this.trackBarP2.LargeChange = 10;
            this.trackBarP2.Maximum = 100;
            this.trackBarP2.Name = "trackBarP2";
            this.trackBarP2.TickFrequency = 50;
            this.trackBarP2.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarP2.ValueChanged += new System.EventHandler(this.trackBarP2_ValueChanged);
            // 
            // trackBarP3
            // 
            resources.ApplyResources(this.trackBarP3, "trackBarP3");
            this.trackBarP3.LargeChange = 10;
            this.trackBarP3.Maximum = 100;
            this.trackBarP3.Name = "trackBarP3";
            this.trackBarP3.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarP3.ValueChanged += new System.EventHandler(this.trackBarP3_ValueChanged);
            // 
            // trackBarP4
            // 
            resources.ApplyResources(this.trackBarP4, "trackBarP4");
            this.trackBarP4.LargeChange = 10;
            this.trackBarP4.Maximum = 100;
            this.trackBarP4.Name = "trackBarP4";
            this.trackBarP4.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarP4.ValueChanged += new System.EventHandler(this.trackBarP4_ValueChanged);
            // 
            // trackBarP5
            // 
            resources.ApplyResources(this.trackBarP5, "trackBarP5");
            this.trackBarP5.LargeChange = 10;
            this.trackBarP5.Maximum = 100;
            this.trackBarP5.Name = "trackBarP5";
            this.trackBarP5.TickFrequency = 5;
            this.trackBarP5.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarP5.ValueChanged += new System.EventHandler(this.trackBarP5_ValueChanged);
            // 
            // labelP1
            // 
            resources.ApplyResources(this.labelP1, "labelP1");
            this.labelP1.Name = "labelP1";
            // 
            // labelP2
            // 
            resources.ApplyResources(this.labelP2, "labelP2");
            this.labelP2.Name = "labelP2";
            // 
            // labelP3
            // 
            resources.ApplyResources(this.labelP3, "labelP3");
            this.labelP3.Name = "labelP3";
            // 
            // labelP4
            // 
            resources.ApplyResources(this.labelP4, "labelP4");
            this.labelP4.Name = "labelP4";
            // 
            // labelP5
            // 
            resources.ApplyResources(this.labelP5, "labelP5");
            this.labelP5.Name = "labelP5";
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.BackColor = System.Drawing.Color.White;
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // toolTipBalloon
            // 
            this.toolTipBalloon.IsBalloon = true;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // menuStripMain
            // 
            this.menuStripMain.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.menuStripMain, "menuStripMain");
            this.menuStripMain.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.menuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemTop,
            this.menuItemEdit,
            this.menuItemView,
            this.menuItemPaint,
            this.menuItemHelpBase});
            this.menuStripMain.Name = "menuStripMain";
            // 
            // menuItemTop
            // 
            this.menuItemTop.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemOpen});
            this.menuItemTop.Name = "menuItemTop";
            this.menuItemTop.Padding = new System.Windows.Forms.Padding(4, 0, 4, 4);
            resources.ApplyResources(this.menuItemTop, "menuItemTop");
            // 
            // menuItemOpen
            // 
            this.menuItemOpen.Name = "menuItemOpen";
            resources.ApplyResources(this.menuItemOpen, "menuItemOpen");
            this.menuItemOpen.Click += new System.EventHandler(this.menuItemOpen_Click);
            // 
            // menuItemEdit
            // 
            this.menuItemEdit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemPaste});
            this.menuItemEdit.Name = "menuItemEdit";
            resources.ApplyResources(this.menuItemEdit, "menuItemEdit");
            // 
            // menuItemPaste
            // 
            this.menuItemPaste.Name = "menuItemPaste";
            resources.ApplyResources(this.menuItemPaste, "menuItemPaste");
            this.menuItemPaste.Click += new System.EventHandler(this.menuItemPaste_Click);
            // 
            // menuItemView
            // 
            this.menuItemView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemViewMat});
            this.menuItemView.Name = "menuItemView";
            resources.ApplyResources(this.menuItemView, "menuItemView");
            // 
            // menuItemViewMat
            // 
            this.menuItemViewMat.Name = "menuItemViewMat";
            resources.ApplyResources(this.menuItemViewMat, "menuItemViewMat");
            this.menuItemViewMat.Click += new System.EventHandler(this.menuItemViewMat_Click);
            // 
            // menuItemPaint
            // 
            this.menuItemPaint.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemPainters,
            this.menuItemMaterial,
            this.sizeToolStripMenuItem,
            this.menuItemExe,
            this.toolStripSeparator1,
            this.menuItemManager});
            this.menuItemPaint.Name = "menuItemPaint";
            resources.ApplyResources(this.menuItemPaint, "menuItemPaint");
            // 
            // menuItemPainters
            // 
            this.menuItemPainters.Name = "menuItemPainters";
            resources.ApplyResources(this.menuItemPainters, "menuItemPainters");
            this.menuItemPainters.Click += new System.EventHandler(this.menuItemPainters_Click);
            // 
            // menuItemMaterial
            // 
            this.menuItemMaterial.Name = "menuItemMaterial";
            resources.ApplyResources(this.menuItemMaterial, "menuItemMaterial");
            this.menuItemMaterial.Click += new System.EventHandler(this.menuItemMaterial_Click);
            // 
            // sizeToolStripMenuItem
            // 
            this.sizeToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuComboLimitX,
            this.menuComboLimitY});
            this.sizeToolStripMenuItem.Name = "sizeToolStripMenuItem";
            resources.ApplyResources(this.sizeToolStripMenuItem, "sizeToolStripMenuItem");
            this.sizeToolStripMenuItem.DropDownOpened += new System.EventHandler(this.sizeToolStripMenuItem_DropDownOpened);
            // 
            // menuComboLimitX
            // 
            this.menuComboLimitX.Items.AddRange(new object[] {
            resources.GetString("menuComboLimitX.Items"),
            resources.GetString("menuComboLimitX.Items1"),
            resources.GetString("menuComboLimitX.Items2"),
            resources.GetString("menuComboLimitX.Items3"),
            resources.GetString("menuComboLimitX.Items4")});
            this.menuComboLimitX.Name = "menuComboLimitX";
            resources.ApplyResources(this.menuComboLimitX, "menuComboLimitX");
            this.menuComboLimitX.TextChanged += new System.EventHandler(this.menuComboLimitX_TextChanged);
            // 
            // menuComboLimitY
            // 
            this.menuComboLimitY.Items.AddRange(new object[] {
            resources.GetString("menuComboLimitY.Items"),
            resources.GetString("menuComboLimitY.Items1"),
            resources.GetString("menuComboLimitY.Items2"),
            resources.GetString("menuComboLimitY.Items3"),
            resources.GetString("menuComboLimitY.Items4")});
            this.menuComboLimitY.Name = "menuComboLimitY";
            resources.ApplyResources(this.menuComboLimitY, "menuComboLimitY");
            this.menuComboLimitY.TextChanged += new System.EventHandler(this.menuComboLimitY_TextChanged);
            // 
            // menuItemExe
            // 
            this.menuItemExe.Name = "menuItemExe";
            resources.ApplyResources(this.menuItemExe, "menuItemExe");
            this.menuItemExe.Click += new System.EventHandler(this.menuItemExe_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // menuItemManager
            // 
            this.menuItemManager.Name = "menuItemManager";
            resources.ApplyResources(this.menuItemManager, "menuItemManager");
            this.menuItemManager.Click += new System.EventHandler(this.menuItemManager_Click);
            // 
            // menuItemHelpBase
            // 
            this.menuItemHelpBase.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemHelp});
            this.menuItemHelpBase.Name = "menuItemHelpBase";
            resources.ApplyResources(this.menuItemHelpBase, "menuItemHelpBase");
            // 
            // menuItemHelp
            // 
            this.menuItemHelp.Name = "menuItemHelp";
            resources.ApplyResources(this.menuItemHelp, "menuItemHelp");
            this.menuItemHelp.Click += new System.EventHandler(this.menuItemHelp_Click);
            // 
            // picturePaintSample
            // 
            resources.ApplyResources(this.picturePaintSample, "picturePaintSample");
            this.picturePaintSample.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picturePaintSample.Name = "picturePaintSample";
            this.picturePaintSample.TabStop = false;
            this.picturePaintSample.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picturePaintSample_MouseDown);
            this.picturePaintSample.MouseLeave += new System.EventHandler(this.picturePaintSample_MouseLeave);
            this.picturePaintSample.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picturePaintSample_MouseMove);
            this.picturePaintSample.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picturePaintSample_MouseUp);
            // 
            // pictureWaitPaint
            // 
            this.pictureWaitPaint.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.pictureWaitPaint, "pictureWaitPaint");
            this.pictureWaitPaint.Name = "pictureWaitPaint";
            this.pictureWaitPaint.TabStop = false;
            // 
            // openFileDialogInput
            // 
            resources.ApplyResources(this.openFileDialogInput, "openFileDialogInput");
            // 
            // FormMain
            // 
            this.AllowDrop = true;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.pictureWaitPaint);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.picturePaintSample);
            this.Controls.Add(this.labelP5);
            this.Controls.Add(this.labelP4);
            this.Controls.Add(this.labelP3);
            this.Controls.Add(this.labelP2);
            this.Controls.Add(this.labelP1);
            this.Controls.Add(this.trackBarP5);
            this.Controls.Add(this.trackBarP4);
            this.Controls.Add(this.trackBarP3);
            this.Controls.Add(this.trackBarP2);
            this.Controls.Add(this.trackBarP1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.labelParamFocus);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.picturePainterInfo);
            this.Controls.Add(this.comboPainter);
            this.Controls.Add(this.menuStripMain);
            this.MainMenuStrip = this.menuStripMain;
            this.Name = "FormMain";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.Shown += new System.EventHandler(this.FormMain_Shown);
            this.ResizeEnd += new System.EventHandler(this.FormMain_ResizeEnd);
            this.SizeChanged += new System.EventHandler(this.FormMain_SizeChanged);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.FormMain_DragDrop);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.FormMain_DragEnter);
            ((System.ComponentModel.ISupportInitialize)(this.picturePainterInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarP1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarP2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarP3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarP4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarP5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.menuStripMain.ResumeLayout(false);
            this.menuStripMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picturePaintSample)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureWaitPaint)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ComboBox comboPainter;
        private System.Windows.Forms.PictureBox picturePainterInfo;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelParamFocus;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TrackBar trackBarP1;
        private System.Windows.Forms.TrackBar trackBarP2;
        private System.Windows.Forms.TrackBar trackBarP3;
        private System.Windows.Forms.TrackBar trackBarP4;
        private System.Windows.Forms.TrackBar trackBarP5;
        private System.Windows.Forms.Label labelP1;
        private System.Windows.Forms.Label labelP2;
        private System.Windows.Forms.Label labelP3;
        private System.Windows.Forms.Label labelP4;
        private System.Windows.Forms.Label labelP5;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Timer timerFlow;
        private System.Windows.Forms.ToolTip toolTipBalloon;
        private System.Windows.Forms.ToolTip toolTipMain;
        private System.Windows.Forms.OpenFileDialog openFileDialogInput;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.MenuStrip menuStripMain;
        private System.Windows.Forms.ToolStripMenuItem menuItemTop;
        private System.Windows.Forms.ToolStripMenuItem menuItemOpen;
        private System.Windows.Forms.PictureBox picturePaintSample;
        private System.Windows.Forms.PictureBox pictureWaitPaint;
        private System.Windows.Forms.ToolStripMenuItem menuItemPaint;
        private System.Windows.Forms.ToolStripMenuItem menuItemPainters;
        private System.Windows.Forms.ToolStripMenuItem menuItemMaterial;
        private System.Windows.Forms.ToolStripMenuItem menuItemManager;
        private System.Windows.Forms.ToolStripMenuItem menuItemEdit;
        private System.Windows.Forms.ToolStripMenuItem menuItemPaste;
        private System.Windows.Forms.ToolStripMenuItem menuItemHelpBase;
        private System.Windows.Forms.ToolStripMenuItem menuItemHelp;
        private System.Windows.Forms.ToolStripMenuItem menuItemView;
        private System.Windows.Forms.ToolStripMenuItem menuItemViewMat;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem sizeToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox menuComboLimitX;
        private System.Windows.Forms.ToolStripComboBox menuComboLimitY;
        private System.Windows.Forms.ToolStripMenuItem menuItemExe;
    }
}
