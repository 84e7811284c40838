// Stand-in for the client library of the telephony server (VoiceElements.Client): the server, its
// lines and its voice and fax boards are not rebuilt. Only the members the sampler calls. The phone
// network is a plain text file, named by the environment variable TELEPHONY_LINES, else lines.txt in
// the working folder; one party a line:
//   <number> <human|machine|busy|noanswer|fax> [keys or -] [seconds]
// how it answers a Dial, the keys it presses (all typed ahead), and after how many seconds connected
// it hangs up (none: it stays until the program hangs up). A party numbered "ring" calls in once, a
// moment after the program subscribes to NewCall. Play takes the length of its WAV file (and, like
// GetDigits, first empties DigitBuffer when ClearDigitBuffer is set), Record at most RecordSeconds;
// PlayNumber, PlayTTS and the network's events are written to the console.
// Once a channel's party has hung up, its operations throw HangupException; routing (switching on the
// board), Disconnect and Dispose still work, and only a disposed channel refuses them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using VoiceElements.Common;

namespace VoiceElements.Client
{
    public enum Codec { MuLaw }

    public enum CallProgress { Wait_for_Dial_Tone }

    public enum DialResult { Connected = 0, Busy = 1, NoAnswer = 2, HumanDetected = 3, MachineDetected = 4, Successful = 10 }

    public enum FaxResult { Success, NoFaxDevice }

    public delegate void NewCall(object sender, NewCallEventArgs e);

    public delegate void Disconnected(object sender, DisconnectedEventArgs e);

    public delegate void FaxStatus(object sender, FaxStatusEventArgs e);

    public class NewCallEventArgs : EventArgs
    {
        private readonly ChannelResource m_ChannelResource;
        public NewCallEventArgs(ChannelResource channelResource) { m_ChannelResource = channelResource; }
        public ChannelResource ChannelResource { get { return m_ChannelResource; } }
    }

    public class DisconnectedEventArgs : EventArgs
    {
    }

    public class FaxStatusEventArgs : EventArgs
    {
        public TimeSpan Duration;
        public int PagesTransferred;
        public string RemoteCSID;
        public bool FaxEcmMode;
    }

    /// <summary>
    /// One party of the lines file.
    /// </summary>
    internal class Party
    {
        public string Number;
        public string Answer;
        public string Keys = "";
        public int HangupSeconds = -1;

