using PRIROLOR.Platform;
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Supports validating a Parameter is less than or equal to another Parameter.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None),ProgId("BKPlatform.LessEqualParameterConstraint"),Guid("05EC5950-9C61-477a-9E7F-DE9D39C0C910")]
	public class LessEqualParameterConstraint : ValidateConstraint, System.ICloneable, ISerializable, IBKXmlSerializable, ILocalizable
	{
        /// <summary>
        /// Both parameters are registered in base.Parameters and in each parameter's Constraints
        /// list through their setters. A change to either one therefore re-runs this constraint.
        /// </summary>
        [CLSCompliant(false)]
        protected IParameter lowerParameter;
		[CLSCompliant(false)]
		protected IParameter upperParameter = null;

		#region ICloneable implementation
		/// <summary>
		/// Implements ICloneable interface - deep copies the constraint's internal representation.
		/// </summary>
		public override Object Clone()
		{
			// The clone links to the same two parameter instances and registers itself with both.
			return new LessEqualParameterConstraint(this);
		}
		#endregion

		#region ISerializable implementation
		/// <summary>
		/// Implements ISerializable interface - serializes the constraint's internal representation.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		/// <returns></returns>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Neither parameter link is written. Deserialized instances start unlinked and need
			// LowerParameter and UpperParameter set before use.
			base.GetObjectData(info, context);
		}
		#endregion
	
		#region IBKSerializable implementation
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			base.BKXmlSerialize(xmlTextWriter);
        }
        #endregion

        #region ILoclizable Implementation
        public override bool Localize(ILocalizationManager lm, System.Reflection.Assembly assembly, string contextName, string componentName)
        {
            return base.Localize(lm, assembly, contextName, componentName);
        }
        #endregion

        #region Equals/GetHashCode Override
		public override bool Equals(object obj)
		{
			if(! base.Equals(obj))
			{
				return false;
			}
    
			LessEqualParameterConstraint lepConstraint = (LessEqualParameterConstraint) obj;
			return true; 
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		#endregion

		/// <summary>
		/// Validates that the value of the this.LowerParameter is less than or equal to the this.UpperParameter
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public override bool Validate(ParameterConstraintMode mode, IParameter param, object value)
		{
			// With ParameterConstraintMode.Transaction the constraint always runs. Otherwise it runs only
			// in its own mode, and a mismatch passes.
			if (mode != ParameterConstraintMode.Transaction && this.mode != mode)
				return true;

			CheckObjectInitialized();

			// If either side is undefined the check fails, and no comparison is made.
			if(this.lowerParameter.Undefined)
			{
				return false;
			}

			if(this.upperParameter.Undefined)
			{
				return false;
			}

			// The same value may stand for either side. If param is the lower parameter, the
			// candidate replaces its stored value, and the same holds for the upper one. Any side
			// not being edited uses its stored Value.
			object lowerParameterValueToValidate= value;
			// Is the parameter to validate me is the specified lower parameter ?
			if( this.lowerParameter != param )
			{
				lowerParameterValueToValidate = this.lowerParameter.Value;
			}
			
			object upperParameterValueToValidate = value;
			// Is the parameter to validate me is the specified upper parameter ?
			if( this.upperParameter != param )
			{
				upperParameterValueToValidate = this.upperParameter.Value;
			}
			
            // The comparison uses the lower parameter's DataType for both values, so the two are
            // expected to share a type. A result above zero fails, and equal values pass: 5
            // against 5 is valid.
            if (ParameterUtil.Compare(this.lowerParameter.DataType, lowerParameterValueToValidate, upperParameterValueToValidate, "LessEqualParameterConstraint") > 0)
			{
				return false;
			}
				
			return true;
		}


		/// <summary>
		/// Validates that the value of the this.LowerParameter is less than or equal to the this.UpperParameter
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public override bool Validate(ParameterConstraintMode mode, IParameter param, object value, out string message)
		{
			// Validate is run first, and the message is built only on failure. On success message
			// is the empty string.
			bool retValue = this.Validate(mode, param, value);

			if(! retValue)
			{
				object lowerParameterValueToValidate= value;
				// Is the parameter to validate me is the specified lower parameter ?
				if( this.lowerParameter != param )
				{
					lowerParameterValueToValidate = this.lowerParameter.Value;
				}
			
				object upperParameterValueToValidate = value;
				// Is the parameter to validate me is the specified upper parameter ?
				if( this.upperParameter != param )
				{
					upperParameterValueToValidate = this.upperParameter.Value;
				}

				// The text shows Text() of both parameters, that is their stored values, not the
				// candidate value that was passed in.
				message = String.Format( "Value: '{0}' of parameter: '{1}' is not less than or equal to value: '{2}' or parameter: '{3}'", this.lowerParameter.Text(), this.lowerParameter.Name, this.upperParameter.Text(), this.upperParameter.Name);
			}
			else
			{
				message = "";
			}
			return retValue;
		}


		#region properites - lowerParameter, upperParameter
		/// <summary>
		/// The parameter to validate against the upper parameter
		/// </summary>
		public virtual IParameter LowerParameter
		{
			get
			{
				return this.lowerParameter;
			}
			set
			{
				//Remove existing state
				if( this.lowerParameter != null )
				{
					// Unregister from the previous lower parameter before replacing it, so it no
					// longer triggers this constraint.
					base.Parameters.Remove( this.lowerParameter );
					this.lowerParameter.Constraints.Remove(this);
				}

				//Set this.lowerParameter
				this.lowerParameter = value;

				// Add new state
				if( this.lowerParameter != null )
				{
					// Registering makes edits to the new lower parameter run this constraint.
					base.Parameters.Add(this.lowerParameter);
					this.lowerParameter.Constraints.Add(this);
				}
			}
		}

		/// <summary>
		/// The parameter used to retrive the value to validate the lower parameter against
		/// </summary>
		public virtual IParameter UpperParameter
		{
			get
			{
				return this.upperParameter;
			}
			set
			{
				//Remove existing state
				if( this.upperParameter != null )
				{
					// Unregister from the previous upper parameter before replacing it.
					base.Parameters.Remove(this.upperParameter);
					this.upperParameter.Constraints.Remove(this);
				}

				//Set this.upperParameter
				this.upperParameter = value;

				// Add new state
				if( this.upperParameter != null )
				{
					// Edits to the upper bound parameter also run this constraint, so lowering it
					// can make the lower parameter invalid.
					base.Parameters.Add(this.upperParameter);
					this.upperParameter.Constraints.Add(this);
				}
			}
		}
		#endregion

		/// <summary>
		/// Allows implicit construction
		/// </summary>
		internal LessEqualParameterConstraint()
		{
			this.lowerParameter = null;
			this.upperParameter = null;
		}

		/// <summary>
		/// Constructs a LessEqualParameterConstraint with the given name.
		/// </summary>
		/// <param name="name">The name of the constraint</param>
		public LessEqualParameterConstraint(string name) : base(name)
		{
			this.lowerParameter =null;
			this.upperParameter =null;
		}

		/// <summary>
		/// Constructs a LessEqualParameterConstraint with the given name, parameter to validate, and parameter holding the upper bound
		/// </summary>
		/// <param name="name">The name of the constraint</param>
		/// <param name="lowerParameter">The parameter to validate.</param>
		/// <param name="upperParameter">The parameter used to retrive the value to validate the lower parameter</param>
		public LessEqualParameterConstraint(string name, IParameter lowerParameter, IParameter upperParameter)
			: base(name) 
		{
			// Both parameters are required up front. A constraint built by name alone has to have
			// them set before Validate.
			if(lowerParameter == null)
			{
				throw new System.ArgumentNullException("lowerParameter", "The LessEqualParameterConstraint must be handed a non-null parameter to validate");
			}

			if(upperParameter == null)
			{
				throw new System.ArgumentNullException("upperParameter", "The LessEqualParameterConstraint must be handed a non-null parameter representing the upper bound");
			}

			// The properties, not the fields, are assigned so both parameters get the two-way
			// link.
			this.LowerParameter = lowerParameter;
			this.UpperParameter = upperParameter;
		}

		/// <summary>
		/// Protected copy constructor
		/// </summary>
		/// <param name="constraint"></param>
		protected LessEqualParameterConstraint(LessEqualParameterConstraint constraint)
			: base(constraint)
		{
			this.LowerParameter = constraint.lowerParameter;
			this.UpperParameter = constraint.upperParameter;
		}

		/// <summary>
		/// Special constructor used to deserialize values.
		/// </summary>
		public LessEqualParameterConstraint(SerializationInfo info, StreamingContext context)
            : base(info, context)
		{
			// The properties are set to null rather than the fields, which leaves nothing
			// registered.
			this.LowerParameter = null;
			this.UpperParameter = null;
		}

		/// <summary>
		/// constructor used during xml deserialization
		/// </summary>
		/// <param name="xmlReader"></param>
		public LessEqualParameterConstraint(BKXmlTextReader xmlReader)
			: base(xmlReader)
		{
			this.LowerParameter = null;
			this.UpperParameter = null;
		}

		/// <summary>
		/// Used to ensure that all "protected" or non-ctor initialized members have been initialized.  Ensures that no methods can be invoked without a valid object. Raises an exception if called with an uninitialized parameter.
		/// </summary>
		protected void CheckObjectInitialized()
		{
			// Both links are required. Validate reads Undefined and Value from each, which would
			// fail on null without this check.
			if( this.lowerParameter == null )
			{
				throw new System.InvalidOperationException("LessEqualParameterConstraint - the 'LowerParameter' to be validated must have been set before using the constraint");
			}
			if( this.upperParameter == null )
			{
				throw new System.InvalidOperationException("LessEqualParameterConstraint - the 'UpperParameter' must be set before using the constraint");
			}
		}
	}
}
