/*
 * Holds per-control colour, font, border and image settings, plus static layout numbers and the
 * shared current colour scheme.
 */
using System;
using System.Drawing;

namespace PRIROLOR.BasicEnv.Presentation
{
	public struct CppControlStyle
	{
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
		public string ImageID;
		public string ActiveImageID;
		public int ActiveBorderWidth;
		public int BorderWidth;
		public string ImageSuffix;

		public static int ColumnWidth = 15;
		public static int LineHeight  = 20;
		/// <summary>
		/// Computed once at type initialisation from the values above, so 240/15 gives 16 columns
		/// and 320/20 gives 16 lines; later changes to ColumnWidth or LineHeight do not update
		/// them.
		/// </summary>
		public static int NoOfColumns = 240/ColumnWidth;
		public static int NoOfLines   = 320/LineHeight;
		public static int Margin      = 1;
		public static int Indentation = 5;

		private static ColorScheme scheme = ColorScheme.Indoor;

		/// <summary>
		/// Returns the scheme after the current one without changing it, wrapping back to Indoor
		/// when the next value reaches ColorScheme.Count.
		/// </summary>
		public static ColorScheme NextColorScheme
		{
			get
			{
				ColorScheme next = scheme + 1;
				if (next == ColorScheme.Count)
				{
					next = ColorScheme.Indoor;
				}
				
				return next;
			}
		}

		public static ColorScheme CurrentColorScheme
		{
			get
			{
				return scheme;
			}
			set
			{
				scheme = value;
			}
		}
	}
}
