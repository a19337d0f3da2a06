namespace WellaRen
{
}

namespace WellaRen
{
	partial class FormImage
	{
		/// <summary>
		/// Required designer variable
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Release the resources in use
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormImage));
			this.pictureMain = new System.Windows.Forms.PictureBox();
			this.panelMain = new System.Windows.Forms.Panel();
			this.saveFileDialogPaint = new System.Windows.Forms.SaveFileDialog();
			this.menuStripMain = new System.Windows.Forms.MenuStrip();
			this.menuItemFile = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemSave = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuItemPrint = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemEdit = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemCopy = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemView = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemZoom = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemHelpBase = new System.Windows.Forms.ToolStripMenuItem();
			this.menuItemHelp = new System.Windows.Forms.ToolStripMenuItem();
			((System.ComponentModel.ISupportInitialize)(this.pictureMain)).BeginInit();
			this.panelMain.SuspendLayout();
			this.menuStripMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// pictureMain
			// 
			this.pictureMain.Cursor = System.Windows.Forms.Cursors.Hand;
			resources.ApplyResources(this.pictureMain, "pictureMain");
			this.pictureMain.Name = "pictureMain";
			this.pictureMain.TabStop = false;
			this.pictureMain.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureMain_MouseDown);
			this.pictureMain.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureMain_MouseMove);
			this.pictureMain.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureMain_MouseUp);
			// 
			// panelMain
			// 
			resources.ApplyResources(this.panelMain, "panelMain");
			this.panelMain.Controls.Add(this.pictureMain);
			this.panelMain.Name = "panelMain";
			// 
			// saveFileDialogPaint
			// 
			resources.ApplyResources(this.saveFileDialogPaint, "saveFileDialogPaint");
			// 
			// menuStripMain
			// 
			this.menuStripMain.BackColor = System.Drawing.Color.White;
			this.menuStripMain.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.menuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.menuItemFile,
			this.menuItemEdit,
			this.menuItemView,
			this.menuItemHelpBase});
			resources.ApplyResources(this.menuStripMain, "menuStripMain");
			this.menuStripMain.Name = "menuStripMain";
			// 
			// menuItemFile
			// 
			this.menuItemFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.MenuItemSave,
			this.MenuItemPrint});
			this.menuItemFile.Name = "menuItemFile";
			resources.ApplyResources(this.menuItemFile, "menuItemFile");
			// 
			// MenuItemSave
			// 
			this.MenuItemSave.Name = "MenuItemSave";
			resources.ApplyResources(this.MenuItemSave, "MenuItemSave");
			this.MenuItemSave.Click += new System.EventHandler(this.MenuItemSave_Click);
			// 
			// MenuItemPrint
			// 
			this.MenuItemPrint.Name = "MenuItemPrint";
			resources.ApplyResources(this.MenuItemPrint, "MenuItemPrint");
			this.MenuItemPrint.Click += new System.EventHandler(this.MenuItemPrint_Click);
			// 
			// menuItemEdit
			// 
			this.menuItemEdit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.menuItemCopy});
			this.menuItemEdit.Name = "menuItemEdit";
			resources.ApplyResources(this.menuItemEdit, "menuItemEdit");
			// 
			// menuItemCopy
			// 
			this.menuItemCopy.Name = "menuItemCopy";
			resources.ApplyResources(this.menuItemCopy, "menuItemCopy");
			this.menuItemCopy.Click += new System.EventHandler(this.menuItemCopy_Click);
			// 
			// menuItemView
			// 
			this.menuItemView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.menuItemZoom});
			this.menuItemView.Name = "menuItemView";
			resources.ApplyResources(this.menuItemView, "menuItemView");
			// 
			// menuItemZoom
			// 
			this.menuItemZoom.Name = "menuItemZoom";
			resources.ApplyResources(this.menuItemZoom, "menuItemZoom");
			this.menuItemZoom.Click += new System.EventHandler(this.MenuItemZoom_Click);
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
			// FormImage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.panelMain);
			this.Controls.Add(this.menuStripMain);
			this.MainMenuStrip = this.menuStripMain;
			this.Name = "FormImage";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormImage_FormClosed);
			this.Shown += new System.EventHandler(this.FormImage_Shown);
			this.Resize += new System.EventHandler(this.FormImage_Resize);
			((System.ComponentModel.ISupportInitialize)(this.pictureMain)).EndInit();
			this.panelMain.ResumeLayout(false);
			this.panelMain.PerformLayout();
			this.menuStripMain.ResumeLayout(false);
			this.menuStripMain.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.PictureBox pictureMain;
		private System.Windows.Forms.Panel panelMain;
		private System.Windows.Forms.SaveFileDialog saveFileDialogPaint;
		private System.Windows.Forms.MenuStrip menuStripMain;
		private System.Windows.Forms.ToolStripMenuItem menuItemFile;
		private System.Windows.Forms.ToolStripMenuItem MenuItemSave;
		private System.Windows.Forms.ToolStripMenuItem MenuItemPrint;
		private System.Windows.Forms.ToolStripMenuItem menuItemView;
		private System.Windows.Forms.ToolStripMenuItem menuItemZoom;
		private System.Windows.Forms.ToolStripMenuItem menuItemEdit;
		private System.Windows.Forms.ToolStripMenuItem menuItemCopy;
		private System.Windows.Forms.ToolStripMenuItem menuItemHelpBase;
		private System.Windows.Forms.ToolStripMenuItem menuItemHelp;
	}
}
