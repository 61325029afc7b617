// Stand-in for the resource access library, which cannot be had here:
// a name is a file in the working folder, else a resource of the program's assembly.
using System.IO;
using System.Reflection;

namespace ResourceAccess
{
	public static class Resource
	{
		//------------------------------------------------------------------------------
		public static bool FileOrResourceExists(string Name)
		{
			return File.Exists(Name) || ResourceName(Name) != null;
		}

		//------------------------------------------------------------------------------
		public static Stream StreamFromFileOrResource(string Name)
		{
			if (File.Exists(Name))
			{
				return File.OpenRead(Name);
			}
			return typeof(Resource).Assembly.GetManifestResourceStream(ResourceName(Name));
		}

		//------------------------------------------------------------------------------
		private static string ResourceName(string Name)
		{
			// Embedded resources carry the namespace in front of the file name.
			foreach (string resourceName in typeof(Resource).Assembly.GetManifestResourceNames())
			{
				if (resourceName == Name || resourceName.EndsWith("." + Name))
				{
					return resourceName;
				}
			}
			return null;
		}
	}
}
