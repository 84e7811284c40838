/*
 * Runs the Sampler form on an STA thread with visual styles, and reports any exception that
 * escapes the message loop.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;


namespace VeSamplerVb
{
	public class Program
	{
		[STAThread]	
		public static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			try
			{
				Application.Run(new Sampler());
			}
			catch (Exception ex)
			{
				var imsg = ex as Exception;
				Debug.WriteLine("Exception: " + imsg.Message);
				if (!(imsg.InnerException == null))
					Debug.WriteLine("  " + imsg.InnerException.Message);
				// Adds the inner exception's message when present, then exits the application.
				if (imsg.InnerException == null)
					MessageBox.Show(imsg.Message, "Exception");
				else
				{
					MessageBox.Show(imsg.Message + "\r\n\r\n" + imsg.InnerException.Message, "Exception");
				}
				Application.Exit();
			}
		}
	}
}
