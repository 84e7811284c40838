/*
 * Pairs each outgoing request with the reply that later arrives for it. AsyncWaitGroup hands out
 * AsyncWaits whose ids are unique across the process. A reply posted under an id wakes the thread
 * blocked in that wait's WaitForReply, and CancelAll wakes every open wait with an exception.
 * DisposeAsyncWait removes a wait and returns its event to EventCache.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace IpcElements
{
  /// <summary>
  /// One call waiting for its MAsyncReply.
  /// </summary>
  public class AsyncWait
  {
    private int m_UniqueId;
    private Message m_Reply = null;
    private Exception m_Exception = null;
    internal ManualResetEvent m_ReplyEvent = EventCache.GetMRE();

    internal AsyncWait (int uniqueId)
    {
      m_UniqueId = uniqueId;
    }

    public int UniqueId { get { return m_UniqueId; } }

    public Message Reply { get { return m_Reply; } }

    public Exception Exception { get { return m_Exception; } }

    public void WaitForReply ()
    {
      // Blocks with no timeout; only Post, reached through PostReply or CancelAll, releases it.
      m_ReplyEvent.WaitOne();
    }

    internal void Post (Message reply, Exception ex)
    {
      // Fields are set before the event, so a waiter that wakes reads the posted reply and
      // exception.
      m_Reply = reply;
      m_Exception = ex;
      m_ReplyEvent.Set();
    }
  }


  /// <summary>
  /// The waits open on one session, by UniqueId.
  /// </summary>
  public class AsyncWaitGroup : Logable
  {
    /// <summary>
    /// Static, so ids are unique across every group in the process; the first id handed out is 1.
    /// </summary>
    private static int _NextUniqueId = 0;
    private Dictionary<int, AsyncWait> m_Waits = new Dictionary<int, AsyncWait>();

    public AsyncWait NewAsyncWait ()
    {
      AsyncWait wait = new AsyncWait(Interlocked.Increment(ref _NextUniqueId));
      lock (m_Waits)
      {
        m_Waits.Add(wait.UniqueId, wait);
      }
      return wait;
    }

    public void PostReply (MAsyncReply reply)
    {
      PostReply(reply.UniqueId, reply.EmbeddedMessage, reply.Exception);
    }

    public void PostReply (int uniqueId, Message reply, Exception ex)
    {
      AsyncWait wait;
      lock (m_Waits)
      {
        m_Waits.TryGetValue(uniqueId, out wait);
      }

      // An id with no open wait, for example one already passed to DisposeAsyncWait, is logged and
      // its reply dropped.
      if (wait == null)
      {
        Log.Write("AsyncWaitGroup::PostReply() - No wait for UniqueId {0}", uniqueId);
        return;
      }
      wait.Post(reply, ex);
    }

    public void DisposeAsyncWait (AsyncWait wait)
    {
      lock (m_Waits)
      {
        m_Waits.Remove(wait.UniqueId);
      }
      EventCache.ReturnMRE(wait.m_ReplyEvent);
      // Nulled once the event is back in the cache, so WaitForReply must not be called on a
      // disposed wait.
      wait.m_ReplyEvent = null;
    }

    public void CancelAll ()
    {
      List<AsyncWait> waits;
      lock (m_Waits)
      {
        // Copied under the lock and posted outside it; the waits stay in the group, so each one
        // still needs DisposeAsyncWait.
        waits = new List<AsyncWait>(m_Waits.Values);
      }
      foreach (AsyncWait wait in waits)
      {
        wait.Post(null, new IpcElementsException("The wait was cancelled: the session has ended."));
      }
    }
  }
}
