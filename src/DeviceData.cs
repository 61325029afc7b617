/*
 * Turns one row of the device list back into a device record: the serial, the address and a mode
 * parsed from the row's mode text. Any mode text that is not listed, including an empty one,
 * becomes APPLICATION.
 */
using System.Windows.Forms;

namespace hm_sec_cen_search_tool
{
	/// <summary>
	/// A listed device, read from its row of the device list.
	/// </summary>
	class DeviceData
	{
		public string Serial;
		public string IP;
		public DEVICEMODE Mode;

		//------------------------------------------------------------------------------
		public DeviceData(ListViewItem Item)
		{
			// The columns are picked by MainForm's COLID constants, so the row needs a subitem at
			// each of those indexes or the indexer throws.
			this.Serial = Item.SubItems[MainForm.COLID_SERIAL].Text;
			this.IP = Item.SubItems[MainForm.COLID_IP].Text;
			switch (Item.SubItems[MainForm.COLID_MODE].Text)
			{
				case "Update": this.Mode = DEVICEMODE.APPLICATION_UPDATE; break;
				case "Bootloader": this.Mode = DEVICEMODE.BOOTLOADER; break;
				case "Erasing": this.Mode = DEVICEMODE.ERASING; break;
				case "Erased": this.Mode = DEVICEMODE.ERASED; break;
				default: this.Mode = DEVICEMODE.APPLICATION; break;
			}
		}
	}
}
