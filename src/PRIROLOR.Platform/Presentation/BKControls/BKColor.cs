/*
 * Maps a tone number to a fixed System.Drawing.Color through one static lookup that holds no
 * state, so the same number always yields the same color.
 */
using System;

namespace PRIROLOR.Platform.Presentation.BKControls
{
  /// <summary>
  /// Palette of green tones, numbered from 1 (lightest) to 10 (darkest).
  /// </summary>
  public struct BKColor
  {
    /// <summary>
    /// Each number from 1 to 10 selects one hard-coded RGB color; the three-argument FromArgb makes
    /// it fully opaque. For example, 4 returns (163, 188, 158).
    /// </summary>
    public static System.Drawing.Color FromToneNumber(int toneNumber)
    {
      System.Drawing.Color mColor;
      switch (toneNumber)
      {
        case 1:
          mColor = System.Drawing.Color.FromArgb(230, 245, 225);	// lightest shade
          break;
        case 2:
          mColor = System.Drawing.Color.FromArgb(204, 235, 197);
          break;
        case 3:
          mColor = System.Drawing.Color.FromArgb(184, 212, 178);
          break;
        case 4:
          mColor = System.Drawing.Color.FromArgb(163, 188, 158);
          break;
        case 5:
          mColor = System.Drawing.Color.FromArgb(143, 165, 138);
          break;
        case 6:
          mColor = System.Drawing.Color.FromArgb(123, 141, 118);
          break;
        case 7:
          mColor = System.Drawing.Color.FromArgb(102, 117, 98);
          break;
        case 8:
          mColor = System.Drawing.Color.FromArgb(82, 94, 79);
          break;
        case 9:
          mColor = System.Drawing.Color.FromArgb(62, 71, 60);
          break;
        case 10:
          mColor = System.Drawing.Color.FromArgb(41, 47, 39);
          break;
        // Any number outside 1 to 10, including 0 and negatives, throws instead of being clamped,
        // so callers must keep the number in range.
        default:
          throw new InvalidOperationException("Unknown tone number");
      }
      return mColor;
    }
  }
}
