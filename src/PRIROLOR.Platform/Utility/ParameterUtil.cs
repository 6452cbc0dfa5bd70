/*
 * Translates between the platform's ParameterDataType codes, the data-format DataType codes and
 * .NET Type objects, and converts, range-checks, compares and measures values against a
 * ParameterDataType. DataTypeOfValue and DataTypeOfType classify a value or type, and
 * ValueToDataType uses that classification to choose a conversion path. The ValueToXxx helpers,
 * the two vector converters and Distance are all built on ValueToDataType. The range checks call
 * System.Convert and report InvalidCastException or OverflowException as false. Everything is
 * static, and the only state is static fields assigned when the type is initialized.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Reflection;

using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Tools;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// A bridge class for moving between DataFormat and Parameter DataTypes as well as things like Unit specifiers
	/// </summary>
	[ComVisible( false ) ]
	public static class ParameterUtil
	{		
		/// <summary>
		/// Convert a parameter data type into a data format data type
		/// </summary>
		/// <param name="dataType"></param>
		/// <returns></returns>
		public static DataType DataType2DataFormatDataType( ParameterDataType dataType )
		{
			// Maps each ParameterDataType onto the smaller DataType set. Char, SByte, Decimal and
			// the three unsigned types have no counterpart and become DataType.Undefined rather
			// than throwing. Any value without a case, such as None or Array, throws
			// ArgumentOutOfRangeException.
			DataType	result;
			
			// Every case overwrites this default or the default case throws, so the initial
			// Undefined only satisfies definite assignment.
			result = DataType.Undefined;
			switch( dataType )
			{
				case ParameterDataType.Boolean:
					result = DataType.Boolean;
					break;

					
				case ParameterDataType.Int16:
					result = DataType.Short;
					break;
					

				case ParameterDataType.Int32:
					result = DataType.Int;
					break;
					

				case ParameterDataType.Int64:
					result = DataType.Long;
					break;
					

				case ParameterDataType.Double:
					result = DataType.Double;
					break;
					

				case ParameterDataType.Single:
					result = DataType.Float;
					break;
					

				case ParameterDataType.String:
					result = DataType.String;
					break;
					

				case ParameterDataType.Char:
					result = DataType.Undefined;
					break;
					

				case ParameterDataType.Byte:
					result = DataType.Byte;
					break;
					
				case ParameterDataType.SByte:
					result = DataType.Undefined;
					break;
					

				case ParameterDataType.DateTime:
					result = DataType.DateTime;
					break;
					
				case ParameterDataType.DateTimeZone:
					result = DataType.DateTimeZone;
					break;

				case ParameterDataType.TimeSpan:
					result = DataType.TimeSpan;
					break;
					

				case ParameterDataType.Decimal:
					result = DataType.Undefined;
					break;
					

				// Enum travels as a 32-bit Int, so a round trip through
				// DataFormatDataType2DataType comes back as Int32, not Enum.
				case ParameterDataType.Enum:
					result = DataType.Int;
					break;
					

				case ParameterDataType.UInt16:
					result = DataType.Undefined;
					break;
					

				case ParameterDataType.UInt32:
					result = DataType.Undefined;
					break;
					

				case ParameterDataType.UInt64:
					result = DataType.Undefined;
					break;
					
					
				case ParameterDataType.Object:
					result = DataType.Object;
					break;
					
				// Parameter and Marker share DataType.Object with Object, so the reverse mapping
				// cannot tell the three apart and returns Object for each of them.
				case ParameterDataType.Parameter:
					result = DataType.Object;
					break;
					
				case ParameterDataType.Marker:
					result = DataType.Object;
					break;
					
				default:
					throw new ArgumentOutOfRangeException( "dataType", String.Format( "ParameterUtil.DataType2DataFormatDataType - does not recognize ParameterDataType: '{0}'", dataType.ToString() ) );
			}
			return result;
		}
		
		
		/// <summary>
		/// Convert a data format data type into a parameter data type
		/// </summary>
		/// <param name="dataFormatDataType"></param>
		/// <returns></returns>
		public static ParameterDataType DataFormatDataType2DataType( DataType dataFormatDataType )
		{
			// Reverses DataType2DataFormatDataType for the DataType values that have a case.
			// Undefined becomes None, so a Char, SByte, Decimal or unsigned type that went through
			// the forward mapping comes back as None. A DataType without a case throws
			// ArgumentOutOfRangeException, so a new DataType member also needs a case here.
			ParameterDataType	result;
			
			result = ParameterDataType.None;
			switch( dataFormatDataType )
			{
				case DataType.Undefined:
					result = ParameterDataType.None;
					break;
														
					
				case DataType.Boolean:
					result = ParameterDataType.Boolean;
					break;
					
					
				case DataType.Short:
					result = ParameterDataType.Int16;
					break;
					
					
				case DataType.Int:
					result = ParameterDataType.Int32;
					break;
					
					
				case DataType.Long:
					result = ParameterDataType.Int64;
					break;
					
					
					
					
					
					
					
					
				case DataType.Byte:
					result = ParameterDataType.Byte;
					break;
					
					
					
					
				case DataType.Float:
					result = ParameterDataType.Single;
					break;
					
					
				case DataType.Double:
					result = ParameterDataType.Double;
					break;
					
					
				case DataType.DateTime:
					result = ParameterDataType.DateTime;
					break;

				case DataType.DateTimeZone:
					result = ParameterDataType.DateTimeZone;
					break;

				case DataType.TimeSpan:
					result = ParameterDataType.TimeSpan;
					break;
					
					
				case DataType.String:
					result = ParameterDataType.String;
					break;
					
					
				case DataType.Object:
					result = ParameterDataType.Object;
					break;
					
				default:
					throw new ArgumentOutOfRangeException( "dataFormatDataType", String.Format( "ParameterUtil.DataFormatDataType2DataType - does not recognize Data Format DataType: '{0}'", dataFormatDataType.ToString() ) );
			}
			return result;
		}
		
		
		/// <summary>
		/// Indicates the intersection (most specific, but most flexible) type of the 2 specified, useful when supporting op ovelaoding, but want to ensure safety
		/// </summary>
		/// <param name="dataType1"></param>
		/// <param name="dataType2"></param>
		/// <returns></returns>
		public static ParameterDataType DataTypeIntersect( ParameterDataType dataType1, ParameterDataType dataType2 )
		{
			// Starts from Object, which is the answer for every pairing that no branch accepts,
			// including any dataType1 without a case, such as DateTimeZone, UInt64 or Array. In
			// the numeric groups the narrower type wins: Int32 with Int16 gives Int16, and Int32
			// with Double gives Int32. The result can depend on argument order, so callers should
			// not treat it as symmetric. For example, Int64 with Enum gives Int32, while Enum with
			// Int64 gives Object.
			ParameterDataType	result;
			
			
			result = ParameterDataType.Object;
			switch( dataType1 )
			{
				case ParameterDataType.None:
					// None acts as the identity: the other type is returned unchanged, even when
					// it is also None.
					result = dataType2;
					break;
					
					
				case ParameterDataType.Boolean:
					// Boolean, Char, DateTime, TimeSpan, String, Parameter and Marker intersect
					// only with an identical type. Any other partner leaves the Object default.
					if( dataType2 == dataType1 )
						result = dataType1;
					break;
					
					
				case ParameterDataType.Char:
					if( dataType2 == dataType1 )
						result = dataType1;
					break;


				// Byte and SByte are the narrowest numeric types, so they win against every other
				// numeric type and against Enum. The result is dataType1, so Byte with SByte gives
				// Byte while SByte with Byte gives SByte.
				case ParameterDataType.Byte:
				case ParameterDataType.SByte:
					if( ( dataType2 == ParameterDataType.Enum ) || ( dataType2 == ParameterDataType.Byte ) || ( dataType2 == ParameterDataType.SByte ) || ( dataType2 == ParameterDataType.Int16 ) || 
						( dataType2 == ParameterDataType.UInt16 ) || ( dataType2 == ParameterDataType.Int32 ) || ( dataType2 == ParameterDataType.UInt32 ) || ( dataType2 == ParameterDataType.Int64 ) || 
						( dataType2 == ParameterDataType.UInt64 ) || ( dataType2 == ParameterDataType.Single ) || ( dataType2 == ParameterDataType.Double ) )
					{
						result = dataType1;
					}
					break;
					
					
				case ParameterDataType.Int16:
				case ParameterDataType.UInt16:
					// Against Enum or a wider numeric type the 16-bit type is kept, and against
					// Byte or SByte the 8-bit partner wins. Char is in neither list, so Int16 with
					// Char falls back to Object.
					if( ( dataType2 == ParameterDataType.Enum ) || ( dataType2 == ParameterDataType.Int16 ) || ( dataType2 == ParameterDataType.UInt16 ) || ( dataType2 == ParameterDataType.Int32 ) || 
						( dataType2 == ParameterDataType.UInt32 ) || ( dataType2 == ParameterDataType.Int64 ) || ( dataType2 == ParameterDataType.UInt64 ) || ( dataType2 == ParameterDataType.Single ) || 
						( dataType2 == ParameterDataType.Double ) )
					{
						result = dataType1;
					}
					else if( ( dataType2 == ParameterDataType.Byte ) || ( dataType2 == ParameterDataType.SByte ) )
						result = dataType2;
					break;
					
					
				case ParameterDataType.Int32:
				case ParameterDataType.UInt32:
					// Same pattern one size up: Int32 with UInt64 keeps Int32, while Int32 with
					// UInt16 or Byte returns the partner.
					if( ( dataType2 == ParameterDataType.Enum ) || ( dataType2 == ParameterDataType.Int32 ) || ( dataType2 == ParameterDataType.UInt32 ) || ( dataType2 == ParameterDataType.Int64 ) || 
						( dataType2 == ParameterDataType.UInt64 ) || ( dataType2 == ParameterDataType.Single ) || ( dataType2 == ParameterDataType.Double ) )
					{
						result = dataType1;
					}
					
					else if( ( dataType2 == ParameterDataType.Int16 ) || ( dataType2 == ParameterDataType.UInt16 ) || ( dataType2 == ParameterDataType.Byte ) || ( dataType2 == ParameterDataType.SByte ) )
						result = dataType2;
					break;
					
					
				case ParameterDataType.Int64:
					// Enum is given its own branch and yields Int32, the width this class uses for
					// Enum elsewhere: SizeOfDataType, UnitValueForDataType and
					// ZeroValueForDataType all treat Enum as Int32.
					if( ( dataType2 == ParameterDataType.Int64 ) || ( dataType2 == ParameterDataType.UInt64 ) || ( dataType2 == ParameterDataType.Single ) || 
						( dataType2 == ParameterDataType.Double ) )
					{
						result = dataType1;
					}
					else if( ( dataType2 == ParameterDataType.Int32 ) || ( dataType2 == ParameterDataType.UInt32 ) || ( dataType2 == ParameterDataType.Int16 ) || ( dataType2 == ParameterDataType.UInt16 ) || 
							 ( dataType2 == ParameterDataType.Byte ) || ( dataType2 == ParameterDataType.SByte ) )
						result = dataType2;
					else if( dataType2 == ParameterDataType.Enum )
						result = ParameterDataType.Int32;
					break;
					
					
				case ParameterDataType.Decimal:
					// Decimal gives way to any other numeric partner, so Decimal with Double gives
					// Double and Decimal with Byte gives Byte, while Enum yields Int32.
					if( ( dataType2 == ParameterDataType.Byte ) || ( dataType2 == ParameterDataType.SByte ) || ( dataType2 == ParameterDataType.Int16 ) || ( dataType2 == ParameterDataType.UInt16 ) || 
						( dataType2 == ParameterDataType.Int32 ) || ( dataType2 == ParameterDataType.UInt32 ) || ( dataType2 == ParameterDataType.Int64 ) || ( dataType2 == ParameterDataType.UInt64 ) || 
						( dataType2 == ParameterDataType.Single ) || ( dataType2 == ParameterDataType.Double ) )
					{
						result = dataType2;
					}
					else if( dataType2 == ParameterDataType.Enum )
						result = ParameterDataType.Int32;
					break;
					
					
				case ParameterDataType.Enum:
					// Enum paired with Enum or with an integral type of 32 bits or fewer returns
					// dataType2. Int64, UInt64, Single, Double and Decimal are not listed, so
					// those pairings give Object.
					if( ( dataType2 == ParameterDataType.Enum ) || ( dataType2 == ParameterDataType.Byte ) || ( dataType2 == ParameterDataType.SByte ) || ( dataType2 == ParameterDataType.Int16 ) || 
						( dataType2 == ParameterDataType.UInt16 ) || ( dataType2 == ParameterDataType.Int32 ) || ( dataType2 == ParameterDataType.UInt32 ) )
					{
						result = dataType2;
					}
					break;
					
					
				case ParameterDataType.Single:
					// Single with Single or Double keeps Single. The Double branch below returns
					// dataType2, so Double with Single also gives Single, and only Double with
					// Double gives Double.
					if( ( dataType2 == ParameterDataType.Single ) || ( dataType2 == ParameterDataType.Double ) )
					{
						result = dataType1;
					}
					break;
					
					
				case ParameterDataType.Double:
					if( ( dataType2 == ParameterDataType.Single ) || ( dataType2 == ParameterDataType.Double ) )
					{
						result = dataType2;
					}
					break;
					
					
				case ParameterDataType.DateTime:
					if( dataType2 == dataType1 )
						result = dataType1;
					break;

				case ParameterDataType.TimeSpan:
					if( dataType2 == dataType1 )
						result = dataType1;
					break;
					

				case ParameterDataType.String:
					if( dataType2 == dataType1 )
						result = dataType1;
					break;
					
					
				case ParameterDataType.Parameter:
					if( dataType2 == dataType1 )
						result = dataType1;
					break;
					
					
				case ParameterDataType.Marker:
					if( dataType2 == dataType1 )
						result = dataType1;
					break;
			}
			return result;
		}
		
		
		/// <summary>
		/// Indicates the ParameterDataType of the specified value
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static ParameterDataType DataTypeOfValue( Object value )
		{
			// A null value has no runtime type to inspect, so it is reported as None. Any other
			// value is classified by its runtime type, which means a boxed enum is reported as its
			// underlying integral type, never as Enum.
			if( value == null )
			{
				return ParameterDataType.None;
			}
			
			return DataTypeOfType( value.GetType() );
		}
		
		
		/// <summary>
		/// Indicates the ParameterDataType of the specified type
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static ParameterDataType DataTypeOfType( Type type )
		{
			// Classifies a Type by testing IsPrimitive, IsEnum, IsValueType, IsClass and
			// IsInterface in that order. The order matters: primitives and enums are also value
			// types, so testing IsValueType first would send Int32 or an enum to the struct branch
			// and report Object. The method never returns Enum, Marker or Array, because enums
			// resolve to their underlying type, marker types land in the class or interface
			// branch, and array types are classes that come back as Object.
			ParameterDataType	result;
			
			if( type == null )
				throw new ArgumentNullException( "type", "ParameterUtil.DataTypeOfType - a 'type' argument must be specified" );
				
			// This None survives only when no branch matches, for example for pointer types, which
			// are neither primitive, enum, value type, class nor interface.
			result = ParameterDataType.None;
			// Decimal is not a primitive in .NET, so the typeDecimal test inside this branch never
			// matches. Decimal is recognised in the value-type branch instead. IntPtr and
			// similar types yield NotSet.
			if( type.IsPrimitive )
			{
				if( type == typeBoolean )
				{
					result = ParameterDataType.Boolean;
				}
				else if( type == typeChar )
				{
					result = ParameterDataType.Char;
				}
				else if( type == typeByte )
				{
					result = ParameterDataType.Byte;
				}
				else if( type == typeInt16 )
				{
					result = ParameterDataType.Int16;
				}
				else if( type == typeInt32 )
				{
					result = ParameterDataType.Int32;
				}
				else if( type == typeInt64 )
				{
					result = ParameterDataType.Int64;
				}
				else if( type == typeDecimal )
				{
					result = ParameterDataType.Decimal;
				}
				else if( type == typeSingle )
				{
					result = ParameterDataType.Single;
				}
				else if( type == typeDouble )
				{
					result = ParameterDataType.Double;
				}
				else if( type == typeSByte )
				{
					result = ParameterDataType.SByte;
				}
				else if( type == typeUInt16 )
				{
					result = ParameterDataType.UInt16;
				}
				else if( type == typeUInt32 )
				{
					result = ParameterDataType.UInt32;
				}
				else if( type == typeUInt64 )
				{
					result = ParameterDataType.UInt64;
				}
				else
				{
					result = ParameterDataType.None;
				}
			}
			else if( type.IsEnum )
			{
				// Recursion stops after one step because an enum's underlying type is an integral
				// primitive; an enum declared over byte yields Byte.
				result = DataTypeOfType( Enum.GetUnderlyingType( type ) );
			}
			else if( type.IsValueType )
			{
				if( type == typeDateTime )
				{
					result = ParameterDataType.DateTime;
				}
				else if( type == typeTimeSpan )
				{
					result = ParameterDataType.TimeSpan;
				}
				else if( type == typeDecimal )
				{
					result = ParameterDataType.Decimal;
				}
				else
				{
					// Other structs, such as Guid, are reported as Object.
					result = ParameterDataType.Object;
				}
			}
			else if( type.IsClass )
			{
				// String and DateTimeZone are matched by exact type. A type derived from
				// DateTimeZone, if there is one, is not matched here; it goes on to the IParameter
				// test and otherwise to Object.
				if( type == typeString )
				{
					result = ParameterDataType.String;
				}
				else if( type == typeDateTimeZone )
				{
					result = ParameterDataType.DateTimeZone;
				}
				else if( type == typeObject )
				{
					result = ParameterDataType.Object;
				}
				else if( typeParameter.IsAssignableFrom( type ) )
				{
					result = ParameterDataType.Parameter;
				}
				else
				{
					result = ParameterDataType.Object;
				}
			}
			else if( type.IsInterface )
			{
				result = ParameterDataType.Object;
			}
			
			return result;
		}
		
		/// <summary>
		/// Indicates if all of the potential values are of an enum type
		/// </summary>
		/// <param name="values"></param>
		/// <returns></returns>
		public static bool IsAllValuesEnum( Object[] values )
		{
			// An empty array gives true. Each element is dereferenced through GetType, so every
			// element must be non-null. Boxed enum values pass, while a plain integer with the
			// same numeric value does not.
			if( values == null )
				throw new ArgumentNullException( "values", "Parameterutil.IsAllValuesEnum - values argument must not be 'null'" );
			int	i, imax;
			imax = values.Length;
			for( i = 0; i < imax; i++ )
				if( !values[i].GetType().IsEnum )
					return false;
			return true;
		}
		
		
		/// <summary>
		/// Indicates if a field with the specified data type is assignable from a field of the specified data type in
		/// </summary>
		/// <param name="dataType"></param>
		/// <param name="dataTypeIn"></param>
		/// <returns></returns>
		public static bool IsDataTypeAssignable( ParameterDataType dataType, ParameterDataType dataTypeIn )
		{
			// Answers whether a field declared as dataType may take a value classified as
			// dataTypeIn. Object accepts anything, including the None that a null value produces.
			// UInt16 fits entirely in Int32 and UInt32 fits entirely in Int64, so Int32 accepts
			// UInt16 but not UInt32, and Int64 accepts UInt32 but not UInt64. Targets without a
			// case, such as None, SByte, the unsigned types and Array, accept nothing and reach
			// the final false.
			switch( dataType )
			{
				case ParameterDataType.Object:
					return true;
					
				case ParameterDataType.Boolean:
					return dataTypeIn == ParameterDataType.Boolean;
					
				case ParameterDataType.Byte:
					return dataTypeIn == ParameterDataType.Byte;
					
				case ParameterDataType.Char:
					return dataTypeIn == ParameterDataType.Char;
					
				case ParameterDataType.Int16:
					return ( ( dataTypeIn == ParameterDataType.Int16 ) || ( dataTypeIn == ParameterDataType.Byte ) || ( dataTypeIn == ParameterDataType.SByte ) || ( dataTypeIn == ParameterDataType.Char ) );
					
				case ParameterDataType.Int32:
					return ( ( dataTypeIn == ParameterDataType.Int32 ) || ( dataTypeIn == ParameterDataType.Int16 ) || ( dataTypeIn == ParameterDataType.UInt16 ) || ( dataTypeIn == ParameterDataType.Byte ) || ( dataTypeIn == ParameterDataType.SByte ) || ( dataTypeIn == ParameterDataType.Char ) );
					
				case ParameterDataType.Int64:
					return ( ( dataTypeIn == ParameterDataType.Int64 ) || ( dataTypeIn == ParameterDataType.Int32 ) || ( dataTypeIn == ParameterDataType.UInt32 ) || ( dataTypeIn == ParameterDataType.Int16 ) || ( dataTypeIn == ParameterDataType.UInt16 ) || ( dataTypeIn == ParameterDataType.Byte ) || ( dataTypeIn == ParameterDataType.SByte ) || ( dataTypeIn == ParameterDataType.Char ) );
					
				case ParameterDataType.Decimal:
					// Decimal accepts every integral type and Char, but neither Single nor Double.
					// Single and Double below accept every integral type too; Double also accepts
					// Single, but Single does not accept Double.
					return ( ( dataTypeIn == ParameterDataType.Decimal ) || ( dataTypeIn == ParameterDataType.Int64 ) || ( dataTypeIn == ParameterDataType.UInt64 ) || ( dataTypeIn == ParameterDataType.Int32 ) || ( dataTypeIn == ParameterDataType.UInt32 ) || ( dataTypeIn == ParameterDataType.Int16 ) || ( dataTypeIn == ParameterDataType.UInt16 ) || ( dataTypeIn == ParameterDataType.Byte ) || ( dataTypeIn == ParameterDataType.SByte ) || ( dataTypeIn == ParameterDataType.Char ) );
					
				case ParameterDataType.Enum:
					// An Enum target accepts any integral type or Char, but not Enum itself.
					// DataTypeOfValue reports a boxed enum as its underlying integral type, so a
					// boxed enum value passes IsValueAssignable for an Enum target.
					return ( ( dataTypeIn == ParameterDataType.Int64 ) || ( dataTypeIn == ParameterDataType.UInt64 ) || ( dataTypeIn == ParameterDataType.Int32 ) || ( dataTypeIn == ParameterDataType.UInt32 ) || ( dataTypeIn == ParameterDataType.Int16 ) || ( dataTypeIn == ParameterDataType.UInt16 ) || ( dataTypeIn == ParameterDataType.Byte ) || ( dataTypeIn == ParameterDataType.SByte ) || ( dataTypeIn == ParameterDataType.Char ) );
					
				case ParameterDataType.Single:
					return ( ( dataTypeIn == ParameterDataType.Single ) || ( dataTypeIn == ParameterDataType.Int64 ) || ( dataTypeIn == ParameterDataType.UInt64 ) || ( dataTypeIn == ParameterDataType.Int32 ) || ( dataTypeIn == ParameterDataType.UInt32 ) || ( dataTypeIn == ParameterDataType.Int16 ) || ( dataTypeIn == ParameterDataType.UInt16 ) || ( dataTypeIn == ParameterDataType.Byte ) || ( dataTypeIn == ParameterDataType.SByte ) || ( dataTypeIn == ParameterDataType.Char ) );
					
				case ParameterDataType.Double:
					return ( ( dataTypeIn == ParameterDataType.Double ) || ( dataTypeIn == ParameterDataType.Single ) || ( dataTypeIn == ParameterDataType.Int64 ) || ( dataTypeIn == ParameterDataType.UInt64 ) || ( dataTypeIn == ParameterDataType.Int32 ) || ( dataTypeIn == ParameterDataType.UInt32 ) || ( dataTypeIn == ParameterDataType.Int16 ) || ( dataTypeIn == ParameterDataType.UInt16 ) || ( dataTypeIn == ParameterDataType.Byte ) || ( dataTypeIn == ParameterDataType.SByte ) || ( dataTypeIn == ParameterDataType.Char ) );
					
				case ParameterDataType.DateTime:
					return dataTypeIn == ParameterDataType.DateTime;
					
				case ParameterDataType.DateTimeZone:
					return dataTypeIn == ParameterDataType.DateTimeZone;
					
				case ParameterDataType.TimeSpan:
					return dataTypeIn == ParameterDataType.TimeSpan;
					
				case ParameterDataType.String:
					return dataTypeIn == ParameterDataType.String;
					
				case ParameterDataType.Parameter:
					return dataTypeIn == ParameterDataType.Parameter;
					
				case ParameterDataType.Marker:
					return dataTypeIn == ParameterDataType.Marker;
			}
			return false;
		}
		
		
		/// <summary>
		/// Indicates if the specified ParameterDataType is a Date or Time data type
		/// </summary>
		/// <param name="dataType"></param>
		/// <returns></returns>
		public static bool IsDateOrTimeDataType( ParameterDataType dataType )
		{
			return( ( dataType == ParameterDataType.DateTime ) || ( dataType == ParameterDataType.TimeSpan ) || ( dataType == ParameterDataType.DateTimeZone ) );
		}
		
		
		/// <summary>
		/// Indicates if the specified data type is a floating-point type
		/// </summary>
		/// <param name="dataType"></param>
		/// <returns></returns>
		public static bool IsFloatingPointDataType( ParameterDataType dataType )
		{
			// Decimal counts as floating-point here, so this set and IsIntegralDataType do not
			// overlap. Char, Boolean and Enum are in neither set.
			return( ( dataType == ParameterDataType.Single) || ( dataType == ParameterDataType.Double ) || ( dataType == ParameterDataType.Decimal ) );
		}
		
		/// <summary>
		/// Indicates if the specified data type is an integral type
		/// </summary>
		/// <param name="dataType"></param>
		/// <returns></returns>
		public static bool IsIntegralDataType( ParameterDataType dataType )
		{
			return( ( dataType == ParameterDataType.Byte ) || ( dataType == ParameterDataType.SByte ) || ( dataType == ParameterDataType.Int16 ) || ( dataType == ParameterDataType.UInt16 ) || ( dataType == ParameterDataType.Int32 ) || ( dataType == ParameterDataType.UInt32 ) || ( dataType == ParameterDataType.Int64 ) || ( dataType == ParameterDataType.UInt64 ) );
		}
		
		
		/// <summary>
		/// Indicates if a field of one data type can be assigned a value of another type
		/// </summary>
		/// <param name="dataType"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static bool IsValueAssignable( ParameterDataType dataType, Object value )
		{
			// Classifies the value with DataTypeOfValue, then applies the type table.
			// IsValueAssignable(Int64, 5) is true because 5 is boxed as Int32, while
			// IsValueAssignable(Int32, 5L) is false. A null value classifies as None and only an
			// Object target accepts it.
			return IsDataTypeAssignable( dataType, DataTypeOfValue( value ) );
		}
		
		
		/// <summary>
		/// Indicates if a value is within the range of valid values of the specified type
		/// </summary>
		/// <param name="dataType"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		public static bool IsValueInDataTypeRange( ParameterDataType dataType, Object val )
		{
			// Each numeric case converts only to see whether Convert throws; the converted value
			// is discarded. InvalidCastException and OverflowException become false, so Int16 with
			// 40000 gives false. Other exceptions, such as FormatException for a string that is
			// not a number, are not caught and reach the caller. Convert returns the type's
			// default for a null object, so null passes the numeric, Char, Boolean and DateTime
			// checks.
			try
			{
				switch( dataType )
				{
					case ParameterDataType.Object:
						return true;
						
					case ParameterDataType.Boolean:
						Convert.ToBoolean( val );
						return true;
						
					// Fractional values are rounded to the nearest integer before the range test,
					// so 255.4 passes Byte while 255.6 rounds to 256 and fails.
					case ParameterDataType.Byte:
						Convert.ToByte( val );
						return true;
						
					case ParameterDataType.SByte:
						Convert.ToSByte( val );
						return true;
						
					case ParameterDataType.Char:
						Convert.ToChar( val );
						return true;
						
					case ParameterDataType.Int16:
						Convert.ToInt16( val );
						return true;
						
					case ParameterDataType.Int32:
						Convert.ToInt32( val );
						return true;
						
					case ParameterDataType.Int64:
						Convert.ToInt64( val );
						return true;
						
					case ParameterDataType.UInt16:
						Convert.ToUInt16( val );
						return true;
						
					case ParameterDataType.UInt32:
						Convert.ToUInt32( val );
						return true;
						
					case ParameterDataType.UInt64:
						Convert.ToUInt64( val );
						return true;
						
					// Enum is checked against the Int64 range, so any value that Convert.ToInt64
					// accepts counts as in range.
					case ParameterDataType.Enum:
						Convert.ToInt64( val );
						return true;
						
					case ParameterDataType.Single:
						Convert.ToSingle( val );
						return true;
						
					case ParameterDataType.Double:
						Convert.ToDouble( val );
						return true;
						
					case ParameterDataType.Decimal:
						Convert.ToDecimal( val );
						return true;
						
					case ParameterDataType.DateTime:
						Convert.ToDateTime( val );
						return true;

					case ParameterDataType.DateTimeZone:
						// DateTimeZone does not go through Convert: it accepts null or an object
						// whose exact runtime type is DateTimeZone.
						return( ( val == null ) || ( val.GetType() == typeDateTimeZone ) );

					case ParameterDataType.TimeSpan:
						TimeSpan		ts;

						// The TimeSpan check is an unboxing cast, so only a boxed TimeSpan passes.
						// A boxed value of any other type throws InvalidCastException, which the
						// catch below turns into false.
						ts = (TimeSpan)val;
						return true;

					case ParameterDataType.String:
						// String, Parameter and Marker are plain type tests that never throw.
						// None, Array and any value without a case leave the switch and end at
						// false.
						return val is String;
						
					case ParameterDataType.Parameter:
						return val is IParameter;
						
					case ParameterDataType.Marker:
						return val is IParameterMarkerData;
				}
			}
			catch( InvalidCastException )
				{;}
			catch( OverflowException )
				{;}
			return false;
		}
		
		
		/// <summary>
		/// Indicates if a value is within the range of valid values of the specified type
		/// </summary>
		/// <param name="dataType"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		public static bool IsValueInDataTypeRange( ParameterDataType dataType, bool val )
		{
			try
			{
				switch( dataType )
				{
					// A bool fits only the Boolean type; every other target, numeric or not,
					// returns false.
					case ParameterDataType.Boolean:
						return true;
				}
			}
			catch( InvalidCastException )
				{;}
			return false;
		}
		
		
		/// <summary>
		/// Indicates if a value is within the range of valid values of the specified type
		/// </summary>
		/// <param name="dataType"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		public static bool IsValueInDataTypeRange( ParameterDataType dataType, Byte val )
		{
			try
			{
				// A byte lies in 0..255, so every numeric target except SByte holds it without a
				// check. SByte is tested by conversion: 100 fits, while 200 overflows and gives
				// false. Boolean, date, string and reference targets return false.
				switch( dataType )
				{
					case ParameterDataType.SByte:
						Convert.ToSByte( val );
						return true;
						
					case ParameterDataType.Byte:
					case ParameterDataType.Char:
					case ParameterDataType.Int16:
					case ParameterDataType.Int32:
					case ParameterDataType.Int64:
					case ParameterDataType.UInt16:
					case ParameterDataType.UInt32:
					case ParameterDataType.UInt64:
					case ParameterDataType.Enum:
					case ParameterDataType.Single:
					case ParameterDataType.Double:
					case ParameterDataType.Decimal:
						return true;
				}
			}
			catch( InvalidCastException )
				{;}
			catch( OverflowException )
				{;}
			return false;
		}
		
		
		/// <summary>
		/// Indicates if a value is within the range of valid values of the specified type
		/// </summary>
		/// <param name="dataType"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		public static bool IsValueInDataTypeRange( ParameterDataType dataType, Char val )
		{
			try
			{
				switch( dataType )
				{
					// Byte, SByte and Int16 are checked against the value. Every other numeric
					// target is reported as fitting a Char without checking its value.
					case ParameterDataType.Byte:
						// A Char with code 200 passes this Byte test but fails SByte, whose
						// maximum is 127. A Char with code 40000 also fails Int16, whose maximum
						// is 32767.
						return( val <= Byte.MaxValue );

					case ParameterDataType.SByte:
						return( val <= SByte.MaxValue );

					case ParameterDataType.Int16:
						return( val <= Int16.MaxValue );

					case ParameterDataType.Char:
					case ParameterDataType.Int32:
					case ParameterDataType.Int64:
					case ParameterDataType.UInt16:
					case ParameterDataType.UInt32:
					case ParameterDataType.UInt64:
					case ParameterDataType.Enum:
					case ParameterDataType.Single:
					case ParameterDataType.Double:
					case ParameterDataType.Decimal:
						return true;
				}				
			}
			catch( InvalidCastException )
				{;}
			return false;
		}
		
		
		/// <summary>
		/// Indicates if a value is within the range of valid values of the specified type
		/// </summary>
		/// <param name="dataType"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		public static bool IsValueInDataTypeRange( ParameterDataType dataType, Int16 val )
		{
			try
			{
				// Char is tested as UInt16, so it shares the 0..65535 range. For example, -1 fails
				// Char, Byte and UInt16, while 200 fails SByte but passes Byte. Int32, Int64, Enum
				// and the floating targets take every Int16.
				switch( dataType )
				{
					case ParameterDataType.Byte:
						Convert.ToByte( val );
						return true;
						
					case ParameterDataType.SByte:
						Convert.ToSByte( val );
						return true;
						
					case ParameterDataType.Char:
						Convert.ToUInt16( val );
						return true;
						
					case ParameterDataType.Int16:
						return true;
						
					case ParameterDataType.Int32:
						return true;
						
					case ParameterDataType.Int64:
						return true;
						
					case ParameterDataType.UInt16:
						Convert.ToUInt16( val );
						return true;
						
					case ParameterDataType.UInt32:
						// A negative Int16 is out of range for the unsigned targets.
						Convert.ToUInt32( val );
						return true;
						
					case ParameterDataType.UInt64:
						Convert.ToUInt64( val );
						return true;
						
					case ParameterDataType.Enum:
						return true;
						
					case ParameterDataType.Single:
						return true;
						
					case ParameterDataType.Double:
						return true;
						
					case ParameterDataType.Decimal:
						return true;
				}						
			}
			catch( InvalidCastException )
				{;}
			catch( OverflowException )
				{;}
			return false;
		}
		
		
		/// <summary>
		/// Indicates if a value is within the range of valid values of the specified type
		/// </summary>
		/// <param name="dataType"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		public static bool IsValueInDataTypeRange( ParameterDataType dataType, Int32 val )
		{
			try
			{
				// 70000 fails Int16, UInt16 and Char but passes UInt32, UInt64 and Int64. A
				// negative value fails every unsigned target and Char. Enum and the floating
				// targets accept any Int32 without a check.
				switch( dataType )
				{
					case ParameterDataType.Byte:
						Convert.ToByte( val );
						return true;
						
					case ParameterDataType.SByte:
						Convert.ToSByte( val );
						return true;
						
					case ParameterDataType.Char:
						Convert.ToUInt16( val );
						return true;
						
					case ParameterDataType.Int16:
						Convert.ToInt16( val );
						return true;
						
					case ParameterDataType.Int32:
						return true;
						
					case ParameterDataType.Int64:
						return true;
						
					case ParameterDataType.UInt16:
						Convert.ToUInt16( val );
						return true;
						
					case ParameterDataType.UInt32:
						Convert.ToUInt32( val );
						return true;
						
					case ParameterDataType.UInt64:
						Convert.ToUInt64( val );
						return true;
						
					case ParameterDataType.Enum:
						return true;
						
					case ParameterDataType.Single:
						return true;
						
					case ParameterDataType.Double:
						return true;
						
					case ParameterDataType.Decimal:
						return true;
				}						
			}
			catch( InvalidCastException )
				{;}
			catch( OverflowException )
				{;}
			return false;
		}
		
		
		/// <summary>
		/// Indicates if a value is within the range of valid values of the specified type
		/// </summary>
		/// <param name="dataType"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		public static bool IsValueInDataTypeRange( ParameterDataType dataType, Int64 val )
		{
			try
			{
				// 3,000,000,000 passes UInt32 and UInt64 but fails Int32. It also fails Enum,
				// which this overload checks against the Int32 range, while the object overload
				// checks Enum against Int64.
				switch( dataType )
				{
					case ParameterDataType.Byte:
						Convert.ToByte( val );
						return true;
						
					case ParameterDataType.SByte:
						Convert.ToSByte( val );
						return true;
						
					case ParameterDataType.Char:
						Convert.ToUInt16( val );
						return true;
						
					case ParameterDataType.Int16:
						Convert.ToInt16( val );
						return true;
						
					case ParameterDataType.Int32:
						Convert.ToInt32( val );
						return true;
						
					case ParameterDataType.Int64:
						return true;
						
					case ParameterDataType.UInt16:
						Convert.ToUInt16( val );
						return true;
						
					case ParameterDataType.UInt32:
						Convert.ToUInt32( val );
						return true;
						
					case ParameterDataType.UInt64:
						Convert.ToUInt64( val );
						return true;
						
					case ParameterDataType.Enum:
						Convert.ToInt32( val );
						return true;
						
					case ParameterDataType.Single:
						return true;
						
					case ParameterDataType.Double:
						return true;
						
					case ParameterDataType.Decimal:
						return true;
				}						
			}
			catch( InvalidCastException )
				{;}
			catch( OverflowException )
				{;}
			return false;
		}
		
		
		/// <summary>
		/// Indicates if a value is within the range of valid values of the specified type
		/// </summary>
		/// <param name="dataType"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		public static bool IsValueInDataTypeRange( ParameterDataType dataType, Single val )
		{
			try
			{
				// Conversions to integral types round to the nearest integer with ties to even,
				// then range-check. So 2.5f passes Int32 as 2, 255.6f rounds to 256 and fails
				// Byte, and NaN or an infinity throws OverflowException and gives false for every
				// integral target. Single and Double accept any Single.
				switch( dataType )
				{
					case ParameterDataType.Byte:
						Convert.ToByte( val );
						return true;
						
					case ParameterDataType.SByte:
						Convert.ToSByte( val );
						return true;
						
					case ParameterDataType.Char:
						Convert.ToUInt16( val );
						return true;
						
					case ParameterDataType.Int16:
						Convert.ToInt16( val );
						return true;
						
					case ParameterDataType.Int32:
						Convert.ToInt32( val );
						return true;
						
					case ParameterDataType.Int64:
						Convert.ToInt64( val );
						return true;
						
					case ParameterDataType.UInt16:
						Convert.ToUInt16( val );
						return true;
						
					case ParameterDataType.UInt32:
						Convert.ToUInt32( val );
						return true;
						
					case ParameterDataType.UInt64:
						Convert.ToUInt64( val );
						return true;
						
					case ParameterDataType.Enum:
						Convert.ToInt32( val );
						return true;
						
					case ParameterDataType.Single:
						return true;
						
					case ParameterDataType.Double:
						return true;
						
					case ParameterDataType.Decimal:
						decimal		d;
						// The explicit decimal conversion throws OverflowException for NaN, an
						// infinity or a magnitude beyond decimal's range of about 7.9e28, and the
						// catch turns that into false.
						d = (decimal)((Single)val);
						return true;
				}						
			}
			catch( InvalidCastException )
				{;}
			catch( OverflowException )
				{;}
			return false;
		}
		
		
		/// <summary>
		/// Indicates if a value is within the range of valid values of the specified type
		/// </summary>
		/// <param name="dataType"></param>
		/// <param name="val"></param>
		/// <returns></returns>
		public static bool IsValueInDataTypeRange( ParameterDataType dataType, Double val )
		{
			try
			{
				// Follows the Single overload's rules. Integral targets round and then
				// range-check, so 2.5e9 fails Int32 but passes UInt32, UInt64 and Int64.
				switch( dataType )
				{
					case ParameterDataType.Byte:
						Convert.ToByte( val );
						return true;
						
					case ParameterDataType.SByte:
						Convert.ToSByte( val );
						return true;
						
					case ParameterDataType.Char:
						Convert.ToUInt16( val );
						return true;
						
					case ParameterDataType.Int16:
						Convert.ToInt16( val );
						return true;
						
					case ParameterDataType.Int32:
						Convert.ToInt32( val );
						return true;
						
					case ParameterDataType.Int64:
						Convert.ToInt64( val );
						return true;
						
					case ParameterDataType.UInt16:
						Convert.ToUInt16( val );
						return true;
						
					case ParameterDataType.UInt32:
						Convert.ToUInt32( val );
						return true;
						
					case ParameterDataType.UInt64:
						Convert.ToUInt64( val );
						return true;
						
					case ParameterDataType.Enum:
						Convert.ToInt32( val );
						return true;
						
					case ParameterDataType.Single:
						return true;
						
					case ParameterDataType.Double:
						return true;
						
					case ParameterDataType.Decimal:
						decimal		d;
						// As in the Single overload, 1e30 exceeds decimal's range, so the cast
						// throws OverflowException and the result is false.
						d = (decimal)((Double)val);
						return true;
				}						
			}
			catch( InvalidCastException )
				{;}
			catch( OverflowException )
				{;}
			return false;
		}
		
		
		/// <summary>
		/// Indicates the amount of space taken by a value of the given data type
		/// </summary>
		/// <param name="dataType"></param>
		/// <returns></returns>
		public unsafe static int SizeOfDataType( ParameterDataType dataType )
		{
			// Returns byte sizes. Marshal.SizeOf gives the unmanaged, marshalled size of the
			// cached Type. DateTime and DateTimeZone use the sizeof operator, which is why the
			// method is unsafe. Object, String, Parameter and Marker report 0. None, Array and any
			// other type without a case also report 0 through the initial value.
			int	result;
			
			result = 0;
			switch( dataType )
			{
				case ParameterDataType.Boolean:
					// Boolean is fixed at one byte. Marshal.SizeOf on bool reports the four-byte
					// marshalled size instead.
					result = 1;
					break;
					
				case ParameterDataType.Char:
					result = Marshal.SizeOf( typeChar );
					break;
					
				case ParameterDataType.Byte:
					result = Marshal.SizeOf( typeByte );
					break;
					
				case ParameterDataType.SByte:
					result = Marshal.SizeOf( typeSByte );
					break;
					
				case ParameterDataType.Int16:
					result = Marshal.SizeOf( typeInt16 );
					break;
					
				case ParameterDataType.Int32:
					result = Marshal.SizeOf( typeInt32 );
					break;
					
				case ParameterDataType.Int64:
					result = Marshal.SizeOf( typeInt64 );
					break;
					
				case ParameterDataType.UInt16:
					result = Marshal.SizeOf( typeUInt16 );
					break;
					
				case ParameterDataType.UInt32:
					result = Marshal.SizeOf( typeUInt32 );
					break;
					
				case ParameterDataType.UInt64:
					result = Marshal.SizeOf( typeUInt64 );
					break;
					
				case ParameterDataType.Decimal:
					result = Marshal.SizeOf( typeDecimal );
					break;
					
				case ParameterDataType.Enum:
					// Enum is sized as Int32, 4 bytes, in line with the Int32 width used for Enum
					// throughout this class.
					result = Marshal.SizeOf( typeInt32 );
					break;
					
				case ParameterDataType.Single:
					result = Marshal.SizeOf( typeSingle );
					break;
					
				case ParameterDataType.Double:
					result = Marshal.SizeOf( typeDouble );
					break;
					
				case ParameterDataType.DateTime:
					result = sizeof( DateTime );
					break;

				case ParameterDataType.DateTimeZone:
					// sizeof(DateTime) is 8, so this is 8 + 4 + 1 = 13 bytes, a plain sum with no
					// padding added.
					result = sizeof( DateTime ) + sizeof( Int32 ) + sizeof( Byte );
					break;
					
				case ParameterDataType.TimeSpan:
					result = Marshal.SizeOf( typeTimeSpan );
					break;
					
				case ParameterDataType.Object:
					result = 0;
					break;
					
				case ParameterDataType.String:
					result = 0;
					break;
					
				case ParameterDataType.Parameter:
					result = 0;
					break;
					
				case ParameterDataType.Marker:
					result = 0;
					break;
			}
			return result;
		}
		
		
		/// <summary>
		/// Indicates the .NET type corresponding to the specified ParameterDataType
		/// </summary>
		/// <param name="dataType"></param>
		/// <returns></returns>
		public static Type TypeOfDataType( ParameterDataType dataType )
		{
			Type	result;
			
			// Returns one of the cached Type fields, or null for a data type without a case, such
			// as None. Enum maps to typeof(object) rather than to any enum type, and Marker maps
			// to the IParameterMarkerData interface. DataTypeOfType gives Object for both of those
			// Types and for typeof(Array), so Enum, Marker and Array do not round-trip through the
			// two methods.
			result = null;
			switch( dataType )
			{
				case ParameterDataType.Object:
					result = typeObject;
					break;
					
				case ParameterDataType.Boolean:
					result = typeBoolean;
					break;
					
				case ParameterDataType.Char:
					result = typeChar;
					break;
					
				case ParameterDataType.Byte:
					result = typeByte;
					break;

				case ParameterDataType.SByte:
					result = typeSByte;
					break;
					
				case ParameterDataType.Int16:
					result = typeInt16;
					break;
					
				case ParameterDataType.Int32:
					result = typeInt32;
					break;
					
				case ParameterDataType.Int64:
					result = typeInt64;
					break;
					
				case ParameterDataType.UInt16:
					result = typeUInt16;
					break;
					
				case ParameterDataType.UInt32:
					result = typeUInt32;
					break;
					
				case ParameterDataType.UInt64:
					result = typeUInt64;
					break;
					
				case ParameterDataType.Decimal:
					result = typeDecimal;
					break;
					
				case ParameterDataType.Enum:
					result = typeObject;
					break;
					
				case ParameterDataType.Single:
					result = typeSingle;
					break;
					
				case ParameterDataType.Double:
					result = typeDouble;
					break;
					
				case ParameterDataType.DateTime:
					result = typeDateTime;
					break;

				case ParameterDataType.DateTimeZone:
					result = typeDateTimeZone;
					break;

				case ParameterDataType.TimeSpan:
					result = typeTimeSpan;
					break;
					
				case ParameterDataType.String:
					result = typeString;
					break;
					
				case ParameterDataType.Parameter:
					result = typeParameter;
					break;
					
				case ParameterDataType.Marker:
					result = typeParameterMarker;
					break;

				case ParameterDataType.Array:
					result = typeArray;
					break;
			}
			return result;
		}
		
		
		/// <summary>
		/// Indicates the distance between two values -- based on their similarity
		/// </summary>
		/// <param name="dataType"></param>
		/// <param name="value1"></param>
		/// <param name="value2"></param>
		/// <returns>a 'distance' between the 2 values of the specified type </returns>
		public static double Distance( ParameterDataType dataType, Object value1, Object value2 )
		{
			double	result;
			
			// For numeric, Boolean, date and time types the result is value2 minus value1 in that
			// type's own unit, so Int32 values 3 and 10 give 7 and swapping them gives -7. Each
			// value goes through the matching ValueToXxx helper, which throws
			// ArgumentOutOfRangeException when the value cannot be converted, including null. Data
			// types without a case, such as None and Array, return 0.
			result = 0.0;
			switch( dataType )
			{
				case ParameterDataType.Object:
				case ParameterDataType.String:
				case ParameterDataType.Parameter:
				case ParameterDataType.Marker:
					// These types have no numeric difference, so the result is Compare's ordering
					// value. Compare needs value1 to implement IComparable and otherwise reports
					// 'value for distance' in its error message.
					return Compare( dataType, value1, value2, "value for distance" );

					
				case ParameterDataType.Boolean:
					// true counts as 1 and false as 0.
					return( Convert.ToInt32( ValueToBoolean( value2 ) ) - Convert.ToInt32( ValueToBoolean( value1 ) ) );

				// These types are all measured as Int32 differences. A Char is converted to its
				// code, so 'a' and 'c' are 2 apart.
				case ParameterDataType.Char:
				case ParameterDataType.Byte:
				case ParameterDataType.Int16:
				case ParameterDataType.Int32:
				case ParameterDataType.UInt16:
				case ParameterDataType.SByte:
				case ParameterDataType.UInt32:
				{
					int		v1, v2;
					
					v1 = ValueToInt32( value1 );
					v2 = ValueToInt32( value2 );
					return( v2 - v1 );
				}
					
				case ParameterDataType.Int64:
				case ParameterDataType.UInt64:
				{
					long		v1, v2;
					
					// The long difference becomes a double on return, so differences larger than
					// 2^53 are rounded to the nearest representable double.
					v1 = ValueToInt64( value1 );
					v2 = ValueToInt64( value2 );
					return( v2 - v1 );
				}


				case ParameterDataType.Decimal:
				{
					decimal		v1, v2;
					
					v1 = ValueToDecimal( value1 );
					v2 = ValueToDecimal( value2 );
					// The decimal difference is computed exactly and only then converted to
					// double.
					return (double)( (double)( v2 - v1 ) );
				}
					
					
				case ParameterDataType.Enum:
				{
					long		v1, v2;
					
					// ValueToInt64 accepts a boxed enum because its classification is its
					// underlying integral type, so two enum members with values 2 and 5 are 3
					// apart.
					v1 = ValueToInt64( value1 );
					v2 = ValueToInt64( value2 );
					return( v2 - v1 );
				}


				case ParameterDataType.Single:
				case ParameterDataType.Double:
				{
					double	v1, v2;
					
					v1 = ValueToDouble( value1 );
					v2 = ValueToDouble( value2 );
					return( (double)v2 - (double)v1 );
				}
				
					
				case ParameterDataType.DateTime:
				{
					DateTime	d1, d2;
					
					d1 = ValueToDateTime( value1 );
					d2 = ValueToDateTime( value2 );
					
					// ToFileTime counts 100-nanosecond intervals, so two times one second apart
					// give 10,000,000. ToFileTime treats a DateTime that is not UTC as local time
					// and throws ArgumentOutOfRangeException for a time before the file-time
					// epoch.
					return( d2.ToFileTime() - d1.ToFileTime() );
				}


				case ParameterDataType.DateTimeZone:
					// DateTimeZone values get no tick difference; like the reference types, they
					// return Compare's ordering value.
					return Compare( dataType, value1, value2, "value for distance" );

				case ParameterDataType.TimeSpan:
				{
					TimeSpan	d1, d2;
					
					d1 = ValueToTimeSpan( value1 );
					d2 = ValueToTimeSpan( value2 );
					// TimeSpan ticks are also 100 ns each, so spans 1 ms apart give 10,000.
					return( d2.Ticks - d1.Ticks );
				}
			}
			// Reached only for a data type without a case, such as None or Array, and returns 0.
			return result;
		}
		
		
		/// <summary>
		/// Implement comparison for the specified values
		/// </summary>
		/// <param name="dataType"></param>
		/// <param name="value1"></param>
		/// <param name="value2"></param>
		/// <param name="name"></param>
		public static int Compare( ParameterDataType dataType, Object value1, Object value2, String name )
		{
			Int64		v, v2;
			
			// Enum values are compared as Int64, which works for boxed enums and boxed integers
			// alike, so an enum member can be compared with its numeric value. The result here is
			// exactly -1, 0 or 1.
			if( dataType == ParameterDataType.Enum )
			{
				v = Convert.ToInt64( value1 );
				v2 = Convert.ToInt64( value2 );
				if( v < v2 )
					return -1;
				else if( v > v2 )
					return 1;
				else
					return 0;
			}
			IComparable		c;
			
			// Every other type uses value1's CompareTo, so whether value2 is accepted depends on
			// value1's implementation. A null value1, or one without IComparable, throws
			// ArgumentException with name inserted into the message. Only the sign of this result
			// is meaningful.
			c = value1 as IComparable;
			if( c == null )
				throw new ArgumentException( String.Format( "The {0} value must support the IComparable interface", name ) );
			return c.CompareTo( value2 );
		}
		
		
		/// <summary>
		/// Convert a value to a data type
		/// </summary>
		/// <param name="dataType"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static Object ValueToDataType( ParameterDataType dataType, Object value )
		{
			ParameterDataType	valueDataType;
			
			// Classifies the value once, then allows only the source types listed under each
			// target. Any other combination, including a null value for most targets, leaves the
			// switch and returns null rather than throwing, so callers must treat null as "no
			// conversion". Range is not checked first: a listed source that does not fit, such as
			// UInt16 40000 into Int16, makes Convert throw OverflowException, which propagates.
			valueDataType = DataTypeOfValue( value );
			switch( dataType )
			{
				case ParameterDataType.Object:
					// An Object target returns the same reference it was given, with no conversion
					// and no copy.
					return value;
					
				case ParameterDataType.Boolean:
					switch( valueDataType )
					{
						case ParameterDataType.Boolean:
							return value;
							
						case ParameterDataType.Byte:
						case ParameterDataType.SByte:
						case ParameterDataType.Int16:
						case ParameterDataType.UInt16:
						case ParameterDataType.Int32:
						case ParameterDataType.UInt32:
						case ParameterDataType.Int64:
						case ParameterDataType.UInt64:
							// An integral value maps to true only when it equals 1, so 1 gives
							// true while 0, 2 and -1 all give false. Char and the floating types
							// are not listed and yield null.
							return( Convert.ToInt64( value ) == 1 );
					}
					break;
					
				case ParameterDataType.Byte:
					switch( valueDataType )
					{
						case ParameterDataType.Byte:
						case ParameterDataType.SByte:
						case ParameterDataType.Char:
							// Byte and SByte targets accept only Byte, SByte and Char sources. An
							// SByte of -1 into Byte, or a Char above 255, throws
							// OverflowException. The culture argument has no effect on these
							// numeric-to-numeric conversions.
							return Convert.ToByte( value, Thread.CurrentThread.CurrentCulture );
					}
					break;
					
				case ParameterDataType.SByte:
					switch( valueDataType )
					{
						case ParameterDataType.Byte:
						case ParameterDataType.SByte:
						case ParameterDataType.Char:
							return Convert.ToSByte( value, Thread.CurrentThread.CurrentCulture );
					}
					break;
					
				case ParameterDataType.Char:
					switch( valueDataType )
					{
						case ParameterDataType.Char:
							// A Char target accepts only a Char, so the integer 65 yields null
							// here rather than a character.
							return Convert.ToChar( value, Thread.CurrentThread.CurrentCulture );
					}
					break;
					
				case ParameterDataType.Int16:
					switch( valueDataType )
					{
						case ParameterDataType.Int16:
						case ParameterDataType.UInt16:
						case ParameterDataType.Byte:
						case ParameterDataType.SByte:
						case ParameterDataType.Char:
							// A Char source above 32767 or a UInt16 above 32767 overflows Int16
							// and throws.
							return Convert.ToInt16( value, Thread.CurrentThread.CurrentCulture );
					}
					break;
					
				case ParameterDataType.UInt16:
					switch( valueDataType )
					{
						case ParameterDataType.Int16:
						case ParameterDataType.UInt16:
						case ParameterDataType.Byte:
						case ParameterDataType.SByte:
						case ParameterDataType.Char:
							return Convert.ToUInt16( value, Thread.CurrentThread.CurrentCulture );
					}
					break;
					
				case ParameterDataType.Int32:
					switch( valueDataType )
					{
						case ParameterDataType.Int16:
						case ParameterDataType.UInt16:
						case ParameterDataType.Int32:
						case ParameterDataType.UInt32:
						case ParameterDataType.Byte:
						case ParameterDataType.SByte:
						case ParameterDataType.Char:
							// Int64 and UInt64 sources are not listed, so they yield null rather
							// than an overflow, while a UInt32 above Int32.MaxValue is listed and
							// throws OverflowException.
							return Convert.ToInt32( value );
					}
					break;
					
				case ParameterDataType.UInt32:
					switch( valueDataType )
					{
						case ParameterDataType.Int16:
						case ParameterDataType.UInt16:
						case ParameterDataType.Int32:
						case ParameterDataType.UInt32:
						case ParameterDataType.Byte:
						case ParameterDataType.SByte:
						case ParameterDataType.Char:
							return Convert.ToUInt32( value );
					}
					break;
					
				case ParameterDataType.Int64:
					switch( valueDataType )
					{
						case ParameterDataType.Int16:
						case ParameterDataType.UInt16:
						case ParameterDataType.Int32:
						case ParameterDataType.UInt32:
						case ParameterDataType.Int64:
						case ParameterDataType.UInt64:
						case ParameterDataType.Byte:
						case ParameterDataType.SByte:
						case ParameterDataType.Char:
							// A UInt64 above Int64.MaxValue throws OverflowException. In the
							// UInt64 target below, any negative signed source throws the same way.
							return Convert.ToInt64( value );
					}
					break;
					
				case ParameterDataType.UInt64:
					switch( valueDataType )
					{
						case ParameterDataType.Int16:
						case ParameterDataType.UInt16:
						case ParameterDataType.Int32:
						case ParameterDataType.UInt32:
						case ParameterDataType.Int64:
						case ParameterDataType.UInt64:
						case ParameterDataType.Byte:
						case ParameterDataType.SByte:
						case ParameterDataType.Char:
							return Convert.ToUInt64( value );
					}
					break;
					
				case ParameterDataType.Decimal:
					switch( valueDataType )
					{
						case ParameterDataType.Decimal:
						case ParameterDataType.Int64:
						case ParameterDataType.UInt64:
						case ParameterDataType.Int32:
						case ParameterDataType.UInt32:
						case ParameterDataType.Int16:
						case ParameterDataType.UInt16:
						case ParameterDataType.Byte:
						case ParameterDataType.SByte:
						case ParameterDataType.Char:
							// Decimal accepts every integral type and Char. Single and Double are
							// not listed and yield null.
							return Convert.ToDecimal( value );
					}
					break;
					
				case ParameterDataType.Enum:
					switch( valueDataType )
					{
						case ParameterDataType.Int64:
						case ParameterDataType.UInt64:
						case ParameterDataType.Int32:
						case ParameterDataType.UInt32:
						case ParameterDataType.Int16:
						case ParameterDataType.UInt16:
						case ParameterDataType.Byte:
						case ParameterDataType.SByte:
						case ParameterDataType.Char:
							// An Enum target returns the value itself, still boxed as its integral
							// or enum type; no conversion to a specific enum type takes place.
							return value;
					}
					break;
					
				case ParameterDataType.Single:
					switch( valueDataType )
					{
						case ParameterDataType.Single:
						case ParameterDataType.Int64:
						case ParameterDataType.UInt64:
						case ParameterDataType.Int32:
						case ParameterDataType.UInt32:
						case ParameterDataType.Int16:
						case ParameterDataType.UInt16:
						case ParameterDataType.Byte:
						case ParameterDataType.SByte:
						case ParameterDataType.Char:
							// Large integers can lose precision in Single; for example, Int32
							// 16,777,217 becomes 16,777,216. Decimal and Double sources are not
							// listed and yield null.
							return Convert.ToSingle( value );
					}
					break;
					
				case ParameterDataType.Double:
					switch( valueDataType )
					{
						case ParameterDataType.Double:
						case ParameterDataType.Single:
						case ParameterDataType.Int64:
						case ParameterDataType.UInt64:
						case ParameterDataType.Int32:
						case ParameterDataType.UInt32:
						case ParameterDataType.Int16:
						case ParameterDataType.UInt16:
						case ParameterDataType.Byte:
						case ParameterDataType.SByte:
						case ParameterDataType.Char:
							// Double accepts Single and every integral type, but not Decimal.
							return Convert.ToDouble( value );
					}
					break;
					
				case ParameterDataType.DateTime:
					switch( valueDataType )
					{
						case ParameterDataType.DateTime:
							// DateTime, TimeSpan, String and Parameter targets return the same
							// object only when it is already of that kind. There is no parsing or
							// formatting, so a string never becomes a DateTime here.
							return value;
					}
					break;


				case ParameterDataType.DateTimeZone:
					// DateTimeZone is the only target that throws instead of returning null. Null
					// passes through, an object whose exact type is DateTimeZone is returned as it
					// is, and anything else raises InvalidOperationException.
					if( value == null )
						return value;
					if( value.GetType() == typeDateTimeZone )
						return value;
					throw new InvalidOperationException( String.Format( "ParameterUtil.ValueToDataType - the value cannot be converted into a 'DateTimeZone', it is of type: '{0}'", value.GetType().ToString() ) );

				case ParameterDataType.TimeSpan:
					switch( valueDataType )
					{
						case ParameterDataType.TimeSpan:
							return value;
					}
					break;
					
				case ParameterDataType.String:
					switch( valueDataType )
					{
						case ParameterDataType.String:
							return value;
					}
					break;
					
				case ParameterDataType.Parameter:
					switch( valueDataType )
					{
						// A value is classified as Parameter only when its runtime class
						// implements IParameter.
						case ParameterDataType.Parameter:
							return value;
					}
					break;
					
				case ParameterDataType.Marker:
					switch( valueDataType )
					{
						case ParameterDataType.Marker:
							return value;
					}
					break;
			}
			return null;
		}
		
		
		/// <summary>
		/// Convert the specified value to the specified .NET type
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static T ValueToDataType<T>( Object value )
		{
			ParameterDataType		dataType;
			
			// The ParameterDataType comes from T itself, so T = int takes the Int32 path. T =
			// IParameter, being an interface, takes the Object path and gets the value back
			// unchanged. When the non-generic overload returns null and T is a value type, the
			// unboxing cast throws NullReferenceException.
			dataType = DataTypeOfType( typeof( T ) );
			return (T)(ParameterUtil.ValueToDataType( dataType, value ));
		}

		
		/// <summary>
		/// Convert a value to boolean
		/// </summary>
		/// <param name="value"></param>
		public static bool ValueToBoolean( Object value )
		{
			Object		val;
			
			// Every ValueToXxx helper below except ValueToEnum works the same way. ValueToDataType
			// does the type check and conversion, a null result becomes an
			// ArgumentOutOfRangeException that shows the value, and a final Convert call or cast
			// produces the return type. A null input therefore always throws in these helpers.
			val = ValueToDataType( ParameterDataType.Boolean, value );
			if( val == null )
			{
				throw new ArgumentOutOfRangeException( "value", String.Format( "Value '{0}' cannot be converted into a Boolean", value ) );
			}
			return Convert.ToBoolean( val );
		}


		/// <summary>
		/// Convert a value to byte
		/// </summary>
		/// <param name="value"></param>
		public static byte ValueToByte( Object value )
		{
			Object		val;
			
			val = ValueToDataType( ParameterDataType.Byte, value );
			if( val == null )
			{
				throw new ArgumentOutOfRangeException( "value", String.Format( "Value '{0}' cannot be converted into a Byte", value ) );
			}
			// The value is already a boxed Byte at this point, so the NumberFormat provider has no
			// effect on the result.
			return Convert.ToByte( val, CultureInfo.CurrentCulture.NumberFormat );
		}
		
		
		/// <summary>
		/// Convert a value to Int16
		/// </summary>
		/// <param name="value"></param>
		public static Int16 ValueToInt16( Object value )
		{
			Object		val;
			
			val = ValueToDataType( ParameterDataType.Int16, value );
			if( val == null )
			{
				throw new ArgumentOutOfRangeException( "value", String.Format( "Value '{0}' cannot be converted into an Int16", value ) );
			}
			return Convert.ToInt16( val, CultureInfo.CurrentCulture.NumberFormat );
		}
		
		
		/// <summary>
		/// Convert a value to Int32
		/// </summary>
		/// <param name="value"></param>
		public static Int32 ValueToInt32( Object value )
		{
			Object		val;
			
			val = ValueToDataType( ParameterDataType.Int32, value );
			if( val == null )
			{
				throw new ArgumentOutOfRangeException( "value", String.Format( "Value '{0}' cannot be converted into an Int32", value ) );
			}
			// Char sources are accepted, so 'A' yields 65. Int64 inputs are not listed for Int32
			// and throw here even when small.
			return Convert.ToInt32( val );
		}
		
		
		/// <summary>
		/// Convert a value to Int64
		/// </summary>
		/// <param name="value"></param>
		public static Int64 ValueToInt64( Object value )
		{
			Object		val;
			
			val = ValueToDataType( ParameterDataType.Int64, value );
			if( val == null )
			{
				throw new ArgumentOutOfRangeException( "value", String.Format( "Value '{0}' cannot be converted into an Int64", value ) );
			}
			// A boxed enum is accepted because it classifies as its underlying integral type, and
			// Convert.ToInt64 reads its numeric value.
			return Convert.ToInt64( val );
		}
		
		
		/// <summary>
		/// Convert a value to Decimal
		/// </summary>
		/// <param name="value"></param>
		public static decimal ValueToDecimal( Object value )
		{
			Object		val;
			
			val = ValueToDataType( ParameterDataType.Decimal, value );
			if( val == null )
			{
				throw new ArgumentOutOfRangeException( "value", String.Format( "Value '{0}' cannot be converted into a Decimal", value ) );
			}
			// Only integral, Char and Decimal inputs are accepted, so a Double such as 1.5 throws
			// ArgumentOutOfRangeException here.
			return Convert.ToDecimal( val );
		}


		/// <summary>
		/// Convert a value to Enum
		/// </summary>
		/// <param name="value"></param>
		public static Object ValueToEnum( Object value )
		{
			// Unlike the other helpers, this returns ValueToDataType's result directly, so an
			// unconvertible or null value comes back as null instead of throwing.
			return ValueToDataType( ParameterDataType.Enum, value );
		}
		
		
		/// <summary>
		/// Convert a value to Single
		/// </summary>
		/// <param name="value"></param>
		public static Single ValueToSingle( Object value )
		{
			Object		val;
			
			val = ValueToDataType( ParameterDataType.Single, value );
			if( val == null )
			{
				throw new ArgumentOutOfRangeException( "value", String.Format( "Value '{0}' cannot be converted into a Single", value ) );
			}
			// A Double input is not listed for the Single target, so ValueToSingle(1.5) throws,
			// while ValueToSingle(1.5f) succeeds.
			return Convert.ToSingle( val );
		}
		
		
		/// <summary>
		/// Convert a value to Double
		/// </summary>
		/// <param name="value"></param>
		public static Double ValueToDouble( Object value )
		{
			Object		val;
			
			val = ValueToDataType( ParameterDataType.Double, value );
			if( val == null )
			{
				throw new ArgumentOutOfRangeException( "value", String.Format( "Value '{0}' cannot be converted into a Double", value ) );
			}
			return Convert.ToDouble( val );
		}
		
		
		/// <summary>
		/// Convert a value to DateTime
		/// </summary>
		/// <param name="value"></param>
		public static DateTime ValueToDateTime( Object value )
		{
			Object		val;
			
			val = ValueToDataType( ParameterDataType.DateTime, value );
			if( val == null )
			{
				throw new ArgumentOutOfRangeException( "value", String.Format( "Value '{0}' cannot be converted into a DateTime", value ) );
			}
			// Only an existing DateTime is accepted; strings and numbers throw.
			return Convert.ToDateTime( val );
		}
		
		
		/// <summary>
		/// Convert a value to TimeSpan
		/// </summary>
		/// <param name="value"></param>
		public static TimeSpan ValueToTimeSpan( Object value )
		{
			Object		val;
			
			val = ValueToDataType( ParameterDataType.TimeSpan, value );
			if( val == null )
			{
				throw new ArgumentOutOfRangeException( "value", String.Format( "Value '{0}' cannot be converted into a TimeSpan", value ) );
			}
			// The result is unboxed directly, because ValueToDataType only returns a value that is
			// already a boxed TimeSpan.
			return (TimeSpan)val;
		}


		/// <summary>
		/// Convert a value to String
		/// </summary>
		/// <param name="value"></param>
		public static string ValueToString( Object value )
		{
			Object		val;
			
			val = ValueToDataType( ParameterDataType.String, value );
			if( val == null )
			{
				throw new ArgumentOutOfRangeException( "value", String.Format( "Value '{0}' cannot be converted into a String", value ) );
			}
			// Only existing strings pass; other values are not formatted, so ValueToString(5)
			// throws ArgumentOutOfRangeException.
			return Convert.ToString( val );
		}


		/// <summary>
		/// Convert an array of values to be of a given data type
		/// </summary>
		/// <param name="dataType"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static Object ValueVectorToDataType( ParameterDataType dataType, Object value )
		{
			Object[]	valueO;
			bool[]		valueB;
			byte[]		valueF;
			sbyte[]		valueE;
			char[]		valueC;
			Int16[]		valueI;
			UInt16[]	valueU;
			Int32[]		valueJ;
			UInt32[]	valueK;
			Int64[]		valueL;
			UInt64[]	valueM;
			decimal[]	valueN;
			Single[]	valueSi;
			Double[]	valueD;
			DateTime[]	valueDT;
			DateTimeZone[]	valueDTZ;
			TimeSpan[]	valueTS;
			String[]	valueS;
			IParameter[]	valueP;
			Type		valueType;
			Array		valueArray;
			int			i, imax;
						
			// Builds a new array whose element type matches dataType, converting element by
			// element through ValueToDataType. A null input gives null, and a non-array input
			// throws the exception built by ErrorUtility.Argument. An empty array gives an empty
			// result. Elements are read with Array.GetValue(int), which throws ArgumentException
			// for a multidimensional array. An element with no conversion path comes back as null,
			// and the unboxing cast then throws NullReferenceException, so one bad element aborts
			// the whole conversion.
			if( value == null )
				return null;
			valueType = value.GetType();
			if( !valueType.IsArray )
				throw ErrorUtility.Argument( "value", "{0} - 'value' must be an array - actual type is: '{1}'", "ParameterUtil.ValueVectorToDataType", valueType.FullName );
			valueArray = (Array)value;
			switch( dataType )
			{
				case ParameterDataType.Object:
					// imax is assigned inside the size expression and reused as the loop bound. An
					// element that implements ICloneable is replaced by whatever its Clone
					// returns; other elements are stored as they are.
					valueO = new Object[imax = valueArray.Length];
					for( i = 0; i < imax; i++ )
					{
						Object		val;
						ICloneable	cloneable;
						
						val = ValueToDataType( dataType, valueArray.GetValue( i ) );
						cloneable = val as ICloneable;
						if( cloneable != null )
							val = cloneable.Clone();
						// The second call with the Object target returns val unchanged.
						valueO[i] = ValueToDataType( dataType, val );
					}
					return valueO;
					
				case ParameterDataType.Boolean:
					valueB = new Boolean[imax = valueArray.Length];
					for( i = 0; i < imax; i++ )
					{
						// Integral elements convert too, so int[] {1, 0, 2} becomes bool[] {true,
						// false, false}.
						valueB[i] = (Boolean)ValueToDataType( dataType, valueArray.GetValue( i ) );
					}
					return valueB;
					
				case ParameterDataType.Byte:
					valueF = new Byte[imax = valueArray.Length];
					for( i = 0; i < imax; i++ )
					{
						// Each cast here unboxes a value that the matching Convert.ToXxx call or
						// pass-through already produced as exactly that type, so the cast succeeds
						// whenever a conversion exists.
						valueF[i] = (Byte)ValueToDataType( dataType, valueArray.GetValue( i ) );
					}
					return valueF;
					
				case ParameterDataType.SByte:
					valueE = new SByte[imax = valueArray.Length];
					for( i = 0; i < imax; i++ )
					{
						valueE[i] = (SByte)ValueToDataType( dataType, valueArray.GetValue( i ) );
					}
					return valueE;
					
				case ParameterDataType.Char:
					valueC = new Char[imax = valueArray.Length];
					for( i = 0; i < imax; i++ )
					{
						valueC[i] = (Char)ValueToDataType( dataType, valueArray.GetValue( i ) );
					}
					return valueC;
					
				case ParameterDataType.Int16:
					valueI = new Int16[imax = valueArray.Length];
					for( i = 0; i < imax; i++ )
					{
						valueI[i] = (Int16)ValueToDataType( dataType, valueArray.GetValue( i ) );
					}
					return valueI;
					
				case ParameterDataType.UInt16:
					valueU = new UInt16[imax = valueArray.Length];
					for( i = 0; i < imax; i++ )
					{
						valueU[i] = (UInt16)ValueToDataType( dataType, valueArray.GetValue( i ) );
					}
					return valueU;
					
				case ParameterDataType.Int32:
					valueJ = new Int32[imax = valueArray.Length];
					for( i = 0; i < imax; i++ )
					{
						valueJ[i] = (Int32)ValueToDataType( dataType, valueArray.GetValue( i ) );
					}
					return valueJ;
					
				case ParameterDataType.UInt32:
					valueK = new UInt32[imax = valueArray.Length];
					for( i = 0; i < imax; i++ )
					{
						valueK[i] = (UInt32)ValueToDataType( dataType, valueArray.GetValue( i ) );
					}
					return valueK;
					
				case ParameterDataType.Int64:
					valueL = new Int64[imax = valueArray.Length];
					for( i = 0; i < imax; i++ )
					{
						valueL[i] = (Int64)ValueToDataType( dataType, valueArray.GetValue( i ) );
					}
					return valueL;
					
				case ParameterDataType.UInt64:
					valueM = new UInt64[imax = valueArray.Length];
					for( i = 0; i < imax; i++ )
					{
						valueM[i] = (UInt64)ValueToDataType( dataType, valueArray.GetValue( i ) );
					}
					return valueM;
					
				case ParameterDataType.Decimal:
					valueN = new Decimal[imax = valueArray.Length];
					for( i = 0; i < imax; i++ )
					{
						valueN[i] = (Decimal)ValueToDataType( dataType, valueArray.GetValue( i ) );
					}
					return valueN;
					
				case ParameterDataType.Enum:
					// Enum produces an object[] rather than a typed array, holding the boxed
					// integral values as ValueToDataType returned them; Marker below does the
					// same.
					valueO = new Object[imax = valueArray.Length];
					for( i = 0; i < imax; i++ )
					{
						valueO[i] = ValueToDataType( dataType, valueArray.GetValue( i ) );
					}
					return valueO;
					
				case ParameterDataType.Single:
					valueSi = new Single[imax = valueArray.Length];
					for( i = 0; i < imax; i++ )
					{
						valueSi[i] = (Single)ValueToDataType( dataType, valueArray.GetValue( i ) );
					}
					return valueSi;
					
				case ParameterDataType.Double:
					valueD = new Double[imax = valueArray.Length];
					for( i = 0; i < imax; i++ )
					{
						valueD[i] = (Double)ValueToDataType( dataType, valueArray.GetValue( i ) );
					}
					return valueD;
					
				case ParameterDataType.DateTime:
					valueDT = new DateTime[imax = valueArray.Length];
					for( i = 0; i < imax; i++ )
					{
						valueDT[i] = (DateTime)ValueToDataType( dataType, valueArray.GetValue( i ) );
					}
					return valueDT;
					
				case ParameterDataType.DateTimeZone:
					valueDTZ = new DateTimeZone[imax = valueArray.Length];
					for( i = 0; i < imax; i++ )
					{
						DateTimeZone		dateTimeZone;
						
						// Each element is replaced by its Clone() result. Clone is called directly
						// on the element, so every element must be non-null.
						dateTimeZone = (DateTimeZone)ValueToDataType( dataType, valueArray.GetValue( i ) );
						valueDTZ[i] = (DateTimeZone)dateTimeZone.Clone();
					}
					return valueDTZ;
					
				case ParameterDataType.TimeSpan:
					valueTS = new TimeSpan[imax = valueArray.Length];
					for( i = 0; i < imax; i++ )
					{
						valueTS[i] = (TimeSpan)ValueToDataType( dataType, valueArray.GetValue( i ) );
					}
					return valueTS;
					
				case ParameterDataType.String:
					valueS = new String[imax = valueArray.Length];
					for( i = 0; i < imax; i++ )
					{
						valueS[i] = (String)ValueToDataType( dataType, valueArray.GetValue( i ) );
					}
					return valueS;
					
				case ParameterDataType.Parameter:
					valueP = new IParameter[imax = valueArray.Length];
					for( i = 0; i < imax; i++ )
					{
						// Elements must belong to classes that implement IParameter; any other
						// element yields null in its slot.
						valueP[i] = (IParameter)ValueToDataType( dataType, valueArray.GetValue( i ) );
					}
					return valueP;
					
				case ParameterDataType.Marker:
					valueO = new Object[imax = valueArray.Length];
					for( i = 0; i < imax; i++ )
					{
						valueO[i] = ValueToDataType( dataType, valueArray.GetValue( i ) );
					}
					return valueO;
			}
			// Data types without a case, such as None and Array, return null.
			return null;
		}
		
		
		/// <summary>
		/// Convert an array of values to be of a given data type
		/// </summary>
		/// <param name="dataType"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public static T[] ValueVectorToDataType<T>( Object value )
		{
			Type		valueType;
			Array		valueArray;
			int			i, imax;
			ParameterDataType	dataType;
			T[]			result;
			
			// A null input gives null. Unlike the non-generic overload, the conversion path is
			// chosen from T rather than passed in.
			if( value == null )
				return null;
			valueType = value.GetType();
			if( !valueType.IsArray )
				throw ErrorUtility.Argument( "value", "{0} - 'value' must be an array - actual type is: '{1}'", "ParameterUtil.ValueVectorToDataType<T>", valueType.FullName );
			// Rank is checked explicitly here, so a multidimensional array fails with a clear
			// message before any element is read.
			if( valueType.GetArrayRank() != 1 )
				throw ErrorUtility.Argument( "value", "{0} - 'value' must be a one-dimensional array - actual type is: '{1}' (with rank: '{2}')", "ParameterUtil.ValueVectorToDataType<T>", valueType.FullName, valueType.GetArrayRank() );
			Type	dataType2 = typeof( T );
			// When the element type is already T, the input array itself is returned, not a copy,
			// so the caller and the source share it.
			if( valueType.GetElementType() == dataType2 )
				return (T[])value;
			valueArray = (Array)value;
			imax = valueArray.Length;
			result = new T[imax];
			// T is classified with DataTypeOfType, so T = IParameter takes the Object path with
			// cloning, while a class implementing IParameter takes the Parameter path.
			dataType = ParameterUtil.DataTypeOfType( dataType2 );
			switch( dataType )
			{
				case ParameterDataType.Object:
					for( i = 0; i < imax; i++ )
					{
						Object		val;
						ICloneable	cloneable;
						
						val = ValueToDataType( dataType, valueArray.GetValue( i ) );
						cloneable = val as ICloneable;
						if( cloneable != null )
							val = cloneable.Clone();
						// On the Object path the cast to T must succeed for every element, so an
						// element of another type throws InvalidCastException.
						result[i] = (T)ValueToDataType( dataType, val );
					}
					break;
					
				case ParameterDataType.Boolean:
				case ParameterDataType.Byte:
				case ParameterDataType.SByte:
				case ParameterDataType.Char:
				case ParameterDataType.Int16:
				case ParameterDataType.UInt16:
				case ParameterDataType.Int32:
				case ParameterDataType.UInt32:
				case ParameterDataType.Int64:
				case ParameterDataType.UInt64:
				case ParameterDataType.Decimal:
				case ParameterDataType.Enum:
				case ParameterDataType.Single:
				case ParameterDataType.Double:
				case ParameterDataType.DateTime:
				case ParameterDataType.TimeSpan:
				case ParameterDataType.String:
					for( i = 0; i < imax; i++ )
					{
						// The converted value has exactly the CLR type that DataTypeOfType derived
						// from T, so the cast to T succeeds whenever a conversion exists. A null
						// result for a value-type T throws NullReferenceException.
						result[i] = (T)ValueToDataType( dataType, valueArray.GetValue( i ) );
					}
					break;
					
				case ParameterDataType.DateTimeZone:
					for( i = 0; i < imax; i++ )
					{
						DateTimeZone		dateTimeZone;
						
						dateTimeZone = (DateTimeZone)ValueToDataType( dataType, valueArray.GetValue( i ) );
						// As in the non-generic overload, each element is replaced by its Clone()
						// result, so every element must be non-null.
						result[i] = (T)((object)dateTimeZone.Clone());
					}
					break;
					
				case ParameterDataType.Parameter:
					for( i = 0; i < imax; i++ )
					{
						result[i] = (T)ValueToDataType( dataType, valueArray.GetValue( i ) );
					}
					break;
					
				case ParameterDataType.Marker:
					for( i = 0; i < imax; i++ )
					{
						result[i] = (T)ValueToDataType( dataType, valueArray.GetValue( i ) );
					}
					break;
					
				default:
					// Reached for types that classify as None, such as T = IntPtr.
					return null;
			}
			return result;
		}
		
		
		/// <summary>
		/// Returns the default value for the specified type
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public static T DefaultValue<T>()
		{
			// Gives null for reference types and the zero-filled value for value types, for
			// example 0 for int.
			return default( T );
		}
		
		
		/// <summary>
		/// Indicates a "unit" value for the specified data type
		/// </summary>
		/// <param name="dataType"></param>
		/// <returns></returns>
		public static object UnitValueForDataType( ParameterDataType dataType )
		{
			// Gives the value 1 in each type. For DateTime and TimeSpan that is a single tick, for
			// Boolean it is true and for String it is the empty string. Object, Parameter and
			// Marker give null, and types without a case, such as None and Array, throw
			// InvalidOperationException.
			switch( dataType )
			{
				case ParameterDataType.Object:
					return null;
					
				case ParameterDataType.Boolean:
					return true;
					
				case ParameterDataType.Char:
					return (Char)1;
					
				case ParameterDataType.Byte:
					return (Byte)1;

				case ParameterDataType.SByte:
					return (SByte)1;
					
				case ParameterDataType.Int16:
					return (Int16)1;
					
				case ParameterDataType.UInt16:
					return (UInt16)1;
					
				case ParameterDataType.Int32:
					return (Int32)1;
					
				case ParameterDataType.UInt32:
					return (UInt32)1;
					
				case ParameterDataType.Int64:
					return (Int64)1;
					
				case ParameterDataType.UInt64:
					return (UInt64)1;
					
				case ParameterDataType.Decimal:
					return (Decimal)1;
					
				case ParameterDataType.Enum:
					// Enum gets a boxed Int32 1, not a member of any enum type.
					return (Int32)1;
					
				case ParameterDataType.Single:
					return (Single)1;
					
				case ParameterDataType.Double:
					return (Double)1;
					
				case ParameterDataType.DateTime:
					return new DateTime( 1L );

				case ParameterDataType.DateTimeZone:
					// The current time zone and daylight-saving flag are read on every call, so
					// two calls return equal values only if those properties return the same
					// results.
					return new DateTimeZone( new DateTime( 1L ), BKTimeZone.CurrentTimeZone, BKTimeZone.DaylightSavingsActive );
					
				case ParameterDataType.TimeSpan:
					return new TimeSpan( 1L );
					
				case ParameterDataType.String:
					return "";
					
				case ParameterDataType.Parameter:
					return null;
					
				case ParameterDataType.Marker:
					return null;
			}
			throw new InvalidOperationException( String.Format( "ParameterUtil.UnitValueForDataType - Unknown data type: {0}", dataType ) );
		}
		
		
		/// <summary>
		/// Indicates a "zero" value for the specified data type
		/// </summary>
		/// <param name="dataType"></param>
		/// <returns></returns>
		public static object ZeroValueForDataType( ParameterDataType dataType )
		{
			// Mirrors UnitValueForDataType with zeros. Char gives '\0', DateTime gives tick 0,
			// TimeSpan gives TimeSpan.Zero and String gives String.Empty. The same types give null
			// or throw as in UnitValueForDataType.
			switch( dataType )
			{
				case ParameterDataType.Object:
					return null;
					
				case ParameterDataType.Boolean:
					return false;
					
				case ParameterDataType.Char:
					return '\0';
					
				case ParameterDataType.Byte:
					return (Byte)0;

				case ParameterDataType.SByte:
					return (SByte)0;
					
				case ParameterDataType.Int16:
					return (Int16)0;
					
				case ParameterDataType.UInt16:
					return (UInt16)0;
					
				case ParameterDataType.Int32:
					return (Int32)0;
					
				case ParameterDataType.UInt32:
					return (UInt32)0;
					
				case ParameterDataType.Int64:
					return (Int64)0;
					
				case ParameterDataType.UInt64:
					return (UInt64)0;
					
				case ParameterDataType.Decimal:
					return (Decimal)0;
					
				case ParameterDataType.Enum:
					return (Int32)0;
					
				case ParameterDataType.Single:
					return (Single)0;
					
				case ParameterDataType.Double:
					return (Double)0;
					
				case ParameterDataType.DateTime:
					return new DateTime( 0L );

				case ParameterDataType.DateTimeZone:
					return new DateTimeZone( new DateTime( 0L ), BKTimeZone.CurrentTimeZone, BKTimeZone.DaylightSavingsActive );
					
				case ParameterDataType.TimeSpan:
					return TimeSpan.Zero;
					
				case ParameterDataType.String:
					return String.Empty;
					
				case ParameterDataType.Parameter:
					return null;
					
				case ParameterDataType.Marker:
					return null;
			}
			throw new InvalidOperationException( String.Format( "ParameterUtil.ZeroValueForDataType - Unknown data type: {0}", dataType ) );
		}
		
		
		/// <summary>
		/// Indicates if 2 parameters which are not considered "Equal" are still "equal where it matters" (they perform in the same manner, albeit with different names and semantics perhaps)
		/// </summary>
		/// <param name="param1"></param>
		/// <param name="param2"></param>
		/// <returns></returns>
		public static bool EqualsImportant( IParameter param1, IParameter param2 )
		{
			// Both parameters are required; a missing one throws the exception built by
			// ErrorUtility.NullArgument.
			if( param1 == null )
				throw ErrorUtility.NullArgument( "param1", "ParameterUtil.EqualsImportant" );
			if( param2 == null )
				throw ErrorUtility.NullArgument( "param2", "ParameterUtil.EqualsImportant" );

			// The checks run from strictest to most lenient. First plain Equals, then Equals after
			// param1's Id, LocalName, Description and Access are copied onto a clone of param2,
			// then a position-by-position value-domain check, and finally Equals on two clones
			// with emptied value domains and aligned reference values.
			if( param1.Equals( param2 ) )
				return true;

			IParameter		param2Copy;

			// ReadWrite is written before the identity fields are copied and param1's Access is
			// written last, so the clone ends with param1's Access whatever access it started
			// with.
			param2Copy = (IParameter)((ICloneable)param2).Clone();
			param2Copy.Access = ParameterAccess.ReadWrite;
			param2Copy.Id = param1.Id;
			param2Copy.LocalName = param1.LocalName;
			param2Copy.Description = param1.Description;
			param2Copy.Access = param1.Access;

			if( param1.Equals( param2Copy ) )
				return true;
			IValueDomain	vd1, vd2;

			vd1 = param1.ValueDomain;
			vd2 = param2Copy.ValueDomain;

			// Exactly one of the two value domains is null, so the parameters differ. When both
			// are null, there are no elements to compare.
			if( ( vd1 == null ) && ( vd2 != null ) )
				return false;
			if( ( vd1 != null ) && ( vd2 == null ) )
				return false;

			// Counts are compared only when vd1 is non-null. After the two checks above, vd2 is
			// then non-null as well.
			if( ( vd1 != null ) && ( vd1.Elements.Count != vd2.Elements.Count ) )
				return false;

			int					iElement;
			IValueDomainElement	elem1, elem2;
			IValueDomainList	vdList1, vdList2;
			int					i;
	
			iElement = 0;
			// The elements are paired by position. An element pair that is not Equal still counts
			// as a match when both are lists of the same non-negative Size whose values are equal
			// one by one. Any other unequal pair is a mismatch.
			if( vd1 != null )
			foreach( IValueDomainElement element in vd1.Elements )
			{
				elem1 = element;
				// elem2 is fetched with the running index, which stays in range because both
				// Elements collections have the same Count.
				elem2 = vd2.Elements[iElement++];
				if( !elem1.Equals( elem2 ) )
				{
					vdList1 = elem1 as IValueDomainList;
					if( vdList1 != null )
					{
						// A list whose Size is negative counts as a mismatch straight away.
						if( vdList1.Size < 0 )
							return false;
						vdList2 = elem2 as IValueDomainList;
						if( vdList2 == null )
							return false;
						if( vdList1.Size != vdList2.Size )
							return false;
						for( i = 0; i < vdList1.Size; i++ )
						{
							// Object.Equals treats two null list values as equal and a null paired
							// with a non-null value as unequal.
							if( !Object.Equals( vdList1.ListValue( i ), vdList2.ListValue( i ) ) )
								return false;
						}
					}
					else
						return false;
				}
			}

			IParameter		param1Copy;
			Type			param1Type;

			// Both copies are set to ReadWrite and then have their value-domain elements cleared,
			// because the value domains were already compared above and should not decide the
			// final Equals.
			param1Copy = (IParameter)((ICloneable)param1).Clone();
			param1Copy.Access = ParameterAccess.ReadWrite;
			param2Copy.Access = ParameterAccess.ReadWrite;

			if( param1Copy.ValueDomain != null )
				param1Copy.ValueDomain.Elements.Clear();
			if( param2Copy.ValueDomain != null )
				param2Copy.ValueDomain.Elements.Clear();

			param1Type = param1Copy.Type;
			// Only for reference or interface parameter types: values, defaults and undefined
			// values that are Object.Equals but are distinct references are set to the same
			// reference on param2Copy, so the final Equals sees identical instances. Value-type
			// parameters skip this step.
			if( param1Type.IsClass || param1Type.IsInterface )
			{
				if( ( param1Copy.Value != param2Copy.Value ) && ( Object.Equals( param1Copy.Value, param2Copy.Value ) ) )
					param2Copy.Value = param1Copy.Value;
				if( ( param1Copy.DefaultValue != param2Copy.DefaultValue ) && ( Object.Equals( param1Copy.DefaultValue, param2Copy.DefaultValue ) ) )
				{
					param2Copy.DefaultValue = null; // fire the no change events and then...
					param2Copy.DefaultValue = param1Copy.DefaultValue;
				}
				if( ( param1Copy.UndefinedValue != param2Copy.UndefinedValue ) && ( Object.Equals( param1Copy.UndefinedValue, param2Copy.UndefinedValue ) ) )
				{
					param2Copy.UndefinedValue = null;

					// fire the no change events and then...
					param2Copy.UndefinedValue = param1Copy.UndefinedValue;
				}
			}
			// The answer now comes from Equals on the two adjusted copies.
			return param1Copy.Equals( param2Copy );
		}
		
		
		/// <summary>
		/// Is this event handler appropriate for cases where a parameter must always be defined -- not have a DataType of NotSet
		/// </summary>
		public static readonly ParameterBeforeChangeEventHandler	ParameterEnsureDefinedHandler = new ParameterBeforeChangeEventHandler( Parameter_EnsureDefined );


		/// <summary>
		/// Is this event handler appropriate for cases where a value change must fail
		/// </summary>
		public static readonly ParameterBeforeChangeEventHandler ParameterNoValueChangeHandler = new ParameterBeforeChangeEventHandler( Parameter_NoValueChange );


		/// <summary>
		/// Unit value in 100 ns
		/// </summary>
		public static readonly IUnit Unit100ns = UnitFactory.Factory.CreateUnit( "100 ns" );
		

		/// <summary>
		/// Indicates the Boolean Type
		/// </summary>
		public static readonly Type				typeBoolean = typeof(Boolean);
		
		
		/// <summary>
		/// Indicates the Byte Type
		/// </summary>
		public static readonly Type				typeByte = typeof(Byte);
		
		
		/// <summary>
		/// Indicates the SByte Type
		/// </summary>
		public static readonly Type				typeSByte = typeof(SByte);
		
		
		/// <summary>
		/// Indicates the Char Type
		/// </summary>
		public static readonly Type				typeChar = typeof(Char);
		
		
		/// <summary>
		/// Indicates the DateTime Type
		/// </summary>
		public static readonly Type					typeDateTime = typeof(DateTime);

		/// <summary>
		/// Indicates the DateTimeZone type
		/// </summary>
		public static readonly Type					typeDateTimeZone = typeof(DateTimeZone);
		
		
		/// <summary>
		/// Indicates the Decimal Type
		/// </summary>
		public static readonly Type				typeDecimal = typeof(Decimal);
		
		
		/// <summary>
		/// Indicates the Double Type
		/// </summary>
		public static readonly Type				typeDouble = typeof(Double);
		
		
		/// <summary>
		/// Indicates the Int16 Type
		/// </summary>
		public static readonly Type				typeInt16 = typeof(Int16);
		
		
		/// <summary>
		/// Indicates the Int32 Type
		/// </summary>
		public static readonly Type				typeInt32 = typeof(Int32);
		
		
		/// <summary>
		/// Indicates the Int64 Type
		/// </summary>
		public static readonly Type				typeInt64 = typeof(Int64);

		
		/// <summary>
		/// Indicates the UInt16 Type
		/// </summary>
		public static readonly Type				typeUInt16 = typeof(UInt16);
		
		
		/// <summary>
		/// Indicates the UInt32 Type
		/// </summary>
		public static readonly Type				typeUInt32 = typeof(UInt32);
		
		
		/// <summary>
		/// Indicates the UInt64 Type
		/// </summary>
		public static readonly Type				typeUInt64 = typeof(UInt64);
		

		/// <summary>
		/// Indicates the Object Type
		/// </summary>
		public static readonly Type				typeObject = typeof(object);
		
		
		/// <summary>
		/// Indicates the Parameter Type
		/// </summary>
		public static readonly Type				typeParameter = typeof(IParameter);
		
		
		/// <summary>
		/// Indicates the Parameter Marker Type
		/// </summary>
		public static readonly Type				typeParameterMarker = typeof(IParameterMarkerData);
		
		
		/// <summary>
		/// Indicates the Single Type
		/// </summary>
		public static readonly Type				typeSingle = typeof(Single);
		
		
		/// <summary>
		/// Indicates the String Type
		/// </summary>
		public static readonly Type				typeString = typeof(String);
		
		
		/// <summary>
		/// Indicates the TimeSpan Type
		/// </summary>
		public static readonly Type				typeTimeSpan = typeof(TimeSpan);


		/// <summary>
		/// Indicates the Array Type
		/// </summary>
		public static readonly Type				typeArray = typeof(Array);
		
		
		/// <summary>
		/// Indicates a Boolean[] Type
		/// </summary>
		public static readonly Type typeVectorBoolean = typeof( bool[] );

		
		/// <summary>
		/// Indicates a Double[] Type
		/// </summary>
		public static readonly Type typeVectorDouble = typeof( double[] );

		
		/// <summary>
		/// Indicates an Int16[] Type
		/// </summary>
		public static readonly Type typeVectorInt16 = typeof( Int16[] );

		
		/// <summary>
		/// Indicates an Int32[] Type
		/// </summary>
		public static readonly Type typeVectorInt32 = typeof( Int32[] );

		
		/// <summary>
		/// Indicates an Int64[] Type
		/// </summary>
		public static readonly Type typeVectorInt64 = typeof( Int64[] );
		
		
		/// <summary>
		/// Indicates a Single[] Type
		/// </summary>
		public static readonly Type typeVectorSingle = typeof( Single[] );
		
		
		/// <summary>
		/// Indicates an object[] Type
		/// </summary>
		public static readonly Type typeVectorObject = typeof( object[] );
		
		
		/// <summary>
		/// Indicates a String[] Type
		/// </summary>
		public static readonly Type typeVectorString = typeof( String[] );
		
		
		/// <summary>
		/// Indicates a TimeHistoryRecordBoolean type
		/// </summary>
		public static readonly Type typeTimeHistoryRecordBoolean = typeof( TimeHistoryRecordBoolean );
		
		
		/// <summary>
		/// Indicates a TimeHistoryRecordInt16 type
		/// </summary>
		public static readonly Type typeTimeHistoryRecordInt16 = typeof( TimeHistoryRecordInt16 );
		
		
		/// <summary>
		/// Indicates a TimeHistoryRecordInt32 type
		/// </summary>
		public static readonly Type typeTimeHistoryRecordInt32 = typeof( TimeHistoryRecordInt32 );
		
		
		/// <summary>
		/// Indicates a TimeHistoryRecordDateTime type
		/// </summary>
		public static readonly Type typeTimeHistoryRecordDateTime = typeof( TimeHistoryRecordDateTime );

		/// <summary>
		/// Indicates a TimeHistoryRecordDateTimeZone type
		/// </summary>
		public static readonly Type typeTimeHistoryRecordDateTimeZone = typeof( TimeHistoryRecordDateTimeZone );
		
		
		/// <summary>
		/// Indicates a TimeHistoryRecordSingle type
		/// </summary>
		public static readonly Type typeTimeHistoryRecordSingle = typeof( TimeHistoryRecordSingle );
		
		
		/// <summary>
		/// Indicates a TimeHistoryRecordDouble type
		/// </summary>
		public static readonly Type typeTimeHistoryRecordDouble = typeof( TimeHistoryRecordDouble );
		
		
		/// <summary>
		/// Indicates a TimeHistoryRecordTimeSpan type
		/// </summary>
		public static readonly Type typeTimeHistoryRecordTimeSpan = typeof( TimeHistoryRecordTimeSpan );
		
		
		/// <summary>
		/// Indicates a TimeHistoryRecordMarker type
		/// </summary>
		public static readonly Type typeTimeHistoryRecordMarker = typeof( TimeHistoryRecordMarker );
		
		
		/// <summary>
		/// Indicates a TimeHistoryRecordVectorInt16 type
		/// </summary>
		public static readonly Type typeTimeHistoryRecordVectorInt16 = typeof( TimeHistoryRecordVectorInt16 );
		
		
		/// <summary>
		/// Indicates a TimeHistoryRecordVectorInt32 type
		/// </summary>
		public static readonly Type typeTimeHistoryRecordVectorInt32 = typeof( TimeHistoryRecordVectorInt32 );
		
		
		private static void Parameter_EnsureDefined( object sender, ParameterBeforeChangeEventArgs e )
		{
			// Acts only on before-change notifications for the Value part; changes to other parts
			// pass through. The change is vetoed by setting e.Fail when the parameter has neither
			// AlwaysUpdate nor Undefined set, and a warning naming the parameter is logged first.
			if( e.Part == ParameterChange.Value )
			{
				IParameter	parameter;
				
				// The sender must be an IParameter; any other sender throws InvalidCastException.
				parameter = (IParameter)sender;
				if( !parameter.AlwaysUpdate && !parameter.Undefined )
				{
					// LogIf receives the Warning level together with the message, which is
					// formatted with the invariant culture so it reads the same whatever the
					// current culture is.
					logger.LogIf( TraceLevel.Warning, String.Format( CultureInfo.InvariantCulture, "PrototypeUtility.Parameter_EnsureDefined - the parameter: '{0}' must not become 'Undefined'", parameter.Name ) );
					e.Fail = true;
				}
			}
		}


		private static void Parameter_NoValueChange( object sender, ParameterBeforeChangeEventArgs e )
		{
			// Vetoes every change to Value or DefaultValue and logs a warning each time; changes
			// to other parts go through. ParameterNoValueChangeHandler holds a single shared
			// delegate for this method.
			if( ( e.Part == ParameterChange.Value ) || ( e.Part == ParameterChange.DefaultValue ) )
			{
				IParameter		parameter;

				parameter = (IParameter)sender;
				logger.LogIf( TraceLevel.Warning, String.Format( CultureInfo.InvariantCulture, "ParameterUtility.Parameter_NoValueChange - value of the parameter: '{0}' must not be changed", parameter.Name ) );
				e.Fail = true;
			}
		}		
		
		
		/// <summary>
		/// Indicates the logger to use
		/// </summary>
		private static Logger		logger = Logger.Create( typeof( ParameterUtil ) );
	}
}
