using System;
using System.Reflection;
using System.Text;
using System.Xml;
using PRIROLOR.Platform.Tools;

namespace PRIROLOR.Platform.Utility
{
  /// <summary>
  /// Error utility contains various helper functions for error handling.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public static class ErrorUtility
  {
    /// <summary>
    /// Creates the argument exception with a formatted message.
    /// </summary>
    /// <param name="paramName">The name of the argment that is invalid.</param>
    /// <param name="format">The format string.</param>
    /// <param name="args">The args of the format string.</param>
    /// <remarks>This method should be used for the most general of argument
    /// exceptions since it does not limit you to provide missing numbers
    /// or strings. You can combine arguments like number and b
    /// a string - pass each to the 'args' parameter.</remarks>
    public static ArgumentException Argument(string paramName, string format, params object[] args)
    {
      // The invariant culture keeps numbers and dates in messages and logs the same on every
      // machine. A format that does not match args makes String.Format throw a FormatException
      // instead of returning the intended exception.
      string message = String.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
      // The name is taken after formatting so the duplicate check in PreprendMethodName can see
      // the final text.
      message = PreprendMethodName(GetCallerMethodName(), message);
      // The log line is written before the exception is built, so it appears even if the caller
      // never throws the result.
      m_logger.Log("ArgumentException ({0}) - {1}", paramName, message);

      return new ArgumentException(message, paramName);
    }

    /// <summary>
    /// Creates the argument exception with a formatted message.
    /// </summary>
    /// <param name="paramName">The name of the argment that is invalid.</param>
    /// <param name="innerException">The inner exception to be added to the returned exception.</param>
    /// <param name="format">The format string.</param>
    /// <param name="args">The args of the format string.</param>
    /// <remarks>This method should be used for the most general of argument
    /// exceptions since it does not limit you to provide missing numbers
    /// or strings. You can combine arguments like number and b
    /// a string - pass each to the 'args' parameter.</remarks>
    public static ArgumentException Argument(string paramName, Exception innerException, string format, params object[] args)
    {
      string message = String.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
      message = PreprendMethodName(GetCallerMethodName(), message);
      m_logger.Log("ArgumentException ({0}) - {1}", paramName, message);

      // With an inner exception the ArgumentException constructor has no paramName slot, so the
      // argument name is added to the message text instead. That suffix is added after logging, so
      // the log line does not carry it.
      if ( null != innerException )
      {
        // A paramName of "count" gives a message ending in " (argument: 'count')".
        message += String.Format(System.Globalization.CultureInfo.InvariantCulture, " (argument: '{0}')", paramName);
        return new ArgumentException(message, innerException);
      }

      return new ArgumentException(message, paramName);
    }

    /// <summary>
    /// Creates the argument out of range exception with a formatted message.
    /// </summary>
    /// <param name="paramName">The name of the argment that is out of range.</param>
    /// <param name="format">The format string.</param>
    /// <param name="args">The args of the format string.</param>
    public static ArgumentOutOfRangeException ArgumentRange(string paramName, string format, params object[] args)
    {
      string message = String.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
      message = PreprendMethodName(GetCallerMethodName(), message);
      m_logger.Log("ArgumentOutOfRangeException ({0}) - {1}", paramName, message);

      // ArgumentOutOfRangeException takes paramName first and message second, the reverse of
      // ArgumentException.
      return new ArgumentOutOfRangeException(paramName, message);
    }

    /// <summary>
    /// Creates the argument out of range exception with a formatted message.
    /// </summary>
    /// <param name="paramName">The name of the argment that is out of range.</param>
    /// <param name="innerException">The inner exception; it is not attached to the returned exception.</param>
    /// <param name="format">The format string.</param>
    /// <param name="args">The args of the format string.</param>
    public static ArgumentOutOfRangeException ArgumentRange(string paramName, Exception innerException, string format, params object[] args)
    {
      string message = String.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
      message = PreprendMethodName(GetCallerMethodName(), message);
      m_logger.Log("ArgumentOutOfRangeException ({0}) - {1}", paramName, message);

      // Both branches build the same exception, so the inner exception is never attached, as the
      // parameter doc says.
      if ( null != innerException )
      {
        return new ArgumentOutOfRangeException(paramName, message);
      }

      return new ArgumentOutOfRangeException(paramName, message);
    }

    /// <summary>
    /// Creates an object disposed exception for the specified method.
    /// </summary>
    /// <param name="methodName">Name of the method.</param>
    public static ObjectDisposedException Disposed(string methodName)
    {
      // The method name is put into the message by hand because ObjectDisposedException(string)
      // takes an object name, not a message text.
      string message = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - Method cannot be used as object has been disposed", methodName);
      message = PreprendMethodName(GetCallerMethodName(), message);
      m_logger.Log("ObjectDisposedException - {0}", message);

      // The formatted message is passed as the object name, so Message shows it as the object name
      // of the disposed object.
      return new ObjectDisposedException(message);
    }

    /// <summary>
    /// Creates an disposed exception for the current method.  This method exists just to make the
    /// 'throw ErrorUtility.Disposed()' read fluently.
    /// </summary>
    public static ObjectDisposedException Disposed()
    {
      // The caller name is taken here and passed on as the method name, so the nested Disposed
      // sees this overload as its caller. The nested PreprendMethodName therefore adds
      // "ErrorUtility.Disposed: " unless the message already holds that text.
      return Disposed(GetCallerMethodName());
    }

    /// <summary>
    /// Returns the messages of the exception and all its inner exceptions, one per line,
    /// each preceded by the prefix.
    /// </summary>
    /// <param name="exception">The exception.</param>
    /// <param name="prefix">The prefix of each line.</param>
    public static string GetCompleteExceptionMessage(Exception exception, string prefix)
    {
      // The method name is passed as a literal because the MethodBase overloads would need
      // reflection. The NullArgument message then already holds
      // "ErrorUtility.GetCompleteExceptionMessage", so no second prefix is added.
      if ( null == exception )
        throw NullArgument("exception", "ErrorUtility.GetCompleteExceptionMessage");
      if ( null == prefix )
        throw NullArgument("prefix", "ErrorUtility.GetCompleteExceptionMessage");

      StringBuilder result = new StringBuilder();
      // This walks the InnerException chain from outermost to innermost, one line each. The loop
      // ends at the first null InnerException.
      for (; null != exception; exception = exception.InnerException)
      {
        // A separator goes only between lines, so there is no leading or trailing newline. Two
        // nested exceptions with prefix "> " give "> outer" newline "> inner".
        if ( result.Length > 0 )
          result.Append(DotNETExtensions.System.Environment.NewLine);
        result.Append(prefix + exception.Message);
      }

      return result.ToString();
    }

    /// <summary>
    /// Returns the messages of the exception and all its inner exceptions, one per line,
    /// followed by the stack trace of the outermost exception.
    /// </summary>
    /// <param name="exception">The exception.</param>
    /// <param name="prefix">The prefix of each line.</param>
    public static string GetCompleteExceptionAndStackTraceMessage(Exception exception, string prefix)
    {
      if ( null == exception )
        throw NullArgument("exception", "ErrorUtility.GetCompleteExceptionAndStackTraceMessage");
      if ( null == prefix )
        throw NullArgument("prefix", "ErrorUtility.GetCompleteExceptionAndStackTraceMessage");

      // The header has the prefix but no newline, so each message line below starts with its own
      // newline.
      StringBuilder result = new StringBuilder(prefix + "Exceptions:");
      // The stack trace is read before the loop reassigns exception to the inner ones. Only the
      // outermost trace is kept, and it is null if that exception was never thrown.
      string stackTrace = exception.StackTrace;

      for (; null != exception; exception = exception.InnerException)
      {
        result.Append(DotNETExtensions.System.Environment.NewLine);
        result.Append(prefix + exception.Message);
      }

      result.Append(DotNETExtensions.System.Environment.NewLine);
      // The stack trace text is appended as is, so its lines do not carry the prefix.
      result.Append(prefix + "Stack Trace:" + DotNETExtensions.System.Environment.NewLine);
      result.Append(stackTrace);

      return result.ToString();
    }

    /// <summary>
    /// Creates the invalid operation exception with a formatted message.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="args">The args.</param>
    public static InvalidOperationException InvalidOperation(string format, params object[] args)
    {
      string message = String.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
      message = PreprendMethodName(GetCallerMethodName(), message);
      m_logger.Log("InvalidOperationException - {0}", message);

      return new InvalidOperationException(message);
    }

    /// <summary>
    /// Creates the invalid operation exception with a formatted message.
    /// </summary>
    /// <param name="innerException">The inner exception to be added to the returned exception.</param>
    /// <param name="format">The format string.</param>
    /// <param name="args">The args of the format string.</param>
    public static InvalidOperationException InvalidOperation(Exception innerException, string format, params object[] args)
    {
      string message = String.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
      message = PreprendMethodName(GetCallerMethodName(), message);
      m_logger.Log("InvalidOperationException - {0}", message);

      // A null inner exception falls back to the plain constructor, so the result matches the
      // no-inner overload.
      if ( null != innerException )
        return new InvalidOperationException(message, innerException);

      return new InvalidOperationException(message);
    }

    /// <summary>
    /// Creates the not supported exception with a formatted message.
    /// </summary>
    /// <param name="method">
    /// The calling method. The method name and declaring type name are used
    /// to create the formatted string.
    /// </param>
    public static NotSupportedException NotSupported(MethodBase method)
    {
      // The given method is named inside the message and the caller is prefixed to it. When the
      // two match, the prefix is skipped because the name is already in the text.
      string message = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - the method is not supported", GetMethodName(method));
      message = PreprendMethodName(GetCallerMethodName(), message);
      m_logger.Log("NotSupportedException - {0}", message);

      return new NotSupportedException(message);
    }

    /// <summary>
    /// Creates the not supported exception with a formatted message.
    /// </summary>
    /// <param name="format">The format string.</param>
    /// <param name="args">The args of the format string.</param>
    public static NotSupportedException NotSupported(string format, params object[] args)
    {
      string message = String.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
      message = PreprendMethodName(GetCallerMethodName(), message);
      m_logger.Log("NotSupportedException - {0}", message);

      return new NotSupportedException(message);
    }

    /// <summary>
    /// Creates the not supported exception with a formatted message using the current method name.
    /// </summary>
    public static NotSupportedException NotSupported()
    {
      // This passes the caller name as the format string with no args, so any brace in the name
      // would be read as a format item. The nested NotSupported prepends this overload's own name
      // unless the message already holds it.
      return NotSupported(GetCallerMethodName());
    }

    /// <summary>
    /// Creates the null argument exception with a formatted message.
    /// </summary>
    /// <param name="paramName">The name of the null argument.</param>
    /// <param name="methodName">
    /// The method name in the format "Typename.Methodname"
    /// </param>
    public static ArgumentNullException NullArgument(string paramName, string methodName)
    {
      // The message begins with the given method name, so when it equals the caller the prefix is
      // not added twice. A different or misspelled name gets both.
      string message = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - the '{1}' argument must not be 'null'", methodName, paramName);
      message = PreprendMethodName(GetCallerMethodName(), message);
      m_logger.Log("ArgumentNullException - {0}", message);

      // ArgumentNullException takes paramName first, then the message.
      return new ArgumentNullException(paramName, message);
    }

    /// <summary>
    /// Creates the null argument exception with a formatted message.
    /// </summary>
    /// <param name="paramName">The name of the null argument.</param>
    /// <param name="method">MethodBase object to retrieve name from.</param>
    public static ArgumentNullException NullArgument(string paramName, MethodBase method)
    {
      // A null method gives "<Unknown Method>" in the text, and the caller prefix is then added.
      string message = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - the '{1}' argument must not be 'null'", GetMethodName(method), paramName);
      message = PreprendMethodName(GetCallerMethodName(), message);
      m_logger.Log("ArgumentNullException - {0}", message);

      return new ArgumentNullException(paramName, message);
    }

    /// <summary>
    /// Creates an argument exception for a string argument that cannot be null or blank.
    /// </summary>
    /// <param name="paramName">Name of the param.</param>
    /// <param name="methodName">Name of the method.</param>
    public static ArgumentException NullBlankString(string paramName, string methodName)
    {
      string message = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - the '{1}' argument must not be 'null' or blank", methodName, paramName);
      message = PreprendMethodName(GetCallerMethodName(), message);
      m_logger.Log("ArgumentException - {0}", message);

      return new ArgumentException(message, paramName);
    }

    /// <summary>
    /// Creates an argument exception for a string argument that cannot be null or blank.
    /// </summary>
    /// <param name="paramName">Name of the param.</param>
    /// <param name="method">MethodBase object to retrieve calling class name from.</param>
    public static ArgumentException NullBlankString(string paramName, MethodBase method)
    {
      string message = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} - the '{1}' argument must not be 'null' or blank", GetMethodName(method), paramName);
      message = PreprendMethodName(GetCallerMethodName(), message);
      m_logger.Log("ArgumentException - {0}", message);

      return new ArgumentException(message, paramName);
    }

