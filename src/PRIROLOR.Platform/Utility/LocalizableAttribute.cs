using System;

namespace PRIROLOR.Platform.Utility
{
  /// <summary>
  /// Marks a field or property for the automatic localization of the LocalizationManager:
  /// Localize tells whether it is localized, a non-blank Name replaces the member name in the resource name.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
  public sealed class LocalizableAttribute : Attribute
  {
    private bool localize;
    private string name;

    /// <summary>Whether the member is localized.</summary>
    public bool Localize { get { return localize; } }

    /// <summary>The name used for the member in the resource name ('null' or blank: the member name).</summary>
    public string Name { get { return name; } set { name = value; } }

    /// <summary>Creates the attribute.</summary>
    public LocalizableAttribute(bool localize)
    {
      this.localize = localize;
    }
  }
}
