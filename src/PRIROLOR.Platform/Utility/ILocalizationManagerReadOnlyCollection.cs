using System.Collections.Generic;

namespace PRIROLOR.Platform.Utility {
    /// <summary>
    /// GetEnumerator hides the untyped one inherited from IEnumerable, so foreach over this
    /// interface yields ILocalizationManager; implementers must also supply the inherited version.
    /// The int and string indexers are chosen by argument type.
    /// </summary>
    public interface ILocalizationManagerReadOnlyCollection : System.Collections.ICollection {
        //
        // Summary:
        //     Returns an enumerator that iterates through the collection.
        //
        // Returns:
        //     An enumerator that can be used to iterate through the collection.
      

        ILocalizationManagerEnumerator GetEnumerator();
        //
        // Summary:
        //     Gets the element at the specified index. 
        //
        // Parameters:
        //   index:
        //     The zero-based index of the element to get.
        //
        // Returns:
        //     The element at the specified index.
        ILocalizationManager this[int index] { get; }
        //
        // Summary:
        //     Gets the element with the specified name.
        //
        // Parameters:
        //   name:
        //     The name of the element to get.
        //
        // Returns:
        //     The element  with the specified name.
        ILocalizationManager this[string name] { get; }
    }
}
