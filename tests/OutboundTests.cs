/*
 * Drives the sampler's outbound IVR and outbound fax panels through their Windows Forms controls,
 * with call behaviour scripted by lines given to Ui.Lines. LogIn loads the Network lines, shows
 * the requested tab and logs in. Tests find controls by name, click them, take a log mark with
 * Ui.Mark, and count phrases in the text logged since that mark. Several tests put the text boxes
 * they changed back at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using VeSamplerVb;
using Xunit;

namespace Tests
{
    public class OutboundTests
    {
        /// <summary>
        /// Numbers here carry the leading 1 (11 digits), while the panel's phone boxes take 10
        /// digits; the first field of each line says how that number answers.
        /// </summary>
        const string Network = "15551230001 human - 20|15551230002 machine - 20|15551230003 busy|15551230005 fax|15551230006 human";

        static void LogIn(Sampler sampler, int tab)
        {
            Ui.Lines(Network.Split('|'));
            Ui.ShowTab(sampler, tab);
            Ui.LogIn(sampler);
            Assert.NotNull(Sampler.TelephonyServer);
        }

        /// <summary>
        /// Counts non-overlapping literal matches; Escape stops characters such as '.' and '\'' in
        /// the phrase from acting as regex syntax.
        /// </summary>
        static int Count(string text, string what)
        {
            return Regex.Matches(text, Regex.Escape(what)).Count;
        }

        [Fact]
        public void OutboundIvrCallsEachNumberAndUnlocksAfterTheLastCall()
        {
            Ui.Run(sampler =>
            {
                LogIn(sampler, 2);
                OutboundIVRUI panel = Ui.Find<OutboundIVRUI>(sampler, "outboundIVRUI1");
                Ui.Find<TextBox>(panel, "txtLiveAnswer").Text = "../../Live.Wav";
                Ui.Find<TextBox>(panel, "txtAnsweringMachine").Text = "../../Machine.Wav";
                Ui.Find<TextBox>(panel, "txtPhone1").Text = "5551230001";
                Ui.Find<TextBox>(panel, "txtPhone2").Text = "5551230002";
                Ui.Find<TextBox>(panel, "txtPhone3").Text = "5551230006";
                // Taking the mark before the click limits the counted log to this job.
                int mark = Ui.Mark();

                // Starting the job disables the panel at once, and it is enabled again only after
                // the last call; the test waits for that with a limit of 60.
                Ui.Find<Button>(panel, "butStartJob").PerformClick();
                Assert.False(panel.Enabled);
                Ui.WaitFor(() => panel.Enabled, 60, "the panel to unlock");

                string log = Ui.Since(mark);
                // Three numbers give three finished scripts. 0001 and 0006 answer as humans and
                // hear the live message, and 0002 answers as a machine and hears the machine
                // message. A LockCount of 0 shows that every call gave back its lock.
                Assert.Equal(3, Count(log, "Outbound IVR Script Finished"));
                Assert.Equal(2, Count(log, "Playing '../../Live.Wav'"));
                Assert.Equal(1, Count(log, "Playing '../../Machine.Wav'"));
                Assert.Equal(0, OutboundIVRUI.LockCount);
                // Clearing the two extra boxes leaves the panel with one number for later tests.
                Ui.Find<TextBox>(panel, "txtPhone2").Text = "";
                Ui.Find<TextBox>(panel, "txtPhone3").Text = "";
            });
        }

        [Fact]
        public void OutboundIvrRefusesABadNumberAMissingFileAndStartingBeforeLogIn()
        {
            Ui.Run(sampler =>
            {
                // The order matters: one click before logging in, one with nine digits, and one
                // with a file that does not exist. Each produces a message box, which is captured
                // into shown and closed.
                Ui.ShowTab(sampler, 2);
                OutboundIVRUI panel = Ui.Find<OutboundIVRUI>(sampler, "outboundIVRUI1");
                TextBox phone = Ui.Find<TextBox>(panel, "txtPhone1");
                TextBox live = Ui.Find<TextBox>(panel, "txtLiveAnswer");
                Button start = Ui.Find<Button>(panel, "butStartJob");
                List<string> shown = new List<string>();
                using (Ui.CloseMessageBoxes(shown))
                {
                    phone.Text = "5551230001";
                    live.Text = "../../Live.Wav";
                    start.PerformClick();
                    Assert.Contains("You must log into the telephony server first!", shown);

                    Ui.LogIn(sampler);
                    phone.Text = "555123000";
                    start.PerformClick();
                    Assert.Contains("Please specify a valid 10 digit US phone number.", shown);

                    phone.Text = "5551230001";
                    live.Text = "../../NoSuchMessage.wav";
                    start.PerformClick();
                    Assert.Contains("You must specify a valid filename for the live answer!", shown);
                }
                // A refused start must leave no lock taken and the panel enabled.
                Assert.Equal(0, OutboundIVRUI.LockCount);
                Assert.True(panel.Enabled);
                live.Text = "../../Live.Wav";
            });
        }

        /// <summary>
        /// The last value is the file expected to play, or null for none. A human (0001) or a fax
        /// (0005) gets the human message, and a machine (0002) gets the machine message, or nothing
        /// when there is none. Busy (0003) plays nothing.
        /// </summary>
        [Theory]
        [InlineData("15551230001", "Goodbye.wav", "Dialing.wav", "Goodbye.wav")]
        [InlineData("15551230005", "Goodbye.wav", "Dialing.wav", "Goodbye.wav")]
        [InlineData("15551230002", "Goodbye.wav", "Dialing.wav", "Dialing.wav")]
        [InlineData("15551230002", "Goodbye.wav", null, null)]
        [InlineData("15551230003", "Goodbye.wav", "Dialing.wav", null)]
        public void EachDialResultGetsItsMessageAndTheLockCountReturnsToZero(string number, string human, string machine, string played)
        {
            Ui.Run(sampler =>
            {
                LogIn(sampler, 2);
                int mark = Ui.Mark();
                // The script runs directly on this thread, not through the panel, so SignalLock
                // takes the lock first; afterwards the count must be 0 and the control unlocked.
                OutboundIVR script = new OutboundIVR(Sampler.TelephonyServer);
                script.NumberToCall = number;
                script.HumanMessage = "../../" + human;
                script.MachineMessage = machine == null ? null : "../../" + machine;
                OutboundIVRUI.SignalLock(this);
                script.RunScript();

                string log = Ui.Since(mark);
                Assert.Equal(played == null ? 0 : 1, Count(log, "Playing '"));
                if (played != null) Assert.Contains("Playing '../../" + played + "'", log);
                Assert.Equal(0, OutboundIVRUI.LockCount);
                Assert.False(OutboundIVRUI.ControlLocked);
            });
        }

        [Fact]
        public void RecordAndSelectFillTheMessageBoxes()
        {
            Ui.Run(sampler =>
            {
                // A unique temp path keeps the record checks from seeing a file left by another
                // run.
                string file = Path.Combine(Path.GetTempPath(), "rec" + Guid.NewGuid().ToString("N") + ".wav");
                Ui.ShowTab(sampler, 2);
                OutboundIVRUI panel = Ui.Find<OutboundIVRUI>(sampler, "outboundIVRUI1");
                TextBox live = Ui.Find<TextBox>(panel, "txtLiveAnswer");
                List<string> shown = new List<string>();

                // Not logged in, the dialog says so and records nothing.
                using (Ui.OnModal(dialog =>
                {
                    using (Ui.CloseMessageBoxes(shown))
                    {
                        Ui.Find<TextBox>(dialog, "txtFilename").Text = file;
                        Ui.Find<TextBox>(dialog, "txtPhone").Text = "15551230001";
                        Ui.Find<Button>(dialog, "butRecord").PerformClick();
                    }
                    Ui.Find<Button>(dialog, "butCancel").PerformClick();
                }))
                {
                    // This click opens a modal dialog, so it returns only after the OnModal
                    // callback has worked the dialog and closed it.
                    Ui.Find<Button>(panel, "butLiveAnswerRecord").PerformClick();
                }
                Assert.Contains("You must log into the telephony server first!", shown);
                Assert.False(File.Exists(file));

                LogIn(sampler, 2);
                TextBox machine = Ui.Find<TextBox>(panel, "txtAnsweringMachine");
                // Each pair names the panel button that opens the record dialog and the number to
                // record from. After OK, the path must be in the matching text box, and the file
                // must be larger than 44 bytes, the size of a bare WAV header.
                foreach (string[] step in new[] { new[] { "butLiveAnswerRecord", "15551230001" }, new[] { "butAnsweringMachineRecord", "15551230002" } })
                {
                    using (Ui.OnModal(dialog =>
                    {
                        Ui.Find<TextBox>(dialog, "txtFilename").Text = file;
                        Ui.Find<TextBox>(dialog, "txtPhone").Text = step[1];
                        Ui.Find<Button>(dialog, "butRecord").PerformClick();
                        Ui.Find<Button>(dialog, "butOK").PerformClick();
                    }))
                    {
                        Ui.Find<Button>(panel, step[0]).PerformClick();
                    }
                    Assert.Equal(file, step[0] == "butLiveAnswerRecord" ? live.Text : machine.Text);
                    Assert.True(new FileInfo(file).Length > 44);
                    // Deleted so that the next step records to the same path from scratch.
                    File.Delete(file);
                }

                // Made absolute, because the text box must end up holding exactly this path.
                string picked = Path.GetFullPath("../../Goodbye.wav");
                using (Ui.OnModal(dialog =>
                {
                    // Mono's file dialog: the editable box is the file name.
                    foreach (Control c in All(dialog))
                        if (c is ComboBox && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown) c.Text = picked;
                    // A second pass, so that Open is clicked only after the name box holds the
                    // path.
                    foreach (Control c in All(dialog))
                        if (c is Button && c.Text == "Open") ((Button)c).PerformClick();
                }))
                {
                    Ui.Find<Button>(panel, "butLiveAnswerSelect").PerformClick();
                }
                Assert.Equal(picked, live.Text);

                live.Text = "../../Live.Wav";
                machine.Text = "../../Machine.Wav";
            });
        }

        /// <summary>
        /// Depth-first, each parent before its children, reaching controls nested at any depth.
        /// </summary>
        static IEnumerable<Control> All(Control root)
        {
            foreach (Control c in root.Controls)
            {
                yield return c;
                foreach (Control d in All(c)) yield return d;
            }
        }

        [Fact]
        public void OutboundFaxSendsThePagesToAFaxAndFailsToAPerson()
        {
            Ui.Run(sampler =>
            {
                LogIn(sampler, 3);
                OutboundFaxUI panel = Ui.Find<OutboundFaxUI>(sampler, "outboundFaxUI1");
                int mark = Ui.Mark();
                // 0005 answers as a fax, so two pages go through; 0001 below is a human, so the
                // result is HumanDetected and no page is sent.
                panel.txtPhone.Text = "5551230005";
                panel.butCallMe.PerformClick();
                Assert.False(panel.Enabled);
                Ui.WaitFor(() => panel.Enabled, 30, "the fax panel to unlock");
                // Waiting for the finish line as well as the unlock makes sure the whole script's
                // output is in the log before it is read.
                Ui.WaitForLog(mark, "Outbound Fax Script Finished");
                string log = Ui.Since(mark);
                Assert.Contains("FaxStatus Pages Transferred: 1", log);
                Assert.Contains("FaxStatus Pages Transferred: 2", log);
                Assert.Contains("PageCount Is: 2", log);
                Assert.Contains("FaxResult Is: Success", log);

                mark = Ui.Mark();
                panel.txtPhone.Text = "5551230001";
                panel.butCallMe.PerformClick();
                Ui.WaitFor(() => panel.Enabled, 30, "the fax panel to unlock");
                Ui.WaitForLog(mark, "Outbound Fax Script Finished");
                log = Ui.Since(mark);
                Assert.Contains("The dial result for 15551230001 was: HumanDetected", log);
                Assert.Contains("FaxResult Is: NoFaxDevice", log);
                Assert.DoesNotContain("FaxStatus Pages Transferred", log);
            });
        }

        [Fact]
        public void EachPanelShowsItsDescriptionAndItsCode()
        {
            Ui.Run(sampler =>
            {
                // Each row gives the control's name, the class name that must appear in its code
                // box, and a phrase from its description box.
                string[][] panels =
                {
                    new[] { "inboundIVRUI1", "InboundIVR", "collects them up to the # key" },
                    new[] { "callingCardUI1", "CallingCard", "joins the two calls" },
                    new[] { "outboundIVRUI1", "OutboundIVR", "answering machine hears the machine message" },
                    new[] { "outboundFaxUI1", "OutboundFax", "Sample Test Fax.tif" },
                };
                foreach (string[] p in panels)
                {
                    Control panel = Ui.Find<Control>(sampler, p[0]);
                    Assert.Contains(p[2], Ui.Find<RichTextBox>(panel, "richTextBox1").Text);
                    Assert.Contains("Public Class " + p[1], Ui.Find<TextBox>(panel, "txtCode").Text);
                }
            });
        }
    }
}
