/*
 * Pings a session once on a thread of its own, records the outcome on the session and in a flag,
 * and then, under the session's lock, clears the session's reference to this check.
 */
using System;
using System.Runtime.Remoting.Lifetime;
using System.Threading;



namespace IpcElements
{
	public class PingCheck : Logable
	{
		private Session m_Session;

		public bool PingThreadSuccess
		{
			get { return m_PingThreadSuccess; }
		}

		public int PingCheckId
		{
			get { return m_PingCheckId; }
		}

		private static int _NextId = 0;

		private volatile bool m_PingThreadSuccess = false;

		public Thread PingCheckThread = null;
		private volatile int m_PingCheckId = 0;

		public PingCheck(Session session)
		{
			m_Session = session;

			// Interlocked keeps ids unique across concurrent constructors, and the first id is 1.
			m_PingCheckId = Interlocked.Increment(ref _NextId);

			ThreadStart threadStart = new ThreadStart(PingThreadHandler);

			PingCheckThread = new Thread(threadStart);
			PingCheckThread.Name = "Ping." + m_PingCheckId.ToString();
			PingCheckThread.Start();
		}

		private void PingThreadHandler()
		{
			try
			{
				Log.Write("Pinging!");
				bool ok = false;

				try
				{
					// If Ping throws, ok stays false, so the finally block records a failure
					// before the outer catch logs the exception and disposes the session.
					m_Session.Ping();
					ok = true;
				}
				finally
				{
					if (ok)
					{
						Log.Write("Ping OK!");
						m_Session.ResetPingFailure();
						m_PingThreadSuccess = true;
					}
					else
					{
						Log.Write("Ping Timeout!");
						m_Session.SetPingFailure();
						m_PingThreadSuccess = false;
					}
				}
			}
			catch (Exception e)
			{
				Log.WriteException(e, "PingCheck::PingThreadHandler()");
				m_Session.Dispose();
			}
			finally
			{
				lock (m_Session.PingCheckSyncVar)
				{
					m_Session.PingCheck = null;
				}
			}
		}
	}
}
