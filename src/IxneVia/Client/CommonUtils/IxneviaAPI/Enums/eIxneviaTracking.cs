/*
 * Enum without named members; callers cast integers, as tests do with 12.
 */
namespace IxneVia.Client.CommonUtils.IxneviaAPI.Enums
{
	public enum eIxneviaTracking
	{
	}
}
