using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;

namespace NMTStreamer
{
	/// <summary>
	/// Runs one round of ten numbered time requests per timer tick, takes the reply with the
	/// shortest round trip and sets the system clock if it differs by two seconds or more.
	/// </summary>
	internal class TimeSync : IStreamerNotification
	{
		private const int m_DuetimeMs = 300000;	// first request in 5 minutes after connect
		private const int m_PeriodMs = 3600000;	// then once every hour after

		/// <summary>
		/// 10 attempts give us promedium (min(10/2)=5, we are
		/// also using the min time (delay))
		/// </summary>
		private const int m_NumberOfRequests = 10;

		private bool m_disposed = false;
		private object m_thisLock;	// use this to lock resources

		#region TimeSync control

		System.Threading.Timer m_Timer = null;

		// 
		// time sync 
		//

		uint m_cTimeSyncResponse = 0;
		uint m_cTimeSyncRequest = 0;
		/// <summary>
		/// Slot i holds request i; a slot stays null until its request is sent, which is how
		/// _CompleteTimeSync spots an incomplete round.
		/// </summary>
		TimeSyncInfo[] m_tsAttempts = new TimeSyncInfo[m_NumberOfRequests];

		#endregion

		private ISendMessage m_sendMessage;
		private INoiseAcquisition m_NoiseAcquisition;
		private IDatasourceNotification m_Datasource;

		public TimeSync(INoiseAcquisition na)
		{
			m_thisLock = new object();
			m_NoiseAcquisition = na;
			m_Datasource = null;
		}

		public void Close()
		{
			Dispose();
		}

