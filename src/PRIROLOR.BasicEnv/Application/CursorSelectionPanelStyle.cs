/*
 * Declares a style for the cursor selection panel that adds no values of its own. Both overrides
 * only call the Style base members, so the panel looks exactly as the base class sets it for the
 * current scheme.
 */
using System.Windows.Forms;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv;

namespace PRIROLOR.BasicEnv.Application
{
    public class CursorSelectionPanelStyle : Style
    {
        public CursorSelectionPanelStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass)
            : base(scheme, thePalette, theClass)
        {
        }

        public override void Apply(CppControl target)
        {
            base.Apply(target);
        }

        protected override void SetArcadeStyle()
        {
            base.SetArcadeStyle();
        }
    }
}
