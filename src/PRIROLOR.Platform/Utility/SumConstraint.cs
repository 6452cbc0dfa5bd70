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
	/// Supports validating that the sum of two parameters is equal to a third parameter
	/// </summary>
	[ClassInterface(ClassInterfaceType.None),ProgId("BKPlatform.SumConstraint"),Guid("E951F420-FA71-4c3b-9452-4E24A4DF4305")]
	public class SumConstraint : ValidateConstraint, System.ICloneable, ISerializable, IBKXmlSerializable, ILocalizable
	{
        /// <summary>
        /// The three operands of first + second = sum. Each one, when set, has to be integral,
        /// floating point, DateTime or TimeSpan, and the setters enforce this.
        /// </summary>
        [CLSCompliant(false)]
        protected IParameter firstParameter;
		[CLSCompliant(false)]
		protected IParameter secondParameter;
		[CLSCompliant(false)]
		protected IParameter sumParameter;

		#region ICloneable implementation
		/// <summary>
		/// Implements ICloneable interface - deep copies the constraint's internal representation.
		/// </summary>
		public override Object Clone()
		{
			// The clone shares all three parameter instances and registers itself with each of
			// them.
			return new SumConstraint(this);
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
			// No parameter links are written. Deserialized instances need all three parameters set
			// again.
			base.GetObjectData(info, context);
		}
		#endregion
	
		#region IBKSerializable implementation
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			base.BKXmlSerialize(xmlTextWriter);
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
    
			SumConstraint sumConstraint = (SumConstraint) obj;
			return true; 
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		#endregion

		/// <summary>
		/// Checks that the sum of the first and second parameter is equal to the sum parameter
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public override bool Validate(ParameterConstraintMode mode, IParameter param, object value)
		{
			// ParameterConstraintMode.Transaction always runs the check. Any other mode runs only when it
			// matches this constraint's mode.
			if (mode != ParameterConstraintMode.Transaction && this.mode != mode)
				return true;

			// This throws if any of the three parameters is missing, so the Undefined checks below
			// are safe to make.
			CheckObjectInitialized();

			// Check that all parameters are defined
			if(this.firstParameter.Undefined)
			{
				return false;
			}

			if(this.secondParameter.Undefined)
			{
				return false;
			}

			// Any undefined operand fails the check before the types are looked at.
			if( this.sumParameter.Undefined)
			{
				return false;
			}

			// The value being validated is the first parameter
			object firstParameterValue = value;
			// The candidate value replaces the stored value only for the operand being edited. The
			// other operands use their stored Value.
			if( this.firstParameter != param )
			{
				firstParameterValue = this.firstParameter.Value;
			}

			// The value being validated is the second parameter
			object secondParameterValue = value;
			if( this.secondParameter != param )
			{
				secondParameterValue = this.secondParameter.Value;
			}

			// The value being validated is the sum parameter
			object sumParameterValue = value;
			if( this.sumParameter != param )
			{
				sumParameterValue = this.sumParameter.Value;
			}

			// The branches are tried in order. Any single floating point operand sends all three
			// values through double, even when the others are integral.
			bool floatingPointSum = ParameterUtil.IsFloatingPointDataType(firstParameter.DataType) || ParameterUtil.IsFloatingPointDataType(secondParameter.DataType)   || ParameterUtil.IsFloatingPointDataType(sumParameter.DataType);
			// Integral sums are only used when all three operands are integral.
			bool integralSum =  ParameterUtil.IsIntegralDataType(firstParameter.DataType) && ParameterUtil.IsIntegralDataType(secondParameter.DataType)  && ParameterUtil.IsIntegralDataType(sumParameter.DataType);
			// This is true for any mix of DateTime and TimeSpan operands. The valid pairings are
			// worked out below.
			bool dateTimeAndTimeSpanSum = ((firstParameter.DataType == ParameterDataType.DateTime || firstParameter.DataType == ParameterDataType.TimeSpan) &&
				(secondParameter.DataType == ParameterDataType.DateTime || secondParameter.DataType == ParameterDataType.TimeSpan) &&
				(sumParameter.DataType == ParameterDataType.DateTime || sumParameter.DataType == ParameterDataType.TimeSpan));

			// This flag is set whenever the types cannot be added, and once set it makes Validate
			// throw instead of returning false.
			bool mixedIntegralAndFloatingPointSum = false;
			if(floatingPointSum)
			{
					double firstFloat = ParameterUtil.ValueToDouble(firstParameterValue);
					double secondFloat = ParameterUtil.ValueToDouble(secondParameterValue);
					double sumFloat = ParameterUtil.ValueToDouble(sumParameterValue);
					
					// The double comparison also accepts a match to 15 significant digits, the
					// precision a double holds, so 0.1 + 0.2 matches a sum of 0.3.
					if ( (firstFloat + secondFloat) != sumFloat && (firstFloat + secondFloat).ToString("G15") != sumFloat.ToString("G15"))
					{
						return false;
					}
			}
			else if(integralSum)
			{
					// Decimal holds any 64-bit integer exactly, so the addition cannot wrap.
					// long.MaxValue + 1 is compared as 9223372036854775808.
					decimal firstInteger = ParameterUtil.ValueToDecimal(firstParameterValue);
					decimal secondInteger = ParameterUtil.ValueToDecimal(secondParameterValue);
					decimal sumInteger = ParameterUtil.ValueToDecimal(sumParameterValue);

					if ( (firstInteger + secondInteger) != sumInteger)
					{
						return false;
					}
			}
			else if(dateTimeAndTimeSpanSum)
			{
				if(firstParameter.DataType == ParameterDataType.DateTime)
				{
					// Only DateTime + TimeSpan = DateTime is accepted when the first operand is a
					// DateTime. DateTime + DateTime and any TimeSpan result throw.
					if(secondParameter.DataType == ParameterDataType.TimeSpan && sumParameter.DataType == ParameterDataType.DateTime)
					{
						DateTime firstDateTime = ParameterUtil.ValueToDateTime(firstParameterValue);
						TimeSpan firstTimeSpan = ParameterUtil.ValueToTimeSpan(secondParameterValue);
						DateTime sumDateTime= ParameterUtil.ValueToDateTime(sumParameterValue);
 
						// Dates must match to the tick: 1 Jan 10:00 plus 2 hours has to equal
						// exactly 1 Jan 12:00.
						if ( (firstDateTime + firstTimeSpan) != sumDateTime)
						{
							return false;
						}
					}
					else
					{
						mixedIntegralAndFloatingPointSum = true;
					}
				}
				else if(firstParameter.DataType == ParameterDataType.TimeSpan)
				{
					// TimeSpan + DateTime is accepted in that order too, and is checked as the
					// date plus the span.
					if(secondParameter.DataType == ParameterDataType.DateTime)// first timespan, second datetime
					{
						if(sumParameter.DataType == ParameterDataType.DateTime)
						{
							TimeSpan firstTimeSpan = ParameterUtil.ValueToTimeSpan(firstParameterValue);
							DateTime secondDateTime = ParameterUtil.ValueToDateTime(secondParameterValue);
							DateTime sumDateTime = ParameterUtil.ValueToDateTime(sumParameterValue);

							if ( (secondDateTime + firstTimeSpan) != sumDateTime)
							{
								return false;
							}
						}
						else
						{
							mixedIntegralAndFloatingPointSum = true;
						}
					}
					else //first timespan, second timespan
					{
						// TimeSpan + TimeSpan has to give a TimeSpan. For example, 1:30 + 0:45 has
						// to equal 2:15.
						if(sumParameter.DataType == ParameterDataType.TimeSpan)
						{
							TimeSpan firstTimeSpan = ParameterUtil.ValueToTimeSpan(firstParameterValue);
							TimeSpan secondTimeSpan = ParameterUtil.ValueToTimeSpan(secondParameterValue);
							TimeSpan sumTimeSpan = ParameterUtil.ValueToTimeSpan(sumParameterValue);

							if ( (firstTimeSpan + secondTimeSpan) != sumTimeSpan)
							{
								return false;
							}
						}
						else
						{
							mixedIntegralAndFloatingPointSum = true;
						}
					}
				}

			}
			else
			{
				// This covers any other mix, such as a number with a DateTime or an integral
				// operand with a TimeSpan.
				mixedIntegralAndFloatingPointSum = true;
			}
			
			if(mixedIntegralAndFloatingPointSum)
			{
				// A bad type mix is treated as a setup error rather than invalid data, so it
				// surfaces as an exception even during normal validation.
				throw new System.InvalidOperationException(String.Format("SumConstraint.Validate - Invalid combination of datatypes: '{0}' cannot be added to '{1}' giving '{2}'", firstParameter.DataType, secondParameter.DataType, sumParameter.DataType));
			}

			return true;
		}



		/// <summary>
		/// Checks that the sum of the first and second parameter is equal to the sum parameter
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public override bool Validate(ParameterConstraintMode mode, IParameter param, object value, out string message)
		{
			// If Validate throws on a bad type mix, the exception passes straight through here,
			// and no message is produced.
			bool retValue = this.Validate(mode, param, value);

			if(! retValue)
			{
				object firstParameterValue = value;
				// Is the parameter to validate me is the specified first parameter ?
				if( this.firstParameter != param )
				{
					firstParameterValue = this.firstParameter.Value;
				}
			
				object secondParameterValue = value;
				// Is the parameter to validate me is the specified second parameter ?
				if( this.secondParameter != param )
				{
					secondParameterValue = this.secondParameter.Value;
				}
					
				object sumParameterValue = value;
				// Is the parameter to validate me is the specified sum parameter ?
				if( this.sumParameter != param )
				{
					sumParameterValue = this.sumParameter.Value;
				}

				// All three values come from Text(), so the stored values appear in the message,
				// not the candidate.
				message = String.Format( "Value: '{0}' of parameter: '{1}' added to value: '{2}' of parameter: '{3}' is not equal to value: '{4}' of parameter: '{5}'", this.firstParameter.Text(), this.firstParameter.Name, this.secondParameter.Text(), this.secondParameter.Name, this.sumParameter.Text(), this.sumParameter.Name);
			}
			else
			{
				message = "";
			}
			return retValue;
		}


		#region properites - firstParameter, secondParameter, sumParameter
		/// <summary>
		/// the first parameter added
		/// </summary>
		public virtual IParameter FirstParameter
		{
			get
			{
				return this.firstParameter;
			}
			set
			{
				// The type is checked when the parameter is assigned, so a non-numeric, non-date
				// parameter is rejected here rather than only at validation. Null skips the check
				// and just detaches.
				if(value != null)
				{
					ParameterDataType dataType = value.DataType;
					if( ! ParameterUtil.IsIntegralDataType(dataType) && 
						! ParameterUtil.IsFloatingPointDataType(dataType) &&
						dataType != ParameterDataType.DateTime &&
						dataType != ParameterDataType.TimeSpan )
					{
						throw new System.ArgumentException("SumConstraint.FirstParameter - Parameters used with 'SumConstraint' must be numeric, a DateTime, or a TimeSpan");
					}	
				}
				//Remove existing state
				if( this.firstParameter != null )
				{
					// Unlink the old operand before replacing it, so it stops triggering this
					// constraint.
					base.Parameters.Remove( this.firstParameter );
					this.firstParameter.Constraints.Remove(this);
				}

				//Set this.firstParameter
				this.firstParameter = value;

				// Add new state
				if( this.firstParameter != null )
				{
					// Registering the operand means a change to it re-runs the sum check.
					base.Parameters.Add(this.firstParameter);
					this.firstParameter.Constraints.Add(this);
				}
			}
		}

		/// <summary>
		/// The second parameter added
		/// </summary>
		public virtual IParameter SecondParameter
		{
			get
			{
				return this.secondParameter;
			}
			set
			{
				// This applies the same type rule as the first operand.
				if(value != null)
				{
					ParameterDataType dataType = value.DataType;
					if( ! ParameterUtil.IsIntegralDataType(dataType) && 
						! ParameterUtil.IsFloatingPointDataType(dataType) &&
						dataType != ParameterDataType.DateTime &&
						dataType != ParameterDataType.TimeSpan )
					{
						throw new System.ArgumentException("SumConstraint.FirstParameter - Parameters used with 'SumConstraint' must be numeric, a DateTime, or a TimeSpan");
					}	
				}
				//Remove existing state
				if( this.secondParameter != null )
				{
					base.Parameters.Remove(this.secondParameter);
					this.secondParameter.Constraints.Remove(this);
				}

				//Set this.secondParameter
				this.secondParameter = value;

				// Add new state
				if( this.secondParameter != null )
				{
					base.Parameters.Add(this.secondParameter);
					this.secondParameter.Constraints.Add(this);
				}
			}
		}

		/// <summary>
		/// The parameter representing the sum of this.firstParameter and this.secondParameter
		/// </summary>
		public virtual IParameter SumParameter
		{
			get
			{
				return this.sumParameter;
			}
			set
			{
				// This applies the same type rule as the other operands. Which type combinations
				// can actually be added is only decided in Validate.
				if(value != null)
				{
					ParameterDataType dataType = value.DataType;
					if( ! ParameterUtil.IsIntegralDataType(dataType) && 
						! ParameterUtil.IsFloatingPointDataType(dataType) &&
						dataType != ParameterDataType.DateTime &&
						dataType != ParameterDataType.TimeSpan )
					{
						throw new System.ArgumentException("SumConstraint.FirstParameter - Parameters used with 'SumConstraint' must be numeric, a DateTime, or a TimeSpan");
					}	
				}
				//Remove existing state
				if( this.sumParameter != null )
				{
					base.Parameters.Remove(this.sumParameter);
					this.sumParameter.Constraints.Remove(this);
				}

				//Set this.sumParameter
				this.sumParameter = value;

				// Add new state
				if( this.sumParameter != null )
				{
					base.Parameters.Add(this.sumParameter);
					this.sumParameter.Constraints.Add(this);
				}
			}
		}
		#endregion

		/// <summary>
		/// Allows implicit construction
		/// </summary>
		internal SumConstraint()
		{
			this.firstParameter = null;
			this.secondParameter = null;
			this.sumParameter = null;
		}

		/// <summary>
		/// Constructs a SumConstraint with the given name.
		/// </summary>
		/// <param name="name">The name of the constraint</param>
		public SumConstraint(string name) : base(name)
		{
			this.firstParameter =null;
			this.secondParameter =null;
			this.sumParameter =null;
		}

		/// <summary>
		/// Constructs a SumConstraint with the given name, the two parameters added, and the parameter holding their sum
		/// </summary>
		/// <param name="name">The name of the constraint</param>
		/// <param name="firstParameter">One of the parameters added</param>
		/// <param name="secondParameter">The other parameter added</param>
		/// <param name="sumParameter">The parameter representing the sum</param>
		public SumConstraint(string name, IParameter firstParameter, IParameter secondParameter, IParameter sumParameter)
			: base(name) 
		{
			// All three operands are required, and each setter below then also checks its type.
			if(firstParameter == null)
			{
				throw new System.ArgumentNullException("firstParameter", "The SumConstraint must be handed a non-null parameter representing the first added");
			}

			if(secondParameter == null)
			{
				throw new System.ArgumentNullException("secondParameter", "The SumConstraint must be handed a non-null parameter representing the second added");
			}

			if(sumParameter == null)
			{
				throw new System.ArgumentNullException("sumParameter", "The SumConstraint must be handed a non-null parameter representing the sum");
			}

			this.FirstParameter = firstParameter;
			this.SecondParameter = secondParameter;
			this.SumParameter = sumParameter;
		}

		/// <summary>
		/// Protected copy constructor
		/// </summary>
		/// <param name="constraint"></param>
		protected SumConstraint(SumConstraint constraint)
			: base(constraint)
		{
			this.FirstParameter = constraint.firstParameter;
			this.SecondParameter = constraint.secondParameter;
			this.SumParameter = constraint.sumParameter;
		}

		/// <summary>
		/// Special constructor used to deserialize values.
		/// </summary>
		public SumConstraint(SerializationInfo info, StreamingContext context)
            : base(info, context)
		{
			// The properties are set to null, so no links are registered.
			this.FirstParameter = null;
			this.SecondParameter = null;
			this.SumParameter = null;
		}

		/// <summary>
		/// Constructor used for XML deserialization,
		/// </summary>
		/// <param name="xmlReader"></param>
		public SumConstraint(BKXmlTextReader xmlReader)
		{
			this.FirstParameter = null;
			this.SecondParameter = null;
			this.SumParameter = null;
		}

		/// <summary>
		/// Used to ensure that all "protected" or non-ctor initialized members have been initialized.  Ensures that no methods can be invoked without a valid object. Raises an exception if called with an uninitialized parameter.
		/// </summary>
		protected void CheckObjectInitialized()
		{
			// Each of the three operands is checked separately, so the exception names the one
			// that is missing.
			if( this.firstParameter == null )
			{
				throw new System.InvalidOperationException("SumConstraint - the 'FirstParameter' must have been set before using the constraint");
			}
			if( this.secondParameter == null )
			{
				throw new System.InvalidOperationException("SumConstraint - the 'SecondParameter' must have been set before using the constraint");
			}
			if( this.sumParameter== null )
			{
				throw new System.InvalidOperationException("SumConstraint - the 'SumParameter' must have been set before using the constraint");
			}
		}
	}
}
