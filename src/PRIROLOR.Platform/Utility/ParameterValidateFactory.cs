/*
 * Picks the validate parameter class that matches an actual parameter's rank and data type, and
 * builds it with the given context and mode. Each class it builds copies the actual parameter
 * through its base copy constructor. It then wraps a new ParameterValidate around the actual
 * parameter and itself, which marks changes and carries them back on TransferChanges. Only static
 * members are offered, and the private constructor blocks instances.
 */
#region Using Directives

using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;
using System.Xml.Serialization;

#endregion

namespace PRIROLOR.Platform.Utility
{
	///<summary>
	///Class with factory methods used to create validate parameters
	///</summary>
    public class ParameterValidateFactory
	{
		#region Public Members

		/// <summary>
		/// Factory method used to create validate parameter from a parameter
		/// </summary>
		/// <param name="context">Validate context</param>
		/// <param name="actualParameter">Parameter to base validate parameter on</param>
		/// <param name="mode">Parameter context mode</param>
		/// <returns>Validate parameter based on actual parameter</returns>
		public static IParameter CreateValidateParameter(IValidateContext context, IParameter actualParameter, ParameterContextMode mode )
		{
			// Checked here because Rank and DataType are read next. A null context, or a mode with
			// neither Copy nor Follow, is refused later by the ParameterValidate constructor.
			if (actualParameter == null)
			{
                throw new System.ArgumentNullException("actualParameter", "ParameterValidateFactory.CreateValidateParameter - When creating a validate parameter - the actual parameter must not be 'null'");
			}

			// Rank 0 is a scalar and 1 a vector; any other rank, such as 2, reaches the default
			// branch and throws.
			switch (actualParameter.Rank)
			{
				case 0:		// Scalar
				{
					// The 'as' cast relies on DataType matching the concrete class; for example,
					// DataType Single leads to a ParameterSingleValidate built from a
					// ParameterSingle.
					switch (actualParameter.DataType)
					{
						case ParameterDataType.Boolean:
						{
							return new ParameterBooleanValidate( context, actualParameter as ParameterBoolean, mode );
						}
						case ParameterDataType.Int16:
						{
							return new ParameterInt16Validate( context, actualParameter as ParameterInt16, mode );
						}
						case ParameterDataType.Int32:
						{
							return new ParameterInt32Validate( context, actualParameter as ParameterInt32, mode );
						}
						case ParameterDataType.Int64:
						{
							return new ParameterInt64Validate( context, actualParameter as ParameterInt64, mode );
						}
						case ParameterDataType.Enum:
						{
							return new ParameterEnumValidate( context, actualParameter as ParameterEnum, mode );
						}
						case ParameterDataType.Single:
						{
							return new ParameterSingleValidate( context, actualParameter as ParameterSingle, mode );
						}
						case ParameterDataType.Double:
						{
							return new ParameterDoubleValidate( context, actualParameter as ParameterDouble, mode );
						}
						case ParameterDataType.DateTime:
						{
							return new ParameterDateTimeValidate( context, actualParameter as ParameterDateTime, mode );
						}
						// The TimeSpan and String validate constructors throw ArgumentException
						// when mode includes ConvertUnit.
						case ParameterDataType.TimeSpan:
						{
							return new ParameterTimeSpanValidate( context, actualParameter as ParameterTimeSpan, mode );
						}
						case ParameterDataType.String:
						{
							return new ParameterStringValidate( context, actualParameter as ParameterString, mode );
						}
						default:
						{
							throw new ArgumentOutOfRangeException("dataType", String.Format("ParameterValidateFactory.CreateValidateParameter - Unknown data type: '{0}' for scalar parameter given to 'CreateValidateParameter'", actualParameter.DataType.ToString() ));
						}
					}
				}
				case 1:		// Vector
				{
					// No vector data type has a case here, so every rank 1 parameter ends in the
					// ArgumentOutOfRangeException below.
					switch (actualParameter.DataType)
					{
						default:
						{
							throw new ArgumentOutOfRangeException("dataType", String.Format("ParameterValidateFactory.CreateValidateParameter - Unknown data type: '{0}' for vector parameter given to 'CreateValidateParameter'", actualParameter.DataType.ToString() ));
						}
					}
				}
				default:
				{
                    throw new ArgumentOutOfRangeException("rank", String.Format("ParameterValidateFactory.CreateValidateParameter - Invalid rank value: '{0}' for parameter - only scalars and vectors are currently supported", actualParameter.Rank ));
				}
			}
		}

		#endregion

        #region Constructors

        // No instance of this class can be created - everything is by using static methods
		private ParameterValidateFactory()
		{
		}

		#endregion
    }
}
