/*
 * Builds one complete set of visual styles per color scheme and applies the matching style to each
 * control. ColorSchemeCollection creates a ColorSchemeDefinition for each of five schemes when
 * constructed. It stores each one both in a hashtable keyed by scheme and in a fixed array indexed
 * by registration order. Each ColorSchemeDefinition first builds a Palette of named colors for its
 * scheme, then passes that palette, the scheme and an element class to every style it constructs.
 * Apply then picks the style by the control's element class.
 */
using System.Collections;
using System.Drawing;
using PRIROLOR.BasicEnv.Presentation;


namespace PRIROLOR.BasicEnv.Application
{
	public class ColorSchemeCollection
	{
		/// <summary>
		/// Capacity of the index array; registering more than this many schemes makes
		/// CreateColorSchemeDefinition throw IndexOutOfRangeException when it writes past the end.
		/// </summary>
		private const int maxCount = 10;

		/// <summary>
		/// Lookup by scheme value, kept in step with colorSchemesArray by
		/// CreateColorSchemeDefinition.
		/// </summary>
		private Hashtable colorSchemes;
		private ColorSchemeDefinition[] colorSchemesArray;
		/// <summary>
		/// Number of schemes registered so far, which is also the next free slot in
		/// colorSchemesArray.
		/// </summary>
		int count;

		/// <summary>
		/// The same baseFont is handed to every definition and ends up in each palette.
		/// </summary>
		public ColorSchemeCollection (Font baseFont)
		{
			count = 0;
			colorSchemes = new Hashtable ();
			colorSchemesArray = new ColorSchemeDefinition[maxCount];

			// Registration order sets the integer index used by this[int]; Outdoor is 0.
			CreateColorSchemeDefinition (ColorScheme.Outdoor, baseFont);
			CreateColorSchemeDefinition (ColorScheme.Alhambra, baseFont);
			CreateColorSchemeDefinition (ColorScheme.Arcade, baseFont);
			CreateColorSchemeDefinition (ColorScheme.Night, baseFont);
			CreateColorSchemeDefinition (ColorScheme.Indoor, baseFont);
		}

		/// <summary>
		/// Adds the definition to both stores. Hashtable.Add throws ArgumentException if a scheme
		/// is registered twice, so each scheme may appear only once in the constructor.
		/// </summary>
		void CreateColorSchemeDefinition (ColorScheme scheme, Font baseFont)
		{
			ColorSchemeDefinition newScheme = new ColorSchemeDefinition (scheme, baseFont);
			colorSchemes.Add (scheme, newScheme);
			colorSchemesArray[count] = newScheme;
			count++;
		}

		/// <summary>
		/// Returns null for a scheme that was never registered, since the Hashtable yields null for
		/// a missing key and the cast passes null through.
		/// </summary>
		public ColorSchemeDefinition this [ColorScheme scheme] {
			get {
				return (ColorSchemeDefinition)colorSchemes [scheme];
			}
		}

		/// <summary>
		/// The index follows registration order, so 0 is Outdoor and 4 is Indoor. Slots from Count
		/// up to 9 hold null, and indexes outside 0 to 9 throw IndexOutOfRangeException.
		/// </summary>
		public ColorSchemeDefinition this [int scheme] {
			get {
				return colorSchemesArray [scheme];
			}
		}

		/// <summary>
		/// Bound loops over this[int] with this value, not with the array length of 10.
		/// </summary>
		public int Count {
			get {
				return count;
			}
		}
	}

	/// <summary>
	/// Name-to-color table shared by all styles of one scheme. Every palette holds the same
	/// eighteen base colors, plus extra names that only its own scheme adds.
	/// </summary>
	public class Palette
	{
		private Hashtable colors;
		/// <summary>
		/// Kept only to be exposed through BaseFont; the palette itself does not use it.
		/// </summary>
		private Font baseFont;

