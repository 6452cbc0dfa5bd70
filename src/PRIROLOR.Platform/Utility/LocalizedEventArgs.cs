using System;

namespace PRIROLOR.Platform.Utility
{
  /// <summary>Arguments of the <see cref="INotifyLocalized.Localized"/> event.</summary>
  public class LocalizedEventArgs : EventArgs
  {
  }
}
