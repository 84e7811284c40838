using System;
using System.Threading;

namespace IpcElements
{
  /// <summary>
  /// Gives a class the part's one shared Log.
  /// </summary>
  public class Logable
  {
    /// <summary>
    /// IpcElements.log in the working folder, unless the application sets its own first.
    /// </summary>
    public static Log Log = new Log("IpcElements.log");
  }


  /// <summary>
  /// A class that starts threads: each of them ends when _ShutdownEvent (every thread of the part)
  /// or its own KillThreadsEvent is set.
  /// </summary>
  public class Shutdownable : Logable
  {
    public static ManualResetEvent _ShutdownEvent = new ManualResetEvent(false);

    public ManualResetEvent KillThreadsEvent = new ManualResetEvent(false);
  }


  [Serializable]
  public class IpcElementsException : ApplicationException
  {
    public IpcElementsException (string message)
      : base(message)
    {
    }

    public IpcElementsException (string message, Exception innerException)
      : base(message, innerException)
    {
    }

    protected IpcElementsException (System.Runtime.Serialization.SerializationInfo si, System.Runtime.Serialization.StreamingContext context)
      : base(si, context)
    {
    }
  }
}
