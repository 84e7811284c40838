/*
 * Pools ManualResetEvent and AutoResetEvent objects in two static queues so wait handles can be
 * reused instead of created each time. The Get methods dequeue a pooled handle, or create an
 * unsignaled one when the queue is empty. The Return methods reset the handle and enqueue it,
 * locking each queue on itself.
 */
using System.Collections.Generic;
using System.Threading;

namespace VoiceElements.Common
{
   public class EventCache
   {
      static Queue<ManualResetEvent> _MREQ = new Queue<ManualResetEvent>();
      static Queue<AutoResetEvent> _AREQ = new Queue<AutoResetEvent>();

      public static ManualResetEvent GetMRE()
      {
         lock (_MREQ)
         {
            if (_MREQ.Count > 0)
               return (_MREQ.Dequeue());
         }

         return new ManualResetEvent(false);
      }

      public static AutoResetEvent GetARE()
      {
         lock (_AREQ)
         {
            if (_AREQ.Count > 0)
               return (_AREQ.Dequeue());
         }

         return new AutoResetEvent(false);
      }

      public static void ReturnMRE(ManualResetEvent mre)
      {
         if (mre == null)
            return;

         // Resetting before pooling means every handle later handed out by GetMRE starts
         // unsignaled, just like a new one.
         mre.Reset();
         lock (_MREQ)
         {
            _MREQ.Enqueue(mre);
         }
      }

      public static void ReturnARE(AutoResetEvent are)
      {
         if (are == null)
            return;

         are.Reset();
         lock (_AREQ)
         {
            _AREQ.Enqueue(are);
         }
      }
   }
}
