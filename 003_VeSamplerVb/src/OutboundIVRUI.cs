/*
 * Hosts the outbound-call panel: it shows a help document and the script source, collects a
 * live-answer file, an answering-machine file and up to three phone numbers, and starts one
 * OutboundIVR script on its own thread per number. Field values live in static members that the
 * TextChanged handlers update and the constructor reads back, so every instance shares the same
 * settings. A static lock count, raised by SignalLock and lowered by SignalUnlock, drives the
 * static Lock and Unlock events that disable and re-enable each subscribed control.
 */
using System;
using System.Windows.Forms;

using System.IO;
using System.Threading;
using System.Runtime.CompilerServices;

namespace VeSamplerVb
{
	public partial class OutboundIVRUI : UserControl 
	{
		/// <summary>
		/// Holds weak references to each constructed instance, so the list itself does not keep
		/// controls alive.
		/// </summary>
		private static System.Collections.ArrayList __ENCList = new System.Collections.ArrayList();
		public static string PhoneNumber1 = "";
		public static string PhoneNumber2 = "";
		public static string PhoneNumber3 = "";
		public static string LiveAnswerMessage = "../../Live.Wav";
		public static string MachineAnswerMessage = "../../Machine.Wav";
		public static bool ControlLocked = false;
		/// <summary>
		/// Counts SignalLock calls not yet matched by SignalUnlock; ControlLocked stays true while
		/// this is above zero.
		/// </summary>
		public static int LockCount = 0;
		private static object LockSync = new object();
		public static event UnlockDelegate Unlock;
		
		public static event LockDelegate Lock;

		/// <summary>
		/// Lowers the count and raises Unlock; with three started calls the count goes 3, 2, 1, 0,
		/// and only the third unlock clears ControlLocked.
		/// </summary>
		public static void SignalUnlock(object signalFrom)
		{
			// The count and ControlLocked change together under LockSync, so a lock signalled
			// meanwhile is never undone.
			lock (LockSync)
			{
				if (System.Threading.Interlocked.Decrement(ref LockCount) == 0)
					ControlLocked = false;
			}
            // The event is copied to a local, so a handler removed after the null check cannot
            // leave a null delegate to call.
            if (!(Unlock == null))
            {
                UnlockDelegate InvokeUnlockEvent = Unlock;
                if (!(InvokeUnlockEvent == null))
                    InvokeUnlockEvent(RuntimeHelpers.GetObjectValue(signalFrom), new EventArgs());
            }
		}

		/// <summary>
		/// Sets the flag and raises the count before firing Lock, so handlers that test
		/// ControlLocked find it set unless the count has since returned to zero.
		/// </summary>
		public static void SignalLock(object signalFrom)
		{
			lock (LockSync)
			{
				ControlLocked = true;
				System.Threading.Interlocked.Increment(ref LockCount);
			}
			if (!(Lock == null))
			{
				LockDelegate InvokeLockEvent = Lock;
                if (!(InvokeLockEvent == null))
                    InvokeLockEvent(RuntimeHelpers.GetObjectValue(signalFrom), new EventArgs());
			}
		}

		/// <summary>
		/// Reads the help and source text from files two directories above the working directory,
		/// putting a message in the box when a file is absent.
		/// </summary>
		public OutboundIVRUI()
		{
			lock (__ENCList)
			{
				__ENCList.Add(new WeakReference(this));
			}
			InitializeComponent();
			if (File.Exists("../../OutboundIVR.rtf"))
				this.richTextBox1.LoadFile("../../OutboundIVR.rtf");
			else
			{
				this.richTextBox1.Text = "Can't locate the file \"OutboundIVR.rtf\"";
			}

			if (File.Exists("../../OutboundIVR.vb"))
			{
				var reader = new StreamReader("../../OutboundIVR.vb");
				this.txtCode.Text = reader.ReadToEnd();
				reader.Close();
			}
			else
			{
				this.txtCode.Text = "Can't locate source file \"OutboundIVR.vb\"";
			}

			// Handlers are added to static events; Dispose removes them.
			Lock += OutboundIVRUI_Lock;
			Unlock += OutboundIVRUI_Unlock;

			// Setting Text here can fire the TextChanged handlers, which only write the same
			// values back to the statics.
			txtLiveAnswer.Text = LiveAnswerMessage;
			txtAnsweringMachine.Text = MachineAnswerMessage;
			txtPhone1.Text = PhoneNumber1;
			txtPhone2.Text = PhoneNumber2;
			txtPhone3.Text = PhoneNumber3;

			this.openFileDialog1.DefaultExt = "wav";
			this.openFileDialog1.Filter = "Wave files (*.wav)|*.wav|All files (*.*)|*.*";
			this.openFileDialog1.Multiselect = false;		
		}

