// Stand-in for the CAD host application: one document manager with the open drawings, and modal and
// modeless dialogs shown as plain Windows Forms, alerts written to the console.
using System.Windows.Forms;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;

        public static UserConfigurationManager UserConfigurationManager { get; } = new UserConfigurationManager();

        public static void ShowModelessDialog(IWin32Window owner, Form formToShow)
        {
            ShowModelessDialog(owner, formToShow, true);
        }

        public static void ShowModelessDialog(IWin32Window owner, Form formToShow, bool persist)
        {
            formToShow.Show(owner);
        }

        public static DialogResult ShowModalDialog(IWin32Window owner, Form formToShow)
        {
            return formToShow.ShowDialog(owner);
        }

        /// <summary>The host's alert box; here the message is written to the console.</summary>
        public static void ShowAlertDialog(string message)
        {
            System.Console.Out.WriteLine(message);
        }
    }
}
