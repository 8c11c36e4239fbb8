/*
 * Prints each display as one line of index;primary(1/0);X;Y;Width;Height, taking the bounds in
 * virtual-desktop coordinates.
 */
using System;
using System.Windows.Forms;

namespace GetRealScreensResolution
{
	internal class Program
	{
		private static void Main(string[] args) {
			String writeStr = "";
			for (int i = 0; i < Screen.AllScreens.Length; i++)
			{
				// Firstly, the screen IDX is written
				writeStr += String.Format("{0};", i);

				// [Primary: True or false (1 or 0)]
				writeStr += String.Format("{0};", Screen.AllScreens[i].Primary ? 1 : 0);

				writeStr += String.Format("{0};", Screen.AllScreens[i].Bounds.X);
				writeStr += String.Format("{0};", Screen.AllScreens[i].Bounds.Y);
				writeStr += String.Format("{0};", Screen.AllScreens[i].Bounds.Width);
				// No semicolon after Height, so each record has exactly six fields.
				writeStr += String.Format("{0}", Screen.AllScreens[i].Bounds.Height);
				writeStr += Environment.NewLine;
			}

			// WriteLine appends a newline after the last record's own, leaving a trailing blank
			// line.
			Console.WriteLine(writeStr);
		}
	}
}
