/*
 * Adds band-level and single-value outputs to the slow display buffer and fills them from arrays
 * that callers supply. The static CreateMeasurementOutputs takes the base output list and appends
 * outputs, each tagged with a MeasurementInputSelector value as its signal group. Callers then
 * assign the input arrays through write-only properties, and Compute copies the matching array
 * into each output. Any group not handled here goes to the base class. The arrays start out null,
 * so each must be assigned before Compute reaches an output of its group.
 */
using System;
using System.Collections;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public class CPBLightSlowDisplayBuffer : SLMSlowDisplayBuffer
    {
        #region MeasurementInputSelector
        /// <summary>
        /// LmaxCpb is set to 35, and the members after LeqCpb count on from 37: LeqSIL is 38,
        /// LeqPSIL 39, LeqTaiSIL 40, LeqSIL3 41 and noOfMeasurementInputSelectors 42. Compute casts
        /// every signal group to this enum, so these numbers must match the values passed in
        /// CreateMeasurementOutputs.
        /// </summary>
        public enum MeasurementInputSelector
        {
            LmaxCpb = 35,
            LminCpb = 36,
            LeqCpb = 37,
            LeqSIL,
            LeqPSIL,
            LeqTaiSIL,
            LeqSIL3,
            noOfMeasurementInputSelectors
        };
        #endregion

        #region Input operators
        /// <summary>
        /// The two-dimensional inputs are passed whole to SetDB100, together with the output's
        /// Signal and Count. The properties have only setters, so this class reads these arrays but
        /// never hands them back.
        /// </summary>
        short[,] lmaxCpbInput;
        public short[,] LmaxCpbInput
        {
            set { lmaxCpbInput = value; }
        }
        short[,] lminCpbInput;
        public short[,] LminCpbInput
        {
            set { lminCpbInput = value; }
        }

        short[,] leqCpbInput;
        public short[,] LeqCpbInput
        {
            set { leqCpbInput = value; }
        }

        /// <summary>
        /// The one-dimensional inputs are indexed by the output's Signal. Every single-value output
        /// created below uses signal 0, so those outputs read only element 0.
        /// </summary>
        short[] leqSILInput;
        public short[] LeqSILInput
        {
            set { leqSILInput = value; }
        }

        short[] leqPSILInput;
        public short[] LeqPSILInput
        {
            set { leqPSILInput = value; }
        }

        short[] leqSIL3Input;
        public short[] LeqSIL3Input
        {
            set { leqSIL3Input = value; }
        }

        short[] leqTaiSILInput;
        public short[] LeqTaiSILInput
        {
            set { leqTaiSILInput = value; }
        }

        #endregion

        #region CreateMeasurementOutputs
        /// <summary>
        /// Appends nine outputs after the base list. Each call passes the selector as an int, which
        /// becomes the signal group, followed by a signal index and a count. Band outputs use a
        /// count of 36, and single-value outputs use a count of 0 and null alternative names.
        /// </summary>
        public static ArrayList CreateMeasurementOutputs( IParameterCollection outputParameters, bool measurementsSupported)
        {
            ArrayList ret = SLMSlowDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported);

            ret.Add(new MeasurementOutput(outputParameters,
                "CPBLACZFmax-Group", null,
                OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.LmaxCpb, 0, 36, AnalysisType.CPB, DetectorType.Fast,
                EParameterType.maxmax,
                EParameterGroup.CpbLmax,
                EDisplayType.CPBSlow,
                "CPBLACZFmax", "LACFmax", "LCZFmax",
                1, measurementsSupported, TChannels.Ch1));
            // This uses the same selector as the Fast entry above, but with signal 1 and the Slow
            // detector, so both outputs read lmaxCpbInput at different signals.
            ret.Add(new MeasurementOutput(outputParameters,
                "CPBLACZSmax-Group", null,
                OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.LmaxCpb, 1, 36, AnalysisType.CPB, DetectorType.Slow,
                EParameterType.maxmax,
                EParameterGroup.CpbLmax,
                EDisplayType.CPBSlow,
                "CPBLACZSmax", "LACSmax", "LCZSmax",
                1, measurementsSupported, TChannels.Ch1));

            // The min pair follows the max pattern: signal 0 for Fast and signal 1 for Slow.
            ret.Add(new MeasurementOutput(outputParameters,
                "CPBLACZFmin-Group", null,
                OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.LminCpb, 0, 36, AnalysisType.CPB, DetectorType.Fast,
                EParameterType.minmin,
                EParameterGroup.CpbLmin,
                EDisplayType.CPBSlow,
                "CPBLACZFmin", "LACFmin", "LCZFmin",
                1, measurementsSupported, TChannels.Ch1));
            ret.Add(new MeasurementOutput(outputParameters,
                "CPBLACZSmin-Group", null,
                OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.LminCpb, 1, 36, AnalysisType.CPB, DetectorType.Slow,
                EParameterType.minmin,
                EParameterGroup.CpbLmin,
                EDisplayType.CPBSlow,
                "CPBLACZSmin", "LACSmin", "LCZSmin",
                1, measurementsSupported, TChannels.Ch1));

            // Leq has only signal 0, so only one row of leqCpbInput is requested.
            ret.Add(new MeasurementOutput(outputParameters,
                "CPBLACZeq-Group", null,
                OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.LeqCpb, 0, 36, AnalysisType.CPB, DetectorType.Leq,
                EParameterType.eq,
                EParameterGroup.CpbLeq,
                EDisplayType.CPBSlow,
                "CPBLACZeq", "LACeq", "LCZeq",
                1, measurementsSupported, TChannels.Ch1));

            // These four outputs go to the Special parameter group, each with signal 0 and count
            // 0.
            ret.Add(new MeasurementOutput(outputParameters,
                "CPBSIL-Group", null,
                OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.LeqSIL, 0, 0, AnalysisType.CPB, DetectorType.Leq,
                EParameterType.eq,
                EParameterGroup.Special,
                EDisplayType.CPBSlow,
                "CPBSIL", null, null,
                1, measurementsSupported, TChannels.Ch1));
            ret.Add(new MeasurementOutput(outputParameters,
                "CPBPSIL-Group", null,
                OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.LeqPSIL, 0, 0, AnalysisType.CPB, DetectorType.Leq,
                EParameterType.eq,
                EParameterGroup.Special,
                EDisplayType.CPBSlow,
                "CPBPSIL", null, null,
                1, measurementsSupported, TChannels.Ch1));
            ret.Add(new MeasurementOutput(outputParameters,
                "CPBSIL3-Group", null,
                OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.LeqSIL3, 0, 0, AnalysisType.CPB, DetectorType.Leq,
                EParameterType.eq,
                EParameterGroup.Special,
                EDisplayType.CPBSlow,
                "CPBSIL3", null, null,
                1, measurementsSupported, TChannels.Ch1));

            ret.Add(new MeasurementOutput(outputParameters,
                "CPBTaiSIL-Group", null,
                OutputParameterGroupIndex.Total, (int)MeasurementInputSelector.LeqTaiSIL, 0, 0, AnalysisType.CPB, DetectorType.Leq,
                EParameterType.eq,
                EParameterGroup.Special,
                EDisplayType.CPBSlow,
                "CPBTaiSIL", null, null,
                1, measurementsSupported, TChannels.Ch1));

            return ret;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Adds no state of its own, so the input arrays stay null until their setters are called.
        /// </summary>
        public CPBLightSlowDisplayBuffer(IMeasurementMachine measurementMachine, ITemplateModelSupport model, FrontendBase frontend, IParameterCollection outputParameters, IBasicEnvTemplateModel templateModel)
            : base(measurementMachine, model, frontend, outputParameters, templateModel)
        {
        }
        #endregion

        #region Compute
        /// <summary>
        /// Dispatches on the output's signal group. For example, the CPBLACZSmax output has group
        /// 35 and signal 1, so it ends up calling SetDB100(lmaxCpbInput, 1, 36).
        /// </summary>
        protected override void Compute(MeasurementOutput mo)
        {
            switch ((MeasurementInputSelector)mo.SignalGroup)
            {
                case MeasurementInputSelector.LmaxCpb:
                    mo.SetDB100(lmaxCpbInput, mo.Signal, mo.Count);
                    break;

                case MeasurementInputSelector.LminCpb:
                    mo.SetDB100(lminCpbInput, mo.Signal, mo.Count);
                    break;

                case MeasurementInputSelector.LeqCpb:
                    mo.SetDB100(leqCpbInput, mo.Signal, mo.Count);
                    break;

                case MeasurementInputSelector.LeqSIL:
                    // leqSILInput must be set and must hold at least Signal + 1 elements, or the
                    // indexing throws. The same rule holds for the three cases below.
                    mo.SetDB100(leqSILInput[mo.Signal]);
                    break;

                case MeasurementInputSelector.LeqPSIL:
                    mo.SetDB100(leqPSILInput[mo.Signal]);
                    break;

                case MeasurementInputSelector.LeqSIL3:
                    mo.SetDB100(leqSIL3Input[mo.Signal]);
                    break;

                case MeasurementInputSelector.LeqTaiSIL:
                    mo.SetDB100(leqTaiSILInput[mo.Signal]);
                    break;

                // Any group not listed above, including the groups of the outputs the base class
                // creates, is handled by the base implementation.
                default:
                    base.Compute(mo);
                    break;
            }
        }
        #endregion
    }
}
