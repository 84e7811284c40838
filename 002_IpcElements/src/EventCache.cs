/*
 * Pools ManualResetEvent and AutoResetEvent objects in two static queues so they can be reused.
 * Each Get method dequeues a pooled event or makes a new unsignaled one. Each Return method resets
 * the event and queues it again.
 */
using System.Collections.Generic;
using System.Threading;

namespace IpcElements
{
  public class EventCache
  {
    private static  Queue<ManualResetEvent> _MREQ = new Queue<ManualResetEvent> ();
    private static  Queue<AutoResetEvent> _AREQ = new Queue<AutoResetEvent>();


    public static ManualResetEvent GetMRE ()
    {
      lock (_MREQ)
      {
        if (_MREQ.Count > 0)
        {
          return _MREQ.Dequeue ();
        }
      }

      // The queue was empty, so a new event is created outside the lock.
      return new ManualResetEvent (false);
    }

    public static AutoResetEvent GetARE ()
    {
      lock (_AREQ)
      {
        if (_AREQ.Count > 0)
        {
          return _AREQ.Dequeue ();
        }
      }

      return new AutoResetEvent (false);
    }

    public static void ReturnMRE (ManualResetEvent mre)
    {
      if (mre == null) return;

      // Reset before queuing so the next Get hands out an unsignaled event.
      mre.Reset ();

      lock (_MREQ)
      {
        _MREQ.Enqueue (mre);
      }
    }

    public static void ReturnARE (AutoResetEvent are)
    {
      if (are == null) return;
      are.Reset ();

      lock (_AREQ)
      {
        _AREQ.Enqueue (are);
      }
    }
  }
}
