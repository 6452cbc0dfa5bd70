using System;
using System.Collections.ObjectModel;
using System.Collections;
using System.Globalization;

namespace PRIROLOR.Platform.Utility
{
  /// <summary>Represents a collection of <see cref="ILocalizationManager"/> objects.</summary>
  public class LocalizationManagerCollection : CollectionEvents<ILocalizationManager>, ILocalizationManagerCollection, ICloneable
  {
    #region Properties
    /// <summary>Get or set the <see cref="ILocalizationManager"/> object specified by its name.</summary>
    /// <value>The named localization manager.</value>
    public virtual ILocalizationManager this[string name]
    {
      get
      {
        foreach (ILocalizationManager lm in this)
          if (String.Compare(name, lm.Name, StringComparison.OrdinalIgnoreCase) == 0)
            return lm;
        // Returns null when no name matches; with duplicate names the first one enumerated wins.
        return null;
      }
      set
      {
        int count = Count;
        for (int index = 0; index < count; index++)
        {
          ILocalizationManager lm = this[index];
          if (String.Compare(name, lm.Name, StringComparison.OrdinalIgnoreCase) == 0)
          {
            // Only the first case-insensitive match is replaced; the new value's own name is not
            // checked against name.
            this[index] = value;
            return;
          }
        }
        // The setter never adds a manager; an unknown name throws.
        throw new ArgumentException(
          String.Format(CultureInfo.InvariantCulture, "LocalizationManagerCollection.this[string] - the 'name'='{0}' isn't found in collection", name),
          "name"
          );
      }
    }
    #endregion

    #region Methods
    #region Public

    #region Clone
    public object Clone()
    {
      // Rebuilds through the ICollection constructor, so every item is type-checked again.
      return new LocalizationManagerCollection(this);
    }
    #endregion
    #endregion
    #endregion

    #region Constructors
    /// <summary>Creates an instance of a <see cref="LocalizationManagerCollection"/> object.</summary>
    public LocalizationManagerCollection()
    { }

    /// <summary>Creates an instance of a <see cref="LocalizationManagerCollection"/> object.</summary>
    /// <param name="objs">A collection of objects to be added to the new collection.</param>
    public LocalizationManagerCollection(ICollection objs)
    {
      foreach (object obj in objs)
      {
        // A null element also fails this test, so nulls cannot enter through this constructor.
        if (!(obj is ILocalizationManager))
        {
          throw new InvalidOperationException("LocalizationManagerCollection constructor - All objects added to LocalizationManagerCollection must implement ILocalizationManager");
        }
        Add((ILocalizationManager) obj);
      }
    }
    #endregion
  }
}
