// Stand-in for the plant application's common UI utilities: task dialogs, help and busy checks.
namespace Autodesk.ZenlaTro.PnPCommonUiUtils
{
    public static class MoreFunctions
    {
        public const int FormActionOpen = 1;
        public const int FormActionExit = 2;
    }

    public static class PnPUtilClass
    {
        public static int acppDWGCheckerTaskDialog()
        {
            return 0;
        }
    }

    public static class CommandChecking
    {
        public static bool CommandCheckWarning(string commandName)
        {
            return true;
        }
    }
}