    /// <summary>
    /// Creates the xml exception with a formatted message.
    /// </summary>
    /// <param name="format">The format string.</param>
    /// <param name="args">The args of the format string.</param>
    public static XmlException Xml(string format, params object[] args)
    {
      string message = String.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
      message = PreprendMethodName(GetCallerMethodName(), message);
      m_logger.Log("XmlException - {0}", message);

      return new XmlException(message);
    }

    /// <summary>
    /// Creates the xml exception with a formatted message.
    /// </summary>
    /// <param name="innerException">The inner exception to be added to the returned exception.</param>
    /// <param name="format">The format string.</param>
    /// <param name="args">The args of the format string.</param>
    public static XmlException Xml(Exception innerException, string format, params object[] args)
    {
      string message = String.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
      message = PreprendMethodName(GetCallerMethodName(), message);
      m_logger.Log("XmlException - {0}", message);

      // XmlException accepts a null inner exception, so unlike the other overloads this one has no
      // null check.
      return new XmlException(message, innerException);
    }

    /// <summary>
    /// Creates the argument exception with a formatted message
    /// using one formatted argument, if needed.
    /// </summary>
    /// <param name="paramName">The name of the argment that is invalid.</param>
    /// <param name="format">The format string.</param>
    /// <param name="arg1">The first arg of the format string.</param>
    /// <remarks>See Argument(string, string, params object[]) for more details.</remarks>
    public static ArgumentException Argument(string paramName, string format, string arg1)
    {
      // The overloads for typed args pin which overload C# picks and pass the values to the params
      // version as one array. Each runs one frame deeper, so the caller count sees the overload
      // instead of the outside caller. This overload's name is not in the message, so it gets
      // prefixed.
      return Argument(paramName, format, new object[] { arg1 });
    }

