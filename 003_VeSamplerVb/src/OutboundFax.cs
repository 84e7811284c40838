/*
 * Places an outbound call and, once it connects, sends a TIFF file as a fax, logging fax status
 * events and the fax resource's properties after sending. The constructor takes a channel from the
 * telephony server, sets up its voice resource and attaches a disconnect handler. OutboundFaxUI
 * then starts RunScript on its own thread. The outer finally block of RunScript disconnects and
 * disposes the channel and nulls the fields, so an instance cannot place a second call. It then
 * calls OutboundFaxUI.SignalUnlock, which re-enables the UI that SignalLock disabled before the
 * thread started.
 */
namespace VeSamplerVb
{
    using Microsoft.VisualBasic;
    using Microsoft.VisualBasic.CompilerServices;
    using System;
    using System.Runtime.CompilerServices;
    using VoiceElements.Client;
    using VoiceElements.Common;

    public class OutboundFax
    {
        private TelephonyServer m_TelephonyServer;
        private ChannelResource m_ChannelResource;
        private VoiceResource m_VoiceResource;
        private string m_NumberToCall;
        /// <summary>
        /// The script writes to the sampler's shared log through this field.
        /// </summary>
        private static Log Log = Sampler.Log;

        public OutboundFax(TelephonyServer telephonyServer, string numberToCall)
        {
            this.m_TelephonyServer = telephonyServer;
            this.m_NumberToCall = numberToCall;
            // The channel is held from construction until the finally block of RunScript
            // disconnects and disposes it.
            this.m_ChannelResource = this.m_TelephonyServer.GetChannel();
            this.m_VoiceResource = this.m_ChannelResource.VoiceResource;
            this.m_VoiceResource.Codec = Codec.MuLaw;
            this.m_VoiceResource.VapFile = "../../english.vap";
            // The disconnect handler only writes a log line; it does not stop the script.
            this.m_ChannelResource.Disconnected += new Disconnected(this.m_ChannelResource_Disconnected);
        }

        /// <summary>
        /// Receives fax status events only while RunScript has them attached and enabled around
        /// Send. The device name is logged only when the sender is a FaxResource, but the event
        /// fields are logged either way.
        /// </summary>
        public void fr_FaxStatus(object sender, FaxStatusEventArgs e)
        {
            FaxResource source = sender as FaxResource;
            if (source != null)
            {
                Log.Write("FaxStatus Event On Channel: {0}", new object[] { source.DeviceName });
            }
            Log.Write("FaxStatus Duration: {0}", new object[] { e.Duration });
            Log.Write("FaxStatus Pages Transferred: {0}", new object[] { e.PagesTransferred });
            Log.Write("FaxStatus Remote CSID: {0}", new object[] { e.RemoteCSID });
            Log.Write("FaxStatus ECM: {0}", new object[] { e.FaxEcmMode });
        }

        public void m_ChannelResource_Disconnected(object sender, DisconnectedEventArgs e)
        {
            Log.Write("Disconnected Event Received", new object[0]);
        }

