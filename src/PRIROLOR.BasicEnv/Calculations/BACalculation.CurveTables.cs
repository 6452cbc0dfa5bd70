/*
 * Holds BACalculation's fixed lookup data as field initializers: object arrays that list enum
 * choices for formulas and single-number ratings, and static short arrays of per-band reference
 * values. Each object array holds members of one enum type only, and every RatingParameters array
 * ends with Off, most with SumUnfDev just before it. The short arrays come in octave and
 * third-octave forms, and several are tails, extensions or exact copies of others. The object
 * arrays are instance fields built for each BACalculation, while the short arrays are static and
 * shared by all instances, so a write to any element is seen everywhere.
 */
namespace PRIROLOR.BasicEnv.Calculations
{
public partial class BACalculation
{
		/// <summary>
		/// Five Airb_Formula members. Typed object[] like every list in this file, so the compiler
		/// would not stop members of different enums from being mixed, but each shown list keeps to
		/// a single enum.
		/// </summary>
		object[] airFormularsCommon = { Airb_Formula.D, Airb_Formula.Dn, Airb_Formula.DnT, Airb_Formula.R_, Airb_Formula.R };
        /// <summary>
        /// Eight Facade_Formula members: R_45 and R_trs first, then the Dls2m and Dtr2m groups,
        /// each ordered nT, n, plain.
        /// </summary>
        object[] facadeFormularsCommon = { Facade_Formula.R_45, Facade_Formula.R_trs, Facade_Formula.Dls2mnT, Facade_Formula.Dls2mn, Facade_Formula.Dls2m, Facade_Formula.Dtr2mnT, Facade_Formula.Dtr2mn, Facade_Formula.Dtr2m };
        /// <summary>
        /// Three Impact_Formula members, with L_n first and L_nT last.
        /// </summary>
        object[] impactFormularsCommon = { Impact_Formula.L_n, Impact_Formula.Ln, Impact_Formula.L_nT };


        /// <summary>
        /// Eleven entries: the base value R_w, then its C and Ctr variants, then SumUnfDev and Off.
        /// Each position matches the same position in RatingParametersCommonR, so index i means the
        /// same rating in both lists.
        /// </summary>
        object[] RatingParametersCommonR_ = { Airb_SingleVal.R_w, Airb_SingleVal.R_wC, Airb_SingleVal.R_wCtr,
                                                Airb_SingleVal.R_wC50_3150, Airb_SingleVal.R_wC50_5000, Airb_SingleVal.R_wC100_5000,
                                              Airb_SingleVal.R_wCtr50_3150, Airb_SingleVal.R_wCtr100_5000,
                                              Airb_SingleVal.R_wCtr50_5000,
                                              Airb_SingleVal.SumUnfDev,Airb_SingleVal.Off};

        /// <summary>
        /// Same eleven-slot layout as RatingParametersCommonR_, using the names without the
        /// underscore.
        /// </summary>
        object[] RatingParametersCommonR = { Airb_SingleVal.Rw, Airb_SingleVal.RwC, Airb_SingleVal.RwCtr,
                                                Airb_SingleVal.RwC50_3150, Airb_SingleVal.RwC50_5000, Airb_SingleVal.RwC100_5000,
                                              Airb_SingleVal.RwCtr50_3150, Airb_SingleVal.RwCtr100_5000,
                                              Airb_SingleVal.RwCtr50_5000,
                                              Airb_SingleVal.SumUnfDev,Airb_SingleVal.Off};

        /// <summary>
        /// Only five entries: the base value with its C and Ctr forms, and no range variants.
        /// </summary>
        object[] RatingParametersCommonD = { Airb_SingleVal.Dw, Airb_SingleVal.DwC, Airb_SingleVal.DwCtr, 
                                              Airb_SingleVal.SumUnfDev,Airb_SingleVal.Off};

        /// <summary>
        /// Same five-slot shape as RatingParametersCommonD, using the Dn members.
        /// </summary>
        object[] RatingParametersCommonDn = { Airb_SingleVal.Dnw, Airb_SingleVal.DnwC, Airb_SingleVal.DnwCtr, 
                                              Airb_SingleVal.SumUnfDev,Airb_SingleVal.Off};

        /// <summary>
        /// Eleven entries like the R lists, but C100_5000 comes before C50_3150 here, so positions
        /// do not line up index for index with RatingParametersCommonR.
        /// </summary>
        object[] RatingParametersCommonDnT = { Airb_SingleVal.DnTw, Airb_SingleVal.DnTwC, Airb_SingleVal.DnTwCtr,
                                              Airb_SingleVal.DnTwC100_5000, Airb_SingleVal.DnTwC50_3150, Airb_SingleVal.DnTwC50_5000,
                                              Airb_SingleVal.DnTwCtr100_5000, Airb_SingleVal.DnTwCtr50_3150, Airb_SingleVal.DnTwCtr50_5000,
                                              Airb_SingleVal.SumUnfDev,Airb_SingleVal.Off};

