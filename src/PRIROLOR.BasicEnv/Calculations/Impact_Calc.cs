using System;

namespace PRIROLOR.BasicEnv.Calculations
{	
	public partial class BACalculation
	{
		#region Documentation
	    /* The members of class Impact_Calc are used to carry out the impact sound insulation calculations.
		 */
	
	#endregion

		/// <summary>
		/// This class contains all impact calculations.
		/// </summary>
		public partial class Impact_calc
		{
			/// <summary>
			/// This is the interface to the outside world for calculation of
			/// the impact sound pressure level curves as specified by several
			/// standards for impact sound insulation.
			/// 
			/// At the time of writing (version 1.4e), all procedures take mean spectra as 
			/// one input.
			/// </summary>
			/// <param name="Standard">
			/// The standard to use for all further computations.
			/// Must be a member of the enum BACalculation.SuppStd.
			/// </param>
			/// <param name="Formula">
			/// The impact formula to use for the level correction.
			/// </param>
			/// <param name="VolumeIn">
			/// Receiving room volume.
			/// </param>
			/// <param name="T0In">
			/// Reference reverberation time.
			/// </param>
			/// <param name="StartFreqIndex">
			/// Index of the first band. It is used for the rubber hammer correction (NEN) only.
			/// </param>
			/// <param name="RubberHammers">
			/// Flags whether the rubber hammers where used for the measurement.
			/// </param>
			/// <param name="stoneOrWood">
			/// Defines the impact floor type - stone or wooden.
			/// </param>
			/// <param name="L2_Avg">
			/// 1/3-octave curves. The first index counts the measurement positions, the
			/// second index goes over the frequency bands.
			/// </param>
			/// <param name="L2_Status">
			/// Status matrix for the spectra L2_Avg. The first index counts the measurement
			/// positions, the second index goes over the frequency bands.
			/// </param>
			/// <param name="L2_PosStatus">
			/// Position status words of the spectra L2_Avg.
			/// </param>
			/// <param name="T2_Avg">
			/// Averaged reverberation time per frequency band.
			/// </param>
			/// <param name="T2_Status">
			/// Status per frequency band of the reverberation time.
			/// </param>
			/// <param name="T2_PosStatus">
			/// Position status of T2_Status.
			/// </param>
			/// <param name="L_Result">
			/// Result curve for current measurement position.
			/// </param>
			/// <param name="L_Status">
			/// Matrix with status values corresponding to L_Result.
			/// </param>
			/// <param name="L_PosStatus">
			/// position status of L_Result.
			/// </param>
			public void Calculate_Impact_Sound_Insulation(SuppStd     Standard,
			                                              Impact_Formula Formula, 
			                                              double      VolumeIn,
			                                              double      T0In,
			                                              short       StartFreqIndex,
			                                              bool        RubberHammers,
                                                          FloorType   stoneOrWood,
			                                              double[][]  L2_Avg,
			                                              int[][]     L2_Status,
			                                              int[]       L2_PosStatus,
			                                              double[]    T2_Avg,
			                                              int[]       T2_Status,
			                                              int         T2_PosStatus,
			                                              short[]     L_Result,
			                                              int[]       L_Status,
			                                              out int     L_PosStatus)
			{
				// Dummy only carries the band count into the rubber hammer range check further
				// down.
				int       Dummy, i, j;
				short     BandStart;
				// Every position row is assumed to have as many bands as the first row; an empty
				// L2_Avg throws here before any output is written.
				int       Lnumber = L2_Avg.Length; int LnumBands = L2_Avg[0].Length;          
				short     Modus = 0;
				
				double    Corr = 0, LogSumLnTx_L0 = 0;
				short     LogNumLnTx_L0 = 0;
				int       LogStatusLnTx_L0 = 0;
				int status = 0;
				
				// The volume is held in hundredths, e.g. 52.345 m³ becomes 5235 after rounding,
				// and the Ln correction below relies on that scale.
				int       VolumeInCopyRound = RoundTodB100_int (VolumeIn * 100.0);
				// The reference reverberation time is held in hundredths as well, e.g. 0.5 s
				// becomes 50, so T2_Avg is divided by this scaled value in the LnT correction.
				short     T0InCopy = RoundTodB100 (T0In * 100.0);
							
				
				// The out parameter must be assigned before any early path, so it starts at zero
				// and only gains bits from the input status words.
				L_PosStatus = 0;
			
				// Modus stays 0 for a standard or formula not listed here, so no reverberation or
				// volume correction is applied and levels pass through as measured.
				switch (Standard)
				{
					case SuppStd.None:
					case SuppStd.NEN:
					case SuppStd.ASTM:
					case SuppStd.ISO:
					case SuppStd.SS:
					case SuppStd.DIN:
					case SuppStd.OeNORM:
					case SuppStd.BS:
					case SuppStd.Sia:
					case SuppStd.UNI:
					case SuppStd.NF:
					case SuppStd.NBE:
					case SuppStd.BREW:
				    case SuppStd.NEN2006:
                    case SuppStd.CNS:
                    case SuppStd.CTE:
					{
						switch (Formula)
						{
						    // Modus 1 normalises to the reference reverberation time T0.
						    case Impact_Formula.L_nT:  // correction with -10*Log10(T/T0)
						    case Impact_Formula.LnT:
						    {
						        Modus = 1;
						        break;
						    }
						    // Modus 2 normalises to the absorption area derived from volume and
						    // reverberation time.
						    case Impact_Formula.L_n:    // correction with the equivalent absorption area from V and T
						    case Impact_Formula.Ln:
						    {
						        Modus = 2;
						        break;
						    }
						    // Modus 3 is used only in the CNS branch, where the per-band levels
						    // are copied without any correction.
						    case Impact_Formula.Ll:
						    case Impact_Formula.Lh:
						    {
						        Modus = 3;
						        break;
						    }
						}
						break;
					}
				}

						// Only the MANUAL bit can survive this mask, and L_PosStatus is zero at
						// this point, so the result is still zero.
						L_PosStatus = L_PosStatus & CalculationSupport.MANUAL;

					// CNS can't calculate overall Ln.w, only for every individual band
					// thus has different mandatory checks in the tool.
					if (Standard == SuppStd.CNS)
					{
						// Only positions that hold data and are not excluded contribute to a band
						// result; the other positions are skipped entirely.
						for (j = 0; j < Lnumber; j++)
						{
							if (CalculationSupport.Get (L2_PosStatus [j], CalculationSupport.DATAPRESENT) != 0
							    && CalculationSupport.Get (L2_PosStatus [j], CalculationSupport.EXCLUDED) == 0)
							{
								for (i = 0; i < LnumBands; i++)
								{
									// Kick out the flags that are not required.
									status = CalculationSupport.MANUALAFF | CalculationSupport.BACKGRUNACC
												| CalculationSupport.BACKGRCORR | CalculationSupport.UNDERRANGE
												| CalculationSupport.OVERLOADED | CalculationSupport.COPIEDAFF
												| CalculationSupport.ALLUNDER | CalculationSupport.NONOISEFL
												| CalculationSupport.Y1LTNOISEFL | CalculationSupport.LEVELY1TL
												| CalculationSupport.Y2LTNOISEFL | CalculationSupport.LEVELY2TL
												| CalculationSupport.Y2LTMIN | CalculationSupport.SLOPEPOINTS
												| CalculationSupport.POSSLOPE | CalculationSupport.REGRESPOINTS
												| CalculationSupport.BTLT16 | CalculationSupport.DIFFGT10PCT
												| CalculationSupport.CORRCOEFTS | CalculationSupport.T30REPBYT20
												| CalculationSupport.MISSINGB2 | CalculationSupport.STANDARDDEVIATIONEXCEEDED;

									// A band the user entered by hand keeps its status, so the
									// manual flag is not lost on recalculation.
									if ((L_Status [i] & CalculationSupport.MANUAL) == 0)
										L_Status[i] = 0;

									// Only the listed quality flags are carried over from the
									// input; DATAPRESENT, MANUAL and COPIED themselves are never
									// copied by this mask.
									L_Status [i] = L_Status [i] | (L2_Status [j][i] & status);

									// A manual or copied input band is reported as "affected" on
									// the result band, not as manual or copied itself.
									if (CalculationSupport.Get (L2_Status [j][i], CalculationSupport.MANUAL) != 0)
										CalculationSupport.Set (ref L_Status [i], CalculationSupport.MANUALAFF);
									if (CalculationSupport.Get (L2_Status [j][i], CalculationSupport.COPIED) != 0)
										CalculationSupport.Set (ref L_Status [i], CalculationSupport.COPIEDAFF);
										
									// Non-manual bands are reset to short.MinValue, which marks
									// "no value" until a valid level overwrites them.
									if ((L_Status[i] & CalculationSupport.MANUAL) == 0)
										         L_Result [i] = short.MinValue;
										
									// A band flagged as excluded or under range is never used as a
									// level, although its quality flags were already merged above.
									if (CalculationSupport.Get (L2_Status [j][i], CalculationSupport.DATAPRESENT) != 0
								        && CalculationSupport.Get (L2_Status [j][i],
                                      (CalculationSupport.EXCLUDED | CalculationSupport.UNDERRANGE)) == 0)
									{
										switch (Modus)
										{
										    case 3:
										    {
										        if ((L_Status[i] & CalculationSupport.MANUAL) == 0)
										        {
										            // For any other reference curve increment the band
										            // keeps short.MinValue while still being flagged
										            // DATAPRESENT.
										            switch (referenceCurveIncrement)
										            {
										                case 10:
										                {
										                    // With an increment of 10 the ASTM-style rating
										                    // works on 0.1 dB steps, so the result is kept to
										                    // the nearest 0.1 dB.
										                    L_Result[i] = RoundNearest0_1dB((short)L2_Avg[j][i]);
										                    break;
										                }
										                case 100:
										                {
										                    // With an increment of 100 the rating works on whole
										                    // dB steps, so the result is rounded to 1 dB.
										                    L_Result[i] = RoundNearest1dB((short)L2_Avg[j][i]);
										                    break;
										                }
										            }
										        }
									                // Set status bit
										        CalculationSupport.Set(ref L_Status[i], CalculationSupport.DATAPRESENT);
										        break;
                                    }
										}
									}
								}
							}
						}
						// The position mask is the same as the band mask; DATAPRESENT is handled
						// separately because the mask does not include it.
						status = CalculationSupport.MANUALAFF | CalculationSupport.BACKGRUNACC
									| CalculationSupport.BACKGRCORR | CalculationSupport.UNDERRANGE
									| CalculationSupport.OVERLOADED | CalculationSupport.COPIEDAFF
									| CalculationSupport.ALLUNDER | CalculationSupport.NONOISEFL
									| CalculationSupport.Y1LTNOISEFL | CalculationSupport.LEVELY1TL
									| CalculationSupport.Y2LTNOISEFL | CalculationSupport.LEVELY2TL
									| CalculationSupport.Y2LTMIN | CalculationSupport.SLOPEPOINTS
									| CalculationSupport.POSSLOPE | CalculationSupport.REGRESPOINTS
									| CalculationSupport.BTLT16 | CalculationSupport.DIFFGT10PCT
									| CalculationSupport.CORRCOEFTS | CalculationSupport.T30REPBYT20
									| CalculationSupport.MISSINGB2 | CalculationSupport.STANDARDDEVIATIONEXCEEDED;

						// The band scan is repeated for every position, but it only sets one bit,
						// so doing it more than once does not change the result.
						for (j = 0; j < Lnumber; j++)
						{
							for (i = 0; i < LnumBands; i++)
							{
								// One band holding data is enough to mark the whole result
								// position as present.
								if (CalculationSupport.Get (L_Status [i], CalculationSupport.DATAPRESENT) != 0)
									CalculationSupport.Set (ref L_PosStatus, CalculationSupport.DATAPRESENT);
							}

							L_PosStatus = L_PosStatus | (L2_PosStatus [j] & status);

							if (CalculationSupport.Get (L2_PosStatus [j], CalculationSupport.MANUAL) != 0)
								CalculationSupport.Set (ref L_PosStatus, CalculationSupport.MANUALAFF);
							if (CalculationSupport.Get (L2_PosStatus [j], CalculationSupport.COPIED) != 0)
								CalculationSupport.Set (ref L_PosStatus, CalculationSupport.COPIEDAFF);
						}
					}
					else // all other standards using impact procedures in 1/3 octave bands
					{
						// Kick out the flags that are not required.
						status =  CalculationSupport.MANUALAFF | CalculationSupport.BACKGRUNACC
									| CalculationSupport.BACKGRCORR | CalculationSupport.UNDERRANGE
									| CalculationSupport.OVERLOADED | CalculationSupport.COPIEDAFF
									| CalculationSupport.ALLUNDER | CalculationSupport.NONOISEFL
									| CalculationSupport.Y1LTNOISEFL | CalculationSupport.LEVELY1TL
									| CalculationSupport.Y2LTNOISEFL | CalculationSupport.LEVELY2TL
									| CalculationSupport.Y2LTMIN | CalculationSupport.SLOPEPOINTS
									| CalculationSupport.POSSLOPE | CalculationSupport.REGRESPOINTS
									| CalculationSupport.BTLT16 | CalculationSupport.DIFFGT10PCT
									| CalculationSupport.CORRCOEFTS | CalculationSupport.T30REPBYT20
									| CalculationSupport.MISSINGB2 | CalculationSupport.VIOLATED6dBRULE
									| CalculationSupport.STANDARDDEVIATIONEXCEEDED;

						// Each band is handled in a fixed order: reset, compute the correction,
						// merge the T and L flags, take the level, then round.
						for (i = 0; i < LnumBands; i++)
						{
							if ((L_Status [i] & CalculationSupport.MANUAL) == 0)
							{
								L_Result [i] = short.MinValue;
							}

							// Corr must be reset for every band, otherwise a band without a valid
							// T would inherit the previous band's correction.
							Corr = 0;

							// Without valid reverberation data for a band the correction stays 0,
							// and the band is still filled from the uncorrected level.
							if (CalculationSupport.Get (T2_Status [i], CalculationSupport.DATAPRESENT) != 0
							    && CalculationSupport.Get (T2_Status [i],
							                              CalculationSupport.EXCLUDED | CalculationSupport.UNDERRANGE) == 0)
							{
								switch (Modus)
								{
									// incorporating the -10 * Log10 (T / T0)
									case 1:
									{
										// Both values must be positive, because the logarithm of
										// zero or of a negative ratio cannot be taken; otherwise
										// the correction stays 0.
										if (T2_Avg[i] > 0 && T0InCopy > 0)
											Corr = -Log10 (T2_Avg[i] / T0InCopy);
										break;
									}
									// incorporating the equivalent absorption area from volume and reverberation time
									case 2:   
									{
										// The same positivity guard applies; a zero volume or zero
										// T leaves the level uncorrected.
										if (VolumeInCopyRound > 0 && T2_Avg[i] > 0)
											Corr = Log10 (0.016 * VolumeInCopyRound / T2_Avg[i]);
										break;
									}
								}
							}

							// Kick out the flags that are not required.
							status =  CalculationSupport.MANUALAFF | CalculationSupport.BACKGRUNACC
										| CalculationSupport.BACKGRCORR | CalculationSupport.UNDERRANGE
										| CalculationSupport.OVERLOADED | CalculationSupport.COPIEDAFF
										| CalculationSupport.ALLUNDER | CalculationSupport.NONOISEFL
										| CalculationSupport.Y1LTNOISEFL | CalculationSupport.LEVELY1TL
										| CalculationSupport.Y2LTNOISEFL | CalculationSupport.LEVELY2TL
										| CalculationSupport.Y2LTMIN | CalculationSupport.SLOPEPOINTS
										| CalculationSupport.POSSLOPE | CalculationSupport.REGRESPOINTS
										| CalculationSupport.BTLT16 | CalculationSupport.DIFFGT10PCT
										| CalculationSupport.CORRCOEFTS | CalculationSupport.T30REPBYT20
										| CalculationSupport.MISSINGB2 | CalculationSupport.CORRECTEDVOL
										| CalculationSupport.STANDARDDEVIATIONEXCEEDED;

							// The reverberation flags are merged first, so the result band shows
							// problems from T even when all of its L positions are clean.
							L_Status [i] = L_Status [i] | (T2_Status [i] & status);

							if (CalculationSupport.Get (T2_Status [i], CalculationSupport.MANUAL) != 0)
								CalculationSupport.Set (ref L_Status [i], CalculationSupport.MANUALAFF);
							if (CalculationSupport.Get (T2_Status [i], CalculationSupport.COPIED) != 0)
								CalculationSupport.Set (ref L_Status [i], CalculationSupport.COPIEDAFF);

							for (j = 0; j < Lnumber; j++)
							{
								if (CalculationSupport.Get (L2_PosStatus [j], CalculationSupport.DATAPRESENT) != 0
								    && CalculationSupport.Get (L2_PosStatus [j], CalculationSupport.EXCLUDED) == 0)
								{
									L_Status [i] = L_Status [i] | (L2_Status [j][i] & status);

									if (CalculationSupport.Get (L2_Status [j][i], CalculationSupport.MANUAL) != 0)
										CalculationSupport.Set (ref L_Status [i], CalculationSupport.MANUALAFF);
									if (CalculationSupport.Get (L2_Status [j][i], CalculationSupport.COPIED) != 0)
										CalculationSupport.Set (ref L_Status [i],
										                            CalculationSupport.COPIEDAFF);

									// A manual band is never overwritten by a measured value,
									// although its flags still accumulate.
									if (CalculationSupport.Get (L2_Status [j][i], CalculationSupport.DATAPRESENT) != 0
									    && (L_Status [i] & CalculationSupport.MANUAL) == 0)
									{
										// NEN2006 averages all valid positions energetically
										// instead of keeping only the last one. The level is in
										// hundredths of dB, so dividing by 1000 gives L/10 in dB,
										// e.g. 6000 → 10^6.
										if (Standard == SuppStd.NEN2006)
										{
											LogSumLnTx_L0 += Math.Pow (10.0, (L2_Avg [j][i] + Corr)/1000.0);
											// The status of the averaged band is the union over
											// all contributing positions.
											LogStatusLnTx_L0 |= L_Status [i] | CalculationSupport.DATAPRESENT;
											LogNumLnTx_L0++;
										}
										// Set status bit
										CalculationSupport.Set (ref L_Status [i],
										                            CalculationSupport.DATAPRESENT);
										// For the other standards the last valid position wins,
										// because each valid position overwrites the previous
										// result.
										L_Result [i] = (short) (L2_Avg [j][i] + Corr);
									}
								}
							}
							if (Standard == SuppStd.NEN2006 && LogNumLnTx_L0 > 0)
							{
								// The mean energy is converted back to a level with the same Log10
								// helper; the accumulators are then cleared so the next band
								// starts fresh.
								L_Result[i] = (short)(Log10(LogSumLnTx_L0 / LogNumLnTx_L0));
								L_Status[i] = LogStatusLnTx_L0;
								LogNumLnTx_L0 = 0;
								LogSumLnTx_L0 = 0;
								LogStatusLnTx_L0 = 0;
							}
							if (CalculationSupport.Get (L_Status [i], CalculationSupport.DATAPRESENT) != 0)
							{
								if ((L_Status [i] & CalculationSupport.MANUAL) == 0)
								{
									// a. 1.4e, Nov. 2004
									// The result from the last curve is rounded. If the curves have
									// been measured in third octave bands the value is rounded to the nearest 1/10 dB.
									if (Standard != SuppStd.ASTM)
                                    {
                                        L_Result[i] = RoundNearest0_1dB(L_Result[i]);
                                    }
                                    else
                                    {   // for ASTM, there are two procedures depending on the increment being used for norm ref curve. This requires an ASTM exception
                                        switch (referenceCurveIncrement)
                                        {
                                            case 10:
                                            {
                                                L_Result[i] = RoundNearest0_1dB(L_Result[i]);
                                                break;
                                            }
                                            case 100:
                                            {
                                                L_Result[i] = RoundNearest1dB(L_Result[i]);
                                                break;
                                            }
                                        }
                                    }
								}

								// Set status bit
								CalculationSupport.Set (ref L_PosStatus, CalculationSupport.DATAPRESENT);
							}

							// This rounding is applied to every band, including manual bands and
							// bands still at short.MinValue.
							L_Result[i] = RoundNearest0_1dB(L_Result[i]);
						}

						status = CalculationSupport.MANUALAFF | CalculationSupport.BACKGRUNACC
									| CalculationSupport.BACKGRCORR | CalculationSupport.UNDERRANGE
									| CalculationSupport.OVERLOADED | CalculationSupport.COPIEDAFF
									| CalculationSupport.ALLUNDER | CalculationSupport.NONOISEFL
									| CalculationSupport.Y1LTNOISEFL | CalculationSupport.LEVELY1TL
									| CalculationSupport.Y2LTNOISEFL | CalculationSupport.LEVELY2TL
									| CalculationSupport.Y2LTMIN | CalculationSupport.SLOPEPOINTS
									| CalculationSupport.POSSLOPE | CalculationSupport.REGRESPOINTS
									| CalculationSupport.BTLT16 | CalculationSupport.DIFFGT10PCT
									| CalculationSupport.CORRCOEFTS | CalculationSupport.T30REPBYT20
									| CalculationSupport.MISSINGB2 | CalculationSupport.CORRECTEDVOL
									| CalculationSupport.STANDARDDEVIATIONEXCEEDED;
						// Each position's status is combined with the single reverberation
						// position status, so T flags appear on the position result even with
						// several L positions.
						for (i = 0; i < Lnumber; i++)
						{
							L_PosStatus = L_PosStatus | ((L2_PosStatus [i] | T2_PosStatus) & status);

							if (CalculationSupport.Get (L2_PosStatus [i], CalculationSupport.MANUAL) != 0)
								CalculationSupport.Set (ref L_PosStatus, CalculationSupport.MANUALAFF);
							if (CalculationSupport.Get (L2_PosStatus [i], CalculationSupport.COPIED) != 0)
								CalculationSupport.Set (ref L_PosStatus, CalculationSupport.COPIEDAFF);
							if (CalculationSupport.Get (T2_PosStatus, CalculationSupport.MANUAL) != 0)
								CalculationSupport.Set (ref L_PosStatus, CalculationSupport.MANUALAFF);
							if (CalculationSupport.Get (T2_PosStatus, CalculationSupport.COPIED) != 0)
								CalculationSupport.Set (ref L_PosStatus, CalculationSupport.COPIEDAFF);
						}
						
							// Rubber hammer correction depending on the floor type
							if (Standard == SuppStd.NEN)
							{
								if (RubberHammers)
								{
									// The correction touches five consecutive bands starting at
									// absolute band index 7. BandStart converts that to an index
									// into L_Result, e.g. StartFreqIndex 4 gives bands 3 to 7.
									Dummy = LnumBands;
			                        BandStart = (short) (7 - StartFreqIndex);
			                        int dataAvailable = CalculationSupport.Get(L_PosStatus,
			                                                                CalculationSupport.DATAPRESENT);
			                        // All five corrected bands and the position itself must hold
			                        // data, otherwise no band is corrected.
			                        for (j = 0; j < 5 && (StartFreqIndex <= 7) && ((StartFreqIndex + Dummy) > 11); j++)
			                               dataAvailable = dataAvailable & CalculationSupport.Get(L_Status[j + BandStart],
			                                                                      CalculationSupport.DATAPRESENT);

			                        if (dataAvailable != 0)
			                        {
			                               // The measured range has to cover absolute bands 7 to
			                               // 11, otherwise the five-band table would not line up
			                               // with the result.
			                               if ((StartFreqIndex <= 7) && ((StartFreqIndex + Dummy) > 11))
			                               {
                                               // Stone_Floor and Wooden_Floor each supply one
                                               // additive value per corrected band, in hundredths
                                               // of dB like the levels.
                                               short[] tmp = (stoneOrWood == FloorType.stone) ? Stone_Floor : Wooden_Floor;
			                            	   for (j = 0; j < 5; j++)
			                                   {
			                                      // Manual bands are left without the hammer
			                                      // correction, in the same way they are excluded from
			                                      // measured updates.
			                                      if ((L_Status[j + BandStart] & CalculationSupport.MANUAL) == 0)
			                                      {
			                                             L_Result[j + BandStart] =
                                                          (short)(L_Result[j + BandStart] + tmp[j]);
			                                      }
			                                   }
			                               }
			                        }
							    }
							}
					}
			}		
			

