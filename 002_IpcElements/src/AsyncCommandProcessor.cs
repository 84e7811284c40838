/*
 * Runs MAsyncInvoke commands for a session in queue order on one dedicated thread per session.
 * Commands are taken from CommandQueue under a lock on the queue itself, so code that adds to it
 * must take the same lock. Each command goes to an AsyncCommandWorker, which runs the embedded
 * message's delegate and sends back an MAsyncReply carrying the result or the exception.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace IpcElements
{
  public delegate Message SendMessageDelegate (Message message);


  /// <summary>
  /// Runs a session's MAsyncInvoke calls one after another on a thread of its own.
  /// </summary>
  internal class AsyncCommandProcessor : Shutdownable
  {
    private Session m_Session;
    public Queue<MAsyncInvoke> CommandQueue = new Queue<MAsyncInvoke>();
    public AutoResetEvent CommandEvent = new AutoResetEvent(false);

    internal AsyncCommandProcessor (Session session)
    {
      m_Session = session;
      // Not a background thread, so it keeps the process alive until _ShutdownEvent or
      // KillThreadsEvent is set.
      Thread thread = new Thread(new ThreadStart(MainCode));
      thread.Name = "ACP." + session.SessionId.ToString();
      thread.Start();
    }

    private void MainCode ()
    {
      WaitHandle[] waitHandles = { _ShutdownEvent, KillThreadsEvent, CommandEvent };
      while (true)
      {
        while (true)
        {
          MAsyncInvoke msg = null;
          lock (CommandQueue)
          {
            if (CommandQueue.Count > 0) msg = CommandQueue.Dequeue();
          }
          if (msg == null) break;

          try
          {
            // Commands run one at a time, so a slow delegate holds up every command behind it;
            // anything the worker lets escape is logged and the loop moves on.
            new AsyncCommandWorker(msg.UniqueId, msg, m_Session).MainCode();
          }
          catch (Exception e)
          {
            Log.WriteException(e, "AsyncCommandProcessor::MainCode()");
          }
        }

        // WaitAny returns the lowest signalled index, so shutdown wins over a pending command;
        // index 2 or the 100 ms timeout both loop back to drain the queue, and commands still
        // queued at shutdown are never run.
        int wait = WaitHandle.WaitAny(waitHandles, 100);
        if (wait == 0 || wait == 1) break;
      }
      Log.Write("AsyncCommandProcessor::MainCode() Exit.");
    }
  }


  /// <summary>
  /// Runs the delegate of one MAsyncInvoke's embedded message and sends the MAsyncReply back.
  /// </summary>
  internal class AsyncCommandWorker : Logable
  {
    private int m_UniqueId;
    private MAsyncInvoke m_Message;
    private Session m_Session;

    internal AsyncCommandWorker (int uniqueId, MAsyncInvoke message, Session session)
    {
      m_UniqueId = uniqueId;
      m_Message = message;
      m_Session = session;
    }

    internal void MainCode ()
    {
      MAsyncReply reply = new MAsyncReply();
      // Carries the invoke's UniqueId so the caller's AsyncWaitGroup can hand the reply to the
      // matching AsyncWait.
      reply.UniqueId = m_UniqueId;
      try
      {
        Message embedded = m_Message.EmbeddedMessage;
        if (embedded == null || m_Message.EmbeddedMessageDispatch == null || m_Message.EmbeddedMessageDispatch.MessageDelegate == null)
        {
          throw new IpcElementsException("MAsyncInvoke had no dispatchable embedded message.");
        }
        // The embedded message is given the invoke's session, connection and sender, so its
        // delegate sees it as if it had arrived directly.
        embedded.Session = m_Session;
        embedded.Connection = m_Message.Connection;
        embedded.Sender = m_Message.Sender;
        reply.EmbeddedMessage = m_Message.EmbeddedMessageDispatch.MessageDelegate(embedded);
      }
      catch (Exception e)
      {
        Log.WriteException(e, "AsyncCommandWorker:MainCode()");
        // Failures, including a missing delegate, reach the caller inside the reply rather than
        // being thrown here; a reply is sent either way.
        reply.Exception = e;
      }

      if (m_Session != null)
      {
        m_Session.SendQueuedMessage(reply);
      }
      else
      {
        Session.NullSessionSend(m_Message.Sender, m_Message.ConnectionGuid, reply);
      }
    }
  }
}