        /// <summary>
        /// Same eleven-slot order as RatingParametersCommonR_, using Facade_SingleVal members for
        /// R_45.
        /// </summary>
        object[] RatingParametersCommonR_45 = { Facade_SingleVal.R_45w, Facade_SingleVal.R_45wC, Facade_SingleVal.R_45wCtr,
                                                Facade_SingleVal.R_45wC50_3150, Facade_SingleVal.R_45wC50_5000, Facade_SingleVal.R_45wC100_5000,
                                              Facade_SingleVal.R_45wCtr50_3150, Facade_SingleVal.R_45wCtr100_5000,
                                              Facade_SingleVal.R_45wCtr50_5000,
                                              Facade_SingleVal.SumUnfDev,Facade_SingleVal.Off
                                              };

        /// <summary>
        /// Same eleven-slot order as RatingParametersCommonR_45, using the R_trs members.
        /// </summary>
        object[] RatingParametersCommonR_trs = { Facade_SingleVal.R_trsw, Facade_SingleVal.R_trswC, Facade_SingleVal.R_trswCtr,
                                                Facade_SingleVal.R_trswC50_3150, Facade_SingleVal.R_trswC50_5000, Facade_SingleVal.R_trswC100_5000,
                                              Facade_SingleVal.R_trswCtr50_3150, Facade_SingleVal.R_trswCtr100_5000,
                                              Facade_SingleVal.R_trswCtr50_5000,
                                              Facade_SingleVal.SumUnfDev,Facade_SingleVal.Off
                                              };

        /// <summary>
        /// Five entries: base, C, Ctr, SumUnfDev, Off.
        /// </summary>
        object[] RatingParametersCommonDls2mnT = { Facade_SingleVal.Dls2mnTw, Facade_SingleVal.Dls2mnTwC, Facade_SingleVal.Dls2mnTwCtr,
                                              Facade_SingleVal.SumUnfDev,Facade_SingleVal.Off
                                              };

        /// <summary>
        /// Five-entry counterpart of RatingParametersCommonDls2mnT for the Dtr2mnT members.
        /// </summary>
        object[] RatingParametersCommonDtr2mnT = { Facade_SingleVal.Dtr2mnTw, Facade_SingleVal.Dtr2mnTwC, Facade_SingleVal.Dtr2mnTwCtr,
                                              Facade_SingleVal.SumUnfDev,Facade_SingleVal.Off
                                              };

        /// <summary>
        /// Impact lists have five entries: base, Ci, Ci50_2500, SumUnfDev, Off.
        /// </summary>
        object[] RatingParametersCommonL_n = { Impact_SingleVal.L_nw, Impact_SingleVal.L_nwCi, Impact_SingleVal.L_nwCi50_2500,
                                              Impact_SingleVal.SumUnfDev,Impact_SingleVal.Off
                                              };

        /// <summary>
        /// Same five-slot impact shape using the Ln members.
        /// </summary>
        object[] RatingParametersCommonLn = { Impact_SingleVal.Lnw, Impact_SingleVal.LnwCi, Impact_SingleVal.LnwCi50_2500,
                                              Impact_SingleVal.SumUnfDev,Impact_SingleVal.Off
                                              };

        /// <summary>
        /// Same five-slot impact shape using the L_nT members.
        /// </summary>
        object[] RatingParametersCommonL_nT = { Impact_SingleVal.L_nTw, Impact_SingleVal.L_nTwCi, Impact_SingleVal.L_nTwCi50_2500,
                                              Impact_SingleVal.SumUnfDev,Impact_SingleVal.Off
                                              };


        /// <summary>
        /// RatingParametersCommonDnT with DnTwCCv added at index 3, giving twelve entries; the
        /// range variants keep the CommonDnT order.
        /// </summary>
        object[] RatingParametersDnTsia = { Airb_SingleVal.DnTw, Airb_SingleVal.DnTwC,Airb_SingleVal.DnTwCtr,Airb_SingleVal.DnTwCCv,
                                              Airb_SingleVal.DnTwC100_5000, Airb_SingleVal.DnTwC50_3150, Airb_SingleVal.DnTwC50_5000,
                                              Airb_SingleVal.DnTwCtr100_5000, Airb_SingleVal.DnTwCtr50_3150, Airb_SingleVal.DnTwCtr50_5000,
                                              Airb_SingleVal.SumUnfDev,Airb_SingleVal.Off};

        /// <summary>
        /// Six entries. Here the Cv member (Dls2mnTwCtrCv) comes before the plain Ctr member, while
        /// in RatingParametersDnTsia the Cv member follows Ctr.
        /// </summary>
        object[] RatingParametersDls2mnTSia = { Facade_SingleVal.Dls2mnTw, Facade_SingleVal.Dls2mnTwC,Facade_SingleVal.Dls2mnTwCtrCv, Facade_SingleVal.Dls2mnTwCtr, 
                                              Facade_SingleVal.SumUnfDev,Facade_SingleVal.Off};

