// Stand-in for the shell library of display names, which cannot be had here:
// it holds only the device's name, spelt as the program's commands spell it.
namespace ixsaLia.Windows.Shell
{
	public static class DisplayNames
	{
		public const string ProductName = "HM-Sec-Cen";
	}
}
