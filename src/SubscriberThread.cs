/*
 * Runs a BackgroundWorker that polls an acquisition source through PerceptionCOM.GetData, splits
 * each reply into per-segment min/max arrays and regroups them into buffers covering
 * m_dTimePerBuffer seconds each. The RPC property must be set before GetNewData, which stores the
 * request under m_oLock, marks the instance started and launches the worker; a call made while
 * started returns false. Each finished buffer is handed to OnNewDataBuffer as copied arrays, on
 * the worker thread. The worker stops when cancelled or when the acquisition reports idle, after
 * which RunWorkerCompleted clears the started flag and raises OnFinished.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using PerceptionComRpc;
using System.Threading;

namespace Perception.RPC.Demo
{
	public class SubscriberThread
	{
		BackgroundWorker m_Worker;
		bool m_bReady;

		bool m_bStarted =false;
		bool m_bCancel = false;

		PerceptionComRpc.PerceptionCOM m_RPC = null;

		public SubscriberThread()
		{
			m_Worker = new BackgroundWorker();
			m_Worker.WorkerSupportsCancellation = true;
			m_Worker.RunWorkerCompleted +=new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
			m_Worker.DoWork +=new DoWorkEventHandler(Worker_DoWork); 
		}

		public bool Started
		{
			get { return m_bStarted; }
		}

        /// <summary>
        /// This flag stays set once any buffer's sample interval exceeds m_dExpectedStepSize, and
        /// is cleared only when the worker starts a new run.
        /// </summary>
        bool m_bAcqRateTooLow = false;

        private object m_oLock = new object();

		int m_nSubscriberID = 1;

		int m_nMaxSegmentCount = 1;

		int m_nRequestedNumberOfSamples = 100;

		double m_dTimePerBuffer = 1.0;

        double m_dExpectedStepSize = double.NaN;

		public bool GetNewData(int SubscriberID, int MaxSegmentCount, int RequestNumberOfSamples, double dTimePerBuffer)
		{
			if (m_bStarted)
                return false; // Not idle

			lock (m_oLock)
			{
				m_bStarted = true;
				m_nSubscriberID = SubscriberID;
				m_nMaxSegmentCount = MaxSegmentCount;
				m_nRequestedNumberOfSamples = RequestNumberOfSamples;
				m_dTimePerBuffer = dTimePerBuffer;
                // Raising the count to at least 2 keeps the divisor below non-zero; 1.0 s over 100
                // samples gives an expected step of 1/99, about 0.0101 s.
                if (m_nRequestedNumberOfSamples < 2) m_nRequestedNumberOfSamples = 2;
                m_dExpectedStepSize = dTimePerBuffer / (m_nRequestedNumberOfSamples - 1);
			}

			m_Worker.RunWorkerAsync();

			return true;
		}

		public bool AcqRateTooLow { get { return m_bAcqRateTooLow; } }

		public event EventHandler OnStarted;

		public event EventHandler OnFinished;

		public bool IsReady { get { return m_bReady; } }

		public PerceptionComRpc.PerceptionCOM RPC
		{
			get { return m_RPC; }
			set { m_RPC = value; }
		}

		public void Cancel()
		{
			m_bCancel = true;
			// CancelAsync only sets CancellationPending, which the worker checks at the top of its
			// polling loop; the caller then blocks for 200 ms.
			if (!m_Worker.CancellationPending && m_bStarted)
			{
				m_Worker.CancelAsync();
				System.Threading.Thread.Sleep(200);
			}
		}


		void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
            // DoWork returns without setting e.Cancel, so e.Cancelled alone stays false after a
            // cancel; CancellationPending and m_bCancel cover that case.
            if (m_Worker.CancellationPending || e.Cancelled || m_bCancel)
				m_bReady = false;
            
			lock (m_oLock)
			{
				// Clearing m_bStarted before OnFinished lets a handler call GetNewData again;
				// otherwise that call would return false.
				m_bStarted = false; // Must do this first
				m_bCancel = false;
			}

			OnThreadFinished();
		}

		private void OnThreadStarted()
		{
			if (OnStarted != null)
				OnStarted(this, new EventArgs());
		}

		private void OnThreadFinished()
		{
			if (OnFinished != null)
				OnFinished(this, new EventArgs());
		}

		private bool IsIdle()
		{
			int nAcqState, nProcessState, nPC, nWorker, nWP;
			m_RPC.GetAcquisitionState(out nAcqState, out nProcessState, out nPC, out nWorker, out nWP);
			
			// The acquisition counts as idle when the first four state values add up to zero; the
			// fifth is read but not used.
			return ((nAcqState + nProcessState + nPC + nWorker) == 0);
		}

		/// <summary>
		/// This is the buffer being filled: null before the first segment and after a buffer ends
		/// exactly with a segment, and kept from one run to the next.
		/// </summary>
		LiveBuffer m_Buffer;

		private void AppendToBuffer(double dSegmentStart, double dSegmentEnd, float[] Min, float[] Max)
		{
			if (
				(Min == null) ||
				(Max == null))
					return;
			
			int nPoints = Min.Length;

			if (nPoints == 0) return;

			// Samples are taken as evenly spread, the first at dSegmentStart and the last at
			// dSegmentEnd: 21 points over 0.9 to 1.1 s give 0.01 s.
			double dTimePerSample = (dSegmentEnd - dSegmentStart) / (nPoints-1);

			if (m_Buffer == null)
			{
                m_Buffer = new LiveBuffer(dSegmentStart, m_dTimePerBuffer, dTimePerSample);
			}

			// A segment starting more than ten sample intervals after the buffer's last sample
			// sends the buffer out early, shorter than m_dTimePerBuffer, and starts a fresh one at
			// the segment.
			if (m_Buffer.HasGap(dSegmentStart))
			{
                FireBufferReady(m_Buffer);
                m_Buffer = new LiveBuffer(dSegmentStart, m_dTimePerBuffer, dTimePerSample);
            }

            if (m_Buffer.ExpectedEndTime > dSegmentEnd)
            {
                // Whole segment within buffer with 1 sample to spare
                // OR exactly coincide the end
                m_Buffer.Append(Min, Max, 0, nPoints);
            }
            else
		    {
	            // Number of samples needed to reach the buffer end, including the sample at that
	            // boundary, counted to the nearest sample since the times are not exact.
	            int nPartialOrFullSamples = (int)Math.Round((m_Buffer.ExpectedEndTime - dSegmentStart) / dTimePerSample +1);
                // With a buffer ending at 1.0 s and the 0.9 to 1.1 s segment, round(0.1 / 0.01 +
                // 1) = 11 samples (0.90 to 1.00 s) finish this buffer; the cap keeps the count
                // within the segment.
                nPartialOrFullSamples = Math.Min(nPartialOrFullSamples, nPoints);
			    m_Buffer.Append(Min, Max, 0, nPartialOrFullSamples);

                FireBufferReady(m_Buffer);
                // Clearing it means that, when the segment ends exactly at the buffer end, the
                // next segment creates a new buffer at its own start time.
                m_Buffer = null;

                if (nPartialOrFullSamples < nPoints)
                {
                    // The remainder starts at the time of its first sample.
                    m_Buffer = new LiveBuffer(dSegmentStart + nPartialOrFullSamples * dTimePerSample, m_dTimePerBuffer, dTimePerSample);
                    // In the example the remaining 10 samples start a buffer at 0.9 + 11 * 0.01 =
                    // 1.01 s; a remainder longer than one buffer still goes into this single
                    // buffer.
                    m_Buffer.Append(Min, Max, nPartialOrFullSamples, nPoints - nPartialOrFullSamples);
                }
            }
        }

        private void FireBufferReady(LiveBuffer oBuffer)
        {
            // A step larger than requested means fewer samples per buffer than asked for; the
            // per-buffer result goes to the handler and is also ORed into the lasting flag.
            bool bAcqRateTooLow = oBuffer.TimePerSample > m_dExpectedStepSize;
            m_bAcqRateTooLow |= bAcqRateTooLow;

            OnNewDataBuffer.Invoke(this,
                                    oBuffer.MinValues.ToArray(),
                                    oBuffer.MaxValues.ToArray(),
                                    oBuffer.MaxValues.Count,
                                    oBuffer.StartTime,
                                    oBuffer.TimePerSample,
                                    bAcqRateTooLow);
        }

        /// <summary>
        /// Holds the min/max samples of one output buffer; StartTime is the time of its first
        /// sample and samples are TimePerSample apart.
        /// </summary>
        private class LiveBuffer
        {
            internal List<float> MinValues { get; set; }
            internal List<float> MaxValues { get; set; }
            internal double StartTime { get; set; }
            internal double TimePerSample { get; set; }
            internal double TimePerBuffer { get; set; }

            internal double ExpectedEndTime
            {
                get { return StartTime + TimePerBuffer; }
            }

            internal double CurrentEndTime
            {
                // This is the time of the last stored sample; an empty buffer reports StartTime.
                get
                {
                    int noOfPoints = Math.Max(0, MinValues.Count - 1);
                    return StartTime + TimePerSample * noOfPoints;
                }
            }

            public LiveBuffer(double dStart, double dTimePerBuffer, double dTimePerSample)
            {
                MinValues = new List<float>();
                MaxValues = new List<float>();
                StartTime = dStart;
                TimePerBuffer = dTimePerBuffer;
                TimePerSample = dTimePerSample;
            }

            internal void Append(float[] Min, float[] Max, int nStartSample, int nSamples)
            {
                // The whole-array path ignores nStartSample; every caller in this class reaches it
                // with nStartSample equal to 0.
                if (nSamples == Min.Length)
                {
                    MinValues.AddRange(Min);
                    MaxValues.AddRange(Max);
                    return;
                }

                // One scratch array serves both copies, since each Array.Copy overwrites all
                // nSamples entries before AddRange copies them into the list.
                float[] copy = new float[nSamples];
                Array.Copy(Min, nStartSample, copy, 0, nSamples);
                MinValues.AddRange(copy);
                Array.Copy(Max, nStartSample, copy, 0, nSamples);
                MaxValues.AddRange(copy);
            }

            internal bool HasGap(double dSegmentStart)
            {
                if (dSegmentStart > CurrentEndTime + 10*TimePerSample)
                    return true;
                
                return false;
            }
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            lock (m_oLock)
            {
                m_bStarted = true;
                // A new run clears the rate flag, so AcqRateTooLow reflects only buffers from this
                // run.
                m_bAcqRateTooLow = false;
            }
            OnThreadStarted();

			while (true)
			{
				if (m_Worker.CancellationPending)
					return;

				if (IsIdle())
					return;

				double dCurrentReadTime = double.NaN;

				int emptyRetrieves = 0;

				System.Threading.Thread.Sleep(10);
				Array nSamples; 
				Array segmentStartArray;
				Array segmentEndArray;
				int nReturnedSegments; 
				Array dataMin; 
				Array dataMax; 
				int nTotalSamples;
				// All returned segments arrive concatenated in dataMin and dataMax, with
				// per-segment sample counts in nSamples and start and end times in the two segment
				// arrays.
				m_RPC.GetData(m_nSubscriberID, m_nMaxSegmentCount, 10000, out nSamples, out segmentStartArray, out segmentEndArray, out nReturnedSegments, out dataMin, out dataMax, out nTotalSamples);
				
				// An empty reply waits 100 ms and polls again; the loop still returns at its top
				// once the acquisition is idle or cancellation is pending.
				if ((nReturnedSegments <= 0) || (nTotalSamples <= 0))
				{
					emptyRetrieves++;
					if(emptyRetrieves > 20)
					{
						if(IsIdle())
							break;
						emptyRetrieves = 0;
					}
					System.Threading.Thread.Sleep(100);
					continue;
				}

                double[] segmentStart = segmentStartArray as double[];
                double[] segmentEnd = segmentEndArray as double[];
                int[] nSamplesInSegment = nSamples as int[];
                
                if (double.IsNaN(dCurrentReadTime))
                    dCurrentReadTime = segmentStart[0] + m_dTimePerBuffer;
                
                int nCurrentStart = 0;
                // nCurrentStart walks the flat arrays: counts of 3 and 5 take elements 0 to 2 for
                // the first segment and 3 to 7 for the second.
                for (int n = 0; n < segmentStart.Length; n++)
		        {
			        int nNumberOfPoints = nSamplesInSegment[n];

			        float[] aMin = new float[nNumberOfPoints];
			        float[] aMax = new float[nNumberOfPoints];

			        Array.Copy(dataMin, nCurrentStart, aMin, 0, nNumberOfPoints);
			        Array.Copy(dataMax, nCurrentStart, aMax, 0, nNumberOfPoints);
			        nCurrentStart += aMin.Length;
                    AppendToBuffer(segmentStart[n], segmentEnd[n], aMin, aMax);
                }
			}			 
		}

        /// <summary>
        /// nPoints is the length of both arrays, dStartTime the time of their first sample and
        /// dXStep their spacing; bAcqRateTooLow describes this buffer alone.
        /// </summary>
        public delegate void OnNewDataBufferEventHandler(object sender, float[] oBufferMinData, float[] oBufferMaxData, int nPoints, double dStartTime, double dXStep, bool bAcqRateTooLow);
		public event OnNewDataBufferEventHandler OnNewDataBuffer;
	}
}