		public Palette (ColorScheme scheme, Font baseFont)
		{
			this.baseFont = baseFont;

			colors = new Hashtable ();

			// These base colors are present in every scheme's palette. Keys are case-sensitive,
			// since Hashtable compares strings ordinally by default.
			colors.Add ("Black", Color.Black);
			colors.Add ("White", Color.White);
			colors.Add ("Blue", Color.Blue);
			colors.Add ("Red", Color.Red);
			colors.Add ("VeryLightBlue", Color.FromArgb (0, 190, 255));
			colors.Add ("LightBlue", Color.FromArgb (0, 88, 243));
			colors.Add ("DarkBlue", Color.FromArgb (0, 85, 129));
			colors.Add ("DarkRed", Color.FromArgb (150, 0, 0));
			colors.Add ("DarkGray", Color.FromArgb (128, 128, 128));
			colors.Add ("CursorRed", Color.FromArgb (247, 0, 0));
			colors.Add ("Cyan", Color.FromArgb (0, 255, 255));
			colors.Add ("Yellow", Color.FromArgb (255, 255, 0));
			colors.Add ("Magenta", Color.FromArgb (255, 0, 255));
			colors.Add ("Orange", Color.FromArgb (255, 153, 0));
			colors.Add ("Purple", Color.FromArgb (128, 0, 255));
			colors.Add ("Violet", Color.FromArgb (180, 45, 190));
			colors.Add ("Aqua", Color.Aqua);
			colors.Add ("Green", Color.FromArgb (0, 255, 0));

			// Scheme-specific names are added after the base set. A key repeating a base name
			// would make Hashtable.Add throw, so new names must differ from the eighteen above.
			// One name may appear under two schemes, such as LightGoldenrodYellow for Arcade and
			// Night, because each scheme has its own table.
			switch (scheme) {
			case ColorScheme.Alhambra:
				colors.Add ("AlhambraDarkDarkRed", Color.FromArgb (120, 0, 0));
				colors.Add ("AlhambraDarkSand", Color.FromArgb (254, 230, 146));
				colors.Add ("AlhambraVeryDarkSand", Color.FromArgb (254, 182, 10));
				colors.Add ("AlhambraLightSand", Color.FromArgb (255, 242, 186));
				colors.Add ("AlhambraYellow", Color.FromArgb (255, 255, 0));
				colors.Add ("VeryDarkRed", Color.FromArgb (128, 0, 0));
				break;
			case ColorScheme.Arcade:
				colors.Add ("ArcadeRed", Color.FromArgb (255, 0, 0));
				colors.Add ("ArcadeYellow", Color.FromArgb (255, 255, 0));
				colors.Add ("ArcadeBlue", Color.FromArgb (0, 0, 255));
				colors.Add ("ArcadeDarkRed", Color.FromArgb (200, 0, 0));
				colors.Add ("ArcadeDarkDarkRed", Color.FromArgb (120, 0, 0));
				colors.Add ("ArcadeDarkYellow", Color.FromArgb (231, 144, 47));
				colors.Add ("Orchid", Color.Orchid);
				colors.Add ("LightGoldenrodYellow", Color.LightGoldenrodYellow);
				break;
			case ColorScheme.Indoor:
				colors.Add ("LightGreen", Color.FromArgb (200, 238, 194));
				colors.Add ("DarkGreen", Color.FromArgb (41, 59, 47));
				colors.Add ("DarkDarkGreen", Color.FromArgb (31, 49, 37));
				colors.Add ("MiddleGreen", Color.FromArgb (145, 221, 149));
				colors.Add ("AverageGreen", Color.FromArgb (87, 168, 92));
				colors.Add ("EverGreen", Color.FromArgb (50, 200, 50));
				break;
			case ColorScheme.Night:
				colors.Add ("NightDarkBlue", Color.FromArgb (0, 0, 40));
				colors.Add ("NotSoDarkBlue", Color.FromArgb (0, 0, 60));
				colors.Add ("AverageBlue", Color.FromArgb (0, 0, 128));
				colors.Add ("LightBrown", Color.FromArgb (190, 100, 0));
				colors.Add ("LightGoldenrodYellow", Color.LightGoldenrodYellow);
				colors.Add ("AverageGreen", Color.FromArgb (87, 168, 92));
				break;
			case ColorScheme.Outdoor:
				colors.Add ("DarkDarkGrey", Color.FromArgb (150, 150, 150));
				colors.Add ("SuperDarkGrey", Color.FromArgb (100, 100, 100));
				colors.Add ("LightGray", Color.LightGray);
				colors.Add ("ExtremeLightBlue", Color.FromArgb (155, 225, 255));
				break;
			}
		}

		public Font BaseFont {
			get {
				return baseFont;
			}
		}

		/// <summary>
		/// Looking up a name the scheme never added gives null from the Hashtable, and unboxing
		/// that null to Color throws NullReferenceException. Callers must therefore ask only for
		/// base names or names of this palette's own scheme.
		/// </summary>
		public Color this [string name] {
			get { return (Color)colors [name]; }
		}
	}


