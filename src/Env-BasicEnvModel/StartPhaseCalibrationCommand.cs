/*
 * Command "StartPhaseCalibration" whose two-integer Execute passes phaseCalib to the SI
 * measurement machine's StartPhaseCalibration. It is always enabled, and Dispose frees nothing.
 */
using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    class StartPhaseCalibrationCommand : BasicEnvModelCommand
    {
        public StartPhaseCalibrationCommand(PRIROLOR.BasicEnv.Application.ITemplateModelSupport model,
            IMeasurementMachine measMachine)
            : base("StartPhaseCalibration", model, measMachine)
        {
        }

        public override void Execute(int phaseCalib, int dummy)
        {
            // Only phaseCalib is forwarded, and only when the machine is a MeasurementMachineSI.
            // Otherwise Execute does nothing.
            if (measMachine is MeasurementMachineSI)
            {
                ((MeasurementMachineSI)measMachine).StartPhaseCalibration(phaseCalib);
            }
        }


        #region IDisposable Members

        public override void Dispose() { }

        #endregion

        public override bool Enabled
        {
            get
            {
                return true;
            }
        }
    }
}
