/*
 * Shows a fixed-size dialog with an icon, a message line and a read-only one-column grid of error
 * messages. A caller creates it, sets the title, text, icon, column header and button text, and
 * adds one grid row per error before showing it. The close button has DialogResult.Cancel, so it
 * closes the form when the dialog is shown modally.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

public class AcPp3dErrorDlg : System.Windows.Forms.Form
{

    // region "Declaration"
    private System.Windows.Forms.DataGridView GridView;
    private System.Windows.Forms.Button BtnClose;
    private System.Windows.Forms.PictureBox IconPicBox;
		
    private System.Windows.Forms.Label LabelText;
    private System.Windows.Forms.DataGridViewTextBoxColumn Error;
    private System.ComponentModel.Container components = null;

    private System.Windows.Forms.Panel panel1;
    // end "Declaration"
	
    public AcPp3dErrorDlg()
    {
        // The flag is still false only if InitializeComponent throws, and then the finally block
        // disposes the half-built form so its controls and handles are released.
        bool success = false;
        try
        {
            InitializeComponent();
            this.ShowIcon = false;
            success = true;
        }
        finally
        {
            if (success == false) Dispose();
        }
    }

    public void SetWindowTitle(string Title)
    {
        this.Text = Title;
    }
    public void SetText(string Text)
    {
        this.LabelText.Text = Text;
    }
    public void SetIcon(Image img)
    {
        this.IconPicBox.Image = img;
    }
		
    /// <summary>
    /// Sets both the column name and the visible header text of the single grid column.
    /// </summary>
    public void SetGridColumnName(string Error)
    {
        this.Error.Name = Error;
        this.Error.HeaderText = Error;
    }
    public void SetButtonText(string Text)
    {
        this.BtnClose.Text = Text;
    }
    /// <summary>
    /// Each message is one row in the single column; the grid forbids user adds and deletes, so
    /// rows come only from here.
    /// </summary>
    public void AddErrorMessage(string ErrorMsg)
    {
        this.GridView.Rows.Add(ErrorMsg);
    }
		
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        // The designer container is disposed only on an explicit dispose; the finally block makes
        // sure the base form is disposed even if that throws.
        if (disposing)
        {
            try
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        else
        {
            base.Dispose(disposing);
        }
    }
		
    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.panel1 = new System.Windows.Forms.Panel();
        this.BtnClose = new System.Windows.Forms.Button();
        this.IconPicBox = new System.Windows.Forms.PictureBox();
        this.LabelText = new System.Windows.Forms.Label();
        this.GridView = new System.Windows.Forms.DataGridView();
        this.Error = new System.Windows.Forms.DataGridViewTextBoxColumn();
        this.panel1.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.GridView)).BeginInit();
        this.SuspendLayout();
        // 
        // panel1
        // 
        this.panel1.AutoScroll = true;
        this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        this.panel1.Controls.Add(this.BtnClose);
        this.panel1.Controls.Add(this.IconPicBox);
        this.panel1.Controls.Add(this.LabelText);
        this.panel1.Controls.Add(this.GridView);
        this.panel1.Location = new System.Drawing.Point(11, 11);
        this.panel1.Name = "panel1";
        this.panel1.Size = new System.Drawing.Size(404, 278);
        this.panel1.TabIndex = 1;
        // 
        // BtnClose
        // 
        this.BtnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.BtnClose.Location = new System.Drawing.Point(326, 243);
        this.BtnClose.Name = "BtnClose";
        this.BtnClose.Size = new System.Drawing.Size(75, 23);
        this.BtnClose.TabIndex = 3;
        this.BtnClose.Text = "Close";
        this.BtnClose.UseVisualStyleBackColor = true;
        // 
        // IconPicBox
        // 
        this.IconPicBox.Location = new System.Drawing.Point(11, 6);
        this.IconPicBox.Name = "IconPicBox";
        this.IconPicBox.Size = new System.Drawing.Size(69, 34);
        this.IconPicBox.TabIndex = 2;
        this.IconPicBox.TabStop = false;
        // 
        // LabelText
        // 
        this.LabelText.Location = new System.Drawing.Point(79, 15);
        this.LabelText.Name = "LabelText";
        this.LabelText.Size = new System.Drawing.Size(322, 20);
        this.LabelText.TabIndex = 0;
        this.LabelText.Text = "The data provided have some errors: ";
        // 
        // GridView
        // 
        this.GridView.AllowUserToAddRows = false;
        this.GridView.AllowUserToDeleteRows = false;
        this.GridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        this.GridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Error});
        this.GridView.Location = new System.Drawing.Point(11, 44);
        this.GridView.Name = "GridView";
        this.GridView.ReadOnly = true;
        this.GridView.RowHeadersVisible = false;
        this.GridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
        this.GridView.Size = new System.Drawing.Size(390, 193);
        this.GridView.TabIndex = 1;
        // 
        // Error
        // 
        this.Error.Width = 385;
        // 
        // AcPp3dErrorDlg
        // 
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
        this.ClientSize = new System.Drawing.Size(428, 301);
        this.Controls.Add(this.panel1);
        this.Name = "AcPp3dErrorDlg";
        this.Text = "PnP3D";
        this.panel1.ResumeLayout(false);
        ((System.ComponentModel.ISupportInitialize)(this.GridView)).EndInit();
        this.ResumeLayout(false);

    }
    #endregion
		
    #region	"Event Handlers"
    private void BtnClose_Click(object sender, System.EventArgs e)
    {
        this.Close();
    }
    #endregion
	
}
