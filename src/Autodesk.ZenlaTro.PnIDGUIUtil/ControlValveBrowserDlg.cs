/*
 * Lets the user pick a valve body and an actuator from two trees. Both trees are filled with the
 * same catalog and then trimmed to the "HandValves" or "Actuators" branch around the names passed
 * in. OK is enabled only while each tree has a node with no children selected. Clicking OK copies
 * the two nodes' Tag strings into the fields behind SelectedBody and SelectedActuator. The Help
 * button and the help key open the same topic.
 */
using System;
using Autodesk.ZenlaTro.PnPCommonUiUtils;

namespace Autodesk.ZenlaTro.PnIDGUIUtil
{
    /// <summary>
    /// Form for browse control valve.
    /// </summary>
    public partial class ControlValveBrowserDlg : System.Windows.Forms.Form
    {
        /// <summary>
        /// Creates an instance of current class.
        /// </summary>
        /// <param name="sBodyName">Selected Valve Body which has to to be prestored</param>
        /// <param name="sActuatorName">Selected Actuator which has to to be prestored</param>
        public ControlValveBrowserDlg(string sBodyName, string sActuatorName)
        {
            // Must run first, because the tree views used below are created here.
            InitializeComponent();

            PnPUtilClass.PopulateTreeView(treeViewBody);
            // The full catalog is loaded first and TrimTreeView then narrows it, using the
            // preselected name and the branch key.
            PnPUtilClass.TrimTreeView(treeViewBody, sBodyName, "HandValves");
            treeViewBody.Focus();
            treeViewBody.Select();
            // Expanding every node shows the whole trimmed branch, including any preselected node.
            treeViewBody.ExpandAll();

            PnPUtilClass.PopulateTreeView(treeViewActuator);
            PnPUtilClass.TrimTreeView(treeViewActuator, sActuatorName, "Actuators");
            treeViewActuator.Select();
            treeViewActuator.ExpandAll();
        }

        /// <summary>
        /// Property get Selected Valve body 
        /// </summary>
        public string SelectedBody
        {
            get
            {
                // Empty unless OK was clicked, so a cancelled dialog returns string.Empty rather
                // than null.
                return m_sSelectedBody;
            }
        }

        /// <summary>
        /// Property get Selected Actuator
        /// </summary>
        public string SelectedActuator
        {
            get
            {
                return m_sSelectedActuator;
            }
        }

        /// <summary>
        /// Event when clicking OK button.
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="e">Arguments of this event.</param>
        private void btnOk_Click(object sender, EventArgs e)
        {
            // The result is each node's Tag, not its display text, and it is cast directly to
            // string.
            m_sSelectedBody = (string)treeViewBody.SelectedNode.Tag;
            m_sSelectedActuator = (string)treeViewActuator.SelectedNode.Tag;
            // Setting DialogResult closes the modal dialog.
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        /// <summary>
        /// Event when clicking Cancel button.
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="e">Arguments of this event.</param>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        /// <summary>
        /// Event when clicking Help button.
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="e">Arguments of this event.</param>
        private void btnHelp_Click(object sender, EventArgs e)
        {
            HelpHookup.InvokeHelp("SelectValveBodyandActuatorDialog");
        }

        /// <summary>
        /// Event when user selects valve body tree node.
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="e">Arguments of this event.</param>
        private void treeViewBody_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            UpdateOkButton();
        }

        /// <summary>
        /// Event when user selects actuator tree node.
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="e">Arguments of this event.</param>
        private void treeViewActuator_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            UpdateOkButton();
        }

        /// <summary>
        /// Making the OK button enable only when both valve body and
        /// actuator part are selected
        /// </summary>
        public void UpdateOkButton()
        {
            // Starts enabled and lets either check turn it off. For example, with a body leaf
            // selected but the actuator tree on a node with 3 children, GetNodeCount(false)
            // returns 3 and OK is disabled. GetNodeCount(false) counts only direct children.
            btnOk.Enabled = true;
            System.Windows.Forms.TreeNode curNode = treeViewBody.SelectedNode;
            if (curNode == null || curNode.GetNodeCount(false) > 0)
            {
                btnOk.Enabled = false;
            }
            curNode = treeViewActuator.SelectedNode;
            if (curNode == null || curNode.GetNodeCount(false) > 0)
            {
                btnOk.Enabled = false;
            }
        }

        /// <summary>
        /// Event when pressing help key.
        /// </summary>
        /// <param name="sender">Sender of this event.</param>
        /// <param name="hlpevent">Arguments of this event.</param>
        private void ControlValveBrowserDlg_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent)
        {
            // Sends the help key to the same topic as the Help button.
            btnHelp_Click(sender, hlpevent);
        }

        // Local Variables
        string m_sSelectedBody = string.Empty;
        string m_sSelectedActuator = string.Empty;
    }
}
