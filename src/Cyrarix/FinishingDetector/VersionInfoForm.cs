/*
 * A modal information box with the system information icon, a message and a clickable link. The
 * static Show sets the caption, message and link, blocks in ShowDialog until OK closes the dialog,
 * then disposes the icon bitmap and the form.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Cyrarix.FinishingDetector {
    public class VersionInfoForm : Form {
        private IContainer components;
        private Label lText;
        private Button btnOk;
        private LinkLabel llLink;
        private PictureBox pbIcon;

        public VersionInfoForm() {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, EventArgs e) {
            Close();
        }

        public static void Show(string caption, string message, string link) {
            var v = new VersionInfoForm();
            v.lText.Text = message;
            v.llLink.Text = link;
            v.Text = caption;
            v.pbIcon.Image = SystemIcons.Information.ToBitmap();
            v.ShowDialog();
            // The bitmap made by ToBitmap is not in components, so it is disposed here after the
            // dialog closes.
            v.pbIcon.Image.Dispose();
            v.Dispose();
        }

        private void llLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            // The link text goes straight to the shell, so it opens with whatever handles that
            // kind of address.
            System.Diagnostics.Process.Start((sender as LinkLabel).Text);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.lText = new Label();
            this.btnOk = new Button();
            this.llLink = new LinkLabel();
            this.pbIcon = new PictureBox();
            ((ISupportInitialize)this.pbIcon).BeginInit();
            this.SuspendLayout();
            // 
            // lText
            // 
            this.lText.Location = new Point(66, 12);
            this.lText.Name = "lText";
            this.lText.Size = new Size(384, 64);
            this.lText.TabIndex = 0;
            this.lText.Text = "label1";
            // 
            // btnOk
            // 
            this.btnOk.Location = new Point(391, 98);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // 
            // llLink
            // 
            this.llLink.AutoSize = true;
            this.llLink.Location = new Point(66, 76);
            this.llLink.Name = "llLink";
            this.llLink.Size = new Size(55, 13);
            this.llLink.TabIndex = 2;
            this.llLink.TabStop = true;
            this.llLink.Text = "linkLabel1";
            this.llLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.llLink_LinkClicked);
            // 
            // pbIcon
            // 
            this.pbIcon.Location = new Point(28, 21);
            this.pbIcon.Name = "pbIcon";
            this.pbIcon.Size = new Size(32, 32);
            this.pbIcon.TabIndex = 3;
            this.pbIcon.TabStop = false;
            // 
            // VersionInfoForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(478, 133);
            this.Controls.Add(this.pbIcon);
            this.Controls.Add(this.llLink);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.lText);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VersionInfoForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Information";
            ((ISupportInitialize)this.pbIcon).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
