/*
 * Looks up, per acoustic standard and measurement task, the frequency band range a result must
 * cover and the list of reduction formulas a user can pick from. GetMinimumFrequencyRange turns a
 * standard, a task and a band width into a pair of band indices. Some standards override the
 * caller's band width, and the method reports that override back through the ref parameter. It
 * then formats both indices as display strings. GetReductionFormulars returns the formula list and
 * the default choice for a standard and task, or null and 0 when nothing matches.
 */
using System;

namespace PRIROLOR.BasicEnv.Calculations
{
    public partial class BACalculation
    {
        /// <summary>
        /// Writes through ref parameters so the caller's band width, indices and labels are all
        /// updated together. When the standard, or the CTE or ASTM task, is not listed, the indices
        /// keep their incoming values and only the labels are rebuilt from them. Band indices for
        /// octaves and third octaves are different numbers. ISO with Octaves gives 7 and 11, while
        /// ISO with ThirdOctaves gives 20 and 35.
        /// </summary>
        public void GetMinimumFrequencyRange(SuppStd standard, SuppTask task, ref BandwidthCpb bw, ref short lowerFrequency, ref short higherFrequency,
            ref String lowerFrequencyStr, ref String higherFrequencyStr)
        {
            switch (standard)
            {
                case SuppStd.ISO:
                case SuppStd.SS:
                    lowerFrequency = (short)(bw == BandwidthCpb.Octaves ? 7 : 20);
                    higherFrequency = (short)(bw == BandwidthCpb.Octaves ? 11 : 35);
                    break;
                case SuppStd.DIN:
                case SuppStd.OeNORM:
                case SuppStd.BS:
                case SuppStd.Sia:
                case SuppStd.BREW:
                    // These standards force third octaves before the indices are computed. The
                    // ternaries below therefore always take the third-octave branch and yield 20
                    // to 35, whatever band width the caller passed.
                    bw = BandwidthCpb.ThirdOctaves;
                    lowerFrequency = (short)(bw == BandwidthCpb.Octaves ? 7 : 20);
                    higherFrequency = (short)(bw == BandwidthCpb.Octaves ? 11 : 35);
                    break;
                case SuppStd.UNI:
                    lowerFrequency = (short)(bw == BandwidthCpb.Octaves ? 7 : 20);
                    // UNI matches ISO except for the upper octave limit, which is 12 rather than
                    // 11. Its third-octave range stays 20 to 35.
                    higherFrequency = (short)(bw == BandwidthCpb.Octaves ? 12 : 35);
                    break;
                case SuppStd.NEN:
                case SuppStd.NEN2006:
                    // NEN forces octaves, so the result is always 7 to 11, and the caller's bw
                    // comes back as Octaves.
                    bw = BandwidthCpb.Octaves;
                    lowerFrequency = (short)(bw == BandwidthCpb.Octaves ? 7 : 20);
                    higherFrequency = (short)(bw == BandwidthCpb.Octaves ? 11 : 35);
                    break;
                case SuppStd.NF:
                case SuppStd.NBE:
                    lowerFrequency = (short)(bw == BandwidthCpb.Octaves ? 7 : 20);
                    // NF and NBE extend the upper limit to 12 in octaves or 37 in third octaves.
                    // For example, NF with ThirdOctaves gives 20 to 37.
                    higherFrequency = (short)(bw == BandwidthCpb.Octaves ? 12 : 37);
                    break;
                case SuppStd.CTE:
                    // CTE varies by task. Airborne and facade force third octaves with an upper
                    // limit of 37. Impact keeps the caller's band width with the ISO limits.
                    switch (task)
                    {
                        case SuppTask.Airborne:
                        case SuppTask.Facade:
                            bw = BandwidthCpb.ThirdOctaves;
                            lowerFrequency = (short)(bw == BandwidthCpb.Octaves ? 7 : 20);
                            higherFrequency = (short)(bw == BandwidthCpb.Octaves ? 12 : 37);
                            break;
                        case SuppTask.Impact:
                            lowerFrequency = (short)(bw == BandwidthCpb.Octaves ? 7 : 20);
                            higherFrequency = (short)(bw == BandwidthCpb.Octaves ? 11 : 35);
                            break;
                    }
                    break;
                case SuppStd.ASTM:
                    // ASTM always switches to third octaves and uses fixed indices that ignore the
                    // incoming band width. Airborne and facade start one band higher than impact:
                    // 21 to 36 against 20 to 35.
                    bw = BandwidthCpb.ThirdOctaves;
                    switch (task)
                    {
                        case SuppTask.Airborne:
                        case SuppTask.Facade:
                            lowerFrequency = 21;
                            higherFrequency = 36;
                            break;
                        case SuppTask.Impact:
                            lowerFrequency = 20;
                            higherFrequency = 35;
                            break;
                    }
                    break;
            }
            // The labels are built after the switch, so they use the final band width. Any band
            // width override set above is reflected in both strings.
            var fromat = new FrequencyFromIndex(" Hz", " kHz", ".");
            lowerFrequencyStr = fromat.Get(bw, lowerFrequency);
            higherFrequencyStr = fromat.Get(bw, higherFrequency);
        }