        public static List<Party> Load()
        {
            string file = Environment.GetEnvironmentVariable("TELEPHONY_LINES");
            if (string.IsNullOrEmpty(file)) file = "lines.txt";
            List<Party> parties = new List<Party>();
            if (!File.Exists(file)) return parties;
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string[] f = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                Party party = new Party();
                party.Number = f[0];
                party.Answer = f.Length > 1 ? f[1].ToLowerInvariant() : "human";
                if (f.Length > 2 && f[2] != "-") party.Keys = f[2];
                if (f.Length > 3) party.HangupSeconds = int.Parse(f[3]);
                parties.Add(party);
            }
            return parties;
        }
    }

    /// <summary>
    /// A party on a channel: its keys still to press, and its hang-up.
    /// </summary>
    internal class Call
    {
        public readonly Party Party;
        public readonly ManualResetEvent HungUp = new ManualResetEvent(false);
        private readonly ChannelResource m_Channel;
        private string m_Keys;
        private Timer m_Timer;
        private bool m_Ended;

        public Call(ChannelResource channel, Party party)
        {
            m_Channel = channel;
            Party = party;
            m_Keys = party.Keys;
        }

        public void Connect()
        {
            if (Party.HangupSeconds >= 0)
                m_Timer = new Timer(delegate { HangUp(); }, null, Party.HangupSeconds * 1000, Timeout.Infinite);
        }

        public bool IsHungUp { get { return HungUp.WaitOne(0); } }

        public char? PeekKey()
        {
            lock (this) return m_Keys.Length > 0 ? m_Keys[0] : (char?)null;
        }

        public char? TakeKey()
        {
            lock (this)
            {
                if (m_Keys.Length == 0) return null;
                char key = m_Keys[0];
                m_Keys = m_Keys.Substring(1);
                return key;
            }
        }

        private void HangUp()
        {
            lock (this)
            {
                if (m_Ended) return;
                m_Ended = true;
            }
            Console.WriteLine("[telephony] {0} hung up on {1}", Party.Number, m_Channel.DeviceName);
            HungUp.Set();
            m_Channel.RaiseDisconnected();
        }

        /// <summary>
        /// The program hung up: no event.
        /// </summary>
        public void End()
        {
            lock (this) m_Ended = true;
            if (m_Timer != null) m_Timer.Dispose();
        }
    }

    public class TelephonyServer : IDisposable
    {
        private readonly List<Party> m_Parties;
        private NewCall m_NewCall;
        private bool m_Rung = false;
        private bool m_Disposed = false;
        private int m_NextLine = 0;

        /// <summary>
        /// This stub only checks that userName and password are non-empty and prints the server
        /// name; the real TelephonyServer connects to the named server and logs in there.
        /// </summary>
        public TelephonyServer(string server, string userName, string password)
        {
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
                throw new AuthorizationException("Log in refused: a user name and a password are required.");
            m_Parties = Party.Load();
            Console.WriteLine("[telephony] {0}: {1} parties on the network", server, m_Parties.Count);
        }

        /// <summary>
        /// Raised with the channel of each party that calls in.
        /// </summary>
        public event NewCall NewCall
        {
            add
            {
                lock (this)
                {
                    m_NewCall += value;
                    if (m_Rung) return;
                    m_Rung = true;
                }
                foreach (Party party in m_Parties)
                {
                    if (party.Number != "ring") continue;
                    Party caller = party;
                    ThreadPool.QueueUserWorkItem(delegate { Ring(caller); });
                }
            }
            remove
            {
                lock (this) m_NewCall -= value;
            }
        }

        private void Ring(Party caller)
        {
            Thread.Sleep(500);
            NewCall handler;
            lock (this)
            {
                if (m_Disposed) return;
                handler = m_NewCall;
            }
            ChannelResource channel = new ChannelResource(this, NextLine());
            channel.Ringing = new Call(channel, caller);
            Console.WriteLine("[telephony] a call comes in on {0}", channel.DeviceName);
            if (handler != null) handler(this, new NewCallEventArgs(channel));
        }

        private int NextLine()
        {
            return Interlocked.Increment(ref m_NextLine);
        }

        internal Party Find(string number)
        {
            return m_Parties.Find(p => p.Number == number);
        }

        public ChannelResource GetChannel()
        {
            if (m_Disposed) throw new ElementsException("The telephony server has been disposed.");
            return new ChannelResource(this, NextLine());
        }

        /// <summary>
        /// Here Dispose only sets a flag, so that GetChannel throws and pending rings are dropped;
        /// the real server also closes its connection.
        /// </summary>
        public void Dispose()
        {
            lock (this) m_Disposed = true;
        }
    }

    public class ChannelResource
    {
        private readonly TelephonyServer m_Server;
        private readonly string m_DeviceName;
        private readonly VoiceResource m_VoiceResource;
        private FaxResource m_FaxResource;
        private Call m_Call;
        private bool m_Disposed;
        internal Call Ringing;

        public string OriginatingPhoneNumber;
        public CallProgress CallProgress;
        public event Disconnected Disconnected;

        internal ChannelResource(TelephonyServer server, int line)
        {
            m_Server = server;
            m_DeviceName = "Line" + line;
            m_VoiceResource = new VoiceResource(this, "Voice" + line);
        }

        public string DeviceName { get { return m_DeviceName; } }

        public VoiceResource VoiceResource { get { return m_VoiceResource; } }

        public FaxResource FaxResource { get { return m_FaxResource; } }

        internal Call Call { get { return m_Call; } }

        internal void Check()
        {
            CheckDisposed();
            Call call = m_Call;
            if (call != null && call.IsHungUp) throw new HangupException("The far end hung up on " + m_DeviceName + ".");
        }

        private void CheckDisposed()
        {
            if (m_Disposed) throw new ElementsException(m_DeviceName + " has been disposed.");
        }

        internal void RaiseDisconnected()
        {
            Disconnected handler = Disconnected;
            if (handler != null) handler(this, new DisconnectedEventArgs());
        }

        public void Answer()
        {
            Check();
            if (Ringing == null) throw new ElementsException("There is no call to answer on " + m_DeviceName + ".");
            m_Call = Ringing;
            Ringing = null;
            m_Call.Connect();
        }

        public DialResult Dial(string number)
        {
            Check();
            Party party = m_Server.Find(number);
            DialResult result = DialResult.NoAnswer;
            if (party != null && party.Number != "ring")
            {
                switch (party.Answer)
                {
                    case "human": result = DialResult.HumanDetected; break;
                    case "machine": result = DialResult.MachineDetected; break;
                    case "fax": result = DialResult.Connected; break;
                    case "busy": result = DialResult.Busy; break;
                }
            }
            Console.WriteLine("[telephony] {0} dials {1}: {2}", m_DeviceName, number, result);
            if (result == DialResult.HumanDetected || result == DialResult.MachineDetected || result == DialResult.Connected)
            {
                m_Call = new Call(this, party);
                m_Call.Connect();
            }
            return result;
        }

        public void RouteFull(ChannelResource channelResource)
        {
            CheckDisposed();
            channelResource.CheckDisposed();
            Console.WriteLine("[telephony] {0} and {1} joined", m_DeviceName, channelResource.DeviceName);
        }

        /// <summary>
        /// This overload only checks that the channel is not disposed and routes nothing, unlike
        /// the real library, which connects the voice resource to the channel's audio.
        /// </summary>
        public void RouteFull(VoiceResource voiceResource)
        {
            CheckDisposed();
        }

        public FaxResource GetFaxResource()
        {
            Check();
            m_FaxResource = new FaxResource(this, "Fax" + m_DeviceName.Substring(4));
            return m_FaxResource;
        }

        public void Disconnect()
        {
            Call call = m_Call;
            m_Call = null;
            Ringing = null;
            if (call != null) call.End();
        }

        public void Dispose()
        {
            Disconnect();
            m_Disposed = true;
        }
    }

    public class VoiceResource
    {
        /// <summary>
        /// The longest a Record runs without a termination key or a hang-up.
        /// </summary>
        private const int RecordSeconds = 3;

        private readonly ChannelResource m_Channel;
        private readonly string m_DeviceName;

        public Codec Codec;
        public string VapFile;
        public string TerminationDigits = "";
        public bool ClearDigitBuffer = true;
        public int MaximumDigits = 1;
        public string DigitBuffer = "";

        internal VoiceResource(ChannelResource channel, string deviceName)
        {
            m_Channel = channel;
            m_DeviceName = deviceName;
        }

        public string DeviceName { get { return m_DeviceName; } }

        private bool Terminates(char key)
        {
            if (string.IsNullOrEmpty(TerminationDigits)) return false;
            return TerminationDigits.ToUpperInvariant() == "ANY" || TerminationDigits.IndexOf(key) >= 0;
        }

        /// <summary>
        /// The party's next key, when TerminationDigits names it, ends the operation and goes into DigitBuffer.
        /// </summary>
        private bool TakeTerminationKey()
        {
            Call call = m_Channel.Call;
            if (call == null) return false;
            char? key = call.PeekKey();
            if (key == null || !Terminates(key.Value)) return false;
            call.TakeKey();
            DigitBuffer += key.Value;
            return true;
        }

        /// <summary>
        /// Waits this long; true when the party hung up meanwhile.
        /// </summary>
        private bool Wait(double seconds)
        {
            Call call = m_Channel.Call;
            int ms = (int)(seconds * 1000);
            if (call == null)
            {
                Thread.Sleep(ms);
                return false;
            }
            return call.HungUp.WaitOne(ms);
        }

        /// <summary>
        /// ClearDigitBuffer empties DigitBuffer first.
        /// </summary>
        public void Play(string filename)
        {
            m_Channel.Check();
            if (!File.Exists(filename)) throw new ElementsException("Play failed: file not found: " + filename);
            byte[] data = File.ReadAllBytes(filename);
            if (ClearDigitBuffer) DigitBuffer = "";
            if (TakeTerminationKey()) return;
            if (Wait(Wav.Seconds(data))) m_Channel.Check();
        }

        public void PlayNumber(string number)
        {
            m_Channel.Check();
            Console.WriteLine("[telephony] {0} says the number {1}", m_DeviceName, number);
            if (Wait(0.3 * number.Length)) m_Channel.Check();
        }

        public void PlayTTS(string text)
        {
            m_Channel.Check();
            Console.WriteLine("[telephony] {0} says: {1}", m_DeviceName, text);
            if (Wait(0.5)) m_Channel.Check();
        }

        /// <summary>
        /// Takes the party's keys up to MaximumDigits or a termination key, which is not kept.
        /// ClearDigitBuffer empties DigitBuffer first.
        /// </summary>
        public void GetDigits()
        {
            m_Channel.Check();
            if (ClearDigitBuffer) DigitBuffer = "";
            Call call = m_Channel.Call;
            while (call != null && DigitBuffer.Length < MaximumDigits)
            {
                char? key = call.TakeKey();
                if (key == null || Terminates(key.Value)) break;
                DigitBuffer += key.Value;
            }
        }

        /// <summary>
        /// Writes a WAV file (8 kHz, 16-bit mono) of what the far end says, until a termination
        /// key, the hang-up or RecordSeconds.
        /// </summary>
        public void Record(string filename)
        {
            m_Channel.Check();
            DateTime start = DateTime.Now;
            if (!TakeTerminationKey()) Wait(RecordSeconds);
            // The file holds only silence, as long as the wait lasted, not the far end's audio as
            // the real library records it.
            Wav.WriteSilence(filename, (DateTime.Now - start).TotalSeconds);
        }
    }

    public class FaxResource
    {
        private readonly ChannelResource m_Channel;
        private readonly string m_DeviceName;

        public string CalledSubscriberId;
        public string CoverPage;
        public string TransmittingSubscriberId;
        public bool EnableFaxStatusEvents;
        public int PageCount;
        public FaxResult FaxResult;
        public int PhaseEStatus;
        public event FaxStatus FaxStatus;

        internal FaxResource(ChannelResource channel, string deviceName)
        {
            m_Channel = channel;
            m_DeviceName = deviceName;
        }

        public string DeviceName { get { return m_DeviceName; } }

        /// <summary>
        /// Sends the TIFF's pages to a fax party, a second a page; any other party gets nothing.
        /// </summary>
        public void Send(string filename)
        {
            m_Channel.Check();
            if (!File.Exists(filename)) throw new ElementsException("Fax failed: file not found: " + filename);
            int pages = Tiff.PageCount(File.ReadAllBytes(filename));
            PageCount = 0;
            Call call = m_Channel.Call;
            if (call == null || call.Party.Answer != "fax")
            {
                FaxResult = FaxResult.NoFaxDevice;
                PhaseEStatus = 1;
                return;
            }
            DateTime start = DateTime.Now;
            for (int page = 1; page <= pages; page++)
            {
                if (call.HungUp.WaitOne(1000)) m_Channel.Check();
                PageCount = page;
                FaxStatus handler = FaxStatus;
                if (EnableFaxStatusEvents && handler != null)
                {
                    FaxStatusEventArgs e = new FaxStatusEventArgs();
                    e.Duration = DateTime.Now - start;
                    e.PagesTransferred = page;
                    e.RemoteCSID = call.Party.Number;
                    e.FaxEcmMode = true;
                    handler(this, e);
                }
            }
            CalledSubscriberId = call.Party.Number;
            FaxResult = FaxResult.Success;
            PhaseEStatus = 0;
        }

        public void Dispose()
        {
        }
    }

    internal static class Wav
    {
        /// <summary>
        /// The length of a RIFF WAV file's data; anything else counts as 8 kHz 8-bit audio.
        /// </summary>
        public static double Seconds(byte[] data)
        {
            int byteRate = 8000;
            if (data.Length >= 12 && Encoding.ASCII.GetString(data, 0, 4) == "RIFF")
            {
                int pos = 12;
                while (pos + 8 <= data.Length)
                {
                    string id = Encoding.ASCII.GetString(data, pos, 4);
                    int size = BitConverter.ToInt32(data, pos + 4);
                    if (id == "fmt " && pos + 20 <= data.Length) byteRate = BitConverter.ToInt32(data, pos + 16);
                    if (id == "data") return Math.Min(size, data.Length - pos - 8) / (double)Math.Max(byteRate, 1);
                    pos += 8 + size + (size & 1);
                }
            }
            return data.Length / (double)byteRate;
        }

        public static void WriteSilence(string filename, double seconds)
        {
            int dataSize = (int)(seconds * 8000) * 2;
            using (BinaryWriter w = new BinaryWriter(File.Create(filename)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                w.Write(36 + dataSize);
                w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(8000);
                w.Write(16000);
                w.Write((short)2);
                w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(dataSize);
                w.Write(new byte[dataSize]);
            }
        }
    }

    internal static class Tiff
    {
        /// <summary>
        /// Counts the image file directories of a TIFF file.
        /// </summary>
        public static int PageCount(byte[] data)
        {
            bool little = data.Length >= 8 && data[0] == 'I' && data[1] == 'I';
            bool big = data.Length >= 8 && data[0] == 'M' && data[1] == 'M';
            if ((!little && !big) || UInt16(data, 2, little) != 42) throw new ElementsException("Fax failed: not a TIFF file.");
            int pages = 0;
            long offset = UInt32(data, 4, little);
            while (offset != 0 && offset + 2 <= data.Length && pages < 10000)
            {
                pages++;
                int entries = UInt16(data, (int)offset, little);
                long next = offset + 2 + entries * 12;
                if (next + 4 > data.Length) break;
                offset = UInt32(data, (int)next, little);
            }
            return pages;
        }

        private static int UInt16(byte[] d, int i, bool little)
        {
            return little ? d[i] | (d[i + 1] << 8) : (d[i] << 8) | d[i + 1];
        }

        private static long UInt32(byte[] d, int i, bool little)
        {
            return little
                ? (uint)(d[i] | (d[i + 1] << 8) | (d[i + 2] << 16) | (d[i + 3] << 24))
                : (uint)((d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3]);
        }
    }
}
