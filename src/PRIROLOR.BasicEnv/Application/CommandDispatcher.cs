/*
 * Queues requests from any thread and runs them one at a time, in arrival order, on a single
 * background thread named "Dispatcher". Each Put method builds an entry under lock(this),
 * optionally takes a UI lock from the form right away, appends the entry and sets syncEvent. The
 * worker wakes, drains the queue from the front, and shows the form's progress indicator if asked
 * and not already visible. It then runs the entry, hides the indicator and removes the UI lock.
 * ExternalLock(true) jumps the queue and blocks the worker until ExternalLock(false) sets
 * releaseEvent. Exceptions are traced and shown in an error message box, and the loop goes on.
 */
using System;
using System.Collections;
using System.Threading;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;


namespace PRIROLOR.BasicEnv.Application
{
	public class CommandDispatcher : IDisposable
	{
		private PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread dispatcherThread;
		private AutoResetEvent syncEvent;
		private AutoResetEvent releaseEvent;
		/// <summary>
		/// Pending entries, oldest at index 0; every access happens under lock(this) because caller
		/// threads add and the worker removes.
		/// </summary>
		private ArrayList commands = new ArrayList();

		private IModel model;
		private DynamicForm form;
		/// <summary>
		/// Cleared by Dispose; the worker checks it only after waking from syncEvent and after a
		/// drained batch, not between entries of a batch.
		/// </summary>
		private bool runThread = true;
		/// <summary>
		/// True when the indicator was already visible before the current entry began; the
		/// dispatcher then neither shows nor hides it, leaving it to whoever made it visible.
		/// </summary>
		private bool progressInUse;
		
		private enum CommandType
		{
			Command,
			Parameter,
			Callback,
			ExternalLock
		}
		
		/// <summary>
		/// One queued request; which fields matter depends on Type, and for Command entries the
		/// worker picks the Execute overload from which fields are set, with Int32.MinValue in
		/// FirstInt and SecondInt meaning unset.
		/// </summary>
		private class Command
		{
			public CommandType Type;
			public string CommandName;
			public string CommandParameter;
			public IParameter Parameter;
			public object ParameterValue;
			public bool ShowProgress;
			public bool LockUi;
			public IPersistentDataProject Project;
			public IPersistentDataAnnotation Annotation;
			public DateTimeZone StartTime;
			public DateTimeZone StopTime;
			public object ObjectParameter;
			public int FirstInt;
			public int SecondInt;
			public CommandDelegate CommandExecuted;
			public CallbackDelegate CallbackExecuter;
			public object CallbackArg;
			/// <summary>
			/// UI lock taken from the form on the caller's thread at enqueue time, so the UI stays
			/// locked while the entry waits as well as while it runs; the worker removes it
			/// afterwards.
			/// </summary>
			public UserInterfaceLock theLock;
		}
		
		public delegate void CallbackDelegate(object arg);
		public delegate void CommandDelegate();

		
		public CommandDispatcher(IModel model, DynamicForm form)
		{
			this.model = model;
			this.form = form;
			
			syncEvent = new AutoResetEvent(false);
			releaseEvent = new AutoResetEvent(false); 
			// The worker starts at once and blocks on syncEvent until the first entry is queued.
			dispatcherThread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(new ThreadStart(DispatcherThread));
			dispatcherThread.Name = "Dispatcher";
			dispatcherThread.Start();			
		}
		
		/// <summary>
		/// Sets both events so the worker wakes from either wait and can see runThread is false; it
		/// does not wait for the thread to end, and the worker closes the events itself.
		/// </summary>
		public void Dispose()
		{
			lock (this)
			{
				runThread = false;
				syncEvent.Set();
				releaseEvent.Set();
			}
		}
		
		
		public void PutCallback(CallbackDelegate callback, object args)
		{
			PutCallback(callback, args, false, false);
		}
		
