namespace PRIROLOR.Platform.Utility
{
  /// <summary>Represents a collection of <see cref="ILocalizationManager"/> objects.</summary>
  public interface ILocalizationManagerCollection : System.Collections.Generic.ICollectionEvents<ILocalizationManager>
  {
    /// <summary>Get or set the <see cref="ILocalizationManager"/> object specified by its name.</summary>
    /// <value>The named localization manager.</value>
    ILocalizationManager this[string name] { get; set; }
  }
}
