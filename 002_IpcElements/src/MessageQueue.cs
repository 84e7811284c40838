/*
 * Sends a session's outgoing messages on a dedicated thread. Session.SendQueuedMessage adds
 * messages to the public queue under its lock and sets the event. The worker takes one message at
 * a time and hands it to SendMessageDelegate, which is Session.SendMessageInternal. It retries
 * once on failure. If an asynchronous invoke still cannot be sent, the worker posts the exception
 * to the session's waiter so the blocked caller wakes. The loop stops when the shutdown event or
 * this instance's KillThreadsEvent is signalled.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
namespace IpcElements
{
	internal class MessageQueue 
		: Shutdownable
	{
		private Session m_Session = null;
		public SendMessageDelegate SendMessageDelegate = null;

		public Queue<Message> _MessageQueue = new Queue<Message>(100);
		public AutoResetEvent _MessageQueueEvent = new AutoResetEvent(false);

		internal MessageQueue (Session session)
		{
			m_Session = session;
			// The worker thread starts before SendMessageDelegate is assigned below.
			ThreadStart ts = new ThreadStart(MessageQueueProcessor);
			Thread thread = new Thread(ts);
			thread.Name = "MQP." + session.SessionId.ToString();
			thread.Start();
			this.SendMessageDelegate = new SendMessageDelegate(session.SendMessageInternal);
		}

		private void MessageQueueProcessor ()
		{
			Log.Write("MessageQueue::MessageQueueProcessor Start.");
			Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
			// The wait array below needs the shutdown event, so without it the worker returns at
			// once and nothing queued is ever sent.
			if (_ShutdownEvent == null)
			{
				Log.Write("MessageQueue::MessageQueueProcessor - Shutdown Provider does not exist.  Exiting.");
				return;
			}

			// WaitAny returns the index of the signalled handle: index 0 or 1 ends the loop, and
			// index 2 or a timeout goes back to draining.
			WaitHandle [] waitHandles = new WaitHandle[3];
			waitHandles[0] = _ShutdownEvent;
			waitHandles[1] = KillThreadsEvent;
			waitHandles[2] = _MessageQueueEvent;

			Message msg = null;
			PerfClock perf = new PerfClock("MQP", 100);

			while (true)
			{
				try
				{
					msg = null;
					lock (_MessageQueue)
					{
						if (_MessageQueue.Count > 0)
						{
							msg = _MessageQueue.Dequeue();
						}
					}

					// After a send the loop continues without waiting, so the queue is drained
					// completely before the thread blocks again.
					if (msg != null)
					{
						perf.Start();
						try
						{
							SendMessageDelegate(msg);
						}
						finally
						{
							perf.Stop();
						}
						continue;
					}
				}
				catch (Exception e)
				{
					Log.WriteException(e, "MessageQueue::MessageQueueProcessor");
					// Second attempt with the same message; if it succeeds, processing moves on to
					// the next message.
					try
					{
						if (msg != null)
						{
							perf.Start();
							SendMessageDelegate(msg);
							perf.Stop();
							continue;
						}
					}
					catch (Exception e2)
					{
						Log.WriteException(e2, "MessageQueue::MessageQueueProcessor Second Attempt");
					}

					try
					{
						// if this is an Async Invoke, report the error back to the async waiter.  Since
						// we have failed at this point, the message will never get sent.
						MAsyncInvoke invoke = msg as MAsyncInvoke;
						if (invoke != null)
						{
							// Both attempts failed, so the first exception is posted under the
							// invoke's UniqueId; this completes the matching wait in
							// Session.SendMessage with an error.
							m_Session.PostReply(invoke.UniqueId, null, e);
						}
						continue;
					}
					catch (Exception e3)
					{
						Log.WriteException(e3, "MessageQueue::MessageQueueProcessor Post Reply");
					}
				}

				// The 100 ms timeout makes the queue get polled even when no Set arrives.
				int wait = WaitHandle.WaitAny(waitHandles,100);
				if (wait == 0 || wait == 1)
				{
					break;
				}
			}
			Log.Write("MessageQueue::MessageQueueProcessor Exit.");

		}
	}
}
