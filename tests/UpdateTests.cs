using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace hm_sec_cen_search_tool.Tests
{
	public class UpdateTests
	{
		private static void WaitForTheEnd(FormHost host, string status, int seconds)
		{
			FormHost.WaitFor(() => host.Ui(() => host.Field<Button>("buttonUpdate").Enabled), seconds);
			Assert.Equal(status, host.Status);
			Assert.True(host.Ui(() => host.Field<Button>("buttonSearch").Enabled && host.Field<Button>("buttonCloseWindow").Enabled));
			Assert.Equal(0, host.Ui(() => host.Field<ToolStripProgressBar>("statusProgress").Value));
		}

		[Fact]
		public void UpdateRunsToItsEnd()
		{
			using (var device = new Device(Device.IP1, "SN1", "1.1.0"))
			using (var host = new FormHost())
			{
				host.WaitForMode("SN1", "Application");
				host.Select("SN1");
				// Reset comes before the click. The run is still expected to show the reset prompt
				// once and then complete.
				device.Reset();
				host.Click("buttonUpdate");
				// Update disables itself as soon as the run starts.
				Assert.False(host.Ui(() => host.Field<Button>("buttonUpdate").Enabled));
				WaitForTheEnd(host, "Update completed.", 60);
				Assert.Equal(new[] { "Please reset the device to start the update process." }, host.TakeMessages());
				Assert.Equal(Device.Shipped("sound.bin"), device.Received("sound.bin"));
				Assert.Equal(Device.Shipped("firmware.bin"), device.Received("firmware.bin"));
				// After the update, the device is expected to be listed once and back in its
				// application.
				FormHost.WaitFor(() => host.Rows.Length == 1 && host.Rows[0].EndsWith("|Application"), 5);
			}
		}

		// A device on 127.0.0.1 that the test speaks for; it answers no search.
		private static void Reply(UdpClient device, string mode)
		{
			byte[] data = Encoding.ASCII.GetBytes("Serial:SNF\nFirmware:1.1.0\nMode:" + mode + "\n");
			device.Send(data, data.Length, "127.0.0.1", 55555);
		}

		// The device reports that mode and is listed; its update is started.
		private static void StartUpdate(FormHost host, UdpClient device, string mode)
		{
			Reply(device, mode);
			FormHost.WaitFor(() => host.Rows.Length == 1, 5);
			host.Select("SNF");
			host.Click("buttonUpdate");
		}

		[Fact]
		public void UpdateStopsWhenAFileCannotBeSent()
		{
			// Nothing takes TFTP or the firmware on 127.0.0.1.
			using (var host = new FormHost())
			using (var device = new UdpClient())
			{
				// Reported in update mode, the run finds no TFTP receiver and ends with this
				// status, and the reset prompt is the only message.
				StartUpdate(host, device, "Update");
				WaitForTheEnd(host, "Cannot connect to device 127.0.0.1.", 15);
				Assert.Equal(new[] { "Please reset the device to start the update process." }, host.TakeMessages());

				// From the bootloader: erased, then back in the bootloader, where the firmware finds no receiver.
				Thread.Sleep(500);
				StartUpdate(host, device, "Bootloader");
				// A reply goes out every 200 ms: Bootloader at first, 100% erased between 1 s and
				// 3.5 s, then Bootloader again. This continues until Update is enabled again or 15
				// s pass, which walks the run through its erase into the firmware step.
				for (var watch = Stopwatch.StartNew(); !host.Ui(() => host.Field<Button>("buttonUpdate").Enabled) && watch.Elapsed.TotalSeconds < 15; Thread.Sleep(200))
				{
					Reply(device, watch.Elapsed.TotalSeconds > 1 && watch.Elapsed.TotalSeconds < 3.5 ? "100% erased" : "Bootloader");
				}
				// One second is enough here, because the loop above has already waited for the
				// end.
				WaitForTheEnd(host, "Cannot connect to device 127.0.0.1.", 1);
				Assert.Equal("Cannot connect to device.", host.TakeMessages().Last());
			}
		}

		[Fact]
		public void AnEraseLongerThanItsWindowIsWaitedFor()
		{
			using (var host = new FormHost())
			using (var device = new UdpClient())
			{
				StartUpdate(host, device, "Bootloader");
				// For 45 s the device reports Bootloader during the first second and then 40%
				// erased without end.
				for (var watch = Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < 45; Thread.Sleep(200))
				{
					Reply(device, watch.Elapsed.TotalSeconds < 1 ? "Bootloader" : "40% erased");
				}
				// While erase progress keeps arriving, updateStateTimeout is expected at zero, the
				// progress bar at 40 and the run still going.
				Assert.Equal(TimeSpan.Zero, host.Ui(() => host.Field<TimeSpan>("updateStateTimeout")));
				Assert.Equal(40, host.Ui(() => host.Field<ToolStripProgressBar>("statusProgress").Value));
				Assert.False(host.Ui(() => host.Field<Button>("buttonUpdate").Enabled));
			}
		}

		[Fact]
		public void UpdateWithoutResetTimesOut()
		{
			using (var device = new Device(Device.IP1, "SN1", "1.1.0"))
			using (var host = new FormHost())
			{
				host.WaitForMode("SN1", "Application");
				host.Select("SN1");
				// Started from the menu with no reset pressed, the run must give up within 20 s.
				// It shows a second message and sends nothing to the device.
				host.Ui(() => { host.Field<ToolStripMenuItem>("miUpdateDevice").PerformClick(); return 0; });
				WaitForTheEnd(host, "Device not in update mode.", 20);
				Assert.Equal(new[] { "Please reset the device to start the update process.", "Device is not in update mode." }, host.TakeMessages());
				Assert.Empty(Directory.GetFiles(device.Folder));
			}
		}

		[Fact]
		public void UpdateFromTheBootloaderSendsOnlyTheFirmware()
		{
			using (var device = new Device(Device.IP1, "SN1", "1.1.0", "bootloader"))
			using (var host = new FormHost())
			{
				host.WaitForMode("SN1", "Bootloader");
				host.Select("SN1");
				host.Click("buttonUpdate");
				WaitForTheEnd(host, "Update completed.", 60);
				// The device folder must hold firmware.bin and nothing else, so no sound file is
				// sent from the bootloader.
				Assert.Equal(new[] { "firmware.bin" }, Directory.GetFiles(device.Folder).Select(Path.GetFileName));
				Assert.Equal(Device.Shipped("firmware.bin"), device.Received("firmware.bin"));
			}
		}
	}
}
