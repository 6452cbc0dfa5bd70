/*
 * Holds a time history of single-precision samples in a preallocated circular buffer of record
 * objects, on top of the shared ParameterTimeHistory logic for entry counts, buffer positions and
 * change events. Reads of the current value, its text and validity use the newest entry, falling
 * back to the undefined value when the parameter or that entry is undefined. New samples go
 * through AddEntry, which validates, requires strictly increasing times, lets AddBefore pick the
 * slot, fills the record and lets AddAfter update the bookkeeping. Change events are raised only
 * after the lock is released. When synchronized, most members take readerWriterLock as a reader,
 * or upgrade to or acquire it as a writer, reusing a lock the thread already holds. Cloning,
 * runtime serialization and XML serialization all write or rebuild entries in sample order, so a
 * rebuilt buffer starts at slot 0.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;

using PRIROLOR;
using PRIROLOR.Platform;


namespace PRIROLOR.Platform.Utility
  {
  /// <summary>
  /// <para>Describes a Time History of signal values - as single precision floats.</para>
  /// </summary>
  [Serializable, ClassInterface(ClassInterfaceType.None), Guid("A7B0F6A5-139D-492a-ADA9-7F0FB65BF1B6")]
  internal class ParameterTimeHistorySingle : ParameterTimeHistory, IParameterTimeHistorySingle, IParameterSingle
    {
    #region Private Fields

    private const string versionTimeHistorySingle = "1";
    /// <summary>
    /// Unmanaged size in bytes of ParameterUtil.typeSingle, computed once when the class is first
    /// used.
    /// </summary>
    private readonly static int sizeValue = Marshal.SizeOf(ParameterUtil.typeSingle);

    /// <summary>
    /// Circular buffer of record objects whose length equals capacity. The non-default constructors
    /// and buffer growth put a record in every slot, including unused ones. GetEntry maps a sample
    /// number to its slot, so sample 0 need not be in slot 0.
    /// </summary>
    private TimeHistoryRecordSingle[] values;

    #endregion
    #region Public and Internal Methods

    #region Overridden ParameterTimeHistory methods

    /// <summary>
    /// Deep copy through the copy constructor, which clones each record and renumbers the copies
    /// from slot 0.
    /// </summary>
    public override Object Clone()
      {
      return new ParameterTimeHistorySingle(this);
      }

    /// <summary>
    /// Base fields are written first, then one entry per sample under the keys Value0 to Value{n-1}
    /// in sample order. The deserialization constructor reads the same keys back into slots 0 to
    /// n-1.
    /// </summary>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
      {
      bool rLockHeld = false;

      // When synchronized, a thread that already holds the writer lock reads under it. Otherwise a
      // reader lock is taken with an infinite timeout and released in the finally, but only if it
      // was taken here.
      if (synchronized)
        {
        rLockHeld = readerWriterLock.IsWriterLockHeld;

        if (!rLockHeld)
          readerWriterLock.AcquireReaderLock(-1);
        } // if

      try
        {
        base.GetObjectData(info, context);
        
        for (int i = 0; i < numberEntries; ++i)
          info.AddValue("Value" + i, Values(i));
        } // try
      finally
        {
        // Release the Reader lock.
        if (synchronized && !rLockHeld)
          readerWriterLock.ReleaseReaderLock();
        } // finally
      }

    /// <summary>
    /// Writes the base XML content and then one element per sample, named Value0, Value1 and so on.
    /// The XmlReader constructor reads them back in the same order.
    /// </summary>
    public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
      {
      bool rLockHeld = false;

      if (synchronized)
        {
        rLockHeld = readerWriterLock.IsWriterLockHeld;

        if (!rLockHeld)
          readerWriterLock.AcquireReaderLock(-1);
        } // if

      try
        {
        base.BKXmlSerialize(xmlTextWriter);
        
        for (int i = 0; i < numberEntries; ++i)
          BKXmlSerializationUtil.WriteElementWithKnownType(xmlTextWriter, "Value"+i, ParameterUtil.typeTimeHistoryRecordSingle, Values(i));
        } // try
      finally
        {
        // Release the Reader lock.
        if (synchronized && !rLockHeld)
          readerWriterLock.ReleaseReaderLock();
        } // finally
      }      

    /// <summary>
    /// Equality needs base equality first, then the default value compared as float, the undefined
    /// value, the entry count, and each record in sample order. obj is cast without a type check,
    /// so this relies on base.Equals returning false for other types.
    /// </summary>
    public override bool Equals(Object obj)
      {
      bool rLockHeld = false;

      if (synchronized)
        {
        rLockHeld = readerWriterLock.IsWriterLockHeld;

        if (!rLockHeld)
          readerWriterLock.AcquireReaderLock(-1);
        } // if

      try
        {
        if (!base.Equals(obj))
          return false;

        ParameterTimeHistorySingle par = (ParameterTimeHistorySingle) obj;

        // Both sides are cast to float so the comparison is numeric.
        if (!((float) defaultValue == (float) par.defaultValue))
          return false;

        if (!Object.Equals(undefinedValue, par.undefinedValue))
          return false;

        if (numberEntries != par.numberEntries)
          return false;

        for (int i = 0; i < numberEntries; ++i)
          {
          // Object.Equals returns true for two nulls and otherwise calls the first record's Equals
          // on the second.
          if (!Object.Equals(Values(i), par.Values(i)))
            return false;
          } // for i

        return true;

        } // try
      finally
        {
        // Release the Reader lock.
        if (synchronized && !rLockHeld)
          readerWriterLock.ReleaseReaderLock();
        } // finally
      }

    public override int GetHashCode()
      {
      // Delegates to the base hash; the sample values do not contribute to it.
      return base.GetHashCode();
      }

    public override int Rank
      {
      // Rank 0: Value exposes one float, the newest sample, not the whole history.
      get {return 0;}
      }

    public override void GetValue(ref float value)
      {
      // Reads the newest sample through ValueSingle, with the same exceptions when the history is
      // empty or has no usable value.
      value = this.ValueSingle;
      }

    /// <summary>
    /// Overwrites the value of the newest entry in place; it never adds an entry, so at least one
    /// entry must exist. Order: access check, optional validation, unchanged-value shortcut,
    /// before-change events that can cancel, the write, and then after-change events outside the
    /// lock.
    /// </summary>
    public override void SetValue(float value)
      {
      if (disposed)
        ObjectDisposed("SetValue");

      bool rLockHeld = false;
      LockCookie rwlc = new LockCookie();

      // A thread already holding a reader lock upgrades and later downgrades with the cookie.
      // Otherwise the writer lock is acquired, which is reentrant for a thread that already owns
      // it, as when the Value setters call in.
      if (synchronized)
        {
        rLockHeld = readerWriterLock.IsReaderLockHeld;

        if (rLockHeld)
          rwlc = readerWriterLock.UpgradeToWriterLock(-1);
        else
          readerWriterLock.AcquireWriterLock(-1);
        } // if

      // Declared outside the try so the event calls after the finally can use it. Every path that
      // reaches those calls has set it from the record.
      int index = -1;      

      try
        {
        if ((this.access & ParameterAccess.Write) == 0)
          throw new InvalidOperationException("ParameterTimeHistorySingle.SetValue - property cannot be changed");

        // Only do this if there is to be validation
        if (this.validating)
          if (!Validate(value))
            throw new ArgumentOutOfRangeException(String.Format("New value: {0} for parameter: {1} is not valid", value, this.Name));

        int i = LastEntry();
        if (i < 0)
          throw new InvalidOperationException("ParameterTimeHistorySingle.SetValue - no entries exist in the Time History parameter - Value cannot be changed");

        ITimeHistoryRecordSingle rec = values[i];

        // Without alwaysUpdate, writing the same value to a defined entry changes nothing and
        // raises no events; e.g. newest 2.5f with new value 2.5f returns here. An undefined entry
        // is always written, so it becomes defined.
        if (!alwaysUpdate)
          if (!rec.Undefined)
            if (rec.ValueSingle == value)
              return;

        index = rec.Index;        

        // Before-change handlers run only when validating. Either one returning true cancels the
        // write before anything has changed.
        if (this.validating)
          {
          if (OnBeforeChange(ParameterTimeHistoryChange.EntryValue, value, index, 1))
            return;

          if (((Parameter) this).OnBeforeChange(ParameterChange.Value, value))
            return;          
          }

        // ignoreEvents is set while the record's setters run; the finally clears it again if a
        // setter throws.
        this.ignoreEvents = true;
        
        rec.ValueSingle = value;
        rec.Undefined = false;
        
        this.ignoreEvents = false;        

        // A successful write clears both the defaulted flag and the parameter-wide undefined
        // state.
        base.defaulted = false; // User has made a valid change;
        base.ClearUndefined();
        }
      finally
        {
          this.ignoreEvents = false;
        
        // Release the lock.
        if (synchronized)
          {
          if (rLockHeld)
            readerWriterLock.DowngradeFromWriterLock(ref rwlc);
          else
            readerWriterLock.ReleaseWriterLock();
          } // if                    
        } // finally

      // Events are raised after the finally has released or downgraded the lock, so handlers run
      // without the writer lock taken by this call. Early returns inside the try skip them.
      OnAfterChange(ParameterTimeHistoryChange.EntryValue, index, 1);
      OnAfterChange(ParameterChange.Value, value);           
      }

    /// <summary>
    /// Returns null when no undefined value is set; otherwise it returns the stored value read as a
    /// float through the typed property.
    /// </summary>
    public override Object UndefinedValue
      {
      get
        {
        if (disposed)
          ObjectDisposed("UndefinedValue");

        bool rLockHeld = false;

        if (synchronized)
          {
          rLockHeld = readerWriterLock.IsWriterLockHeld;

          if (!rLockHeld)
            readerWriterLock.AcquireReaderLock(-1);
          } // if

        try
          {
          if (undefinedValue == null)
            return undefinedValue;
          else
            return ((IParameterSingle) this).UndefinedValue;
          } // try
        finally
          {
          // Release the Reader lock.
          if (synchronized && !rLockHeld)
            readerWriterLock.ReleaseReaderLock();
          } // finally            
        }
        
      // A non-null value is converted to float and stored through the typed setter, which checks
      // write access and raises change events. Null is handed to the base property instead.
      set
        {
        if (disposed)
          ObjectDisposed("UndefinedValue");

        bool rLockHeld = false;
        LockCookie rwlc = new LockCookie();

        if (synchronized)
          {
          rLockHeld = readerWriterLock.IsReaderLockHeld;

          if (rLockHeld)
            rwlc = readerWriterLock.UpgradeToWriterLock(-1);
          else
            readerWriterLock.AcquireWriterLock(-1);
          } // if

        try
          {
          if (value != null)
            ((IParameterSingle) this).UndefinedValue = ParameterUtil.ValueToSingle(value);
          else
            base.UndefinedValue = null;          

          } // try
        finally
          {
          // Release the lock.
          if (synchronized)
            {
            if (rLockHeld)
              readerWriterLock.DowngradeFromWriterLock(ref rwlc);
            else
              readerWriterLock.ReleaseWriterLock();
            } // if                    
          } // finally
        }
    }

    /// <summary>
    /// Boxes the newest sample returned by ValueSingle.
    /// </summary>
    public override Object Value
      {
      get
        {
        if (disposed)
          ObjectDisposed("Value");

        bool rLockHeld = false;

        if (synchronized)
          {
          rLockHeld = readerWriterLock.IsWriterLockHeld;

          if (!rLockHeld)
            readerWriterLock.AcquireReaderLock(-1);
          } // if

        try
          {
          return this.ValueSingle;
          } // try
        finally
          {
          // Release the Reader lock.
          if (synchronized && !rLockHeld)
            readerWriterLock.ReleaseReaderLock();
          } // finally            
        }

      set
        {
        if (disposed)
          ObjectDisposed("Value");

        bool rLockHeld = false;
        LockCookie rwlc = new LockCookie();

        if (synchronized)
          {
          rLockHeld = readerWriterLock.IsReaderLockHeld;

          if (rLockHeld)
            rwlc = readerWriterLock.UpgradeToWriterLock(-1);
          else
            readerWriterLock.AcquireWriterLock(-1);
          } // if

        try
          {
          // Null is rejected here. Any other value is converted by ParameterUtil.ValueToSingle and
          // passed to SetValue, which re-enters the writer lock this thread already holds.
          if (value == null)
            throw new ArgumentNullException("Value", "ParameterTimeHistorySingle.Value cannot be 'null'");

          float fValue = ParameterUtil.ValueToSingle(value);          

          SetValue(fValue);
          } // try
        finally
          {
          // Release the lock.
          if (synchronized)
            {
            if (rLockHeld)
              readerWriterLock.DowngradeFromWriterLock(ref rwlc);
            else
              readerWriterLock.ReleaseWriterLock();
            } // if                    
          } // finally
        }
      }

    /// <summary>
    /// Returns the newest entry's value when the parameter and that entry are both defined. Failing
    /// that it returns the undefined value if it is a boxed float, and otherwise it throws. E.g. an
    /// undefined newest entry with undefinedValue 0f gives 0f; with undefinedValue null it throws.
    /// </summary>
    public override float ValueSingle
      {
      get
        {
        if (disposed)
          ObjectDisposed("ValueSingle");

        bool rLockHeld = false;

        if (synchronized)
          {
          rLockHeld = readerWriterLock.IsWriterLockHeld;

          if (!rLockHeld)
            readerWriterLock.AcquireReaderLock(-1);
          } // if

        try
          {
          int i = LastEntry();
          // An empty history throws even when an undefined value is set, because this check comes
          // first.
          if (i < 0)
            throw new InvalidOperationException("ParameterTimeHistorySingle.ValueSingle - no entries exist in the Time History parameter - Value cannot be returned");

          if (!base.undefined)
            {
            ITimeHistoryRecordSingle rec = values[i];
              
            if (!rec.Undefined)
              return rec.ValueSingle;
            } // if

          if (undefinedValue is float)
            return (float) undefinedValue;

          throw new InvalidOperationException("Parameter is undefined - cannot return value (no undefined value has been defined)");
          } // try
        finally
          {
          // Release the Reader lock.
          if (synchronized && !rLockHeld)
            readerWriterLock.ReleaseReaderLock();
          } // finally            
        }
    
      // Same path as SetValue; the writer lock taken here is re-entered inside SetValue.
      set
        {
        if (disposed)
          ObjectDisposed("ValueSingle");

        bool rLockHeld = false;
        LockCookie rwlc = new LockCookie();

        if (synchronized)
          {
          rLockHeld = readerWriterLock.IsReaderLockHeld;

          if (rLockHeld)
            rwlc = readerWriterLock.UpgradeToWriterLock(-1);
          else
            readerWriterLock.AcquireWriterLock(-1);
          } // if

        try
          {
          SetValue(value);
          } // try
        finally
          {
          // Release the lock.
          if (synchronized)
            {
            if (rLockHeld)
              readerWriterLock.DowngradeFromWriterLock(ref rwlc);
            else
              readerWriterLock.ReleaseWriterLock();
            } // if                    
          } // finally
        }
    }

    /// <summary>
    /// Formats through the value domain: the newest defined value, else the undefined value, else
    /// an empty string. The empty-history check runs only when the parameter is not undefined. So
    /// an undefined, empty history returns the undefined value's text or an empty string instead of
    /// throwing.
    /// </summary>
    public override String Text()
      {
      if (disposed)
        ObjectDisposed("Text");

      bool rLockHeld = false;

      if (synchronized)
        {
        rLockHeld = readerWriterLock.IsWriterLockHeld;

        if (!rLockHeld)
          readerWriterLock.AcquireReaderLock(-1);
        } // if

      try
        {
        if (!base.undefined)
          {
          int i = LastEntry();
          if (i < 0)
            throw new InvalidOperationException("ParameterTimeHistorySingle.TExt - no entries exist in the Time History parameter - Text cannot be returned");

          ITimeHistoryRecordSingle rec = values[i];
          
          if (!rec.Undefined)
            return base.valueDomain.Text(rec.ValueSingle);
          } // if

        if (undefinedValue != null)
          return base.valueDomain.Text(undefinedValue);
        else
          return "";
        } // try
      finally
        {
        // Release the Reader lock.
        if (synchronized && !rLockHeld)
          readerWriterLock.ReleaseReaderLock();
        } // finally            
      }

    /// <summary>
    /// Converts the value, then runs the typed Validate. Only an InvalidCastException from the
    /// conversion becomes false; other exceptions propagate.
    /// </summary>
    public override bool Validate(Object value)
      {
      if (disposed)
        ObjectDisposed("Validate");

      bool rLockHeld = false;

      if (synchronized)
        {
        rLockHeld = readerWriterLock.IsWriterLockHeld;

        if (!rLockHeld)
          readerWriterLock.AcquireReaderLock(-1);
        } // if

      try
        {
        try
          {
          return ((IParameterSingle) this).Validate(ParameterUtil.ValueToSingle(value));
          }
        catch (InvalidCastException)
          {          
          return false;
          }
        } // try
      finally
        {
        // Release the Reader lock.
        if (synchronized && !rLockHeld)
          readerWriterLock.ReleaseReaderLock();
        } // finally            
      }

    #endregion
    #region ParameterSingle Members

    /// <summary>
    /// An unset undefined value reads as 0.0f here, while the object-typed property returns null
    /// for the same state.
    /// </summary>
    float IParameterSingle.UndefinedValue
      {
      get
        {
        if (disposed)
          ObjectDisposed("UndefinedValue");

        bool rLockHeld = false;

        if (synchronized)
          {
          rLockHeld = readerWriterLock.IsWriterLockHeld;

          if (!rLockHeld)
            readerWriterLock.AcquireReaderLock(-1);
          } // if

        try
          {
          return undefinedValue != null ? (float) undefinedValue : 0.0f;
          } // try
        finally
          {
          // Release the Reader lock.
          if (synchronized && !rLockHeld)
            readerWriterLock.ReleaseReaderLock();
          } // finally            
        }
        
      // Stores the float, boxed, in undefinedValue. Unlike SetValue it does not validate, and it
      // always raises the before-change event, which can cancel by returning true. After-change
      // events follow once the lock is released.
      set
        {
        if (disposed)
          ObjectDisposed("UndefinedValue");

        bool rLockHeld = false;
        LockCookie rwlc = new LockCookie();

        if (synchronized)
          {
          rLockHeld = readerWriterLock.IsReaderLockHeld;

          if (rLockHeld)
            rwlc = readerWriterLock.UpgradeToWriterLock(-1);
          else
            readerWriterLock.AcquireWriterLock(-1);
          } // if

        try
          {
          if ((this.access & ParameterAccess.Write) == 0)
            throw new InvalidOperationException("ParameterTimeHistorySingle.UndefinedValue - property cannot be changed");

          // Object.Equals compares the boxed floats, so storing 1.5f over 1.5f is skipped unless
          // alwaysUpdate is set.
          if (!alwaysUpdate)
            if (Object.Equals(undefinedValue, value))
              return;

          if (((Parameter) this).OnBeforeChange(ParameterChange.UndefinedValue, value))
            return;

          undefinedValue = value;
          } // try
        finally
          {
          // Release the lock.
          if (synchronized)
            {
            if (rLockHeld)
              readerWriterLock.DowngradeFromWriterLock(ref rwlc);
            else
              readerWriterLock.ReleaseWriterLock();
            } // if                    
          } // finally

        ((Parameter) this).OnAfterChange(ParameterChange.UndefinedValue);           
        }
    }

    /// <summary>
    /// The typed Value reads through ValueSingle and writes through SetValue, so it follows the
    /// same rules for empty or undefined histories.
    /// </summary>
    float IParameterSingle.Value
      {
      get
        {
        if (disposed)
          ObjectDisposed("Value");

        bool rLockHeld = false;

        if (synchronized)
          {
          rLockHeld = readerWriterLock.IsWriterLockHeld;

          if (!rLockHeld)
            readerWriterLock.AcquireReaderLock(-1);
          } // if

        try
          {
          return this.ValueSingle;
          } // try
        finally
          {
          // Release the Reader lock.
          if (synchronized && !rLockHeld)
            readerWriterLock.ReleaseReaderLock();
          } // finally            
        }

      set
        {
        if (disposed)
          ObjectDisposed("Value");

        bool rLockHeld = false;
        LockCookie rwlc = new LockCookie();

        if (synchronized)
          {
          rLockHeld = readerWriterLock.IsReaderLockHeld;

          if (rLockHeld)
            rwlc = readerWriterLock.UpgradeToWriterLock(-1);
          else
            readerWriterLock.AcquireWriterLock(-1);
          } // if

        try
          {
          SetValue(value);
          } // try
        finally
          {
          // Release the lock.
          if (synchronized)
            {
            if (rLockHeld)
              readerWriterLock.DowngradeFromWriterLock(ref rwlc);
            else
              readerWriterLock.ReleaseWriterLock();
            } // if                    
          } // finally
        }
    }

    /// <summary>
    /// Checks the value domain first, then the immediate-mode constraints, with this parameter as
    /// context. A missing domain or constraint set counts as passing, so with neither every float
    /// is valid.
    /// </summary>
    public virtual bool Validate(float value)
      {
      if (disposed)
        ObjectDisposed("Validate");

      bool rLockHeld = false;

      if (synchronized)
        {
        rLockHeld = readerWriterLock.IsWriterLockHeld;

        if (!rLockHeld)
          readerWriterLock.AcquireReaderLock(-1);
        } // if

      try
        {
        if (valueDomain != null)
          if (!valueDomain.Validate(value))
            return false;
        if (constraints != null)
          if (!constraints.Validate(ParameterConstraintMode.Immediate, this, value))
            return false;
        return true;
        } // try
      finally
        {
        // Release the Reader lock.
        if (synchronized && !rLockHeld)
          readerWriterLock.ReleaseReaderLock();
        } // finally            
      }

    #endregion
    #region ParameterTimeHistory and IParameterTimeHistory Members

    /// <summary>
    /// The untyped lookups forward to the typed interface implementations below, which return
    /// ITimeHistoryRecordSingle records.
    /// </summary>
    public override ITimeHistoryRecord Values(int index)
      {
      return ((IParameterTimeHistorySingle) this).Values(index);  
      }

    public override ITimeHistoryRecord Values(DateTime utcDateTime)
      {
      return ((IParameterTimeHistorySingle) this).Values(utcDateTime);  
      }

    public override ITimeHistoryRecord Values(DateTimeZone time)
      {
      return ((IParameterTimeHistorySingle) this).Values(time);  
      }

    /// <summary>
    /// Null is rejected before conversion, and the converted value is appended as a defined entry.
    /// AddEntry may set beginUpdateRaised; when it does, this call closes the update.
    /// </summary>
    public override void Add(DateTimeZone time, Object value, bool dataBreak, Object userObject)
      {
      if (value == null)
        throw new ArgumentNullException("Value", "ParameterTimeHistorySingle.Add - 'value' cannot be 'null'");

      bool beginUpdateRaised = false;
      AddEntry(time, ParameterUtil.ValueToSingle(value), dataBreak, false, userObject, ParameterTimeHistoryChange.Add, ref beginUpdateRaised); // throws exceptions on error, including values outside the domain           

      if (beginUpdateRaised)
        OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1 , 0); // ends-up raising DidChange and EndUpdate events      
      }

    public override void Add(DateTimeZone time, float value, bool dataBreak, Object userObject)
      {
      bool beginUpdateRaised = false;
      AddEntry(time, value, dataBreak, false, userObject, ParameterTimeHistoryChange.Add, ref beginUpdateRaised); // throws exceptions on error, including values outside the domain           

      if (beginUpdateRaised)
        OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1 , 0); // ends-up raising DidChange and EndUpdate events      
      }

    /// <summary>
    /// Appends an entry marked undefined, so AddEntry skips validation for it. The false literal
    /// binds to the Object overload of AddEntry.
    /// </summary>
    public override void Add(DateTimeZone time, bool dataBreak, Object userObject)
      {
      bool beginUpdateRaised = false;
      AddEntry(time, false, dataBreak, true, userObject, ParameterTimeHistoryChange.Add, ref beginUpdateRaised); // throws exceptions on error, including values outside the domain           

      if (beginUpdateRaised)
        OnAfterChange(ParameterTimeHistoryChange.EndUpdate, -1, 0); // ends-up raising DidChange and EndUpdate events      
      }

    /// <summary>
    /// Converts a non-null value to float and hands it to the base Insert, returning that call's
    /// result.
    /// </summary>
    public override int Insert(DateTimeZone time, Object value, bool dataBreak, Object userObject)
      {
      if (value == null)
        throw new ArgumentNullException("Value", "ParameterTimeHistorySingle.Insert - 'value' cannot be 'null'");

      return base.Insert(time, ParameterUtil.ValueToSingle(value), dataBreak, userObject); // throws exceptions on error, including values outside the domain           
      }

    /// <summary>
    /// index is a sample number, from 0 for the oldest entry to numberEntries-1 for the newest. It
    /// is range-checked before locking, and GetEntry turns it into the buffer slot; e.g. with 3
    /// entries, index 3 throws ArgumentOutOfRangeException.
    /// </summary>
    ITimeHistoryRecordSingle IParameterTimeHistorySingle.Values(int index)
      {
      if (index < 0 || index >= numberEntries)
        throw new ArgumentOutOfRangeException(String.Format("ParameterTimeHistorySingle.Values - index must be between: 0 and {0}, has value: {1}", numberEntries, index));

      bool rLockHeld = false;

      if (synchronized)
        {
        rLockHeld = readerWriterLock.IsWriterLockHeld;

        if (!rLockHeld)
          readerWriterLock.AcquireReaderLock(-1);
        } // if
      try
        {
        int i = GetEntry(index);
        // A negative slot from GetEntry is reported as an empty history.
        if (i < 0)
          throw new InvalidOperationException("ParameterTimeHistorySingle.Values - no entries exist in the Time History parameter - Value cannot be changed");
        
        return values[i];
        } // try
      finally
        {
        // Release the Reader lock.
        if (synchronized && !rLockHeld)
          readerWriterLock.ReleaseReaderLock();
        } // finally            
      }

    /// <summary>
    /// Lookup by UTC time is delegated to the base FindEntry. The cast passes a null result through
    /// unchanged and throws if the record is of another type.
    /// </summary>
    ITimeHistoryRecordSingle IParameterTimeHistorySingle.Values(DateTime utcDateTime)
      {
      return (ITimeHistoryRecordSingle) base.FindEntry(utcDateTime);  
      }

    /// <summary>
    /// Does the same lookup using only the DateTime of the DateTimeZone; a null time is rejected
    /// first.
    /// </summary>
    ITimeHistoryRecordSingle IParameterTimeHistorySingle.Values(DateTimeZone time)
      {
      if (time == null)
        throw new ArgumentNullException("time", "ParameterTimeHistorySingle.Values - the 'time' argument cannot be 'null'");

      return (ITimeHistoryRecordSingle) base.FindEntry(time.DateTime);  
      }

    #endregion
    #region IParameterBinaryConversion Members

    public override byte[] ToBinary()
      {
      if (disposed)
        ObjectDisposed("ToBinary");

      bool rLockHeld = false;

      if (synchronized)
        {
        rLockHeld = readerWriterLock.IsWriterLockHeld;

        if (!rLockHeld)
          readerWriterLock.AcquireReaderLock(-1);
        } // if
      try
        {
        throw new NotSupportedException("ParameterTimeHistorySingle.ToBinary - not yet supported");
        } // try
      finally
        {
        // Release the Reader lock.
        if (synchronized && !rLockHeld)
          readerWriterLock.ReleaseReaderLock();
        } // finally            
      }

    #endregion
    #endregion
    #region Protected and Internal Methods

    /// <summary>
    /// Overrides the base's object-typed hook: it rejects null, converts the value to float, and
    /// leaves the work to the float overload.
    /// </summary>
    protected internal override void AddEntry(DateTimeZone time, 
                                             Object value, 
                                             bool dataBreak, 
                                             bool undefined,
                                             Object userObject, 
                                             ParameterTimeHistoryChange addEvent,
                                             ref bool beginUpdateRaised)
      {
      if (value == null)
        throw new ArgumentNullException("Value", "ParameterTimeHistorySingle.AddEntry - 'value' cannot be 'null'");

      AddEntry(time, ParameterUtil.ValueToSingle(value), dataBreak, undefined, userObject, addEvent, ref beginUpdateRaised);       
      }

    /// <summary>
    /// Appends a sample at the end of the history under the writer lock. Steps: write access,
    /// validation of defined values, strictly increasing time, AddBefore to choose slot k (possibly
    /// dropping an entry), filling the record in slot k, then AddAfter to update counts and buffer
    /// positions. After the lock is released, events follow: a Remove for a dropped entry, the add
    /// event at the new last sample number, and a value change.
    /// </summary>
    protected internal void AddEntry(DateTimeZone time, 
                                     float value, 
                                     bool dataBreak, 
                                     bool undefined,
                                     Object userObject, 
                                     ParameterTimeHistoryChange addEvent,
                                     ref bool beginUpdateRaised)
      {
      if (time == null)
        throw new ArgumentNullException("time", "ParameterTimeHistorySingle.Add - the 'time' argument cannot be 'null'");

      // we always take a write lock in this method as there is an explicit call to AddBefore which subsequently calls AddAfter

      bool rLockHeld = false;
      LockCookie rwlc = new LockCookie();

      if (synchronized)
        {
        rLockHeld = readerWriterLock.IsReaderLockHeld;

        if (rLockHeld)
          rwlc = readerWriterLock.UpgradeToWriterLock(-1);
        else
          readerWriterLock.AcquireWriterLock(-1);
        } // if

      int index = -1;      
      ITimeHistoryRecord valuesRemoved = null;

      try
        {
        if ((this.access & ParameterAccess.Write) == 0)
          throw new InvalidOperationException("ParameterTimeHistorySingle.Add - parameter cannot be changed");

        if (this.validating)
          if (!undefined)
            if (!Validate(value))
              throw new ArgumentOutOfRangeException(String.Format("ParameterTimeHistorySingle.Add - New value: {0} for parameter: {1} is not valid", value, this.Name));

        // Times must strictly increase: with the last entry at 5 s, a new entry at 5 s throws and
        // one at 6 s is accepted. No check applies while endTime is null.
        if (endTime != null)
          if (endTime.DateTime >= time.DateTime)
            throw new ArgumentOutOfRangeException("ParameterTimeHistorySingle.Add - Time for new value is not greater than the time for the last entry of the Time History");

        int j;
        int k;

        AddBefore(value,   // returns with 'k' being the circular buffer index where the added data is to be placed 
                  out index,  
                  out j,
                  out k,  
                  out valuesRemoved,
                  addEvent,
                  ref beginUpdateRaised);

        // The record already in slot k is reused rather than replaced, so every field is
        // overwritten, including DataBreak and UserObject left from any earlier sample.
        ITimeHistoryRecordSingle rec = values[k];

        this.ignoreEvents = true;
        
        rec.Time = time;
        rec.ValueSingle = value;
        rec.Undefined = undefined;
        rec.DataBreak = dataBreak;
        rec.UserObject = userObject;

        this.ignoreEvents = false;

        AddAfter(time, dataBreak, j); // adjusts 'n', 'last' and circular buffering management to reflect the new total number of entries                   
        }
      finally
        {
          this.ignoreEvents = false;
        
        // Release the lock.
        if (synchronized)
          {
          if (rLockHeld)
            readerWriterLock.DowngradeFromWriterLock(ref rwlc);
          else
            readerWriterLock.ReleaseWriterLock();
          } // if                    
        } // finally            

      // index is non-negative only when AddBefore has reported a removed entry. It is announced as
      // a Remove of sample 0, carrying valuesRemoved.
      if (index >= 0)
        OnAfterChange(ParameterTimeHistoryChange.Remove, 0, 1, new ITimeHistoryRecord[] { valuesRemoved });           

      OnAfterChange(addEvent, numberEntries-1, 1);  // since the new value is added to the end of the History, SampleNumber is 'numberEntries-1'
      OnAfterChange(ParameterChange.Value, value);
      }

    /// <summary>
    /// Grows the buffer to capacity + extraSize and unwraps it: entries are copied in sample order
    /// into slots 0 to numberEntries-1, and the remaining slots get new records numbered by slot.
    /// E.g. capacity 4, 3 entries and extraSize 4 give 8 slots: 3 copied and 5 new. The copied
    /// record objects are moved, not cloned.
    /// </summary>
    protected override void ExpandCircularBuffer(int extraSize)
      {
      int newCapacity = capacity + extraSize;
      
      TimeHistoryRecordSingle[] newValues = new TimeHistoryRecordSingle[newCapacity];

      for (int i = 0; i < numberEntries; ++i)
        {
        int j = GetEntry(i); // 'j' indexes old arrays, 'i' indexes new arrays
        
        newValues[i] = values[j];
        } // for 'i', 'j'

      // Must ensure new entries are consistent
      for (int i = numberEntries; i < newCapacity; ++i)
        newValues[i] = new TimeHistoryRecordSingle(this, i);
      
      // values and capacity change only after the loop, so every GetEntry call above maps into the
      // old buffer.
      values = newValues;

      capacity = newCapacity;
      }    
    
    /// <summary>
    /// Raw slot access, with no locking and no sample-number mapping; callers pass a buffer slot,
    /// not a sample number.
    /// </summary>
    protected internal override TimeHistoryRecord InternalValues(int index)
      {
      return values[index];
      }

    /// <summary>
    /// Replaces the record object in a raw slot; only TimeHistoryRecordSingle instances are
    /// accepted.
    /// </summary>
    protected internal override void InternalValuesSet(int index, ITimeHistoryRecord value)
      {
      if (value == null)
        throw new ArgumentNullException("value", "ParameterTimeHistorySingle.InternalValuesSet - 'value' must not be 'null'");

      TimeHistoryRecordSingle val = value as TimeHistoryRecordSingle;
      if (val == null)
        throw new ArgumentException("ParameterTimeHistorySingle.InternalValuesSet - 'value' argument must be a 'TimeHistoryRecordSingle'; type is: {0}", value.GetType().ToString());

      values[index] = val;
      }

    #endregion
    #region Private Constructors and Destructors

    // For CreateInstance
    public ParameterTimeHistorySingle()
      {          
      }

    #endregion
    #region Public Constructors and Destructors

    /// <summary>
    /// Uses 0.0f as the default value.
    /// </summary>
    public ParameterTimeHistorySingle(String name, IValueDomain valueDomain, int capacity) : this(name, valueDomain, capacity, 0.0f)
      {                
      }

    /// <summary>
    /// Sets the default value, then preallocates one record per slot, each numbered by its slot.
    /// Records are created only in constructors and in buffer growth; adding samples reuses them.
    /// </summary>
    public ParameterTimeHistorySingle(String name, IValueDomain valueDomain, int capacity, float defaultValue) : base(name, valueDomain, capacity)
      {      
      base.DefaultValue = defaultValue;

      // the values in the History are created only once here in the Constructor      
      values = new TimeHistoryRecordSingle[this.capacity];
      for (int j = 0; j < this.capacity; ++j)
        values[j] = new TimeHistoryRecordSingle(this, j);
      }

    // The constructor for cloning
    public ParameterTimeHistorySingle(ParameterTimeHistorySingle par) : base(par)
      {
      // Copies entries in the source's sample order into slots 0 to n-1, so the clone's buffer
      // starts unwrapped. Each record is cloned, pointed at this parameter and given its new slot.
      // Reading through parTH.Values takes the source's lock once per entry.
      values = new TimeHistoryRecordSingle[capacity];

      IParameterTimeHistorySingle parTH = par as IParameterTimeHistorySingle; // to make use of IParameterTimeHistorySingle interface for clarity

      for (int i = 0; i < numberEntries; ++i)
        {
        ITimeHistoryRecordSingle rec = parTH.Values(i);
        values[i] = (TimeHistoryRecordSingle) ((ICloneable) rec).Clone();
        values[i].Parameter = this;
        values[i].IndexInternal = i;
        } // for i

      // Must ensure new entries are consistent
      for (int i = numberEntries; i < capacity; ++i)
        values[i] = new TimeHistoryRecordSingle(this, i);
      }

    // The Deserialization Constructor
    public ParameterTimeHistorySingle(SerializationInfo info, StreamingContext context) : base(info, context)
      {
      // Rebuilds the entries from the Value0 to Value{n-1} keys written by GetObjectData,
      // reparenting and renumbering each record from slot 0.
      values = new TimeHistoryRecordSingle[capacity];

      // The default value is read here as a float.
      defaultValue = info.GetSingle("DefaultValue");

      for (int i = 0; i < numberEntries; ++i)
        {
        values[i] = (TimeHistoryRecordSingle) info.GetValue("Value" + i, ParameterUtil.typeTimeHistoryRecordSingle);
        values[i].Parameter = this;
        values[i].IndexInternal = i;
        } // for i            

      // Create the remaining, unused values - for clarity we *could* do all of this above too
      for (int i = numberEntries; i < capacity; ++i)
        values[i] = new TimeHistoryRecordSingle(this, i);
      }

    /// <summary>
    /// Reads the Value elements in the order BKXmlSerialize wrote them, so element order in the XML
    /// must match sample order.
    /// </summary>
    public ParameterTimeHistorySingle(BKXmlTextReader xmlReader) : base(xmlReader)
      {
      values = new TimeHistoryRecordSingle[capacity];

      for (int i = 0; i < numberEntries; ++i)
        {
        values[i] = (TimeHistoryRecordSingle) BKXmlSerializationUtil.ReadElementWithKnownType(xmlReader, "Value"+i, ParameterUtil.typeTimeHistoryRecordSingle);
        values[i].Parameter = this;
        values[i].IndexInternal = i;
        } // for i            
      
      // Create the remaining, unused values - for clarity we *could* do all of this above too
      for (int i = numberEntries; i < capacity; ++i)
        values[i] = new TimeHistoryRecordSingle(this, i);
      }
    
    #endregion

    #region Private Methods

    protected override void FromBinaryOverride(byte[] array, ref int offset)
      {
      throw new NotSupportedException(String.Format(CultureInfo.InvariantCulture, "{0} - not yet supported", "ParameterTimeHistorySingle.FromBinaryOverride"));
      }

    // Validates the Parameter - returns a boolean indicating validity.
    protected override bool Validate()
      {
      // An undefined parameter counts as valid without checking entries or taking the lock.
      if (undefined)
        return true;

      bool rLockHeld = false;

      if (synchronized)
        {
        rLockHeld = readerWriterLock.IsWriterLockHeld;

        if (!rLockHeld)
          readerWriterLock.AcquireReaderLock(-1);
        } // if

      try
        {
        IParameterTimeHistorySingle lTH = this;

        // Every defined entry must pass Validate(float): undefined entries are skipped and the
        // first failure returns false. Lookups go through the interface, so sample numbers are
        // mapped to slots.
        for (int i = 0; i < numberEntries; ++i)
          {
          ITimeHistoryRecordSingle rec = lTH.Values(i);

          if (!rec.Undefined)
            {
            if (!Validate(rec.ValueSingle))
              return false;
            } // if
          } // for i

        return true;
        } // try
      finally
        {
        // Release the Reader lock.
        if (synchronized && !rLockHeld)
          readerWriterLock.ReleaseReaderLock();
        } // finally            
      }
    
    #endregion
    }
  } // Namespace
