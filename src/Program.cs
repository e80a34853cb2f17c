/*
 * Runs the main form on an STA thread with visual styles.
 */
using System;
using System.Windows.Forms;

namespace Perception.RPC.Demo
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new MainForm());
		}
	}
}
