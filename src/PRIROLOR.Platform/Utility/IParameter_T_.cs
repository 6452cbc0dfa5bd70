using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Define the interface <B>IParameterVector</B>, supports the ParameterVector class.
    /// </summary>
    [ComVisible(false)]
    public interface IParameterVector<T> : IParameter, IParameterLock
    {
        /// <summary>
        /// UndefinedValue here is a whole array of T, unlike the scalar IParameter&lt;T&gt;, where
        /// it is a single T.
        /// </summary>
        T[] UndefinedValue { get; set; }
        T[] Value { get; set; }
        T this[int index] { get; set; }

        bool Validate(T value);
        bool Validate(T[] value);
    }

    /// <summary>
    /// Define the interface <B>IParameter</B>, supports the ParameterOnlyGroup class.
    /// </summary>
    [ComVisible(false)]
    public interface IParameter<T> : IParameter, IParameterLock
    {
        /// <summary>
        /// Generic interfaces cannot be exported to COM, hence ComVisible(false). The non-generic
        /// typed interfaces carry the COM Guids.
        /// </summary>
        T UndefinedValue { get; set; }
        T Value { get; set; }

        /// <summary>
        /// Add validations.
        /// </summary>
        /// <param name="validations">List validations.</param>
        void AddValidation(params IParameterValidation<T>[] validations);

        /// <summary>
        /// Replace all validations.
        /// </summary>
        /// <param name="validations">List validations</param>
        void ReplaceValidation(params IParameterValidation<T>[] validations);

        /// <summary>
        /// Validates the value.
        /// </summary>
        /// <param name="value">Value to be validate.</param>
        /// <returns>True is validated, false is not validated.</returns>
        bool Validate(T value);

    }
}
