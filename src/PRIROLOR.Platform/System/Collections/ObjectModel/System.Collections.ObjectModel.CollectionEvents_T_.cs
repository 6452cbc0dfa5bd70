/*
 * Extends Collection<T> by overriding its four protected change hooks, which every public Add,
 * Insert, Remove, indexer set and Clear passes through. Each hook builds its event arguments,
 * raises CollectionChanging, lets the base class change the list, and then raises
 * CollectionChanged with the same arguments. The IListReadonly members give object-typed access to
 * the same items.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace System.Collections.ObjectModel {
  /// <summary>
  /// Collection that raises CollectionChanging before and CollectionChanged after each insert,
  /// removal, replacement (a Remove and an Add) and clear (Refresh).
  /// </summary>
  [Serializable]
  public class CollectionEvents<T> : Collection<T>, ICollectionEvents<T>, IListReadonly<T> {

    /// <summary>
    /// Not serialized with the collection, so a deserialized copy starts with no subscribers.
    /// </summary>
    [field: NonSerialized]
    public event CollectionChangeEventHandler CollectionChanging;

    [field: NonSerialized]
    public event CollectionChangeEventHandler CollectionChanged;

    public CollectionEvents() {
    }

    public CollectionEvents(IList<T> list)
      : base(list) {
    }

    protected virtual void OnCollectionChanging(CollectionChangeEventArgs e) {
      // Read once into a local, so a handler removed between the null check and the call cannot
      // leave a null delegate.
      CollectionChangeEventHandler handler = this.CollectionChanging;
      if (handler != null) {
        handler(this, e);
      }
    }

    protected virtual void OnCollectionChanged(CollectionChangeEventArgs e) {
      CollectionChangeEventHandler handler = this.CollectionChanged;
      if (handler != null) {
        handler(this, e);
      }
    }

    protected override void InsertItem(int index, T item) {
      CollectionChangeEventArgs e = new CollectionChangeEventArgs(CollectionChangeAction.Add, item);
      // A Changing handler that throws stops the insert, because the base call comes after it.
      this.OnCollectionChanging(e);
      base.InsertItem(index, item);
      this.OnCollectionChanged(e);
    }

    protected override void RemoveItem(int index) {
      // this[index] is read first, so an index out of range throws ArgumentOutOfRangeException
      // before any event is raised.
      CollectionChangeEventArgs e = new CollectionChangeEventArgs(CollectionChangeAction.Remove, this[index]);
      this.OnCollectionChanging(e);
      base.RemoveItem(index);
      this.OnCollectionChanged(e);
    }

    protected override void SetItem(int index, T item) {
      CollectionChangeEventArgs removed = new CollectionChangeEventArgs(CollectionChangeAction.Remove, this[index]);
      CollectionChangeEventArgs added = new CollectionChangeEventArgs(CollectionChangeAction.Add, item);
      // Both Changing events come before the change and both Changed events after it, each pair in
      // removed-then-added order.
      this.OnCollectionChanging(removed);
      this.OnCollectionChanging(added);
      base.SetItem(index, item);
      this.OnCollectionChanged(removed);
      this.OnCollectionChanged(added);
    }

    protected override void ClearItems() {
      // Refresh with a null element stands for all items at once, so handlers are not told which
      // items went.
      CollectionChangeEventArgs e = new CollectionChangeEventArgs(CollectionChangeAction.Refresh, null);
      this.OnCollectionChanging(e);
      base.ClearItems();
      this.OnCollectionChanged(e);
    }

    object IListReadonly.this[int index] {
      get { return this[index]; }
    }

    bool IListReadonly.Contains(object item) {
      // The type test keeps a value of another type from causing InvalidCastException. Null never
      // passes the test, so null gives false here and -1 in IndexOf.
      return (item is T) && this.Contains((T)item);
    }

    int IListReadonly.IndexOf(object item) {
      return (item is T) ? this.IndexOf((T)item) : -1;
    }

    bool ICollectionReadonly.IsReadOnly {
      get { return ((ICollection<T>)this).IsReadOnly; }
    }

    void ICollectionReadonly.CopyTo(Array array, int arrayIndex) {
      ((ICollection)this).CopyTo(array, arrayIndex);
    }
  }
}
