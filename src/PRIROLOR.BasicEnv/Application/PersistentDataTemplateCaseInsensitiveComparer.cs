/*
 * Orders PersistentDataTemplate objects by Title, ignoring case, under the culture given to the
 * constructor, for IComparer-based sorting.
 */
using System;
using System.Collections;
using System.Globalization;

namespace PRIROLOR.BasicEnv.Application
{
  public class PersistentDataTemplateCaseInsensitiveComparer : IComparer
  {
    private CultureInfo culture;


    /// <summary>
    /// Anything that is not a PersistentDataTemplate, including null, sorts before every template,
    /// and two such values compare equal.
    /// </summary>
    public virtual int Compare (Object x, Object y)
    {
      PersistentDataTemplate             templateX = x as PersistentDataTemplate;
      PersistentDataTemplate             templateY = y as PersistentDataTemplate;

      if (templateX == null)
      {
        if (templateY == null)
          return (0);
        return (-1);
      }
      if (templateY == null)
        return (1);
      return (string.Compare (templateX.Title, templateY.Title, true, culture));
    }


    public PersistentDataTemplateCaseInsensitiveComparer (CultureInfo culture)
    {
      if (culture == null)
        throw new System.ArgumentNullException ("culture", "PersistentDataTemplateCaseInsensitiveComparer constructor - a non-null 'culture' argument must be supplied");
      this.culture = culture;
    }
  }
}
