/*
 * Declares an IDispatch-only COM interface with two callbacks, BeforeChange and AfterChange, each
 * taking a sender and an event-argument object. Late-bound callers dispatch on the fixed DispIds 1
 * and 2, so these numbers must stay stable.
 */
using System;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Utility.COM
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("51550BDD-A078-4ee9-8575-0E491D52F079")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface IParameterEventsCOM
    {
        [System.Runtime.InteropServices.DispId(1)]
        void BeforeChange(object sender, IParameterBeforeChangeEventArgsCOM eventArgs);

        [System.Runtime.InteropServices.DispId(2)]
        void AfterChange(object sender, IParameterEventArgsCOM eventArgs);
    }
}
