/*
 * A value paired with its display text, both settable and hidden from COM.
 */
using System.Runtime.InteropServices;


namespace PRIROLOR.Platform.Utility
{
    [ComVisible(false)]
    public interface IValueDomainListRecord
    {
        object Value 
        {
            get;
            set;
        }

        string Text 
        {
            get;
            set;
        }
    }
}
