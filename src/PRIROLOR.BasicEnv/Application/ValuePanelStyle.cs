/*
 * Gives value panels three enlarged fonts derived from the main font, built once in the
 * constructor. Apply passes them to a CppValuePanel after the base step.
 */
using System.Windows.Forms;
using System.Drawing;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv;

namespace PRIROLOR.BasicEnv.Application
{
    public class ValuePanelStyle : Style
    {
        protected Font myLFont;
        protected Font myXLFont;
        protected Font myXXLFont;

        public ValuePanelStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass)
            : base(scheme, thePalette, theClass)
        {
            // The offsets are added to the main size. For example, a size-10 main font gives sizes
            // 22, 72 (10+48+14) and 108 (10+80+18).
            myLFont = new Font(myFont.Name, myFont.Size + 12f, myFont.Style);
            myXLFont = new Font(myFont.Name, myFont.Size + 48 + 14f, myFont.Style);
            myXXLFont = new Font(myFont.Name, myFont.Size + 80 + 18f, myFont.Style);
        }

        public override void Apply(CppControl target)
        {
            base.Apply(target);
            // A direct cast, so a target that is not a CppValuePanel throws before any font is
            // assigned.
            CppValuePanel myTarget = (CppValuePanel)target;
            myTarget.LargeFont = myLFont;
            myTarget.XLargeFont = myXLFont;
            myTarget.XXLargeFont = myXXLFont;
        }
    }
}
