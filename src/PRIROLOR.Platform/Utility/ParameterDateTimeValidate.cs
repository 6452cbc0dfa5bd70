//ParameterDateTimeValidate.cs
using System;
using System.Runtime.InteropServices;


namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// A parameter of type DateTime, and implementing IValidate
    /// </summary>
    [Serializable]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [Guid("C6357EFC-877C-41d1-BDB7-AECBB3C59F99")]
    internal class ParameterDateTimeValidate : ParameterDateTime
        ,IParameterValidate
    {
        /// <summary>
        /// This helper holds the context, the actual parameter, this copy and the mode. Every
        /// IValidate and IParameterValidate member below delegates to it.
        /// </summary>
        private ParameterValidate baseValidateParameter;

        #region IValidate && IParameterValidate Members
        public override object Clone() {return(new ParameterDateTimeValidate(this));}
        public virtual IValidateContext     Context {get{return(this.baseValidateParameter.Context);}}
        public virtual bool                 Changed {get{return(this.baseValidateParameter.Changed);}}
        public virtual IParameter           ActualParameter {get{return(this.baseValidateParameter.ActualParameter);}}
        public virtual ParameterContextMode Mode
        {
            get{return(this.baseValidateParameter.Mode);}
            set{this.baseValidateParameter.Mode = value;}
        }
        public         virtual void ClearChanges()  {this.baseValidateParameter.ClearChanges();}
        public         virtual void ResetChanges()  {this.baseValidateParameter.ResetChanges();}
        public         virtual void TransferChanges() {this.baseValidateParameter.TransferChanges();}
        #endregion

        #region Construction and destruction
        /// <summary>
        /// The helper stays unset here. The delegating members rely on one of the other
        /// constructors to create it.
        /// </summary>
        public ParameterDateTimeValidate() : base()
        {
        }
        /// <summary>
        /// The copy constructor copies the actual parameter's value and state into this object
        /// before the mode is checked and the helper is created.
        /// </summary>
        public ParameterDateTimeValidate(IValidateContext context, ParameterDateTime actualParameter, ParameterContextMode mode) : base(actualParameter)
        {
            // Unit conversion is refused for a DateTime parameter. Its unit is fixed, so any mode
            // containing the ConvertUnit flag throws.
            if ((mode & ParameterContextMode.ConvertUnit) != 0) throw new ArgumentException("ParameterDateTimeValidate constructor - the 'ParameterContextMode.ConvertUnit' cannot be specified for a 'DateTime' parameter");
                this.baseValidateParameter = new ParameterValidate(context, actualParameter, this, mode);
        }

        /// <summary>
        /// Clone constructor - allows cloning of the object
        /// </summary>
        /// <param name="par">The object to clone</param>
        public ParameterDateTimeValidate(ParameterDateTimeValidate par) : base(par)
        {
            // A new helper links the real parameter with this copy, so the copy does not share change tracking with its source.
            this.baseValidateParameter = new ParameterValidate(par.Context, par.ActualParameter, this, par.Mode);
        }
        #endregion
    }
}
