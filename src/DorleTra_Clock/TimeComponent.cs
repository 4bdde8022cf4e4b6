/*
 * Keeps one fixed current-image path filled with the numbered PNG for a single time field by
 * renaming files. The shown image is moved to currentPath and moved back under its own name when
 * replaced, while current remembers that name.
 */
using System;
using System.IO;

namespace HtcClockWidget
{
	public class TimeComponent
	{
		private string folderPath;
		private string currentPath;
		private string current;
		private int imageCount;
		private string timeType;

		public TimeComponent(string fldPath, string currPath, int imgCount, string tType)
		{
			folderPath = fldPath;
			currentPath = currPath;
			imageCount = imgCount;
			timeType = tType;

			ResetFolder();
			current = folderPath + "0.png";
			File.Move(current, currentPath);
		}

		/// <summary>
		/// Returns a leftover current image to the first missing numbered slot, so the constructor
		/// can move 0.png in.
		/// </summary>
		public void ResetFolder()
		{
			if (File.Exists(currentPath))
			{
				for (int i = 0; i < imageCount; i++)
					if (!File.Exists(folderPath + i.ToString() + ".png"))
					{
						File.Move(currentPath, folderPath + i.ToString() + ".png");
						break;
					}
			}
		}

		/// <summary>
		/// At 09:07, Hour picks 9.png, Minute_0 picks 0.png from "07", and Minute_1 picks 7.png.
		/// </summary>
		public void Update(DateTime dt)
		{
			string temp = null;
			switch (timeType)
			{
				case "Hour":
					temp = folderPath + dt.TimeOfDay.Hours.ToString() + ".png";
					break;
				case "Minute_0":
					temp = folderPath + dt.TimeOfDay.Minutes.ToString().PadLeft(2, '0').Substring(0, 1) + ".png";
					break;
				case "Minute_1":
					temp = folderPath + dt.TimeOfDay.Minutes.ToString().PadLeft(2, '0').Substring(1, 1) + ".png";
					break;
			}
            
			if (current != temp)
			{
				// The current path must be freed before the new image can move into it.
				File.Move(currentPath, current);
				File.Move(temp, currentPath);
				current = temp;
			}
		}
	}
}
