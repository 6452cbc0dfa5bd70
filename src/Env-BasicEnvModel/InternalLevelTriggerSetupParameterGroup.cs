/*
 * Creates the ten saved parameters of one internal level trigger: an on/off switch, start, stop
 * and hold-off times, the level slope, start and stop levels in dB with their durations, and a
 * string naming the broadband parameter to watch. The index chooses the group id and a name
 * suffix. The private Add helper localizes each parameter under its full, suffixed name. None of
 * these parameters gets a default here.
 */
using System;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Saved setup of one internal level trigger of the logging templates, Version 0. Trigger 0 has
    /// GroupId 16 and unsuffixed parameter names; triggers 1 to 3 have GroupIds 36 to 38 and their
    /// number appended to each name (e.g. "StartLevel2").
    /// </summary>
    public class InternalLevelTriggerSetupParameterGroup : ModelParameterGroup, IDisposable
    {
        public const string ILTriggerName = "ILTrigger";
        public const string StartTimeName = "StartTime";
        public const string StopTimeName = "StopTime";
        public const string HoldOffTimeName = "HoldOffTime";
        public const string LevelSlopeName = "LevelSlope";
        public const string StartLevelName = "StartLevel";
        public const string StartDurationName = "StartDuration";
        public const string StopLevelName = "StopLevel";
        public const string StopDurationName = "StopDuration";
        public const string BBParameterName = "BBParameter";

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public InternalLevelTriggerSetupParameterGroup(ILocalizationManager lm, int index)
            : base(lm)
        {
            // Index 0 keeps the plain names that LoggingSLMModel and its setup view use, e.g.
            // "StartLevel"; index 2 gives "StartLevel2".
            string suffix = (index == 0) ? "" : index.ToString();
            switch (index)
            {
                case 0:
                    GroupId = (int)ParameterGroupId.InternalLevelTriggerSetupParamterGroupId;
                    break;
                case 1:
                    GroupId = (int)ParameterGroupId.InternalLevelTriggerSetupParamterGroupId1;
                    break;
                case 2:
                    GroupId = (int)ParameterGroupId.InternalLevelTriggerSetupParamterGroupId2;
                    break;
                // Every index other than 0, 1 or 2 lands here. Index 5 or -1 would get this group
                // id, with names like "StartLevel5" or "StartLevel-1".
                default:
                    GroupId = (int)ParameterGroupId.InternalLevelTriggerSetupParamterGroupId3;
                    break;
            }
            Version = 0;

            Add(ParameterFactory.CreateScalarParameter(ILTriggerName + suffix, ParameterDataType.Enum, new object[] { ILTrigger.Off, ILTrigger.On }));
            Add(ParameterFactory.CreateScalarParameter(StartTimeName + suffix, ParameterDataType.TimeSpan));
            Add(ParameterFactory.CreateScalarParameter(StopTimeName + suffix, ParameterDataType.TimeSpan));
            Add(ParameterFactory.CreateScalarParameter(HoldOffTimeName + suffix, ParameterDataType.TimeSpan));
            Add(ParameterFactory.CreateScalarParameter(LevelSlopeName + suffix, ParameterDataType.Enum, new object[] { LevelSlope.Rising, LevelSlope.Falling }));
            AddLevel(StartLevelName + suffix);
            // Durations are Int32 and carry no unit, unlike the dB levels.
            Add(ParameterFactory.CreateScalarParameter(StartDurationName + suffix, ParameterDataType.Int32));
            AddLevel(StopLevelName + suffix);
            Add(ParameterFactory.CreateScalarParameter(StopDurationName + suffix, ParameterDataType.Int32));
            Add(ParameterFactory.CreateScalarParameter(BBParameterName + suffix, ParameterDataType.String));
        }

        private void AddLevel(string name)
        {
            IParameter parameter = ParameterFactory.CreateScalarParameter(name, ParameterDataType.Double);
            parameter.Unit = ModelUnits.UnitdB;
            parameter.UnitOutput = ModelUnits.UnitdB;
            Add(parameter);
        }

        /// <summary>
        /// The FFT tolerance windows localize under the name without the number; this group uses
        /// the suffixed name, so each trigger index needs its own localized texts.
        /// </summary>
        private void Add(IParameter parameter)
        {
            lm.Localize(parameter, parameter.Name);
            Parameters.Add(parameter);
        }

        protected override void SetupLoaded(int savedVersion)
        {
        }

        ~InternalLevelTriggerSetupParameterGroup()
        {
            Dispose(false);
        }
    }
}
