/*
 * Adds CPB spectra (Lmax, Lmin, Leq) and the SIL, PSIL, SIL3 and TaiSIL single values to the
 * logging SLM display buffer. The static CreateMeasurementOutputs takes the base output list and
 * appends nine CPB outputs, each tagged with a selector from the enum below. Callers push level
 * arrays through the write-only input properties. While the inherited running flag is set, Compute
 * routes each output by its signal group: it copies from the matching array when the output is
 * marked Save, and hands any other group to the base class. The arrays must be assigned before
 * Compute meets a matching saved output.
 */
using System;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// The constructor adds nothing to the base. Compute reads the inherited running flag and
    /// startDateTimeZone.
    /// </summary>
    public class LoggingCPBLightDisplayBuffer : LoggingSLMDisplayBuffer
    {
        /* enum MeasurementInputSelectors includes all inputs of LoggingSLMDisplayBuffer.
        *  Each new Selector has a correct number missing(gap) / not defined in LoggingSLMDisplayBuffer:
        */
        public enum MeasurementInputSelector
        {
            /// <summary>
            /// Selectors start above the base range so both enums share one SignalGroup number
            /// space. Compute casts SignalGroup to this enum, and any value without a case here
            /// goes to base.Compute.
            /// </summary>
            LmaxCpb = 23, //0...22 defined in LoggingSLMDisplayBuffer
            LminCpb = 24,
            LeqCpb = 25,
            LeqSIL = 26, // 3 signals
            LeqPSIL = 27, // 3 signals
            LeqTaiSIL = 28, // 3 signals
            LeqSIL3 = 30, // 3 signals
            /// <summary>
            /// One above the highest selector, 30. No member here has the value 29, so an output
            /// with group 29 also falls through to base.Compute.
            /// </summary>
            noOfMeasurementInputSelectors = 31
		};

        /// <summary>
        /// Compute passes each whole two-dimensional array to SetDB100, together with mo.Signal and
        /// mo.Count.
        /// </summary>
        private short[,] leqCpbInput; // cpb(3 signals, 85)
        private short[,] lmaxCpbInput;
        private short[,] lminCpbInput;

        /// <summary>
        /// Compute reads one element of these arrays by mo.Signal. For a saved matching output, a
        /// null array throws NullReferenceException, and a Signal past the end throws
        /// IndexOutOfRangeException.
        /// </summary>
        private short[] leqSILInput; // SIL (3 channels)
        private short[] leqPSILInput; // PSIL (3 channels)
        private short[] leqSIL3Input; // SIL3 (3 channels)
        private short[] leqTaiSILInput; // TaiSIL (3 channels)

        /// <summary>
        /// The setters keep the caller's array reference, not a copy. Later writes into that array
        /// therefore show up in the next Compute without the setter being called again.
        /// </summary>
        public short[] LeqSILInput { set { this.leqSILInput = value; } }
        public short[] LeqPSILInput { set { this.leqPSILInput = value; } }
        public short[] LeqSIL3Input { set { this.leqSIL3Input = value; } }
        public short[] LeqTaiSILInput { set { this.leqTaiSILInput = value; } }

        public short[,] LeqCpbInput { set { this.leqCpbInput = value; } }
        public short[,] LmaxCpbInput { set { this.lmaxCpbInput = value; } }
        public short[,] LminCpbInput { set { this.lminCpbInput = value; } }

        public static System.Collections.ArrayList CreateMeasurementOutputs(IParameterCollection outputParameters, bool measurementsSupported)
        {
            // The base outputs come first in the list, with false as the base method's third
            // argument. The CPB outputs below are then appended in this order.
            System.Collections.ArrayList aList = LoggingSLMDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported, false);

            // The Fast and Slow maxima share the LmaxCpb group. They differ in the 0 or 1 argument
            // after the selector, in the detector, and in their names. The Lmin pair below follows
            // the same pattern.
            aList.Add(new MeasurementOutput( // Cpb Lmax Z measurements				
				outputParameters,
				"CPBLACZFmax-Group",
				"CPBLACZFmax-Result",
				OutputParameterGroupIndex.Logged,
				(int) MeasurementInputSelector.LmaxCpb,
				0,
				36,
				AnalysisType.CPB,
				DetectorType.Fast,
				EParameterType.maxmax,
				EParameterGroup.CpbLmax,
				EDisplayType.CPBSlow, 
				"CPBLACZFmax-Result",
				"LACFmax-Result",
				"LCZFmax-Result", 
				measurementsSupported,
				TChannels.Ch1));

            // The Slow entry passes 1 where the Fast entry passes 0. Compute forwards mo.Signal
            // with the LmaxCpb array, so this entry and the Fast one read the same array.
            aList.Add(new MeasurementOutput( // Cpb Lmax Z measurements
                outputParameters,
                "CPBLACZSmax-Group",
                "CPBLACZSmax-Result",
                OutputParameterGroupIndex.Logged,
                (int) MeasurementInputSelector.LmaxCpb,
                1,
                36,
                AnalysisType.CPB,
                DetectorType.Slow,
                EParameterType.maxmax,
                EParameterGroup.CpbLmax,
                EDisplayType.CPBSlow, 
                "CPBLACZSmax-Result",
                "LACSmax-Result",
                "LCZSmax-Result",
                measurementsSupported,
                TChannels.Ch1));

            // Both minimum outputs are grouped as CpbLmin with minmin. They read lminCpbInput in
            // Compute.
            aList.Add(new MeasurementOutput( // Cpb Lmin Z measurements
                outputParameters,
                "CPBLACZFmin-Group",
                "CPBLACZFmin-Result",
                OutputParameterGroupIndex.Logged,
                (int) MeasurementInputSelector.LminCpb,
                0,
                36,
                AnalysisType.CPB,
                DetectorType.Fast,
                EParameterType.minmin,
                EParameterGroup.CpbLmin,
				EDisplayType.CPBSlow, 
                "CPBLACZFmin-Result",
                "LACFmin-Result",
                "LCZFmin-Result",
                measurementsSupported,
                TChannels.Ch1));

            aList.Add(new MeasurementOutput( // Cpb Lmin Z measurements
                outputParameters,
                "CPBLACZSmin-Group",
                "CPBLACZSmin-Result",
                OutputParameterGroupIndex.Logged,
                (int) MeasurementInputSelector.LminCpb,
                1,
                36,
                AnalysisType.CPB,
                DetectorType.Slow,
                EParameterType.minmin,
                EParameterGroup.CpbLmin,
				EDisplayType.CPBSlow, 
                "CPBLACZSmin-Result",
                "LACSmin-Result",
                "LCZSmin-Result",
                measurementsSupported,
                TChannels.Ch1));

            // Leq has one output only. Like the Fast entries it passes 0 after the selector, and
            // it reads leqCpbInput.
            aList.Add(new MeasurementOutput( // Cpb Leq Z componets
				outputParameters,
				"CPBLACZeq-Group",
				"CPBLACZeq-Result",
				OutputParameterGroupIndex.Logged,
				(int) MeasurementInputSelector.LeqCpb,
				0,
				36,
				AnalysisType.CPB,
				DetectorType.Leq,
				EParameterType.eq,
				EParameterGroup.CpbLeq,
				EDisplayType.CPBSlow, 
				"CPBLACZeq-Result",
				"LACeq-Result",
				"LCZeq-Result",
				measurementsSupported,
				TChannels.Ch1));

            // The four single-value outputs pass 0 where the spectra pass 36. They give one name
            // string instead of three, so they use the shorter MeasurementOutput overload.
            aList.Add(new MeasurementOutput( // SIL
				outputParameters,
				"CPBSIL-Group",
				"CPBSIL-Result",
				OutputParameterGroupIndex.Logged,
				(int) MeasurementInputSelector.LeqSIL,
				0,
				0,
				AnalysisType.CPB,
				DetectorType.Leq,
				EParameterType.eq,
				EParameterGroup.Special,
				EDisplayType.CPBSlow,
                "CPBSIL",
				measurementsSupported,
				TChannels.Ch1));

            aList.Add(new MeasurementOutput( // PSIL
				outputParameters,
				"CPBPSIL-Group",
				"CPBPSIL-Result",
				OutputParameterGroupIndex.Logged,
				(int) MeasurementInputSelector.LeqPSIL,
				0,
				0,
				AnalysisType.CPB,
				DetectorType.Leq,
				EParameterType.eq,
				EParameterGroup.Special,
				EDisplayType.CPBSlow,
                "CPBPSIL",
				measurementsSupported,
				TChannels.Ch1));

            aList.Add(new MeasurementOutput( //SIL3
				outputParameters,
				"CPBSIL3-Group",
				"CPBSIL3-Result",
				OutputParameterGroupIndex.Logged,
				(int) MeasurementInputSelector.LeqSIL3,
				0,
				0,
				AnalysisType.CPB,
				DetectorType.Leq,
				EParameterType.eq,
				EParameterGroup.Special,
				EDisplayType.CPBSlow,
                "CPBSIL3",
				measurementsSupported,
				TChannels.Ch1));

            aList.Add(new MeasurementOutput( // TaiSIL
				outputParameters,
				"CPBTaiSIL-Group",
				"CPBTaiSIL-Result",
				OutputParameterGroupIndex.Logged,
				(int) MeasurementInputSelector.LeqTaiSIL,
				0,
				0,
				AnalysisType.CPB,
				DetectorType.Leq,
				EParameterType.eq,
				EParameterGroup.Special,
				EDisplayType.CPBSlow,
                "CPBTaiSIL",
                measurementsSupported,
				TChannels.Ch1));

            return aList;
        }

        public LoggingCPBLightDisplayBuffer(
            IMeasurementMachine measurementMachine,
            ITemplateModelSupport model,
            FrontendBase frontend,
            IParameterCollection outputParameters)
            : base(measurementMachine, model, frontend, outputParameters)
        {
        }


        /// <summary>
        /// Outputs are written only while running. When running is false nothing happens, including
        /// the base fallback, so base groups are not computed either.
        /// </summary>
        protected override void
            Compute(MeasurementOutput mo)
        {
            if (running)
            {
                // mo.SignalGroup is compared against this class's selectors. Values from the base
                // range match no case and reach default.
                switch ((MeasurementInputSelector) mo.SignalGroup)
                {
                    case MeasurementInputSelector.LeqCpb:
                        // Only outputs marked Save are written; the others are left untouched by
                        // this call.
                        if (mo.Save)
                        {
                            // Every SetDB100 call in this Compute also passes startDateTimeZone,
                            // unlike the slow buffer's Compute.
                            mo.SetDB100(this.leqCpbInput, mo.Signal, mo.Count, startDateTimeZone);
                        }
                        break;

                    case MeasurementInputSelector.LmaxCpb:
                        if (mo.Save)
                        {
                            mo.SetDB100(this.lmaxCpbInput, mo.Signal, mo.Count, startDateTimeZone);
                        }
                        break;
                    case MeasurementInputSelector.LminCpb:
                        if (mo.Save)
                        {
                            mo.SetDB100(this.lminCpbInput, mo.Signal, mo.Count, startDateTimeZone);
                        }
                        break;
                    case MeasurementInputSelector.LeqSIL:
                        if (mo.Save)
                        {
                            // This takes a single short from the per-signal array. mo.Signal must
                            // lie within that array's length.
                            mo.SetDB100(this.leqSILInput[mo.Signal], startDateTimeZone);
                        }
                        break;
                    case MeasurementInputSelector.LeqPSIL:
                        if (mo.Save)
                        {
                            mo.SetDB100(this.leqPSILInput[mo.Signal], startDateTimeZone);
                        }
                        break;
                    case MeasurementInputSelector.LeqSIL3:
                        if (mo.Save)
                        {
                            mo.SetDB100(this.leqSIL3Input[mo.Signal], startDateTimeZone);
                        }
                        break;
                    case MeasurementInputSelector.LeqTaiSIL:
                        if (mo.Save)
                        {
                            mo.SetDB100(this.leqTaiSILInput[mo.Signal], startDateTimeZone);
                        }
                        break;
                    default:
                        // The base groups 0 to 22, and any unmatched value, are handled by the
                        // base class under the same running check.
                        base.Compute(mo);
                        break;
                }
            }
        }       
	}
}
