/*
 * Styles the surface graph: each color-scheme override runs the base Style setup, then picks six
 * graph colors from the palette by name. These are grid, cursor, segment text and the running,
 * paused and stored states. Apply runs the base Apply, casts the target to CppSurfaceView, packs
 * the six colors into an array slotted by CppControl.ColorIndex and hands it to SetGraphColors in
 * one call.
 */
using System.Drawing;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Implements the style for the surface graph.
	/// </summary>
	public class SurfaceStyle : Style
	{
		/// <summary>
		/// These fields are private, so only the scheme methods here set them and only Apply reads
		/// them.
		/// </summary>
		private Color colorGrid;
		private Color colorCursor;
		private Color colorSegmentText;
		private Color colorRunning;
		private Color colorPaused;
		private Color colorStored;
    	
		public SurfaceStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) : base(scheme, thePalette, theClass)
		{
		}
    	#region abstract implementations
		protected override void SetAlhambraStyle()
		{
			base.SetAlhambraStyle();
			colorGrid = myPalette["Blue"];
			colorCursor = myPalette["Red"];
			colorSegmentText = myPalette["Black"];
			colorRunning = myPalette["Green"];
			colorPaused = myPalette["Yellow"];
			colorStored = myPalette["Cyan"];
		}
		protected override void SetArcadeStyle()
		{
			base.SetArcadeStyle();
			colorGrid = myPalette["White"];
			colorCursor = myPalette["LightBlue"];
			colorSegmentText = myPalette["Black"];
			colorRunning = myPalette["Green"];
			colorPaused = myPalette["Yellow"];
			colorStored = myPalette["Cyan"];
		}
		protected override void SetIndoorStyle()
		{
			base.SetIndoorStyle();
			colorGrid = myPalette["Blue"];
			colorCursor = myPalette["CursorRed"];
			colorSegmentText = myPalette["Black"];
			colorRunning = myPalette["Green"];
			colorPaused = myPalette["Yellow"];
			colorStored = myPalette["Cyan"];
		}
		protected override void SetNightStyle()
		{
			base.SetNightStyle();
			// Night replaces every graph color and uses DarkRed for both grid and segment text,
			// while the other four schemes share Green, Yellow and Cyan for the three state
			// colors.
			colorGrid = myPalette["DarkRed"];
			colorCursor = myPalette["LightBrown"];
			colorSegmentText = myPalette["DarkRed"];
			colorRunning = myPalette["AverageGreen"];
			colorPaused = myPalette["Orange"];
			colorStored = myPalette["AverageBlue"];
		}
		protected override void SetOutdoorStyle()
		{
			base.SetOutdoorStyle();
			colorGrid = myPalette["Black"];
			colorCursor = myPalette["Red"];
			colorSegmentText = myPalette["Black"];
			colorRunning = myPalette["Green"];
			colorPaused = myPalette["Yellow"];
			colorStored = myPalette["Cyan"];
		}
		#endregion // abstract

		public override void Apply(CppControl target)
	  {
		  base.Apply(target);
		  CppSurfaceView postTarget = (CppSurfaceView)target;
		  // Each slot is addressed by casting a ColorIndex value to int, so every ColorIndex used
		  // below must be less than 6, or its assignment throws IndexOutOfRangeException.
		  Color[] colors = new Color[6];
		  colors[(int)CppControl.ColorIndex.Grid] = colorGrid;
		  colors[(int)CppControl.ColorIndex.Cursor] = colorCursor;
		  colors[(int)CppControl.ColorIndex.SegmentText] = colorSegmentText;
		  colors[(int)CppControl.ColorIndex.Running] = colorRunning;
		  colors[(int)CppControl.ColorIndex.Paused] = colorPaused;
		  colors[(int)CppControl.ColorIndex.Stored] = colorStored;
		  postTarget.SetGraphColors(colors);
	  }
	}
}
