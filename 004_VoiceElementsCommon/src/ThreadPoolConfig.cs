/*
 * Logs the thread pool's current worker and I/O completion thread limits. It then raises the
 * worker maximum or minimum to the configured ThreadPoolMax or ThreadPoolMin when the current
 * value is lower, never lowering either; the completion-port counts are passed back unchanged.
 */
using System.Threading;

namespace VoiceElements.Common
{   
   public class ThreadPoolConfig
   {
      static public void Configure(Log log)
      {
         int maxThreads = 0;
         int maxcpThreads = 0;
         int minThreads = 0;
         int mincpThreads = 0;

         ThreadPool.GetMaxThreads(out maxThreads, out maxcpThreads);
         log.Write("ThreadPool MaxThreads: {0} - {1}", maxThreads, maxcpThreads);
         ThreadPool.GetMinThreads(out minThreads, out mincpThreads);
         log.Write("ThreadPool MinThreads: {0} - {1}", minThreads, mincpThreads);

         if (maxThreads < Properties.Settings.Default.ThreadPoolMax)
         {
            maxThreads = Properties.Settings.Default.ThreadPoolMax;
            ThreadPool.SetMaxThreads(maxThreads, maxcpThreads);
            // The limits are read back after setting because the runtime may reject a request and
            // leave them unchanged, so the logged numbers are the effective ones.
            ThreadPool.GetMaxThreads(out maxThreads, out maxcpThreads);
            log.Write("ThreadPool MaxThreads Set: {0} - {1}", maxThreads, maxcpThreads);
         }

         if (minThreads < Properties.Settings.Default.ThreadPoolMin)
         {
            minThreads = Properties.Settings.Default.ThreadPoolMin;
            ThreadPool.SetMinThreads(minThreads, mincpThreads);
            ThreadPool.GetMinThreads(out minThreads, out mincpThreads);
            log.Write("ThreadPool MinThreads Set: {0} - {1}", minThreads, mincpThreads);
         }
      }
   }
}
