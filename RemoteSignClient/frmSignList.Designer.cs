namespace RemoteSignClient
{
    partial class frmSignList
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblCert = new System.Windows.Forms.Label();
            this.lblCount = new System.Windows.Forms.Label();
            this.lvRequests = new System.Windows.Forms.ListView();
            this.colKayitId = new System.Windows.Forms.ColumnHeader();
            this.colVkn = new System.Windows.Forms.ColumnHeader();
            this.lblPin = new System.Windows.Forms.Label();
            this.txtPin = new System.Windows.Forms.TextBox();
            this.btnSign = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Bold);
            this.lblTitle.ForeColor = System.Drawing.Color.White;
            this.lblTitle.Location = new System.Drawing.Point(15, 15);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "İMZA BEKLEYEN İSTEKLER";
            // 
            // lblCert
            // 
            this.lblCert.AutoEllipsis = true;
            this.lblCert.ForeColor = System.Drawing.Color.LightGray;
            this.lblCert.Location = new System.Drawing.Point(15, 45);
            this.lblCert.Name = "lblCert";
            this.lblCert.Size = new System.Drawing.Size(450, 20);
            this.lblCert.TabIndex = 1;
            // 
            // lblCount
            // 
            this.lblCount.ForeColor = System.Drawing.Color.Gray;
            this.lblCount.Location = new System.Drawing.Point(15, 68);
            this.lblCount.Name = "lblCount";
            this.lblCount.Size = new System.Drawing.Size(450, 20);
            this.lblCount.TabIndex = 2;
            // 
            // lvRequests
            // 
            this.lvRequests.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(56)))), ((int)(((byte)(56)))), ((int)(((byte)(56)))));
            this.lvRequests.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colKayitId,
            this.colVkn});
            this.lvRequests.ForeColor = System.Drawing.Color.White;
            this.lvRequests.FullRowSelect = true;
            this.lvRequests.Location = new System.Drawing.Point(15, 92);
            this.lvRequests.Name = "lvRequests";
            this.lvRequests.Size = new System.Drawing.Size(450, 180);
            this.lvRequests.TabIndex = 3;
            this.lvRequests.View = System.Windows.Forms.View.Details;
            // 
            // colKayitId
            // 
            this.colKayitId.Text = "Kayıt No";
            this.colKayitId.Width = 200;
            // 
            // colVkn
            // 
            this.colVkn.Text = "VKN/TCKN";
            this.colVkn.Width = 200;
            // 
            // lblPin
            // 
            this.lblPin.AutoSize = true;
            this.lblPin.ForeColor = System.Drawing.Color.Gainsboro;
            this.lblPin.Location = new System.Drawing.Point(15, 289);
            this.lblPin.Name = "lblPin";
            this.lblPin.TabIndex = 4;
            this.lblPin.Text = "PIN:";
            // 
            // txtPin
            // 
            this.txtPin.Location = new System.Drawing.Point(60, 285);
            this.txtPin.Name = "txtPin";
            this.txtPin.Size = new System.Drawing.Size(200, 25);
            this.txtPin.TabIndex = 5;
            this.txtPin.UseSystemPasswordChar = true;
            // 
            // btnSign
            // 
            this.btnSign.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(193)))), ((int)(((byte)(138)))));
            this.btnSign.FlatAppearance.BorderSize = 0;
            this.btnSign.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSign.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.btnSign.ForeColor = System.Drawing.Color.White;
            this.btnSign.Location = new System.Drawing.Point(345, 282);
            this.btnSign.Name = "btnSign";
            this.btnSign.Size = new System.Drawing.Size(120, 30);
            this.btnSign.TabIndex = 6;
            this.btnSign.Text = "İmzala";
            this.btnSign.UseVisualStyleBackColor = false;
            this.btnSign.Click += new System.EventHandler(this.btnSign_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.ForeColor = System.Drawing.Color.OrangeRed;
            this.lblStatus.Location = new System.Drawing.Point(15, 322);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(450, 40);
            this.lblStatus.TabIndex = 7;
            // 
            // frmSignList
            // 
            this.AcceptButton = this.btnSign;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(48)))), ((int)(((byte)(48)))), ((int)(((byte)(48)))));
            this.ClientSize = new System.Drawing.Size(480, 370);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblCert);
            this.Controls.Add(this.lblCount);
            this.Controls.Add(this.lvRequests);
            this.Controls.Add(this.lblPin);
            this.Controls.Add(this.txtPin);
            this.Controls.Add(this.btnSign);
            this.Controls.Add(this.lblStatus);
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSignList";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "İmza Bekleyen İstekler";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblCert;
        private System.Windows.Forms.Label lblCount;
        private System.Windows.Forms.ListView lvRequests;
        private System.Windows.Forms.ColumnHeader colKayitId;
        private System.Windows.Forms.ColumnHeader colVkn;
        private System.Windows.Forms.Label lblPin;
        private System.Windows.Forms.TextBox txtPin;
        private System.Windows.Forms.Button btnSign;
        private System.Windows.Forms.Label lblStatus;
    }
}
