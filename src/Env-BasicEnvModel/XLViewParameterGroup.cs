using System;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Saved FFT XL (overall) view setup, GroupId 58, Version 0: the X axis type of the bar graph,
    /// its zoom and scale counters, the limits of the log axis and whether they are those of a voltage axis.
    /// </summary>
    public class XLViewParameterGroup : ModelParameterGroup, IDisposable
    {
        public const string IsXLViewAxisLinearName = "IsXLViewAxisLinear";
        public const string XLViewZoomInCounterLinearName = "XLViewZoomInCounterLinear";
        public const string XLViewZoomInCounterLogName = "XLViewZoomInCounterLog";
        public const string XLViewScaleUpCounterName = "XLViewScaleUpCounter";
        public const string MaxValueLogAxisName = "MaxValueLogAxis";
        public const string MinValueLogAxisName = "MinValueLogAxis";
        public const string AxisVoltageName = "AxisVoltage";

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public XLViewParameterGroup(ILocalizationManager lm)
            : base(lm)
        {
            GroupId = (int)ParameterGroupId.XLViewParameterGroup;
            Version = 0;

            IParameter parameter = ParameterFactory.CreateScalarParameter(IsXLViewAxisLinearName, ParameterDataType.Enum, new object[] {
                XLViewAxisType.Linear, XLViewAxisType.Log });
            parameter.DefaultValue = XLViewAxisType.Linear;
            lm.Localize(parameter, parameter.Name);
            Parameters.Add(parameter);

            // The counters start at 0, as those of the bar graph do.
            foreach (string name in new string[] { XLViewZoomInCounterLinearName, XLViewZoomInCounterLogName, XLViewScaleUpCounterName })
            {
                parameter = ParameterFactory.CreateScalarParameter(name, ParameterDataType.Int32);
                parameter.DefaultValue = 0;
                parameter.UndefinedValue = 0;
                lm.Localize(parameter, parameter.Name);
                Parameters.Add(parameter);
            }

            // double.MinValue is the bar graph's mark for a log axis limit not yet set.
            foreach (string name in new string[] { MaxValueLogAxisName, MinValueLogAxisName })
            {
                parameter = ParameterFactory.CreateScalarParameter(name, ParameterDataType.Double);
                parameter.DefaultValue = double.MinValue;
                parameter.UndefinedValue = double.MinValue;
                lm.Localize(parameter, parameter.Name);
                Parameters.Add(parameter);
            }

            // Set by FFTModel as a setup is saved: the view drops log axis limits saved for the other kind of axis.
            parameter = ParameterFactory.CreateScalarParameter(AxisVoltageName, ParameterDataType.Boolean);
            parameter.DefaultValue = false;
            parameter.UndefinedValue = false;
            lm.Localize(parameter, parameter.Name);
            Parameters.Add(parameter);
        }

        protected override void SetupLoaded(int savedVersion)
        {
        }

        ~XLViewParameterGroup()
        {
            Dispose(false);
        }
    }
}
