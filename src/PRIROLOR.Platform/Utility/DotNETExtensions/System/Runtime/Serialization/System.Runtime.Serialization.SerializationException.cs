/*
 * Derives from the platform SerializationException, so a catch for the platform type also catches
 * this one, including the version error thrown by GroupStructureDescriptor.Read.
 */
namespace PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization {
  /// <summary>
  /// Error while serializing or de-serializing an object.
  /// </summary>
  public class SerializationException : global::System.Runtime.Serialization.SerializationException {

    public SerializationException() {
    }

    public SerializationException(string message)
      : base(message) {
    }

    public SerializationException(string message, global::System.Exception innerException)
      : base(message, innerException) {
    }
  }
}
