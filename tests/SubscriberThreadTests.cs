/*
 * Runs a SubscriberThread against a PerceptionCOM that simulates a 50 Hz sine at 1000 samples/s.
 * It records each raised buffer together with the frequency computed from its max data. One test
 * lets a 1.8 s acquisition end on its own and checks that the buffers follow on one after another.
 * The other test checks refusal while busy, the rate flag and Cancel.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace Perception.RPC.Demo.Tests
{
	public class SubscriberThreadTests
	{
		class Buffer
		{
			internal int nPoints;
			internal double dStartTime, dXStep, dFrequency;
		}

		List<Buffer> m_Buffers = new List<Buffer>();
		/// <summary>
		/// These are set from OnStarted and OnFinished so the test thread can wait on them.
		/// </summary>
		ManualResetEvent m_Started = new ManualResetEvent(false);
		ManualResetEvent m_Finished = new ManualResetEvent(false);

		/// <summary>
		/// A subscriber joined to a new host stand-in of 50 Hz at 1000 samples/s, as the program
		/// joins them.
		/// </summary>
		SubscriberThread NewSubscriber(string strDuration)
		{
			Environment.SetEnvironmentVariable("PERCEPTION_STUB_FREQUENCY", "50");
			Environment.SetEnvironmentVariable("PERCEPTION_STUB_SAMPLE_RATE", "1000");
			// Set before construction, because PerceptionCOM reads its settings when it is
			// created. A null value means the acquisition runs until it is cancelled.
			Environment.SetEnvironmentVariable("PERCEPTION_STUB_DURATION", strDuration);
			SubscriberThread oSubscriber = new SubscriberThread();
			oSubscriber.RPC = new PerceptionComRpc.PerceptionCOM();
			oSubscriber.OnStarted += delegate { m_Started.Set(); };
			oSubscriber.OnFinished += delegate { m_Finished.Set(); };
			oSubscriber.OnNewDataBuffer += delegate(object sender, float[] aMin, float[] aMax, int nPoints, double dStartTime, double dXStep, bool bAcqRateTooLow)
			{
				// The handler runs on the worker thread, so the list is locked.
				lock (m_Buffers)
					m_Buffers.Add(new Buffer { nPoints = nPoints, dStartTime = dStartTime, dXStep = dXStep, dFrequency = FrequencyCalculator.GetSignalFrequency(aMax, dXStep) });
			};
			return oSubscriber;
		}

		[Fact]
		public void BuffersSpanTheirTimeAndFollowOnUntilTheAcquisitionEnds()
		{
			SubscriberThread oSubscriber = NewSubscriber("1.8");
			Assert.True(oSubscriber.GetNewData(1, 1, 100, 0.3));
			Assert.True(m_Finished.WaitOne(10000));
			Assert.True(m_Started.WaitOne(0));
			Assert.False(oSubscriber.AcqRateTooLow);

			Assert.True(m_Buffers.Count >= 4, "buffers: " + m_Buffers.Count);
			for (int n = 0; n < m_Buffers.Count; n++)
			{
				Buffer oBuffer = m_Buffers[n];
				// 0.3 s per buffer at 1000 samples/s gives 0.3 × 1000 + 1 = 301 points. Each next
				// buffer starts 301 steps later, so no sample is skipped or repeated.
				Assert.Equal(301, oBuffer.nPoints);
				Assert.Equal(0.001, oBuffer.dXStep, 9);
				Assert.Equal(50.0, oBuffer.dFrequency, 1);
				if (n > 0)
					Assert.Equal(m_Buffers[n - 1].dStartTime + 301 * 0.001, oBuffer.dStartTime, 9);
			}
		}

		[Fact]
		public void BusyCancelAndTooLowRate()
		{
			SubscriberThread oSubscriber = NewSubscriber(null);
			Assert.True(oSubscriber.GetNewData(1, 1, 1000, 0.3));
			// A second call while the first is still running returns false.
			Assert.False(oSubscriber.GetNewData(1, 1, 100, 0.3));

			for (int n = 0; n < 100 && m_Buffers.Count == 0; n++)
				Thread.Sleep(50);
			Assert.NotEmpty(m_Buffers);
			Assert.True(oSubscriber.AcqRateTooLow);

			oSubscriber.Cancel();
			Assert.True(m_Finished.WaitOne(5000));
			Assert.False(oSubscriber.Started);
		}
	}
}