    /// <summary>
    /// Creates the argument exception with a formatted message
    /// using two formatted arguments, if needed.
    /// </summary>
    /// <param name="paramName">The name of the argment that is invalid.</param>
    /// <param name="format">The format string.</param>
    /// <param name="arg1">The first arg of the format string.</param>
    /// <param name="arg2">The second arg of the format string.</param>
    /// <remarks>See Argument(string, string, params object[]) for more details.</remarks>
    public static ArgumentException Argument(string paramName, string format, string arg1, string arg2)
    {
      return Argument(paramName, format, new object[] { arg1, arg2 });
    }

    /// <summary>
    /// Creates the argument exception with a formatted message
    /// using three formatted arguments, if needed.
    /// </summary>
    /// <param name="paramName">The name of the argment that is invalid.</param>
    /// <param name="format">The format string.</param>
    /// <param name="arg1">The first arg of the format string.</param>
    /// <param name="arg2">The second arg of the format string.</param>
    /// <param name="arg3">The third arg of the format string.</param>
    /// <remarks>See Argument(string, string, params object[]) for more details.</remarks>
    public static ArgumentException Argument(string paramName, string format, string arg1, string arg2, string arg3)
    {
      return Argument(paramName, format, new object[] { arg1, arg2, arg3 });
    }

