/*
 * Opens a window that starts and stops one SubscriberThread reading from a PerceptionCOM
 * connection. It adds a line to a list for each buffer it receives and lights an LED while the
 * subscriber runs. The constructor wires the subscriber's events before any button can be clicked.
 * Start passes the two numeric settings to GetNewData. Stop and closing the form both call Cancel.
 * Buffer and start events arrive on the worker thread, so the control updates they cause are
 * posted to the UI thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Perception.RPC.Demo
{
	/// <summary>
	/// Subscribes to the acquisition host's live data and lists each buffer with its signal
	/// frequency.
	/// </summary>
	public class MainForm : Form
	{
		/// <summary>
		/// The form uses this one subscriber for its whole lifetime, and every Start click goes to
		/// it.
		/// </summary>
		SubscriberThread m_Subscriber = new SubscriberThread();

		public MainForm()
		{
			InitializeComponent();
			// The connection is assigned here, before any Start click can reach GetNewData.
			m_Subscriber.RPC = new PerceptionComRpc.PerceptionCOM();
			m_Subscriber.OnStarted += new EventHandler(Subscriber_OnStarted);
			m_Subscriber.OnFinished += new EventHandler(Subscriber_OnFinished);
			m_Subscriber.OnNewDataBuffer += new SubscriberThread.OnNewDataBufferEventHandler(Subscriber_OnNewDataBuffer);
		}

		void btnStart_Click(object sender, EventArgs e)
		{
			// With 0.5 s per buffer and a host at 1000 samples/s, each listed buffer has 0.5 ×
			// 1000 + 1 = 501 points, as the form test checks.
			m_Subscriber.GetNewData(1, 1, (int)nudSamples.Value, (double)nudTimePerBuffer.Value);
		}

		void btnStop_Click(object sender, EventArgs e)
		{
			m_Subscriber.Cancel();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Cancel runs before the base handler, so the worker is told to stop while the window
			// still exists.
			m_Subscriber.Cancel();
			base.OnFormClosing(e);
		}

		void Subscriber_OnStarted(object sender, EventArgs e)
		{
			SetLed(true);
		}

		void Subscriber_OnFinished(object sender, EventArgs e)
		{
			SetLed(false);
		}

		// OnStarted comes on the worker thread, and OnFinished may too.
		void SetLed(bool bOn)
		{
			// BeginInvoke does not wait, so the worker thread is not held up by the UI. A call
			// made on the UI thread changes the LED at once.
			if (InvokeRequired)
				BeginInvoke(new MethodInvoker(delegate { ledRunning.On = bOn; }));
			else
				ledRunning.On = bOn;
		}

		// Raised on the worker thread.
		void Subscriber_OnNewDataBuffer(object sender, float[] oBufferMinData, float[] oBufferMaxData, int nPoints, double dStartTime, double dXStep, bool bAcqRateTooLow)
		{
			// For start 1.5, 501 points, step 0.001 and 37 Hz, the line reads "1.500 s   501
			// points   step 0.001 s   37.00 Hz". The frequency is computed here on the worker
			// thread from the max data, and only the finished string is posted to the UI thread.
			string strLine = string.Format("{0:F3} s   {1} points   step {2:G4} s   {3:F2} Hz{4}",
				dStartTime, nPoints, dXStep, FrequencyCalculator.GetSignalFrequency(oBufferMaxData, dXStep),
				bAcqRateTooLow ? "   acquisition rate too low" : "");
			BeginInvoke(new MethodInvoker(delegate { lstBuffers.Items.Add(strLine); }));
		}

		#region "Windows Form Designer generated code"
		private System.ComponentModel.IContainer components;
		internal Gradientpanel pnlHeader;
		internal PictureBox picLogo;
		internal Label lblDescription;
		internal Label lblTimePerBuffer;
		internal NumericUpDown nudTimePerBuffer;
		internal Label lblSamples;
		internal NumericUpDown nudSamples;
		internal Button btnStart;
		internal Button btnStop;
		internal GreenLED ledRunning;
		internal ListBox lstBuffers;

		protected override void Dispose(bool disposing)
		{
			// The container, which the LED is created with, is released only on explicit disposal
			// and not from the finalizer.
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			pnlHeader = new Gradientpanel();
			picLogo = new PictureBox();
			lblDescription = new Label();
			lblTimePerBuffer = new Label();
			nudTimePerBuffer = new NumericUpDown();
			lblSamples = new Label();
			nudSamples = new NumericUpDown();
			btnStart = new Button();
			btnStop = new Button();
			ledRunning = new GreenLED(components);
			lstBuffers = new ListBox();
			pnlHeader.SuspendLayout();
			SuspendLayout();
			//
			// pnlHeader
			//
			pnlHeader.Dock = DockStyle.Top;
			pnlHeader.Size = new Size(560, 60);
			pnlHeader.PageStartColor = Color.SteelBlue;
			pnlHeader.GradientStyle = eGradientPanelStyle.Horizontal;
			pnlHeader.Controls.Add(picLogo);
			pnlHeader.Controls.Add(lblDescription);
			//
			// picLogo
			//
			picLogo.Image = Properties.Resources.SELDAVIKLogo;
			picLogo.BackColor = Color.Transparent;
			picLogo.Location = new Point(10, 10);
			picLogo.Size = new Size(120, 40);
			//
			// lblDescription
			//
			lblDescription.Text = Properties.Resources.Description_of_GENDAQ_RPC_Demo;
			lblDescription.BackColor = Color.Transparent;
			lblDescription.ForeColor = Color.White;
			lblDescription.Location = new Point(140, 10);
			lblDescription.Size = new Size(410, 40);
			//
			// lblTimePerBuffer
			//
			lblTimePerBuffer.Text = "Time per buffer (s)";
			lblTimePerBuffer.Location = new Point(10, 78);
			lblTimePerBuffer.Size = new Size(120, 20);
			//
			// nudTimePerBuffer
			//
			nudTimePerBuffer.DecimalPlaces = 3;
			nudTimePerBuffer.Increment = 0.1M;
			nudTimePerBuffer.Minimum = 0.001M;
			nudTimePerBuffer.Maximum = 3600M;
			nudTimePerBuffer.Value = 1.0M;
			nudTimePerBuffer.Location = new Point(130, 76);
			nudTimePerBuffer.Size = new Size(80, 20);
			//
			// lblSamples
			//
			lblSamples.Text = "Samples per buffer";
			lblSamples.Location = new Point(10, 108);
			lblSamples.Size = new Size(120, 20);
			//
			// nudSamples
			//
			nudSamples.Minimum = 2M;
			nudSamples.Maximum = 1000000M;
			nudSamples.Value = 100M;
			nudSamples.Location = new Point(130, 106);
			nudSamples.Size = new Size(80, 20);
			//
			// btnStart
			//
			btnStart.Image = Properties.Resources.acq_ctrl_key_start_icon_red_36x36;
			btnStart.Text = "Start";
			btnStart.TextImageRelation = TextImageRelation.ImageBeforeText;
			btnStart.Location = new Point(230, 72);
			btnStart.Size = new Size(100, 50);
			btnStart.Click += new EventHandler(btnStart_Click);
			//
			// btnStop
			//
			btnStop.Image = Properties.Resources.acq_ctrl_key_stop_icon_green_36x36;
			btnStop.Text = "Stop";
			btnStop.TextImageRelation = TextImageRelation.ImageBeforeText;
			btnStop.Location = new Point(340, 72);
			btnStop.Size = new Size(100, 50);
			btnStop.Click += new EventHandler(btnStop_Click);
			//
			// ledRunning
			//
			ledRunning.Location = new Point(460, 82);
			ledRunning.Size = new Size(30, 30);
			//
			// lstBuffers
			//
			lstBuffers.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			lstBuffers.Location = new Point(10, 136);
			lstBuffers.Size = new Size(540, 254);
			//
			// MainForm
			//
			ClientSize = new Size(560, 400);
			Controls.Add(lstBuffers);
			Controls.Add(ledRunning);
			Controls.Add(btnStop);
			Controls.Add(btnStart);
			Controls.Add(nudSamples);
			Controls.Add(lblSamples);
			Controls.Add(nudTimePerBuffer);
			Controls.Add(lblTimePerBuffer);
			Controls.Add(pnlHeader);
			Icon = Properties.Resources.SELDAVIK;
			Text = "Perception RPC Demo";
			pnlHeader.ResumeLayout(false);
			ResumeLayout(false);
		}
		#endregion
	}
}
