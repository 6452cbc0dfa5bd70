/*
 * Describes one conversion of a setting value from the From type to the To type, carried out by
 * Convert.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [ComVisible(false)]
    public interface ISettingTypeConvertible
    {
        Type From 
        {
            get;
        }

        Type To 
        {
            get;
        }

        object Convert(object value);
    }
}
