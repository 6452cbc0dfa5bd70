using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Collection of classes derived with the <see cref="IFactoryComponentTypeExtraInformation"/> interface
	/// </summary>
	[ComVisible(false)]
	public interface IFactoryComponentTypeExtraInformationCollection : IListReadonly<IFactoryComponentTypeExtraInformation>
	{
        /// <summary>
		/// IFactoryComponentType
		/// </summary>
        IFactoryComponentType ComponentType { get; }

        /// <summary>
		/// A reference to a string
		/// </summary>
        IFactoryComponentTypeExtraInformation this[string id] { get; }

        /// <summary>
		/// Create the extra information
		/// </summary>
        /// <param name="id">The id of the relationship between the class and extra information</param>
        /// <param name="info">The actual information</param>
		IFactoryComponentTypeExtraInformation Create(string id, object info);

		/// <summary>
		/// Delete the extra information.
		/// </summary>
        /// <param name="id">The id of the relationship</param>
		void Delete(string id);
	}
}
