/*
 * Pairs a UTC DateTime with a BKTimeZone and a daylight-saving flag, and derives local time from
 * the zone's registry bias values. Those three fields are the whole state: equality, ordering,
 * binary serialization and XML serialization all use the same triple. Serialization stores the
 * zone by its Index and resolves it again with BKTimeZone.GetTimeZoneByIndex on read. Each
 * property setter skips unchanged values, then offers a candidate copy to Changing handlers, which
 * can veto the change. Changed is raised only after the assignment. The class is also exposed to
 * COM through its COM interface.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics;
using static PRIROLOR.Platform.Utility.Win32.Time;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Runtime.Serialization;
using PRIROLOR.Platform.Utility.COM;

namespace PRIROLOR.Platform.Utility
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ProgId( "BKPlatform.DateTimeZone" )]
    [System.Runtime.InteropServices.ClassInterface( System.Runtime.InteropServices.ClassInterfaceType.None )]
    [System.Runtime.InteropServices.Guid( "0D1B73E5-331B-4b3c-BA8F-0A33B22D6B38" )]
    public class DateTimeZone: 
		COM.IDateTimeZoneCOM,
		ICloneable,   
        ISerializable,
        IBKXmlSerializable,
        IFormattable,
        IEquatable<DateTimeZone>,
        IComparable<DateTimeZone>,
        IComparable
	{
		#region Public conversions

        //
        // ******************************************************************
        // Implicit conversion
        // ******************************************************************
        //

        public static implicit operator DateTime( DateTimeZone obj ) 
        {
            // Throws instead of yielding a default, so an implicit conversion of a null reference
            // fails where it is used.
            if( obj == null )
            {
                throw new ArgumentNullException( "obj", "DateTimeZone conversion - the object to be converted must not be 'null'" );
            }

            // Yields the stored UTC value, not ToLocalTime(), so assigning to a DateTime drops the
            // zone and the DST flag.
            return obj.DateTime;
        }


        //
        // ******************************************************************
        // Explicit conversion
        // ******************************************************************
        //

        public static explicit operator DateTimeZone( DateTime utcDateTime )
        {
            // The argument is taken as UTC whatever its Kind. It is paired with the current zone
            // and the DST state read at the moment of conversion.
            return new DateTimeZone( utcDateTime, BKTimeZone.CurrentTimeZone, BKTimeZone.DaylightSavingsActive );
        }

        #endregion


        #region Public interface
		
		//
        // ******************************************************************
		// FUNCTION: ICloneable::Clone
        // ******************************************************************
        //

        public virtual object Clone()
        {
            // Goes through the copy constructor, so the clone shares the same BKTimeZone reference
            // and starts with no Changed or Changing subscribers.
            return new DateTimeZone( this );
        }

        #endregion

		#region ISerializable implementation

        /// <summary>
        /// Written by both serializers. Both readers treat a missing version as "1" and stop before
        /// reading the fields when the parsed value is below 1.
        /// </summary>
        const string m_version = "1";

        public virtual void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            info.AddValue( "Version", m_version );
            info.AddValue( "DateTime", m_utcDateTime );
            // Only the zone's Index is stored; the deserialization constructor rebuilds the zone
            // from it, so indexes must stay stable between writing and reading.
            info.AddValue( "TimeZoneIndex", m_timeZone.Index );
            info.AddValue( "UseDST", m_useDST );
        }


        #endregion

        #region BKXmlSerializable implementation
        //
        // ******************************************************************
        // FUNCTION: IBKXmlSerializable::BKXmlSerialize
        // ******************************************************************
        //

        public virtual void BKXmlSerialize( System.Xml.XmlTextWriter xmlTextWriter )
        {
            // Elements are written in the order Version, DateTime, TimeZoneIndex, UseDST, which is
            // the order the XML constructor reads them back.
            BKXmlSerializationUtil.WriteElement( xmlTextWriter, "Version", m_version );
            BKXmlSerializationUtil.WriteElementWithKnownType( xmlTextWriter, "DateTime", typeof( DateTime ), m_utcDateTime );
            BKXmlSerializationUtil.WriteElement( xmlTextWriter, "TimeZoneIndex", m_timeZone.Index );
            BKXmlSerializationUtil.WriteElement( xmlTextWriter, "UseDST", m_useDST );
        }

        #endregion
		
		#region IFormattable implementation

        /// <summary>
        /// A null format becomes "G". A "UTC" prefix is stripped and the rest formats the stored
        /// UTC value: "UTCHH:mm" formats it with "HH:mm", while plain "UTC" leaves an empty format,
        /// which DateTime treats as "G". Any other format applies to ToLocalTime().
        /// </summary>
        public virtual string ToString( string format, IFormatProvider formatProvider )
        {
            if( format == null )
            {
                format = "G";
            }

            if( format.StartsWith( "UTC" ) )
            {
                format = format.Substring( 3 );
                return m_utcDateTime.ToString( format, formatProvider );
            }
            else
            {
                return ToLocalTime().ToString( format, formatProvider );
            }
        }

        #endregion

        #region IEquatable<DateTimeZone> implementation

        /// <summary>
        /// All three fields must match, with the zone compared by Index rather than by reference.
        /// Two objects for the same instant but different zones or DST flags are therefore unequal
        /// even if their local times agree.
        /// </summary>
        public virtual bool Equals( DateTimeZone other )
        {
            if( other == null )
            {
                return false;
            }

            if( m_utcDateTime != other.m_utcDateTime )
            {
                return false;
            }

            if( m_timeZone.Index != other.m_timeZone.Index )
            {
                return false;
            }

            if( m_useDST != other.m_useDST )
            {
                return false;
            }

            return true;
        }

        #endregion

        #region IComparable<DateTimeZone> implementation

        /// <summary>
        /// Orders by UTC time, then zone Index, then DST flag with false before true. A null
        /// argument sorts first, so any instance compares greater than null. The fields are the
        /// same ones Equals uses, so CompareTo returns 0 exactly when Equals is true.
        /// </summary>
        public virtual int CompareTo( DateTimeZone other )
        {
            // Ascending order
            
            if( other == null )
            {
                return 1;
            }

            if( m_utcDateTime < other.m_utcDateTime )
            {
                return -1;
            }
            else if( m_utcDateTime > other.m_utcDateTime )
            {
                return 1;
            }

            if( m_timeZone.Index < other.m_timeZone.Index )
            {
                return -1;
            }
            else if( m_timeZone.Index > other.m_timeZone.Index )
            {
                return 1;
            }

            if( m_useDST == false && other.m_useDST == true )
            {
                return -1;
            }
            else if( m_useDST == true && other.m_useDST == false )
            {
                return 1;
            }
            else // both false or both true
            {
                return 0;
            }
        }

        #endregion

        #region IComparable implementation

        public virtual int CompareTo( object other )
        {
            // The as-cast turns any object that is not a DateTimeZone into null, so such an object
            // compares as smaller (returns 1) instead of throwing.
            return CompareTo( other as DateTimeZone );
        }

        #endregion

        #region Object overrides

        public override bool Equals( object obj )
        {
            // Any object that is not a DateTimeZone becomes null through the as-cast, and the
            // typed Equals returns false for it.
            return Equals( obj as DateTimeZone );
        }


        public override int GetHashCode()
        {
            // Hashes only the UTC time. Equal objects share it, so this stays consistent with
            // Equals, but objects differing only in zone or flag collide.
            return m_utcDateTime.GetHashCode();
        }


        #endregion


        #region Public properties

        /// <summary>
        /// Treated as UTC throughout: ToLocalTime subtracts the zone bias from it. Nothing checks
        /// the DateTime's Kind.
        /// </summary>
        private DateTime m_utcDateTime;

        public virtual DateTime DateTime
        {
            get
            { 
                return m_utcDateTime;
            }
            set
            { 
                // An unchanged value returns before either event is raised.
                if( m_utcDateTime == value )
                {
                    return;
                }

                // The candidate carries the new time with the current zone and flag. If any
                // Changing handler sets Fail, the setter returns and the field keeps its old
                // value.
                if( OnChanging( new DateTimeZone( value, m_timeZone, m_useDST) ) )
                {
                    return;
                }

                m_utcDateTime = value;
               
                // Raised after the assignment so Changed handlers read the new value.
                OnChanged();
            }
        }
	    
        
        private BKTimeZone m_timeZone;

        public virtual BKTimeZone TimeZone
        {
            get
            { 
                return m_timeZone;
            }
            set 
            { 
                // Rejected here and in the main constructor, because ToLocalTime, Equals,
                // CompareTo and both serializers dereference m_timeZone.
                if( value == null )
                {
                    throw new ArgumentNullException( "TimeZone", "DateTimeZone.TimeZone - the time zone cannot be 'null'" );
                }

                // The object casts force a reference comparison. A different BKTimeZone instance
                // with the same Index still passes through Changing and Changed.
                if( (object) m_timeZone == (object) value )
                {
                    return;
                }

                if( OnChanging( new DateTimeZone( m_utcDateTime, value, m_useDST ) ) )
                {
                    return;
                }

                m_timeZone = value; 
               
                OnChanged();
            }
        }

        /// <summary>
        /// Every constructor that reaches its field assignments overwrites this initializer. It
        /// stays false only when a deserialization constructor returns early for a version below 1.
        /// </summary>
        private bool m_useDST = false;

        public virtual bool UseDaylightSaving
        {
            get
            { 
                return m_useDST;
            }
            set
            { 
                if( m_useDST == value )
                {
                    return;
                }

                if( OnChanging( new DateTimeZone( m_utcDateTime, m_timeZone, value ) ) )
                {
                    return;
                }

                m_useDST = value;
               
                OnChanged();
            }
        }

        private ParameterEventHandler changedEventHandler;

        public event ParameterEventHandler Changed
        {
            // MethodImplOptions.Synchronized on these accessors locks the instance, so concurrent
            // subscribe and unsubscribe calls do not lose each other's handlers. The raising
            // methods read the field without that lock.
            [MethodImpl(MethodImplOptions.Synchronized)]
	        add
	        {
                changedEventHandler += value;
	        }
	        [MethodImpl(MethodImplOptions.Synchronized)]
            remove
	        {
                changedEventHandler -= value;
	        }
        }

        /// <summary>
        /// Handlers receive ParameterBeforeChangeEventArgs and veto a pending change by setting
        /// Fail.
        /// </summary>
        private ParameterBeforeChangeEventHandler changingEventHandler;

        public event ParameterBeforeChangeEventHandler Changing
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
	        add
	        {
                changingEventHandler += value;
	        }
	        [MethodImpl(MethodImplOptions.Synchronized)]
            remove
	        {
                changingEventHandler -= value;
	        }
        }

        #endregion

        #region Conversions

        /// <summary>
        /// Subtracts Bias plus either DaylightBias or StandardBias, in minutes, from the UTC value.
        /// For example, with Bias 300, DaylightBias -60 and DST on, the offset is 240 minutes, so
        /// 12:00 UTC becomes 08:00. Only the flag chooses the extra bias; the date itself is not
        /// checked against the zone's transition rules.
        /// </summary>
        public virtual DateTime ToLocalTime()
        {
            TIME_ZONE_INFORMATION_REGISTRY tzRegistry = m_timeZone.TzRegistry;

			// MinValue and MaxValue are returned unchanged, because subtracting a positive offset
			// from MinValue or a negative one from MaxValue would throw
			// ArgumentOutOfRangeException.
			if( m_utcDateTime == DateTime.MinValue || m_utcDateTime == DateTime.MaxValue )
			{
				return m_utcDateTime;
			}

            TimeSpan localOffset = new TimeSpan( 0, tzRegistry.Bias + (m_useDST ? tzRegistry.DaylightBias : tzRegistry.StandardBias), 0 );

			return m_utcDateTime - localOffset;
        }
        
	    #endregion
	
		#region Constructors

        /// <summary>
        /// Captures the current UTC time, zone and DST state once, at construction.
        /// </summary>
        public DateTimeZone() : 
            this( DateTime.UtcNow, BKTimeZone.CurrentTimeZone, BKTimeZone.DaylightSavingsActive )
        {
        }

        /// <summary>
        /// The argument is treated as UTC regardless of its Kind.
        /// </summary>
        public DateTimeZone( DateTime utcDateTime ) : 
            this( utcDateTime, BKTimeZone.CurrentTimeZone, BKTimeZone.DaylightSavingsActive )
        {
        }

        public DateTimeZone( DateTime utcDateTime, BKTimeZone timeZone, bool useDST )
        {
            if( timeZone == null )
            {
                throw new ArgumentNullException( "timeZone", "DateTimeZone constructor - the 'timeZone' argument must not be 'null'" );
            }
            m_utcDateTime = utcDateTime;
            m_timeZone = timeZone;
            m_useDST = useDST;
        }

        /// <summary>
        /// Copies the three fields only. The zone reference is shared and the event handlers are
        /// not carried over.
        /// </summary>
        public DateTimeZone( DateTimeZone obj )
        {
            if( obj == null )
            {
                throw new ArgumentNullException( "obj", "DateTimeZone copy constructor - the object to be copied must not be 'null'" );
            }
            m_utcDateTime = obj.m_utcDateTime;
            m_timeZone = obj.m_timeZone;
            m_useDST = obj.m_useDST;
        }

        /// <summary>
        /// If the Version key is missing, GetString throws SerializationException and the version
        /// defaults to "1". A non-numeric version makes Int32.Parse throw. Below 1 the constructor
        /// returns with a default DateTime, a null zone and a false flag.
        /// </summary>
        public DateTimeZone( SerializationInfo info, StreamingContext context )
        {
            string valueVersion;
            try
            {
                valueVersion = info.GetString( "Version" );
            }
            catch( global::System.Runtime.Serialization.SerializationException )
            {
                valueVersion = "1";
            }

            int version = Int32.Parse( valueVersion );

            if( version < 1 )
            {
                return;
            }
            m_utcDateTime = info.GetDateTime( "DateTime" );
            // The zone is looked up by index among the zones known when the object is read, not
            // restored from the stream.
            m_timeZone = BKTimeZone.GetTimeZoneByIndex( info.GetInt32( "TimeZoneIndex" ) );
            m_useDST = info.GetBoolean( "UseDST" );
        }


        /// <summary>
        /// Reads the elements in the order BKXmlSerialize writes them. Only Version is optional;
        /// without it the version is taken as "1".
        /// </summary>
        public DateTimeZone( BKXmlTextReader xmlReader )
        {
            bool elementRead;

            string valueVersion = BKXmlSerializationUtil.ReadOptionalElementString( xmlReader, "Version", out elementRead );
            if( !elementRead ) valueVersion = "1";
            int version = Int32.Parse( valueVersion );

            if( version < 1 )
            {
                return;
            }

            m_utcDateTime = (DateTime) BKXmlSerializationUtil.ReadElementWithKnownType( xmlReader, "DateTime", typeof( DateTime ), elementRead );
            m_timeZone = BKTimeZone.GetTimeZoneByIndex( BKXmlSerializationUtil.ReadElementInt32( xmlReader, "TimeZoneIndex" ) );
            m_useDST = BKXmlSerializationUtil.ReadElementBoolean( xmlReader, "UseDST" );
        }

        #endregion

        #region Firing events

        /// <summary>
        /// Walks the invocation list one handler at a time so it can stop at the first handler that
        /// sets Fail; later handlers are not called. A handler exception is traced and rethrown
        /// wrapped in a plain Exception, with the original kept as InnerException.
        /// </summary>
        protected virtual void OnChanging(ParameterBeforeChangeEventArgs eventArgs)
        {
            if( changingEventHandler != null )
            {
                Delegate[] targets = changingEventHandler.GetInvocationList();
                int count = targets.Length;
                for( int ndx = 0; ndx < count; ndx++ )
                {
                    try
                    {
                        ParameterBeforeChangeEventHandler theEvent = (ParameterBeforeChangeEventHandler) targets[ndx];
                        theEvent( this, eventArgs );
                        if( eventArgs.Fail )
                        {
                            break;
                        }
                    }
                    catch( Exception e )
                    {
                        string predicate = null;
                        string message = String.Format( "Error invoking 'Changing' event {0}for DateTimeZone", predicate != null ? predicate : "" );
                        Trace.WriteLine( message );
                        throw ( new Exception( message, e ) );
                    }
                }
            }
        }


        /// <summary>
        /// Returns true when a handler vetoes. With no subscribers it returns false, so the setter
        /// proceeds. The args start with Fail false and carry the candidate as the new value.
        /// </summary>
        protected internal virtual bool OnChanging(object newValue)
        {
            if( changingEventHandler != null )
            {
                ParameterBeforeChangeEventArgs eventArgs = new ParameterBeforeChangeEventArgs( ParameterChange.Value, newValue, false );
                OnChanging( eventArgs );

                return eventArgs.Fail;
            }

            return false;
        }


        /// <summary>
        /// Invokes the multicast delegate as a whole, so an exception in one handler stops the
        /// remaining handlers. The exception is traced and wrapped the same way as in OnChanging.
        /// </summary>
        protected virtual void OnChanged(ParameterEventArgs eventArgs)
        {
            if( changedEventHandler != null )
            {
                try
                {
                    changedEventHandler( this, eventArgs );
                }
                catch( Exception e )
                {
                    string message = "Error invoking 'Changed' event for DateTimeZone";
                    Trace.WriteLine( message );
                    throw ( new Exception( message, e ) );
                }
            }
        }


        /// <summary>
        /// The args object is only built when someone is subscribed.
        /// </summary>
        protected internal virtual void OnChanged()
        {
            if( changedEventHandler != null )
            {
                OnChanged( new ParameterEventArgs( ParameterChange.Value ) );
            }
        }

        #endregion
    }
}
