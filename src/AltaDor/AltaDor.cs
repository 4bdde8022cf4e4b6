using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;

namespace Weather
{
	static class Program
	{
		[MTAThread]
		static void Main()
		{
			Application.Run(new Form1());
		}
	}
	public class Form1 : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.Timer timer_Update;
		private System.Windows.Forms.MenuItem menuItem_Hide;
		private System.Windows.Forms.MenuItem menuItem_Menu;
		private System.Windows.Forms.TextBox textBox_Location;
		private System.Windows.Forms.TextBox textBox_UpdateInterval;
		private System.Windows.Forms.Label label_Location;
		private System.Windows.Forms.Label label_UpdateInterval;
		private System.Windows.Forms.Label label_LastUpdate;
		private System.Windows.Forms.MenuItem menuItem_Menu_Exit;
		private System.Windows.Forms.MenuItem menuItem_Menu_UpdateNow;
		
		[DllImport("coredll.dll")]
		private static extern int ShowWindow(System.IntPtr hWnd, int nCmdShow);
		private const int SW_MINIMIZED = 6;
		private delegate void ControlUpdater(Control c, string s);

		[DllImport("aygshell.dll")]
		public static extern uint SHOnPluginDataChange(ref Guid clsid);
		
		public Form1()
		{
			InitializeComponent();
			// Invoke needs the window handle to exist; without this call the Invoke calls below
			// throw, since the form is not yet shown.
			this.CreateHandle();

			//read settings.ini file
			//the location entry must be of the form: location = City, Country
			//the update interval must be an integer number and represents the number of minutes between auto-updates
			//no text entry in the settings.ini file should begin with the characters 'location' or 'update interval'
			FileStream settingsFile = new FileStream("/Program Files/DorleTra Weather/settings.ini", FileMode.OpenOrCreate, FileAccess.Read);
			// The file above is opened with OpenOrCreate, so on a first run an empty file is made,
			// nothing matches and the designer defaults stay.
			StreamReader settingsReader = new StreamReader(settingsFile);
			string settingsLine = settingsReader.ReadLine();
			while (settingsLine != null)
			{
				// A matched line must contain '='; only the text between the first and any second
				// '=' is kept.
				if (settingsLine.Trim().StartsWith("location"))
				{
					ControlUpdater d = new ControlUpdater(UpdateControl);
					this.Invoke(d, new object[] { this.textBox_Location, settingsLine.Split('=')[1].Trim() });
				}
				else if (settingsLine.Trim().StartsWith("update interval"))
				{
					ControlUpdater d = new ControlUpdater(UpdateControl);
					this.Invoke(d, new object[] { this.textBox_UpdateInterval, settingsLine.Split('=')[1].Trim() });
					int minutes;
					// The interval is in milliseconds: 15 minutes gives 900000. Text that is not a
					// whole number above zero leaves the previous interval.
					if (int.TryParse(textBox_UpdateInterval.Text, out minutes) && minutes > 0)
						timer_Update.Interval = minutes * 60 * 1000;
				}
				settingsLine = settingsReader.ReadLine();
			}
			settingsReader.Close();
			settingsFile.Close();

			// Enabled only after the settings are read, so the first tick uses the saved interval.
			timer_Update.Enabled = true;
		}

		//make the form disappear
		public void HideForm()
		{
			ShowWindow(this.Handle, SW_MINIMIZED);
		}

		//reload all icons so the screen will refresh and display newely copied weather icons
		public static void RefreshScreen()
		{
			Guid pClsid = new Guid("{E9267CAB-02EE-4f37-8216-6BF6A8FF5A71}");  //128 icon
            SHOnPluginDataChange(ref pClsid);
		}

		//go to *WEATHER SERVICE URL* and update all weather images
		private void timer_Update_Tick(object sender, EventArgs e)
		{
			//set autoupdate interval
			int minutes;
			// Read again on every tick, so an interval typed into the box takes effect from this
			// tick on.
			if (int.TryParse(textBox_UpdateInterval.Text, out minutes) && minutes > 0)
				timer_Update.Interval = minutes * 60 * 1000;
			//update weather
			UpdateWeather("http://www.accuweather.com/us/" + ParseLocationTextBox() + "/city-weather-forecast.asp");
			//refresh screen
			RefreshScreen();
		}

		private void menuItem_Hide_Click(object sender, EventArgs e)
		{
			HideForm();
		}