        /// <summary>
        /// Same six-slot order as RatingParametersDls2mnTSia for the Dtr2mnT members.
        /// </summary>
        object[] RatingParametersDtr2mnTSia = { Facade_SingleVal.Dtr2mnTw, Facade_SingleVal.Dtr2mnTwC,Facade_SingleVal.Dtr2mnTwCtrCv, Facade_SingleVal.Dtr2mnTwCtr, 
                                              Facade_SingleVal.SumUnfDev,Facade_SingleVal.Off};

        /// <summary>
        /// Three entries with no SumUnfDev: the two members shown and Off.
        /// </summary>
        object[] RatingParametersDnTnf = { Airb_SingleVal.DnATrose, Airb_SingleVal.DnATroute, Airb_SingleVal.Off };

        /// <summary>
        /// Three-entry counterpart of RatingParametersDnTnf using the R members.
        /// </summary>
        object[] RatingParametersRnf = { Airb_SingleVal.Rrose, Airb_SingleVal.Rroute, Airb_SingleVal.Off };

        /// <summary>
        /// RatingParametersCommonR_ with R_w8 inserted at index 1, so every later entry sits one
        /// slot further on; twelve entries.
        /// </summary>
        object[] RatingParametersR_ss = { Airb_SingleVal.R_w, Airb_SingleVal.R_w8, Airb_SingleVal.R_wC, Airb_SingleVal.R_wCtr, Airb_SingleVal.R_wC50_3150, Airb_SingleVal.R_wC50_5000,
                                                Airb_SingleVal.R_wC100_5000, Airb_SingleVal.R_wCtr50_3150, Airb_SingleVal.R_wCtr100_5000, Airb_SingleVal.R_wCtr50_5000, Airb_SingleVal.SumUnfDev, Airb_SingleVal.Off};

        /// <summary>
        /// RatingParametersCommonR with Rw8 at index 1; twelve entries.
        /// </summary>
        object[] RatingParametersRss = { Airb_SingleVal.Rw, Airb_SingleVal.Rw8, Airb_SingleVal.RwC, Airb_SingleVal.RwCtr, Airb_SingleVal.RwC50_3150, Airb_SingleVal.RwC50_5000,
                                                Airb_SingleVal.RwC100_5000, Airb_SingleVal.RwCtr50_3150, Airb_SingleVal.RwCtr100_5000, Airb_SingleVal.RwCtr50_5000, Airb_SingleVal.SumUnfDev, Airb_SingleVal.Off};

        /// <summary>
        /// Six entries: Dw, Dw8, DwC, DwCtr, SumUnfDev, Off.
        /// </summary>
        object[] RatingParametersDss = { Airb_SingleVal.Dw, Airb_SingleVal.Dw8, Airb_SingleVal.DwC, Airb_SingleVal.DwCtr, Airb_SingleVal.SumUnfDev, Airb_SingleVal.Off};

        /// <summary>
        /// RatingParametersCommonDnT with DnTw8 at index 1; twelve entries, with C100_5000 still
        /// ahead of C50_3150.
        /// </summary>
        object[] RatingParametersDnTss = { Airb_SingleVal.DnTw, Airb_SingleVal.DnTw8, Airb_SingleVal.DnTwC, Airb_SingleVal.DnTwCtr,
                                             Airb_SingleVal.DnTwC100_5000, Airb_SingleVal.DnTwC50_3150, Airb_SingleVal.DnTwC50_5000, 
                                             Airb_SingleVal.DnTwCtr100_5000, Airb_SingleVal.DnTwCtr50_3150, Airb_SingleVal.DnTwCtr50_5000,
                                             Airb_SingleVal.SumUnfDev, Airb_SingleVal.Off };

        /// <summary>
        /// Impact form with an added 8 member at index 1; six entries.
        /// </summary>
        object[] RatingParametersL_nss = { Impact_SingleVal.L_nw, Impact_SingleVal.L_nw8, Impact_SingleVal.L_nwCi, Impact_SingleVal.L_nwCi50_2500,
                                                Impact_SingleVal.SumUnfDev,Impact_SingleVal.Off};

        /// <summary>
        /// Six-entry counterpart of RatingParametersL_nss using the Ln members.
        /// </summary>
        object[] RatingParametersLnss = { Impact_SingleVal.Lnw, Impact_SingleVal.Lnw8, Impact_SingleVal.LnwCi, Impact_SingleVal.LnwCi50_2500, 
                                                Impact_SingleVal.SumUnfDev,Impact_SingleVal.Off};

        /// <summary>
        /// Six-entry counterpart of RatingParametersL_nss using the L_nT members.
        /// </summary>
        object[] RatingParametersL_nTss = { Impact_SingleVal.L_nTw, Impact_SingleVal.L_nTw8, Impact_SingleVal.L_nTwCi, Impact_SingleVal.L_nTwCi50_2500,
                                                Impact_SingleVal.SumUnfDev,Impact_SingleVal.Off};

