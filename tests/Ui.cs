using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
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
        static readonly List<string> Logged = new List<string>();
        static bool s_Subscribed;

        public static void Run(Action body)
        {
            Environment.CurrentDirectory = SamplerFolder;
            if (!s_Subscribed)
            {
                s_Subscribed = true;
                VeSamplerVb.Sampler.Log.MessageLogged += m => { lock (Logged) Logged.Add(m); };
            }
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                try { body(); }
                catch (Exception e) { failure = e; }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null) throw new Exception(failure.Message, failure);
        }

        public static T Find<T>(Control root, string name) where T : Control
        {
            return (T)root.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// A lines file for the telephony stand-in, named by TELEPHONY_LINES.
        /// </summary>
        public static void Lines(params string[] parties)
        {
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
            lock (Logged) return string.Concat(Logged.GetRange(mark, Logged.Count - mark).ToArray());
        }

        public static void WaitFor(Func<bool> condition, int seconds, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end) throw new TimeoutException("Waited in vain for " + what);
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static void WaitForLog(int mark, string text, int seconds = 30)
        {
            WaitFor(() => Since(mark).Contains(text), seconds, text);
        }

        /// <summary>
        /// While the returned timer runs, each modal window that opens goes to the handler.
        /// </summary>
        public static System.Windows.Forms.Timer OnModal(Action<Form> handler)
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form form in new List<Form>(OpenForms()))
                {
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

        static IEnumerable<Form> OpenForms()
        {
            foreach (Form form in Application.OpenForms) yield return form;
        }

        /// <summary>
        /// Closes each message box, keeping its text.
        /// </summary>
        public static System.Windows.Forms.Timer CloseMessageBoxes(List<string> texts)
        {
            return OnModal(form =>
            {
                foreach (FieldInfo field in form.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                {
                    if (field.FieldType == typeof(string)) texts.Add((string)field.GetValue(form));
                }
                form.Close();
            });
        }
    }
}
