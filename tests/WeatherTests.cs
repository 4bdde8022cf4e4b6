/*
 * Lays the weather and temperature images with contents that name them, starts a python3 server.py
 * process on a free local port and sets http_proxy to point at it, then checks the weather form
 * against the images it copies. WeatherSiteFixture does this once for the class, waits until the
 * port accepts connections, and kills the process in Dispose. Each test writes settings.ini,
 * builds Weather.Form1, calls its private handlers through reflection, and reads the files in the
 * Current folder and the form's label and text boxes. The only exception is the exit test, whose
 * second form reads the file that the first form wrote.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DorleTra.Tests
{
    // The weather icons, laid with contents that name them, and the weather site's stand-in reached by http_proxy.
    public class WeatherSiteFixture : IDisposable
    {
        public const string Settings = "/Program Files/DorleTra Weather/settings.ini";
        public const string Current = Device.Documents + "Weather Icons/Current/";
        /// <summary>
        /// The process is held so Dispose can kill it after the last test.
        /// </summary>
        private readonly Process site;

        public WeatherSiteFixture()
        {
            // Gives two-digit names "00" to "44", so code 7 becomes "07", as the tests expect.
            string[] codes = new string[45];
            for (int i = 0; i < 45; i++) codes[i] = i.ToString("00");
            Device.Lay(Device.Documents + "Weather Icons/", "icon", codes);
            // Adds the ten digits plus blank_number, degree and blank_degree images, which are the
            // names the temperature checks expect.
            Device.Lay(Device.Documents + "Weather Icons/Temperature Icons/", "temperature", "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "blank_number", "degree", "blank_degree");
            Directory.CreateDirectory(Current);
            Directory.CreateDirectory(Path.GetDirectoryName(Settings));

            int port = FreePort();
            // The working folder is the test output folder, where the server script is looked for.
            site = Process.Start(new ProcessStartInfo("python3", "server.py " + port) { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
            // The variable is set before any form is built.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
            // Tries at most 100 connections, 100 ms apart, so it waits about ten seconds at most.
            for (int i = 0; i < 100; i++)
            {
                try { new TcpClient("127.0.0.1", port).Close(); break; }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port; the listener is stopped again so the port
            // is released.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            site.Kill();
        }
    }

    public class WeatherTests : IClassFixture<WeatherSiteFixture>
    {
        private static Weather.Form1 Start(string location, string interval)
        {
            // Writes the two "key = value" lines the form reads, for example "update interval =
            // 15".
            File.WriteAllText(WeatherSiteFixture.Settings, "location = " + location + "\nupdate interval = " + interval + "\n");
            return new Weather.Form1();
        }

        private static void AssertCurrent(string icon, string t0, string t1, string t2, string degree)
        {
            string current = WeatherSiteFixture.Current;
            // Each file in Current is a copy of one laid image, named by its contents.
            Assert.Equal("icon " + icon, File.ReadAllText(current + "weather.png"));
            Assert.Equal("temperature " + t0, File.ReadAllText(current + "temp_0.png"));
            Assert.Equal("temperature " + t1, File.ReadAllText(current + "temp_1.png"));
            Assert.Equal("temperature " + t2, File.ReadAllText(current + "temp_2.png"));
            Assert.Equal("temperature " + degree, File.ReadAllText(current + "temp_degree.png"));
        }

        private static string LastUpdate(Weather.Form1 form)
        {
            return Device.Field<Label>(form, "label_LastUpdate").Text;
        }

        // An interval that is not a number of minutes above zero leaves the timer at its 30 minutes, at start and at each tick.
        [Theory]
        [InlineData("15", 15)]
        [InlineData("abc", 30)]
        [InlineData("0", 30)]
        public void StartReadsTheSavedSettings(string interval, int minutes)
        {
            using (Weather.Form1 form = Start("Paris, France", interval))
            {
                Assert.Equal("Paris, France", Device.Field<TextBox>(form, "textBox_Location").Text);
                Assert.Equal(interval, Device.Field<TextBox>(form, "textBox_UpdateInterval").Text);
                System.Windows.Forms.Timer timer = Device.Field<System.Windows.Forms.Timer>(form, "timer_Update");
                // An interval of 15 gives 900000 ms; "abc" and "0" give the 1800000 ms of 30
                // minutes.
                Assert.Equal(minutes * 60 * 1000, timer.Interval);
                Assert.True(timer.Enabled);
                // A tick must not change the interval that was read at start.
                Device.Call(form, "timer_Update_Tick", null, EventArgs.Empty);
                Assert.Equal(minutes * 60 * 1000, timer.Interval);
            }
        }

        [Fact]
        public void TimerAndUpdateNowFetchTheWeather()
        {
            using (Weather.Form1 form = Start("Paris, France", "30"))
            {
                Device.Call(form, "timer_Update_Tick", null, EventArgs.Empty);
                // The temperature fills three digit slots from the right, so 54 shows as blank, 5,
                // 4 and 102 shows as 1, 0, 2.
                AssertCurrent("07", "blank_number", "5", "4", "degree");
                DateTime updated;
                // The text after "Last Update: " must parse as a time, and the label is shown if
                // it does not.
                Assert.True(DateTime.TryParse(LastUpdate(form).Substring("Last Update: ".Length), out updated), LastUpdate(form));

                // Update Now uses the text box as it is now, not the location saved in
                // settings.ini.
                Device.Field<TextBox>(form, "textBox_Location").Text = "94043";
                Device.Call(form, "menuItem_Menu_UpdateNow_Click", null, EventArgs.Empty);
                AssertCurrent("12", "1", "0", "2", "degree");
            }
        }

        [Theory]
        [InlineData("Atlantis, Nowhere", "00", "Location not found")]
        [InlineData("Tromso, Norway", "22", "Error retrieving temperature")]
        public void APageWithoutTheWeatherShowsWhatIsMissing(string location, string icon, string message)
        {
            using (Weather.Form1 form = Start(location, "30"))
            {
                Device.Call(form, "menuItem_Menu_UpdateNow_Click", null, EventArgs.Empty);
                // With no weather on the page, all three digits are blank and the degree sign
                // gives way to blank_degree.
                AssertCurrent(icon, "blank_number", "blank_number", "blank_number", "blank_degree");
                Assert.Equal("Last Update: " + message, LastUpdate(form));
            }
        }

        [Fact]
        public void NoConnectionShowsOvercastAndABlankTemperature()
        {
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // Points the default proxy at a port that was found free and has nothing started on
            // it, so no connection can be made.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + WeatherSiteFixture.FreePort());
            try
            {
                using (Weather.Form1 form = Start("Paris, France", "30"))
                {
                    Device.Call(form, "menuItem_Menu_UpdateNow_Click", null, EventArgs.Empty);
                    AssertCurrent("00", "blank_number", "blank_number", "blank_number", "blank_degree");
                    Assert.Equal("Last Update: Could not establish connection", LastUpdate(form));
                }
            }
            finally
            {
                // Restores the proxy so the later tests reach the server again.
                WebRequest.DefaultWebProxy = proxy;
            }
        }

        [Fact]
        public void ExitSavesTheSettingsForTheNextStart()
        {
            using (Weather.Form1 form = Start("Paris, France", "30"))
            {
                Device.Field<TextBox>(form, "textBox_Location").Text = "94043";
                Device.Field<TextBox>(form, "textBox_UpdateInterval").Text = "45";
                Device.Call(form, "menuItem_Menu_Exit_Click", null, EventArgs.Empty);
            }
            // Line endings are made uniform so the check holds for both "\r\n" and "\n".
            Assert.Equal("location = 94043\nupdate interval = 45\n", File.ReadAllText(WeatherSiteFixture.Settings).Replace("\r\n", "\n"));
            // This form is built without writing settings first, so it reads what Exit saved.
            using (Weather.Form1 form = new Weather.Form1())
            {
                Assert.Equal("94043", Device.Field<TextBox>(form, "textBox_Location").Text);
                Assert.Equal(45 * 60 * 1000, Device.Field<System.Windows.Forms.Timer>(form, "timer_Update").Interval);
            }
        }

        [Theory]
        [InlineData("Paris, France", "France/Paris")]
        [InlineData(" 94043 ", "94043")]
        public void ParseLocationTextBoxGivesThePartOfTheUrl(string location, string expected)
        {
            using (Weather.Form1 form = Start("Paris, France", "30"))
            {
                Device.Field<TextBox>(form, "textBox_Location").Text = location;
                // The location is trimmed, and "City, Country" becomes "Country/City".
                Assert.Equal(expected, form.ParseLocationTextBox());
            }
        }
    }
}
