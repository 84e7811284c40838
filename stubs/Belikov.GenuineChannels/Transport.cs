// Stand-in for the GenuineChannels transport that IpcElements was written against (no registry
// serves it). Only what IpcElements calls: a transport context that listens on a tcp:// URL or
// reaches a host by its URL, and a DirectExchangeManager that sends a stream to a service registered
// under a name on the other side and returns that service's reply stream. One TCP connection carries
// requests both ways, so a server can call a service its client registered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Belikov.GenuineChannels.DirectExchange;
using Belikov.GenuineChannels.TransportContext;

namespace Belikov.GenuineChannels
{
    /// <summary>
    /// The far end of one connection.
    /// </summary>
    public class HostInformation
    {
        private readonly ITransportContext m_TransportContext;
        private readonly string m_Url;
        internal readonly TcpLink Link;

        internal HostInformation(ITransportContext transportContext, string url, TcpLink link)
        {
            m_TransportContext = transportContext;
            m_Url = url;
            Link = link;
        }

        public ITransportContext ITransportContext { get { return m_TransportContext; } }

        public string Url { get { return m_Url; } }
    }

    /// <summary>
    /// One TCP connection. Frames: kind (0 request, 1 reply, 2 failure), id, text (the service name
    /// of a request, the message of a failure), then the length and bytes of the body.
    /// </summary>
    internal class TcpLink
    {
        private readonly TcpClient m_Client;
        private readonly NetworkStream m_Stream;
        private readonly TcpTransportContext m_Context;
        private readonly HostInformation m_Host;
        private readonly object m_WriteLock = new object();
        private readonly Dictionary<int, Pending> m_Pending = new Dictionary<int, Pending>();
        private int m_NextId = 0;
        private volatile bool m_Closed = false;

        private class Pending
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public byte[] Body;
            public string Failure;
        }

        internal TcpLink(TcpTransportContext context, TcpClient client, string url)
        {
            m_Context = context;
            m_Client = client;
            m_Client.NoDelay = true;
            m_Stream = client.GetStream();
            m_Host = new HostInformation(context, url, this);
            Thread reader = new Thread(ReadLoop);
            reader.IsBackground = true;
            reader.Name = "GC.Read." + url;
            reader.Start();
        }

        internal HostInformation Host { get { return m_Host; } }

        internal bool Closed { get { return m_Closed; } }

        private void WriteFrame(byte kind, int id, string text, byte[] body)
        {
            MemoryStream ms = new MemoryStream(body.Length + 64);
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(kind);
            bw.Write(id);
            bw.Write(text ?? "");
            bw.Write(body.Length);
            bw.Write(body);
            bw.Flush();
            lock (m_WriteLock)
            {
                if (m_Closed) throw new IOException("The connection to " + m_Host.Url + " is closed.");
                m_Stream.Write(ms.GetBuffer(), 0, (int)ms.Length);
            }
        }

        internal Stream Send(string serviceName, byte[] body, int timeoutMs)
        {
            Pending pending = new Pending();
            int id = Interlocked.Increment(ref m_NextId);
            lock (m_Pending) m_Pending.Add(id, pending);
            try
            {
                try
                {
                    WriteFrame(0, id, serviceName, body);
                }
                catch (Exception e)
                {
                    Close();
                    throw new IOException("Sending to " + m_Host.Url + " failed.", e);
                }
                if (!pending.Done.WaitOne(timeoutMs))
                    throw new TimeoutException("No reply from " + m_Host.Url + " within " + timeoutMs + " ms.");
                if (pending.Failure != null)
                    throw new IOException(pending.Failure);
                return new MemoryStream(pending.Body, false);
            }
            finally
            {
                lock (m_Pending) m_Pending.Remove(id);
            }
        }

        private void ReadLoop()
        {
            try
            {
                BinaryReader br = new BinaryReader(m_Stream);
                while (true)
                {
                    byte kind = br.ReadByte();
                    int id = br.ReadInt32();
                    string text = br.ReadString();
                    byte[] body = br.ReadBytes(br.ReadInt32());
                    if (kind == 0)
                    {
                        ThreadPool.QueueUserWorkItem(delegate { Serve(id, text, body); });
                        continue;
                    }
                    Pending pending;
                    lock (m_Pending) m_Pending.TryGetValue(id, out pending);
                    if (pending == null) continue;
                    pending.Body = body;
                    pending.Failure = kind == 2 ? text : null;
                    pending.Done.Set();
                }
            }
            catch (Exception)
            {
                // End of stream or a broken connection.
            }
            Close();
        }

