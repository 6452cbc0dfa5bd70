using System.Drawing.Text;
using System.Windows.Forms;

namespace PRIROLOR.Platform.Presentation.BKControls
{
  /// <summary>
  /// This control replaces the system button. When an image is set, the image is drawn in place of
  /// the button face; otherwise the control paints its own background, border and centred text,
  /// with an inverted look while pressed.
  /// (It also inherits all properties from Control.)
  /// </summary>
  public class BKButton : BKControl
  {
    /// <summary>
    /// Bool to hold if button is down.
    /// </summary>
    bool mouseDown = false;

    FlatStyle flatStyle = FlatStyle.Flat;

    /// <summary>
    /// Image for the button. When set, it is drawn instead of the background, border and text.
    /// </summary>
    System.Drawing.Image image = null;

    #region Constructor
    /// <summary>
    /// Default constructor
    /// </summary>
    public BKButton()
    {

      this.BackColor = System.Drawing.SystemColors.Control;

      this.ForeColor = System.Drawing.SystemColors.ControlText;

      //  Add event handlers
      this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.MouseDownHandler);

      this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.MouseUpHandler);

      // Flat is already the field's initial value, so this reassignment does not change the
      // starting look; the default border is the one-pixel rectangle in the fore colour.
      this.flatStyle = FlatStyle.Flat;
    }
    #endregion

    #region Public properties
    /// <summary>
    /// Public property for Image. Adds public access to private backing variable.
    /// </summary>
    public System.Drawing.Image Image
    {
      get { return this.image; }
      // No Invalidate here, unlike FlatStyle, so a new image shows only after the next repaint
      // from some other cause.
      set { this.image = value; }
    }
    #endregion

    /// <summary>
    /// Gets or sets the flat style appearance of the control.
    /// </summary>
    public FlatStyle FlatStyle
    {
      get { return this.flatStyle; }
      set { this.flatStyle = value; Invalidate(); }
    }

    #region Methods
    /// <summary>
    /// This method handles all painting of the Control. If a button image is present, only the image is drawn;
    /// otherwise the background, border and centred button text are painted.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
    {
      // The image is drawn at its own size from the top-left corner and is neither scaled nor
      // clipped to the control, so a smaller image leaves the rest of the surface unpainted.
      if (this.Image != null)
        e.Graphics.DrawImage(this.Image, 0, 0);
      else
      {
        int OffSetX = 0;
        int OffSetY = 0;
        System.Drawing.Color localForeColor = this.ForeColor;
        System.Drawing.Color localBackColor = this.BackColor;

        // A disabled button never shows the pressed colours, even while mouseDown is still true.
        if (this.Enabled == true)
        {
          if (this.mouseDown == true)
          {
            // Pressed state swaps to window-text background with window-colour text, giving the
            // inverted look.
            localBackColor = System.Drawing.SystemColors.WindowText;
            localForeColor = System.Drawing.SystemColors.Window;
          }
        }
        else
        {
          localForeColor = System.Drawing.SystemColors.GrayText;
        }

        // The full client area is filled first so every border and text drawn after it lands on a
        // clean background.
        e.Graphics.FillRectangle(new System.Drawing.SolidBrush(localBackColor), new System.Drawing.Rectangle(0, 0, this.Width, this.Height));

        // While pressed no border is drawn, so the button looks flat and sunken against the
        // inverted fill.
        if (this.mouseDown == false)
        {
          switch (flatStyle)
          {
            case FlatStyle.Flat:
            //Do flatstyle border.
              e.Graphics.DrawRectangle(new System.Drawing.Pen(localForeColor), new System.Drawing.Rectangle(0, 0, this.Width - 1, this.Height - 1));
              break;

            case FlatStyle.Standard:

              // Light top and left edges with dark bottom and right edges make the face look
              // raised.
              System.Drawing.Color localBorderUpLeft = System.Drawing.Color.White;
              System.Drawing.Color localBorderLoRi = System.Drawing.Color.DarkGray;
              // WILL USE TOP LEFT BOTTOM RIGHT;
              e.Graphics.FillRectangle(new System.Drawing.SolidBrush(localBorderUpLeft)
                         , new System.Drawing.Rectangle(0, 0, this.Width, 2));
              e.Graphics.FillRectangle(new System.Drawing.SolidBrush(localBorderUpLeft)
                         , new System.Drawing.Rectangle(0, 0, 2, this.Height));
              // Bottom
              System.Drawing.Point[] BorderLoLe = {
                      new System.Drawing.Point(0,this.Height),
                      new System.Drawing.Point(2,this.Height - 2)
                  , new System.Drawing.Point(this.Width,this.Height - 2)
                  , new System.Drawing.Point(this.Width,this.Height)
                  
                     };
              e.Graphics.FillPolygon(new System.Drawing.SolidBrush(localBorderLoRi)
                                    , BorderLoLe);
              // Right
              System.Drawing.Point[] BorderLoRi = {
                      new System.Drawing.Point(this.Width - 2,2),
                      new System.Drawing.Point(this.Width,0),
                      new System.Drawing.Point(this.Width,this.Height),
                      new System.Drawing.Point(this.Width - 2,this.Height)
                       };
              e.Graphics.FillPolygon(new System.Drawing.SolidBrush(localBorderLoRi), BorderLoRi);

              break;

            // Any other style gets no border, only the fill and the text.
            default:
              break;
          }
        }

        // The focus frame is drawn over any border, and also while pressed, so focus stays visible
        // in every state.
        if (Focused)
        {
          e.Graphics.DrawRectangle(new System.Drawing.Pen(localForeColor), new System.Drawing.Rectangle(0, 0, this.Width - 1, this.Height - 1));
          // The inner rectangle sits 5 pixels in; at 100x30 it runs from 5,5 to 94,24.
          e.Graphics.DrawRectangle(new System.Drawing.Pen(System.Drawing.SystemColors.GrayText), new System.Drawing.Rectangle(5, 5, this.Width - 11, this.Height - 11));
        }

        // Centring uses half the leftover space; a 60-pixel-wide text on a 100-pixel button starts
        // at x = 20. Text wider than the control gives a negative offset and is clipped equally on
        // both sides.
        OffSetX = (int)(this.Width - e.Graphics.MeasureString(this.Text, this.Font).Width) / 2;
        OffSetY = (int)(this.Height - e.Graphics.MeasureString(this.Text, this.Font).Height) / 2;

        e.Graphics.DrawString(this.Text, this.Font, new System.Drawing.SolidBrush(localForeColor), OffSetX, OffSetY);
      }
      base.OnPaint(e);
    }

    /// <summary>
    /// Private function to handle mousedown event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MouseDownHandler(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      this.mouseDown = true;
      this.Invalidate();
    }

    /// <summary>
    /// Private function to handle mouseup event.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MouseUpHandler(object sender, System.Windows.Forms.MouseEventArgs e)
    {
      this.mouseDown = false;
      this.Invalidate();
    }
    #endregion
  }
}
