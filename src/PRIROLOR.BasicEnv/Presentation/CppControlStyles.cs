/*
 * Holds shared presentation settings: border side flags, text alignment and colour scheme choices,
 * a layout grid, a per-control style record and a table of fonts with one row per scheme. The
 * selected scheme lives in static state behind CurrentColorScheme. NextColorScheme computes the
 * following scheme cyclically without changing that state. SetFont rebuilds every row of the font
 * table from one base font.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PRIROLOR.BasicEnv.Presentation
{

	/// <summary>
	/// Values are bit flags, so sides combine with bitwise OR, e.g. BorderLeft | BorderTop = 5;
	/// BorderAll sets the low sixteen bits and so covers every side.
	/// </summary>
	public enum BorderStyle 
	{	BorderNone	= 0,
		BorderLeft	= 1,
		BorderRight	= 2,
		BorderTop	= 4,
		BorderBottom	= 8,
		BorderAll	= 0xFFFF
	}

	public enum CppTextAlign 
	{
		BottomCenter,
		BottomLeft,
		BottomRight,
		MiddleCenter,
		MiddleLeft,
		MiddleRight,
		TopCenter,
		TopLeft,
		TopRight
	}
		
	public enum ColorScheme
	{
		Indoor,
		Night,
		Outdoor,
		Alhambra,
		Arcade,
		/// <summary>
		/// Count is not a scheme but the number of schemes before it (5), used as the wrap point
		/// and loop bound.
		/// </summary>
		Count
	}

	public struct CppControlStyle
	{
		public static int ColumnWidth = 15;
		public static int LineHeight = 20;
		/// <summary>
		/// Computed once from a 240 by 320 area: 240 / 15 = 16 columns, 320 / 20 = 16 lines; later
		/// changes to ColumnWidth or LineHeight do not update these.
		/// </summary>
		public static int NoOfColumns = 240 / ColumnWidth;
		public static int NoOfLines = 320 / LineHeight;
		public static int Margin = 1; 
		public static int Indentation = 5; 

		
		private static ColorScheme scheme = ColorScheme.Indoor;
		
		public Color BackColor;
		public Color ForeColor;
		public Color DisabledForeColor;
		public Color Graph2Color;
		public Color GraphIntersectionColor;
		public Color GraphCursorColor;
		public Color BorderColor;
		
		public Color NodeColor;
		public Color LinkColor;
		
		public Font Font;
		public BorderStyle Border;
		public BorderStyle ActiveBorder; 
		public String ImageID;
		public String ActiveImageID;
		public int ActiveBorderWidth;
		public int BorderWidth;
		public String ImageSuffix;
	
		public static ColorScheme NextColorScheme
		{
			get 
			{
				// From Arcade (4) adding one gives Count (5), which wraps back to Indoor.
				ColorScheme cs = scheme + 1;
				if (cs == ColorScheme.Count) cs = ColorScheme.Indoor;
				return cs;
			} 
		} 
		
		public static ColorScheme CurrentColorScheme
		{
			get 
			{
				return scheme;
			} 
			// Any value is stored as given, including Count.
			set
			{
				scheme = value;
			}	
		}
		
	}


	
	public struct CppControlFonts
	{
		/// <summary>
		/// Five rows, one per scheme up to Count, each with five sizes from small to large: 8, 10,
		/// 22, 72 and 108.
		/// </summary>
		private static System.Drawing.Font[,] fontTable = 
		{
			{ new Font("Tahoma", 8, FontStyle.Regular), new Font("Tahoma", 10, FontStyle.Regular), new Font("Tahoma", 10+3*4, FontStyle.Regular), new Font("Tahoma", 72, FontStyle.Regular), new Font("Tahoma", 108, FontStyle.Regular) },
			{ new Font("Tahoma", 8, FontStyle.Regular), new Font("Tahoma", 10, FontStyle.Regular), new Font("Tahoma", 10+3*4, FontStyle.Regular), new Font("Tahoma", 72, FontStyle.Regular), new Font("Tahoma", 108, FontStyle.Regular) },
			{ new Font("Tahoma", 8, FontStyle.Regular), new Font("Tahoma", 10, FontStyle.Regular), new Font("Tahoma", 10+3*4, FontStyle.Regular), new Font("Tahoma", 72, FontStyle.Regular), new Font("Tahoma", 108, FontStyle.Regular) },
			{ new Font("Tahoma", 8, FontStyle.Regular), new Font("Tahoma", 10, FontStyle.Regular), new Font("Tahoma", 10+3*4, FontStyle.Regular), new Font("Tahoma", 72, FontStyle.Regular), new Font("Tahoma", 108, FontStyle.Regular) } ,
			{ new Font("Tahoma", 8, FontStyle.Regular), new Font("Tahoma", 10, FontStyle.Regular), new Font("Tahoma", 10+3*4, FontStyle.Regular), new Font("Tahoma", 72, FontStyle.Regular), new Font("Tahoma", 108, FontStyle.Regular) } 
		};
		
		public static void SetFont(Font newFont)
		{
			if (newFont == null) return;
			for (int i=0 ; i<(int) ColorScheme.Count ; i++)
			{
				// Sizes are offsets from the base, e.g. a 10 pt base gives 8, 10, 22, 72 and 108,
				// matching the defaults; a base of 2 or less makes this size non-positive, which
				// the Font constructor rejects.
				fontTable[i,0] = new Font(newFont.Name, newFont.Size-2, newFont.Style);
				// The caller's own font object is shared by every row.
				fontTable[i,1] = newFont;
				fontTable[i,2] = new Font(newFont.Name, newFont.Size+12, newFont.Style);
				fontTable[i,3] = new Font(newFont.Name, newFont.Size+62, newFont.Style);
				fontTable[i,4] = new Font(newFont.Name, newFont.Size+98, newFont.Style);
			}
		}
	}


}
