/*
 * Dialog that offers to fetch and install a font named in an error: it shows localized headings
 * with the font's name, and Install hides the form, starts AbFontInstaller.exe from the startup
 * folder with the given strings as quoted arguments, waits up to five minutes, then closes. Cancel
 * closes without starting anything. The caller passes url and hash pairs in one flat array, which
 * is forwarded in the same order.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace DradeRia
{
    public class FontsDownloadForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label lblDesc;
        private System.Windows.Forms.Label lblHeadline1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblHeadline2;
        private System.Windows.Forms.Button btnInstall;
        private System.Windows.Forms.Button btnCancel;

        private AbFlexTrans.LanguageInfo lang;
        private string[] fontUrls;
        private string fontName;

        /// <summary>
        /// Disposes the designer container only when disposing is true.
        /// </summary>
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
            this.lblHeadline2 = new System.Windows.Forms.Label();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.lblDesc = new System.Windows.Forms.Label();
            this.lblHeadline1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.btnInstall = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.White;
            this.panel1.Controls.Add(this.lblHeadline2);
            this.panel1.Controls.Add(this.pictureBox2);
            this.panel1.Controls.Add(this.lblDesc);
            this.panel1.Controls.Add(this.lblHeadline1);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(714, 108);
            this.panel1.TabIndex = 1;
            // 
            // lblHeadline2
            // 
            this.lblHeadline2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeadline2.ForeColor = System.Drawing.Color.SteelBlue;
            this.lblHeadline2.Location = new System.Drawing.Point(84, 31);
            this.lblHeadline2.Name = "lblHeadline2";
            this.lblHeadline2.Size = new System.Drawing.Size(424, 24);
            this.lblHeadline2.TabIndex = 4;
            this.lblHeadline2.Text = "Eine Schriftart ist nicht korrekt installiert: Fontname";
            this.lblHeadline2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = global::DradeRia.Properties.Resources.Fonts;
            this.pictureBox2.Location = new System.Drawing.Point(12, 10);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(67, 72);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox2.TabIndex = 3;
            this.pictureBox2.TabStop = false;
            // 
            // lblDesc
            // 
            this.lblDesc.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDesc.Location = new System.Drawing.Point(85, 55);
            this.lblDesc.Name = "lblDesc";
            this.lblDesc.Size = new System.Drawing.Size(438, 44);
            this.lblDesc.TabIndex = 2;
            this.lblDesc.Text = "Sie können die fehlerhafte Schriftart herunterladen und installieren.";
            this.lblDesc.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblHeadline1
            // 
            this.lblHeadline1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeadline1.ForeColor = System.Drawing.Color.SteelBlue;
            this.lblHeadline1.Location = new System.Drawing.Point(84, 7);
            this.lblHeadline1.Name = "lblHeadline1";
            this.lblHeadline1.Size = new System.Drawing.Size(424, 24);
            this.lblHeadline1.TabIndex = 1;
            this.lblHeadline1.Text = "Es ist ein Problem aufgetreten";
            this.lblHeadline1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.Image = global::DradeRia.Properties.Resources.ant_64;
            this.pictureBox1.Location = new System.Drawing.Point(635, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(67, 72);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // btnInstall
            // 
            this.btnInstall.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnInstall.Image = global::DradeRia.Properties.Resources.Download_box;
            this.btnInstall.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnInstall.Location = new System.Drawing.Point(12, 124);
            this.btnInstall.Name = "btnInstall";
            this.btnInstall.Size = new System.Drawing.Size(396, 103);
            this.btnInstall.TabIndex = 2;
            this.btnInstall.Text = "Schriftart herunterladen und installieren";
            this.btnInstall.UseVisualStyleBackColor = true;
            this.btnInstall.Click += new System.EventHandler(this.btnInstall_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCancel.Image = global::DradeRia.Properties.Resources.Error_48;
            this.btnCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCancel.Location = new System.Drawing.Point(459, 124);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(243, 103);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Abbrechen";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // FontsDownloadForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(714, 248);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnInstall);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FontsDownloadForm";
            this.Text = "FontsDownloadForm";
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #region Constructor and other functions

        public FontsDownloadForm()
        {
            // The controls must exist before Localize writes their texts.
            InitializeComponent();

            Localize();
        }

        public FontsDownloadForm(AbFlexTrans.LanguageInfo lang, string[] fontUrls, string name)
        {
            InitializeComponent();

            // Set before Localize because it reads lang and fontName.
            this.lang = lang;
            this.fontUrls = fontUrls;
            fontName = name;

            Localize();
        }

        private void Localize()
        {
            // Entries are set in order, so if a lookup throws, the texts already set stay
            // translated and the rest keep their designer defaults.
            try
            {
                Text = lang.GetEntry("AbCore.DradeRia.DownloadAndInstallFont");
                lblHeadline1.Text = lang.GetEntry("AbCore.DradeRia.ProblemOccured1");
                // The font name is appended right after the translated prefix, so any separating
                // space must come from the entry.
                lblHeadline2.Text = lang.GetEntry("AbCore.DradeRia.ProblemOccured2") + fontName;
                lblDesc.Text = lang.GetEntry("AbCore.DradeRia.InstallDescription");
                btnInstall.Text = lang.GetEntry("AbCore.DradeRia.DownloadInstall");
                btnCancel.Text = lang.GetEntry("AbCore.DradeRia.Cancel");
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        #endregion

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnInstall_Click(object sender, EventArgs e)
        {
            // Hidden rather than closed, so the form stays alive until the installer returns; the
            // Close at the end runs on every path.
            Hide();

            var appPath = System.Windows.Forms.Application.StartupPath + @"\AbFontInstaller.exe";
            if (!File.Exists(appPath))
            {
                Close();
                return;
            }

            var arg = "";
            foreach (var item in fontUrls)
            {
                // Each item is quoted, with inner double quotes removed and a null item written as
                // empty quotes, e.g. ["a b.ttf", null] gives "a b.ttf" ""; Trim then drops the
                // trailing space.
                arg += "\"" + (item ?? "").Replace("\"", "") + "\" ";
            }
            arg = arg.Trim();

            try
            {
                using (var p = new System.Diagnostics.Process())
                {
                    // Shell execution lets Windows raise an elevation prompt if the installer asks
                    // for one.
                    p.StartInfo.UseShellExecute = true;
                    p.StartInfo.FileName = appPath;
                    p.StartInfo.Arguments = arg;

                    try
                    {
                        p.Start();
                        // 5 * 60 * 1000 = 300000 ms; on timeout the bool result is ignored, the
                        // installer keeps running and the form closes anyway.
                        p.WaitForExit(5 * 60 * 1000);
                    }
                    catch (System.ComponentModel.Win32Exception winOexc)
                    {
                        // User pressed NO on UAC
                        Console.WriteLine(winOexc);
                    }
                    catch (Exception exc)
                    {
                        Console.WriteLine(exc);
                    }
                }
            }
            catch (Exception excc)
            {
                Console.WriteLine(excc);
            }

            Close();
        }
    }
}
