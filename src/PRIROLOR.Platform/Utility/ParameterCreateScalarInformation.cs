using System;
using System.Collections.Generic;

namespace PRIROLOR.Platform.Utility
{
  /// <summary>
  /// Describes a single-valued parameter; T must not be an array type, since arrays go through the
  /// vector class.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public class ParameterCreateScalarInformation<T> : ParameterCreateInformationBase<T>, IParameterCreateScalarInformation<T>
  {
    #region IParameterCreateScalarInformation<T> Members

    /// <summary><para>InitialValue must be the same type as the Parameter TValue to avoid casting problems</para></summary>
    /// <exception cref="InvalidOperationException">when this is called and InitialValueSpecified is false</exception>
    T IParameterCreateScalarInformation<T>.InitialValue
    {
      get
      {
        // Throws InvalidOperationException through the base getter when no initial value was
        // given; a null stored value cast to a value type T throws NullReferenceException.
        return (T)InitialValue;
      }
    }

    #endregion
    public override IParameter Create()
    {
      IParameter theParameter = null;

      // Copied into a typed array because the factory takes IParameterValidation<T>[]; the array
      // length matches Validations.Count so CopyTo fills it exactly.
      IParameterValidation<T>[] arrayForValidations = new IParameterValidation<T>[Validations.Count];
      ((IListReadonly<IParameterValidation>) Validations).CopyTo(arrayForValidations, 0);

      if (!InitialValueSpecified)
      {
        // Without an initial value the factory is called without a unit, so the unit is assigned
        // afterwards and only when one was given.
        theParameter = ParameterFactory.Create<T>(Name, arrayForValidations);
      
        if (Unit != null)
        {
          theParameter.Unit = Unit; // if this fails, the unit which was passed in did not support the text representation of the type used to create the parameter
        }
      }
      else
      {
        // With an initial value the unit goes to the factory together with the value, and may be
        // null here.
        theParameter = ParameterFactory.Create<T>(Name, (T)InitialValue, Unit, arrayForValidations);
      }

      return theParameter;
    }

    #region constructors

    /// <summary>
    /// <para>Target name of the parameter to create</para>
    /// </summary>
    /// <param name="name">Name of the Parameter</param>
    /// <exception cref="ArgumentNullException"> if name is null</exception>
    /// <exception cref="ArgumentException">if name is the Empty string</exception>
    public ParameterCreateScalarInformation(string name)
      : base(name)
    {
      // Every constructor runs this check after the base constructor, so name and argument errors
      // are reported before the array-type error.
      Initialize();
    }

    /// <summary>
    /// <para>
    /// Target name and initial value of the parameter to create.  The value specified
    /// determines which overload of <see cref="ParameterFactory.Create"/> will be called.
    /// </para>
    /// </summary>
    /// <param name="name">Name of the Parameter</param>
    /// <param name="initialValue">Type specified for initialValue determines which type the parameter is created for.</param>
    /// <exception cref="ArgumentNullException"> if name is null</exception>
    /// <exception cref="ArgumentException">if name is the Empty string</exception>
    public ParameterCreateScalarInformation(string name, T initialValue)
      : base(name, initialValue)
    {
      Initialize();
    }

    /// <summary>
    /// <para>
    /// Target name and unit of the parameter to create.  The name and unit specified
    /// determines which overload of <see cref="ParameterFactory.Create"/> will be called.
    /// </para>
    /// </summary>
    /// <param name="name">Name of the Parameter</param>
    /// <param name="unit">Unit to attach to the parameter - determines the text representation of the physical quanitiy associated with the parameter.</param>
    /// <exception cref="ArgumentNullException"> if name is null</exception>
    /// <exception cref="ArgumentException">if name is the Empty string</exception>
    public ParameterCreateScalarInformation(string name, IUnit unit)
      : base(name, unit)
    {
      Initialize();
    }

    /// <summary>
    /// <para>
    /// Target name, initial value and unit of the parameter to create.  The name, value and unit specified
    /// determines which overload of <see cref="ParameterFactory.Create"/> will be called.
    /// </para>
    /// </summary>
    /// <param name="name">Name of the Parameter</param>
    /// <param name="initialValue">Type specified for initialValue determines which type the parameter is created for.</param>
    /// <param name="unit">Unit to attach to the parameter - determines the text representation of the physical quanitiy associated with the parameter.</param>
    /// <exception cref="ArgumentNullException"> if name is null</exception>
    /// <exception cref="ArgumentException">if name is the Empty string</exception>
    public ParameterCreateScalarInformation(string name, T initialValue, IUnit unit)
      : base(name, initialValue, unit)
    {
      Initialize();
    }

    /// <summary>
    /// <para>
    /// Target name, type and validations of the parameter to create.  The name, T and validations specified
    /// determines which overload of <see cref="ParameterFactory.Create"/> will be called.
    /// </para>
    /// </summary>
    /// <param name="name">Name of the Parameter</param>
    /// <param name="validations">Validations to add to the parameter</param>
    /// <exception cref="ArgumentNullException"> if name or validations is null</exception>
    /// <exception cref="ArgumentException">if name is the Empty string</exception>
    public ParameterCreateScalarInformation(string name, IList<IParameterValidation<T>> validations)
      : base(name, validations)
    {
      Initialize();
    }

    /// <summary>
    /// <para>
    /// Target name, initial value and validations of the parameter to create.  The name, value and validations specified
    /// determines which overload of <see cref="ParameterFactory.Create"/> will be called.
    /// </para>
    /// </summary>
    /// <param name="name">Name of the Parameter</param>
    /// <param name="validations">Validations to add to the parameter</param>
    /// <param name="initialValue">Type specified for initialValue determines which type the parameter is created for.</param>
    /// <exception cref="ArgumentNullException"> if name or validations is null</exception>
    /// <exception cref="ArgumentException">if name is the Empty string</exception>
    public ParameterCreateScalarInformation(string name, T initialValue, IList<IParameterValidation<T>> validations)
      : base(name, initialValue, validations)
    {
      Initialize();
    }

    /// <summary>
    /// <para>
    /// Target name, unit and validations of the parameter to create.  The name, unit and validations specified
    /// determines which overload of <see cref="ParameterFactory.Create"/> will be called.
    /// </para>
    /// </summary>
    /// <param name="name">Name of the Parameter</param>
    /// <param name="validations">Validations to add to the parameter</param>
    /// <param name="unit">Unit to attach to the parameter - determines the text representation of the physical quanitiy associated with the parameter.</param>
    /// <exception cref="ArgumentNullException"> if name or validations is null</exception>
    /// <exception cref="ArgumentException">if name is the Empty string</exception>
    public ParameterCreateScalarInformation(string name, IUnit unit, IList<IParameterValidation<T>> validations)
      : base(name, unit, validations)
    {
      Initialize();
    }

    /// <summary>
    /// <para>
    /// Target name, initial value, unit and validations of the parameter to create.  The name, value, unit and validations specified
    /// determines which overload of <see cref="ParameterFactory.Create"/> will be called.
    /// </para>
    /// </summary>
    /// <param name="name">Name of the Parameter</param>
    /// <param name="validations">Validations to add to the parameter</param>
    /// <param name="initialValue">Type specified for initialValue determines which type the parameter is created for.</param>
    /// <param name="unit">Unit to attach to the parameter - determines the text representation of the physical quanitiy associated with the parameter.</param>
    /// <exception cref="ArgumentNullException"> if name or validations is null</exception>
    /// <exception cref="ArgumentException">if name is the Empty string</exception>
    public ParameterCreateScalarInformation(string name, T initialValue, IUnit unit, IList<IParameterValidation<T>> validations) 
      : base(name, initialValue, unit, validations)
    {
      Initialize();
    }

    #endregion

    #region private methods

    private void Initialize()
    {
      Type theType = typeof(T);
      // For example, T of double[] is rejected here, while T of double is accepted.
      if (theType.IsArray == true)
      {
        throw ErrorUtility.Argument("T", "{0} - The type specified: '{1}' is an array - use AddVector<PT> to create vector parameters", "ParameterCreateScalarInformation.Initialize", theType.Name);
      }
    }
    #endregion
  }
}