		public void OutboundIVRUI_Unlock(object sender, EventArgs e)
		{
			// Invoke reruns this handler on the control's UI thread and waits for it, since
			// Enabled must be set from that thread.
			if (this.InvokeRequired == true)
			{
				var d = new UnlockDelegate(OutboundIVRUI_Unlock);
				this.Invoke(d, new object[] { sender, e });
			}
			else
			{
				// Rechecks the shared flag, so an unlock that leaves other calls still counted
				// does not enable the control.
				if (ControlLocked == false)
					this.Enabled = true;
			}
		}

		public void OutboundIVRUI_Lock(object sender, EventArgs e)
		{
			if (this.InvokeRequired == true)
			{
				var d =  new LockDelegate(OutboundIVRUI_Lock);
				this.Invoke(d,  new object[] { sender, e });
			}				
			else
			{
				if (ControlLocked == true)
					this.Enabled = false;
			}
		}

		private void butLiveAnswerSelect_Click(object sender, EventArgs e)
		{
			this.openFileDialog1.FileName = txtLiveAnswer.Text;
			// Restoring the current directory keeps the relative default paths such as
			// "../../Live.Wav" resolving as before.
			this.openFileDialog1.RestoreDirectory = true;
			DialogResult result = this.openFileDialog1.ShowDialog(this);
			if (result == DialogResult.OK)
				this.txtLiveAnswer.Text = this.openFileDialog1.FileName;
				
		}

		private void butAnsweringMachineSelect_Click(object sender, EventArgs e)
		{
			this.openFileDialog1.FileName = txtAnsweringMachine.Text;
			this.openFileDialog1.RestoreDirectory = true;

			DialogResult result = this.openFileDialog1.ShowDialog(this);
			if (result == DialogResult.OK)
				this.txtAnsweringMachine.Text = this.openFileDialog1.FileName;
			
		}

		private void butLiveAnswerRecord_Click(object sender, EventArgs e)
		{
			// Prefills the recording dialog with the current path and takes its filename back only
			// on OK.
			var f = new RecordDialog();
			f.txtFilename.Text = this.txtLiveAnswer.Text;
			DialogResult result = f.ShowDialog();
			if (result == System.Windows.Forms.DialogResult.OK)
				this.txtLiveAnswer.Text = f.txtFilename.Text;
		}

		private void txtLiveAnswer_TextChanged(object sender, EventArgs e)
		{
			OutboundIVRUI.LiveAnswerMessage = txtLiveAnswer.Text;
		}

		private void txtAnsweringMachine_TextChanged(object sender, EventArgs e)
		{
			OutboundIVRUI.MachineAnswerMessage = txtAnsweringMachine.Text;
		}

		private void txtPhone1_TextChanged(object sender, EventArgs e)
		{
			OutboundIVRUI.PhoneNumber1 = txtPhone1.Text;
		}

		private void txtPhone2_TextChanged(object sender, EventArgs e)
		{
			OutboundIVRUI.PhoneNumber2 = txtPhone2.Text;
		}

		private void txtPhone3_TextChanged(object sender, EventArgs e)
		{
			OutboundIVRUI.PhoneNumber3 = txtPhone3.Text;
		}

		private void butAnsweringMachineRecord_Click(object sender, EventArgs e)
		{
			var f = new RecordDialog();
			f.txtFilename.Text = txtAnsweringMachine.Text;
			DialogResult result = f.ShowDialog();
			if (result == DialogResult.OK)
				this.txtAnsweringMachine.Text = f.txtFilename.Text;
		}