    /// <summary>
    /// Creates the argument exception with a formatted message
    /// using four formatted arguments, if needed.
    /// </summary>
    /// <param name="paramName">The name of the argment that is invalid.</param>
    /// <param name="format">The format string.</param>
    /// <param name="arg1">The first arg of the format string.</param>
    /// <param name="arg2">The second arg of the format string.</param>
    /// <param name="arg3">The third arg of the format string.</param>
    /// <param name="arg4">The fourth arg of the format string.</param>
    /// <remarks>See Argument(string, string, params object[]) for more details.</remarks>
    public static ArgumentException Argument(
      string paramName,
      string format,
      string arg1,
      string arg2,
      string arg3,
      string arg4
    )
    {
      return Argument(paramName, format, new object[] { arg1, arg2, arg3, arg4 });
    }

    /// <summary>
    /// Creates the argument exception with a formatted message
    /// using two formatted arguments, if needed.
    /// </summary>
    /// <param name="paramName">The name of the argment that is invalid.</param>
    /// <param name="format">The format string.</param>
    /// <param name="arg1">The first arg of the format string.</param>
    /// <param name="arg2">The second arg of the format string.</param>
    /// <remarks>See Argument(string, string, params object[]) for more details.</remarks>
    public static ArgumentException Argument(string paramName, string format, string arg1, object arg2)
    {
      return Argument(paramName, format, new object[] { arg1, arg2 });
    }

