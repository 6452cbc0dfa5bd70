/*
 * Declares the shared enums, event delegates and COM-visible interfaces that parameter, setting
 * and format code exchange, but none of the behaviour behind them. The first namespace holds
 * bit-flag enums that describe a change or a setting origin, one plain enum of setting actions,
 * and four delegates in the usual (sender, e) event shape. The second namespace holds dual COM
 * interfaces, each with a fixed GUID and explicit dispatch ids, for event-argument objects, a
 * read/write lock, a date with time zone, and value formats with their collections. Each
 * before-event argument interface has a settable Fail flag, while every after-event interface is
 * read-only.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.Platform.Utility
{
  /// <summary>
  /// Bits fall into numeric groups: 0x1 to 0x200, then 0x400 and 0x800, then 0x1000 and 0x2000, and
  /// the Entry group from 0x01000000 to 0x10000000. Because no bits are shared, one value can carry
  /// members from several groups. For example, Add | EntryValue is 0x10000001 and still tests true
  /// for each flag alone.
  /// </summary>
  [Flags]
  [ComVisibleAttribute(true)]
  [Guid("B6E0AF53-A5E8-4b4f-93C8-79F3F9EB43CA")]
  public enum ParameterTimeHistoryChange
  {
    /// <summary>
    /// None is zero, so (value &amp; None) != 0 is never true; compare against None with == to
    /// detect an empty change.
    /// </summary>
    None              = 0x00000000,

    Add               = 0x00000001,
    AllowEqualTimes   = 0x00000002,
    Capacity          = 0x00000004,
    CapacityTime      = 0x00000008,
    EndTime           = 0x00000010,
    Period            = 0x00000020,
    Remove            = 0x00000040,
    StartTime         = 0x00000080,
    Move              = 0x00000100,
    Delete            = 0x00000200,

    BeginUpdate       = 0x00000400,
    EndUpdate         = 0x00000800,

    Create            = 0x00001000,
    Update            = 0x00002000,

    EntryDataBreak    = 0x01000000,
    EntryTime         = 0x02000000,
    EntryUndefined    = 0x04000000,
    EntryUserObject   = 0x08000000,
    EntryValue        = 0x10000000,
  };

	/// <summary>
	/// This enum has no Flags attribute and its values run 0 to 3 in sequence, so a value names
	/// exactly one action. Or-ing two actions, such as Load | Save = 3, silently yields Unload.
	/// </summary>
	[ComVisibleAttribute(true)]
	[Guid("3F9AEB01-2622-40f5-A5A4-B61D666A2C7A")]
	public enum SettingAction
	{
    None  = 0,
    Load  = 1,
    Save  = 2,
    Unload= 3,
	}

	/// <summary>
	/// Project through Web each own one bit, so a set of sources is their bitwise OR. For example,
	/// Project | User is 0x9.
	/// </summary>
	[Flags]
	[ComVisibleAttribute(true)]
	[Guid("817C7D44-1B17-41d4-950A-AEEB8671D1E1")]
	public enum SettingSource
	{
    None          = 0x00000000,
    Project       = 0x00000001,
    Template      = 0x00000002,
    Application   = 0x00000004,
    User          = 0x00000008,
    Machine       = 0x00000010,
    Network       = 0x00000020,
    Web           = 0x00000040,
	  /// <summary>
	  /// Last has the same value as Web (0x40), so converting 0x40 back to a name may yield either
	  /// one.
	  /// </summary>
	  Last          = 0x00000040,
    /// <summary>
    /// 0x7FFFFFFF sets every bit except the sign bit, so All also matches bits that no named source
    /// uses.
    /// </summary>
    All           = 0x7FFFFFFF,
	};

	/// <summary>
	/// Domain through GUI are single bits 0x1 to 0x10. For example, Domain | GUI is 0x11.
	/// </summary>
	[Flags]
	[ComVisibleAttribute(true)]
	[Guid("71D86E03-41D3-4ad6-8457-B17F958BE39D")]
	public enum SettingType
	{
		None        = 0,
		Domain      = 0x00000001,
		Background  = 0x00000002,
		Behaviour   = 0x00000004,
		Preferences = 0x00000008,
		GUI         = 0x00000010,
	  /// <summary>
	  /// Last is an alias for GUI and holds the same value, 0x10, so it moves only if it is
	  /// reassigned.
	  /// </summary>
	  Last        = GUI,
		All         = 0x7FFFFFFF,
	};

  /// <summary>
  /// The Before delegates take before-event argument types, which carry a writable Fail; the plain
  /// delegates take after-event argument types.
  /// </summary>
  public delegate void SettingsActionEventHandler(object sender, SettingsEventArgs e);
  public delegate void SettingsBeforeActionEventHandler(object sender, SettingsBeforeEventArgs e);

  public delegate void ValueDomainElementCollectionBeforeEventHandler(object sender, ValueDomainElementCollectionBeforeEventArgs e);
  public delegate void ValueDomainElementCollectionEventHandler(object sender, ValueDomainElementCollectionEventArgs e);
}

#region COM Interfaces
namespace PRIROLOR.Platform.Utility.COM
{
	/// <summary>
	/// Dispatch callers bind to the DispId numbers, so these stay fixed. Early-bound callers of a
	/// dual interface bind by vtable slot, which follows declaration order. Reordering members
	/// breaks those callers even though the ids remain the same.
	/// </summary>
	[ComVisibleAttribute(true)]
	[Guid("D8B464A6-8CD3-46be-83A1-C9E46F008675")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IDateTimeZoneCOM
	{
		[DispId(0x60020000 + 0)]
		DateTime DateTime { get; set; }

		[DispId(0x60020000 + 1)]
		BKTimeZone TimeZone { get; set; }

		[DispId(0x60020000 + 2)]
		bool UseDaylightSaving { get; set; }

		/// <summary>
		/// Having no parameters, ToLocalTime can work only from the object's own state, such as the
		/// three properties above.
		/// </summary>
		[DispId(0x60020000 + 3)]
		DateTime ToLocalTime();
	};

  [ComVisibleAttribute(true)]
  [Guid("4BCCEA2A-D5BA-4c6c-BB3A-6F523F2696AD")]
  [InterfaceType(ComInterfaceType.InterfaceIsDual)]
  public interface INamedFormatCOM
  {
    [DispId(0x60020000 + 0)]
    IValueFormatCOM ValueFormat { get; }

    [DispId(0x60020000 + 1)]
    string Name { get; }

    /// <summary>
    /// The ids in this interface are base + 0, + 1 and + 3, with + 2 left unassigned. Clients bind
    /// to these numbers, so none of them may change.
    /// </summary>
    [DispId(0x60020000 + 3)]
    string Format { get; }
  }

	[ComVisibleAttribute(true)]
	[Guid("96D3FDC6-EEB8-4ce1-BA56-0D78BCBF66E4")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface INamedFormatCollectionCOM
	{

		[DispId(0x60020000 + 0)]
		int Count { get; }

		/// <summary>
		/// DispId -4 is the standard COM id for the new-enumerator member, which lets For Each
		/// loops in COM clients walk the collection.
		/// </summary>
		[DispId(-4)]
		IEnumerator GetEnumerator();

		[DispId(0x60020000 + 1)]
		bool Exist(INamedFormatCOM namedFormat);
		
		[DispId(0x60020000 + 2)]
		int Add(INamedFormatCOM namedFormat);
		
		[DispId(0x60020000 + 3)]
		void Remove(INamedFormatCOM namedFormat);

		[DispId(0x60020000 + 4)]
		void Clear();
		
		[DispId(0x60020000 + 5)]
		INamedFormatCOM this[int index] { get; set; }
		
		/// <summary>
		/// IDispatch resolves members by id rather than by parameter type. That is why the string
		/// indexer needs its own id (+ 6), separate from the int indexer's (+ 5).
		/// </summary>
		[DispId(0x60020000 + 6)]
		INamedFormatCOM this[string name] { get; set; }
	}

	[ComVisibleAttribute(true)]
	[Guid("BA8BE271-60D7-4b5d-8847-DEC3F6682725")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IParameterArrayBeforeChangeEventArgsCOM
	{
		[DispId(0x60020000 + 0)]
		ParameterChange Part { get; }

		[DispId(0x60020000 + 1)]
		object NewValue { get; }

		/// <summary>
		/// Fail is the only settable member, so it is the one value a handler can pass back to the
		/// code that raised the event.
		/// </summary>
		[DispId(0x60020000 + 2)]
    bool Fail { get; set; }

    /// <summary>
    /// Part, PartArray and PartElement each use a separate enum type, so one event can report the
    /// general, array-level and element-level parts of a change together. Index gives an int
    /// position alongside them.
    /// </summary>
    [DispId(0x60020000 + 3)]
    ParameterArrayChange PartArray { get; }

    [DispId(0x60020000 + 4)]
    ParameterChange PartElement { get; }

    [DispId(0x60020000 + 5)]
    int Index { get; }
	}

	[ComVisibleAttribute(true)]
	[Guid("5E12C8CF-139B-4791-883F-60A93D800F36")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IParameterArrayEventArgsCOM
	{
    [DispId(0x60020000 + 0)]
    ParameterChange Part { get; }


    [DispId(0x60020000 + 1)]
    ParameterArrayChange PartArray { get; }


    [DispId(0x60020000 + 2)]
    ParameterChange PartElement { get; }


    [DispId(0x60020000 + 3)]
    int Index { get; }


    /// <summary>
    /// The after-event interface adds ExtensionEventArgs, which nests a plain
    /// IParameterEventArgsCOM, and drops the NewValue and Fail members of its before-event partner.
    /// </summary>
    [DispId(0x60020000 + 4)]
    IParameterEventArgsCOM ExtensionEventArgs { get; }
	}

	[ComVisibleAttribute(true)]
	[Guid("73706955-468A-47fd-9A2B-70D53EA863F6")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IParameterAttachedBeforeChangeEventArgsCOM
	{
    [DispId(0x60020000 + 0)]
    ParameterChange Part { get; }


    [DispId(0x60020000 + 1)]
    object NewValue { get; }


		[DispId(0x60020000 + 2)]
    bool Fail { get; set; }


    [DispId(0x60020000 + 3)]
    ParameterAttachedChange Attached { get; }


    [DispId(0x60020000 + 4)]
    IParameter Parameter { get; }
	}

	[ComVisibleAttribute(true)]
	[Guid("C89E534F-D9B0-419b-8E40-74C2CE6084D3")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IParameterAttachedEventArgsCOM
	{
    [DispId(0x60020000 + 0)]
    ParameterChange Part { get; }


    [DispId(0x60020000 + 1)]
    ParameterAttachedChange Attached { get; }


    [DispId(0x60020000 + 2)]
    IParameter Parameter { get; }

	}

	[ComVisibleAttribute(true)]
	[Guid("C8C88DD7-B304-4a51-A12E-D48D9FDAC9FD")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IParameterBeforeChangeEventArgsCOM
	{
    [DispId(0x60020000 + 0)]
    ParameterChange Part { get; }


    [DispId(0x60020000 + 1)]
    object NewValue { get; }


		[DispId(0x60020000 + 2)]
    bool Fail { get; set; }
	}

	[ComVisibleAttribute(true)]
	[Guid("CABEA954-995F-45d0-B683-287B8F78674F")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IParameterCollectionBeforeEventArgsCOM
	{
    [DispId(0x60020000 + 0)]
    IParameter Parameter { get; }


		[DispId(0x60020000 + 1)]
    bool Fail { get; set; }
	}

	[ComVisibleAttribute(true)]
	[Guid("E357DD39-7DA4-40bd-B962-0121DA0498D4")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IParameterCollectionEventArgsCOM
	{
    [DispId(0x60020000 + 0)]
    IParameter Parameter { get; }
	}

	[ComVisibleAttribute(true)]
	[Guid("78D6229D-9A96-42e6-AB9B-F15CE7B876C5")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IParameterContextBeforeEventArgsCOM
	{
		[DispId(0x60020000 + 0)]
    bool Fail { get; set; }
	}

	[ComVisibleAttribute(true)]
	[Guid("857906EF-4732-4276-B24A-29008A04E17A")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IParameterDescriptorEventArgsCOM
  {
    [DispId(0x60020000 + 0)]
    ParameterChange Part { get; }

    [DispId(0x60020000 + 1)]
    ParameterDescriptorChange PartDescriptor { get; }

    [DispId(0x60020000 + 2)]
    IDescriptor Descriptor { get; }
	}

	[ComVisibleAttribute(true)]
	[Guid("401CC7B3-1F39-4bf6-9449-1860117FE0BE")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IParameterEventArgsCOM
	{
    [DispId(0x60020000 + 0)]
    ParameterChange Part { get; }
	}

	[ComVisibleAttribute(true)]
	[Guid("9441BBC0-DE2B-4104-A792-2F9575F34512")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IParameterEventChangeArgsCOM
	{
    [DispId(0x60020000 + 0)]
    ParameterEvent Event { get; }


    [DispId(0x60020000 + 1)]
    ParameterEventChange EventChange { get; }



	}

	/// <summary>
	/// The timed methods, in TimeSpan and millisecond forms, return bool, while LockReadWrite and
	/// LockRead return void, so only the timed forms report a result. In the ReadWrite methods the
	/// writeLock flag picks the lock kind, whereas the Read-named methods take no flag.
	/// </summary>
	[ComVisibleAttribute(true)]
	[Guid("7F1C07BE-588B-4c98-8581-56A59C9E33CD")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IParameterLockCOM
	{
    [DispId(0x60020000 + 0)]
		bool LockTimeSpan(bool writeLock, TimeSpan timeout);

    [DispId(0x60020000 + 1)]
		bool LockMs(bool writeLock, int timeoutMs);

    [DispId(0x60020000 + 2)]
		bool LockReadTimeSpan(TimeSpan timeout);

    [DispId(0x60020000 + 3)]
		bool LockReadMs(int timeoutMs);

    [DispId(0x60020000 + 4)]
		void LockReadWrite(bool writeLock);
    
    [DispId(0x60020000 + 5)]
		void LockRead();


    [DispId(0x60020000 + 6)]
		void UnlockReadWrite(bool writeLock);

    [DispId(0x60020000 + 7)]
		void UnlockRead();
	}

	[ComVisibleAttribute(true)]
	[Guid("345E35BF-D4FA-4cc0-8BC7-FCF845A682B6")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IParameterTimeHistoryBeforeChangeEventArgsCOM
	{
    [DispId(0x60020000 + 0)]
    ParameterChange Part { get; }


    [DispId(0x60020000 + 1)]
    object NewValue { get; }


		/// <summary>
		/// The id for Fail varies across the before-event interfaces: + 0 for context, + 1 for
		/// collection and value-domain, + 2 for array, attached and parameter, and + 3 here.
		/// Late-bound code must therefore look Fail up by name for each interface rather than reuse
		/// one id.
		/// </summary>
		[DispId(0x60020000 + 3)]
    bool Fail { get; set; }


    [DispId(0x60020000 + 4)]
    ParameterTimeHistoryChange PartTimeHistory { get; }


    [DispId(0x60020000 + 5)]
    int Index { get; }

    [DispId(0x60020000 + 6)]
    int Count { get; }
	}

	[ComVisibleAttribute(true)]
	[Guid("943C4E24-507F-4136-8894-2E83CCE7B592")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IParameterTimeHistoryEventArgsCOM
	{
    [DispId(0x60020000 + 0)]
    ParameterChange Part { get; }

    [DispId(0x60020000 + 1)]
    ParameterTimeHistoryChange PartTimeHistory { get; }

    [DispId(0x60020000 + 2)]
    int Index { get; }


    [DispId(0x60020000 + 3)]
    int Count { get; }


    /// <summary>
    /// The after-event interface adds DeletedRecords and MovedRecord and drops NewValue and Fail.
    /// Because DeletedRecords is a managed array, dispatch clients receive it as a SAFEARRAY.
    /// </summary>
    [DispId(0x60020000 + 4)]
    ITimeHistoryRecord[] DeletedRecords { get; }


    [DispId(0x60020000 + 5)]
    ITimeHistoryRecord MovedRecord { get; }
	}

	[ComVisibleAttribute(true)]
	[Guid("FB96F3C3-1141-4dc8-B0A0-B28380BD553E")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IValueDomainElementCollectionBeforeEventArgsCOM
	{
    [DispId(0x60020000 + 0)]
    IValueDomainElement ValueDomainElement { get; }


		[DispId(0x60020000 + 1)]
    bool Fail { get; set; }
	}

	[ComVisibleAttribute(true)]
	[Guid("BEAC89CA-3BDD-460c-B9CC-3CD07B4ED20F")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IValueDomainElementCollectionEventArgsCOM
	{
    [DispId(0x60020000 + 0)]
    IValueDomainElement ValueDomainElement { get; }
	}

	[ComVisibleAttribute(true)]
	[Guid("2145AD4D-CAC7-4200-A55B-6DCCC1EF0458")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IValueDomainListRecordCOM
	{
		[DispId(0x60020000 + 0)]
		object Value { get; set; }
		
		[DispId(0x60020000 + 1)]
		string Text { get; set; }
	}

  [ComVisibleAttribute(true)]
  [Guid("1FD3C48F-3185-41e1-AF20-A9F7A13F9051")]
  [InterfaceType(ComInterfaceType.InterfaceIsDual)]
  public interface IValueFormatCOM
  {
    [DispId(0x60020000 + 0)]
    string Name { get; set; }

    /// <summary>
    /// NamedFormats returns the collection interface declared in this namespace, whose items in
    /// turn point back through their own ValueFormat property.
    /// </summary>
    [DispId(0x60020000 + 1)]
    INamedFormatCollectionCOM NamedFormats { get; }

    [DispId(0x60020000 + 2)]
    object Parent { get; set; }

    [DispId(0x60020000 + 3)]
    string Format(object value, string fmt);


    /// <summary>
    /// FormatInput returns the result as object and hands back two strings through out parameters.
    /// COM exposes these as by-reference arguments, so late-bound callers must pass variables for
    /// them.
    /// </summary>
    [DispId(0x60020000 + 4)]
    object FormatInput(string text, string fmt, ParameterAdjust adjust, out string formattedText, out string formattedValue);


    [DispId(0x60020000 + 5)]
    bool SupportsFormatString(string fmt);
  }

	[ComVisibleAttribute(true)]
	[Guid("6B737D8A-F622-4238-9722-FAF1BFF367D7")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IValueFormatCollectionCOM
	{
		/// <summary>
		/// Unlike the named-format collection, this collection exposes only an int indexer, so
		/// dispatch clients reach items by position and not by name.
		/// </summary>
		[DispId(0x60020000 + 0)]
		int Count { get; }

		[DispId(-4)]
		IEnumerator GetEnumerator();

		[DispId(0x60020000 + 1)]
		bool Exist(IValueFormatCOM element);
		
		[DispId(0x60020000 + 2)]
		int Add(IValueFormatCOM element);
		
		[DispId(0x60020000 + 3)]
		void Remove(IValueFormatCOM element);

		[DispId(0x60020000 + 4)]
		void Clear();
		
		[DispId(0x60020000 + 5)]
		IValueFormatCOM this[int index] { get; set; }
	}
}
#endregion