		private void butStartJob_Click(object sender, EventArgs e)
		{
			// Every input is validated before any thread starts, so a failed check starts no call;
			// the finally block restores the cursor on early returns too.
			this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
			try
			{
				// A number is accepted when, after trimming and adding a "1" prefix if missing, it
				// is 11 characters: "2125550100" becomes "12125550100". The first number is
				// required; the other two are checked only when non-empty.
				string s = this.txtPhone1.Text.Trim();
				if (!s.StartsWith("1"))
					s = "1" + s;
				if (s.Length != 11)
				{
					MessageBox.Show("Please specify a valid 10 digit US phone number.");	
					return;
				}

				string s2 = this.txtPhone2.Text.Trim();
				if (s2.Length > 0)
				{
					if (!s2.StartsWith("1"))
						s2 = "1" + s2;
					if (s2.Length != 11)
					{
						MessageBox.Show("Please specify a valid 10 digit US phone number.");	
						return;
					}
				}

				string s3 = this.txtPhone3.Text.Trim();
				if (s3.Length > 0)
				{
					if (!s3.StartsWith("1"))
						s3 = "1" + s3;
					if (s3.Length != 11)
					{
						MessageBox.Show("Please specify a valid 10 digit US phone number.");	
						return;
					}
				}
			
				if (Sampler.TelephonyServer == null)
				{
					MessageBox.Show("You must log into the telephony server first!");	
					return;
				}
				
				if (File.Exists(this.txtLiveAnswer.Text) == false)
				{
					MessageBox.Show("You must specify a valid filename for the live answer!");	
					return;
				}
				// A blank machine file is allowed and is passed to each script as a null
				// MachineMessage.
				if ((this.txtAnsweringMachine.Text.Length > 0) && 
					(File.Exists(this.txtAnsweringMachine.Text) == false))
				{
					MessageBox.Show("You must specify a valid filename for the machine answer or leave it blank!");	
					return;
				}


				OutboundIVR script = new OutboundIVR(Sampler.TelephonyServer);
				script.HumanMessage = this.txtLiveAnswer.Text;
				if (this.txtAnsweringMachine.Text.Length > 0)
					script.MachineMessage = this.txtAnsweringMachine.Text;
				else
				{
					script.MachineMessage = null;
				}
				
				script.NumberToCall = s;

				var thrdCmd = new ThreadStart(script.RunScript);
				var thrd = new Thread(thrdCmd);
				thrd.Name = "Outbound1";
				// The lock is counted before the thread starts, so with n numbers the count rises
				// by n and the control stays disabled until n matching SignalUnlock calls arrive.
				SignalLock(this);
				thrd.Start();

				if (s2.Length > 0)
				{
					script = new OutboundIVR(Sampler.TelephonyServer);
					script.HumanMessage = this.txtLiveAnswer.Text;
					if (this.txtAnsweringMachine.Text.Length > 0)
					{
						script.MachineMessage = this.txtAnsweringMachine.Text;
					}
					else
					{
						script.MachineMessage = null;
					}
				
					script.NumberToCall = s2;

					thrdCmd = new ThreadStart(script.RunScript);
					thrd = new Thread(thrdCmd);
					thrd.Name = "Outbound2";
					SignalLock(this);
					thrd.Start();
				}

				if (s3.Length > 0)
				{
					script = new OutboundIVR(Sampler.TelephonyServer);
					script.HumanMessage = this.txtLiveAnswer.Text;
					if (this.txtAnsweringMachine.Text.Length > 0)
					{
						script.MachineMessage = this.txtAnsweringMachine.Text;
					}
					else
					{
						script.MachineMessage = null;
					}
				
					script.NumberToCall = s3;

					thrdCmd = new ThreadStart(script.RunScript);
					thrd = new Thread(thrdCmd);
					thrd.Name = "Outbound3";
					SignalLock(this);
					thrd.Start();
				}
			}
			catch (Exception ex)
			{
				// Locks already signalled in this method are not undone here.
				Sampler.Log.WriteException(ex, "Error launching Record Script!");
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}
	}
}
