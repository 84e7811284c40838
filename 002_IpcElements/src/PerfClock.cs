using System.Diagnostics;

namespace IpcElements
{
  /// <summary>
  /// Times one run at a time; a run longer than its limit is logged.
  /// </summary>
  public class PerfClock : Logable
  {
    private string m_Name;
    private long m_LimitMs;
    private Stopwatch m_Stopwatch = new Stopwatch();

    public PerfClock (string name, long limitMs)
    {
      m_Name = name;
      m_LimitMs = limitMs;
    }

    public void Start ()
    {
      m_Stopwatch.Reset();
      m_Stopwatch.Start();
    }

    public void Stop ()
    {
      m_Stopwatch.Stop();
      if (m_Stopwatch.ElapsedMilliseconds > m_LimitMs)
      {
        Log.Write("PerfClock {0}: {1} ms, over its limit of {2} ms", m_Name, m_Stopwatch.ElapsedMilliseconds, m_LimitMs);
      }
    }
  }
}
