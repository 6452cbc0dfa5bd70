/*
 * Answers whether a class, or an object's runtime type, is marked as having a named capability by
 * reading the CapabilityAttribute instances on the type and the classes it inherits from. The
 * object overload checks its argument and hands the runtime type to the type overload, which
 * returns the flag of a matching attribute and throws when no name matches.
 */
using System;
using System.Reflection;
using System.Globalization;

namespace PRIROLOR.Platform.Utility
{
  public static class Capability
  {
    public static bool IsCapableOf( Type classType, string capability )
    {

      if ( classType == null )
        throw new ArgumentNullException ( "classType", String.Format ( CultureInfo.InvariantCulture, "{0} - The 'classType' argument must not be 'null'", "Capability.IsCapableOf" ) );

      if ( capability == null || capability.Length == 0 )
        throw new ArgumentException ( String.Format ( CultureInfo.InvariantCulture, "{0} - The 'capability' argument must not be 'null' or blank", "Capability.IsCapableOf" ), "capability" );

      // Passing true also collects attributes declared on base classes, so a subclass answers for
      // capabilities its ancestors declared.
      CapabilityAttribute [] c = ( CapabilityAttribute [] ) Attribute.GetCustomAttributes ( classType, typeof ( CapabilityAttribute ), true );
      if ( c == null )
        throw new InvalidOperationException ( String.Format ( CultureInfo.InvariantCulture, "{0} - No capabilities with name: '{1}' for type: '{2}'", "Capability.IsCapableOf", capability, classType.FullName ) );

      // If several attributes share the requested name, whichever the reflection call returns
      // first decides the result.
      foreach ( CapabilityAttribute ca in c )
        if ( String.Compare ( ca.Name, capability, StringComparison.InvariantCulture ) == 0 )
          return ca.HasCapability;

      // Reaching this line means nothing matched, which includes a type with no capability
      // attributes at all, so callers get an exception rather than false.
      throw new ArgumentOutOfRangeException ( "capability", String.Format ( CultureInfo.InvariantCulture, "{0} - Unknown capability: '{1}'", "Capability.IsCapableOf", capability ) );

    }

    public static bool IsCapableOf( object obj, string capability )
    {

      if ( obj == null )
        throw new ArgumentNullException ( "obj", String.Format ( CultureInfo.InvariantCulture, "{0} - The 'obj' argument must not be 'null'", "Capability.IsCapableOf" ) );

      // Uses the runtime type, so a derived instance is judged by its own and inherited attributes
      // rather than by the declared variable type.
      return IsCapableOf ( obj.GetType (), capability );

    }

  }

}