    /// <summary>
    /// Creates the argument exception with a formatted message
    /// using three formatted arguments, if needed.
    /// </summary>
    /// <param name="paramName">The name of the argment that is invalid.</param>
    /// <param name="format">The format string.</param>
    /// <param name="arg1">The first arg of the format string.</param>
    /// <param name="arg2">The second arg of the format string.</param>
    /// <param name="arg3">The third arg of the format string.</param>
    /// <remarks>See Argument(string, string, params object[]) for more details.</remarks>
    public static ArgumentException Argument(string paramName, string format, string arg1, object arg2, object arg3)
    {
      return Argument(paramName, format, new object[] { arg1, arg2, arg3 });
    }

    /// <summary>
    /// Creates the argument exception with a formatted message
    /// using four formatted arguments, if needed.
    /// </summary>
    /// <param name="paramName">The name of the argment that is invalid.</param>
    /// <param name="format">The format string.</param>
    /// <param name="arg1">The first arg of the format string.</param>
    /// <param name="arg2">The second arg of the format string.</param>
    /// <param name="arg3">The third arg of the format string.</param>
    /// <param name="arg4">The fourth arg of the format string.</param>
    /// <remarks>See Argument(string, string, params object[]) for more details.</remarks>
    public static ArgumentException Argument(string paramName, string format, string arg1, object arg2, object arg3, object arg4)
    {
      return Argument(paramName, format, new object[] { arg1, arg2, arg3, arg4 });
    }

    /// <summary>
    /// Creates the argument exception with a formatted message
    /// using two formatted arguments, if needed.
    /// </summary>
    /// <param name="paramName">The name of the argment that is invalid.</param>
    /// <param name="format">The format string.</param>
    /// <param name="arg1">The first arg of the format string.</param>
    /// <param name="arg2">The second arg of the format string.</param>
    /// <remarks>See Argument(string, string, params object[]) for more details.</remarks>
    public static ArgumentException Argument(string paramName, string format, object arg1, object arg2)
    {
      return Argument(paramName, format, new object[] { arg1, arg2 });
    }

    /// <summary>
    /// Creates the argument exception with a formatted message
    /// using three formatted arguments, if needed.
    /// </summary>
    /// <param name="paramName">The name of the argment that is invalid.</param>
    /// <param name="format">The format string.</param>
    /// <param name="arg1">The first arg of the format string.</param>
    /// <param name="arg2">The second arg of the format string.</param>
    /// <param name="arg3">The third arg of the format string.</param>
    /// <remarks>See Argument(string, string, params object[]) for more details.</remarks>
    public static ArgumentException Argument(string paramName, string format, object arg1, object arg2, object arg3)
    {
      return Argument(paramName, format, new object[] { arg1, arg2, arg3 });
    }

    /// <summary>
    /// Creates the argument exception with a formatted message
    /// using four formatted arguments, if needed.
    /// </summary>
    /// <param name="paramName">The name of the argment that is invalid.</param>
    /// <param name="format">The format string.</param>
    /// <param name="arg1">The first arg of the format string.</param>
    /// <param name="arg2">The second arg of the format string.</param>
    /// <param name="arg3">The third arg of the format string.</param>
    /// <param name="arg4">The fourth arg of the format string.</param>
    /// <remarks>See Argument(string, string, params object[]) for more details.</remarks>
    public static ArgumentException Argument(string paramName, string format, object arg1, object arg2, object arg3, object arg4)
    {
      return Argument(paramName, format, new object[] { arg1, arg2, arg3, arg4 });
    }

