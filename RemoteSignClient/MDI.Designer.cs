namespace RemoteSignClient
{
    partial class MDI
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MDI));
            this.pnlHeader = new System.Windows.Forms.Panel();
            this.btnClose = new System.Windows.Forms.Button();
            this.lblTitle = new System.Windows.Forms.Label();
            this.flpTokens = new System.Windows.Forms.FlowLayoutPanel();
            this.pnlNoTokens = new System.Windows.Forms.Panel();
            this.lblNoTokenIcon = new System.Windows.Forms.Label();
            this.lblNoTokenMessage = new System.Windows.Forms.Label();
            this.lblNoTokenSubMessage = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tmrSignControl = new System.Windows.Forms.Timer(this.components);
            this.pnlHeader.SuspendLayout();
            this.flpTokens.SuspendLayout();
            this.pnlNoTokens.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlHeader
            // 
            this.pnlHeader.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.pnlHeader.Controls.Add(this.btnClose);
            this.pnlHeader.Controls.Add(this.lblTitle);
            this.pnlHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlHeader.Location = new System.Drawing.Point(0, 0);
            this.pnlHeader.Name = "pnlHeader";
            this.pnlHeader.Size = new System.Drawing.Size(403, 50);
            this.pnlHeader.TabIndex = 3;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.BackColor = System.Drawing.Color.Transparent;
            this.btnClose.FlatAppearance.BorderSize = 0;
            this.btnClose.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(120)))), ((int)(((byte)(120)))), ((int)(((byte)(120)))));
            this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnClose.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.btnClose.ForeColor = System.Drawing.Color.White;
            this.btnClose.Location = new System.Drawing.Point(363, 10);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(30, 30);
            this.btnClose.TabIndex = 2;
            this.btnClose.Text = "✕";
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // lblTitle
            // 
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.lblTitle.ForeColor = System.Drawing.Color.White;
            this.lblTitle.Location = new System.Drawing.Point(15, 15);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(280, 30);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "MALİ MÜHÜR TERMİNALİ";
            // 
            // flpTokens
            // 
            this.flpTokens.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flpTokens.AutoScroll = true;
            this.flpTokens.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(48)))), ((int)(((byte)(48)))), ((int)(((byte)(48)))));
            this.flpTokens.Controls.Add(this.pnlNoTokens);
            this.flpTokens.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flpTokens.Location = new System.Drawing.Point(0, 56);
            this.flpTokens.Name = "flpTokens";
            this.flpTokens.Padding = new System.Windows.Forms.Padding(10);
            this.flpTokens.Size = new System.Drawing.Size(403, 864);
            this.flpTokens.TabIndex = 4;
            this.flpTokens.WrapContents = false;
            // 
            // pnlNoTokens
            // 
            this.pnlNoTokens.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(56)))), ((int)(((byte)(56)))), ((int)(((byte)(56)))));
            this.pnlNoTokens.Controls.Add(this.lblNoTokenIcon);
            this.pnlNoTokens.Controls.Add(this.lblNoTokenMessage);
            this.pnlNoTokens.Controls.Add(this.lblNoTokenSubMessage);
            this.pnlNoTokens.Location = new System.Drawing.Point(20, 20);
            this.pnlNoTokens.Margin = new System.Windows.Forms.Padding(10, 10, 10, 5);
            this.pnlNoTokens.Name = "pnlNoTokens";
            this.pnlNoTokens.Size = new System.Drawing.Size(360, 120);
            this.pnlNoTokens.TabIndex = 0;
            // 
            // lblNoTokenIcon
            // 
            this.lblNoTokenIcon.Font = new System.Drawing.Font("Segoe UI", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.lblNoTokenIcon.ForeColor = System.Drawing.Color.Gray;
            this.lblNoTokenIcon.Location = new System.Drawing.Point(20, 30);
            this.lblNoTokenIcon.Name = "lblNoTokenIcon";
            this.lblNoTokenIcon.Size = new System.Drawing.Size(50, 50);
            this.lblNoTokenIcon.TabIndex = 0;
            this.lblNoTokenIcon.Text = "🔌";
            this.lblNoTokenIcon.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblNoTokenMessage
            // 
            this.lblNoTokenMessage.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.lblNoTokenMessage.ForeColor = System.Drawing.Color.LightGray;
            this.lblNoTokenMessage.Location = new System.Drawing.Point(80, 35);
            this.lblNoTokenMessage.Name = "lblNoTokenMessage";
            this.lblNoTokenMessage.Size = new System.Drawing.Size(250, 20);
            this.lblNoTokenMessage.TabIndex = 1;
            this.lblNoTokenMessage.Text = "Mali mühür token bulunamadı";
            // 
            // lblNoTokenSubMessage
            // 
            this.lblNoTokenSubMessage.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.lblNoTokenSubMessage.ForeColor = System.Drawing.Color.Gray;
            this.lblNoTokenSubMessage.Location = new System.Drawing.Point(80, 55);
            this.lblNoTokenSubMessage.Name = "lblNoTokenSubMessage";
            this.lblNoTokenSubMessage.Size = new System.Drawing.Size(250, 20);
            this.lblNoTokenSubMessage.TabIndex = 2;
            this.lblNoTokenSubMessage.Text = "USB token takın veya sertifika yükleyin";
            // 
            // panel1
            // 
            this.panel1.Location = new System.Drawing.Point(12, 926);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(381, 180);
            this.panel1.TabIndex = 5;
            // 
            // tmrSignControl
            // 
            this.tmrSignControl.Enabled = true;
            this.tmrSignControl.Interval = 7000;
            this.tmrSignControl.Tick += new System.EventHandler(this.tmrSignControl_Tick);
            // 
            // MDI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(10F, 25F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(48)))), ((int)(((byte)(48)))), ((int)(((byte)(48)))));
            this.ClientSize = new System.Drawing.Size(403, 1118);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.flpTokens);
            this.Controls.Add(this.pnlHeader);
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MDI";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Remote Sign Client";
            this.Load += new System.EventHandler(this.MDI_Load);
            this.pnlHeader.ResumeLayout(false);
            this.pnlHeader.PerformLayout();
            this.flpTokens.ResumeLayout(false);
            this.pnlNoTokens.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel pnlHeader;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.FlowLayoutPanel flpTokens;
        private System.Windows.Forms.Panel pnlNoTokens;
        private System.Windows.Forms.Label lblNoTokenIcon;
        private System.Windows.Forms.Label lblNoTokenMessage;
        private System.Windows.Forms.Label lblNoTokenSubMessage;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Timer tmrSignControl;
    }
}
