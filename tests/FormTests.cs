/*
 * Tests MainForm's start-up texts, its reading of config.xml from the working directory,
 * DeviceData and the About dialog. WithConfig makes a fresh temporary folder that holds an
 * optional config and the named files, each file holding its own name as text, and starts the form
 * there. Each test therefore sees only the files it asks for. Entries flattens the form's private
 * configData list into type|filename|description|transfermode|version strings for exact
 * comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace hm_sec_cen_search_tool.Tests
{
	public class FormTests
	{
		[Fact]
		public void StartShowsTheCaptionsAndSearches()
		{
			using (new Device(Device.IP1, "SN1", "1.1.0"))
			using (var host = new FormHost())
			{
				FormHost.WaitFor(() => host.Rows.Length == 1, 5);
				Assert.Equal("HM-Sec-Cen - Search and Update", host.Ui(() => host.Form.Text));
				string[] buttons = { "buttonSearch", "buttonUpdate", "buttonCloseWindow", "buttonTransfer", "buttonFirmwareupdate", "buttonGotoBootloader", "buttonEraseFlash" };
				Assert.Equal(new[] { "Search", "Update", "Close", "Transfer", "Firmware update", "Goto bootloader", "Erase flash" }, host.Ui(() => buttons.Select(b => host.Field<Button>(b).Text).ToArray()));
				Assert.Equal(new[] { "&File", "&Help" }, host.Ui(() => host.Field<MenuStrip>("menuStrip1").Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray()));
				Assert.Equal(new[] { "Device serial number", "IP address", "Device name", "Firmware version", "Device Mode" }, host.Ui(() => host.Form.listViewDevices.Columns.Cast<ColumnHeader>().Select(c => c.Text).ToArray()));
				// With the test output folder as the working directory, the shipped config and
				// files are present, so Transfer is expected to be enabled.
				Assert.True(host.Ui(() => host.Field<Button>("buttonTransfer").Enabled));
				Assert.Empty(host.TakeMessages());
			}
		}

		private static FormHost WithConfig(string config, params string[] files)
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			if (config != null)
			{
				// A null config writes no config.xml at all, and NoConfigWarnsAndDisablesTransfer
				// relies on that.
				File.WriteAllText(Path.Combine(folder, "config.xml"), config);
			}
			foreach (string file in files)
			{
				File.WriteAllText(Path.Combine(folder, file), file);
			}
			return new FormHost(folder);
		}

		private static string[] Entries(FormHost host)
		{
			return host.Field<List<ConfigData>>("configData").Select(c => string.Join("|", c.type, c.filename, c.description, c.transfermode, c.version)).ToArray();
		}

		[Fact]
		public void ConfigEntriesAreReadAndUnknownElementsIgnored()
		{
			// The unknown element is skipped and document order is kept. An attribute that is
			// missing, such as the version on the sound entry, reads as an empty field.
			using (var host = WithConfig("<config><sound file='a.wav' description='Sound' transfermode='tftp'/><other file='a.wav'/><firmware file='fw.bin' description='Image' transfermode='bootloader' version='2.0'/></config>", "a.wav", "fw.bin"))
			{
				Assert.Equal(new[] { "sound|a.wav|Sound|tftp|", "firmware|fw.bin|Image|bootloader|2.0" }, Entries(host));
				Assert.Empty(host.TakeMessages());
			}
		}

		[Fact]
		public void ConfigUnderAnotherRootLoadsNothing()
		{
			// Only a config root is read. Under any other root nothing loads, and Transfer is
			// disabled.
			using (var host = WithConfig("<settings><sound file='a.wav' transfermode='tftp'/></settings>", "a.wav"))
			{
				Assert.Empty(Entries(host));
				Assert.False(host.Ui(() => host.Field<Button>("buttonTransfer").Enabled));
			}
		}

		[Fact]
		public void MissingFilesAreDroppedWithOneWarning()
		{
			// Two entries name missing files. Both are dropped, yet only one warning is expected,
			// and the missing description of the kept entry reads as empty.
			using (var host = WithConfig("<config><sound file='gone.wav' transfermode='tftp'/><sound file='a.wav' transfermode='tftp'/><firmware file='gone.bin' transfermode='bootloader'/></config>", "a.wav"))
			{
				Assert.Equal(new[] { "sound|a.wav||tftp|" }, Entries(host));
				Assert.Equal(new[] { "Cannot read resource file." }, host.TakeMessages());
			}
		}

		[Fact]
		public void NoConfigWarnsAndDisablesTransfer()
		{
			using (var host = WithConfig(null))
			{
				Assert.Empty(Entries(host));
				Assert.Equal(new[] { "Cannot read configuration file." }, host.TakeMessages());
				Assert.False(host.Ui(() => host.Field<Button>("buttonTransfer").Enabled));
			}
		}

		[Theory]
		[InlineData("Application", DEVICEMODE.APPLICATION)]
		[InlineData("Update", DEVICEMODE.APPLICATION_UPDATE)]
		[InlineData("Bootloader", DEVICEMODE.BOOTLOADER)]
		[InlineData("Erasing", DEVICEMODE.ERASING)]
		[InlineData("Erased", DEVICEMODE.ERASED)]
		internal void DeviceDataReadsTheRow(string mode, DEVICEMODE expected)
		{
			// The mode text sits in the fifth column, where the constructor is expected to find
			// it.
			var data = new DeviceData(new ListViewItem(new[] { "SN1", "10.0.0.5", "host", "1.0", mode }));
			Assert.Equal("SN1", data.Serial);
			Assert.Equal("10.0.0.5", data.IP);
			Assert.Equal(expected, data.Mode);
		}

		[Fact]
		public void AboutShowsTheProductNameAndCloses()
		{
			using (var host = new FormHost())
			{
				// Opens the About dialog through the Help menu, then finds it among the open
				// forms. It must be the only About dialog open.
				host.Ui(() => { host.Field<ToolStripMenuItem>("miHelpAbout").PerformClick(); return 0; });
				fmAbout about = host.Ui(() => Application.OpenForms.OfType<fmAbout>().Single());
				string texts = host.Ui(() => about.Text + "|" + string.Join("|", about.Controls.Cast<Control>().Select(c => c.Text)));
				// The texts follow the order of Controls: the OK button, the link, the version
				// line, the product name, and then the logo, whose empty text leaves the trailing
				// bar.
				Assert.StartsWith("About HM-Sec-Cen|OK|Support/Tech Documents|Version 1.0.0.0 - ", texts);
				Assert.EndsWith("|HM-Sec-Cen|", texts);
				host.Ui(() => { about.Controls.OfType<Button>().Single().PerformClick(); return 0; });
				Assert.True(about.IsDisposed);
			}
		}

		[Fact]
		public void CloseEndsTheProgram()
		{
			using (var host = new FormHost())
			{
				host.Click("buttonCloseWindow");
				// Ended joins the form's thread, so true means the message loop returned within
				// ten seconds.
				Assert.True(host.Ended);
			}
		}
	}
}
