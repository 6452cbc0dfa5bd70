/*
 * Holds one enum parameter that chooses the role of the trigger input from five listed values. The
 * constructor sets its default to None, localizes it under its own name and adds it to Parameters.
 */
using System;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Saved trigger input setup, GroupId 14, Version 0: what the trigger input socket is used for.
    /// </summary>
    public class TriggerInputSetupParameterGroup : ModelParameterGroup, IDisposable
    {
        public const string TriggerInputTypeName = "TriggerInputType";

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public TriggerInputSetupParameterGroup(ILocalizationManager lm)
            : base(lm)
        {
            GroupId = (int)ParameterGroupId.TriggerInputSetupParamterGroupId;
            Version = 0;

            // None and NoneForFFT are separate entries, so a test for None alone does not match
            // NoneForFFT.
            IParameter parameter = ParameterFactory.CreateScalarParameter(TriggerInputTypeName, ParameterDataType.Enum, new object[] {
                TriggerInputType.None, TriggerInputType.ZH0666, TriggerInputType.VoltageLevel, TriggerInputType.VoltageAt,
                TriggerInputType.NoneForFFT });
            parameter.DefaultValue = TriggerInputType.None;
            lm.Localize(parameter, parameter.Name);
            Parameters.Add(parameter);
        }

        protected override void SetupLoaded(int savedVersion)
        {
        }

        ~TriggerInputSetupParameterGroup()
        {
            Dispose(false);
        }
    }
}
