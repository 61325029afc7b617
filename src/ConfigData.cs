namespace hm_sec_cen_search_tool
{
	/// <summary>
	/// One entry of config.xml: a file for the device, and how it is sent.
	/// </summary>
	class ConfigData
	{
		public string type = "";
		public string filename = "";
		public string description = "";
		public string transfermode = "";
		public string version = "";
	}
}
