/*
 * A modal dialog that makes a test recording. butRecord_Click checks that a server session exists
 * and that both fields are filled. It then takes a channel from the shared
 * Sampler.TelephonyServer, dials, records on any answer and releases any channel it got in
 * finally. The click handler does the dialing and recording itself, so the window stays busy under
 * a wait cursor until they return. OK and Cancel only close the dialog, and a caller can read the
 * chosen name from txtFilename, which the designer leaves internal.
 */
using System;
using System.Windows.Forms;
using VoiceElements.Client;
using VoiceElements.Common;

namespace VeSamplerVb
{
    /// <summary>
    /// Calls a phone number and records what the far end says into the file named in txtFilename,
    /// until it presses a key or hangs up.
    /// </summary>
    public partial class RecordDialog : Form
    {
        public RecordDialog()
        {
            InitializeComponent();
        }

        private void butRecord_Click(object sender, EventArgs e)
        {
            // Sampler sets this static only after a successful log in and clears it on log out.
            if (Sampler.TelephonyServer == null)
            {
                MessageBox.Show("You must log into the telephony server first!");
                return;
            }
            string phone = this.txtPhone.Text.Trim();
            if (phone.Length == 0)
            {
                MessageBox.Show("Please specify the phone number to call.");
                return;
            }
            // The trim is only for the blank check. Record receives the untrimmed text, so leading
            // or trailing spaces stay in the file name.
            if (this.txtFilename.Text.Trim().Length == 0)
            {
                MessageBox.Show("Please specify the file to record into.");
                return;
            }

            this.Cursor = Cursors.WaitCursor;
            ChannelResource channel = null;
            try
            {
                channel = Sampler.TelephonyServer.GetChannel();
                Sampler.Log.Write("Record: Dialing {0}", phone);
                DialResult result = channel.Dial(phone);
                Sampler.Log.Write("The dial result for {0} was: {1}", phone, result);
                // A machine answer is recorded too. Any other dial result skips recording and goes
                // to the cleanup.
                if (result == DialResult.HumanDetected || result == DialResult.MachineDetected || result == DialResult.Connected)
                {
                    // Any key press, or the hang-up, ends the recording.
                    channel.VoiceResource.TerminationDigits = "ANY";
                    channel.VoiceResource.Record(this.txtFilename.Text);
                    Sampler.Log.Write("Recorded '{0}'", this.txtFilename.Text);
                }
            }
            catch (HangupException)
            {
                // A hang-up is logged as a plain line, and the channel is still released in
                // finally.
                Sampler.Log.Write("The Called Party Hungup!");
            }
            catch (Exception ex)
            {
                Sampler.Log.WriteException(ex, "Record Failure");
            }
            finally
            {
                // Null when GetChannel itself threw, so there is nothing to release.
                if (channel != null)
                {
                    try { channel.Disconnect(); }
                    catch (Exception ex) { Sampler.Log.WriteException(ex, "VE Command Failure In Finally Block"); }
                    try { channel.Dispose(); }
                    catch (Exception ex) { Sampler.Log.WriteException(ex, "VE Command Failure In Finally Block"); }
                }
                // Restored in finally so that a failed call cannot leave the wait cursor showing.
                this.Cursor = Cursors.Default;
            }
        }
    }
}
