using System;
using Xunit;

namespace Perception.RPC.Demo.Tests
{
	public class FrequencyCalculatorTests
	{
		static float[] Sine(double dFrequency, double dStep, int nPoints)
		{
			float[] aData = new float[nPoints];
			for (int n = 0; n < nPoints; n++)
				aData[n] = (float)Math.Sin(2 * Math.PI * dFrequency * n * dStep);
			return aData;
		}

		[Fact]
		public void SineGivesItsFrequency()
		{
			Assert.Equal(37.0, FrequencyCalculator.GetSignalFrequency(Sine(37, 0.001, 1001), 0.001), 2);
		}

		[Fact]
		public void EmptyAndFlatDataGiveZero()
		{
			Assert.Equal(0, FrequencyCalculator.GetSignalFrequency(new float[0], 0.001));
			Assert.Equal(0, FrequencyCalculator.GetSignalFrequency(new float[] { 2, 2, 2, 2, 2 }, 0.001));
		}

		[Fact]
		public void NoiseInsideTheBandAddsNoCrossings()
		{
			// Around each mid-level crossing after the first samples the signal jumps back and
			// forth across the mid level without leaving the 45-55% band.
			float[] aData = Sine(2, 0.001, 2001);
			for (int n = 10; n < aData.Length; n++)
				if (Math.Abs(aData[n]) < 0.05f)
					aData[n] += (n % 2 == 0) ? 0.04f : -0.04f;
			Assert.Equal(2.0, FrequencyCalculator.GetSignalFrequency(aData, 0.001), 1);
		}
	}
}