			/// <summary>
			/// This method takes the weighted result curve and calulates the impact single
			/// value by an energetic sum over the weighted bands.
			/// 
			/// </summary>
			/// <param name="Res_Start_Index">
			/// Index of first frequency of result curve.
			/// </param>
			/// <param name="Res_Stop_Index">
			/// Index of last frequency of result curve.
			/// </param>
			/// <param name="pRes_Curve">
			/// Pointer to result curve.
			/// </param>
			/// <param name="pRes_Status">
			/// Pointer to staus curve.
			/// </param>
			/// <param name="Res_PosStatus">
			/// Pointer to position status.
			/// </param>
			/// <param name="Weight_Start_Index">
			/// Index of first frequency of weighting curve.
			/// </param>
			/// <param name="Weight_Stop_Index">
			/// Index of last frequency of weighting curve.
			/// </param>
			/// <param name="pWeightCurve">
			/// Pointer to weghting curve.
			/// </param>
			/// <param name="pSingleValue">
			/// Single value.
			/// </param>
			/// <return>
			/// None.
			/// </return>
			private void French_(short Res_Start_Index, short Res_Stop_Index, ref short[] pRes_Curve, ref int[] pRes_Status, int Res_PosStatus, short Weight_Start_Index, short Weight_Stop_Index, short[] pWeightCurve, out short pSingleValue)
			{
				// French_ computes the single value as an energetic sum: each band level plus its
				// weighting, then converted back to a level.
				short i, number_Of_Bands;
				short offset_Res_and_Weight;
				double sumRelevantBands;
				int status;
				
				// Set pSingleValue to ABSOLUTEMINIMUM first
				pSingleValue = short.MinValue;
				// Number of relevant bands
				number_Of_Bands = (short)(Weight_Stop_Index - Weight_Start_Index + 1);
				// This is the offset I have to add to 'Weight_Start_Index' when I want to calculate the
				// IndexPositionInArrayRe_Res_Array for a specific frequency in the
				// weighting curve as arrays 'pWeightCurve' and 'pRes_Curve' start at position 0, and
				// 'Weight_Start_Index' is >= 'Res_Start_Index'
				offset_Res_and_Weight = (short)(Weight_Start_Index - Res_Start_Index);
				
				// Initialize data availableness, and check all relevant bands if we can carry out the computations
				status = CalculationSupport.Get(Res_PosStatus, CalculationSupport.DATAPRESENT);
				// The status starts from the position DATAPRESENT bit, and every weighted band
				// must also hold data, because a single gap blocks the result.
				for (i = 0; i < number_Of_Bands && (Res_Start_Index <= Weight_Start_Index) && (Res_Stop_Index >= Weight_Stop_Index); i++)
				{
					 status = status & CalculationSupport.Get(pRes_Status[i + offset_Res_and_Weight], CalculationSupport.DATAPRESENT);
				}
									
				// Assert bands needed are processed	
				if ((status != 0) && (Res_Start_Index <= Weight_Start_Index) && (Res_Stop_Index >= Weight_Stop_Index))
				{
						//we start at the bands indicated by the parameters, the indizes of which are kept track of in offset_Res_and_Weight
					sumRelevantBands = 0;
					for (i = 0; i < number_Of_Bands; i++)
					{
						// The weighting is added in the level domain, e.g. 5500 + (−300) = 5200
						// hundredths, which contributes 10^5.2 to the sum.
						sumRelevantBands = sumRelevantBands + Math.Pow (10, ((double)pRes_Curve [i + offset_Res_and_Weight] + (double)pWeightCurve [i]) / 1000.0);
					}
					// Set single value
					pSingleValue = RoundNFImpact1dB ((short)Log10 (sumRelevantBands));
				}
			}
			
			
			/// <summary>
			/// This procedure is responsible for the calculation of the spectrum adaptation
			/// term and the corrected single value for impact sound.
			/// 
			/// </summary>
			/// <param name="_Standard"></param>
			/// <param name="_SingleVal"></param>
			/// <param name="Res_Start_Index">
			/// Is the first frequency (band frequency) of the curve to be compared with
			/// the reference curve. If Res_Start_Index is greater than Weight_Start_Index nothing is
			/// done.
			/// </param>
			/// <param name="Res_Stop_Index">
			/// Is the last frequency (band frequency) of the curve to be compared with
			/// the reference curve. If Res_Stop_Index is smaller than Weight_Stop_Index
			/// nothing is done.
			/// </param>
			/// <param name="pRes_Curve">
			/// Points to the measurement result sound pressure level curve.
			/// </param>
			/// <param name="pRes_Status">
			/// Points to the measurement result status curve.
			/// </param>
			/// <param name="Res_PosStatus">
			/// Points to the measurement result position status.
			/// </param>
			/// <param name="Weight_Start_Index">
			/// The index of the first frequency to be used for the sum.
			/// </param>
			/// <param name="Weight_Stop_Index">
			/// The index of the last frequency to be used for the sum.
			/// </param>
			/// <param name="SingleValue">
			/// Single value, e.g. Rw from single number quantity.
			/// </param>
			/// <param name="pCorrSingleValue">
			/// Pointer to corrected single value.
			/// </param>
			/// <returns>
			/// None.
			/// </returns>
			private void Ccorr_(SuppStd _Standard, Impact_SingleVal _SingleVal, short Res_Start_Index, short Res_Stop_Index, ref short[] pRes_Curve, ref int[] pRes_Status, int Res_PosStatus, short Weight_Start_Index, short Weight_Stop_Index, short SingleValue, out short pCorrSingleValue)
			{
				// short.MinValue is the "not computable" result whenever the checks below fail.
				pCorrSingleValue = short.MinValue;
				short i = 0;
				// There are two temporary variables used for intermediate steps in the calculations.
				short temp2 = 0;
				double temp_3 = 0;

				// Number of relevant bands
				short Number_Of_Bands = (short)(Weight_Stop_Index - Weight_Start_Index + 1);
				// This is the offset I have to add to 'Weight_Start_Index' when I want to calculate the
				// IndexPositionInArrayRe_Res_Array for a specific frequency in the
				// weighting curve as arrays 'pWeightCurve' and 'pRes_Curve' start at position 0, and
				// 'Weight_Start_Index' is >= 'Res_Start_Index'
				short offset_Res_and_Weight = (short)(Weight_Start_Index - Res_Start_Index);

				// Error checking
				if (Weight_Start_Index < Res_Start_Index || Weight_Stop_Index > Res_Stop_Index)
				{
					// The weighting range must lie inside the result range, because the offset
					// below assumes this and would otherwise index before the curve.
					return;
				}

				// Initialize data availableness
				int status1 = CalculationSupport.Get(Res_PosStatus, CalculationSupport.DATAPRESENT);
				for (i=0; i < Number_Of_Bands; i++)
				{
					 status1 &= CalculationSupport.Get(pRes_Status[i + offset_Res_and_Weight], CalculationSupport.DATAPRESENT);
				}

				// Assert bands needed are processed
				if (status1 != 0 && Res_Start_Index <= Weight_Start_Index && Res_Stop_Index >= Weight_Stop_Index)
				{
					temp_3 = 0.0;
					for (i = 0; i < Number_Of_Bands; i++)
					{
						// Only the unweighted band levels are summed for the adaptation term.
						temp_3 += Math.Pow(10, (double)pRes_Curve [i + offset_Res_and_Weight]/1000.0);
					}

					// Calculate Ccorr to sum10.
					switch (referenceCurveIncrement)
					{
						case 10:
						{
							// 1500 is 15 dB in hundredths. The adaptation term is the energetic
							// sum minus 15 dB minus the single value; e.g. a sum of 6700 and a
							// single value of 5000 give 200, i.e. 2 dB.
							temp2 = RoundNearest0_1dB((short)(Log10(temp_3) - 1500.0 - (double)SingleValue));
							break;
						}
						case 100:
						{
							temp2 = RoundNearest1dB((short)(Log10(temp_3) - 1500.0 - (double)SingleValue));
							break;
						}
					}
					// For SIA the adaptation term of these single values must not be negative,
					// therefore this is a special exception checked here
					if (_Standard == SuppStd.Sia)
					{
						// For the two SIA quantities the term is clipped at zero, so the corrected
						// value is never below the single value.
						if (_SingleVal == Impact_SingleVal.L_nTwCi || _SingleVal == Impact_SingleVal.L_nTwCi50_2500)
						{
							if (temp2 < 0)
							{
								temp2 = 0;
							}
						}
					}
					// If the increment is neither 10 nor 100, temp2 stays 0 and the corrected
					// value equals the single value.
					pCorrSingleValue = (short)(SingleValue + temp2);
				}
			}