        /// <summary>
        /// RatingParametersCommonR_ with R_A inserted at index 1; twelve entries.
        /// </summary>
        object[] RatingParametersR_nbe = { Airb_SingleVal.R_w, Airb_SingleVal.R_A, Airb_SingleVal.R_wC, Airb_SingleVal.R_wCtr, Airb_SingleVal.R_wC50_3150, Airb_SingleVal.R_wC50_5000,
                                                Airb_SingleVal.R_wC100_5000, Airb_SingleVal.R_wCtr50_3150, Airb_SingleVal.R_wCtr100_5000, Airb_SingleVal.R_wCtr50_5000,
                                                Airb_SingleVal.SumUnfDev, Airb_SingleVal.Off};

        /// <summary>
        /// RatingParametersCommonR with RA at index 1; twelve entries.
        /// </summary>
        object[] RatingParametersRnbe = { Airb_SingleVal.Rw, Airb_SingleVal.RA, Airb_SingleVal.RwC, Airb_SingleVal.RwCtr, Airb_SingleVal.RwC50_3150, Airb_SingleVal.RwC50_5000,
                                                Airb_SingleVal.RwC100_5000, Airb_SingleVal.RwCtr50_3150, Airb_SingleVal.RwCtr100_5000, Airb_SingleVal.RwCtr50_5000,
                                                Airb_SingleVal.SumUnfDev, Airb_SingleVal.Off};

        /// <summary>
        /// Six entries with DA at index 1.
        /// </summary>
        object[] RatingParametersDnbe = { Airb_SingleVal.Dw, Airb_SingleVal.DA, Airb_SingleVal.DwC, Airb_SingleVal.DwCtr, Airb_SingleVal.SumUnfDev, Airb_SingleVal.Off };

        /// <summary>
        /// Twelve entries with DnAT at index 1. RatingParametersDnTcte uses DnTA in that slot,
        /// which is a separate member.
        /// </summary>
        object[] RatingParametersDnTnbe = { Airb_SingleVal.DnTw, Airb_SingleVal.DnAT, Airb_SingleVal.DnTwC, Airb_SingleVal.DnTwCtr, Airb_SingleVal.DnTwC100_5000,
                                            Airb_SingleVal.DnTwC50_3150, Airb_SingleVal.DnTwC50_5000, Airb_SingleVal.DnTwCtr100_5000, Airb_SingleVal.DnTwCtr50_3150,
                                            Airb_SingleVal.DnTwCtr50_5000, Airb_SingleVal.SumUnfDev, Airb_SingleVal.Off};

        /// <summary>
        /// Twelve entries with R_A45 at index 1, after the base R_45w.
        /// </summary>
        object[] RatingParametersR_45nbe = { Facade_SingleVal.R_45w, Facade_SingleVal.R_A45, Facade_SingleVal.R_45wC, Facade_SingleVal.R_45wCtr, Facade_SingleVal.R_45wC50_3150, Facade_SingleVal.R_45wC50_5000,
                                                Facade_SingleVal.R_45wC100_5000, Facade_SingleVal.R_45wCtr50_3150, Facade_SingleVal.R_45wCtr100_5000, Facade_SingleVal.R_45wCtr50_5000,
                                                Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off};

        /// <summary>
        /// Six entries with Dls2mnAT at index 1.
        /// </summary>
        object[] RatingParametersDls2mnTnbe = { Facade_SingleVal.Dls2mnTw, Facade_SingleVal.Dls2mnAT, Facade_SingleVal.Dls2mnTwC, Facade_SingleVal.Dls2mnTwCtr,
                                                Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off};

        /// <summary>
        /// Six entries with Dtr2mnAT at index 1.
        /// </summary>
        object[] RatingParametersDtr2mnTnbe = { Facade_SingleVal.Dtr2mnTw, Facade_SingleVal.Dtr2mnAT, Facade_SingleVal.Dtr2mnTwC, Facade_SingleVal.Dtr2mnTwCtr,
                                                Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off};

        /// <summary>
        /// Five entries with LnA at index 1. Unlike every other impact list here it has no
        /// SumUnfDev, so Off follows LnwCi50_2500 directly.
        /// </summary>
        object[] RatingParametersLnnbe = { Impact_SingleVal.Lnw, Impact_SingleVal.LnA, Impact_SingleVal.LnwCi, Impact_SingleVal.LnwCi50_2500,
                                            Impact_SingleVal.Off};

        /// <summary>
        /// Six entries with DnA at index 1.
        /// </summary>
        object[] RatingParametersDncte = { Airb_SingleVal.Dnw, Airb_SingleVal.DnA, Airb_SingleVal.DnwC, Airb_SingleVal.DnwCtr,
                                              Airb_SingleVal.SumUnfDev,Airb_SingleVal.Off};