    /// <summary>
    /// Creates the ArgumentOutOfRangeException with a formatted message
    /// using one formatted argument, if needed.
    /// </summary>
    /// <param name="paramName">The name of the argment that is out of range.</param>
    /// <param name="format">The format string.</param>
    /// <param name="arg1">The arg of the format string.</param>
    /// <remarks>See ArgumentRange(string, string, params object[]) for more details.</remarks>
    public static ArgumentOutOfRangeException ArgumentRange(string paramName, string format, string arg1)
    {
      // As with the Argument overloads, the extra frame makes the prefix name this overload rather
      // than the outside caller.
      return ArgumentRange(paramName, format, new object[] { arg1 });
    }

    /// <summary>
    /// Creates the ArgumentOutOfRangeException with a formatted message
    /// using two formatted arguments, if needed.
    /// </summary>
    /// <param name="paramName">The name of the argment that is out of range.</param>
    /// <param name="format">The format string.</param>
    /// <param name="arg1">The first arg of the format string.</param>
    /// <param name="arg2">The second arg of the format string.</param>
    /// <remarks>See ArgumentRange(string, string, params object[]) for more details.</remarks>
    public static ArgumentOutOfRangeException ArgumentRange(string paramName, string format, string arg1, object arg2)
    {
      return ArgumentRange(paramName, format, new object[] { arg1, arg2 });
    }

    /// <summary>
    /// Creates the ArgumentOutOfRangeException with a formatted message
    /// using three formatted arguments, if needed.
    /// </summary>
    /// <param name="paramName">The name of the argment that is out of range.</param>
    /// <param name="format">The format string.</param>
    /// <param name="arg1">The first arg of the format string.</param>
    /// <param name="arg2">The second arg of the format string.</param>
    /// <param name="arg3">The third arg of the format string.</param>
    /// <remarks>See ArgumentRange(string, string, params object[]) for more details.</remarks>
    public static ArgumentOutOfRangeException ArgumentRange(string paramName, string format, string arg1, object arg2, object arg3)
    {
      return ArgumentRange(paramName, format, new object[] { arg1, arg2, arg3 });
    }

    /// <summary>
    /// Creates the ArgumentOutOfRangeException with a formatted message
    /// using four formatted arguments, if needed.
    /// </summary>
    /// <param name="paramName">The name of the argment that is out of range.</param>
    /// <param name="format">The format string.</param>
    /// <param name="arg1">The first arg of the format string.</param>
    /// <param name="arg2">The second arg of the format string.</param>
    /// <param name="arg3">The third arg of the format string.</param>
    /// <param name="arg4">The fourth arg of the format string.</param>
    /// <remarks>See ArgumentRange(string, string, params object[]) for more details.</remarks>
    public static ArgumentOutOfRangeException ArgumentRange(string paramName, string format, string arg1, object arg2, object arg3, object arg4)
    {
      return ArgumentRange(paramName, format, new object[] { arg1, arg2, arg3, arg4 });
    }

    /// <summary>
    /// Creates the ArgumentOutOfRangeException with a formatted message
    /// using one formatted argument, if needed.
    /// </summary>
    /// <param name="paramName">The name of the argment that is out of range.</param>
    /// <param name="format">The format string.</param>
    /// <param name="arg1">The first arg of the format string.</param>
    /// <remarks>See ArgumentRange(string, string, params object[]) for more details.</remarks>
    public static ArgumentOutOfRangeException ArgumentRange(string paramName, string format, object arg1)
    {
      return ArgumentRange(paramName, format, new object[] { arg1 });
    }

    /// <summary>
    /// Creates the ArgumentOutOfRangeException with a formatted message
    /// using two formatted arguments, if needed.
    /// </summary>
    /// <param name="paramName">The name of the argment that is out of range.</param>
    /// <param name="format">The format string.</param>
    /// <param name="arg1">The first arg of the format string.</param>
    /// <param name="arg2">The second arg of the format string.</param>
    /// <remarks>See ArgumentRange(string, string, params object[]) for more details.</remarks>
    public static ArgumentOutOfRangeException ArgumentRange(string paramName, string format, object arg1, object arg2)
    {
      return ArgumentRange(paramName, format, new object[] { arg1, arg2 });
    }

