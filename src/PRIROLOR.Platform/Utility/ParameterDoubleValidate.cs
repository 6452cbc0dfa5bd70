using System;
using System.Runtime.InteropServices;


namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// A <c>Parameter</c> of type <c>double</c>, specialized for the usage
    /// as a validating proxy class to an actual <see cref="IParameter"/>.
    /// </summary>
    /// <remarks><see cref="ParameterDouble"/></remarks>
    [Serializable()]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("1E537176-28D8-4d42-A218-64328AA6A76A")]
    internal class ParameterDoubleValidate : ParameterDouble, IParameterValidate
    {
        #region Definitions

        #region fields
        /// <summary>
        /// Holds the staging state (context, actual parameter, mode, change tracking); every
        /// IParameterValidate member forwards to it.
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
            // The copy constructor also clones the staging object, so the copy tracks changes
            // separately.
            return new ParameterDoubleValidate(this);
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
                // Forwards to the staging object; it is null after the parameterless constructor,
                // so this throws NullReferenceException then.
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
                // Reports whether staged edits differ, as tracked by the staging object rather
                // than this instance.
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
                // The parameter that TransferChanges writes to.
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
                // Mode can change after construction; unlike the integer and enum proxies, a
                // double proxy accepts ConvertUnit.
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
            // Clearing is handled by the staging object, which knows the actual parameter.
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
            // Undoes staged edits by restoring from the state recorded by the staging object.
            baseValidateParameter.ResetChanges();
        }
        /// <summary>
        /// Transfers the changes made to the validate parameter to the actual parameter..
        /// </summary>
        /// <overrides><see cref="IParameter.TransferChanges"/></overrides>
        public virtual void TransferChanges()
        {
            // Only this call writes staged edits to the actual parameter; until then it is
            // unchanged.
            baseValidateParameter.TransferChanges();
        }
        #endregion

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <c>ParameterDoubleValidate</c> class.
        /// </summary>
		public ParameterDoubleValidate()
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
        /// <seealso cref="ParameterDouble"/>
		public ParameterDoubleValidate(IValidateContext context, ParameterDouble actualParameter, ParameterContextMode mode)
            : base(actualParameter)
        {
            // This instance is passed in so the staging object can read and write the proxy's own
            // value.
            baseValidateParameter = new ParameterValidate(context, actualParameter, this, mode);
        }
        /// <summary>
        /// Initializes a new instance of the <c>ParameterDoubleValidate</c> class,
        /// from another instance of a <c>ParameterDoubleValidate</c> by copying the
        /// parameter values, but not all other members as event handlers, method delegates or setting objects.
        /// </summary>
        /// <param name="par">The parameter to derive from.</param>
        /// <exception cref="System.ArgumentException">The type of the object cannot be cast to 'ParameterDoubleValidate'.</exception>
        public ParameterDoubleValidate(ParameterDoubleValidate par)
            : base(par)
        {
            // A new staging object bound to this copy instead of shared, so clearing or
            // transferring on the copy does not affect the source proxy.
            baseValidateParameter = new ParameterValidate(par.baseValidateParameter.Context,
                par.baseValidateParameter.ActualParameter, this, par.baseValidateParameter.Mode);
        }

        #endregion
    }
}
