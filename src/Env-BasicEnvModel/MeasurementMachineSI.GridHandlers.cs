/*
 * Parameter-change handlers for the measurement grid and its surfaces. The "BeforeChange" handlers
 * run before a setup parameter takes a new value and veto it by setting eventArgs.Fail, after
 * checking grid limits or asking the user through ConfirmChange or ConfirmChangeSurface. The
 * "AfterChange" handlers copy the accepted value into the TotalSurface model, and in ANSI mode
 * also into the twin surface. They then save the surface, recalculate the segment, surface and
 * total values and refresh the display. The handlers share three pieces of state: the
 * ChangingSurfaceSurface setup flag, which marks a surface rebuild or switch in progress and skips
 * geometry edits and checks; the DontStopStartMeasurement counter, which pairs a before-change
 * that skipped ActionsBeforeChange with an after-change that must skip ActionsAfterChange; and the
 * TemplateDirty system parameter, which is raised on user value changes.
 */
using System;
using PRIROLOR.BasicEnv;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    partial class MeasurementMachineSI : MeasurementMachineBase
    {
        /// <summary>
        /// Handles the change of the Rows parameter. Changing this parameter
        /// normally means that the current surface has to be replaced by
        /// another (possibly -new- one).
        /// </summary>
        /// <param name="sender">
        /// The IParameter that wants to change.
        /// </param>
        /// <param name="eventArgs">
        /// Containing the new value.
        /// </param>
        protected virtual void RowsBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            // A sender that is not an IParameter is ignored, and the change goes ahead without any
            // check.
            if (parameter == null)
            {
                return;
            }

            // Only a change of the value itself is checked; every other part of the parameter
            // passes through unchanged.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    {
                        // The new value arrives as an object and is unboxed to int here, so
                        // NewValue has to hold a boxed int for Value changes.
                        int newValue = (int)eventArgs.NewValue;
                        // While ChangingSurfaceSurface is true, a surface rebuild or switch is
                        // setting the grid size itself, so all limit checks below are skipped and
                        // the change is allowed straight away.
                        bool allowsChanging = model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean;

                        if (false == allowsChanging)
                        {
                            // The ANSI checks come first; each failing case leaves through break,
                            // which exits the switch, so the later checks and the confirmation
                            // never run.
                            if (SIStandard.ANSIs12_2 == (SIStandard)setupParameters["Standard"].Value) //  if Standard == ANSI
                            {
                                // With ANSI, an even surface number is refused silently, with no
                                // message. The Box layout built in
                                // TotalSurfaceTypeAfterChangeHandler places the named ANSI
                                // surfaces at the odd numbers 1, 3, 5, 7 and 9.
                                if ((setupParameters["SurfaceNumber"].ValueInt32 % 2) == 0)
                                {
                                    eventArgs.Fail = true;
                                    break;
                                }

                                // When DoubleNoOf is Rows, the twin surface gets twice the row
                                // count, so the doubled count must stay within 14. For example, 7
                                // rows gives 14 and is accepted, while 8 rows gives 16 and is
                                // refused with the TooManyRows warning.
                                if ((DoubleWhat)setupParameters["DoubleNoOf"].Value == DoubleWhat.Rows)
                                {
                                    if (newValue * 2 > 14)
                                    {
                                        model.QueryUser(
                                            model.Localization.GetString(
                                            model.Localization.GetString("GUI.Warning.TooManyRows")
                                            ),
                                            PopUpButtons.Ok,
                                            PopUpSeverity.Warning);
                                        eventArgs.Fail = true;
                                        break;
                                    }
                                }
                            }

                            // The new value is compared with the stored Rows value. Growing is
                            // always allowed. Shrinking is allowed only when RowsCanBeDeleted
                            // accepts the new count. An equal value leaves allowsChanging false,
                            // so it reaches the DeleteRows warning below.
                            int currentRows = setupParameters["Rows"].ValueInt32;
                            if (newValue > currentRows)
                            {
                                allowsChanging = true;
                            }
                            else if (newValue < currentRows)
                            {
                                allowsChanging = TotalSurface.RowsCanBeDeleted(newValue);
                            }
                        }

                        // This point is reached with allowsChanging false only when the flag was
                        // off and the size checks refused the change; the user is warned and the
                        // change fails.
                        if (false == allowsChanging)
                        {
                            model.QueryUser(
                                model.Localization.GetString(
                                    model.Localization.GetString("GUI.Warning.DeleteRows")
                                ),
                                PopUpButtons.Ok,
                                PopUpSeverity.Warning);
                            eventArgs.Fail = true;
                            break;
                        }
                                                
                        bool wasChanged;

                        // ConfirmChangeSurface returning false means the user declined, so the
                        // change fails. wasChanged picks which follow-up runs when it returns
                        // true.
                        if (ConfirmChangeSurface(out wasChanged))
                        {
                            if (wasChanged)
                            {
                                // ActionsBeforeChange runs here, and the matching
                                // ActionsAfterChange then runs in RowsAfterChangeHandler, because
                                // the counter is left as it is.
                                ActionsBeforeChange();
                            }
                            else
                            {
                                // No before-actions ran, so the counter is raised.
                                // RowsAfterChangeHandler sees a non-zero count, decrements it and
                                // skips ActionsAfterChange, which keeps the before and after
                                // actions paired.
                                DontStopStartMeasurement += 1;
                            }
                        }
                        else
                        {
                            eventArgs.Fail = true;
                        }

                        break;
                    }
                default:
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Handles the change of the Columns parameter. Changing this parameter
        /// normally means that the current surface has to be replaced by
        /// another (possibly -new- one).
        /// </summary>
        /// <param name="sender">
        /// The IParameter that wants to change.
        /// </param>
        /// <param name="eventArgs">
        /// Containing the new value.
        /// </param>
        protected virtual void ColumnsBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            // This handler mirrors RowsBeforeChangeHandler, with columns in place of rows; a
            // sender that is not an IParameter is ignored.
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    {
                        int newValue = (int)eventArgs.NewValue;
                        // When a surface rebuild or switch sets this flag, the column checks below
                        // are bypassed and the change is accepted.
                        bool allowsChanging = model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean;

                        if (false == allowsChanging)
                        {
                            if (SIStandard.ANSIs12_2 == (SIStandard)setupParameters["Standard"].Value) //  if Standard == ANSI
                            {
                                // In ANSI mode the change is refused silently while an even
                                // surface number is selected, matching the row check.
                                if ((setupParameters["SurfaceNumber"].ValueInt32 % 2) == 0)
                                {
                                    eventArgs.Fail = true;
                                    break;
                                }

                                // Only when columns are the doubled dimension does the twin need
                                // newValue * 2 columns, and that must not exceed 14. For example,
                                // 8 columns would give 16 and is refused.
                                if (DoubleWhat.Columns == (DoubleWhat)setupParameters["DoubleNoOf"].Value)
                                {
                                    if (newValue * 2 > 14)
                                    {
                                        model.QueryUser(
                                            model.Localization.GetString(
                                                model.Localization.GetString("GUI.Warning.TooManyCols")
                                            ),
                                            PopUpButtons.Ok,
                                            PopUpSeverity.Warning);
                                        eventArgs.Fail = true;
                                        break;
                                    }
                                }
                            }

                            // Adding columns is accepted outright. Removing them depends on
                            // ColumnsCanBeDeleted for the new count. An equal count keeps
                            // allowsChanging false and ends in the DeleteColumns warning.
                            int currentCols = setupParameters["Columns"].ValueInt32;
                            if (newValue > currentCols)
                            {
                                allowsChanging = true;
                            }
                            else if (newValue < currentCols)
                            {
                                allowsChanging = TotalSurface.ColumnsCanBeDeleted(newValue);
                            }
                        }

                        if (false == allowsChanging)
                        {
                            model.QueryUser(
                                model.Localization.GetString(
                                model.Localization.GetString("GUI.Warning.DeleteColumns")
                                ),
                                PopUpButtons.Ok,
                                PopUpSeverity.Warning);
                            eventArgs.Fail = true;
                            break;
                        }

                        bool wasChanged;

                        // Declining the confirmation fails the change. On acceptance, either the
                        // before-actions run or the counter is raised, so that
                        // ColumnsAfterChangeHandler skips its after-actions once.
                        if (ConfirmChangeSurface(out wasChanged))
                        {
                            if (wasChanged)
                            {
                                ActionsBeforeChange();
                            }
                            else
                            {
                                DontStopStartMeasurement += 1;
                            }
                        }
                        else
                        {
                            eventArgs.Fail = true;
                        }

                        break;
                    }
                default:
                {
                    break;
                }
            }
        }
       
        /// <summary>
        /// Handles the change of the StopMode parameter. Should be overridden
        /// for adding handling to the backend.
        /// </summary>
        /// <param name="sender">
        /// The IParameter that wants to change.
        /// </param>
        /// <param name="eventArgs">
        /// Containing the new value.
        /// </param>
        protected virtual void StopModeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
        }
        
        /// <summary>
        /// Handles the change of the PresetTimespan parameter. Changing this
        /// parameter normally means that the class that manages them is
        /// notified.  Should be overridden for adding handling to the backend.
        /// </summary>
        /// <param name="sender">
        /// The IParameter that wants to change.
        /// </param>
        /// <param name="eventArgs">
        /// Containing the new value.
        /// </param>
        protected virtual void PresetTimespanBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
        }

        /// <summary>
        /// Handles the change of the RangeSetting parameter. Changing this
        /// parameter normally means that it should be sent to the instrument.
        /// </summary>
        /// <param name="sender">
        /// The IParameter that wants to change.
        /// </param>
        /// <param name="eventArgs">
        /// Containing the new value.
        /// </param>
        protected virtual void RangeSettingBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            // Both an explicit value change and an undefined change are checked here, unlike the
            // grid-size handlers, which check only Value.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    // The range setting may only change while ChannelUsed is Channel1; any other
                    // channel refuses it with no message, and break leaves the switch before the
                    // confirmation.
                    if ((ChannelUsed)setupParameters["ChannelUsed"].Value != ChannelUsed.Channel1)
                    {
                        eventArgs.Fail = true;
                        break;
                    }
                    // With channel 1 in use, the user still has to confirm a setup change.
                    // Declining fails the change; accepting runs ActionsBeforeChange.
                    if (ConfirmChange(ConfirmedChange.Setup))
                    {
                        ActionsBeforeChange();
                    }
                    else
                    {
                        eventArgs.Fail = true;
                    }

                    break;
                default:
                    {
                        break;
                    }
            }
        }
        
        /// <summary>
        /// Handles the change of the Spacer parameter. Should be overridden
        /// for adding handling to the backend.
        /// </summary>
        /// <param name="sender">
        /// The IParameter that wants to change.
        /// </param>
        /// <param name="eventArgs">
        /// Containing the new value.
        /// </param>
        protected virtual void SpacerBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            // Value and Undefined changes both ask for setup confirmation; other parts of the
            // parameter are not checked.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    {
                        // On confirmation ActionsBeforeChange runs, and no counter is touched, so
                        // the after-change side is expected to run its own actions.
                        if (ConfirmChange(ConfirmedChange.Setup))
                        {
                            ActionsBeforeChange();
                        }
                        else
                        {
                            eventArgs.Fail = true;
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        
        /// <summary>
        /// Handles the change of the AmbientTemperature parameter. Should be
        /// overridden for adding handling to the backend.
        /// </summary>
        /// <param name="sender">
        /// The IParameter that wants to change.
        /// </param>
        /// <param name="eventArgs">
        /// Containing the new value.
        /// </param>
        protected virtual void AmbientTemperatureBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            // The same confirm-or-fail pattern as the Spacer handler; an undefined change also
            // triggers the confirmation.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    {
                        // If the user refuses the setup change, Fail keeps the old ambient
                        // temperature.
                        if (ConfirmChange(ConfirmedChange.Setup))
                        {
                            ActionsBeforeChange();
                        }
                        else
                        {
                            eventArgs.Fail = true;
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        
        /// <summary>
        /// Handles the change of the AmbientPressure parameter. Should be
        /// overridden for adding handling to the backend.
        /// </summary>
        /// <param name="sender">
        /// The IParameter that wants to change.
        /// </param>
        /// <param name="eventArgs">
        /// Containing the new value.
        /// </param>
        protected virtual void AmbientPressureBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            // Handles Value and Undefined parts alike, with a setup confirmation before the new
            // pressure is accepted.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    {
                        // A refused confirmation fails the change, so the pressure keeps its
                        // current value.
                        if (ConfirmChange(ConfirmedChange.Setup))
                        {
                            ActionsBeforeChange();
                        }
                        else
                        {
                            eventArgs.Fail = true;
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        
        /// <summary>
        /// Handles the change of the PeakFreqWeight parameter. Should be
        /// overridden for adding handling to the backend.
        /// </summary>
        /// <param name="sender">
        /// The IParameter that wants to change.
        /// </param>
        /// <param name="eventArgs">
        /// Containing the new value.
        /// </param>
        protected virtual void PeakFreqWeightBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            // Unlike the ambient handlers, only a Value change is confirmed here; an undefined
            // change passes without asking.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    {
                        // A confirmed change runs ActionsBeforeChange; a declined one sets Fail.
                        if (ConfirmChange(ConfirmedChange.Setup))
                        {
                            ActionsBeforeChange();
                        }
                        else
                        {
                            eventArgs.Fail = true;
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Handles the change of the SITask parameter. Should be overriden for
        /// adding handling for the different SITasks.
        /// </summary>
        /// <param name="sender">
        /// The IParameter that wants to change.
        /// </param>
        /// <param name="eventArgs">
        /// Containing the new value.
        /// </param>
        protected virtual void SITaskBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            // Only Value changes of the task need confirmation; other parts pass unchecked.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    {
                        // A refusal fails the task change; acceptance runs the shared
                        // before-change actions.
                        if (ConfirmChange(ConfirmedChange.Setup))
                        {
                            ActionsBeforeChange();
                        }
                        else
                        {
                            eventArgs.Fail = true;
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Handles the change of the Standard parameter. Should be overriden for
        /// adding handling mods to switch from ISO to ANSI and vice versa.
        /// </summary>
        /// <param name="sender">
        /// The IParameter that wants to change.
        /// </param>
        /// <param name="eventArgs">
        /// Containing the new value.
        /// </param>
        protected virtual void SIStandardBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            // Only a change of the value is confirmed; other parts of the Standard parameter pass.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    {
                        if (ConfirmChange(ConfirmedChange.Setup))
                        {
                            // In a before-change handler the parameter still holds its current
                            // value, so this records the standard being left; the new one is in
                            // eventArgs.NewValue. It is stored only after the user confirms.
                            oldStandard = (SIStandard)parameter.Value;
                            ActionsBeforeChange();
                        }
                        else
                        {
                            eventArgs.Fail = true;
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        
        /// <summary>
        /// Handles the change of the GeneratorHigherFrequency parameter.
        /// Changing this parameter normally means that it should be sent to
        /// the instrument.
        /// </summary>
        /// <param name="sender">
        /// The IParameter that wants to change.
        /// </param>
        /// <param name="eventArgs">
        /// Containing the new value.
        /// </param>
        protected virtual void GeneratorHigherFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            // A Value change of the higher generator frequency needs setup confirmation; other
            // parts pass.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    {
                        // If the user declines, Fail keeps the current frequency; otherwise
                        // ActionsBeforeChange runs.
                        if (ConfirmChange(ConfirmedChange.Setup))
                        {
                            ActionsBeforeChange();
                        }
                        else
                        {
                            eventArgs.Fail = true;
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        
        /// <summary>
        /// Handles the change of the GeneratorLowerFrequency parameter.
        /// Changing this parameter normally means that it should be sent to
        /// the instrument.
        /// </summary>
        /// <param name="sender">
        /// The IParameter that wants to change.
        /// </param>
        /// <param name="eventArgs">
        /// Containing the new value.
        /// </param>
        protected virtual void GeneratorLowerFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            // Same confirmation rule as the higher frequency: only Value changes are checked.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    {
                        // The user's answer decides between running the before-change actions and
                        // failing the change.
                        if (ConfirmChange(ConfirmedChange.Setup))
                        {
                            ActionsBeforeChange();
                        }
                        else
                        {
                            eventArgs.Fail = true;
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Handles the change of the NoiseType parameter. Changing this
        /// parameter normally means that it should be sent to the instrument.
        /// </summary>
        /// <param name="sender">
        /// The IParameter that wants to change.
        /// </param>
        /// <param name="eventArgs">
        /// Containing the new value.
        /// </param>
        protected virtual void NoiseTypeBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            // Only a Value change of the noise type is confirmed; other parts are accepted without
            // a prompt.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    {
                        // A declined setup confirmation fails the change to the noise type.
                        if (ConfirmChange(ConfirmedChange.Setup))
                        {
                            ActionsBeforeChange();
                        }
                        else
                        {
                            eventArgs.Fail = true;
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        
        /// <summary>
        /// Handles the change of the NoiseLevel parameter. Changing this
        /// parameter normally means that it should be sent to the instrument.
        /// </summary>
        /// <param name="sender">
        /// The IParameter that wants to change.
        /// </param>
        /// <param name="eventArgs">
        /// Containing the new value.
        /// </param>
        protected virtual void NoiseLevelBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            // A Value change of the noise level goes through the same setup confirmation; other
            // parts pass.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    {
                        // A confirmed change runs ActionsBeforeChange, and a declined one sets
                        // Fail.
                        if (ConfirmChange(ConfirmedChange.Setup))
                        {
                            ActionsBeforeChange();
                        }
                        else
                        {
                            eventArgs.Fail = true;
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Handles the change of the TotalSurfaceType parameter. Should be
        /// overridden for adding handling on the backend.
        /// </summary>
        /// <param name="sender">
        /// The IParameter that wants to change.
        /// </param>
        /// <param name="eventArgs">
        /// Containing the new values.
        /// </param>
        protected virtual void TotalSurfaceTypeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            // An undefined change only updates whether NumberOfSurfaces can be edited. A Value
            // change also rebuilds the whole surface set.
            switch (eventArgs.Part)
            {
                case ParameterChange.Undefined:
                    {
                        // NumberOfSurfaces is editable only for the Custom type; Box has its
                        // layout fixed by the code below.
                        model.SetupParameters["NumberOfSurfaces"].Enabled =
                            (TotalSurfaceType)parameter.Value == TotalSurfaceType.Custom;
                        break;
                    }

                case ParameterChange.Value:
                    {
                        // The rebuild runs only when no other rebuild or surface switch is in
                        // progress. The flag is set first so that Rows, Columns and surface
                        // handlers fired during the rebuild skip their checks and geometry edits.
                        if (false == model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean)
                        {
                            model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean = true;

                            SIStandard standard = (SIStandard)model.SetupParameters["Standard"].Value;
                            // The count is read once before removal starts, and surfaces are
                            // removed from that number down to 1, so every existing surface is
                            // cleared before the new set is added.
                            int count = TotalSurface.NumberOfSurfaces;
                            for (int i = count; i > 0; --i)
                            {
                                TotalSurface.RemoveSurface(i);
                            }

                            if ((TotalSurfaceType)parameter.Value == TotalSurfaceType.Custom)
                            {
                                // The localized plane name gets the number 1 appended by string
                                // concatenation. Custom starts with that single surface, added as
                                // one surface outside ANSI or through AddSurfaces under ANSI.
                                string planeString =
                                    model.Localization.GetString("GUI.SI.Plane") + 1;
                                if (SIStandard.ANSIs12_2 != standard)
                                {
                                    TotalSurface.AddSurface(1, planeString);
                                }
                                else
                                {
                                    TotalSurface.AddSurfaces(1, planeString);
                                }
                            }

                            if ((TotalSurfaceType)parameter.Value == TotalSurfaceType.Box)
                            {
                                // Box creates five named faces. Outside ANSI they are numbered 1
                                // to 5 in the order Front, Left, Back, Right, Top; under ANSI the
                                // same faces use the odd numbers 1, 3, 5, 7 and 9.
                                string planeString = "";

                                if (SIStandard.ANSIs12_2 != standard)
                                {
                                    // Loop index 0 to 4 picks the face name, and the surface
                                    // number is i + 1, so Front is 1 and Top is 5.
                                    for (int i = 0; i < 5; ++i)
                                    {
                                        switch (i)
                                        {
                                            case 0:
                                                planeString = model.Localization.GetString("GUI.SI.Front");
                                                break;
                                            case 1:
                                                planeString = model.Localization.GetString("GUI.SI.Left");
                                                break;
                                            case 2:
                                                planeString = model.Localization.GetString("GUI.SI.Back");
                                                break;
                                            case 3:
                                                planeString = model.Localization.GetString("GUI.SI.Right");
                                                break;
                                            case 4:
                                                planeString = model.Localization.GetString("GUI.SI.Top");
                                                break;
                                        } //  switch
                                        TotalSurface.AddSurface(i + 1, planeString);
                                    } //  for
                                }
                                else //  if standard == SIStandard.ANSIs12_2
                                {
                                    // The index steps by 2 from 1 to 9, so Front is 1, Left 3,
                                    // Back 5, Right 7 and Top 9. The handlers below look up each
                                    // face's twin at its surface number plus one.
                                    for (int i = 1; i < 10; i += 2)
                                    {
                                        switch (i)
                                        {
                                            case 1:
                                                planeString = model.Localization.GetString("GUI.SI.Front");
                                                break;
                                            case 3:
                                                planeString = model.Localization.GetString("GUI.SI.Left");
                                                break;
                                            case 5:
                                                planeString = model.Localization.GetString("GUI.SI.Back");
                                                break;
                                            case 7:
                                                planeString = model.Localization.GetString("GUI.SI.Right");
                                                break;
                                            case 9:
                                                planeString = model.Localization.GetString("GUI.SI.Top");
                                                break;
                                        } //  switch
                                        TotalSurface.AddSurfaces(i, planeString);
                                    }
                                }
                            }

                            // With the surfaces in place, the type is recorded and surface 1 is
                            // selected. Save runs before LoadData, so the reload reads the newly
                            // saved layout.
                            TotalSurface.Type = (TotalSurfaceType)parameter.Value;
                            TotalSurface.SelectedSurface = 1;
                            TotalSurface.Save();
                            TotalSurface.LoadData();

                            // Clearing the flag here ends the rebuild; it was false on entry,
                            // because this block runs only in that case.
                            model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean = false;
                        }
                        // This runs even when a rebuild was already in progress and this block was
                        // skipped, so editability always follows the current type.
                        model.SetupParameters["NumberOfSurfaces"].Enabled =
                            (TotalSurfaceType)parameter.Value == TotalSurfaceType.Custom;

                        // The after-change actions and the dirty mark follow every Value change of
                        // the type, including one made during another rebuild.
                        ActionsAfterChange();
                        if ((int)ParameterChange.Value == (int)eventArgs.Part)
                        {
                            systemParameters["TemplateDirty"].SetValue(true);
                        }

                        break;
                    }

                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Handles the change of the Rows in a surface.
        /// </summary>
        /// <param name="sender">
        /// The IParameter that had changed.
        /// </param>
        /// <param name="eventArgs">
        /// Containing the new Rows.
        /// </param>
        protected virtual void RowsAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                // Value and Undefined parts are both applied to the current surface; other parts
                // are ignored.
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    {
                        // There may be no TotalSurface or no current surface; then no geometry is
                        // changed, but the counter and after-change logic below still run.
                        ISurfaceManager currentSurface = (null != TotalSurface)? TotalSurface.CurrentSurface : null;
                        if (null != currentSurface)
                        {
                            int newRows = parameter.ValueInt32;

                            // Geometry is updated only outside a rebuild or switch, because those
                            // set the row count through the surface model themselves.
                            if (false == model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean)
                            {
                                // The cursor is parked at (0,0) before resizing, so it never
                                // points past the grid while the rows change. It is restored only
                                // if it still fits. For example, a cursor on row 5 is kept for 6
                                // rows but stays at (0,0) for 4 rows, since 5 < 4 is false.
                                IGridCoordinates cursor = currentSurface.CurrentSegment;
                                IGridCoordinates zero = new GridCoordinates(0, 0);
                                currentSurface.CurrentSegment = zero;
                                currentSurface.Rows = newRows;
                                if (cursor.Row < newRows)
                                {
                                    currentSurface.CurrentSegment = cursor;
                                }
                                // The surface info is saved after the cursor is settled, so the
                                // stored state has both the new size and a valid cursor.
                                currentSurface.SaveSurfaceInfo();

                                //  assuming the twin if ANSI
                                if (SIStandard.ANSIs12_2 == (SIStandard)setupParameters["Standard"].Value)
                                {
                                    // Under ANSI, TwinSurface(0) is treated as the current
                                    // surface's twin and goes through the same park, resize and
                                    // restore steps.
                                    IANSISurfaceManager twin = TotalSurface.TwinSurface(0);
                                    cursor = twin.CurrentSegment;
                                    twin.CurrentSegment = zero;

                                    //  rows or columns have been doubled.
                                    if ((DoubleWhat)setupParameters["DoubleNoOf"].Value == DoubleWhat.Rows)
                                    {
                                        // When rows are the doubled dimension, the twin gets twice
                                        // the rows. For example, 6 rows on the surface means 12 on
                                        // the twin, and the twin cursor's row is then checked
                                        // against 12.
                                        newRows *= 2;
                                    }
                                    twin.Rows = newRows;
                                    if (cursor.Row < newRows)
                                    {
                                        // The twin cursor is restored through its coordinate
                                        // index, not by assigning the saved coordinates back as
                                        // for the main surface.
                                        twin.Cursor2Index(cursor.Coordinate);
                                    }
                                    twin.SaveSurfaceInfo();
                                }
                            }
                            // SegmentHeight is copied from the surface even during a rebuild, so
                            // the setup parameter reflects the current segment height.
                            setupParameters["SegmentHeight"].ValueSingle = currentSurface.SegmentHeight;

                            if ((int)ParameterChange.Value == (int)eventArgs.Part)
                            {
                                systemParameters["TemplateDirty"].SetValue(true);
                            }
                        }


                        // A zero counter means the matching before-change ran ActionsBeforeChange,
                        // so ActionsAfterChange runs now. A non-zero counter was raised by
                        // RowsBeforeChangeHandler; it is consumed here instead.
                        if (0 == DontStopStartMeasurement)
                        {
                            ActionsAfterChange();
                            // Values are recalculated only outside a rebuild and with both a
                            // project and a current surface. The order goes from segment values to
                            // the surface values to all surfaces, then refreshes the display from
                            // the project.
                            if (false == model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean &&
                                null != model.CurrentProject &&
                                null != currentSurface)
                            {
                                TotalSurface.RecalculateSegmentValues();
                                TotalSurface.RecalculateSurfaceValues();
                                TotalSurface.RecalculateAllSurfaces();
                                ((SIModel)templateModel).UpdateDisplayFromCurrentProject();
                            }
                        }
                        else
                        {
                            DontStopStartMeasurement--;
                        }

                        break;
                    }

                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Handles the change of the Columns in a surface.
        /// </summary>
        /// <param name="sender">
        /// The IParameter that had changed.
        /// </param>
        /// <param name="eventArgs">
        /// Containing the new Rows.
        /// </param>
        protected virtual void ColumnsAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                // Same flow as RowsAfterChangeHandler, with columns and SegmentWidth in place of
                // rows and SegmentHeight.
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    {
                        ISurfaceManager currentSurface = (null != TotalSurface)? TotalSurface.CurrentSurface : null;
                        if (null != currentSurface)
                        {
                            int newCols = parameter.ValueInt32;


                            // Outside a rebuild or switch, the column count is written to the
                            // surface. The cursor is parked at (0,0) during the resize and put
                            // back only when its column is below the new count.
                            if (false == model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean)
                            {
                                IGridCoordinates cursor = currentSurface.CurrentSegment;
                                IGridCoordinates zero = new GridCoordinates(0, 0);
                                currentSurface.CurrentSegment = zero;
                                currentSurface.Columns = newCols;
                                if (cursor.Column < newCols)
                                {
                                    currentSurface.CurrentSegment = cursor;
                                }
                                currentSurface.SaveSurfaceInfo();

                                //  assuming the twin if ANSI
                                if (SIStandard.ANSIs12_2 == (SIStandard)setupParameters["Standard"].Value)
                                {
                                    // Under ANSI the twin is resized as well. When columns are
                                    // doubled it gets twice the count, for example 5 columns
                                    // giving 10, and its cursor is restored by index only if its
                                    // column is still inside.
                                    IANSISurfaceManager twin = TotalSurface.TwinSurface(0);
                                    cursor = twin.CurrentSegment;
                                    twin.CurrentSegment = zero;

                                    //  rows or columns have been doubled.
                                    if (DoubleWhat.Columns == (DoubleWhat)setupParameters["DoubleNoOf"].Value)
                                    {
                                        newCols *= 2;
                                    }
                                    twin.Columns = newCols;
                                    if (cursor.Column < newCols)
                                    {
                                        twin.Cursor2Index(cursor.Coordinate);
                                    }
                                    twin.SaveSurfaceInfo();
                                }
                            }
                            // The segment width is copied to the setup parameter whether or not
                            // the geometry was changed here.
                            setupParameters["SegmentWidth"].ValueSingle = currentSurface.SegmentWidth;
                            if ((int)ParameterChange.Value == (int)eventArgs.Part)
                            {
                                systemParameters["TemplateDirty"].SetValue(true);
                            }
                        }
                        // A zero counter runs ActionsAfterChange and, outside a rebuild with a
                        // project and surface, recalculates and redraws. Otherwise the count
                        // raised in ColumnsBeforeChangeHandler is consumed.
                        if (0 == DontStopStartMeasurement)
                        {
                            ActionsAfterChange();
                            if (false == model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean &&
                                null != model.CurrentProject &&  
                                null != currentSurface)
                            {
                                TotalSurface.RecalculateSegmentValues();
                                TotalSurface.RecalculateSurfaceValues();
                                TotalSurface.RecalculateAllSurfaces();
                                ((SIModel)templateModel).UpdateDisplayFromCurrentProject();
                            }
                        }
                        else
                        {
                            DontStopStartMeasurement--;
                        }
                        break;
                    }

                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Handle the change of the measure surface direction after
        /// the parameter has changed.
        /// </summary>
        /// <param name="sender">
        /// The IParameter that had changed.
        /// </param>
        /// <param name="eventArgs">
        /// Containing the new Horizontal of Vertical value of SegmentOrder.
        /// </param>
        protected virtual void SegmentOrderAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    {
                        // Without a total or current surface, nothing is set, but the non-critical
                        // change is still reported below.
                        if (null != TotalSurface && null != TotalSurface.CurrentSurface)
                        {
                            // The order is applied to both the total surface and the current
                            // surface's step pattern.
                            TotalSurface.SegmentOrder = (SegmentOrder)parameter.Value;
                            TotalSurface.CurrentSurface.StepPattern = (SegmentOrder)parameter.Value;
                            // With no segment recordings yet, the cursor moves to the first
                            // segment of the new order. Otherwise it is placed back at the
                            // GridCursor index, so the measured position is kept.
                            if (0 == TotalSurface.CurrentSurface.SegmentRecordings)
                            {
                                TotalSurface.CurrentSurface.CurrentSegment = TotalSurface.CurrentSurface.FirstSegment;
                            }
                            else
                            {
                                TotalSurface.CurrentSurface.Cursor2Index(setupParameters["GridCursor"].ValueInt32);
                            }
                        }
                        SetupParameterNotCriticalChanged(true);
                        break;
                    }
                // A change of the allowed values only reports a non-critical change; other parts
                // than these three are ignored, as there is no default branch.
                case ParameterChange.ValueDomain:
                    {
                        SetupParameterNotCriticalChanged(true);
                        break;
                    }
            }
        }

        /// <summary>
        /// Handles the change in surface height.
        /// </summary>
        /// <param name="sender">
        /// The IParameter that had changed.
        /// </param>
        /// <param name="eventArgs">
        /// Containing the new surface height.
        /// </param>
        protected virtual void SurfaceHeightAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    {
                        // The height is applied only when a current surface exists; otherwise only
                        // the counter and after-change logic run.
                        ISurfaceManager currentSurface = (null != TotalSurface)? TotalSurface.CurrentSurface : null;
                        if (null != currentSurface)
                        {
                            bool isANSI = (SIStandard)setupParameters["Standard"].Value == SIStandard.ANSIs12_2;
                            float newDim = parameter.ValueSingle;

                            // Outside a rebuild or switch, the new height goes to the current
                            // surface and, under ANSI, to its twin, and each is saved.
                            if (false == model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean)
                            {
                                currentSurface.SurfaceHeight = newDim;
                                currentSurface.SaveSurfaceInfo();

                                if (isANSI)
                                {
                                    IANSISurfaceManager twin = TotalSurface.TwinSurface(0);
                                    twin.SurfaceHeight = newDim;
                                    twin.SaveSurfaceInfo();
                                }

                                // For a Box, the other faces are updated too. The numbers match
                                // the Box layout: outside ANSI the side faces are 1 to 4 and the
                                // top is 5; under ANSI they are 1, 3, 5, 7 and the top is 9.
                                if (TotalSurfaceType.Box == (TotalSurfaceType)setupParameters["TotalSurfaceType"].Value)
                                {
                                    int begin = 1;
                                    int topindex = (isANSI) ? 3 : 2;
                                    int continuesAfterTop = (isANSI) ? 7 : 4;
                                    int end = (isANSI) ? 9 : 5;
                                    int step = (isANSI) ? 2 : 1;
                                    int current = TotalSurface.SelectedSurface;
                                    ISurfaceManager task = null;

                                    // When the selected surface number is below the top number,
                                    // the loop visits the side faces. Outside ANSI it visits 1 to
                                    // 4, skipping the selected one; under ANSI it visits 1, 3, 5
                                    // and 7, and each face's twin is fetched at its number plus
                                    // one, for example 3 and 4.
                                    if (end > current)
                                    {
                                        for (int i = begin; i < end; i += step)
                                        {
                                            if (i != current)
                                            {
                                                task = TotalSurface.Surface(i);
                                                task.SurfaceHeight = newDim;
                                                task.SaveSurfaceInfo();
                                                if (isANSI)
                                                {
                                                    int twinIndex = 1 + task.SurfaceNumber;
                                                    IANSISurfaceManager twin =
                                                        (IANSISurfaceManager)TotalSurface.Surface(twinIndex);
                                                    twin.SurfaceHeight = newDim;
                                                    twin.SaveSurfaceInfo();
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        for (int i = topindex; i > 0; i = (i == topindex) ? continuesAfterTop : 0)
                                        {
                                            task = TotalSurface.Surface(i);
                                            task.SurfaceWidth = newDim;
                                            task.SaveSurfaceInfo();
                                            if (isANSI)
                                            {
                                                int twinIndex = 1 + task.SurfaceNumber;
                                                IANSISurfaceManager twin =
                                                    (IANSISurfaceManager)TotalSurface.Surface(twinIndex);
                                                twin.SurfaceWidth = newDim;
                                                twin.SaveSurfaceInfo();
                                            }
                                        }
                                    }
                                    task = null;
                                    TotalSurface.Surface(current);
                                }

                            }
                            // SegmentHeight is refreshed from the current surface after any height
                            // change.
                            setupParameters["SegmentHeight"].ValueSingle = currentSurface.SegmentHeight;
                            if ((int)ParameterChange.Value == (int)eventArgs.Part)
                            {
                                systemParameters["TemplateDirty"].SetValue(true);
                            }
                        }
                        // The counter decides whether ActionsAfterChange and the recalculation run
                        // now or whether one pending skip is consumed.
                        if (0 == DontStopStartMeasurement)
                        {
                            ActionsAfterChange();
                            if (false == model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean &&
                                null != model.CurrentProject &&  
                                null != currentSurface)
                            {
                                TotalSurface.RecalculateSegmentValues();
                                TotalSurface.RecalculateSurfaceValues();
                                TotalSurface.RecalculateAllSurfaces();
                                ((SIModel)templateModel).UpdateDisplayFromCurrentProject();
                            }
                        }
                        else
                        {
                            DontStopStartMeasurement--;
                        }
                        break;
                    }

                default:
                    {
                        break;
                    }
            }
        }


        /// <summary>
        /// Handles the change of the SurfaceNumber parameter by calling
        /// the SetCurrentSurface in charge of handling this change.
        /// </summary>
        /// <param name="sender">
        /// The IParameter that had changed.
        /// </param>
        /// <param name="eventArgs">
        /// Containing the new value.
        /// </param>
        protected virtual void SurfaceNumberAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;

            if (parameter == null)
            {
                return;
            }

            // Only changes that arrive while the parameter is validating are handled; all others
            // return at once.
            if (false == parameter.Validating)
            {
                return;
            }

            switch (eventArgs.Part)
            {
                case ParameterChange.Defaulted:
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    {
                        // Init is forced to true for the duration of the switch and restored
                        // afterwards, so its earlier value is preserved.
                        bool wasInit = this.Init;
                        this.Init = true;

                        SegmentState prevState = SegmentState.None;
                        bool prePause = false;

                        // When measurements are supported and paused, the state of the segment
                        // under the current GridCursor is captured. This has to happen before
                        // GridCursor is reset to 0 below, or the wrong segment would be read.
                        if (measurementsSupported && stateMachine.Pause)
                        {
                            prePause = true;
                            if (null != TotalSurface && null != TotalSurface.CurrentSurface)
                            {
                                prevState = TotalSurface.CurrentSurface.SegmentInfo(model.SetupParameters["GridCursor"].ValueInt32).State;
                            }
                        }

                        // The cursor is reset, and ChangingSurfaceSurface is set for the switch,
                        // so that the Rows, Columns and height handlers fired by it skip their
                        // checks and edits. The earlier flag value is kept for restoring.
                        setupParameters["GridCursor"].Value = 0;
                        bool wasChanging = model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean;
                        model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean = true;

                        int newVal = parameter.ValueInt32;
                        // Only Value and Defaulted changes actually select, save and load the new
                        // surface. An undefined change keeps the current surface but still runs
                        // the rest.
                        if (ParameterChange.Value == eventArgs.Part ||
                            ParameterChange.Defaulted == eventArgs.Part)
                        {
                            TotalSurface.SelectedSurface = newVal;
                            TotalSurface.Save();
                            SetCurrentSurface(newVal);
                            if ((int)ParameterChange.Value == (int)eventArgs.Part)
                            {
                                systemParameters["TemplateDirty"].SetValue(true);
                            }
                        }
                        this.Init = wasInit;
                        // RowsColsLocalName runs with the new surface number for every handled
                        // part, after Init is restored.
                        RowsColsLocalName(newVal);
                        // As in the other after-change handlers, a non-zero counter from a
                        // before-change that skipped its actions is consumed instead of running
                        // ActionsAfterChange.
                        if (0 == DontStopStartMeasurement)
                        {
                            ActionsAfterChange();
                        }
                        else
                        {
                            DontStopStartMeasurement--;
                        }
                        // With a project and a current surface, the values are recalculated. A
                        // paused measurement then reloads the display buffer from the pause and
                        // puts back the saved segment state; otherwise the display is refreshed
                        // from the project.
                        if (null != model.CurrentProject)
                        {
                            if (null != TotalSurface && null != TotalSurface.CurrentSurface)
                            {
                                TotalSurface.RecalculateSegmentValues();
                                TotalSurface.RecalculateSurfaceValues();
                                TotalSurface.RecalculateAllSurfaces();
                                if (prePause)
                                {
                                    ((SILeqDisplayBuffer)slowDisplayBuffer).UpdateParametersFromPause();
                                    TotalSurface.CurrentSurface.State = prevState;
                                }
                                else
                                {
                                    ((SIModel)templateModel).UpdateDisplayFromCurrentProject();
                                }
                            }
                        }
                        else if (prePause)
                        {
                            ((SILeqDisplayBuffer)slowDisplayBuffer).UpdateParametersFromPause();
                            if (null != TotalSurface && null != TotalSurface.CurrentSurface)
                            {
                                TotalSurface.CurrentSurface.State = prevState;
                            }
                        }

                        // The flag is restored to its value on entry, so a switch started during a
                        // rebuild does not end that rebuild early.
                        model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean = wasChanging;
                        if ((int)ParameterChange.Value == (int)eventArgs.Part)
                        {
                            systemParameters["TemplateDirty"].SetValue(true);
                        }

                        break;
                    }

                default:
                    {
                        break;
                    }
            }
        }

    }
}