    /// <summary>
    /// Creates the ArgumentOutOfRangeException with a formatted message
    /// using three formatted arguments, if needed.
    /// </summary>
    /// <param name="paramName">The name of the argment that is out of range.</param>
    /// <param name="format">The format string.</param>
    /// <param name="arg1">The first arg of the format string.</param>
    /// <param name="arg2">The second arg of the format string.</param>
    /// <param name="arg3">The third arg of the format string.</param>
    /// <remarks>See ArgumentRange(string, string, params object[]) for more details.</remarks>
    public static ArgumentOutOfRangeException ArgumentRange(string paramName, string format, object arg1, object arg2, object arg3)
    {
      return ArgumentRange(paramName, format, new object[] { arg1, arg2, arg3 });
    }

    /// <summary>
    /// Creates the ArgumentOutOfRangeException with a formatted message
    /// using four formatted arguments, if needed.
    /// </summary>
    /// <param name="paramName">The name of the argment that is out of range.</param>
    /// <param name="format">The format string.</param>
    /// <param name="arg1">The first arg of the format string.</param>
    /// <param name="arg2">The second arg of the format string.</param>
    /// <param name="arg3">The third arg of the format string.</param>
    /// <param name="arg4">The fourth arg of the format string.</param>
    /// <remarks>See ArgumentRange(string, string, params object[]) for more details.</remarks>
    public static ArgumentOutOfRangeException ArgumentRange(string paramName, string format, object arg1, object arg2, object arg3, object arg4)
    {
      return ArgumentRange(paramName, format, new object[] { arg1, arg2, arg3, arg4 });
    }

    /// <summary>
    /// Creates the invalid operation exception with a formatted message
    /// using one formatted argument, if needed.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="arg1">The arg1.</param>
    public static InvalidOperationException InvalidOperation(string format, string arg1)
    {
      // As with the Argument overloads, this forwarding overload is what the caller count names,
      // not the method that called it.
      return InvalidOperation(format, new object[] { arg1 });
    }

    /// <summary>
    /// Creates the invalid operation exception with a formatted message
    /// using two formatted arguments, if needed.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="arg1">The arg1.</param>
    /// <param name="arg2">The arg2.</param>
    public static InvalidOperationException InvalidOperation(string format, string arg1, string arg2)
    {
      return InvalidOperation(format, new object[] { arg1, arg2 });
    }

    /// <summary>
    /// Creates the invalid operation exception with a formatted message
    /// using three formatted arguments, if needed.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="arg1">The arg1.</param>
    /// <param name="arg2">The arg2.</param>
    /// <param name="arg3">The arg3.</param>
    public static InvalidOperationException InvalidOperation(string format, string arg1, string arg2, string arg3)
    {
      return InvalidOperation(format, new object[] { arg1, arg2, arg3 });
    }

    /// <summary>
    /// Creates the invalid operation exception with a formatted message
    /// using four formatted arguments, if needed.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="arg1">The arg1.</param>
    /// <param name="arg2">The arg2.</param>
    /// <param name="arg3">The arg3.</param>
    /// <param name="arg4">The arg4.</param>
    public static InvalidOperationException InvalidOperation(string format, string arg1, string arg2, string arg3, string arg4)
    {
      return InvalidOperation(format, new object[] { arg1, arg2, arg3, arg4 });
    }

    /// <summary>
    /// Creates the invalid operation exception with a formatted message
    /// using two formatted arguments, if needed.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="arg1">The arg1.</param>
    /// <param name="arg2">The arg2.</param>
    public static InvalidOperationException InvalidOperation(string format, string arg1, object arg2)
    {
      return InvalidOperation(format, new object[] { arg1, arg2 });
    }

    /// <summary>
    /// Creates the invalid operation exception with a formatted message
    /// using three formatted arguments, if needed.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="arg1">The arg1.</param>
    /// <param name="arg2">The arg2.</param>
    /// <param name="arg3">The arg3.</param>
    public static InvalidOperationException InvalidOperation(string format, string arg1, object arg2, object arg3)
    {
      return InvalidOperation(format, new object[] { arg1, arg2, arg3 });
    }

    /// <summary>
    /// Creates the invalid operation exception with a formatted message
    /// using four formatted arguments, if needed.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="arg1">The arg1.</param>
    /// <param name="arg2">The arg2.</param>
    /// <param name="arg3">The arg3.</param>
    /// <param name="arg4">The arg4.</param>
    public static InvalidOperationException InvalidOperation(string format, string arg1, object arg2, object arg3, object arg4)
    {
      return InvalidOperation(format, new object[] { arg1, arg2, arg3, arg4 });
    }

