namespace Addin.Common.Dialogs
{
    partial class ProductActivationDialog
    {
        /// <summary>
        ///     Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProductActivationDialog));
            this.labelMail = new System.Windows.Forms.Label();
            this.labelLine = new System.Windows.Forms.Label();
            this.labelVersionType = new System.Windows.Forms.Label();
            this.linkLabelBuy = new System.Windows.Forms.LinkLabel();
            this.labelName = new System.Windows.Forms.Label();
            this.labelCompany = new System.Windows.Forms.Label();
            this.labelProductKey = new System.Windows.Forms.Label();
            this.colorDialog1 = new System.Windows.Forms.ColorDialog();
            this.textBoxProductKey = new System.Windows.Forms.TextBox();
            this.textBoxCompany = new System.Windows.Forms.TextBox();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.textBoxMail = new System.Windows.Forms.TextBox();
            this.buttonClose = new System.Windows.Forms.Button();
            this.buttonActivate = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // labelMail
            // 
            this.labelMail.Location = new System.Drawing.Point(-1, 184);
            this.labelMail.Name = "labelMail";
            this.labelMail.Size = new System.Drawing.Size(87, 16);
            this.labelMail.TabIndex = 1;
            this.labelMail.Text = "E-mail address:";
            this.labelMail.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelLine
            // 
            this.labelLine.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.labelLine.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.labelLine.Location = new System.Drawing.Point(-1, 160);
            this.labelLine.Name = "labelLine";
            this.labelLine.Size = new System.Drawing.Size(457, 16);
            this.labelLine.TabIndex = 5;
            this.labelLine.Text = resources.GetString("labelLine.Text");
            this.labelLine.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelVersionType
            // 
            this.labelVersionType.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelVersionType.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelVersionType.Location = new System.Drawing.Point(12, 127);
            this.labelVersionType.Name = "labelVersionType";
            this.labelVersionType.Size = new System.Drawing.Size(417, 16);
            this.labelVersionType.TabIndex = 6;
            this.labelVersionType.Text = "Product is limited to use Free features";
            this.labelVersionType.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // linkLabelBuy
            // 
            this.linkLabelBuy.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.linkLabelBuy.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.linkLabelBuy.Location = new System.Drawing.Point(12, 142);
            this.linkLabelBuy.Name = "linkLabelBuy";
            this.linkLabelBuy.Size = new System.Drawing.Size(416, 15);
            this.linkLabelBuy.TabIndex = 7;
            this.linkLabelBuy.TabStop = true;
            this.linkLabelBuy.Text = "Buy a Product Key";
            this.linkLabelBuy.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelName
            // 
            this.labelName.Location = new System.Drawing.Point(0, 208);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(85, 16);
            this.labelName.TabIndex = 2;
            this.labelName.Text = "Issued to:";
            this.labelName.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelCompany
            // 
            this.labelCompany.Location = new System.Drawing.Point(0, 232);
            this.labelCompany.Name = "labelCompany";
            this.labelCompany.Size = new System.Drawing.Size(84, 16);
            this.labelCompany.TabIndex = 3;
            this.labelCompany.Text = "Company:";
            this.labelCompany.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelProductKey
            // 
            this.labelProductKey.Location = new System.Drawing.Point(0, 256);
            this.labelProductKey.Name = "labelProductKey";
            this.labelProductKey.Size = new System.Drawing.Size(84, 16);
            this.labelProductKey.TabIndex = 8;
            this.labelProductKey.Text = "Product Key:";
            this.labelProductKey.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBoxProductKey
            // 
            this.textBoxProductKey.Location = new System.Drawing.Point(88, 255);
            this.textBoxProductKey.Name = "textBoxProductKey";
            this.textBoxProductKey.Size = new System.Drawing.Size(357, 20);
            this.textBoxProductKey.TabIndex = 3;
            // 
            // textBoxCompany
            // 
            this.textBoxCompany.Location = new System.Drawing.Point(88, 231);
            this.textBoxCompany.Name = "textBoxCompany";
            this.textBoxCompany.Size = new System.Drawing.Size(357, 20);
            this.textBoxCompany.TabIndex = 2;
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(88, 207);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(357, 20);
            this.textBoxName.TabIndex = 1;
            // 
            // textBoxMail
            // 
            this.textBoxMail.Location = new System.Drawing.Point(88, 183);
            this.textBoxMail.Name = "textBoxMail";
            this.textBoxMail.Size = new System.Drawing.Size(357, 20);
            this.textBoxMail.TabIndex = 0;
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(361, 288);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 5;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // buttonActivate
            // 
            this.buttonActivate.Location = new System.Drawing.Point(280, 288);
            this.buttonActivate.Name = "buttonActivate";
            this.buttonActivate.Size = new System.Drawing.Size(75, 23);
            this.buttonActivate.TabIndex = 4;
            this.buttonActivate.Text = "Apply";
            this.buttonActivate.UseVisualStyleBackColor = true;
            this.buttonActivate.Click += new System.EventHandler(this.buttonActivate_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(16, 8);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(422, 110);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // ProductActivationDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(459, 326);
            this.Controls.Add(this.buttonActivate);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.textBoxMail);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.textBoxCompany);
            this.Controls.Add(this.textBoxProductKey);
            this.Controls.Add(this.labelProductKey);
            this.Controls.Add(this.labelCompany);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.labelVersionType);
            this.Controls.Add(this.linkLabelBuy);
            this.Controls.Add(this.labelMail);
            this.Controls.Add(this.labelLine);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProductActivationDialog";
            this.Padding = new System.Windows.Forms.Padding(9);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Product Activation";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label labelMail;
        private System.Windows.Forms.Label labelLine;
        private System.Windows.Forms.Label labelVersionType;
        private System.Windows.Forms.LinkLabel linkLabelBuy;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.Label labelCompany;
        private System.Windows.Forms.Label labelProductKey;
        private System.Windows.Forms.ColorDialog colorDialog1;
        private System.Windows.Forms.TextBox textBoxProductKey;
        private System.Windows.Forms.TextBox textBoxCompany;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.TextBox textBoxMail;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.Button buttonActivate;
    }
}
