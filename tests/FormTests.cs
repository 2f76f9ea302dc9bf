/*
 * Drives the mbedRCPTest form through its private controls against an in-process Board and checks
 * the board's pin values, change log and object list, along with the form's label and buttons.
 * xUnit builds a new instance for each test. The constructor points the mbedURL setting at a fresh
 * port and starts a board there, and Dispose closes both. Each test must call open() before
 * touching controls, because Dispose disposes the form unconditionally. Some tests stop the board
 * partway through and start a new Board on the same url.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using mbedBoard;
using mbedRPC.Test.Properties;
using Xunit;

namespace mbedRPC.Test.Tests
{
    /// <summary>
    /// Each test opens the form against the board stand-in on its own port and works its controls as a user would.
    /// </summary>
    public class FormTests : IDisposable
    {
        /// <summary>
        /// Shared by all instances; Interlocked.Increment gives each instance the next port, so the
        /// first gets 18081.
        /// </summary>
        private static int port = 18080;
        private readonly string url = "http://localhost:" + Interlocked.Increment(ref port);
        private Board board;
        private mbedRCPTest form;

        public FormTests()
        {
            // Written before open() creates the form in this test.
            Settings.Default["mbedURL"] = url;
            // HttpListener prefixes must end in "/", which url lacks.
            board = new Board(url + "/");
            board.Start();
        }

        public void Dispose()
        {
            form.Dispose();
            board.Stop();
        }

        private void open()
        {
            form = new mbedRCPTest();
            form.Show();
            // Lets the shown form handle its pending messages before the test reads any control.
            Application.DoEvents();
        }

        private T control<T>(string name)
        {
            // Looks up the private instance field of that name; a wrong name makes GetField return
            // null, so GetValue throws.
            return (T)typeof(mbedRCPTest).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private string answer()
        {
            return control<Label>("labelAnswer").Text;
        }

        private string objects()
        {
            // The board answers "/rpc/" with its object names joined by spaces, or "" when there
            // are none.
            return new WebClient().DownloadString(url + "/rpc/");
        }

        /// <summary>
        /// Pumps the form's messages until its one-second timer has ticked.
        /// </summary>
        private void tick()
        {
            // 1.5 s outlasts a one-second interval; the timer fires only while messages are
            // pumped.
            for (DateTime end = DateTime.Now.AddSeconds(1.5); DateTime.Now < end; Thread.Sleep(20)) Application.DoEvents();
        }

        [Fact]
        public void StartShowsTheBoardAndMakesItsObjects()
        {
            open();
            Assert.EndsWith("is alive", answer());
            Assert.Equal(7, objects().Split(' ').Length);

            // Opens again with the board down; this half passes as long as no control action
            // throws.
            form.Dispose();
            board.Stop();
            open();
            Assert.Contains("not reachable", answer());
            control<CheckBox>("checkBoxLED1").Checked = true;
            control<Button>("btnAnalog").PerformClick();
            control<TrackBar>("trackBarAnalogOut").Value = 7;
        }

        [Fact]
        public void LedBoxesSwitchTheirLeds()
        {
            open();
            for (int led = 1; led <= 3; led++)
            {
                CheckBox box = control<CheckBox>("checkBoxLED" + led);
                box.Checked = true;
                Assert.Equal(1.0, board.Pin("LED" + led));
                box.Checked = false;
            }
            // Each check and uncheck logs exactly one write, in order.
            Assert.Equal(new[] { "LED1 = 1", "LED1 = 0", "LED2 = 1", "LED2 = 0", "LED3 = 1", "LED3 = 0" }, board.Changes);
        }

        [Fact]
        public void FlashAlternatesLed2And3FiveTimes()
        {
            open();
            Button flash = control<Button>("btnFlash");
            flash.PerformClick();
            string[] cycle = { "LED2 = 1", "LED3 = 0", "LED2 = 0", "LED3 = 1" };
            // Five four-write cycles plus two closing writes make 22 entries.
            Assert.Equal(Enumerable.Repeat(cycle, 5).SelectMany(c => c).Concat(new[] { "LED3 = 0", "LED2 = 0" }), board.Changes);
            Assert.True(flash.Enabled && control<Button>("btnExit").Enabled);
        }

        [Fact]
        public void AnalogWritesThreeQuarters()
        {
            open();
            control<Button>("btnAnalog").PerformClick();
            Assert.Equal(0.75, board.Pin("p18"));
        }

        [Fact]
        public void SliderSetsAnalogOutAndShowsTheVoltageReadBack()
        {
            open();
            control<TrackBar>("trackBarAnalogOut").Value = 7;
            // The board wires p19 to p18, so the read-back is 0.7, shown as 2.310 (0.7 × 3.3).
            Assert.Equal(0.7, board.Pin("p18"));
            Assert.Equal("2.310", control<TextBox>("textBoxVoltage").Text);
        }

        [Fact]
        public void PwmRampsLed4UpThenDownToDark()
        {
            open();
            control<Button>("btnPWM").PerformClick();
            // Every logged change here must be an LED4 write for the prefix cut to parse.
            double[] duty = board.Changes.Select(c => double.Parse(c.Substring("LED4 = ".Length), CultureInfo.InvariantCulture)).ToArray();
            int top = Array.IndexOf(duty, duty.Max());
            // A peak index from 2 to Length-3 forces at least two rises and two falls.
            Assert.InRange(top, 2, duty.Length - 3);
            for (int i = 1; i < duty.Length; i++) Assert.True(i <= top ? duty[i] > duty[i - 1] : duty[i] < duty[i - 1]);
            Assert.Equal(0.0, duty.Last());
        }

        [Fact]
        public void TimerWatchesTheBoardAndResetAsksAgain()
        {
            open();
            Button reset = control<Button>("btnReset");
            tick();
            Assert.False(reset.Enabled);
            board.Stop();
            tick();
            Assert.True(reset.Enabled);
            Assert.Contains("not reachable", answer());

            // The stopped board's listener is closed, so a new Board takes the same url.
            board = new Board(url + "/");
            board.Start();
            reset.PerformClick();
            tick();
            Assert.False(reset.Enabled);
            Assert.EndsWith("is alive", answer());

            // Opened while the board is down; after reset, a board started later must still
            // receive LED1's write.
            form.Dispose();
            board.Stop();
            open();
            tick();
            board = new Board(url + "/");
            board.Start();
            control<Button>("btnReset").PerformClick();
            control<CheckBox>("checkBoxLED1").Checked = true;
            Assert.Equal(1.0, board.Pin("LED1"));
        }

        [Fact]
        public void ExitDeletesTheObjectsAndCloses()
        {
            open();
            control<Button>("btnExit").PerformClick();
            Assert.Equal("", objects());
            Assert.True(form.IsDisposed);

            // With the board down, Exit must still dispose the form.
            board.Stop();
            open();
            control<Button>("btnExit").PerformClick();
            Assert.True(form.IsDisposed);
        }
    }
}
