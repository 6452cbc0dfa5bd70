/*
 * Computes one single-number rating for airborne sound insulation from a per-band result curve. It
 * picks the band range, weighting table and helper routine from the requested rating kind, the
 * standard and whether the bands are octaves or third octaves. The outputs are first reset to "no
 * value" markers, then one helper fills them. AdjustCurve, optionally followed by Ccorr for
 * adaptation terms, handles weighted-curve ratings; A_weighting, French_Rose, French_Route,
 * Calc_Ilu or the CNS routines handle the rest. Values are integers on a x100 scale, so -8 * 100
 * stands for -8 dB, and some kinds get a second step using the room data or a volume-dependent
 * deduction.
 */
using System;

namespace PRIROLOR.BasicEnv.Calculations
{
	using BandInt = System.Int16;

	public partial class BACalculation
    {
		public partial class Sound_Insulation_Calc
		{
            #region Single_Value
			/// <summary>
			/// Results leave only through the out parameters and the arrays passed in.
			/// pResult_Curve and pResult_Status go by ref to the helpers, and pRef_Curve is reset
			/// here and may be filled by them. Any SingleVal value the switch does not match
			/// returns with the reset defaults: MinValue markers and offset 0.
			/// </summary>
			public void Calc_Airborne_SingleValue(
				SuppStd					Standard,
				Airb_SingleVal			SingleVal,
				double					VolumeIn,			// Volume in m^3
				double					AreaIn,				// Area in m^2
				double					T0In,				// Reverberation Time in s (Tp63, grade 1-3)

				BandInt					Round_Ilu,			// Rounded to nearest 0.1 or 1 dB
				BandwidthCpb			BW,
				
				short[]				pResult_Curve,
				int[]					pResult_Status,
				BandInt					Result_Curve_Start_BandIndex,
				BandInt					Result_Curve_Stop_BandIndex,
				int						Result_PosStatus,

				short[]				pRef_Curve,	
				
				out short				pRef_Curve_Start_BandIndex,
				out short				pRef_Curve_Stop_BandIndex,

				out short				pSingleValue,
				out short				pMaxUnfDev,
				out short					pMaxUnfDev_BandIndex,
				out short                 pOffset_From_Fixed_Refcurve
				)
			{
				// Room data is scaled by 100 and rounded so later checks compare integers; a
				// volume of 250.0 m^3 becomes 25000 and 0.5 s becomes 50. These scaled values
				// reach only the SIA deduction and the two room conversions.
				int				VolumeIn_x100			= RoundTodB100_int( VolumeIn * 100.0	);
				int				AreaIn_x100				= RoundTodB100_int( AreaIn * 100.0		);
				short			T0In_x100				= RoundTodB100( T0In * 100.0	);

				// short.MinValue marks every reference-curve band as empty. Paths that never touch
				// pRef_Curve, such as French_Rose or French_Route, therefore leave it visibly
				// unset.
				for(int i = 0; i < pRef_Curve.Length; i++)
				{
					pRef_Curve[i] = short.MinValue;
				}

				// Start and stop both default to octave index 6 or third-octave index 17, a
				// single-band span. They are the starting values of the ref parameters the helpers
				// may change. They stay as set for the window and door grades, which receive them
				// by value.
				pRef_Curve_Start_BandIndex	= (short)( BW == BandwidthCpb.Octaves ? 6		: 17	);
				pRef_Curve_Stop_BandIndex	= (short)( BW == BandwidthCpb.Octaves ? 6		: 17	);
				// short.MinValue in pSingleValue is the "no result" signal, which the third-octave
				// Ilu, Iluk and DnTAk branches also return.
				pSingleValue				= short.MinValue;
				pMaxUnfDev					= short.MinValue;
				pMaxUnfDev_BandIndex		= (short)( BW == BandwidthCpb.Octaves ? 6 : 17 );
				pOffset_From_Fixed_Refcurve	= 0;

				// C starts at short.MinValue and means something only after AdjustCurve writes it
				// through ref; the SumUnfDev branch reads it afterwards.
				BandInt				C				= short.MinValue;
				BandInt				Fixed_C;

				bool				normalized_and_rounded_values;

				BandInt				Start_Band_Idx					= 0;
				BandInt				Stop_Band_Idx					= 0;

				BandInt[]					pWeightCurve;
				BandInt				Start_Band_Idx_weighted;
				BandInt				Start_Band_Idx_W;
				double				SingleValue;

				switch( SingleVal )
				{
					case Airb_SingleVal.SumUnfDev:
						normalized_and_rounded_values = SingleVal == Airb_SingleVal.Dw8	|| 
														SingleVal == Airb_SingleVal.DnTw8	|| 
														SingleVal == Airb_SingleVal.Rw8		|| 
														SingleVal == Airb_SingleVal.R_w8;
					//	Output as sum of weighted unfavorable deviations

						if( Standard == SuppStd.ASTM )
						{
							// ASTM uses fixed third-octave indices 21..36 and the ASTM weight
							// table whatever BW says, and forces the flag to true. Other standards
							// pick octave 7..11 or third-octave 20..35, with weighted start 9 or
							// 27 and fixed offset -500 or -800.
							Start_Band_Idx			= (short) ( 21);
							Stop_Band_Idx			= (short) ( 36);
							pWeightCurve			= ASTM_WeightCurveThirdOct;
							Start_Band_Idx_weighted = (short) ( 27);
							Fixed_C					= (short) ( -8 * 100);
							normalized_and_rounded_values = true;
						}
						else
						{
							Start_Band_Idx			= (short) ( BW == BandwidthCpb.Octaves ? 7		: 20	);
							Stop_Band_Idx			= (short) ( BW == BandwidthCpb.Octaves ? 11		: 35	);
							pWeightCurve			= BW == BandwidthCpb.Octaves ? WeightCurveOct : WeightCurveThirdOct;
							Start_Band_Idx_weighted = (short) ( BW == BandwidthCpb.Octaves ? 9 : 27 );
							Fixed_C					= (short) ( BW == BandwidthCpb.Octaves ? -5 * 100 : -8 * 100);
						}

						AdjustCurve(
							Result_Curve_Start_BandIndex,
							Result_Curve_Stop_BandIndex,
							ref pResult_Curve,
							ref pResult_Status,
							Result_PosStatus,
							Start_Band_Idx,
							Stop_Band_Idx,
							pWeightCurve,
							Start_Band_Idx_weighted,
							normalized_and_rounded_values,
							Fixed_C,
							pRef_Curve,
							ref pRef_Curve_Start_BandIndex,
							ref pRef_Curve_Stop_BandIndex,
							out pSingleValue,
							out pMaxUnfDev,
							out pMaxUnfDev_BandIndex,
							out pOffset_From_Fixed_Refcurve,
							ref C
							);
						// AdjustCurve's own pSingleValue is discarded and replaced by the negated
						// C, so C = -350 gives 350. The other out values from AdjustCurve are
						// kept.
						pSingleValue = (short) ( -C );				// Controversial

						return;

					case Airb_SingleVal.Dw      :			// Sound insulation in horizontal direction
					case Airb_SingleVal.Dnw     :
					case Airb_SingleVal.DnTw    :
					case Airb_SingleVal.DnTwC   :
					case Airb_SingleVal.DnTwCtr :
					case Airb_SingleVal.Rw      :			// Room-to-room sound insulation [dB]
					case Airb_SingleVal.RwC     :			// Room-to-room sound insulation weighted for speech and music [dB]
					case Airb_SingleVal.RwCtr   :			// Room-to-room sound insulation weighted for traffic [dB]
					case Airb_SingleVal.RwC50_5000	:		// Room-to-room sound insulation weighted for speech and music [dB]
					case Airb_SingleVal.RwC100_5000	:		// Room-to-room sound insulation weighted for speech and music [dB]
					case Airb_SingleVal.RwCtr100_5000	:	// Room-to-room sound insulation weighted for traffic [dB]
					case Airb_SingleVal.RwCtr50_5000	:	// Room-to-room sound insulation weighted for traffic [dB]
					case Airb_SingleVal.Rw8		:
					case Airb_SingleVal.R_w		:
					case Airb_SingleVal.R_wC	:
					case Airb_SingleVal.R_wCtr	:
					case Airb_SingleVal.R_wC50_5000		:
					case Airb_SingleVal.R_wC100_5000	:
					case Airb_SingleVal.R_wCtr100_5000	:
					case Airb_SingleVal.R_wCtr50_5000	:
					case Airb_SingleVal.R_w8	:
					case Airb_SingleVal.Dw8		:
					case Airb_SingleVal.DnTw8	:
					case Airb_SingleVal.RwC50_3150:
					case Airb_SingleVal.RwCtr50_3150:
					case Airb_SingleVal.R_wC50_3150:
					case Airb_SingleVal.R_wCtr50_3150:
					case Airb_SingleVal.DnTwC50_3150:
					case Airb_SingleVal.DnTwC50_5000:
					case Airb_SingleVal.DnTwC100_5000:
					case Airb_SingleVal.DnTwCtr50_3150:
					case Airb_SingleVal.DnTwCtr100_5000:
					case Airb_SingleVal.DnTwCtr50_5000:
					case Airb_SingleVal.DwC:
					case Airb_SingleVal.DwCtr:
					case Airb_SingleVal.DnwC:
					case Airb_SingleVal.DnwCtr:
					case Airb_SingleVal.DnTwCCv:

						// Only Dw8, DnTw8, Rw8 and R_w8 reach AdjustCurve with the flag set; every
						// other kind in this group passes false.
						normalized_and_rounded_values = SingleVal == Airb_SingleVal.Dw8	|| 
														SingleVal == Airb_SingleVal.DnTw8	|| 
														SingleVal == Airb_SingleVal.Rw8		|| 
														SingleVal == Airb_SingleVal.R_w8;
						// The assignments inside the argument list both pass the band settings and
						// store them in the locals. The locals therefore hold the base-rating
						// range until the adaptation switch below overwrites them. The fixed
						// offset is -500 for octaves and -800 for third octaves.
						AdjustCurve(
							Result_Curve_Start_BandIndex,
							Result_Curve_Stop_BandIndex,
							ref pResult_Curve,
							ref pResult_Status,
							Result_PosStatus,
							Start_Band_Idx					= (short) ( BW == BandwidthCpb.Octaves ? 7		: 20	),
							Stop_Band_Idx					= (short) ( BW == BandwidthCpb.Octaves ? 11		: 35	),
							pWeightCurve					= BW == BandwidthCpb.Octaves ? WeightCurveOct : WeightCurveThirdOct,
							Start_Band_Idx_weighted			= (short) ( BW == BandwidthCpb.Octaves ? 9 : 27 ),
							normalized_and_rounded_values,
							(short) ( BW == BandwidthCpb.Octaves ? -5 * 100 : -8 * 100),
							pRef_Curve,
							ref pRef_Curve_Start_BandIndex,
							ref pRef_Curve_Stop_BandIndex,
							out pSingleValue,
							out pMaxUnfDev,
							out pMaxUnfDev_BandIndex,
							out pOffset_From_Fixed_Refcurve,
							ref C
							);

						// Need to continue to the 'C' curves

						pWeightCurve = null;

						// pWeightCurve is cleared just before this switch. A kind with no
						// adaptation term here (Rw, Dw, Dnw, DnTw, Rw8 and the like) leaves it
						// null, skips Ccorr and keeps AdjustCurve's value as the result.
						switch( SingleVal )
						{
							case Airb_SingleVal.DnTwC	:
							case Airb_SingleVal.RwC		:
							case Airb_SingleVal.R_wC	:
							case Airb_SingleVal.DwC		:
							case Airb_SingleVal.DnwC	:
							case Airb_SingleVal.DnTwCCv	:
								// Each case pairs a band span with its adaptation table. In these
								// pairs octave index 6 matches third-octave 17, 7 matches 20, 11
								// matches 35 and 12 matches 37, so the ranges line up between
								// bandwidths.
								Start_Band_Idx					= (short) ( BW == BandwidthCpb.Octaves ? 7		: 20	);
								Stop_Band_Idx					= (short) ( BW == BandwidthCpb.Octaves ? 11		: 35	);
								pWeightCurve					= BW == BandwidthCpb.Octaves ? C125_2000_oct : C100_3150_third_oct;
								break;

							case Airb_SingleVal.DnTwCtr	:
							case Airb_SingleVal.RwCtr	:
							case Airb_SingleVal.R_wCtr	:
							case Airb_SingleVal.DwCtr	:
							case Airb_SingleVal.DnwCtr	:
								Start_Band_Idx					= (short) ( BW == BandwidthCpb.Octaves ? 7		: 20	);
								Stop_Band_Idx					= (short) ( BW == BandwidthCpb.Octaves ? 11		: 35	);
								pWeightCurve					= BW == BandwidthCpb.Octaves ? Ctr125_2000_oct : Ctr100_3150_third_oct;
								break;

							case Airb_SingleVal.RwC50_3150:
							case Airb_SingleVal.R_wC50_3150:
							case Airb_SingleVal.DnTwC50_3150:
								Start_Band_Idx					= (short) ( BW == BandwidthCpb.Octaves ? 6		: 17	);
								Stop_Band_Idx					= (short) ( BW == BandwidthCpb.Octaves ? 11		: 35	);
								pWeightCurve					= BW == BandwidthCpb.Octaves ? C63_2000_oct : C50_3150_third_oct;
								break;

							case Airb_SingleVal.RwC50_5000	:
							case Airb_SingleVal.R_wC50_5000	:
							case Airb_SingleVal.DnTwC50_5000	:
								Start_Band_Idx					= (short) ( BW == BandwidthCpb.Octaves ? 6		: 17	);
								Stop_Band_Idx					= (short) ( BW == BandwidthCpb.Octaves ? 12		: 37	);
								pWeightCurve					= BW == BandwidthCpb.Octaves ? C63_4000_oct : C50_5000_third_oct;
								break;

							case Airb_SingleVal.RwC100_5000	:
							case Airb_SingleVal.R_wC100_5000	:
							case Airb_SingleVal.DnTwC100_5000	:
								Start_Band_Idx					= (short) ( BW == BandwidthCpb.Octaves ? 7		: 20	);
								Stop_Band_Idx					= (short) ( BW == BandwidthCpb.Octaves ? 12		: 37	);
								pWeightCurve					= BW == BandwidthCpb.Octaves ? C125_4000_oct : C100_5000_third_oct;
								break;

							case Airb_SingleVal.RwCtr50_3150:
							case Airb_SingleVal.R_wCtr50_3150:
							case Airb_SingleVal.DnTwCtr50_3150:
								Start_Band_Idx					= (short) ( BW == BandwidthCpb.Octaves ? 6		: 17	);
								Stop_Band_Idx					= (short) ( BW == BandwidthCpb.Octaves ? 11		: 35	);
								pWeightCurve					= BW == BandwidthCpb.Octaves ? Ctr63_2000_oct : Ctr50_3150_third_oct;
								break;

							case Airb_SingleVal.RwCtr100_5000	:
							case Airb_SingleVal.R_wCtr100_5000	:
							case Airb_SingleVal.DnTwCtr100_5000	:
								Start_Band_Idx					= (short) ( BW == BandwidthCpb.Octaves ? 7		: 20	);
								Stop_Band_Idx					= (short) ( BW == BandwidthCpb.Octaves ? 12		: 37	);
								pWeightCurve					= BW == BandwidthCpb.Octaves ? Ctr125_4000_oct : Ctr100_5000_third_oct;
								break;

							case Airb_SingleVal.RwCtr50_5000	:
							case Airb_SingleVal.R_wCtr50_5000	:
							case Airb_SingleVal.DnTwCtr50_5000	:
								Start_Band_Idx					= (short) ( BW == BandwidthCpb.Octaves ? 6		: 17	);
								Stop_Band_Idx					= (short) ( BW == BandwidthCpb.Octaves ? 12		: 37	);
								pWeightCurve					= BW == BandwidthCpb.Octaves ? Ctr63_4000_oct : Ctr50_5000_third_oct;
								break;
						}
						if( pWeightCurve != null )
						{
							// Ccorr takes the weighted value from AdjustCurve as input and writes
							// the adapted value back into the same pSingleValue.
							Ccorr(
								Result_Curve_Start_BandIndex,
								Result_Curve_Stop_BandIndex,
								ref pResult_Curve,
								ref pResult_Status,
								Result_PosStatus,
								Start_Band_Idx,
								Stop_Band_Idx,
								ref pWeightCurve,
								pSingleValue,
								out pSingleValue
								);
							// The SIA deduction applies only to DnTwCCv with a volume of at least
							// 200 m^3 (20000 scaled), and only after Ccorr has run. Below 300 m^3
							// it subtracts 200, below 500 it subtracts 300, below 800 it subtracts
							// 400, and otherwise 500, all on the x100 scale. For example, 350 m^3
							// gives 35000, which falls in the second band, so 300 (3 dB) is
							// subtracted.
							if( Standard == SuppStd.Sia )
							{
								if( SingleVal == Airb_SingleVal.DnTwCCv && VolumeIn_x100 >= 20000 )
								{
									if( VolumeIn_x100 < 30000 )	pSingleValue = (short) ( pSingleValue - 200 );
									if( VolumeIn_x100 >= 30000	 && VolumeIn_x100 < 50000	) pSingleValue = (short) ( pSingleValue - 300	);
									if( VolumeIn_x100 >= 50000	 && VolumeIn_x100 < 80000	) pSingleValue = (short) ( pSingleValue - 400	);
									if( VolumeIn_x100 >= 80000 )	pSingleValue = (short) ( pSingleValue - 500 );
								}
							}
						}

// Rounding to nearest 1 dB is now normally done by caller to keep the value returned at an unlimited resolution

						return;

					case Airb_SingleVal.DnATrose	:				// Sound level reduction
					case Airb_SingleVal.DnAT		:			// Sound level reduction
					case Airb_SingleVal.Rrose	:				// Sound level reduction
					case Airb_SingleVal.RA		:				// Sound reduction index
					case Airb_SingleVal.DA		:				// Sound reduction index
					case Airb_SingleVal.R_A		:
					case Airb_SingleVal.DnA		:
						// Rose and A-weighted kinds share bands 7..12 or 20..37 with the rose
						// weight table. Under the CTE standard the CTE_LrA table is swapped in and
						// the A_weighting route is taken instead.
						Stop_Band_Idx		= (short) ( BW == BandwidthCpb.Octaves ? 12 : 37 );
						Start_Band_Idx		= (short) ( BW == BandwidthCpb.Octaves ? 7 : 20 );
						pWeightCurve		= BW == BandwidthCpb.Octaves ? NF_wgt_rose_one_oct : NF_wgt_rose_third_oct;

						if( Standard == SuppStd.CTE )
						{
							pWeightCurve	= CTE_LrA;

							A_weighting(
								Result_Curve_Start_BandIndex,
								Result_Curve_Stop_BandIndex,
								ref pResult_Curve,
								ref pResult_Status,
								Result_PosStatus,
								Start_Band_Idx,
								Stop_Band_Idx,
								pWeightCurve, 0,
								ref pRef_Curve,
								ref pRef_Curve_Start_BandIndex,
								ref pRef_Curve_Stop_BandIndex,
								out pSingleValue, out SingleValue);

							// referenceCurveIncrement is a class member. A value of 10 rounds the
							// result to 0.1 dB and 100 rounds it to 1 dB on the x100 scale; any
							// other value leaves the result unrounded.
							switch( referenceCurveIncrement )
							{
								case 10:
									pSingleValue	= RoundNearest0_1dB( pSingleValue );		break;
								case 100:
									pSingleValue	= RoundNearest1dB( pSingleValue );			break;
							}
							return;
						}

						// Only pSingleValue is written here; the reference curve keeps its
						// MinValue markers because French_Rose is not given it.
						French_Rose(
							Result_Curve_Start_BandIndex,
							Result_Curve_Stop_BandIndex,
							ref pResult_Curve,
							ref pResult_Status,
							Result_PosStatus,
							Start_Band_Idx,
							Stop_Band_Idx,
							pWeightCurve, 
							out pSingleValue );

						return;

					case Airb_SingleVal.DnATroute:			// Sound level reduction
					case Airb_SingleVal.Rroute:				// Room-to-room sound insulation

						Stop_Band_Idx		= (short) ( BW == BandwidthCpb.Octaves ? 12		: 37	);
						Start_Band_Idx		= (short) ( BW == BandwidthCpb.Octaves ? 7		: 20	);
						pWeightCurve		= BW == BandwidthCpb.Octaves ? NF_wgt_rose_one_oct : NF_wgt_rose_third_oct;

						// French_Route gets two tables: the rose weights and the route weights
						// that match the bandwidth. Like French_Rose, it leaves the reference
						// curve untouched.
						French_Route(
							Result_Curve_Start_BandIndex,
							Result_Curve_Stop_BandIndex,
							ref pResult_Curve,
							ref pResult_Status,
							Result_PosStatus,
							Start_Band_Idx,
							Stop_Band_Idx,
							pWeightCurve,
							BW == BandwidthCpb.Octaves ? NF_wgt_route_one_oct : NF_wgt_route_third_oct,
							out pSingleValue
							);

						return;						

					// Ilu is computed for octave data only; third-octave input returns
					// short.MinValue with the reference curve still reset. Round_Ilu is passed on
					// to Calc_Ilu.
					case Airb_SingleVal.Ilu:
					// Sound level reduction including low frequencies
						if( BW == BandwidthCpb.Octaves )
						{
							Calc_Ilu(
								Result_Curve_Start_BandIndex,
								Result_Curve_Stop_BandIndex,
								ref pResult_Curve,
								ref pResult_Status,
								Result_PosStatus,
								Start_Band_Idx			= 7,
								Stop_Band_Idx			= 11,
								Ilu_Ref,
								Round_Ilu,
								ref  pRef_Curve,	
								ref pRef_Curve_Start_BandIndex,
								ref pRef_Curve_Stop_BandIndex,

								out pSingleValue,
								out pMaxUnfDev,
								out pMaxUnfDev_BandIndex,
								out SingleValue);
						}

						else
						{
							pSingleValue = short.MinValue;
						}
						return;

						// Note that Round_Ilu is not taken into account
					case Airb_SingleVal.Iluk:
						if( BW == BandwidthCpb.Octaves )
						{
							// Calc_Ilu runs with rounding 0 so its double SingleValue can feed
							// Calc_Iluk_RoomToRoom. That routine also takes the scaled volume,
							// area and reverberation time and overwrites pSingleValue.
							Calc_Ilu(
								Result_Curve_Start_BandIndex,
								Result_Curve_Stop_BandIndex,
								ref pResult_Curve,
								ref pResult_Status,
								Result_PosStatus,
								Start_Band_Idx			= 7,
								Stop_Band_Idx			= 11,
								Ilu_Ref,
								0,
								ref  pRef_Curve,	
								ref pRef_Curve_Start_BandIndex,
								ref pRef_Curve_Stop_BandIndex,

								out pSingleValue,
								out pMaxUnfDev,
								out pMaxUnfDev_BandIndex,
								out SingleValue);

							Calc_Iluk_RoomToRoom(
								SingleValue,
								(short)SingleVal,
								VolumeIn_x100,
								AreaIn_x100,
								T0In_x100,
								out pSingleValue 	);

						}
						else
						{
							pSingleValue = short.MinValue;
						}
						return;					

					case Airb_SingleVal.DnTAk:
						if( BW == BandwidthCpb.Octaves )
						{
							// DnTAk follows the same two-step pattern. A_weighting runs against
							// DnTA_Ref on octave bands 7..11 with rounding 0, then
							// NEN_Characteristic_ToRoom combines the double result with the room
							// data into pSingleValue.
							A_weighting(
								Result_Curve_Start_BandIndex,
								Result_Curve_Stop_BandIndex,
								ref pResult_Curve,
								ref pResult_Status,
								Result_PosStatus,
								Start_Band_Idx			= 7,
								Stop_Band_Idx			= 11,
								DnTA_Ref,
								(short)0,
								ref  pRef_Curve,	
								ref pRef_Curve_Start_BandIndex,
								ref pRef_Curve_Stop_BandIndex,

								out pSingleValue,
								out SingleValue );

							NEN_Characteristic_ToRoom(
								SingleValue,
								(short)SingleVal,
								VolumeIn_x100,
								AreaIn_x100,
								T0In_x100,
								out pSingleValue );
						}
						else
						{
							pSingleValue = short.MinValue;
						}
						return;					

					case Airb_SingleVal.DnTA:
						// Under CTE, DnTA uses bands 7..12 or 20..37 with CTE_LrA for either
						// bandwidth and is rounded like the rose kinds. Other standards need
						// octave data and pass Round_Ilu to A_weighting with DnTA_Ref.
						if( Standard == SuppStd.CTE )
						{
							Stop_Band_Idx		= (short) ( BW == BandwidthCpb.Octaves ? 12 : 37 );
							Start_Band_Idx		= (short) ( BW == BandwidthCpb.Octaves ? 7 : 20 );
							pWeightCurve		= CTE_LrA;

							A_weighting(
								Result_Curve_Start_BandIndex,
								Result_Curve_Stop_BandIndex,
								ref pResult_Curve,
								ref pResult_Status,
								Result_PosStatus,
								Start_Band_Idx, Stop_Band_Idx,
								pWeightCurve, 0,
								ref pRef_Curve, 
								ref pRef_Curve_Start_BandIndex,
								ref pRef_Curve_Stop_BandIndex,
								out pSingleValue, out SingleValue);

							switch( referenceCurveIncrement )
							{
								case 10:
									pSingleValue	= RoundNearest0_1dB( pSingleValue );		break;
								case 100:
									pSingleValue	= RoundNearest1dB( pSingleValue );			break;
							}
						}						
						else
						{
							if( BW == BandwidthCpb.Octaves )
							{
								A_weighting(
									Result_Curve_Start_BandIndex,
									Result_Curve_Stop_BandIndex,
									ref pResult_Curve,
									ref pResult_Status,
									Result_PosStatus,
									Start_Band_Idx		= 7,
									Stop_Band_Idx		= 11,
									DnTA_Ref, Round_Ilu,
									ref pRef_Curve,
									ref pRef_Curve_Start_BandIndex,
									ref pRef_Curve_Stop_BandIndex,
									out pSingleValue, out SingleValue);
							}

							else
							{
								pSingleValue = short.MinValue;
							}
						}
						return;

					case Airb_SingleVal.NIC:
						// NIC, NNIC and FSTC share identical ASTM settings: third-octave indices
						// 21..36, weighted start 27, flag set and fixed offset -800, regardless of
						// BW and Standard. Unlike SumUnfDev, AdjustCurve's own pSingleValue is
						// returned unchanged.
						AdjustCurve(
							Result_Curve_Start_BandIndex,
							Result_Curve_Stop_BandIndex,
							ref pResult_Curve,
							ref pResult_Status,
							Result_PosStatus,
							Start_Band_Idx		= 21,
							Stop_Band_Idx		= 36,
							pWeightCurve		= ASTM_WeightCurveThirdOct,
							Start_Band_Idx_W	= 27,
							true,
							-8 * 100,
							pRef_Curve,
							ref pRef_Curve_Start_BandIndex,
							ref pRef_Curve_Stop_BandIndex,
							out pSingleValue,
							out pMaxUnfDev,
							out pMaxUnfDev_BandIndex,
							out pOffset_From_Fixed_Refcurve,
							ref C
							);
						return;

					case Airb_SingleVal.NNIC:
						// This is the same call as for NIC; the rating kind itself is not passed
						// to AdjustCurve, so the results match.
						AdjustCurve(
							Result_Curve_Start_BandIndex,
							Result_Curve_Stop_BandIndex,
							ref pResult_Curve,
							ref pResult_Status,
							Result_PosStatus,
							Start_Band_Idx		= 21,
							Stop_Band_Idx		= 36,
							pWeightCurve		= ASTM_WeightCurveThirdOct,
							Start_Band_Idx_W	= 27,
							true,
							-8 * 100,
							pRef_Curve,
							ref pRef_Curve_Start_BandIndex,
							ref pRef_Curve_Stop_BandIndex,
							out pSingleValue,
							out pMaxUnfDev,
							out pMaxUnfDev_BandIndex,
							out pOffset_From_Fixed_Refcurve,
							ref C
							);
						return;

					case Airb_SingleVal.FSTC:
						// This is again the NIC call, so FSTC gets the same value as NIC for the
						// same curve.
						AdjustCurve(
							Result_Curve_Start_BandIndex,
							Result_Curve_Stop_BandIndex,
							ref pResult_Curve,
							ref pResult_Status,
							Result_PosStatus,
							Start_Band_Idx		= 21,
							Stop_Band_Idx		= 36,
							pWeightCurve		= ASTM_WeightCurveThirdOct,
							Start_Band_Idx_W	= 27,
							true,
							-8 * 100,
							pRef_Curve,
							ref pRef_Curve_Start_BandIndex,
							ref pRef_Curve_Stop_BandIndex,
							out pSingleValue,
							out pMaxUnfDev,
							out pMaxUnfDev_BandIndex,
							out pOffset_From_Fixed_Refcurve,
							ref C
							);
						return;

					case Airb_SingleVal.D_Classification :
					case Airb_SingleVal.D_Grade :
					case Airb_SingleVal.TL_Classification :
					case Airb_SingleVal.TL_Grade :
					// The CNS classification always uses octave indices 7..12 and the one-octave
					// CNS table, while BW is passed separately. pOffset_From_Fixed_Refcurve goes
					// in by value, so it stays 0 for these kinds.
					CNS_8465_Classification(
						BW,
						Result_Curve_Start_BandIndex,
						Result_Curve_Stop_BandIndex,
						pResult_Curve,
						pResult_Status,
						Result_PosStatus,
						7,
						12,
						CNS_WeightCurveOneOct,
						ref pRef_Curve,
						ref pRef_Curve_Start_BandIndex,
						ref pRef_Curve_Stop_BandIndex,
						out  pSingleValue,
						out  pMaxUnfDev,
						pOffset_From_Fixed_Refcurve);
						// For the grade kinds, the reported value is the helper's pMaxUnfDev
						// instead of the classification value.
						if( SingleVal == Airb_SingleVal.D_Grade || SingleVal == Airb_SingleVal.TL_Grade )
						{
							pSingleValue			= pMaxUnfDev;
						}
						return;

					case Airb_SingleVal.D_Window_Grade :
					case Airb_SingleVal.TL_Window_Grade :
						// The reference band indices go in by value, so they keep the defaults set
						// at the top, and only pSingleValue comes back. pMaxUnfDev stays
						// short.MinValue.
						CNS_10486_Window_Classification(
							Result_Curve_Start_BandIndex,
							Result_Curve_Stop_BandIndex,
							pResult_Curve,
							pResult_Status,
							Result_PosStatus,
							pRef_Curve,
							pRef_Curve_Start_BandIndex,
							pRef_Curve_Stop_BandIndex,
							out  pSingleValue);
						return;

					case Airb_SingleVal.D_Door_Grade:
					case Airb_SingleVal.TL_Door_Grade:
						// Door grades work like window grades: the reference indices go in by
						// value and only pSingleValue is written.
						CNS_7184_9_4_Door_Classification(
							Result_Curve_Start_BandIndex,
							Result_Curve_Stop_BandIndex,
							pResult_Curve,
							pResult_Status,
							Result_PosStatus,
							pRef_Curve,
							pRef_Curve_Start_BandIndex,
							pRef_Curve_Stop_BandIndex,
							out  pSingleValue);
						return;
				}
			}
            #endregion
		};
	}
}
