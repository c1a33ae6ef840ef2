/*
 * Records the culture at startup. When the current culture cannot run a simple string comparison,
 * it switches the runtime's default cultures to invariant through reflection on private
 * CultureInfo fields.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace IxneVia.Client.CommonUtils
{
	/// <summary>Helper class for setting the default culture to invariant</summary>
	public class CultureHelper
	{
		private static readonly Type s_CultureInfoType;
		private static readonly Object[] s_ObjectArray;

		public static CultureInfo OriginalCulture = CultureInfo.CurrentCulture;
		public static readonly CultureInfo SystemCulture = CultureInfo.InvariantCulture;


		/// <summary>
		/// SystemCulture's initializer sets it to invariant, and this line then replaces it with
		/// the current culture; it stays invariant only if reading CurrentCulture throws.
		/// </summary>
		static CultureHelper()
		{
			s_CultureInfoType = typeof(CultureInfo);
			s_ObjectArray = new Object[] { CultureInfo.InvariantCulture };

			try
			{
				SystemCulture = CultureInfo.CurrentCulture;
			}
			catch
			{
			}
		}

		/// <summary>
		/// The body is empty; calling it runs the static initializers and constructor, so
		/// OriginalCulture is captured at that point.
		/// </summary>
		public static void Init()
		{
		}

		public static void SetDefaultCultureIfRelevant()
		{
            try
            {
                "a".StartsWith("", false, CultureInfo.CurrentCulture);
            }
            catch
            {
                SetDefaultCulture();
            }
		}

		/// <summary>
		/// Errors, such as a runtime without these private fields, are swallowed and leave the
		/// cultures unchanged.
		/// </summary>
		private static void SetDefaultCulture()
		{
			try
			{
				s_CultureInfoType.InvokeMember("m_userDefaultCulture",
					  BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.SetField,
					  null, CultureInfo.InvariantCulture, s_ObjectArray);

				s_CultureInfoType.InvokeMember("m_userDefaultUICulture",
					  BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.SetField,
					  null, CultureInfo.InvariantCulture, s_ObjectArray);
			}
			catch
			{
			}
		}
	}
}
