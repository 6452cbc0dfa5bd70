using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Returns true when the value lies within the domain.
    /// </summary>
    public delegate bool DomainValidationFunction( object val );

    ///
    // ******************************************************************
    //  INTERFACE: IParameter
    // ------------------------------------------------------------------ 
    //  <summary>
    //      Basic interface specification for all parameters.
    //  </summary>
    //  <remarks>
    //      A parameter is a localizable datum that may have a unit of measure and a domain.  This domain
    //      can be checked to verify that the parameter is within tolerance.  A number of predefined units
    //      of measure are available and defined in the category Unit.  In addition, users can define their 
    //      own units of measure.
    //      <p>
    //      A parameter specifies the type of the value contained.  The type can be scalar or a vector of
    //      any dimension.  Examples of types are:
    //      <ul>
    //      <li>SByte -- a single signed byte of data</li>
    //      <li>Double -- a scalar double-precision floating point</li>
    //      <li>Double[] -- a vector (one-dimensional) array of double-precision floating point</li>
    //      <li>Double[,] -- a two-dimensional array (matrix) of double-precision floating point</li>
    //      </ul>
    //      </p>
    //  </remarks>
    // ******************************************************************
    //
    [Guid( "04E0C48E-BCE5-412c-9265-142F687B7AB0" )]
    [InterfaceType( ComInterfaceType.InterfaceIsDual )]
    public interface IParameter : IParameterLock
    {
        #region Public events

        /// <summary>
        /// Raised before a change so a handler can veto it. AfterChange follows only changes that
        /// went ahead.
        /// </summary>
        event ParameterBeforeChangeEventHandler BeforeChange;

        event ParameterEventHandler AfterChange;

        event ParameterEventChangeHandler EventChanged;

        event EventHandler LocalNameChanged;

        #endregion

                                // Note that ILocalizationSupport is not allowed because all COM classes implement from IDispatch and
                                // the COM Interop Marshaler will see ILocalizationSupport as derived from IDispatch as well.  Because
                                // all of our objects are 'Localizable' we can just put the interface here and not advertise the use
                                // of the interface ILocalizationSupport that may be odd to users of this API.
        #region Public properties
        
        // Properties of ILocalizationSupport
        string Description { get; set; }
        Guid Id { get; set; }
        string LocalName { get; set; }
        string Name { get; }
        object Owner { get; set; }

        ParameterAccess Access { get; set; }

        ParameterAdjust Adjust { get; set; }

        bool AlwaysUpdate { get; set; }

        IParameterCollection AttachedParameters { get; }
        /// <summary>
        /// True while the value is still the default.
        /// </summary>
        bool Defaulted { get; }

        object EventScheduler { get; set; }

        bool IsSetting { get; }

        ISetting Setting { get; }

        bool Synchronized { get; set; }

        bool Validating { get; set; }
        
        int NumberAfterChangeEventHandlers { get; }

        int NumberBeforeChangeEventHandlers { get; }

        int NumberEventChangedEventHandlers { get; }

        bool Active { get; set; }

        bool Enabled { get; set; }

        object UserObject { get; set; }

        #endregion

        #region Descriptor properties

        PRIROLOR.Platform.Data.IDescriptorCollection Descriptors { get; }

        ParameterDataType DataType { get; }

        PRIROLOR.Platform.Data.DataType DataFormatDataType { get; }

        /// <summary>
        /// The number of array dimensions. For example Double is 0, Double[] is 1 and Double[,] is
        /// 2.
        /// </summary>
        int Rank { get; }
        
        int SizeOfDataType { get; }
        
        Type Type { get; set; }

        #endregion

        #region Value properties

        IValueDomain ValueDomain { get; set; }

        IUnit Unit { get; set; }

        IValueDomainListCollection List { get; }

        IValueDomainListCollection ListSorted { get; }

        /// <summary>
        /// When true the parameter holds UndefinedValue rather than a real value.
        /// </summary>
        bool Undefined { get; set; }

        object DefaultValue { get; set; }

        object UndefinedValue { get; set; }

        object Value { get; set; }

        object this[int index] { get; set; }

        /// <summary>
        /// One index for each dimension, matching Rank.
        /// </summary>
        object this[params int[] indices] { get; set; }

        /// <summary>
        /// Reads the value named by a text key.
        /// </summary>
        object this[string text] { get; }

        bool ValueBoolean { get; set; }
        char ValueChar { get; set; }
        byte ValueByte { get; set; }
        short ValueInt16 { get; set; }
        int ValueInt32 { get; set; }
        long ValueInt64 { get; set; }
        float ValueSingle { get; set; }
        double ValueDouble { get; set; }
        DateTime ValueDateTime { get; set; }
        TimeSpan ValueTimeSpan { get; set; }
        string ValueString { get; set; }

        #endregion

        #region Methods

        // The general data accessing methods of parameters

        void GetValue( ref object value );
        void GetValue( ref bool value );
        void GetValue( ref char value );
        void GetValue( ref byte value );
        void GetValue( ref short value );
        void GetValue( ref int value );
        void GetValue( ref long value );
        void GetValue( ref float value );
        void GetValue( ref double value );
        void GetValue( ref DateTime value );
        void GetValue( ref TimeSpan value );
        void GetValue( ref string value );

        void ResetToDefaultValue();

        void SetValue( object value );
        void SetValue( bool value );
        void SetValue( char value );
        void SetValue( byte value );
        void SetValue( short value );
        void SetValue( int value);
        void SetValue( long value );
        void SetValue( float value );
        void SetValue( double value );
        void SetValue( DateTime value );
        void SetValue( TimeSpan value );
        void SetValue( string value );
        
        #endregion

        #region Definition properties

        /// <summary>
        /// Used by Text() when no format is passed.
        /// </summary>
        string FormatOutput { get; set; }
        string FormatInput { get; set; }

        ///
        // ******************************************************************
        //  PROPERTY: UnitOutput
        // ------------------------------------------------------------------
        //  <summary>
        //      Sets the unit for text output.
        //  </summary>
        //  <remarks>
        //      This unit is not 'stateful' as the Unit property is.  
        //      <p>
        //      When the UnitOutput is set to null it will match the current setting of the Unit property.
        //      </p>
        //  </remarks>
        // ******************************************************************
        //
        IUnit UnitOutput { get; set; }

        #endregion

        #region General data manipulation methods

        string Text();
        string Text( string format );
        string Text( int index );
        string Text( string format, int index );
        string Text( params int[] indices );
        string Text( string format, params int[] indices );

        void ConvertToUnit( IUnit unit );

        ///
        // ******************************************************************
        //  FUNCTION: ConvertToUnit
        // ------------------------------------------------------------------
        //  <summary>
        //      Convert the parameter value to the indicated unit.
        //  </summary>
        //  <param name="unit">
        //      The unit of measure to convert to, or null to convert to
        //      the default unit.
        //  </param>
        //  <param name="reduceScale">
        //      If true, change the unit to a reasonable value, i.e. angles
        //      must be +/- 180 degs, time must be less than one week, etc.
        //  </param>
        // ******************************************************************
        //
        void ConvertToUnit( IUnit unit, bool reduceScale );

        /// <summary>
        /// Splits the value into a number and the text of its unit, in the current Unit.
        /// </summary>
        void GetNumberAndUnit( out double number, out string unitText );

        void FromBinary( byte[] array );
        /// <summary>
        /// Reads from the position given by offset and moves offset past the bytes consumed, so
        /// several values can be read from one buffer in turn.
        /// </summary>
        void FromBinary( byte[] array, ref int offset );
        byte[] ToBinary();

        #endregion

        #region Validation methods and properties

        IValidateConstraintCollection Constraints { get; }

        /// <summary>
        /// Adds validations to the current ones, whereas ReplaceValidation discards the current
        /// ones first.
        /// </summary>
        void AddValidation( params IParameterValidation[] validations );

        void ReplaceValidation( params IParameterValidation[] validations );

        bool Validate( object value );
        /// <summary>
        /// On failure, message holds the reason for the rejection.
        /// </summary>
        bool Validate( object value, out string message );
        bool Validate( Array value );

        #endregion
    }
}
