using System;
using System.Runtime.InteropServices;
namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// A <c>Parameter</c> of type <see cref="ParameterEnum"/>, specialized for the usage
    /// as a validating proxy class to an actual <see cref="IParameter"/>.
    /// </summary>
    /// <remarks><see cref="ParameterEnum"/></remarks>
    [Serializable()]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("B82297F9-08C9-4ec1-8EFD-1ADE7F250CFF")]
    internal class ParameterEnumValidate : ParameterEnum, IParameterValidate
    {
        #region Definitions

        #region fields
        /// <summary>
        /// Staging state to which all IParameterValidate members forward.
        /// </summary>
        private ParameterValidate baseValidateParameter;
        #endregion

        #region Clone
        /// <summary>
        /// Creates a copy of the parameter. All event handlers and
        /// <c>Tag</c> property are cloned thru the <see cref="System.ICloneable"/>
        /// interface or set to <c>null</c> of this interface is not implemented.
        /// </summary>
        /// <returns>A copy of the parameter.</returns>
        public override object Clone()
        {
            // Clones the staging object as well, so the copy is independent.
            return new ParameterEnumValidate(this);
        }
        #endregion
        #endregion
        #region Explicit implementation
        #region IParameter Members

        /// <summary>
        /// The validate context that created <c>this</c> parameter.
        /// </summary>
        /// <overrides><see cref="IParameter.Context"/></overrides>
        public virtual IValidateContext Context
        {
            get
            {
                // Null after the parameterless constructor; only the context constructor sets it.
                return baseValidateParameter.Context;
            }
        }
        /// <summary>
        /// Gets a value indicating whether the parameter value or any attribute of the parameter
        /// object has been changed.
        /// </summary>
        /// <overrides><see cref="IParameter.Changed"/></overrides>
        public virtual bool Changed
        {
            get
            {
                // Changed is tracked by the staging object.
                return baseValidateParameter.Changed;
            }
        }
        /// <summary>
        /// The actual parameter that was passed to the validate context constructor.
        /// </summary>
        /// <overrides><see cref="IParameter.ActualParameter"/></overrides>
        public virtual IParameter ActualParameter
        {
            get
            {
                // The target of TransferChanges.
                return baseValidateParameter.ActualParameter;
            }
        }
        /// <summary>
        /// Gets or sets operation modes that affects the behavior when the value of 
        /// the parameter is accessed.
        /// </summary>
        /// <value>A logically OR:ed list of flags defined with separate enum:s,(<see cref="ParameterContextMode"/>).</value>
        /// <remarks></remarks>
        /// <overrides><see cref="IParameter.Mode"/></overrides>
        public virtual ParameterContextMode Mode
        {
            get
            {
                return baseValidateParameter.Mode;
            }
            set
            {
                // The constructor rejects ConvertUnit, but this setter does not check it.
                baseValidateParameter.Mode = value;
            }
        }
        /// <summary>
        /// Clears all changes made to the validate parameter and sets the validate context
        /// to what it would be if the actual parameter was assigned to the validating context.
        /// </summary>
        /// <overrides><see cref="IParameter.ClearChanges"/></overrides>
        public virtual void ClearChanges()
        {
            // Forwards to the staging object.
            baseValidateParameter.ClearChanges();
        }
        /// <summary>
        /// Resets the validate parameter to what it was before any changes were made,
        /// and sets the validate context
        /// to what it would be if the actual parameter was assigned to the validating context.
        /// </summary>
        /// <overrides><see cref="IParameter.ResetChanges"/></overrides>
        public virtual void ResetChanges()
        {
            // Restores the state recorded when staging began.
            baseValidateParameter.ResetChanges();
        }
        /// <summary>
        /// Transfers the changes made to the validate parameter to the actual parameter..
        /// </summary>
        /// <overrides><see cref="IParameter.TransferChanges"/></overrides>
        public virtual void TransferChanges()
        {
            // Writes staged edits to the actual parameter.
            baseValidateParameter.TransferChanges();
        }
        #endregion

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <c>ParameterEnumValidate</c> class.
        /// </summary>
		public ParameterEnumValidate()
            : base()
		{
		}
        /// <summary>
        /// Initializes a new instance of the actual subclass to <c>ParameterValidate</c> class.
        /// <para/>Also initializes the <paramref name="mode"/> properry of the base <c>ParameterValidate</c>
        /// class with the specified value, and the <see cref="IParameter.ValueChanged"/> event of this object,
        /// i.e. the actual class, and the <see cref="ParameterValidate.ValueChanged"/> event of the base class
        /// will be set to the actual parameters <b>IParameter.ValueChanged</b> event.
        /// </summary>
        /// <param name="context">The validate context that <c>this</c> validate parameter
        /// must be a validation part of.</param>
        /// <param name="actualParameter">The actual parameter that <c>this</c> validate 
        /// object is validating.</param>
        /// <param name="mode">The <see cref="ParameterContextMode"/> to initially use for this class.
        /// The mode can also be set after the object has been created for future access.</param>
        /// <seealso cref="ParameterEnum"/>
		public ParameterEnumValidate(IValidateContext context, ParameterEnum actualParameter, ParameterContextMode mode)
            : base(actualParameter)
        {
            // Enum values have no unit, so unit conversion mode is refused before the staging
            // object is built.
            if ((mode & ParameterContextMode.ConvertUnit) != 0)
            {
                throw new ArgumentException("ParameterEnumValidate constructor - the 'ParameterContextMode.ConvertUnit' cannot be specified for an 'Enum' parameter");
            }
            // Built only after the mode check passes.
            baseValidateParameter = new ParameterValidate(context, actualParameter, this, mode);
        }
        /// <summary>
        /// Initializes a new instance of the <c>ParameterEnumValidate</c> class,
        /// from another instance of a <c>ParameterEnumValidate</c> by copying the
        /// parameter values, but not all other members as event handlers, method delegates or setting objects.
        /// </summary>
        /// <param name="par">The parameter to derive from.</param>
        /// <exception cref="System.ArgumentException">The type of the object cannot be cast to 'ParameterEnumValidate'.</exception>
        public ParameterEnumValidate(ParameterEnumValidate par)
            : base(par)
        {
            // A separate staging object per proxy, bound to this copy.
            baseValidateParameter = new ParameterValidate(par.Context, par.ActualParameter, this, par.Mode);
        }


        #endregion
    }
}
