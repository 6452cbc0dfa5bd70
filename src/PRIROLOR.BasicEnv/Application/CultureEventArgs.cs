/*
 * Carries a CultureChanges value to culture event handlers; it is set once at construction and
 * exposed read-only.
 */
using System;

namespace PRIROLOR.BasicEnv.Application
{
   public class CultureEventArgs : EventArgs
   {
      private CultureChanges cultureChanges;

      public CultureChanges CultureChanges { get { return cultureChanges; } }

      public CultureEventArgs(CultureChanges cultureChanges)
      {
         this.cultureChanges = cultureChanges;
      }
   }
}
