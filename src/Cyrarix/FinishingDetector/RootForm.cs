/*
 * A base form for the program's windows that sets the main icon on load and builds every title
 * itself. Whatever text is assigned is ignored and replaced by the program name, the assembly
 * version and a suffix from GetWindowName.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Cyrarix.FinishingDetector.Properties;

namespace Cyrarix.FinishingDetector
{
	public class RootForm : Form
	{
		private const string sProgName = "DalroTo Finishing Detector";
		public RootForm()
		{
	
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
            Icon = Resources.mainIcon;
		}

        public override string Text {
            get {
                return base.Text;
            }
            set {
                base.Text = string.Format("{0} {1}{2}", 
                    sProgName,
		            // Display product version only.
		            Assembly.GetExecutingAssembly().GetName().Version.ToString(), 
                    GetWindowName());
            }
        }

        /// <summary>
        /// No separator comes before the suffix, so an override must supply its own leading space.
        /// </summary>
        protected virtual string GetWindowName() {
            return "";
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // RootForm
            // 
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Name = "RootForm";
            this.ResumeLayout(false);

        }
	}
}