			/// <summary>
			/// Calculates the single value as the smallest of three values derived from the
			/// deviations between the weighting curve and the result curve: the mean deviation,
			/// the mean of the two smallest deviations plus 2 dB and the smallest deviation plus 4 dB.
			/// </summary>
			/// <param name="Res_Start_BandIndex"></param>
			/// <param name="Res_Stop_BandIndex"></param>
			/// <param name="pRes_Curve"></param>
			/// <param name="pRes_Status"></param>
			/// <param name="Res_PosStatus"></param>
			/// <param name="Weight_Start_BandIndex"></param>
			/// <param name="Weight_Stop_BandIndex"></param>
			/// <param name="pWeightCurve"></param>
			/// <param name="pRef_Curve"></param>
			/// <param name="pRef_Curve_Start_BandIndex"></param>
			/// <param name="pRef_Curve_Stop_BandIndex"></param>
			/// <param name="pSingleValue"></param>
			/// <param name="pMaxUnfDev"></param>
			/// <param name="pMaxUnfDev_BandIndex"></param>
			private void Calc_Ico(short Res_Start_BandIndex, short Res_Stop_BandIndex, ref short[] pRes_Curve, ref int[] pRes_Status, int Res_PosStatus, short Weight_Start_BandIndex, short Weight_Stop_BandIndex, ref short[] pWeightCurve, ref short[] pRef_Curve, ref short pRef_Curve_Start_BandIndex, ref short pRef_Curve_Stop_BandIndex, out short pSingleValue, out short pMaxUnfDev, out short pMaxUnfDev_BandIndex)
			{
				short i;
				short number_Of_Bands;
				int status;
				// This keeps its initial value only when no band is below short.MaxValue; in that
				// case the second-minimum search includes every band.
				short index_45deg_line_with_minimum_value = short.MinValue;
				short offset_Res_and_Weight;
				short Ico_1;
				short Ico_2;
				short Ico_3;

				// Number of relevant bands
				number_Of_Bands = (short)(Weight_Stop_BandIndex - Weight_Start_BandIndex + 1);
				offset_Res_and_Weight = (short)(Weight_Start_BandIndex - Res_Start_BandIndex);
				
				pSingleValue = short.MinValue;
				pMaxUnfDev = short.MinValue;
				// The reference range and the copied curve are returned even when no single value
				// can be computed, so callers can still draw the curve.
				pRef_Curve_Start_BandIndex = Weight_Start_BandIndex;
				pRef_Curve_Stop_BandIndex = Weight_Stop_BandIndex;
				pMaxUnfDev_BandIndex = Weight_Start_BandIndex;
				
				// A negative offset or more weighted bands than result bands would index outside
				// pRes_Curve, so the method returns with the defaults set above.
				if (offset_Res_and_Weight < 0 || offset_Res_and_Weight + number_Of_Bands > pRes_Curve.Length)
					return;
				
			    // Copy curve to the arrays - even when data cannot be used for calculations
			    for (i=0; i < number_Of_Bands; i++)
			    {
			        pRef_Curve[i] = pWeightCurve[i];
			    }

			    // Initialize data availableness
				status = CalculationSupport.Get(Res_PosStatus, CalculationSupport.DATAPRESENT);
				for (i=0; i < number_Of_Bands; i++)
				{
				     status &= CalculationSupport.Get(pRes_Status[i + offset_Res_and_Weight], CalculationSupport.DATAPRESENT);
				}

				// Assert bands needed are processed
				if (status != 0 && Res_Start_BandIndex <= Weight_Start_BandIndex && Res_Stop_BandIndex >= Weight_Stop_BandIndex)
				{			
					double temp_2 = 0;
					short minUnfDev, index_45deg_line_at_start_band;
					short[] diffTestCurveRefCurve = new short[number_Of_Bands];

					for (i = 0; i < number_Of_Bands; i++)
					{
						// Deviations are weighting minus result in hundredths of dB; a negative
						// value means the result lies above the weighting curve.
						diffTestCurveRefCurve[i] = (short)(pWeightCurve[i] - pRes_Curve[i + offset_Res_and_Weight]);
						temp_2 += diffTestCurveRefCurve[i];
					}	

					// Search for minimum unfavourable deviation
					minUnfDev = short.MaxValue;
					for (i = 0; i < number_Of_Bands; i++)
					{
						if (diffTestCurveRefCurve[i] < minUnfDev)
						{
							minUnfDev = diffTestCurveRefCurve[i];
							index_45deg_line_with_minimum_value = i;
						}
					}
					// Despite its name, this variable holds the smallest deviation value, not an
					// index.
					index_45deg_line_at_start_band = minUnfDev;

					// Search for minimum value of second smallest 45-deg-line
					short minimumFor45degLineExceptMinMinimum = short.MaxValue;
					// The second minimum skips only the position of the first minimum, so an equal
					// value in another band still counts, e.g. −300 and −300 give −300 for both.
					for (i = 0; i < number_Of_Bands; i++)
					{
                        if (i != index_45deg_line_with_minimum_value)
						{
							if (diffTestCurveRefCurve[i] < minimumFor45degLineExceptMinMinimum)
								minimumFor45degLineExceptMinMinimum = diffTestCurveRefCurve[i];
						}
					}

                    // Mean deviation
					Ico_1 = RoundTodB100(temp_2 / number_Of_Bands);
                    
                    // Mean of the two smallest deviations plus 2 dB
					Ico_2 = (short)((index_45deg_line_at_start_band + minimumFor45degLineExceptMinMinimum) / 2 + 
                                    200);

					// Smallest deviation plus 4 dB
					Ico_3 = (short)(index_45deg_line_at_start_band + 400);

                    // We get the absolute minimum value from all three calculations
					pSingleValue = Math.Min(Math.Min(Ico_1, Ico_2), Ico_3);
					pSingleValue = RoundNEN1dB(pSingleValue);
				}
			}			


