/*
 * Adds CPB spectra (Lmax, Lmin, Leq) and the SIL, PSIL, SIL3 and TaiSIL single values to the slow
 * SLM display buffer. The static CreateMeasurementOutputs appends nine CPB outputs to the base
 * list, each tagged with a selector from the enum below. Level arrays arrive through write-only
 * properties. Compute writes the matching array into each output without any running or Save
 * check, and passes other groups to the base class. The inputs a CPB output reads must be set
 * before Compute reaches that output.
 */
using System;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public class LoggingCPBLightSlowDisplayBuffer : LoggingSLMSlowDisplayBuffer
    {
        /// <summary>
        /// Selectors 37 to 44 sit above the slow base class's groups. StatisticsCpb has no case in
        /// Compute and no output created here, so any output tagged with it goes to base.Compute.
        /// </summary>
        public enum MeasurementInputSelector
        {
            LmaxCpb = 37,
            LminCpb = 38,
            LeqCpb = 39,
            LeqSIL = 40, // 0-2
            LeqPSIL = 41, // 0-2
            LeqTaiSIL = 42, // 0-2
            StatisticsCpb = 43,
            LeqSIL3 = 44, // 0-2
            /// <summary>
            /// One above the highest selector, 44.
            /// </summary>
            noOfMeasurementInputSelectors = 45
		};


        /// <summary>
        /// Compute hands each two-dimensional array to SetDB100 together with mo.Signal and
        /// mo.Count. The properties store the caller's reference, not a copy.
        /// </summary>
        private short[,] lmaxCpbInput;
        private short[,] lminCpbInput;
        private short[,] leqCpbInput;

        /// <summary>
        /// Compute indexes these arrays by mo.Signal. A null array throws NullReferenceException,
        /// and a Signal outside the length throws IndexOutOfRangeException.
        /// </summary>
        private short[] leqSILInput; // SIL (3 channels)
        private short[] leqPSILInput; // PSIL (3 channels)
        private short[] leqSIL3Input; // SIL3 (3 channels)
        private short[] leqTaiSILInput; // TaiSIL (3 channels)

        public short[,] LmaxCpbInput { set { this.lmaxCpbInput = value; } }
        public short[,] LminCpbInput { set { this.lminCpbInput = value; } }
        public short[,] LeqCpbInput { set { this.leqCpbInput = value; } }

        public short[] LeqSILInput { set { this.leqSILInput = value; } }
        public short[] LeqPSILInput { set { this.leqPSILInput = value; } }
        public short[] LeqSIL3Input { set { this.leqSIL3Input = value; } }
        public short[] LeqTaiSILInput { set { this.leqTaiSILInput = value; } }

        public static System.Collections.ArrayList CreateMeasurementOutputs(IParameterCollection outputParameters, bool measurementsSupported)
        {
            // The base outputs come first, with false as the base method's third argument. The CPB
            // outputs are then appended in the order below.
            System.Collections.ArrayList aList = LoggingSLMSlowDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported, false);

            // These entries pass null for the result name and 0 where the logging buffer passes
            // OutputParameterGroupIndex.Logged. They also add a 1 before measurementsSupported.
            aList.Add(new MeasurementOutput( // slowCpbLACZFmax	
                outputParameters,
                "CPBLACZFmax-Group",
                (string)null, // only one signal
                0,
                (int) MeasurementInputSelector.LmaxCpb,
                0,
                36,
                AnalysisType.CPB,
                DetectorType.Fast,
                EParameterType.maxmax,
                EParameterGroup.CpbLmax,
                EDisplayType.CPBSlow,
                "CPBLACZFmax",
                "LACFmax",
                "LCZFmax",
                1,
                measurementsSupported,
                TChannels.Ch1));

            // The Slow maximum shares the LmaxCpb group with the Fast one and passes 1 instead of
            // 0 after the selector.
            aList.Add(new MeasurementOutput( // slowCpbLACZSmax	
                outputParameters,
                "CPBLACZSmax-Group",
                (string) null, // only one signal
                0,
                (int)MeasurementInputSelector.LmaxCpb,
                1,
                36,
                AnalysisType.CPB,
                DetectorType.Slow,
                EParameterType.maxmax,
                EParameterGroup.CpbLmax,
                EDisplayType.CPBSlow,
                "CPBLACZSmax",
                "LACSmax",
                "LCZSmax",
                1,
                measurementsSupported,
                TChannels.Ch1));

            // The Fast and Slow minima use the LminCpb group and minmin, with 0 and 1 after the
            // selector.
            aList.Add(new MeasurementOutput( // cpbLCZFmin
                outputParameters,
                "CPBLACZFmin-Group",
                (string)null, // only one signal
                0,
                (int)MeasurementInputSelector.LminCpb,
                0,
                36,
                AnalysisType.CPB,
                DetectorType.Fast,
                EParameterType.minmin,
                EParameterGroup.CpbLmin,
                EDisplayType.CPBSlow,
                "CPBLACZFmin",
                "LACFmin",
                "LCZFmin",
                1,
                measurementsSupported,
                TChannels.Ch1));

            aList.Add(new MeasurementOutput( // cpbLCZSmin
                outputParameters,
                "CPBLACZSmin-Group",
                (string)null, // only one signal
                0,
                (int)MeasurementInputSelector.LminCpb,
                1,
                36,
                AnalysisType.CPB,
                DetectorType.Slow,
                EParameterType.minmin,
                EParameterGroup.CpbLmin,
                EDisplayType.CPBSlow,
                "CPBLACZSmin",
                "LACSmin", 
                "LCZSmin",
                1,
                measurementsSupported,
                TChannels.Ch1));

            // Leq has a single output with 0 after the selector.
            aList.Add(new MeasurementOutput( // CPB slow large-display Leq		
                outputParameters,
                "CPBLACZeq-Group",
                (string)null, // only one signal
                0,
                (int) MeasurementInputSelector.LeqCpb,
                0,
                36,
                AnalysisType.CPB,
                DetectorType.Leq,
                EParameterType.eq,
                EParameterGroup.CpbLeq,
                EDisplayType.CPBSlow,
                "CPBLACZeq",
                "LACeq",
                "LCZeq",
                1,
                measurementsSupported,
                TChannels.Ch1));


            // The four single-value outputs pass 0 where the spectra pass 36. They pass null for
            // the second and third name strings and keep the trailing 1.
            aList.Add(new MeasurementOutput( // SIL
                outputParameters,
                "CPBSIL-Group",
                (string)null,
                0,
                (int)MeasurementInputSelector.LeqSIL, // Start SIL/TaiSIL
                0,
                0,
                AnalysisType.CPB,
                DetectorType.Leq,
                EParameterType.eq,
                EParameterGroup.Special,
                EDisplayType.CPBSlow,
                "CPBSIL",
                (string)null,
                (string)null,
                1,
                measurementsSupported,
                TChannels.Ch1));

            aList.Add(new MeasurementOutput( // PSIL
                outputParameters,
                "CPBPSIL-Group",
                (string)null,
                0,
                (int)MeasurementInputSelector.LeqPSIL,
                0,
                0,
                AnalysisType.CPB,
                DetectorType.Leq,
                EParameterType.eq,
                EParameterGroup.Special,
                EDisplayType.CPBSlow,
                "CPBPSIL",
                (string)null,
                (string)null,
                1,
                measurementsSupported,
                TChannels.Ch1));

            aList.Add(new MeasurementOutput( //SIL3
                outputParameters,
                "CPBSIL3-Group",
                (string)null, 
                0,
                (int)MeasurementInputSelector.LeqSIL3,
                0,
                0,
                AnalysisType.CPB,
                DetectorType.Leq,
                EParameterType.eq,
                EParameterGroup.Special,
                EDisplayType.CPBSlow,
                "CPBSIL3",
                (string)null,
                (string)null,
                1,
                measurementsSupported,
                TChannels.Ch1));
	
            aList.Add(new MeasurementOutput( // TaiSIL
                outputParameters,
                "CPBTaiSIL-Group",
                (string)null, 
                0,
                (int)MeasurementInputSelector.LeqTaiSIL, 
                0,
                0,
                AnalysisType.CPB,
                DetectorType.Leq,
                EParameterType.eq,
                EParameterGroup.Special,
                EDisplayType.CPBSlow,
                "CPBTaiSIL",
                (string)null,
                (string)null,
                1,
                measurementsSupported,
                TChannels.Ch1));

            return aList;
        }

        /// <summary>
        /// The constructor forwards templateModel to the base along with the other four arguments,
        /// and adds nothing itself.
        /// </summary>
        public LoggingCPBLightSlowDisplayBuffer(
                IMeasurementMachine measurementMachine,
				ITemplateModelSupport model,
				FrontendBase frontend,
				IParameterCollection outputParameters,
                IBasicEnvTemplateModel templateModel)
            : base(measurementMachine, model, frontend, outputParameters, templateModel)
		{
		}

        protected override void
			Compute(MeasurementOutput mo)
		{
            // Every call writes the output, with no running or Save check. No start time is passed
            // to SetDB100, unlike the logging buffer.
            switch ((MeasurementInputSelector)mo.SignalGroup)
            {
                case MeasurementInputSelector.LmaxCpb:
                    // The Fast and Slow maximum outputs both land here and differ only in
                    // mo.Signal.
                    mo.SetDB100(this.lmaxCpbInput, mo.Signal, mo.Count);
                    break;

                case MeasurementInputSelector.LminCpb:
                    mo.SetDB100(this.lminCpbInput, mo.Signal, mo.Count);
                    break;
                case MeasurementInputSelector.LeqCpb:
                    mo.SetDB100(this.leqCpbInput, mo.Signal, mo.Count);
                    break;
                    
                case MeasurementInputSelector.LeqSIL:
                    // This takes one short from the per-signal array, so mo.Signal must be within
                    // its length.
                    mo.SetDB100(this.leqSILInput[mo.Signal]);
                    break;
                case MeasurementInputSelector.LeqPSIL:
                    mo.SetDB100(this.leqPSILInput[mo.Signal]);
                    break;
                case MeasurementInputSelector.LeqSIL3:
                    mo.SetDB100(this.leqSIL3Input[mo.Signal]);
                    break;
                case MeasurementInputSelector.LeqTaiSIL:
                    mo.SetDB100(this.leqTaiSILInput[mo.Signal]);
                    break;
                default:
                    // The base groups, StatisticsCpb and any unmatched value go to the base class.
                    base.Compute(mo);
                    break;
            }
		}
	}
}
