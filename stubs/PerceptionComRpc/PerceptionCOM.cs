// Stand-in for the acquisition host's COM RPC interface (PerceptionComRpc.PerceptionCOM).
// The host and its device are not rebuilt: this class simulates one acquisition of a sine wave
// in real time from the moment it is created, and holds only the members the demo calls.
// Settings, read when the object is created:
//   PERCEPTION_STUB_FREQUENCY    signal frequency in Hz (default 50)
//   PERCEPTION_STUB_SAMPLE_RATE  samples per second (default 1000)
//   PERCEPTION_STUB_DURATION     length of the acquisition in seconds (default: no end)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace PerceptionComRpc
{
	public class PerceptionCOM
	{
		double m_dFrequency = ReadSetting("PERCEPTION_STUB_FREQUENCY", 50);
		double m_dSampleRate = ReadSetting("PERCEPTION_STUB_SAMPLE_RATE", 1000);
		double m_dDuration = ReadSetting("PERCEPTION_STUB_DURATION", double.PositiveInfinity);
		Stopwatch m_Clock = Stopwatch.StartNew();

		// Per subscriber: the index of the next sample to hand on, and the clock at its last call.
		Dictionary<int, long> m_NextSample = new Dictionary<int, long>();
		Dictionary<int, double> m_LastCall = new Dictionary<int, double>();

		static double ReadSetting(string strName, double dDefault)
		{
			string strValue = Environment.GetEnvironmentVariable(strName);
			return string.IsNullOrEmpty(strValue) ? dDefault : double.Parse(strValue, CultureInfo.InvariantCulture);
		}

		bool Running
		{
			get { return m_Clock.Elapsed.TotalSeconds < m_dDuration; }
		}

		/// <summary>
		/// Number of samples acquired so far.
		/// </summary>
		long Acquired
		{
			get { return (long)Math.Floor(Math.Min(m_Clock.Elapsed.TotalSeconds, m_dDuration) * m_dSampleRate) + 1; }
		}

		public void GetAcquisitionState(out int nAcqState, out int nProcessState, out int nPC, out int nWorker, out int nWP)
		{
			nAcqState = Running ? 1 : 0;
			nProcessState = nPC = nWorker = nWP = 0;
		}

		/// <summary>
		/// Hands a subscriber the samples acquired since its previous call, at most nMaxSamples, as
		/// one segment. A new subscriber, or one silent for over a second, starts at the newest
		/// sample and gets what is acquired after it.
		/// </summary>
		public void GetData(int nSubscriberID, int nMaxSegmentCount, int nMaxSamples, out Array nSamples, out Array segmentStart, out Array segmentEnd, out int nReturnedSegments, out Array dataMin, out Array dataMax, out int nTotalSamples)
		{
			lock (m_NextSample)
			{
				double dNow = m_Clock.Elapsed.TotalSeconds;
				long lAcquired = Acquired;
				double dLastCall;
				if (!m_LastCall.TryGetValue(nSubscriberID, out dLastCall) || dNow - dLastCall > 1.0)
					m_NextSample[nSubscriberID] = lAcquired;
				m_LastCall[nSubscriberID] = dNow;

				long lFirst = m_NextSample[nSubscriberID];
				int nCount = (int)Math.Min(lAcquired - lFirst, nMaxSamples);
				if (nCount <= 0)
				{
					nSamples = new int[0];
					segmentStart = segmentEnd = new double[0];
					dataMin = dataMax = new float[0];
					nReturnedSegments = nTotalSamples = 0;
					return;
				}
				m_NextSample[nSubscriberID] = lFirst + nCount;

				float[] values = new float[nCount];
				for (int n = 0; n < nCount; n++)
					values[n] = (float)Math.Sin(2 * Math.PI * m_dFrequency * (lFirst + n) / m_dSampleRate);
				nSamples = new int[] { nCount };
				segmentStart = new double[] { lFirst / m_dSampleRate };
				segmentEnd = new double[] { (lFirst + nCount - 1) / m_dSampleRate };
				dataMin = values;
				dataMax = values;
				nReturnedSegments = 1;
				nTotalSamples = nCount;
			}
		}
	}
}
