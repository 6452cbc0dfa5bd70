using System;
using System.Collections;
using PRIROLOR.Platform;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Calculations
{
	/// <summary>
	/// Contains static functions for Sound Intensity calculations.
	/// </summary>
	public class SICalculation
	{
		/// <summary>
		/// Makes a human readable string of the status flags.
		/// </summary>
		/// <param name="statusValue">Status value</param>
		/// <returns>Status value in human readable form.</returns>
		public static string statusCodes( short statusValue )
		{
			string statusString;

			statusString = "";
			string comma = ", ";
			if ( statusValue != 0 )
			{
				ushort flags = (ushort)statusValue;
				// Each bit from 0 upward maps to a letter. Bits 7 and 12 have no letter, but a set
				// bit still appends a separator, which can leave ", , " in the output.
				for ( int i = 0; i < 16; i ++ )
				{
					bool bitIsSet = ( flags & 1 ) == 1;
					if ( bitIsSet )
					{
						switch ( i )
						{
							case 0:
								statusString += "x" ;
								break;
							case 1:
								statusString += "D" ;
								break;
							case 2:
								statusString += "R" ;
								break;
							case 3:
								statusString += "E" ;
								break;
							case 4:
								statusString += "S" ;
								break;
							case 5:
								statusString += "U" ;
								break;
							case 6:
								statusString += "F" ;
								break;
							case 8:
								statusString += "V" ;
								break;
							case 9:
								statusString += "O" ;
								break;
							case 10:
								statusString += "C" ;
								break;
							case 11:
								statusString += "H" ;
								break;
							case 13:
								statusString += "T" ;
								break;
							case 14:
								statusString += "I" ;
								break;
							case 15:
								statusString += "N" ;
								break;
						}
						statusString += comma;
					}
					flags >>= 1;
				}
			}
			// With no flags a single space is returned, so callers always get a non-empty line.
			if ( statusString == "" )
				statusString = " ";
			else
				statusString = statusString.Remove( statusString.LastIndexOf( comma ), comma.Length );

			// The newline is always appended.
			return statusString + '\n';
		}

		/// <summary>
		/// Determines the limit for calculating wether a measurement is biased.
		/// </summary>
		/// <param name="grade">Grade type used.</param>
		/// <returns>The limit used for evaluation of bias error.</returns>
		public static int BiasErrorFactor( SIGradeType grade )
		{
			switch ( grade )
			{
				case SIGradeType.Presision:
				case SIGradeType.Engineering:
					// These values are presumably dB100 hundredths. Presision and Engineering
					// share 10 dB, and Survey and unknown grades get 7 dB.
					return 1000;
				case SIGradeType.Survey:
				default:
					return 700;
			}
		}
		#region Calculate Broad Band Measures

		/// <summary>
		/// Calculate broad band pressure from corresponding CPB data.
		/// </summary>
		/// <param name="aWeighting">A-weighting table.</param>
		/// <param name="noBands">Number of bands</param>
		/// <param name="excludedBands">Table with information about wheter a band is excluded. <B>null</B> indicates that no bands should be excluded.</param>
		/// <param name="pressureCpb">Pressure CPB data.</param>
		/// <param name="pressureZ">Output broad band pressure data.</param>
		/// <param name="pressureA">Output Broadband A-weighted sound power data.</param>
		public static void CalculatePressureBroadBand( short[] aWeighting, int noBands, bool[] excludedBands, short[] pressureCpb, out short pressureZ, out short pressureA )
		{
			{
				double value = 0;

				for ( int i = 0; i < noBands; i++ )
				{
					if ( excludedBands == null || excludedBands[i] == false )
						value += pressureCpb[i] != -32768 ? DB100.FromdB100( pressureCpb[i] ) : 0;
				}
				pressureZ = value != 0 ? DB100.TodB100( value ) : (short) -32768;
			}
			{
				double value = 0;

				for ( int i = 0; i < noBands; i++ )
				{
					if ( excludedBands == null || excludedBands[i] == false )
						value += pressureCpb[i] != -32768 ? DB100.FromdB100( (short) (pressureCpb[i] + aWeighting[i]) ) : 0;
				}
				pressureA = value != 0 ? DB100.TodB100( value ) : (short) -32768;
			}
		}

		/// <summary>
		/// Calculate broad band intensity from corresponding CPB data.
		/// </summary>
		/// <param name="aWeighting">A-weighting table.</param>
		/// <param name="noBands">Number of bands</param>
		/// <param name="excludedBands">Table with information about wheter a band is excluded. <B>null</B> indicates that no bands should be excluded.</param>
		/// <param name="intensityCpb">Intensity CPB data.</param>
		/// <param name="intensityZ">Output broad band intensity data.</param>
		/// <param name="intensityA">Output Broadband A-weighted sound power data.</param>
		public static void CalculateIntensityBroadBand( short[] aWeighting, int noBands, bool[] excludedBands, short[] intensityCpb, short[] intensityZ, short[] intensityA )
		{
			{
				double value = 0;

				for ( int i = 0; i < noBands; i++ )
				{
					if ( excludedBands == null || excludedBands[i] == false )
					{
						double v = intensityCpb[i] != -32768 ? DB100.FromdB100( intensityCpb[i] ) : 0;
						// Intensity arrays hold levels in the first noBands entries and direction
						// flags in the next noBands. Bit 0x1000 marks a negative value, so the
						// bands are summed as signed linear values.
						value += ((intensityCpb[noBands + i] & 0x1000) == 0 ? v : -v);
					}
				}
				// The level is taken from the magnitude of the net sum, and index 1 carries its
				// sign. A zero sum gives the no-data level with a positive sign.
				intensityZ[0] = value != 0 ? DB100.TodB100( Math.Abs( value ) ) : (short) -32768;
				intensityZ[1] = (short) (value >= 0 ? 0 : 0x1000);
			}
			{
				double value = 0;

				for ( int i = 0; i < noBands; i++ )
				{
					if ( excludedBands == null || excludedBands[i] == false )
					{
						double v = intensityCpb[i] != -32768 ? DB100.FromdB100( (short) (intensityCpb[i] + aWeighting[i]) ) : 0;
						value += (intensityCpb[noBands + i] & 0x1000) == 0 ? v : -v;
					}
				}
				intensityA[0] = value != 0 ? DB100.TodB100( Math.Abs( value ) ) : (short) -32768;
				intensityA[1] = (short) (value >= 0 ? 0 : 0x1000);
			}
		}

		/// <summary>
		/// Calculate broad band sound power with total status information from corresponding CPB data.
		/// </summary>
		/// <param name="aWeighting">A-weighting table.</param>
		/// <param name="noBands">Number of bands</param>
		/// <param name="standard">Standard to use for calculation.</param>
		/// <param name="excludedBands">Table with information about wheter a band is excluded. <B>null</B> indicates that no bands should be excluded.</param>
		/// <param name="statusTotalCpb">Status total CPB data.</param>
		/// <param name="soundPowerCpb">Sound power CPB data.</param>
		/// <param name="soundPowerZ">Output broad band sound power data.</param>
		/// <param name="soundPowerA">Output Broadband A-weighted sound power data.</param>
		public static void CalculateSoundPowerBroadBandTotal( short[] aWeighting, int noBands, SIStandard standard, bool[] excludedBands, short[] statusTotalCpb, short[] soundPowerCpb, short[] soundPowerZ, short[] soundPowerA )
		{
			{
				double value = 0;

				for ( int i = 0; i < noBands; i++ )
				{
					if ( excludedBands == null || excludedBands[i] == false )
					{
						double v = soundPowerCpb[i] != -32768 ? DB100.FromdB100( soundPowerCpb[i] ) : 0;
						value += (soundPowerCpb[noBands + i] & 0x1000) == 0 ? v : -v;
					}
				}
				soundPowerZ[0] = value != 0 ? DB100.TodB100( Math.Abs( value ) ) : (short) -32768;
				soundPowerZ[1] = (short) (value >= 0 ? 0 : 0x1000);
			}
			{
				double value = 0;

				for ( int i = 0; i < noBands; i++ )
				{
					if ( excludedBands == null || excludedBands[i] == false )
					{
						double v = soundPowerCpb[i] != -32768 ? DB100.FromdB100( (short) (soundPowerCpb[i] + aWeighting[i]) ) : 0;
						switch ( standard )
						{
							case SIStandard.ISO9614_1:
								// ISO 9614-1 leaves bands out of the A-weighted total when they
								// fail dynamic capability or field non-uniformity. The Z-weighted
								// total above has no such exclusion.
								if ( (statusTotalCpb[i] & StatusBit.DynamicCapability) != 0 || ( statusTotalCpb[i] & StatusBit.FieldNonUniformity ) != 0 ) continue;
								value += (soundPowerCpb[noBands + i] & 0x1000) == 0 ? v : -v;
								break;
							case SIStandard.ISO9614_2:
							case SIStandard.ECMA160:
								// ISO 9614-2 and ECMA-160 leave out bands that fail dynamic
								// capability or extraneous noise.
								if ( (statusTotalCpb[i] & StatusBit.DynamicCapability) != 0 || ( statusTotalCpb[i] & StatusBit.ExtraneousNoise ) != 0 ) continue;
								value += (soundPowerCpb[noBands + i] & 0x1000) == 0 ? v : -v;
								break;
							case SIStandard.None:
							case SIStandard.ANSIs12_2:
								value += (soundPowerCpb[noBands + i] & 0x1000) == 0 ? v : -v;
								break;
							// Any other standard contributes nothing to the A-weighted total.
							default:
								continue;
						}
					}
				}
				soundPowerA[0] = value != 0 ? DB100.TodB100( Math.Abs( value ) ) : (short) -32768;
				soundPowerA[1] = (short) (value >= 0 ? 0 : 0x1000);
			}
		}

		/// <summary>
		/// Calculate broad band sound power from corresponding CPB data.
		/// </summary>
		/// <param name="aWeighting">A-weighting table.</param>
		/// <param name="noBands">Number of bands</param>
		/// <param name="excludedBands">Table with information about wheter a band is excluded. <B>null</B> indicates that no bands should be excluded.</param>
		/// <param name="soundPowerCpb">the sound power CPB data.</param>
		/// <param name="soundPowerZ">Output Z-weighted sound power data.</param>
		/// <param name="soundPowerA">Output A-weighted sound power data.</param>
		public static void CalculateSoundPowerBroadBand( short[] aWeighting, int noBands, bool[] excludedBands, short[] soundPowerCpb, short[] soundPowerZ, short[] soundPowerA )
		{
			// Sound power uses the same signed level-and-flag layout as intensity, so the
			// intensity routine is reused.
			CalculateIntensityBroadBand( aWeighting, noBands, excludedBands, soundPowerCpb, soundPowerZ, soundPowerA );
		}
		#endregion

		/// <summary>
		/// Calculate broad band PI-index from corresponding pressure and intensity A-weighted broad band data.
		/// </summary>
		/// <param name="pressure">Pressure broad band data.</param>
		/// <param name="intensity">Intensity broad band data.</param>
		/// <param name="piIndex">Output PI-index broad band data.</param>
		public static void CalculatePIIndexBroadBand( short pressure, short[] intensity, short[] piIndex )
		{
			// The PI-index is pressure minus intensity in dB100, and it carries the intensity's
			// direction flag.
			piIndex[0] = pressure != -32768 && intensity[0] != -32768 ? (short) (pressure - intensity[0]) : (short) -32768;
			piIndex[1] = intensity[1];
		}


		/// <summary>
		/// Calculate A-weighted pressure CPB from Z-weighted pressure CPB.
		/// </summary>
		/// <param name="aWeighting">A-weighting table.</param>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="pressureCpbZ">Z-weighted pressure data CPB</param>
		/// <param name="pressureCpbA">Output A-weighted pressure data CPB.</param>
		public static void CalculatePressureAweigtingCPB( short[] aWeighting, int noBands, short[] pressureCpbZ, short[] pressureCpbA )
		{
			for ( int i = 0; i < noBands; i++ )
			{
				pressureCpbA[i] = pressureCpbZ[i] != -32768 ? (short) (pressureCpbZ[i] + aWeighting[i]) : (short) -32768;
			}
		}

		/// <summary>
		/// Calculate A-weighted intensity CPB from Z-weighted intensity CPB.
		/// </summary>
		/// <param name="aWeighting">A-weighting table.</param>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="intensityCpbZ">Z-weighted intensity data CPB</param>
		/// <param name="intensityCpbA">Output A-weighted intensity data CPB.</param>
		public static void CalculateIntensityAweigtingCPB( short[] aWeighting, int noBands, short[] intensityCpbZ, short[] intensityCpbA )
		{
			for ( int i = 0; i < noBands; i++ )
			{
				intensityCpbA[i] = intensityCpbZ[i] != -32768 ? (short) (intensityCpbZ[i] + aWeighting[i]) : (short) -32768;
				intensityCpbA[noBands + i] = intensityCpbZ[noBands + i];
			}
		}

		/// <summary>
		/// Calculate PI-index from CPB data.
		/// </summary>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="pressureCpb">Pressure CPB data.</param>
		/// <param name="intensityCpb">Intensity CPB data.</param>
		/// <param name="piIndexCpb">Output PI-index CPB data.</param>
		public static void CalculatePIIndexCPB( int noBands, short[] pressureCpb, short[] intensityCpb, short[] piIndexCpb )
		{
			for ( int i = 0; i < noBands; i++ )
			{
				piIndexCpb[i] = pressureCpb[i] != -32768 && intensityCpb[i] != -32768 ? (short) (pressureCpb[i] - intensityCpb[i]) : (short) -32768;
				piIndexCpb[noBands + i] = intensityCpb[noBands + i];
			}
		}

		/// <summary>
		/// Calculate sound power CPB from intensity CPB and area data.
		/// </summary>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="area">Area data.</param>
		/// <param name="intensityCpb">Intensity CPB data.</param>
		/// <param name="soundPowerCpb">Output sound power CPB data.</param>
		public static void CalculateSoundPowerCPB( int noBands, double area, short[] intensityCpb, short[] soundPowerCpb )
		{
			for ( int i = 0; i < noBands; i++ )
			{
				// Adding the area in dB100 multiplies intensity by area. For example, an area of
				// 10 m² adds 1000, which is 10 dB.
				soundPowerCpb[i] = intensityCpb[i] != -32768 ? (short) (intensityCpb[i] + DB100.TodB100( area )) : (short) -32768;
				soundPowerCpb[noBands + i] = intensityCpb[noBands + i];
			}
		}

		/// <summary>
		/// Calculate pressure dose CPB data from linear area.
		/// </summary>
		/// <param name="standard">Standard to use for calculation.</param>
		/// <param name="area">Area data for the current measurement point.</param>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="pressureDoseCpb">Pressure dose CPB data.</param>
		/// <param name="pressureCpb">Pressure CPB data.</param>
		public static void CalculatePressureDoseCPB( SIStandard standard, double area, int noBands, double[] pressureDoseCpb, short[] pressureCpb )
		{
			// ISO 9614-1 accumulates unweighted point pressures. Other standards weight each point
			// by its area.
			if ( standard == SIStandard.ISO9614_1 )
			{
				for ( int i = 0; i < noBands; i++ )
				{
					pressureDoseCpb[i] += pressureCpb[i] != -32768 ? DB100.FromdB100( pressureCpb[i] ) : 0;
				}
			}
			else
			{
				for ( int i = 0; i < noBands; i++ )
				{
					pressureDoseCpb[i] += pressureCpb[i] != -32768 ? DB100.FromdB100( pressureCpb[i] ) * area : 0;
				}
			}
		}

		/// <summary>
		/// Calculate intensity dose CPB data.
		/// </summary>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="intensityDoseCpb">Intensity dose CPB data.</param>
		/// <param name="intensityCpb">Intensity CPB data.</param>
		public static void CalculateIntensityDoseCPB( int noBands, double[] intensityDoseCpb, short[] intensityCpb )
		{
			for ( int i = 0; i < noBands; i++ )
			{
				double value = intensityCpb[i] != -32768 ? DB100.FromdB100( intensityCpb[i] ) : 0;
				intensityDoseCpb[i] += (intensityCpb[noBands + i] & 0x1000) == 0 ? value : -value;
			}
		}
		/// <summary>
		/// Calculate intensity abolute dose CPB data.
		/// </summary>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="intensityDoseCpb">Intensity Abs dose CPB data.</param>
		/// <param name="intensityCpb">Intensity CPB data.</param>
		public static void CalculateIntensityAbsDoseCPB( int noBands, double[] intensityDoseCpb, short[] intensityCpb )
		{
			for ( int i = 0; i < noBands; i++ )
			{
				intensityDoseCpb[i] += intensityCpb[i] != -32768 ? DB100.FromdB100( intensityCpb[i] ) : 0;
			}
		}
		/// <summary>
		/// Calculate sound power dose CPB data.
		/// </summary>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="soundPowerDoseCpb">Sound power dose CPB data.</param>
		/// <param name="soundPowerCpb">Sound power CPB data.</param>
		public static void CalculateSoundPowerDoseCPB( int noBands, double[] soundPowerDoseCpb, short[] soundPowerCpb )
		{
			CalculateIntensityDoseCPB( noBands, soundPowerDoseCpb, soundPowerCpb );
		}

		/// <summary>
		/// Calculate sound power absolute dose CPB data.
		/// </summary>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="soundPowerDoseCpb">Sound power Apsolute dose CPB data.</param>
		/// <param name="soundPowerCpb">Sound power CPB data.</param>
		public static void CalculateSoundPowerAbsDoseCPB( int noBands, double[] soundPowerDoseCpb, short[] soundPowerCpb )
		{
			CalculateIntensityAbsDoseCPB( noBands, soundPowerDoseCpb, soundPowerCpb );
		}

		/// <summary>
		/// Accumulate CPB dose data.
		/// </summary>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="doseSumCpb">Sum of previous Dose measurements CPB data.</param>
		/// <param name="doseCpb">Dose CPB data.</param>
		public static void CalculateDoseSum( int noBands, double[] doseSumCpb, double[] doseCpb )
		{
			for ( int i = 0; i < noBands; i++ )
				doseSumCpb[i] += doseCpb[i];
		}

		/// <summary>
		/// Calculate pressure CPB data from pressure dose CPB data.
		/// </summary>
		/// <param name="standard">Standard to use for calculation.</param>
		/// <param name="area">Area data for the current measurement point.</param>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="count">Number of dose measurements in accumulated dose.</param>
		/// <param name="pressureDoseCpb">Pressure dose CPB data.</param>
		/// <param name="pressureCpb">Output Pressure CPB data.</param>
		public static void CalculateAvgPressureDBFromDoseCPB( SIStandard standard, double area, int noBands, int count, double[] pressureDoseCpb, short[] pressureCpb )
		{
			if ( standard == SIStandard.ISO9614_1 )
			{
				for ( int i = 0; i < noBands; i++ )
				{
					// Under ISO 9614-1 the pressure is averaged per measurement point. Other
					// standards divide an area-weighted dose by the area.
					pressureCpb[i] = pressureDoseCpb[i] != 0 ? DB100.TodB100( pressureDoseCpb[i] / count ) : (short) -32768;
				}
			}
			else
			{
				for ( int i = 0; i < noBands; i++ )
				{
					pressureCpb[i] = pressureDoseCpb[i] != 0 ? DB100.TodB100( pressureDoseCpb[i] / area ) : (short) -32768;
				}
			}
		}

		/// <summary>
		/// Calculate intensity CPB data from intensity dose CPB data.
		/// </summary>
		/// <param name="standard">Standard to use for calculation.</param>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="count">Number of dose measurements in accumulated dose.</param>
		/// <param name="totalArea">Total area data spanned by the current measurement in square metres.</param>
		/// <param name="intensityAbsDoseCpb">Intensity Absolute dose CPB data.</param>
		/// <param name="soundPowerDoseCpb">Sound intensity dose CPB data.</param>
		/// <param name="intensityCpb">Output Intensity CPB data.</param>
		public static void CalculateAvgIntensityDBFromDoseCPB( SIStandard standard, int noBands, int count, double totalArea, double[] intensityAbsDoseCpb, double[] soundPowerDoseCpb, short[] intensityCpb )
		{
			// Under ISO 9614-1 the result is the mean of absolute intensities and always positive.
			// Other standards take net power over total area and keep its sign in the upper half.
			if ( standard == SIStandard.ISO9614_1 )
			{
				for ( int i = 0; i < noBands; i++ )
				{
					intensityCpb[i] = intensityAbsDoseCpb[i] != 0 ? DB100.TodB100( intensityAbsDoseCpb[i] / count ) : (short) -32768;
					intensityCpb[noBands + i] = 0;
				}
			}
			else
			{
				for ( int i = 0; i < noBands; i++ )
				{
					intensityCpb[i] = soundPowerDoseCpb[i] != 0 ? DB100.TodB100( Math.Abs( soundPowerDoseCpb[i] ) / totalArea ) : (short) -32768;
					intensityCpb[noBands + i] = (short) (soundPowerDoseCpb[i] >= 0 ? 0 : 0x1000);
				}
			}
		}

		/// <summary>
		/// Calculate mean sound power dose level from the accumulated CPB data.
		/// </summary>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="count">Number of dose measurements in accumulated dose.</param>
		/// <param name="doseCpb">Dose CPB data.</param>
		/// <param name="spectrumCpb">Output Spectrum CPB data.</param>
		public static void CalculateDBFromDoseCPB( int noBands, int count, double[] doseCpb, short[] spectrumCpb )
		{
			for ( int i = 0; i < noBands; i++ )
			{
				// The level is taken from the magnitude, and the sign goes to the status half as
				// bit 0x1000. For example, a dose of −2000 with a count of 2 gives the level of
				// 1000 with 0x1000 set.
				spectrumCpb[i] = doseCpb[i] != 0 ? DB100.TodB100( Math.Abs( doseCpb[i] ) / count ) : (short) -32768;
				spectrumCpb[noBands + i] = (short) (doseCpb[i] >= 0 ? 0 : 0x1000);
			}
		}

		/// <summary>
		/// Calculate dynamic capability CPB data from residual PI-index and grade.
		/// </summary>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="grade">Number denoting grade used for calculation.</param>
		/// <param name="residualPiIndexCpb">Residual PI-index CPB data.</param>
		/// <param name="dynamicCapability">Output Dynamic Capability CPB data.</param>
		public static void CalculateDynamicCapabilityCPB( int noBands, int grade, short[] residualPiIndexCpb, short[] dynamicCapability )
		{
			for ( int i = 0; i < noBands; i++ )
			{
				dynamicCapability[i] = residualPiIndexCpb[i] != -32768 ? (short) (residualPiIndexCpb[i] - grade) : (short) -32768;
			}
		}

		/// <summary>
		/// Calculate extraneous noise CPB data from acumulated sum of intensity and sound power dose CPB data.
		/// </summary>
		/// <param name="standard">Standard to use for calculation.</param>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="intensityDoseCpb">Intensity dose CPB data.</param>
		/// <param name="intensityAbsDoseCpb">Intensity abolute dose CPB data.</param>
		/// <param name="soundPowerDoseCpb">Sound power dose CPB data.</param>
		/// <param name="soundPowerAbsDoseCpb">Sound power abolute dose CPB data.</param>
		/// <param name="extraneousNoiseCpb">Output extraneous noise CPB data.</param>
		public static void CalculateExtraneousNoiseCPB( SIStandard standard, int noBands, double[] intensityDoseCpb, double[] intensityAbsDoseCpb, double[] soundPowerDoseCpb, double[] soundPowerAbsDoseCpb, short[] extraneousNoiseCpb )
		{
			if ( standard == SIStandard.ISO9614_1 )
			{
				for ( int i = 0; i < noBands; i++ )
				{
					// A zero or negative net dose has no meaningful ratio to the absolute dose, so
					// it is marked no-data.
					if ( intensityDoseCpb[i] <= 0 )
						extraneousNoiseCpb[i] = -32768;
					else
						extraneousNoiseCpb[i] = intensityAbsDoseCpb[i] != 0 ? DB100.TodB100( intensityAbsDoseCpb[i] / intensityDoseCpb[i] ) : (short) -32768;
				}
			}
			else
			{
				for ( int i = 0; i < noBands; i++ )
				{
					if ( soundPowerDoseCpb[i] <= 0 )
						extraneousNoiseCpb[i] = -32768;
					else
						extraneousNoiseCpb[i] = soundPowerAbsDoseCpb[i] != 0 ? DB100.TodB100( soundPowerAbsDoseCpb[i] / soundPowerDoseCpb[i] ) : (short) -32768;
				}
			}
		}

		/// <summary>
		/// Calculate the data for intensity power (accumulation intensity).
		/// </summary>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="intensityCpb">Intensity CPB data.</param>
		/// <param name="intensityPowerCpb">Output intensity power CPB data.</param>
		public static void CalculateIntensityPower( int noBands, short[] intensityCpb, out double[] intensityPowerCpb )
		{
			intensityPowerCpb = new double[noBands];

			for ( int i = 0; i < noBands; i++ )
			{
				double value = intensityCpb[i] != -32768 ? DB100.FromdB100( intensityCpb[i] ) : 0;
				// The value is signed linear intensity, and a no-data band gives 0.
				intensityPowerCpb[i] = (intensityCpb[noBands + i] & 0x1000) == 0 ? value : -value;
			}

		}

		/// <summary>
		/// Calculate A-weighted dose data from intensity CPB dose data list
		/// </summary>
		/// <param name="aWeighting">A-weighting table.</param>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="excludedBands">Table with information about wheter a band is excluded. <B>null</B> indicates that no bands should be excluded.</param>
		/// <param name="doseCpb">Intensity CPB dose data list.</param>
		/// <param name="doseA">Output A-weighted dose data list.</param>
		public static void CalculateDoseAfromIntensityList( short[] aWeighting, int noBands, bool[] excludedBands, ArrayList doseCpb, out double[] doseA )
		{
			doseA = new double[doseCpb.Count];

			for ( int i = 0; i < doseCpb.Count; i++ )
			{
				for ( int j = 0; j < noBands; j++ )
				{
					if ( excludedBands == null || excludedBands[j] == false )
						doseA[i] += ((double[])doseCpb[i])[j] * DB100.FromdB100( aWeighting[j] );
				}
			}
		}

		/// <summary>
		/// Calculate field non-uniformity broad band data.
		/// </summary>
		/// <param name="standard">Standard to use for calculation.</param>
		/// <param name="dose">Dose data.</param>
		/// <param name="fieldNonUniformity">Output Field non-uniformity broad band data.</param>
		public static void CalculateFieldNonUniformity( SIStandard standard, double[] dose, out short fieldNonUniformity )
		{
			if ( standard == SIStandard.ISO9614_1 )
				CalculateStandardDeviation( dose, out fieldNonUniformity );
			else
				fieldNonUniformity = -32768;
		}

		/// <summary>
		/// Calculate field non-uniformity CPB data.
		/// </summary>
		/// <param name="standard">Standard to use for calculation.</param>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="doseCpb">Dose CPB data list.</param>
		/// <param name="fieldNonUniformityCpb">Output Field non-uniformity CPB data.</param>
		public static void CalculateFieldNonUniformityCPB( SIStandard standard, int noBands, ArrayList doseCpb, short[] fieldNonUniformityCpb )
		{
			if ( standard == SIStandard.ISO9614_1 )
				CalculateStandardDeviationCPB( noBands, doseCpb, fieldNonUniformityCpb );
			else
			{
				for ( int i = 0; i < noBands; i++ )
					fieldNonUniformityCpb[i] = -32768;
			}
		}

		/// <summary>
		/// Calculate standard deviation from dose array.
		/// </summary>
		/// <param name="dose">Dose data array.</param>
		/// <param name="standardDeviation">Output Standard deviation.</param>
		public static void CalculateStandardDeviation( double[] dose, out short standardDeviation )
		{
			int size = dose.Length;

			// At least two samples are needed for the n−1 divisor, so fewer give no-data.
			if ( size <= 1 )
			{
				standardDeviation = -32768;
				return;
			}

			double sum = 0;
			double sumOfSquare = 0;
			int i;
			for ( i = 0; i < size; i ++ )
			{
				sum += dose[i];
				sumOfSquare += Math.Pow( dose[i], 2 );
			}

			double mean = sum / size;
			// The result is the sample standard deviation as a percentage of |mean|, truncated to
			// short. For example, doses 1 and 3 give a mean of 2, a deviation of about 1.414, and
			// a result of 70. A zero mean divides by zero.
			standardDeviation = (short) (100 / Math.Abs( mean ) * Math.Sqrt( (sumOfSquare - size * mean * mean) / (size - 1) ));
		}

		/// <summary>
		/// Calculate standard deviation from dose array CPB data.
		/// </summary>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="doseCpb">Dose Cpb data array list.</param>
		/// <param name="standardDeviationCpb">Output Standard deviation CPB data.</param>
		public static void CalculateStandardDeviationCPB( int noBands, ArrayList doseCpb, short[] standardDeviationCpb )
		{
			int size = doseCpb.Count;
			int i;

			if ( size <= 1 )
			{
				for ( i = 0; i < noBands; i++ )
					standardDeviationCpb[i] = -32768;
				return;
			}

			// One scratch array is reused for every band, since CalculateStandardDeviation only
			// reads it.
			double[] dose = new double[size];
			for ( i = 0; i < noBands; i ++ )
			{
				for ( int j = 0; j < size; j ++ )
					dose[j] = ((double[])doseCpb[j])[i];

				short stdDev;
				CalculateStandardDeviation( dose, out stdDev );
				standardDeviationCpb[i] = stdDev;
			}
		}
		#region Status calculation functions.

		/// <summary>
		/// Set status broad band Z status data.
		/// </summary>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="excludedBands">Table with information about wheter a band is excluded. <B>null</B> indicates that no bands should be excluded.</param>
		/// <param name="statusCpB">Status CPB data.</param>
		/// <param name="status">Output Status broad band data.</param>
		public static void SetStatusBroadbandZ( int noBands, bool[] excludedBands, short[] statusCpB, out short status )
		{
			status = 0;
			for ( int i = 0; i < noBands; i ++ )
			{
				if ( excludedBands == null || excludedBands[i] == false )
					status = (short) (status | statusCpB[i]);
			}
		}

		/// <summary>
		/// Set status broad band A status data.
		/// </summary>
		/// <param name="standard">Standard to use for calculation.</param>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="excludedBands">Table with information about wheter a band is excluded. <B>null</B> indicates that no bands should be excluded.</param>
		/// <param name="soundPowerA">Sound power Broad band A-weigthed data.</param>
		/// <param name="soundPowerCpbA">Sound power CPB A-weigthed data.</param>
		/// <param name="statusCpB">Status CPB data.</param>
		/// <param name="status">Output Status broad band data.</param>
		public static void SetStatusBroadbandA( SIStandard standard, int noBands, bool[] excludedBands, short soundPowerA, short [] soundPowerCpbA, short[] statusCpB, out short status )
		{
			status = 0;
			bool [] ignoreBand = new bool[noBands];
			for ( int i = 0; i < noBands; i++ )
			{
				if ( excludedBands == null || excludedBands[i] == false )
				{
					// Bands more than 10 dB below the A-weighted total are treated as
					// insignificant. Their status is ignored except under ANSI S12.2.
					if ( soundPowerCpbA[i] < soundPowerA - 1000 )
						ignoreBand[i] = true;
				}
			}

			for ( int i = 0; i < noBands; i ++ )
			{
				if ( excludedBands == null || excludedBands[i] == false )
				{
					short band = statusCpB[i];
					if ( ignoreBand[i] && standard != SIStandard.ANSIs12_2 )
						band = 0;

					status = (short) (status | band);
				}
			}
		}

		/// <summary>
		/// Set CPB status according to which bands are excluded.
		/// </summary>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="excludedBands">Table with information about wheter a band is excluded. <B>null</B> indicates that no bands should be excluded.</param>
		/// <param name="statusCpb">Status CPB data.</param>
		public static void SetExcludedBandsStatusCPB( int noBands, bool[] excludedBands, short[] statusCpb )
		{
			for ( int i = 0; i < noBands; i ++ )
			{
				if ( excludedBands != null && excludedBands[i] )
					statusCpb[i] |= StatusBit.Excluded;
			}
		}

		/// <summary>
		/// Set CPB status according to copied data status.
		/// </summary>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="status">Broad band status.</param>
		/// <param name="statusCpb">Status CPB data.</param>
		public static void SetCopiedDataStatusCPB( int noBands, short status, short[] statusCpb )
		{
			for ( int i = 0; i < noBands; i ++ )
				statusCpb[i] |= (short) (status & StatusBit.Removed);
		}

		/// <summary>
		/// Set latched overload status bit in CPB data.		
		/// </summary>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="latchedOverload">Was the instrument input overloaded.</param>
		/// <param name="statusCpb">Status CPB data.</param>
		public static void SetLatchedOverloadStatusCPB( int noBands, bool latchedOverload, short[] statusCpb )
		{
			for ( int i = 0; i < noBands; i ++ )
			{
				if ( latchedOverload )
					statusCpb[i] |= StatusBit.HealthLatched;
			}
		}

		/// <summary>
		/// Set dynamic capability status bit in CPB data.		
		/// </summary>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="dynamicCapability">Broad band status.</param>
		/// <param name="piIndexCpb">PI-index CPB data.</param>
		/// <param name="statusCpb">Status CPB data.</param>
		public static void SetDynamicCapabilityStatusCPB( int noBands, short[] dynamicCapability, short[] piIndexCpb, short[] statusCpb )
		{
			for ( int i = 0; i < noBands; i ++ )
			{
				// The dynamic capability bit is set when the PI-index exceeds the capability. A
				// no-data capability never sets it.
				if ( dynamicCapability[i] != -32768 && piIndexCpb[i] > dynamicCapability[i] )
					statusCpb[i] |= StatusBit.DynamicCapability;
			}
		}

		/// <summary>
		/// Clear dynamic capability status bit in CPB data.
		/// </summary>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="statusCpb">Status CPB data.</param>
		public static void ClearDynamicCapabilityStatusCPB( int noBands, short[] statusCpb )
		{
			for ( int i = 0; i < noBands; i ++ )
			{
				statusCpb[i] &= ~StatusBit.DynamicCapability;
			}
		}

		/// <summary>
		/// Set extraneous noise status bit in CPB data.
		/// </summary>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="extraneousNoiseCpb">Extraneous noise CPB data.</param>
		/// <param name="statusCpb">Status CPB data.</param>
		public static void SetExtraneousNoiseStatusCPB( int noBands, short[] extraneousNoiseCpb, short[] statusCpb )
		{
			for ( int i = 0; i < noBands; i ++ )
			{
				// A missing ratio, from a non-positive dose, counts as extraneous noise, as does a
				// ratio above 3 dB.
				if ( extraneousNoiseCpb[i] == -32768 || extraneousNoiseCpb[i] > 300 )
					statusCpb[i] |= StatusBit.ExtraneousNoise;
			}
		}

		/// <summary>
		/// Get the repeatability limit in dB A.
		/// </summary>
		/// <param name="gradeType">Grade type used.</param>
		/// <param name="standard">Standard type used.</param>
		/// <returns>Repeatability limit in dB A.</returns>
		public static short RepeatabilityLimitsA( SIGradeType gradeType, SIStandard standard )
		{
			short limit = -32768;
			switch( standard )
			{
				case SIStandard.ISO9614_2:
					switch( gradeType )
					{
						case SIGradeType.Engineering: limit = 150; break;
						case SIGradeType.Survey: limit = 400; break;
					}
					break;

				case SIStandard.ECMA160:
					limit = 150;
					break;
			}

			return limit;
		}

		/// <summary>
		/// Update status information required for the repeatability.
		/// </summary>
		/// <param name="gradeType">Grade type used.</param>
		/// <param name="standard">Standard to use for calculation.</param>
		/// <param name="differenceA">Difference between A-weighted measurements.</param>
		/// <param name="status">Status that need updating.</param>
		public static void SetRepeatabilityStatus( SIGradeType gradeType, SIStandard standard, short differenceA, ref short status )
		{
			// The switch below repeats the lookup, so limit is taken from the table either way.
			// Presision under ISO 9614-2 and every other standard stay at no-data, and then no bit
			// is set.
			short limit = RepeatabilityLimitsA( gradeType, standard );
			switch( standard )
			{
				case SIStandard.ISO9614_2:
					switch( gradeType )
					{
						case SIGradeType.Engineering: limit = 150; break;
						case SIGradeType.Survey: limit = 400; break;
					}
					break;

				case SIStandard.ECMA160:
					limit = 150;
					break;
			}

			// Set the status if different is above the limit
			if ( limit != -32768 && differenceA > limit )
				status = (short) (status | StatusBit.Repeatability);
		}

		/// <summary>
		/// Get the repeatability limits used for status CPB or spectrum data.
		/// </summary>
		/// <param name="octaves">Octave based calculation.</param>
		/// <param name="gradeType">Grade type used.</param>
		/// <param name="standard">Standard type used.</param>
		/// <returns>Limits used for status calculation from difference CPB or spectrum data.</returns>
		public static short[] RepeatabilityLimitsCPB( bool octaves, SIGradeType gradeType, SIStandard standard )
		{
			short[] octavesISO  = { -32768, 300, 300, 200, 150, 150, 150, 150, -32768 };
			short[] octaves3ISO = { -32768, -32768, -32768, 300, 300, 300, 300, 300, 300, 200, 200, 200, 150, 150, 150, 150, 150, 150, 150, 150, 150, 150, 150, 150,  250,  -32768, -32768 };

			short[] octavesECMA  = { -32768, -32768, 300, 200, 200, 150, 150, 150, -32768 };
			short[] octaves3ECMA = { -32768, -32768, -32768, -32768, -32768, -32768, 300, 300, 300, 200, 200, 200, 200, 200, 200, 150, 150, 150, 150, 150, 150, 150, 150, 150, 250, -32768, -32768 };

			short[] octavesSurvey = { -32768, -32768, -32768, -32768, -32768, -32768, -32768, -32768, -32768 };
			short[] octaves3Survey = { -32768, -32768, -32768, -32768, -32768, -32768, -32768, -32768, -32768, -32768, -32768, -32768, -32768, -32768, -32768, -32768, -32768, -32768, -32768, -32768, -32768, -32768, -32768, -32768, -32768, -32768, -32768 };

			short[] limits;
			if ( octaves )
				limits = octavesSurvey;
			else
				limits = octaves3Survey;
			
			// Only Engineering grade under ISO 9614-2 or ECMA-160 has band limits. Everything else
			// returns all no-data, which never sets the bit.
			if ( gradeType == SIGradeType.Engineering )
			{
				if ( octaves )
				{
					switch( standard )
					{
						case SIStandard.ISO9614_2: limits = octavesISO; break;
						case SIStandard.ECMA160: limits = octavesECMA; break;
					}
				}
				else
				{
					switch( standard )
					{
						case SIStandard.ISO9614_2: limits = octaves3ISO; break;
						case SIStandard.ECMA160: limits = octaves3ECMA; break;
					}
				}
			}
			
			return limits;
		}

		/// <summary>
		/// Update the repeatability status bits of the status spectrum.
		/// </summary>
		/// <param name="octaves">Octave based calculation.</param>
		/// <param name="gradeType">Grade type used.</param>
		/// <param name="standard">Standard to use for calculation.</param>
		/// <param name="noBands">Number of bands in the spectrum.</param>
		/// <param name="differenceCpb">Spectrum of the differences between measurements.</param>
		/// <param name="statusCpb">Spectrum status information.</param>
		public static void SetRepeatabilityStatusCPB( bool octaves, SIGradeType gradeType, SIStandard standard, int noBands, short[] differenceCpb, short[] statusCpb )
		{
			short[] limits = RepeatabilityLimitsCPB( octaves, gradeType, standard );
			for ( int i = 0; i < noBands; i++ )
			{
				// A no-data limit means the band is not checked.
				if ( limits[i] != -32768 && differenceCpb[i] > limits[i] )
					statusCpb[i] |= StatusBit.Repeatability;
			}
		}

		/// <summary>
		/// Calculate the two sound power dose data from difference detection.
		/// </summary>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="statusCpb">Status CPB information.</param>
		/// <param name="soundPowerDoseForRepeatabilitySetCpb">Sound power dose information for the measurements with status set.</param>
		/// <param name="soundPowerDoseForRepeatabilityNotSetCpb">Sound power dose information for the measurements with status not set.</param>
		/// <param name="soundPowerCpb">Sound power CPB information.</param>
		public static void CalculateRepeatabilitySoundPowerDoseCPB( int noBands, short[] statusCpb, double[] soundPowerDoseForRepeatabilitySetCpb, double[] soundPowerDoseForRepeatabilityNotSetCpb, short[] soundPowerCpb )
		{
			for ( int i = 0; i < noBands; i++ )
			{
				double value = soundPowerCpb[i] != -32768 ? DB100.FromdB100( soundPowerCpb[i] ) : 0;
				if ( ( statusCpb[i] & StatusBit.Repeatability ) != 0 )
					soundPowerDoseForRepeatabilitySetCpb[i] += (soundPowerCpb[noBands + i] & 0x1000) == 0 ? value : -value;
				else
					soundPowerDoseForRepeatabilityNotSetCpb[i] += (soundPowerCpb[noBands + i] & 0x1000) == 0 ? value : -value;
			}
		}

		/// <summary>
		/// Calculate the two sound power dose data from difference detection.
		/// </summary>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="status">Status information.</param>
		/// <param name="soundPowerDoseForRepeatabilitySet">Sound power dose information for the measurements with status set.</param>
		/// <param name="soundPowerDoseForRepeatabilityNotSet">Sound power dose information for the measurements with status not set.</param>
		/// <param name="soundPower">Sound power information.</param>
		public static void CalculateRepeatabilitySoundPowerDose( int noBands, short status, ref double soundPowerDoseForRepeatabilitySet, ref double soundPowerDoseForRepeatabilityNotSet, short[] soundPower )
		{
			double value = soundPower[0] != -32768 ? DB100.FromdB100( soundPower[0] ) : 0;
			if ( ( status & StatusBit.Repeatability ) != 0 )
				soundPowerDoseForRepeatabilitySet += (soundPower[1] & 0x1000) == 0 ? value : -value;
			else
				soundPowerDoseForRepeatabilityNotSet += (soundPower[1] & 0x1000) == 0 ? value : -value;
		}
		
		/// <summary>
		/// Remove the repeatability status data of spectrum status to estimate the repeatability.
		/// </summary>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="soundPowerDoseForRepeatabilitySetCpb">Sound power dose information for the measurements with status set.</param>
		/// <param name="soundPowerDoseForRepeatabilityNotSetCpb">Sound power dose information for the measurements with status not set.</param>
		/// <param name="statusCpb">Spectrum status information.</param>
		public static void RemoveRepeatabilityStatusCPB( int noBands, double[] soundPowerDoseForRepeatabilitySetCpb, double[] soundPowerDoseForRepeatabilityNotSetCpb, short[] statusCpb )
		{
			for ( int i = 0; i < noBands; i++ )
			{
				// The repeatability bit is dropped when bands flagged as unrepeatable carry less
				// than a tenth of the power of the rest. A zero denominator gives infinity or NaN,
				// and the bit is then kept.
				if ( soundPowerDoseForRepeatabilitySetCpb[i] / soundPowerDoseForRepeatabilityNotSetCpb[i] < 0.1 )
					statusCpb[i] &= ~StatusBit.Repeatability;
			}
		}

		/// <summary>
		/// Remove the repeatability status data to estimate the repeatability.
		/// </summary>
		/// <param name="noBands">Number of bands.</param>
		/// <param name="soundPowerDoseForRepeatabilitySet">Sound power dose information for the measurements with status set.</param>
		/// <param name="soundPowerDoseForRepeatabilityNotSet">Sound power dose information for the measurements with status not set.</param>
		/// <param name="status">Status information.</param>
		public static void RemoveRepeatabilityStatus( int noBands, double soundPowerDoseForRepeatabilitySet, double soundPowerDoseForRepeatabilityNotSet, ref short status )
		{
			if ( soundPowerDoseForRepeatabilitySet / soundPowerDoseForRepeatabilityNotSet < 0.1 )
				status = (short) (status & ~StatusBit.Repeatability);
		}

		/// <summary>
		/// Get the temporal variability limit used for status CPB or spectrum data.
		/// </summary>
		/// <param name="octaves">Octave based calculation.</param>
		/// <param name="standard">Standard type used.</param>
		/// <returns>Limits used for status calculation from temporal variability CPB or spectrum data.</returns>
		public static short[] TemporalVariabilityLimitCPB( bool octaves, SIStandard standard )
		{
			//				  					31.5,  63,  125,  250,  500,  1000, 2000, 4000, 8000
			short[] octavesISO  = {	60,  60,  60,   60,   60,   60,   60,   60,   60 };
			// Every band has the same 60 limit whatever the standard. The table length must be at
			// least noBands.
			short[] octaves3ISO = { 60,  60,   60,   60,   60,   60,   60,   60,   60,   60,   60,   60,   60,   60,   60,   60,   60,   60,   60,   60,   60,   60,   60,   60,   60,   60,   60 };

			short[] limits;
			if ( octaves )
				limits = octavesISO;
			else
				limits = octaves3ISO;
			
			return limits;
		}

		/// <summary>
		/// Update the temporal variability status bits of the status spectrum.
		/// </summary>
		/// <param name="octaves">Octave based calculation.</param>
		/// <param name="noBands">Number of bands in the spectrum.</param>
		/// <param name="standard">Standard type used.</param>
		/// <param name="temporalVariability">Temporal variability CPB data.</param>
		/// <param name="statusCpb">Spectrum status information.</param>
		public static void SetTemporalVariabilityStatusCPB( bool octaves, int noBands, SIStandard standard, short[] temporalVariability, short[] statusCpb )
		{
			if ( standard == SIStandard.ISO9614_1 )
			{
				short[] limits = TemporalVariabilityLimitCPB( octaves, standard );
				for ( int i = 0; i < noBands; i++ )
				{
					// The temporal variability limit is applied without a no-data check. A no-data
					// value (-32768) is never above the limit.
					if ( temporalVariability[i] > limits[i] )
						statusCpb[i] |= StatusBit.TemporalVariability;
				}
			}
		}

		/// <summary>
		/// Get the convergence index limit used for status CPB or spectrum data.
		/// </summary>
		/// <param name="octaves">Octave based calculation.</param>
		/// <returns>Limits used for status calculation from convergence index CPB or spectrum data.</returns>
		public static short[] ConvergenceIndexLimitsCPB( bool octaves )
		{
			//				  					31.5,  63,  125,  250,  500,  1000, 2000, 4000, 8000
			short[] octavesECMA = { -32768, -32768, 150, 100, 100,  80,   80,   80,   130 };
			short[] octaves3ECMA = { -32768, -32768, -32768, -32768, -32768, -32768, 150, 150, 150, 100, 100, 100, 100, 100, 100, 80, 80, 80, 80, 80, 80, 80, 80, 80, 130, 130, 130 };

			short[] limits;
			if ( octaves )
				limits = octavesECMA;
			else
				limits = octaves3ECMA;
			
			return limits;
		}

		/// <summary>
		/// Update the convergence index status bits of the status spectrum.
		/// </summary>
		/// <param name="octaves">Octave based calculation.</param>
		/// <param name="noBands">Number of bands in the spectrum.</param>
		/// <param name="convergenceIndex">Convergence index CPB data.</param>
		/// <param name="statusCpb">Spectrum status information.</param>
		public static void SetConvergenceIndexStatusCPB( bool octaves, int noBands, short[] convergenceIndex, short[] statusCpb )
		{
			short[] limits = ConvergenceIndexLimitsCPB( octaves );
			for ( int i = 0; i < noBands; i++ )
			{
				// A no-data limit marks bands outside the range the convergence check covers.
				if ( limits[i] != -32768 && convergenceIndex[i] > limits[i] )
					statusCpb[i] |= StatusBit.Convergence;
			}
		}

		/// <summary>
		/// Get the field non uniformity limit used for status value, the limit that needs to be multiplied with the percentage values to get the check of number of segments, specified in ISO 9614-1.
		/// </summary>
		/// <param name="standard">Standard to use for calculation.</param>
		/// <param name="gradeType">Grade type used.</param>
		/// <returns>Limit used for field non-unfiormity status in the ISO 9614-1. 0 if method not ISO 9614-1.</returns>
		public static short FieldNonUniformityTableB2A( SIStandard standard, SIGradeType gradeType )
		{
			short limit = 0;
			if ( standard == SIStandard.ISO9614_1 )
			{
				switch( gradeType )
				{
					case SIGradeType.Presision:		limit = 57;break;
					case SIGradeType.Engineering:	limit = 29;break;
					case SIGradeType.Survey:		limit = 8;break;
				}
			}
			
			return limit;
		}

		/// <summary>
		/// Get the field non uniformity limit used for status value, specified in the ISO-9614-1.
		/// </summary>
		/// <param name="standard">Standard to use for calculation.</param>
		/// <param name="noSegments">Number of segments in the measuring path.</param>
		/// <param name="gradeType">Grade type used.</param>
		/// <returns>Limit used for field non-unfiormity status in the ISO 9614-1. -32768 if method not ISO 9614-1 or no segments.</returns>
		public static short FieldNonUniformityLimitsA( SIStandard standard, int noSegments, SIGradeType gradeType )
		{
			short limit = FieldNonUniformityTableB2A( standard, gradeType );
			if ( limit != 0 )
				return (short) (100 * Math.Sqrt( (double)noSegments / (double)limit ));

			return -32768;
		}
				
		/// <summary>
		/// Update the field non-uniformity status bits of the broad band status.
		/// </summary>
		/// <param name="standard">Standard to use for calculation.</param>
		/// <param name="noSegments">Number of segments in the measuring path.</param>
		/// <param name="gradeType">Grade type used.</param>
		/// <param name="fieldNonUniformityA">Field non-uniformity A-weighted broad band data.</param>
		/// <param name="status">Field nones that need updating.</param>
		public static void SetFieldNonUniformityStatus( SIStandard standard, int noSegments, SIGradeType gradeType, short fieldNonUniformityA, ref short status )
		{
			double limit = FieldNonUniformityTableB2A( standard, gradeType );
			// The bit is set when the segment count is at most limit·(F/100)², where F is in
			// hundredths of a percent-like unit. For example, Engineering (29) with F=100 needs
			// more than 29 segments. A non-ISO 9614-1 standard gives a limit of 0, so the bit is
			// set whenever noSegments is 0 or less.
			if ( noSegments <= limit * fieldNonUniformityA / 100 * fieldNonUniformityA / 100 )
				status = (short) (status | StatusBit.FieldNonUniformity);
		}

		/// <summary>
		/// Get the field non-uniformity limits used for status CPB or spectrum data (table B.2 for CPB data).
		/// </summary>
		/// <param name="standard">Standard to use for calculation.</param>
		/// <param name="octaves">Octave based calculation.</param>
		/// <param name="gradeType">Grade used for measurement.</param>
		/// <returns>Limits used for status calculation from field non-uniformity CPB or spectrum data.</returns>
		public static short[] FieldNonUniformityTableB2CPB( SIStandard standard, bool octaves, SIGradeType gradeType )
		{
			short[] octavesISO1  = { 0,  19,   19,   29,   29,   57,   57,   57,   0  };
			short[] octavesISO2  = { 0,  11,   11,   19,   19,   29,   29,   29,   0  };
			short[] octaves3ISO1 = { 0,  0,    0,    19,   19,   19,   19,   19,   19,   29,   29,   29,   29,   29,   29,   57,   57,   57,   57,   57,   57,   57,   57,   57,   19,   0,  0  };
			short[] octaves3ISO2 = { 0,  0,    0,    11,   11,   11,   11,   11,   11,   19,   19,   19,   19,   19,   19,   29,   29,   29,   29,   29,   29,   29,   29,   29,   14,   0,  0  };

			short[] limits ;
			// Survey grade, or any standard other than ISO 9614-1, returns all zeros. This means
			// no band requirement.
			if ( octaves )
				limits = new short[9];
			else
				limits = new short[27];
			
			if ( standard == SIStandard.ISO9614_1 )
			{
				if ( octaves )
				{
					switch( gradeType )
					{
						case SIGradeType.Presision:			limits = octavesISO1; break;
						case SIGradeType.Engineering:		limits = octavesISO2; break;
					}
				}
				else
				{
					switch( gradeType )
					{
						case SIGradeType.Presision:			limits = octaves3ISO1; break;
						case SIGradeType.Engineering:		limits = octaves3ISO2; break;
					}
				}
			}
			
			return limits;
		}

		/// <summary>
		/// Get the field non uniformity limit used for status CPB or spectrum data.
		/// </summary>
		/// <param name="standard">Standard to use for calculation.</param>
		/// <param name="noSegments">Number of segments.</param>
		/// <param name="octaves">Octave based calculation.</param>
		/// <param name="gradeType">Grade type used for measurement.</param>
		/// <param name="noBands">Number of bands in the spectrum.</param>
		/// <returns>Limits used for status calculation from field non-uniformity CPB or spectrum data.</returns>
		public static short[] FieldNonUniformityLimitsCPB( SIStandard standard, int noSegments, bool octaves, SIGradeType gradeType, int noBands )
		{
			short[] table = FieldNonUniformityTableB2CPB( standard, octaves, gradeType );
			// The result length follows the table (9 or 27), so noBands must not exceed it.
			short[] limits = new short[table.Length];
			
			for ( int i = 0; i < noBands; i++ )
			{
				// A table value of 0 marks a band with no requirement, and its limit is the
				// no-data value.
				if ( table[i] != 0 )
					limits[i] = (short) (100 * Math.Sqrt( (double)noSegments / (double)table[i] ));
				else
					limits[i] = -32768;
			}
			return limits;
		}

		/// <summary>
		/// Update the field non-uniformity status bits of the spectrum status.
		/// </summary>
		/// <param name="standard">Standard to use for calculation.</param>
		/// <param name="noSegments">Number of segments in the measuring path.</param>
		/// <param name="octaves">Octave based calculation.</param>
		/// <param name="gradeType">Grade type used for measurement.</param>
		/// <param name="noBands">Number of bands in the spectrum.</param>
		/// <param name="fieldNonUniformityCpb">Field non-uniformity CPB data.</param>
		/// <param name="statusCpb">Spectrum status information.</param>
		public static void SetFieldNonUniformityStatusCPB( SIStandard standard, int noSegments, bool octaves, SIGradeType gradeType, int noBands, short[] fieldNonUniformityCpb, short[] statusCpb )
		{
			short[] limits = FieldNonUniformityTableB2CPB( standard, octaves, gradeType );
			for ( int i = 0; i < noBands; i++ )
			{
				// The calculation is done per band with the table value. Bands whose table value
				// is 0 give a limit of 0 and flag only when noSegments is at most 0.
				double limit = limits[i] * fieldNonUniformityCpb[i] / 100d * fieldNonUniformityCpb[i] / 100d;
				if ( noSegments <= limit )
					statusCpb[i] |= StatusBit.FieldNonUniformity;
			}
		}

		/// <summary>
		/// Update the scan time is too short status bits of the spectrum status.
		/// This method won't set a status bit if status data entry contains
		/// no data ( value = 0x7FFF, Not Assigned ).
		/// </summary>
		/// <param name="octaves">Octave based calculation.</param>
		/// <param name="standard">Standard to use for calculation.</param>
		/// <param name="scanTime1">Measurements elapsed time in seconds for measurement 1.</param>
		/// <param name="noBands">Number of bands in the spectrum.</param>
		/// <param name="scanTime2">Measurements elapsed time in seconds for measurement 2.</param>
		/// <param name="statusCpb">Spectrum status information.</param>
		public static void SetScanTimeTooShortStatusCPB( bool octaves, SIStandard standard, int noBands, short scanTime1, short scanTime2, short[] statusCpb )
		{
			double[] freqTable;
			double a;
			if ( octaves )
			{
				// This is the relative bandwidth of an octave band, 2^0.5 − 2^-0.5. The
				// third-octave branch uses 2^(1/6) − 2^(-1/6).
				a = Math.Pow( 2, 0.5 ) - Math.Pow( 2, -0.5 );
				freqTable = FrequenciesOctave;
			}
			else
			{
				a = Math.Pow( 2, 0.16666666666666666 ) - Math.Pow( 2, -0.16666666666666666 );
				freqTable = FrequenciesThirdOctave;
			}

			
			switch( standard )
			{
				case SIStandard.ISO9614_1:
				{
					for ( int i = 0; i < noBands; i++ )
					{
						// For ISO 9614-1 the minimum scan time falls with band centre frequency
						// times relative bandwidth. For example, at 1000 Hz in octaves a is about
						// 0.707, so the limit is 400 / 707 ≈ 0.57 s.
						if ( scanTime1 < 400d / (freqTable[i] * a) )
							statusCpb[i] |= StatusBit.ScanTime;
					}
					break;
				}

				case SIStandard.ISO9614_2:
				case SIStandard.ECMA160:
				{
					for ( int i = 0; i < noBands; i++ )
					{
						// ISO 9614-2 and ECMA-160 require both scans to reach 20 s. The same bit
						// is set in every band if either scan is shorter.
						if ( scanTime1 < 20 || scanTime2 < 20 )
							statusCpb[i] |= StatusBit.ScanTime;
					}
					break;
				}

				case SIStandard.ANSIs12_2:
				{
					for ( int i = 0; i < noBands; i++ )
					{
						// ANSI S12.2 requires 30 s at or below 160 Hz and 10 s above.
						if ( (freqTable[i] <= 160 && scanTime1 < 30) || (freqTable[i] > 160 && scanTime1 < 10) )
							statusCpb[i] |= StatusBit.ScanTime;
					}
					break;
				}
			}
		}

		/// <summary>
		/// Update the high levels outside measurement range status bits of the broad band status.
		/// This method won't set a status bit if status data entry contains
		/// no data ( value = 0x7FFF, Not Assigned ).
		/// </summary>
		/// <param name="octaves">Octave based calculation.</param>
		/// <param name="standard">Standard to use for calculation.</param>
		/// <param name="noBands">Number of bands in the spectrum.</param>
		/// <param name="soundPowerCpbA">Sound power A-weighted CPB data.</param>
		/// <param name="soundPowerA">Sound power a broad band data .</param>
		/// <param name="status">Field nones that need updating.</param>
		public static void SetHighLevelsOutsideStatus( bool octaves, SIStandard standard, int noBands, short[] soundPowerCpbA, short soundPowerA, ref short status )
		{
			double[] freqTable;
			if ( octaves )
				freqTable = FrequenciesOctave;
			else
				freqTable = FrequenciesThirdOctave;

			switch( standard )
			{
				case SIStandard.ISO9614_1:
				case SIStandard.ISO9614_2:
				{
					for ( int i = 0; i < noBands; i++ )
					{
						// Only bands below 50 Hz or above 6300 Hz are tested. Such a band sets the
						// flag when its A-weighted power is within 6 dB of the total.
						if ( freqTable[i] < 50 || freqTable[i] > 6300 )
						{
							if ( soundPowerCpbA[i] > soundPowerA - 600 )
								status = (short) (status | StatusBit.HighlevelsOutside);
						}
					}
					break;
				}

				case SIStandard.ECMA160:
				{
					for ( int i = 0; i < noBands; i++ )
						if ( freqTable[i] > 6300 && soundPowerCpbA[i] > soundPowerA - 600 )
							status = (short) (status | StatusBit.HighlevelsOutside);
					break;
				}

				case SIStandard.ANSIs12_2:
				break;
			}
		}


		/// <summary>
		/// Set spectrum status information accroding to its correlation with a broad band status.
		/// </summary>
		/// <param name="noBands">Number of bands in the spectrum.</param>
		/// <param name="statusCpbOut">Status CPB ouput data.</param>
		/// <param name="statusCpbIn">Status CPB input data.</param>
		public static void OrSpectrumStatus( int noBands, short[] statusCpbOut, short[] statusCpbIn )
		{
			for ( int i = 0; i < noBands; i++ )
				statusCpbOut[i] |= statusCpbIn[i];
		}

		/// <summary>
		/// Update the Underrange status bits of the spectrum status.
		/// This method won't set a status bit if status data entry contains
		/// no data ( value = 0x7FFF, Not Assigned ).
		/// </summary>
		/// <param name="octaves">Octave based calculation.</param>
		/// <param name="noBands">Number of bands in the spectrum.</param>
		/// <param name="elapsedTime">Measurements elapsed time in seconds.</param>
		/// <param name="spacer">The spacer between the probe microphones in [m].</param>
		/// <param name="transducerName">Intensity probe name as a string.</param>
		/// <param name="windScreenCorrection">Set wether to use the windscreen correction.</param>
		/// <param name="lowRange">Set wether the low range gain was used.</param>
		/// <param name="ambientTemperature">The ambient temperature in degrees Kelvin.</param>
		/// <param name="ambientPressure">The ambient pressure in [Pa].</param>
		/// <param name="pressureCpb">Pressure CPB data.</param>
		/// <param name="intensityCpb">Intensity CPB data.</param>
		/// <param name="statusCpb">Spectrum status information.</param>
		public static void SetUnderrangeStatus( bool octaves, int noBands, int elapsedTime, double spacer, string transducerName, bool windScreenCorrection, bool lowRange, double ambientTemperature, double ambientPressure, short[] pressureCpb, short[] intensityCpb, short[] statusCpb )
		{
			double[] PTab = null;
			{
				double[] aTab = null;
				double[] bTab = null;

				// The probe name selects one of twelve table sets per probe, according to
				// windscreen, octave or third octave, and low range.
				switch( transducerName )
				{
					case "4178":
					{
						if ( windScreenCorrection )
						{
							if ( octaves )
							{
								if ( lowRange )
								{
									PTab = IntensUR4178WindscreenIntensity.PTab30dB1s;
									aTab = IntensUR4178WindscreenIntensity.aTab30dB1s;
									bTab = IntensUR4178WindscreenIntensity.bTab30dB1s;
								}
								else
								{
									PTab = IntensUR4178WindscreenIntensity.PTab0dB1s;
									aTab = IntensUR4178WindscreenIntensity.aTab0dB1s;
									bTab = IntensUR4178WindscreenIntensity.bTab0dB1s;
								}
							}
							else
							{
								if ( lowRange )
								{
									PTab = IntensUR4178WindscreenIntensity.PTab30dB3s;
									aTab = IntensUR4178WindscreenIntensity.aTab30dB3s;
									bTab = IntensUR4178WindscreenIntensity.bTab30dB3s;
								}
								else
								{
									PTab = IntensUR4178WindscreenIntensity.PTab0dB3s;
									aTab = IntensUR4178WindscreenIntensity.aTab0dB3s;
									bTab = IntensUR4178WindscreenIntensity.bTab0dB3s;
								}
							}
						}
						else
						{
							if ( octaves )
							{
								if ( lowRange )
								{
									PTab = IntensUR4178Intensity.PTab30dB1s;
									aTab = IntensUR4178Intensity.aTab30dB1s;
									bTab = IntensUR4178Intensity.bTab30dB1s;
								}
								else
								{
									PTab = IntensUR4178Intensity.PTab0dB1s;
									aTab = IntensUR4178Intensity.aTab0dB1s;
									bTab = IntensUR4178Intensity.bTab0dB1s;
								}
							}
							else
							{
								if ( lowRange )
								{
									PTab = IntensUR4178Intensity.PTab30dB3s;
									aTab = IntensUR4178Intensity.aTab30dB3s;
									bTab = IntensUR4178Intensity.bTab30dB3s;
								}
								else
								{
									PTab = IntensUR4178Intensity.PTab0dB3s;
									aTab = IntensUR4178Intensity.aTab0dB3s;
									bTab = IntensUR4178Intensity.bTab0dB3s;
								}
							}
						}
						break;
					}

					case "4181":
					{
						if ( windScreenCorrection )
						{
							if ( octaves )
							{
								if ( lowRange )
								{
									PTab = IntensUR4181WindscreenIntensity.PTab30dB1s;
									aTab = IntensUR4181WindscreenIntensity.aTab30dB1s;
									bTab = IntensUR4181WindscreenIntensity.bTab30dB1s;
								}
								else
								{
									PTab = IntensUR4181WindscreenIntensity.PTab0dB1s;
									aTab = IntensUR4181WindscreenIntensity.aTab0dB1s;
									bTab = IntensUR4181WindscreenIntensity.bTab0dB1s;
								}
							}
							else
							{
								if ( lowRange )
								{
									PTab = IntensUR4181WindscreenIntensity.PTab30dB3s;
									aTab = IntensUR4181WindscreenIntensity.aTab30dB3s;
									bTab = IntensUR4181WindscreenIntensity.bTab30dB3s;
								}
								else
								{
									PTab = IntensUR4181WindscreenIntensity.PTab0dB3s;
									aTab = IntensUR4181WindscreenIntensity.aTab0dB3s;
									bTab = IntensUR4181WindscreenIntensity.bTab0dB3s;
								}
							}
						}
						else
						{
							if ( octaves )
							{
								if ( lowRange )
								{
									PTab = IntensUR4181Intensity.PTab30dB1s;
									aTab = IntensUR4181Intensity.aTab30dB1s;
									bTab = IntensUR4181Intensity.bTab30dB1s;
								}
								else
								{
									PTab = IntensUR4181Intensity.PTab0dB1s;
									aTab = IntensUR4181Intensity.aTab0dB1s;
									bTab = IntensUR4181Intensity.bTab0dB1s;
								}
							}
							else
							{
								if ( lowRange )
								{
									PTab = IntensUR4181Intensity.PTab30dB3s;
									aTab = IntensUR4181Intensity.aTab30dB3s;
									bTab = IntensUR4181Intensity.bTab30dB3s;
								}
								else
								{
									PTab = IntensUR4181Intensity.PTab0dB3s;
									aTab = IntensUR4181Intensity.aTab0dB3s;
									bTab = IntensUR4181Intensity.bTab0dB3s;
								}
							}
						}
						break;
					}

					case "4197":
					{
						if ( windScreenCorrection )
						{
							if ( octaves )
							{
								if ( lowRange )
								{
									PTab = IntensUR4197WindscreenIntensity.PTab30dB1s;
									aTab = IntensUR4197WindscreenIntensity.aTab30dB1s;
									bTab = IntensUR4197WindscreenIntensity.bTab30dB1s;
								}
								else
								{
									PTab = IntensUR4197WindscreenIntensity.PTab0dB1s;
									aTab = IntensUR4197WindscreenIntensity.aTab0dB1s;
									bTab = IntensUR4197WindscreenIntensity.bTab0dB1s;
								}
							}
							else
							{
								if ( lowRange )
								{
									PTab = IntensUR4197WindscreenIntensity.PTab30dB3s;
									aTab = IntensUR4197WindscreenIntensity.aTab30dB3s;
									bTab = IntensUR4197WindscreenIntensity.bTab30dB3s;
								}
								else
								{
									PTab = IntensUR4197WindscreenIntensity.PTab0dB3s;
									aTab = IntensUR4197WindscreenIntensity.aTab0dB3s;
									bTab = IntensUR4197WindscreenIntensity.bTab0dB3s;
								}
							}
						}
						else
						{
							if ( octaves )
							{
								if ( lowRange )
								{
									PTab = IntensUR4197Intensity.PTab30dB1s;
									aTab = IntensUR4197Intensity.aTab30dB1s;
									bTab = IntensUR4197Intensity.bTab30dB1s;
								}
								else
								{
									PTab = IntensUR4197Intensity.PTab0dB1s;
									aTab = IntensUR4197Intensity.aTab0dB1s;
									bTab = IntensUR4197Intensity.bTab0dB1s;
								}
							}
							else
							{
								if ( lowRange )
								{
									PTab = IntensUR4197Intensity.PTab30dB3s;
									aTab = IntensUR4197Intensity.aTab30dB3s;
									bTab = IntensUR4197Intensity.bTab30dB3s;
								}
								else
								{
									PTab = IntensUR4197Intensity.PTab0dB3s;
									aTab = IntensUR4197Intensity.aTab0dB3s;
									bTab = IntensUR4197Intensity.bTab0dB3s;
								}
							}
						}
						break;
					}
				}

				// Unknown transducer names leave every table null, and the underrange check is
				// skipped entirely.
				if ( PTab != null )
				{
					// A zero spacer, temperature or pressure would make the correction
					// meaningless, so no underrange bits are set in that case.
					if ( spacer != 0 && ambientTemperature != 0 && ambientPressure != 0 )
					{
						for ( int i = 0; i < noBands; i++ )
						{
							// The correction coefficient scales the table values from the
							// reference spacer of 0.012 m to the actual spacer. For example, a
							// spacer of 0.012 gives an exponent of 0, so C equals bTab[i].
							double C = Math.Pow( aTab[i], 10 * Math.Log10( spacer / 0.012 ) ) * bTab[i];
							double ppa = DB100.FromdB100( pressureCpb[i] );
							// Measured intensity is corrected to reference conditions of 101300 Pa
							// and 293.15 K. At exactly those conditions the factor is 1.
							double Ipa = DB100.FromdB100( intensityCpb[i] ) * ambientPressure / 101300 * 293.15 / ambientTemperature;
							// A band is flagged under range when the pressure is below the table
							// floor times a fixed factor, or when the probe's residual term
							// C·sqrt((p − floor)/elapsedTime) exceeds the corrected intensity. An
							// elapsedTime of zero divides by zero here.
							bool status = ppa < PTab[i] * 9.1954816238 || (C * Math.Sqrt( (ppa - PTab[i]) / elapsedTime) / Ipa > 1);
							if ( status )
								statusCpb[i] |= StatusBit.Underrange;
						}
					}
				}
			}
		}

		/// <summary>
		/// Get max field check if needed.
		/// </summary>
		/// <param name="octaves">Octave based calculation.</param>
		/// <param name="standard">Standard to use for calculation.</param>
		/// <returns>Max field check of null if not needed</returns>
		public static short [] FieldCheckLimitCPB( bool octaves, SIStandard standard )
		{
			//						  					31.5,  63,  125,  250,  500,  1000, 2000, 4000, 8000
			short[] octavesANSIs12_2  =	{ -32768, -32768, 150, 100, 100,  100,  100,  100,  150 };
			short[] octaves3ANSIs12_2 = { -32768, -32768, -32768, -32768, -32768, -32768, 150, 150, 150, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 100, 150, 150, 150 };
			// Outside ANSI S12.2 every band gets the same limit of 150.
			short[] octaves9NonANSIs12_2 = {  150, 150, 150,  150,  150,  150,  150,  150,  150 };
			short[] octaves3NonANSIs12_2 = {  150, 150, 150, 150, 150, 150, 150, 150, 150,
															  150, 150, 150, 150, 150, 150, 150, 150, 150,
															  150, 150, 150, 150, 150, 150, 150, 150, 150 };

			short[] limit;
			if ( standard == SIStandard.ANSIs12_2 )
			{
				if ( octaves )
					limit = octavesANSIs12_2;
				else
					limit = octaves3ANSIs12_2;
			}
			else
			{
				if ( octaves )
					limit = octaves9NonANSIs12_2;
				else
					limit = octaves3NonANSIs12_2;
			}

			return limit;
		}
		#endregion

		#region Frequency Tables

		// octave frequency table values 
		/// <summary>
		/// Frequencies for octave analysis
		/// </summary>
		public static readonly double[] FrequenciesOctave = { 0.3150000000000000E+02,
																													0.6300000000000000E+02,
																													0.1250000000000000E+03,
																													0.2500000000000000E+03,
																													0.5000000000000000E+03,
																													0.1000000000000000E+04,
																													0.2000000000000000E+04,
																													0.4000000000000000E+04,
																													0.8000000000000000E+04 };

		// third octave frequency table values 
		/// <summary>
		/// Frequencies for third octave analysis
		/// </summary>
		public static readonly double[] FrequenciesThirdOctave = { 0.2500000000000000E+02,
																														 0.3150000000000000E+02,
																														 0.4000000000000000E+02,
																														 0.5000000000000000E+02,
																														 0.6300000000000000E+02,
																														 0.8000000000000000E+02,
																														 0.1000000000000000E+03,
																														 0.1250000000000000E+03,
																														 0.1600000000000000E+03,
																														 0.2000000000000000E+03,
																														 0.2500000000000000E+03,
																														 0.3150000000000000E+03,
																														 0.4000000000000000E+03,
																														 0.5000000000000000E+03,
																														 0.6300000000000000E+03,
																														 0.8000000000000000E+03,
																														 0.1000000000000000E+04,
																														 0.1250000000000000E+04,
																														 0.1600000000000000E+04,
																														 0.2000000000000000E+04,
																														 0.2500000000000000E+04,
																														 0.3150000000000000E+04,
																														 0.4000000000000000E+04,
																														 0.5000000000000000E+04,
																														 0.6300000000000000E+04,
																														 0.8000000000000000E+04,
																														 0.1000000000000000E+05 };

		// A-weighting table values 
		/// <summary>
		/// A-weighting values for octave analysis.
		/// </summary>
		public static readonly short[] aWeightingOctave = {		-3940,
																												-2620,
																												-1610,
																												-860,
																												-320,
																												0,
																												120,
																												100,
																												-110 };

		// A-weighting table values 
		/// <summary>
		/// A-weighting values for third octave analysis.
		/// </summary>
		public static readonly short[] aWeightingThirdOctave = { -4470,
																															 -3940,
																															 -3460,
																															 -3020,
																															 -2620,
																															 -2250,
																															 -1910,
																															 -1610,
																															 -1340,
																															 -1090,
																															 -860,
																															 -660,
																															 -480,
																															 -320,
																															 -190,
																															 -80,
																															 0,
																															 60,
																															 100,
																															 120,
																															 130,
																															 120,
																															 100,
																															 50,
																															 -10,
																															 -110,
																															 -250 };

		#endregion
	}
}
