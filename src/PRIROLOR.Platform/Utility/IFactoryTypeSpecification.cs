using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// An interface defining a type specification, used by the factory
	/// </summary>
	[ComVisible(false)]
	public interface IFactoryTypeSpecification
	{
		/// <summary>
		/// Returns the class name
		/// </summary>
		System.String ClassName {get;}

		/// <summary>
		/// Returns the type specification
		/// </summary>
		System.String TypeSpecification {get;}

		/// <summary>
		/// Returns the default type specification
		/// </summary>
		System.Boolean IsDefault {get;}

		/// <summary>
		/// Returns the reference count - indicating how many times the class and type extra information has been loaded (the creation of an instance of the class).
		/// </summary>
		System.Int32 NumberCreated {get;}

		/// <summary>
		/// Returns the reference count - indicating the number of times the class has been called.
		/// </summary>
		System.Int32 NumberUses {get;}
	}
}
