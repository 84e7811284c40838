/*
 * Answers an inbound call, collects a phone number from the caller, reads it back, then dials it
 * on a second channel and bridges the two calls. RunScript holds the bridge until the caller hangs
 * up, the far end hangs up, or the dial result falls outside the kept set. The m_TerminateCall
 * event is shared between both Disconnected handlers and RunScript, which blocks on it after
 * dialing. The digit buffer filled by GetDigits serves as both the read-back text and the dial
 * string. The constructor must run before RunScript, since it sets the codec and vap file and
 * wires the caller's handler.
 */
using System;
using System.Threading;
using VoiceElements.Client;
using VoiceElements.Common;

namespace VeSamplerVb
{
    public class CallingCard
    {
        static VoiceElements.Common.Log Log = Sampler.Log;

        VoiceElements.Client.TelephonyServer m_TelephonyServer;
        VoiceElements.Client.ChannelResource m_ChannelResource;
        VoiceElements.Client.VoiceResource m_VoiceResource;

        VoiceElements.Client.ChannelResource m_OutboundChannelResource;
        VoiceElements.Client.VoiceResource m_OutboundVoiceResource;

        /// <summary>
        /// Manual reset, so a Set that comes before WaitOne (early hangup or a rejected dial
        /// result) still releases the wait.
        /// </summary>
        ManualResetEvent m_TerminateCall;

        public CallingCard(VoiceElements.Client.TelephonyServer telephonyServer, VoiceElements.Client.ChannelResource channelResource)
        {
            m_TerminateCall = new ManualResetEvent(false);

            m_TelephonyServer = telephonyServer;
            m_ChannelResource = channelResource;
            m_VoiceResource = channelResource.VoiceResource;
            m_VoiceResource.Codec = (Codec)42;
            // Paths starting with "../../" resolve against the process's current directory, two
            // levels up.
            m_VoiceResource.VapFile = "../../english.vap";

            // Subscribed at construction, so a caller hangup at any point, including during the
            // bridged wait, sets m_TerminateCall.
            m_ChannelResource.Disconnected += new VoiceElements.Client.Disconnected(m_ChannelResource_Disconnected);        
        }

        public void m_ChannelResource_Disconnected(object sender, DisconnectedEventArgs e)
        {
            Log.Write("Disconnected Event Received");
            m_TerminateCall.Set();
        }

        public void RunScript()
        {
            try
            {
                m_ChannelResource.Answer();

                Log.Write("Playing 'NumberToCall.wav'");
                m_VoiceResource.TerminationDigits = "ANY";
                // The buffer is cleared only before this first prompt, which drops digits left
                // from earlier.
                m_VoiceResource.ClearDigitBuffer = true;
                m_VoiceResource.Play("../../NumberToCall.wav");

                Log.Write("Getting Digits...");
                // ClearDigitBuffer is now false, so digits typed during the prompt are kept and
                // count toward the entry.
                m_VoiceResource.ClearDigitBuffer = false;
                // Entry stops at 15 digits or at '#', whichever comes first.
                m_VoiceResource.MaximumDigits = 15;
                m_VoiceResource.TerminationDigits = "#";
                m_VoiceResource.GetDigits();
                Log.Write("Digits Returned: " + m_VoiceResource.DigitBuffer);

                // The codec is switched only for the read-back and PlayNumber, and restored at the
                // next codec assignment before Dialing.wav.
                m_VoiceResource.Codec = (Codec)64;
                Log.Write("Playing 'YouHaveEntered.wav'");
                // The buffer is not cleared here, so DigitBuffer still holds the caller's entry
                // for PlayNumber and Dial below.
                m_VoiceResource.ClearDigitBuffer = false;
                m_VoiceResource.TerminationDigits = "";
                m_VoiceResource.Play("../../YouHaveEntered.wav");

                Log.Write("PlayNumber: " + m_VoiceResource.DigitBuffer);
                m_VoiceResource.PlayNumber(m_VoiceResource.DigitBuffer);

                m_VoiceResource.Codec = (Codec)42;
                Log.Write("Playing 'Dialing.wav'");
                m_VoiceResource.Play("../../Dialing.wav");

                // The inner try makes sure this second channel is unrouted, disconnected and
                // disposed even if routing or dialing throws.
                m_OutboundChannelResource = m_TelephonyServer.GetChannel();
                try
                {
                    // This handler sets the same event as the caller's handler, so either side
                    // hanging up ends the wait.
                    m_OutboundChannelResource.Disconnected += new VoiceElements.Client.Disconnected(OutboundChannelResource_Disconnected);
                    m_OutboundVoiceResource = m_OutboundChannelResource.VoiceResource;

                    m_ChannelResource.RouteFull(m_OutboundChannelResource);
                    Log.Write("Dialing {0}", m_VoiceResource.DigitBuffer);
                    DialResult dialResult = m_OutboundChannelResource.Dial(m_VoiceResource.DigitBuffer);

                    Log.Write("The dial result for {0} was: {1}", m_VoiceResource.DigitBuffer, dialResult);
                    // Only results 0, 3, 4 and 10 leave the event unset, so the bridge stays open
                    // until a disconnect. Any other result sets it, so WaitOne returns at once and
                    // cleanup runs.
                    switch (dialResult)
                    {
                        case (DialResult)0:
                        case (DialResult)3:
                        case (DialResult)4:
                        case (DialResult)10:
                            // Under these circumstances, keep the call open
                            break;
                        default:
                            m_TerminateCall.Set();
                            break;
                    }

                    // Blocks this thread until a Disconnected handler or the default branch above
                    // sets the event.
                    m_TerminateCall.WaitOne();

                }
                finally
                {
                    // Each channel is routed back to its own voice resource, undoing the bridge,
                    // before the outbound channel is disconnected and disposed.
                    m_ChannelResource.RouteFull(m_VoiceResource);
                    m_OutboundChannelResource.RouteFull(m_OutboundVoiceResource);

                    m_OutboundChannelResource.Disconnect();
                    m_OutboundChannelResource.Dispose();
                    m_OutboundChannelResource = null;
                    m_OutboundVoiceResource = null;
                }
            }
            catch (ElementsException ex)
            {
                // A hangup is logged as a plain message. Other Elements errors and any other
                // exception are logged with exception details.
                if (ex is HangupException)
                    Log.Write("The Caller Hungup!");
                else
                    Log.WriteException(ex, "Script Elements Exception");
            }
            catch (Exception ex)
            {
                Log.WriteException(ex, "Script Exception");
            }
            finally
            {
                // Disconnect and Dispose each sit in their own try, so a failure in one neither
                // skips the other nor escapes RunScript.
                try { m_ChannelResource.Disconnect(); }
                catch (Exception ex) { Log.WriteException(ex, "VE Command Failure In Finally Block"); }
                try { m_ChannelResource.Dispose(); }
                catch (Exception ex) { Log.WriteException(ex, "VE Command Failure In Finally Block"); }

                m_ChannelResource = null;
                m_VoiceResource = null;
                m_TelephonyServer = null;
            }
        }

        public void OutboundChannelResource_Disconnected(object sender, DisconnectedEventArgs e)
        {
            Log.Write("Disconnected Event Received");
            m_TerminateCall.Set();
        }
    }

}
