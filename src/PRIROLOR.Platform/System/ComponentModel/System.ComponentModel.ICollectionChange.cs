namespace System.ComponentModel {
  /// <summary>
  /// Collection that tells when it has been changed.
  /// </summary>
  public interface ICollectionChange {

    event CollectionChangeEventHandler CollectionChanged;
  }
}
