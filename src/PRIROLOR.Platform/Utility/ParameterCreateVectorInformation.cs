using System;
using System.Collections.Generic;

namespace PRIROLOR.Platform.Utility
{
  /// <summary>
  /// Describes a list-valued parameter; the initial value is stored as T[] and handed to the vector
  /// overloads of ParameterFactory.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public class ParameterCreateVectorInformation<T>: ParameterCreateInformationBase<T>, IParameterCreateVectorInformation<T>
  {
    #region IParameterCreateVectorInformation Members

    /// <summary><para>InitialValue property</para></summary>
    /// <exception cref="InvalidOperationException">when this is called and InitialValueSpecified is false</exception>
    T[] IParameterCreateVectorInformation<T>.InitialValue
    {
      get
      {
        // Throws InvalidOperationException when no initial value was specified; a null array
        // passed to the constructor comes back as null.
        return (T[])InitialValue;
      }
    }

    #endregion

    #region IParameterCreate members

    /// <summary>
    /// <para>Creates a parameter based on the arguments passed in the constructor.</para>
    /// <para>Throws any exception that occurs in constructing the parameter</para>
    /// </summary>
    /// <returns>IParameter interface whos UnitText is the unit and/or its Unit interface</returns>
    public override IParameter Create()
    {
      IParameter theParameter = null;

      // Same typed copy as the scalar case, because CreateVector also takes
      // IParameterValidation<T>[].
      IParameterValidation<T>[] arrayForValidations = new IParameterValidation<T>[Validations.Count];
      ((IListReadonly<IParameterValidation>)Validations).CopyTo(arrayForValidations, 0);

      if(!InitialValueSpecified)
      {
        // The unit is attached after creation because this overload takes no unit.
        theParameter = ParameterFactory.CreateVector<T>(Name, arrayForValidations);
      
        if(Unit != null)
        {
          theParameter.Unit = Unit; // if this fails, the unit which was passed in did not support the text representation of the type used to create the parameter
        }
      }
      else
      {
        // Unit may be null here; the factory gets it together with the initial array.
        theParameter = ParameterFactory.CreateVector<T>(Name, (T[])InitialValue, Unit, arrayForValidations);
      }

      return theParameter;
    }

    #endregion


    #region constructors

    /// <summary>
    /// <para>Construct the class with <see cref="ParameterCreateVectorInformation{T}.Name">Name</see></para>
    /// </summary>
    public ParameterCreateVectorInformation(string name)
      : base(name)
    {
    }

    /// <summary>
    /// <para>Construct the class with <see cref="ParameterCreateVectorInformation<T>.Name">Name</see>, <see cref="ParameterCreateVectorInformation<T>.InitialValue">InitialValue</see></para>
    /// </summary>
    public ParameterCreateVectorInformation(string name, T[] initialValue)
      : base(name, initialValue)
    {
    }

    /// <summary>
    /// <para>Construct the class with <see cref="ParameterCreateVectorInformation<T>.Name">Name</see>, <see cref="ParameterCreateVectorInformation<T>.Unit">Unit</see></para>
    /// </summary>
    public ParameterCreateVectorInformation(string name, IUnit unit) : base(name, unit)
    {
    }

    /// <summary>
    /// <para>Construct the class with <see cref="ParameterCreateVectorInformation<T>.Name">Name</see>, <see cref="ParameterCreateVectorInformation<T>.InitialValue">InitialValue</see>, and <see cref="ParameterCreateVectorInformation<T>.Unit">Unit</see></para>
    /// </summary>
    public ParameterCreateVectorInformation(string name, T[] initialValue, IUnit unit)
      : base(name, initialValue, unit)
    {
    }

    /// <summary>
    /// <para>Construct the class with <see cref="ParameterCreateVectorInformation<T>.Name">Name</see>, <see cref="ParameterCreateVectorInformation<T>.Validations">Validations</see></para>
    /// </summary>
    public ParameterCreateVectorInformation(string name, IList<IParameterValidation<T>> validations) : base(name, validations)
    {
    }

    /// <summary>
    /// <para>Construct the class with <see cref="ParameterCreateVectorInformation<T>.Name">Name</see>, <see cref="ParameterCreateVectorInformation<T>.InitialValue">InitialValue</see>, and <see cref="ParameterCreateVectorInformation<T>.Validations">Validations</see></para>
    /// </summary>
    public ParameterCreateVectorInformation(string name, T[] initialValue, IList<IParameterValidation<T>> validations)
      : base(name, initialValue, validations)
    {
    }

    /// <summary>
    /// <para>Construct the class with <see cref="ParameterCreateVectorInformation<T>.Name">Name</see>, <see cref="ParameterCreateVectorInformation<T>.Unit">Unit</see>, and <see cref="ParameterCreateVectorInformation<T>.Validations">Validations</see></para>
    /// </summary>
    public ParameterCreateVectorInformation(string name, IUnit unit, IList<IParameterValidation<T>> validations)
      : base(name, unit, validations)
    {
    }

    /// <summary>
    /// <para>Construct the class with <see cref="ParameterCreateVectorInformation<T>.Name">Name</see>, <see cref="ParameterCreateVectorInformation<T>.InitialValue">InitialValue</see>, <see cref="ParameterCreateVectorInformation<T>.Unit">Unit</see> and <see cref="ParameterCreateVectorInformation<T>.Validations">Validations</see></para>
    /// </summary>
    public ParameterCreateVectorInformation(string name, T[] initialValue, IUnit unit, IList<IParameterValidation<T>> validations) 
      : base(name, initialValue, unit, validations)
    {
    }

    #endregion
  }
}
