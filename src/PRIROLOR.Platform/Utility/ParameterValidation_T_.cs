using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    #region class ParameterValidation<T>

    /// <summary>
    /// Base class of the validation rules for parameters with values of type T. A rule that is a
    /// value domain element adds the element it creates to the parameter's value domain.
    /// </summary>
    [ComVisible(false)]
    public abstract class ParameterValidation<T> : IParameterValidation<T>
    {
        #region public methods

        public virtual ParameterDataType DataType
        {
            get { return ParameterUtil.DataTypeOfType(typeof(T)); }
        }

        public virtual Type Type
        {
            get { return typeof(T); }
        }

        public virtual bool IsValueDomainElement
        {
            get { return true; }
        }

        /// <summary>
        /// Adds the value domain element of this rule to the parameter's value domain.
        /// </summary>
        public virtual void CreateAddValidation(IParameter param)
        {
            if (param == null)
            {
                throw ErrorUtility.NullArgument("param", "ParameterValidation<T>.CreateAddValidation");
            }
            IValueDomainElement element = CreateValueDomainElement(param);
            if (element != null)
            {
                param.ValueDomain.Elements.Add(element);
            }
        }

        /// <summary>
        /// Creates a parameter of type T without constraints: rank 0 gives a scalar, rank 1 a vector.
        /// </summary>
        public virtual IParameter CreateParameter(string name, int rank)
        {
            Type type = typeof(T);
            if (type.IsEnum)
            {
                return ParameterFactory.CreateEnumParameter<T>(name, rank);
            }
            ParameterDataType dataType = ParameterUtil.DataTypeOfType(type);
            if (dataType == ParameterDataType.Object)
            {
                return ParameterFactory.CreateObjectParameter<T>(name, rank);
            }
            return ParameterFactory.CreateParameter(name, dataType, rank);
        }

        /// <summary>
        /// The value domain element of this rule, or null when the rule adds none.
        /// </summary>
        public virtual IValueDomainElement CreateValueDomainElement(IParameter param)
        {
            return null;
        }

        public virtual void RemoveValidation(IParameter param)
        {
        }

        #endregion
    }

    #endregion
}