		private void menuItem_Menu_UpdateNow_Click(object sender, EventArgs e)
		{
			ControlUpdater d = new ControlUpdater(UpdateControl);
			// ParseLocationTextBox turns "Paris, France" into
			// ".../us/France/Paris/city-weather-forecast.asp"; text without a comma, such as a
			// zip, is only trimmed.
			this.Invoke(d, new object[] { this.label_LastUpdate, "Last Update: Updating..." });
			//update weather - do not refresh screen as to not cause any confusion with the autoupdater
			UpdateWeather("http://www.accuweather.com/us/" + ParseLocationTextBox() + "/city-weather-forecast.asp");
		}

		private void menuItem_Menu_Exit_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		//scan the location text box and return a complementing string that will later be attached to the url
		public string ParseLocationTextBox()
		{
			//location in the form city, country
			if (textBox_Location.Text.IndexOf(',') != -1)
				return textBox_Location.Text.Split(',')[1].Trim() + "/" + textBox_Location.Text.Split(',')[0].Trim();
			//location is simply a zip code or some other city naming convention
			else
				return textBox_Location.Text.Trim();
		}

		//update weather to state of 'weatherServiceUrl'
		public void UpdateWeather(string weatherServiceUrl)
		{
			// Both stay null unless their line is found in the page; a null icon path means the
			// location was not found.
			string iconPath = null;
			string currentTemp = null;

			//read page from 'weatherServiceUrl'
			HttpWebRequest weatherRequest = (HttpWebRequest)WebRequest.Create(weatherServiceUrl);
			weatherRequest.Method = "GET";
			HttpWebResponse response;
			try
			{
				// GetResponse also throws for an error status, so a page answering with an error
				// shows this message too.
				response = (HttpWebResponse)weatherRequest.GetResponse();
			}
			catch
			{
				//could not send request; invalid url or no internet connection
				this.UpdateCurrentWeatherIcon(weatherIconsPath + "00.png"); //show overcast icon
				this.UpdateCurrentTemperatureIcons("bbb");                  //show blank temperature
				ControlUpdater d = new ControlUpdater(UpdateControl);
				this.Invoke(d, new object[] { this.label_LastUpdate, "Last Update: Could not establish connection" });
				return;
			}
			Stream responseStream = response.GetResponseStream();
			StreamReader reader = new StreamReader(responseStream);

			string line = reader.ReadLine();
			while (line != null)
			{
				if (line.Trim().StartsWith("var adWeaIconCurr"))
				{
					// The two characters before the closing '";' are the icon code: a line ending
					// in "07"; names 07.png.
					iconPath = weatherIconsPath + line.Substring(line.IndexOf("\";") - 2, 2) + ".png";
				}
				else if (line.Trim().StartsWith("<div class=\"info\"> <span class=\"cond\">"))
				{
					// 21 is the length of <strong class="temp">; the temperature is the text from
					// there to the degree span, e.g. "54".
					int start = line.IndexOf("<strong class=\"temp\">") + 21;
					currentTemp = line.Substring(start, line.IndexOf("<span>&deg;</span>") - start);
					// Reading stops here, so the icon line is only seen when it comes before the
					// temperature line.
					break;
				}
				line = reader.ReadLine();
			}
			reader.Close();
			if(iconPath != null)     //valid url; facts were retrieved
			{
				this.UpdateCurrentWeatherIcon(iconPath);                          //display appropriate weather icon
				if (currentTemp != null)                      
					this.UpdateCurrentTemperatureIcons(currentTemp);                  //display appropriate temperature icons
				else
				{
					this.UpdateCurrentTemperatureIcons("bbb");                        //display blank temperature icons
					ControlUpdater d = new ControlUpdater(UpdateControl);
					this.Invoke(d, new object[] { this.label_LastUpdate, "Last Update: Error retrieving temperature" });
				}
			}
			else                     //invalid url; could not retrieve city weather
			{
				this.UpdateCurrentWeatherIcon(weatherIconsPath + "00.png"); //show overcast icon
				this.UpdateCurrentTemperatureIcons("bbb");                  //show blank temperature
				ControlUpdater d = new ControlUpdater(UpdateControl);
				this.Invoke(d, new object[] { this.label_LastUpdate, "Last Update: Location not found" });
			}
		}

