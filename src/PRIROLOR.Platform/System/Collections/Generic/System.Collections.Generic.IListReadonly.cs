namespace System.Collections.Generic {
  /// <summary>
  /// List that can be read by index, but not changed through this interface.
  /// </summary>
  public interface IListReadonly : ICollectionReadonly {

    object this[int index] { get; }

    bool Contains(object item);

    int IndexOf(object item);
  }
}
