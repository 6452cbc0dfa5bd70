/*
 * Validates and applies edits to the surface setup parameters of the SI measurement machine:
 * names, image settings, sizes, segment sizes and the number, type and selection of surfaces.
 * Before-change handlers can veto a proposed value by setting Fail. They can prompt the user, and
 * they either call ActionsBeforeChange or raise the DontStopStartMeasurement counter. After-change
 * handlers copy the accepted value into TotalSurface.CurrentSurface, and under ANSIs12_2 into its
 * twin. They save each surface and set TemplateDirty, then either use up one count of
 * DontStopStartMeasurement or run ActionsAfterChange and recalculate. While the setup flag
 * ChangingSurfaceSurface is true, new values are not written into the surface managers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    internal partial class MeasurementMachineSI : MeasurementMachineBase
    {
        #region Surface support

        #region Event handlers
        // Happens after a surface name is changed.
        protected virtual void SurfaceNameAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;
            // Only a Value change does any work here; a ValueDomain change is ignored.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    // While ChangingSurfaceSurface is true, the name is not written into any
                    // surface manager, and only the TemplateDirty flag further down is set.
                    if (!model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean)
                    {
                        if ((TotalSurface != null) && (TotalSurface.CurrentSurface != null))
                        {
                            // SurfaceNumber counts from 1, because NewSurfaceName reads name-list
                            // entry surfaceNo - 1; surface 1 uses entry 0.
                            int surfaceNumber = model.SetupParameters["SurfaceNumber"].ValueInt32;
                            // Passing true also makes the SurfaceNames parameter show the new
                            // name. The returned name carries the surface's marker suffix whenever
                            // the base name actually changed.
                            string name = NewSurfaceName(parameter.ValueString, surfaceNumber, true);
                            TotalSurface.CurrentSurface.Name = name;
                            // Each edit is saved to the surface at once through SaveSurfaceInfo
                            // instead of waiting for a later save.
                            TotalSurface.CurrentSurface.SaveSurfaceInfo();


                            if (ParameterChange.Value == eventArgs.Part)
                                systemParameters["TemplateDirty"].SetValue(true);


                            // The standard is found by parsing the parameter value's string form
                            // back into SIStandard. Under ANSIs12_2 the twin receives the same
                            // base name with its own marker, and passing false leaves the
                            // SurfaceNames selection on the current surface.
                            if ((SIStandard)Enum.Parse(typeof(SIStandard), setupParameters["Standard"].Value.ToString()) == SIStandard.ANSIs12_2)
                            {
                                IANSISurfaceManager twinSurface = TotalSurface.TwinSurface(surfaceNumber);
                                twinSurface.Name = NewSurfaceName(parameter.ValueString, twinSurface.SurfaceNumber, false);

                                twinSurface.SaveSurfaceInfo();
                            }
                        }

                    }
                    if (ParameterChange.Value == eventArgs.Part)
                        systemParameters["TemplateDirty"].SetValue(true);
                    break;

                case ParameterChange.ValueDomain:
                    break;
            }
        }

        // Happens after surface measurement image visible is changed.
        protected virtual void SurfaceMeasurementImageVisibleAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                {
                    // The measurement-image visibility goes into the surface only when
                    // ChangingSurfaceSurface is false; TemplateDirty is set in both cases.
                    if (!model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean)
                    {
                        if ((TotalSurface != null) && (TotalSurface.CurrentSurface != null))
                        {
                            // The value is read from the setup parameter by name, not from the
                            // sender, so the parameter must already hold the new value when this
                            // after-change event fires.
                            TotalSurface.CurrentSurface.ImageMeasurementVisible = model.SetupParameters["SurfaceMeasurementImageVisible"]
                                .ValueBoolean;

                            TotalSurface.CurrentSurface.SaveSurfaceInfo();

                            if (ParameterChange.Value == eventArgs.Part)
                                systemParameters["TemplateDirty"].SetValue(true);

                        }
                    }

                    if (ParameterChange.Value == eventArgs.Part)
                        systemParameters["TemplateDirty"].SetValue(true);
                }
                    break;

                case ParameterChange.ValueDomain:
                    break;
            }
        }

        // Happens after surface result image visible is changed.
        protected virtual void SurfaceResultImageVisibleAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    {
                        // Same gating as the other image handlers: the surface is updated only
                        // when ChangingSurfaceSurface is false and a current surface exists.
                        if (!model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean)
                        {
                            if ((TotalSurface != null) && (TotalSurface.CurrentSurface != null))
                            {
                                // Copies the result-image visibility flag into the current
                                // surface, which is then saved with SaveSurfaceInfo.
                                TotalSurface.CurrentSurface.ImageResultVisible =
                                    model.SetupParameters["SurfaceResultImageVisible"].ValueBoolean;

                                TotalSurface.CurrentSurface.SaveSurfaceInfo();

                                if (ParameterChange.Value == eventArgs.Part)
                                    systemParameters["TemplateDirty"].SetValue(true);

                            }
                        }

                        if (ParameterChange.Value == eventArgs.Part)
                            systemParameters["TemplateDirty"].SetValue(true);
                    }
                    break;

                case ParameterChange.ValueDomain:
                    break;
            }
        }

        // Happens after surface measurement image blend mode is changed.
        protected virtual void SurfaceMeasurementImageBlendModeAfterChangeHandler(object sender,
            ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                {
                    // The blend mode is copied only when ChangingSurfaceSurface is false and a
                    // current surface exists.
                    if (!model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean)
                    {
                        if ((TotalSurface != null) && (TotalSurface.CurrentSurface != null))
                        {
                            // The blend mode is stored as a 16-bit value read from the setup
                            // parameter, not from the sender.
                            TotalSurface.CurrentSurface.ImageMeasurementBlendMode =
                                model.SetupParameters["SurfaceMeasurementImageBlendMode"].ValueInt16;

                            TotalSurface.CurrentSurface.SaveSurfaceInfo();

                            if (ParameterChange.Value == eventArgs.Part)
                                systemParameters["TemplateDirty"].SetValue(true);

                        }
                    }

                    if (ParameterChange.Value == eventArgs.Part)
                        systemParameters["TemplateDirty"].SetValue(true);
                }
                    break;

                case ParameterChange.ValueDomain:
                    break;
            }
        }

        // Happens after surface result image blend mode is changed.
        protected virtual void SurfaceResultImageBlendModeAfterChangeHandler(object sender,
            ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    {
                        if (!model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean)
                        {
                            if ((TotalSurface != null) && (TotalSurface.CurrentSurface != null))
                            {
                                // Copies the result-image blend mode, read as a 16-bit value, into
                                // the current surface before it is saved.
                                TotalSurface.CurrentSurface.ImageResultBlendMode =
                                    model.SetupParameters["SurfaceResultImageBlendMode"].ValueInt16;

                                TotalSurface.CurrentSurface.SaveSurfaceInfo();

                                if (ParameterChange.Value == eventArgs.Part)
                                    systemParameters["TemplateDirty"].SetValue(true);

                            }
                        }

                        if (ParameterChange.Value == eventArgs.Part)
                            systemParameters["TemplateDirty"].SetValue(true);
                    }
                    break;

                case ParameterChange.ValueDomain:
                    break;
            }
        }

        /// <summary>
        /// Writes a new base name into the surface's entry of the SurfaceNames list, keeping that
        /// entry's marker suffix, and returns the name as stored.
        /// </summary>
        private string NewSurfaceName(string newName, int surfaceNo, bool current)
        {
            IParameter surfaceNames = model.SetupParameters["SurfaceNames"];

            // The names live in the first element of the SurfaceNames value domain, which must be
            // an explicit list; surfaceNo must lie between 1 and the list length.
            object[] values = ((IValueDomainExplicitList)surfaceNames.ValueDomain.Elements[0]).ListValues;
            string type;
            // Strips the marker from the stored entry; type receives the marker so it can be
            // appended to the new name.
            string s = BaseName(values[surfaceNo - 1] as string, out type);

            // When the new text equals the stored base name, nothing is written, and newName comes
            // back without the marker.
            if (newName != s)
            {
                newName += type;
                values[surfaceNo - 1] = newName;
                // Validating is switched off while the list and the value are reassigned, so these
                // writes are not checked against the domain; it is switched back on below.
                surfaceNames.Validating = false;
                ((IValueDomainExplicitList) surfaceNames.ValueDomain.Elements[0]).ListValues = values;
                // Only the current surface's entry also becomes the shown value; a twin's entry
                // changes in the list alone.
                if (current)
                    surfaceNames.ValueString = newName;
                surfaceNames.Validating = true;
            }
            return newName;
        }

        /// <summary>
        /// Splits a surface name into its base name and its marker; type is empty when the name
        /// contains no fullN.
        /// </summary>
        private string BaseName(string name, out string type)
        {
            type = "";
            string baseName = name;
            // Only names that contain fullN are altered; any other name is returned whole.
            int id = baseName.IndexOf(fullN);
            if (id >= 0)
            {
                int length = fullN.Length;
                type = fullN;
                // If the name also contains halfN, halfN's length and text win, but removal still
                // starts at the position where fullN was found.
                if (baseName.IndexOf(halfN) >= 0)
                {
                    length = halfN.Length;
                    type = halfN;
                }
                // Cuts out exactly length characters starting at the fullN position, leaving the
                // text before and after it joined.
                baseName = baseName.Remove(id, length);
            }

            return baseName;
        }

        // Happens after surface image name is changed.
        protected virtual void SurfaceImageNameAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;
            switch (eventArgs.Part)
            {
                // Undefined is handled like Value, so clearing the parameter also pushes its
                // string into the surface.
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    // The current-surface check comes before the ChangingSurfaceSurface check
                    // here, the reverse of the handlers above.
                    if ((TotalSurface != null) && (TotalSurface.CurrentSurface != null))
                    {
                        if (!model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean)
                        {
                            TotalSurface.CurrentSurface.ImageName = parameter.ValueString;
                            TotalSurface.CurrentSurface.SaveSurfaceInfo();

                            if ((SIStandard)Enum.Parse(typeof(SIStandard), setupParameters["Standard"].Value.ToString()) ==
                                SIStandard.ANSIs12_2)
                            {
                                // The twin is fetched with argument 0, unlike the name handler,
                                // which passes the surface number.
                                IANSISurfaceManager twinSurface = TotalSurface.TwinSurface(0);

                                twinSurface.ImageName = parameter.ValueString;
                                twinSurface.SaveSurfaceInfo();
                            }

                            // TemplateDirty is set only for a real Value change; an Undefined
                            // change updates the surfaces without marking the template.
                            if (ParameterChange.Value == eventArgs.Part)
                                systemParameters["TemplateDirty"].SetValue(true);
                        }
                    }
                    break;

                case ParameterChange.ValueDomain:
                    break;
            }
        }

        // Happens after surface image selection is changed.
        protected virtual void SurfaceImageSelectionAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    if ((TotalSurface != null) && (TotalSurface.CurrentSurface != null))
                    {
                        if (!model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean)
                        {

                            // The as cast yields null when the value is not an int array, and that
                            // null is then stored in both surfaces as the selection.
                            int[] val = parameter.Value as int[];
                            TotalSurface.CurrentSurface.ImageSelection = val;
                            TotalSurface.CurrentSurface.SaveSurfaceInfo();

                            if ((SIStandard)Enum.Parse(typeof(SIStandard), setupParameters["Standard"].Value.ToString()) ==
                                SIStandard.ANSIs12_2)
                            {
                                // Under ANSIs12_2 the twin gets the same selection array object,
                                // not a copy made here.
                                IANSISurfaceManager twinSurface = TotalSurface.TwinSurface(0);

                                twinSurface.ImageSelection = val;
                                twinSurface.SaveSurfaceInfo();
                            }

                            if (ParameterChange.Value == eventArgs.Part)
                                systemParameters["TemplateDirty"].SetValue(true);
                        }
                    }
                    break;

                case ParameterChange.ValueDomain:
                    break;
            }
        }

        // Happens after surface image is changed.
        protected virtual void SurfaceImageAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;
            switch (eventArgs.Part)
            {
                // A new image value marks the setup changed and writes the setup into the project.
                case ParameterChange.Value:
                {
                    SetupParameterChanged(true);
                    SaveSetupToProject(true);
                }
                    break;

                // A domain change only marks the setup changed, without saving it to the project.
                case ParameterChange.ValueDomain:
                {
                    SetupParameterChanged(true);
                }
                    break;
            }
        }

        // Happens after surface width is changed.
        protected virtual void SurfaceWidthAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    // curSurface is captured once and reused below, including for the
                    // recalculation at the end.
                    ISurfaceManager curSurface = TotalSurface != null ? TotalSurface.CurrentSurface : null;
                    if (curSurface != null)
                    {
                        // ansi selects both the twin updates and the larger Box surface numbering
                        // used below.
                        bool ansi = (SIStandard)Enum.Parse(typeof(SIStandard), setupParameters["Standard"].Value.ToString()) ==
                                    SIStandard.ANSIs12_2;

                        // The width is written into the surfaces only when ChangingSurfaceSurface
                        // is false; the SegmentWidth read-back below runs in either case.
                        float surfaceWidth = parameter.ValueSingle;
                        if (!model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean)
                        {
                            curSurface.SurfaceWidth = surfaceWidth;
                            curSurface.SaveSurfaceInfo();

                            if (ansi)
                            {
                                IANSISurfaceManager twin = TotalSurface.TwinSurface(0);
                                twin.SurfaceWidth = surfaceWidth;
                                twin.SaveSurfaceInfo();
                            }
                            // In a Box total surface the new width is spread to the surfaces that
                            // share it. Without ANSIs12_2 the numbers are 1, 2, 4 and 5, stepping
                            // by 2. With ANSIs12_2 they are 1, 3, 7 and 9, stepping by 4, and each
                            // twin is one number higher.
                            if ((TotalSurfaceType)Enum.Parse(typeof(TotalSurfaceType), setupParameters["TotalSurfaceType"].Value.ToString()) == TotalSurfaceType.Box)
                            {
                                int contour = 1;
                                // Under ANSIs12_2 each surface number used below is followed by
                                // its twin number, for example 3 and 4 or 7 and 8.
                                int sourceOrSource2 = ansi ? 3 : 2;
                                int mediumSurface = ansi ? 7 : 4;
                                int surfaceOfCreation = ansi ? 9 : 5;
                                int inc = ansi ? 4 : 2;
                                int selectedIndex = TotalSurface.SelectedSurface;
                                ISurfaceManager surface = null;
                                // For a selected surface other than the two special ones, the loop
                                // visits 1, 3, 5 (or 1, 5, 9 under ANSIs12_2) and skips the
                                // selected one. For example, with surface 1 selected, surfaces 3
                                // and 5 get the width.
                                if ((selectedIndex != sourceOrSource2) && (selectedIndex != mediumSurface))
                                {
                                    for (int i = contour; i <= surfaceOfCreation; i += inc)
                                    {
                                        if (i != selectedIndex)
                                        {
                                            surface = TotalSurface.Surface(i);
                                            surface.SurfaceWidth = surfaceWidth;
                                            surface.SaveSurfaceInfo();

                                            if (ansi)
                                            {
                                                // The twin is taken as the surface numbered one
                                                // above, for example surface 5 gives twin 6.
                                                int twinSurfaceNumber = 1 + surface.SurfaceNumber;
                                                IANSISurfaceManager twin = TotalSurface.Surface(twinSurfaceNumber) as IANSISurfaceManager;
                                                twin.SurfaceWidth = surfaceWidth;
                                                twin.SaveSurfaceInfo();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // When one of the two special surfaces is selected, the loop
                                    // starts at the other one. Non-ANSI example: selected 4 starts
                                    // at 2, selected 2 starts at 4.
                                    int i = ((selectedIndex == mediumSurface) ? sourceOrSource2 : mediumSurface);
                                    while (i > 0)
                                    {
                                        surface = TotalSurface.Surface(i);

                                        // The last surface in this branch takes the value as its
                                        // height instead of its width. For example, with selected
                                        // 4, surface 2 gets the width and surface 5 the height.
                                        if (i != surfaceOfCreation)
                                            surface.SurfaceWidth = surfaceWidth;
                                        else
                                            surface.SurfaceHeight = surfaceWidth;

                                        surface.SaveSurfaceInfo();

                                        if (ansi)
                                        {
                                            int twinSurfaceNumber = 1 + surface.SurfaceNumber;
                                            IANSISurfaceManager twin = TotalSurface.Surface(twinSurfaceNumber) as IANSISurfaceManager;

                                            if (i != surfaceOfCreation)
                                                twin.SurfaceWidth = surfaceWidth;
                                            else
                                                twin.SurfaceHeight = surfaceWidth;

                                            twin.SaveSurfaceInfo();
                                        }
                                        // After a non-final surface the loop jumps to
                                        // surfaceOfCreation, and after that one it sets i to 0, so
                                        // it runs exactly two passes.
                                        i = (i != surfaceOfCreation) ? surfaceOfCreation : 0;
                                    }
                                }
                                surface = null;
                                // Calls Surface with the index that was selected before the loop
                                // and discards the result.
                                TotalSurface.Surface(selectedIndex);
                            }
                        }
                        // Reads the current surface's segment width back after its surface width
                        // was set and writes it into the SegmentWidth parameter.
                        setupParameters["SegmentWidth"].ValueSingle = curSurface.SegmentWidth;
                        if (ParameterChange.Value == eventArgs.Part)
                            systemParameters["TemplateDirty"].SetValue(true);
                    }
                    // A nonzero counter was raised by a before-change handler when no
                    // before-change actions ran. It is used up one count here, and
                    // ActionsAfterChange and recalculation are skipped. For example, a count of 1
                    // becomes 0 and the handler stops.
                    if (DontStopStartMeasurement != 0)
                    {
                        DontStopStartMeasurement--;
                        break;
                    }
                    ActionsAfterChange();
                    if (!model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean)
                    {
                        if (model.CurrentProject != null)
                        {
                            if (curSurface != null)
                            {
                                // Recalculation runs segments, then surfaces, then all surfaces,
                                // and then refreshes the display; it needs an open project and a
                                // current surface.
                                TotalSurface.RecalculateSegmentValues();
                                TotalSurface.RecalculateSurfaceValues();
                                TotalSurface.RecalculateAllSurfaces();
                                ((SIModel)templateModel).UpdateDisplayFromCurrentProject();
                            }
                        }
                    }
                    break;

                case ParameterChange.ValueDomain:
                    break;
            }
        }

        // Happens after segment height is changed.
        protected virtual void SegmentHeightAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    ISurfaceManager curSurface = TotalSurface != null ? TotalSurface.CurrentSurface : null;
                    if (curSurface != null)
                    {
                        float segmentHeight = parameter.ValueSingle;
                        // The surface is written only when the height differs, and the
                        // SurfaceHeight parameter is then refreshed from the surface's own
                        // SurfaceHeight.
                        if (curSurface.SegmentHeight != segmentHeight)
                        {
                            curSurface.SegmentHeight = segmentHeight;
                            setupParameters["SurfaceHeight"].ValueSingle = curSurface.SurfaceHeight;
                        }
                    }
                    // With the counter at zero, the after-change actions and recalculation run;
                    // otherwise the counter is lowered by one instead.
                    if (DontStopStartMeasurement == 0)
                    {
                        ActionsAfterChange();
                        if (!model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean)
                        {
                            if (model.CurrentProject != null)
                            {
                                if (curSurface != null)
                                {
                                    TotalSurface.RecalculateSegmentValues();
                                    TotalSurface.RecalculateSurfaceValues();
                                    TotalSurface.RecalculateAllSurfaces();
                                    ((SIModel)templateModel).UpdateDisplayFromCurrentProject();
                                }
                            }
                        }
                    }
                    else
                        DontStopStartMeasurement--;
                    // TemplateDirty is set only for a Value change, not for Undefined.
                    if (ParameterChange.Value == eventArgs.Part)
                        systemParameters["TemplateDirty"].SetValue(true);
                    break;

                // A domain change only marks the setup changed.
                case ParameterChange.ValueDomain:
                {
                    SetupParameterChanged(true);
                }
                    break;
            }
        }

        // Happens after segment width is changed.
        protected virtual void SegmentWidthAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    ISurfaceManager curSurface = TotalSurface != null ? TotalSurface.CurrentSurface : null;
                    if (curSurface != null)
                    {
                        float segmentWidth = parameter.ValueSingle;
                        // The segment width is written only when it differs, and the SurfaceWidth
                        // parameter is then refreshed from the surface's own SurfaceWidth.
                        if (curSurface.SegmentWidth != segmentWidth)
                        {
                            curSurface.SegmentWidth = segmentWidth;
                            setupParameters["SurfaceWidth"].ValueSingle = curSurface.SurfaceWidth;
                        }

                        // When a project is open and ChangingSurfaceSurface is false,
                        // recalculation and the display refresh run here. They run again below
                        // when the counter is zero.
                        if (!model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean)
                        {
                            if (model.CurrentProject != null)
                            {
                                TotalSurface.RecalculateSegmentValues();
                                TotalSurface.RecalculateSurfaceValues();
                                TotalSurface.RecalculateAllSurfaces();
                                ((SIModel)templateModel).UpdateDisplayFromCurrentProject();
                            }
                        }
                    }
                    // The counter decides whether ActionsAfterChange runs or the counter is
                    // lowered by one, as in the height handler.
                    if (DontStopStartMeasurement == 0)
                    {
                        ActionsAfterChange();
                        if (!model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean)
                        {
                            if (model.CurrentProject != null)
                            {
                                if (curSurface != null)
                                {
                                    TotalSurface.RecalculateSegmentValues();
                                    TotalSurface.RecalculateSurfaceValues();
                                    TotalSurface.RecalculateAllSurfaces();
                                    ((SIModel)templateModel).UpdateDisplayFromCurrentProject();
                                }
                            }
                        }
                    }
                    else
                        DontStopStartMeasurement--;
                    if (ParameterChange.Value == eventArgs.Part)
                        systemParameters["TemplateDirty"].SetValue(true);
                    break;

                case ParameterChange.ValueDomain:
                    {
                        SetupParameterChanged(true);
                    }
                    break;
            }
        }

        // This is called when double what is changed 
        protected virtual void DoubleNoOfAfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;

            // Only Value changes are acted on; other parts are ignored.
            if (ParameterChange.Value == eventArgs.Part)
            {
                // The double setting is applied only when the standard held in oldStandard and the
                // current standard are both ANSIs12_2.
                if (TotalSurface != null &&
                    oldStandard == SIStandard.ANSIs12_2 &&
                    oldStandard == (SIStandard)Enum.Parse(typeof(SIStandard), setupParameters["Standard"].Value.ToString()))
                {
                    if (!model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean)
                    {
                        // The setting is changed only while the current surface has no segment
                        // recordings, that is, when SegmentRecordings is zero or below.
                        if (TotalSurface.CurrentSurface.SegmentRecordings <= 0)
                            TotalSurface.AlterDoubleWhat((DoubleWhat)parameter.Value);
                    }

                    if (ParameterChange.Value == eventArgs.Part)
                        systemParameters["TemplateDirty"].SetValue(true);
                }
                // ActionsAfterChange runs on every Value change, whichever standard is set.
                ActionsAfterChange();
            }
        }

        // Happens after grid cursor is changed.
        protected virtual void GridCursorAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            // For every change part, the display is refreshed from the current project once the
            // sender is an IParameter.
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;

            ((SIModel)(templateModel)).UpdateDisplayFromCurrentProject();
        }

        /// <summary>
        /// Shared veto step for surface parameter edits: under ANSIs12_2 it refuses direct edits to
        /// even-numbered surfaces, otherwise it asks for confirmation.
        /// </summary>
        protected virtual void SurfaceParametersBeforeChangeHandler(object sender,
            ParameterBeforeChangeEventArgs eventArgs)
        {
            // While Init is true, no check or prompt runs and the change goes through.
            if (Init)
                return;

            IParameter parameter = sender as IParameter;
            if (parameter == null) return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                {
                    // Under ANSIs12_2, even surface numbers are the twins that the after-change
                    // handlers update from their odd partner, so a direct edit is refused. For
                    // example, surface 4 fails and surface 3 passes.
                    if (
                        (model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean == false) && 
                        ((SIStandard) Enum.Parse(typeof (SIStandard), setupParameters["Standard"].Value.ToString()) == SIStandard.ANSIs12_2) &&
                        (setupParameters["SurfaceNumber"].ValueInt32%2 == 0))
                    {
                        eventArgs.Fail = true;
                        break;
                    }
                        bool validate;
                        // When the user confirms and validate is true, the before-change actions
                        // run. When validate is false, the counter is raised, so the matching
                        // after-change handler skips ActionsAfterChange once.
                        if (ConfirmChangeSurface(out validate))
                        {
                            if (validate == true)
                                ActionsBeforeChange();
                            else
                                DontStopStartMeasurement += 1;
                        }
                        else
                        {
                            // A declined confirmation fails the change, so no after-change handler
                            // sees a new value.
                            eventArgs.Fail = true;
                            break;
                        }
                }
                    break;

                case ParameterChange.ValueDomain:
                    break;
            }
        }

        // This happens before the total surface type parameter is changed
        protected virtual void TotalSurfaceTypeBeforeChangeHandler(object sender,
            ParameterBeforeChangeEventArgs eventArgs)
        {
            // During Init the type can change without confirmation or the delete prompt.
            if (Init)
                return;

            IParameter parameter = sender as IParameter;
            if (parameter == null) return;


            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    // The setup change must be confirmed first; if it is not, the change fails at
                    // the end of this case.
                    if (ConfirmChange(ConfirmedChange.Setup))
                    {
                        // With more than one surface the user is asked a yes/no question; No fails
                        // the change before ActionsBeforeChange runs.
                        if (TotalSurface.NumberOfSurfaces > 1)
                        {
                            // The localized text for GUI.SI.SurfacesDelete is joined with an
                            // exclamation mark, and the result is passed to GetString again.
                            string text = model.Localization.GetString(string.Concat(new object[]
                            {
                                model.Localization.GetString("GUI.SI.SurfacesDelete"),
                                "!"
                            }));
                            PopUpAnswer answer = model.QueryUser(text, PopUpButtons.YesAndNo, PopUpSeverity.Information);

                            if (PopUpAnswer.No == answer)
                            {
                                eventArgs.Fail = true;
                                break;
                            }
                        }
                        ActionsBeforeChange();
                        break;
                    }
                    eventArgs.Fail = true;
                    break;

                case ParameterChange.ValueDomain:
                    break;
            }
        }

        // Called when full scale needs to be changed for a channel
        public override void UpdateFullScale(TChannels channel)
        {
            // After the base update, the method only goes on when measurementsSupported is false
            // and the channel is one the model accepts.
            base.UpdateFullScale(channel);
            if (measurementsSupported) return;
            if (!model.ValidChannelUsed(channel)) return;

            string channelName = Model.ChannelName(channel);
            // The grid cursor selects the segment whose stored levels are shown.
            int index = model.SetupParameters["GridCursor"].ValueInt32;
            if ((TotalSurface != null) &&
                (TotalSurface.CurrentSurface != null))
            {
                // Full-scale and maximum-input levels come from the segment under the grid cursor,
                // as stored for each channel.
                ISegmentInfo segmentInfo = TotalSurface.CurrentSurface.SegmentInfo(index);
                if (segmentInfo != null)
                {
                    // Only Ch1 and Ch2 are handled; for any other channel the output parameters
                    // are left unchanged.
                    switch (channel)
                    {
                        case TChannels.Ch1:
                            outputParameters["FullScaleLevel" + channelName].SetValue(segmentInfo.FullScaleLevelCh1);
                            outputParameters["MaxInputLevel" + channelName].SetValue(segmentInfo.MaxInputLevelCh1);
                            break;
                        case TChannels.Ch2:
                            outputParameters["FullScaleLevel" + channelName].SetValue(segmentInfo.FullScaleLevelCh2);
                            outputParameters["MaxInputLevel" + channelName].SetValue(segmentInfo.MaxInputLevelCh2);
                            break;
                    }
                }
                else
                {
                    // With no segment at the cursor, both output parameters are marked undefined
                    // instead of keeping old levels.
                    outputParameters["FullScaleLevel" + channelName].Undefined = true;
                    outputParameters["MaxInputLevel" + channelName].Undefined = true;
                }
            }
        }


        /// <summary>
        /// Checks a proposed surface count against the total surface type. It refuses a Custom
        /// shrink when any surface to be removed has recorded segments, and stores the old count
        /// for the after-change handler.
        /// </summary>
        protected virtual void NumberOfSurfacesBeforeChangeHandler(object sender,
            ParameterBeforeChangeEventArgs eventArgs)
        {
            if (Init)
                return;

            IParameter parameter = sender as IParameter;
            if (parameter == null) return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    bool validate = true;
                    // The proposed count comes from NewValue; the parameter itself still holds the
                    // old count here.
                    int no = (int)eventArgs.NewValue;
                    string projectPath = TotalSurface.CurrentPath;
                    // Standard and type are cast straight from the parameter values here, instead
                    // of being parsed from strings as in the other handlers.
                    SIStandard si = (SIStandard)((model.SetupParameters["Standard"].Value));
                    TotalSurfaceType total = (TotalSurfaceType)((model.SetupParameters["TotalSurfaceType"].Value));
                    if (TotalSurfaceType.Custom == total)
                    {
                        // Under ANSIs12_2 a Custom count must be even, because surfaces come in
                        // twin pairs. For example, 7 is refused with a message and 8 passes.
                        if ((SIStandard.ANSIs12_2 == si) && ((no % 2) != 0))
                        {
                            string text = model.Localization.GetString("GUI.Warning.MustBeEqual");
                            model.QueryUser(text,
                                PopUpButtons.Ok, PopUpSeverity.Information);
                            eventArgs.Fail = true;
                            break;
                        }
                        else
                        {
                            // The old count is stored in this branch for
                            // NumberOfSurfacesAfterChangeHandler, which removes or adds surfaces
                            // from it.
                            oldNumberOfSurfaces = parameter.ValueInt32;
                            if (no < oldNumberOfSurfaces)
                            {
                                int recordedSurfaces = 0;
                                string fileName;
                                // Checks each surface that would be removed, from the highest
                                // down. For example, going from 6 to 4 checks surfaces 6 and 5.
                                for (int i = oldNumberOfSurfaces; i > no; i--)
                                {
                                    fileName = SIRecording.FileName(i);
                                    // The recording file name is appended to the project path, so
                                    // CurrentPath must already end with a separator.
                                    if (File.Exists(projectPath + fileName))
                                    {
                                        SIRecording curr = SIRecording.GetRecording(projectPath + fileName, FileMode.Open);
                                        if (curr != null)
                                        {
                                            // A recording counts as used when it has at least one
                                            // segment coordinate; each recording opened here is
                                            // closed again.
                                            List<int> co = curr.SegmentCoordinates();
                                            if (co.Count > 0)
                                                recordedSurfaces++;
                                            curr.Close();
                                        }
                                    }
                                }
                                // One recorded surface among those to be removed is enough to
                                // refuse the whole shrink.
                                if (recordedSurfaces != 0)
                                {
                                    validate = false;
                                    string text = model.Localization.GetString("GUI.Warning.CannotDeleteSurface");
                                    model.QueryUser(text,
                                                PopUpButtons.Ok, PopUpSeverity.Information);
                                }
                            }
                        }
                    }
                    else if (TotalSurfaceType.Box == total)
                    {
                        // A Box type allows exactly one count: 10 under ANSIs12_2 and 5 otherwise;
                        // any other number fails without a message.
                        if (SIStandard.ANSIs12_2 == si)
                        {
                            if (no != 10)
                                validate = false;
                        }
                        else
                        {
                            if (no != 5)
                                validate = false;
                        }
                    }
                    else
                    {
                        // Any type other than Custom or Box refuses every count change.
                        validate = false;
                    }
                    if (validate)
                    {
                        ActionsBeforeChange();
                    }
                    else
                    {
                        eventArgs.Fail = true;
                    }
                    break;

                case ParameterChange.ValueDomain:
                    break;
            }
        }

        /// <summary>
        /// Brings the total surface to the new number of surfaces: surfaces above it are removed and
        /// missing ones are added. The count before the change is the one the before-change handler kept.
        /// </summary>
        protected virtual void NumberOfSurfacesAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    // Surfaces are added or removed only outside Init, with a total surface
                    // present, and while ChangingSurfaceSurface is false; the setup is marked
                    // changed in every case.
                    if (!Init && TotalSurface != null && !model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean)
                    {
                        int no = parameter.ValueInt32;
                        // Removal runs from the old count down to just above the new count. For
                        // example, going from 6 to 4 removes surfaces 6 and 5.
                        for (int i = oldNumberOfSurfaces; i > no; i--)
                            TotalSurface.RemoveSurface(i);
                        // Addition runs from one above the old count up to the new count. For
                        // example, going from 4 to 6 adds surfaces 5 and 6.
                        for (int i = oldNumberOfSurfaces + 1; i <= no; i++)
                            TotalSurface.AddSurface(i, null);
                        ActionsAfterChange();
                    }
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Vetoes a switch to another surface when the number is out of range or the user declines,
        /// and saves the current surface before the switch.
        /// </summary>
        protected virtual void SurfaceNumberBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            if (Init)
                return;

            IParameter parameter = sender as IParameter;
            if (parameter == null) return;
            // A Value change made while the parameter is not validating skips the range check and
            // the prompt and only runs the before-change actions.
            if ((eventArgs.Part == ParameterChange.Value) && (!parameter.Validating))
            {
                ActionsBeforeChange();
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    bool validate = true;
                    int newValue = (int)eventArgs.NewValue;
                    int noOfSurfaces = model.SetupParameters["NumberOfSurfaces"].ValueInt32;
                    // Surface numbers range from 1 to NumberOfSurfaces inclusive. For example,
                    // with 4 surfaces, 0 and 5 fail and 4 passes.
                    validate = ((newValue > 0) && (newValue <= noOfSurfaces));
                    if (validate)
                    {
                        bool causeChange;
                        if (ConfirmChangeSurface(out causeChange))
                        {
                            // As in the other before-change handlers, a false causeChange raises
                            // the counter instead of running the before-change actions.
                            if (causeChange == true)
                                ActionsBeforeChange();
                            else
                                DontStopStartMeasurement += 1;
                            // The surface being left is saved before the selection changes.
                            TotalSurface.CurrentSurface.SaveSurfaceInfo();
                        }
                        else
                            eventArgs.Fail = true;

                    }
                    else
                    {
                        eventArgs.Fail = true;
                        break;
                    }

                    break;

                case ParameterChange.ValueDomain:
                    break;
            }
        }
        /// <summary>
        /// Vetoes a segment height that would make the total height, height times rows, fall
        /// outside roughly 0.01 to 500.
        /// </summary>
        protected virtual void SegmentHeightBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    // Direct edits to even-numbered surfaces under ANSIs12_2 fail silently, as in
                    // SurfaceParametersBeforeChangeHandler.
                    if (
                        (model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean == false) && 
                        ((SIStandard)Enum.Parse(typeof(SIStandard), setupParameters["Standard"].Value.ToString()) ==
                            SIStandard.ANSIs12_2) && (setupParameters["SurfaceNumber"].ValueInt32 % 2 == 0))
                    {
                        eventArgs.Fail = true;
                        break;
                    }
                    else
                    {
                        float height = (float)eventArgs.NewValue;
                        int rows = setupParameters["Rows"].ValueInt32;
                        // For example, 2.5 with 100 rows gives 250 and passes, but with 300 rows
                        // gives 750 and fails. The bounds 0.009999 and 500.001 leave room for
                        // float rounding at 0.01 and 500.
                        if ((height * rows < 0.009999) || (height * rows > 500.001))
                        {
                            // The message shows the rejected height after the localized
                            // out-of-range text.
                            string text = model.Localization.GetString("GUI.General.NumberOutOfRange") + height.ToString();
                            model.QueryUser(text,
                                PopUpButtons.Ok, PopUpSeverity.Information);
                            eventArgs.Fail = true;
                            break;
                        }
                        // Only a value in range reaches the confirmation prompt; a declined prompt
                        // fails the change.
                        bool validate;
                        if (ConfirmChangeSurface(out validate))
                        {
                            if (validate == true)
                                ActionsBeforeChange();
                            else
                                DontStopStartMeasurement += 1;
                        }
                        else
                        {
                            eventArgs.Fail = true;
                            break;
                        }
                    }

                    break;

                case ParameterChange.ValueDomain:

                    break;
            }
        }
        
        /// <summary>
        /// Vetoes a segment width that would make width times columns fall outside roughly 0.01 to
        /// 500, using the same rules as the height check.
        /// </summary>
        protected virtual void SegmentWidthBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null) return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    {
                        if (
                            (model.SetupParameters["ChangingSurfaceSurface"].ValueBoolean == false) &&
                            ((SIStandard)Enum.Parse(typeof (SIStandard),setupParameters["Standard"].Value.ToString()) == SIStandard.ANSIs12_2) &&
                            (setupParameters["SurfaceNumber"].ValueInt32%2 == 0))
                        {
                            eventArgs.Fail = true;
                            break;
                        }
                        else
                        {
                            float width = (float)eventArgs.NewValue;
                            int columns = setupParameters["Columns"].ValueInt32;
                            // For example, 0.5 with 40 columns gives 20 and passes, and 0.0001
                            // with 50 columns gives 0.005 and fails.
                            if ((width * columns < 0.009999) || (width * columns > 500.001))
                            {
                                string text = model.Localization.GetString("GUI.General.NumberOutOfRange") + width.ToString();
                                model.QueryUser(text,
                                    PopUpButtons.Ok, PopUpSeverity.Information);
                                eventArgs.Fail = true;
                                break;
                            }
                            bool validate;
                            // Confirmation decides between running the before-change actions and
                            // raising the counter for the after-change handler.
                            if (ConfirmChangeSurface(out validate))
                            {
                                if (validate == true)
                                    ActionsBeforeChange();
                                else
                                    DontStopStartMeasurement += 1;
                            }
                            else
                            {
                                eventArgs.Fail = true;
                                break;
                            }
                        }
                        break;
                    }
                case ParameterChange.ValueDomain:
                    break;
            }
        }
        #endregion

        #endregion

    }
}
