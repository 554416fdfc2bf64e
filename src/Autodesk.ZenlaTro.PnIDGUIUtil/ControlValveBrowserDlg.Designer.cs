namespace Autodesk.ZenlaTro.PnIDGUIUtil
{
    /// <summary>
    /// Form for browse control valve.
    /// </summary>
    partial class ControlValveBrowserDlg
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ControlValveBrowserDlg));
            this.treeViewBody = new System.Windows.Forms.TreeView();
            this.treeViewActuator = new System.Windows.Forms.TreeView();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBoxBody = new System.Windows.Forms.GroupBox();
            this.groupBoxActuator = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.btnHelp = new System.Windows.Forms.Button();

            this.groupBoxBody.SuspendLayout();
            this.groupBoxActuator.SuspendLayout();
            this.tableLayoutPanel.SuspendLayout();

            this.SuspendLayout();

            // treeViewBody
            resources.ApplyResources(this.treeViewBody, "treeViewBody");
            this.treeViewBody.HideSelection = false;
            this.treeViewBody.Name = "treeViewBody";
            this.treeViewBody.ShowNodeToolTips = true;
            this.treeViewBody.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewBody_AfterSelect);

            // treeViewActuator
            resources.ApplyResources(this.treeViewActuator, "treeViewActuator");
            this.treeViewActuator.HideSelection = false;
            this.treeViewActuator.Name = "treeViewActuator";
            this.treeViewActuator.ShowNodeToolTips = true;
            this.treeViewActuator.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewActuator_AfterSelect);

            // btnOk
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            this.btnOk.Text = Properties.Resources.IDS_BTNOK;
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);

            // btnCancel
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = Properties.Resources.IDS_BTNCANCEL;
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);

            // groupBoxBody
            this.groupBoxBody.Controls.Add(this.treeViewBody);
            resources.ApplyResources(this.groupBoxBody, "groupBoxBody");
            this.groupBoxBody.Name = "groupBoxBody";
            this.groupBoxBody.TabStop = false;

            // groupBoxActuator
            this.groupBoxActuator.Controls.Add(this.treeViewActuator);
            resources.ApplyResources(this.groupBoxActuator, "groupBoxActuator");
            this.groupBoxActuator.Name = "groupBoxActuator";
            this.groupBoxActuator.TabStop = false;

            // tableLayoutPanel
            resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
            this.tableLayoutPanel.Controls.Add(this.groupBoxActuator, 1, 0);
            this.tableLayoutPanel.Controls.Add(this.groupBoxBody, 0, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";

            // btnHelp
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Text = Properties.Resources.IDS_BTNHELP;
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);

            // ControlValveBrowserDlg
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.CausesValidation = false;
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.tableLayoutPanel);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ControlValveBrowserDlg";
            this.ShowInTaskbar = false;
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.ControlValveBrowserDlg_HelpRequested);

            this.groupBoxBody.ResumeLayout(false);
            this.groupBoxActuator.ResumeLayout(false);
            this.tableLayoutPanel.ResumeLayout(false);

            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TreeView treeViewBody;
        private System.Windows.Forms.TreeView treeViewActuator;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox groupBoxBody;
        private System.Windows.Forms.GroupBox groupBoxActuator;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private System.Windows.Forms.Button btnHelp;
    }
}
