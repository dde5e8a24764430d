/*
 * An about dialog that fills its version label by formatting the label's resource text with the
 * executing assembly's version and shows the main icon once the form loads. A left click on the
 * e-mail link opens a mailto address, and the link's context menu copies the address to the
 * clipboard. The OK button closes the form, and the title comes from the base class.
 */
using Cyrarix.FinishingDetector.Properties;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;

namespace Cyrarix.FinishingDetector
{
	public class InfoForm : RootForm
	{
		private IContainer components;

		private PictureBox pbIcon;

		private Label lPName;

		private Label lCName;

		private Label lPVersion;

		private Label lGeneral;

		private Label label1;

		private Label label2;

		private Label label3;

		private Label label4;

		private Button btnOk;

		private LinkLabel llEmail;

		private ContextMenuStrip msEmail;

	    private ToolStripMenuItem miCopy;

		public InfoForm()
		{
			this.InitializeComponent();
			// The resource text applied by InitializeComponent is the format string, so it must
			// run first and the text needs a {0} placeholder for the version.
			this.lPVersion.Text = string.Format(this.lPVersion.Text, Assembly.GetExecutingAssembly().GetName().Version);
		}

		private void InfoForm_Load(object sender, EventArgs e)
		{
			this.pbIcon.Image = Resources.mainIcon.ToBitmap();
		}

		private void llEmail_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				// Other mouse buttons are ignored here, and the context menu handles right clicks
				// instead.
				Process.Start("mailto:" + (sender as LinkLabel).Text);
			}
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			base.Close();
		}

        private void miCopy_Click(object sender, EventArgs e) {
            // This copies the same address that the link opens.
            Clipboard.SetText(llEmail.Text);
        }

		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(InfoForm));
			this.pbIcon = new PictureBox();
			this.lPName = new Label();
			this.lCName = new Label();
			this.lPVersion = new Label();
			this.lGeneral = new Label();
			this.label1 = new Label();
			this.label2 = new Label();
			this.label3 = new Label();
			this.label4 = new Label();
			this.btnOk = new Button();
			this.llEmail = new LinkLabel();
			this.msEmail = new ContextMenuStrip(this.components);
			this.miCopy = new ToolStripMenuItem();
			((ISupportInitialize)this.pbIcon).BeginInit();
			this.msEmail.SuspendLayout();
			base.SuspendLayout();
			resources.ApplyResources(this.pbIcon, "pbIcon");
			this.pbIcon.Name = "pbIcon";
			this.pbIcon.TabStop = false;
			resources.ApplyResources(this.lPName, "lPName");
			this.lPName.Name = "lPName";
			resources.ApplyResources(this.lCName, "lCName");
			this.lCName.Name = "lCName";
			resources.ApplyResources(this.lPVersion, "lPVersion");
			this.lPVersion.Name = "lPVersion";
			resources.ApplyResources(this.lGeneral, "lGeneral");
			this.lGeneral.Name = "lGeneral";
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			resources.ApplyResources(this.btnOk, "btnOk");
			this.btnOk.Name = "btnOk";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new EventHandler(this.btnOk_Click);
			resources.ApplyResources(this.llEmail, "llEmail");
			this.llEmail.ContextMenuStrip = this.msEmail;
			this.llEmail.Name = "llEmail";
			this.llEmail.TabStop = true;
			this.llEmail.LinkClicked += new LinkLabelLinkClickedEventHandler(this.llEmail_LinkClicked);
            this.msEmail.Items.AddRange(new ToolStripItem[] {
                                                                this.miCopy});
			this.msEmail.Name = "msEmail";
			resources.ApplyResources(this.msEmail, "msEmail");
			this.miCopy.Name = "miCopy";
			resources.ApplyResources(this.miCopy, "miCopy");
            this.miCopy.Click += new EventHandler(this.miCopy_Click);
			resources.ApplyResources(this, "$this");
			base.AutoScaleMode = AutoScaleMode.Font;
			base.Controls.Add(this.llEmail);
			base.Controls.Add(this.btnOk);
			base.Controls.Add(this.label4);
			base.Controls.Add(this.label1);
			base.Controls.Add(this.label2);
			base.Controls.Add(this.label3);
			base.Controls.Add(this.lGeneral);
			base.Controls.Add(this.lPVersion);
			base.Controls.Add(this.lCName);
			base.Controls.Add(this.lPName);
			base.Controls.Add(this.pbIcon);
			base.FormBorderStyle = FormBorderStyle.FixedSingle;
			base.MaximizeBox = false;
			base.Name = "InfoForm";
			base.ShowIcon = false;
			base.ShowInTaskbar = false;
            this.Load += new EventHandler(this.InfoForm_Load);
			((ISupportInitialize)this.pbIcon).EndInit();
			this.msEmail.ResumeLayout(false);
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
