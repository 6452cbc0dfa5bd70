using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;


namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// Summary description for IStorageParameterGroup.
	/// </summary>
	public interface IStorageParameterGroup
	{
        /// <summary>
        /// GroupId is read-only through this interface, though ParameterGroup also has a setter.
        /// </summary>
        int GroupId {get;}
		int Version {get; set;}
        IParameterCollection Parameters {get;}

		void ConnectTo(IParameterCollection collectionToConnectTo);
		void DisconnectFrom(IParameterCollection collection);

		/// <summary>
        /// Writes the value of the parameters in the collection to a number of byte strings
		/// </summary>
		/// <param name="byteRepresentations">Value of the parameters as string</param>
		/// <returns>Number of defined values written. Can be lower than the collection count if vectors are shorter than declared.</returns>
		int ParametersToBytes(out byte[][] byteRepresentations);
		/// <summary>
		/// Only the first length bytes are parsed. In ParameterGroup, groupVersionInFile decides
		/// whether missing or extra values are tolerated.
		/// </summary>
		void BytesToParameters(byte[] byteRepresentation, int length, int groupVersionInFile);
	}
}
