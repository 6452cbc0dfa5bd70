namespace System.Collections.Generic {
  /// <summary>
  /// Collection that can be counted, enumerated and copied, but not changed through this interface.
  /// </summary>
  public interface ICollectionReadonly : IEnumerable {

    int Count { get; }

    bool IsReadOnly { get; }

    void CopyTo(Array array, int arrayIndex);
  }
}
