// [End4]
using System;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// FFT parameter group
	/// </summary>
    public class FFTYAxisParameterGroup : ModelParameterGroup, global::System.IDisposable
	{
		/// <summary>
		/// Number of times the Y axis auto zoomed in to get a 'salvomatic' on FFT graph
		/// </summary>
		public const string FFTYAxisZoomInCounterName = "FFTYAxisZoominCounter";
		/// <summary>
		/// Number of times the Y axis auto scaled 'salvomatic' on FFT graph
		/// </summary>
		public const string FFTYAxisScaleCounterName = "FFTYAxisScaleCounter";
		/// <summary>
		/// Has FFT graph been auto zoomed during this measurement
		/// </summary>
		public const string FFTYAxisAutoZoomedName = "FFTYAxisAutoZoomed";
		/// <summary>
		/// Upper limit of FFT graph before zoom
		/// </summary>
		public const string FFTYAxisMaxValName = "YAxisMaxValueOfBothGraphs";
		/// <summary>
		/// Lower limit of FFT graph before zoom
		/// </summary>
		public const string FFTYAxisMinValName = "YAxisMinValueOfBothGraphs";
		/// <summary>
		/// Flag indicating whether YAxis has been auto scaled
		/// </summary>
		public const string FFTYAxisAutoScaledName = "FFTYAxisAutoScaled";
		/// <summary>
		/// Flag indicating whether measurement was  linear  or logarithmic
		/// </summary>
		public const string FFTYAxisLinLogName = "IsFFTYAxisLinear";

        /// <summary>
        /// Flag indicating whether measurement was  linear  or logarithmic in the x-Axis.
        /// </summary>
        public const string IsFFTXAxisLogName = "IsFFTXAxisLog";

		#region IDisposable Members

		/// <summary>
		/// Release all unmanaged objects
		/// </summary>
		/// <param name="disposing">True if disposing finalizer</param>
		protected override void Dispose(bool disposing)
		{
			// There is nothing of its own to release; everything goes to the base class.
			base.Dispose(disposing);
		}

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="lm">Localization manager</param>
        public FFTYAxisParameterGroup(ILocalizationManager lm) : base(lm)
		{
			// Without a localization manager the group stays empty, with no GroupId or Version.
			if (lm!=null)
			{
				// Parameters are added in save order, and Version records the last block added.
				GroupId = (int)ParameterGroupId.FFTYAxisParameterGroupId;

				// Initial version
				// Version increases with any new parameters

				Version = 0;

				IParameter p=null;

				p=ParameterFactory.CreateScalarParameter(FFTYAxisZoomInCounterName, ParameterDataType.Int32);
				lm.Localize(p, p.Name);
				p.Enabled=false;
				// The zoom and scale counters use -1 for both default and undefined, meaning no
				// auto zoom or scale has happened yet.
				p.DefaultValue = -1;
				p.UndefinedValue = -1;
				Parameters.Add(p);

				p=ParameterFactory.CreateScalarParameter(FFTYAxisScaleCounterName, ParameterDataType.Int32);
				lm.Localize(p, p.Name);
				p.Enabled=false;
				p.DefaultValue = -1;
				p.UndefinedValue = -1;
				Parameters.Add(p);

				p=ParameterFactory.CreateScalarParameter(FFTYAxisAutoZoomedName, ParameterDataType.Boolean);
				lm.Localize(p, p.Name);
				p.Enabled=false;
				p.DefaultValue=false;
				p.UndefinedValue=false;
				// Auto-zoomed is the only parameter here that starts as undefined rather than
				// holding its default.
				p.Undefined = true;
				Parameters.Add(p);

				// Default and undefined limits of 0 both ways give an empty Y range; a 0..0 pair
				// means no limits were stored yet.
				p=ParameterFactory.CreateScalarParameter(FFTYAxisMaxValName, ParameterDataType.Double);
				lm.Localize(p, p.Name);
				p.Enabled=false;
				p.DefaultValue=0d;
				p.UndefinedValue=0d;
				Parameters.Add(p);

				p=ParameterFactory.CreateScalarParameter(FFTYAxisMinValName, ParameterDataType.Double);
				lm.Localize(p, p.Name);
				p.Enabled=false;
				p.DefaultValue=0d;
				p.UndefinedValue=0d;
				Parameters.Add(p);

				p=ParameterFactory.CreateScalarParameter(FFTYAxisAutoScaledName, ParameterDataType.Boolean);
				lm.Localize(p, p.Name);
				p.Enabled=false;
				p.DefaultValue=false;
				p.UndefinedValue=false;
				Parameters.Add(p);

				// Despite its boolean-style name, the linear/log flag is a Counter with 0 for
				// default and undefined.
				p=ParameterFactory.CreateScalarParameter(FFTYAxisLinLogName, ParameterDataType.Int32);
				lm.Localize(p, p.Name);
				p.Enabled=false;
				p.DefaultValue = 0;
				p.UndefinedValue = 0;
				Parameters.Add(p);

				// Version 1

				Version = 1;

				// The X-axis log flag was added in version 1; an older setup keeps its default
				// false, since SetupLoaded does no upgrade.
				p=ParameterFactory.CreateScalarParameter(IsFFTXAxisLogName, ParameterDataType.Boolean);
				lm.Localize(p, p.Name);
				p.Enabled=false;
				p.DefaultValue=false;
				p.UndefinedValue=false;
				Parameters.Add(p);

			}
		}

		/// <summary>
		/// Called after loading this ParameterGroup
		/// </summary>
		/// <param name="savedVersion"></param>
		protected override void SetupLoaded(int savedVersion)
		{
			// No additional upgrade functionality since this is new parameter group
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~FFTYAxisParameterGroup()
		{
			// The finalizer only runs the unmanaged half of Dispose.
			Dispose(false);
		}
	}
}
