#region Using Directives

using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Xml.Serialization;

#endregion

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Validate object for a parameter
	/// </summary>
	[ClassInterface( ClassInterfaceType.None )]
	[Guid( "498881B4-A522-4266-AA55-54A473908AA6" )]
	internal class ParameterValidate :
		IParameterValidate, ICloneable
	{
		#region Protected Members

		/// <summary>
		/// The validate context to which this object belongs
		/// </summary>
		protected	IValidateContext			context = null;
		/// <summary>
		/// The parameter used for validation against
		/// </summary>
		protected	IParameter					actualParameter = null;
		/// <summary>
		/// The resulting validate parameter
		/// </summary>
		protected	IParameter					validateParameter = null;
		/// <summary>
		/// Indicates if the context has been changed since last validation
		/// </summary>
		protected	bool						changed = false;
		/// <summary>
		/// Mode of parameter.
		/// </summary>
		protected	ParameterContextMode		mode;
		/// <summary>
		/// Indicates what part of the validate parameter the actual parameter should be kept in sych with
		/// </summary>
		protected	ParameterChange				partsChanged;
		/// <summary>
		/// Indicates we are in internal handling mode - no events are to be generated
		/// </summary>
		private		bool						internalChange = false;

		#endregion
		#region Public Members

		#region IParameterValidate Members

		/// <summary>
		/// Clone
		/// </summary>
		public virtual object Clone()
		{
			// The copy keeps the same context and parameters and registers its own event handlers
			// through Initialize.
			return new ParameterValidate(this);
		}

		/// <summary>
		/// Validate Context
		/// </summary>
		public virtual IValidateContext Context
		{
			get { return context; }
		}

		/// <summary>
		/// Determines if the parameter has changed since the last time it was validated
		/// </summary>
		public virtual bool Changed
		{
			get { return changed; }
		}

		/// <summary>
		/// The actual parameter this parameter is a validate of
		/// </summary>
		public virtual IParameter ActualParameter
		{
			get { return actualParameter; }
		}

		/// <summary>
		/// Mode of parameter.
		/// </summary>
		public virtual ParameterContextMode Mode
		{
			get { return this.mode; }
			set { this.mode = value; }
		}

		/// <summary>
		/// Resets the change marker - potentially transfering the changes to the actual parameter
		/// </summary>
		public virtual void ClearChanges()
		{
			// An unchanged validate parameter is left alone, so clearing costs nothing when
			// nothing was edited.
			if (!changed && partsChanged == 0)
			{
				// Nothing to do
				return;
			}

			// Reset to actual parameter copy
			this.ResetChanges();
		}

		/// <summary>
		/// Resets all fields to the state they were in when the validate object was created.
		/// </summary>
		public virtual void ResetChanges()
		{
			// Determine access of validate parameter
			ParameterAccess validateAccess = validateParameter.Access;

			// Is validate parameter write protected?
			if ((validateAccess & ParameterAccess.Write) == 0)
			{
				// Temporarily change access to allow read write access
				validateParameter.Access = ParameterAccess.ReadWrite;
			}

			// Reset all values to corresponding values from actual parameter
			validateParameter.Id = actualParameter.Id;
			// Every property is copied while access is forced to read-write, so write-protected
			// parts can also be restored.
			validateParameter.Description = actualParameter.Description;
			validateParameter.Owner = actualParameter.Owner;
			validateParameter.Adjust = actualParameter.Adjust;
			validateParameter.Validating = actualParameter.Validating;
			validateParameter.Active = actualParameter.Active;
			validateParameter.Enabled = actualParameter.Enabled;
			// Note: always reset undefined before value - in case we determine, that value should be reset from undefined
			validateParameter.Undefined = actualParameter.Undefined;
			validateParameter.ValueDomain = actualParameter.ValueDomain;
			// Unit is restored after ValueDomain, so the unit assigned last is the one that
			// remains.
			validateParameter.Unit = actualParameter.Unit;
			validateParameter.FormatOutput = actualParameter.FormatOutput;
			validateParameter.FormatInput = actualParameter.FormatInput;
			validateParameter.DefaultValue = actualParameter.DefaultValue;
            // A null UndefinedValue is skipped, so the validate parameter keeps its own undefined
            // value in that case.
            if (actualParameter.UndefinedValue != null)
			{
				validateParameter.UndefinedValue = actualParameter.UndefinedValue;
			}
			validateParameter.LocalName = actualParameter.LocalName;
			validateParameter.UserObject = actualParameter.UserObject;
			validateParameter.AlwaysUpdate = actualParameter.AlwaysUpdate;
	        // Value is restored last so it is stored under the domain, unit and undefined state
	        // restored above.
	        validateParameter.Value = actualParameter.Value;
			// Restore access (so that validate parameter will have the access the creator of the object wished)
			validateParameter.Access = actualParameter.Access;
			
			// Change marker is cleared
			this.changed = false;
			// The changes made during the reset raise AfterChange and mark parts changed, so the
			// markers are cleared only after all copying.
			this.partsChanged = 0;
		}

		/// <summary>
		/// Transfers changes to the actual parameter
		/// </summary>
		public virtual void TransferChanges()
		{
			// Should we copy everything after all - because of 'ParameterContextMode.Unchanged'?
			bool copyAll = (this.mode & ParameterContextMode.Unchanged) != 0;

			// Has an actual change been detected?
			if (!changed && partsChanged == 0 && !copyAll)
			{
				// No, so do nothing
				return;
			}

			// Determine access of actual parameter
			ParameterAccess actualAccess = actualParameter.Access;

			// Is actual parameter write protected?
			if ((actualAccess & ParameterAccess.Write) == 0)
			{
				// Temporarily change access to allow read write access
				actualParameter.Access = ParameterAccess.ReadWrite;
			}

			// Copy changes into the actual parameter
			// Id changed?
			if ((partsChanged & ParameterChange.Id) != 0 || copyAll)
			{
				// Each part is copied only when its flag is set or CopyAll is on, so unchanged
				// parts of the actual parameter keep their values.
				actualParameter.Id = validateParameter.Id;
			}

			// Description changed?
			if ((partsChanged & ParameterChange.Description) != 0 || copyAll)
			{
				actualParameter.Description = validateParameter.Description;
			}

			// Owner changed?
			if ((partsChanged & ParameterChange.Owner) != 0 || copyAll)
			{
				actualParameter.Owner = validateParameter.Owner;
			}

			// Adjust changed?
			if ((partsChanged & ParameterChange.Adjust) != 0 || copyAll)
			{
				actualParameter.Adjust = validateParameter.Adjust;
			}

			// Validating changed?
			if ((partsChanged & ParameterChange.Validating) != 0 || copyAll)
			{
				actualParameter.Validating = validateParameter.Validating;
			}

			// Active changed?
			if ((partsChanged & ParameterChange.Active) != 0 || copyAll)
			{
				actualParameter.Active = validateParameter.Active;
			}

			// Enabled changed?
			if ((partsChanged & ParameterChange.Enabled) != 0 || copyAll)
			{
				actualParameter.Enabled = validateParameter.Enabled;
			}

			// Undefined changed?
			if ((partsChanged & ParameterChange.Undefined) != 0 || copyAll)
			{
				actualParameter.Undefined = validateParameter.Undefined;
			}

			// ValueDomain changed?
			if ((partsChanged & ParameterChange.ValueDomain) != 0 || copyAll)
			{
				// ValueDomain is copied before Unit and Value so that later checks against the
				// domain use the new one.
				actualParameter.ValueDomain = validateParameter.ValueDomain;
			}

			// Unit changed?
			if ((partsChanged & ParameterChange.Unit) != 0 || copyAll)
			{
				// Does validate contain conversion request?
				if ((this.mode & ParameterContextMode.ConvertUnit) != 0)
				{
					// Change 'validate parameter' to have 'actual parameter' unit
					validateParameter.ConvertToUnit(actualParameter.Unit, false);
				}
				else
				{
					// Note: no conversion respectively to loss in no-change of value 
					actualParameter.Unit = validateParameter.Unit;
				}

			}

			// FormatOutput changed?
			if ((partsChanged & ParameterChange.FormatOutput) != 0 || copyAll)
			{
				actualParameter.FormatOutput = validateParameter.FormatOutput;
			}

			// FormatInput changed?
			if ((partsChanged & ParameterChange.FormatInput) != 0 || copyAll)
			{
				actualParameter.FormatInput = validateParameter.FormatInput;
			}

			// DefaultValue changed?
			if ((partsChanged & ParameterChange.DefaultValue) != 0 || copyAll)
			{
				actualParameter.DefaultValue = validateParameter.DefaultValue;
			}

			// UndefinedValue changed?
			if ((partsChanged & ParameterChange.UndefinedValue) != 0 || copyAll)
			{
				actualParameter.UndefinedValue = validateParameter.UndefinedValue;
			}

			// LocalName changed?
			if ((partsChanged & ParameterChange.LocalName) != 0 || copyAll)
			{
				actualParameter.LocalName = validateParameter.LocalName;
			}

			// UserObject changed?
			if ((partsChanged & ParameterChange.UserObject) != 0 || copyAll)
			{
				actualParameter.UserObject = validateParameter.UserObject;
			}

			// AlwaysUpdate changed?
			if ((partsChanged & ParameterChange.AlwaysUpdate) != 0 || copyAll)
			{
				actualParameter.AlwaysUpdate = validateParameter.AlwaysUpdate;
			}

			// Value changed? This must be last - to assure that other parts of parameter has the correct values already
			if ((partsChanged & ParameterChange.Value) != 0 || copyAll)
			{
				// Value is copied after all other parts so it is checked against the updated
				// domain, unit and undefined state.
				actualParameter.Value = validateParameter.Value;
			}

			// Restore access (so that actual parameter will have the access the creator of the object wished)
			// Note: it may be the case that validate parameter has changed access - meaning that the actual parameter should assume the new access
			if (validateParameter.Access != actualParameter.Access)
			{
				// Copying the validate parameter's access here also undoes the temporary
				// read-write access given above.
				actualParameter.Access = validateParameter.Access;
			}

			// Change mark and mask can now be cleared
			this.changed = false;
			// Cleared at the end, so an exception partway through leaves the markers in place for
			// another attempt.
			this.partsChanged = 0;
		}
		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="context">Validate context</param>
		/// <param name="actualParameter">The actual validate parameter</param>
		/// <param name="validateParameter">The validate parameter to use for validation</param>
		public ParameterValidate(IValidateContext context, IParameter actualParameter, IParameter validateParameter ) :
			this( context, actualParameter, validateParameter, ParameterContextMode.Copy)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="context">Validate context</param>
		/// <param name="actualParameter">The actual validate parameter</param>
		/// <param name="validateParameter">The validate parameter to use for validation</param>
		/// <param name="mode">Parameter context mode</param>
		public ParameterValidate(IValidateContext context, IParameter actualParameter, IParameter validateParameter, ParameterContextMode mode )
		{
			// Every reference is checked up front, because Initialize dereferences all three to
			// attach handlers.
			if (context == null)
			{
				throw new System.ArgumentNullException("context", "When creating an instance of 'ParameterValidate' - a validation context must be supplied");
			}

			if (actualParameter == null)
			{
				throw new System.ArgumentNullException("actualParameter", "When creating an instance of 'ParameterValidate' - an actual parameter must be supplied");
			}

			if (validateParameter == null)
			{
				throw new System.ArgumentNullException("validateParameter", "When creating an instance of 'ParameterValidate' - a validate parameter must be supplied");
			}

			// ValidateParameter_AfterChange needs the sender to be an IParameterValidate, so any
			// other type is refused here.
			if (!(validateParameter is IParameterValidate))
			{
				throw new System.ArgumentException("When creating an instance of 'ParameterValidate' - the validate parameter must implement 'IParameterValidate'");
			}

			// At least one of Copy or Follow must be set; for example, a mode of
			// ConvertUnit alone is refused.
			if ((mode & ParameterContextMode.Copy) == 0 && (mode & ParameterContextMode.Follow) == 0)
			{
				throw new ArgumentOutOfRangeException( String.Format("The 'mode' argument of the 'ParameterValidate' constructor must contain 'Copy' or 'Follow' - not: '{0}'", mode.ToString() ) );
			}


			this.context = context;
			this.actualParameter = actualParameter;
			this.validateParameter = validateParameter;
			changed = false;
			this.mode = mode;
			// Handlers are attached last, once every field they read has been assigned.
			Initialize();
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="par">Copy to use</param>
		public ParameterValidate( ParameterValidate par )
		{
			// partsChanged is not copied; Initialize sets it to zero, so the copy keeps only the
			// changed flag.
			context = par.context;
			actualParameter = par.actualParameter;
			validateParameter = par.validateParameter;
			this.mode = par.mode;
			this.changed = par.changed;
			// The copy adds a second set of handlers to the same parameters, so each change also
			// reaches the copy.
			Initialize();
		}

		/// <summary>
		/// Initializes parameter
		/// </summary>
		protected void Initialize()
		{
			// Initialize resets the per-instance flags before handlers that depend on them are
			// attached.
			internalChange = false;
			partsChanged = 0;
			// Follow actual parameter?
			if ((this.mode & ParameterContextMode.Follow) != 0)
			{
				// Register on actual parameter to be able to copy actual parameter into validate parameter
				actualParameter.AfterChange += new ParameterEventHandler(actualParameter_AfterChange);
			}
			// Add handler to detect when parameter has been changed
			validateParameter.AfterChange += new ParameterEventHandler(ValidateParameter_AfterChange);
		}

		#endregion
		#endregion

		/// <summary>
		/// Reacts on changes to actual parameter in order to force corresponding changes to validate parameter
		/// </summary>
		/// <param name="sender">Parameter that changed</param>
		/// <param name="eventArgs">Event parameters describing change</param>
		private void actualParameter_AfterChange(object sender, ParameterEventArgs eventArgs)
		{
			// Once the validate copy has been edited it stops following, so the user's edits are
			// not overwritten.
			if (changed || (this.mode & ParameterContextMode.Follow) == 0)
			{
				// Changed already - do nothing more - or actual parameter is not to be followed
				return;
			}

			// InternalChange mode
			internalChange = true;
			// internalChange stops the changes copied here from being counted as user edits in
			// ValidateParameter_AfterChange.
			try
			{
				// Determine what changed
				switch (eventArgs.Part)
				{
					case ParameterChange.Id:
					{
						validateParameter.Id = actualParameter.Id;
						break;
					}
					case ParameterChange.Description:
					{
						validateParameter.Description = actualParameter.Description;
						break;
					}
					case ParameterChange.Owner:
					{
						validateParameter.Owner = actualParameter.Owner;
						break;
					}
					case ParameterChange.Access:
					{
						validateParameter.Access = actualParameter.Access;
						break;
					}
					case ParameterChange.Adjust:
					{
						validateParameter.Adjust = actualParameter.Adjust;
						break;
					}
					case ParameterChange.Validating:
					{
						validateParameter.Validating = actualParameter.Validating;
						break;
					}
					case ParameterChange.Active:
					{
						validateParameter.Active = actualParameter.Active;
						break;
					}
					case ParameterChange.Enabled:
					{
						validateParameter.Enabled = actualParameter.Enabled;
						break;
					}
					case ParameterChange.Undefined:
					{
						validateParameter.Undefined = actualParameter.Undefined;
						break;
					}
					case ParameterChange.ValueDomain:
					{
						validateParameter.ValueDomain = actualParameter.ValueDomain;
						break;
					}
					case ParameterChange.Unit:
					{
						validateParameter.Unit = actualParameter.Unit;
						break;
					}
					case ParameterChange.FormatOutput:
					{
						validateParameter.FormatOutput = actualParameter.FormatOutput;
						break;
					}
					case ParameterChange.FormatInput:
					{
						validateParameter.FormatInput = actualParameter.FormatInput;
						break;
					}
					case ParameterChange.DefaultValue:
					{
						validateParameter.DefaultValue = actualParameter.DefaultValue;
						break;
					}
					case ParameterChange.UndefinedValue:
					{
						validateParameter.UndefinedValue = actualParameter.UndefinedValue;
						break;
					}
					case ParameterChange.Value:
					{
						validateParameter.Value = actualParameter.Value;
						break;
					}
					case ParameterChange.LocalName:
					{
						validateParameter.LocalName = actualParameter.LocalName;
						break;
					}
					case ParameterChange.UserObject:
					{
						validateParameter.UserObject = actualParameter.UserObject;
						break;
					}
					case ParameterChange.AlwaysUpdate:
					{
						validateParameter.AlwaysUpdate = actualParameter.AlwaysUpdate;
						break;
					}
					// These parts have no counterpart to copy into the validate parameter.
					case ParameterChange.Name:
					case ParameterChange.Synchronized:
					case ParameterChange.Text:
					{
						// Nothing to copy
						break;
					}
					// Any other ParameterChange value throws, so an unhandled part is noticed here
					// instead of being skipped.
					default:
					{
						throw new System.InvalidOperationException(String.Format("ParameterValidate.actualParameter_AfterChange does not recognize enum value from 'ParameterChange': '{0}'", eventArgs.Part.ToString() ));
					}
				}
			}
			finally
			{
				// End of internal change
				internalChange = false;
			}
		}

		/// <summary>
		/// Reacts on changes to validate parameter in order to mark that it has been changed
		/// </summary>
		/// <param name="sender">Parameter that changed</param>
		/// <param name="eventArgs">Event parameters describing change</param>
		private void ValidateParameter_AfterChange(object sender, ParameterEventArgs eventArgs)
		{
			// The local variable shadows the field; it holds the sender, which the context then
			// records.
			IParameterValidate validateParameter = sender as IParameterValidate;

			if (validateParameter == null)
			{
				throw new System.InvalidOperationException("ParameterValidate.ValidateParameter_AfterChange - the parameter being changed is not a validate parameter" );
			}

			// Copies made while following the actual parameter are not counted as edits.
			if (internalChange)
			{
				// Generate no events from internal change
				return;
			}

			// Was this a 'keep in sync'-change?
			if (eventArgs.Part == ParameterChange.Synchronized)
			{
				// Yes - don't consider this a real change
				return;
			}

			// Mark the change
			changed = true;
			// Flags accumulate, so a later TransferChanges copies the union of every part edited.
			partsChanged |= eventArgs.Part;

			// Add this validate parameter to the changed list of the context
			context.AddChanged(validateParameter);
		}
	}
}