    /// <summary>
    /// Creates the invalid operation exception with a formatted message
    /// using one formatted argument, if needed.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="arg1">The arg1.</param>
    public static InvalidOperationException InvalidOperation(string format, object arg1)
    {
      return InvalidOperation(format, new object[] { arg1 });
    }

    /// <summary>
    /// Creates the invalid operation exception with a formatted message
    /// using two formatted arguments, if needed.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="arg1">The arg1.</param>
    /// <param name="arg2">The arg2.</param>
    public static InvalidOperationException InvalidOperation(string format, object arg1, object arg2)
    {
      return InvalidOperation(format, new object[] { arg1, arg2 });
    }

    /// <summary>
    /// Creates the invalid operation exception with a formatted message
    /// using three formatted arguments, if needed.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="arg1">The arg1.</param>
    /// <param name="arg2">The arg2.</param>
    /// <param name="arg3">The arg3.</param>
    public static InvalidOperationException InvalidOperation(string format, object arg1, object arg2, object arg3)
    {
      return InvalidOperation(format, new object[] { arg1, arg2, arg3 });
    }

    /// <summary>
    /// Creates the invalid operation exception with a formatted message
    /// using four formatted arguments, if needed.
    /// </summary>
    /// <param name="format">The format.</param>
    /// <param name="arg1">The arg1.</param>
    /// <param name="arg2">The arg2.</param>
    /// <param name="arg3">The arg3.</param>
    /// <param name="arg4">The arg4.</param>
    public static InvalidOperationException InvalidOperation(string format, object arg1, object arg2, object arg3, object arg4)
    {
      return InvalidOperation(format, new object[] { arg1, arg2, arg3, arg4 });
    }


    /// <summary>
    /// Gets the name of the caller method.
    /// </summary>
    private static string GetCallerMethodName()
    {
      // Two levels up from the factory that called this, which lands on the method that asked for
      // the exception. Each public factory must call this directly, not through a helper, or the
      // count is off by one.
      return GetCallerMethodName(2);
    }

    /// <summary>
    /// Gets the name of the caller method.
    /// </summary>
    /// <param name="levels">The number of levels to go up the stack.  Should be atleast 1.</param>
    private static string GetCallerMethodName(int levels)
    {
      // StackFrame(0) is this method, 1 is the parameterless GetCallerMethodName, 2 is the public
      // factory, 3 is the code that called the factory; so levels 2 plus one here names that
      // outside caller. Adding or removing a wrapper layer shifts which method gets named.
      System.Diagnostics.StackFrame frame = new System.Diagnostics.StackFrame(levels + 1, false);
      return GetMethodName(frame.GetMethod());
    }

    /// <summary>
    /// Returns the name of a method in the Type.MethodName format.
    /// </summary>
    /// <param name="method">The method.</param>
    private static string GetMethodName(MethodBase method)
    {
      if ( null != method )
      {
        // DeclaringType can be null for a module-level method, which is not checked here.
        return method.DeclaringType.Name + "." + method.Name;
      }
      // StackFrame.GetMethod can return null when the frame is not available, so a placeholder
      // name keeps message building from failing.
      return "<Unknown Method>";
    }

    /// <summary>
    /// Adds the specified method name to the beginning of the message if needed.
    /// </summary>
    /// <param name="methodName">Name of the method.</param>
    /// <param name="message">The message.</param>
    private static string PreprendMethodName(string methodName, string message)
    {
      // The check is a case-insensitive substring test, so a message that already mentions the
      // method, for instance "Foo.Bar - ..." from NullArgument, is not prefixed twice. With
      // methodName "Foo.Bar" and message "bad value" the result is "Foo.Bar: bad value".
      if ( message.IndexOf(methodName, StringComparison.OrdinalIgnoreCase) < 0 )
        return methodName + ": " + message;

      return message;
    }


    /// <summary>
    /// Every factory logs each exception it builds, whether or not the caller throws it.
    /// </summary>
    private static Logger m_logger = Logger.Create(typeof(ErrorUtility));
  }
}
