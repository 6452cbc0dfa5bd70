using System;
using System.Collections.Generic;

namespace PRIROLOR.Platform.Utility
{
  /// <summary>
  /// Holds name, optional initial value, optional unit and validations for a parameter that a
  /// subclass builds later in Create. Name is never null or empty once constructed;
  /// InitialValueSpecified is true only when an initial-value constructor was used.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public abstract class ParameterCreateInformationBase<T> : IParameterCreateInformation<T>, IParameterCreateInformationInternal
  {
    #region IParameterCreateInformation<T> Members

    /// <summary><para>Name of the parameter</para></summary>
    public virtual string Name
    {
      get
      {
        return m_name;
      }
      set
      {
        m_name = value;
      }
    }

    /// <summary><para>InitialValue specified?</para></summary>
    public virtual bool InitialValueSpecified
    {
      get
      {
        return m_initialValueSpecified;
      }
      internal set
      {
        m_initialValueSpecified = value;
      }
    }

    /// <summary>
    /// <para>Initial value of the parameter</para> 
    /// </summary>
    /// <exception cref="InvalidOperationException">when this is called and InitialValueSpecified is false</exception>
    public virtual object InitialValue
    {
      get
      {
        // A null initial value is a valid specified value, so the flag, not a null check, decides
        // whether one exists.
        if (!m_initialValueSpecified)
        {
          throw ErrorUtility.InvalidOperation("{0} - Cannot return the 'InitialValue' as none has been specified", "ParameterCreateInformationBase.InitialValue (get)");
        }

        return m_initialValue;
      }
    }

    /// <summary><para>Unit of the parameter</para></summary>
    /// <remarks>Unit returns what the user specified as the unit - it can be null. The custom unit or unitless when calling Create when null for ParameterFactory</remarks>
    public virtual IUnit Unit
    {
      get
      {
        return m_unit;
      }
      internal set
      {
        m_unit = value;
      }
    }

    /// <summary><para>Enumerable of validation on the parameter</para></summary>
    public virtual IListReadonly<IParameterValidation> Validations
    {
      get
      {
        return m_validations;
      }
    }

    /// <summary>
    /// <para>Creates a parameter based on the arguments passed in the constructor.</para>
    /// <para>Throws any exception that occurs in constructing the parameter.</para>
    /// </summary>
    /// <returns>IParameter interface whos UnitText is the unit and/or its Unit interface</returns>
    public abstract IParameter Create();

    /// <summary>
    /// Removes any Write-Once validations
    /// </summary>
    /// <param name="parameter">Needed to remove the validation relative to the paramter</param>
    public virtual void AllowEdit(IParameter parameter)
    {
      // The foreach casts each item to IParameterValidation<T>, so an item of another generic type
      // in the list would throw InvalidCastException here.
      foreach (IParameterValidation<T> validation in m_validations)
      {
        // Only write-once validations are removed; other checks stay attached to the parameter.
        if (validation is ParameterWriteOnceValidation<T>)
        {
          validation.RemoveValidation(parameter);
        }
      }
    }
    #endregion

    #region constructors

    protected ParameterCreateInformationBase(string name)
    {
      // Both null and empty names are rejected before any other field is set, so every derived
      // constructor inherits this check.
      if (String.IsNullOrEmpty(name))
      {
        throw ErrorUtility.NullBlankString("name", "ParameterCreateInformationBase constructor");
      }

      m_name = name;
      m_initialValueSpecified = false;
      // The list is always created here, so Validations is empty rather than null when no
      // validations are passed.
      m_validations = new ParameterValidationList();
    }

    protected ParameterCreateInformationBase(string name, object initialValue) : this(name)
    {
      m_initialValue = initialValue;
      // Set after the value so the flag is only true once a value, possibly null, has been stored.
      m_initialValueSpecified = true;
    }

    protected ParameterCreateInformationBase(string name, IUnit unit) : this(name)
    {
      // An explicit unit must be non-null; to have no unit, use a constructor without one, which
      // leaves Unit null.
      if (unit == null)
      {
        throw ErrorUtility.NullArgument("unit", "ParameterCreateInformationBase constructor");
      }

      m_unit = unit;
    }

    protected ParameterCreateInformationBase(string name, object initialValue, IUnit unit)
      : this(name, initialValue)
    {
      if (unit == null)
      {
        throw ErrorUtility.NullArgument("unit", "ParameterCreateInformationBase constructor");
      }

      m_unit = unit;
    }

    protected ParameterCreateInformationBase(string name, IList<IParameterValidation<T>> validations) : this(name)
    {
      if (validations == null)
      {
        throw ErrorUtility.NullArgument("validations", "ParameterCreateInformationBase constructor");
      }

      // Each validations constructor chains to the matching name, value or unit constructor first,
      // so name and unit checks run before this null check.
      m_validations.AddRange<T>(validations);
    }

    protected ParameterCreateInformationBase(string name, object initialValue, IList<IParameterValidation<T>> validations)
      : this(name, initialValue)
    {
      if (validations == null)
      {
        throw ErrorUtility.NullArgument("validations", "ParameterCreateInformationBase constructor");
      }

      m_validations.AddRange<T>(validations);
    }

    protected ParameterCreateInformationBase(string name, IUnit unit, IList<IParameterValidation<T>> validations)
      : this(name, unit)
    {
      if (validations == null)
      {
        throw ErrorUtility.NullArgument("validations", "ParameterCreateInformationBase constructor");
      }

      m_validations.AddRange<T>(validations);
    }

    protected ParameterCreateInformationBase(string name, object initialValue, IUnit unit, IList<IParameterValidation<T>> validations)
      : this(name, initialValue, unit)
    {
      if (validations == null)
      {
        throw ErrorUtility.NullArgument("validations", "ParameterCreateInformationBase constructor");
      }

      m_validations.AddRange<T>(validations);
    }
    #endregion

    #region private fields

    private string m_name;
    private bool m_initialValueSpecified;
    private object m_initialValue;
    private IUnit m_unit;
    private ParameterValidationList m_validations;
    #endregion
  }
}
