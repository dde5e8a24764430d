/*
 * Starts the Windows Forms program: it sets up logging and the UI culture, then shows the info
 * window until it is closed.
 */
using System;
using System.Windows.Forms;
using DalroTo.Common.Localization;
using DalroTo.Common.Logging;

namespace Cyrarix.FinishingDetector
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			DbgLog.GetInstance().Initialize();
			VallaLia.SetCurrentUICulture(false);
			Application.EnableVisualStyles();
			Application.Run(new InfoForm());
		}
	}
}
