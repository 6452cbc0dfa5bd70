using System;
using System.Collections;

namespace PRIROLOR.BasicEnv.Calculations
{
	/// <summary>
	/// This class uses indexes to look up localised frequency strings for the two frequency bandwidths (octaves and third octaves).
	/// Usage example: 
	///     FrequencyFromIndex freqFromIndex = new FrequencyFromIndex(resources.GetString("IDS_HZ"), resources.GetString("IDS_KHZ"), separator);
	///     string myFrequency = freqFromIndex.Get(1, index); // octaves, e.g. "1kHz" if index is 10
	///     string myFrequency = freqFromIndex.Get(3, index); // third octaves, e.g. "1kHz" if index is 30
	/// </summary>
	public class FrequencyFromIndex
	{
		/// <summary>
		/// The key is the band index and the value is the finished label with its unit. This map is
		/// filled once in the constructor and only read afterwards.
		/// </summary>
		private System.Collections.Hashtable m_thirdOctaveFrequencyFromIndex; // hashtable
		private System.Collections.Hashtable m_octaveFrequencyFromIndex; // hashtable

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <remarks>
		/// All of the constructor's parameters are localised strings, or more precisely the caller is responsible for providing appropriately
		/// localized strings. The class will assume that all strings provided are already localised and won't do any localization.
		/// </remarks>
		/// <param name="Hz">Localised text that represents Hz</param>
		/// <param name="kHz">Localised text that represents kHz</param>
		/// <param name="separator">Localised numerical separator.</param>
		public FrequencyFromIndex(string Hz, string kHz, string separator)
		{
			// Third-octave keys run from -10 to 52, ten steps per decade, with index 0 at 1 Hz,
			// index 30 at 1 kHz and index 52 at 160 kHz. Each key may be added only once, because
			// Hashtable.Add throws on a duplicate.
			m_thirdOctaveFrequencyFromIndex = new System.Collections.Hashtable();
			// Replace swaps the period for the localised separator. Entries without a period, such
			// as "1", come out unchanged.
			m_thirdOctaveFrequencyFromIndex.Add(-10, "0.1".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(-9, "0.125".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(-8, "0.16".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(-7, "0.2".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(-6, "0.25".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(-5, "0.315".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(-4, "0.4".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(-3, "0.5".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(-2, "0.63".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(-1, "0.8".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(0, "1".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(1, "1.25".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(2, "1.6".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(3, "2".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(4, "2.5".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(5, "3.15".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(6, "4".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(7, "5".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(8, "6.3".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(9, "8".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(10, "10".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(11, "12.5".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(12, "16".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(13, "20".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(14, "25".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(15, "31.5".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(16, "40".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(17, "50".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(18, "63".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(19, "80".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(20, "100".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(21, "125".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(22, "160".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(23, "200".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(24, "250".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(25, "315".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(26, "400".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(27, "500".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(28, "630".Replace(".", separator) + Hz);
			m_thirdOctaveFrequencyFromIndex.Add(29, "800".Replace(".", separator) + Hz);
			// From 1 kHz upward, the labels restart the numbers with the kHz unit instead of Hz.
			m_thirdOctaveFrequencyFromIndex.Add(30, "1".Replace(".", separator) + kHz);
			m_thirdOctaveFrequencyFromIndex.Add(31, "1.25".Replace(".", separator) + kHz);
			m_thirdOctaveFrequencyFromIndex.Add(32, "1.6".Replace(".", separator) + kHz);
			m_thirdOctaveFrequencyFromIndex.Add(33, "2".Replace(".", separator) + kHz);
			m_thirdOctaveFrequencyFromIndex.Add(34, "2.5".Replace(".", separator) + kHz);
			m_thirdOctaveFrequencyFromIndex.Add(35, "3.15".Replace(".", separator) + kHz);
			m_thirdOctaveFrequencyFromIndex.Add(36, "4".Replace(".", separator) + kHz);
			m_thirdOctaveFrequencyFromIndex.Add(37, "5".Replace(".", separator) + kHz);
			m_thirdOctaveFrequencyFromIndex.Add(38, "6.3".Replace(".", separator) + kHz);
			m_thirdOctaveFrequencyFromIndex.Add(39, "8".Replace(".", separator) + kHz);
			m_thirdOctaveFrequencyFromIndex.Add(40, "10".Replace(".", separator) + kHz);
			m_thirdOctaveFrequencyFromIndex.Add(41, "12.5".Replace(".", separator) + kHz);
			m_thirdOctaveFrequencyFromIndex.Add(42, "16".Replace(".", separator) + kHz);
			m_thirdOctaveFrequencyFromIndex.Add(43, "20".Replace(".", separator) + kHz);
			m_thirdOctaveFrequencyFromIndex.Add(44, "25".Replace(".", separator) + kHz);
			m_thirdOctaveFrequencyFromIndex.Add(45, "31.5".Replace(".", separator) + kHz);
			m_thirdOctaveFrequencyFromIndex.Add(46, "40".Replace(".", separator) + kHz);
			m_thirdOctaveFrequencyFromIndex.Add(47, "50".Replace(".", separator) + kHz);
			m_thirdOctaveFrequencyFromIndex.Add(48, "63".Replace(".", separator) + kHz);
			m_thirdOctaveFrequencyFromIndex.Add(49, "80".Replace(".", separator) + kHz);
			m_thirdOctaveFrequencyFromIndex.Add(50, "100".Replace(".", separator) + kHz);
			m_thirdOctaveFrequencyFromIndex.Add(51, "125".Replace(".", separator) + kHz);
			m_thirdOctaveFrequencyFromIndex.Add(52, "160".Replace(".", separator) + kHz);
			// Octave keys run from -3 to 17, with index 10 at 1 kHz. Each step doubles the
			// frequency, using the nominal labels (31.5 rather than 32).
			m_octaveFrequencyFromIndex = new System.Collections.Hashtable();
			m_octaveFrequencyFromIndex.Add(-3, "0.125".Replace(".", separator) + Hz);
			m_octaveFrequencyFromIndex.Add(-2, "0.25".Replace(".", separator) + Hz);
			m_octaveFrequencyFromIndex.Add(-1, "0.5".Replace(".", separator) + Hz);
			m_octaveFrequencyFromIndex.Add(0, "1".Replace(".", separator) + Hz);
			m_octaveFrequencyFromIndex.Add(1, "2".Replace(".", separator) + Hz);
			m_octaveFrequencyFromIndex.Add(2, "4".Replace(".", separator) + Hz);
			m_octaveFrequencyFromIndex.Add(3, "8".Replace(".", separator) + Hz);
			m_octaveFrequencyFromIndex.Add(4, "16".Replace(".", separator) + Hz);
			m_octaveFrequencyFromIndex.Add(5, "31.5".Replace(".", separator) + Hz);
			m_octaveFrequencyFromIndex.Add(6, "63".Replace(".", separator) + Hz);
			m_octaveFrequencyFromIndex.Add(7, "125".Replace(".", separator) + Hz);
			m_octaveFrequencyFromIndex.Add(8, "250".Replace(".", separator) + Hz);
			m_octaveFrequencyFromIndex.Add(9, "500".Replace(".", separator) + Hz);
			m_octaveFrequencyFromIndex.Add(10, "1".Replace(".", separator) + kHz);
			m_octaveFrequencyFromIndex.Add(11, "2".Replace(".", separator) + kHz);
			m_octaveFrequencyFromIndex.Add(12, "4".Replace(".", separator) + kHz);
			m_octaveFrequencyFromIndex.Add(13, "8".Replace(".", separator) + kHz);
			m_octaveFrequencyFromIndex.Add(14, "16".Replace(".", separator) + kHz);
			m_octaveFrequencyFromIndex.Add(15, "31.5".Replace(".", separator) + kHz);
			m_octaveFrequencyFromIndex.Add(16, "63".Replace(".", separator) + kHz);
			m_octaveFrequencyFromIndex.Add(17, "125".Replace(".", separator) + kHz);
		}

		/// <summary>
		/// Gets the localised description for the specified index and bandwidth.
		/// </summary>
		/// <param name="delta">Specifies octaves (1) or third octaves (3)</param>
		/// <param name="index">The index itself.</param>
		/// <returns>Returns the description of the frequency from the prepopulated content of this class.</returns>
		public string Get(int delta, int index)
		{
			// delta is the band step per octave: 1 for octaves and 3 for third octaves. Any other
			// value throws.
			switch (delta)
			{
				// Hashtable returns null for a missing key, so an index outside the table returns
				// null instead of throwing.
				case 1: return (string)m_octaveFrequencyFromIndex[index];
				case 3: return (string)m_thirdOctaveFrequencyFromIndex[index];
				default: throw new System.ArgumentOutOfRangeException("Only values of 1 or 3 supported for delta argument");
			}
		}

		/// <summary>
		/// Gets the localised description for the specified index and bandwidth.
		/// </summary>
		/// <param name="bw">the measurement bandwidth</param>
		/// <param name="index">The index on the selected measurement bandwidth.</param>
		/// <returns>Returns the description of the frequency from the prepopulated content of this class.</returns>
		public string Get(BandwidthCpb bw, int index)
		{
			switch (bw)
			{
				// Lookup is the same as Get(int, int). An index outside the table returns null.
				case BandwidthCpb.Octaves:  return (string)m_octaveFrequencyFromIndex[index];
				case BandwidthCpb.ThirdOctaves: return (string)m_thirdOctaveFrequencyFromIndex[index];
				// Bandwidth values other than Octaves and ThirdOctaves throw.
				default: throw new System.ArgumentOutOfRangeException("Only values of 1 or 3 supported for delta argument");
			}
		}
	}

	/// <summary>
	/// This class calculates averages of the RoomLeq for different measurements of the same task.
	/// </summary>
	public class RoomAverageLeq
	{
		int noSources;
		short noSpectralLines;
		double[][] spectrumDose; // dose accumulator dB (no rounding in order to avoid round off problems (e.g. 47.95 -> 48.0))
		double[][] spectrumDose01dB; // dose accumulator dB (accumulation of spectrumdB rounded to 0.1 dB)
		double[][] spectrumSum; // sum of spectrum values used for calculationg standard deviation
		double[][] spectrumSumSquared; // sum of spectrum values squared used for calculationg standard deviation
		/// <summary>
		/// Number of spectra added per source. It is the divisor for that source's average and
		/// standard deviation.
		/// </summary>
		int[] doseCount;   // dose exposition time accumulator
		/// <summary>
		/// Number of spectra added over all sources. It is the divisor for the all-sources results,
		/// so each measurement counts equally, however they are spread across sources.
		/// </summary>
		int totalDoseCount;   // total dose exposition time accumulator
		bool hasData;
		int[][] statusAnd; // bitwise and of status
		int[][] statusOr; // bitwise or of status

		/// <summary>
		/// clear the internal arrays and start a new averaging
		/// </summary>
		public void Clear()
		{
			// The flag is reset and the accumulators are reallocated with the current sizes.
			hasData = false;
			InitAverageLeq(noSources, noSpectralLines);
		}


		/// <summary>
		/// Inits the AverageLeq operation
		/// </summary>
		/// <param name="noSources">number of sources which take part in the calculation</param>
		/// <param name="noSpectralLines">spectral resolution</param>
		public void InitAverageLeq(int noSources, short noSpectralLines)
		{
			// Every array is sized from these two values. AverageLeq indexes sourceNumber against
			// noSources and reads exactly noSpectralLines entries from spectrum and status, so
			// callers must match them.
			this.noSources = noSources;
			this.noSpectralLines = noSpectralLines;
			spectrumDose = new double[noSources][];
			spectrumDose01dB = new double[noSources][];
			spectrumSum = new double[noSources][];
			spectrumSumSquared = new double[noSources][];
			doseCount = new int[noSources];
			totalDoseCount = 0;
			statusAnd = new int[noSources][];
			statusOr = new int[noSources][];

			for (int i = 0; i < noSources; ++i)
			{
				spectrumDose[i] = new double[noSpectralLines];
				spectrumDose01dB[i] = new double[noSpectralLines];
				spectrumSumSquared[i] = new double[noSpectralLines];
				spectrumSum[i] = new double[noSpectralLines];
				statusAnd[i] = new int[noSpectralLines];
				for (int j = 0; j < noSpectralLines; ++j)
					statusAnd[i][j] = -1;
				statusOr[i] = new int[noSpectralLines];
			}
		}

		/// <summary>
		/// Averages the leq.
		/// </summary>
		/// <param name="sourceNumber">
		/// The source number.
		/// </param>
		/// <param name="spectrum">
		/// The spectrum.
		/// </param>
		/// <param name="status">
		/// The status.
		/// </param>
		public void AverageLeq(int sourceNumber, short[] spectrum, int[] status)
		{
			// The Get methods return nulls until at least one spectrum has been added.
			hasData = true;
			for (int j = 0; j < noSpectralLines; ++j)
			{
				// Spectrum values are in hundredths of a dB, so dividing by 1000 gives dB/10 and
				// the dose is 10^(L/10). For example, 4795 means 47.95 dB and gives a dose of
				// 10^4.795. Doses are summed so that the average is an energy average rather than
				// an average of dB values.
				double dose = Math.Pow(10, spectrum[j] / 1000.0);    // decimsl sum of all individual measurements
				spectrumDose[sourceNumber][j] += dose;
				spectrumSum[sourceNumber][j] += spectrum[j];
				// The short operands are promoted to int before multiplying, and even 32767² fits
				// in an int, so the square cannot overflow before it is added to the double.
				spectrumSumSquared[sourceNumber][j] += spectrum[j] * spectrum[j];

				// This accumulator holds the same energy sum, but each level is first rounded to
				// 0.1 dB. It feeds the RoundTo01 results, so they match what is computed from
				// levels already shown at 0.1 dB resolution.
				spectrumDose01dB[sourceNumber][j] += Math.Pow(10, BACalculation.RoundNearest0_1dB(spectrum[j]) / 1000.0);
				// statusAnd starts at -1 (all bits set), so the first AND keeps that measurement's
				// status unchanged. After that, a bit survives only if every measurement of this
				// source set it.
				statusAnd[sourceNumber][j] &= status[j];
				statusOr[sourceNumber][j] |= status[j];
			}

			// Counted once per spectrum, not per band, because every band of a spectrum is
			// accumulated together.
			++doseCount[sourceNumber];
			++totalDoseCount;
		}

		/// <summary>
		/// get results from LeqAverage Calculation
		/// Average of all sources of all measurements!
		/// </summary>
		/// <param name="averageForAllSources">
		/// The average for all sources in dB.
		/// </param>
		/// <param name="averageForAllSourcesExact">
		/// The average for all sources exact in dB.
		/// </param>
		/// <param name="statusForAllSources">
		/// The status for all sources.
		/// </param>
		/// <param name="standardDeviationForAllSources">
		/// The standard deviation for all sources.
		/// </param>
		public void GetAverageLeqRoundTo01(out short[] averageForAllSources, out double[] averageForAllSourcesExact,
			out int[] statusForAllSources, out short[] standardDeviationForAllSources)
		{
			if (!hasData)
			{
				averageForAllSources = null;
				averageForAllSourcesExact = null;
				statusForAllSources = null;
				standardDeviationForAllSources = null;
				return;
			}

			averageForAllSources = new short[noSpectralLines];
			averageForAllSourcesExact = new double[noSpectralLines];
			statusForAllSources = new int[noSpectralLines];
			standardDeviationForAllSources = new short[noSpectralLines];

			double sum;
			double sumSquared;
			double sumForStdDev;

			for (int bandNumber = 0; bandNumber < noSpectralLines; ++bandNumber)
			{
				sum = 0.0;
				sumSquared = 0.0;
				sumForStdDev = 0.0;
				for (int sourceNumber = 0; sourceNumber < noSources; ++sourceNumber)
				{
					// The energy sum is divided by the total count across sources, not by the
					// number of sources. A source with more measurements therefore weighs more in
					// the result.
					sum += spectrumDose01dB[sourceNumber][bandNumber];
					sumSquared += spectrumSumSquared[sourceNumber][bandNumber];
					sumForStdDev += spectrumSum[sourceNumber][bandNumber];
				}

				// calculate average and rount to 01dB
				averageForAllSourcesExact[bandNumber] = BACalculation.Log10(sum / (double)totalDoseCount);
				averageForAllSources[bandNumber] = BACalculation.RoundTodB100(averageForAllSourcesExact[bandNumber]);

				// calculate stddev for sources
				standardDeviationForAllSources[bandNumber] = StandardDeviation(sumSquared, sumForStdDev, totalDoseCount);

				// combine status of all sources
				int combinedAnd = statusAnd[0][bandNumber];
				int combinedOr = statusOr[0][bandNumber];
				for (int sourceNumber = 1; sourceNumber < noSources; ++sourceNumber)
				{
					combinedAnd &= statusAnd[sourceNumber][bandNumber];
					combinedOr |= statusOr[sourceNumber][bandNumber];
				}
				// The combined AND/OR pair is mapped to report flags the same way as the
				// per-source status.
				SetAverageStatus(combinedAnd, combinedOr, out statusForAllSources[bandNumber]);
			}
		}

		/// <summary>
		/// get results from LeqAverage Calculation
		/// Average of all sources of all measurements!
		/// without rounding between measurements
		/// </summary>
		/// <param name="averageForAllSources">
		/// The average for all sources in dB.
		/// </param>
		/// <param name="averageForAllSourcesExact">
		/// The average for all sources exact in dB.
		/// </param>
		/// <param name="statusForAllSources">
		/// The status for all sources.
		/// </param>
		/// <param name="standardDeviationForAllSources">
		/// The standard deviation for all sources.
		/// </param>
		public void GetAverageLeq(out short[] averageForAllSources, out double[] averageForAllSourcesExact,
			out int[] statusForAllSources, out short[] standardDeviationForAllSources)
		{
			if (!hasData)
			{
				averageForAllSources = null;
				averageForAllSourcesExact = null;
				statusForAllSources = null;
				standardDeviationForAllSources = null;
				return;
			}

			averageForAllSources = new short[noSpectralLines];
			averageForAllSourcesExact = new double[noSpectralLines];
			statusForAllSources = new int[noSpectralLines];
			standardDeviationForAllSources = new short[noSpectralLines];

			double dose;
			double sumSquared;
			double sumForStdDev;

			for (int bandNumber = 0; bandNumber < noSpectralLines; ++bandNumber)
			{
				sumForStdDev = 0.0;
				dose = 0.0;
				sumSquared = 0.0;
				for (int sourceNumber = 0; sourceNumber < noSources; ++sourceNumber)
				{
					// This uses the unrounded dose sum, so the result differs from
					// GetAverageLeqRoundTo01 only in the rounding of each input before
					// accumulation.
					dose += spectrumDose[sourceNumber][bandNumber];
					sumForStdDev += spectrumSum[sourceNumber][bandNumber];
					sumSquared += spectrumSumSquared[sourceNumber][bandNumber];
				}

				// calculate average and rount to 01dB
				averageForAllSourcesExact[bandNumber] = BACalculation.Log10(dose / (double)totalDoseCount);
				averageForAllSources[bandNumber] = BACalculation.RoundTodB100(averageForAllSourcesExact[bandNumber]);

				// calculate stddev for sources
				standardDeviationForAllSources[bandNumber] = StandardDeviation(sumSquared, sumForStdDev, totalDoseCount);

				// combine status of all sources
				int combinedAnd = statusAnd[0][bandNumber];
				int combinedOr = statusOr[0][bandNumber];
				for (int sourceNumber = 1; sourceNumber < noSources; ++sourceNumber)
				{
					combinedAnd &= statusAnd[sourceNumber][bandNumber];
					combinedOr |= statusOr[sourceNumber][bandNumber];
				}
				SetAverageStatus(combinedAnd, combinedOr, out statusForAllSources[bandNumber]);
			}
		}


		/// <summary>
		/// get results from LeqAverage Calculation
		/// Average per source of all measurements!
		/// </summary>
		/// <param name="averagePerSource">
		/// The average per source in dB.
		/// </param>
		/// <param name="averagePerSourceExact">
		/// The average per source exact in dB.
		/// </param>
		/// <param name="statusPerSource">
		/// The status per source.
		/// </param>
		/// <param name="standardDeviationPerSource">
		/// The standard deviation per source.
		/// </param>
		public void GetAverageLeqPerSourceRoundTo01(out short[][] averagePerSource, out double[][] averagePerSourceExact,
			out int[][] statusPerSource, out short[][] standardDeviationPerSource)
		{
			if (!hasData)
			{
				averagePerSource = null;
				averagePerSourceExact = null;
				statusPerSource = null;
				standardDeviationPerSource = null;
				return;
			}

			averagePerSource = new short[noSources][];
			averagePerSourceExact = new double[noSources][];
			statusPerSource = new int[noSources][];
			standardDeviationPerSource = new short[noSources][];
			for (int i = 0; i < noSources; ++i)
			{
				averagePerSource[i] = new short[noSpectralLines];
				averagePerSourceExact[i] = new double[noSpectralLines];
				statusPerSource[i] = new int[noSpectralLines];
				standardDeviationPerSource[i] = new short[noSpectralLines];
			}
			for (int sourceNumber = 0; sourceNumber < noSources; ++sourceNumber)
			{
				// A source without any spectra would divide by zero, so it gets marker values
				// instead.
				if (doseCount[sourceNumber] != 0)
				{
					for (int bandNumber = 0; bandNumber < noSpectralLines; ++bandNumber)
					{
						// calculate average and round to 0.1 dB
						averagePerSourceExact[sourceNumber][bandNumber] = (double)BACalculation.Log10(spectrumDose01dB[sourceNumber][bandNumber] / doseCount[sourceNumber]);
						averagePerSource[sourceNumber][bandNumber] = BACalculation.RoundTodB100(averagePerSourceExact[sourceNumber][bandNumber]);

						// set status
						SetAverageStatus(statusAnd[sourceNumber][bandNumber], statusOr[sourceNumber][bandNumber],
							out statusPerSource[sourceNumber][bandNumber]);

						// calculate stddev for sources
						standardDeviationPerSource[sourceNumber][bandNumber] =
							StandardDeviation(
								spectrumSumSquared[sourceNumber][bandNumber],
								spectrumSum[sourceNumber][bandNumber],
								doseCount[sourceNumber]);
					}
				}
				else // do not report averages for missing measurements
				{
					for (int j = 0; j < noSpectralLines; ++j)
					{
						// -32768 is short.MinValue and acts as the "no data" marker for this
						// source. It is written to the double array too so both outputs agree.
						averagePerSource[sourceNumber][j] = -32768;
						averagePerSourceExact[sourceNumber][j] = -32768.0;
						// A status of 0 sets no flag for a source that was never measured.
						statusPerSource[sourceNumber][j] = 0;
						standardDeviationPerSource[sourceNumber][j] = -32768;
					}
				}
			}
		}

		/// <summary>
		/// get results from LeqAverage Calculation
		/// Average per source of all measurements!
		/// without rounding between measurements
		/// </summary>
		/// <param name="averagePerSource">
		/// The average per source in dB.
		/// </param>
		/// <param name="averagePerSourceExact">
		/// The average per source exact in dB.
		/// </param>
		/// <param name="statusPerSource">
		/// The status per source.
		/// </param>
		/// <param name="standardDeviationPerSource">
		/// The standard deviation per source.
		/// </param>
		public void GetAverageLeqPerSource(out short[][] averagePerSource, out double[][] averagePerSourceExact,
			out int[][] statusPerSource, out short[][] standardDeviationPerSource)
		{
			if (!hasData)
			{
				averagePerSource = null;
				averagePerSourceExact = null;
				statusPerSource = null;
				standardDeviationPerSource = null;
				return;
			}

			averagePerSource = new short[noSources][];
			averagePerSourceExact = new double[noSources][];
			statusPerSource = new int[noSources][];
			standardDeviationPerSource = new short[noSources][];
			for (int i = 0; i < noSources; ++i)
			{
				averagePerSource[i] = new short[noSpectralLines];
				averagePerSourceExact[i] = new double[noSpectralLines];
				statusPerSource[i] = new int[noSpectralLines];
				standardDeviationPerSource[i] = new short[noSpectralLines];
			}
			for (int sourceNumber = 0; sourceNumber < noSources; ++sourceNumber)
			{
				if (doseCount[sourceNumber] != 0)
				{
					for (int bandNumber = 0; bandNumber < noSpectralLines; ++bandNumber)
					{
						// calculate average and round to 0.1 dB
						averagePerSourceExact[sourceNumber][bandNumber] = BACalculation.Log10(spectrumDose[sourceNumber][bandNumber] / doseCount[sourceNumber]);
						averagePerSource[sourceNumber][bandNumber] = BACalculation.RoundTodB100(averagePerSourceExact[sourceNumber][bandNumber]);

						// set status
						SetAverageStatus(statusAnd[sourceNumber][bandNumber], statusOr[sourceNumber][bandNumber],
							out statusPerSource[sourceNumber][bandNumber]);

						// calculate stddev for sources
						standardDeviationPerSource[sourceNumber][bandNumber] =
							StandardDeviation(
								spectrumSumSquared[sourceNumber][bandNumber],
								spectrumSum[sourceNumber][bandNumber],
								doseCount[sourceNumber]);
					}
				}
				else // do not report averages for missing measurements
				{
					for (int j = 0; j < noSpectralLines; ++j)
					{
						averagePerSource[sourceNumber][j] = -32768;
						averagePerSourceExact[sourceNumber][j] = -32768.0;
						statusPerSource[sourceNumber][j] = 0;
						standardDeviationPerSource[sourceNumber][j] = -32768;
					}
				}
			}
		}

		short StandardDeviation(double sumSquared, double sum, int N)
		{

			// This is the population standard deviation, sqrt(mean of squares − square of mean),
			// dividing by N rather than N−1. For example, levels 4000 and 4200 give sqrt(16820000
			// − 16810000) = 100, which is 1.00 dB in hundredths before RoundTodB100.
			return (BACalculation.RoundTodB100(Math.Sqrt(sumSquared / N - sum * sum / (N * N))));
		}

		void SetAverageStatus(int statusAnd, int statusOr, out int status)
		{
			// The output starts from the OR, so any flag seen in any measurement is reported.
			status = statusOr;
			// SERIALMEAS present in some measurements but not all shows up as set in the OR and
			// clear in the AND. It is then replaced by TASKDIFFSER.
			if ((statusAnd & CalculationSupport.SERIALMEAS) == 0 && (statusOr & CalculationSupport.SERIALMEAS) != 0)
			{
				status &= ~CalculationSupport.SERIALMEAS;
				status |= CalculationSupport.TASKDIFFSER;
			}
			// A MANUAL flag from any measurement is reported as MANUALAFF, marking the average as
			// affected by it rather than as manual itself.
			if ((status & CalculationSupport.MANUAL) != 0)
			{
				status |= CalculationSupport.MANUALAFF;
				status &= ~CalculationSupport.MANUAL;
			}
			// In the same way, COPIED in any measurement becomes COPIEDAFF on the average.
			if ((status & CalculationSupport.COPIED) != 0)
			{
				status |= CalculationSupport.COPIEDAFF;
				status &= ~CalculationSupport.COPIED;
			}
		}
	}
}
