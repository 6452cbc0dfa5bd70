using System.Windows.Forms;

namespace PRIROLOR.Platform.Presentation.WinForms
{
    /// <summary>
    /// A control giving access to its child controls.
    /// </summary>
    public interface IDualParameterCollections
    {
        Control.ControlCollection Controls { get; }
    }
}
