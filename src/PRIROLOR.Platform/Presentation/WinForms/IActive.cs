using System.Drawing;

namespace PRIROLOR.Platform.Presentation.WinForms
{
    /// <summary>
    /// A control that can be made the active one (shown in the active colour).
    /// </summary>
    public interface IActive
    {
        bool ActivePossible { get; set; }
        bool IsActive { get; set; }
        Color ActiveColor { get; set; }
    }
}
