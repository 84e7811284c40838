namespace VeSamplerVb {
    [global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public partial class CallingCardUI : global::System.Windows.Forms.UserControl {
        
        // UserControl overrides dispose to clean up the component list.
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
            this.SuspendLayout();
            this.label4 = new System.Windows.Forms.Label();
            this.txtCode = new System.Windows.Forms.TextBox();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();

            // label4
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.label4.Location = new System.Drawing.Point(3, 275);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(144, 13);
            this.label4.TabIndex = 21;
            this.label4.Text = "The Code for this script:";

            // txtCode
            this.txtCode.BackColor = System.Drawing.SystemColors.Window;
            this.txtCode.ForeColor = System.Drawing.SystemColors.Highlight;
            this.txtCode.Location = new System.Drawing.Point(3, 291);
            this.txtCode.Multiline = true;
            this.txtCode.Name = "txtCode";
            this.txtCode.ReadOnly = true;
            this.txtCode.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtCode.Size = new System.Drawing.Size(706, 248);
            this.txtCode.TabIndex = 20;

            // richTextBox1
            this.richTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox1.Location = new System.Drawing.Point(3, 3);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new System.Drawing.Size(716, 269);
            this.richTextBox1.TabIndex = 19;
            this.richTextBox1.Text = "";

            // CallingCardUI
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtCode);
            this.Controls.Add(this.richTextBox1);
            this.Name = "CallingCardUI";
            this.Size = new System.Drawing.Size(724, 555);
            this.ResumeLayout(false);
            this.PerformLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.Name = "CallingCardUI";
            this.Size = new System.Drawing.Size(724, 555);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtCode;
        private System.Windows.Forms.RichTextBox richTextBox1;
    }
}