		public void PutCallback(CallbackDelegate callback, object args, bool showProgress, bool lockUi)
		{
			lock (this)
			{
 		   	   Command command = new Command();
		        command.Type = CommandType.Callback;
		        command.CallbackExecuter = callback;
		        command.CallbackArg = args;
                command.ShowProgress = showProgress;
                command.LockUi = lockUi;
							
                command.theLock = null;
                if (command.LockUi == true)
                {
                    command.theLock = form.AddLock(UserInterfaceLockType.System);
                }
                commands.Add(command);
            }
            
		    // Signal that new events has arrived
		    syncEvent.Set();
		}
		
		
		
		public void ExternalLock(bool on)
		{
			// on == false leaves the queue alone and only sets releaseEvent; since that auto-reset
			// event stays set until a wait consumes it, releasing before the worker reaches the
			// lock entry makes that entry's wait return at once.
			if (on == true)
	        {
				lock (this)
		        {
					Command command = new Command();
			        command.Type = CommandType.ExternalLock;
	                command.ShowProgress = true;
	                command.LockUi = true;
						
	                command.theLock = null;
	                if (command.LockUi == true)
	                {
		                command.theLock = form.AddLock(UserInterfaceLockType.External);
		            }
					
					// The external lock command must be put first in the command queue
				    if (commands.Count > 0)
				    {
						commands.Insert(0, command);
					}
					else
					{
						commands.Add(command);
					}
	            }
				
			    // Signal that new events has arrived
			    syncEvent.Set();
	        }
	        else
	        {
				releaseEvent.Set();
			}
		}
	
	
		public void PutCommand(string command)
		{
			// Int32.MinValue marks both ints unused, so the worker never chooses Execute(int, int)
			// for these entries.
			PutCommand(command, null, true, true, null, null, null, null, null, null, Int32.MinValue, Int32.MinValue);
		}

		
		public void PutCommand(string command, string commandParameter)
		{
			PutCommand(command, commandParameter, true, true, null, null, null, null, null, null, Int32.MinValue, Int32.MinValue);
		}

		
		public void PutCommand(string command, string commandParameter, bool showProgress)
		{
			PutCommand(command, commandParameter, showProgress, true, null, null, null, null, null, null, Int32.MinValue, Int32.MinValue);
		}

		
		public void PutCommand(string command, object commandObject, bool showProgress)
		{
			PutCommand(command, null, showProgress, true, null, null, null, null, null, commandObject, Int32.MinValue, Int32.MinValue);
		}


		public void PutCommand(string command, string commandParameter, bool showProgress,
                        bool lockUi)
		{
			PutCommand(command, commandParameter, showProgress, lockUi, null, null, null, null, null, null, Int32.MinValue, Int32.MinValue);
		}
		
		
		public void PutCommand(string command, string commandParameter, bool showProgress,
                        bool lockUi, DateTimeZone startTime, DateTimeZone stopTime)
		{
			PutCommand(command, commandParameter, showProgress, lockUi, null, null, null, startTime, stopTime, null, Int32.MinValue, Int32.MinValue);
		}


		public void PutCommand(string command, IPersistentDataProject project, object obj)
		{
			PutCommand(command, null, true, true, project, null, null, null, null, obj, Int32.MinValue, Int32.MinValue);
		}

		
		/// <summary>
		/// Example: PutCommand("X", false, true, 3, 5) leaves every other field null, so the worker
		/// calls Execute(3, 5); passing Int32.MinValue for either int falls through to Execute()
		/// instead.
		/// </summary>
		public void PutCommand(string command, bool showProgress, bool lockUi, int firstInt, int secondInt)
		{
			PutCommand(command, null, showProgress, lockUi, null, null, null, null, null, null, firstInt, secondInt);
		}



		/// <summary>
		/// Only this overload can set commandExecuted or annotation; every shorter overload passes
		/// null for both.
		/// </summary>
		public void PutCommand(string command, string commandParameter, bool showProgress,
                        bool lockUi, IPersistentDataProject project,
                        CommandDelegate commandExecuted, IPersistentDataAnnotation annotation,
                        DateTimeZone startTime, DateTimeZone stopTime, object obj, int firstInt, int secondInt)
		{
			lock (this)
			{
      	  		Command co = new Command();
      	     		co.Type = CommandType.Command;

		        co.CommandName = command;
		        co.CommandParameter = commandParameter;
                co.ShowProgress = showProgress;
                co.LockUi = lockUi;
		        co.Project = project;
                co.Annotation = annotation;
                co.CommandExecuted = commandExecuted;
                co.StartTime = startTime;
                co.StopTime = stopTime;
                co.ObjectParameter = obj;
                co.FirstInt = firstInt;
                co.SecondInt = secondInt;
                co.theLock = null;
                if (co.LockUi == true)
                {
                    co.theLock = form.AddLock(UserInterfaceLockType.System);
                }
                commands.Add(co);
            }
            
            // Signal that new events has arrived
            syncEvent.Set();
		}
		
	
		
