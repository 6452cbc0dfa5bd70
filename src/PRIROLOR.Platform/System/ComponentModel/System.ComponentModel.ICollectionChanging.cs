namespace System.ComponentModel {
  /// <summary>
  /// Collection that tells when it is about to be changed.
  /// </summary>
  public interface ICollectionChanging {

    event CollectionChangeEventHandler CollectionChanging;
  }
}
