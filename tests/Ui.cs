/*
 * Runs test bodies on one background STA thread that owns a single Sampler window. The static
 * constructor starts that thread; it sets the working folder, records every log message, shows the
 * window and then pumps messages while polling a queue. Run hands a body to that thread, blocks
 * until it finishes, and rethrows any failure. After each body the thread logs out if needed and
 * returns to tab 0. The other helpers find controls, write a lines file, read the log since a
 * mark, wait while pumping messages, and answer modal windows from a timer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VeSamplerVb;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs window tests on a thread of their own, in the sampler's working folder, and answers
    /// the message boxes and dialogs they open.
    /// </summary>
    static class Ui
    {
        public static readonly string SamplerFolder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../003_VeSamplerVb/bin/Debug"));
        /// <summary>
        /// Grows only, so an index from Mark stays valid. Log messages are appended from whatever
        /// thread raises them, so every read and write takes this lock.
        /// </summary>
        static readonly List<string> Logged = new List<string>();
        /// <summary>
        /// Jobs pass from the test threads to the window's thread.
        /// </summary>
        static readonly BlockingCollection<Job> Jobs = new BlockingCollection<Job>();

        class Job
        {
            public Action<Sampler> Body;
            public Exception Failure;
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
        }

        /// <summary>
        /// Runs once, on first use of Ui. STA is required for WinForms windows and dialogs. A
        /// background thread does not keep the test process alive.
        /// </summary>
        static Ui()
        {
            Thread thread = new Thread(Loop);
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// One thread holds the program's one window, as the program does, and runs each test's body.
        /// </summary>
        static void Loop()
        {
            Environment.CurrentDirectory = SamplerFolder;
            // Subscribing before the window is built also captures messages logged during
            // construction.
            Sampler.Log.MessageLogged += m => { lock (Logged) Logged.Add(m); };
            Sampler window = new Sampler();
            window.Show();
            Application.DoEvents();
            while (true)
            {
                Job job;
                // Polls instead of blocking on Take, so the window keeps getting its messages and
                // timer ticks every 20 ms while idle.
                while (!Jobs.TryTake(out job))
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                try
                {
                    job.Body(window);
                }
                catch (Exception e)
                {
                    // Stored so Run can rethrow it on the test's thread, and the loop lives on for
                    // the next job.
                    job.Failure = e;
                }
                finally
                {
                    // Each test starts logged out, on the first tab.
                    if (Sampler.TelephonyServer != null) Find<Button>(window, "butLogIn").PerformClick();
                    Find<TabControl>(window, "tabSamples").SelectedIndex = 0;
                    // Set only after the reset, so the next job starts from the reset state.
                    job.Done.Set();
                }
            }
        }

        public static void Run(Action<Sampler> body)
        {
            Job job = new Job();
            job.Body = body;
            Jobs.Add(job);
            job.Done.WaitOne();
            // Wraps the failure with the same message and keeps the original exception, with its
            // stack, as the inner exception.
            if (job.Failure != null) throw new Exception(job.Failure.Message, job.Failure);
        }

        /// <summary>
        /// Shows the tab (a panel's buttons click only while it shows).
        /// </summary>
        public static void ShowTab(Sampler window, int tab)
        {
            Find<TabControl>(window, "tabSamples").SelectedIndex = tab;
            Application.DoEvents();
        }

        public static void LogIn(Sampler window, string user = "tester")
        {
            Find<TextBox>(window, "txtServer").Text = "localhost";
            Find<TextBox>(window, "txtUserName").Text = user;
            Find<TextBox>(window, "txtPassword").Text = "secret";
            Find<Button>(window, "butLogIn").PerformClick();
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            // Searches all descendants and takes the first match. If nothing matches, indexing the
            // empty array throws.
            return (T)root.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// A lines file for the telephony stand-in, named by TELEPHONY_LINES.
        /// </summary>
        public static void Lines(params string[] parties)
        {
            // The GUID in "N" form gives each call its own file, so earlier files are not
            // overwritten.
            string file = Path.Combine(Path.GetTempPath(), "lines" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(file, parties);
            Environment.SetEnvironmentVariable("TELEPHONY_LINES", file);
        }

        public static int Mark()
        {
            lock (Logged) return Logged.Count;
        }

        /// <summary>
        /// The log lines since the mark.
        /// </summary>
        public static string Since(int mark)
        {
            // Joins the entries without separators. For example, mark 3 with 5 entries returns
            // entries 3 and 4.
            lock (Logged) return string.Concat(Logged.GetRange(mark, Logged.Count - mark).ToArray());
        }

        public static void WaitFor(Func<bool> condition, int seconds, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // The condition is checked before the deadline, and DoEvents pumps the calling
            // thread's messages between checks.
            while (!condition())
            {
                if (DateTime.Now > end) throw new TimeoutException("Waited in vain for " + what);
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static void WaitForLog(int mark, string text, int seconds = 30)
        {
            // The searched text doubles as the timeout message.
            WaitFor(() => Since(mark).Contains(text), seconds, text);
        }

        /// <summary>
        /// While the returned timer runs, each modal window that opens goes to the handler.
        /// </summary>
        public static System.Windows.Forms.Timer OnModal(Action<Form> handler)
        {
            // A Forms timer ticks on the thread that pumps messages, so it fires inside a dialog's
            // modal loop while ShowDialog blocks the body.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                // Copied first, because a handler that closes a form changes OpenForms.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    // The Tag marks a form as handled, so a form still open at the next tick is
                    // not handled again. Forms that already have a Tag are skipped.
                    if (form.Modal && form.Visible && form.Tag == null)
                    {
                        form.Tag = "answered";
                        handler(form);
                    }
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Closes each message box, keeping its text.
        /// </summary>
        public static System.Windows.Forms.Timer CloseMessageBoxes(List<string> texts)
        {
            return OnModal(form =>
            {
                // Collects every non-public instance string field the form's type returns, caption
                // included, to keep the message text.
                foreach (FieldInfo field in form.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                {
                    if (field.FieldType == typeof(string)) texts.Add((string)field.GetValue(form));
                }
                form.Close();
            });
        }
    }
}
