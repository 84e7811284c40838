/*
 * Demonstrates IpcElements with two processes talking over loopback TCP. Each side registers a
 * handler for MRaw messages before opening its connection. Each handler turns the incoming bytes
 * into UTF-8 text and returns a new MRaw. The server greets each client from its Connected event.
 * The client sends text, a ping and a message the server's handler rejects, then disposes its
 * connection.
 */
using System;
using System.Text;
using System.Threading;
using IpcElements;
using IpcElements.Definitions;

namespace IpcExample
{
  /// <summary>
  /// A server and a client on loopback, each in its own process:
  ///   mono IpcExample.exe server PORT     (runs until its input closes)
  ///   mono IpcExample.exe client PORT
  /// Each side answers the other's MRaw with an MRaw of its own.
  /// </summary>
  public class Program
  {
    /// <summary>
    /// Casts without checking, so any message that is not an MRaw throws InvalidCastException.
    /// </summary>
    static string Text (Message message)
    {
      return Encoding.UTF8.GetString(((MRaw)message).RawPacket);
    }

    static MRaw Raw (string text)
    {
      MRaw raw = new MRaw();
      raw.RawPacket = Encoding.UTF8.GetBytes(text);
      return raw;
    }

    static Message ServerHandler (Message message)
    {
      string text = Text(message);
      Console.WriteLine("server got: " + text);
      // RunClient sends "fail" to exercise this path and prints the message of the exception it
      // then catches.
      if (text == "fail") throw new ApplicationException("The server's handler refused: " + text);
      return Raw("echo: " + text);
    }

    static Message ClientHandler (Message message)
    {
      string text = Text(message);
      Console.WriteLine("client got: " + text);
      return Raw("client got: " + text);
    }

    public static int Main (string[] args)
    {
      // Exit codes: 2 for bad usage, 1 when either side throws, 0 otherwise.
      if (args.Length != 2 || (args[0] != "server" && args[0] != "client"))
      {
        Console.WriteLine("usage: IpcExample.exe server|client PORT");
        return 2;
      }
      string url = "tcp://localhost:" + int.Parse(args[1]) + "/";
      try
      {
        if (args[0] == "server") RunServer(url); else RunClient(url);
        return 0;
      }
      catch (Exception e)
      {
        Console.WriteLine("failed: " + e.Message);
        return 1;
      }
      finally
      {
        // Setting the shared shutdown event ends the part's worker threads, such as each session's
        // AsyncCommandProcessor thread, whichever way Main exits.
        Shutdownable._ShutdownEvent.Set();
      }
    }

    static void RunServer (string url)
    {
      // Registered for the server side (true) before the connection exists, so the first MRaw to
      // arrive already finds its handler.
      MessageDispatch.AssignDelegate(true, typeof(MRaw), ServerHandler);
      ServerConnection server = new ServerConnection(new IpcServerEx("IpcExample", url));
      server.Connected += delegate (Session session)
      {
        Console.WriteLine("session " + session.SessionId + " connected");
        try
        {
          Console.WriteLine("client replied: " + Text(session.SendMessage(Raw("hello client"))));
        }
        catch (Exception e)
        {
          Console.WriteLine("sending to the client failed: " + e.Message);
        }
      };
      server.Disconnected += delegate (Session session)
      {
        Console.WriteLine("session " + session.SessionId + " disconnected");
      };
      Console.WriteLine("listening on " + url);
      // Input lines are read and discarded; end of input, such as a closed pipe, stops the server.
      while (Console.ReadLine() != null)
      {
      }
      server.Dispose();
    }

    static void RunClient (string url)
    {
      // false registers for the client side; the Connection constructor sends MConnectInvoke
      // itself, so the session is used as soon as it returns.
      MessageDispatch.AssignDelegate(false, typeof(MRaw), ClientHandler);
      IpcClient ipcClient = new IpcClient();
      ipcClient.ServiceUrl = url;
      ipcClient.ServerServiceName = "IpcExample";
      Connection connection = new Connection(ipcClient);
      Session session = connection.Session;
      Console.WriteLine("reply: " + Text(session.SendMessage(Raw("hello"))));
      Console.WriteLine("reply: " + Text(session.SendMessage(Raw("again"))));
      session.Ping();
      Console.WriteLine("ping ok");
      try
      {
        session.SendMessage(Raw("fail"));
      }
      catch (Exception e)
      {
        Console.WriteLine("the server's handler threw: " + e.Message);
      }
      Thread.Sleep(500);
      connection.Dispose();
    }
  }
}
