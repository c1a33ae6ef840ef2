using System;

namespace IxneVia.Client.BL.Utils
{
	public static class AdminUtil
	{
		/// <summary>
		/// Windows NT 6.0 (Vista) or later; false on any other system.
		/// </summary>
		public static bool IsVistaOrHigher()
		{
			OperatingSystem os = Environment.OSVersion;
			return os.Platform == PlatformID.Win32NT && os.Version.Major >= 6;
		}
	}
}
