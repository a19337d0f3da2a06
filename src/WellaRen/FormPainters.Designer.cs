namespace WellaRen
{
    partial class FormPainters
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormPainters));
            this.picturePainters = new System.Windows.Forms.PictureBox();
            this.timerFlow = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.picturePainters)).BeginInit();
            this.SuspendLayout();
            // 
            // picturePainters
            // 
            resources.ApplyResources(this.picturePainters, "picturePainters");
            this.picturePainters.Name = "picturePainters";
            this.picturePainters.TabStop = false;
            this.picturePainters.Click += new System.EventHandler(this.picturePainters_Click);
            this.picturePainters.MouseLeave += new System.EventHandler(this.picturePainters_MouseLeave);
            this.picturePainters.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picturePainters_MouseMove);
            // 
            // FormPainters
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.picturePainters);
            this.MinimizeBox = false;
            this.Name = "FormPainters";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormPainters_FormClosing);
            this.Shown += new System.EventHandler(this.FormPainters_Shown);
            this.ResizeEnd += new System.EventHandler(this.FormPainters_ResizeEnd);
            this.SizeChanged += new System.EventHandler(this.FormPainters_SizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.picturePainters)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox picturePainters;
        private System.Windows.Forms.Timer timerFlow;
    }
}