        /// <summary>
        /// formulars receives the formula list offered for the standard and task, and
        /// defaultFormular receives the preselected entry. Read as a position in the list, the
        /// default stays inside the explicitly built arrays: ASTM airborne uses 2 of 3, and NBE
        /// impact uses 3 of 4.
        /// </summary>
        public void GetReductionFormulars(SuppStd standard, SuppTask task, out Object[] formulars, out short defaultFormular)
        {            
            // Both out values need these starting values because a standard outside the switch, or
            // a task matching none of the if blocks, leaves them unchanged. The caller then
            // receives null and 0.
            defaultFormular = 0;
            formulars = null;

            // Within each case the three if blocks are independent rather than chained. Since task
            // holds a single value, at most one of them assigns.
            switch (standard)
            {
                case SuppStd.ISO:
                case SuppStd.SS:
                    if (task == SuppTask.Airborne)
                    {
                        // The shared common arrays are handed out by reference. A caller that
                        // changes the returned array changes what every later call returns.
                        formulars = airFormularsCommon;
                        defaultFormular = 3;
                    }
                    
                    if (task == SuppTask.Facade)
                    {
                        formulars = facadeFormularsCommon;
                        defaultFormular = 0;
                    }

                    if (task == SuppTask.Impact)
                    {
                        formulars = impactFormularsCommon;
                        defaultFormular = 0;
                    }
                    break;

                // DIN matches ISO except for the airborne default, which is 4 instead of 3.
                case SuppStd.DIN:
                    if (task == SuppTask.Airborne)
                    {
                        formulars = airFormularsCommon;
                        defaultFormular = 4;
                    }

                    if (task == SuppTask.Facade)
                    {
                        formulars = facadeFormularsCommon;
                        defaultFormular = 0;
                    }

                    if (task == SuppTask.Impact)
                    {
                        formulars = impactFormularsCommon;
                        defaultFormular = 0;
                    }
                    break;

                case SuppStd.OeNORM:
                case SuppStd.BS:
                    if (task == SuppTask.Airborne)
                    {
                        formulars = airFormularsCommon;
                        defaultFormular = 2;
                    }

                    if (task == SuppTask.Facade)
                    {
                        formulars = facadeFormularsCommon;
                        defaultFormular = 0;
                    }

                    if (task == SuppTask.Impact)
                    {
                        formulars = impactFormularsCommon;
                        defaultFormular = 2;
                    }
                    break;

                case SuppStd.UNI:
                    if (task == SuppTask.Airborne)
                    {
                        formulars = airFormularsCommon;
                        defaultFormular = 1;
                    }

                    if (task == SuppTask.Facade)
                    {
                        formulars = facadeFormularsCommon;
                        defaultFormular = 0;
                    }

                    if (task == SuppTask.Impact)
                    {
                        formulars = impactFormularsCommon;
                        defaultFormular = 1;
                    }
                    break;

                case SuppStd.BREW:
                case SuppStd.CTE:
                    if (task == SuppTask.Airborne)
                    {
                        formulars = airFormularsCommon;
                        defaultFormular = 2;
                    }

                    if (task == SuppTask.Facade)
                    {
                        formulars = facadeFormularsCommon;
                        defaultFormular = 0;
                    }

                    if (task == SuppTask.Impact)
                    {
                        formulars = impactFormularsCommon;
                        defaultFormular = 2;
                    }
                    break;
                case SuppStd.Sia:
                    if (task == SuppTask.Airborne)
                    {
                        formulars = airFormularsCommon;
                        defaultFormular = 2;
                    }

                    if (task == SuppTask.Facade)
                    {
                        // Sia is the only standard among these that builds its own facade list
                        // instead of using the shared facade array. It defaults to the first
                        // entry.
                        formulars = new Object[9] { Facade_Formula.R_45, Facade_Formula.R_trs, Facade_Formula.Dls2mnT, 
                            Facade_Formula.Dls2mn, Facade_Formula.Dls2m, Facade_Formula.Dtr2mnT, 
                            Facade_Formula.Dtr2mn, Facade_Formula.Dtr2m, Facade_Formula.D45nT };

                        defaultFormular = 0;
                    }

                    if (task == SuppTask.Impact)
                    {
                        formulars = impactFormularsCommon;
                        defaultFormular = 2;
                    }
                    break;

                case SuppStd.NEN:
                case SuppStd.NEN2006:
                    if (task == SuppTask.Airborne)
                    {
                        // NEN offers a single formula per task, so the default is left at 0, the
                        // only entry.
                        formulars = new Object[1] { Airb_Formula.DnT };
                    }

                    if (task == SuppTask.Facade)
                    {
                        formulars = new Object[1] { Facade_Formula.Gi };
                    }

                    if (task == SuppTask.Impact)
                    {
                        formulars = new Object[1] { Impact_Formula.LnT };
                    }
                    break;

                case SuppStd.NF:
                    if (task == SuppTask.Airborne)
                    {
                        // NF never sets a default, so the first formula listed for each task is
                        // preselected.
                        formulars = new Object[3] { Airb_Formula.DnT, Airb_Formula.D, Airb_Formula.R };
                    }

                    if (task == SuppTask.Facade)
                    {
                        formulars = new Object[2] { Facade_Formula.DnT45, Facade_Formula.DnTtr };
                    }

                    if (task == SuppTask.Impact)
                    {
                        formulars = new Object[2] { Impact_Formula.LnT, Impact_Formula.Ln };
                    }
                    break;
                case SuppStd.ASTM:
                    if (task == SuppTask.Airborne)
                    {
                        // Only ASTM airborne sets a default here. Its facade and impact lists fall
                        // back to 0.
                        formulars = new Object[3] { Airb_Formula.NR, Airb_Formula.NNR, Airb_Formula.FTL };
                        defaultFormular = 2;
                    }

                    if (task == SuppTask.Facade)
                    {
                        formulars = new Object[2] { Facade_Formula.OITL, Facade_Formula.OILR };
                    }

                    if (task == SuppTask.Impact)
                    {
                        formulars = new Object[3] { Impact_Formula.Ln, Impact_Formula.LnT, Impact_Formula.L };
                    }
                    break;
                case SuppStd.NBE:
                    if (task == SuppTask.Airborne)
                    {
                        formulars = airFormularsCommon;
                        defaultFormular = 2;
                    }

                    if (task == SuppTask.Facade)
                    {
                        // NBE facade reuses the common facade list with the initial default of 0.
                        // Its impact list is built locally with four entries, and its default is
                        // the last one.
                        formulars = facadeFormularsCommon;
                    }

                    if (task == SuppTask.Impact)
                    {
                        formulars = new Object[4] { Impact_Formula.L_n, Impact_Formula.Ln, Impact_Formula.L_nT, Impact_Formula.LnT };
                        defaultFormular = 3;
                    }
                    break;
            }
        }

        /// <summary>
        /// Being a const, this value is compiled into any code that reads it rather than read from
        /// the class at run time.
        /// </summary>
        private const uint AUTOMIXED = 4;
    }
}
