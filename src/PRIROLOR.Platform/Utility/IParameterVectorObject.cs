using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterVectorObject</B>, supports the ParameterVector class.
    /// </summary>
    [Guid("212033F1-F41C-4e7e-B120-5F54A27188E8")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterVectorObject : IParameter, IParameterLock
    {
        /// <summary>
        /// An int[] cannot be assigned to Value, because array covariance covers only reference
        /// element types. SetValue accepts any Array.
        /// </summary>
        object[] Value { get; set; }

        void SetValue(Array value);

        bool Validate(object[] value);
    }
}