        /// <summary>
        /// Twelve entries with DnTA at index 1; the range variants follow the
        /// RatingParametersCommonDnT order.
        /// </summary>
        object[] RatingParametersDnTcte = { Airb_SingleVal.DnTw, Airb_SingleVal.DnTA, Airb_SingleVal.DnTwC, Airb_SingleVal.DnTwCtr,
                                              Airb_SingleVal.DnTwC100_5000, Airb_SingleVal.DnTwC50_3150, Airb_SingleVal.DnTwC50_5000,
                                              Airb_SingleVal.DnTwCtr100_5000, Airb_SingleVal.DnTwCtr50_3150, Airb_SingleVal.DnTwCtr50_5000,
                                              Airb_SingleVal.SumUnfDev,Airb_SingleVal.Off};

        /// <summary>
        /// Thirteen entries: two added members, R_A and R_Atr, at indices 1 and 2, ahead of the C
        /// and Ctr variants.
        /// </summary>
        object[] RatingParametersR_trscte = { Facade_SingleVal.R_trsw, Facade_SingleVal.R_A, Facade_SingleVal.R_Atr, Facade_SingleVal.R_trswC, Facade_SingleVal.R_trswCtr,
											Facade_SingleVal.R_trswC50_3150, Facade_SingleVal.R_trswC50_5000, Facade_SingleVal.R_trswC100_5000, Facade_SingleVal.R_trswCtr50_3150,
											Facade_SingleVal.R_trswCtr100_5000, Facade_SingleVal.R_trswCtr50_5000, Facade_SingleVal.SumUnfDev,
											Facade_SingleVal.Off };

        /// <summary>
        /// Fifteen entries: R_45A and R_45Atr at indices 1 and 2, plus R_45Aav and R_45Aef just
        /// before SumUnfDev.
        /// </summary>
        object[] RatingParametersR_45cte = { Facade_SingleVal.R_45w, Facade_SingleVal.R_45A, Facade_SingleVal.R_45Atr, Facade_SingleVal.R_45wC, Facade_SingleVal.R_45wCtr,
												Facade_SingleVal.R_45wC50_3150, Facade_SingleVal.R_45wC50_5000, Facade_SingleVal.R_45wC100_5000, Facade_SingleVal.R_45wCtr50_3150,
												Facade_SingleVal.R_45wCtr100_5000, Facade_SingleVal.R_45wCtr50_5000, Facade_SingleVal.R_45Aav, Facade_SingleVal.R_45Aef, Facade_SingleVal.SumUnfDev,
												Facade_SingleVal.Off };

        /// <summary>
        /// Nine entries. D2mnTA and D2mnTAtr, and also D2mnTAav and D2mnTAef, carry no ls in their
        /// names. RatingParametersDtr2mnTcte uses the same members.
        /// </summary>
        object[] RatingParametersDls2mnTcte = { Facade_SingleVal.Dls2mnTw, Facade_SingleVal.D2mnTA, Facade_SingleVal.D2mnTAtr, Facade_SingleVal.Dls2mnTwC, Facade_SingleVal.Dls2mnTwCtr, Facade_SingleVal.D2mnTAav,
											Facade_SingleVal.D2mnTAef, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off };

        /// <summary>
        /// Seven entries: the same D2mnTA and D2mnTAtr members as RatingParametersDls2mnTcte, but
        /// without the Aav and Aef entries.
        /// </summary>
        object[] RatingParametersDtr2mnTcte = { Facade_SingleVal.Dtr2mnTw, Facade_SingleVal.D2mnTA, Facade_SingleVal.D2mnTAtr, Facade_SingleVal.Dtr2mnTwC, Facade_SingleVal.Dtr2mnTwCtr,
												Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off };

       

		/// <summary>
		/// Five entries, each equal to WeightCurveThirdOct at indices 1, 4, 7, 10 and 13 (3600,
		/// 4500, 5200, 5500, 5600).
		/// </summary>
		static short[] WeightCurveOct = { 3600, 4500, 5200, 5500, 5600 };

		/// <summary>
		/// Sixteen entries. Values rise by 300 from 3300 to 5100 (indices 0 to 6), then by 100 to
		/// 5600 at index 11, and stay flat to the end.
		/// </summary>
		static short[] WeightCurveThirdOct = { (short)3300, (short)3600, (short)3900, (short)4200, (short)4500, (short)4800, (short)5100, (short)5200, (short)5300, (short)5400, (short)5500, (short)5600, (short)5600, (short)5600, (short)5600, (short)5600 };


		/// <summary>
		/// Equals C63_2000_oct without its first entry (-3100), and holds the same values as
		/// DnTA_Ref.
		/// </summary>
		static short[] C125_2000_oct = { -2100, -1400, -800, -500, -400};

		/// <summary>
		/// Sixteen entries, equal to C50_3150_third_oct from index 3 onward. The last five are all
		/// -900.
		/// </summary>
		static short[] C100_3150_third_oct = { (short)-2900, (short)-2600, (short)-2300, (short)-2100, (short)-1900, (short)-1700, (short)-1500, (short)-1300, (short)-1200, (short)-1100, (short)-1000, (short)-900, (short)-900, (short)-900, (short)-900, (short)-900 };

