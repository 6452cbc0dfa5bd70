namespace PRIROLOR.Platform.Presentation.WinForms
{
    /// <summary>
    /// A control placed in a grid of columns and rows.
    /// </summary>
    public interface IPosition
    {
        int Width { get; set; }
        int Column { get; set; }
        int Row { get; set; }
    }
}
