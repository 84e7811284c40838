namespace VeSamplerVb {
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public partial class Sampler : global::System.Windows.Forms.Form {
        
        // Form overrides dispose to clean up the component list.
        [global::System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing) {
            try {
                if (disposing && (components != null)) {
                    components.Dispose();
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }
        
        [global::System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent() {
            this.label1 = new System.Windows.Forms.Label();
            this.txtServer = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.butLogIn = new System.Windows.Forms.Button();
            this.tabSamples = new System.Windows.Forms.TabControl();
            this.tabInboundIVR = new System.Windows.Forms.TabPage();
            this.inboundIVRUI1 = new VeSamplerVb.InboundIVRUI();
            this.tabCallingCard = new System.Windows.Forms.TabPage();
            this.callingCardUI1 = new VeSamplerVb.CallingCardUI();
            this.tabOutboundIVR = new System.Windows.Forms.TabPage();
            this.outboundIVRUI1 = new VeSamplerVb.OutboundIVRUI();
            this.tabOutboundFax = new System.Windows.Forms.TabPage();
            this.outboundFaxUI1 = new VeSamplerVb.OutboundFaxUI();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.tabSamples.SuspendLayout();
            this.tabInboundIVR.SuspendLayout();
            this.tabCallingCard.SuspendLayout();
            this.tabOutboundIVR.SuspendLayout();
            this.tabOutboundFax.SuspendLayout();
            this.SuspendLayout();

            // label1
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(41, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Server:";

            // txtServer
            this.txtServer.Location = new System.Drawing.Point(59, 12);
            this.txtServer.Name = "txtServer";
            this.txtServer.Size = new System.Drawing.Size(160, 20);
            this.txtServer.TabIndex = 1;

            // label2
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(230, 15);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(63, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "User Name:";

            // txtUserName
            this.txtUserName.Location = new System.Drawing.Point(299, 12);
            this.txtUserName.Name = "txtUserName";
            this.txtUserName.Size = new System.Drawing.Size(120, 20);
            this.txtUserName.TabIndex = 3;

            // label3
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(430, 15);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(56, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Password:";

            // txtPassword
            this.txtPassword.Location = new System.Drawing.Point(492, 12);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(120, 20);
            this.txtPassword.TabIndex = 5;

            // butLogIn
            this.butLogIn.Location = new System.Drawing.Point(630, 10);
            this.butLogIn.Name = "butLogIn";
            this.butLogIn.Size = new System.Drawing.Size(90, 23);
            this.butLogIn.TabIndex = 6;
            this.butLogIn.Text = "Log In";
            this.butLogIn.UseVisualStyleBackColor = true;
            this.butLogIn.Click += new System.EventHandler(this.butLogIn_Click);

            // tabSamples
            this.tabSamples.Controls.Add(this.tabInboundIVR);
            this.tabSamples.Controls.Add(this.tabCallingCard);
            this.tabSamples.Controls.Add(this.tabOutboundIVR);
            this.tabSamples.Controls.Add(this.tabOutboundFax);
            this.tabSamples.Location = new System.Drawing.Point(12, 42);
            this.tabSamples.Name = "tabSamples";
            this.tabSamples.SelectedIndex = 0;
            this.tabSamples.Size = new System.Drawing.Size(740, 585);
            this.tabSamples.TabIndex = 7;

            // tabInboundIVR
            this.tabInboundIVR.Controls.Add(this.inboundIVRUI1);
            this.tabInboundIVR.Location = new System.Drawing.Point(4, 22);
            this.tabInboundIVR.Name = "tabInboundIVR";
            this.tabInboundIVR.Size = new System.Drawing.Size(732, 559);
            this.tabInboundIVR.TabIndex = 0;
            this.tabInboundIVR.Text = "Inbound IVR";
            this.tabInboundIVR.UseVisualStyleBackColor = true;

            // inboundIVRUI1
            this.inboundIVRUI1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.inboundIVRUI1.Name = "inboundIVRUI1";

            // tabCallingCard
            this.tabCallingCard.Controls.Add(this.callingCardUI1);
            this.tabCallingCard.Location = new System.Drawing.Point(4, 22);
            this.tabCallingCard.Name = "tabCallingCard";
            this.tabCallingCard.Size = new System.Drawing.Size(732, 559);
            this.tabCallingCard.TabIndex = 1;
            this.tabCallingCard.Text = "Calling Card";
            this.tabCallingCard.UseVisualStyleBackColor = true;

            // callingCardUI1
            this.callingCardUI1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.callingCardUI1.Name = "callingCardUI1";

            // tabOutboundIVR
            this.tabOutboundIVR.Controls.Add(this.outboundIVRUI1);
            this.tabOutboundIVR.Location = new System.Drawing.Point(4, 22);
            this.tabOutboundIVR.Name = "tabOutboundIVR";
            this.tabOutboundIVR.Size = new System.Drawing.Size(732, 559);
            this.tabOutboundIVR.TabIndex = 2;
            this.tabOutboundIVR.Text = "Outbound IVR";
            this.tabOutboundIVR.UseVisualStyleBackColor = true;

            // outboundIVRUI1
            this.outboundIVRUI1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.outboundIVRUI1.Name = "outboundIVRUI1";

            // tabOutboundFax
            this.tabOutboundFax.Controls.Add(this.outboundFaxUI1);
            this.tabOutboundFax.Location = new System.Drawing.Point(4, 22);
            this.tabOutboundFax.Name = "tabOutboundFax";
            this.tabOutboundFax.Size = new System.Drawing.Size(732, 559);
            this.tabOutboundFax.TabIndex = 3;
            this.tabOutboundFax.Text = "Outbound Fax";
            this.tabOutboundFax.UseVisualStyleBackColor = true;

            // outboundFaxUI1
            this.outboundFaxUI1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.outboundFaxUI1.Name = "outboundFaxUI1";

            // txtLog
            this.txtLog.Location = new System.Drawing.Point(12, 633);
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtLog.Size = new System.Drawing.Size(740, 150);
            this.txtLog.TabIndex = 8;
            this.txtLog.WordWrap = false;

            // Sampler
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(764, 795);
            this.Controls.Add(this.txtLog);
            this.Controls.Add(this.tabSamples);
            this.Controls.Add(this.butLogIn);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtUserName);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtServer);
            this.Controls.Add(this.label1);
            this.Name = "Sampler";
            this.Text = "Voice Elements Sampler";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Sampler_FormClosed);
            this.tabSamples.ResumeLayout(false);
            this.tabInboundIVR.ResumeLayout(false);
            this.tabCallingCard.ResumeLayout(false);
            this.tabOutboundIVR.ResumeLayout(false);
            this.tabOutboundFax.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtServer;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Button butLogIn;
        private System.Windows.Forms.TabControl tabSamples;
        private System.Windows.Forms.TabPage tabInboundIVR;
        private VeSamplerVb.InboundIVRUI inboundIVRUI1;
        private System.Windows.Forms.TabPage tabCallingCard;
        private VeSamplerVb.CallingCardUI callingCardUI1;
        private System.Windows.Forms.TabPage tabOutboundIVR;
        private VeSamplerVb.OutboundIVRUI outboundIVRUI1;
        private System.Windows.Forms.TabPage tabOutboundFax;
        private VeSamplerVb.OutboundFaxUI outboundFaxUI1;
        private System.Windows.Forms.TextBox txtLog;
    }
}
