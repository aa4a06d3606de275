/*
 * Builds a fixed-size error report dialog whose texts come from a language table, falling back to
 * the built-in English text where an entry is missing. Send and Details first raise
 * AdditionalInfosEntered with the trimmed e-mail and message, then hand the form to the
 * BugReportManager to send the report or fetch its text. A successful send closes with OK, while a
 * failed one keeps the dialog open.
 */
using System;
using System.Windows.Forms;

namespace DradeRia
{
    /// <summary>
    /// The bug report dialog: the user adds an e-mail address and a message, sends the report, can
    /// look at its details (when enabled) or cancel. When an update is available the send button
    /// starts the update instead.
    /// </summary>
    public class BugForm : Form
    {
        public delegate void AdditionalInfosEnteredHandler(string email, string message);

        /// <summary>
        /// Raised with the entered e-mail and message before the report is sent.
        /// </summary>
        public event AdditionalInfosEnteredHandler AdditionalInfosEntered;

        private System.ComponentModel.IContainer components;
        private Panel panel1;
        private PictureBox pictureBox1;
        private Label lblHeadline;
        private Label lblDesc;
        private Label lblEmail;
        private TextBox txtEmail;
        private Label lblMessage;
        private TextBox txtMessage;
        private Button btnSend;
        private Button btnDetails;
        private Button btnCancel;

        /// <summary>
        /// Source of every visible text; may be null, and then each control keeps its built-in
        /// text.
        /// </summary>
        private readonly AbFlexTrans.LanguageInfo lang;
        private readonly BugReportManager manager;
        private bool updateAvailable;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblHeadline = new System.Windows.Forms.Label();
            this.lblDesc = new System.Windows.Forms.Label();
            this.lblEmail = new System.Windows.Forms.Label();
            this.txtEmail = new System.Windows.Forms.TextBox();
            this.lblMessage = new System.Windows.Forms.Label();
            this.txtMessage = new System.Windows.Forms.TextBox();
            this.btnSend = new System.Windows.Forms.Button();
            this.btnDetails = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.lblDesc);
            this.panel1.Controls.Add(this.lblHeadline);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(560, 96);
            this.panel1.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::DradeRia.Properties.Resources.Error_48;
            this.pictureBox1.Location = new System.Drawing.Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(64, 64);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // lblHeadline
            // 
            this.lblHeadline.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeadline.ForeColor = System.Drawing.Color.SteelBlue;
            this.lblHeadline.Location = new System.Drawing.Point(84, 8);
            this.lblHeadline.Name = "lblHeadline";
            this.lblHeadline.Size = new System.Drawing.Size(464, 24);
            this.lblHeadline.TabIndex = 1;
            this.lblHeadline.Text = "An error occurred";
            // 
            // lblDesc
            // 
            this.lblDesc.Location = new System.Drawing.Point(85, 36);
            this.lblDesc.Name = "lblDesc";
            this.lblDesc.Size = new System.Drawing.Size(464, 52);
            this.lblDesc.TabIndex = 2;
            this.lblDesc.Text = "Please help us to fix it by sending this error report.";
            // 
            // lblEmail
            // 
            this.lblEmail.Location = new System.Drawing.Point(12, 108);
            this.lblEmail.Name = "lblEmail";
            this.lblEmail.Size = new System.Drawing.Size(536, 16);
            this.lblEmail.TabIndex = 1;
            this.lblEmail.Text = "Your e-mail address (optional)";
            // 
            // txtEmail
            // 
            this.txtEmail.Location = new System.Drawing.Point(12, 127);
            this.txtEmail.Name = "txtEmail";
            this.txtEmail.Size = new System.Drawing.Size(536, 20);
            this.txtEmail.TabIndex = 2;
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(12, 156);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(536, 16);
            this.lblMessage.TabIndex = 3;
            this.lblMessage.Text = "What did you do when the error occurred?";
            // 
            // txtMessage
            // 
            this.txtMessage.Location = new System.Drawing.Point(12, 175);
            this.txtMessage.Multiline = true;
            this.txtMessage.Name = "txtMessage";
            this.txtMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtMessage.Size = new System.Drawing.Size(536, 100);
            this.txtMessage.TabIndex = 4;
            // 
            // btnSend
            // 
            this.btnSend.Location = new System.Drawing.Point(12, 288);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(200, 32);
            this.btnSend.TabIndex = 5;
            this.btnSend.Text = "Send report";
            this.btnSend.UseVisualStyleBackColor = true;
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // btnDetails
            // 
            this.btnDetails.Location = new System.Drawing.Point(218, 288);
            this.btnDetails.Name = "btnDetails";
            this.btnDetails.Size = new System.Drawing.Size(160, 32);
            this.btnDetails.TabIndex = 6;
            this.btnDetails.Text = "Details";
            this.btnDetails.UseVisualStyleBackColor = true;
            this.btnDetails.Click += new System.EventHandler(this.btnDetails_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(388, 288);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(160, 32);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // BugForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(560, 332);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnDetails);
            this.Controls.Add(this.btnSend);
            this.Controls.Add(this.txtMessage);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.txtEmail);
            this.Controls.Add(this.lblEmail);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "BugForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Error report";
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #region Constructor and other functions

