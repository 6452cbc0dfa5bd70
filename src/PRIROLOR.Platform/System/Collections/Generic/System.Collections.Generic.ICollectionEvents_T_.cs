using System.ComponentModel;

namespace System.Collections.Generic {
  /// <summary>
  /// Typed collection that tells before and after each change.
  /// </summary>
  public interface ICollectionEvents<T> : ICollection<T>, ICollectionChange, ICollectionChanging {
  }
}
