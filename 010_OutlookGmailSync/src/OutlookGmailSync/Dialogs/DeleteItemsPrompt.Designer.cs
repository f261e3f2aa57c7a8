using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Shared.Constants;

namespace OutlookGmailSync.Dialogs
{
    partial class DeleteItemsPrompt: FormOnFront
    {
        /// <summary>
        /// Holds designer-created components; Dispose releases it only when disposing and it is not
        /// null.
        /// </summary>
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// btnCancel doubles as CancelButton, so Escape also closes with Cancel. With ControlBox
        /// off, Yes, No and Escape are the only ways to close.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeleteItemsPrompt));
            this.chbApplyToAll = new System.Windows.Forms.CheckBox();
            this.chbDontShowAgain = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.listViewItems = new System.Windows.Forms.ListView();
            this.fullname = new System.Windows.Forms.ColumnHeader();
            this.action = new System.Windows.Forms.ColumnHeader();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // chbApplyToAll
            //
            this.chbApplyToAll.AutoSize = true;
            this.chbApplyToAll.Location = new System.Drawing.Point(12, 160);
            this.chbApplyToAll.Name = "chbApplyToAll";
            this.chbApplyToAll.Size = new System.Drawing.Size(77, 17);
            this.chbApplyToAll.TabIndex = 0;
            this.chbApplyToAll.Text = "Apply to all";
            this.chbApplyToAll.UseVisualStyleBackColor = true;
            this.chbApplyToAll.CheckedChanged += new System.EventHandler(this.chbApplyToAll_CheckedChanged);
            //
            // chbDontShowAgain
            //
            this.chbDontShowAgain.AutoSize = true;
            this.chbDontShowAgain.Location = new System.Drawing.Point(12, 183);
            this.chbDontShowAgain.Name = "chbDontShowAgain";
            this.chbDontShowAgain.Size = new System.Drawing.Size(158, 17);
            this.chbDontShowAgain.TabIndex = 1;
            this.chbDontShowAgain.Text = "Don't show this dialog again";
            this.chbDontShowAgain.UseVisualStyleBackColor = true;
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(315, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "The following items exist at destination but do not exist at source. ";
            //
            // listViewItems
            //
            this.listViewItems.CheckBoxes = true;
            this.listViewItems.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.fullname,
            this.action});
            this.listViewItems.Location = new System.Drawing.Point(12, 38);
            this.listViewItems.Name = "listViewItems";
            this.listViewItems.Size = new System.Drawing.Size(389, 116);
            this.listViewItems.TabIndex = 3;
            this.listViewItems.UseCompatibleStateImageBehavior = false;
            this.listViewItems.View = System.Windows.Forms.View.Details;
            //
            // fullname
            //
            this.fullname.Text = "Full name";
            //
            // action
            //
            this.action.Text = "Action";
            //
            // btnOK
            //
            this.btnOK.Location = new System.Drawing.Point(245, 177);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "Yes";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            //
            // btnCancel
            //
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(326, 177);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "No";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(384, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Please check the items you want to delete and click Yes to confirm the deletion.";
            //
            // DeleteItemsPrompt
            //
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(413, 212);
            this.ControlBox = false;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.listViewItems);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.chbDontShowAgain);
            this.Controls.Add(this.chbApplyToAll);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeleteItemsPrompt";
            this.RightToLeftLayout = true;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox chbApplyToAll;
        private System.Windows.Forms.CheckBox chbDontShowAgain;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView listViewItems;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ColumnHeader fullname;
        private System.Windows.Forms.ColumnHeader action;
    }
}
