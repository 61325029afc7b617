using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace hm_sec_cen_search_tool.Tests
{
	public class DeviceTests
	{
		[Fact]
		public void SearchListsEachDeviceOnceBySerial()
		{
			// SN2 is started first, yet the rows are expected in SN1, SN2 order.
			using (new Device(Device.IP2, "SN2", "1.2.0"))
			using (new Device(Device.IP1, "SN1", "1.1.0"))
			using (var host = new FormHost())
			{
				host.Click("buttonSearch");
				// A second search through the menu. The row count must still settle at two, so a
				// device that answers twice is listed once.
				host.Ui(() => { host.Field<ToolStripMenuItem>("miRefreshDeviceList").PerformClick(); return 0; });
				FormHost.WaitFor(() => host.Rows.Length == 2, 5);
				// Waits past the moment the count reaches two, so a late duplicate row would show
				// up in the exact comparison below.
				Thread.Sleep(500);
				// SN1 on firmware 1.1.0 is expected as Update available, and SN2 on 1.2.0 as No
				// update file available. The host names come from the reverse look-up of each
				// address.
				Assert.Equal(new[] { "SN1|10.77.0.11|device1.lab|Update available.|Application", "SN2|10.77.0.12|device2.lab|No update file available|Application" }, host.Rows);
			}
		}

		[Fact]
		public void RepliesAreReadByTheirLines()
		{
			using (var host = new FormHost())
			using (var sender = new UdpClient())
			{
				// Of the four replies, the first has no Firmware line and the second no Serial
				// line, so neither is expected in the list. The last two map the erase texts: 40%
				// erased gives Erasing and 100% erased gives Erased.
				foreach (string reply in new[] { "Serial:SHORT\nMode:Update\n", "Firmware:1.0.0\nMode:Application\nName:x\n", "Serial:SNA\nFirmware:1.1.9\nMode:40% erased\n", "Serial:SNB\nFirmware:1.2.0\nMode:100% erased\n" })
				{
					byte[] data = Encoding.ASCII.GetBytes(reply);
					sender.Send(data, data.Length, "127.0.0.1", 55555);
				}
				FormHost.WaitFor(() => host.Rows.Length == 2, 5);
				Thread.Sleep(300);
				Assert.Equal(new[] { "SNA|127.0.0.1|localhost|Update available.|Erasing", "SNB|127.0.0.1|localhost|No update file available|Erased" }, host.Rows);
			}
		}

		[Fact]
		public void ADeviceWithoutANameIsListedAndReached()
		{
			// 127.0.0.2 has no entry in the lab's hosts file, so its reverse look-up fails.
			using (var host = new FormHost())
			using (var sender = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0)))
			using (var named = new UdpClient())
			{
				byte[] data = Encoding.ASCII.GetBytes("Serial:SNX\nFirmware:1.2.0\nMode:Bootloader\n");
				sender.Send(data, data.Length, "127.0.0.1", 55555);
				FormHost.WaitFor(() => host.Rows.Length == 1, 5);
				data = Encoding.ASCII.GetBytes("Serial:SNY\nFirmware:1.2.0\nMode:Application\n");
				named.Send(data, data.Length, "127.0.0.1", 55555);
				FormHost.WaitFor(() => host.Rows.Length == 2, 5);
				Assert.Equal("SNX|127.0.0.2|127.0.0.2|No update file available|Bootloader", host.Rows[0]);
				host.Select("SNX");
				// On the unnamed bootloader device, the erase is expected to start with the status
				// Waiting for device and no message box.
				host.Click("buttonGotoBootloader");
				host.Click("buttonEraseFlash");
				Assert.Equal("Waiting for device,", host.Status);
				Assert.Empty(host.TakeMessages());
			}
		}

		[Fact]
		public void TransferPutsTheFilesOnTheDevice()
		{
			using (var device = new Device(Device.IP1, "SN1", "1.1.0"))
			using (var host = new FormHost())
			{
				host.WaitForMode("SN1", "Application");
				host.Select("SN1");
				host.Click("buttonTransfer");
				Assert.Equal("Done.", host.Status);
				// Transfer from update mode is expected to deliver sound.bin intact and not to
				// send firmware.bin.
				Assert.Equal(Device.Shipped("sound.bin"), device.Received("sound.bin"));
				Assert.False(File.Exists(Path.Combine(device.Folder, "firmware.bin")));
			}
		}

		[Fact]
		public void GotoBootloaderSendsTheDeviceToItsBootloader()
		{
			using (new Device(Device.IP1, "SN1", "1.1.0"))
			using (var host = new FormHost())
			{
				host.WaitForMode("SN1", "Application");
				host.Select("SN1");
				host.Click("buttonGotoBootloader");
				host.WaitForMode("SN1", "Bootloader");
			}
		}

		[Fact]
		public void EraseFlashThenFirmwareUpdate()
		{
			using (var device = new Device(Device.IP1, "SN1", "1.1.0", "bootloader"))
			using (var host = new FormHost())
			{
				host.WaitForMode("SN1", "Bootloader");
				host.Select("SN1");
				host.Click("buttonEraseFlash");
				Assert.Equal("Waiting for device,", host.Status);
				// The single row must pass through Erasing before it shows Bootloader again, and
				// only then is the firmware sent.
				FormHost.WaitFor(() => host.Rows.Single().EndsWith("|Erasing"), 5);
				host.WaitForMode("SN1", "Bootloader");
				host.Select("SN1");
				host.Click("buttonFirmwareupdate");
				Assert.Equal("Done.", host.Status);
				Assert.Equal(3000, host.Ui(() => host.Field<ToolStripProgressBar>("statusProgress").Maximum));
				Assert.Equal(Device.Shipped("firmware.bin"), device.Received("firmware.bin"));
				host.WaitForMode("SN1", "Application");
				Assert.Empty(host.TakeMessages());
			}
		}

		[Fact]
		public void ButtonsNeedASelectedDevice()
		{
			using (var host = new FormHost())
			{
				// Each button, clicked with nothing selected, must raise exactly one message box.
				// TakeMessages empties the list for the next button.
				foreach (string button in new[] { "buttonTransfer", "buttonGotoBootloader", "buttonEraseFlash", "buttonFirmwareupdate", "buttonUpdate" })
				{
					host.Click(button);
					Assert.Equal(new[] { "Please select a device first." }, host.TakeMessages());
				}
			}
		}

		[Fact]
		public void ButtonsCheckTheDeviceMode()
		{
			using (new Device(Device.IP1, "SN1", "1.1.0", "bootloader"))
			using (new Device(Device.IP2, "SN2", "1.2.0"))
			using (var host = new FormHost())
			{
				FormHost.WaitFor(() => host.Rows.Length == 2, 5);
				host.Select("SN1");
				host.Click("buttonTransfer");
				// SN1 runs its bootloader, so Transfer is refused. SN2 runs its application, so
				// both bootloader-only buttons are refused with one message each.
				Assert.Equal(new[] { "Device is not in update mode." }, host.TakeMessages());
				host.Select("SN2");
				host.Click("buttonEraseFlash");
				host.Click("buttonFirmwareupdate");
				Assert.Equal(new[] { "The device is not in bootloader mode.", "The device is not in bootloader mode." }, host.TakeMessages());
			}
		}

		[Fact]
		public void FirmwareUpdateWithoutAnAnswerCannotConnect()
		{
			// The device is in its bootloader but was not erased, so nothing takes the image.
			using (var device = new Device(Device.IP1, "SN1", "1.1.0", "bootloader"))
			using (var host = new FormHost())
			{
				host.WaitForMode("SN1", "Bootloader");
				host.Select("SN1");
				host.Click("buttonFirmwareupdate");
				// Only the last message is checked, so earlier messages from the failed attempt do
				// not matter. The firmware file must not reach the device folder.
				Assert.Equal("Cannot connect to device.", host.TakeMessages().Last());
				Assert.False(File.Exists(Path.Combine(device.Folder, "firmware.bin")));
			}
		}
	}
}
