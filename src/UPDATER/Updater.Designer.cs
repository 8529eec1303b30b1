using MetroFramework;
using MetroFramework.Forms;

namespace UPDATER
{
    partial class Updater : MetroForm
    {
        /// <summary>
        ///  Variabile di progettazione necessaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Pulire le risorse in uso.
        /// </summary>
        /// <param name="disposing">true se le risorse gestite devono essere eliminate; false in caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Codice generato da Progettazione Windows Form

        private MetroFramework.Controls.MetroButton btnClose;
        private MetroFramework.Controls.MetroButton btnUpdate;
        private MetroFramework.Controls.MetroLabel labelStatus;

        private void InitializeComponent()
        {
            this.btnClose = new MetroFramework.Controls.MetroButton();
            this.btnUpdate = new MetroFramework.Controls.MetroButton();
            this.labelStatus = new MetroFramework.Controls.MetroLabel();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.Highlight = true;
            this.btnClose.Location = new System.Drawing.Point(565, 11);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(30, 30);
            this.btnClose.Style = MetroFramework.MetroColorStyle.Purple;
            this.btnClose.TabIndex = 0;
            this.btnClose.Text = "X";
            this.btnClose.Theme = MetroFramework.MetroThemeStyle.Dark;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnUpdate
            // 
            this.btnUpdate.Highlight = true;
            this.btnUpdate.Location = new System.Drawing.Point(220, 70);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(160, 45);
            this.btnUpdate.Style = MetroFramework.MetroColorStyle.Blue;
            this.btnUpdate.TabIndex = 1;
            this.btnUpdate.Text = "METTRE A JOUR LE LOADER";
            this.btnUpdate.Theme = MetroFramework.MetroThemeStyle.Dark;
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            // 
            // labelStatus
            // 
            this.labelStatus.AutoSize = true;
            this.labelStatus.CustomForeColor = true;
            this.labelStatus.Location = new System.Drawing.Point(5, 130);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(90, 19);
            this.labelStatus.TabIndex = 2;
            this.labelStatus.Text = "Status Update";
            this.labelStatus.Theme = MetroFramework.MetroThemeStyle.Dark;
            this.labelStatus.UseStyleColors = true;
            this.labelStatus.Visible = false;
            // 
            // Updater
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 200);
            this.ControlBox = false;
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.btnClose);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Updater";
            this.Resizable = false;
            this.ShadowType = MetroFramework.Forms.MetroForm.MetroFormShadowType.None;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Style = MetroFramework.MetroColorStyle.Blue;
            this.Text = "UPDATER";
            this.Theme = MetroFramework.MetroThemeStyle.Dark;
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
