/*
 * Base for parameter groups that register their parameters for automatic localization and must
 * later unregister and dispose them. Dispose(true) first removes each parameter's
 * auto-localization by name and then disposes every parameter that implements IDisposable, while
 * the finalizer's Dispose(false) does nothing. Static helpers find a parameter's value within its
 * value domain.
 */
using System;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
   public abstract class ModelParameterGroup : Storage.ParameterGroup, IDisposable
   {
      protected ILocalizationManager lm;

      #region Dispose pattern

      public void Dispose()
      {
         GC.SuppressFinalize(this);
         Dispose(true);
      }

      protected virtual void Dispose(bool disposing)
      {
         if (disposing)
         {
            RemoveAutoLocalization();
            // The count is read once at loop start, so the group must not change size during
            // disposal.
            for (int i = Parameters.Count, j = 0; j < i; j++)
            {
               IDisposable d = Parameters[j] as IDisposable;
               if (d != null)
                  d.Dispose();
            }
         }
      }
      #endregion

      #region Localization
      public virtual void RemoveAutoLocalization()
      {
         for (int i = Parameters.Count, j = 0; j < i; j++)
         {
            IParameter p = Parameters[j];
            // Uses the localization manager passed to the constructor, which rejects null.
            lm.RemoveAutoLocalization(p, p.Name);
         }
      }
      #endregion

      public ModelParameterGroup(ILocalizationManager lm)
      {
         if (lm == null)
            throw new ArgumentNullException("lm", "ModelParameterGroup constructor - the localization manager argument must not be 'null'");

         this.lm = lm;
      }

      public static int ValueDomainIndexString(IParameter parameter)
      {
         // Returns the position of the domain entry whose string value equals ValueString,
         // case-sensitively: a domain "Low","High" with value "High" gives 1. A null parameter or
         // no match gives -1, and every domain value must be a string or the cast throws.
         if (parameter != null)
            for (int i = 0; i < parameter.ValueDomain.List.Count; i++)
               if ((string)parameter.ValueDomain.List[i].Value == parameter.ValueString)
                  return i;

         return -1;
      }

      public static int ValueDomainIndexString(IParameter parameter, string value)
      {
         // Unlike the single-argument form, this one expects a non-null parameter.
         for (int i = 0; i < parameter.ValueDomain.List.Count; i++)
            if ((string)parameter.ValueDomain.List[i].Value == value)
               return i;

         return -1;
      }

      #region Destructor
      ~ModelParameterGroup()
      {
         // Do not re-create Dispose clean-up code here.
         // Calling Dispose(false) is optimal in terms of
         // readability and maintainability.
         Dispose(false);
      }
      #endregion
   }
}
