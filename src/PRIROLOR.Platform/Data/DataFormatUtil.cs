/*
 * Maps DataType values to their byte sizes and parses type names back into DataType values. Both
 * methods throw ArgumentOutOfRangeException for input they do not handle, so any returned value is
 * one of the cases listed here.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace PRIROLOR.Platform.Data
{
	/// <summary>
	/// Data Format utilities
	/// </summary>
	// ProgId required by e.g. the BKToolNoIR.dll
	[ProgId("BKPlatform.DataFormatUtil")]
	[Guid("325A5A90-F8DC-4fff-AA1C-8BEA5C6D7169")]
	[Description("Data Format utilities")]
	[ClassInterface(ClassInterfaceType.None)]
	public static class DataFormatUtil
	{
		/// <summary>
		/// Gets the size in bytes of a given DataType enum value.
		/// </summary>
		public static int SizeOfDataType(DataType dataType)
		{
			// Undefined has no case, so it falls to default and throws, even though ParseDataType
			// accepts "Undefined".
			switch( dataType )
			{
				case DataType.Object:
				{
					// Object has no fixed size, so asking for it fails instead of returning a
					// guessed number.
					throw new NotImplementedException("DataType.Object not implemented");
				}
				case DataType.Short:
				{
					return 2;
				}
				case DataType.Int:
				{
					return 4;
				}
				case DataType.Long:
				{
					return 8;
				}
				case DataType.Float:
				{
					return 4;
				}
				case DataType.Double:
				{
					return 8;
				}
				// Each complex type is twice its real counterpart, for example ComplexInt = 2 × 4
				// = 8 bytes.
				case DataType.ComplexInt:
				{
					return 8;
				}
				case DataType.ComplexLong:
				{
					return 16;
				}
				case DataType.ComplexFloat:
				{
					return 8;
				}
				case DataType.ComplexDouble:
				{
					return 16;
				}
				case DataType.TimeSpan:
				{
					return 8;
				}
				case DataType.Boolean:
				{
					return 1;
				}
				case DataType.DateTime:
				{
					return 8;
				}
				case DataType.DateTimeZone:
				{
					return 13;
				}
				case DataType.Byte:
				{
					return 1;
				}
				// A zero size sets String apart from every fixed-size type above.
				case DataType.String:
				{
					return 0;
				}
				default:
				{
					throw new ArgumentOutOfRangeException( "dataType", "Datatype '" + dataType.ToString() + "' unknown" );
				}
			}
		}

		/// <summary>
		/// Parses the text into a DataType enum value
		/// </summary>
		public static DataType ParseDataType( String text )
		{
			// Matching is exact and case-sensitive, so "int" throws where "Int" succeeds; a null
			// text also reaches default.
			switch (text)
			{
				case "Undefined": return DataType.Undefined;
				case "Object": return DataType.Object;
				case "Short": return DataType.Short;
				case "Int": return DataType.Int;
				case "Long": return DataType.Long;
				case "Float": return DataType.Float;
				case "Double": return DataType.Double;
				case "ComplexInt": return DataType.ComplexInt;
				case "ComplexLong": return DataType.ComplexLong;
				case "ComplexFloat": return DataType.ComplexFloat;
				case "ComplexDouble": return DataType.ComplexDouble;
				case "TimeSpan": return DataType.TimeSpan;
				case "Boolean": return DataType.Boolean;
				case "DateTime": return DataType.DateTime;
				case "DateTimeZone": return DataType.DateTimeZone;
				case "Byte": return DataType.Byte;
				case "String": return DataType.String;
				default: throw new ArgumentOutOfRangeException( "text", "Datatype '" + text + "' unknown" );
			}
		}
	}
}