		/// <summary>
		/// Six entries; its tail from index 1 is C125_2000_oct.
		/// </summary>
		static short[] C63_2000_oct = { -3100, -2100, -1400, -800, -500, -400 };

		/// <summary>
		/// Nineteen entries: three leading values (-4000, -3600, -3300) followed by all of
		/// C100_3150_third_oct.
		/// </summary>
		static short[] C50_3150_third_oct = { (short)-4000, (short)-3600, (short)-3300, (short)-2900, (short)-2600, (short)-2300, (short)-2100, (short)-1900, (short)-1700, (short)-1500, (short)-1300, (short)-1200, (short)-1100, (short)-1000, (short)-900, (short)-900, (short)-900, (short)-900, (short)-900 };

		/// <summary>
		/// Seven entries; dropping the first (-3200) gives C125_4000_oct.
		/// </summary>
		static short[] C63_4000_oct = { -3200, -2200, -1500, -900, -600, -500, -500 };

		/// <summary>
		/// Twenty-one entries ending in seven -1000 values; from index 3 on it equals
		/// C100_5000_third_oct.
		/// </summary>
		static short[] C50_5000_third_oct = { (short)-4100, (short)-3700, (short)-3400, (short)-3000, (short)-2700, (short)-2400, (short)-2200, (short)-2000, (short)-1800, (short)-1600, (short)-1400, (short)-1300, (short)-1200, (short)-1100, (short)-1000, (short)-1000, (short)-1000, (short)-1000, (short)-1000, (short)-1000, (short)-1000 };

		/// <summary>
		/// Six entries, equal to C63_4000_oct from index 1.
		/// </summary>
		static short[] C125_4000_oct = { -2200, -1500, -900, -600, -500, -500 };

		/// <summary>
		/// Eighteen entries, equal to C50_5000_third_oct from index 3 onward.
		/// </summary>
		static short[] C100_5000_third_oct = { (short)-3000, (short)-2700, (short)-2400, (short)-2200, (short)-2000, (short)-1800, (short)-1600, (short)-1400, (short)-1300, (short)-1200, (short)-1100, (short)-1000, (short)-1000, (short)-1000, (short)-1000, (short)-1000, (short)-1000, (short)-1000 };

		/// <summary>
		/// Five entries, equal to Ctr63_2000_oct from index 1 and the same values as GA_ref.
		/// </summary>
		static short[] Ctr125_2000_oct = { -1400, -1000, -700, -400, -600 };

		/// <summary>
		/// Sixteen entries. Not monotonic: values climb to -800 at index 10, then fall back to
		/// -1500 at the end.
		/// </summary>
		static short[] Ctr100_3150_third_oct = { (short)-2000, (short)-2000, (short)-1800, (short)-1600, (short)-1500, (short)-1400, (short)-1300, (short)-1200, (short)-1100, (short)-900, (short)-800, (short)-900, (short)-1000, (short)-1100, (short)-1300, (short)-1500 };

		/// <summary>
		/// Six entries: -1800 followed by Ctr125_2000_oct.
		/// </summary>
		static short[] Ctr63_2000_oct = { -1800, -1400, -1000, -700, -400, -600 };

		/// <summary>
		/// Nineteen entries: -2500, -2300, -2100 followed by all of Ctr100_3150_third_oct.
		/// </summary>
		static short[] Ctr50_3150_third_oct = { (short)-2500, (short)-2300, (short)-2100, (short)-2000, (short)-2000, (short)-1800, (short)-1600, (short)-1500, (short)-1400, (short)-1300, (short)-1200, (short)-1100, (short)-900, (short)-800, (short)-900, (short)-1000, (short)-1100, (short)-1300, (short)-1500 };

		/// <summary>
		/// Ctr63_2000_oct with -1100 appended; seven entries.
		/// </summary>
		static short[] Ctr63_4000_oct = { -1800, -1400, -1000, -700, -400, -600, -1100 };

		/// <summary>
		/// Ctr50_3150_third_oct with -1600 and -1800 appended; twenty-one entries.
		/// </summary>
		static short[] Ctr50_5000_third_oct = { (short)-2500, (short)-2300, (short)-2100, (short)-2000, (short)-2000, (short)-1800, (short)-1600, (short)-1500, (short)-1400, (short)-1300, (short)-1200, (short)-1100, (short)-900, (short)-800, (short)-900, (short)-1000, (short)-1100, (short)-1300, (short)-1500, (short)-1600, (short)-1800 };

		/// <summary>
		/// Ctr125_2000_oct with -1100 appended; six entries.
		/// </summary>
		static short[] Ctr125_4000_oct = { -1400, -1000, -700, -400, -600, -1100 };

