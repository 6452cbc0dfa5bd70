using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// A <c>Parameter</c> of type <c>long</c>, specialized for the usage
    /// as a validating proxy class to an actual <see cref="IParameter"/>.
    /// </summary>
    /// <remarks><see cref="ParameterInt64"/></remarks>
    [Serializable()]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("3504FF7A-0056-45c3-824C-92F4A2544AE3")]
    internal class ParameterInt64Validate : ParameterInt64, IParameterValidate
    {
        #region Definitions

        #region fields
        /// <summary>
        /// Staging state for the proxy.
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
            // Copies the staging object too.
            return new ParameterInt64Validate(this);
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
                // Null after the parameterless constructor.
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
                // Tracked by the staging object.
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
                // No ConvertUnit check here.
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
            // Undoes staged edits.
            baseValidateParameter.ResetChanges();
        }
        /// <summary>
        /// Transfers the changes made to the validate parameter to the actual parameter..
        /// </summary>
        /// <overrides><see cref="IParameter.TransferChanges"/></overrides>
        public virtual void TransferChanges()
        {
            // Writes edits to the actual parameter.
            baseValidateParameter.TransferChanges();
        }
        #endregion

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <c>ParameterInt64Validate</c> class.
        /// </summary>
		public ParameterInt64Validate()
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
        /// <seealso cref="ParameterInt64"/>
		public ParameterInt64Validate(IValidateContext context, ParameterInt64 actualParameter, ParameterContextMode mode)
            : base(actualParameter)
        {
            // Unit conversion mode is refused for integer parameters.
            if ((mode & ParameterContextMode.ConvertUnit) != 0)
            {
                throw new ArgumentException("ParameterInt64Validate constructor - the 'ParameterContextMode.ConvertUnit' cannot be specified for an 'Int64' parameter");
            }

            // Created after the check.
            baseValidateParameter = new ParameterValidate(context, actualParameter, this, mode);
        }
        /// <summary>
        /// Initializes a new instance of the <c>ParameterInt64Validate</c> class,
        /// from another instance of a <c>ParameterInt64Validate</c> by copying the
        /// parameter values, but not all other members as event handlers, method delegates or setting objects.
        /// </summary>
        /// <param name="par">The parameter to derive from.</param>
        /// <exception cref="System.ArgumentException">The type of the object cannot be cast to 'ParameterInt64Validate'.</exception>
        public ParameterInt64Validate(ParameterInt64Validate par)
            : base(par)
        {
            // Independent staging object bound to this copy.
            baseValidateParameter = new ParameterValidate(par.Context, par.ActualParameter, this, par.Mode);
        }

        #endregion
    }
}
