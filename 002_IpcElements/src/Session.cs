/*
 * Represents one logical connection to a peer and keeps a static registry of them keyed by
 * connection GUID, which FindSession uses to route incoming messages. Outbound traffic either goes
 * directly through SendMessageInternal, which sends synchronously over the transport and parses
 * the reply, or through SendMessage. SendMessage wraps the message in an MAsyncInvoke, queues it
 * on the session's MessageQueue thread and blocks on an AsyncWait until OnAsyncReply or a failure
 * path posts the answer. Incoming invokes are handed to an AsyncCommandProcessor or to the thread
 * pool, depending on the QueueAsyncCalls setting. Dispose unregisters the session, stops its
 * threads and cancels any pending waits.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.Remoting;
using Belikov.GenuineChannels;
using Belikov.GenuineChannels.DirectExchange;
using Belikov.GenuineChannels.TransportContext;
namespace IpcElements
{
	public class Session: Logable
	{
		/// <summary>
		/// Interlocked.Increment in the constructors makes the first session id 1, and every later
		/// id unique.
		/// </summary>
		private static int _NextSessionId = 0;
		/// <summary>
		/// Static, so all sessions in the process send one at a time through SendSync.
		/// </summary>
		private static object _TransportLock = new object();
		/// <summary>
		/// A server-side session is keyed by the remote GUID from MConnectInvoke, and a client-side
		/// session by its own connection's GUID. Dispose removes it using the same choice.
		/// </summary>
		private static Dictionary<Guid, Session> _Sessions = new Dictionary<Guid,Session>();
		private int m_SessionId = 0;
		internal ManualResetEvent m_SessionTerminatedMRE = new ManualResetEvent(false);
		private bool m_SessionTerminated = false;
		private MessageQueue m_MessageQueue = null;
		private HostInformation m_HostInformation = null;
		private string m_RemoteServiceName = null;
		private Guid m_RemoteConnectionGuid = Guid.Empty;
		private AsyncWaitGroup m_AsyncWaitGroup = new AsyncWaitGroup();
		private AsyncCommandProcessor m_AsyncCommandProcessor = null;
		private bool m_IsServerSide = false;
		private Connection m_Connection = null;
		private object m_UserData = null;
		private bool m_Disposed = false;

		public PerfClock perfClock = new PerfClock ("SMI", 100);

		/// <summary>
		/// Find the localObject session from the message.
		/// </summary>
		internal static Session FindSession (Message message)
		{
			// An empty GUID is never registered, so it short-cuts to null.
			if (message.ConnectionGuid == Guid.Empty) return null;

			Session retSession = null;
			lock (_Sessions)
			{
				if (_Sessions.TryGetValue(message.ConnectionGuid,out retSession))
				{
					return retSession;
				}
			}

			return null;
		}

		/// <summary>
		/// Sends a message to a peer for which no Session exists, reading the reply with the same
		/// 5646-and-flag layout. An exception reply is only logged, not thrown. A
		/// non-HostInformation sender throws IpcElementsException.
		/// </summary>
		internal static void NullSessionSend (object sender, Guid clientConnectionGuid, Message message)
		{
			HostInformation hostInformation = sender as HostInformation;
			if (hostInformation == null)
			{
				throw new IpcElementsException("Sender object was not a HostInformation.");
			}

			MemoryStream memStream = new MemoryStream(2048);
			Stream returnStream = null;
			try
			{
				message.ConnectionGuid = clientConnectionGuid;
				BinaryWriter bw = new BinaryWriter(memStream);
				message.SerializeMessage(bw);
				memStream.Position = 0;
				// The client's connection GUID string is used as the target service name.
				returnStream = hostInformation.ITransportContext.DirectExchangeManager.SendSync(hostInformation, clientConnectionGuid.ToString(), memStream);
			}
			finally
			{
				memStream.Close();
			}

			if (returnStream != null)
			{
				try
				{
					BinaryReader br = new BinaryReader(returnStream);
					int magicNum = br.ReadInt32();
					if (magicNum != 5646) throw new ApplicationException("Bad first magic number in reply.");
					int flags = br.ReadInt32();
					if (flags == -1)
					{
						// Exception
						Exception ex = (Exception)Message.BinaryFormatter.Deserialize(br.BaseStream);
						Log.WriteException(ex,"Session:NullSessionSend()");
					}
					else
					{
						Log.Write("Session:NullSessionSend() - Successful");
					}
				}
				finally
				{
					returnStream.Close();
				}
			}
			else
			{
				Log.Write("AsyncCommandWorker:MainCode() - A null stream was returned from the client.");
			}
		}

		#region Constructors
		/// <summary>
		/// Server-side constructor, built from the peer's connect request. A GUID that is already
		/// registered throws ApplicationException.
		/// </summary>
		internal Session (MConnectInvoke message)
		{
			m_SessionId = Interlocked.Increment(ref _NextSessionId);
			m_HostInformation = (HostInformation)message.Sender;
			m_RemoteServiceName = message.ConnectionGuid.ToString();
			m_RemoteConnectionGuid = message.ConnectionGuid;

			// Creating the MessageQueue starts its sender thread immediately.
			m_MessageQueue = new MessageQueue(this);

			if (global::IpcElements.Properties.Settings.Default.QueueAsyncCalls)
			{
				m_AsyncCommandProcessor = new AsyncCommandProcessor(this);
			}
			
			// Set to server side.
			m_IsServerSide = true;

			// Set the Connection
			m_Connection = message.Connection;

			Log.Write("Session::Session() - RemoteId: {0}", message.ConnectionGuid);

			Session retSession = null;
			lock (_Sessions)
			{
				if (!_Sessions.TryGetValue(message.ConnectionGuid,out retSession))
				{
					_Sessions.Add(message.ConnectionGuid,this);
				}
				else
				{
					string err = string.Format("Session::Session() - Session Dictionary already contains guid: {0}", message.ConnectionGuid);
					Log.Write(err);
					throw new ApplicationException(err);
				}
			}

		}

		/// <summary>
		/// Client-side constructor, registered under the local connection's GUID. As with the
		/// server side, a duplicate GUID throws.
		/// </summary>
		internal Session (HostInformation hostInformation, string serviceName, Connection connection)
		{
			m_SessionId = Interlocked.Increment(ref _NextSessionId);
			m_Connection = connection;
			m_HostInformation = hostInformation;
			m_RemoteServiceName = serviceName;
			m_MessageQueue = new MessageQueue(this);

			if (global::IpcElements.Properties.Settings.Default.QueueAsyncCalls)
			{
				m_AsyncCommandProcessor = new AsyncCommandProcessor(this);
			}
		
			Log.Write("Session::Session() - LocalId: {0}", connection.ConnectionGuid);

			Session retSession = null;
			lock (_Sessions)
			{
				if (!_Sessions.TryGetValue(connection.ConnectionGuid,out retSession))
				{
					_Sessions.Add(connection.ConnectionGuid,this);
				}
				else
				{

					string err = string.Format("Session::Session() - Session Dictionary already contains guid: {0}", connection.ConnectionGuid);
					Log.Write(err);
					throw new ApplicationException(err);
				}
			}

		}
		#endregion

		#region Public Props
		public int SessionId
		{
			get
			{
				return m_SessionId;
			}
		}

		public bool SessionTerminated
		{
			get
			{
				return m_SessionTerminated;
			}
		}

		public Object UserData
		{
			get
			{
				return m_UserData;
			}
			set
			{
				m_UserData = value;
			}
		}
		#endregion

		#region Dispose()
		/// <summary>
		/// Only the first call does anything: m_Disposed is checked and set under lock(this), so
		/// repeated calls return early.
		/// </summary>
		public void Dispose ()
		{

			lock (this)
			{
				if (m_Disposed) return;
				m_Disposed = true;
				m_SessionTerminated = true;
			}

			lock (_Sessions)
			{
				// The key choice must match the constructor that registered this session,
				// otherwise the entry would stay in the registry.
				_Sessions.Remove(m_IsServerSide ? m_RemoteConnectionGuid : m_Connection.ConnectionGuid);
			}

			if (m_AsyncCommandProcessor != null)
			{
				Log.Write("Stopping Async");
				m_AsyncCommandProcessor.KillThreadsEvent.Set();
			}

			Log.Write("Stopping MessageQueue");
			// This stops only this session's MessageQueue thread; the shared shutdown event is
			// left alone.
			m_MessageQueue.KillThreadsEvent.Set();
			
			m_AsyncCommandProcessor = null;
			m_MessageQueue = null;
			m_RemoteServiceName = null;
			m_HostInformation = null;

			Log.Write("Cancelling all Async Waits");
			// Pending SendMessage callers are woken through CancelAll. Any exception it throws is
			// ignored, so Dispose still completes.
			try
			{
				m_AsyncWaitGroup.CancelAll();
			}
			catch 
			{
			}

		}
		#endregion

		#region Messages
		/// <summary>
		/// Adds the message to the queue under the same lock the worker uses; the MessageQueue
		/// thread then sends it through SendMessageInternal.
		/// </summary>
		internal void SendQueuedMessage (Message message)
		{
			if (m_SessionTerminated) throw new ApplicationException("Session has been terminated.");

			lock (m_MessageQueue._MessageQueue)
			{
				m_MessageQueue._MessageQueue.Enqueue(message);
			}
			m_MessageQueue._MessageQueueEvent.Set();	
		}
		/// <summary>
		/// Sends synchronously and returns the peer's reply message. A transport failure terminates
		/// the session, and a reply flagged -1 is rethrown as ApplicationException wrapping the
		/// remote exception.
		/// </summary>
		internal Message SendMessageInternal (Message message)
		{
			if (m_SessionTerminated) throw new ApplicationException("Session has been terminated.");

			MemoryStream memStream = new MemoryStream(2048);
			Stream returnStream = null;
			try
			{
				// Set the connection Guid,
				if (m_IsServerSide)
				{
					// Stamping the GUID lets the receiving side's FindSession locate the matching
					// session.
					message.ConnectionGuid = m_RemoteConnectionGuid;
				}
				else
				{
					message.ConnectionGuid = m_Connection.ConnectionGuid;
				}

				BinaryWriter bw = new BinaryWriter(memStream);
				message.SerializeMessage(bw);
				// Trims to the serialized length and rewinds before handing the buffer to
				// SendSync.
				memStream.SetLength(memStream.Position);
				memStream.Position = 0;
				lock (_TransportLock)
				{
					perfClock.Start();
					returnStream = m_HostInformation.ITransportContext.DirectExchangeManager.SendSync(m_HostInformation, m_RemoteServiceName, memStream);
					perfClock.Stop();
				}
			}
			catch (Exception e)
			{
				// Only the first failure sets the terminated event and raises the disconnected
				// event. Later calls are already rejected at the top of the method.
				if (!m_SessionTerminated)
				{
					m_SessionTerminated = true;
					m_SessionTerminatedMRE.Set();

					Log.Write("Invoking Disconnected Event!!! {0} - {1}", m_RemoteServiceName, m_SessionId);
					m_Connection.InvokeDisconnectedEvent(this);
				}

				throw new ApplicationException("Session::SendMessageInternal Failed.", e);
			}
			finally
			{
				memStream.Close();
			}

			if (returnStream != null)
			{
				try
				{
					BinaryReader br = new BinaryReader(returnStream);
					int magicNum = br.ReadInt32();
					// A reply that does not start with 5646 is rejected before any flag or payload
					// is read.
					if (magicNum != 5646) throw new ApplicationException("Bad first magic number in reply.");
					int flags = br.ReadInt32();
					if (flags == -1)
					{
						// Exception
						Exception ex = (Exception)Message.BinaryFormatter.Deserialize(br.BaseStream);
						Log.WriteException(ex,"Session:SendMessageInternal()");
						throw new ApplicationException(ex.Message, ex);
					}
					else
					{
						MessageDispatch dispatch = null;
						// Flag 0: the rest of the stream is a serialized Message.
						return (Message.FromBinaryReader(br, out dispatch, m_IsServerSide));
					}
				}
				finally
				{
					returnStream.Close();
				}

			}
			else
			{
				throw new IpcElementsException("A null stream was returned.");
			}
		}

		/// <summary>
		/// Handler for an incoming MAsyncInvoke. It returns an OK at once, and the embedded work
		/// runs later on the command processor or a pool thread.
		/// </summary>
		internal MOkReply OnAsyncInvoke (Message msg)
		{
			MAsyncInvoke message = (MAsyncInvoke)msg;
			// Copies the envelope's GUID onto the embedded message so whoever processes it can
			// find this session.
			message.EmbeddedMessage.ConnectionGuid = message.ConnectionGuid;
			if (global::IpcElements.Properties.Settings.Default.QueueAsyncCalls)
			{
				lock (m_AsyncCommandProcessor.CommandQueue)
				{
					m_AsyncCommandProcessor.CommandQueue.Enqueue(message);
				}
				m_AsyncCommandProcessor.CommandEvent.Set();
				return MOkReply.Value;
			}
			else
			{
				// Without queuing, each invoke gets its own pool work item that runs an
				// AsyncCommandWorker; exceptions from it are only logged.
				ThreadPool.QueueUserWorkItem(new WaitCallback(AsyncHandler), message);
				return MOkReply.Value;
			}
		}

		internal void AsyncHandler (object stateInfo)
		{
			MAsyncInvoke msg = (MAsyncInvoke)stateInfo; 
			try
			{
				AsyncCommandWorker worker = new AsyncCommandWorker(msg.UniqueId, msg, msg.Session);
				worker.MainCode();
			}
			catch (Exception e)
			{
				Log.WriteException(e, "Session::AsyncHandler()");
			}
			finally
			{
			}

		}

		/// <summary>
		/// Hands the reply to a pool thread so the receiver thread is not held up by waking the
		/// waiter.
		/// </summary>
		internal MOkReply OnAsyncReply (Message msg)
		{
			ThreadPool.QueueUserWorkItem(new WaitCallback(ReplyHandler), msg);
			return MOkReply.Value;
		}

		internal void ReplyHandler (object stateInfo)
		{
			try
			{
				MAsyncReply msg = (MAsyncReply) stateInfo;
				m_AsyncWaitGroup.PostReply(msg);
			}
			catch (Exception e)
			{
				Log.WriteException(e, "Session::AsyncHandler()");
			}
		}
		#endregion

		#region AsyncWaits
		/// <summary>
		/// Post a Reply to a SendAsyncWait
		/// </summary>
		internal void PostReply (int uniqueId, Message reply, Exception ex)
		{
			// Completes the wait registered under uniqueId, with either a reply or an exception.
			m_AsyncWaitGroup.PostReply(uniqueId, reply, ex);
		}

		/// <summary>
		/// Request/response on top of the queued asynchronous path. The UniqueId ties the eventual
		/// MAsyncReply to this wait.
		/// </summary>
		public Message SendMessage (Message message)
		{
			AsyncWait tmpWait = m_AsyncWaitGroup.NewAsyncWait();
			try
			{
				MAsyncInvoke msg = new MAsyncInvoke();
				msg.EmbeddedMessage = message;
				msg.UniqueId = tmpWait.UniqueId;
				SendQueuedMessage(msg);
				// Blocks until ReplyHandler or PostReply completes this wait.
				tmpWait.WaitForReply();
				// A remote or send failure is rethrown to the caller; a missing reply becomes
				// ApplicationException.
				if (tmpWait.Exception != null) throw tmpWait.Exception;
				if (tmpWait.Reply == null) throw new ApplicationException("Async Reply was Null!");
				return (Message)tmpWait.Reply;
			}
			finally
			{
				// The wait is always released, even when sending or waiting throws.
				m_AsyncWaitGroup.DisposeAsyncWait(tmpWait);
			}
		}
		#endregion

		#region PingCheck
		/// <summary>
		/// Guards PingCheck, the check running on this session, if any.
		/// </summary>
		public object PingCheckSyncVar = new object();
		public PingCheck PingCheck = null;
		private bool m_PingFailure = false;

		/// <summary>
		/// True when the last PingCheck failed.
		/// </summary>
		public bool PingFailure
		{
			get
			{
				return m_PingFailure;
			}
		}

		/// <summary>
		/// PingFailure is set and cleared only through these two methods.
		/// </summary>
		internal void SetPingFailure ()
		{
			m_PingFailure = true;
		}

		internal void ResetPingFailure ()
		{
			m_PingFailure = false;
		}
		#endregion

		public MOkReply Ping ()
		{
			// Bypasses the queue and sends synchronously. A reply of any other type than MOkReply
			// makes the cast throw InvalidCastException.
			MOkReply reply = (MOkReply)SendMessageInternal (new MPing());
			return reply;
		}
	}
}
