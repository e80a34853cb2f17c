/*
 * Drives the main form and its custom controls from the test thread. One test clicks Start and
 * Stop and pumps messages until the worker's posted list lines and LED changes arrive. The other
 * samples pixels of the gradient panel's and the LED's background bitmaps. Each pixel is judged by
 * which of two reference colors it lies nearer to, so exact rendered values do not matter.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests set the host stand-in's environment variables, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Perception.RPC.Demo.Tests
{
	public class MainFormTests
	{
		/// <summary>
		/// Pumps messages so the worker's BeginInvoke calls run on this thread. It tries up to 500
		/// rounds of 20 ms, about 10 s, then checks the condition once more for the result.
		/// </summary>
		static bool PumpUntil(Func<bool> bDone)
		{
			for (int n = 0; n < 500 && !bDone(); n++)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return bDone();
		}

		[Fact]
		public void StartListsBuffersWithTheSignalFrequencyAndStopPutsTheLedOut()
		{
			Environment.SetEnvironmentVariable("PERCEPTION_STUB_FREQUENCY", "37");
			Environment.SetEnvironmentVariable("PERCEPTION_STUB_SAMPLE_RATE", "1000");
			// A null value removes the variable, so the acquisition has no end and only Stop
			// finishes it.
			Environment.SetEnvironmentVariable("PERCEPTION_STUB_DURATION", null);
			using (MainForm oForm = new MainForm())
			{
				oForm.Show();
				oForm.nudTimePerBuffer.Value = 0.5M;
				oForm.btnStart.PerformClick();
				Assert.True(PumpUntil(() => oForm.lstBuffers.Items.Count > 0));
				// 0.5 s at 1000 samples/s gives 501 points, and the 37 Hz sine set above must come
				// back as 37.00 Hz.
				Assert.Contains("501 points", (string)oForm.lstBuffers.Items[0]);
				Assert.Contains("37.00 Hz", (string)oForm.lstBuffers.Items[0]);
				Assert.True(oForm.ledRunning.On);

				oForm.btnStop.PerformClick();
				Assert.True(PumpUntil(() => !oForm.ledRunning.On));
				oForm.Close();
			}
		}

		static Color Pixel(Panel oPanel, int x, int y)
		{
			return ((Bitmap)oPanel.BackgroundImage).GetPixel(x, y);
		}

		static int Distance(Color a, Color b)
		{
			// This is the sum of absolute channel differences, with alpha ignored. For example,
			// red to blue is 255 + 0 + 255 = 510.
			return Math.Abs(a.R - b.R) + Math.Abs(a.G - b.G) + Math.Abs(a.B - b.B);
		}

		static void AssertNearer(Color oExpected, Color oOther, Color oActual)
		{
			Assert.True(Distance(oExpected, oActual) < Distance(oOther, oActual), "expected near " + oExpected + ", got " + oActual);
		}

		[Fact]
		public void GradientStyleAndLedStateDecideTheBackground()
		{
			using (Gradientpanel oPanel = new Gradientpanel())
			{
				oPanel.Size = new Size(100, 40);
				oPanel.PageStartColor = Color.Red;
				oPanel.PageEndColor = Color.Blue;
				oPanel.GradientStyle = eGradientPanelStyle.Horizontal;
				AssertNearer(Color.Red, Color.Blue, Pixel(oPanel, 0, 20));
				AssertNearer(Color.Blue, Color.Red, Pixel(oPanel, 99, 20));
				oPanel.GradientStyle = eGradientPanelStyle.Vertical;
				AssertNearer(Color.Red, Color.Blue, Pixel(oPanel, 50, 0));
				AssertNearer(Color.Blue, Color.Red, Pixel(oPanel, 50, 39));
				oPanel.GradientStyle = eGradientPanelStyle.Eliptical;
				AssertNearer(Color.Red, Color.Blue, Pixel(oPanel, 50, 20));
				// In the elliptical style, the start color is expected at the center and the end
				// color at the corner.
				AssertNearer(Color.Blue, Color.Red, Pixel(oPanel, 0, 0));
			}
			Color oUnlit = Color.FromArgb(28, 57, 8);
			using (GreenLED oLed = new GreenLED())
			{
				oLed.Size = new Size(30, 30);
				oLed.On = true;
				AssertNearer(Color.LawnGreen, oUnlit, Pixel(oLed, 15, 15));
				Image oLit = oLed.BackgroundImage;
				oLed.On = false;
				AssertNearer(oUnlit, Color.LawnGreen, Pixel(oLed, 15, 15));
				// The bitmap that a toggle replaces is released.
				Assert.Throws<ArgumentException>(() => oLit.Width);
			}
		}
	}
}
