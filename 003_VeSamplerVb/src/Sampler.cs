/*
 * Runs the sample's main window and owns the one shared telephony session. The log button toggles
 * between LogIn and LogOut. LogIn builds a TelephonyServer from the three text boxes, saves them
 * as settings and subscribes to NewCall. LogOut unsubscribes and disposes it. Each new call gets a
 * script object and its own named thread, with the script chosen by the tab showing when the call
 * arrives. Other classes reach the session and the log through the static TelephonyServer and Log
 * fields.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using VoiceElements.Client;
using VoiceElements.Common;

namespace VeSamplerVb
{
    public delegate void LockDelegate(object sender, EventArgs e);
    public delegate void UnlockDelegate(object sender, EventArgs e);

    /// <summary>
    /// The main window: logs into the telephony server, holds a tab for each sample and shows the log.
    /// New calls run the Calling Card script while its tab is showing, else the Inbound IVR script.
    /// </summary>
    public partial class Sampler : Form
    {
        /// <summary>
        /// Static, so scripts on their own threads and the dialogs log into the same Log without
        /// holding a reference to the window.
        /// </summary>
        public static Log Log = new Log("VeSampler.log");
        /// <summary>
        /// Null means logged out. LogIn assigns it only after the server is built and the settings
        /// are saved, so a failed log in leaves it null.
        /// </summary>
        public static TelephonyServer TelephonyServer = null;

        public Sampler()
        {
            InitializeComponent();
            // Filled from saved settings, which LogIn rewrites on each successful log in, password
            // included.
            this.txtServer.Text = My.MySettings.Default.HostServer;
            this.txtUserName.Text = My.MySettings.Default.HostUserName;
            this.txtPassword.Text = My.MySettings.Default.HostPassword;
            Log.MessageLogged += new MessageLogged(Log_MessageLogged);
        }

        /// <summary>
        /// May run on any thread; the line is added on the window's thread.
        /// </summary>
        private void Log_MessageLogged(string message)
        {
            // BeginInvoke needs a live handle, hence the check. It queues the append without
            // making the logging thread wait for the UI.
            if (this.IsHandleCreated && !this.IsDisposed)
                this.BeginInvoke(new MessageLogged(AppendLog), new object[] { message });
        }

        private void AppendLog(string message)
        {
            // AppendText adds no line break, so each message needs its own line ending to show as
            // a separate line.
            this.txtLog.AppendText(message);
        }

        private void butLogIn_Click(object sender, EventArgs e)
        {
            if (TelephonyServer == null)
                LogIn();
            else
                LogOut();
        }

        private void LogIn()
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {
                Log.Write("Logging into {0} as {1}", this.txtServer.Text, this.txtUserName.Text);
                // The constructor connects. If it throws, the settings are not saved and the catch
                // puts the static field back to null.
                TelephonyServer server = new TelephonyServer(this.txtServer.Text, this.txtUserName.Text, this.txtPassword.Text);

                My.MySettings.Default.HostServer = this.txtServer.Text;
                My.MySettings.Default.HostUserName = this.txtUserName.Text;
                My.MySettings.Default.HostPassword = this.txtPassword.Text;
                My.MySettings.Default.Save();

                TelephonyServer = server;
                server.NewCall += new NewCall(TelephonyServer_NewCall);
                this.butLogIn.Text = "Log Out";
                Log.Write("Logged In");
            }
            catch (Exception ex)
            {
                TelephonyServer = null;
                Log.WriteException(ex, "Log In Failed");
                MessageBox.Show(ex.Message, "Log In Failed");
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        private void LogOut()
        {
            // The static field is cleared before disposing, so code that checks
            // Sampler.TelephonyServer, such as RecordDialog, sees the logged-out state. A second
            // LogOut finds null and only resets the button text.
            TelephonyServer server = TelephonyServer;
            TelephonyServer = null;
            if (server != null)
            {
                // A new delegate over the same target and method compares equal to the one added
                // in LogIn, so this removes it.
                server.NewCall -= new NewCall(TelephonyServer_NewCall);
                server.Dispose();
                Log.Write("Logged Out");
            }
            this.butLogIn.Text = "Log In";
        }

        private void TelephonyServer_NewCall(object sender, NewCallEventArgs e)
        {
            try
            {
                Log.Write("New Call On {0}", e.ChannelResource.DeviceName);
                ThreadStart script;
                // The tab is read once, when the call arrives. Switching tabs later does not
                // change the script of a call already running.
                if (this.tabSamples.SelectedTab == this.tabCallingCard)
                    script = new ThreadStart(new CallingCard((TelephonyServer)sender, e.ChannelResource).RunScript);
                else
                    script = new ThreadStart(new InboundIVR((TelephonyServer)sender, e.ChannelResource).RunScript);

                // RunScript runs on a new thread named after the channel's device, so this handler
                // returns without waiting for the script.
                Thread thread = new Thread(script);
                thread.Name = e.ChannelResource.DeviceName;
                thread.Start();
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Error launching the script for a new call!");
            }
        }

        private void Sampler_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Unsubscribing first stops the static Log, which outlives the form, from calling into
            // a closed window. LogOut then disposes any open server session.
            Log.MessageLogged -= new MessageLogged(Log_MessageLogged);
            LogOut();
        }
    }
}