        public void RunScript()
        {
            DialResult result;
            FaxResource faxResource;
            ElementsException exception;
            Exception exception1;
            // This is the log id for the closing message if reading the channel's DeviceName in
            // the finally block throws.
            string str = "Unavailable";
            try
            {
                try
                {
                    Sampler.Log.Write("Outbound Fax Script Starting", new object[0]);
                    Log.Write("Dialing {0}", new object[] { this.m_NumberToCall });
                    this.m_ChannelResource.OriginatingPhoneNumber = "8005550100";
                    // Dialing waits for a dial tone first.
                    this.m_ChannelResource.CallProgress = CallProgress.Wait_for_Dial_Tone;
                    result = this.m_ChannelResource.Dial(this.m_NumberToCall);
                    Log.Write("The dial result for {0} was: {1}", new object[] { this.m_NumberToCall, result });
                    // Only these four results lead to the fax. Any other result returns early, and
                    // the outer finally block still runs, so the channel is released and the UI is
                    // unlocked.
                    switch (result)
                    {
                        case DialResult.Connected:
                        case DialResult.HumanDetected:
                        case DialResult.MachineDetected:
                        case DialResult.Successful:
                            break;

                        default:
                            return;
                    }
                    faxResource = this.m_ChannelResource.GetFaxResource();
                    // With no fax resource available, the caller hears a spoken message instead,
                    // and the script then ends through the finally block.
                    if (faxResource == null)
                    {
                        this.m_ChannelResource.VoiceResource.PlayTTS("No Fax Resources Available.");
                    }
                    else
                    {
                        try
                        {
                            Log.WriteWithId(this.m_ChannelResource.DeviceName, "Received Fax Resource: {0}", new object[] { faxResource.DeviceName });
                            faxResource.CalledSubscriberId = null;
                            faxResource.CoverPage = null;
                            faxResource.TransmittingSubscriberId = "VELEMENTS";
                            // The handler is attached through the channel's FaxResource property
                            // and detached through the same property in the finally block, which
                            // keeps the two paired.
                            this.m_ChannelResource.FaxResource.FaxStatus += new FaxStatus(this.fr_FaxStatus);
                            faxResource.EnableFaxStatusEvents = true;
                            Log.Write("Sending Fax.", new object[0]);
                            faxResource.Send("../../Sample Test Fax.tif");
                            Log.WriteWithId(this.m_ChannelResource.DeviceName, "CalledSubscriberId Is: {0}", new object[] { this.m_ChannelResource.FaxResource.CalledSubscriberId });
                            Log.WriteWithId(this.m_ChannelResource.DeviceName, "TransmittingSubscriberId Is: {0}", new object[] { this.m_ChannelResource.FaxResource.TransmittingSubscriberId });
                            Log.WriteWithId(this.m_ChannelResource.DeviceName, "PageCount Is: {0}", new object[] { this.m_ChannelResource.FaxResource.PageCount });
                            Log.WriteWithId(this.m_ChannelResource.DeviceName, "FaxResult Is: {0}", new object[] { this.m_ChannelResource.FaxResource.FaxResult });
                            Log.WriteWithId(this.m_ChannelResource.DeviceName, "PhaseEStatus Is: {0}", new object[] { this.m_ChannelResource.FaxResource.PhaseEStatus });
                        }
                        finally
                        {
                            // This cleanup runs even if Send throws, so status events stop and the
                            // fax resource is disposed before the outer handlers log the error.
                            faxResource.EnableFaxStatusEvents = false;
                            this.m_ChannelResource.FaxResource.FaxStatus -= new FaxStatus(this.fr_FaxStatus);
                            faxResource.Dispose();
                        }
                    }
                }
                catch (ElementsException exception4)
                {
                    // SetProjectError and ClearProjectError keep the Visual Basic Err state in
                    // step with the caught exception.
                    ProjectData.SetProjectError(exception4);
                    exception = exception4;
                    // A hangup is a normal way for the call to end, so it gets a short log line
                    // instead of a full exception dump.
                    if (exception is HangupException)
                    {
                        Log.Write("The Caller Hungup!", new object[0]);
                    }
                    else
                    {
                        Log.WriteException(exception, "Script Elements Exception");
                    }
                    ProjectData.ClearProjectError();
                }
                catch (Exception exception5)
                {
                    ProjectData.SetProjectError(exception5);
                    exception1 = exception5;
                    Log.WriteException(exception1, "Script General Exception");
                    ProjectData.ClearProjectError();
                }
            }
            finally
            {
                // Each cleanup step has its own try block, so a failure in one still lets the next
                // run. DeviceName is read first so the closing log line can name the channel
                // before it is disposed.
                try
                {
                    str = this.m_ChannelResource.DeviceName;
                }
                catch (Exception exception7)
                {
                    ProjectData.SetProjectError(exception7);
                    Exception exception2 = exception7;
                    Log.WriteException(exception2, "VE Command Failure In Finally Block");
                    ProjectData.ClearProjectError();
                }
                try
                {
                    this.m_ChannelResource.Disconnect();
                }
                catch (Exception exception8)
                {
                    ProjectData.SetProjectError(exception8);
                    Exception exception3 = exception8;
                    Log.WriteException(exception3, "VE Command Failure In Finally Block");
                    ProjectData.ClearProjectError();
                }
                try
                {
                    this.m_ChannelResource.Dispose();
                }
                catch (Exception exception9)
                {
                    ProjectData.SetProjectError(exception9);
                    Exception exception6 = exception9;
                    Log.WriteException(exception6, "VE Command Failure In Finally Block");
                    ProjectData.ClearProjectError();
                }
                // Nulling the fields drops the references once the channel is disposed.
                this.m_ChannelResource = null;
                this.m_VoiceResource = null;
                this.m_TelephonyServer = null;
                Log.WriteWithId(str, "Outbound Fax Script Finished", new object[0]);
                // This is the counterpart of SignalLock in the UI's click handler. It re-enables
                // every subscribed OutboundFaxUI and clears ControlLocked, so controls created
                // later also start enabled.
                OutboundFaxUI.SignalUnlock(this);
            }
        }
    }
}
