/*
 * Chooses, for a standard and a formula, which single-value rating options are offered and which
 * default triple goes with them. It also classifies facade traffic formulas, tells whether a
 * standard uses a reference curve, and supplies integer rounding helpers for values kept in
 * hundredths of a dB (dB100). A_weighting ties these together: it sums per-band energies, converts
 * the sum back with the scaled Log10 below, and optionally rounds with RoundNearest0_1dB. The
 * RoundNEN1dB variant builds on RoundNearest1dB, so a change to the latter alters both.
 */
using System;
using PRIROLOR.BasicEnv.DataDescriptors;

namespace PRIROLOR.BasicEnv.Calculations
{
    public partial class BACalculation
    {
        public void GetReductionRatingParameters(SuppStd standard, SuppTask task, Object formular, out Object[] ratingParameters, out short[] defaultRatingParameter)            // retrieves the RatingParameters (label-array) for the DropDownList and the default one
        {
            // The formula object is turned into its enum member name so that one set of string
            // cases can serve all three formula types. The cast has to match the task's formula
            // type or it throws. For any task other than Airborne, Facade and Impact the name
            // stays empty, no case matches, and ratingParameters comes back null.
            String strFormular = "";
            if (task == SuppTask.Airborne)
                strFormular = ((Airb_Formula)formular).ToString();
            else if (task == SuppTask.Facade)
                strFormular = ((Facade_Formula)formular).ToString();
            else if (task == SuppTask.Impact)
                strFormular = ((Impact_Formula)formular).ToString();

            // Null is the result for any standard or formula name without a case. Callers must
            // handle it. Renaming an enum member also drops its formula out of these string cases
            // without any error.
            ratingParameters = null;
            // The default triple is {0,1,2} unless a case replaces it. In the inline lists with
            // two entries it becomes {0,1,1}, and with only an Off entry it becomes {0,0,0}, so no
            // value in the triple passes the last position of that list.
            defaultRatingParameter = new short[3] { 0, 1, 2 };
            switch (standard)
            {
                case SuppStd.DIN:
                case SuppStd.BREW:
                case SuppStd.BS:
                case SuppStd.UNI:
                case SuppStd.OeNORM:
                case SuppStd.ISO:
                    // The inner switches match on the name alone. A name shared by the formula
                    // types of different tasks therefore gets the same list whatever the task is.
                    switch (strFormular)
                    {
                        // These standards share the Common lists. The facade
                        // Dls2mn/Dls2m/Dtr2mn/Dtr2m cases build a fresh array on each call, made
                        // of the weighted value, SumUnfDev and Off.
                        case "R_": ratingParameters = this.RatingParametersCommonR_; break;
                        case "R": ratingParameters = this.RatingParametersCommonR; break;
                        case "D": ratingParameters = this.RatingParametersCommonD; break;
                        case "Dn": ratingParameters = this.RatingParametersCommonDn; break;
                        case "DnT": ratingParameters = this.RatingParametersCommonDnT; break;
                        case "R_45": ratingParameters = this.RatingParametersCommonR_45; break;
                        case "R_trs": ratingParameters = this.RatingParametersCommonR_trs; break;
                        case "Dls2mnT": ratingParameters = this.RatingParametersCommonDls2mnT; break;
                        case "Dls2mn": ratingParameters = new Object[] { Facade_SingleVal.Dls2mnw, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off }; break;
                        case "Dls2m": ratingParameters = new Object[] { Facade_SingleVal.Dls2mw, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off }; break;
                        case "Dtr2mnT": ratingParameters = this.RatingParametersCommonDtr2mnT; break;
                        case "Dtr2mn": ratingParameters = new Object[] { Facade_SingleVal.Dtr2mnw, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off }; break;
                        case "Dtr2m": ratingParameters = new Object[] { Facade_SingleVal.Dtr2mw, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off }; break;
                        case "L_n": ratingParameters = this.RatingParametersCommonL_n; break;
                        case "Ln": ratingParameters = this.RatingParametersCommonLn; break;
                        case "L_nT": ratingParameters = this.RatingParametersCommonL_nT; break;
                    }
                    break;
                // Sia matches the common group except for DnT, Dls2mnT and Dtr2mnT, which use
                // Sia-specific fields. It also adds a D45nT facade list.
                case SuppStd.Sia:
                    switch (strFormular)
                    {
                        case "R_": ratingParameters = this.RatingParametersCommonR_; break;
                        case "R": ratingParameters = this.RatingParametersCommonR; break;
                        case "D": ratingParameters = this.RatingParametersCommonD; break;
                        case "Dn": ratingParameters = this.RatingParametersCommonDn; break;
                        case "DnT": ratingParameters = this.RatingParametersDnTsia; break;
                        case "R_45": ratingParameters = this.RatingParametersCommonR_45; break;
                        case "R_trs": ratingParameters = this.RatingParametersCommonR_trs; break;
                        case "D45nT": ratingParameters = new Object[] { Facade_SingleVal.D45nTCtrCv, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off }; break;
                        case "Dls2mnT": ratingParameters = this.RatingParametersDls2mnTSia; break;
                        case "Dls2mn": ratingParameters = new Object[] { Facade_SingleVal.Dls2mnw, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off }; break;
                        case "Dls2m": ratingParameters = new Object[] { Facade_SingleVal.Dls2mw, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off }; break;
                        case "Dtr2mnT": ratingParameters = this.RatingParametersDtr2mnTSia; break;
                        case "Dtr2mn": ratingParameters = new Object[] { Facade_SingleVal.Dtr2mnw, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off }; break;
                        case "Dtr2m": ratingParameters = new Object[] { Facade_SingleVal.Dtr2mw, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off }; break;
                        case "L_n": ratingParameters = this.RatingParametersCommonL_n; break;
                        case "Ln": ratingParameters = this.RatingParametersCommonLn; break;
                        case "L_nT": ratingParameters = this.RatingParametersCommonL_nT; break;
                    }
                    break;
                // SS swaps in its own lists for R_, R, D, DnT and the three impact formulas. The
                // remaining cases match the common group.
                case SuppStd.SS:
                    switch (strFormular)
                    {
                        case "R_": ratingParameters = this.RatingParametersR_ss; break;
                        case "R": ratingParameters = this.RatingParametersRss; break;
                        case "D": ratingParameters = this.RatingParametersDss; break;
                        case "Dn": ratingParameters = this.RatingParametersCommonDn; break;
                        case "DnT": ratingParameters = this.RatingParametersDnTss; break;
                        case "R_45": ratingParameters = this.RatingParametersCommonR_45; break;
                        case "R_trs": ratingParameters = this.RatingParametersCommonR_trs; break;
                        case "Dls2mnT": ratingParameters = this.RatingParametersCommonDls2mnT; break;
                        case "Dls2mn": ratingParameters = new Object[] { Facade_SingleVal.Dls2mnw, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off }; break;
                        case "Dls2m": ratingParameters = new Object[] { Facade_SingleVal.Dls2mw, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off }; break;
                        case "Dtr2mnT": ratingParameters = this.RatingParametersCommonDtr2mnT; break;
                        case "Dtr2mn": ratingParameters = new Object[] { Facade_SingleVal.Dtr2mnw, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off }; break;
                        case "Dtr2m": ratingParameters = new Object[] { Facade_SingleVal.Dtr2mw, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off }; break;
                        case "L_n": ratingParameters = this.RatingParametersL_nss; break;
                        case "Ln": ratingParameters = this.RatingParametersLnss; break;
                        case "L_nT": ratingParameters = this.RatingParametersL_nTss; break;
                    }
                    break;
                // NEN recognises only DnT, Gi and LnT. Every other formula name leaves
                // ratingParameters null.
                case SuppStd.NEN:
                    switch (strFormular)
                    {
                        case "DnT": ratingParameters = new Object[] { Airb_SingleVal.Ilu, Airb_SingleVal.Iluk, Airb_SingleVal.Off }; break;
                        case "Gi": ratingParameters = new Object[] { Facade_SingleVal.GA, Facade_SingleVal.GAk, Facade_SingleVal.Off }; break;
                        // The impact list here has two entries, so the default triple is narrowed
                        // to {0,1,1}.
                        case "LnT": ratingParameters = new Object[] { Impact_SingleVal.Ico, Impact_SingleVal.Off }; defaultRatingParameter = new short[3] { 0, 1, 1 }; break;
                    }
                    break;
                // NEN2006 keeps the same three formula names as NEN but uses the 2006 variants of
                // the rating values.
                case SuppStd.NEN2006:
                    switch (strFormular)
                    {
                        case "DnT": ratingParameters = new Object[] { Airb_SingleVal.DnTA, Airb_SingleVal.DnTAk, Airb_SingleVal.Off }; break;
                        case "Gi": ratingParameters = new Object[] { Facade_SingleVal.GA2006, Facade_SingleVal.GAk2006, Facade_SingleVal.Off }; break;
                        case "LnT": ratingParameters = new Object[] { Impact_SingleVal.LnTA, Impact_SingleVal.Off }; defaultRatingParameter = new short[3] { 0, 1, 1 }; break;
                    }
                    break;
                // Most NF lists pair one A-weighted value with Off, so their defaults are narrowed
                // to match the shorter arrays.
                case SuppStd.NF:
                    switch (strFormular)
                    {
                        case "R": ratingParameters = this.RatingParametersRnf; break;
                        // With Off as the only entry, every default points at position 0.
                        case "D": ratingParameters = new Object[] { Airb_SingleVal.Off }; defaultRatingParameter = new short[3] { 0, 0, 0 }; break;
                        case "DnT": ratingParameters = this.RatingParametersDnTnf; break;
                        case "DnT45": ratingParameters = new Object[] { Facade_SingleVal.DnATroute45, Facade_SingleVal.Off }; defaultRatingParameter = new short[3] { 0, 1, 1 }; break;
                        case "DnTtr": ratingParameters = new Object[] { Facade_SingleVal.DnATroute_f, Facade_SingleVal.Off }; defaultRatingParameter = new short[3] { 0, 1, 1 }; break;
                        case "LnT": ratingParameters = new Object[] { Impact_SingleVal.LnAT, Impact_SingleVal.Off }; defaultRatingParameter = new short[3] { 0, 1, 1 }; break;
                        case "Ln": ratingParameters = new Object[] { Impact_SingleVal.LnA, Impact_SingleVal.Off }; defaultRatingParameter = new short[3] { 0, 1, 1 }; break;
                    }
                    break;
                // ASTM uses its own formula names (NR, NNR, FTL, OITL, OILR, Ln, LnT, L). OILR
                // offers only Off.
                case SuppStd.ASTM:
                    switch (strFormular)
                    {
                        case "NR": ratingParameters = new Object[] { Airb_SingleVal.NIC, Airb_SingleVal.SumUnfDev, Airb_SingleVal.Off }; break;
                        case "NNR": ratingParameters = new Object[] { Airb_SingleVal.NNIC, Airb_SingleVal.SumUnfDev, Airb_SingleVal.Off }; break;
                        case "FTL": ratingParameters = new Object[] { Airb_SingleVal.FSTC, Airb_SingleVal.SumUnfDev, Airb_SingleVal.Off }; break;
                        case "OITL": ratingParameters = new Object[] { Facade_SingleVal.OITC, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off }; break;
                        case "OILR": ratingParameters = new Object[] { Facade_SingleVal.Off }; defaultRatingParameter = new short[3] { 0, 0, 0 }; break;
                        case "Ln": ratingParameters = new Object[] { Impact_SingleVal.IIC, Impact_SingleVal.SumUnfDev, Impact_SingleVal.Off }; break;
                        case "LnT": ratingParameters = new Object[] { Impact_SingleVal.NISR, Impact_SingleVal.SumUnfDev, Impact_SingleVal.Off }; break;
                        case "L": ratingParameters = new Object[] { Impact_SingleVal.ISR, Impact_SingleVal.SumUnfDev, Impact_SingleVal.Off }; break;
                    }
                    break;
                case SuppStd.NBE:
                    switch (strFormular)
                    {
                        case "R_": ratingParameters = this.RatingParametersR_nbe; break;
                        case "R": ratingParameters = this.RatingParametersRnbe; break;
                        case "D": ratingParameters = this.RatingParametersDnbe; break;
                        case "Dn": ratingParameters = this.RatingParametersCommonDn; break;
                        // NBE DnT is the only case that reorders the default triple to {1,0,2}.
                        // The list comes from a field, so its length isn't visible here.
                        case "DnT": ratingParameters = this.RatingParametersDnTnbe; defaultRatingParameter = new short[3] { 1, 0, 2 }; break;
                        case "R_45": ratingParameters = this.RatingParametersR_45nbe; break;
                        case "R_trs": ratingParameters = this.RatingParametersCommonR_trs; break;
                        case "Dls2mnT": ratingParameters = this.RatingParametersDls2mnTnbe; break;
                        case "Dls2mn": ratingParameters = new Object[] { Facade_SingleVal.Dls2mnw, Facade_SingleVal.Dls2mnwC, Facade_SingleVal.Dls2mnwCtr, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off }; break;
                        case "Dls2m": ratingParameters = new Object[] { Facade_SingleVal.Dls2mw, Facade_SingleVal.Dls2mA, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off }; break;
                        case "Dtr2mnT": ratingParameters = this.RatingParametersDtr2mnTnbe; break;
                        case "Dtr2mn": ratingParameters = new Object[] { Facade_SingleVal.Dtr2mnw, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off }; break;
                        case "Dtr2m": ratingParameters = new Object[] { Facade_SingleVal.Dtr2mw, Facade_SingleVal.Dtr2mA, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off }; break;
                        case "L_n": ratingParameters = this.RatingParametersCommonL_n; break;
                        case "Ln": ratingParameters = this.RatingParametersLnnbe; break;
                        case "L_nT": ratingParameters = this.RatingParametersCommonL_nT; break;
                        case "LnT": ratingParameters = new Object[] { Impact_SingleVal.LnAT, Impact_SingleVal.Off }; defaultRatingParameter = new short[3] { 0, 1, 1 }; break;
                    }
                    break;
                // CTE reuses the NBE lists for R_, R and D. Its inline facade lists are the
                // longest here, with up to nine entries.
                case SuppStd.CTE:
                    switch (strFormular)
                    {
                        case "R_": ratingParameters = this.RatingParametersR_nbe; break;
                        case "R": ratingParameters = this.RatingParametersRnbe; break;
                        case "D": ratingParameters = this.RatingParametersDnbe; break;
                        case "Dn": ratingParameters = this.RatingParametersDncte; break;
                        case "DnT": ratingParameters = this.RatingParametersDnTcte; break;
                        case "R_45": ratingParameters = this.RatingParametersR_45cte; break;
                        case "R_trs": ratingParameters = this.RatingParametersR_trscte; break;
                        case "Dls2mnT": ratingParameters = this.RatingParametersDls2mnTcte; break;
                        case "Dls2mn": ratingParameters = new Object[] { Facade_SingleVal.Dls2mnw, Facade_SingleVal.D2mnA, Facade_SingleVal.D2mnAtr, Facade_SingleVal.Dls2mnwC, Facade_SingleVal.Dls2mnwCtr, Facade_SingleVal.D2mnAav, Facade_SingleVal.D2mnAef, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off }; break;
                        case "Dls2m": ratingParameters = new Object[] { Facade_SingleVal.Dls2mw, Facade_SingleVal.D2mA, Facade_SingleVal.D2mAtr, Facade_SingleVal.D2mAav, Facade_SingleVal.D2mAef, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off }; break;
                        case "Dtr2mnT": ratingParameters = this.RatingParametersDtr2mnTcte; break;
                        case "Dtr2mn": ratingParameters = new Object[] { Facade_SingleVal.Dtr2mnw, Facade_SingleVal.D2mnA, Facade_SingleVal.D2mnAtr, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off }; break;
                        case "Dtr2m": ratingParameters = new Object[] { Facade_SingleVal.Dtr2mw, Facade_SingleVal.D2mA, Facade_SingleVal.D2mAtr, Facade_SingleVal.SumUnfDev, Facade_SingleVal.Off }; break;
                        case "L_n": ratingParameters = this.RatingParametersCommonL_n; break;
                        case "Ln": ratingParameters = this.RatingParametersCommonLn; break;
                        case "L_nT": ratingParameters = this.RatingParametersCommonL_nT; break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns true for exactly five facade formulas: R_trs, Dtr2mn, Dtr2m, DnTtr and Dtr2mnT.
        /// Every other value gives false.
        /// </summary>
        static public bool isTrafficFormula(Facade_Formula formula)
        {
            bool isTrafficFormula = false;
            switch (formula)
            {
                case Facade_Formula.R_trs:
                case Facade_Formula.Dtr2mn:
                case Facade_Formula.Dtr2m:
                case Facade_Formula.DnTtr:
                case Facade_Formula.Dtr2mnT:
                    isTrafficFormula = true;
                    break;
                default:
                    break;
            }
            return isTrafficFormula;
        }

        /// <summary>
        /// Writes through a ref flag rather than returning a value. It sets true for the eleven
        /// standards in the first group and false for NEN, NEN2006 and NF. Any standard not listed
        /// leaves the caller's value unchanged, so the caller's initial value acts as the fallback.
        /// </summary>
        public void hasRefCurve(SuppStd standard, ref bool hasRefCurve)
        {
            switch (standard)
            {
                case SuppStd.ISO:
                case SuppStd.SS:            
                case SuppStd.DIN:
                case SuppStd.OeNORM:
                case SuppStd.BS:
                case SuppStd.Sia:
                case SuppStd.UNI:
                case SuppStd.NBE:
                case SuppStd.BREW:
                case SuppStd.ASTM:
                case SuppStd.CTE:
                    hasRefCurve = true;
                    break;

                case SuppStd.NEN:            
                case SuppStd.NEN2006:            
                case SuppStd.NF:            
                    hasRefCurve = false;
                    break;
            }
        }

        // used rounding function that round to the nearest integer the value of 100
        // if the value multipled by 100 cause a number bigger than the max integer an overflow is generated. 
        // so we are using the function Log with base 10 (which has been adjusted to be as accurate in dB100 as possible) which gives result in form B.bbbbbbb
        // by multiply the value by a factor 1e11 (this is at the moment the max possible to avoid overflow as 1000 * 1e11 = integer max)
        // we possibly take 6 digits through log10. Then only to be taken up to 3.
        public static double Log10(double num)
        {
            double pow10_11_n = 1e+11;
            num = System.Math.Log10(num);

            // The result is 1000·log10(num), moved 5e-11 further from zero. For example, num = 100
            // gives 2000.00000000005 and num = 2 gives about 301.03. When a later cast to short
            // truncates a result that sits just under a whole number, the small push away from
            // zero lets it reach that whole number. Since num goes straight into Math.Log10, zero
            // gives negative infinity and a negative input gives NaN.
            return (((num >= 0.0)
                        ?((1000.0 * pow10_11_n * num + 5.0))
                        : ((1000.0 * pow10_11_n * num - 5.0))) / pow10_11_n);
        }

        /// <summary>
        /// Rounds a dB100 value to a whole dB (a multiple of 100), with halves moving toward
        /// positive infinity. For example, 149 gives 100 and 150 gives 200, while -150 gives
        /// (-199)/100 = -1, that is -100, and -151 gives -200. The negative branch subtracts 49
        /// rather than 50 because C# integer division truncates toward zero.
        /// </summary>
        public static short RoundNearest1dB(short X)
        {
            return ((X >= 0)
                    ? (short)((short)((X + 50) / 100) * 100)
					: (short)((short)((X - 49) / 100) * 100));
        }

        /// <summary>
        /// The NEN method needs a special rounding
        /// For odd dB100 values ending with 50 less than consecutive even dB100 the offseted evalutated value 
        /// has to be divided by 2, then round up and finally the offset removed again and multiply by 2
        /// </summary>
        private static short RoundNEN1dB(short X)
        {
            short rounded_X = BACalculation.RoundNearest1dB(X);
            // Only exact halves (remainder ±50) are adjusted. If rounding up landed on an odd dB
            // the value drops by 100, so ties go to the even dB. For example, 150 gives 200 and is
            // kept, 250 gives 300 and becomes 200, and -150 gives -100 and becomes -200. Values
            // that are not halves keep the RoundNearest1dB result.
            if ((System.Math.Abs(X % 100) == 50) && (rounded_X % 200 != 0))
                rounded_X -= 100;
            return (rounded_X);
        }
        /// <summary>
        /// Mirrors RoundNearest1dB but moves halves toward negative infinity. For example, 150
        /// gives 199/100, that is 100, and 151 gives 200. On the negative side -149 gives -100 and
        /// -150 gives -200.
        /// </summary>
        private static short RoundNFImpact1dB(short X)
        {
            return ((X >= 0)
                    ? (short)((short)((X + 49) / 100) * 100)
                    : (short)((short)((X - 50) / 100) * 100));
        }
        /// <summary>
        /// Same scheme as RoundNearest1dB at a tenth of a dB (multiples of 10 in dB100), with
        /// halves moving up. For example, 15 gives 20 and 14 gives 10, while -15 gives -19/10, that
        /// is -10, and -16 gives -20.
        /// </summary>
        public static short RoundNearest0_1dB(short X)
        {
            return ((X >= 0)
                    ? (short)((short)((X + 5) / 10) * 10)
					: (short)((short)((X - 4) / 10) * 10));
        }
        /// <summary>
        /// Converts a double to dB100 by adding ±0.5 and letting the cast truncate toward zero, so
        /// halves move away from zero. For example, 2.5 gives 3, -2.5 gives -3 and 2.4 gives 2.
        /// </summary>
        public static short RoundTodB100(double X)
        {
            return ((X >= 0)
                    ? (short)(X + 0.5)
                    : (short)(X - 0.5));
        }
        /// <summary>
        /// Same rounding as RoundTodB100, but it returns an int, which keeps larger magnitudes than
        /// a short can hold.
        /// </summary>
        public static int RoundTodB100_int(double X)
        {
            return ((X >= 0)
                    ? (int)(X + 0.5)
                    : (int)(X - 0.5));
        }

        /// <summary>
        /// Evaluates sound reduction index by calculating the reference curve, while applying the weighting.
        /// </summary>
        /// <param name="Res_Start_BandIndex">Band index where the sound reduction index vector starts</param>
        /// <param name="Res_Stop_BandIndex">Band index where the sound reduction index vector ends</param>
        /// <param name="pRes_Curve">Sound reduction index vector</param>
        /// <param name="pRes_Status">Bands status vector</param>
        /// <param name="Res_PosStatus">Whether prev. return data valid or not</param>
        /// <param name="Weight_Start_BandIndex">Band index where the reference curve/weighting function vector starts</param>
        /// <param name="Weight_Stop_BandIndex">Band index where the reference curve/weighting function vector ends</param>
        /// <param name="pWeightCurve">Reference curve/weighting function vector</param>
        /// <param name="DoRoundResult">Whether do reset the evaluated value to the nearest 0.1 multiple || Do single Value round</param>
        /// <param name="pRef_Curve">evaluated reference curve vector</param>
        /// <param name="pRef_Curve_Start_BandIndex">Band index where the evaluated reference curve vector starts</param>
        /// <param name="pRef_Curve_Stop_BandIndex">Band index where the evaluated reference curve vector ends</param>
        /// <param name="pSingleValue">the weighted single number value</param>
        private static void A_weighting(
            short Res_Start_BandIndex, short Res_Stop_BandIndex, ref short[] pRes_Curve, ref int[] pRes_Status, int Res_PosStatus,
            short Weight_Start_BandIndex, short Weight_Stop_BandIndex, short[] pWeightCurve, 
            short DoRoundResult, ref short[] pRef_Curve, ref short pRef_Curve_Start_BandIndex, ref short pRef_Curve_Stop_BandIndex, 
            out short pSingleValue, out double pSingleValueExact)
        {
            //local variables
            short i;
            // Res_Start_Band is the offset of the weighting range within the result vectors. For
            // example, if the results start at band 0 and the weighting runs over bands 3..17, the
            // offset is 3 and RangeWidth is 15. Weighting band k then reads result index 3+k, and
            // pRes_Status needs at least 18 entries. If the weighting starts before the results,
            // the offset goes negative and the method returns early.
            short BandIndex;

            // Evaluate RangeWidth once
            short RangeWidth = (short)(Weight_Stop_BandIndex - Weight_Start_BandIndex + 1);
            // Evaluate Res_Start_BandIndex
            short Res_Start_Band = (short)(Weight_Start_BandIndex - Res_Start_BandIndex);

            // The reference curve range is set before any check. Callers get these indices even
            // when the method returns early with no single value.
            pRef_Curve_Start_BandIndex = Weight_Start_BandIndex;
            pRef_Curve_Stop_BandIndex = Weight_Stop_BandIndex;

            // Initial State of SingleVal
            pSingleValue = short.MinValue;
            // short.MinValue in both outputs marks "not evaluated". They keep this value after a
            // range failure or when any band lacks data.
            pSingleValueExact = (double)short.MinValue;

            // Initial State of DataValidFlag ANDed with RetData DataValidFlag Status
            int DataValidFlag = CalculationSupport.Get(Res_PosStatus, CalculationSupport.DATAPRESENT);

            // Check if the vector range is in the range (and at least > 0)
            if (((RangeWidth + Res_Start_Band) > pRes_Status.Length) || (Res_Start_Band < 0))
                return;

            // Error Check for input values
            for (i = 0; i < RangeWidth; i++)
                DataValidFlag &= CalculationSupport.Get(pRes_Status[Res_Start_Band + i], CalculationSupport.DATAPRESENT);

            // action depending on Data validation
            if (DataValidFlag != 0)
            {
                // The loop fills pRef_Curve from index 0 and reads pWeightCurve from index 0, so
                // both need at least RangeWidth entries. Each difference (weight minus result) is
                // in dB100. Dividing it by 1000 gives tenths of a bel, so 10^(d/1000) is that
                // band's energy term. For example, d = 0 adds 1 and d = -1000 adds 0.1.
                double SumValuesExact = 0.0;
                // Evaluate total sum of all deficiency values
                for (BandIndex = 0; BandIndex < RangeWidth; BandIndex++)
                {
                    // Evaluate all values for constant parameters
                    // Equation:  c = curve + SingleValue = ref (0=Not evaluated | 1=Evaluated)
                    pRef_Curve[BandIndex] = (short)(pWeightCurve[BandIndex] - pRes_Curve[Res_Start_Band + BandIndex]);
                    // Evaluate the rest sum
                    SumValuesExact += System.Math.Pow(10.0, ((double)(pRef_Curve[BandIndex]) / 1000.0));
                }

                // The scaled Log10 brings the energy sum back into dB100, and negating it gives
                // the single value. For example, two bands with d = 0 give a sum of 2, about
                // 301.03 from Log10, and an exact value of about -301.03.
                pSingleValueExact = (-1.0 * BACalculation.Log10(SumValuesExact));
                // The cast truncates toward zero, so -301.03 becomes -301. The exact output keeps
                // the unrounded figure.
                pSingleValue = (short)(-1 * BACalculation.Log10(SumValuesExact));

                // A nonzero flag snaps the value to a multiple of 0.1 dB. Continuing the example,
                // RoundNearest0_1dB(-301) gives -300. The exact output is not rounded.
                if (DoRoundResult != 0)
                    pSingleValue = BACalculation.RoundNearest0_1dB(pSingleValue);
            }
        }
    }
}
