using System;
using System.IO;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Surfaces come in pairs: an odd number is the half (N/2) surface and the next even number is
    /// its full (N) twin, whose rows or columns are twice the half's, as chosen by
    /// DoubleRowsOrCols. For example, surface 3 (halfN) pairs with surface 4 (fullN).
    /// </summary>
    public class ANSITotalSurface : SITotalSurface
    {
        #region Constructors

        public ANSITotalSurface(IModel model)
        {
            this.model = model;
            surfaceCollection = new ANSISurfaceCollection(model);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Uses the surface number to add a new ANSI surfacemanager to the current surface collection.
        /// All created surfacemanagers is automatically added to the the totalsurface collection.
        /// If the surface already is created in the totalsurface collection, the existing is returned.
        /// </summary>
        /// <param name="surfaceNumber">Unique surfaceNumber to assigned the created surfacemanager</param>
        /// <returns>The created surfaceManager</returns>
        public IANSISurfaceManager AddSurface(int surfaceNumber)
        {
            IANSISurfaceManager surface = (IANSISurfaceManager)surfaceCollection.GetSurface(surfaceNumber);
            if (surface == null)
            {
                // Parity picks the type: 5 gives halfN, 6 gives fullN. The test here is "!= 0", so
                // a negative odd number also gives halfN; the other AddSurface overloads test "==
                // 1".
                surface = new ANSISurfaceManager(model, (surfaceNumber % 2 != 0) ? ANSIType.halfN : ANSIType.fullN);
                surface.SurfaceNumber = surfaceNumber;
                // The SegmentOrder setup parameter is cast directly, so it must hold a
                // SegmentOrder value.
                surface.StepPattern = (SegmentOrder)model.SetupParameters["SegmentOrder"].Value;
                surface.SetFullPath(pathName);
                surface.RecordingPath = pathName + SIRecording.FileName(surfaceNumber);
                surface.SegmentInfoPath = pathName + SurfaceInfo.FileName(surfaceNumber);
                surface.CurrentSegment = surface.FirstSegment;
                // The manager is stored under its number, so later GetSurface calls return this
                // instance and do not create another.
                surfaceCollection.Add(surface, surfaceNumber);
            }
            return surface;
        }
        /// <summary>
        /// Uses the surface number to add a couple of surfacemanagers to the current surface collection.
        /// All created surfacemanagers is automatically added to the the totalsurface collection.
        /// If the surface already is created in the totalsurface collection, no surface is added
        /// </summary>
        /// <param name="surfaceNumber"></param>
        public override void AddSurfaces(int surfaceNumber, string name)
        {
            // Only an odd number creates a pair. An even number does nothing, because the full
            // surface is always built from its half.
            if ((surfaceNumber % 2 == 1))
            {
                IANSISurfaceManager surface = (IANSISurfaceManager)surfaceCollection.GetSurface(surfaceNumber);
                if (surface == null)
                {
                    surface = new ANSISurfaceManager(model, ANSIType.halfN);
                    surface.SurfaceNumber = surfaceNumber;
                    surface.StepPattern = (SegmentOrder)model.SetupParameters["SegmentOrder"].Value;
                    surface.SetFullPath(pathName);
                    surface.RecordingPath = pathName + SIRecording.FileName(surfaceNumber);
                    surface.SegmentInfoPath = pathName + SurfaceInfo.FileName(surfaceNumber);
                    surface.CurrentSegment = surface.FirstSegment;
                    surfaceCollection.Add(surface, surfaceNumber);
                    // With a null name, no name is set and no surface info is saved here.
                    if (name != null)
                    {
                        // LoadData requires the halfN and fullN suffixes in the names and throws
                        // InvalidDataException without them.
                        surface.Name = name + ANSISurfaceManager.halfN;
                        surface.SaveSurfaceInfo();
                    }
                    // The full twin is always half + 1.
                    int fullNumber = surfaceNumber + 1;
                    IANSISurfaceManager surfaceSecond = (IANSISurfaceManager)surfaceCollection.GetSurface(fullNumber);
                    // An existing full twin is left as it is, even when the half surface was only
                    // just created.
                    if (surfaceSecond == null)
                    {
                        DoubleWhat doubleDirection = surface.DoubleRowsOrCols;
                        // A 5x8 half gives 10x8 with ROWS and 5x16 with COLUMNS. A product above
                        // 32767 would wrap in the short cast.
                        short rows = (short)((doubleDirection == DoubleWhat.Rows) ? surface.Rows * 2 : surface.Rows);
                        short columns = (short)((doubleDirection == DoubleWhat.Columns) ? surface.Columns * 2 : surface.Columns);
                        surfaceSecond = new ANSISurfaceManager(rows, columns, model, ANSIType.fullN);
                        surfaceSecond.SurfaceNumber = fullNumber;
                        surfaceSecond.StepPattern = (SegmentOrder)model.SetupParameters["SegmentOrder"].Value;
                        surfaceSecond.SetFullPath(pathName);
                        surfaceSecond.RecordingPath = pathName + SIRecording.FileName(fullNumber);
                        surfaceSecond.SegmentInfoPath = pathName + SurfaceInfo.FileName(fullNumber);
                        // The full surface starts at the half surface's FirstSegment.
                        surfaceSecond.CurrentSegment = surface.FirstSegment;
                        surfaceCollection.Add(surfaceSecond, fullNumber);
                        if (name != null)
                        {
                            surfaceSecond.Name = name + ANSISurfaceManager.fullN;
                            surfaceSecond.SaveSurfaceInfo();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the surface number to add a new surfacemanager to the current surface collection.
        /// All created surfacemanagers is automatically added to the the totalsurface collection.
        /// If the surface already is created in the totalsurface collection, the existing is returned.
        /// </summary>
        /// <param name="surfaceNumber">Unique surfaceNumber to assigned the created surfacemanager</param>
        /// <returns>The created surfaceManager</returns>
        public override ISurfaceManager AddSurface(int surfaceNumber, string name)
        {
            IANSISurfaceManager surface = (IANSISurfaceManager)surfaceCollection.GetSurface(surfaceNumber);
            if (surface == null)
            {
                surface = new ANSISurfaceManager(model, (surfaceNumber % 2 == 1) ? ANSIType.halfN : ANSIType.fullN);
                surface.SurfaceNumber = surfaceNumber;
                surface.StepPattern = (SegmentOrder)model.SetupParameters["SegmentOrder"].Value;
                surface.SetFullPath(pathName);
                surface.RecordingPath = pathName + SIRecording.FileName(surfaceNumber);
                surface.SegmentInfoPath = pathName + SurfaceInfo.FileName(surfaceNumber);
                surface.CurrentSegment = surface.FirstSegment;
                surfaceCollection.Add(surface, surfaceNumber);
                if (name != null)
                {
                    surface.Name = name;
                    surface.SaveSurfaceInfo();
                }
            }
            return surface;
        }

        /// <summary>
        /// Removes a surface and all files connected to it, from the totalsurface collection
        /// </summary>
        /// <param name="surfaceNumber">The surfacenumber of the surface that is to be removed</param>
        public override void RemoveSurface(int surfaceNumber)
        {
            // Only this number is removed, not its twin. The files are deleted even when no
            // manager is registered under the number.
            ISurfaceManager surface = surfaceCollection.GetSurface(surfaceNumber);
            if (surface != null)
            {
                // The manager is taken out of the collection before it is disposed.
                surfaceCollection.Remove(surface);
                (surface as ANSISurfaceManager).Dispose();
                surface = null;
            }
            // File names are joined to pathName by plain concatenation, so pathName must already
            // end with a directory separator.
            string recordingPath = SIRecording.FileName(surfaceNumber);
            if (System.IO.File.Exists(pathName + recordingPath))
            {
                System.IO.File.Delete(pathName + recordingPath);
            }
            string surfaceInfoPath = SurfaceInfo.FileName(surfaceNumber);
            if (System.IO.File.Exists(pathName + surfaceInfoPath))
            {
                System.IO.File.Delete(pathName + surfaceInfoPath);
            }            
        }

        /// <summary>
        /// Loads the surfacecollection for an ANSI file.
        /// The surface collection holds a twofold number of surfaces, as each type is saved separately due to compability issues. 
        /// For every type (ie. N/2/fullN) a surfacemanager is created and added to the current surface collection. 
        /// The collection of surfacemanagers is now used to fill up the SetupParameter with surfacenames.
        /// </summary>
        public override void LoadData()
        {
            // Locking on this serialises LoadData with any other code that locks this object.
            lock (this)
            {
                // ReadXML runs before NumberOfSurfaces, Type and SelectedSurface are read below.
                ReadXML();

                int cSurface = currSurf;
                // currSurf is set to 1 for the duration of the load and restored before fillParam.
                currSurf = 1;   //First surface is fetched

                int noSurfaces = NumberOfSurfaces;
                TotalSurfaceType mType = Type;                 //To ensure correct set SetupPArameters
                int selSurface = SelectedSurface;                //To ensure correct set SetupPArameters

                // NumberOfSurfaces is expected to be even, because each pass fills the two slots i
                // and i + 1.
                string[] names = new string[noSurfaces];
                object[] data = new object[noSurfaces];
                for (int i = 0; i < noSurfaces; i += 2)
                {
                    // Pass i = 0 loads surfaces 1 and 2, and pass i = 2 loads surfaces 3 and 4. j
                    // is always the odd (halfN) number.
                    int j = i + 1;
                    IANSISurfaceManager sm = AddSurface(j);
                    sm.LoadData(false);
                    IANSISurfaceManager smF = AddSurface(j + 1);
                    smF.LoadData(false);
                    if (smF.Rows != sm.Rows * 2 && smF.Columns != sm.Columns * 2)
                    {
                        throw new InvalidDataException("ANSI (N/2, N): Mismatch in dimensions!");
                    }

                    // Both names must carry the suffix added when the pair was created.
                    if (!sm.Name.Contains(ANSISurfaceManager.halfN) || !smF.Name.Contains(ANSISurfaceManager.fullN))
                    {
                        throw new InvalidDataException("ANSI (N/2, N): Mismatch in names!");
                    }

                    names[i] = sm.Name;
                    names[i + 1] = smF.Name;
                    // data holds the boxed surface numbers, in the same order as names.
                    data[i] = j;
                    data[i + 1] = j + 1;
                }

                currSurf = cSurface;                                     //Restore current surface;
                fillParam(names, data);                                                    //Fill surface Setupparameter
            }
        }

        /// <summary>
        /// Checks to see if the ANSIsurface has any measurement data. SinceANSI always overwrites eith N/2 or N, 
        /// one of the surfaces (the one non current surface) always have data. In order for ANSI to still have Data,
        /// relevant data must exist in both surfaces
        /// </summary>
        public override bool HasData
        {
            get
            {
                // Data counts only when both surfaces of the pair have recordings. TwinSurface(0)
                // looks up the twin of the current surface.
                if (CurrentSurface.SegmentRecordings > 0)
                {
                    IANSISurfaceManager surface = TwinSurface(0);
                    if (surface.SegmentRecordings > 0)       //Second surface (N/2/fullN) also has data
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// When a new surface is created. Both its N/2 and N surface are created
        /// </summary>
        /// <param name="original">Original IANSISurfaceManager, that ar to be copied</param>
        public override void NewSurface(IANSISurfaceManager original)
        {
            // The original is expected to be the halfN surface; its full twin takes the next
            // number.
            int newSurf = original.SurfaceNumber + 1;
            DoubleWhat doubleDirection = original.DoubleRowsOrCols;
            short rows = (short)((doubleDirection == DoubleWhat.Rows) ? original.Rows * 2 : original.Rows);
            short columns = (short)((doubleDirection == DoubleWhat.Columns) ? original.Columns * 2 : original.Columns);
            IANSISurfaceManager newsSurface = new ANSISurfaceManager(rows, columns, model, ANSIType.fullN);
            // CopySurface sets CurrentSegment only for halfN, so the full surface's cursor is set
            // here.
            newsSurface.CurrentSegment = new GridCoordinates(0, 0);
            CopySurface(ref newsSurface, newSurf, original);
        }

        /// <summary>
        /// When new surfaces are created, both its N/2 and N surface are also created
        /// </summary>
        /// <param name="original">Original ISurfaceManager, that ar to be copied</param>
        /// <param name="newNames">Empty array, with the names of copied surfaces</param>
        public override void NewSurfaces(ISurfaceManager original, ref string[] newNames)
        {
            // Original surface n becomes the pair 2n - 1 (half) and 2n (full). For example,
            // surface 3 becomes surfaces 5 and 6.
            int newSurf = original.SurfaceNumber * 2;
            // The half surface keeps the original's rows and columns.
            IANSISurfaceManager newSurface = new ANSISurfaceManager((short)original.Rows, (short)original.Columns, model, ANSIType.halfN);
            CopySurface(ref newSurface, newSurf - 1, original);

            DoubleWhat doubleDirection = newSurface.DoubleRowsOrCols;
            short rows = (short)((doubleDirection == DoubleWhat.Rows) ? newSurface.Rows * 2 : newSurface.Rows);
            short columns = (short)((doubleDirection == DoubleWhat.Columns) ? newSurface.Columns * 2 : newSurface.Columns);
            IANSISurfaceManager newNSurface = new ANSISurfaceManager(rows, columns, model, ANSIType.fullN);
            // The full surface is copied from the new half rather than the original, so its name
            // uses the half's BaseName and its excludes are doubled from the half.
            CopySurface(ref newNSurface, newSurf, newSurface);

            // newNames is indexed by surface number minus one, so it needs at least 2n entries.
            newNames[newNSurface.SurfaceNumber - 1] = newNSurface.Name;
            newNames[newSurface.SurfaceNumber - 1] = newSurface.Name;

        }

        /// <summary>
        /// Alters the directionality of the surface. No only for the current surface but also for the twin surface
        /// </summary>
        /// <param name="nDouble">The new directionality</param>
        public override void AlterDoubleWhat(DoubleWhat nDouble)
        {
            IANSISurfaceManager half = null;
            IANSISurfaceManager full = null;
            int currSurfNo = 0;
            int curSurface = SelectedSurface;

            // If the selected surface is even, it is the full surface and the half is one below
            // it. If it is odd, it is the half and the full is one above. currSurfNo always ends
            // up as the full surface's number.
            if ((curSurface % 2) == 0)
            {
                half =(IANSISurfaceManager) Surface(curSurface - 1);
                full = (IANSISurfaceManager)CurrentSurface;
                currSurfNo = curSurface;
            }
            else
            {
                half = (IANSISurfaceManager)CurrentSurface;
                full =(IANSISurfaceManager) Surface(curSurface + 1);
                currSurfNo = curSurface + 1;
            }

            half.DoubleRowsOrCols = nDouble;
            full.DoubleRowsOrCols = nDouble;
            // The full grid is reshaped, so its cursor goes back to (0, 0).
            full.CurrentSegment = new GridCoordinates(0, 0);

            int newRows = ((nDouble == DoubleWhat.Rows) ? half.Rows * 2 : half.Rows);
            int newColumns = ((nDouble == DoubleWhat.Columns) ? half.Columns * 2 : half.Columns);
            full.NewRowsAndColumns(newRows, newColumns);
            // This runs after the resize, so the excluded segments are written into the new
            // dimensions.
            DoubleExcludes(full, half);
            half.SaveSurfaceInfo();
            full.SaveSurfaceInfo();
            // The SurfaceNumber parameter is reassigned only when the full surface is selected.
            // AlwaysUpdate is raised for that single assignment and cleared straight after.
            if (currSurfNo == curSurface)
            {
                model.SetupParameters["SurfaceNumber"].AlwaysUpdate = true;
                model.SetupParameters["SurfaceNumber"].ValueInt32 = curSurface;
                model.SetupParameters["SurfaceNumber"].AlwaysUpdate = false;
            }
        }

        /// <summary>
        /// When an existing surface is doubled, the twin surface must also be modified
        /// </summary>
        public override void DoubleExisting()
        {
            // Both 3 and 4 give half = 4 and ndSurfaceNo = 3. The surface at the even number is
            // renumbered down to the odd slot as halfN, and a new full surface is then built at
            // the even number.
            int half = (currSurf % 2) == 0 ? currSurf : currSurf + 1;

            int ndSurfaceNo = half - 1;
            // Clearing the odd slot first frees its number and files for the renumbered surface.
            RemoveSurface(ndSurfaceNo);

            IANSISurfaceManager NDHalf = surfaceCollection.GetSurface(half) as IANSISurfaceManager;
            // The collection is keyed by number, so the manager is removed and re-added under
            // ndSurfaceNo.
            surfaceCollection.Remove(NDHalf);

            NDHalf.CurrentSegment = new GridCoordinates(0, 0);
            NDHalf.DoubleRowsOrCols = (DoubleWhat)model.SetupParameters["DoubleNoOf"].Value;
            NDHalf.RecordingPath = pathName + SIRecording.FileName(ndSurfaceNo);
            NDHalf.SegmentInfoPath = pathName + SurfaceInfo.FileName(ndSurfaceNo);
            NDHalf.SurfaceNumber = ndSurfaceNo;
            NDHalf.Type = ANSIType.halfN;
            // The name is rebuilt from BaseName plus the halfN suffix that LoadData requires.
            NDHalf.Name = NDHalf.BaseName + ANSISurfaceManager.halfN;

            surfaceCollection.Add(NDHalf, ndSurfaceNo);

            NDHalf.SaveSurfaceInfo();

            string newRecording = SIRecording.FileName(ndSurfaceNo);
            string oldRecording = SIRecording.FileName(half);

            // File.Move throws when the destination exists, so any recording already at the new
            // name is deleted first.
            if (System.IO.File.Exists(pathName + oldRecording))
            {
                if (System.IO.File.Exists(pathName + newRecording))
                {
                    System.IO.File.Delete(pathName + newRecording);
                }
                System.IO.File.Move(pathName + oldRecording, pathName + newRecording);
            }            

            // NewSurface builds the full twin at ndSurfaceNo + 1, which reuses the even number
            // that was just vacated.
            NewSurface(NDHalf);

            model.SetupParameters["SurfaceNumber"].AlwaysUpdate = true;
            model.SetupParameters["SurfaceNumber"].ValueInt32 = currSurf;
            model.SetupParameters["SurfaceNumber"].AlwaysUpdate = false;
        }

        /// <summary>
        /// Finds the first double point that does not have the same surface number. I.e. finds the N/2 surface.
        /// </summary>
        /// <param name="surfaceNumber">Surface number to compare in the search for the twin</param>
        /// <returns>First ANSIsurface that is of type "N/2"</returns>
        public override IANSISurfaceManager TwinSurface(int surfaceNumber)
        {
            // Zero means the current surface. 4 gives 3 and 3 gives 4. The "as" cast yields null
            // if the result is not an IANSISurfaceManager.
            int checkSurfNo = (surfaceNumber == 0) ? currSurf : surfaceNumber;
            int twin = checkSurfNo + (((checkSurfNo % 2) == 0 ? -1 : 1));
            return this.Surface(twin) as IANSISurfaceManager;
        }

        /// <summary>
        /// Copies the contents of a surfacemanager to another, and makes it a full ANSI (N) with all the correct contents and stuff
        /// </summary>
        /// <param name="destination">New surface to copy</param>
        /// <param name="surfaceNo">Destiantion surface number</param>
        /// <param name="source">Original surface to copy from</param>
        private void CopySurface(ref IANSISurfaceManager destination, int surfaceNo, ISurfaceManager source)
        {
            destination.SurfaceNumber = surfaceNo;
            destination.SurfaceHeight = source.SurfaceHeight;
            destination.SurfaceWidth = source.SurfaceWidth;
            destination.StepPattern = source.StepPattern;
            destination.ImageName = source.ImageName;

            destination.ImageMeasurementBlendMode = source.ImageMeasurementBlendMode;
            destination.ImageMeasurementVisible = source.ImageMeasurementVisible;
            destination.ImageResultBlendMode = source.ImageResultBlendMode;
            destination.ImageResultVisible = source.ImageResultVisible;
            // The selection is copied into a new array, so the two surfaces do not share one.
            destination.ImageSelection = new int[source.ImageSelection.Length];
            source.ImageSelection.CopyTo(destination.ImageSelection, 0);

            // The type comes from the destination's constructor argument.
            if (destination.Type == ANSIType.halfN)
            {
                destination.Name = source.Name + ANSISurfaceManager.halfN;
                destination.CurrentSegment = source.CurrentSegment;
                CopyExcludes(destination, source);
            }
            else
            {
                // For fullN, the source must be an ANSISurfaceManager; otherwise the "as" cast
                // gives null and reading BaseName throws.
                destination.Name = (source as ANSISurfaceManager).BaseName + ANSISurfaceManager.fullN;
                DoubleExcludes(destination, source);
            }

            destination.SetFullPath(pathName);
            destination.RecordingPath = pathName + SIRecording.FileName(surfaceNo);
            destination.SegmentInfoPath = pathName + SurfaceInfo.FileName(surfaceNo);
            // The surface is registered and saved last, after its number and paths are set.
            surfaceCollection.Add(destination, surfaceNo);
            destination.SaveSurfaceInfo();
        }

        /// <summary>
        /// Whenever a surface is doubled in either direction, all double points are also doubled
        /// </summary>
        /// <param name="destination">New surface to copy</param>
        /// <param name="original">Original surface to copy from</param>
        private void DoubleExcludes(IANSISurfaceManager destination, ISurfaceManager original)
        {
            int originalColumns = original.Columns;
            int originalRows = original.Rows;

            // Any value other than COLUMNS doubles the rows.
            bool isColumns = destination.DoubleRowsOrCols == DoubleWhat.Columns;
            int columnAdd = (isColumns) ? 2 : 1;
            int rowAdd = (!isColumns) ? 2 : 1;
            
            original.GetSurfaceInfo();
            SurfaceInfo info = destination.GetSurfaceInfo();

            for (int i = 0; i < originalRows; i++)
            {
                for (int j = 0; j < originalColumns; j++)
                {
                    ISegmentInfo segInfo = original.SegmentInfo(i, j);
                    if (segInfo != null)
                    {
                        bool isExcluded = segInfo.Excluded;
                        if (isExcluded)
                        {
                            // Each excluded cell (i, j) marks two cells. With COLUMNS these are
                            // (i, 2j) and (i, 2j + 1); otherwise they are (2i, j) and (2i + 1, j).
                            // For example, an excluded (2, 3) with ROWS marks (4, 3) and (5, 3).
                            int row = i * rowAdd;
                            int column = j * columnAdd;
                            // Cells are created on demand. Cells that are not excluded in the
                            // original leave the destination untouched.
                            if (info[row, column] == null)
                            {
                                info[row, column] = new SegmentInfo((short)row, (short)column);
                            }
                            info[row, column].Excluded = isExcluded;
                            row += isColumns ? 0 : 1;
                            column += isColumns ? 1 : 0;
                            if (info[row, column] == null)
                            {
                                info[row, column] = new SegmentInfo((short)row, (short)column);
                            }
                            info[row, column].Excluded = isExcluded;
                        }
                    }
                }
            }        
        }

        #endregion

    }
}
