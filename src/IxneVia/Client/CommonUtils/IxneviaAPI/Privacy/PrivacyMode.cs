/*
 * Flags enum whose only named bit is Essential, 1; other bits combine with it.
 */
using System;

namespace IxneVia.Client.CommonUtils.IxneviaAPI.Privacy
{
	[Flags]
	public enum PrivacyMode
	{
		Essential = 1
	}
}
