/*
 * Raises an alarm when the model's "MeasState" output moves into or out of the Running state. The
 * constructor subscribes to that parameter's AfterChange event. The handler refreshes the alarm
 * text, then sets Set or Clear by comparing the new state with the last side seen. Dispose
 * detaches the handler.
 */
using System;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    internal class MeasStateAlarm : Alarm
    {
        private IParameter measStateParameter;
        /// <summary>
        /// True after the last handled value was Running; it starts false, so a first non-running
        /// value clears rather than sets.
        /// </summary>
        private bool running;

        public MeasStateAlarm(IModel model)
            : base(model, Type.Allways)
        {
            // Without a MeasState output nothing is subscribed, so the alarm never fires and
            // Dispose skips the detach.
            if (model.OutputParameters["MeasState"] != null)
            {
                measStateParameter = model.OutputParameters["MeasState"];
                measStateParameter.AfterChange += MeasStateAfterChangeHandler;
            }
        }

        private void MeasStateAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            var parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    var state = (States)parameter.Value;
                    // The text is replaced on every value change, before the state decides between
                    // Set and Clear.
                    Text = model.Localization.GetString("NotificationMsg." + MessageTag + ".MeasurementStatusChanged");

                    // States not listed here leave both the flag and the alarm untouched.
                    switch (state)
                    {
                        case States.Stopped:
                        case States.Paused:
                        case States.Halted:
                        case States.Escape:
                        case States.Error:
                        case States.WaitForTrigger:
                            // Set fires only on leaving Running: Running then Paused sets, but
                            // Paused then Stopped clears.
                            if (running)
                            {
                                Set = true;
                            }
                            else
                            {
                                Clear = true;
                            }
                            running = false;
                            break;
                        case States.Running:
                            if (!running)
                            {
                                Set = true;
                            }
                            else
                            {
                                Clear = true;
                            }
                            running = true;
                            break;
                    }

                    break;
                case ParameterChange.Enabled:
                    break;
            }
        }

        public override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Detach only on an explicit dispose, and only if the constructor subscribed.
                if (disposing && measStateParameter != null)
                {
                    measStateParameter.AfterChange -= MeasStateAfterChangeHandler;
                    measStateParameter = null;
                }

                base.Dispose(disposing);
            }
        }
    }
}
