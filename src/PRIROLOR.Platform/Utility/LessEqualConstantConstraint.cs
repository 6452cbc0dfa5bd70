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
	/// Supports validating a Parameter is less than or equal to a constant.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None),ProgId("BKPlatform.LessEqualConstantConstraint"),Guid("121944A1-4E66-4c8d-9D9B-397D9E2EC548")]
	public class LessEqualConstantConstraint : ValidateConstraint, System.ICloneable, ISerializable, IBKXmlSerializable, ILocalizable
	{
        /// <summary>
        /// The parameter under test. The Parameter setter keeps it in step with base.Parameters and
        /// with the parameter's own Constraints list. Outside the constructors that only clear it,
        /// assign it through the property so both links stay consistent.
        /// </summary>
        [CLSCompliant(false)]
        protected IParameter parameter;
		[CLSCompliant(false)]
        protected object upperBound = null;

		#region ICloneable implementation
		/// <summary>
		/// Implements ICloneable interface - deep copies the constraint's internal representation.
		/// </summary>
		/// <returns></returns>
		public override Object Clone()
		{
			// The copy constructor goes through the Parameter setter, so the clone is registered
			// in the Constraints list of the same parameter instance as the original. The
			// parameter itself is shared between the two, not copied.
			return new LessEqualConstantConstraint(this);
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
			base.GetObjectData(info, context);
			// Only the bound is stored here. The deserializing constructor sets Parameter to null,
			// so a caller has to attach a parameter again before Validate can run.
			info.AddValue("UpperBound", this.upperBound);
		}
		#endregion
	
		#region IBKSerializable implementation
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			base.BKXmlSerialize(xmlTextWriter);


			// The element name must match the "UpperBound" name read back by the XML constructor.
			BKXmlSerializationUtil.WriteElementWithType(xmlTextWriter, "UpperBound", this.upperBound);
		}
        #endregion

        #region ILocalizable Implementation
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
    
			LessEqualConstantConstraint lecConstraint = (LessEqualConstantConstraint) obj;
			// Object.Equals treats two null bounds as equal and null against non-null as unequal,
			// without calling Equals on a null instance.
			if( ! Object.Equals( this.upperBound, lecConstraint.upperBound))
			{
				return false;
			}
			return true; 
		}

		public override int GetHashCode()
		{
			// The hash uses only base state. Equal objects still hash alike, because Equals here
			// only adds a condition on top of base.Equals.
			return base.GetHashCode();
		}
		#endregion

		/// <summary>
		/// Validates that the value of the this.Parameter is less than or equal to the this.UpperBound
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public override bool Validate(ParameterConstraintMode mode, IParameter param, object value)
		{
			// The constraint applies only in its own mode, and a call in any other mode passes.
			// Unlike the two other constraints, ParameterConstraintMode.Transaction gets no special
			// treatment here.
			if (this.mode != mode)
				return true;

			CheckObjectInitialized();

			// An undefined parameter fails outright and is never compared with the bound.
			if(this.parameter.Undefined)
			{
				return false;
			}

			// Is the parameter to validate me is the specified parameter ?
			if( this.parameter != param )
			{
				// value is the candidate for param and may not be stored yet. When validation is
				// triggered by some other parameter, the stored value of this.parameter is checked
				// instead.
				value = this.parameter.Value;
			}

            // The comparison uses the parameter's data type, and a result above zero means the
            // value exceeds the bound. Equality passes: with a bound of 10, a value of 10 passes
            // and 11 fails.
            if (ParameterUtil.Compare(this.parameter.DataType, value, this.upperBound, "LessEqualConstantConstraint") > 0)
			{
				return false;
			}
				
			return true;
		}


		/// <summary>
		/// Validates that the value of the this.Parameter is less than or equal to the this.UpperBound
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public override bool Validate(ParameterConstraintMode mode, IParameter param, object value, out string message)
		{
			// The message uses parameter.Text() and parameter.Name rather than the value that was
			// passed in. On success message is the empty string, never null.
			bool retValue = this.Validate(mode, param, value);

			if(! retValue)
			{
				message = String.Format( "Value: '{0}' of parameter: '{1}' is not less than or equal to: {2}", this.parameter.Text(), this.parameter.Name, this.upperBound.ToString());
			}
			else
			{
				message = "";
			}
			return retValue;
		}


		#region properites - parameter, upperBound
		/// <summary>
		/// The parameter to validate using this constraint
		/// </summary>
		public virtual IParameter Parameter
		{
			get
			{
				return this.parameter;
			}
			set
			{
				//Remove existing state
				if( this.parameter != null )
				{
					// Unlink from the old parameter first, so it no longer lists this constraint.
					// Assigning null only detaches.
					base.Parameters.Remove( this.parameter );
					this.parameter.Constraints.Remove(this);
				}

				//Set this.parameter
				this.parameter = value;

				// Add new state
				if( this.parameter != null )
				{
					// The link goes both ways: the constraint lists the parameter, and the
					// parameter lists the constraint.
					base.Parameters.Add(this.parameter);
					this.parameter.Constraints.Add(this);
				}
			}
		}

		/// <summary>
		/// The value to validate this.parameter against
		/// </summary>
		public virtual object UpperBound
		{
			get
			{
				return this.upperBound;
			}
			set
			{
				// No type check is made here. The bound is only interpreted through the
				// parameter's DataType when Validate runs.
				this.upperBound=value;
			}
		}
		#endregion

		/// <summary>
		/// Allows implicit construction
		/// </summary>
		internal LessEqualConstantConstraint()
		{
			this.parameter = null;
            this.upperBound = null;
		}

		/// <summary>
        /// Constructs a LessEqualConstantConstraint with the given name
		/// </summary>
		/// <param name="name">The name of the constraint</param>
		public LessEqualConstantConstraint(string name) : base(name)
		{
			this.parameter = null;
            this.upperBound = null;
		}

        /// <summary>
        /// Constructs a LessEqualConstantConstraint with the given name, parameter to validate, and upper bound
		/// </summary>
		/// <param name="name">The name of the constraint</param>
		/// <param name="parameter">The parameter to validate.</param>
		/// <param name="upperBound">The constant used to check the given parameter</param>
		public LessEqualConstantConstraint(string name, IParameter parameter, object upperBound)
			: base(name) 
		{
			if(parameter == null)
			{
				// A null parameter is rejected here, so a named, fully built constraint always has
				// something to validate.
				throw new System.ArgumentNullException("parameter", "The LessEqualConstantConstraint must be handed a non-null parameter to validate");
			}

			// Assigning through the property, not the field, registers the constraint with the
			// parameter.
			this.Parameter = parameter;
			this.UpperBound = upperBound;
		}

		/// <summary>
		/// Protected copy constructor - performs a deep copy from the given constraint.
		/// </summary>
		/// <param name="constraint">The constraint the be copied.</param>
		protected LessEqualConstantConstraint(LessEqualConstantConstraint constraint)
			: base(constraint)
		{
			this.Parameter = constraint.parameter;
			this.UpperBound = constraint.upperBound;
		}

        /// <summary>
        /// Constructs a LessEqualConstantConstraint from a ISerialization operation
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
		public LessEqualConstantConstraint(SerializationInfo info, StreamingContext context)
            : base(info, context)
		{
			this.Parameter = null;
			// The value is read back as a plain object, and the parameter link comes back null.
			this.UpperBound = info.GetValue("UpperBound", ParameterUtil.typeObject);
		}

        /// <summary>
        /// Constructor for use with BKXmlDeserialization
        /// </summary>
        /// <param name="xmlReader"></param>
		public LessEqualConstantConstraint(BKXmlTextReader xmlReader)
			: base(xmlReader)
		{
			this.Parameter = null;
			this.UpperBound = BKXmlSerializationUtil.ReadElementWithType(xmlReader, "UpperBound");
		}

		/// <summary>
		/// Used to ensure that all "protected" or non-ctor initialized members have been initialized.  Ensures that no methods can be invoked without a valid object. Raises an exception if called with an uninitialized parameter.
		/// </summary>
		protected void CheckObjectInitialized()
		{
			// Constraints built by name only, or deserialized, reach here with no parameter, so
			// this check turns that case into a clear InvalidOperationException.
			if( this.parameter == null )
			{
				throw new System.InvalidOperationException("LessEqualConstantConstraint - the 'Parameter' to be validated must have been set before using the constraint");
			}
		}
	}
}
