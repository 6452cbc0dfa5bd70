/*
 * Keeps a static 5 by 5 table of fonts in which every row holds the same five sizes of one
 * typeface, and lets SetFont rebuild all rows from a single base font.
 */
using System.Drawing;

namespace PRIROLOR.BasicEnv.Presentation
{
	public struct CppControlFonts
	{
		private static Font[,] fontTable = new Font[5,5]
			{
				{ new Font("Tahoma", 8, FontStyle.Regular), new Font("Tahoma", 10, FontStyle.Regular), new Font("Tahoma", 22, FontStyle.Regular), new Font("Tahoma", 72, FontStyle.Regular), new Font("Tahoma", 108, FontStyle.Regular) },
				{ new Font("Tahoma", 8, FontStyle.Regular), new Font("Tahoma", 10, FontStyle.Regular), new Font("Tahoma", 22, FontStyle.Regular), new Font("Tahoma", 72, FontStyle.Regular), new Font("Tahoma", 108, FontStyle.Regular) },
				{ new Font("Tahoma", 8, FontStyle.Regular), new Font("Tahoma", 10, FontStyle.Regular), new Font("Tahoma", 22, FontStyle.Regular), new Font("Tahoma", 72, FontStyle.Regular), new Font("Tahoma", 108, FontStyle.Regular) },
				{ new Font("Tahoma", 8, FontStyle.Regular), new Font("Tahoma", 10, FontStyle.Regular), new Font("Tahoma", 22, FontStyle.Regular), new Font("Tahoma", 72, FontStyle.Regular), new Font("Tahoma", 108, FontStyle.Regular) },
				{ new Font("Tahoma", 8, FontStyle.Regular), new Font("Tahoma", 10, FontStyle.Regular), new Font("Tahoma", 22, FontStyle.Regular), new Font("Tahoma", 72, FontStyle.Regular), new Font("Tahoma", 108, FontStyle.Regular) }
			};
		
		/// <summary>
		/// A null font is ignored. The base font fills slot 1 and the others are derived from its
		/// size: 10 gives 8, 10, 22, 72 and 108, the same as the defaults. A base size of 2 or less
		/// makes slot 0 non-positive, and the Font constructor throws for that.
		/// </summary>
		public static void SetFont(Font newFont)
		{
			if (newFont == null)
			{
				return;
			}

			FontStyle newStyle = newFont.Style;
			string newName = newFont.Name;

			for (int fontStyle = 0; fontStyle < 5; fontStyle++)
			{
				fontTable[fontStyle, 0] = new Font(newName, (newFont.Size - 2), newStyle);
				fontTable[fontStyle, 1] = newFont;
				fontTable[fontStyle, 2] = new Font(newName, (newFont.Size + 12), newStyle);
				fontTable[fontStyle, 3] = new Font(newName, (newFont.Size + 62), newStyle);
				fontTable[fontStyle, 4] = new Font(newName, (newFont.Size + 98), newStyle);
			}
		}
	}
}
