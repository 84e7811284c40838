/*
 * Takes in messages delivered by the transport and dispatches them on one background thread shared
 * by every receiver. HandleMessage parses the incoming stream and attaches the sender, the
 * matching Session and the Connection. It adds the result to a static queue and returns an OK
 * reply right away, so the sender learns only that the message was accepted, not that it was
 * handled. MainCode, started by the static constructor, drains that queue and calls each message's
 * MessageDelegate. When an asynchronous invoke fails there, it sends an MAsyncReply carrying the
 * exception back to the sender.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Runtime.Remoting;
using Belikov.GenuineChannels;
using Belikov.GenuineChannels.TransportContext;
using Belikov.GenuineChannels.DirectExchange;

namespace IpcElements
{
	/// <summary>
	/// MessageReceiver
	/// </summary>
	internal class MessageReceiver
		: Logable, IServerServiceEntry
	{
		// MessageQueue is shared amongst all MessageReceiver instances.
		private static Queue<MessageContainer> MessageQueue = new Queue<MessageContainer>();
		/// <summary>
		/// Set by HandleMessage after each enqueue to wake MainCode.
		/// </summary>
		private static AutoResetEvent MessageQueueEvent = new AutoResetEvent(false);
		private Connection m_Connection = null;
		private bool m_IsServer = false;

		static MessageReceiver ()
		{
			ThreadStart ts = new ThreadStart(MainCode);
			Thread thread = new Thread(ts);
			thread.Name = "MsgRcvr.MainCode";
			thread.Start();
		}

		internal MessageReceiver (Connection connection)
		{
			m_Connection = connection;
			// A ServerConnection makes Message.FromBinaryReader parse in server mode, the same
			// flag Session passes as m_IsServerSide.
			if (m_Connection is ServerConnection)
			{
				m_IsServer = true;
			}
		}

		#region IServerServiceEntry Members
		/// <summary>
		/// The reply layout is an int 5646, then a flag: 0 followed by a serialized MOkReply, or -1
		/// followed by a BinaryFormatter-serialized exception. Session.SendMessageInternal and
		/// NullSessionSend read exactly this layout.
		/// </summary>
		public Stream HandleMessage(Stream stream, HostInformation sender)
		{
			BinaryReader br = null;
			try
			{
				try
				{
					br = new BinaryReader(stream);
			
					MessageContainer container = new MessageContainer();
					container.Message = Message.FromBinaryReader(br, out container.MessageDispatch, m_IsServer);
					stream.Close();
					// Rejecting here sends the error back to the caller through the catch block,
					// rather than failing later on the dispatch thread.
					if (container.MessageDispatch.MessageDelegate == null)
					{
						throw new ApplicationException("Message had no dispatchable MessageDelegate.");
					}

					// Setup class side.
					container.Message.Sender = sender;
					// This can be null when no session is registered under the message's
					// ConnectionGuid, for example an empty GUID.
					container.Message.Session = Session.FindSession(container.Message);
					container.Message.Connection = m_Connection;

					lock (MessageQueue)
					{
						MessageQueue.Enqueue(container);
					}
					
					// Set after leaving the lock, so MainCode can take the item as soon as it
					// wakes.
					MessageQueueEvent.Set();

					// Return an OKReply
					MemoryStream okReplyStream = new MemoryStream(16);
					BinaryWriter okReplyBinaryWriter = new BinaryWriter(okReplyStream);
					okReplyBinaryWriter.Write(5646);
					okReplyBinaryWriter.Write(0);
					MOkReply.Value.SerializeMessage(okReplyBinaryWriter);
					// Trims the buffer to what was written and rewinds it, so the transport reads
					// the reply from its start.
					okReplyStream.SetLength(okReplyStream.Position);
					okReplyStream.Position = 0;
					return okReplyStream;
				}
				finally
				{
					stream.Close();
				}
			}
			catch (Exception e)
			{
				Log.WriteException(e, "MessageReceiver::HandleMessage()");
				MemoryStream memStream = new MemoryStream(2048);
				BinaryWriter bw = new BinaryWriter(memStream);
				// Flag -1 tells the reader that an exception follows instead of a message.
				bw.Write(5646);
				bw.Write(-1);
				Message.BinaryFormatter.Serialize(bw.BaseStream, e);
				memStream.SetLength(memStream.Position);
				memStream.Position = 0;
				return memStream;
			}
	
		}
		
		#endregion

		private static void MainCode ()
		{
			Log.Write("MessageReceiver::MainCode() Starting");
			Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
			PerfClock perf = new PerfClock("MRCV", 100);
		
			// Index 0 means shutdown. Either the queue event or the 100 ms timeout leads to a full
			// drain of the queue.
			WaitHandle [] waitHandles = { Shutdownable._ShutdownEvent, MessageQueueEvent};

			MessageContainer container = null;
			while (true)
			{
				int wait = WaitHandle.WaitAny(waitHandles,100);
				if (wait == 0)
				{
					break;
				}

				// Inner loop drains the queue one container at a time, holding the lock only for
				// each Dequeue, so HandleMessage can keep adding while handlers run.
				while (true)
				{
					container = null;
					lock (MessageQueue)
					{
						if (MessageQueue.Count > 0)
						{
							container = MessageQueue.Dequeue();
						}
					}

					if (container == null) break;
					try
					{
						// Start Perf Clock.
						perf.Start();
						// Invoke the Handler
						Message replyMessage = null;
						try
						{
							// Runs the handler chosen during parsing. Its reply is only checked
							// and logged; the transport has already been answered by
							// HandleMessage.
							replyMessage = container.MessageDispatch.MessageDelegate(container.Message);
						}
						finally
						{
							perf.Stop();
						}

						// If the reply message is null, we are screwed.  Which means our API's are messed up.
						if (replyMessage == null) Log.Write("No ReplyMessage to return from call to delegate.");

						// For right now, log if this is not an MOkReply
						if (!(replyMessage is MOkReply)) Log.Write("ReplyMessage !MOkReply.  This should be changed to an Async Call!");
					}
					catch (Exception e)
					{
						Log.WriteException(e, "MessageReceiver::MainCode()");
						try
						{
							// Only asynchronous invokes have a waiter on the other side to tell.
							// Any other failure is rethrown into the catch below, so it is only
							// logged.
							MAsyncInvoke async = container.Message as MAsyncInvoke;
							if (async != null)
							{
								MAsyncReply replyMsg = new MAsyncReply();
								replyMsg.UniqueId = async.UniqueId;
								replyMsg.Exception = e;
								replyMsg.EmbeddedMessage = null;
								HostInformation info = async.Sender as HostInformation;
								Session session = Session.FindSession(container.Message);
					
								// With no registered session, the reply goes straight back to the
								// sender over the connection GUID carried by the failed message.
								if (session != null) session.SendMessage(replyMsg);
								else Session.NullSessionSend(info, container.Message.ConnectionGuid, replyMsg);
							}
							else
							{
								// Rethrowing here lands in the catch just below.
								throw e;
							}
						}
						catch (Exception e1)
						{
							Log.WriteException(e1, "MessageReceiver::MainCode() - Double Catch");
						}
					}
				}
			}
			Log.Write("MessageReceiver::MainCode() Exiting");
		}
	}

	/// <summary>
	/// Pairs a parsed message with the dispatch entry returned by Message.FromBinaryReader, so
	/// MainCode can call the handler later.
	/// </summary>
	internal class MessageContainer
	{
		public Message Message = null;
		public MessageDispatch MessageDispatch = null;
	}
}
