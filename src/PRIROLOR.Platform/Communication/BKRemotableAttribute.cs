/*
 * Defines an attribute that can be placed on interfaces, methods and properties to carry four
 * remoting settings: binary formatter version, parameter index, whether IDs are generated, and an
 * override name. Each setter validates its value. On bad input, a setter writes a timestamped
 * debug message through Kernel.NKDbgPrintfW and then throws ArgumentException, so an invalid value
 * never reaches the backing field.
 */
namespace PRIROLOR.Platform.Communication
{
	using System;
	using System.Net.Sockets;
	using System.Runtime.Serialization.Formatters.Binary;
	
	using Microsoft.Win32;
	using PRIROLOR.Platform.Utility.Win32;
	
	/// <summary>
	/// Attribute class used to markup interface definitions that are pased between machines
	/// through remoting method calls.  Required for the interface definitions to allow generation
	/// of compatible proxy and stub classes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Interface)]    
	public class BKRemotableAttribute : System.Attribute
	{


		/// <summary>
		/// Specifies the binary formatter version to use for marshalling.
		/// </summary>
		public BinaryFormatterVersion BinaryFormatterVersion
		{
			get
			{
				return binaryFormatterVersion;
			}
			set
			{
    			// Only the two listed enum values are accepted; any other value, including a cast
    			// integer, is rejected.
    			if(value != BinaryFormatterVersion.PreRelease && value != BinaryFormatterVersion.ReleaseV1)
				{
					throw new System.ArgumentException("BKRemotableAttribute.BinaryFormatterVersion - property must be 'PreRelease' or 'ReleaseV1'");
				}
				binaryFormatterVersion = value;
			}
		}

		/// <summary>
		/// Specifies a particular index to use in the proxy and stub classes.
		/// This is only relevant to interfaces where it is possible to calculate 
		/// multiple indexes to use for param lookup.
		/// </summary>
		public int Index
		{
			get
			{
				return index;
			}
			set
			{
				// Zero is a valid index. Only negative values are refused, so the field's initial
				// -1 can never be assigned through this setter.
				if ( value < 0 )
				{
					Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss ") + "BKRemotableAttribute.Index - value must not be negative\r\n");
					throw new System.ArgumentException("BKRemotableAttribute.Index - value must not be negative");
				}
				index = value;
			}
		}

		/// <summary>
		/// Specifies whether or not ID's (>me) should be generated for any param of this type.
		/// </summary>
		public bool IdsRequired
		{
			get
			{
				return idsRequired;
			}
			set
			{
				idsRequired = value;
			}
		}

		/// <summary>
		/// Specifies the global name of the interface class to use instead of the implicit class.
		/// Useful when another class has the remotable type embedded.
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				// Null and empty strings are both rejected. The field keeps its initial null until
				// a non-empty name is assigned.
				if ( value == null || value.Length == 0 )
				{
					Kernel.NKDbgPrintfW(System.DateTime.Now.ToString("HH:mm:ss ") + "BKRemotableAttribute.Name - name must not be 'null' or blank\r\n");
					throw new System.ArgumentException("BKRemotableAttribute.Name - name must not be 'null' or blank");
				}
				name = value;
			}
		}

		/// <summary>
		/// -1 means no index was assigned, because the setter accepts only values of 0 or more.
		/// </summary>
		int index = -1;
		/// <summary>
		/// Attributes that never set the version report ReleaseV1.
		/// </summary>
		BinaryFormatterVersion binaryFormatterVersion = BinaryFormatterVersion.ReleaseV1;
		bool idsRequired = false;
		/// <summary>
		/// Null means no name was given, since the setter refuses null and empty strings.
		/// </summary>
		string name = null;
    }
}
