using System;
using System.Windows.Forms;

namespace hm_sec_cen_search_tool
{
	partial class MainForm
	{
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.Windows.Forms.ColumnHeader DevicesSerial;
		private System.Windows.Forms.ColumnHeader DevicesIP;
		private System.Windows.Forms.ColumnHeader DevicesHostname;
		private System.Windows.Forms.ColumnHeader DevicesFirmware;
		private System.Windows.Forms.ColumnHeader DevicesMode;
		private System.ComponentModel.IContainer components = null;
		
		/// <summary>
		/// Verwendete Ressourcen bereinigen.
		/// </summary>
		/// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Vom Windows Form-Designer generierter Code

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(hm_sec_cen_search_tool.MainForm));
            this.buttonSearch = new System.Windows.Forms.Button();
            this.listViewDevices = new System.Windows.Forms.ListView();
            this.DevicesSerial = new System.Windows.Forms.ColumnHeader();
            this.DevicesIP = new System.Windows.Forms.ColumnHeader();
            this.DevicesHostname = new System.Windows.Forms.ColumnHeader();
            this.DevicesFirmware = new System.Windows.Forms.ColumnHeader();
            this.DevicesMode = new System.Windows.Forms.ColumnHeader();
            this.DeviceImages = new System.Windows.Forms.ImageList(this.components);
            this.buttonTransfer = new System.Windows.Forms.Button();
            this.buttonFirmwareupdate = new System.Windows.Forms.Button();
            this.buttonGotoBootloader = new System.Windows.Forms.Button();
            this.buttonEraseFlash = new System.Windows.Forms.Button();
            this.UpdateStatus = new System.Windows.Forms.StatusStrip();
            this.StatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusProgress = new System.Windows.Forms.ToolStripProgressBar();
            this.buttonUpdate = new System.Windows.Forms.Button();
            this.buttonCloseWindow = new System.Windows.Forms.Button();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.miFile = new System.Windows.Forms.ToolStripMenuItem();
            this.miRefreshDeviceList = new System.Windows.Forms.ToolStripMenuItem();
            this.miUpdateDevice = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.miFileExit = new System.Windows.Forms.ToolStripMenuItem();
            this.miHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.miHelpAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.UpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.UpdateStatus.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonSearch
            // 
            resources.ApplyResources(this.buttonSearch, "buttonSearch");
            this.buttonSearch.Name = "buttonSearch";
            this.buttonSearch.UseVisualStyleBackColor = true;
            this.buttonSearch.Click += new System.EventHandler(this.buttonSearch_Click);
            // 
            // listViewDevices
            // 
            resources.ApplyResources(this.listViewDevices, "listViewDevices");
            this.listViewDevices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.DevicesSerial,
            this.DevicesIP,
            this.DevicesHostname,
            this.DevicesFirmware,
            this.DevicesMode});
            this.listViewDevices.FullRowSelect = true;
            this.listViewDevices.GridLines = true;
            this.listViewDevices.HideSelection = false;
            this.listViewDevices.MultiSelect = false;
            this.listViewDevices.Name = "listViewDevices";
            this.listViewDevices.SmallImageList = this.DeviceImages;
            this.listViewDevices.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listViewDevices.UseCompatibleStateImageBehavior = false;
            this.listViewDevices.View = System.Windows.Forms.View.Details;
            this.listViewDevices.Leave += new System.EventHandler(this.listViewDevices_Leave);
            // 
            // DevicesSerial
            // 
            resources.ApplyResources(this.DevicesSerial, "DevicesSerial");
            // 
            // DevicesIP
            // 
            resources.ApplyResources(this.DevicesIP, "DevicesIP");
            // 
            // DevicesHostname
            // 
            resources.ApplyResources(this.DevicesHostname, "DevicesHostname");
            // 
            // DevicesFirmware
            // 
            resources.ApplyResources(this.DevicesFirmware, "DevicesFirmware");
            // 
            // DevicesMode
            // 
            resources.ApplyResources(this.DevicesMode, "DevicesMode");
            // 
            // DeviceImages
            // 
            this.DeviceImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("DeviceImages.ImageStream")));
            this.DeviceImages.TransparentColor = System.Drawing.Color.LightPink;
            this.DeviceImages.Images.SetKeyName(0, "hm-sec-cen-small.png");
            // 
            // buttonTransfer
            // 
            resources.ApplyResources(this.buttonTransfer, "buttonTransfer");
            this.buttonTransfer.Name = "buttonTransfer";
            this.buttonTransfer.UseVisualStyleBackColor = true;
            this.buttonTransfer.Click += new System.EventHandler(this.buttonTransfer_Click);
            // 
            // buttonFirmwareupdate
            // 
            resources.ApplyResources(this.buttonFirmwareupdate, "buttonFirmwareupdate");
            this.buttonFirmwareupdate.Name = "buttonFirmwareupdate";
            this.buttonFirmwareupdate.UseVisualStyleBackColor = true;
            this.buttonFirmwareupdate.Click += new System.EventHandler(this.buttonFirmwareupdate_Click);
            // 
            // buttonGotoBootloader
            // 
            resources.ApplyResources(this.buttonGotoBootloader, "buttonGotoBootloader");
            this.buttonGotoBootloader.Name = "buttonGotoBootloader";
            this.buttonGotoBootloader.UseVisualStyleBackColor = true;
            this.buttonGotoBootloader.Click += new System.EventHandler(this.buttonGotoBootloader_Click);
            // 
            // buttonEraseFlash
            // 
            resources.ApplyResources(this.buttonEraseFlash, "buttonEraseFlash");
            this.buttonEraseFlash.Name = "buttonEraseFlash";
            this.buttonEraseFlash.UseVisualStyleBackColor = true;
            this.buttonEraseFlash.Click += new System.EventHandler(this.buttonEraseFlash_Click);
            // 
            // UpdateStatus
            // 
            this.UpdateStatus.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.StatusLabel,
            this.statusProgress});
            resources.ApplyResources(this.UpdateStatus, "UpdateStatus");
            this.UpdateStatus.Name = "UpdateStatus";
            this.UpdateStatus.SizingGrip = false;
            this.UpdateStatus.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.UpdateStatus_ItemClicked);
            // 
            // StatusLabel
            // 
            resources.ApplyResources(this.StatusLabel, "StatusLabel");
            this.StatusLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Spring = true;
            // 
            // statusProgress
            // 
            this.statusProgress.Name = "statusProgress";
            resources.ApplyResources(this.statusProgress, "statusProgress");
            // 
            // buttonUpdate
            // 
            resources.ApplyResources(this.buttonUpdate, "buttonUpdate");
            this.buttonUpdate.Name = "buttonUpdate";
            this.buttonUpdate.UseVisualStyleBackColor = true;
            this.buttonUpdate.Click += new System.EventHandler(this.buttonUpdate_Click);
            // 
            // buttonCloseWindow
            // 
            resources.ApplyResources(this.buttonCloseWindow, "buttonCloseWindow");
            this.buttonCloseWindow.Name = "buttonCloseWindow";
            this.buttonCloseWindow.UseVisualStyleBackColor = true;
            this.buttonCloseWindow.Click += new System.EventHandler(this.buttonCloseWindow_Click);
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miFile,
            this.miHelp});
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.Name = "menuStrip1";
            // 
            // miFile
            // 
            this.miFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miRefreshDeviceList,
            this.miUpdateDevice,
            this.toolStripMenuItem1,
            this.miFileExit});
            this.miFile.Name = "miFile";
            resources.ApplyResources(this.miFile, "miFile");
            // 
            // miRefreshDeviceList
            // 
            this.miRefreshDeviceList.Name = "miRefreshDeviceList";
            resources.ApplyResources(this.miRefreshDeviceList, "miRefreshDeviceList");
            this.miRefreshDeviceList.Click += new System.EventHandler(this.miRefreshDeviceList_Click);
            // 
            // miUpdateDevice
            // 
            this.miUpdateDevice.Name = "miUpdateDevice";
            resources.ApplyResources(this.miUpdateDevice, "miUpdateDevice");
            this.miUpdateDevice.Click += new System.EventHandler(this.miUpdateDevice_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // miFileExit
            // 
            this.miFileExit.Name = "miFileExit";
            resources.ApplyResources(this.miFileExit, "miFileExit");
            this.miFileExit.Click += new System.EventHandler(this.miFileExit_Click);
            // 
            // miHelp
            // 
            this.miHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miHelpAbout});
            this.miHelp.Name = "miHelp";
            resources.ApplyResources(this.miHelp, "miHelp");
            // 
            // miHelpAbout
            // 
            this.miHelpAbout.Name = "miHelpAbout";
            resources.ApplyResources(this.miHelpAbout, "miHelpAbout");
            this.miHelpAbout.Click += new System.EventHandler(this.miHelpAbout_Click);
            // 
            // UpdateTimer
            // 
            this.UpdateTimer.Interval = 500;
            this.UpdateTimer.Tick += new System.EventHandler(this.UpdateTimer_Tick);
            // 
            // MainForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonCloseWindow);
            this.Controls.Add(this.buttonUpdate);
            this.Controls.Add(this.UpdateStatus);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.buttonEraseFlash);
            this.Controls.Add(this.buttonGotoBootloader);
            this.Controls.Add(this.buttonFirmwareupdate);
            this.Controls.Add(this.buttonTransfer);
            this.Controls.Add(this.listViewDevices);
            this.Controls.Add(this.buttonSearch);
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Shown += new System.EventHandler(this.MainForm_Shown);
            this.UpdateStatus.ResumeLayout(false);
            this.UpdateStatus.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
        #endregion

		public System.Windows.Forms.ListView listViewDevices;
		private System.Windows.Forms.Button buttonTransfer;
		private System.Windows.Forms.Button buttonFirmwareupdate;
		private System.Windows.Forms.Button buttonGotoBootloader;
		private System.Windows.Forms.Button buttonEraseFlash;
		private System.Windows.Forms.ImageList DeviceImages;
		private System.Windows.Forms.StatusStrip UpdateStatus;
		private System.Windows.Forms.ToolStripProgressBar statusProgress;
		private System.Windows.Forms.ToolStripStatusLabel StatusLabel;
		private System.Windows.Forms.Button buttonUpdate;
		private System.Windows.Forms.Button buttonCloseWindow;
		private System.Windows.Forms.Button buttonSearch;
		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem miFile;
		private System.Windows.Forms.ToolStripMenuItem miRefreshDeviceList;
		private System.Windows.Forms.ToolStripMenuItem miUpdateDevice;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem miFileExit;
		private System.Windows.Forms.ToolStripMenuItem miHelp;
		private System.Windows.Forms.ToolStripMenuItem miHelpAbout;
		private System.Windows.Forms.Timer UpdateTimer;
    }
}
