/*
 * Extends the create-information interface with a settable Name and hides it from COM.
 */
namespace PRIROLOR.Platform.Utility
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IParameterCreateInformationInternal : IParameterCreateInformation
    {
        string Name { get; set; }
    }
}
