namespace System.Collections.Generic {
  /// <summary>
  /// Typed list that can be read by index, but not changed through this interface.
  /// </summary>
  public interface IListReadonly<T> : ICollectionReadonly<T>, IListReadonly {

    new T this[int index] { get; }

    int IndexOf(T item);
  }
}
