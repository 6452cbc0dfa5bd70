/*
 * Styles the tool bar panel by setting only the inherited image variant for each color scheme,
 * after the base setup; Apply is not overridden, so the inherited Apply is used.
 */
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Implements the layout for the tool bar panel.
	/// </summary>
	public class ToolBarPanelStyle : Style
	{
		public ToolBarPanelStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) : base(scheme, thePalette, theClass)
		{
		}
	  #region abstract implementations
	  protected override void SetAlhambraStyle()
	  {
	  	  base.SetAlhambraStyle();
		  myImageVariant = "WHITE";
	  }
	  protected override void SetArcadeStyle()
	  {
	  	  base.SetArcadeStyle();
		  // Arcade takes YELLOW and Night takes RED; the other three schemes take WHITE.
		  myImageVariant = "YELLOW";
	  }
	  protected override void SetIndoorStyle()
	  {
	  	  base.SetIndoorStyle();
		  myImageVariant = "WHITE";
	  }
	  protected override void SetNightStyle()
	  {
	  	  base.SetNightStyle();
		  myImageVariant = "RED";
	  }
	  protected override void SetOutdoorStyle()
	  {
	  	  base.SetOutdoorStyle();
		  myImageVariant = "WHITE";
	  }
		#endregion // abstract
	  
	}
}
