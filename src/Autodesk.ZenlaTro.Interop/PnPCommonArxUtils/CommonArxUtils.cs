/*
 * Declares CommonArxUtils, a public class with only an empty constructor.
 */
namespace Autodesk.ZenlaTro.PnPCommonArxUtils;

public class CommonArxUtils
{
	public CommonArxUtils()
	{
	}
}
