/*
 * Binds named model commands to a measurement machine. A base class stores the template-model
 * support and the machine, and rejects null for either. Each tagged subclass forwards Execute to a
 * machine operation: Start, Stop, Store, the typed parameter-change callbacks, or PauseContinue.
 * Every subclass except SaveYaxisParameters attaches the inherited Update to the "MeasState"
 * output parameter's AfterChange event in its constructor and detaches it in Dispose. Only
 * Continue limits Enabled, allowing it just in the Stopped state.
 */
using System;

using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public class BasicEnvModelCommand : Command
	{
		protected PRIROLOR.BasicEnv.Application.ITemplateModelSupport model;
		protected IMeasurementMachine measMachine;

		/// <summary>
		/// Tag is the name passed to the base Command; a null model or machine throws
		/// ArgumentNullException.
		/// </summary>
		public BasicEnvModelCommand(string Tag, PRIROLOR.BasicEnv.Application.ITemplateModelSupport model, IMeasurementMachine measMachine)
			: base(Tag)
		{
			if (model == null)
			{
				throw new ArgumentNullException("model", "The ITemplateModelSupport reference cannot be 'null'");
			}
			if (measMachine == null)
			{
				throw new ArgumentNullException("measMachine", "The MeasurementMachine reference cannot be 'null'");
			}

			this.model = model;
			this.measMachine = measMachine;
		}
		#region IDisposable Members

		/// <summary>
		/// Empty in the base; subclasses override it to remove their MeasState handler.
		/// </summary>
		public virtual void Dispose()
		{
		}
		#endregion
	}

	internal class StartCommand : BasicEnvModelCommand
	{
		public StartCommand(PRIROLOR.BasicEnv.Application.ITemplateModelSupport model, IMeasurementMachine measMachine)
			: base("Start", model, measMachine)
		{
			// The event holds a reference to this command until Dispose removes the handler, so
			// commands that are not disposed stay attached to MeasState.
			model.OutputParameters["MeasState"].AfterChange += Update;
		}

		public override void Execute()
		{
			measMachine.Start();
		}

		public override bool Enabled
		{
			get
			{
				return true;
			}
		}

		#region IDisposable Members

		public override void Dispose()
		{
			model.OutputParameters["MeasState"].AfterChange -= Update;
		}

		#endregion
	}

	internal class StopCommand : BasicEnvModelCommand
	{
		public StopCommand(PRIROLOR.BasicEnv.Application.ITemplateModelSupport model, IMeasurementMachine measMachine)
			: base("Stop", model, measMachine)
		{
			model.OutputParameters["MeasState"].AfterChange += Update;
		}

		public override void Execute()
		{
			measMachine.Stop();
		}

		public override bool Enabled
		{
			get
			{
				return true;
			}
		}

		#region IDisposable Members

		public override void Dispose()
		{
			model.OutputParameters["MeasState"].AfterChange -= Update;
		}

		#endregion
	}

	internal class StoreCommand : BasicEnvModelCommand
	{
		public StoreCommand(PRIROLOR.BasicEnv.Application.ITemplateModelSupport model, IMeasurementMachine measMachine)
			: base("Store", model, measMachine)
		{
			model.OutputParameters["MeasState"].AfterChange += Update;
		}

		public override void Execute()
		{
			if (false) // SITask has no auto level correction task
			{
				measMachine.GUIFeedBack(FeedBack.Store);
			}
			else
			{
				measMachine.Store();
			}
		}

		public override bool Enabled
		{
			get
			{
				return true;
			}
		}

		#region IDisposable Members

		public override void Dispose()
		{
			model.OutputParameters["MeasState"].AfterChange -= Update;
		}

		#endregion
	}

	internal class SaveYaxisParameters : BasicEnvModelCommand
	{
		public SaveYaxisParameters(PRIROLOR.BasicEnv.Application.ITemplateModelSupport model, IMeasurementMachine measMachine)
			: base("SaveYaxisParameters", model, measMachine)
		{
		}

		#region Public Methods
		/// <summary>
		/// The overloads route by value type to the machine's int, bool or double change callback,
		/// passing the parameter name through unchanged.
		/// </summary>
		public override void Execute(string parameterName, int parameterValue)
		{
			measMachine.OnIntParameterChange(parameterName, parameterValue);
		}

		public override void Execute(string parameterName, bool parameterValue)
		{
			measMachine.OnBoolParameterChange(parameterName, parameterValue);
		}

		public override void Execute(string parameterName, double parameterValue)
		{
			measMachine.OnDoubleParameterChange(parameterName, parameterValue);
		}
		#endregion
	}

	#region internal class ContinueCommand
	internal class ContinueCommand : BasicEnvModelCommand
	{
		protected PRIROLOR.Platform.Utility.IParameter measStateParameter;

		public ContinueCommand(PRIROLOR.BasicEnv.Application.ITemplateModelSupport model, IMeasurementMachine measMachine)
			: base("Continue", model, measMachine)
		{
			// The parameter is cached so Dispose and Enabled use the same instance that was
			// subscribed.
			measStateParameter = model.OutputParameters["MeasState"];

			measStateParameter.AfterChange += Update;
		}

		public override void Execute()
		{
			// RT, BA and DUALCHBA keep the current project; any other template type clears it
			// before resuming.
			switch (model.TemplateModel.TemplateTypeName)
			{
				case "RT":
				case "BA":
				case "DUALCHBA":
					break;
				default:
					model.CurrentProject = null;	// Force the application to create a new project
					break;
			}

			measMachine.PauseContinue();
		}

		public override bool Enabled
		{
			get
			{
				// The MeasState value is cast to States, so the parameter must hold that enum
				// type.
				return ((States)measStateParameter.Value == States.Stopped); // continue is only allowed when idle
			}
		}

		#region IDisposable Members

		public override void Dispose()
		{
			measStateParameter.AfterChange -= Update;
			// After Dispose, reading Enabled throws a NullReferenceException because the cached
			// parameter is gone.
			measStateParameter = null;
		}

		#endregion
	}
	#endregion

	#region internal class PauseContinue
	internal class PauseContinueCommand : BasicEnvModelCommand
	{
		public PauseContinueCommand(PRIROLOR.BasicEnv.Application.ITemplateModelSupport model, IMeasurementMachine measMachine)
			: base("PauseContinue", model, measMachine)
		{
			model.OutputParameters["MeasState"].AfterChange += Update;
		}

		public override void Execute()
		{
			// Besides the project handling that Continue also does, FFT templates can save instead
			// of pausing.
			switch (model.TemplateModel.TemplateTypeName)
			{
				case "RT":
				case "BA":
				case "DUALCHBA":
					break;
				case "FFT":
					// Example: an FFT template that is Running in Manual mode with
					// AutoSaveMeasurement On executes Save and returns without calling
					// PauseContinue. The null check comes before the cast, so a template without
					// that parameter falls through to PauseContinue.
					if ((States.Running == (States)model.OutputParameters["MeasState"].Value) &&
						 (MeasMode.Manual == (MeasMode)model.SetupParameters["MeasurementMode"].Value) &&
						 (model.SetupParameters["AutoSaveMeasurement"] != null) &&
						 (AutoSaveMeasurement.On == (AutoSaveMeasurement)model.SetupParameters["AutoSaveMeasurement"].Value))
					{
						model.Commands["Save"].Execute(new object());
						return;
					}
					break;

				case "SI":
					if (false) // SITask has no auto level correction task
					{
						measMachine.GUIFeedBack(FeedBack.Store);
						return;
					}
					break;

				default:
					model.CurrentProject = null;	// Force the application to create a new project

					break;
			}

			measMachine.PauseContinue();
		}

		public override bool Enabled
		{
			get
			{
				return true;
			}
		}

		#region IDisposable Members

		public override void Dispose()
		{
			model.OutputParameters["MeasState"].AfterChange -= Update;
		}

		#endregion
	}
	#endregion
}
