/*
 * FormHost runs a MainForm on a thread of its own, and Device runs one device process in a network
 * namespace. FormHost moves every control access onto the form's thread through Invoke and reads
 * private fields by reflection. A timer on that thread closes message boxes and records their
 * text, which tests drain with TakeMessages. WaitFor polls a condition every 100 ms and fails the
 * test when time runs out. Parallel runs are turned off because both classes use shared state: the
 * working directory, the libraries' static events and the fixed device addresses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace hm_sec_cen_search_tool.Tests
{
	// Runs one MainForm on a UI thread of its own, as Program.Main does. Every message box it
	// opens is recorded and closed.
	sealed class FormHost : IDisposable
	{
		public MainForm Form;
		public readonly List<string> Messages = new List<string>();
		private readonly Thread thread;

		public FormHost(string folder = null)
		{
			// The libraries' events are static; handlers of earlier forms are dropped.
			foreach (Type type in new[] { typeof(TFTPC.TFTP), typeof(arm7update.Arm7Update) })
			{
				// Clears the static non-public delegate fields that back field-like events, so the
				// handlers of an earlier FormHost's form stop firing.
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
				{
					field.SetValue(null, null);
				}
			}
			// The form reads its files relative to the working directory, so this is set before
			// the form is built. A null folder means the test output folder.
			Environment.CurrentDirectory = folder ?? AppDomain.CurrentDomain.BaseDirectory;
			var shown = new ManualResetEventSlim();
			this.thread = new Thread(() =>
			{
				// A Windows Forms timer ticks on this thread's message loop, so it keeps running
				// while a modal message box pumps its own loop, and it closes the box from the
				// thread that owns it.
				var closer = new System.Windows.Forms.Timer { Interval = 100 };
				closer.Tick += delegate { CloseMessageBoxes(); };
				closer.Start();
				this.Form = new MainForm();
				this.Form.Shown += delegate { shown.Set(); };
				Application.Run(this.Form);
				closer.Dispose();
			});
			this.thread.Start();
			// Blocks until the form is shown, for up to 30 s, so Form is set before any call to
			// Ui.
			Assert.True(shown.Wait(30000), "the window was not shown");
		}

		private void CloseMessageBoxes()
		{
			// Boxes are found by the type name MessageBoxForm and read through the private field
			// msgbox_text, so this needs a MessageBox that is implemented as such a form. ToList
			// copies the list before any box is closed.
			foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
			{
				lock (this.Messages)
				{
					// Messages is filled here on the UI thread and drained by TakeMessages on the
					// test thread, hence the lock.
					this.Messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
				}
				box.Close();
			}
		}

		public string[] TakeMessages()
		{
			lock (this.Messages)
			{
				string[] messages = this.Messages.ToArray();
				this.Messages.Clear();
				return messages;
			}
		}

		public T Ui<T>(Func<T> action)
		{
			return (T)this.Form.Invoke(action);
		}

		public T Field<T>(string name)
		{
			// Looks the field up on MainForm by its exact name. With a wrong name, GetField
			// returns null and this line throws.
			return (T)typeof(MainForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(this.Form);
		}

		public void Click(string name)
		{
			this.Ui(() => { this.Field<Button>(name).PerformClick(); return 0; });
		}

		public string Status
		{
			get { return this.Ui(() => this.Field<ToolStripStatusLabel>("StatusLabel").Text); }
		}

		// The listed devices, one line each: serial|address|host name|firmware|mode.
		public string[] Rows
		{
			get { return this.Ui(() => this.Form.listViewDevices.Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray()); }
		}

		public void Select(string serial)
		{
			// Selects every row whose first column equals the serial and deselects all the others,
			// so with unique serials exactly one device ends up selected.
			this.Ui(() => { foreach (ListViewItem item in this.Form.listViewDevices.Items) { item.Selected = item.Text == serial; } return 0; });
		}

		// Searches until the device is listed in that mode.
		public void WaitForMode(string serial, string mode, int seconds = 10)
		{
			// Each poll clicks Search and waits 400 ms for replies, then looks for a row that
			// starts with the serial and ends with the mode.
			WaitFor(() => { this.Click("buttonSearch"); Thread.Sleep(400); return this.Rows.Any(r => r.StartsWith(serial + "|") && r.EndsWith("|" + mode)); }, seconds);
		}

		public static void WaitFor(Func<bool> condition, int seconds)
		{
			var watch = Stopwatch.StartNew();
			while (!condition())
			{
				Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
				Thread.Sleep(100);
			}
		}

		public bool Ended
		{
			// Waits up to 10 s for the UI thread to finish and reports whether it did.
			get { return this.thread.Join(10000); }
		}

		public void Dispose()
		{
			if (!this.Form.IsDisposed)
			{
				this.Ui(() => { this.Form.Close(); return 0; });
			}
			this.thread.Join(10000);
			// Once the loop has ended, the form's serverSocket is closed as well, which frees its
			// port for the next FormHost.
			this.Field<Socket>("serverSocket").Close();
		}
	}

	// A device stand-in (stubs/device.py) in the namespace hm-lab, with a folder of its own.
	sealed class Device : IDisposable
	{
		public const string IP1 = "10.77.0.11";
		public const string IP2 = "10.77.0.12";
		public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private readonly Process process;

		public Device(string ip, string serial, string firmware, string mode = "application")
		{
			string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/device.py");
			// Runs python3 with the script inside the hm-lab network namespace, passing the
			// address, serial, firmware, mode and folder.
			this.process = Process.Start(new ProcessStartInfo("ip", $"netns exec hm-lab python3 {script} --ip {ip} --serial {serial} --firmware {firmware} --mode {mode} --dir {this.Folder}") { UseShellExecute = false });
			FormHost.WaitFor(() => Directory.Exists(this.Folder), 10);
			Thread.Sleep(300);
		}

		// The reset button.
		public void Reset()
		{
			Process.Start("kill", "-USR1 " + this.process.Id).WaitForExit();
		}

		// A file as the program ships it, next to the exe.
		public static byte[] Shipped(string name)
		{
			return File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name));
		}

		public byte[] Received(string name)
		{
			return File.ReadAllBytes(Path.Combine(this.Folder, name));
		}

		public void Dispose()
		{
			// The process is killed and waited for before Folder is deleted, so nothing still
			// writes into it.
			this.process.Kill();
			this.process.WaitForExit();
			Directory.Delete(this.Folder, true);
		}
	}
}