			/// <summary>
			/// Classifies the result curve by comparison with reference curves shifted in
			/// steps of 5 dB.
			/// </summary>
			/// <param name="Res_Start_BandIndex"></param>
			/// <param name="Res_Stop_BandIndex"></param>
			/// <param name="pRes_Curve"></param>
			/// <param name="pRes_Status"></param>
			/// <param name="Res_PosStatus"></param>
			/// <param name="Weight_Start_BandIndex"></param>
			/// <param name="Weight_Stop_BandIndex"></param>
			/// <param name="pWeightCurve"></param>
			/// <param name="pRef_Curve"></param>
			/// <param name="pRef_Curve_Start_BandIndex"></param>
			/// <param name="pRef_Curve_Stop_BandIndex"></param>
			/// <param name="pSingleValue"></param>
			/// <param name="pMaxUnfDev"></param>
			private void CNS_8465_Classification(short Res_Start_BandIndex, short Res_Stop_BandIndex, ref short[] pRes_Curve, ref int[] pRes_Status, int Res_PosStatus, short Weight_Start_BandIndex, short Weight_Stop_BandIndex, ref short[] pWeightCurve, ref short[] pRef_Curve, ref short pRef_Curve_Start_BandIndex, ref short pRef_Curve_Stop_BandIndex, out short pSingleValue, ref short pMaxUnfDev)
			{
				short  i;
				short  number_Of_Bands, offset_Res_and_Weight;
				short  Comp_pos, Comp_number;
				int    status;
                
				// Number of relevant bands
				number_Of_Bands = (short)(Weight_Stop_BandIndex - Weight_Start_BandIndex + 1);
				offset_Res_and_Weight = (short)(Weight_Start_BandIndex - Res_Start_BandIndex);

				// The same bounds check as in Calc_Ico applies, but the reference curve is left
				// untouched when it fails.
				if (offset_Res_and_Weight < 0 || offset_Res_and_Weight + number_Of_Bands > pRes_Curve.Length)
				{
					pSingleValue = short.MinValue;
					return;
				}
				pSingleValue = short.MinValue;
				pMaxUnfDev = short.MinValue;
				Comp_pos = 0;
				short Comp;
				short Comp_temp = (-10000);

				// Initialize data availableness
				status = CalculationSupport.Get(Res_PosStatus, CalculationSupport.DATAPRESENT);
				for (i = 0; i < number_Of_Bands; i++)
				{
					status &= CalculationSupport.Get(pRes_Status[i + offset_Res_and_Weight], CalculationSupport.DATAPRESENT);
				}
																					
				// Assert bands needed are processed
				if (status != 0 && Res_Start_BandIndex <= Weight_Start_BandIndex && Res_Stop_BandIndex >= Weight_Stop_BandIndex)
				{			
					Comp_pos = 0;
					// Comp_temp ends as the smallest deviation of weighting minus result, in
					// hundredths of dB.
					Comp_temp = 10000;
					for (i = 0; i < number_Of_Bands; i++)
					{
						Comp = (short)(pWeightCurve[i] - pRes_Curve[i + offset_Res_and_Weight]);
						if (Comp < Comp_temp)
							Comp_temp = Comp;
					}

					// 6500 is 65 dB. Comp_number grows as the result rises above the weighting;
					// e.g. a smallest deviation of −700 gives 7200, which falls in the top class.
					Comp_number = (short)(6500 - Comp_temp);
					// Classes are 5 dB wide and Comp_pos is the matching downward shift of the
					// weighting curve; e.g. Comp_number 5800 selects Comp_pos 500, giving a single
					// value of 6000.
					if (Comp_number > 6500)
					{
						Comp_pos = -500;
						pMaxUnfDev = 700;
					}
					if (Comp_number <= 6500 && Comp_number > 6000)
					{
						Comp_pos = 0;
						pMaxUnfDev = 600;
					}
					if (Comp_number <= 6000 && Comp_number > 5500)
					{
						Comp_pos = 500;
						pMaxUnfDev = 500;
					}
					if (Comp_number <= 5500 && Comp_number > 5000)
					{
						Comp_pos = 1000;
						pMaxUnfDev = 400;
					}
					if (Comp_number <= 5000 && Comp_number > 4500)
					{
						Comp_pos = 1500;
						pMaxUnfDev = 300;
					}
					if (Comp_number <= 4500 && Comp_number > 4000)
					{
						Comp_pos = 2000;
						pMaxUnfDev = 200;
					}
					// This branch and the next both match values at or below 3500; the later one
					// wins, so anything up to 3500 ends with Comp_pos 3000 and a single value of
					// 3500.
					if (Comp_number <= 4000)
					{
						Comp_pos = 2500;
						pMaxUnfDev = 100;
					}
					if (Comp_number <= 3500)
					{
						Comp_pos = 3000;
						pMaxUnfDev = 0;
					}
					// The single value is the shifted 65 dB reference, always a multiple of 5 dB
					// between 3500 and 7000.
					pSingleValue = (short)(6500 - Comp_pos);
					for (i=0; i < number_Of_Bands; i++)
					{
						pRef_Curve[i] = (short)(pWeightCurve[i] - Comp_pos);
					}
					pRef_Curve_Start_BandIndex = Weight_Start_BandIndex;
					pRef_Curve_Stop_BandIndex = Weight_Stop_BandIndex;
				}
			}
			
			
			/// <summary>
			/// This procedure is responsible for the calculation of the reference curve L'nTw and
			/// all single values for impact curves similar to Rw.
			/// Detailed specifications for the formulae used can be found in the following standards:
			/// - ISO 717-2
			/// </summary>
			/// <param name="Res_Start_BandIndex">
			/// Is the first frequency (band frequency) of the curve to be compared with
			/// the reference curve. If Res_Start_Index is greater than Weight_Start_Index nothing is
			/// done.
			/// </param>
			/// <param name="Res_Stop_BandIndex">
			/// Is the last frequency (band frequency) of the curve to be compared with
			/// the reference curve. If Res_Stop_Index is smaller than Weight_Stop_Index
			/// nothing is done.
			/// </param>
			/// <param name="pRes_Curve">
			/// Points to the measurement result sound pressure level curve.
			/// </param>
			/// <param name="pRes_Status">
			/// Points to the measurement result status curve.
			/// </param>
			/// <param name="Res_PosStatus">
			/// Points to the measurement result position status.
			/// </param>
			/// <param name="BW">
			/// Determines whether the curve to be adjusted has been measured
			/// in 1/1- or in 1/3-octave bands.
			/// </param>
			/// <param name="Weight_Start_BandIndex">
			/// The index of the first frequency to be used as the start of the current
			/// ranking curve,
			/// </param>
			/// <param name="Weight_Stop_BandIndex">
			/// The index of the last frequency to be used as the end of the current
			/// ranking curve.
			/// </param>
			/// <param name="pWeightCurve">
			/// The reference curve of the corresponding standard for adjusting the results
			/// curve and calculating the single number quantity.
			/// </param>
			/// <param name="Weight_500Hz_BandIndex">
			/// Defines the index of index of 500Hz.
			/// </param>
			/// <param name="Apply8dBRule">
			/// Flags whether the 8dB deviation rule has to be checked.
			/// </param>
			/// <param name="Limit8dBRule">
			/// The highest deviation allowed from 8dB.
			/// </param>
			/// <param name="pRef_Curve">
			/// The shifted ranking curve.
			/// </param>
			/// <param name="pRef_Curve_Start_BandIndex">
			/// The start frequency of the shifted ranking curve.
			/// </param>
			/// <param name="pRef_Curve_Stop_BandIndex">
			/// The last frequency of the shifted ranking curve.
			/// </param>
			/// <param name="pSingleValue">
			/// The single value of the measured curve.
			/// </param>
			/// <param name="pMaxUnfDev">
			/// The maximum unfavourable deviation found.
			/// </param>
			/// <param name="pMaxUnfDev_BandIndex">
			/// The frequency of the band the maximum deviation has been measured.
			/// </param>
			/// <param name="pOffset_From_Fixed_Refcurve">
			/// Theoritical offset for the reference curve.
			/// </param>
			/// <param name="sumUnfDev">
			/// The sum of unfavourable deviations.
			/// </param>
			/// <returns>
			/// None.
			/// </returns>
			private void AdjustCurve_(short Res_Start_BandIndex, short Res_Stop_BandIndex, ref short[] pRes_Curve, ref int[] pRes_Status, int Res_PosStatus, BandwidthCpb BW, short Weight_Start_BandIndex, short Weight_Stop_BandIndex, short[] pWeightCurve, short Weight_500Hz_BandIndex, bool Apply8dBRule, short Limit8dBRule, ref short[] pRef_Curve, ref short pRef_Curve_Start_BandIndex, ref short pRef_Curve_Stop_BandIndex, out short pSingleValue, out short pMaxUnfDev, out short pMaxUnfDev_BandIndex, ref short pOffset_From_Fixed_Refcurve, ref short sumUnfDev)
			{
				int status;
				short number_Of_Bands = (short)(Weight_Stop_BandIndex - Weight_Start_BandIndex + 1);
				// The limit on summed unfavourable deviations is 2 dB per band, e.g. 16 bands give
				// −3200 (32 dB). It is negative because unfavourable deviations are summed as
				// negative values.
				short NormMaxUnfDev = (short)(-200 * number_Of_Bands);
				short offset_Res_and_Weight = (short)(Weight_Start_BandIndex - Res_Start_BandIndex);
				short deviation_at_N_Band, Norm, diff_Norm_1_to_10, diff_Norm_1_to_100;
				short i, minUnfDev;
				short index_45deg_line_with_minimum_value = 0;
				// currentUnfDev starts at 0 so the first pass through the shift loop stores 0 as
				// the sum.
				short currentUnfDev = 0;

				// initialize Result Buffers
				for (int k=0; k < number_Of_Bands; k++)
                    pRef_Curve[k] = short.MinValue;
				pRef_Curve_Start_BandIndex = Weight_Start_BandIndex;
				pRef_Curve_Stop_BandIndex = Weight_Stop_BandIndex;
				pSingleValue = short.MinValue;
				pMaxUnfDev = short.MinValue;
				pMaxUnfDev_BandIndex = Weight_Start_BandIndex;

				// Initialize data availableness
				status = CalculationSupport.Get(Res_PosStatus, CalculationSupport.DATAPRESENT);

				// Error checking
				if (Weight_Start_BandIndex < Res_Start_BandIndex || Weight_Stop_BandIndex > Res_Stop_BandIndex)
				{
					return;
				}
				
				for (i = 0; i < number_Of_Bands; i++)
				{
					 status &= CalculationSupport.Get(pRes_Status[i + offset_Res_and_Weight], CalculationSupport.DATAPRESENT);
				}
				
				// Assert bands needed are processed
				if (status != 0 && Res_Start_BandIndex <= Weight_Start_BandIndex && Res_Stop_BandIndex >= Weight_Stop_BandIndex)
				{			

					// Search for the minimum deviation
					minUnfDev = short.MaxValue;
					for (i = 0; i < number_Of_Bands; i++)
					{
						// The band with the smallest deviation is remembered; its deviation at the
						// final shift becomes the maximum unfavourable deviation.
						deviation_at_N_Band = (short)(pWeightCurve[i] - pRes_Curve[i + offset_Res_and_Weight]);
						if (deviation_at_N_Band < minUnfDev)
						{
							minUnfDev = deviation_at_N_Band;
							index_45deg_line_with_minimum_value = i;
						}
					}


					switch (referenceCurveIncrement)
					{
						case 10:
						{
							// The start shift lies one step below the smallest deviation. Together
							// with the step back that follows, the first pass examines a curve
							// almost touching the result, where the sum is close to zero.
							Norm = RoundNearest0_1dB((short)(minUnfDev - 10));

							// Shift the reference curve in steps until the sum of unfavourable
							// deviations exceeds the limit, then take the last valid position.
							Norm = (short)(Norm - 10);
							// Each pass raises Norm by one step, which lowers the reference, and
							// sums only the negative parts. The loop stops at the first position
							// whose sum drops below the limit.
							do
							{
								// sumUnfDev keeps the sum of the previous pass, so after the loop
								// it matches the last position that met the limit.
								sumUnfDev = currentUnfDev;
								currentUnfDev = 0;
								Norm = (short)(Norm + 10);
								for (i = 0; i < number_Of_Bands; i++)
								{
									diff_Norm_1_to_10 = (short)(pWeightCurve[i] - Norm - pRes_Curve[i + offset_Res_and_Weight]);
									currentUnfDev += (short)Math.Min((short)0, diff_Norm_1_to_10);
								}
							}
							while (currentUnfDev >= NormMaxUnfDev);

							// Stepping back once returns to the last position whose sum stayed
							// within the limit.
							Norm = (short)(Norm - 10);

							// Calculate minimum deviation and cut steps less than 8 dB to meet requirements
							// for the 8 dB rule
							pMaxUnfDev = (short)(pWeightCurve[index_45deg_line_with_minimum_value] - Norm - pRes_Curve[index_45deg_line_with_minimum_value + offset_Res_and_Weight]);
							pMaxUnfDev_BandIndex = (short)(index_45deg_line_with_minimum_value + Weight_Start_BandIndex);
							
							// Apply the 8dB-Rule: shift the reference curve back in steps
							// until the maximum unfavourable deviation meets the limit.
							if (Apply8dBRule)
							{
								// With the 8 dB rule, Norm is lowered step by step until the
								// largest single deviation is no smaller than Limit8dBRule, so the
								// reference may end above the sum-based position.
								while (pMaxUnfDev < (Limit8dBRule))
								{
									Norm = (short)(Norm - 10);
									pMaxUnfDev = (short)(pMaxUnfDev + 10);
								}
							}

							// calculate ref curve depending on Norm-Value. 
							for (i = 0; i < number_Of_Bands; i++)
							{
								pRef_Curve[i] = (short)(pWeightCurve[i] - Norm);
							}
							pRef_Curve_Start_BandIndex = Weight_Start_BandIndex;
							pRef_Curve_Stop_BandIndex = Weight_Stop_BandIndex;

							// The single value is read from the shifted curve at 500 Hz, so
							// Weight_500Hz_BandIndex is an absolute band index within the
							// weighting range.
							pSingleValue = pRef_Curve[Weight_500Hz_BandIndex - Weight_Start_BandIndex];
							pOffset_From_Fixed_Refcurve = (short)(-Norm);

							// For octave-band curves 5 dB (500 hundredths) is subtracted from the
							// 500 Hz value.
							if (BW == BandwidthCpb.Octaves)
							{
							  pSingleValue = (short)(pSingleValue - 500);
							}

							break;
						}
						case 100:
						{
							// This branch is the whole-dB variant of the same procedure, with
							// steps of 100 hundredths instead of 10.
							Norm = RoundNearest1dB((short)(minUnfDev - 100));

							// Shift the reference curve in steps until the sum of unfavourable
							// deviations exceeds the limit, then take the last valid position.

							Norm = (short)(Norm - 100);
							do
							{
								sumUnfDev = currentUnfDev;
								currentUnfDev = 0;
								Norm = (short)(Norm + 100);
								for (i = 0; i < number_Of_Bands; i++)
								{
									diff_Norm_1_to_100 = (short)(pWeightCurve[i] - Norm - pRes_Curve[i + offset_Res_and_Weight]);
									currentUnfDev += (short)Math.Min((short)0, diff_Norm_1_to_100);
								}
							}
							while (currentUnfDev >= NormMaxUnfDev);

							Norm = (short)(Norm - 100);

							// Calculate minimum deviation and cut steps less than 8 dB to meet requirements
							// for the 8 dB rule
							pMaxUnfDev = (short)(pWeightCurve[index_45deg_line_with_minimum_value] - Norm - pRes_Curve[index_45deg_line_with_minimum_value + offset_Res_and_Weight]);
							pMaxUnfDev_BandIndex = (short)(index_45deg_line_with_minimum_value + Weight_Start_BandIndex);
							
							// Apply the 8dB-Rule: shift the reference curve back in steps
							// until the maximum unfavourable deviation meets the limit.
							if (Apply8dBRule)
							{
								while (pMaxUnfDev < (short)(Limit8dBRule))
								{
									Norm = (short)(Norm - 100);
									pMaxUnfDev = (short)(pMaxUnfDev + 100);
								}
							}

							// calculate ref curve depending on Norm-Value. 
							for (i = 0; i < number_Of_Bands; i++)
							{
								pRef_Curve[i] = (short)(pWeightCurve[i] - Norm);
							}
							pRef_Curve_Start_BandIndex = Weight_Start_BandIndex;
							pRef_Curve_Stop_BandIndex = Weight_Stop_BandIndex;

							pSingleValue = pRef_Curve[Weight_500Hz_BandIndex - Weight_Start_BandIndex];
							pOffset_From_Fixed_Refcurve = (short)(-Norm);

							if (BW == BandwidthCpb.Octaves)
							{
							  pSingleValue = (short)(pSingleValue - 500);
							}

							break;
						}
						// For any other increment the buffers keep the short.MinValue defaults,
						// and sumUnfDev and pOffset_From_Fixed_Refcurve are left as passed in.
						default:
							break;
					}
				}
			}
		}
	}
}
