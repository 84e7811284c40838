/*
 * Runs a simple inbound script: it answers, collects up to 10 digits, reads them back, records a
 * message, plays the recording back, says goodbye and hangs up. All steps run in order inside one
 * try. A hangup or any failure lands in the catches and is logged, and the finally block always
 * disconnects and disposes the channel. The constructor must run first, because it sets the codec
 * and vap file and attaches the disconnect handler.
 */
using System;
using VoiceElements.Client;

using VoiceElements.Common;

namespace VeSamplerVb
{
    public class InboundIVR
    {        
        VoiceElements.Client.TelephonyServer m_TelephonyServer;
        VoiceElements.Client.ChannelResource m_ChannelResource;
        VoiceElements.Client.VoiceResource m_VoiceResource;
        static VoiceElements.Common.Log Log = Sampler.Log;

        public InboundIVR(VoiceElements.Client.TelephonyServer telephonyServer, VoiceElements.Client.ChannelResource channelResource)
        {
            m_TelephonyServer = telephonyServer;
            m_ChannelResource = channelResource;
            m_VoiceResource = channelResource.VoiceResource;
            // One codec is used for every prompt in this script.
            m_VoiceResource.Codec = (Codec)64;
            m_VoiceResource.VapFile = "../../english.vap";

            m_ChannelResource.Disconnected += new VoiceElements.Client.Disconnected(m_ChannelResource_Disconnected);        
        }

        /// <summary>
        /// This handler only logs. RunScript ends through the exceptions it catches, not through
        /// this event.
        /// </summary>
        public void m_ChannelResource_Disconnected(object sender, DisconnectedEventArgs e)
        {
            Log.Write( "Disconnected Event Received");
        }

        public void RunScript()
        {
            try
            {
                m_ChannelResource.Answer();

                Log.Write("Playing 'PleaseEnter.wav'");
                m_VoiceResource.TerminationDigits = "ANY";
                // The buffer is cleared before the first prompt only, so digits pressed during it
                // count toward the entry.
                m_VoiceResource.ClearDigitBuffer = true;
                m_VoiceResource.Play("../../PleaseEnter.wav");

                Log.Write("Getting Digits...");
                m_VoiceResource.ClearDigitBuffer = false;
                // Entry ends at 10 digits or at '#'.
                m_VoiceResource.MaximumDigits = 10;
                m_VoiceResource.TerminationDigits = "#";
                m_VoiceResource.GetDigits();
                Log.Write("Digits Returned: " + m_VoiceResource.DigitBuffer);

                Log.Write("Playing 'YouHaveEntered.wav'");
                // The buffer is kept, so PlayNumber reads back exactly the digits just entered.
                m_VoiceResource.ClearDigitBuffer = false;
                m_VoiceResource.TerminationDigits = "";
                m_VoiceResource.Play("../../YouHaveEntered.wav");

                Log.Write("PlayNumber: " + m_VoiceResource.DigitBuffer);
                m_VoiceResource.PlayNumber(m_VoiceResource.DigitBuffer);

                Log.Write("Playing 'PleaseRecord.wav'");
                m_VoiceResource.Play("../../PleaseRecord.wav");

                // The file name comes from the device name; for example, device "dxxxB1C1" gives
                // "../../dxxxB1C1.Recording.wav". Calls on different devices therefore write to
                // different files.
                Log.Write("Recording '" + m_VoiceResource.DeviceName + ".Recording.wav'");
                // Set again because the read-back step set TerminationDigits to empty.
                m_VoiceResource.TerminationDigits = "ANY";
                m_VoiceResource.Record("../../" + m_VoiceResource.DeviceName + ".Recording.wav");
                
                Log.Write("Playing '" + m_VoiceResource.DeviceName + ".Recording.wav'");
                m_VoiceResource.Play("../../" + m_VoiceResource.DeviceName + ".Recording.wav");

                Log.Write("Playing 'Goodbye.wav'");
                m_VoiceResource.Play("../../Goodbye.wav");
            }
            catch (VoiceElements.Common.ElementsException ex)
            {
                // A hangup during any step is logged as a plain message rather than as an error.
                if (ex is HangupException) 
                    Log.Write("The Caller Hungup!");
                else 
                    Log.WriteException(ex, "Script Elements Exception");
            }
            catch(Exception ex)
            {
                Log.WriteException(ex, "InboundIVR Exception");
            }
            finally
            { 
                // Each cleanup call has its own try, so a failed Disconnect still lets Dispose
                // run.
                try {m_ChannelResource.Disconnect();}
                catch (Exception ex) { Log.WriteException(ex, "VE Command Failure In Finally Block"); }
                try {m_ChannelResource.Dispose();}
                catch (Exception ex) { Log.WriteException(ex, "VE Command Failure In Finally Block"); }
                m_ChannelResource = null;
                m_VoiceResource = null;
                m_TelephonyServer = null;
            }
        }
    }
}
