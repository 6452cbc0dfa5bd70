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
	/// A validate parameter for parameters of type 'Single'
	/// </summary>
	[ClassInterface( ClassInterfaceType.None )]
	[Guid( "08A232F0-65E6-4e87-9B8B-67A383269C00" )]
	[Serializable()]
	internal class ParameterSingleValidate :
		ParameterSingle, IParameterValidate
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
			// The copy constructor also clones the inner ParameterValidate, so the clone gets its
			// own change tracking.
			return new ParameterSingleValidate( this );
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
			// True after any change not marked InSync, until ClearChanges, ResetChanges or
			// TransferChanges runs.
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
			// Throws NullReferenceException after the default constructor, since
			// baseValidateParameter stays null there.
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
		public ParameterSingleValidate() : base() { }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="context">Validate context</param>
		/// <param name="actualParameter">The actual validate parameter</param>
		/// <param name="mode">Parameter context mode</param>
		public ParameterSingleValidate( IValidateContext context, ParameterSingle actualParameter, ParameterContextMode mode ) :
			base(actualParameter)
		{
			// Created after the base copy of actualParameter, so the copy's initial values raise
			// no change events.
			this.baseValidateParameter = new ParameterValidate(context, actualParameter, this, mode );
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="par">Copy to use</param>
		public ParameterSingleValidate( ParameterSingleValidate par ) :
			base(par)
		{
			// A new ParameterValidate is created for this instance, sharing the source's context,
			// actual parameter and mode.
			this.baseValidateParameter = new ParameterValidate( par.Context, (ParameterSingle)par.ActualParameter, this, par.Mode );
		}

		#endregion
		#endregion
	}
}
