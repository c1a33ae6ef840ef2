using Microsoft.Win32;
using System;

namespace IxneVia.Client.CommonUtils.Helper
{
	public static class PartnersHelper
	{
		/// <summary>
		/// The "PartnerID" value of the machine key; 0 when it is absent.
		/// </summary>
		public static int FetchPartnerIdFromLocalMachineRegistry()
		{
			using (RegistryKey localKey = IxneviaInfoBase.GetIxneviaLocalMachineRegKey())
			{
				return Convert.ToInt32(localKey?.GetValue("PartnerID") ?? 0);
			}
		}
	}
}