        private void Serve(int id, string serviceName, byte[] body)
        {
            try
            {
                Stream reply = m_Context.DirectExchangeManager.Dispatch(serviceName, new MemoryStream(body, false), m_Host);
                MemoryStream ms = new MemoryStream();
                if (reply != null)
                {
                    reply.CopyTo(ms);
                    reply.Close();
                }
                WriteFrame(1, id, null, ms.ToArray());
            }
            catch (Exception e)
            {
                try { WriteFrame(2, id, e.Message, new byte[0]); }
                catch (Exception) { }
            }
        }

        internal void Close()
        {
            lock (m_WriteLock)
            {
                if (m_Closed) return;
                m_Closed = true;
            }
            try { m_Client.Close(); } catch (Exception) { }
            lock (m_Pending)
            {
                foreach (Pending pending in m_Pending.Values)
                {
                    pending.Failure = "The connection to " + m_Host.Url + " was closed.";
                    pending.Done.Set();
                }
            }
        }
    }
}

namespace Belikov.GenuineChannels.TransportContext
{
    public interface ITransportContext
    {
        DirectExchangeManager DirectExchangeManager { get; }
    }

    /// <summary>
    /// A transport on TCP: listens on tcp://host:port/ and reaches hosts by such URLs.
    /// </summary>
    public class TcpTransportContext : ITransportContext, IDisposable
    {
        private readonly DirectExchangeManager m_DirectExchangeManager = new DirectExchangeManager();
        private readonly Dictionary<string, TcpLink> m_Links = new Dictionary<string, TcpLink>();
        private readonly List<TcpLink> m_Accepted = new List<TcpLink>();
        private TcpListener m_Listener;

        public DirectExchangeManager DirectExchangeManager { get { return m_DirectExchangeManager; } }

        private static IPEndPoint EndPointOf(string url)
        {
            Uri uri = new Uri(url);
            IPAddress[] addresses = Dns.GetHostAddresses(uri.Host);
            IPAddress address = Array.Find(addresses, a => a.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];
            return new IPEndPoint(address, uri.Port);
        }

        public void StartListening(string url)
        {
            m_Listener = new TcpListener(EndPointOf(url));
            m_Listener.Start();
            Thread acceptor = new Thread(AcceptLoop);
            acceptor.IsBackground = true;
            acceptor.Name = "GC.Accept." + url;
            acceptor.Start();
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = m_Listener.AcceptTcpClient();
                    TcpLink link = new TcpLink(this, client, "tcp://" + client.Client.RemoteEndPoint + "/");
                    lock (m_Accepted) m_Accepted.Add(link);
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        /// <summary>
        /// The host at this URL, connected on first use and again once its connection has closed.
        /// </summary>
        public HostInformation KnownHosts(string url)
        {
            lock (m_Links)
            {
                TcpLink link;
                if (!m_Links.TryGetValue(url, out link) || link.Closed)
                {
                    IPEndPoint endPoint = EndPointOf(url);
                    TcpClient client = new TcpClient(endPoint.AddressFamily);
                    client.Connect(endPoint);
                    link = new TcpLink(this, client, url);
                    m_Links[url] = link;
                }
                return link.Host;
            }
        }

        public void Dispose()
        {
            if (m_Listener != null) m_Listener.Stop();
            lock (m_Links) foreach (TcpLink link in m_Links.Values) link.Close();
            lock (m_Accepted) foreach (TcpLink link in m_Accepted) link.Close();
        }
    }
}

namespace Belikov.GenuineChannels.DirectExchange
{
    public interface IServerServiceEntry
    {
        Stream HandleMessage(Stream stream, HostInformation sender);
    }

    /// <summary>
    /// Services registered by name, and synchronous calls to the services of other hosts.
    /// </summary>
    public class DirectExchangeManager
    {
        private readonly Dictionary<string, IServerServiceEntry> m_Services = new Dictionary<string, IServerServiceEntry>();

        /// <summary>
        /// How long SendSync waits for the reply.
        /// </summary>
        private const int InvocationTimeoutMs = 120000;

        public void RegisterServerService(string serviceName, IServerServiceEntry entry)
        {
            lock (m_Services) m_Services[serviceName] = entry;
        }

        public Stream SendSync(HostInformation destination, string serviceName, Stream content)
        {
            MemoryStream body = new MemoryStream();
            content.CopyTo(body);
            return destination.Link.Send(serviceName, body.ToArray(), InvocationTimeoutMs);
        }

        internal Stream Dispatch(string serviceName, Stream content, HostInformation sender)
        {
            IServerServiceEntry entry;
            lock (m_Services) m_Services.TryGetValue(serviceName, out entry);
            if (entry == null) throw new InvalidOperationException("No service is registered under the name " + serviceName + ".");
            return entry.HandleMessage(content, sender);
        }
    }
}
