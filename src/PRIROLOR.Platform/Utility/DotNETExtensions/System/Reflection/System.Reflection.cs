/*
 * Supplies a stand-alone reflection method object whose members all return fixed values, so code
 * that expects a MethodBase can receive one that is named Unknown, has no declaring or reflected
 * type, and does nothing when invoked.
 */
using System.Reflection;
using global::System;
using global::System.Globalization;

namespace PRIROLOR.Platform.Utility.DotNETExtensions.System.Reflection {
  internal class MethodInfoImpl : global::System.Reflection.MethodBase {

    /// <summary>
    /// Matches Name followed by an empty parameter list.
    /// </summary>
    public override string ToString() {
      return "Unknown()";
    }

    /// <summary>
    /// Callers reading DeclaringType or ReflectedType must handle null.
    /// </summary>
    public override global::System.Type DeclaringType {
      get { return null; }
    }

    public override MemberTypes MemberType {
      get { return global::System.Reflection.MemberTypes.Method; }
    }

    public override string Name {
      get { return "Unknown"; }
    }

    public override global::System.Type ReflectedType {
      get { return null; }
    }

    /// <summary>
    /// Returns null rather than an empty array, so callers must check before iterating.
    /// </summary>
    public override object[] GetCustomAttributes(bool inherit) {
      return null;
    }

    public override object[] GetCustomAttributes(global::System.Type attributeType, bool inherit) {
      return null;
    }

    /// <summary>
    /// Null as well, not an empty parameter list.
    /// </summary>
    public override ParameterInfo[] GetParameters() {
      return null;
    }

    public override bool IsDefined(global::System.Type attributeType, bool inherit) {
      return false;
    }

    public override MethodAttributes Attributes {
      get {
        return global::System.Reflection.MethodAttributes.Public;
      }
    }

    public override MethodImplAttributes GetMethodImplementationFlags() {
      return global::System.Reflection.MethodImplAttributes.Managed;
    }

    /// <summary>
    /// A default handle, which refers to no runtime method.
    /// </summary>
    public override RuntimeMethodHandle MethodHandle {
      get { return default(RuntimeMethodHandle); }
    }

    /// <summary>
    /// Ignores every argument and returns null.
    /// </summary>
    public override object Invoke(object obj, BindingFlags invokeAttr, Binder binder, object[] parameters, CultureInfo culture) {
      return null;
    }
  }
}