		public void PutParameter(PRIROLOR.Platform.Utility.IParameter parameter, object parameterValue)
		{
			PutParameter(parameter, parameterValue, true, true);
		}


		public void PutParameter(IParameter parameter, object parameterValue,
                        bool showProgress)
		{
			PutParameter(parameter, parameterValue, showProgress, true);
		}

		
		public void PutParameter(IParameter parameter, object parameterValue,
                        bool showProgress, bool lockUi)
		{
			lock (this)
			{
	        	        Command co = new Command();
	        	        co.Type = CommandType.Parameter;
	        	        co.Parameter = parameter;
	        	        co.ParameterValue = parameterValue;
                        co.ShowProgress = showProgress;
                        co.LockUi = lockUi;
                        co.theLock = null;
                        if (co.LockUi == true)
                        {
                            co.theLock = form.AddLock(UserInterfaceLockType.System);
                        }
                        commands.Add(co);
			}

			// Signal that new events has arrived
                        syncEvent.Set();
		}
		

		/// <summary>
		/// Removes and returns the oldest entry, or null when the queue is empty, which ends the
		/// worker's inner loop.
		/// </summary>
		private Command GetCommand()
		{
			Command co = null;

			lock (this)
			{
			    if (commands.Count > 0)
			    {
		                co = (Command) commands[0];
		                commands.Remove(co);
		            }
		        }

		        return co;
		}
		
		
		private void DispatcherThread()
		{
			while (runThread)
			{
				// Several Set calls before the wait collapse into one wake-up; no entry is lost,
				// because the inner loop drains the whole queue after each wake.
				syncEvent.WaitOne();
				if (runThread==false)
				{	// quit thread
					break;
				}

				// Entries added while this loop runs are taken in the same pass.
				for (Command co = GetCommand(); (co != null); co = GetCommand())
				{
                   // Check if the "automatic" progress report are used or not
                    progressInUse = form.ProgressIndicator.Visible;

					if ((co.ShowProgress == true) && (progressInUse == false))
					{
						form.ProgressIndicator.Visible = true;
						form.ProgressIndicator.BringToFront();
					}

					bool errorOccured = false;
					string errorString = null;
						
					try
					{
						switch (co.Type)
						{
							case CommandType.Command:
								// When the lookup yields null nothing executes, yet
								// CommandExecuted below still runs.
								PRIROLOR.BasicEnv.Application.Command cmd = model.Commands[co.CommandName];
								if (cmd!= null)
								{
		                            // The first matching branch wins: project with object, project
		                            // alone, annotation, both times, object, both ints, then the
		                            // string parameter or none. For example PutCommand("X",
		                            // project, obj) reaches Execute(project, obj), and an
		                            // annotation would be ignored whenever a project is set.
		                            if ((co.Project != null) && (co.ObjectParameter != null))
		                            {
                                        cmd.Execute(co.Project, co.ObjectParameter);
		                            }
                                    else if ((co.Project != null) && (co.ObjectParameter == null))
		                            {
                                        cmd.Execute(co.Project);
		                            }
		                            else if (co.Annotation != null)
		                            {
                                        cmd.Execute(co.Annotation);
		                            }
                                    else if ((co.StartTime != null) && (co.StopTime != null))
                                    {
                                        cmd.Execute(co.StartTime, co.StopTime);
                                    }
                                    else if (co.ObjectParameter != null)
		                            {
                                        cmd.Execute(co.ObjectParameter);
		                            }
                                    else if ((co.FirstInt != Int32.MinValue) && (co.SecondInt != Int32.MinValue))
                                    {
                                        cmd.Execute(co.FirstInt, co.SecondInt);
                                    }
                                    else if (co.CommandParameter == null)
			                        {
			                            cmd.Execute();
			                        }
			                        else
			                        {
			                            cmd.Execute(co.CommandParameter);
			                        }
			                    }
                                    
                                // Runs after a successful Execute or an empty lookup, but not
                                // after an exception, since the throw skips it.
                                if (co.CommandExecuted != null)
                                {
                                    co.CommandExecuted();
                                }
			                        
			                    break;

							case CommandType.Parameter:
	        			    		// The value is applied only when the parameter is not
	        			    		// Undefined; otherwise the entry ends without effect.
	        			    		if (co.Parameter.Undefined == false)
			    					{
			    						co.Parameter.Value = co.ParameterValue;
			    					}
		    					break;
							
							case CommandType.Callback:
								co.CallbackExecuter(co.CallbackArg);
								break;

							case CommandType.ExternalLock:
							    form.OnExternalLockBegin();
							    
			                    // If we were in Freeze Mode, BasicEnv will now exit the freeze mode
			                    IParameter freezeMode = model.SetupParameters["FreezeMode"];
			                    if ((freezeMode != null)  &&  (freezeMode.ValueBoolean))
			                    {
			                        freezeMode.ValueBoolean = false;
                                } 
			                    
			                    // The worker blocks here, so every entry queued behind the lock
			                    // waits until ExternalLock(false) or Dispose sets releaseEvent.
			                    releaseEvent.WaitOne();
							    form.OnExternalLockEnd();
							    break;
						}
					}
                    catch(Exception ex)
                    {
                        // The error is only recorded here so that the finally block hides the
                        // progress indicator and removes the UI lock before the message box
                        // appears.
                        errorOccured = true;
                        errorString = DynamicForm.GetFullExceptionText(ex);
                    }
                    finally
                    {
                    	// Skip this for the shutdown command (the shutdown command will destroy these objects)
                    	if (co.CommandName != "Shutdown")
                    	{
	                        // Mirrors the show step: the indicator is hidden only if this
	                        // dispatcher made it visible for this entry.
	                        if ((co.ShowProgress == true) && (progressInUse == false))
							{
								form.ProgressIndicator.Visible = false;
							}
	
	                        if ((co.LockUi == true) && (co.theLock != null)) 
							{
								form.RemoveLock(co.theLock);
							}
						}
                    }
                    
                    if (errorOccured)
	                {
						string exceptionString = null;
	                	switch (co.Type)
	                	{
                       		case CommandType.Command:
	                			// Example: a failing command named "Load" gives "Command: 'Load'"
	                			// followed by a newline and the full exception text.
	                			exceptionString = string.Format("Command: '{0}'{1}", (co.CommandName != null ? co.CommandName : "<Unknown>"), (errorString != null ? "\n" + errorString : ""));	                		
	                			break;
	                			
						case CommandType.Parameter:
	                			exceptionString = string.Format("Parameter: '{0}'{1}", (co.Parameter != null ? co.Parameter.Name : "<Unknown>"), (errorString != null ? "\n" + errorString : ""));	                		
	                			break;

						default:
	                			exceptionString = string.Format("Cmd. Type: '{0}'{1}", co.Type.ToString(), (errorString != null ? "\n" + errorString : ""));	                		
	                			break;
	                	}
	                	
	                	DebugPrint.Trace(exceptionString);
                        		MessageBoxClass messageBox = form.GetMessageBox(null);
                        		// After the message box the loop continues with the next queued
                        		// entry.
                        		messageBox.ShowMessageBox(exceptionString,
                        	                          PopUpButtons.Ok,
                        	                          PopUpSeverity.Error);
					}
				}

                // No more events
            }

			// Under the lock that Dispose holds while it sets both events.
			lock (this)
			{
				// Reached only once runThread is false and the last batch has finished.
				syncEvent.Close();
				releaseEvent.Close();
				syncEvent = null;
				releaseEvent = null;
			}
		}
	}
}
