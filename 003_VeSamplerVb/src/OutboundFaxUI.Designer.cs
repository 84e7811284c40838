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
    using System.Threading;
    using System.Windows.Forms;

    [DesignerGenerated]
    public class OutboundFaxUI : UserControl
    {
        private IContainer components;
        private Label label1;
        public TextBox txtPhone;
        public Button butCallMe;
        private TextBox txtCode;
        private RichTextBox richTextBox1;
        private Label label2;
        private Panel panel1;
        private static ArrayList __ENCList = new ArrayList();
        public static string LastPhoneNumber = null;
        public static bool ControlLocked = false;
        private static UnlockDelegate UnlockEvent;
        private static LockDelegate LockEvent;

        public static event UnlockDelegate Unlock
        {
            [MethodImpl(MethodImplOptions.Synchronized), DebuggerNonUserCode]
            add
            {
                UnlockEvent = (UnlockDelegate) Delegate.Combine(UnlockEvent, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized), DebuggerNonUserCode]
            remove
            {
                UnlockEvent = (UnlockDelegate) Delegate.Remove(UnlockEvent, value);
            }
        }

        public static event LockDelegate Lock
        {
            [MethodImpl(MethodImplOptions.Synchronized), DebuggerNonUserCode]
            add
            {
                LockEvent = (LockDelegate) Delegate.Combine(LockEvent, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized), DebuggerNonUserCode]
            remove
            {
                LockEvent = (LockDelegate) Delegate.Remove(LockEvent, value);
            }
        }

        public OutboundFaxUI()
        {
            lock (__ENCList)
            {
                __ENCList.Add(new WeakReference(this));
            }
            this.InitializeComponent();
            if (File.Exists("../../OutboundFax.rtf"))
            {
                this.richTextBox1.LoadFile("../../OutboundFax.rtf");
            }
            else
            {
                this.richTextBox1.Text = "Can't locate source file \"OutboundFax.rtf\"";
            }
            Unlock += new UnlockDelegate(this.OutboundFaxUI_Unlock);
            Lock += new LockDelegate(this.OutboundFaxUI_Lock);
            if (ControlLocked)
            {
                SignalLock(this);
            }
            if (Operators.CompareString(LastPhoneNumber, null, false) != 0)
            {
                this.txtPhone.Text = LastPhoneNumber;
            }
            if (File.Exists("../../OutboundFax.vb"))
            {
                StreamReader reader = new StreamReader("../../OutboundFax.vb");
                this.txtCode.Text = reader.ReadToEnd();
                reader.Close();
            }
            else
            {
                this.txtCode.Text = "Can't locate source file \"OutboundFax.vb\"";
            }
        }

        private void butCallMe_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {
                ProjectData.ClearProjectError();
                try
                {
                    String strPhone = this.txtPhone.Text.Trim();
                    if (!strPhone.StartsWith("1"))
                    {
                        strPhone = "1" + strPhone;
                    }

                    if (strPhone.Length != 11)
                    {
                        MessageBox.Show("Please specify a valid 10 digit US phone number.");
                        return;
                    }

                    if (Sampler.TelephonyServer == null)
                    {
                        MessageBox.Show("You must log into the telephony server first!");
                        return;
                    }

                    OutboundFax oFax = new OutboundFax(Sampler.TelephonyServer, strPhone);

                    ThreadStart myThreadStart = new ThreadStart(oFax.RunScript);
                    Thread myThread = new Thread(myThreadStart);
                    myThread.Name = "OutboundFax";
                    SignalLock(this);
                    myThread.Start();
                }
                catch (Exception exception)
                {
                    ProjectData.SetProjectError(exception);
                    Exception ex = exception;
                    Sampler.Log.WriteException(ex, "Error launching Outbound Fax Script!");
                    ProjectData.ClearProjectError();
                }
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        [DebuggerNonUserCode]
        protected override void Dispose(bool disposing)
        {
            try
            {
                Unlock -= new UnlockDelegate(this.OutboundFaxUI_Unlock);
                Lock -= new LockDelegate(this.OutboundFaxUI_Lock);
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
            this.components = new Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.label1 = new Label();
            this.butCallMe = new Button();
            this.txtPhone = new TextBox();
            this.txtCode = new TextBox();
            this.richTextBox1 = new RichTextBox();
            this.label2 = new Label();
            this.panel1 = new Panel();
            this.panel1.SuspendLayout();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.ForeColor = Color.DarkRed;
            this.label1.Location = new Point(0x13, 12);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0x86, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Enter Your Phone Number:";
            this.butCallMe.Location = new Point(0x33, 0x36);
            this.butCallMe.Name = "butCallMe";
            this.butCallMe.Size = new Size(0x4b, 0x17);
            this.butCallMe.TabIndex = 1;
            this.butCallMe.Text = "Send Fax";
            this.butCallMe.UseVisualStyleBackColor = true;
            this.butCallMe.Click += new EventHandler(this.butCallMe_Click);
            this.txtPhone.Location = new Point(0x16, 0x1c);
            this.txtPhone.Name = "txtPhone";
            this.txtPhone.Size = new Size(0x8b, 20);
            this.txtPhone.TabIndex = 2;
            this.txtPhone.TextChanged += new EventHandler(this.txtPhone_TextChanged);
            this.txtCode.BackColor = SystemColors.Window;
            this.txtCode.ForeColor = SystemColors.Highlight;
            this.txtCode.Location = new Point(3, 0x130);
            this.txtCode.Multiline = true;
            this.txtCode.Name = "txtCode";
            this.txtCode.ReadOnly = true;
            this.txtCode.ScrollBars = ScrollBars.Both;
            this.txtCode.Size = new Size(690, 0xd9);
            this.txtCode.TabIndex = 11;
            this.richTextBox1.BackColor = SystemColors.Control;
            this.richTextBox1.BorderStyle = BorderStyle.None;
            this.richTextBox1.Location = new Point(3, 3);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.ReadOnly = true;
            this.richTextBox1.Size = new Size(0x2d2, 0xcb);
            this.richTextBox1.TabIndex = 12;
            this.richTextBox1.Text = "";
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label2.Location = new Point(-4, 0x120);
            this.label2.Name = "label2";
            this.label2.Size = new Size(0x90, 13);
            this.label2.TabIndex = 13;
            this.label2.Text = "The Code for this script:";
            this.panel1.BorderStyle = BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.txtPhone);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.butCallMe);
            this.panel1.Location = new Point(0xff, 0xd4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(0xb2, 0x53);
            this.panel1.TabIndex = 14;
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackgroundImageLayout = ImageLayout.None;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.txtCode);
            this.Name = "OutboundFaxUI";
            base.Size = new Size(0x2d8, 0x20e);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        public void OutboundFaxUI_Lock(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                LockDelegate method = new LockDelegate(this.OutboundFaxUI_Lock);
                base.Invoke(method, new object[] { RuntimeHelpers.GetObjectValue(sender), e });
            }
            else
            {
                base.Enabled = false;
            }
        }

        public void OutboundFaxUI_Unlock(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                UnlockDelegate method = new UnlockDelegate(this.OutboundFaxUI_Unlock);
                base.Invoke(method, new object[] { RuntimeHelpers.GetObjectValue(sender), e });
            }
            else
            {
                base.Enabled = true;
            }
        }

        public static void SignalUnlock(object signalFrom)
        {
            if (UnlockEvent != null)
            {
                UnlockDelegate listener = UnlockEvent;
                if (listener != null)
                {
                    listener(RuntimeHelpers.GetObjectValue(signalFrom), new EventArgs());
                }
            }

            ControlLocked = false;
        }

        public static void SignalLock(object signalFrom)
        {
            if (LockEvent != null)
            {
                LockDelegate listener = LockEvent;
                if (listener != null)
                {
                    listener(RuntimeHelpers.GetObjectValue(signalFrom), new EventArgs());
                }
            }

            ControlLocked = true;
        }

        private void txtPhone_TextChanged(object sender, EventArgs e)
        {
            LastPhoneNumber = this.txtPhone.Text;
        }
    }
}
