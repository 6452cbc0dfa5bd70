/*
 * Resolves named palette colors into one set of look values for a given color scheme and element
 * class, and copies them onto a control. The constructor stores the scheme, palette, class and
 * base font and sets the active element width to 1. It then calls one of five virtual scheme
 * methods, so a subclass override runs inside the base constructor, before the subclass's own
 * constructor body. Each scheme method first assigns values for the whole scheme and then switches
 * on the element class to override a few of them. Apply later copies the eight results onto a
 * control, and subclasses extend both the scheme methods and Apply.
 */
using PRIROLOR.BasicEnv.Presentation;
using System.Drawing;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Style implements basic graphic sheme for the application. 
	/// </summary>
	public class Style
	{
		/// <summary>
		/// The scheme methods fill these six look values. The active element width is set by the
		/// constructor and raised by some scheme methods.
		/// </summary>
		protected Color myBackColor;
		protected Color myForeColor;
		protected Color myDisabledColor;
		protected Font	myFont;
		protected int myActiveElementWidth;
		protected Color myActiveElementColor;
		protected string myImageScheme;
		protected string myImageVariant;
		protected Palette myPalette;
		protected ColorScheme myScheme;
		protected ElementClass myClass;

		/// <summary>
		/// Base constructor.
		/// </summary>
		/// <param name="scheme">Color scheme for the application.</param>
		/// <param name="thePalette">Palette to use.</param>
		/// <param name="theClass">Class of element to apply style to.</param>
		public Style(ColorScheme scheme, Palette thePalette, ElementClass theClass)
		{
			myScheme = scheme;
			myPalette = thePalette;
			myClass = theClass;
			// The font is set before the scheme switch so that scheme methods and subclass
			// constructors can derive fonts from it.
			myFont = myPalette.BaseFont;
			// This width of 1 survives unless the scheme is Outdoor, which uses 2 for every class,
			// or the element is a Button in the other schemes.
			myActiveElementWidth = 1;
			// set values in subclass method
			switch (myScheme)
			{
				// A scheme that matches none of these cases runs no scheme method. The colors then
				// stay at default(Color), and the image scheme and variant stay null.
				case ColorScheme.Outdoor:
				{
					SetOutdoorStyle();
					break;
				}
				case ColorScheme.Indoor:
				{
					SetIndoorStyle();
					break;
				}
				case ColorScheme.Arcade:
				{
					SetArcadeStyle();
					break;
				}
				case ColorScheme.Night:
				{
					SetNightStyle();
					break;
				}
				case ColorScheme.Alhambra:
				{
					SetAlhambraStyle();
					break;
				}
			}
		}

		#region INDOOR
		/// <summary>
		/// Example: Indoor with Spectrum gives back DarkGreen, fore White, active White, disabled
		/// DarkGray, width 1 and image scheme "DAY".
		/// </summary>
		protected virtual void SetIndoorStyle()
		{
			myBackColor = myPalette["LightGreen"];
			myForeColor = myPalette["Black"];
			myDisabledColor = myPalette["DarkGray"];
			myActiveElementColor = myPalette["Black"];
			myImageScheme = "DAY";
			myImageVariant = "";

			// The class switch only overrides the defaults set above. Every case listed together
			// with default changes nothing.
			switch (myClass)
			{
				case ElementClass.Spectrum:
				case ElementClass.Profile:
				case ElementClass.Decay:
				case ElementClass.BarGraph:
				case ElementClass.LoggingOverview:
				case ElementClass.FFTSpectrum:
				case ElementClass.ToolBarPanel:
				case ElementClass.DualBarGraph:
				case ElementClass.EnhancedBarGraph:
				case ElementClass.SIBarGraph:
				{
					myBackColor = myPalette["DarkGreen"];
					myForeColor = myPalette["White"];
					myActiveElementColor = myPalette["White"];
					break;
				}
				// Only the background changes here, so text stays Black.
				case ElementClass.Status:
				case ElementClass.DropDown:
				case ElementClass.InputPanel:
				case ElementClass.ScrollBar:
				case ElementClass.CppCameraView:
				{
					myBackColor = myPalette["MiddleGreen"];
					break;
				}
				case ElementClass.Frame:
				case ElementClass.Tab:
				{
					myBackColor = myPalette["Black"];
					myForeColor = myPalette["White"];
					myActiveElementColor = myPalette["White"];
					break;
				}
				case ElementClass.Link:
				{
					myForeColor = myPalette["Blue"];
					break;
				}
				// Buttons get a thicker active element outline as well as their own background.
				case ElementClass.Button:
				{
					myBackColor = myPalette["MiddleGreen"];
					myActiveElementWidth = 2;
					break;
				}
				case ElementClass.Box:
				case ElementClass.Surface:
				{
					myForeColor = myPalette["DarkDarkGreen"];
					break;
				}
				case ElementClass.MessageBox:
				case ElementClass.TreeView:
				case ElementClass.ValuePanel:
				case ElementClass.Login:
				case ElementClass.HelpPanel:
				case ElementClass.MiniMsgBox:
				case ElementClass.RoomOverview:
				case ElementClass.MeasurementList:
				case ElementClass.Table:
				case ElementClass.cursorSelectionPanel:
				case ElementClass.MeasurementListMultiColumn:
				case ElementClass.ToleranceValuePanel:
				default:
				{
					break;
				}
			}
		}
		#endregion

		#region	ARCADE
		/// <summary>
		/// Unlike the other schemes, DropDown and InputPanel share the graph classes' ArcadeBlue
		/// background here. Box has no case, so it keeps the ArcadeYellow foreground.
		/// </summary>
		protected virtual void SetArcadeStyle()
		{
			myBackColor = myPalette["ArcadeRed"];
			myForeColor = myPalette["ArcadeYellow"];
			myDisabledColor = myPalette["DarkGray"];
			myActiveElementColor = myPalette["ArcadeYellow"];
			myImageScheme = "DAY";
			myImageVariant = "";

			switch (myClass)
			{
				case ElementClass.Spectrum:
				case ElementClass.Profile:
				case ElementClass.Decay:
				case ElementClass.BarGraph:
				case ElementClass.DropDown:
				case ElementClass.InputPanel:
				case ElementClass.LoggingOverview:
				case ElementClass.FFTSpectrum:
				case ElementClass.ToolBarPanel:
				case ElementClass.DualBarGraph:
				case ElementClass.EnhancedBarGraph:
				case ElementClass.SIBarGraph:
				{
					myBackColor = myPalette["ArcadeBlue"];
					break;
				}
				// These classes invert the scheme: yellow background with Black text and active
				// element.
				case ElementClass.Status:
				case ElementClass.ScrollBar:
				case ElementClass.cursorSelectionPanel:
				case ElementClass.CppCameraView:
				{
					myBackColor = myPalette["ArcadeYellow"];
					myForeColor = myPalette["Black"];
					myActiveElementColor = myPalette["Black"];
					break;
				}

				// Only the background changes, so Frame and Tab keep ArcadeYellow text.
				case ElementClass.Frame:
				case ElementClass.Tab:
				{
					myBackColor = myPalette["Black"];
					break;
				}

				case ElementClass.Link:
				{
					myForeColor = myPalette["Blue"];
					break;
				}
				case ElementClass.Button:
				{
					myBackColor = myPalette["ArcadeBlue"];
					myActiveElementWidth = 2;
					break;
				}

				case ElementClass.MessageBox:
				case ElementClass.TreeView:
				case ElementClass.ValuePanel:
				case ElementClass.Login:
				case ElementClass.HelpPanel:
				case ElementClass.MiniMsgBox:
				case ElementClass.RoomOverview:
				case ElementClass.MeasurementList:
				case ElementClass.Table:
				case ElementClass.MeasurementListMultiColumn:
				case ElementClass.Surface:
				case ElementClass.ToleranceValuePanel:
				default:
				{
					break;
				}
			}
		}
		#endregion

		#region	NIGHT
		/// <summary>
		/// Night is the only scheme that uses image scheme "NIGHT" and a Black disabled color.
		/// </summary>
		protected virtual void SetNightStyle()
		{
			myBackColor = myPalette["NightDarkBlue"];
			myForeColor = myPalette["DarkRed"];
			myDisabledColor = myPalette["Black"];
			myActiveElementColor = myPalette["DarkRed"];
			myImageScheme = "NIGHT";
			myImageVariant = "";

			switch (myClass)
			{
				// Frame and Tab are grouped with the graph classes here and only get a Black
				// background, keeping DarkRed text.
				case ElementClass.Frame:
				case ElementClass.Spectrum:
				case ElementClass.Profile:
				case ElementClass.Decay:
				case ElementClass.BarGraph:
				case ElementClass.Tab:
				case ElementClass.LoggingOverview:
				case ElementClass.FFTSpectrum:
				case ElementClass.ToolBarPanel:
				case ElementClass.DualBarGraph:
				case ElementClass.EnhancedBarGraph:
				case ElementClass.SIBarGraph:
				{
					myBackColor = myPalette["Black"];
					break;
				}
				case ElementClass.Status:
				case ElementClass.DropDown:
				case ElementClass.InputPanel:
				case ElementClass.ScrollBar:
				case ElementClass.CppCameraView:
				{
					myBackColor = myPalette["NotSoDarkBlue"];
					break;
				}

				case ElementClass.Link:
				{
					myForeColor = myPalette["LightBrown"];
					break;
				}
				case ElementClass.Button:
				{
					myBackColor = myPalette["NotSoDarkBlue"];
					myActiveElementWidth = 2;
					break;
				}
				case ElementClass.MessageBox:
				case ElementClass.TreeView:
				case ElementClass.ValuePanel:
				case ElementClass.Login:
				case ElementClass.HelpPanel:
				case ElementClass.MiniMsgBox:
				case ElementClass.RoomOverview:
				case ElementClass.MeasurementList:
				case ElementClass.Table:
				case ElementClass.cursorSelectionPanel:
				case ElementClass.MeasurementListMultiColumn:
				case ElementClass.Surface:
				case ElementClass.ToleranceValuePanel:
				default:
				{
					break;
				}
			}
		}
		#endregion

		#region	OUTDOOR
		/// <summary>
		/// Outdoor sets width 2 for every class, so Button needs no case of its own and keeps White
		/// background with Black text.
		/// </summary>
		protected virtual void SetOutdoorStyle()
		{
			myBackColor = myPalette["White"];
			myForeColor = myPalette["Black"];
			myDisabledColor = myPalette["DarkGray"];
			myActiveElementColor = myPalette["Black"];
			myActiveElementWidth = 2;
			myImageScheme = "DAY";
			myImageVariant = "";

			switch (myClass)
			{
				case ElementClass.Frame:
				case ElementClass.Spectrum:
				case ElementClass.Profile:
				case ElementClass.Decay:
				case ElementClass.BarGraph:
				case ElementClass.Tab:
				case ElementClass.LoggingOverview:
				case ElementClass.FFTSpectrum:
				case ElementClass.ToolBarPanel:
				case ElementClass.DualBarGraph:
				case ElementClass.EnhancedBarGraph:
				case ElementClass.SIBarGraph:
				{
					// Graph, Frame and Tab elements become inverted: Black background with White
					// text and active element.
					myBackColor = myPalette["Black"];
					myForeColor = myPalette["White"];
					myActiveElementColor = myPalette["White"];
					break;
				}

				case ElementClass.Link:
				{
					myForeColor = myPalette["Blue"];
					break;
				}

				case ElementClass.Status:
				case ElementClass.Button:
				case ElementClass.DropDown:
				case ElementClass.InputPanel:
				case ElementClass.MessageBox:
				case ElementClass.TreeView:
				case ElementClass.cursorSelectionPanel:
				case ElementClass.Surface:
				case ElementClass.ToleranceValuePanel:
				default:
				{
					break;
				}
			}
		}

		#endregion

		#region	ALHAMBRA
		/// <summary>
		/// Alhambra defaults the active element to DarkRed, unlike the Black used by Indoor and
		/// Outdoor.
		/// </summary>
		protected virtual void SetAlhambraStyle()
		{
			myBackColor = myPalette["AlhambraLightSand"];
			myForeColor = myPalette["Black"];
			myDisabledColor = myPalette["DarkGray"];
			myActiveElementColor = myPalette["DarkRed"];
			myImageScheme = "DAY";
			myImageVariant = "";

			switch (myClass)
			{
				case ElementClass.Spectrum:
				case ElementClass.Profile:
				case ElementClass.Decay:
				case ElementClass.BarGraph:
				case ElementClass.LoggingOverview:
				case ElementClass.FFTSpectrum:
				case ElementClass.ToolBarPanel:
				case ElementClass.DualBarGraph:
				case ElementClass.EnhancedBarGraph:
				case ElementClass.SIBarGraph:
				{
					myBackColor = myPalette["VeryDarkRed"];
					myForeColor = myPalette["White"];
					myActiveElementColor = myPalette["White"];
					break;
				}
				case ElementClass.Status:
				case ElementClass.DropDown:
				case ElementClass.InputPanel:
				case ElementClass.ScrollBar:
				case ElementClass.CppCameraView:
				{
					myBackColor = myPalette["AlhambraDarkSand"];
					break;
				}
				case ElementClass.Frame:
				case ElementClass.Tab:
				{
					myBackColor = myPalette["Black"];
					myForeColor = myPalette["White"];
					myActiveElementColor = myPalette["White"];
					break;
				}
				case ElementClass.Link:
				{
					myForeColor = myPalette["Blue"];
					break;
				}
				case ElementClass.Button:
				{
					myBackColor = myPalette["AlhambraDarkSand"];
					myActiveElementWidth = 2;
					break;
				}

				// Box and Surface keep the sand background and only switch to a darker red text.
				case ElementClass.Box:
				case ElementClass.Surface:
				{
					myForeColor = myPalette["AlhambraDarkDarkRed"];
					break;
				}
				case ElementClass.MessageBox:
				case ElementClass.TreeView:
				case ElementClass.ValuePanel:
				case ElementClass.Login:
				case ElementClass.HelpPanel:
				case ElementClass.MiniMsgBox:
				case ElementClass.RoomOverview:
				case ElementClass.MeasurementList:
				case ElementClass.Table:
				case ElementClass.cursorSelectionPanel:
				case ElementClass.MeasurementListMultiColumn:
				case ElementClass.ToleranceValuePanel:
				default:
				{
					break;
				}
			}
		}
		#endregion

		/// <summary>
		/// Apply style o control.
		/// </summary>
		/// <param name="target">Control to apply to.</param>
		public virtual void Apply(CppControl target)
		{
			// Copies exactly the values chosen at construction and casts nothing, so it works on
			// any CppControl. Subclasses call this first and then set their own view-specific
			// properties.
			target.BackColor = myBackColor;
			target.NormalForeColor = myForeColor;
			target.DisabledForeColor = myDisabledColor;
			target.Font = myFont;
			target.ActiveElementWidth = myActiveElementWidth;
			target.ActiveElementColor = myActiveElementColor;
			target.ImageScheme = myImageScheme;
			target.ImageVariant = myImageVariant;
		}
	}
}