		//update current_weather icon to state of given picture
		public void UpdateCurrentWeatherIcon(string sourcePath)
		{
			ControlUpdater d = new ControlUpdater(UpdateControl);
			// The time is stamped first; callers set their error messages after this call, so
			// those messages are not overwritten.
			this.Invoke(d, new object[] { this.label_LastUpdate, "Last Update: " + DateTime.Now });

			//copy from appropriate weather icon to current_weather icon
			try
			{
				File.Copy(sourcePath, currentWeatherIconPath, true);
			}
			catch
			{
				//specified weather icon could not be found in weatherIconPath
				ControlUpdater d2 = new ControlUpdater(UpdateControl);
				this.Invoke(d2, new object[] { this.label_LastUpdate, "Last Update: Could not find icon file" });
				try
				{
					File.Copy(weatherIconsPath + "00.png", currentWeatherIconPath, true);
				}
				catch
				{
					//the icon does not exist
					return;
				}
			}
		}

		//update current_temperature icon to state of given temperature
		public void UpdateCurrentTemperatureIcons(string currentTemp)
		{
			//pad front with blank icons if necessary
			currentTemp = currentTemp.PadLeft(3, 'b');
			// 'b' marks a blank slot: "54" becomes "b54", "5" becomes "bb5". Only the first three
			// characters are drawn.
			try
			{
				for (int i = 0; i < 3; i++)
				{
					if (currentTemp[i] != 'b')
					{
						//copy numeric currentTemp icons to current_temperature icons
						File.Copy(tempIconsPath + currentTemp[i] + ".png", currentTempIconPath + "temp_" + i + ".png", true);
					}
					else
					{
						//copy blank_number icons to current_temperature icons
						File.Copy(tempIconsPath + "blank_number.png", currentTempIconPath + "temp_" + i + ".png", true);
					}
				}
				// The degree sign shows only when the last slot holds a digit, so "bbb" blanks it
				// too.
				if (currentTemp[2] != 'b')
				{
					//copy degree icon to current_temperature degree icon
					File.Copy(tempIconsPath + "degree.png", currentTempIconPath + "temp_degree.png", true);
				}
				else
				{
					//copy blank_degree to current_temperature degree icon
					File.Copy(tempIconsPath + "blank_degree.png", currentTempIconPath + "temp_degree.png", true);
				}
			}
			catch
			{
				//specified weather icon could not be found in weatherIconPath
				ControlUpdater d2 = new ControlUpdater(UpdateControl);
				this.Invoke(d2, new object[] { this.label_LastUpdate, "Last Update: Could not find icon file" });
				//show blank icons
				try
				{
					File.Copy(tempIconsPath + "blank_number.png", currentTempIconPath + "temp_0.png", true);
					File.Copy(tempIconsPath + "blank_number.png", currentTempIconPath + "temp_1.png", true);
					File.Copy(tempIconsPath + "blank_number.png", currentTempIconPath + "temp_2.png", true);
					File.Copy(tempIconsPath + "blank_degree.png", currentTempIconPath + "temp_degree.png", true);
				}
				catch
				{
					//the icon does not exist
					return;
				}
			}
		}

		private void UpdateControl(Control c, string s)
		{
			c.Text = s;
		}

