/*
 * Estimates the frequency of a sampled waveform from the times it crosses the midpoint between its
 * smallest and largest sample. GetSignalFrequency scans the data once for its range, then walks it
 * again through a SearchState machine whose 45% and 55% levels stop noise near the midpoint from
 * counting as extra crossings. Only crossings in the direction set by the first sample are timed,
 * by linear interpolation, and the gaps between consecutive timed crossings are summed and
 * counted. GetAverageFrequency turns that sum and count into a mean period and returns its
 * reciprocal.
 */
namespace Perception.RPC.Demo
{
    public class FrequencyCalculator
	{
		/// <summary>
		///   Finds the average frequency of a data series.
		/// </summary>
		/// <remarks>The code uses a trigger technique with a hysteresis band between 45% and 55%
		///  of the peak-to-peak range. The time of each crossing of the 50% level is found by
		///  linear interpolation between neighbouring samples, and the average of the periods
		///  between these crossings gives the frequency.
		///</remarks>
		/// <param name="aData">Data samples</param>
		/// <param name="XStep">Sampling interval in seconds</param>
		/// <returns>The average frequency in Hz</returns>
		public static double GetSignalFrequency(float[] aData, double XStep)
		{
			// An empty series returns 0 at once; a single sample also ends with 0, because the
			// second loop never runs.
			if (aData.Length == 0) return 0;

			// Times are measured from the first sample, so sample dp sits at dp * XStep seconds;
			// only differences of these times reach the result.
			double dStartX = 0;
			double dThisX = dStartX;
			float fPrevY = 0;
			double dPrevX = 0.0;
            double dPeriodSum = 0.0;
            double dSquareSum = 0.0;

			float fMax = float.MinValue;
			float fMin = float.MaxValue;

			for (int dp = 0; dp < aData.Length; dp++)
			{
				if (aData[dp] > fMax) fMax = aData[dp];
				if (aData[dp] < fMin) fMin = aData[dp];
			}

            // Initial state
            SearchState eState = SearchState.FirstOutsideBand;
            // For a minimum of -1 and a maximum of 1 the three levels are -0.1, 0 and 0.1; a
            // constant signal makes all three equal to the minimum.
            float fRisingThreshold = fMin + 0.45f * (fMax - fMin);
            float fHalfWayThreshold = fMin + 0.50f * (fMax - fMin);
            float fFallingThreshold = fMin + 0.55f * (fMax - fMin);

            // Calculating times by interpolation around threshold cross-overs.
            bool bStartInterpolationSaved = false;
            bool bRegardAsRising = false;
            double dZeroCross = 0.0;
            double dStartInterpolation = 0.0;
            double dInterpolatedPeriod = 0.0;
            long lInterpolationCount = 0;


			// A first sample exactly on the midpoint gives no direction, so the machine waits for
			// a sample outside the band; for a constant signal none comes and the result is 0.
			if (aData[0] == fHalfWayThreshold)
				eState = SearchState.FirstOutsideBand;
            else
            {
                // The first sample fixes the timed direction for the whole series: starting below
                // the midpoint times only upward crossings, starting above it only downward ones.
                bRegardAsRising = (aData[0] < fHalfWayThreshold);
                if (bRegardAsRising)
                    eState = SearchState.Rising;
                else
                    eState = SearchState.Falling;
            }

			fPrevY = aData[0];
			dPrevX = dThisX;

			// Several state checks can fire for one sample, in order: a jump from below 45% to
			// above 55% moves Rising to Above55 and straight on to Falling.
			for (int dp = 1; dp < aData.Length; dp++)
			{
				dThisX = dStartX + dp * XStep;

				// Find a point outside the threshold band
				if (eState == SearchState.FirstOutsideBand)
				{
					if (aData[dp] < fRisingThreshold)
					{
						bRegardAsRising = true;
						eState = SearchState.Rising;
					}
					else if (aData[dp] > fFallingThreshold)
					{
						bRegardAsRising = false;
						eState = SearchState.Falling;
					}
				}


                // Eventually rise above the halfway threshold
                if ((eState == SearchState.Rising) && (aData[dp] > fHalfWayThreshold))
                {
                    eState = SearchState.Above55;
                    if (bRegardAsRising)
                    {
                        // With previous value 0.4, current 0.6, midpoint 0.5 and XStep 0.001, the
                        // crossing lies 0.0005 s after the previous sample; the divisor cannot be
                        // zero because the previous sample was at or below the midpoint and the
                        // current one is above it.
                        dZeroCross = dPrevX + (dThisX - dPrevX) * (fHalfWayThreshold - fPrevY) / (aData[dp] - fPrevY);

                        // The first timed crossing only marks a start; each later one closes a
                        // period, so n crossings give n-1 periods.
                        if (!bStartInterpolationSaved)
                        {
                            bStartInterpolationSaved = true;
                            dStartInterpolation = dZeroCross;
                        }
                        else
                        {
                            dInterpolatedPeriod = dZeroCross - dStartInterpolation;
                            dPeriodSum += dInterpolatedPeriod;
                            dSquareSum += dInterpolatedPeriod * dInterpolatedPeriod;
                            dStartInterpolation = dZeroCross;
                            lInterpolationCount++;
                        }

                    }
                }

                // A fall cannot count until the signal has cleared 55%, so ripple around the
                // midpoint just after a rise adds no crossing.
                if ((eState == SearchState.Above55) && (aData[dp] > fFallingThreshold))
                {
                    eState = SearchState.Falling;
                }

                // Eventually fall back below the halfway threshold
                if ((eState == SearchState.Falling) && (aData[dp] < fHalfWayThreshold))
                {
                    eState = SearchState.Below45;
                    // Falling crossings are timed only when the first sample was above the
                    // midpoint; otherwise this transition just moves the machine on.
                    if (!bRegardAsRising)
                    {
                        dZeroCross = dPrevX + (dThisX - dPrevX) * (fHalfWayThreshold - fPrevY) / (aData[dp] - fPrevY);

                        if (!bStartInterpolationSaved)
                        {
                            bStartInterpolationSaved = true;
                            dStartInterpolation = dZeroCross;
                        }
                        else
                        {
                            dInterpolatedPeriod = dZeroCross - dStartInterpolation;
                            dPeriodSum += dInterpolatedPeriod;
                            dSquareSum += dInterpolatedPeriod * dInterpolatedPeriod;
                            dStartInterpolation = dZeroCross;
                            lInterpolationCount++;
                        }
                    }
                }
                // The signal must drop under 45% before the next rise can count, giving the same
                // hysteresis on the low side.
                if ((eState == SearchState.Below45) && (aData[dp] < fRisingThreshold))
                {
                    eState = SearchState.Rising;
                }


				fPrevY = aData[dp];
				dPrevX = dThisX;
			}

            // Fewer than two timed crossings leave no complete period, and 0 is returned instead
            // of NaN.
            if (lInterpolationCount == 0)
                return 0;

            return GetAverageFrequency(dPeriodSum, lInterpolationCount);
        }

        /// <summary>
        /// The machine cycles Rising, Above55, Falling, Below45 and back to Rising;
        /// FirstOutsideBand occurs only before the first sample outside the band.
        /// </summary>
        enum SearchState
        {
            FirstOutsideBand,
            Rising,
            Above55,
            Falling,
            Below45
        }

        private static double GetAverageFrequency(double dSumPeriod, long lCycles)
        {
            // Periods of 0.02, 0.02 and 0.021 s sum to 0.061 over 3 cycles, a mean of about
            // 0.02033 s, which gives about 49.18 Hz.
            double dPeriod = GetAverageOfPeriods(dSumPeriod, lCycles);
            if (double.IsNaN(dPeriod)) return double.NaN;
            return 1 / dPeriod;
        }

        private static double GetAverageOfPeriods(double dSumPeriod, long lCycles)
        {
            double result;
            // No cycles, or a mean period below 1e-200 (zero or negative included), yields NaN, so
            // 1 / dPeriod never divides by zero.
            if (1 > lCycles)
            {
                result = double.NaN;
            }
            else
            {
                result = dSumPeriod / lCycles;
                if (result < 1e-200)
                    result = double.NaN;
            }
            return result;
        }
    }
}