	/// <summary>
	/// Holds all styles for one scheme, built once and reused for every control styled under that
	/// scheme.
	/// </summary>
	public class ColorSchemeDefinition
	{
		private Style myFormStyle;
		private Style myFrameStyle;
		private StatusPanelStyle myStatusPanelStyle;
		private Style myButtonStyle;
		private Style myLinkStyle;
		private SpectrumStyle mySpectrumStyle;
		private ProfileStyle myProfileStyle;
		private DecayStyle myDecayStyle;
		private LoggingOverviewStyle myLoggingOverviewStyle;
		private BarGraphStyle myBarGraphStyle;
		private EnhancedBarGraphStyle myEnhancedBarGraphStyle;
		private SIBarGraphStyle mySIBarGraphStyle;
		private DualBarGraphStyle myDualBarGraphStyle;
		private Style myDropDownStyle;
		private InputPanelStyle myInputPanelStyle;
		private MessageBoxStyle myMessageBoxStyle;
		private TreeViewStyle myTreeViewStyle;
		private TabStyle myTabStyle;
		private ValuePanelStyle myValuePanelStyle;
		private CursorSelectionPanelStyle cursorSelectionPanelStyle;
		private ScrollBarStyle myScrollBarStyle;
		private LoginPanelStyle myLoginStyle;
		private HelpPanelStyle myHelpStyle;
		private MiniMsgBoxStyle myMiniMsgBoxStyle;
		private RoomOverviewStyle myRoomOverviewStyle;
		private MeasurementListStyle myMeasurementListStyle;
		private TableStyle myTableStyle;
		private ToolBarPanelStyle myToolBarPanelStyle;
		private Palette myPalette;
		private CppCameraViewStyle myCameraViewStyle;
		private FFTSpectrumStyle myFFTSpectrumStyle;
		private ToleranceValuePanelStyle myToleranceValuePanelStyle;
		private MeasurementListMultiColumnStyle myMeasurementListMultiColumnStyle;
		private SurfaceStyle mySurfaceStyle;
		private BoxStyle myBoxStyle;

		public ColorSchemeDefinition (ColorScheme scheme, Font baseFont)
		{
			// The palette must exist before any style is built, since every style constructor
			// takes it.
			myPalette = new Palette (scheme, baseFont);

			myFormStyle = new Style (scheme, myPalette, ElementClass.Form);
			myFrameStyle = new Style (scheme, myPalette, ElementClass.Frame);
			myStatusPanelStyle = new StatusPanelStyle (scheme, myPalette, ElementClass.Status);
			myButtonStyle = new Style (scheme, myPalette, ElementClass.Button);
			myLinkStyle = new Style (scheme, myPalette, ElementClass.Link);
			mySpectrumStyle = new SpectrumStyle (scheme, myPalette, ElementClass.Spectrum);
			myProfileStyle = new ProfileStyle (scheme, myPalette, ElementClass.Profile);
			myDecayStyle = new DecayStyle (scheme, myPalette, ElementClass.Decay);
			myLoggingOverviewStyle = new LoggingOverviewStyle (scheme, myPalette, ElementClass.LoggingOverview);
			myBarGraphStyle = new BarGraphStyle (scheme, myPalette, ElementClass.BarGraph);
			myEnhancedBarGraphStyle = new EnhancedBarGraphStyle (scheme, myPalette, ElementClass.EnhancedBarGraph);
			mySIBarGraphStyle = new SIBarGraphStyle (scheme, myPalette, ElementClass.SIBarGraph);
			myDualBarGraphStyle = new DualBarGraphStyle (scheme, myPalette, ElementClass.DualBarGraph);
			myDropDownStyle = new Style (scheme, myPalette, ElementClass.DropDown);
			myInputPanelStyle = new InputPanelStyle (scheme, myPalette, ElementClass.InputPanel);
			myMessageBoxStyle = new MessageBoxStyle (scheme, myPalette, ElementClass.MessageBox);
			myTreeViewStyle = new TreeViewStyle (scheme, myPalette, ElementClass.TreeView);
			myTabStyle = new TabStyle (scheme, myPalette, ElementClass.Tab);
			myValuePanelStyle = new ValuePanelStyle (scheme, myPalette, ElementClass.ValuePanel);
			myScrollBarStyle = new ScrollBarStyle (scheme, myPalette, ElementClass.ValuePanel);
			cursorSelectionPanelStyle = new CursorSelectionPanelStyle (scheme, myPalette, ElementClass.cursorSelectionPanel);
			myLoginStyle = new LoginPanelStyle (scheme, myPalette, ElementClass.Login);
			myHelpStyle = new HelpPanelStyle (scheme, myPalette, ElementClass.Login);
			myMiniMsgBoxStyle = new MiniMsgBoxStyle (scheme, myPalette, ElementClass.MiniMsgBox);
			myRoomOverviewStyle = new RoomOverviewStyle (scheme, myPalette, ElementClass.RoomOverview);
			myMeasurementListStyle = new MeasurementListStyle (scheme, myPalette, ElementClass.MeasurementList);
			myTableStyle = new TableStyle (scheme, myPalette, ElementClass.Table);
			myFFTSpectrumStyle = new FFTSpectrumStyle (scheme, myPalette, ElementClass.FFTSpectrum);
			myToolBarPanelStyle = new ToolBarPanelStyle (scheme, myPalette, ElementClass.ToolBarPanel);
			myCameraViewStyle = new CppCameraViewStyle (scheme, myPalette, ElementClass.CppCameraView);
			myMeasurementListMultiColumnStyle = new MeasurementListMultiColumnStyle (scheme, myPalette, ElementClass.MeasurementListMultiColumn);
			mySurfaceStyle = new SurfaceStyle (scheme, myPalette, ElementClass.Surface);
			myToleranceValuePanelStyle = new ToleranceValuePanelStyle (scheme, myPalette, ElementClass.ToleranceValuePanel);
			myBoxStyle = new BoxStyle (scheme, myPalette, ElementClass.Box);
		}