		private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			//write settings to settings.ini file
			FileStream settingsFile = new FileStream("/Program Files/DorleTra Weather/settings.ini", FileMode.Create, FileAccess.Write);
			// The file, emptied by FileMode.Create above, gets the two lines the constructor reads
			// back; the interval is saved as typed.
			StreamWriter settingsWriter = new StreamWriter(settingsFile);
			settingsWriter.WriteLine("location = " + textBox_Location.Text);
			settingsWriter.WriteLine("update interval = " + textBox_UpdateInterval.Text);
			settingsWriter.Close();
			settingsFile.Close();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem_Hide = new System.Windows.Forms.MenuItem();
			this.menuItem_Menu = new System.Windows.Forms.MenuItem();
			this.menuItem_Menu_UpdateNow = new System.Windows.Forms.MenuItem();
			this.menuItem_Menu_Exit = new System.Windows.Forms.MenuItem();
			this.timer_Update = new System.Windows.Forms.Timer();
			this.textBox_Location = new System.Windows.Forms.TextBox();
			this.textBox_UpdateInterval = new System.Windows.Forms.TextBox();
			this.label_Location = new System.Windows.Forms.Label();
			this.label_UpdateInterval = new System.Windows.Forms.Label();
			this.label_LastUpdate = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.menuItem_Hide);
			this.mainMenu1.MenuItems.Add(this.menuItem_Menu);
			// 
			// menuItem_Hide
			// 
			this.menuItem_Hide.Text = "Hide";
			this.menuItem_Hide.Click += new System.EventHandler(this.menuItem_Hide_Click);
			// 
			// menuItem_Menu
			// 
			this.menuItem_Menu.MenuItems.Add(this.menuItem_Menu_UpdateNow);
			this.menuItem_Menu.MenuItems.Add(this.menuItem_Menu_Exit);
			this.menuItem_Menu.Text = "Menu";
			// 
			// menuItem_Menu_UpdateNow
			// 
			this.menuItem_Menu_UpdateNow.Text = "Update Now";
			this.menuItem_Menu_UpdateNow.Click += new System.EventHandler(this.menuItem_Menu_UpdateNow_Click);
			// 
			// menuItem_Menu_Exit
			// 
			this.menuItem_Menu_Exit.Text = "Exit";
			this.menuItem_Menu_Exit.Click += new System.EventHandler(this.menuItem_Menu_Exit_Click);
			// 
			// timer_Update
			// 
			this.timer_Update.Interval = 1800000; //default: 30 minutes
			this.timer_Update.Tick += new System.EventHandler(this.timer_Update_Tick);
			// 
			// textBox_Location
			// 
			this.textBox_Location.Location = new System.Drawing.Point(3, 96);
			this.textBox_Location.Name = "textBox_Location";
			this.textBox_Location.Size = new System.Drawing.Size(207, 30);
			this.textBox_Location.TabIndex = 0;
			this.textBox_Location.Text = "Mountain View, Ca";
			// 
			// textBox_UpdateInterval
			// 
			this.textBox_UpdateInterval.Location = new System.Drawing.Point(3, 153);
			this.textBox_UpdateInterval.Name = "textBox_UpdateInterval";
			this.textBox_UpdateInterval.Size = new System.Drawing.Size(207, 30);
			this.textBox_UpdateInterval.TabIndex = 1;
			this.textBox_UpdateInterval.Text = "30";
			// 
			// label_Location
			// 
			this.label_Location.ForeColor = System.Drawing.Color.White;
			this.label_Location.Location = new System.Drawing.Point(3, 72);
			this.label_Location.Name = "label_Location";
			this.label_Location.Size = new System.Drawing.Size(207, 21);
			this.label_Location.Text = "[City, State] or [Zip]";
			// 
			// label_UpdateInterval
			// 
			this.label_UpdateInterval.ForeColor = System.Drawing.Color.White;
			this.label_UpdateInterval.Location = new System.Drawing.Point(3, 129);
			this.label_UpdateInterval.Name = "label_UpdateInterval";
			this.label_UpdateInterval.Size = new System.Drawing.Size(207, 21);
			this.label_UpdateInterval.Text = "Update Interval (minutes)";
			// 
			// label_LastUpdate
			// 
			this.label_LastUpdate.ForeColor = System.Drawing.Color.White;
			this.label_LastUpdate.Location = new System.Drawing.Point(3, 0);
			this.label_LastUpdate.Name = "label_LastUpdate";
			this.label_LastUpdate.Size = new System.Drawing.Size(314, 21);
			this.label_LastUpdate.Text = "Last Update:";
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(131F, 131F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(320, 186);
			this.Controls.Add(this.label_LastUpdate);
			this.Controls.Add(this.label_UpdateInterval);
			this.Controls.Add(this.label_Location);
			this.Controls.Add(this.textBox_UpdateInterval);
			this.Controls.Add(this.textBox_Location);
			this.KeyPreview = true;
			this.Menu = this.mainMenu1;
			this.Name = "Form1";
			this.Text = "DorleTra Weather";
			this.Closing += new System.ComponentModel.CancelEventHandler(Form1_Closing);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Names are appended directly, so folder paths must end in '/'.
		/// </summary>
		private static string weatherIconsPath = "/My Documents/DorleTra/Weather Icons/";
		private static string currentWeatherIconPath = "/My Documents/DorleTra/Weather Icons/Current/weather.png";
		private static string tempIconsPath = "/My Documents/DorleTra/Weather Icons/Temperature Icons/";
		private static string currentTempIconPath = "/My Documents/DorleTra/Weather Icons/Current/";
	}
}
