/*
 * Finds devices on the local network over multicast UDP and runs a multi-step update of a selected
 * device, using TFTP for files and a bootloader transfer for firmware. A search sends a text
 * request to 224.0.0.1. udp_callback parses each text reply into serial, firmware and mode and
 * hands them to NewData on the UI thread, which keeps the devices list and, during interactive
 * searches, the list view. The update itself is a state machine in UpdateTimer_Tick that polls the
 * mode each device last reported. Each wait opens with SetUpdateStateTimeout and shrinks on every
 * tick, and each poll that misses starts a background search. The file lists are read from
 * config.xml and filtered once in the constructor into configData, which the transfer methods and
 * the firmware comparison share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ixsaLia.Windows.Shell;
using arm7update;
using ResourceAccess;
using TFTPC;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace hm_sec_cen_search_tool
{
    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Searches go to this multicast group. The port named TX is also the target of the unicast
        /// bootloader and erase commands, and the constructor binds the listening socket to the RX
        /// port, so replies are only seen on 55555.
        /// </summary>
        private const string MULTICAST_IP = "224.0.0.1";
        private const Int32 MULTICAST_PORT_TX = 55555;
        private const Int32 MULTICAST_PORT_RX = 55555;
        private const string CONFIGFILE = "config.xml";
        /// <summary>
        /// Switches are matched case-insensitively against each argument by IsInCommandLineArgs.
        /// Without --showmode the firmware column is widened by the mode column's width. --verbose
        /// puts file names and descriptions into the transfer status. --ignorestate makes
        /// IsDeviceInState report every state as reached.
        /// </summary>
        private const string COMMAND_SHOWMODE = "--showmode";
        private const string COMMAND_VERBOSE = "--verbose";
        private const string COMMAND_IGNORESTATE = "--ignorestate";

        // Column count = 5
        internal const int COLID_SERIAL = 0;
        /// <summary>
        /// Subitem indexes into each device row, in the column order set in InitializeComponent:
        /// serial, IP, hostname, firmware, mode. NewData adds subitems in this same order, so
        /// changing one order means changing the other.
        /// </summary>
        internal const int COLID_IP = 1;
        private const int COLID_NAME = 2;
        private const int COLID_FIRMWARE = 3;
        internal const int COLID_MODE = 4;

        // Events
        public delegate void ButtonTransferDelegate(bool Enabled);
        /// <summary>
        /// Delegate types used with Invoke and BeginInvoke, so that TFTP, update and socket
        /// callbacks reach the form's controls on the UI thread.
        /// </summary>
        public delegate void ButtonFirmwareupdateDelegate(bool Enabled);
        public delegate void StatusProgressBarDelegate(Int32 Maximum, Int32 Value);
        public delegate void NewDataDelegate(string serial, string ip, string hostname, string firmware, string mode);

        /// <summary>
        /// INTERACTIVE empties and refills the list view. BACKGROUND only refills the devices list
        /// used for state polling and leaves the visible rows as they are.
        /// </summary>
        private enum SEARCHMODE {
			INTERACTIVE,
			BACKGROUND
		}

        /// <summary>
        /// Each value maps to a UIStrings text in ShowWarning(WARNING) and to a caption and icon in
        /// ShowWarning(WARNING, string).
        /// </summary>
        private enum WARNING {
            SELECTDEVICEFIRST,
            NEEDUPDATEMODE,
            NEEDBOOTLOADERMODE,
            CANNOTCONNECT,
            UPDATECANCELED,
            CANNOTREADCONFIG,
            CANNOTREADFILE,
            TRYINTERRUPTPOWER,
            HINTUPDATEMODE
        }

        /// <summary>
        /// States of UpdateTimer_Tick. The normal path is START, DEVICEREADYFORFILESUPDATE (TFTP
        /// files), UPDATEDFILES (waiting for bootloader), DEVICEREADYFORFIRMWAREUPDATE,
        /// ERASINGFLASH, ERASEDFLASH (firmware upload), UPDATEDFIRMWARE (waiting for application
        /// mode), then FINISHED. START jumps straight to the firmware steps for a device already in
        /// bootloader mode. CANCELED, NOTREADY and UNFINISHED end a run without success.
        /// </summary>
        private enum UPDATESTATE {
            START,
            DEVICEREADYFORFILESUPDATE,
            UPDATEDFILES,
            DEVICEREADYFORFIRMWAREUPDATE,
            ERASINGFLASH,
            RETRYERASINGFLASH,
            ERASEDFLASH,
            UPDATEDFIRMWARE,
            FINISHED,
            CANCELED,
            NOTREADY,
            UNFINISHED
        }

        /// <summary>
        /// True only while the latest search was interactive. NewData reads it to decide whether
        /// rows reach the list view.
        /// </summary>
        private bool isInteractiveSearchInProgress = false;
        /// <summary>
        /// Serial of the row that was selected when the list last lost focus. NewData uses it to
        /// reselect that row after a refresh.
        /// </summary>
        private string selectedSerial = "";
        private UPDATESTATE updateState = UPDATESTATE.START;
        /// <summary>
        /// Captured by DoUpdate for one run. The IP is the target of every transfer and command in
        /// the run, and the serial is used to look up the device's latest reported mode.
        /// </summary>
        private string updateDeviceSerial = "";
        private string updateDeviceIP = "";
        /// <summary>
        /// Time left in the current wait state. SetUpdateStateTimeout sets it, each 500 ms tick
        /// subtracts the timer interval, and IsUpdateStateTimeout treats zero or less as expired.
        /// </summary>
        private TimeSpan updateStateTimeout = TimeSpan.FromSeconds(10);
        private Socket serverSocket;
        /// <summary>
        /// Receive buffer shared by all udp_callback calls. Only one receive is pending at a time,
        /// and the buffer is zeroed after each reply is decoded.
        /// </summary>
        private byte[] rxBuffer = new byte[512];
        private TFTP TFTPC = new TFTP();
        private Arm7Update UPDATE = new Arm7Update();
        /// <summary>
        /// Filled by ReadConfigFile, then replaced by CheckConfigData with only the entries whose
        /// file exists.
        /// </summary>
        private List<ConfigData> configData = new List<ConfigData>();
        /// <summary>
        /// Holds a ListViewItem for each serial that has replied since the last search.
        /// FindDeviceWithSerial looks items up here, and DoSearch clears it.
        /// </summary>
        private ArrayList devices = new ArrayList();
		
		//------------------------------------------------------------------------------
		public MainForm()
		{
			InitializeComponent();
			
			// Listens on all local addresses at UDP port 55555 for device replies. The receive is
			// asynchronous, and udp_callback starts the next one after handling each datagram.
			this.serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			EndPoint ep = new IPEndPoint(IPAddress.Any, 0);
			this.serverSocket.Bind(new IPEndPoint(IPAddress.Any, MULTICAST_PORT_RX));
			this.serverSocket.BeginReceiveFrom(this.rxBuffer, 0, this.rxBuffer.Length, SocketFlags.None, ref ep, new AsyncCallback(this.udp_callback), null);

			// Attach events to objects
			TFTP.OnConnect += new TFTP.OnConnectDelegate(this.TFTP_OnConnect);
			// These handlers are attached to events on the TFTP and Arm7Update types, not on the
			// TFTPC and UPDATE instances. They may run off the UI thread, so each one reaches
			// controls through Invoke.
			TFTP.OnTransfer += new TFTP.OnTransferDelegate(this.TFTP_OnTransfer);
			TFTP.OnTransferError += new TFTP.OnTransferErrorDelegate(this.TFTP_OnTransferError);
			TFTP.OnTransferFinish += new TFTP.OnTransferFinishDelegate(this.TFTP_OnTransferFinish);
			TFTP.OnDisconnect += new TFTP.OnDisconnectDelegate(this.TFTP_OnDisconnect);
			Arm7Update.OnConnect += new Arm7Update.OnConnectDelegate(this.Update_OnConnect);
			Arm7Update.OnDisconnect += new Arm7Update.OnDisconnectDelegate(this.Update_OnDisconnect);
			Arm7Update.OnTransfer += new Arm7Update.OnTransferDelegate(this.Update_OnTransfer);
			Arm7Update.OnError += new Arm7Update.OnErrorDelegate(this.Update_OnError);

			// Read configuration file
			this.ReadConfigFile();
			// CheckConfigData has to follow ReadConfigFile because it filters what was read, so
			// the button check below sees only entries whose file exists. A missing config file
			// leaves configData empty, which disables the transfer button.
			this.CheckConfigData();

			// If no transfer data: Disable transfer button
			if (this.configData.Count == 0) { this.buttonTransfer.Enabled = false; }
		}

		//------------------------------------------------------------------------------
		private void ShowWarning(WARNING Warning)
		{
			// Picks the localized text for a warning and passes it to the two-argument overload.
			// CANNOTREADFILE gets a fixed text here, while CheckConfigData calls the overload
			// directly with the list of missing files.
			switch (Warning)
			{
				case WARNING.SELECTDEVICEFIRST: ShowWarning(Warning, hm_sec_cen_search_tool.Properties.UIStrings.WarningSelectDeviceFirst); break;
				case WARNING.NEEDUPDATEMODE: ShowWarning(Warning, hm_sec_cen_search_tool.Properties.UIStrings.WarningDeviceNotInUpdateMode); break;
				case WARNING.NEEDBOOTLOADERMODE: ShowWarning(Warning, hm_sec_cen_search_tool.Properties.UIStrings.WarningDeviceNotInBootloaderMode); break;
				case WARNING.CANNOTCONNECT: ShowWarning(Warning, hm_sec_cen_search_tool.Properties.UIStrings.WarningCannotConnectToDevice); break;
				case WARNING.UPDATECANCELED: ShowWarning(Warning, hm_sec_cen_search_tool.Properties.UIStrings.WarningUpdateCanceled); break;
				case WARNING.CANNOTREADCONFIG:
					ShowWarning(Warning, hm_sec_cen_search_tool.Properties.UIStrings.WarningCannotReadConfigFile); break;
				case WARNING.CANNOTREADFILE:
					ShowWarning(Warning, "WARNING.CANNOTREADFILE"); break;
				case WARNING.TRYINTERRUPTPOWER: ShowWarning(Warning, hm_sec_cen_search_tool.Properties.UIStrings.WarningTryInterruptPower); break;
				case WARNING.HINTUPDATEMODE: ShowWarning(Warning, hm_sec_cen_search_tool.Properties.UIStrings.DeviceEnterUpdateModeMessage); break;
				default: ShowWarning(Warning, "WARNING"); break;
			}
		}

		//------------------------------------------------------------------------------
		private void ShowWarning(WARNING Warning, string AdditionalInformation)
		{
			// Chooses the caption and icon: a missing selection gets an exclamation warning,
			// HINTUPDATEMODE an information note, and the other values an error. MessageBox.Show
			// is modal, so the caller waits until the user closes it; inside UpdateTimer_Tick this
			// also pauses the state machine.
			switch (Warning)
			{
				case WARNING.SELECTDEVICEFIRST:
					MessageBox.Show(AdditionalInformation, hm_sec_cen_search_tool.Properties.UIStrings.CaptionWarningMessage, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					break;
				case WARNING.NEEDUPDATEMODE:
				case WARNING.NEEDBOOTLOADERMODE:
				case WARNING.CANNOTCONNECT:
				case WARNING.UPDATECANCELED:
				case WARNING.CANNOTREADCONFIG:
				case WARNING.CANNOTREADFILE:
				case WARNING.TRYINTERRUPTPOWER:
					MessageBox.Show(AdditionalInformation, hm_sec_cen_search_tool.Properties.UIStrings.CaptionErrorMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case WARNING.HINTUPDATEMODE:
					MessageBox.Show(AdditionalInformation, hm_sec_cen_search_tool.Properties.UIStrings.DeviceEnterUpdateModeCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
					break;
			}
		}

		//------------------------------------------------------------------------------
		public void StatusProgressBarDelegateFunction(Int32 Maximum, Int32 Value)
		{
			// Locks the status strip so that progress updates from the TFTP and update callbacks
			// do not interleave. Setting Value outside 0..Maximum throws; the exception is written
			// to the console and the call returns.
			lock (this.statusProgress.Owner)
			{
				try
				{
					this.statusProgress.Maximum = Maximum;
					this.statusProgress.Value = Value;
					this.statusProgress.Owner.Update();
				}
				catch(Exception exception)
				{
                    Console.WriteLine(exception.ToString());
				}
			}
		}

		//------------------------------------------------------------------------------
		public void ButtonTransferDelegateFunction(bool Enabled)
		{
			// Called through Invoke from TFTP_OnConnect, so it runs on the UI thread.
			lock (this.buttonTransfer)
			{
				this.buttonTransfer.Enabled = Enabled;
			}
		}
		
		//------------------------------------------------------------------------------
		public void ButtonFirmwareupdateDelegateFunction(bool Enabled)
		{
			lock (this.buttonFirmwareupdate)
			{
				this.buttonFirmwareupdate.Enabled = Enabled;
			}
		}
		
		//------------------------------------------------------------------------------
		private void TFTP_OnConnect()
		{
			// Disables the transfer button when a TFTP connection opens. No event handler turns it
			// back on; DoTFTPTransfer does that when its loop ends.
			ButtonTransferDelegate d = new ButtonTransferDelegate(ButtonTransferDelegateFunction);
			this.buttonTransfer.Invoke(d, new object[] { false });
		}

		//------------------------------------------------------------------------------
		private void TFTP_OnTransfer(long BytesTransmitted, long BytesTotal)
		{
			// Progress is scaled down by ten: for 65,536 of 131,072 bytes the bar gets Maximum
			// 13,107 and Value 6,553. A zero total is skipped.
			if (BytesTotal != 0)
			{
				StatusProgressBarDelegate d = new StatusProgressBarDelegate(StatusProgressBarDelegateFunction);
				this.statusProgress.Owner.Invoke(d, new object[] { (Int32)(BytesTotal / 10), (Int32)(BytesTransmitted / 10) });
			}
		}
		
		//------------------------------------------------------------------------------
		private void TFTP_OnTransferError(Int16 ErrorCode, string ErrorMessage)
		{
			// Errors are only written to the console. Whether an upload failed is read from the
			// return value of Put in DoTFTPTransfer.
			Console.WriteLine("Error {0}: {1}", ErrorCode, ErrorMessage);
		}
		
		//------------------------------------------------------------------------------
		private void TFTP_OnTransferFinish()
		{
			StatusProgressBarDelegate d = new StatusProgressBarDelegate(StatusProgressBarDelegateFunction);
			// Resets the bar to 0 of 0 when a file transfer finishes.
			this.statusProgress.Owner.Invoke(d, new object[] { 0, 0 });
		}

		//------------------------------------------------------------------------------
		private void TFTP_OnDisconnect()
		{
		}

		//------------------------------------------------------------------------------
		private void Update_OnConnect()
		{
			// Disables the firmware button while the bootloader transfer is connected;
			// Update_OnDisconnect turns it back on.
			ButtonFirmwareupdateDelegate d = new ButtonFirmwareupdateDelegate(ButtonFirmwareupdateDelegateFunction);
			this.buttonFirmwareupdate.Invoke(d, new object[] { false });
		}
		
		//------------------------------------------------------------------------------
		private void Update_OnDisconnect()
		{
			ButtonFirmwareupdateDelegate d = new ButtonFirmwareupdateDelegate(ButtonFirmwareupdateDelegateFunction);
			this.buttonFirmwareupdate.Invoke(d, new object[] { true });
		}

		//------------------------------------------------------------------------------
		private void Update_OnTransfer(long BytesTotal, long BytesTransmitted)
		{
			// Here the arguments arrive total first, the reverse of TFTP_OnTransfer, and they are
			// passed to the bar without scaling.
			if (BytesTotal != 0)
			{
				StatusProgressBarDelegate d = new StatusProgressBarDelegate(StatusProgressBarDelegateFunction);
				this.statusProgress.Owner.Invoke(d, new object[] { (Int32)BytesTotal, (Int32)BytesTransmitted });
			}
		}
		
		//------------------------------------------------------------------------------
		private void Update_OnError(string AdditionalInformation)
		{
			// Every error from the bootloader transfer is shown as an update-canceled error
			// carrying the library's own text.
			ShowWarning(WARNING.UPDATECANCELED, AdditionalInformation);
		}
		
		//------------------------------------------------------------------------------
		private void DoSearch(SEARCHMODE CurrentSearchMode)
		{
			// Clear device list
			this.devices.Clear();

			// Set before the request goes out so that the replies it brings are routed correctly.
			// A later background search switches it off, and from then on replies no longer reach
			// the list view.
			isInteractiveSearchInProgress = (CurrentSearchMode == SEARCHMODE.INTERACTIVE);

			if (CurrentSearchMode == SEARCHMODE.INTERACTIVE)
			{
				// The clear is queued on the UI thread and runs after the current message has been
				// handled, while the devices list above is cleared at once.
				this.BeginInvoke((MethodInvoker)delegate() {
                    listViewDevices.Items.Clear();
				});
			}

			try
			{
				// Sends the 17-byte ASCII request once to the multicast group; nothing is retried,
				// and only udp_callback handles the replies. Socket errors are written to the
				// console, and the search then simply finds nothing.
				IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(MULTICAST_IP), MULTICAST_PORT_TX);

				using (Socket clientSoc = new Socket(endPoint.Address.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
				{
					Byte[] byData = System.Text.Encoding.ASCII.GetBytes("Search HM-Sec-Cen");

					clientSoc.SendTo(byData, endPoint);
				}
			}
			catch (Exception exception)
			{
                Console.WriteLine(exception.ToString());
			}
		}
		
		//------------------------------------------------------------------------------
		private bool DoTFTPTransfer(string IP)
		{
			IPAddress ipAddress;
			// Uploads each tftp-mode config entry to the device in config order, waiting for each
			// Put to return on the calling thread. Status texts are posted with BeginInvoke, so
			// they appear once the caller yields. An IP that does not parse sets an
			// invalid-address status and returns false without sending anything.
			if (IPAddress.TryParse(IP, out ipAddress))
			{
				bool transferred = true;
				this.statusProgress.Value = 0;

				Transfer.Options TransferOptions = new Transfer.Options();
				TransferOptions.Host = IP;
				
				foreach (var file in this.configData)
				{
					if (file.transfermode == "tftp")
					{
                        // Only the file name is used as the remote name, so a local
                        // "sounds/alarm.wav" is stored on the device as "alarm.wav".
                        var fileName = (new FileInfo(file.filename)).Name;
						if (IsInCommandLineArgs(COMMAND_VERBOSE))
						{
							this.BeginInvoke((MethodInvoker)delegate () {
								this.StatusLabel.Text = string.Format(hm_sec_cen_search_tool.Properties.UIStrings.StatusTransferring, fileName, file.description);
								this.StatusLabel.Owner.Update();
							});
						}
						else
						{
							this.BeginInvoke((MethodInvoker)delegate () {
								this.StatusLabel.Text = hm_sec_cen_search_tool.Properties.UIStrings.StatusTransferringShowNoFileName;
								this.StatusLabel.Owner.Update();
							});
						}

						TransferOptions.LocalFilename = file.filename;

                        TransferOptions.RemoteFilename = fileName;

						if (!TFTPC.Put(TransferOptions))
						{
							this.BeginInvoke((MethodInvoker)delegate () {
								this.StatusLabel.Text = string.Format(hm_sec_cen_search_tool.Properties.UIStrings.StatusCannotConnect, IP);
								this.StatusLabel.Owner.Update();
							});
							// The first failed Put stops the remaining uploads, and Done is not shown.
							transferred = false;
							break;
						}
					}
				}
				if (transferred)
				{
					this.BeginInvoke((MethodInvoker)delegate () {
						this.StatusLabel.Text = hm_sec_cen_search_tool.Properties.UIStrings.StatusDone;
						this.StatusLabel.Owner.Update();
					});
				}
				// Reached after the loop whether or not a Put failed, undoing the disable done by
				// TFTP_OnConnect.
				this.buttonTransfer.Enabled = true;
				return transferred;
			}
			else
			{
				this.BeginInvoke((MethodInvoker)delegate () {
					this.StatusLabel.Text = hm_sec_cen_search_tool.Properties.UIStrings.StatusInvalidIPAddress;
					this.StatusLabel.Owner.Update();
				});
				return false;
			}
		}
		
		//------------------------------------------------------------------------------
		private void DoGotoBootloader(string IP)
		{
			IPAddress ipAddress;
			// Sends the 17-byte "Update HM-Sec-Cen" command as unicast UDP to port 55555 on the
			// device. No reply is awaited here; UpdateTimer_Tick learns of the switch only from
			// later search replies that report bootloader mode.
			if (IPAddress.TryParse(IP, out ipAddress))
			{
				IPEndPoint endPoint = new IPEndPoint(ipAddress, MULTICAST_PORT_TX);

				using (Socket clientSoc = new Socket(endPoint.Address.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
				{
					Byte[] byData = System.Text.Encoding.ASCII.GetBytes("Update HM-Sec-Cen");

					clientSoc.SendTo(byData, endPoint);
				}
			}
			else
			{
				this.BeginInvoke((MethodInvoker)delegate () {
					this.StatusLabel.Text = hm_sec_cen_search_tool.Properties.UIStrings.StatusInvalidIPAddress;
				});
			}
		}
		
		//------------------------------------------------------------------------------
		private void DoEraseFlash(string IP)
		{
			IPAddress ipAddress;
			// Sends "Erase HM-Sec-Cen" followed by two zero bytes, 18 bytes in all. The waiting
			// status is set at once. Erase progress is seen only in the Mode lines of later
			// replies, which udp_callback turns into Erasing or Erased.
			if (IPAddress.TryParse(IP, out ipAddress))
			{
				IPEndPoint endPoint = new IPEndPoint(ipAddress, MULTICAST_PORT_TX);

				using (Socket clientSoc = new Socket(endPoint.Address.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
				{
					Byte[] byData = System.Text.Encoding.ASCII.GetBytes("Erase HM-Sec-Cen\0\0");
					clientSoc.SendTo(byData, endPoint);
				}

				this.BeginInvoke((MethodInvoker)delegate () {
					this.StatusLabel.Text = hm_sec_cen_search_tool.Properties.UIStrings.StatusWaitingForDevice;
				});
				
			}
			else
			{
				this.BeginInvoke((MethodInvoker)delegate () {
					this.StatusLabel.Text = hm_sec_cen_search_tool.Properties.UIStrings.StatusInvalidIPAddress;
				});
			}
		}
		
		//------------------------------------------------------------------------------
		private bool DoFirmwareTransfer(string IP)
		{
			IPAddress ipAddress;
			// Works like DoTFTPTransfer but for bootloader-mode entries, through the Arm7Update
			// instance. The caller waits for each startUpdate, and a failure also shows a modal
			// cannot-connect error.
			if (IPAddress.TryParse(IP, out ipAddress))
			{
				bool transferred = true;
				// Do firmware update
				this.statusProgress.Value = 0;
				// All bootloader entries go to the same address, in config file order. The first
				// startUpdate failure stops the rest, and Done is not shown.
				UPDATE.setIP(IP);
				foreach (var file in this.configData)
				{
					if (file.transfermode == "bootloader")
					{
                        var fileName = (new FileInfo(file.filename)).Name;
						if (IsInCommandLineArgs(COMMAND_VERBOSE))
						{
							this.BeginInvoke((MethodInvoker)delegate () {
								this.StatusLabel.Text = string.Format(hm_sec_cen_search_tool.Properties.UIStrings.StatusTransferring, fileName, file.description);
								this.StatusLabel.Owner.Update();
							});
						}
						else
						{
							this.BeginInvoke((MethodInvoker)delegate () {
								this.StatusLabel.Text = hm_sec_cen_search_tool.Properties.UIStrings.StatusTransferringShowNoFileName;
								this.StatusLabel.Owner.Update();
							});
						}
						UPDATE.setFilename(file.filename);
						if (!UPDATE.startUpdate())
						{
							this.BeginInvoke((MethodInvoker)delegate () {
								this.StatusLabel.Text = string.Format(hm_sec_cen_search_tool.Properties.UIStrings.StatusCannotConnect, IP);
								this.StatusLabel.Owner.Update();
							});
							ShowWarning(WARNING.CANNOTCONNECT);
							transferred = false;
							break;
						}
					}
				}
				if (transferred)
				{
					this.BeginInvoke((MethodInvoker)delegate () {
						this.StatusLabel.Text = hm_sec_cen_search_tool.Properties.UIStrings.StatusDone;
						this.StatusLabel.Owner.Update();
					});
				}
				// The firmware button and the bar are reset on every path after the loop, whether
				// or not a transfer failed.
				this.buttonFirmwareupdate.Enabled = true;
				this.statusProgress.Value = 0;
				return transferred;
			}
			else
			{
				this.BeginInvoke((MethodInvoker)delegate () {
					this.StatusLabel.Text = hm_sec_cen_search_tool.Properties.UIStrings.StatusInvalidIPAddress;
					this.StatusLabel.Owner.Update();
				});
				return false;
			}
		}

		//------------------------------------------------------------------------------
		private bool IsTFTPTransferNeccessary()
		{
			// True when at least one tftp entry survived CheckConfigData; without one,
			// UpdateTimer_Tick skips the file upload.
			foreach (var file in this.configData)
			{
				if (file.transfermode == "tftp")
				{
					return true;
				}
			}
			return false;
		}

		//------------------------------------------------------------------------------
		private bool IsFirmwareTransferNecessary()
		{
			// True when a bootloader entry exists. Without one, the run ends as FINISHED right
			// after the file step and no bootloader jump is sent.
			foreach (var file in this.configData)
			{
				if (file.transfermode == "bootloader")
				{
					return true;
				}
			}
			return false;
		}

		//------------------------------------------------------------------------------
		private void DoUpdate(string DeviceSerial)
		{
			// These stay disabled until the timer reaches a terminal state or the device is not
			// found.
			this.buttonSearch.Enabled = false;
			// DoUpdate sets up a run without sending anything; the first step happens on the next
			// timer tick.
			this.buttonUpdate.Enabled = false;
			this.buttonCloseWindow.Enabled = false;
			// Check for device
			var serialItem = FindDeviceWithSerial(DeviceSerial);
			// The device must already be in the devices list from an earlier reply. If it is not,
			// the run ends at once as CANCELED, with the buttons enabled again and no message.
			if (serialItem == null)
			{
				updateState = UPDATESTATE.CANCELED;
				updateDeviceSerial = "";
				updateDeviceIP = "";
				this.UpdateTimer.Enabled = false;
				this.buttonSearch.Enabled = true;
				this.buttonUpdate.Enabled = true;
				this.buttonCloseWindow.Enabled = true;
				return;
			}

			// Start update
			updateState = UPDATESTATE.START;
			updateDeviceSerial = DeviceSerial;
			// The IP is captured once here, so the whole run talks to the address the device had
			// at the start, even if later replies report another one.
			updateDeviceIP = (new DeviceData(serialItem)).IP;

			// Gives the device 10 s, which is 20 ticks of 500 ms, to report update or bootloader
			// mode before START ends the run with NOTREADY.
			SetUpdateStateTimeout(10);

			// Fire update timer
			this.UpdateTimer.Enabled = true;
		}

		//------------------------------------------------------------------------------
		private bool IsDeviceInState(string DeviceSerial, DEVICEMODE DeviceMode)
		{
			// Answers from the latest reply stored for the serial in the devices list, without
			// asking the device. With --ignorestate every query returns true, so the first check
			// in each state is always taken.
			if (IsInCommandLineArgs(COMMAND_IGNORESTATE))
			{
				return true;
			}

			bool isInState = false;
			var device = FindDeviceWithSerial(DeviceSerial);
			if (device != null)
			{
				var deviceData = new DeviceData(device);
				isInState = ((deviceData.Serial == DeviceSerial) && (deviceData.Mode == DeviceMode));
			}

			// A miss queues a background search, which clears the devices list. Until fresh
			// replies arrive, every lookup fails, so the next poll misses again and queues another
			// search.
			if (!isInState)
			{
				this.BeginInvoke((MethodInvoker)delegate () {
					// Refresh device list
					DoSearch(SEARCHMODE.BACKGROUND);
				});
			}

			return isInState;
		}

		//------------------------------------------------------------------------------
		private void buttonSearch_Click(object sender, EventArgs e)
		{
			// The status text is cleared before an interactive search, which empties and refills
			// the list view.
			this.StatusLabel.Text = "";
			DoSearch(SEARCHMODE.INTERACTIVE);
		}

		//------------------------------------------------------------------------------
		private void buttonTransfer_Click(object sender, System.EventArgs e)
		{
			string ip = null;
			string mode = null;

			// Acts only when exactly one row is selected; MultiSelect is off, so the count is
			// either zero or one.
			if (listViewDevices.SelectedItems.Count == 1)
			{
				// Get Index
				foreach (ListViewItem item in listViewDevices.SelectedItems)
				{
					// IP and mode come from the row's text, which is the last reply shown in the
					// list view, not the devices list.
					ip = item.SubItems[COLID_IP].Text;
					mode = item.SubItems[COLID_MODE].Text;
					break;
				}

				// Error: Not in update mode
				if (mode == "Bootloader")
				{
					ShowWarning(WARNING.NEEDUPDATEMODE);
					return;
				}

				// Any mode text other than exactly "Bootloader" is accepted for a file upload,
				// including Erasing or Erased.
				DoTFTPTransfer(ip);
			}
			else
			{
				// Error: No Item selected
				ShowWarning(WARNING.SELECTDEVICEFIRST);
			}
		}

		//------------------------------------------------------------------------------
		private void buttonGotoBootloader_Click(object sender, System.EventArgs e)
		{
			string ip = null;

			if (listViewDevices.SelectedItems.Count == 1)
			{
				// Get Index
				foreach (ListViewItem item in listViewDevices.SelectedItems)
				{
					ip = item.SubItems[COLID_IP].Text;
					break;
				}
				// The bootloader jump is sent without any check of the selected row's mode.
				DoGotoBootloader(ip);
			}
			else
			{
				// Error: No Item selected
                ShowWarning(WARNING.SELECTDEVICEFIRST);
			}
		}

		//------------------------------------------------------------------------------
		private void buttonEraseFlash_Click(object sender, System.EventArgs e)
		{
			string ip = null;
			string mode = null;

			if (listViewDevices.SelectedItems.Count == 1)
			{
				// Get Index
				foreach (ListViewItem item in listViewDevices.SelectedItems)
				{
					ip = item.SubItems[COLID_IP].Text;
					mode = item.SubItems[COLID_MODE].Text;
					break;
				}

				// Error: Not in bootloader mode
				if (mode != "Bootloader")
				{
					ShowWarning(WARNING.NEEDBOOTLOADERMODE);
					return;
				}

				// Reached only for a row whose mode text is exactly "Bootloader"; progress shows
				// up in later search replies.
				DoEraseFlash(ip);
			}
			else
			{
				// Error: No Item selected
                ShowWarning(WARNING.SELECTDEVICEFIRST);
			}
		}

		//------------------------------------------------------------------------------
		private void buttonFirmwareupdate_Click(object sender, System.EventArgs e)
		{
			string ip = null;
			string mode = null;

			if (listViewDevices.SelectedItems.Count == 1)
			{
				// Get Index
				foreach (ListViewItem item in listViewDevices.SelectedItems)
				{
					ip = item.SubItems[COLID_IP].Text;
					mode = item.SubItems[COLID_MODE].Text;
					break;
				}

				// Error: Not in bootloader mode
				if (mode != "Bootloader")
				{
					ShowWarning(WARNING.NEEDBOOTLOADERMODE);
					return;
				}

				// Runs the bootloader upload directly, outside the update state machine, so no
				// erase step or wait comes before it.
				DoFirmwareTransfer(ip);
			}
			else
			{
				// Error: No Item selected
                ShowWarning(WARNING.SELECTDEVICEFIRST);
			}
		}

		//------------------------------------------------------------------------------
		private void udp_callback(IAsyncResult target)
		{
			EndPoint ep = new IPEndPoint(IPAddress.Any, 0);
			// Handles one datagram, then starts the next receive at the end of the method.
			int iRx = this.serverSocket.EndReceiveFrom(target, ref ep);
			// Datagrams shorter than 30 bytes are dropped without parsing; the 17-byte search
			// request is one such datagram.
			if (iRx >= 30)
			{
				string serial = null;
				string firmware = null;
				string mode = null;

				// The whole 512-byte buffer is decoded, including the zero bytes after the
				// datagram. Zeroing the buffer right after keeps a shorter next reply from picking
				// up this one's leftovers.
				string reply = ByteArrayToString(this.rxBuffer);

				for (int i = 0; i < this.rxBuffer.Length; i++) { this.rxBuffer[i] = 0; }

				foreach (string line in reply.Split('\n'))
				{
					line.Trim();
					if (line.StartsWith("Serial:"))
					{
						// Splits on every colon and takes the second part, so "Serial:ABC" gives
						// "ABC", but any text after a further colon is dropped.
						String[] strarr = line.Split(':');
						serial = strarr[1];
					}
					else if (line.StartsWith("Firmware:"))
					{
						String[] strarr = line.Split(':');
						firmware = strarr[1];
					}
					else if (line.StartsWith("Mode:"))
					{
						String[] strarr = line.Split(':');
						mode = strarr[1];
						// "100% erased" is checked first because it also contains "% erased". For
						// example, "40% erased" becomes Erasing and "100% erased" becomes Erased.
						if (mode.Contains("100% erased")) { mode = "Erased"; }
						else if (mode.Contains("% erased")) { mode = "Erasing"; }
					}
				}
				// The sender's address, not a field in the reply, becomes the IP column.
				string ip = ((IPEndPoint)ep).Address.ToString();
				string hostname;
				try
				{
					// The reverse lookup runs on the socket callback thread and may wait on DNS
					// before the next receive is started.
					hostname = Dns.GetHostEntry(ip).HostName;
				}
				catch (SocketException)
				{
					// An address without a reverse entry is listed under the address itself.
					hostname = ip;
				}
				// Only replies with a Serial line are passed on; firmware and mode may be null.
				// NewData is posted to the UI thread, so the devices list is changed there.
				if ((ip != null) && (serial != null))
				{
					this.BeginInvoke(new NewDataDelegate(NewData), new object[] { serial, ip, hostname, firmware, mode });
				}
			}
			this.serverSocket.BeginReceiveFrom(this.rxBuffer, 0, this.rxBuffer.Length, SocketFlags.None, ref ep, new AsyncCallback(this.udp_callback), null);
		}
		
		//------------------------------------------------------------------------------
		private string AvailableFirmwareVersion()
		{
			// Returns the version of the first bootloader entry in config order, or an empty
			// string when there is none. Only firmware elements read a version attribute.
			foreach (var file in this.configData)
			{
				if (file.transfermode == "bootloader")
				{
					return file.version;
				}
			}
			return "";
		}
		
		//------------------------------------------------------------------------------
		private ListViewItem FindDeviceWithSerial(string serial)
		{
			// Searches from newest to oldest, so the latest row wins if a serial appears twice.
			// Returns null when no reply for the serial has arrived since the last search cleared
			// the list.
			for (int i = (devices.Count - 1); 0 <= i; i--)
			{
				ListViewItem item = (ListViewItem)devices[i];
				if (item.SubItems[COLID_SERIAL].Text == serial)
				{
					return item;
				}
			}
			return null;
		}

		//------------------------------------------------------------------------------
		private void NewData(string serial, string ip, string hostname, string firmware, string mode)
		{
			// Keeps one row per serial. A known serial has its IP, hostname and mode overwritten
			// in place; a new serial gets a row with all five subitems, and the firmware cell is
			// filled in below.
			var device = FindDeviceWithSerial(serial);
			if (device != null)
			{
				// Update only
				device.SubItems[COLID_IP].Text = ip;
				device.SubItems[COLID_NAME].Text = hostname;
				device.SubItems[COLID_MODE].Text = mode;
			}
			else
			{
				// Create new
				device = new ListViewItem(serial);
				// Index 0 is the single image the designer loads into DeviceImages.
				device.ImageIndex = 0;
				device.SubItems.Add(ip);
				device.SubItems.Add(hostname);
				device.SubItems.Add("");
				device.SubItems.Add(mode);
				devices.Add(device);
			}

			// Decide for artificial 'update firmware available'
			if ((configData.Count > 0) && (firmware != null))
			{
				// Versions of dotted numbers are compared part by part as numbers, any other as
				// text. Equal or later counts as up to date. Without a bootloader entry the target
				// is "", so every version counts as up to date.
				Version deviceVersion, availableVersion;
				// Example: device "1.10" against available "1.9" parses as versions, and since 10
				// > 9 no update is shown; compared as plain text, "1.10" would sort before "1.9".
				// A single number such as "3" does not parse as a Version, so it falls back to the
				// text comparison.
				if ((Version.TryParse(firmware, out deviceVersion) && Version.TryParse(this.AvailableFirmwareVersion(), out availableVersion))
					? (deviceVersion >= availableVersion)
					: (firmware.CompareTo(this.AvailableFirmwareVersion()) >= 0))
				{
					device.SubItems[COLID_FIRMWARE].Text = String.Format(hm_sec_cen_search_tool.Properties.UIStrings.NoUpdateNecessary, firmware);
				}
				else
				{
					device.SubItems[COLID_FIRMWARE].Text = String.Format(hm_sec_cen_search_tool.Properties.UIStrings.UpdateAvailable, firmware);
				}
			}
			else if (firmware != null)
			{
				// With no usable config entries, the raw firmware text is shown with no update
				// hint.
				device.SubItems[COLID_FIRMWARE].Text = firmware;
			}
			else
			{
				device.SubItems[COLID_FIRMWARE].Text = "";
			}
			
			// Restores the selection remembered by listViewDevices_Leave; while none has been
			// remembered, every row is marked selected.
			device.Selected = ((serial == selectedSerial) || (selectedSerial == ""));

			// Only update GUI on interactive searches
			if (isInteractiveSearchInProgress)
			{
				// Search in list
				var item = this.listViewDevices.FindItemWithText(serial);
				// Replaces the existing row for the serial, or adds the row and re-sorts by
				// serial. Both changes are queued once more with BeginInvoke.
				if (item != null)
				{
					this.BeginInvoke((MethodInvoker)delegate () {
						this.listViewDevices.Items[this.listViewDevices.Items.IndexOf(item)] = device;
					});
				}
				else
				{
					this.BeginInvoke((MethodInvoker)delegate () {
						this.listViewDevices.Items.Add(device);
						this.listViewDevices.Sort();
					});
				}
			}
		}
		
		//------------------------------------------------------------------------------
		private string ByteArrayToString(byte[] arr)
		{
			// Each byte becomes one character. Zero bytes stay as NUL characters, so the text
			// after the last newline carries them.
			ASCIIEncoding enc = new ASCIIEncoding();
			return enc.GetString(arr);
		}
		
		//------------------------------------------------------------------------------
		private void TransferThread(Object TransferOptions)
		{
			// Takes a boxed Transfer.Options and runs a download or an upload depending on its
			// Action.
			if (((Transfer.Options)TransferOptions).Action == Transfer.Type.GET)
			{
				// Download file
				TFTPC.Get(TransferOptions);
			}
			else
			{
				// Upload file
				TFTPC.Put(TransferOptions);
			}
		}
		
		//------------------------------------------------------------------------------
		private void ReadConfigFile()
		{
			// Reads config.xml, from disk or from an embedded resource, into configData. Only a
			// root element named config is read. Its sound and firmware children become entries;
			// other elements and other roots are ignored without a warning.
			if (!Resource.FileOrResourceExists(CONFIGFILE))
			{
				ShowWarning(WARNING.CANNOTREADCONFIG);
				return;
			}

			// Read configuration file from resource
			XmlDocument doc = new XmlDocument();
			// With no resolver, references in the document to external files or DTDs are not
			// loaded.
			doc.XmlResolver = null;
			doc.Load(Resource.StreamFromFileOrResource(CONFIGFILE));
			XmlElement root = doc.DocumentElement;
			
			if (root.Name == "config")
			{
				// Iterate items
				foreach (XmlNode item in root.ChildNodes)
				{
					ConfigData data = new ConfigData();
					switch (item.Name)
					{
						case "sound":
						{
							// Attributes may come in any order; the type is set only when a file
							// attribute is present.
							foreach (XmlAttribute attr in item.Attributes)
							{
								if (attr.Name == "file")
								{
									data.type = "sound";
									data.filename = attr.InnerText;
								}
								else if (attr.Name == "description")
								{
									data.description = attr.InnerText;
								}
								else if (attr.Name == "transfermode")
								{
									data.transfermode = attr.InnerText;
								}
							}
						} break;
						case "firmware":
						{
							foreach (XmlAttribute attr in item.Attributes)
							{
								if (attr.Name == "file")
								{
									data.type = "firmware";
									data.filename = attr.InnerText;
								}
								else if (attr.Name == "description")
								{
									data.description = attr.InnerText;
								}
								else if (attr.Name == "transfermode")
								{
									data.transfermode = attr.InnerText;
								}
								else if (attr.Name == "version")
								{
									// Only firmware entries carry a version;
									// AvailableFirmwareVersion reads it from the first bootloader
									// entry.
									data.version = attr.InnerText;
								}
							}
						} break;
					}
					// Add element
					if (data.type != "")
					{
						configData.Add(data);
					}
				}
			}
		}
		
		//------------------------------------------------------------------------------
		private void CheckConfigData()
		{
			// Keeps the entries whose file exists on disk or as a resource, and reports all
			// missing ones in one message, each quoted on its own line. For missing a.wav and
			// b.bin, the list is "a.wav" and "b.bin" on two lines.
			List<ConfigData> validData = new List<ConfigData>();

			string invalidFiles = "";

			foreach (var file in configData)
			{
				if (!Resource.FileOrResourceExists(file.filename))
				{
					invalidFiles += "\"" + file.filename + "\"" + "\n";
				}
				else
				{
					validData.Add(file);
				}
			}

			if (invalidFiles != "")
			{
				ShowWarning(WARNING.CANNOTREADFILE, String.Format(hm_sec_cen_search_tool.Properties.UIStrings.WarningCannotReadResourceFile, invalidFiles));
			}

			// ReadConfigFile runs only from the constructor, so transfers and the firmware
			// comparison see only this filtered list.
			configData = validData;
		}
		
		//------------------------------------------------------------------------------
		private string XmlGetAttribute(XmlNode node, string name)
		{
			try
			{
				// Returns the named attribute's text, or an empty string when the attribute is
				// missing and the lookup throws.
				return node.Attributes[name].InnerText;
			}
			catch
			{
				return "";
			}
		}

		//------------------------------------------------------------------------------
		private void UpdateStatus_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
		}

		//------------------------------------------------------------------------------
		private void listViewDevices_Leave(object sender, EventArgs e)
		{
			var selectedIndex = -1;
			// Remembers the selected row's serial when focus leaves the list; with no selection,
			// the earlier serial is kept.
			if (this.listViewDevices.SelectedIndices.Count == 1)
			{
				selectedIndex = this.listViewDevices.SelectedIndices[0];
				this.selectedSerial = this.listViewDevices.Items[selectedIndex].Text;
			}
		}

		//------------------------------------------------------------------------------
		private bool IsInCommandLineArgs(string token)
		{
			// The program path is one of the arguments too. Matching is whole-token and
			// case-insensitive, so --VERBOSE counts but --verbose=1 does not.
			var args = Environment.GetCommandLineArgs();
			foreach (var arg in args)
			{
				if (arg.Equals(token, StringComparison.InvariantCultureIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		//------------------------------------------------------------------------------
		private void MainForm_Shown(object sender, EventArgs e)
		{
			// Sets all visible texts from UIStrings when the form is first shown, then starts the
			// first interactive search.
			this.Text = String.Format(hm_sec_cen_search_tool.Properties.UIStrings.CaptionMainForm, DisplayNames.ProductName);
			this.miFile.Text = hm_sec_cen_search_tool.Properties.UIStrings.MenuFile;
			this.miRefreshDeviceList.Text = hm_sec_cen_search_tool.Properties.UIStrings.MenuFileRefreshDeviceList;
			this.miUpdateDevice.Text = hm_sec_cen_search_tool.Properties.UIStrings.MenuFileUpdate;
			this.miFileExit.Text = hm_sec_cen_search_tool.Properties.UIStrings.MenuFileExit;
			this.miHelp.Text = hm_sec_cen_search_tool.Properties.UIStrings.MenuHelp;
			this.miHelpAbout.Text = String.Format(hm_sec_cen_search_tool.Properties.UIStrings.MenuHelpAbout, DisplayNames.ProductName);
			this.listViewDevices.Columns[COLID_SERIAL].Text = hm_sec_cen_search_tool.Properties.UIStrings.CaptionColumnSerial;
			this.listViewDevices.Columns[COLID_IP].Text = hm_sec_cen_search_tool.Properties.UIStrings.CaptionColumnIPAddress;
			this.listViewDevices.Columns[COLID_NAME].Text = hm_sec_cen_search_tool.Properties.UIStrings.CaptionColumnName;
			this.listViewDevices.Columns[COLID_FIRMWARE].Text = hm_sec_cen_search_tool.Properties.UIStrings.CaptionColumnFirmwareVersion;
			if (!(IsInCommandLineArgs(COMMAND_SHOWMODE)))
			{
				// Without --showmode, the firmware column adds the mode column's width to its own;
				// the mode column itself stays in place.
				this.listViewDevices.Columns[COLID_FIRMWARE].Width = this.listViewDevices.Columns[COLID_FIRMWARE].Width + this.listViewDevices.Columns[COLID_MODE].Width;
			}
			this.listViewDevices.Columns[COLID_MODE].Text = hm_sec_cen_search_tool.Properties.UIStrings.CaptionColumnDeviceMode;
			this.buttonSearch.Text = hm_sec_cen_search_tool.Properties.UIStrings.CaptionButtonSearch;
			this.buttonUpdate.Text = hm_sec_cen_search_tool.Properties.UIStrings.CaptionButtonUpdate;
			this.buttonCloseWindow.Text = hm_sec_cen_search_tool.Properties.UIStrings.CaptionButtonClose;

			StatusLabel.Text = "";
			// Do search network for devices
			DoSearch(SEARCHMODE.INTERACTIVE);
		}

		//------------------------------------------------------------------------------
		private void buttonUpdate_Click(object sender, EventArgs e)
		{
			int selectedIndex = -1;
			if (this.listViewDevices.SelectedIndices.Count == 1)
			{
				// Get device and refresh
				selectedIndex = this.listViewDevices.SelectedIndices[0];
				string deviceSerial = this.listViewDevices.Items[selectedIndex].Text;
				// The modal hint to put the device into update mode comes first; the run starts
				// only after the user closes it.
				ShowWarning(WARNING.HINTUPDATEMODE);
				DoUpdate(deviceSerial);
			}
			else
			{
				// Error: No Item selected
				ShowWarning(WARNING.SELECTDEVICEFIRST);
			}
		}

		//------------------------------------------------------------------------------
		private void buttonCloseWindow_Click(object sender, EventArgs e)
		{
			Close();
		}

		//------------------------------------------------------------------------------
		private void miFileExit_Click(object sender, EventArgs e)
		{
			// The menu items reuse the button handlers, so both paths behave the same.
			this.buttonCloseWindow_Click(sender, e);
		}

		//------------------------------------------------------------------------------
		private void miHelpAbout_Click(object sender, EventArgs e)
		{
			// Each click opens a new modeless About window.
			fmAbout fmAbout = new fmAbout();
			fmAbout.Show();
		}

		//------------------------------------------------------------------------------
		private void miRefreshDeviceList_Click(object sender, EventArgs e)
		{
			buttonSearch_Click(sender, e);
		}

		//------------------------------------------------------------------------------
		private void miUpdateDevice_Click(object sender, EventArgs e)
		{
			buttonUpdate_Click(sender, e);
		}

		//------------------------------------------------------------------------------
		// Update State Implementation
		//------------------------------------------------------------------------------
		private bool IsUpdateStateTimeout()
		{
			// Zero counts as expired: after 20 decrements of a 10-second window, exactly 0
			// remains.
			return (updateStateTimeout.TotalMilliseconds <= 0);
		}

		//------------------------------------------------------------------------------
		private void SetUpdateStateTimeout(int Seconds)
		{
			// Resets the window and gives the bar one unit per second, so for 20 s the bar runs
			// from 0 to 20.
			updateStateTimeout = TimeSpan.FromSeconds(Seconds);
			// Define progress bar range
			this.BeginInvoke((MethodInvoker)delegate () {
				this.statusProgress.Maximum = Seconds;
				this.statusProgress.Value = 0;
			});
			
		}

		//------------------------------------------------------------------------------
		private void DecreaseUpdateStateTimeout()
		{
			// Subtracts one 500 ms interval and shows elapsed whole seconds. With 10 s set, three
			// ticks leave 8.5 s, the cast truncates that to 8, and the bar shows 2.
			updateStateTimeout -= TimeSpan.FromMilliseconds(UpdateTimer.Interval);
			this.BeginInvoke((MethodInvoker)delegate () {
				this.statusProgress.Value = this.statusProgress.Maximum - (int)updateStateTimeout.TotalSeconds;
			});
		}

		//------------------------------------------------------------------------------
		private void UpdateTimer_Tick(object sender, EventArgs e)
		{
            // The timer stays off for the whole tick, because transfers and modal messages inside
            // it can take longer than 500 ms. It is restarted at the end only for states that are
            // not final.
            UpdateTimer.Enabled = false;
			switch (updateState)
			{
				case UPDATESTATE.START:
					// A device already in bootloader mode skips the file upload and goes straight
					// to the erase and firmware steps.
					if (IsDeviceInState(updateDeviceSerial, DEVICEMODE.APPLICATION_UPDATE))
					{
						updateState = UPDATESTATE.DEVICEREADYFORFILESUPDATE;
					}
					else if (IsDeviceInState(updateDeviceSerial, DEVICEMODE.BOOTLOADER))
					{
						updateState = UPDATESTATE.DEVICEREADYFORFIRMWAREUPDATE;
					}
					else
					{
						if (IsUpdateStateTimeout())
						{
							// Timeout
							updateState = UPDATESTATE.NOTREADY;
							this.BeginInvoke((MethodInvoker)delegate () {
								this.StatusLabel.Text = hm_sec_cen_search_tool.Properties.UIStrings.StatusDeviceNotInUpdateMode;
							});
						}
						else
						{
							DecreaseUpdateStateTimeout();
						}
					}
					break;

				case UPDATESTATE.DEVICEREADYFORFILESUPDATE:
					if (IsTFTPTransferNeccessary())
					{
						// The whole TFTP upload runs inside this tick.
						if (!DoTFTPTransfer(updateDeviceIP))
						{
							// A failed upload ends the run; its status stays.
							updateState = UPDATESTATE.CANCELED;
							break;
						}
					}

					if (IsFirmwareTransferNecessary())
					{
						// Initiate bootloader jump
						SetUpdateStateTimeout(20);
						// The 20 s window is set before the jump command, so UPDATEDFILES counts
						// from the moment it is sent.
						updateState = UPDATESTATE.UPDATEDFILES;
						DoGotoBootloader(updateDeviceIP);
					}
					else
					{
						updateState = UPDATESTATE.FINISHED;
					}
					break;
					
				case UPDATESTATE.UPDATEDFILES:
					// Waits up to 20 s for a reply showing bootloader mode; on time-out the run is
					// canceled with a status text but no message box.
					if (IsDeviceInState(updateDeviceSerial, DEVICEMODE.BOOTLOADER))
					{
						updateState = UPDATESTATE.DEVICEREADYFORFIRMWAREUPDATE;
					}
					else
					{
						if (IsUpdateStateTimeout())
						{
							// Timeout
							updateState = UPDATESTATE.CANCELED;
							this.BeginInvoke((MethodInvoker)delegate () {
								this.StatusLabel.Text = hm_sec_cen_search_tool.Properties.UIStrings.StatusDeviceNotInBootloaderMode;
							});
						}
						else
						{
							DecreaseUpdateStateTimeout();
						}
					}
					break;

				case UPDATESTATE.DEVICEREADYFORFIRMWAREUPDATE:
					// Erasing gets a 40 s window, set before the erase command is sent.
					SetUpdateStateTimeout(40);
					updateState = UPDATESTATE.ERASINGFLASH;
					DoEraseFlash(updateDeviceIP);
					break;
					
				case UPDATESTATE.ERASINGFLASH:
					// While the device reports Erasing, the window is counted down to zero but not
					// checked, so the wait lasts as long as Erasing keeps being reported.
					if (IsDeviceInState(updateDeviceSerial, DEVICEMODE.ERASING))
					{
						if (!IsUpdateStateTimeout())
						{
							DecreaseUpdateStateTimeout();
						}
					}
					else if (IsDeviceInState(updateDeviceSerial, DEVICEMODE.ERASED))
					{
						// An Erased report opens a 20 s window for the device to show up in
						// bootloader mode before the firmware upload.
						SetUpdateStateTimeout(20);
						updateState = UPDATESTATE.ERASEDFLASH;
					}
					else
					{
						if (IsUpdateStateTimeout())
						{
							// Don't time out here: the erased state may have been missed (power loss, several hosts)
							// Give the device one more chance to show up in bootloader mode
							SetUpdateStateTimeout(20);
							updateState = UPDATESTATE.ERASEDFLASH;
						}
						else
						{
							DecreaseUpdateStateTimeout();
						}
					}
					break;
					
				case UPDATESTATE.RETRYERASINGFLASH:
					// Behaves like the branches of ERASINGFLASH other than Erasing: an Erased
					// report or an expired window moves to ERASEDFLASH with 20 s.
					if (IsDeviceInState(updateDeviceSerial, DEVICEMODE.ERASED))
					{
						SetUpdateStateTimeout(20);
						updateState = UPDATESTATE.ERASEDFLASH;
					}
					else
					{
						if (IsUpdateStateTimeout())
						{
							// Don't time out here: power loss
							SetUpdateStateTimeout(20);
							updateState = UPDATESTATE.ERASEDFLASH;
						}
						else
						{
							DecreaseUpdateStateTimeout();
						}
					}
					break;

				// DoFirmwareTransfer runs inside this tick. If it succeeds, the device then gets 30 s
				// to report application mode.
				case UPDATESTATE.ERASEDFLASH:
					if (IsDeviceInState(updateDeviceSerial, DEVICEMODE.BOOTLOADER))
					{
						if (!DoFirmwareTransfer(updateDeviceIP))
						{
							// A failed upload ends the run; its status stays.
							updateState = UPDATESTATE.CANCELED;
							break;
						}
						
						this.BeginInvoke((MethodInvoker)delegate () {
							this.StatusLabel.Text = hm_sec_cen_search_tool.Properties.UIStrings.StatusDeviceBeingRebooted;
						});
						SetUpdateStateTimeout(30);
						updateState = UPDATESTATE.UPDATEDFIRMWARE;
					}
					else
					{
						if (IsUpdateStateTimeout())
						{
							// Timeout
							updateState = UPDATESTATE.CANCELED;
							this.BeginInvoke((MethodInvoker)delegate () {
								this.StatusLabel.Text = hm_sec_cen_search_tool.Properties.UIStrings.StatusDeviceNotInBootloaderMode;
							});
						}
						else
						{
							DecreaseUpdateStateTimeout();
						}
					}
					break;
					
				case UPDATESTATE.UPDATEDFIRMWARE:
					// A time-out here ends the run as UNFINISHED, which asks the user to interrupt
					// power, rather than CANCELED.
					if (IsDeviceInState(updateDeviceSerial, DEVICEMODE.APPLICATION))
					{
						updateState = UPDATESTATE.FINISHED;
					}
					else
					{
						if (IsUpdateStateTimeout())
						{
							// Timeout
							updateState = UPDATESTATE.UNFINISHED;
						}
						else
						{
							DecreaseUpdateStateTimeout();
						}
					}
					break;

				case UPDATESTATE.FINISHED:
					break;
					
				case UPDATESTATE.CANCELED:
					break;

				case UPDATESTATE.NOTREADY:
					break;

				case UPDATESTATE.UNFINISHED:
					break;

				default:
					// Any state not listed ends the run as canceled.
					updateState = UPDATESTATE.CANCELED;
					break;
			}
			
			// Only NOTREADY, FINISHED and UNFINISHED produce a message or status here; CANCELED
			// keeps whatever status text the failing step set.
			switch (updateState)
			{
				case UPDATESTATE.NOTREADY:
					ShowWarning(WARNING.NEEDUPDATEMODE);
					break;
				case UPDATESTATE.FINISHED:
					this.BeginInvoke((MethodInvoker)delegate () {
						this.StatusLabel.Text = hm_sec_cen_search_tool.Properties.UIStrings.StatusUpdateCompleted;
					});
					break;
				case UPDATESTATE.UNFINISHED:
					ShowWarning(WARNING.TRYINTERRUPTPOWER);
					break;
			}
			
			// A final state leaves the timer off and queues the clean-up: buttons enabled again,
			// bar cleared, and an interactive search so the list shows the device's new state.
			if (updateState == UPDATESTATE.FINISHED || updateState == UPDATESTATE.UNFINISHED || updateState == UPDATESTATE.NOTREADY || updateState == UPDATESTATE.CANCELED)
			{
				this.BeginInvoke((MethodInvoker)delegate () {
					this.buttonSearch.Enabled = true;
					this.buttonUpdate.Enabled = true;
					this.buttonCloseWindow.Enabled = true;
					this.statusProgress.Value = 0;
					this.statusProgress.Owner.Update();

					// Refresh device list
					DoSearch(SEARCHMODE.INTERACTIVE);
				});
			}
			else
			{
				// States that are not final restart the timer, so the next step runs about 500 ms
				// after this tick ends.
				UpdateTimer.Enabled = true;
			}
		}
	}
}