		/// <summary>
		/// Does nothing when the control has no element class, and likewise for an element class
		/// that has no case below. Each case applies exactly one style and returns, so a control
		/// never receives two styles from one call.
		/// </summary>
		public void Apply (PRIROLOR.BasicEnv.Presentation.CppControl target)
		{
			if (target.ElementClass == null)
				return;

			// The cast comes after the null check, which has already returned when the control has
			// no element class.
			switch ((ElementClass)target.ElementClass) {
			case ElementClass.Form:
				myFormStyle.Apply (target);
				return;

			case ElementClass.BarGraph:
				myBarGraphStyle.Apply (target);
				return;

			case ElementClass.EnhancedBarGraph:
				myEnhancedBarGraphStyle.Apply (target);
				return;

			case ElementClass.SIBarGraph:
				mySIBarGraphStyle.Apply (target);
				return;

			case ElementClass.DualBarGraph:
				myDualBarGraphStyle.Apply (target);
				return;

			case ElementClass.Button:
				myButtonStyle.Apply (target);
				return;

			case ElementClass.DropDown:
				myDropDownStyle.Apply (target);
				return;

			case ElementClass.Frame:
				myFrameStyle.Apply (target);
				return;

			case ElementClass.InputPanel:
				myInputPanelStyle.Apply (target);
				return;

			case ElementClass.Link:
				myLinkStyle.Apply (target);
				return;

			case ElementClass.MessageBox:
				myMessageBoxStyle.Apply (target);
				return;

			case ElementClass.Spectrum:
				mySpectrumStyle.Apply (target);
				return;

			case ElementClass.Profile:
				myProfileStyle.Apply (target);
				return;

			case ElementClass.Decay:
				myDecayStyle.Apply (target);
				return;

			case ElementClass.LoggingOverview:
				myLoggingOverviewStyle.Apply (target);
				return;

			case ElementClass.Status:
				myStatusPanelStyle.Apply (target);
				return;

			case ElementClass.Tab:
				myTabStyle.Apply (target);
				return;

			case ElementClass.TreeView:
				myTreeViewStyle.Apply (target);
				return;

			case ElementClass.ValuePanel:
				myValuePanelStyle.Apply (target);
				return;

			case ElementClass.ScrollBar:
				myScrollBarStyle.Apply (target);
				return;

			case ElementClass.cursorSelectionPanel:
				cursorSelectionPanelStyle.Apply (target);
				return;

			case ElementClass.Login:
				myLoginStyle.Apply (target);
				return;

			case ElementClass.HelpPanel:
				myHelpStyle.Apply (target);
				return;

			case ElementClass.MiniMsgBox:
				myMiniMsgBoxStyle.Apply (target);
				return;

			case ElementClass.RoomOverview:
				myRoomOverviewStyle.Apply (target);
				return;

			case ElementClass.MeasurementList:
				myMeasurementListStyle.Apply (target);
				return;

			case ElementClass.Table:
				myTableStyle.Apply (target);
				return;

			case ElementClass.FFTSpectrum:
				myFFTSpectrumStyle.Apply (target);
				return;

			case ElementClass.ToolBarPanel:
				myToolBarPanelStyle.Apply (target);
				return;

			case ElementClass.CppCameraView:
				myCameraViewStyle.Apply (target);
				return;

			case ElementClass.MeasurementListMultiColumn:
				myMeasurementListMultiColumnStyle.Apply (target);
				return;

			case ElementClass.Surface:
				mySurfaceStyle.Apply (target);
				return;

			case ElementClass.ToleranceValuePanel:
				myToleranceValuePanelStyle.Apply (target);
				return;

			case ElementClass.Box:
				myBoxStyle.Apply (target);
				return;
			}
		}
	}
}