		/// <summary>
		/// Ctr100_3150_third_oct with -1600 and -1800 appended; eighteen entries, the same values
		/// as CTE_LAtr and CTE_LAef.
		/// </summary>
		static short[] Ctr100_5000_third_oct = { (short)-2000, (short)-2000, (short)-1800, (short)-1600, (short)-1500, (short)-1400, (short)-1300, (short)-1200, (short)-1100, (short)-900, (short)-800, (short)-900, (short)-1000, (short)-1100, (short)-1300, (short)-1500, (short)-1600, (short)-1800 };

		/// <summary>
		/// Six entries crossing from negative to positive. NF_wgt_one_oct holds the same values in
		/// a separate array.
		/// </summary>
		static short[] NF_wgt_rose_one_oct = {-1600, -850, -300, 0, 100, 100};

		/// <summary>
		/// Eighteen entries that peak at 130 at index 14. NF_wgt_third_oct holds the same values.
		/// </summary>
		static short[] NF_wgt_rose_third_oct = {(short)-1910, (short)-1610, (short)-1340, (short)-1090, (short)-860, (short)-660, (short)-480, (short)-320, (short)-190, (short)-80, (short)0, (short)60, (short)100, (short)120, (short)130, (short)120, (short)100, (short)50 };

		/// <summary>
		/// Six positive entries, falling from 7100 to 5700.
		/// </summary>
		static short[] NF_wgt_route_one_oct = {7100, 7000, 6600, 6500, 6300, 5700};

		/// <summary>
		/// Eighteen positive entries, falling from 6600 to 5000 in steps that vary and include
		/// repeats.
		/// </summary>
		static short[] NF_wgt_route_third_oct = {(short)6600, (short)6600, (short)6600, (short)6500, (short)6500, (short)6300, (short)6200, (short)6100, (short)6100, (short)6100, (short)6000, (short)5900, (short)5900, (short)5800, (short)5600, (short)5400, (short)5200, (short)5000 };

        /// <summary>
        /// Eighteen entries. The least negative value is -970 at index 14, and the values fall
        /// again on either side.
        /// </summary>
        static short[] CTE_LrA = { (short)-3010, (short)-2710, (short)-2440, (short)-2190, (short)-1960, (short)-1760, (short)-1580, (short)-1420, (short)-1290, (short)-1180, (short)-1100, (short)-1040, (short)-1000, (short)-980, (short)-970, (short)-980, (short)-1000, (short)-1050};

        /// <summary>
        /// Eighteen entries, identical to Ctr100_5000_third_oct and CTE_LAef.
        /// </summary>
        static short[] CTE_LAtr = {-2000, -2000, -1800, -1600, -1500, -1400, -1300, -1200, -1100, -900, -800, -900, -1000, -1100, -1300, -1500, -1600, -1800};

        /// <summary>
        /// Eighteen entries with an uneven shape: the least negative value is -870 at index 8, and
        /// the last is -2990.
        /// </summary>
        static short[] CTE_LAav = { (short)-2380, (short)-2020, (short)-1540, (short)-1310, (short)-1260, (short)-1040, (short)-980, (short)-950, (short)-870, (short)-950, (short)-1050, 
            (short)-1100, (short)-1250, (short)-1490, (short)-1590, (short)-1860, (short)-2330, (short)-2990};

        /// <summary>
        /// Same eighteen values as CTE_LAtr. It is a separate array, so an edit to one leaves the
        /// other unchanged.
        /// </summary>
        static short[] CTE_LAef = { (short)-2000, (short)-2000, (short)-1800, (short)-1600, (short)-1500, (short)-1400, (short)-1300, (short)-1200, (short)-1100, (short)-900, (short)-800, 
            (short)-900, (short)-1000, (short)-1100, (short)-1300, (short)-1500, (short)-1600, (short)-1800};

        /// <summary>
        /// Five positive entries, rising from 3400 to 5400.
        /// </summary>
        static short[] Ilu_Ref = { (short)3400, (short)4300, (short)5000, (short)5300, (short)5400};

        /// <summary>
        /// Same values as GA_Ref_Other. It differs from GA_ref in its last three entries (-600,
        /// -500, -700 against -700, -400, -600).
        /// </summary>
        static short[] GA_Ref_Road = { (short)-1400, (short)-1000, (short)-600, (short)-500, (short)-700};

        /// <summary>
        /// Five entries with the most negative first value among the GA tables (-2700).
        /// </summary>
        static short[] GA_Ref_Rail = { (short)-2700, (short)-1700, (short)-900, (short)-400, (short)-400};

        /// <summary>
        /// Five entries; only this GA table includes a value that is not a multiple of 100 (-450).
        /// </summary>
        static short[] GA_Ref_Air = { (short)-2100, (short)-1100, (short)-700, (short)-450, (short)-600};

        /// <summary>
        /// Same values as GA_Ref_Road.
        /// </summary>
        static short[] GA_Ref_Other = { (short)-1400, (short)-1000, (short)-600, (short)-500, (short)-700};

