/*
 * Shared enums and event delegates of the parameter model, with most enums exported to COM under
 * fixed GUIDs. Several are Flags sets whose members are single bits or named unions of them.
 * Others are plain code lists, some with First or Last aliases that mark the ends of the valid
 * range. The before handlers carry argument types distinct from the after handlers.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Xml.Serialization;

using Microsoft.Win32;

namespace PRIROLOR.Platform.Utility
{
    #region Enums
    
    /// <summary>
    /// Not Flags, so one of None, Attach or Detach is meant at a time.
    /// </summary>
    [ComVisible(true)]
    [GuidAttribute("6D34BA4C-CE33-4112-BCB8-1501B0594D96")]
    public enum ParameterAttachedChange 
    {
        None = 0,
        Attach = 1,
        Detach = 2
    }
    
    /// <summary>
    /// Bit flags that can be reported together; for example, IsDirty | IsLoaded = 8 + 16 = 24.
    /// </summary>
    [Flags, ComVisible(true)]
    [GuidAttribute("6C962C29-706E-46a3-AB31-AADDA99D0C5B")]
    public enum ParameterSettingChange 
    {
        None = 0,
        AlwaysSave = 1,
        DefaultWhenNotFound = 2,
        Inherit = 4,
        IsDirty = 8,
        IsLoaded = 16,
        Promote = 32
    }
    
    /// <summary>
    /// Bit flags; for example, Follow | ConvertUnit = 2 | 4 = 6 keeps following while converting
    /// units.
    /// </summary>
    [Flags, ComVisible(true)]
    [GuidAttribute("8D0B24F2-E5B1-4e79-9A06-8F9C47E15614")]
    public enum ParameterContextMode
    {
        None = 0,
        Copy = 1,            // Copy value from parameter (i.e. no link)
        Follow = 2,          // Copy from parameter and follow (i.e. update) when parameter changes its value
        ConvertUnit = 4,     // Convert value to context parameter unit (e.g. Cel->K and K->Cel)
        Unchanged = 8,
    }
    
    /// <summary>
    /// Change is 1024, well above Clear = 2, leaving the bits from 4 to 512 unnamed.
    /// </summary>
    [Flags, ComVisible(true)]
    [GuidAttribute("4898A455-A2E2-4b34-8A8E-F1F4CEA5A490")]
    public enum ParameterArrayChange
    {
        None = 0,
        Assign = 1,
        Clear = 2,
        Change = 1024
    }
    
    /// <summary>
    /// Not Flags, and the codes are not ordered by size; for example, Array = 6 sits between Int16
    /// and Int32. First and Last bound the range 0 to 22, and Last is an alias of UInt64, so a new
    /// type would take 23 and Last must move with it.
    /// </summary>
    [ComVisible(true)]
    [GuidAttribute("EA2171D0-4893-446a-9CF6-70025565165D")]
    public enum ParameterDataType
    {
        // Generic type.
        First = 0,
        /// <summary>
        /// None shares 0 with First, so Enum.ToString on 0 may print either name; compare values,
        /// not names.
        /// </summary>
        None = 0,

        // System.Object.
        Object = 1,

        // System.Boolean.
        Boolean = 2,

        // System.Char.
        Char = 3,

        // System.Byte.
        Byte = 4,

        // System.Int16.
        Int16 = 5,

        // System.Array (a general array, ParameterArray).
        Array = 6,
        
        // System.Int32.
        Int32 = 7,
        
        // System.Int64.
        Int64 = 8,

        // System.Decimal.
        Decimal = 9,
        
        // System.Enum.
        Enum = 10,

        // System.Single.
        Single = 11,
        
        // System.Double.
        Double = 12,
        
        // System.DateTime.
        DateTime = 13,
        
        // System.TimeSpan.
        TimeSpan = 14,

        // System.String
        String = 15,
        
        DateTimeZone = 16,

        Parameter = 17,
        
        Marker = 18,

        // System.SByte.
        SByte = 19,

        // System.UInt16.
        UInt16 = 20,

        // System.UInt32.
        UInt32 = 21,

        // System.UInt64.
        UInt64 = 22,

        // Generic type.
        Last = 22
    }
    
    [ComVisible(true)]
    [GuidAttribute("2909E509-FC64-46af-AA84-33C2EF2FD803")]
    public enum ParameterDescriptorChange
    {
        None = 0,
        Add = 1,
        Remove = 2
    }

    /// <summary>
    /// Flags with one bit per property, from Id = 1 (bit 0) up to EventRegister = 536870912 (bit
    /// 29).
    /// </summary>
    [Flags, ComVisible(true)]
    [GuidAttribute("AF081A14-5894-4514-8EC7-79A6C8B5211D")]
    public enum ParameterChange
    {
        None = 0,
        Id = 1,
        Name = 2,
        Description = 4,
        Owner = 8,
        Access = 16,
        Adjust = 32,
        Defaulted = 64,
        Validating = 128,
        Active = 256,
        Enabled = 512,
        Undefined = 1024,
        ValueDomain = 2048,
        Unit = 4096,
        FormatOutput = 8192,
        FormatInput = 16384,
        DefaultValue = 32768,
        UndefinedValue = 65536,
        Value = 131072,
        Text = 262144,
        LocalName = 524288,
        UserObject = 1048576,
        AlwaysUpdate = 2097152,
        Descriptors = 4194304,
        Rank = 8388608,
        DataType = 16777216,
        Synchronized = 33554432,
        UnitOutput = 67108864,
        AttachedParameters = 134217728,
        EventScheduler = 268435456,
        EventRegister = 536870912,
        /// <summary>
        /// Extension is int.MinValue, bit 31, so any mask that contains it is negative; test it
        /// with &amp; rather than with a comparison against 0.
        /// </summary>
        Extension = -2147483648,
    }

    /// <summary>
    /// ReadWrite = Read | Write = 1 | 2 = 3 and ReadWriteNoValue = Read | WriteNoValue = 1 | 4 = 5.
    /// As a result, (access &amp; Write) != 0 is false for ReadWriteNoValue.
    /// </summary>
    [Flags, ComVisible(true)]
    [GuidAttribute("F530CE5E-8E67-488c-B0BF-B2E1EA47A922")]
    public enum ParameterAccess 
    {
        None = 0,
        Read = 1,
        Write = 2,
        WriteNoValue = 4,
        ReadWrite = 3,
        ReadWriteNoValue = 5,
    }

    /// <summary>
    /// Single bits 1, 2 and 4; a combination such as Up | Down = 3 has no name.
    /// </summary>
    [Flags, ComVisible(true)]
    [GuidAttribute("7DC01A3D-095A-4e36-8562-1C8BBF74641F")]
    public enum ParameterAdjust 
    {
        None = 0,
        Up = 1,
        Down = 2,
        Nearest = 4,
    }

    /// <summary>
    /// Not Flags; a constraint mode is exactly one of None, Immediate or Transaction.
    /// </summary>
    [ComVisible(true)]
    [GuidAttribute("78FBD6B0-3773-42c2-AF34-A72363639907")]
    public enum ParameterConstraintMode 
    {
        None = 0,
        Immediate = 1,
        Transaction = 2,
    }

    /// <summary>
    /// Flags where List, Name and Id are the bits and the other members are unions. NameAndList = 2
    /// | 1 = 3, IdAndList = 4 | 1 = 5, and All = 1 | 2 | 4 = 7, while Name | Id = 6 has no name.
    /// </summary>
    [ComVisible(true)]
    [GuidAttribute("A78ABB82-5B02-46b2-94F6-73254AEA900A")]
    [Flags]
    public enum ParameterCollectionType 
    {
        None            = 0,
        List            = 1,
        Name            = 2,
        NameAndList     = 3,
        Id              = 4,
        IdAndList       = 5,
        All             = 7,
    }

    /// <summary>
    /// Last aliases Exponential at 3, bounding the valid range 0 to 3; adding a kind means raising
    /// Last as well.
    /// </summary>
    [ComVisible(true)]
    [GuidAttribute("158EBE53-A6D3-447c-BF75-B56611351241")]
    public enum ParameterSteppedList 
    {
        None = 0,
        Linear = 1,
        Logarithmic = 2,
        Exponential = 3,
        Last = 3,
    }

    [ComVisible(true)]
    [GuidAttribute("D95C6223-B5DB-486a-AC69-DD6828126923")]
    public enum ParameterEventChange
    {
        None = 0,
        Add = 1,
        Remove = 2
    }

    /// <summary>
    /// Not Flags, so EventChanged = 3 is its own code, yet it equals AfterChange | BeforeChange
    /// numerically; combining those two with | would read as EventChanged.
    /// </summary>
    [ComVisible(true)]
    [GuidAttribute("AE7FE391-4802-4e74-82AF-C93867777569")]
    public enum ParameterEvent
    {
        None = 0,
        AfterChange = 1,
        BeforeChange = 2,
        EventChanged = 3
    }

    #endregion Enums

    #region Delegates

    /// <summary>
    /// Handler for parameter events in the usual sender-then-arguments form.
    /// </summary>
    public delegate void ParameterEventHandler(
        object sender, 
        ParameterEventArgs e);

    public delegate void ParameterEventChangeHandler(
        object sender, 
        ParameterEventChangeArgs e);
    
    /// <summary>
    /// Before-change handlers get their own argument type, separate from the after handler's
    /// ParameterEventArgs.
    /// </summary>
    public delegate void ParameterBeforeChangeEventHandler(
        object sender, 
        ParameterBeforeChangeEventArgs e);

    /// <summary>
    /// Collection before and after events likewise use two distinct argument types.
    /// </summary>
    public delegate void ParameterCollectionBeforeEventHandler(
        object sender,
        ParameterCollectionBeforeEventArgs e);

    public delegate void ParameterCollectionEventHandler(
        object sender,
        ParameterCollectionEventArgs e);

    /// <summary>
    /// Takes plain EventArgs, so handlers receive no context-specific data.
    /// </summary>
    public delegate void ParameterContextEventHandler(
        object sender, 
        EventArgs e);

    /// <summary>
    /// IValidateContext uses this handler for BeforeCommit, BeforeRollback and
    /// BeforeStartTransaction.
    /// </summary>
    public delegate void ParameterContextBeforeEventHandler(
        object sender, 
        ParameterContextBeforeEventArgs e);

    #endregion Delegates
}
