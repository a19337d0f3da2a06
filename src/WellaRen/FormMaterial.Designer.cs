namespace WellaRen
{
    partial class FormMaterial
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMaterial));
            this.pictureMaterial = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureMaterial)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureMaterial
            // 
            resources.ApplyResources(this.pictureMaterial, "pictureMaterial");
            this.pictureMaterial.Name = "pictureMaterial";
            this.pictureMaterial.TabStop = false;
            this.pictureMaterial.Click += new System.EventHandler(this.pictureMaterial_Click);
            this.pictureMaterial.MouseLeave += new System.EventHandler(this.pictureMaterial_MouseLeave);
            this.pictureMaterial.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pictureMaterial_MouseMove);
            // 
            // FormMaterial
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.pictureMaterial);
            this.MinimizeBox = false;
            this.Name = "FormMaterial";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMaterial_FormClosing);
            this.Shown += new System.EventHandler(this.FormMaterial_Shown);
            this.SizeChanged += new System.EventHandler(this.FormMaterial_SizeChanged);
            this.Resize += new System.EventHandler(this.FormMaterial_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.pictureMaterial)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox pictureMaterial;
    }
}
