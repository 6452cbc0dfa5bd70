/*
 * Declares shared presentation enums and the ISurface contract for a drawing area with a size, an
 * optional native bitmap background, grid, cursor, blending, display toggles and render mode.
 * Several toggles are write-only, so grid colour, labels, smileys and label drawing can be set but
 * not read back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// ISegment.State uses this same enum.
	/// </summary>
	public enum State
	{
		None,
		Running,
		Paused		
	}	
	
	public enum TotalSurfaceMode
	{
		Undefined,
		Custom,
		Box
	}
	
	public enum Zoom
	{
		In,
		Out
	}
	
	public enum Scale
	{
		Up,
		Down
	}
	
	public enum Style
	{
		Undefined,
		Spaces,
		Lines
	}
	
	public enum SurfaceView
	{
		Undefined, 
		Measurement,
		Result
	}
	
	/// <summary>
	/// Step sizes named in decibels, in ascending order from TenthDB to TwentyDB after Undefined.
	/// </summary>
	public enum LevelStep
	{
		Undefined,
		TenthDB,
		FifthDB,
		HalfDB,
		OneDB,
		TwoDB,
		FourDB,
		FiveDB,
		SixDB,
		EightDB,
		TenDB,
		TwentyDB
	}
	
	public enum Smiley
	{
		None,
		Happy,
		Neutral,
		Unhappy,
		Exclude
	}
	
	public enum LeafStyle
	{
		/// <summary>
		/// Undefined is -1 so that the defined styles start at zero.
		/// </summary>
		Undefined = -1,
		TextOnly = 0,
		ImageOnly = 1,
		TextAndImage = 2
	}
	
	public enum RenderMode
	{
		None,
		Number,
		Curve,
		Contour,
		List
	}
	
	public enum Transparency
	{
		None,
		Percent10,
		Percent25,
		Percent50,
		Percent75,
		Full
	}
		
	public delegate void OnClosing( bool ok );
	
    public interface ISurface
    {
    	float Width { get; set; }
    	float Height { get; set; }
    	bool BackImage { get; set; }
    	/// <summary>
    	/// Held as an IntPtr, so it is a native handle rather than a managed Bitmap object.
    	/// </summary>
    	IntPtr Bitmap { get; set; }
    	Color GridColor { set; }
    	ICursor Cursor { get; }
    	
    	void WhiteBlend();
    	void BlackBlend();
    	
    	short BlendMode { get; set; }
    	
    	bool ShowNothing { get; set; }
    	bool ShowCursor { get; set; }
    	bool ShowGrid { get; set; }
    	bool ShowMaxima { get; set; }
    	
    	bool ShowLabels
    	{
    		set;
    	}
    	
    	bool ShowSmileys
    	{
    		set;
    	}
    	
    	short NumberOfDecimals { get; set; }
    	short AdjustedNumberOfDecimals { get;  }
    	bool DrawLabels { set; }
    	bool DrawEnable { get; set; }
    	
    	RenderMode RenderMode { get; set; }
    	
    	Transparency ContourTransparency { get; set; }   
    }
}