        /// <summary>
        /// Same values as C125_2000_oct.
        /// </summary>
        static short[] DnTA_Ref = { (short)-2100, (short)-1400, (short)-800, (short)-500, (short)-400};

        /// <summary>
        /// Same values as Ctr125_2000_oct.
        /// </summary>
        static short[] GA_ref = { -1400, -1000, -700, -400, -600 };

        /// <summary>
        /// Sixteen entries: WeightCurveThirdOct from index 1, plus one more 5600. Index i here
        /// matches index i+1 there for i up to 14.
        /// </summary>
        static short[] ASTM_WeightCurveThirdOct = { (short)3600, (short)3900, (short)4200, (short)4500, (short)4800, (short)5100, (short)5200, (short)5300, (short)5400, (short)5500, (short)5600, (short)5600, (short)5600, (short)5600, (short)5600, (short)5600 };

		/// <summary>
		/// Eighteen positive entries. Not monotonic: it dips at index 3 and again at index 9 before
		/// falling over the last three.
		/// </summary>
		static short[] ASTM_FacadeWeightCurveThirdOct = { (short)8050, (short)8290, (short)8490, (short)8460, (short)8610, (short)8640, (short)8740, (short)8820, (short)8980, (short)8910, (short)8920, (short)8900, (short)8960, (short)8900, (short)8920, (short)8830, (short)8620, (short)8500 };

		/// <summary>
		/// Six entries rising from 1500 and ending with two 4000 values. CNSWeightCurveOneOctave is
		/// a different seven-entry table.
		/// </summary>
		static short[] CNS_WeightCurveOneOct = { (short)1500, (short)2250, (short)3000, (short)3500, (short)4000, (short)4000 };



		/// <summary>
		/// Five descending entries, separate from WeightCurveOct. Unlike that pair, they do not
		/// match WeightCurveThird_Oct at every third index: index 1 here is 6700, while index 4
		/// there is 6200.
		/// </summary>
		static short[] WeightCurve_Oct = { 6700, 6700, 6500, 6200, 4900 };

		/// <summary>
		/// Sixteen entries: 6200 for indices 0 to 5, then falling by 100 and later by 300 down to
		/// 4200.
		/// </summary>
		static short[] WeightCurveThird_Oct = { (short)6200, (short)6200, (short)6200, (short)6200, (short)6200, (short)6200, (short)6100, (short)6000, (short)5900, (short)5800, (short)5700, (short)5400, (short)5100, (short)4800, (short)4500, (short)4200 };

		/// <summary>
		/// Same values as NF_wgt_rose_one_oct.
		/// </summary>
		static short[] NF_wgt_one_oct = { -1600, -850, -300, 0, 100, 100 };

		/// <summary>
		/// Same values as NF_wgt_rose_third_oct.
		/// </summary>
		static short[] NF_wgt_third_oct = { (short)-1910, (short)-1610, (short)-1340, (short)-1090, (short)-860, (short)-660, (short)-480, (short)-320, (short)-190, (short)-80, (short)0, (short)60, (short)100, (short)120, (short)130, (short)120, (short)100, (short)50};

		/// <summary>
		/// Five entries that read the same forwards and backwards (7000, 6600, 6600, 6600, 7000).
		/// </summary>
		static short[] Ico_Ref = { (short)7000, (short)6600, (short)6600, (short)6600, (short)7000 };
		
		/// <summary>
		/// Seven descending entries, from 8800 down to two final 6100 values.
		/// </summary>
		static short[] CNSWeightCurveOneOctave = { (short)8800, (short)7800, (short)7100, (short)6500, (short)6200, (short)6100, (short)6100 };


        /// <summary>
        /// Five non-negative entries starting at 0; the last (2600) is far larger than the rest.
        /// </summary>
        static short[] Stone_Floor = { 0, 100, 300, 1000, 2600};

        /// <summary>
        /// Shares its first three entries (0, 100, 300) with Stone_Floor, then goes to 500 and
        /// 1000.
        /// </summary>
        static short[] Wooden_Floor = { 0, 100, 300, 500, 1000 };

        /// <summary>
        /// Five negative entries that rise from -3100 to -1400.
        /// </summary>
        static short[] LnTA_impact_A = { (short)-3100, (short)-2400, (short)-1800, (short)-1500, (short)-1400};

		/// <summary>
		/// Shares its first three entries with LnTA_impact_rubber_wood, then rises to -500 and to a
		/// positive 1000 at the end.
		/// </summary>
		static short[] LnTA_impact_rubber_concrete = { (short)-3100, (short)-2300, (short)-1500, (short)-500, (short)1000 };

		/// <summary>
		/// Starts like LnTA_impact_rubber_concrete but stays negative, ending at -600.
		/// </summary>
		static short[] LnTA_impact_rubber_wood = { (short)-3100, (short)-2300, (short)-1500, (short)-1000, (short)-600};
	}
}
