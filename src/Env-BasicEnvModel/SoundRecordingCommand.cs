/*
 * Records sound to files on a dedicated worker thread, driven by command records that callers
 * queue. Callers pass records to InsertCommandRecord, which merges consecutive write records into
 * one pending write, forces a closeOpenRecording after ten minutes of written time, and queues the
 * rest under commandCriticalSection. Each enqueue signals computeEvent; the worker wakes, drains
 * the queue and runs each record through DoAction. DoAction opens, writes, flushes and closes
 * files through the front end, appends chunks from the recording block and locks the annotations.
 * A closeRecording action reports closeDone to the state machine in the second file.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Utility.Win32;
using Win32 = PRIROLOR.Platform.Utility.Win32;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// One queued sound recording command: an action plus the time range and zones it applies to.
	/// </summary>
	public struct SoundRecordingCommandRecord
	{
		[DllImport("CoreDll.dll")]
		public static extern void NKDbgPrintfW(string s);

		/// <summary>
		/// Stores a copy of the zone rather than the caller's object. InsertCommandRecord uses this
		/// form with a start time of 0 to build closeOpenRecording records.
		/// </summary>
		public	SoundRecordingCommandRecord( SoundRecordingCommands cmd, Platform.Utility.DateTimeZone currentDateTimeZone, long startTime )
		{
			this.cmd = cmd;
			this.currentDateTimeZone = new Platform.Utility.DateTimeZone(currentDateTimeZone);

			this.stopDateTimeZone = null;
			
			this.startTime = startTime;
			this.stopTime = 0;
		}

		/// <summary>
		/// Sets only the command. ExtractCommandRecord uses this form to build the noRecording
		/// record it returns when the queue is empty.
		/// </summary>
		public SoundRecordingCommandRecord( SoundRecordingCommands cmd )
		{
			this.cmd = cmd;
			this.currentDateTimeZone = null;
			this.stopDateTimeZone = null;
			this.startTime = 0;
			this.stopTime = 0;
		}

		/// <summary>
		/// Sets times only. Commands that use currentDateTimeZone, such as openRecording, get null
		/// from this form.
		/// </summary>
		public SoundRecordingCommandRecord( SoundRecordingCommands cmd, long startTime, long stopTime )
		{
			this.cmd = cmd;
			this.currentDateTimeZone = null;
			this.stopDateTimeZone = null;
			this.startTime = startTime;
			this.stopTime = stopTime;
		}

		/// <summary>
		/// Stores both zones by reference, without copying, unlike the first constructor.
		/// </summary>
		public SoundRecordingCommandRecord( SoundRecordingCommands cmd, PRIROLOR.Platform.Utility.DateTimeZone startDateTimeZone, PRIROLOR.Platform.Utility.DateTimeZone stopDateTimeZone, long startTime, long stopTime )
		{
			this.cmd = cmd;
			this.currentDateTimeZone = startDateTimeZone;
			this.stopDateTimeZone = stopDateTimeZone;
			
			this.startTime = startTime;
			this.stopTime = stopTime;
		}

		public SoundRecordingCommands cmd;
		/// <summary>
		/// InsertCommandRecord treats stopTime - startTime as milliseconds: a span of 1000 marks
		/// the first write, and 10 * 60 * 1000 is the ten-minute limit.
		/// </summary>
		public long startTime;
		public long stopTime;
		public Platform.Utility.DateTimeZone currentDateTimeZone;
		/// <summary>
		/// InsertCommandRecord also updates this on merged write records. It passes the value as
		/// the zone of the closeOpenRecording it queues, so the next file starts where the last
		/// write ended.
		/// </summary>
		public Platform.Utility.DateTimeZone stopDateTimeZone; //only used at drag select
	}

	public 	class SoundRecordingCommand
		:	IDisposable
	{
		/// <summary>
		/// The worker thread starts at once and blocks on computeEvent. Model, FrontEnd,
		/// SoundRecordindBlock, SoundRecordingStateMachine and MeasurementMachine must be set
		/// before the first command is queued, because DoAction uses them all.
		/// </summary>
		public SoundRecordingCommand()
		{
			ChunkNames = new string[2];
			ChunkLengths = new int[2];
			Chunks = new Byte[2][] ;

			// Names of the two chunks that every close path writes: index 0 is appended first, and
			// index 1 is passed to CloseSoundFile.
			ChunkNames[0] = "bkdk";
			ChunkNames[1] = "bkEx";
			this.commandCriticalSection = new CriticalSection();
			commandQueue = new System.Collections.ArrayList();
			computeEvent = new AutoResetEvent(false);
			executeThread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread( new ThreadStart(this.ExecuteSoundRecordingCommands) );
			executeThread.Name = "Sound Recording Thread";
			executeThread.Priority = ThreadPriority.AboveNormal;

			executeThread.Start();

			// To achieve best performance on the thread performing the sound recording.
			executeThread.SetThreadQuantum(0);
		}

		/// <summary>
		/// Runs one command on the worker thread and returns false only when a write or flush
		/// returns nonzero. The worker then skips records until a close, closeOpen or switch
		/// arrives. A failed OpenSoundFile throws instead.
		/// </summary>
		public bool DoAction( SoundRecordingCommandRecord commandRec )
		{
			bool success = true;
			switch( commandRec.cmd )
			{
				case SoundRecordingCommands.noRecording:
					break;
				case SoundRecordingCommands.openRecording :
				{
					// Every action that keeps the recording open signals the watchdog for this
					// thread. closeRecording and dragSelectRecording remove the thread from it
					// instead.
					if( model.WatchDog != null ) { model.WatchDog.Signal( Win32.Thread.GetCurrentThreadId(), executeThread.Name ); }
					
					TimeToFlush = 0;

					model.StartSoundRecordingIcon();

					annotation = model.TemplateModel.CreateSoundAnnotation( commandRec.currentDateTimeZone );
					if( annotation != null )
					{
						// The exclusive lock and the annotation stay in fields until a close,
						// closeOpen or switch releases them.
						lockObject = annotation.Lock( PersistentDataLockType.Exclusive );
						// Dock the annotation in all applicable windows.
						model.TemplateModel.SoundMarker( annotation, commandRec.currentDateTimeZone );
						
						string diskPath = null;
						if ( annotation != null )
						{
							diskPath = annotation.StorageFile.BeginDiskAccess(FileAccess.ReadWrite);

							// A nonzero return from the front end is a failure here. The exception
							// leaves the worker thread's loop.
							if (this.frontEnd.OpenSoundFile(diskPath) != 0)
							{
								PRIROLOR.BasicEnv.DebugTraces.DebugPrint.Trace("Open Sound File failed.");
								throw new Exception("OpenSoundFile");
							}								
						}
						else
						{
							PRIROLOR.BasicEnv.DebugTraces.DebugPrint.Trace("Sound Annotation disappeared.");
						}
					}
					else
					{
						PRIROLOR.BasicEnv.DebugTraces.DebugPrint.Trace("Sound Annotation not created.");
					}
					break;
				}
				case SoundRecordingCommands.writeRecording :
				{
					if( model.WatchDog != null ) { model.WatchDog.Signal( Win32.Thread.GetCurrentThreadId(), executeThread.Name ); }
					
					// Counts writes since the last open or flush. With the test below, the file is
					// flushed on the 60th write, then the count restarts at 0.
					TimeToFlush++;
					// The times go by ref, so the front end may change the copy in commandRec, but
					// not the queued record.
					Int32 ret_code = frontEnd.WriteToSoundFile( ref commandRec.startTime, ref commandRec.stopTime);
					if ( ret_code != 0 )
					{
						success = false;
						PRIROLOR.BasicEnv.DebugTraces.DebugPrint.Trace("ERROR: WriteToSoundFile : " + ret_code.ToString() );
					}
					
					if( (  TimeToFlush >= 60 ) )
					{
						if (this.frontEnd.FlushSoundFile() != 0)
						{
							success = false;
							PRIROLOR.BasicEnv.DebugTraces.DebugPrint.Trace("ERROR: FlushSoundFile");
						}
						TimeToFlush = 0;
					}
					break;
				}
				case SoundRecordingCommands.closeRecording :
				{
					TimeToFlush = 0;
					
					model.StopSoundRecordingIcon();


					// Writes the first chunk from the recording block, then closes the file with
					// the second chunk. Both happen before EndDiskAccess releases the storage
					// file.
					int length = 0;
					Chunks[0] = soundRecordingBlock.BKChunk(out length);
					
					frontEnd.AppendChunk(ChunkNames[0], Chunks[0], length);
					Chunks[1] = soundRecordingBlock.BKExChunk(out length);
					
					frontEnd.CloseSoundFile(ChunkNames[1], Chunks[1], length);
					
					if ( annotation != null )
					{
						annotation.StorageFile.EndDiskAccess(true);
						annotation.CreateAnnotationEnd();
					}

					if ( lockObject != null )
					{
						lockObject.Unlock();
						lockObject = null;
					}
					
					annotation = null;
					
					// A null annotation removes the sound marker from the windows.
					model.TemplateModel.SoundMarker( null, commandRec.currentDateTimeZone );
				

					// Reports the finished close to the state machine, which can take it from
					// PostRecording back to NotRecording.
					recordingStateMachine.DoTransition( RecordingTransitions.closeDone );

					if( model.WatchDog != null ) { model.WatchDog.Remove( Win32.Thread.GetCurrentThreadId() ); }

					break;
				}
				// Closes the current file the same way closeRecording does, but leaves the icon,
				// state machine and watchdog as they are. It then opens a new annotation at
				// commandRec.currentDateTimeZone, which is the stop zone of the last merged write.
				case SoundRecordingCommands.closeOpenRecording :
				{
					if( model.WatchDog != null ) { model.WatchDog.Signal( Win32.Thread.GetCurrentThreadId(), executeThread.Name ); }
					
					TimeToFlush = 0;

					int length = 0;
					Chunks[0] = soundRecordingBlock.BKChunk(out length);

					frontEnd.AppendChunk(ChunkNames[0], Chunks[0], length);
					Chunks[1] = soundRecordingBlock.BKExChunk(out length);
					
					frontEnd.CloseSoundFile(ChunkNames[1], Chunks[1], length);

					if ( annotation != null )
					{
						annotation.StorageFile.EndDiskAccess( true );
						annotation.CreateAnnotationEnd();
					}
					
					if ( lockObject != null )
					{
						lockObject.Unlock();
						lockObject = null;
					}

					annotation = null;
					
					// Remove the Sound Annotation from the ViewTrends
					model.TemplateModel.SoundMarker( null, commandRec.currentDateTimeZone );
				
					// Create the new sound file
					annotation = model.TemplateModel.CreateSoundAnnotation( commandRec.currentDateTimeZone );
					// If no annotation is created, no file is opened, and later writes go to the
					// front end with no file open by this path.
					if ( annotation != null )
					{
						lockObject = annotation.Lock( PersistentDataLockType.Exclusive );
					}

					// Dock the annotation in all applicable windows.
					model.TemplateModel.SoundMarker( annotation, commandRec.currentDateTimeZone );

					string diskPath = null;
					if ( annotation != null )
					{
						diskPath = annotation.StorageFile.BeginDiskAccess(FileAccess.ReadWrite);
						if (this.frontEnd.OpenSoundFile(diskPath) != 0)
						{
							throw new Exception("OpenSoundFile");
						}
					}
			
					break;
				}
				// Like closeOpenRecording, but the next annotation comes from
				// measurementMachine.SwapSound, and no marker calls are made.
				case SoundRecordingCommands.switchRecording :
				{
					if( model.WatchDog != null ) { model.WatchDog.Signal( Win32.Thread.GetCurrentThreadId(), executeThread.Name ); }

					TimeToFlush = 0;
					int length = 0;
					Chunks[0] = soundRecordingBlock.BKChunk(out length);

					frontEnd.AppendChunk(ChunkNames[0], Chunks[0], length);
					Chunks[1] = soundRecordingBlock.BKExChunk(out length);
					
					frontEnd.CloseSoundFile(ChunkNames[1], Chunks[1], length);

					if ( annotation != null )
					{
						annotation.StorageFile.EndDiskAccess( true );
						annotation.CreateAnnotationEnd();
					}

					if ( lockObject != null )
					{
						lockObject.Unlock();
						lockObject = null;
					}

					annotation = null;
					annotation = measurementMachine.SwapSound( commandRec.currentDateTimeZone );

					string diskPath = null;
					if ( annotation != null )
					{
						lockObject = annotation.Lock( PersistentDataLockType.Exclusive );
						diskPath = annotation.StorageFile.BeginDiskAccess(FileAccess.ReadWrite);
						if (this.frontEnd.OpenSoundFile(diskPath) != 0) throw new Exception("OpenSoundFile");
					}
					break;
				}
				// Writes one range into a separate annotation held only in a local. The annotation
				// and lockObject fields are left alone.
				case SoundRecordingCommands.dragSelectRecording :
				{
					if( model.WatchDog != null ) { model.WatchDog.Signal( Win32.Thread.GetCurrentThreadId(), executeThread.Name ); }

					IPersistentDataAnnotation dragAnnotation = model.TemplateModel.CreateSoundAnnotation(commandRec.currentDateTimeZone);
					if ( dragAnnotation != null )
					{
						// The lock is released in finally even if a front-end call throws. The
						// marker is docked only after a normal finish.
						IPersistentDataLock lockObj = dragAnnotation.Lock( PersistentDataLockType.Exclusive );
                        if (lockObj != null)
                        {
                            try
                            {
                                string diskPath = dragAnnotation.StorageFile.BeginDiskAccess(FileAccess.ReadWrite);
                                this.frontEnd.OpenSoundFile(diskPath);

                                this.frontEnd.WriteToSoundFile(ref commandRec.startTime, ref commandRec.stopTime);

                                int length = 0;
                                Chunks[0] = soundRecordingBlock.BKChunk(out length);

                                frontEnd.AppendChunk(ChunkNames[0], Chunks[0], length);
                                Chunks[1] = soundRecordingBlock.BKExChunk(out length);

                                frontEnd.CloseSoundFile(ChunkNames[1], Chunks[1], length);

                                dragAnnotation.StorageFile.EndDiskAccess(true);
                                dragAnnotation.CreateAnnotationEnd();
                            }
                            finally { lockObj.Unlock(); }

                            // Uses both zones of the record, the only action here that reads
                            // stopDateTimeZone.
                            model.TemplateModel.SoundMarkerDragSelect(dragAnnotation, commandRec.currentDateTimeZone,
                                commandRec.stopDateTimeZone);
                        }
					}

					if ( model.WatchDog != null ) { model.WatchDog.Remove( Win32.Thread.GetCurrentThreadId() ); }

					break;
				}
			}
			return success;
		}

		/// <summary>
		/// Called by producers. The whole method runs under commandCriticalSection, so
		/// pendingWrite, pendingCommandRec and timeToCloseOpen change only here, under the lock.
		/// </summary>
		public		void InsertCommandRecord( SoundRecordingCommandRecord commandRec )
		{
			int BufferLength;
			// Size in milliseconds at which a merged write is queued and a new one is started.
			if( (int)model.SlmGeneration >= 4 )
			{
				BufferLength = 9000;
			}
			else
			{
				BufferLength = 4000;
			}
			commandCriticalSection.Enter();

			// A write is already being merged. Other commands first queue that write, so data
			// before them is written first.
			if( pendingWrite == true )
			{
				switch( commandRec.cmd )
				{
					case SoundRecordingCommands.closeRecording:
					case SoundRecordingCommands.dragSelectRecording:
					case SoundRecordingCommands.noRecording:
					case SoundRecordingCommands.openRecording:
					case SoundRecordingCommands.switchRecording:
						commandQueue.Add( pendingCommandRec ); 
						computeEvent.Set();
						commandQueue.Add( commandRec );
						computeEvent.Set();
						timeToCloseOpen = 0;
						pendingWrite = false;
						break;
					case SoundRecordingCommands.writeRecording:
					{
						// Do not allow writing to a sound file more than 10 minutes.
						if( timeToCloseOpen >= 10 * 60 * 1000 )
						{
							commandQueue.Add( pendingCommandRec ); 
							computeEvent.Set();
							timeToCloseOpen = 0;

							// Built with the first constructor, so the stop zone of the last
							// merged write is copied to become the new file's zone.
							commandQueue.Add( new SoundRecordingCommandRecord( SoundRecordingCommands.closeOpenRecording, pendingCommandRec.stopDateTimeZone, 0 ) );
							computeEvent.Set();

							pendingCommandRec = commandRec;
							timeToCloseOpen += ( commandRec.stopTime - commandRec.startTime );
						}
						else
						{
							// The span must equal BufferLength exactly. With BufferLength 9000 and
							// 1000 ms writes, the pending record grows 1000, 2000, ... 9000, and
							// the next write queues it and becomes the new pending record.
							if( ( pendingCommandRec.stopTime - pendingCommandRec.startTime ) == BufferLength )
							{
								commandQueue.Add( pendingCommandRec ); 
								computeEvent.Set();
								pendingCommandRec = commandRec;
							}
							else
							{
								// Extends the pending record to end where the new write ends,
								// without checking that the ranges touch.
								pendingCommandRec.stopDateTimeZone = new Platform.Utility.DateTimeZone( commandRec.stopDateTimeZone );
								pendingCommandRec.stopTime = commandRec.stopTime;
							}
							timeToCloseOpen += ( commandRec.stopTime - commandRec.startTime );
						}
						break;
					}
					default:
						break;
				}
			}
			else
			{
				switch( commandRec.cmd )
				{
					case SoundRecordingCommands.closeRecording:
					case SoundRecordingCommands.dragSelectRecording:
					case SoundRecordingCommands.noRecording:
					case SoundRecordingCommands.openRecording:
					case SoundRecordingCommands.switchRecording:
						timeToCloseOpen = 0;
						break;
					case SoundRecordingCommands.writeRecording:
						// Is the command the initial 1 second before a measurement is started
						if( ( commandRec.stopTime - commandRec.startTime ) == 1000 )
						{
							pendingWrite = true;
							pendingCommandRec = commandRec;
						}
						timeToCloseOpen += ( commandRec.stopTime - commandRec.startTime );
						break;
				}

				// All other records, including closeOpenRecording, which neither switch lists, are
				// queued at once.
				if( !pendingWrite )
				{
					commandQueue.Add( commandRec );
					computeEvent.Set();
				}
			}

			commandCriticalSection.Leave();
		}

		public FrontendBase FrontEnd
		{
			set 
			{
				frontEnd = value;
			}
		}

		public SoundRecordingBlock SoundRecordindBlock
		{
			set
			{
				soundRecordingBlock = value;
			}
		}

		/// <summary>
		/// Returns a noRecording record when the queue is empty. The worker treats that as "queue
		/// drained".
		/// </summary>
		private		SoundRecordingCommandRecord ExtractCommandRecord()
		{
			// Count is read before taking the lock. Only the worker removes items, so a nonzero
			// count cannot drop to zero before RemoveAt.
			if( commandQueue.Count > 0 )
			{
				commandCriticalSection.Enter();
				SoundRecordingCommandRecord commandRec = (SoundRecordingCommandRecord)commandQueue[0];
				commandQueue.RemoveAt(0);
				commandCriticalSection.Leave();
				return commandRec;
			}
			return new SoundRecordingCommandRecord( SoundRecordingCommands.noRecording );
		}

		/// <summary>
		/// Worker thread body. It measures CPU load from its own start and processes commands until
		/// Dispose clears doExecuteSoundRecordingCommands and sets computeEvent.
		/// </summary>
		private		void ExecuteSoundRecordingCommands()
		{
			// Retrieve the frequency used for performance counters.
			int rc = Time.QueryPerformanceFrequency( ref frequency );
			if ( rc == 0 ) throw new InvalidOperationException( "Could not use QueryPerformanceFrequency" );
			// Stores the worker's thread id, which CpuInstantaneousLoad and
			// ResetInstantaneousCounter pass to GetThreadCpuTime.
			workerThreadHandle = (IntPtr)Win32.Thread.GetCurrentThreadId();
			ResetInstantaneousCounter();
			doExecuteSoundRecordingCommands = true;
			bool first = true;

			while( doExecuteSoundRecordingCommands )
			{
				computeEvent.WaitOne();
				SoundRecordingCommandRecord commandRec = ExtractCommandRecord();
				// A queued noRecording also ends this inner loop. Records behind it stay queued
				// until the worker wakes again.
				while( commandRec.cmd != SoundRecordingCommands.noRecording )
				{
					// After a failed write or flush, first is false, and records are dropped until
					// a command that closes the current file arrives.
					if ( first == false )
					{
						if ( ( commandRec.cmd == SoundRecordingCommands.closeOpenRecording )
							|| ( commandRec.cmd == SoundRecordingCommands.closeRecording )
							|| ( commandRec.cmd == SoundRecordingCommands.switchRecording ) )
						{
							first = true;
						}
					}

					if ( first == true )
					{
						// The result of this action decides whether the next records run.
						first = DoAction( commandRec );
					}
					commandRec = ExtractCommandRecord();
				}
			}
			// Marks that no worker thread is running for the CPU load readings.
			workerThreadHandle = IntPtr.Zero;
		}

		/// <summary>
		/// Read without the lock, so the count may change right after it is read.
		/// </summary>
		public int NoOfCommands
		{
			get
			{
				return commandQueue.Count;
			}
		}

		public SoundRecordingStateMachine SoundRecordingStateMachine
		{
			set
			{
				recordingStateMachine = value;
			}
		}

		public Application.Model Model
		{
			set
			{
				model = value;
			}
		}

		public IMeasurementMachine MeasurementMachine
		{
			set
			{
				measurementMachine = value;
			}
		}

		#region IDisposable Members

		~SoundRecordingCommand()
		{
			Dispose( false );
		}

		/// <summary>
		/// Suppresses finalization before disposing, so the finalizer does not run Dispose(false)
		/// later.
		/// </summary>
		public void Dispose()
		{
			GC.SuppressFinalize (this);
			Dispose( true );
		}

		/// <summary>
		/// Only the first call does any work. The finalizer path only sets disposed and does not
		/// stop the worker thread.
		/// </summary>
		protected virtual void Dispose( bool disposing )
		{
			lock(this)
			{
				// Check to see if Dispose has already been called.
				if(!this.disposed)
				{
					// If disposing equals true, dispose all managed 
					// and unmanaged resources.
					if(disposing)
					{
						// Clears the loop flag before waking the worker, so it leaves its outer
						// loop once it finishes the records it has.
						doExecuteSoundRecordingCommands = false;
						computeEvent.Set();
						computeEvent.Close();
						computeEvent = null;

						frontEnd = null;
						recordingStateMachine = null;
						model = null;
						soundRecordingBlock = null;
						measurementMachine = null;
					}
					disposed = true;
				}
			}
		}

		#endregion

		/// <summary>
		/// Returns the worker's CPU time used per second of wall time since the previous read, and
		/// restarts the window on each read. For example, a counter change of 2,000,000 at a
		/// frequency of 1,000,000 is 2 seconds; a CPU time change of 0.5 then gives 0.25.
		/// </summary>
		public float CpuInstantaneousLoad
		{
			get
			{
				Single usage = 0.0f;

				// Get the number of CPU time this thread used.
                Int64 endTime = 0;
				int rc = Time.QueryPerformanceCounter( ref endTime );
				if ( rc == 0 ) throw new InvalidOperationException( "Could not use QueryPerformanceCounter" );
				Single cpuEndTime = Win32.Thread.GetThreadCpuTime( workerThreadHandle );

				// Compute runtime in seconds, elapsed run time in seconds.
				Single elapsedTimeSeconds = ( (Single)( endTime-startInstantaneousTime ) ) / frequency;
				// The CPU time is in whatever unit GetThreadCpuTime returns, divided by elapsed
				// seconds.
				usage = ( (Single)( cpuEndTime - startInstantaneousCpuTime ) ) / elapsedTimeSeconds;

				ResetInstantaneousCounter();

				return usage;
			}
		}

		/// <summary>
		/// Marks the start of a new load window with the current performance counter and the
		/// worker's CPU time.
		/// </summary>
		private void ResetInstantaneousCounter()
		{
			startInstantaneousTime = 0;
			int rc = Time.QueryPerformanceCounter( ref startInstantaneousTime );
			if ( rc == 0 ) throw new InvalidOperationException( "Could not use QueryPerformanceCounter" );
			startInstantaneousCpuTime = Win32.Thread.GetThreadCpuTime( workerThreadHandle );
		}
		private CriticalSection                     commandCriticalSection;
		private System.Collections.ArrayList        commandQueue;

		protected bool                              disposed;
		private PRIROLOR.BasicEnv.Application.FrontendBase frontEnd;
		private PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread executeThread;
		private AutoResetEvent                      computeEvent;
		private bool                                doExecuteSoundRecordingCommands;

		private SoundRecordingStateMachine          recordingStateMachine;
		private SoundRecordingBlock                 soundRecordingBlock;
		private IPersistentDataAnnotation           annotation;
		private Application.Model                    model;
		private IPersistentDataLock                 lockObject;
		/// <summary>
		/// Count of writes since the last open or flush, used only on the worker thread.
		/// </summary>
		private int                                 TimeToFlush;
		private IntPtr                              workerThreadHandle;
		private long                                frequency;
		private long                                startInstantaneousTime;
		private Single                              startInstantaneousCpuTime;
		/// <summary>
		/// pendingWrite, pendingCommandRec and timeToCloseOpen hold the write merging state of
		/// InsertCommandRecord, in milliseconds for the counter.
		/// </summary>
		private bool                                pendingWrite;
		private SoundRecordingCommandRecord         pendingCommandRec;
		private Int64                               timeToCloseOpen;
		private IMeasurementMachine                 measurementMachine;

		/// <summary>
		/// Chunk data from the recording block for the last close. Chunks[0] pairs with
		/// ChunkNames[0].
		/// </summary>
		private Byte[][]	Chunks;
		private int[]		ChunkLengths;
		private String[]	ChunkNames;

	}
}
