// Stand-in for the plant application's common task dialogs: the alert is written to the command
// line instead of a dialog.
using System;
using System.Windows.Forms;

namespace Autodesk.ZenlaTro.PnP3dCommonUIMgd
{
    public static partial class TaskDialogs
    {
        public static void ShowPipeSpecificationNotLoadedAlertDialog(IWin32Window owner, string specName)
        {
            Console.Out.Write("The pipe specification \"" + specName + "\" is not loaded.\n");
        }
    }
}
