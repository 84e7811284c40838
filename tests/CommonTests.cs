/*
 * Exercises the shared logging, thread-pool and event-pool helpers with xUnit. Each log test
 * writes into its own fresh temporary folder from NewFolder, closes the log, then reads the file
 * back to check its text. The static settings Log.Identifier1, Log.Identifier2 and Log.LogPath are
 * process-wide, so every test that sets them puts them back to null before its assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using VoiceElements.Common;
using Xunit;

namespace Tests
{
    public class CommonTests
    {
        static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ve" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void LogWritesColumnsFiltersLevelsAndTellsListeners()
        {
            string file = Path.Combine(NewFolder(), "t.log");
            Log log = new Log(file);
            List<string> seen = new List<string>();
            log.MessageLogged += s => seen.Add(s);
            // A thread's name can be set only once in .NET, and setting it again throws, so an
            // existing name is kept.
            Thread.CurrentThread.Name = Thread.CurrentThread.Name ?? "LogTester";

            log.Write("plain {0}", 1);
            // At LogLevel 5 a message of level 4 is dropped and one of level 5 is written, so only
            // levels at or above LogLevel reach the file.
            log.LogLevel = 5;
            log.Write(4, "dropped");
            log.Write(5, "kept");
            log.LogLevel = 0;
            Log.Identifier1 = "JobA";
            Log.Identifier2 = "5551234";
            log.Write("tagged");
            Log.Identifier1 = null;
            Log.Identifier2 = null;
            log.CloseLog();

            string[] lines = File.ReadAllLines(file);
            string plain = lines.Single(l => l.EndsWith("plain 1"));
            // The expected line is a date, a time to milliseconds, four hex digits, a 20-character
            // thread-name column, then the message.
            Assert.Matches(@"^\d\d/\d\d/\d\d - \d\d:\d\d:\d\d\.\d{3} [0-9A-F]{4} .{20} plain 1$", plain);
            Assert.Contains(Thread.CurrentThread.Name.Substring(0, Math.Min(20, Thread.CurrentThread.Name.Length)), plain);
            Assert.DoesNotContain(lines, l => l.Contains("dropped"));
            Assert.Contains(lines, l => l.EndsWith("kept"));
            string tagged = lines.Single(l => l.EndsWith("tagged"));
            // Each identifier is left-aligned in its own column: "JobA" plus 26 spaces fills 30
            // characters, and "5551234" plus 8 spaces fills 15.
            Assert.Contains("JobA" + new string(' ', 26) + " 5551234" + new string(' ', 8) + " tagged", tagged);
            // Listeners hear only the messages that were written, "plain 1", "kept" and "tagged"
            // but not "dropped", each ending in CRLF.
            Assert.Equal(3, seen.Count);
            Assert.EndsWith("tagged\r\n", seen[2]);
        }

        [Fact]
        public void LogWarnsOfAnUnknownDecorationAndPutsABareNameInLogPath()
        {
            string file = Path.Combine(NewFolder(), "dec.log");
            Log log = new Log(file);
            log.Write("[TECH, OPS]known tags");
            log.Write("[PAGER]unknown tag");
            log.CloseLog();

            string text = File.ReadAllText(file);
            Assert.Contains("[TECH, OPS]known tags", text);

            // A bare name goes into LogPath when that is set.
            string folder = NewFolder();
            Log.LogPath = folder;
            try { new Log("bare.log").CloseLog(); }
            finally { Log.LogPath = null; }
            Assert.True(File.Exists(Path.Combine(folder, "bare.log")));
            // These checks read text, which was captured before LogPath changed: the unknown tag
            // is still logged, and it is warned about exactly once along with the message that
            // carried it.
            Assert.Contains("[PAGER]unknown tag", text);
            Assert.Equal(1, text.Split(new[] { "Unknown Decoration!" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("Original Message: [PAGER]unknown tag", text);
        }

        [Fact]
        public void LogCyclesPastTheSizeAndKeepsTheHistoryCount()
        {
            // The defaults: LoggingFileSizeMB 10, LoggingFileHistoryCount 5 (four archives stay).
            string dir = NewFolder();
            string file = Path.Combine(dir, "cyc.log");
            Log log = new Log(file);
            // Each cycle writes 101 lines of 104 KiB, about 10.3 MiB, just over the 10 MB limit,
            // so every cycle forces one rotation; six rotations leaving four archives shows that
            // the oldest are deleted.
            string big = new string('x', 104 * 1024);
            for (int cycle = 0; cycle < 6; cycle++)
            {
                for (int i = 0; i < 101; i++)
                    log.Write(big);
                // Archive names carry milliseconds, so the pause keeps two rotations from getting
                // the same name.
                Thread.Sleep(5);
            }
            log.Write("after");
            log.CloseLog();

            string[] archives = Directory.GetFiles(dir, "cyc.*.log");
            Assert.Equal(4, archives.Length);
            Assert.Matches(@"cyc\.\d{8}\.\d\d\.\d\d\.\d\d\.\d{3}\.log$", archives[0]);
            Assert.Contains("Recycling Log", File.ReadAllText(archives[0]));
            Assert.True(new FileInfo(file).Length < 1024 * 1024);
            Assert.True(new FileInfo(archives[0]).Length > 10 * 1024 * 1024);
            Assert.Contains("after", File.ReadAllText(file));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ThreadPoolConfigRaisesTheLimitsAndLogsThem()
        {
            string file = Path.Combine(NewFolder(), "tp.log");
            Log log = new Log(file);
            ThreadPoolConfig.Configure(log);
            log.CloseLog();

            int max, maxIo, min, minIo;
            ThreadPool.GetMaxThreads(out max, out maxIo);
            ThreadPool.GetMinThreads(out min, out minIo);
            Assert.True(max >= 500);
            Assert.True(min >= 50);
            string text = File.ReadAllText(file);
            Assert.Contains("ThreadPool MaxThreads: ", text);
            Assert.Contains("ThreadPool MinThreads Set: " + min + " - " + minIo, text);
        }

        [Fact]
        public void EventCacheHandsOutAReturnedEventReset()
        {
            ManualResetEvent mre = EventCache.GetMRE();
            mre.Set();
            EventCache.ReturnMRE(mre);
            ManualResetEvent again = EventCache.GetMRE();
            Assert.Same(mre, again);
            Assert.False(again.WaitOne(0));

            AutoResetEvent are = EventCache.GetARE();
            are.Set();
            EventCache.ReturnARE(are);
            AutoResetEvent areAgain = EventCache.GetARE();
            Assert.Same(are, areAgain);
            Assert.False(areAgain.WaitOne(0));
        }
    }
}
