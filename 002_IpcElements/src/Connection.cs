using System;
using System.Diagnostics;
using System.Threading;
using Belikov.GenuineChannels;
using Belikov.GenuineChannels.TransportContext;
using IpcElements.Definitions;

namespace IpcElements
{
  public delegate void SessionEvent (Session session);


  /// <summary>
  /// The client side of a connection: connects to the server URL and service name that its
  /// IpcClient definition names, receives under its ConnectionGuid, and holds the one Session to
  /// that server.
  /// </summary>
  public class Connection : Logable
  {
    public Guid ConnectionGuid = Guid.NewGuid();

    /// <summary>
    /// Raised when a send on one of this connection's sessions fails.
    /// </summary>
    public event SessionEvent Disconnected;

    protected TcpTransportContext m_TransportContext = new TcpTransportContext();
    private Session m_Session = null;

    public Session Session { get { return m_Session; } }

    protected Connection ()
    {
    }

    public Connection (IpcClient ipcClient)
    {
      RegisterDispatch(false);
      m_TransportContext.DirectExchangeManager.RegisterServerService(ConnectionGuid.ToString(), new MessageReceiver(this));

      HostInformation server = m_TransportContext.KnownHosts(ipcClient.ServiceUrl);
      m_Session = new Session(server, ipcClient.ServerServiceName, this);

      MConnectInvoke connect = new MConnectInvoke();
      connect.ProcessId = Process.GetCurrentProcess().Id;
      connect.ClientVersion = typeof(Connection).Assembly.GetName().Version;
      m_Session.SendMessageInternal(connect);
      Log.Write("Connection::Connection() - Connected to {0} {1} as {2}", ipcClient.ServiceUrl, ipcClient.ServerServiceName, ConnectionGuid);
    }

    internal void InvokeDisconnectedEvent (Session session)
    {
      SessionEvent disconnected = Disconnected;
      if (disconnected != null) disconnected(session);
    }

    public void Dispose ()
    {
      if (m_Session != null) m_Session.Dispose();
      m_TransportContext.Dispose();
    }

    protected static void RegisterDispatch (bool isServerSide)
    {
      MessageDispatch.AssignDelegate(isServerSide, typeof(MAsyncInvoke), OnAsyncInvoke);
      MessageDispatch.AssignDelegate(isServerSide, typeof(MAsyncReply), OnAsyncReply);
      MessageDispatch.AssignDelegate(isServerSide, typeof(MPing), OnOkMessage);
      MessageDispatch.AssignDelegate(isServerSide, typeof(MOkReply), OnOkMessage);
    }

    /// <summary>
    /// The session is looked up when the message is handled: by then a session the same
    /// client's MConnectInvoke asked for exists.
    /// </summary>
    private static Session SessionOf (Message message)
    {
      if (message.Session == null) message.Session = Session.FindSession(message);
      if (message.Session == null) throw new IpcElementsException("No session for " + message.ConnectionGuid.ToString());
      return message.Session;
    }

    private static Message OnAsyncInvoke (Message message)
    {
      return SessionOf(message).OnAsyncInvoke(message);
    }

    private static Message OnAsyncReply (Message message)
    {
      return SessionOf(message).OnAsyncReply(message);
    }

    private static Message OnOkMessage (Message message)
    {
      return MOkReply.Value;
    }
  }


  /// <summary>
  /// The server side: listens on the IpcServerEx's URL, receives under its service name and makes
  /// a Session for each client's MConnectInvoke.
  /// </summary>
  public class ServerConnection : Connection
  {
    /// <summary>
    /// Raised with each new client's Session, on a thread pool thread.
    /// </summary>
    public event SessionEvent Connected;

    public ServerConnection (IpcServerEx ipcServer)
    {
      RegisterDispatch(true);
      MessageDispatch.AssignDelegate(true, typeof(MConnectInvoke), OnConnectInvoke);
      m_TransportContext.DirectExchangeManager.RegisterServerService(ipcServer.ServiceName, new MessageReceiver(this));
      m_TransportContext.StartListening(ipcServer.ServiceUrl);
      Log.Write("ServerConnection::ServerConnection() - Listening on {0} as {1}", ipcServer.ServiceUrl, ipcServer.ServiceName);
    }

    private static Message OnConnectInvoke (Message message)
    {
      MConnectInvoke connect = (MConnectInvoke)message;
      Session session = new Session(connect);
      Log.Write("ServerConnection::OnConnectInvoke() - Process {0}, version {1}", connect.ProcessId, connect.ClientVersion);

      ServerConnection server = (ServerConnection)message.Connection;
      SessionEvent connected = server.Connected;
      // Raised on the thread pool: this receiving thread must return before the handler's own
      // sends to the client can have their replies handled.
      if (connected != null)
      {
        ThreadPool.QueueUserWorkItem(delegate
        {
          try { connected(session); }
          catch (Exception e) { Log.WriteException(e, "ServerConnection::OnConnectInvoke() - Connected handler"); }
        });
      }
      return MOkReply.Value;
    }
  }
}
