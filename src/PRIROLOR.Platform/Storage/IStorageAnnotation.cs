using System;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Summary description for IStorageAnnotation.
	/// </summary>
	public interface IStorageAnnotation
	{
		string Name {get; set;}
		string Type {get; set;}
		string Description {get; set;}
		/// <summary>
		/// Value is held as a string whatever the annotation's Type.
		/// </summary>
		string Value {get; set;}
	}
}
