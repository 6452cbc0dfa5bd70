/*
 * Works out which tone assessment setup parameters are disabled. Initialize looks up nine
 * parameters of the setup collection by name and registers them as the parameters this rule set
 * controls; these are the names that CPBTAParameterGroup gives them. Conditions then adds to
 * disableParameters every parameter that the current status, standard and license rule out.
 * Conditions reads the license from ModelOutputParameters, so that collection must be assigned
 * after construction, while Initialize touches only the setup collection.
 */
using System.Resources;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// CPB Tone Assessment & ISO 1996-2_2007 param enable disable conditions.
	/// </summary>
	public class CPBTAParamEnableDisable : ParamEnableDisable
	{
		#region Member variables
		/// <summary>
		/// Parameter collection variable dealing with Enable/Disable condition.
		/// </summary>
		private IParameter CPBToneAssessmentStatusParam;
		private IParameter CPBToneStandardParam;
		private IParameter ToneAdjustmentParam;
		private IParameter CPBToneDMStandardParam;
	
		/// <summary>
		/// The two ISO band limits and the three band criteria always change state together as a
		/// block of five, in every branch of Conditions.
		/// </summary>
		private IParameter ISOLowMidFrequencyParam;
		private IParameter ISOMidHighFrequencyParam;
		private IParameter ISOLowBandCriteriaParam;
		private IParameter ISOMidBandCriteriaParam;
		private IParameter ISOHighBandCriteriaParam;
	
		/// <summary>
		/// ModelOutputParameters must be set before Update; Conditions reads the license from it.
		/// </summary>
		protected IParameterCollection outputParameters;
		internal bool isCpbToneAssessmentAllowed=false;
		
		#endregion Member variables

		#region Initialize
		/// <summary>
		/// Initialize runs inside this base call, before ModelOutputParameters can be assigned, so
		/// Initialize must not read the output parameters.
		/// </summary>
		public CPBTAParamEnableDisable(IParameterCollection setupParameters):base(setupParameters)
		{
		}
		/// <summary>
		/// The setter accepts any value, null included; with a null collection, the license lookup
		/// in Conditions throws.
		/// </summary>
		public IParameterCollection ModelOutputParameters
		{
			get { return this.outputParameters; }
			set { this.outputParameters = value; }
		}
		protected override void Initialize()
		{
			CPBToneAssessmentStatusParam = setupParameters["CPBToneAssessmentStatus"];
			CPBToneStandardParam = setupParameters["CPBToneStandard"];
			ToneAdjustmentParam = setupParameters["ToneAdjustment"];
			CPBToneDMStandardParam = setupParameters["CPBToneDMStandard"];

			ISOLowMidFrequencyParam = setupParameters["ISOLowMidFrequency"];
			ISOMidHighFrequencyParam = setupParameters["ISOMidHighFrequency"];
			ISOLowBandCriteriaParam = setupParameters["ISOLowBandCriteria"];
			ISOMidBandCriteriaParam = setupParameters["ISOMidBandCriteria"];
			ISOHighBandCriteriaParam = setupParameters["ISOHighBandCriteria"];

			// All nine looked-up parameters are registered, the status switch included, because
			// the license check can disable it too.
			this.enableDisableParameters.Add(CPBToneAssessmentStatusParam);
			this.enableDisableParameters.Add(CPBToneStandardParam);
			this.enableDisableParameters.Add(CPBToneDMStandardParam);

			this.enableDisableParameters.Add(ISOLowMidFrequencyParam);
			this.enableDisableParameters.Add(ISOMidHighFrequencyParam);
			this.enableDisableParameters.Add(ISOLowBandCriteriaParam);
			this.enableDisableParameters.Add(ISOMidBandCriteriaParam);
			this.enableDisableParameters.Add(ISOHighBandCriteriaParam);

			this.enableDisableParameters.Add(ToneAdjustmentParam);
		}
		#endregion
		#region Conditions
		protected override void Conditions()
		{
			//CPB Tone Assessment
			if (((CPBToneAssessmentState)setupParameters["CPBToneAssessmentStatus"].Value) == CPBToneAssessmentState.Off) 
			{
				// Status Off disables eight of the nine parameters, and the status switch stays
				// enabled so the assessment can be turned back on. When the status is On but the
				// standard is still undefined, both standard branches are skipped and nothing more
				// is disabled.
				this.disableParameters.Add(this.CPBToneDMStandardParam);
				this.disableParameters.Add(this.CPBToneStandardParam);
				this.disableParameters.Add(this.ToneAdjustmentParam);

				this.disableParameters.Add(this.ISOLowMidFrequencyParam);
				this.disableParameters.Add(this.ISOMidHighFrequencyParam);
				this.disableParameters.Add(this.ISOLowBandCriteriaParam);
				this.disableParameters.Add(this.ISOMidBandCriteriaParam);
				this.disableParameters.Add(this.ISOHighBandCriteriaParam);

			}
			else if(!setupParameters["CPBToneStandard"].Undefined)
			{
				// DM531 uses only the DM standard, so the adjustment and ISO band settings are
				// disabled. Every other standard disables the DM standard instead.
				if( ((CPBToneStandard)setupParameters["CPBToneStandard"].Value) == CPBToneStandard.DM)
				{
					this.disableParameters.Add(this.ToneAdjustmentParam);
					this.disableParameters.Add(this.ISOLowMidFrequencyParam);
					this.disableParameters.Add(this.ISOMidHighFrequencyParam);
					this.disableParameters.Add(this.ISOLowBandCriteriaParam);
					this.disableParameters.Add(this.ISOMidBandCriteriaParam);
					this.disableParameters.Add(this.ISOHighBandCriteriaParam);
				}
				else
				{
					// Every standard value other than DM, ISO included, lands here.
					this.disableParameters.Add(this.CPBToneDMStandardParam);
				}
			}
		
			//Tone Assessment License
			if( !(bool)ModelOutputParameters["ToneAssessmentLicense"].Value)
			{
				// This check runs after the status and standard branches and does not depend on
				// them. With no license all nine parameters are disabled, the status switch
				// included, and a parameter already added above is added a second time. The
				// license value must be a bool, or the cast throws.
				this.disableParameters.Add(this.CPBToneAssessmentStatusParam);
				this.disableParameters.Add(this.CPBToneDMStandardParam);
				this.disableParameters.Add(this.CPBToneStandardParam);
				this.disableParameters.Add(this.ToneAdjustmentParam);

				this.disableParameters.Add(this.ISOLowMidFrequencyParam);
				this.disableParameters.Add(this.ISOMidHighFrequencyParam);
				this.disableParameters.Add(this.ISOLowBandCriteriaParam);
				this.disableParameters.Add(this.ISOMidBandCriteriaParam);
				this.disableParameters.Add(this.ISOHighBandCriteriaParam);
			}
	
		}
		#endregion Conditions
	}
}
