//ParameterBooleanValidate.cs
using System;
using System.Runtime.InteropServices;


namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// A parameter of type Boolean, and implementing IValidate
    /// </summary>
    [Serializable]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [Guid("B1D49711-BD35-45f5-AF62-B366A610F9AE")]
    internal class ParameterBooleanValidate : ParameterBoolean
        ,IParameterValidate
    {
        /// <summary>
        /// This helper holds the context, the actual parameter, this copy and the mode. All
        /// IValidate and IParameterValidate members delegate to it.
        /// </summary>
        private ParameterValidate baseValidateParameter;

        #region IValidate Members
        public override object Clone() {return(new ParameterBooleanValidate(this));}
        public virtual IValidateContext Context {get{return(this.baseValidateParameter.Context);}}
        public virtual bool             Changed {get{return(this.baseValidateParameter.Changed);}}
        #endregion
        #region IParameterValidate Members
        public virtual IParameter        ActualParameter {get{return(this.baseValidateParameter.ActualParameter);}}
        public virtual ParameterContextMode Mode
        {
            get{return(this.baseValidateParameter.Mode);}
            set{this.baseValidateParameter.Mode = value;}
        }
        /// <summary>
        /// ClearChanges, ResetChanges and TransferChanges are passed on unchanged to the helper.
        /// </summary>
        public         virtual void ClearChanges()  {this.baseValidateParameter.ClearChanges();}
        public         virtual void ResetChanges()  {this.baseValidateParameter.ResetChanges();}
        public         virtual void TransferChanges() {this.baseValidateParameter.TransferChanges();}
        #endregion

        #region Construction and destruction
        /// <summary>
        /// This constructor leaves the helper unset. The delegating members depend on a helper
        /// created by one of the other constructors.
        /// </summary>
        public ParameterBooleanValidate() : base()
        {
        }
        /// <summary>
        /// base(actualParameter) runs the copy constructor, so this object starts with the actual
        /// parameter's value and state before the helper is created.
        /// </summary>
        public ParameterBooleanValidate(IValidateContext context, ParameterBoolean actualParameter, ParameterContextMode mode) : base(actualParameter)
        {
            // Unit conversion is refused for a Boolean parameter. Any mode that includes the
            // ConvertUnit flag throws here, before a helper is created.
            if ((mode & ParameterContextMode.ConvertUnit) != 0) throw new ArgumentException("ParameterBooleanValidate constructor - the 'ParameterContextMode.ConvertUnit' cannot be specified for a 'Boolean' parameter");
                this.baseValidateParameter = new ParameterValidate(context, actualParameter, this, mode);
        }

        /// <summary>
        /// Clone constructor - allows cloning of the object
        /// </summary>
        /// <param name="par">The object to clone</param>
        public ParameterBooleanValidate(ParameterBooleanValidate par) : base(par)
        {
            // A new helper links the real parameter with this copy, so the copy does not share change tracking with its source.
            this.baseValidateParameter = new ParameterValidate(par.Context, (ParameterBoolean) par.ActualParameter, this, par.Mode);
        }
        #endregion
    }
}
