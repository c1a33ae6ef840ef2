/*
 * Delegates to WebUtility.UrlEncode, which turns spaces into plus signs.
 */
using System.Net;

namespace IxneVia.Client.CommonUtils.Helper
{
	public static class HttpUtility
	{
		public static string UrlEncode(string value)
		{
			return WebUtility.UrlEncode(value);
		}
	}
}