		public void Dispose()
		{
			Dispose(true);

			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing && (m_Timer != null))
				{
					m_Timer.Dispose();
					m_Timer = null;
				}
				m_disposed = true;
			}
		}

		void IStreamerNotification.OnDisconnect()
		{
			m_sendMessage = null;
			lock (m_thisLock)
			{
				if (m_Timer != null)
				{
					m_Timer.Dispose();
					m_Timer = null;
				}
			}
		}

		void IStreamerNotification.OnConnect(ISendMessage sm)
		{
			m_sendMessage = sm;
			lock (m_thisLock)
			{
				// First round starts 300000 ms (5 minutes) after connect, then one every 3600000
				// ms (1 hour).
				m_Timer = new System.Threading.Timer(new TimerCallback(_OnTimeSync), null, m_DuetimeMs, m_PeriodMs);
			}
		}

		// 
		// This is the impedance match from the Streamer to the Instrument.
		// The streamer handles the boring details of the network
		// messaging. Then, here, we interpret meaning of the messages. We pass up
		// to the next level if they can act on them.
		//
		void IStreamerNotification.OnMessage(uint idServicePoint, uint idMessage, byte[] payload)
		{
			if (StreamerConstants.CONTROL_SERVICE_POINT == idServicePoint)
			{
				if (StreamerConstants.TIME_SYNC_I_REPONSE_MESSAGE_ID == idMessage)
				{
					// Minimize the amount of processing under the lock

					bool TimeChanged = false;
					int nComplete = 0;
					Int64 TimeBegin = 0;
					Int64 Deviation = 0;
					uint msLatency = 0;
					bool bComplete = false;	// so we know when lock exited
					uint cTicksAfter; // milliseconds

					lock (m_thisLock)
					{
						cTicksAfter = (uint)Environment.TickCount;
						// Once ten responses are counted the round is closed and late or extra
						// replies are dropped until the next timer tick resets the counters.
						if (m_cTimeSyncResponse >= m_NumberOfRequests)
						{
							return;	// round already complete, ignore further responses
						}
						TimeSyncResponse tsr = new TimeSyncResponse(payload);
						uint cEntry = tsr.Entry;
						// An entry number outside 0..9 still counts as a response but records no
						// delay.
						if (cEntry < m_NumberOfRequests)
						{
							TimeSyncInfo tsi = m_tsAttempts[cEntry];
							if (tsi != null)
							{
								// Unsigned subtraction keeps the delay right across the TickCount
								// wrap, e.g. 5 - 4294967291 gives 10 ms.
								tsi.cDelay = cTicksAfter - tsi.cTicks;
								tsi.stPeer = tsr.GetTime;
							}
						}
						// The count rises for every reply, even one with a bad entry, so ten
						// replies of any kind close the round.
						if (++m_cTimeSyncResponse == m_NumberOfRequests)
						{
							nComplete = _CompleteTimeSync(ref TimeChanged, ref TimeBegin, ref Deviation, ref msLatency);
							bComplete = true;
						}
					}

					if (!bComplete)
					{
						// Requests go one at a time: each reply triggers the next, so a lost reply
						// stalls the round until the next timer tick.
						SendRequest(false);
					}
					else
					{
						if (0 == nComplete)
						{
							// Deviation is in 100 ns ticks, so multiplying by 100 gives ns and
							// dividing by 1e9 gives seconds; 30000000 ticks give 3.0 sec.
							double dblDevationSec = Convert.ToDouble(Deviation) * 100.0 / 1000000000.0;

							string latencies = "Latency ";
							for (uint i = 0; i < m_NumberOfRequests; ++i)
							{
								// Half the round trip is logged as the one-way latency of each
								// attempt.
								latencies = latencies + (m_tsAttempts[i].cDelay/2).ToString() + " "; 
							}
							FileLog.WriteLine(this, latencies);

							if (TimeChanged)
							{
								FileLog.WriteLine(
									this,
									String.Format(
										"Time changed. Latency {0} ms, deviation {1} sec",
										msLatency,
										dblDevationSec));

								// Only called when the clock was really changed, so the datastore
								// can move the data file interval to the new time.
								IDatasourceNotification ds = m_Datasource;
								if (ds != null)
								{
									ds.TimeSync(TimeBegin, Deviation, msLatency);
								}
							}
							else
							{
								FileLog.WriteLine(
									this,
									String.Format(
										"Time not changed. Latency {0} ms, deviation {1} sec",
										msLatency,
										dblDevationSec));
							}
						}
						else
						{
							FileLog.WriteLine(this, "TimeSync Failed, value " + nComplete.ToString());
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns 0 on success, -1 or -2 if a request slot is empty, -3 if the best latency
		/// exceeds 1000 ms, -4 if the peer year is before 2009.
		/// </summary>
		private int _CompleteTimeSync(
			ref bool TimeChanged,
			ref Int64 TimeBegin,
			ref Int64 Deviation,
			ref uint msLatency)
		{
			uint i = 1;  // we have already analyzed the first result
			TimeSyncInfo tsiBest = m_tsAttempts[0];
			if (null == tsiBest)
			{
				return -1;
			}
			while (i < m_NumberOfRequests)
			{
				TimeSyncInfo tsi = m_tsAttempts[i++];
				if (null == tsi)
				{
					return -2;
				}
				if (tsi.cDelay < tsiBest.cDelay)
				{
					tsiBest = tsi;
				}
			}

			// 
			// Best guess at milliseconds latency
			// Expect these times synchronized, so even with a latency of
			// as much as one second, our answer is unlikely wrong.
			//

			msLatency = tsiBest.cDelay / 2;

			// never adjust time when the latency is over 1000 ms, that seems extreme.
			if (1000 < msLatency)
			{
				TimeChanged = false;	// be conservative.
				TimeBegin = 0;
				Deviation = 0;
				return -3;
			}

			// if year is before 2009, this contradicts an important assumption of our
			// charging algorithm: time never goes backwards.

			if (2009 > tsiBest.stPeer.Year)
			{
				TimeChanged = false;	// be conservative.
				TimeBegin = 0;
				Deviation = 0;
				return -4;
			}

			// If UTC is in the past, past the time of max latency, triggers 
			// fix clock.

			Int64 span = tsiBest.stPeer.Ticks - tsiBest.stThis.Ticks;

			// Subtracts the one-way latency because the peer's time was read that long before the
			// reply arrived; 40 ms latency removes 400000 ticks.
			span -= (((long)msLatency) * TimeSpan.TicksPerSecond / 1000);

			Deviation = span;

			// Differences under two seconds either way are only logged; Deviation is still set so
			// the log shows it.
			if (20000000 /*2 seconds in ticks*/ > Math.Max(span, -span))
			{
				TimeChanged = false;
				TimeBegin = 0;
				return 0;	// if the time difference is too small, we won't adjust it.
			}

			// Return this to datastore, to readjust data file interval.
			TimeBegin = AdjustTime(span);

			// Tell the datastore, because the datafile that contains realtime
			// will change.

			TimeChanged = true;

			return 0;
		}

		/// <summary>
		/// Moves the clock by span ticks from the current UTC time and returns the new time in
		/// ticks, given to the datastore as TimeBegin.
		/// </summary>
		private Int64 AdjustTime(Int64 span)
		{
			Int64 currentticks = DateTime.UtcNow.Ticks;	// current NOW

			DateTime stLocal = new DateTime(currentticks + span, DateTimeKind.Utc);

			SYSTEMTIME sysTime;
			sysTime.wYear = (ushort)stLocal.Year;
			sysTime.wMonth = (ushort)stLocal.Month;
			sysTime.wDayOfWeek = (ushort)stLocal.DayOfWeek;
			sysTime.wDay = (ushort)stLocal.Day;
			sysTime.wHour = (ushort)stLocal.Hour;
			sysTime.wMinute = (ushort)stLocal.Minute;
			sysTime.wSecond = (ushort)stLocal.Second;
			sysTime.wMilliseconds = (ushort)stLocal.Millisecond;

			//   http://msdn.microsoft.com/library/default.asp?url=/library/en-us/sysinfo/base/setsystemtime.asp
			//		"The time should be given in Universal Time Coordinated (UTC)."
			//		"Note that this function sets the time in the Real Time Clock (RTC)."
			
			if (PlatformID.WinCE == Environment.OSVersion.Platform || PlatformID.Unix == Environment.OSVersion.Platform)
			{
				SetSystemTimeCE(ref sysTime);
			}
			else
			{
				SetSystemTimeNT(ref sysTime);
			}
			return stLocal.Ticks;
		}

		/// <summary>
		/// Field order and widths must match the Win32 SYSTEMTIME layout passed to SetSystemTime.
		/// </summary>
		private struct SYSTEMTIME
		{
			public ushort wYear;
			public ushort wMonth;
			public ushort wDayOfWeek;
			public ushort wDay;
			public ushort wHour;
			public ushort wMinute;
			public ushort wSecond;
			public ushort wMilliseconds;
		}

		[DllImport("kernel32.dll", EntryPoint = "SetSystemTime")]
		static extern uint SetSystemTimeNT(ref SYSTEMTIME lpSystemTime);
		[DllImport("coredll.dll", EntryPoint = "SetSystemTime")]
		static extern uint SetSystemTimeCE(ref SYSTEMTIME lpSystemTime);

		//
		// Private members
		//
		private void SendRequest(bool first)
		{
			uint i = 0;
			TimeSyncInfo tsi;
			ISendMessage sm;
			lock (m_thisLock)
			{
				// The initial request should have cTimeSyncRequest == 0.

				if (false == first)
				{
					if (m_cTimeSyncRequest + 1 >= m_NumberOfRequests)
					{
						return;	// all requests of this round already sent
					}
					m_cTimeSyncRequest++
					;
				}
				i = m_cTimeSyncRequest;
				tsi = new TimeSyncInfo();
				m_tsAttempts[m_cTimeSyncRequest] = tsi;
				// The local UTC time at sending is kept to compare against the peer time of the
				// matching reply.
				tsi.stThis = new System.DateTime(System.DateTime.UtcNow.Ticks, System.DateTimeKind.Utc);
				tsi.cTicks = (uint)Environment.TickCount;
			}
			sm = m_sendMessage;
			if (sm != null)
			{
				sm.SendMessage(
					StreamerConstants.CONTROL_SERVICE_POINT,
					StreamerConstants.TIME_SYNC_O_REQUEST_MESSAGE_ID,
					ConvertUtility.ToByteArray(i), MessagePriority.Max
					);
			}
		}

		/// <summary>
		/// Timer callback: resets both counters before starting a new round, so responses from an
		/// unfinished earlier round are counted into the new one.
		/// </summary>
		private void _OnTimeSync(object state)
		{
			lock (m_thisLock)
			{
				this.m_cTimeSyncResponse = 0;
				this.m_cTimeSyncRequest = 0;
			}
			SendRequest(true);	// first request
		}

		public void RegisterDatasource(IDatasourceNotification ds)
		{
			m_Datasource = ds;
		}

		public void UnregisterDatasource()
		{
			m_Datasource = null;
		}
	}

	class TimeSyncInfo
	{
		public uint cTicks;
		public uint cDelay;
		public System.DateTime stPeer;
		public System.DateTime stThis;
	}

	class TimeSyncResponse
	{
		private uint m_cEntry;
		private System.DateTime m_st;

		/// <summary>
		/// Payload is a UInt32 entry number followed by eight UInt16 fields in SYSTEMTIME order;
		/// day of week is read but not used by the DateTime. A short payload makes BinaryReader
		/// throw.
		/// </summary>
		public TimeSyncResponse(byte[] payload)
		{
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream(payload))
			{
				using (System.IO.BinaryReader br = new System.IO.BinaryReader(ms))
				{
					m_cEntry = br.ReadUInt32();
					UInt16 wYear = br.ReadUInt16();
					UInt16 wMonth = br.ReadUInt16();
					UInt16 wDayOfWeek = br.ReadUInt16();
					UInt16 wDay = br.ReadUInt16();
					UInt16 wHour = br.ReadUInt16();
					UInt16 wMinute = br.ReadUInt16();
					UInt16 wSecond = br.ReadUInt16();
					UInt16 wMilliseconds = br.ReadUInt16();
					m_st = new System.DateTime(wYear, wMonth, wDay, wHour, wMinute, wSecond, wMilliseconds, DateTimeKind.Utc);
				}
			}
		}
		public UInt32 Entry { get { return m_cEntry; } }
		public System.DateTime GetTime { get { return m_st; } }
	}

}
