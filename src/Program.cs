/*
 * Entry point: turns on visual styles and the newer text rendering, then runs a MainForm's message
 * loop until that form closes.
 */
using System;
using System.Windows.Forms;

namespace hm_sec_cen_search_tool
{
	static class Program
	{
		//------------------------------------------------------------------------------
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new MainForm());
		}
	}
}
