/*
 * Builds the clock's three icon folders, starts one Form1 on them and checks what its start,
 * minute ticks, backlight checks and foreground changes do to the images and timers. ClockFixture
 * lays Hour, Minute_0 and Minute_1 with numbered images whose contents name them, moves slot 1
 * into current.png, and records Started just before building the form. xUnit builds that fixture
 * once and shares it with every ClockTests test, so the form and its timers carry over between
 * tests, and each test that stops the minute timer starts it again before it ends.
 * TimeComponentTests works on one TimeComponent at a time in a fresh temporary folder.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using HtcClockWidget;
using Microsoft.WindowsMobile.Status;
using Xunit;

namespace DorleTra.Tests
{
    // DorleTra Clock as Program.Main starts it, on folders left by an earlier run (slot 1 moved to current.png).
    public class ClockFixture : IDisposable
    {
        /// <summary>
        /// A single form is shared by all ClockTests tests, so the BKL1_POWER value and timer
        /// states one test leaves behind are what the next test starts from.
        /// </summary>
        public readonly Form1 Form;
        public readonly DateTime Started;

        public ClockFixture()
        {
            // Each pair is a folder name and its number of digit images: 24 hours, 6 tens of
            // minutes and 10 ones of minutes.
            foreach (string[] folder in new[] { new[] { "Hour", "24" }, new[] { "Minute_0", "6" }, new[] { "Minute_1", "10" } })
            {
                string path = Device.Documents + "Clock Icons/" + folder[0] + "/";
                Device.Lay(path, folder[0], Device.Numbers(int.Parse(folder[1])));
                // Unless the started digit is 1, the empty slot 1 and the wrong current.png must
                // both be put right by Form1's start for AssertShowsStartTime to pass.
                File.Move(path + "1.png", path + "current.png");
            }
            // The checks compare with the time the clock started at: stay within one minute.
            while (DateTime.Now.Second > 45) Thread.Sleep(1000);
            // With the second at 45 or below, Started and the form's first reading fall in the
            // same minute if the checks run within 14 seconds; at 10:59:50 the loop waits until
            // 11:00:00.
            Started = DateTime.Now;
            Form = new Form1();
        }

        public void Dispose()
        {
            Form.Dispose();
        }
    }

    public class ClockTests : IClassFixture<ClockFixture>
    {
        private readonly ClockFixture clock;

        public ClockTests(ClockFixture clock)
        {
            this.clock = clock;
        }

        // current.png holds the image of the digit; every other numbered image stands in its own slot.
        internal static void AssertShows(string folder, string tag, int count, int digit)
        {
            // Only the digit's own slot is empty; for hour 7, files 0 to 6 and 8 to 23 exist and
            // 7.png does not.
            for (int i = 0; i < count; i++)
                Assert.Equal(i != digit, File.Exists(folder + i + ".png"));
            // Comparing contents catches images put back into the wrong slot, which a check of
            // existence alone would miss.
            for (int i = 0; i < count; i++)
                if (i != digit) Assert.Equal(tag + " " + i, File.ReadAllText(folder + i + ".png"));
            Assert.Equal(tag + " " + digit, File.ReadAllText(folder + "current.png"));
        }

        private void AssertShowsStartTime()
        {
            string icons = Device.Documents + "Clock Icons/";
            AssertShows(icons + "Hour/", "Hour", 24, clock.Started.Hour);
            // A minute of 42 gives digit 4 in Minute_0 and digit 2 in Minute_1.
            AssertShows(icons + "Minute_0/", "Minute_0", 6, clock.Started.Minute / 10);
            AssertShows(icons + "Minute_1/", "Minute_1", 10, clock.Started.Minute % 10);
        }

        private bool Running(string timer)
        {
            // The timers are private fields of the form, read here by name through reflection.
            return Device.Field<System.Windows.Forms.Timer>(clock.Form, timer).Enabled;
        }

        [Fact]
        public void StartShowsThePresentTime()
        {
            AssertShowsStartTime();
            Assert.True(Running("timer_ClockUpdate"));
        }

        [Fact]
        public void MinuteUpdatesPauseAfterFiveTicksWithTheBacklightOff()
        {
            // These five ticks run before this test sets BKL1_POWER to 4, and the minute timer
            // keeps running.
            for (int i = 0; i < 5; i++) Device.Call(clock.Form, "timer_ClockUpdate_Tick", null, EventArgs.Empty);
            Assert.True(Running("timer_ClockUpdate"));

            Environment.SetEnvironmentVariable("BKL1_POWER", "4");
            // The four ticks after the change leave the timer on, so the five earlier ticks do not
            // count toward the pause.
            for (int i = 0; i < 4; i++) Device.Call(clock.Form, "timer_ClockUpdate_Tick", null, EventArgs.Empty);
            Assert.True(Running("timer_ClockUpdate"));
            Device.Call(clock.Form, "timer_ClockUpdate_Tick", null, EventArgs.Empty);
            Assert.False(Running("timer_ClockUpdate"));
            Assert.True(Running("timer_BacklightCheck"));
            // While BKL1_POWER stays at 4, a backlight check leaves the check timer running.
            Device.Call(clock.Form, "timer_BacklightCheck_Tick", null, EventArgs.Empty);
            Assert.True(Running("timer_BacklightCheck"));

            Environment.SetEnvironmentVariable("BKL1_POWER", "0");
            // Once BKL1_POWER is 0, one check stops the check timer, restarts the minute timer,
            // and the images still show the start time.
            Device.Call(clock.Form, "timer_BacklightCheck_Tick", null, EventArgs.Empty);
            Assert.False(Running("timer_BacklightCheck"));
            Assert.True(Running("timer_ClockUpdate"));
            AssertShowsStartTime();
        }

        [Fact]
        public void FollowsTheForegroundApplication()
        {
            // SetValue raises Changed on this thread, so the form has already reacted when the
            // next assert runs.
            SystemState.SetValue(SystemProperty.CurrentApplication, "\u001bDorleTra Weather");
            Assert.False(Running("timer_ClockUpdate"));
            SystemState.SetValue(SystemProperty.CurrentApplication, "Today\u001b");
            Assert.True(Running("timer_ClockUpdate"));
            AssertShowsStartTime();
        }
    }

    public class TimeComponentTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own random folder,
        /// which Dispose deletes.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + "/";

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private TimeComponent Start(string type, int count)
        {
            Device.Lay(folder + type + "/", type, Device.Numbers(count));
            return new TimeComponent(folder + type + "/", folder + type + "/current.png", count, type);
        }

        [Fact]
        public void UpdateSwapsInTheHourAndMinuteDigits()
        {
            TimeComponent hour = Start("Hour", 24), tens = Start("Minute_0", 6), ones = Start("Minute_1", 10);
            // After 23:59, the next time 0:05 makes each component move its top digit back into
            // its slot and swap in 0; 10:40 then changes all three again.
            foreach (int[] time in new[] { new[] { 23, 59 }, new[] { 0, 5 }, new[] { 10, 40 } })
            {
                DateTime dt = new DateTime(2026, 12, 10, time[0], time[1], 30);
                hour.Update(dt);
                tens.Update(dt);
                ones.Update(dt);
                ClockTests.AssertShows(folder + "Hour/", "Hour", 24, time[0]);
                ClockTests.AssertShows(folder + "Minute_0/", "Minute_0", 6, time[1] / 10);
                ClockTests.AssertShows(folder + "Minute_1/", "Minute_1", 10, time[1] % 10);
            }
        }

        [Fact]
        public void StartPutsALeftOverCurrentBackInItsSlot()
        {
            Device.Lay(folder, "Minute_1", Device.Numbers(10));
            // Slot 7 is left empty and current.png holds the image for 7, as after a run that
            // ended at digit 7.
            File.Move(folder + "7.png", folder + "current.png");
            new TimeComponent(folder, folder + "current.png", 10, "Minute_1");
            // Construction alone moves the 7 image back into its slot and puts digit 0 in
            // current.png.
            ClockTests.AssertShows(folder, "Minute_1", 10, 0);
        }
    }
}
