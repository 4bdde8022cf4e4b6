/*
 * Shows the time through three TimeComponent image slots and asks the shell to reload plugin data
 * after each redraw. The constructor builds the slots, draws once, starts the one-minute timer and
 * watches the current-application property. Every fifth minute tick reads the backlight; if it is
 * off, the minute timer gives way to a 500 ms poll that redraws and restarts the minute timer once
 * the light is back. Application changes can also restart or stop the minute timer, and the form
 * minimizes itself whenever it paints or gains focus.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.WindowsMobile.Status;
using System.Timers;

namespace HtcClockWidget
{
    using DorleTra_Clock.Properties;
    using System.Threading;

    public partial class Form1 : Form
    {
        #region variables
        /// <summary>
        /// Ticks every 60 s; enable it through timer_ClockUpdate_Enable so the tick counter
        /// restarts from zero.
        /// </summary>
        private System.Windows.Forms.Timer timer_ClockUpdate;
        /// <summary>
        /// Ticks every 500 ms, and is only enabled when a minute tick finds the backlight off.
        /// </summary>
        private System.Windows.Forms.Timer timer_BacklightCheck;

        private TimeComponent Hour;
        private TimeComponent Minute_0;
        private TimeComponent Minute_1;
        /// <summary>
        /// States written by GetDevicePower; BacklightOn treats only D4 as off.
        /// </summary>
        private enum DevicePowerState
        {
            Unspecified = -1,
            D0 = 0,
            D1 = 1,
            D2 = 2,
            D3 = 3,
            D4 = 4
        }
        private const int POWER_NAME = 1;

        private SystemState activeApplicationState;

        private const int SW_MINIMIZED = 6;

        /// <summary>
        /// Minute ticks since the timer was last enabled or the backlight last read on, so the
        /// check runs about every five minutes.
        /// </summary>
        private int clockUpdateCounter;

        /// <summary>
        /// Class id passed to SHOnPluginDataChange by RefreshScreen.
        /// </summary>
        private static System.Guid guid = new System.Guid("{E9267CAB-02EE-4f37-8216-6BF6A8FF5A71}");
        #endregion

        #region imports
        [DllImport("coredll.dll")]
        private static extern int GetDevicePower(string pvDevice,
                   int dwDeviceFlags, ref DevicePowerState DeviceState);

        [DllImport("aygshell.dll")]
        public static extern uint SHOnPluginDataChange(ref System.Guid clsid);

        [DllImport("coredll.dll")]
        private static extern int ShowWindow(IntPtr hWnd, int nCmdShow);
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Each TimeComponent moves files when constructed, so all three must exist before
        /// UpdateClock calls Update on them.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            // HOURS
            Hour = new TimeComponent(
                fldPath:        @"/My Documents/DorleTra/Clock Icons/Hour/",
                currPath:       @"/My Documents/DorleTra/Clock Icons/Hour/current.png",
                imgCount:       24,
                tType:          "Hour"
            );
            
            // MINUTES
            Minute_0 = new TimeComponent(
                fldPath:        @"/My Documents/DorleTra/Clock Icons/Minute_0/",
                currPath:       @"/My Documents/DorleTra/Clock Icons/Minute_0/current.png",
                imgCount:       (60/10),
                tType:          "Minute_0"
            );

            Minute_1 = new TimeComponent(
                fldPath:        @"/My Documents/DorleTra/Clock Icons/Minute_1/",
                currPath:       @"/My Documents/DorleTra/Clock Icons/Minute_1/current.png",
                imgCount:       10,
                tType:          "Minute_1"
            );

            // Draws now instead of waiting up to a minute for the first tick.
            UpdateClock();
            timer_ClockUpdate_Enable();
            activeApplicationState = new SystemState(SystemProperty.CurrentApplication);
            activeApplicationState.Changed += new ChangeEventHandler(activeApplicationState_Changed);
        }
        
        #region DateTime
        void timer_ClockUpdate_Enable()
        {
            this.timer_ClockUpdate.Enabled = true;
            this.clockUpdateCounter = 0;
        }

        private void timer_ClockUpdate_Tick(object sender, EventArgs e)
        {   
            UpdateClock();
            clockUpdateCounter++;
            // Ticks 1 to 4 only redraw; on tick 5 a lit backlight resets the count to 0, while a
            // dark one stops this timer and starts the poll.
            if (clockUpdateCounter >= 5)
            {
                if (BacklightOn())
                {
                    this.clockUpdateCounter = 0;
                }
                else
                {
                    this.timer_ClockUpdate.Enabled = false;
                    this.timer_BacklightCheck.Enabled = true;
                }
            }
        }

        private void UpdateClock()
        {
            DateTime dt = DateTime.Now;
            Hour.Update(dt);
            Minute_0.Update(dt);
            Minute_1.Update(dt);
            RefreshScreen();
        }

        private void timer_BacklightCheck_Tick(object sender, EventArgs e)
        {
            if (BacklightOn())
            {
                this.UpdateClock();
                this.timer_BacklightCheck.Enabled = false;
                this.timer_ClockUpdate_Enable();
            }
        }

        /// <summary>
        /// If GetDevicePower does not write state, it keeps its D0 start value and the light is
        /// reported as on.
        /// </summary>
        private bool BacklightOn()
        {
            DevicePowerState state = DevicePowerState.D0;
            GetDevicePower(@"BKL1:", POWER_NAME, ref state);
            if (state.ToString()== "D4")
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// A character with code 27 at the end of the current application name redraws and restarts
        /// the minute timer; one at the start stops it; otherwise nothing changes.
        /// </summary>
        private void activeApplicationState_Changed(object sender, ChangeEventArgs args)
        {
            string activeApp = (SystemState.GetValue(SystemProperty.CurrentApplication)).ToString();
            if (activeApp[activeApp.Length - 1] == 27)
            {
                this.UpdateClock();
                this.timer_ClockUpdate_Enable();
            }
            else
            {
                if (activeApp[0] == 27)
                {
                    this.timer_ClockUpdate.Enabled = false;
                }
            }
        }
        #endregion

        /// <summary>
        /// Called after every UpdateClock so the shell reloads the swapped images.
        /// </summary>
        public static void RefreshScreen()
        {
            SHOnPluginDataChange(ref guid);
        }

        public void HideForm()
        {
            ShowWindow(this.Handle, SW_MINIMIZED);
        }

        /// <summary>
        /// Paint and focus both re-minimize the window, so it does not stay on screen.
        /// </summary>
        private void Form1_GotFocus(object sender, System.EventArgs e)
        {
            HideForm();
        }

        private void Form1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            HideForm();
        }
    }
}
