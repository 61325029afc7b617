/*
 * Builds the About dialog. The constructor lets the designer code create the controls and then
 * fills in the caption, the logo, the product name and a version line. That line is made from the
 * executing assembly's version and the last-write date of its file. Clicking the support link asks
 * the system to open a fixed support address and shows an error box if that fails. OK closes the
 * dialog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ixsaLia.Windows.Shell;

namespace hm_sec_cen_search_tool
{
	public partial class fmAbout : System.Windows.Forms.Form
	{
		private const string URL_PRODUCTSUPPORT = "https://support.example.com/";

		//------------------------------------------------------------------------------
		public fmAbout()
		{
			// Must come first, because every control filled below is created in this call.
			InitializeComponent();

			Assembly assembly = Assembly.GetExecutingAssembly();
			this.Text = String.Format(hm_sec_cen_search_tool.Properties.UIStrings.CaptionAboutProductName, DisplayNames.ProductName);
			this.pictureBoxLogo.Image = hm_sec_cen_search_tool.Properties.UIStrings.ImageManufacturerLogo;
			this.labelProductName.Text = DisplayNames.ProductName;
			// The release date is the day the program was built.
			this.labelVersion.Text = String.Format(hm_sec_cen_search_tool.Properties.UIStrings.CaptionVersionAndReleaseDate, assembly.GetName().Version, File.GetLastWriteTime(assembly.Location).ToShortDateString());
			this.linkLabelSupport.Text = hm_sec_cen_search_tool.Properties.UIStrings.CaptionURLProductSupport;
		}

		//------------------------------------------------------------------------------
		private void linkLabelSupport_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				// Any exception thrown while starting the address is caught below, so it never
				// escapes the link's event handler.
				Process.Start(URL_PRODUCTSUPPORT);
			}
			catch (Exception)
			{
				MessageBox.Show(String.Format(hm_sec_cen_search_tool.Properties.UIStrings.CannotOpen, URL_PRODUCTSUPPORT), hm_sec_cen_search_tool.Properties.UIStrings.CaptionErrorMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		//------------------------------------------------------------------------------
		private void buttonOK_Click(object sender, EventArgs e)
		{
			Close();
		}
	}
}
