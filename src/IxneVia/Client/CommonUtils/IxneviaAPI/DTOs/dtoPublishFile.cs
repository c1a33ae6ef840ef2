/*
 * Class without members; Newtonsoft.Json ignores unknown JSON members, so any object maps to an
 * empty instance.
 */
namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs
{
	public class dtoPublishFile
	{
	}
}
