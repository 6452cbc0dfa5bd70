namespace System.Collections.Generic {
  /// <summary>
  /// Typed collection that can be counted, enumerated and copied, but not changed through this
  /// interface.
  /// </summary>
  public interface ICollectionReadonly<T> : IEnumerable<T>, ICollectionReadonly {

    new int Count { get; }

    bool Contains(T item);

    void CopyTo(T[] array, int arrayIndex);
  }
}
