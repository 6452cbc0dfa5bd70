/*
 * Handles the segment and project side of the SI model: cursor stepping over excluded segments,
 * confirming system changes, loading and saving projects and setups, excluding and doubling
 * segments, clipboard edits, and resetting per-segment results. Project loading runs in a fixed
 * order: load the setup, convert and build the total surface from its path, restore the cursor
 * from GridCursor, recalculate segment, surface and total values, read temporal variability, widen
 * the surface-count domain, then refresh the display. Edits that change results (exclude, delete,
 * paste) save surface info where allowed, recalculate the edited surface and then all surfaces,
 * and finally store the total sound power back into the model. The ChangingSurfaceSurface setup
 * parameter is held true while surfaces are rebuilt or doubled and restored afterwards.
 */
using System;
using System.IO;

using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public partial class SIModel : BasicEnvModel, IBasicEnvTemplateModel
    {
        #region SI business logic

        /// <summary>
        /// Steps forward from the current segment until it reaches one that has no segment info or
        /// is not excluded, then moves the cursor there. The loop also stops when the candidate
        /// equals the starting coordinates, so if every other segment is excluded the cursor
        /// returns to its start, even when the start itself is excluded.
        /// </summary>
        public void GoToNextSegment()
        {
            IParameter siMode = model.SetupParameters["SegmentOrder"];
            // With manual segment order the cursor is left where it is and nothing is searched.
            if ((SegmentOrder)siMode.Value == SegmentOrder.Manual)
            {
                return;
            }

            // get current position
            IGridCoordinates currentSegment = totalSurface.CurrentSurface.CurrentSegment;

            bool segmentOk = false;
            IGridCoordinates nextSegment = null;
            ISegmentInfo nextSegmentInfo = null;

            // get the next existing segment
            do
            { 
                nextSegment = totalSurface.CurrentSurface.NextSegment(false); // don't update cursor
                // A null info means the segment has never been described, so it is accepted; only
                // an existing info flagged Excluded makes the loop continue.
                nextSegmentInfo = totalSurface.CurrentSurface.SegmentInfo(nextSegment.Row, nextSegment.Column);
                if (nextSegmentInfo == null) // if the infos doesn't exist, the only possibility is to accept the nextSegment
                {
                    segmentOk = true;
                }
                else
                {
                    if (!nextSegmentInfo.Excluded)
                    {
                        segmentOk = true;
                    }
                }

                // The full-round test only runs for rejected candidates. Example: cursor at (0,0),
                // with (0,1) and (0,2) excluded; the calls return (0,1) and (0,2), both rejected,
                // and then (0,0), which matches the start and ends the loop.
                if (!segmentOk && currentSegment.Row == nextSegment.Row && currentSegment.Column == nextSegment.Column)
                {
                    segmentOk = true; // we have made a full round
                }
            }
            while (!segmentOk);

            // The cursor changes only here, after the search, because the candidate lookups above
            // were made without moving it.
            totalSurface.CurrentSurface.SetCursorParameter(nextSegment.Row, nextSegment.Column);
        }

        /// <summary>
        /// Mirror of GoToNextSegment that walks backwards with PreviousSegment. The variables keep
        /// the "next" names but hold the previous candidate; acceptance and full-round rules are
        /// identical.
        /// </summary>
        public void GoToPreviousSegment()
        {
            IParameter siMode = model.SetupParameters["SegmentOrder"];
            if ((SegmentOrder)siMode.Value == SegmentOrder.Manual)
            {
                return;
            }

            // get current position
            IGridCoordinates currentSegment = totalSurface.CurrentSurface.CurrentSegment;

            bool segmentOk = false;
            IGridCoordinates nextSegment = null;
            ISegmentInfo nextSegmentInfo = null;

            // get the next excisting segment
            do
            {
                // Each candidate comes from PreviousSegment without moving the cursor, so the
                // cursor stays on the start segment until the final SetCursorParameter.
                nextSegment = totalSurface.CurrentSurface.PreviousSegment(false); // don't update cursor
                nextSegmentInfo = totalSurface.CurrentSurface.SegmentInfo(nextSegment.Row, nextSegment.Column);
                if (nextSegmentInfo == null) // if the infos doesn't exist, the only possibility is to accept the nextSegment
                {
                    segmentOk = true;
                }
                else
                {
                    if (!nextSegmentInfo.Excluded)
                    {
                        segmentOk = true;
                    }
                }

                if (!segmentOk && currentSegment.Row == nextSegment.Row && currentSegment.Column == nextSegment.Column)
                {
                    segmentOk = true; // we have made a full round
                }
            }
            while (!segmentOk);

            totalSurface.CurrentSurface.SetCursorParameter(nextSegment.Row, nextSegment.Column);
        }

        /// <summary>
        /// Returns whether the change may go ahead, mostly by asking the measurement machine.
        /// Without a machine every case answers false except CurrentDeviceRemoved and Setup, which
        /// always answer true. needsRestart is only ever set to true (for Template, Project or
        /// CurrentTransducer when the machine agrees) and is never cleared here, so callers must
        /// initialise it.
        /// </summary>
        public override bool ConfirmChange(ConfirmedChange change, ref bool needsRestart)
        {
            switch (change)
            {
                case ConfirmedChange.Template:
                case ConfirmedChange.Project:
                    // Like the cases below, these cases return false when there is no
                    // measurementMachine.
                    if (measurementMachine == null)
                    {
                        return false;
                    }
                    // The machine's answer is both the return value and the trigger for
                    // needsRestart.
                    bool rtMaxInputLevel = measurementMachine.ConfirmChange(change);
                    if (rtMaxInputLevel)
                    {
                        needsRestart = true;
                    }
                    return rtMaxInputLevel;
                case ConfirmedChange.CurrentDeviceRemoved:
                    return true;
                case ConfirmedChange.CurrentDevice:
                case ConfirmedChange.CurrentJob:
                case ConfirmedChange.AutoSuspend:
                    if (measurementMachine == null)
                    {
                        return false;
                    }

                    return measurementMachine.ConfirmChange(change);

                case ConfirmedChange.Save:
                    // Short-circuit order matters: a null machine is checked before ConfirmChange
                    // is called, and a refusal returns false before the saved-state check.
                    if (measurementMachine == null ||  !measurementMachine.ConfirmChange(change))
                    {
                        return false;
                    }
                    else
                    {
                        // Make sure we reevaluate my canStore condition
                        if (currentProjectIsSaved && ((MeasurementMachineSI)measurementMachine).CantStore)
                        {
                            ((PRIROLOR.BasicEnv.Application.Model)model).currentProjectIsSaved = false;
                            // Reached only for a saved project whose SI machine reports CantStore;
                            // the saved flag is cleared on the underlying Model before ResetSI
                            // runs.
                            MeasurementMachine.ResetSI();
                        }
                    }
                    return true;
                case ConfirmedChange.CurrentTransducer:
                    if (measurementMachine == null)
                    {
                        return false;
                    }
                    bool rtInputTransducer = measurementMachine.ConfirmChange(change);

                    if (rtInputTransducer)
                    {
                        // The restart flag is raised before the generator is stopped and the
                        // machine reinitialised, so it is already set even if those calls throw.
                        needsRestart = true;

                        // Make sure gen is off and we reevaluate 
                        this.Stop();
                        // Stop runs first so the measurement is halted before the machine is
                        // reinitialised with the new transducer.
                        measurementMachine.ReInitialize(false);
                    } 
                    return rtInputTransducer;

                case ConfirmedChange.DateTime:
                case ConfirmedChange.TimeZone:
                case ConfirmedChange.PowerOff:
                    if (measurementMachine == null)
                    {
                        return false;
                    }
                    return measurementMachine.ConfirmChange(change);
                // Setup changes are accepted without consulting the machine, even when none
                // exists.
                case ConfirmedChange.Setup:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// With no current project this does nothing; otherwise only the current surface is saved
        /// through the SI machine.
        /// </summary>
        public override void CloseProject()
        {
            if (model.CurrentProject != null)
            {
                MeasurementMachine.SaveCurrentSurface();
            }
        }

        /// <summary>
        /// Returns false when the project has no setup under SetupName or no surface path; a null
        /// project throws instead. Both the setup and the surface must be loaded before the cursor,
        /// recalculations and display refresh, because those read values that LoadSetup and
        /// CreateTotalSurface just produced.
        /// </summary>
        public override bool LoadFromProject(IPersistentDataProject project, bool loadTransducer)
        {
            if (project == null)
            {
                throw new InvalidOperationException("BasicEnvModel.LoadFromProject - a project must be specified");
            }

            IStorageFolder storageFolder = project.StorageFolder;

            // Load project setup parameters !
            IStorageSetup storageSetup = storageFolder.GetSetup(SetupName);
            if (storageSetup == null)
            {
                return false;
            }

            // The flag is raised before LoadSetup and cleared on the null-path return as well as
            // at the end of a successful load.
            model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean = true;
            // The second argument is true, and loadTransducer is forwarded as is, so the caller
            // decides whether transducer parameters come from the project.
            this.LoadSetup(storageSetup, true, loadTransducer);

            // Load project surface !
            string path = MeasurementMachine.GetPath(project, false, false);

            if (path == null)
            {
                model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean = false;
                return false;
            }

            // get surfaces folder
            IStorageFolder surfacesFolder = project.StorageFolder.GetFolder("Surfaces");
            // Segment files in the Surfaces folder are converted before CreateTotalSurface reads
            // the surface path.
            SurfaceManager.ConvertSegmentFiles(surfacesFolder);

            MeasurementMachine.CreateTotalSurface(path);

            // GridCursor was just restored by LoadSetup, so the saved cursor position is reapplied
            // to the freshly built current surface.
            int position = model.SetupParameters["GridCursor"].ValueInt32;
            totalSurface.CurrentSurface.CurrentSegment = new GridCoordinates(position);

            // Recalculation runs from the bottom up: segment values first, then the current
            // surface, then the totals across all surfaces.
            totalSurface.CurrentSurface.RecalculateSegmentValues();
            totalSurface.CurrentSurface.RecalculateSurfaceValues();
            totalSurface.RecalculateAllSurfaces();

            LoadTemporalVariability(project);

            // The surface-count domain can only be checked after the total surface exists, because
            // its count comes from it.
            UpdateNumberOfSurfacesDomain(totalSurface.NumberOfSurfaces);

            model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean = false;

            // The display refresh runs after the flag is cleared, reading the segment under the
            // restored cursor.
            UpdateDisplayFromCurrentProject();

            return true;
        }

        /// <summary>
        /// Sets the NumberOfSurfaces interval to 1..50 for ANSI S12.2 and 1..25 otherwise, and
        /// rewrites the value, but only when the current interval bounds differ. When they already
        /// match, nothing is touched, including the value.
        /// </summary>
        internal void UpdateNumberOfSurfacesDomain(int noOfSurfaces)
        {
            IParameter numberOfSurfacesPar = model.SetupParameters["NumberOfSurfaces"];
            bool isAnsiStandard = (SIStandard.ANSIs12_2 == (SIStandard)model.SetupParameters["Standard"].Value);
            int min = 1;
            int max = isAnsiStandard ? 50 : 25;

            // The check reads the first domain element as an interval; the cast to int compares
            // whole-number bounds.
            if (max != (int)((IValueDomainInterval)numberOfSurfacesPar.ValueDomain.Elements[0]).Max || min != (int)((IValueDomainInterval)numberOfSurfacesPar.ValueDomain.Elements[0]).Min)
            {
                // Example: switching to a non-ANSI standard with 12 surfaces sets the bounds to
                // 1..25 and writes 12; with 30 surfaces, 30 > 25 and the method throws, leaving
                // the old domain unchanged.
                int noOfSurf = noOfSurfaces; // cache locally so that errors are insensitive to updates
                if (noOfSurf <= max && noOfSurf >= min)
                {
                    //  noOfSurfacesParameter validations are disabled when we initialize
                    numberOfSurfacesPar.Validating = false;
                    ((IValueDomainInterval)numberOfSurfacesPar.ValueDomain.Elements[0]).Min = min;
                    ((IValueDomainInterval)numberOfSurfacesPar.ValueDomain.Elements[0]).Max = max;
                    ((IValueDomainInterval)numberOfSurfacesPar.ValueDomain.Elements[0]).MinInclusive = true;
                    ((IValueDomainInterval)numberOfSurfacesPar.ValueDomain.Elements[0]).MaxInclusive = true;
                    numberOfSurfacesPar.ValueInt32 = noOfSurf;
                    numberOfSurfacesPar.Validating = true;
                }
                else
                {
                    // An out-of-range count throws before any bound is modified.
                    throw new InvalidDataException("Mismatch on Update of NumberOfSurfaces.");
                }
            }
        }

        /// <summary>
        /// Uses the model's current project; with no project open the result is false.
        /// </summary>
        public bool LoadTemporalVariability()
        {
            return LoadTemporalVariability(model.CurrentProject);
        }

        /// <summary>
        /// Reads the recording named "Data1" of the given project into just the
        /// TemporalVariabilityCPB output parameter. Returns true once a recording was read, and
        /// false for a null project or a missing recording.
        /// </summary>
        private bool LoadTemporalVariability(IPersistentDataProject project)
        {
            if (project == null)
            {
                return false;
            }

            IStorageRecording recording = project.StorageFolder.GetRecording("Data1");
            if (recording != null)
            {
                // A full list of ALL output parameters that are stored
                IDataDescriptorCollection dataDescriptors = new DataDescriptorCollection();

                // Restricting the collection to this one parameter limits what the read fills in.
                IParameterCollection temporalVariabilityParameters = new ParameterCollection();
                temporalVariabilityParameters.Add(model.OutputParameters["TemporalVariabilityCPB"]);
                
                // The using block disposes the ParameterRecording even if Read throws.
                using (ParameterRecording pr = new ParameterRecording(model, true, recording, temporalVariabilityParameters))
                {
                    // dataDescriptors starts empty and is filled by Read; it is discarded when the
                    // method returns.
                    pr.Read(dataDescriptors);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Refreshes the save parameters for the segment under GridCursor and always returns true.
        /// A paused segment whose data reads successfully triggers post-processing. A paused
        /// segment whose read fails, or a position with no segment info, resets the save
        /// parameters. A segment in any other state leaves them untouched, and so does a null total
        /// surface.
        /// </summary>
        public bool UpdateDisplayFromCurrentProject()
        {
            if (totalSurface != null)
            {
                int position = model.SetupParameters["GridCursor"].ValueInt32;

                ISurfaceManager surfaceManager = totalSurface.CurrentSurface;

                if (surfaceManager != null && surfaceManager.SegmentInfo(position) != null)
                {
                    // Because of the && order, ReadData runs only for paused segments, and it
                    // fills saveParameters directly.
                    if (surfaceManager.SegmentInfo(position).State == SegmentState.Paused && surfaceManager.ReadData(position, saveParameters))
                    {
                        SIPostProcessing.UpdateParametersNotRunning(model);
                    }
                    else
                    {
                        // The state is checked again so a failed read resets only paused segments,
                        // not segments in other states.
                        if (surfaceManager.SegmentInfo(position).State == SegmentState.Paused)
                        {
                            ResetSaveParameters();
                        }
                    }
                }
                else
                {
                    // No current surface, or no info at this position, also resets the parameters
                    // so stale values are not shown.
                    ResetSaveParameters();
                }
            }

            return true;
        }

        /// <summary>
        /// Replaces the setup named SetupName in the folder with the current parameter groups. Any
        /// failure is traced and rethrown as InvalidOperationException carrying the original
        /// exception. The open setup is closed in every case.
        /// </summary>
        public override void SaveSetup(IStorageFolder storageFolder, bool saveTemplate)
        {
            IStorageSetup storageSetup = null;
            IStorageOpenSetup storageOpenSetup = null;

            try
            {
                storageSetup = storageFolder.GetSetup(SetupName);
                if (storageSetup != null)
                {
                    // if the setup exist, delete it
                    try
                    {
                        // A delete that fails with IOException is ignored, and CreateSetup is
                        // still attempted on the same name.
                        storageSetup.Delete(true);
                    }
                    catch (System.IO.IOException)
                    {
                        // no permissions or can't delete the file due to lock
                    }
                }
                storageSetup = storageFolder.CreateSetup(SetupName);

                // Groups can only be added between CreateBegin and CreateEnd; nothing reaches
                // storage until WriteToStorageSetup.
                storageOpenSetup = storageSetup.CreateBegin();
                storageOpenSetup.AddGroup(model.SystemSaveParameterGroup);
                storageOpenSetup.AddGroup(setupParameterGroup);
                storageOpenSetup.AddGroup(slmParameterGroup);
                storageOpenSetup.AddGroup(cpbParameterGroup);
                storageOpenSetup.AddGroup(inputParameterGroup);
                storageOpenSetup.AddGroup(inputParameterGroupCh2);
                storageOpenSetup.AddGroup(outputParameterGroup);

                // Don't save transducer This also means that we don't save CalDate
                // If the type is an SI template don't save the transducer parameters
                if (!saveTemplate)
                {
                    // Both transducer channels are written only for non-template saves, so
                    // templates carry no transducer parameters.
                    storageOpenSetup.AddGroup(model.TransducerParameterGroup);
                    storageOpenSetup.AddGroup(model.TransducerParameterGroupCh2);
                }
	
                storageOpenSetup.AddGroup(generatorSetupParameterGroup);
                storageOpenSetup.AddGroup(siSetupParameterGroup);

                storageOpenSetup.CreateEnd();
                storageOpenSetup.WriteToStorageSetup();   // Actual writing to the setup
            }
            catch (Exception exception)
            {
                // storageSetup is null when GetSetup or CreateSetup threw, so the message falls
                // back to the bare setup name.
                string message = String.Format("Could not write set-up to file: {0}", storageSetup != null ? storageSetup.FullPath : SetupName);
                DebugPrint.Trace(message);
                throw new InvalidOperationException(message, exception);
            }
            finally
            {
                // Close is called only when CreateBegin succeeded.
                if (storageOpenSetup != null)
                {
                    storageOpenSetup.Close();
                }
                storageOpenSetup = null;
                storageSetup = null;
            }
        }

        /// <summary>
        /// Exludes a segment in the current surface
        /// </summary>
        /// <param name="cursorPosition"></param>
        /// <param name="exclude"></param>
        public void ExcludeSegment(int cursorPosition, bool exclude)
        {
            // Handle segment in the current surface
            ISurfaceManager sm = totalSurface.CurrentSurface;
            // A twin surface is only used under ANSI S12.2; for other standards only the current
            // surface is edited.
            IANSISurfaceManager sm2 = null;

            // TemplateDirty is set when the segment has no info or no data, before the exclusion
            // is applied.
            if (sm.SegmentInfo(cursorPosition) == null || (sm.SegmentInfo(cursorPosition).HasData == false))
            {
                model.SystemParameters["TemplateDirty"].SetValue(true);
            }

            if (SIStandard.ANSIs12_2 == (SIStandard)model.SetupParameters["Standard"].Value)
            {
                sm2 = totalSurface.TwinSurface(0);
            }

            sm.Exclude(cursorPosition, exclude, true);

            // Handle segment in correlated ANSI surface
            if (sm2 != null)
            {
                // The cursor packs the row in the high 16 bits and the column in the low 16 bits.
                // Example: 131075 (0x00020003) gives row 2, and shifting left and back right by 16
                // gives column 3.
                bool doubleRow = (DoubleWhat.Rows == sm2.DoubleRowsOrCols);
                int row = cursorPosition >> 16;
                int col = (cursorPosition << 16) >> 16;
                int cursor2;

                // On an even-numbered surface each twin segment covers two neighbouring segments
                // here, so the partner of the pair is excluded too. With doubling on columns,
                // column 5 steps back to 4 and column 4 pairs with 5; the twin gets column 4/2 = 2
                // in both cases.
                if (0 == sm.SurfaceNumber % 2)
                {
                    if ((doubleRow) ? (0 == col % 2) : (0 == row % 2))
                    {
                        cursor2 = (doubleRow) ? ((row << 16) + (col + 1)) : (((row + 1) << 16) + col);
                    }
                    else
                    {
                        // if even (we exclude ceiling), exclude the segment opposite to passed in position
                        if (doubleRow)
                        {
                            // After the decrement, col (or row) holds the even member of the pair,
                            // which the halving below needs.
                            col--;
                        }
                        else
                        {
                            row--;
                        }
                        cursor2 = (row << 16) + col;
                    }

                    sm.Exclude(cursor2, exclude, true);

                    // The halving relies on col or row being the even member here; in the
                    // partner-forward branch above it is left unchanged and is already even.
                    cursor2 = (doubleRow) ? ((row << 16) + col / 2) : ((row / 2 << 16) + col);
                    sm2.Exclude(cursor2, exclude, false);
                }
                else
                {
                    // if odd (we exclude floor), exclude the segment opposite to passed in position
                    cursor2 = (doubleRow) ? ((row << 16) + col * 2) : (row * 2 << 16) + col;
                    sm2.Exclude(cursor2, exclude, false);
                    cursor2 = (doubleRow) ? ((row << 16) + (col * 2 + 1)) : ((row * 2 + 1) << 16) + col;
                    sm2.Exclude(cursor2, exclude, false);
                }
            }

            // Surface info is written to disk only when measurements are supported and no template
            // or project load is in progress.
            if (measurementsSupported && !model.IsLoadingTemplateOrProject)
            {
                // Store to disk again using database principle
                sm.SaveSurfaceInfo();

                if (sm2 != null)
                {
                    sm2.SaveSurfaceInfo();
                }
            }

            // Totals are recalculated only with an open project. SaveTotalSoundPower follows
            // RecalculateAllSurfaces so it stores the updated total.
            if (model.CurrentProject != null)
            {
                sm.RecalculateSurfaceValues();

                if (sm2 != null)
                {
                    sm2.RecalculateSurfaceValues();
                }

                totalSurface.RecalculateAllSurfaces();

                // store the total sound power from the totalSurface back to the model
                SaveTotalSoundPower();
            }
        }

        /// <summary>
        /// Does not change any exclusion itself; it recomputes the totals and then saves the info
        /// of the surface numbered surfaceNumber.
        /// </summary>
        public void ExcludeSurface(int surfaceNumber)
        {
            totalSurface.RecalculateAllSurfaces();

            // write to disk for future us
            totalSurface.Surface(surfaceNumber).SaveSurfaceInfo();
        }

        /// <summary>
        /// DoubleNoOf is written while ChangingSurfaceSurface is true, the previous flag value is
        /// restored, and only then are the existing segments doubled.
        /// </summary>
        public void DoubleExisting(DoubleWhat doubleNoOf)
        {
            // ChangingSurfaceSurface changes the way how the cursor will operate          
            bool oldChanging = model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean;
            model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean = true;
            model.SetupParameters["DoubleNoOf"].Value = doubleNoOf;
            model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean = oldChanging;

            totalSurface.DoubleExisting();
        }

        /// <summary>
        /// Get the state of the clipboard
        /// </summary>
        public override ClipBoardState ClipboardState
        {
            get
            {
                // Reports the clipboard state held by the total surface.
                return totalSurface.ClipBoard.State;
            }
        }

        /// <summary>
        /// Exposes the measurement machine as the SI type; the cast throws InvalidCastException if
        /// the machine is of another type.
        /// </summary>
        private MeasurementMachineSI MeasurementMachine
        {
            get
            {
                return (MeasurementMachineSI)measurementMachine;
            }
        }

        /// <summary>
        /// Performs a clipboard or data action on the segment at cursorPosition of the current
        /// surface. Delete and overwriting paste ask the user first, and failed pastes show an
        /// error. Successful delete and paste refresh the display, recalculate and store the total
        /// sound power.
        /// </summary>
        public void ManipulateSegment(int cursorPosition, int action)
        {
            // exit if no surface (but the activex shouldn't call us in this case anyway)
            if (totalSurface.CurrentSurface == null)
            {
                return;
            }
            // ask user and perform the action
            string caption = null;
            string columnRow = null;
            string messageText = null;
            // Casting the int does not check it; a value matching no case falls through the switch
            // and does nothing.
            ManipulateSegmentAction manipulateSegmentAction = (ManipulateSegmentAction)action;

            switch (manipulateSegmentAction)
            {
                case ManipulateSegmentAction.ReloadData:
                    totalSurface.CurrentSurface.ReloadData();
                    break;
		
                case ManipulateSegmentAction.Copy:
                    totalSurface.ClipBoard.Copy(totalSurface.CurrentSurface, cursorPosition);
                    break;

                case ManipulateSegmentAction.Cut:
                    totalSurface.ClipBoard.Cut(totalSurface.CurrentSurface, cursorPosition);
                    break;

                case ManipulateSegmentAction.Delete:
                    // Delete only acts on a segment that has data; an empty or unknown segment is
                    // ignored without any prompt.
                    if (totalSurface.CurrentSurface.SegmentInfo(cursorPosition) != null && totalSurface.CurrentSurface.SegmentInfo(cursorPosition).HasData)
                    {
                        // We name the segment in our warning dialog
                        int row = totalSurface.CurrentSurface.SegmentInfo(cursorPosition).Row;
                        int column = totalSurface.CurrentSurface.SegmentInfo(cursorPosition).Column;
                        string rowColumn = model.Localization.GetString("GUI.DropDownList.Row");
                        string columnText = model.Localization.GetString("GUI.DropDownList.Column");
                        // Row and column are shown starting at 1. Example: row 0, column 2 gives "
                        // [<Row>1:<Column>3]" using the localized labels.
                        columnRow = " [" + rowColumn + (row + 1) + ":" + columnText + (column + 1) + "]"; // start counting with 1

                        caption = model.Localization.GetString("GUI.Warning.DeleteConfirm");
                        // The same localized text is used as a format string, with the segment
                        // label substituted for {0}.
                        messageText = String.Format(model.Localization.GetString("GUI.Warning.DeleteConfirm"), columnRow);

                        if (PopUpAnswer.Ok == model.QueryUser(messageText, PopUpButtons.OkAndCancel, PopUpSeverity.Warning))
                        {
                            // After deleting, the save parameters are reset before the display
                            // refresh, so the refresh starts from cleared values.
                            totalSurface.CurrentSurface.DeleteData(cursorPosition, true);
                            this.ResetSaveParameters();
                            UpdateDisplayFromCurrentProject();

                            totalSurface.CurrentSurface.RecalculateSurfaceValues();
                            totalSurface.RecalculateAllSurfaces();

                            // store the total sound power from the totalSurface back to the model
                            SaveTotalSoundPower();
                        } 
                    }
                    break;

                case ManipulateSegmentAction.Paste:
                    // Pasting over a segment with data needs confirmation; cancelling leaves the
                    // segment as it was.
                    if ((totalSurface.CurrentSurface.SegmentInfo(cursorPosition) != null && totalSurface.CurrentSurface.SegmentInfo(cursorPosition).HasData))
                    {
                        caption = model.Localization.GetString("GUI.Warning.OverWriteMeasurement");
                        if (PopUpAnswer.Ok == model.QueryUser(caption, PopUpButtons.OkAndCancel, PopUpSeverity.Warning))
                        {
                            // A false return from Paste is reported as a NotInAccordance error,
                            // and no recalculation follows.
                            if (!totalSurface.ClipBoard.Paste(totalSurface.CurrentSurface, cursorPosition))
                            {
                                caption = model.Localization.GetString("GUI.Warning.NotInAccordance");
                                model.ShowMessage(caption, PopUpSeverity.Error);
                            }
                            else
                            {
                                UpdateDisplayFromCurrentProject();

                                totalSurface.CurrentSurface.RecalculateSurfaceValues();
                                totalSurface.RecalculateAllSurfaces();

                                // store the total sound power from the totalSurface back to the model
                                this.SaveTotalSoundPower();
                            }
                        }
                    }
                    else
                    {
                        // An empty target segment is pasted without asking; the result handling
                        // matches the overwrite branch.
                        if (!totalSurface.ClipBoard.Paste(totalSurface.CurrentSurface, cursorPosition))
                        {
                            caption = model.Localization.GetString("GUI.Warning.NotInAccordance");
                            model.ShowMessage(caption, PopUpSeverity.Error);
                        }
                        else
                        {
                            UpdateDisplayFromCurrentProject();

                            totalSurface.CurrentSurface.RecalculateSurfaceValues();
                            totalSurface.RecalculateAllSurfaces();

                            // store the total sound power from the totalSurface back to the model
                            this.SaveTotalSoundPower();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Gets called by the endoder...
        /// </summary>
        /// <param name="int1"></param>
        /// <param name="int2"></param>
        public void QuerySetupParameters(int int1, int int2)
        {
            // Builds a box description only when the total surface is of Box type, and then
            // publishes it through the BoxGeometry setup parameter. Other types, or a null total
            // surface, leave the parameter untouched.
            ISIBox siBox = null;

            if (totalSurface != null)
            {
                switch (totalSurface.Type)
                {
                    case TotalSurfaceType.Box:
                        {
                            siBox = new SIBox();
                            // Surfaces 1 to 5 map to front, left, back, right and top. Width and
                            // height come from surface 1 and length from the height of surface 5.
                            siBox.Width = totalSurface.Surface(1).SurfaceWidth;
                            siBox.Height = totalSurface.Surface(1).SurfaceHeight;
                            siBox.Length = totalSurface.Surface(5).SurfaceHeight;
                            siBox.FrontSurface.Rows = totalSurface.Surface(1).Rows;
                            siBox.FrontSurface.Columns = totalSurface.Surface(1).Columns;
                            siBox.FrontSurface.ImageName = totalSurface.Surface(1).ImageName;
                            // ImageSelection is copied only when it is null or has exactly four
                            // elements; any other length leaves the box's own default.
                            if (((totalSurface.Surface(1).ImageSelection == null) || (totalSurface.Surface(1).ImageSelection != null && totalSurface.Surface(1).ImageSelection.Length == 4)))
                                siBox.FrontSurface.ImageSelection = totalSurface.Surface(1).ImageSelection;
                            siBox.FrontSurface.ImageMeasurementBlendmode = totalSurface.Surface(1).ImageMeasurementBlendMode;
                            siBox.FrontSurface.ImageMeasurementVisible = totalSurface.Surface(1).ImageMeasurementVisible;
                            siBox.FrontSurface.ImageResultBlendmode = totalSurface.Surface(1).ImageResultBlendMode;
                            siBox.FrontSurface.ImageResultVisible = totalSurface.Surface(1).ImageResultVisible;

                            siBox.LeftSurface.Rows = totalSurface.Surface(2).Rows;
                            siBox.LeftSurface.Columns = totalSurface.Surface(2).Columns;
                            siBox.LeftSurface.ImageName = totalSurface.Surface(2).ImageName;
                            if (((totalSurface.Surface(2).ImageSelection == null) || (totalSurface.Surface(2).ImageSelection != null && totalSurface.Surface(2).ImageSelection.Length == 4)))
                                siBox.LeftSurface.ImageSelection = totalSurface.Surface(2).ImageSelection;
                            siBox.LeftSurface.ImageMeasurementBlendmode = totalSurface.Surface(2).ImageMeasurementBlendMode;
                            siBox.LeftSurface.ImageMeasurementVisible = totalSurface.Surface(2).ImageMeasurementVisible;
                            siBox.LeftSurface.ImageResultBlendmode = totalSurface.Surface(2).ImageResultBlendMode;
                            siBox.LeftSurface.ImageResultVisible = totalSurface.Surface(2).ImageResultVisible;

                            siBox.BackSurface.Rows = totalSurface.Surface(3).Rows;
                            siBox.BackSurface.Columns = totalSurface.Surface(3).Columns;
                            siBox.BackSurface.ImageName = totalSurface.Surface(3).ImageName;
                            if (((totalSurface.Surface(3).ImageSelection == null) || (totalSurface.Surface(3).ImageSelection != null && totalSurface.Surface(3).ImageSelection.Length == 4)))
                                siBox.BackSurface.ImageSelection = totalSurface.Surface(3).ImageSelection;
                            siBox.BackSurface.ImageMeasurementBlendmode = totalSurface.Surface(3).ImageMeasurementBlendMode;
                            siBox.BackSurface.ImageMeasurementVisible = totalSurface.Surface(3).ImageMeasurementVisible;
                            siBox.BackSurface.ImageResultBlendmode = totalSurface.Surface(3).ImageResultBlendMode;
                            siBox.BackSurface.ImageResultVisible = totalSurface.Surface(3).ImageResultVisible;

                            siBox.RightSurface.Rows = totalSurface.Surface(4).Rows;
                            siBox.RightSurface.Columns = totalSurface.Surface(4).Columns;
                            siBox.RightSurface.ImageName = totalSurface.Surface(4).ImageName;
                            if (((totalSurface.Surface(4).ImageSelection == null) || (totalSurface.Surface(4).ImageSelection != null && totalSurface.Surface(4).ImageSelection.Length == 4)))
                                siBox.RightSurface.ImageSelection = totalSurface.Surface(4).ImageSelection;
                            siBox.RightSurface.ImageMeasurementBlendmode = totalSurface.Surface(4).ImageMeasurementBlendMode;
                            siBox.RightSurface.ImageMeasurementVisible = totalSurface.Surface(4).ImageMeasurementVisible;
                            siBox.RightSurface.ImageResultBlendmode = totalSurface.Surface(4).ImageResultBlendMode;
                            siBox.RightSurface.ImageResultVisible = totalSurface.Surface(4).ImageResultVisible;

                            siBox.TopSurface.Rows = totalSurface.Surface(5).Rows;
                            siBox.TopSurface.Columns = totalSurface.Surface(5).Columns;
                            siBox.TopSurface.ImageName = totalSurface.Surface(5).ImageName;
                            if (((totalSurface.Surface(5).ImageSelection == null) || (totalSurface.Surface(5).ImageSelection != null && totalSurface.Surface(5).ImageSelection.Length == 4)))
                                siBox.TopSurface.ImageSelection = totalSurface.Surface(5).ImageSelection;
                            siBox.TopSurface.ImageMeasurementBlendmode = totalSurface.Surface(5).ImageMeasurementBlendMode;
                            siBox.TopSurface.ImageMeasurementVisible = totalSurface.Surface(5).ImageMeasurementVisible;
                            siBox.TopSurface.ImageResultBlendmode = totalSurface.Surface(5).ImageResultBlendMode;
                            siBox.TopSurface.ImageResultVisible = totalSurface.Surface(5).ImageResultVisible;
                            break;
                        }
                    default:
                        break;
                }
            }

            // after have checked all input values, setup back to Model if there are values avalaible
            if (siBox != null)
            {
                // The box is attached as UserObject before Value is set to true, so the object is
                // in place when the value changes.
                IParameter boxParam = model.SetupParameters["BoxGeometry"];
                boxParam.UserObject = siBox;
                boxParam.Value = true;
            }
        }

        public void QuerySegmentData(int int1, int int2)
        {
            // Handled on Endoder level.
        }

        /// <summary>
        /// Returns the segment save parameters to their empty state by name. Status goes to 0,
        /// elapsed time to zero and persistent overload to false, and the listed result,
        /// calibration and transducer parameters become undefined. Parameters with unlisted names
        /// keep their values. Post-processing then runs on the cleared values.
        /// </summary>
        public void ResetSaveParameters()
        {
            // configure overall & halfs back to default values
            foreach (IParameter par in saveParameters)
            {
                switch (par.Name)
                {
                    case ("SegmentStatus"):
                        par.ValueInt16 = 0;
                        break;

                    case ("ElapsedTime"):
                        par.Value = new TimeSpan(0);
                        break;

                    case ("PersistentOverload"):
                        par.ValueBoolean = false;
                        break;

                    case ("StartDateTime"):
                    case ("StopDateTime"):
                    case ("OLpct"):
                    case ("TimeRemaining"):
                    case ("PressureCPBLZeq"):
                    case ("IntensityCPBLZeq"):
                    case ("ResidualPIIndexCPB"):
                    case ("ScanDifferenceCPB"):
                    case ("SegmentTransducer1PressureCalibrationTime"):
                    case ("SegmentTransducer2PressureCalibrationTime"):
                    case ("SegmentTransducer1CalibrationSensitivity"):
                    case ("SegmentTransducer2CalibrationSensitivity"):
                    case ("SegmentTransducer1Used"):
                    case ("SegmentTransducer2Used"):
                    case ("SegmentCalibrationTypeCh1"):
                    case ("SegmentCalibrationTypeCh2"):
                    case ("MaxInputLevel"):
                    case ("MaxInputLevel-Ch2"):
                        par.Undefined = true;
                        break;
                }
            }

            SIPostProcessing.UpdateParametersNotRunning(model);
        }

        /// <summary>
        /// Forwards to the static overload using the model's instrument type.
        /// </summary>
        public override string SetupParameterGroups()
        {
            return SetupParameterGroups(model.InstrumentType);
        }

        public override string SetupParameterNodes()
        {
            return SetupParameterNodes(model.InstrumentType);
        }

        /// <summary>
        /// Returns the same XML for every instrument type: eight parameter groups with "_INTERNAL_"
        /// names, each listing setup parameter names in display order.
        /// </summary>
        public static string SetupParameterGroups(InstrumentTypes instrumentType)
        {
            return 
@"<groups>
            <ParameterGroup>
                <Name>_INTERNAL_ Input Full</Name>
                <Parameter>Input</Parameter>
                <Parameter>RangeSetting</Parameter>
                <Parameter>Spacer</Parameter>
                <Parameter>_HEADLINE_InputCh1</Parameter>
                <Parameter>TransducerId</Parameter>
                <Parameter>WindScreenCorrection</Parameter>
                <Parameter>_HEADLINE_InputCh2</Parameter>
                <Parameter>TransducerId-Ch2</Parameter>
                <Parameter>WindScreenCorrection-Ch2</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Standard Full</Name>
                <Parameter>Standard</Parameter>
                <Parameter>Grade</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ BandWidth Full</Name>
                <Parameter>CPBBandwidth</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Measurement Control Full</Name>
                <Parameter>SITask</Parameter>
                <Parameter>StopMode</Parameter>
                <Parameter>PresetTimespan</Parameter>
                <Parameter>SegmentOrder</Parameter>
                <Parameter>AutoSave</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Surface Full</Name>
                <Parameter>TotalSurfaceType</Parameter>
                <Parameter>NumberOfSurfaces</Parameter>
                <Parameter>SurfaceNames</Parameter>
                <Parameter>SurfaceName</Parameter>
                <Parameter>SurfaceHeight</Parameter>
                <Parameter>SurfaceWidth</Parameter>
                <Parameter>Rows</Parameter>
                <Parameter>Columns</Parameter>
                <Parameter>DoubleNoOf</Parameter>
                <Parameter>SegmentHeight</Parameter>
                <Parameter>SegmentWidth</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ OutputSockets Full</Name>
                <Parameter>AuxOutput</Parameter>
                <Parameter>ZeroVoltagedBValue</Parameter>
                </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Headphone signal Full</Name>
                <Parameter>AuralFeedback</Parameter>
                <Parameter>AuralFeedbackGain</Parameter>
            </ParameterGroup>
            <ParameterGroup>
                <Name>_INTERNAL_ Generator Full</Name>
                <Parameter>NoiseType</Parameter>
                <Parameter>NoiseLevel</Parameter>
                <Parameter>GeneratorLowerFrequency</Parameter>
                <Parameter>GeneratorHigherFrequency</Parameter>
            </ParameterGroup>
            </groups>";
        }
        
        #endregion
    }
}
