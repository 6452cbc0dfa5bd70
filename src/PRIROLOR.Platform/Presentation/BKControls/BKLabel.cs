using System;

namespace PRIROLOR.Platform.Presentation.BKControls
{
  /// <summary>
  /// This is a replacement for the system Label, intended for use when
  /// the text is only displayed and is not selectable.
  /// Non editable Single-Line mode only.
  /// Using BKControl as the Base
  /// </summary>
  public class BKLabel : BKControl
  {
    /// <summary>
    /// Alignment of the text within the control.
    /// </summary>
    private BKContentAlignment textAlign = BKContentAlignment.TopLeft;

    /// <summary>
    /// Brush used to paint the text, rebuilt whenever the ForeColor changes.
    /// </summary>
    private System.Drawing.SolidBrush ForeBrush = null;

    public BKLabel()
    {
      // Setting ForeColor here also goes through the override, so ForeBrush is never null when
      // painting starts.
      this.ForeColor = System.Drawing.Color.Black;
    }

    /// <summary>
    /// Gets or sets the text color; also rebuilds the brush used for painting.
    /// </summary>
    public override System.Drawing.Color ForeColor
    {
      get
      {
        return base.ForeColor;
      }
      set
      {
        base.ForeColor = value;
        // The brush is kept in step with ForeColor because OnPaint uses ForeBrush and never reads
        // ForeColor directly.
        ForeBrush = new System.Drawing.SolidBrush(this.ForeColor);
      }

    }

    /// <summary>
    /// Gets or sets he alignment of text in the control.
    /// </summary>
    public BKContentAlignment TextAlign
    {
      get { return this.textAlign; }
      // No Invalidate here, so a changed alignment shows only on the next repaint.
      set { this.textAlign = value; }
    }

    /// <summary>
    /// This method handles all painting of the Control. The text is drawn at the position
    /// given by the text alignment.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
    {
      int OffSetX = 0;
      int OffSetY = 0;
      // Only the Center and Right alignments move text horizontally; every other value stays at x
      // = 0.
      if ((this.textAlign == BKContentAlignment.TopCenter)
          || (this.textAlign == BKContentAlignment.MiddleCenter)
        )
      {
        OffSetX = (int)(this.Width - e.Graphics.MeasureString(this.Text, this.Font).Width) / 2;

      }
      else if ((this.textAlign == BKContentAlignment.TopRight)
          || (this.textAlign == BKContentAlignment.MiddleRight)
        )
      {
        // Right alignment puts the text's right edge on the control's edge; 60-pixel text in a
        // 100-pixel label starts at x = 40.
        OffSetX = (int)(this.Width - e.Graphics.MeasureString(this.Text, this.Font).Width);
      }

      // Only the Middle alignments centre vertically; the rest keep the text at the top, y = 0.
      if ((this.textAlign == BKContentAlignment.MiddleCenter)
          || (this.textAlign == BKContentAlignment.MiddleLeft)
          || (this.textAlign == BKContentAlignment.MiddleRight)
        )
      {
        OffSetY = (int)(this.Height - e.Graphics.MeasureString(this.Text, this.Font).Height) / 2;
      }

      e.Graphics.DrawString(this.Text, this.Font, this.ForeBrush, OffSetX, OffSetY);
    }

  }
}
