#region Using Directives

using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Xml.Serialization;

#endregion

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// A validate parameter of type 'TimeSpan'
	/// </summary>
	[ClassInterface( ClassInterfaceType.None )]
	[Guid( "AB8124D7-E58E-4bd9-B4BF-38ACA87825EE" )]
	[Serializable()]
	internal class ParameterTimeSpanValidate :
		ParameterTimeSpan, IParameterValidate
	{
		#region Private Members

		/// <summary>
		/// Base validate parameter. Used to handle non specific ValidateParameter calls.
		/// </summary>
		private ParameterValidate		baseValidateParameter = null;

		#endregion
		#region Public Members

		/// <summary>
		/// Clone
		/// </summary>
		public override object Clone()
		{
			// The copy constructor also gives the clone a new inner ParameterValidate, so the clone
			// gets its own change tracking.
			return new ParameterTimeSpanValidate( this );
		}

		#region IParameterValidate Members

		/// <summary>
		/// Validate Context
		/// </summary>
		public virtual IValidateContext Context
		{
			// All validate behaviour is handed to the shared ParameterValidate, which this class
			// creates and owns.
			get { return this.baseValidateParameter.Context; }
		}

		/// <summary>
		/// Determines if the parameter has changed since the last time it was validated the actual parameter.
		/// </summary>
		public virtual bool Changed
		{
			get { return this.baseValidateParameter.Changed; }
		}

		/// <summary>
		/// The actual parameter this parameter is a validate of
		/// </summary>
		public virtual IParameter ActualParameter
		{
			get { return this.baseValidateParameter.ActualParameter; }
		}

		/// <summary>
		/// Mode of parameter.
		/// </summary>
		public virtual ParameterContextMode Mode
		{
			get
			{
				// Read from base validate parameter
				return this.baseValidateParameter.Mode;
			}
			set
			{
				this.baseValidateParameter.Mode = value;
			}
		}

		/// <summary>
		/// Resets the change marker - potentially transfering the changes to the actual parameter
		/// </summary>
		public virtual void ClearChanges()
		{
			this.baseValidateParameter.ClearChanges();
		}

		/// <summary>
		/// Resets all fields to the state they were in when the validate object was created.
		/// </summary>
		public virtual void ResetChanges()
		{
			this.baseValidateParameter.ResetChanges();
		}

		/// <summary>
		/// Transfers changes to the actual parameter
		/// </summary>
		public virtual void TransferChanges()
		{
			// Copies only the parts marked as changed unless the mode includes CopyAll.
			this.baseValidateParameter.TransferChanges();
		}
		#endregion

		#region Constructors

		/// <summary>
		/// Default constructor. Used for (de)serialization only.
		/// </summary>
		public ParameterTimeSpanValidate() : base() { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="context">Validate context</param>
		/// <param name="actualParameter">The actual validate parameter</param>
		/// <param name="mode">Parameter context mode</param>
		public ParameterTimeSpanValidate( IValidateContext context, ParameterTimeSpan actualParameter, ParameterContextMode mode ) :
			base(actualParameter)
		{
			// Mode cannot contain ConvertUnit
			if ((mode & ParameterContextMode.ConvertUnit) != 0)
			{
				// The unit is fixed at 100 ns, so ConvertUnit is refused before any tracking is
				// set up.
				throw new System.ArgumentException("ParameterTimeSpanValidate constructor - the 'ParameterContextMode.ConvertUnit' cannot be specified for a 'TimeSpan' parameter");
			}
			// Created after the base copy and the mode check, so a rejected mode leaves no event
			// handlers registered.
			this.baseValidateParameter = new ParameterValidate(context, actualParameter, this, mode );
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="par">Copy to use</param>
		public ParameterTimeSpanValidate( ParameterTimeSpanValidate par ) :
			base(par)
		{
			// A new ParameterValidate shares the source's context, actual parameter and mode but
			// tracks this copy.
			this.baseValidateParameter = new ParameterValidate(par.Context, (ParameterTimeSpan)par.ActualParameter, this, par.Mode );
		}

		#endregion
		#endregion
	}
}
