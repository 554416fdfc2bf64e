// Stand-in for the plant application's common UI utilities: the drawing checker's task dialog
// (its answer read like a prompt from the command line), the class trees of the P&ID part, the
// busy check before a command, and help.
using System;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PlantInstance;

namespace Autodesk.ZenlaTro.PnPCommonUiUtils
{
    public static class MoreFunctions
    {
        public const int FormActionOpen = 1;
        public const int FormActionExit = 2;
    }

    public static class PnPUtilClass
    {
        /// <summary>Update gives FormActionOpen, Later FormActionExit; closing the dialog (empty or cancel) gives 0.</summary>
        public static int acppDWGCheckerTaskDialog()
        {
            PromptKeywordOptions options = new PromptKeywordOptions("\nThe drawing has annotations that differ from the project data.");
            options.Keywords.Add("Update", "Update", "Update(review and update)");
            options.Keywords.Add("Later", "Later", "Later(review later)");
            options.AllowNone = true;
            PromptResult result = Application.DocumentManager.MdiActiveDocument.Editor.GetKeywords(options);
            if (result.Status != PromptStatus.Keyword)
                return 0;
            return result.StringResult == "Update" ? MoreFunctions.FormActionOpen : MoreFunctions.FormActionExit;
        }

        /// <summary>The P&amp;ID part's class tree: a node per class (named and tagged by it), under its base class.</summary>
        public static void PopulateTreeView(TreeView treeView)
        {
            treeView.Nodes.Clear();
            PnPTables tables = PlantApplication.ProjectPart("PnId")?.DataLinksManager.GetPnPDatabase().Tables;
            if (tables != null)
                AddClasses(treeView.Nodes, tables, null);
        }

        private static void AddClasses(TreeNodeCollection nodes, PnPTables tables, PnPTable baseTable)
        {
            foreach (PnPTable table in tables)
            {
                if (table.BaseTable != baseTable || table.GetTableAttributeValue("SystemTable") == "true")
                    continue;
                TreeNode node = nodes.Add(table.Name, table.GetTableAttributeValue("DisplayName") ?? table.Name);
                node.Tag = table.Name;
                node.ToolTipText = table.Name;
                AddClasses(node.Nodes, tables, table);
            }
        }

        /// <summary>Keeps only the branch of that class, and selects the named class in it when it is there.</summary>
        public static void TrimTreeView(TreeView treeView, string selectedName, string branchName)
        {
            TreeNode[] branch = treeView.Nodes.Find(branchName, true);
            treeView.Nodes.Clear();
            if (branch.Length == 0)
                return;
            branch[0].Remove();
            treeView.Nodes.Add(branch[0]);
            TreeNode[] selected = string.IsNullOrEmpty(selectedName) ? new TreeNode[0] : branch[0].Nodes.Find(selectedName, true);
            if (selected.Length > 0)
                treeView.SelectedNode = selected[0];
        }
    }

    public static class CommandChecking
    {
        /// <summary>False, after a warning on the command line, while the plant application is busy.</summary>
        public static bool CommandCheckWarning(string commandName)
        {
            if (!PlantApplication.IsBusy)
                return true;
            Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage("\n" + commandName + " cannot run while the plant application is busy.\n");
            return false;
        }
    }

    public static class HelpHookup
    {
        /// <summary>The host's help viewer; here the topic is written to the console.</summary>
        public static void InvokeHelp(string topic)
        {
            Console.Out.WriteLine("Help: " + topic);
        }
    }
}
