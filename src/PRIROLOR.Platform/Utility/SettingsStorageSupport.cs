using System;
using System.Globalization;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// SettingsStorageSupport provides a number of support methods that are used
	/// primarily by the SettingsStorage implementations.
	/// The methods perform conversions between the various types supported by
	/// the Setting class and the supporting string based types needed by the
	/// storage back-end.
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class SettingsStorageSupport
	{
		/// <summary>
		/// Don't use this constructor. Use the static methods directly
		/// </summary>
		private SettingsStorageSupport()
		{
		}

		/// <summary>
		/// Converts the specified Boolean value to a string representation.
		/// </summary>
		/// <param name="value">The Boolean value to convert.</param>
		/// <returns>The string representation of the specified value.</returns>
		public static string BooleanToString( bool value )
		{
			// InvariantCulture keeps the stored text independent of the machine's regional
			// settings, so the value reads back the same on any host.
			return value.ToString( CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Converts the given typeName into the corresponding Type.
		/// The typeName can either be a simple type name like "Int32" or "Double"
		/// or it can be a fully qualified name to a user defined type like
		/// "My.Company.Name+MyType".
		/// </summary>
		/// <param name="typeName">The name of the type to find</param>
		/// <returns>The specified type</returns>
		public static System.Type GetTypeFromName( string typeName )
		{
			System.Type typeResult;
			// Known primitive names map to the cached ParameterUtil types so the stored name stays
			// short; this list must match the one in GetTypeName or a round trip changes the name.
			switch ( typeName )
			{
				case "Boolean":
					typeResult = ParameterUtil.typeBoolean;
					break;
				case "Char":
					typeResult = ParameterUtil.typeChar;
					break;
				case "Byte":
					typeResult = ParameterUtil.typeByte;
					break;
				case "Int16":
					typeResult = ParameterUtil.typeInt16;
					break;
				case "Int32":
					typeResult = ParameterUtil.typeInt32;
					break;
				case "Int64":
					typeResult = ParameterUtil.typeInt64;
					break;
				case "Decimal":
					typeResult = ParameterUtil.typeDecimal;
					break;
				case "Single":
					typeResult = ParameterUtil.typeSingle;
					break;
				case "Double":
					typeResult = ParameterUtil.typeDouble;
					break;
				case "DateTime":
					typeResult = ParameterUtil.typeDateTime;
					break;
				case "TimeSpan":
					typeResult = ParameterUtil.typeTimeSpan;
					break;
				case "String":
					typeResult = ParameterUtil.typeString;
					break;
				case "Object":
					typeResult = ParameterUtil.typeObject;
					break;
				default:
					// Any other name goes to Type.GetType, which returns null when the type cannot
					// be resolved, so callers may receive null rather than an exception.
					typeResult = System.Type.GetType(typeName);
					break;
			}

			return typeResult;
		}

		/// <summary>
		/// GetTypeName provides a string representation of the given type.
		/// If the type represents one of Visual Studio's preset types it is
		/// discoded to the corresponding name string. For a user type, the
		/// FullName of the type is returned.
		/// </summary>
		/// <param name="type">The type to transform into its string representation</param>
		/// <returns>The name of the type</returns>
		public static string GetTypeName( System.Type type )
		{
			string typeName = null;
			if ( type == ParameterUtil.typeBoolean )
				typeName = "Boolean";
			else if ( type == ParameterUtil.typeChar )
				typeName = "Char";
			else if ( type == ParameterUtil.typeByte )
				typeName = "Byte";
			else if ( type == ParameterUtil.typeInt16 )
				typeName = "Int16";
			else if ( type == ParameterUtil.typeInt32 )
				typeName = "Int32";
			else if ( type == ParameterUtil.typeInt64 )
				typeName = "Int64";
			else if ( type == ParameterUtil.typeDecimal )
				typeName = "Decimal";
			else if ( type == ParameterUtil.typeSingle )
				typeName = "Single";
			else if ( type == ParameterUtil.typeDouble )
				typeName = "Double";
			else if ( type == ParameterUtil.typeDateTime )
				typeName = "DateTime";
			else if ( type == ParameterUtil.typeTimeSpan )
				typeName = "TimeSpan";
			else if ( type == ParameterUtil.typeString )
				typeName = "String";
			else if ( type == ParameterUtil.typeObject )
				typeName = "Object";
			else
			{
				// User types are written by FullName, without the assembly, so reading them back
				// through GetTypeFromName relies on Type.GetType resolving the bare name.
				typeName = type.FullName;
			}

			return typeName;
		}

		/// <summary>
		/// Converts the specified 32-bit signed integer to its
		/// string representation.
		/// </summary>
		/// <param name="value">The 32-bit signed integer to convert.</param>
		/// <returns>
		/// The string representation of the specified 32-bit signed integer.
		/// </returns>
		public static string Int32ToString( int value )
		{
			return value.ToString( CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Converts the specified value from its storage representation to its value representation,
		/// i.e. the representation in which the value is used. The saved type is used as an intermediate
		/// step impacting both the storage and the type conversion.
		/// </summary>
		/// <param name="storageValue">The storage value to convert from</param>
		/// <param name="storageType">The type of the storage representation, e.g. System.String</param>
		/// <param name="savedType">The type of the value when it is stored</param>
		/// <param name="setting">
		/// The setter contains the type of the value representation. 
		/// Type conversion is performed on the value represention if necessary.
		/// </param>
		/// <returns>The converted value in value representation</returns>
		public static object StorageToValue( object storageValue, Type storageType, Type savedType, ISetting setting )
		{
			if ( setting == null )
				throw new System.ArgumentNullException( "setting", "SettingsStorageSupport.StorageToValue - the 'setting' must not be 'null'" );
			if ( storageType == null )
				throw new System.ArgumentNullException( "storageType", "SettingsStorageSupport.StorageToValue - the 'storageType' must not be 'null'" );

			// Currently, storageType must be System.String
			if ( storageType != ParameterUtil.typeString )
				throw new System.ArgumentException( string.Format( System.Globalization.CultureInfo.InvariantCulture, "SettingsStorageSupport.StorageToValue - the 'storageType' must be 'string' (specified type is: '{0}')", storageType.Name ) );

			Type valueType = setting.Type;

			// With no saved type recorded, the value is assumed to have been saved in its own
			// type, so the saved-to-value step is skipped.
			if ( savedType == null )
				savedType = valueType;

			// Handle null value
			if ( storageValue == null )
				return null;

			// No conversion is supported collections directly
			// It only supports Arrays
			if ( valueType == storageType )
				return storageValue;

			object savedValue = null;
			object resultValue = null;

			// To saved value
			if ( storageType != savedType )
			{
				// Only rank 0 (scalar) and rank 1 (one-dimensional array) are converted; any other
				// rank leaves savedValue null and the method returns null.
				switch ( setting.Rank )
				{
					case 0:
						savedValue = StorageToSavedValue(
							storageValue, storageType, savedType, setting );
						break;
					case 1:
						if ( !( storageValue is System.Array ) )
							throw new System.ArgumentException( string.Format( System.Globalization.CultureInfo.InvariantCulture, "SettingsStorageSupport.StorageToValue - the 'storageValue' must be an 'array' (specified type is: '{0}')", storageValue.GetType().Name ) );

						Array storageValues = (Array)storageValue;
						if ( storageValues.Rank != 1 )
							throw new System.ArgumentException( string.Format( System.Globalization.CultureInfo.InvariantCulture, "SettingsStorageSupport.StorageToValue - the 'storageValue' must be an one-dimensional 'array' (actual dimension is: '{0}')", storageValues.Rank ) );

						int l = storageValues.Length;
						// Elements are collected into an object[] rather than an array of the
						// saved type, so the result is never a typed array.
						object[] values = new object[l];
						for ( int i = 0; i < l; i++ )
						{
							values[i] = StorageToSavedValue(
								storageValues.GetValue( i ), storageType, savedType, setting );
						}

						savedValue = values;
						break;
					default:
						break;
				}
			}
			else
				savedValue = storageValue;

			// To value
			if ( savedType != valueType )
			{
				switch ( setting.Rank )
				{
					case 0:
						resultValue = SavedValueToValue( savedValue, savedType, setting );
						break;
					case 1:
						// This checks the runtime value, so a rank 1 setting needs
						// savedValue to be an array to pass this step.
						if ( !( savedValue is System.Array ) )
							throw new System.ArgumentException( string.Format( System.Globalization.CultureInfo.InvariantCulture, "SettingsStorageSupport.StorageToValue - the 'savedValue' must be an 'array' (specified type is: '{0}')", savedValue.GetType().Name ) );

						Array savedValues = (Array)savedValue;
						if ( savedValues.Rank != 1 )
							throw new System.ArgumentException( string.Format( System.Globalization.CultureInfo.InvariantCulture, "SettingsStorageSupport.StorageToValue - the 'savedValue' must be an one-dimensional 'array' (actual dimension is: '{0}')", savedValues.Rank ) );

						int l = savedValues.Length;
						object[] values = new object[l];
						for ( int i = 0; i < l; i++ )
						{
							values[i] = SavedValueToValue(
								savedValues.GetValue( i ), savedType, setting );
						}
						resultValue = values;
						break;
					default:
						break;
				}
			}
			else
				resultValue = savedValue;

			// The result is null for a null storage value and for an unsupported rank; callers
			// cannot tell these cases apart.
			return resultValue;
		}

		/// <summary>
		/// Converts the specified value from its storage representation to its saved representation.
		/// </summary>
		/// <param name="storageValue">The storage value to convert from</param>
		/// <param name="storageType">The type of the storage representation, e.g. System.String</param>
		/// <param name="savedType">The type of the saved representation</param>
		/// <param name="rank">Determines rank of the stored value</param>
		/// <returns>The converted value in value representation</returns>
		public static object StorageToValue( object storageValue, Type storageType, Type savedType, int rank )
		{
			if ( storageType == null )
				throw new ArgumentNullException( "storageType", "SettingsStorageSupport.StorageToValue - the 'storageType' must not be 'null'" );

			// Currently, storageType must be System.String
			if ( storageType != ParameterUtil.typeString )
				throw new System.ArgumentException( string.Format( System.Globalization.CultureInfo.InvariantCulture, "SettingsStorageSupport.StorageToValue - the 'storageType' must be 'string' (specified type is: '{0}')", storageType.Name ) );
			if ( savedType == null )
				throw new ArgumentNullException( "savedType", "SettingsStorageSupport.StorageToValue - the 'savedType' must not be 'null'" );
			// Rank 0 converts a single value and rank 1 converts each element of a one-dimensional
			// array; higher ranks return null.
			if ( rank < 0 )
				throw new ArgumentOutOfRangeException( "SettingsStorageSupport.StorageToValue - 'rank' must not non-negative" );

			// Handle null value
			if ( storageValue == null )
				return null;

			object savedValue = null;

			switch ( rank )
			{
				case 0:
					savedValue = StorageToSavedValue( storageValue, storageType, savedType );
					break;
				case 1:
					if ( !( storageValue is System.Array ) )
						throw new System.ArgumentException( string.Format( System.Globalization.CultureInfo.InvariantCulture, "SettingsStorageSupport.StorageToValue - the 'storageValue' must be an 'array' (specified type is: '{0}')", storageValue.GetType().Name ) );

					Array storageValues = (Array)storageValue;
					if ( storageValues.Rank != 1 )
						throw new System.ArgumentException( string.Format( System.Globalization.CultureInfo.InvariantCulture, "SettingsStorageSupport.StorageToValue - the 'storageValue' must be an one-dimensional 'array' (actual dimension is: '{0}')", storageValues.Rank ) );

					int l = storageValues.Length;
					object[] values = new object[l];
					for ( int i = 0; i < l; i++ )
					{
						values[i] = StorageToSavedValue( storageValues.GetValue( i ), storageType, savedType );
					}

					savedValue = values;
					break;
				default:
					savedValue = null;
					break;
			}

			return savedValue;
		}

		/// <summary>
		/// Converts the specified string into a Boolean value.
		/// </summary>
		/// <param name="storageValue">The string value to convert.</param>
		/// <returns>
		/// true if the specified string is equal to, ignoring case, or can be converted
		/// to one or more nonzero numbers; otherwise, false.
		/// </returns>
		public static bool StringToBoolean( string storageValue )
		{
			if ( storageValue == null )
				throw new System.ArgumentNullException( "storageValue", "SettingsStorageSupport.StringToBoolean - the 'storageValue' must not be 'null'" );

			// bool.Parse accepts only "True" or "False" in any case, with surrounding white space;
			// digits such as "1" throw a FormatException.
			return bool.Parse( storageValue );
		}

		/// <summary>
		/// Converts the specified string representation of a number into
		/// its 32-bit signed integer equivalent.
		/// </summary>
		/// <param name="storageValue">The string representing the number to convert.</param>
		/// <returns>
		/// The 32-bit signed integer equivalent of the number contained in s.
		/// </returns>
		public static int StringToInt32( string storageValue )
		{
			if ( storageValue == null )
				throw new System.ArgumentNullException( "storageValue", "SettingsStorageSupport.StringToInt32 - the 'storageValue' must not be 'null'" );

			// NumberStyles.Number allows thousands separators and a decimal point, so "1,000"
			// parses as 1000, while a value such as "1.5" with a nonzero fraction throws.
			return int.Parse( storageValue, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Converts the given string into a Type. Uses GetTypeName to perform the conversion.
		/// </summary>
		/// <param name="storageValue">The string to convert to a Type.</param>
		/// <returns>The Type corresponding to the string</returns>
		public static System.Type StringToType( string storageValue )
		{
			if ( storageValue == null )
				throw new System.ArgumentNullException( "storageValue", "SettingsStorageSupport.StringToType - the 'storageValue' must not be 'null'" );

			return GetTypeFromName( storageValue );
		}

		/// <summary>
		/// Converts the specified version string to a Version.
		/// </summary>
		/// <param name="storageValue">
		/// The version string to convert.
		/// </param>
		/// <returns>
		/// A Version that is equivalent to the specified version string.
		/// </returns>
		public static System.Version StringToVersion( string storageValue )
		{
			if ( storageValue == null )
				throw new System.ArgumentNullException( "storageValue", "SettingsStorageSupport.StringToVersion - the 'storageValue' must not be 'null'" );

			return new System.Version( storageValue );
		}

		/// <summary>
		/// Converts the specified value from its value representation, i.e. the representation
		/// in which the value is used, to its storage representation.
		/// The saved value type is used as intermediate value type. The type conversion is performed on the saved value type.
		/// </summary>
		/// <param name="setting">The setting containing the value representation and the type of the value. E.g. System.Int64</param>
		/// <param name="storageType">The type of the storage representation, e.g. System.String</param>
		/// <returns>The converted value in storage representation</returns>
		/// <exception cref="ArgumentNullException">Thrown if the 'setting' is 'null'</exception>
		/// <exception cref="ArgumentNullException">Thrown if the 'storageType' is 'null'</exception>
		/// <exception cref="InvalidCastException">Thrown if the type conversion cannot be performed</exception>
		public static object ValueToStorage( ISetting setting, Type storageType )
		{
			if ( setting == null )
				throw new System.ArgumentNullException( "setting", "SettingsStorageSupport.ValueToStorage - the 'setting' must not be 'null'" );
			if ( storageType == null )
				throw new System.ArgumentNullException( "storageType", "SettingsStorageSupport.ValueToStorage - the 'storageType' must not be 'null'" );

			// Currently, storageType must be System.String
			if ( storageType != ParameterUtil.typeString )
				throw new System.ArgumentException( string.Format( System.Globalization.CultureInfo.InvariantCulture, "SettingsStorageSupport.ValueToStorage - the 'storageType' must be 'string' (specified type is: '{0}')", storageType.Name ) );

			// No conversion is supported Collections directly
			// It only supports Array.
			object value = setting.Value;
			object storageValue = null;
			// A null setting value is stored as null and no conversion is tried.
			if ( value == null )
				return null;

			Type valueType = setting.Type;

			// Type conversion is performed if needed
			if ( valueType != storageType )
			{
				switch ( setting.Rank )
				{
					case 0:
						storageValue = ValueToStorage( setting, storageType, valueType, value );
						break;
					case 1:
						if ( !( value is System.Array ) )
							throw new System.ArgumentException( string.Format( System.Globalization.CultureInfo.InvariantCulture, "SettingsStorageSupport.ValueToStorage - the 'value' must be an 'array' (actual type is: '{0}')", value.GetType().Name ) );

						Array values = (Array)value;
						if ( values.Rank != 1 )
							throw new System.ArgumentException( string.Format( System.Globalization.CultureInfo.InvariantCulture, "SettingsStorageSupport.ValueToStorage - the 'value' must be an one-dimensional 'array' (actual dimension is: '{0}')", values.Rank ) );

						int l = values.Length;
						string[] strings = new string[l];
						for ( int i = 0; i < l; i++ )
						{
							// Each element is converted on its own with the setting's element
							// type, so every element must come back as a string for the cast to
							// hold.
							strings[i] = (string)ValueToStorage( setting, storageType, valueType,
								values.GetValue( i ) );
						}
						storageValue = strings;
						break;
					default:
						break;
				}
			}
			else
				storageValue = value;
			return storageValue;
		}

		/// <summary>
		/// Converts the specified type to a string representation.
		/// </summary>
		/// <param name="type">The type to convert.</param>
		/// <returns>The string representation of the specified value.</returns>
		public static string TypeToString( System.Type type )
		{
			if ( type == null )
				throw new System.ArgumentNullException( "type", "SettingsStorageSupport.TypeToString - the 'type' must not be 'null'" );

			return GetTypeName( type );
		}

		/// <summary>
		/// Converts the specified Version to its equivalent string representation.
		/// </summary>
		/// <param name="version">The Version to convert.</param>
		/// <returns>The string representation of the specified Version.</returns>
		public static string VersionToString( System.Version version )
		{
			if ( version == null )
				throw new System.ArgumentNullException( "version", "SettingsStorageSupport.VersionToString - the 'version' must not be 'null'" );

			return version.ToString( 2 );
		}

		/// <summary>
		/// Converts the specified value from its saved representation to its value representation, i.e.
		/// the representation in which the value is used. The setter contains the value type.
		/// The savedType gives the type of the saved value. Type conversion is performed if necessary.
		/// </summary>
		/// <param name="savedValue">The saved value as a value</param>
		/// <param name="savedType">The type of value when it was saved</param>
		/// <param name="setting">The setting contains the value type.</param>
		/// <returns>The converted value</returns>
		public static object SavedValueToValue( object savedValue, Type savedType, ISetting setting )
		{
			if ( setting == null )
				throw new ArgumentNullException( "setting", "SettingsStorageSupport.SavedValueToValue - the 'setting' must not be 'null'" );

			Type valueType = setting.Type;
			object resultValue = null;

			// A registered converter wins over IConvertible; a converter that returns null hands
			// the value on to the IConvertible fallback below.
			ISettingTypeConvertible converter = setting.TypeConverters[savedType, valueType];
			if ( converter != null )
				resultValue = converter.Convert( savedValue );

			if ( resultValue == null )
			{
				System.IConvertible conv = savedValue as System.IConvertible;
				if ( conv != null )
				{
					object result = null;
					try
					{
						result = conv.ToType( valueType, CultureInfo.InvariantCulture );
					}
					catch ( System.SystemException )
					{ }

					if ( result != null )
						resultValue = result;
				}
			}

			// savedValue.ToString() throws NullReferenceException if a null saved value reaches
			// this point.
			if ( resultValue == null )
				throw new ArgumentException( string.Format( CultureInfo.InvariantCulture, "SettingsStorageSupport.SavedValueToValue - could not convert the saved type: '{0}' to the setting type: '{1}' for the saved settings value: '{2}' belonging to setting: '{3}'", savedType.Name, valueType.Name, savedValue.ToString(), setting.Name ) );

			return resultValue;
		}

		/// <summary>
		/// Converts the specified value from its storage representation to its saved representation.
		/// </summary>
		/// <param name="storageValue">The storage value to convert from</param>
		/// <param name="storageType">The type of the storage representation, e.g. System.String</param>
		/// <param name="savedType">The type of the value when it is saved</param>
		/// <param name="setting">The setting to which the value belongs</param>
		/// <returns>The converted value in the saved representation type</returns>
		public static object StorageToSavedValue( object storageValue, Type storageType, Type savedType, ISetting setting )
		{
			if ( setting == null )
				throw new ArgumentNullException( "setting", "SettingsStorageSupport.StorageToSavedValue - the 'setting' must not be 'null'" );
			if ( storageType == null )
				throw new ArgumentNullException( "storageType", "SettingsStorageSupport.StorageToSavedValue - the 'storageType' must not be 'null'" );

			// Currently, storageType must be System.String
			if ( storageType != ParameterUtil.typeString )
				throw new System.ArgumentException( string.Format( System.Globalization.CultureInfo.InvariantCulture, "SettingsStorageSupport.StorageToSavedValue - the 'storageType' must be 'string' (specified type is: '{0}')", storageType.Name ) );

			object resultValue = null;

			// Explicit conversions
			if ( resultValue == null )
			{
				// DateTime and TimeSpan are stored as tick counts, the reverse of ValueToStorage;
				// 630 seconds are stored as "6300000000".
				if ( savedType == ParameterUtil.typeDateTime )
					resultValue = new DateTime( long.Parse( (string)storageValue, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture ) );
				else if ( savedType == ParameterUtil.typeTimeSpan )
					resultValue = new TimeSpan( long.Parse( (string)storageValue, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture ) );
			}

			// Use the setting's TypeConverters to convert to the saved type
			if ( resultValue == null )
			{
				// The setting's converters are looked up by the exact (from, to) type pair, so a
				// converter registered for a base type does not match.
				ISettingTypeConvertible converter = setting.TypeConverters[storageType, savedType];
				if ( converter != null )
					resultValue = converter.Convert( storageValue );
			}

			// Try using IConvertible.ToType to convert to the saved type
			if ( resultValue == null )
			{
				System.IConvertible conv = storageValue as System.IConvertible;
				if ( conv != null )
				{
					object result = null;
					try
					{
						result = conv.ToType( savedType, CultureInfo.InvariantCulture );
					}
					catch ( System.SystemException )
					{ }

					if ( result != null )
						resultValue = result;
				}
			}

			// Did we succeed?
			if ( resultValue == null )
				throw new ArgumentException( string.Format( CultureInfo.InvariantCulture, "SettingsStorageSupport.StorageToSavedValue - could not convert the storage type: '{0}' to the saved type: '{1}' for the stored settings value: '{2}' belonging to setting: '{3}'", storageType.Name, savedType.Name, storageValue.ToString(), setting.Name ) );

			return resultValue;
		}

		/// <summary>
		/// Converts the specified value from its storage representation to its saved representation.
		/// </summary>
		/// <param name="storageValue">The storage value to convert from</param>
		/// <param name="storageType">The type of the storage representation, e.g. System.String</param>
		/// <param name="savedType">The type of the saved representation</param>
		/// <returns>The converted value in value representation</returns>
		public static object StorageToSavedValue( object storageValue, Type storageType, Type savedType )
		{
			if ( storageType == null )
				throw new ArgumentNullException( "storageType", "SettingsStorageSupport.StorageToSavedValue - the 'storageType' must not be 'null'" );

			// Currently, storageType must be System.String
			if ( storageType != ParameterUtil.typeString )
				throw new System.ArgumentException( string.Format( System.Globalization.CultureInfo.InvariantCulture, "SettingsStorageSupport.StorageToSavedValue - the 'storageType' must be 'string' (specified type is: '{0}')", storageType.Name ) );

			// Unlike the overload taking a setting, this one tries IConvertible first and has no
			// converters, and it only handles DateTime ticks explicitly, not TimeSpan.
			object result = null;

			// Try using IConvertible.ToType to convert to the saved type
			if ( result == null )
			{
				System.IConvertible conv = storageValue as System.IConvertible;
				if ( conv != null )
				{
					object tmpResult = null;
					try
					{
						tmpResult = conv.ToType( savedType, CultureInfo.InvariantCulture );
					}
					catch ( System.SystemException )
					{ }

					if ( tmpResult != null )
						result = tmpResult;
				}
			}

			// Explicit conversions
			if ( result == null )
			{
				if ( savedType == ParameterUtil.typeDateTime )
					result = new DateTime( long.Parse( (string)storageValue, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture ) );
			}

			// Did we succeed?
			if ( result == null )
				throw new ArgumentException( string.Format( CultureInfo.InvariantCulture, "SettingsStorageSupport.StorageToSavedValue - could not convert the storage type: '{0}' to the saved type: '{1}' for the stored settings value: '{2}'", storageType.Name, savedType.Name, storageValue.ToString() ) );

			return result;
		}

		/// <summary>
		/// Converts the value from the value representation to the storage representation.
		/// This performed by the following conversions:
		/// value representation -> value type -> (saved type) -> storage type -> storage representation
		/// </summary>
		/// <param name="setting">The setter</param>
		/// <param name="storageType">The storage type</param>
		/// <param name="valueType">The type of the setting</param>
		/// <param name="value">The value in value representation</param>
		/// <returns>The value as a stored setting</returns>
		private static object ValueToStorage( ISetting setting, Type storageType, Type valueType, object value )
		{
			if ( setting == null )
				throw new ArgumentNullException( "setting", "SettingsStorageSupport.ValueToStorage - the 'setting' must not be 'null'" );
			if ( storageType == null )
				throw new ArgumentNullException( "storageType", "SettingsStorageSupport.ValueToStorage - the 'storageType' must not be 'null'" );

			// Currently, storageType must be System.String
			if ( storageType != ParameterUtil.typeString )
				throw new System.ArgumentException( string.Format( System.Globalization.CultureInfo.InvariantCulture, "SettingsStorageSupport.ValueToStorage - the 'storageType' must be 'string' (specified type is: '{0}')", storageType.Name ) );

			object resultValue = null;

			// Explicit conversions
			// Enum 
			if ( valueType.IsEnum || setting.DataType == ParameterDataType.Enum )
			{
				if ( valueType.IsEnum )
					valueType = Enum.GetUnderlyingType( valueType );
				else
				{
					// DataType should have precedence over the Type.
					// The DataType="Enum" should always be paired with an appropriate enum type for
					// valueType.
					valueType = ParameterUtil.typeInt64;
				}

				System.IConvertible conv = value as System.IConvertible;
				if ( conv != null )
					value = conv.ToType( valueType, CultureInfo.InvariantCulture );
			}
			else if ( valueType == ParameterUtil.typeDateTime )
			{
				valueType = ParameterUtil.typeInt64;
				value = ( (DateTime)value ).Ticks;
			}
			else if ( valueType == ParameterUtil.typeTimeSpan )
			{
				valueType = ParameterUtil.typeInt64;
				value = ( (TimeSpan)value ).Ticks;
			}
			else if ( setting.DataType == ParameterDataType.Single || setting.DataType == ParameterDataType.Double )
			{
				// The "R" round-trip format writes enough digits that the float or double parses
				// back to the same value.
				resultValue = string.Format( CultureInfo.InvariantCulture, "{0:R}", value );
			}

			// Use the setting's TypeConverters to convert to the storage type
			if ( resultValue == null )
			{
				// valueType has been replaced above for enums, dates and durations, so the
				// converter is looked up for the substituted type such as Int64.
				ISettingTypeConvertible converter = setting.TypeConverters[valueType, storageType];
				if ( converter != null )
					resultValue = converter.Convert( value );
			}

			// Try using IConvertible.ToType to convert to the storage type
			if ( resultValue == null )
			{
				System.IConvertible conv = value as System.IConvertible;
				if ( conv != null )
				{
					object result = null;
					try
					{
						result = conv.ToType( storageType, CultureInfo.InvariantCulture );
					}
					catch ( System.SystemException )
					{ }

					if ( result != null )
						resultValue = result;
				}
			}

			// Did we succeed?
			if ( resultValue == null )
				throw new ArgumentException( string.Format( CultureInfo.InvariantCulture, "SettingsStorageSupport.ValueToStorage - could not convert the setting type: '{0}' to the storage type: '{1}' for the settings value: '{2}' belonging to setting: '{3}'", valueType.Name, storageType.Name, value.ToString(), setting.Name ) );

			return resultValue;
		}
	}
}
