/*
 * The other half of PnPInteropMapping: the name of the property pair that holds a class map's
 * validation flag.
 */
namespace Autodesk.ZenlaTro.Interop;

public partial class PnPInteropMapping
{
	/// <summary>
	/// Name of the pair whose model name is "1" or "0"; GetMappedPropertiesSpecial leaves it out.
	/// </summary>
	public static string GetClassValidateKey()
	{
		return "PnPClassValidate";
	}
}
