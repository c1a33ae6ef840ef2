/*
 * Updater state enum without named members; values are cast from integers.
 */
namespace IxneVia.Client.CommonUtils
{
	public enum eUpdatorState
	{
	}
}
