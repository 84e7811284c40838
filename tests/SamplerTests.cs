/*
 * Checks the sampler's main window and runs its inbound IVR and calling card scripts from start to
 * finish, with scripted call lines given to Ui.Lines before logging in. A line starting "ring"
 * brings in a call with the caller's answer type and keyed digits. A line starting with a number
 * says how that dialled number answers. Tests read the log text written since a mark to check what
 * the scripts played, recorded and dialled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using VeSamplerVb;
using Xunit;

namespace Tests
{
    public class SamplerTests
    {
        [Fact]
        public void TheWindowOpensWithTheFourSamplesAndTheLogBox()
        {
            Ui.Run(sampler =>
            {
                TabControl tabs = Ui.Find<TabControl>(sampler, "tabSamples");
                Assert.Equal(new[] { "Inbound IVR", "Calling Card", "Outbound IVR", "Outbound Fax" },
                    new[] { tabs.TabPages[0].Text, tabs.TabPages[1].Text, tabs.TabPages[2].Text, tabs.TabPages[3].Text });
                Assert.IsType<InboundIVRUI>(tabs.TabPages[0].Controls[0]);
                Assert.IsType<CallingCardUI>(tabs.TabPages[1].Controls[0]);
                Assert.IsType<OutboundIVRUI>(tabs.TabPages[2].Controls[0]);
                Assert.IsType<OutboundFaxUI>(tabs.TabPages[3].Controls[0]);

                TextBox log = Ui.Find<TextBox>(sampler, "txtLog");
                Assert.True(log.ReadOnly);
                Sampler.Log.Write("A line for the log box");
                Ui.WaitFor(() => log.Text.Contains("A line for the log box"), 10, "the log box");
            });
        }

        [Fact]
        public void LogInIsKeptLogOutDisposesAndAnEmptyUserNameIsRefused()
        {
            Ui.Run(sampler =>
            {
                // An empty line list, so that no call arrives during this test.
                Ui.Lines();
                VeSamplerVb.My.MySettings settings = VeSamplerVb.My.MySettings.Default;
                // LogIn stores the user name in the saved settings, so the earlier values are kept
                // here and saved back at the end.
                string[] before = { settings.HostServer, settings.HostUserName, settings.HostPassword };
                Button button = Ui.Find<Button>(sampler, "butLogIn");

                Ui.LogIn(sampler, "kept-user");
                Assert.NotNull(Sampler.TelephonyServer);
                Assert.Equal("Log Out", button.Text);
                // A new MySettings instance reads the saved values, which shows the user name was
                // stored and not only held in Default.
                Assert.Equal("kept-user", new VeSamplerVb.My.MySettings().HostUserName);

                // While logged in, the same button logs out and disposes the server, which leaves
                // TelephonyServer null.
                button.PerformClick();
                Assert.Null(Sampler.TelephonyServer);
                Assert.Equal("Log In", button.Text);

                List<string> shown = new List<string>();
                using (Ui.CloseMessageBoxes(shown))
                {
                    Ui.LogIn(sampler, "");
                }
                Assert.Null(Sampler.TelephonyServer);
                Assert.Contains(shown, s => s != null && s.Contains("a user name and a password are required"));

                settings.HostServer = before[0];
                settings.HostUserName = before[1];
                settings.HostPassword = before[2];
                settings.Save();
            });
        }

        [Fact]
        public void InboundIvrAnswersCollectsReadsBackRecordsAndSaysGoodbye()
        {
            Ui.Run(sampler =>
            {
                Ui.Lines("ring human 1234#");
                int mark = Ui.Mark();
                Ui.LogIn(sampler);
                // Goodbye ends the call, so the whole script's log is present by then.
                Ui.WaitForLog(mark, "Playing 'Goodbye.wav'");
                string log = Ui.Since(mark);
                Assert.Contains("Digits Returned: 1234", log);
                Assert.Contains("PlayNumber: 1234", log);
                // The recording's name is taken from the log text between "Recording '" and the
                // next quote. The file must exist under ../.., and it must be played only after it
                // was recorded.
                int at = log.IndexOf("Recording '") + "Recording '".Length;
                string recording = log.Substring(at, log.IndexOf('\'', at) - at);
                Assert.True(File.Exists(Path.Combine("../..", recording)));
                Assert.True(log.IndexOf("Playing '" + recording) > log.IndexOf("Recording '" + recording));
                Assert.DoesNotContain("Exception", log);
            });
        }

        [Fact]
        public void ACallerWhoHangsUpHalfwayEndsInCallerHungup()
        {
            Ui.Run(sampler =>
            {
                Ui.Lines("ring human 1234# 2");
                int mark = Ui.Mark();
                Ui.LogIn(sampler);
                Ui.WaitForLog(mark, "The Caller Hungup!");
                string log = Ui.Since(mark);
                Assert.Contains("Disconnected Event Received", log);
                Assert.DoesNotContain("Playing 'Goodbye.wav'", log);
            });
        }

        [Fact]
        public void CallingCardDialsTheKeyedNumberAndJoinsTheCallsUntilAHangUp()
        {
            Ui.Run(sampler =>
            {
                // 1001 hangs up before its caller; the second caller hangs up before 1002 would.
                Ui.Lines("ring human 1001#", "1001 human - 2", "ring human 1002# 7", "1002 human - 4");
                int mark = Ui.Mark();
                Ui.ShowTab(sampler, 1);
                Ui.LogIn(sampler);
                Ui.WaitForLog(mark, "The dial result for 1001 was: HumanDetected");
                Ui.WaitForLog(mark, "The dial result for 1002 was: HumanDetected");
                // Timed after both dials succeed: the first Disconnected must come more than a
                // second later, which shows the calls stayed joined. The wait up to six seconds
                // gives the other hang-up time before the events are counted.
                DateTime joined = DateTime.Now;
                Ui.WaitForLog(mark, "Disconnected Event Received");
                Assert.True(DateTime.Now - joined > TimeSpan.FromSeconds(1));
                Ui.WaitFor(() => DateTime.Now > joined.AddSeconds(6), 10, "1002's hang-up time");
                string log = Ui.Since(mark);
                Assert.Contains("Dialing 1001", log);
                // Splitting on the phrase gives one piece more than its number of occurrences, so
                // this requires exactly two Disconnected events.
                Assert.Equal(2, log.Split(new[] { "Disconnected Event Received" }, StringSplitOptions.None).Length - 1);
                Assert.DoesNotContain("The Caller Hungup!", log);
            });
        }

        [Fact]
        public void CallingCardEndsABusyCallWithItsResult()
        {
            Ui.Run(sampler =>
            {
                Ui.Lines("ring human 1003#", "1003 busy");
                int mark = Ui.Mark();
                Ui.ShowTab(sampler, 1);
                Ui.LogIn(sampler);
                Ui.WaitForLog(mark, "The dial result for 1003 was: Busy");
            });
        }
    
        /// <summary>
        /// Answered results (human, machine, fax) keep the call open until the callee hangs up,
        /// which shows as Disconnected; no answer ends without that event.
        /// </summary>
        [Theory]
        [InlineData("human", true)]
        [InlineData("machine", true)]
        [InlineData("fax", true)]
        [InlineData("noanswer", false)]
        public void CallingCardKeepsTheCallOpenOnlyForAnsweredResults(string answer, bool keptOpen)
        {
            Ui.Run(sampler =>
            {
                Ui.Lines("ring human 2001#", "2001 " + answer + " - 1");
                // A TelephonyServer of the test's own catches the incoming call, so CallingCard
                // runs directly on that channel; the server is disposed at the end.
                VoiceElements.Client.TelephonyServer server = new VoiceElements.Client.TelephonyServer("localhost", "tester", "secret");
                VoiceElements.Client.ChannelResource caller = null;
                server.NewCall += (sender, e) => caller = e.ChannelResource;
                Ui.WaitFor(() => caller != null, 10, "the caller");

                int mark = Ui.Mark();
                new CallingCard(server, caller).RunScript();
                Ui.WaitForLog(mark, "The dial result for 2001 was: ");
                string log = Ui.Since(mark);
                Assert.Equal(keptOpen, log.Contains("Disconnected Event Received"));
                server.Dispose();
            });
        }
    }
}
