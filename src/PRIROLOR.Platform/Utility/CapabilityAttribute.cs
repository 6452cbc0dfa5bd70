/*
 * Carries one name and yes/no flag that can be attached several times to a class or interface and
 * is inherited by subclasses; Capability.IsCapableOf looks it up by name.
 */
using System;

namespace PRIROLOR.Platform.Utility
{
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple=true, Inherited=true)]
  public sealed class CapabilityAttribute : Attribute
  {
    private string m_name;
    private bool m_hasCapability;

    //////////////////////////////////////////////////

    public string Name
    {
      get
      {
        return m_name;
      }
    }

    //////////////////////////////////////////////////

    public bool HasCapability
    {
      get
      {
        return m_hasCapability;
      }
    }

    //////////////////////////////////////////////////

    public CapabilityAttribute ( string name, bool hasCapability )
    {

      // The name is not validated; a null or blank name can never be matched, because lookups
      // reject such names first.
      m_name = name;
      m_hasCapability = hasCapability;
    }
  }
}
