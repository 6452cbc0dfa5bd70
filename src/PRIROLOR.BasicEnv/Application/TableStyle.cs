/*
 * Styles tables purely through the inherited Style: every color-scheme override and Apply only
 * call the base class, so tables get the shared defaults for each scheme.
 */
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Implements the layout for tables.
	/// </summary>
	public class TableStyle : Style
	{
		public TableStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) : base(scheme, thePalette, theClass)
		{
		}
	  #region abstract implementations
		protected override void SetAlhambraStyle()
		{
			base.SetAlhambraStyle();
		}
		protected override void SetArcadeStyle()
		{
			base.SetArcadeStyle();
		}
		protected override void SetIndoorStyle()
		{
			base.SetIndoorStyle();
		}
		protected override void SetNightStyle()
		{
			base.SetNightStyle();
		}
		protected override void SetOutdoorStyle()
		{
			base.SetOutdoorStyle();
		}
	  #endregion // abstract

	  /// <summary>
	  /// With no cast here, Apply accepts any CppControl, not only a table.
	  /// </summary>
	  public override void Apply(CppControl target)
	  {
	  	  base.Apply(target);
	  }
	}
}
