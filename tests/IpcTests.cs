/*
 * Tests the IpcElements client against a server that runs in a process of its own, and tests the
 * library's log, event cache and message reader in this process. Each connection test builds a
 * Server, which reserves a free loopback port, starts the example program under mono on that port,
 * and collects its standard output lines so the test can wait for what the server prints. Messages
 * are MRaw packets that carry UTF-8 text. The static constructor registers ClientHandler, which
 * records each message the server sends to this client in ClientReceived and answers it. The
 * IpcShutdown class fixture sets the shared shutdown event once, after the class's tests are done.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IpcElements;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Ends the part's threads once the IPC tests are done.
    /// </summary>
    public class IpcShutdown : IDisposable
    {
        public void Dispose()
        {
            // xUnit disposes a class fixture once, after the last test in IpcTests has run, so
            // this static event is set only then and not between tests.
            Shutdownable._ShutdownEvent.Set();
        }
    }

    /// <summary>
    /// This process is the client; the server is the example program in a process of its own.
    /// </summary>
    public class IpcTests : IClassFixture<IpcShutdown>
    {
        /// <summary>
        /// ClientHandler fills this list and tests read it, each under a lock on the list itself;
        /// it is static and never cleared, so it gathers entries across tests.
        /// </summary>
        static readonly List<string> ClientReceived = new List<string>();

        static IpcTests()
        {
            // A static constructor runs once, before IpcTests is first used, so the MRaw handler
            // is registered before any test connects.
            MessageDispatch.AssignDelegate(false, typeof(MRaw), ClientHandler);
        }

        /// <summary>
        /// Decodes the packet as UTF-8, records it, and answers with the text after "client got: ".
        /// For the server's "hello client" the reply is "client got: hello client", which the
        /// server then prints after "client replied: ".
        /// </summary>
        static Message ClientHandler(Message message)
        {
            string text = Encoding.UTF8.GetString(((MRaw)message).RawPacket);
            lock (ClientReceived) ClientReceived.Add(text);
            return Raw("client got: " + text);
        }

        /// <summary>
        /// Wraps the text's UTF-8 bytes in a new MRaw; Text below reverses this.
        /// </summary>
        static MRaw Raw(string text)
        {
            MRaw raw = new MRaw();
            raw.RawPacket = Encoding.UTF8.GetBytes(text);
            return raw;
        }

        /// <summary>
        /// The cast throws InvalidCastException if the reply is not an MRaw.
        /// </summary>
        static string Text(Message message)
        {
            return Encoding.UTF8.GetString(((MRaw)message).RawPacket);
        }

        /// <summary>
        /// Owns one server process per test: the constructor returns only after the process prints
        /// a line starting "listening on", and Dispose kills the process. Most tests hold it in a
        /// using block, but the disconnection test disposes it halfway on purpose.
        /// </summary>
        class Server : IDisposable
        {
            public Process Process;
            public string Url;
            readonly List<string> m_Lines = new List<string>();

            public Server()
            {
                // Binding to port 0 lets the OS choose a free loopback port; the listener is
                // stopped at once so that the number can be handed to the server process.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "tcp://localhost:" + port + "/";

                // The example program is expected beside the test assembly. It starts as mono with
                // the quoted exe path, "server" and the port, so spaces in the path survive.
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IpcExample.exe");
                ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" server " + port);
                psi.UseShellExecute = false;
                psi.RedirectStandardInput = true;
                psi.RedirectStandardOutput = true;
                psi.WorkingDirectory = Path.GetTempPath();
                Process = Process.Start(psi);
                // Lines arrive through a callback, not on the test thread, hence the lock; null
                // Data marks the end of the stream and is dropped. The handler is attached before
                // BeginOutputReadLine, so no line is lost.
                Process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (m_Lines) m_Lines.Add(e.Data); };
                Process.BeginOutputReadLine();
                // Blocks until the server reports that it is listening, so Connect never runs
                // ahead of the server's startup.
                WaitFor("listening on");
            }

            public Connection Connect()
            {
                // The Connection constructor connects, since tests read connection.Session right
                // after this returns.
                IpcElements.Definitions.IpcClient client = new IpcElements.Definitions.IpcClient();
                client.ServiceUrl = Url;
                client.ServerServiceName = "IpcExample";
                return new Connection(client);
            }

            /// <summary>
            /// Polls the collected lines every 50 ms, up to 300 times (about 15 seconds), and
            /// returns the earliest line that starts with the given text. Lines are never removed,
            /// so a line printed by an earlier step still matches, and a second wait for the same
            /// prefix returns the same earlier line.
            /// </summary>
            public string WaitFor(string start)
            {
                for (int i = 0; i < 300; i++)
                {
                    lock (m_Lines)
                    {
                        string line = m_Lines.Find(l => l.StartsWith(start));
                        if (line != null) return line;
                    }
                    Thread.Sleep(50);
                }
                throw new TimeoutException("The server never wrote: " + start);
            }

            /// <summary>
            /// Kill can throw if the process ends between the check and the call, so that exception
            /// is ignored; WaitForExit then waits up to 10 seconds for the process to end.
            /// </summary>
            public void Dispose()
            {
                try { if (!Process.HasExited) Process.Kill(); } catch (Exception) { }
                Process.WaitForExit(10000);
            }
        }

        [Fact]
        public void AClientConnectsAndTheServerHasASessionForIt()
        {
            using (Server server = new Server())
            {
                Connection connection = server.Connect();
                // The session exists on the client side as soon as Connect returns.
                Assert.NotNull(connection.Session);
                // The server prints a line starting "session " for the session it creates for this
                // client.
                Assert.StartsWith("session ", server.WaitFor("session "));
                connection.Dispose();

                // A server's session is kept under its client's guid: once disposed, that guid may connect again.
                MConnectInvoke connect = new MConnectInvoke();
                connect.ConnectionGuid = Guid.NewGuid();
                connect.Connection = connection;
                // The test passes if neither building nor disposing the second Session with the
                // same guid throws.
                new Session(connect).Dispose();
                new Session(connect).Dispose();
            }
        }

        [Fact]
        public void MessagesAndRepliesGoBothWays()
        {
            using (Server server = new Server())
            {
                // On connection the server sends "hello client". ClientHandler answers it, and the
                // server prints that answer, so both the server's line and the client's record are
                // checked.
                Connection connection = server.Connect();
                // The example's server sends from inside its Connected handler.
                Assert.Equal("client replied: client got: hello client", server.WaitFor("client replied: "));
                lock (ClientReceived) Assert.Contains("hello client", ClientReceived);

                // SendMessage blocks until the server's reply arrives and returns it; the example
                // server echoes each text with "echo: " in front.
                Assert.Equal("echo: first", Text(connection.Session.SendMessage(Raw("first"))));
                Assert.Equal("echo: second", Text(connection.Session.SendMessage(Raw("second"))));
                // The server prints "server got: " for each message it receives; this confirms the
                // later send reached it before the connection is disposed.
                server.WaitFor("server got: second");
                connection.Dispose();
            }
        }

        [Fact]
        public void PingsSucceedAndAThrowingHandlerComesBackAsAnException()
        {
            using (Server server = new Server())
            {
                Connection connection = server.Connect();
                Session session = connection.Session;
                Assert.IsType<MOkReply>(session.Ping());

                // PingCheck runs its check on its own thread, PingCheckThread. The test joins that
                // thread with a 10-second limit before it reads the result flags.
                PingCheck check = new PingCheck(session);
                Assert.True(check.PingCheckThread.Join(10000));
                Assert.True(check.PingThreadSuccess);
                Assert.False(session.PingFailure);

                // The example server's handler throws for the text "fail", and the caller gets an
                // exception with the handler's message. The echo that follows shows the session
                // stays usable after one failed handler.
                Exception ex = Assert.ThrowsAny<Exception>(() => session.SendMessage(Raw("fail")));
                Assert.Equal("The server's handler refused: fail", ex.Message);
                Assert.Equal("echo: still here", Text(session.SendMessage(Raw("still here"))));
                connection.Dispose();
            }
        }

        [Fact]
        public void WhenThePeerGoesAwayTheSendFailsAndDisconnectedIsRaised()
        {
            // This test uses no using block, because it disposes the server halfway to make the
            // peer disappear.
            Server server = new Server();
            Connection connection = server.Connect();
            Session session = connection.Session;
            Session disconnected = null;
            // The handler is raised on another thread, so the test polls this local below rather
            // than reading it once.
            connection.Disconnected += s => disconnected = s;
            Assert.Equal("echo: up", Text(session.SendMessage(Raw("up"))));

            // Kills the server process, so the next send cannot be delivered.
            server.Dispose();
            Exception gone = Assert.ThrowsAny<Exception>(() => session.SendMessage(Raw("anyone?")));
            // When another message's send failed first, its thread raises Disconnected just after
            // the session is marked terminated.
            for (int i = 0; i < 100 && disconnected == null; i++) Thread.Sleep(50);
            // The failed send's exception text becomes the assertion message, so a timeout still
            // shows why the send failed.
            Assert.True(disconnected != null, gone.ToString());
            Assert.Same(session, disconnected);
            // Once terminated, the session refuses even a Ping.
            Assert.True(session.SessionTerminated);
            Assert.ThrowsAny<Exception>(() => session.Ping());
            connection.Dispose();
        }

        [Fact]
        public void DisposeCancelsTheWaitsStillOpen()
        {
            using (Server server = new Server())
            {
                Connection connection = server.Connect();
                Session session = connection.Session;
                // SIGSTOP freezes the server without closing its socket, so the next send is never
                // answered and its wait stays open. Server.Dispose later kills the stopped
                // process.
                Process.Start("sh", "-c \"kill -STOP " + server.Process.Id + "\"").WaitForExit();

                Exception caught = null;
                // The send would block the test, so it runs on its own thread and saves its
                // exception for checking after Join.
                Thread sender = new Thread(() =>
                {
                    try { session.SendMessage(Raw("never answered")); }
                    catch (Exception e) { caught = e; }
                });
                sender.Start();
                // Half a second lets the send reach its wait; IsAlive confirms that it is still
                // blocked.
                Thread.Sleep(500);
                Assert.True(sender.IsAlive);

                // Disposing the session from the test thread must end the blocked wait with an
                // IpcElementsException within 5 seconds.
                session.Dispose();
                Assert.True(sender.Join(5000));
                Assert.IsType<IpcElementsException>(caught);
                connection.Dispose();
            }
        }

        [Fact]
        public void TheLogWritesAndCyclesItsFile()
        {
            // A new directory for each run keeps other runs' archives out of the count.
            string dir = Path.Combine(Path.GetTempPath(), "ipc" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "ipc.log");
            IpcElements.Log log = new IpcElements.Log(file);
            log.Write("first {0}", "line");
            // Each line is 1,048,586 characters, just over 1 MiB, so ten of them pass 10 MiB. The
            // 66 writes let the file outgrow the limit at several of the tenth-write checks.
            string big = new string('y', 1024 * 1024 + 10);
            for (int i = 0; i < 6 * 11; i++)
                log.Write(big);
            log.CloseLog();

            // LoggingFileSizeMB 10, checked each tenth write; LoggingFileHistoryCount 5 keeps four.
            string[] archives = Directory.GetFiles(dir, "ipc.*.log");
            Assert.Equal(4, archives.Length);
            // Only the first file that GetFiles returns is read, and it must hold the "Recycling
            // Log" line that cycling writes.
            Assert.Contains("Recycling Log", File.ReadAllText(archives[0]));
            // After the last cycle the live file is below the 10 MiB limit.
            Assert.True(new FileInfo(file).Length < 10 * 1024 * 1024);

            // A log that can't be moved away when it cycles (here it is gone) is opened again.
            string lost = Path.Combine(dir, "lost.log");
            // The file is deleted after the Log opens it, so there is nothing to move when it
            // cycles. The 22 big writes pass two tenth-write checks, and the final line must end
            // up in a newly created lost.log.
            log = new IpcElements.Log(lost);
            File.Delete(lost);
            for (int i = 0; i < 22; i++)
                log.Write(big);
            log.Write("after the cycle");
            log.CloseLog();
            Assert.Contains("after the cycle", File.ReadAllText(lost));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void TheEventCacheReusesEventsReset()
        {
            // After a return, the cache hands back the same event object in its reset state, so a
            // signal left set by one user does not reach the next. WaitOne(0) reads the state
            // without blocking; the same is checked for the auto-reset kind below.
            ManualResetEvent mre = IpcElements.EventCache.GetMRE();
            mre.Set();
            IpcElements.EventCache.ReturnMRE(mre);
            Assert.Same(mre, IpcElements.EventCache.GetMRE());
            Assert.False(mre.WaitOne(0));

            AutoResetEvent are = IpcElements.EventCache.GetARE();
            are.Set();
            IpcElements.EventCache.ReturnARE(are);
            Assert.Same(are, IpcElements.EventCache.GetARE());
            Assert.False(are.WaitOne(0));
        }

        /// <summary>
        /// Its OnDeserialized callback sets the static flag if the formatter ever finishes building
        /// this type, which shows whether the payload was deserialized.
        /// </summary>
        [Serializable]
        class NotAPayload
        {
            public static bool Made;
            [System.Runtime.Serialization.OnDeserialized]
            void OnMade(System.Runtime.Serialization.StreamingContext context) { Made = true; }
        }

        [Fact]
        public void ABadMagicNumberAnUnregisteredTypeAndAPayloadOfAnotherTypeAreRefused()
        {
            // BinaryWriter writes 12345 as a four-byte little-endian int, and read back as the
            // leading value it fails the magic check.
            MemoryStream bad = new MemoryStream();
            new BinaryWriter(bad).Write(12345);
            bad.Position = 0;
            MessageDispatch dispatch;
            Exception ex = Assert.Throws<ApplicationException>(() => Message.FromBinaryReader(new BinaryReader(bad), out dispatch, true));
            Assert.Contains("Bad Magic Number!  Value = 12345", ex.Message);

            MemoryStream unknown = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(unknown);
            // This value passes the magic check, since this stream and the next fail later; it is
            // followed by a type name string and a 16-byte guid.
            bw.Write(22765);
            bw.Write("IpcElements.MNotRegistered");
            bw.Write(Guid.NewGuid().ToByteArray());
            unknown.Position = 0;
            ex = Assert.Throws<ApplicationException>(() => Message.FromBinaryReader(new BinaryReader(unknown), out dispatch, true));
            // The name is not registered, so reading stops with an ApplicationException that
            // quotes the name.
            Assert.Equal("Message Type [S]IpcElements.MNotRegistered is not in the MessageDispatchDictionary.", ex.Message);

            MemoryStream other = new MemoryStream();
            bw = new BinaryWriter(other);
            bw.Write(22765);
            bw.Write("IpcElements.MRaw");
            bw.Write(Guid.NewGuid().ToByteArray());
            // The header names MRaw but the payload is a NotAPayload. The reader must throw
            // SerializationException, and the false flag shows OnDeserialized never ran.
            Message.Serialize(bw, new NotAPayload());
            other.Position = 0;
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => Message.FromBinaryReader(new BinaryReader(other), out dispatch, false));
            Assert.False(NotAPayload.Made);
        }
    }
}
