using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility {
    /// <summary>
    /// Persist information interface.
    /// </summary>
    [ComVisible(false)]
    public interface IFactoryComponentPersistSupport {
        /// <summary>
        /// The name to use to identify the support
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the version of the support
        /// </summary>
        Version Version { get; }

        /// <summary>
        /// Gets the flag telling if the support is obsolete, ie, there does
        /// exist a newer version
        /// </summary>
        bool IsObsolete { get; }

        /// <summary>
        /// Tells if the serialization engine supports an object
        /// </summary>
        /// <param name="obj">The object to support</param>
        /// <returns><code>true</code> if supported, otherwise <code>false</code></returns>
        bool Supports(object obj);

        /// <summary>
        /// Load the object from the text-based information.
        /// </summary>
        /// <param name="obj">The object to fill</param>
        /// <param name="text">The text to use</param>
        /// <exception cref="ArgumentNullException">if the object is <code>null</code>
        /// 	or if the text is <code>null</code>
        /// </exception>
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "obj")]
        void LoadFromText(object obj, string text);

        /// <summary>
        /// Save the object as its text-based information
        /// </summary>
        /// <param name="obj">The object to save</param>
        /// <returns>The text to save the object</returns>
        /// <exception cref="ArgumentNullException">if the object is <code>null</code></exception>
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "obj")]
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "obj")]
        string SaveToText(object obj);
    };
}
