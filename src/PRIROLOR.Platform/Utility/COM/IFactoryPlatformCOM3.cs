using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.COM
{
	/// <summary>
	/// A COM IClassFactory3 interface - returns factory implementations of COM3 standard
	/// </summary>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Description("Returns factory implementations (for COM - use latest interface IFactoryPlatformCOM3)")]
	[Guid("CF7FEA3B-0359-43a5-B669-F2FCA244167B")]
	public interface IFactoryPlatformCOM3
	{
		/// <summary>
		/// A factory implementation using the 'configuration' file as the class map
		/// </summary>
		[DispId(0x60020000)]
		IFactoryCOM2 FactoryConfigurationFile
		{
			// Read-only, so COM clients can get this factory but cannot replace it. Late-bound
			// clients call through the DispId above, so changing that value breaks them.
			get;
		}

		/// <summary>
		/// A factory implementation using the specified 'registry' file as the class map
		/// </summary>
		[DispId(0x60020001)]
		IFactoryCOM2 FactoryRegistry
		{
			// Also get-only. Adding a setter would change this dual interface's COM contract,
			// which is fixed by its Guid.
			get;
		}

		/// <summary>
		/// A general factory implementation
		/// </summary>
		[DispId(0x60020002)]
		IFactoryCOM2 FactoryGeneral
		{
			// Get-only like the other two factory properties. The DispIds run in sequence from
			// 0x60020000, and each must stay unique within the interface.
			get;
		}

		/// <summary>
		/// Setts the default type specification for the requested class. This overrides the base configurations type specifications.
		/// </summary>
		/// <param name="className"></param>
		/// <param name="defaultTypeSpecification"></param>
		[DispId(0x60020003)]
		void AddDefaultTypeSpecification(string className, string defaultTypeSpecification);

		/// <summary>
		/// returns the default type specification for the requested class
		/// </summary>
		/// <param name="className"></param>
		[DispId(0x60020004)]
		string GetDefaultTypeSpecification(string className);
	}
}
