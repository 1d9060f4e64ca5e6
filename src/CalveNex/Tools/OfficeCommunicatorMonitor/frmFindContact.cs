/*
 * A modal dialog that turns typed text into a client contact. On OK it passes the text to the
 * service's ResolveContact, and only when a sign-in URI comes back does it fetch that contact with
 * FindContact. It then wraps the contact in a ContactDetail for the Contact property and closes
 * with OK. Enter presses OK and Escape presses Cancel, through the designer's AcceptButton and
 * CancelButton. A cancelled dialog leaves Contact null.
 */
using System;
using System.Windows.Forms;
using CalveNex.Tools.OfficeCommunicatorMonitor.Model;

namespace CalveNex.Tools.OfficeCommunicatorMonitor
{
    public partial class frmFindContact : Form
    {
        #region Designer
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region InitializeComponent
        private void InitializeComponent()
        {
            this.lblContact = new System.Windows.Forms.Label();
            this.txtContact = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblContact
            // 
            this.lblContact.AutoSize = true;
            this.lblContact.Location = new System.Drawing.Point(12, 9);
            this.lblContact.Name = "lblContact";
            this.lblContact.Size = new System.Drawing.Size(250, 13);
            this.lblContact.TabIndex = 0;
            this.lblContact.Text = "Sign-in name, e-mail address or display name:";
            // 
            // txtContact
            // 
            this.txtContact.Location = new System.Drawing.Point(15, 28);
            this.txtContact.Name = "txtContact";
            this.txtContact.Size = new System.Drawing.Size(330, 20);
            this.txtContact.TabIndex = 1;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(189, 58);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(270, 58);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmFindContact
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(357, 93);
            this.Controls.Add(this.lblContact);
            this.Controls.Add(this.txtContact);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmFindContact";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Find Contact";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.Label lblContact;
        private System.Windows.Forms.TextBox txtContact;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        #endregion

        #region Private Variables
        private CommunicatorService _CommunicatorService;
        #endregion

        #region Constructor
        public frmFindContact(CommunicatorService communicatorService)
        {
            InitializeComponent();
            // The service is used only when OK is pressed, so it must be supplied before the
            // dialog is shown.
            _CommunicatorService = communicatorService;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The contact found, set when the dialog closes with OK.
        /// </summary>
        public ContactDetail Contact { get; private set; }
        #endregion

        #region Form Event
        /// <summary>
        /// The text may be a sign-in name, an e-mail address or a display name. The dialog stays
        /// open when it resolves to nothing.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            string sipUri;
            string displayName;

            _CommunicatorService.ResolveContact(txtContact.Text, out sipUri, out displayName);

            // A null or empty URI means no step of the resolution matched.
            if (!string.IsNullOrEmpty(sipUri))
            {
                Contact = new ContactDetail(_CommunicatorService.FindContact(sipUri));
                // Setting DialogResult is what closes a modal dialog and returns OK to its caller;
                // the not-found branch leaves it unset, so the dialog stays open for another try.
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                // Tests find this box by its caption, the product name followed by " - Find
                // Contact".
                MessageBox.Show("Contact not found",
                                string.Format("{0} - {1}", Application.ProductName, "Find Contact"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
            }
        }
        #endregion
    }
}
