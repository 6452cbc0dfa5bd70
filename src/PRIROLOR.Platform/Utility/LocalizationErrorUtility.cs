using System;

namespace PRIROLOR.Platform.Utility
{
  /// <summary>
  /// Error helpers of the localization classes - each Throw method throws the exception
  /// created by <see cref="ErrorUtility"/>.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public static class LocalizationErrorUtility
  {
    /// <summary>Throws an ArgumentException with a formatted message.</summary>
    public static void ThrowArgument(string paramName, string format, params object[] args)
    {
      throw ErrorUtility.Argument(paramName, format, args);
    }

    /// <summary>Throws an InvalidOperationException with a formatted message.</summary>
    public static void ThrowInvalidOperation(string format, params object[] args)
    {
      throw ErrorUtility.InvalidOperation(format, args);
    }

    /// <summary>Throws an ArgumentNullException for the argument of the method "Typename.Methodname".</summary>
    public static void ThrowNullArgument(string paramName, string methodName)
    {
      throw ErrorUtility.NullArgument(paramName, methodName);
    }

    /// <summary>Throws an ArgumentException for a string argument that is 'null' or blank.</summary>
    public static void ThrowNullBlankString(string paramName, string methodName)
    {
      throw ErrorUtility.NullBlankString(paramName, methodName);
    }

    /// <summary>
    /// Returns the messages of the exception and all its inner exceptions, one per line,
    /// followed by the stack trace of the outermost exception.
    /// </summary>
    public static string GetCompleteExceptionAndStackTraceMessage(Exception exception, string prefix)
    {
      return ErrorUtility.GetCompleteExceptionAndStackTraceMessage(exception, prefix);
    }
  }
}