        public BugForm(AbFlexTrans.LanguageInfo lang, BugReportManager manager, bool enableDetails)
        {
            // Must run first, since Localize writes to controls that only exist after this call.
            InitializeComponent();

            this.lang = lang;
            this.manager = manager;
            btnDetails.Visible = enableDetails;

            Localize();
        }

        /// <summary>
        /// With an update available, the form offers the update instead of sending.
        /// </summary>
        public bool UpdateAvailable
        {
            get { return updateAvailable; }
            set
            {
                updateAvailable = value;
                // Re-runs the whole localization so the description and the Send button switch
                // wording together.
                Localize();
            }
        }

        private void Localize()
        {
            SetText(this, "AbCore.DradeRia.ErrorReport");
            SetText(lblHeadline, "AbCore.DradeRia.ErrorOccured");
            SetText(lblDesc, updateAvailable ? "AbCore.DradeRia.UpdateDescription" : "AbCore.DradeRia.ErrorDescription");
            SetText(lblEmail, "AbCore.DradeRia.Email");
            SetText(lblMessage, "AbCore.DradeRia.Message");
            SetText(btnSend, updateAvailable ? "AbCore.DradeRia.Update" : "AbCore.DradeRia.Send");
            SetText(btnDetails, "AbCore.DradeRia.Details");
            SetText(btnCancel, "AbCore.DradeRia.Cancel");
        }

        /// <summary>
        /// Keeps the designer's text where the language has no entry.
        /// </summary>
        private void SetText(Control control, string key)
        {
            // A null language is handled here too, and an empty entry counts as missing.
            var text = lang == null ? null : lang.GetEntry(key);
            if (!string.IsNullOrEmpty(text))
            {
                control.Text = text;
            }
        }

        #endregion

        private void btnSend_Click(object sender, EventArgs e)
        {
            // Raised before SendMessage so handlers get the entries first, trimmed, e.g. "
            // crashed on save " arrives as "crashed on save".
            AdditionalInfosEntered?.Invoke(txtEmail.Text.Trim(), txtMessage.Text.Trim());

            // SendMessage blocks the UI thread, so the wait cursor is the only sign of progress.
            Cursor = Cursors.WaitCursor;
            var sent = manager.SendMessage(this);
            Cursor = Cursors.Default;

            if (sent)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                // The dialog stays open for another try; this shows the SendFailed entry, or the
                // English fallback when lang is null or returns null.
                lblDesc.Text = (lang == null ? null : lang.GetEntry("AbCore.DradeRia.SendFailed")) ?? "The report could not be sent. Please try again later.";
            }
        }

        private void btnDetails_Click(object sender, EventArgs e)
        {
            // Handlers get the current entries before GetMessage is read, and the result is shown
            // under the form's title.
            AdditionalInfosEntered?.Invoke(txtEmail.Text.Trim(), txtMessage.Text.Trim());
            MessageBox.Show(this, manager.GetMessage(), Text);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
