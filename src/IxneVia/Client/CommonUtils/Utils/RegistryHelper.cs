using Microsoft.Win32;

namespace IxneVia.Client.CommonUtils.Utils
{
	public static class RegistryHelper
	{
		private const string kCurrentUserSubKey = @"Software\Ixnevia\Ixnevia\";

		/// <summary>
		/// The per-user key, created when asked, else opened; null when it is absent.
		/// </summary>
		public static RegistryKey GetOWCurrentUserUserKey(bool requestWriteAccess, bool createIfNotExist)
		{
			if (createIfNotExist)
				return Registry.CurrentUser.CreateSubKey(kCurrentUserSubKey);
			return Registry.CurrentUser.OpenSubKey(kCurrentUserSubKey, requestWriteAccess);
		}
	}
}
