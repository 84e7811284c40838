/*
 * Places one outbound call and plays a recorded message chosen by how the call was answered. The
 * constructor takes a channel from the telephony server and sets up its voice resource. The caller
 * then fills NumberToCall, HumanMessage and, if wanted, MachineMessage before calling RunScript
 * once. RunScript dials and logs the dial result, then plays the matching message. In its finally
 * block it tears down the channel, drops every resource reference and calls
 * OutboundIVRUI.SignalUnlock with this instance.
 */
namespace VeSamplerVb
{
    using System;
    using VoiceElements.Client;
    using VoiceElements.Common;

    /// <summary>
    /// Dials NumberToCall and plays HumanMessage to a person, MachineMessage (when set) to an
    /// answering machine. The channel is always disconnected and disposed, and the panel's lock
    /// released, when RunScript ends.
    /// </summary>
    public class OutboundIVR
    {
        private TelephonyServer m_TelephonyServer;
        private ChannelResource m_ChannelResource;
        private VoiceResource m_VoiceResource;
        /// <summary>
        /// The same static Log instance the main window holds, so script lines go wherever
        /// Sampler's log goes.
        /// </summary>
        private static Log Log = Sampler.Log;

        /// <summary>
        /// Set by the caller before RunScript. A null MachineMessage means an answering machine
        /// hears nothing.
        /// </summary>
        public string HumanMessage = null;
        public string MachineMessage = null;
        public string NumberToCall = null;

        /// <summary>
        /// Each instance takes its channel here and keeps it until RunScript's finally block
        /// releases it.
        /// </summary>
        public OutboundIVR(TelephonyServer telephonyServer)
        {
            this.m_TelephonyServer = telephonyServer;
            this.m_ChannelResource = this.m_TelephonyServer.GetChannel();
            this.m_VoiceResource = this.m_ChannelResource.VoiceResource;
            this.m_VoiceResource.Codec = Codec.MuLaw;
            this.m_VoiceResource.VapFile = "../../english.vap";
            // The handler only logs. RunScript deals with a hang-up through its HangupException
            // catch.
            this.m_ChannelResource.Disconnected += new Disconnected(this.m_ChannelResource_Disconnected);
        }

        public void m_ChannelResource_Disconnected(object sender, DisconnectedEventArgs e)
        {
            Log.Write("Disconnected Event Received");
        }

        public void RunScript()
        {
            // Holds the device name for the final log line. It stays "Unavailable" if reading
            // DeviceName in finally throws.
            string str = "Unavailable";
            try
            {
                Log.Write("Outbound IVR Script Starting");
                Log.Write("Dialing {0}", this.NumberToCall);
                // A fixed originating number, so every call from this class presents the same one.
                this.m_ChannelResource.OriginatingPhoneNumber = "8005550100";
                this.m_ChannelResource.CallProgress = CallProgress.Wait_for_Dial_Tone;
                DialResult result = this.m_ChannelResource.Dial(this.NumberToCall);
                Log.Write("The dial result for {0} was: {1}", this.NumberToCall, result);

                // HumanDetected and Connected both get HumanMessage. Every other result plays
                // nothing and goes straight to the cleanup in finally.
                switch (result)
                {
                    case DialResult.HumanDetected:
                    case DialResult.Connected:
                        Log.Write("Playing '{0}'", this.HumanMessage);
                        this.m_VoiceResource.Play(this.HumanMessage);
                        break;

                    case DialResult.MachineDetected:
                        if (this.MachineMessage != null)
                        {
                            Log.Write("Playing '{0}'", this.MachineMessage);
                            this.m_VoiceResource.Play(this.MachineMessage);
                        }
                        break;

                    default:
                        break;
                }
            }
            catch (ElementsException ex)
            {
                // A hang-up is logged as one plain line rather than through WriteException.
                if (ex is HangupException)
                    Log.Write("The Called Party Hungup!");
                else
                    Log.WriteException(ex, "Script Elements Exception");
            }
            catch (Exception ex)
            {
                // Any other failure, such as a null NumberToCall reaching Dial, is logged and not
                // rethrown.
                Log.WriteException(ex, "Script General Exception");
            }
            finally
            {
                // Each teardown step has its own try. If reading the name or disconnecting fails,
                // the later steps, the nulling and the unlock still run.
                try { str = this.m_ChannelResource.DeviceName; }
                catch (Exception ex) { Log.WriteException(ex, "VE Command Failure In Finally Block"); }
                try { this.m_ChannelResource.Disconnect(); }
                catch (Exception ex) { Log.WriteException(ex, "VE Command Failure In Finally Block"); }
                try { this.m_ChannelResource.Dispose(); }
                catch (Exception ex) { Log.WriteException(ex, "VE Command Failure In Finally Block"); }
                // With these nulled, a second RunScript on this instance only logs failures, so
                // create a new OutboundIVR for each call.
                this.m_ChannelResource = null;
                this.m_VoiceResource = null;
                this.m_TelephonyServer = null;
                Log.WriteWithId(str, "Outbound IVR Script Finished");
                // Comes after the channel teardown, so the unlock is signalled only once this
                // call's channel is released, whatever happened above.
                OutboundIVRUI.SignalUnlock(this);
            }
        }
    }
}
