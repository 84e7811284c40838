namespace VeSamplerVb
{
    using Microsoft.VisualBasic;
    using Microsoft.VisualBasic.CompilerServices;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

    [DesignerGenerated]
    public class InboundIVRUI : UserControl
    {
        private IContainer components;
        [AccessedThroughProperty("label4")]
        private Label _label4;
        [AccessedThroughProperty("richTextBox1")]
        private RichTextBox _richTextBox1;
        [AccessedThroughProperty("txtCode")]
        private TextBox _txtCode;
        private static ArrayList __ENCList = new ArrayList();

        public InboundIVRUI()
        {
            lock (__ENCList)
            {
                __ENCList.Add(new WeakReference(this));
            }
            this.InitializeComponent();
            if (File.Exists("../../InboundIVR.rtf"))
            {
                this.richTextBox1.LoadFile("../../InboundIVR.rtf");
            }
            else
            {
                this.richTextBox1.Text = "Can't locate the file \"InboundIVR.rtf\"";
            }
            if (File.Exists("../../InboundIVR.vb"))
            {
                StreamReader reader = new StreamReader("../../InboundIVR.vb");
                this.txtCode.Text = reader.ReadToEnd();
                reader.Close();
            }
            else
            {
                this.txtCode.Text = "Can't locate source file \"InboundIVR.vb\"";
            }
        }

        [DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && (this.components != null))
                {
                    this.components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        [DebuggerStepThrough]
        private void InitializeComponent()
        {
            this.richTextBox1 = new RichTextBox();
            this.label4 = new Label();
            this.txtCode = new TextBox();
            base.SuspendLayout();
            this.richTextBox1.BackColor = SystemColors.Control;
            this.richTextBox1.BorderStyle = BorderStyle.None;
            this.richTextBox1.Location = new Point(3, 3);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new Size(0x2cc, 0xe1);
            this.richTextBox1.TabIndex = 0;
            this.richTextBox1.Text = "";
            this.label4.AutoSize = true;
            this.label4.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label4.Location = new Point(3, 0xdd);
            this.label4.Name = "label4";
            this.label4.Size = new Size(0x90, 13);
            this.label4.TabIndex = 1;
            this.label4.Text = "The Code for this script:";
            this.txtCode.BackColor = SystemColors.Window;
            this.txtCode.ForeColor = SystemColors.Highlight;
            this.txtCode.Location = new Point(3, 0x123);
            this.txtCode.Multiline = true;
            this.txtCode.Name = "txtCode";
            this.txtCode.ReadOnly = true;
            this.txtCode.ScrollBars = ScrollBars.Both;
            this.txtCode.Size = new Size(0x2c2, 0xf8);
            this.txtCode.TabIndex = 20;
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.AutoScroll = true;
            this.Controls.Add(this.txtCode);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.richTextBox1);
            this.Name = "InboundIVRUI";
            base.Size = new Size(0x2d1, 0x22d);
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        internal virtual Label label4
        {
            [DebuggerNonUserCode]
            get
            {
                return this._label4;
            }
            [MethodImpl(MethodImplOptions.Synchronized), DebuggerNonUserCode]
            set
            {
                this._label4 = value;
            }
        }

        private RichTextBox richTextBox1
        {
            [DebuggerNonUserCode]
            get
            {
                return this._richTextBox1;
            }
            [MethodImpl(MethodImplOptions.Synchronized), DebuggerNonUserCode]
            set
            {
                this._richTextBox1 = value;
            }
        }

        private TextBox txtCode
        {
            [DebuggerNonUserCode]
            get
            {
                return this._txtCode;
            }
            [MethodImpl(MethodImplOptions.Synchronized), DebuggerNonUserCode]
            set
            {
                this._txtCode = value;
            }
        }
    }
}
