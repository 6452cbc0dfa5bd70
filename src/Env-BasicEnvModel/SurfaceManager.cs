/*
 * Tracks a rows-by-columns grid of segments for one surface: a SurfaceInfo holds each segment's
 * SegmentInfo, and the chosen SegmentOrder turns a scan index into a row and column. Changes are
 * published by attaching an array of the changed ISegmentInfo objects to the SegmentState
 * parameter's UserObject and then setting its Value to true. The cursor is kept as a packed
 * row/column integer in the GridCursor parameter. The read and edit methods open the recording
 * file by path on each call and close it before returning. CreateSurfaceManager must run before
 * members that use surfaceInfo or the parameters, and the recording-file methods return false or 0
 * while RecordingPath is empty.
 */
using System;
using System.IO;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv {
    /// <summary>
    /// Explicit disposal releases the SurfaceInfo and detaches the published segment array from the
    /// SegmentState parameter. The finalizer only marks the object disposed.
    /// </summary>
    public class SurfaceManager: ISurfaceManager, IDisposable {

        #region - Members -

        /// <summary>
        /// True only while UpdateSurfaceParameters copies surface values into the model's
        /// parameters. During that time the guarded setters and SaveSurfaceInfo do nothing.
        /// </summary>
        protected bool init = false;
        /// <summary>
        /// One SegmentInfo slot per row and column. A slot stays empty until its segment is
        /// visited, loaded or edited. Initialize replaces the whole object whenever Rows or Columns
        /// is set.
        /// </summary>
        protected SurfaceInfo surfaceInfo = null;
        /// <summary>
        /// Set after the first complete LoadData. Later calls only republish what is already in
        /// memory.
        /// </summary>
        private bool dataLoaded = false;

        /// <summary>
        /// Null or empty means there is no recording file, so the file-based methods return false
        /// or 0.
        /// </summary>
        private string recordingPath = null;
        /// <summary>
        /// Handle to the recording file; each method that uses it reassigns it first.
        /// </summary>
        private SIRecording recording = null;
        /// <summary>
        /// GridCursor parameter holding the packed cursor. It is null until CreateSurfaceManager
        /// and after Dispose, and SetCursorParameter then does nothing.
        /// </summary>
        private PRIROLOR.Platform.Utility.IParameter parameterCursor = null;
        /// <summary>
        /// SegmentState parameter through whose UserObject and Value changed segments are
        /// published.
        /// </summary>
        private PRIROLOR.Platform.Utility.IParameter parameterSegmentState = null;
        /// <summary>
        /// Scan pattern used to convert between currentIndex and row/column. It stays at the enum's
        /// default until StepPattern is set.
        /// </summary>
        private SegmentOrder segmentOrder;
        /// <summary>
        /// Position in scan order, from 0 to rows * columns - 1. GetRowAndColumnFromIndex converts
        /// it to a cell under the current StepPattern.
        /// </summary>
        private int currentIndex = 0;
        protected bool disposed = false;
        /// <summary>
        /// Grid size is 1 by 1 unless a constructor, Rows/Columns, LoadData or NewRowsAndColumns
        /// sets it.
        /// </summary>
        private int rows = 1;
        private int columns = 1;

        private PRIROLOR.BasicEnv.Application.IModel model = null;
        private short id = 0;
        private int surfaceNumber = 0;
        private SegmentState state;
        #endregion

        #region - Constructors -

        /// <summary>
        /// open constructor
        /// use other constructor to get registered with model or use
        /// CreateSurfaceManager after using this constructor
        /// </summary>
        public SurfaceManager() { }

        /// <summary>
        /// Constructor that is registered with model
        /// </summary>
        /// <param name="model">reference to model interface</param>
        public SurfaceManager(Application.IModel model) {
            CreateSurfaceManager(model);
        }

        /// <summary>
        /// Constructor that is registered with model
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="columns"></param>
        /// <param name="model"></param>
        public SurfaceManager(Int16 rows, Int16 columns, Application.IModel model) {
            // The dimensions are stored before CreateSurfaceManager so that Initialize creates the
            // SurfaceInfo at this size rather than 1 by 1.
            this.rows = rows;
            this.columns = columns;
            CreateSurfaceManager(model);
        }

        /// <summary>
        /// Binds the manager to a model: it looks up the GridCursor and SegmentState parameters,
        /// resets the scan position, and then creates or rebuilds the SurfaceInfo for the current
        /// rows and columns.
        /// </summary>
        protected void CreateSurfaceManager(Application.IModel model) {
            this.model = model;
            parameterCursor = model.SetupParameters["GridCursor"];
            parameterSegmentState = model.SetupParameters["SegmentState"];
            currentIndex = 0;
            Initialize();
        }


        #endregion

        #region - Destructors -

        /// <summary>
        /// Finalizer path: Dispose(false) leaves every reference in place and only sets disposed.
        /// </summary>
        ~SurfaceManager() {
            Dispose(false);
        }


        #endregion

        #region - Dispose methods -

        /// <summary>
        /// Releases the surface info and the parameter references
        /// </summary>
        public void Dispose() {
            // Suppressing finalization first means the finalizer's Dispose(false) does not run
            // after an explicit disposal.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Clean up any resources being used
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing) {
            // A second Dispose(true) skips the cleanup because disposed is already set.
            lock (this) {
                if (disposing && !disposed) {
                    model = null;
                    parameterCursor = null;

                    // UserObject is cleared before the reference is dropped, so the parameter no
                    // longer holds the last published segment array.
                    if (parameterSegmentState != null) {
                        parameterSegmentState.UserObject = null;
                        parameterSegmentState = null;
                    }

                    if (surfaceInfo != null) {
                        surfaceInfo.Dispose();
                        surfaceInfo = null;
                    }
                }
                disposed = true;
            }
        }

        #endregion

        #region - Properties -

        /// <summary>
        /// Gets & sets the number of this surface
        /// </summary>
        public Int32 SurfaceNumber {
            get { return surfaceNumber; }
            set { surfaceNumber = value; }
        }

        /// <summary>
        /// Gets & sets the unique ID
        /// </summary>
        public Int16 ID {
            get { return id; }
            set { id = value; }
        }

        /// <summary>
        /// Gets & sets the number of rows for the grid (init & stepping segment mode)
        /// </summary>
        public Int32 Rows {
            get { return rows; }
            set {
                // Ignored while init is true. Otherwise Initialize rebuilds surfaceInfo at the new
                // size from the previous instance.
                if (!init) {
                    rows = value;
                    Initialize();
                }
            }
        }

        /// <summary>
        /// Query the number of columns for the grid (init & stepping segment mode)
        /// </summary>
        public Int32 Columns {
            get { return columns; }
            set {
                // Same init guard and rebuild as Rows.
                if (!init) {
                    columns = value;
                    Initialize();
                }
            }
        }

        /// <summary>
        /// Gets the total number of segments of a surface
        /// </summary>
        public Int32 Segments {
            // Example: 3 rows by 4 columns gives 12 segments, so valid scan indices run from 0 to
            // 11.
            get { return rows * columns; }
        }

        /// <summary>
        /// Gets the total number of segment recorded
        /// </summary>
        public Int32 SegmentRecordings {
            get {
                // Opens the recording file on every read of this property and counts the entries
                // returned by SegmentCoordinates. With no path, or a file that cannot be opened,
                // the count is 0.
                if (string.IsNullOrEmpty(recordingPath)) {
                    return 0;
                }

                recording = SIRecording.GetRecording(recordingPath, FileMode.Open);
                if (recording == null) {
                    return 0;
                }

                int number = recording.SegmentCoordinates().Count;
                recording.Close();
                return number;
            }
        }

        /// <summary>
        /// step pattern for surface scan
        /// </summary>
        public SegmentOrder StepPattern {
            get { return segmentOrder; }
            set { segmentOrder = value; }
        }

        /// <summary>
        /// Gets & sets the current segment being worked on
        /// </summary>
        public IGridCoordinates CurrentSegment {
            get {
                int row, column;
                GetRowAndColumnFromIndex(out row, out column, currentIndex);
                return new GridCoordinates(row, column);
            }
            set {
                IGridCoordinates coordinates = value;
                // When the SurfaceInfo has no cursor yet (CursorIndex of -1), it adopts the packed
                // value from the GridCursor parameter, and the requested coordinates are replaced
                // by the ones built from that value.
                if (surfaceInfo.CursorIndex == -1) {
                    surfaceInfo.CursorIndex = model.SetupParameters["GridCursor"].ValueInt32;
                    coordinates = new GridCoordinates(surfaceInfo.CursorIndex);
                }

                // Save segmentInfo background state before updating
                Int32 row, column;
                GetRowAndColumnFromIndex(out row, out column, currentIndex);
                if (surfaceInfo[row, column] == null) {
                    surfaceInfo[row, column] = new SegmentInfo((short)row, (short)column);
                }

                // The target cell is converted back to a scan index under the current StepPattern.
                // SetCursorParameter then moves the segment state and publishes both cells.
                GetIndexFromRowAndColumn(out currentIndex, coordinates.Row, coordinates.Column);

                SetCursorParameter((Int16)coordinates.Row, (Int16)coordinates.Column);
            }
        }

        /// <summary>
        /// Query the first segment.
        /// </summary>
        public IGridCoordinates FirstSegment {
            get {
                int row, column;
                GetRowAndColumnFromIndex(out row, out column, 0);
                return new GridCoordinates(row, column);
            }
        }

        /// <summary>
        /// Query the last segment.
        /// </summary>
        public IGridCoordinates LastSegment {
            get {
                int row, column;
                // The last segment is the cell that index rows * columns - 1 maps to. For example,
                // with RightDownRight, 2 rows and 3 columns, index 5 gives row 1, column 2.
                GetRowAndColumnFromIndex(out row, out column, (rows * columns) - 1);
                return new GridCoordinates(row, column);
            }
        }

        /// <summary>
        /// Moves to next segment in supplied order.
        /// </summary>
        /// <returns></returns>
        public IGridCoordinates NextSegment() {
            // Defaults to updating the cursor parameter, which also publishes the old and new
            // cells.
            return NextSegment(true);
        }

        /// <summary>
        /// Moves to next segment in supplied order.
        /// </summary>
        /// <returns></returns>
        public IGridCoordinates NextSegment(bool cursorUpdate) {
            Int32 row, column;
            GetRowAndColumnFromIndex(out row, out column, currentIndex);

            // Save segmentInfo before updating
            if (surfaceInfo[row, column] == null) {
                surfaceInfo[row, column] = new SegmentInfo((short)row, (short)column);
            }

            // Update to next index
            if (++currentIndex >= rows * columns) {
                currentIndex = 0;
            }
            GetRowAndColumnFromIndex(out row, out column, currentIndex);

            // With cursorUpdate false only currentIndex changes: the GridCursor parameter and the
            // segment states are untouched and nothing is published.
            if (cursorUpdate) {
                SetCursorParameter((Int16)row, (Int16)column);
            }
            return new GridCoordinates(row, column);
        }

        /// <summary>
        /// Move to previous segment. 
        /// </summary>
        /// <returns></returns>
        public IGridCoordinates PreviousSegment() {
            return PreviousSegment(true);
        }

        /// <summary>
        /// Move to previous segment. 
        /// </summary>
        /// <returns></returns>
        public IGridCoordinates PreviousSegment(bool cursorUpdate) {
            Int32 row, column;
            GetRowAndColumnFromIndex(out row, out column, currentIndex);

            // Save segmentInfo before updating
            if (surfaceInfo[row, column] == null) {
                surfaceInfo[row, column] = new SegmentInfo((short)row, (short)column);
            }

            // Update to previous index
            if (--currentIndex < 0) {
                currentIndex = rows * columns - 1;
            }

            GetRowAndColumnFromIndex(out row, out column, currentIndex);

            if (cursorUpdate) {
                SetCursorParameter((Int16)row, (Int16)column);
            }
            return new GridCoordinates(row, column);
        }

        /// <summary>
        /// Move to the segment in the next row of the same column.
        /// </summary>
        /// <returns></returns>
        public IGridCoordinates AboveSegment() {
            // Unlike Next and Previous, the four directional moves only change currentIndex. They
            // neither create a SegmentInfo nor update the cursor parameter.
            int row, column;
            GetRowAndColumnFromIndex(out row, out column, currentIndex);

            // Move to next row
            if (++row >= rows) { row = 0; }

            // The row wraps from the last row back to 0. The new cell is then re-expressed as a
            // scan index under the current StepPattern.
            GetIndexFromRowAndColumn(out currentIndex, row, column);

            return new GridCoordinates(row, column);
        }

        /// <summary>
        /// Move to the segment in the previous row of the same column.
        /// </summary>
        /// <returns></returns>
        public IGridCoordinates BelowSegment() {
            int row, column;
            GetRowAndColumnFromIndex(out row, out column, currentIndex);

            // Move to previous row
            if (--row < 0) { row = rows - 1; }

            // Row 0 wraps to the last row, rows - 1, keeping the same column.
            GetIndexFromRowAndColumn(out currentIndex, row, column);

            return new GridCoordinates(row, column);
        }

        /// <summary>
        /// Move to the segment to the right.
        /// </summary>
        /// <returns></returns>
        public IGridCoordinates RightSegment() {
            int row, column;
            GetRowAndColumnFromIndex(out row, out column, currentIndex);

            // Move to next column
            if (++column >= columns) { column = 0; }

            // The column wraps to 0 after the last one, keeping the same row.
            GetIndexFromRowAndColumn(out currentIndex, row, column);

            return new GridCoordinates(row, column);
        }

        /// <summary>
        /// Move to the segment to the left.
        /// </summary>
        /// <returns></returns>
        public IGridCoordinates LeftSegment() {
            int row, column;
            GetRowAndColumnFromIndex(out row, out column, currentIndex);

            // Move to previous column
            if (--column < 0) { column = columns - 1; }
            // Column 0 wraps to columns - 1.
            GetIndexFromRowAndColumn(out currentIndex, row, column);

            return new GridCoordinates(row, column);
        }

        /// <summary>
        /// Cursor2Index.
        /// </summary>
        /// <param name="cursorValue">The cursor value.</param>
        public void Cursor2Index(Int32 cursorValue) {
            Int16 row;
            Int16 column;
            // Cursor values carry the row in the upper 16 bits and the column in the lower 16.
            // Only currentIndex is set; the cursor parameter is not touched.
            UnpackInteger(cursorValue, out row, out column);
            GetIndexFromRowAndColumn(out currentIndex, row, column);
        }


        public SegmentState State {
            get { return state; }
            set {
                // SetState runs before the field is stored. It applies the state to the cell under
                // the GridCursor parameter and publishes that cell.
                SetState(value);
                state = value;
            }
        }

        public Application.ISegmentInfo SegmentInfo(Int32 cursorValue) {
            // Returns null when no SegmentInfo has been stored for the cell yet.
            return GetSegmentInfo(cursorValue);
        }

        public Application.ISegmentInfo SegmentInfo(Int32 row, Int32 columns) {
            // The row and column are narrowed to Int16 and packed the same way as the GridCursor
            // value.
            return GetSegmentInfo(PackInteger((Int16)row, (Int16)columns));
        }

        public Boolean DeleteData(Int32 cursorValue, bool update) {
            // Returns false with no recording path, a file that cannot be opened, or no segment
            // recording removed for this cursor.
            if (string.IsNullOrEmpty(recordingPath)) {
                return false;
            }

            this.recording = SIRecording.GetRecording(recordingPath, FileMode.Open);
            if (this.recording == null) {
                return false;
            }

            // The file is closed right after the delete and before the result is checked, so both
            // later returns leave it closed.
            SegmentRecording recording = this.recording.DeleteSegment(cursorValue);
            this.recording.Close();
            if (recording == null) {
                return false;
            }

            // The SegmentInfo built from the removed recording serves only to locate its row and
            // column, and that cell is then emptied.
            Application.ISegmentInfo info = new SegmentInfo(recording, true);
            surfaceInfo[info.Row, info.Column] = null;
            // With update false the cell is cleared in memory without publishing.
            if (update) {
                Application.ISegmentInfo[] segments = new Application.ISegmentInfo[] { info };
                parameterSegmentState.UserObject = segments;
                parameterSegmentState.Value = true;
            }
            return true;
        }

        public Boolean ModifyData(Int32 cursorValue, PRIROLOR.Platform.Utility.IParameterCollection parameters) {
            if (string.IsNullOrEmpty(recordingPath)) {
                return false;
            }

            recording = SIRecording.GetRecording(recordingPath, FileMode.Open);
            if (recording == null) {
                return false;
            }

            // A SegmentInfo built from the changed recording replaces the cell and is published on
            // every success, unlike DeleteData, where publishing is optional.
            Application.ISegmentInfo info = new SegmentInfo(recording.ModifyRecording(cursorValue, parameters), model);
            recording.Close();
            this.surfaceInfo[info.Row, info.Column] = info;
            Application.ISegmentInfo[] segments = new Application.ISegmentInfo[] { info };
            parameterSegmentState.UserObject = segments;
            parameterSegmentState.Value = true;
            return true;
        }

        public Boolean ModifyStatus(Int32 cursorValue, Int16 status) {
            if (string.IsNullOrEmpty(recordingPath)) {
                return false;
            }

            recording = SIRecording.GetRecording(recordingPath, FileMode.Open);
            if (recording == null) {
                return false;
            }

            // Same open, change, close and publish sequence as ModifyData, passing a status value
            // instead of parameters.
            Application.ISegmentInfo info = new SegmentInfo(recording.ModifyStatus(cursorValue, status), model);
            recording.Close();
            surfaceInfo[info.Row, info.Column] = info;
            Application.ISegmentInfo[] segments = new Application.ISegmentInfo[] { info };
            parameterSegmentState.UserObject = segments;
            parameterSegmentState.Value = true;
            return true;
        }

        public Boolean WriteData(Int32 cursorValue, PRIROLOR.Platform.Utility.IParameterCollection parameters) {
            if (string.IsNullOrEmpty(recordingPath)) {
                return false;
            }

            recording = SIRecording.GetRecording(recordingPath, FileMode.Open);
            if (recording == null) {
                return false;
            }

            // Same sequence as ModifyData but through WriteRecording. The returned recording's
            // coordinates choose which cell is replaced.
            Application.ISegmentInfo info = new SegmentInfo(recording.WriteRecording(cursorValue, parameters), model);
            recording.Close();
            surfaceInfo[info.Row, info.Column] = info;
            Application.ISegmentInfo[] segments = new Application.ISegmentInfo[] { info };
            parameterSegmentState.UserObject = segments;
            parameterSegmentState.Value = true;
            return true;
        }

        public Boolean ReadData(Int32 cursorValue, PRIROLOR.Platform.Utility.IParameterCollection parameters) {
            if (string.IsNullOrEmpty(recordingPath)) {
                return false;
            }

            recording = SIRecording.GetRecording(recordingPath, FileMode.Open);
            if (recording == null) {
                return false;
            }

            // Copies the stored segment into the supplied parameters. The in-memory SurfaceInfo
            // and the published state are untouched, and the result is whatever ReadRecording
            // reports.
            bool success = recording.ReadRecording(cursorValue, parameters);
            recording.Close();

            return success;
        }

        public string RecordingPath {
            get { return recordingPath; }
            set {
                // A null or empty value is stored as an empty string, which disables the
                // recording-file methods, and no file is created.
                if (string.IsNullOrEmpty(value)) {
                    recordingPath = "";
                    return;
                }

                // The path is rebuilt from its directory, base name and extension. A bare file
                // name has an empty directory, so Combine yields just the name.
                string directory = System.IO.Path.GetDirectoryName(value);
                string fileName =
                    System.IO.Path.GetFileNameWithoutExtension(value) +
                    System.IO.Path.GetExtension(value);
                recordingPath = System.IO.Path.Combine(directory, fileName);

                // A missing file is created with only its header, and closed, when the path is
                // set. An existing file is left alone.
                if (!File.Exists(recordingPath)) {
                    recording = SIRecording.GetRecording(recordingPath, FileMode.Create);
                }
            }
        }

        public string SegmentInfoPath {
            get { return surfaceInfo.Path; }
            set { surfaceInfo.Path = value; }
        }

        public void SetFullPath(string path) {
            // The full path is set together with this manager's ID.
            surfaceInfo.SetFullPath(path, id);
        }

        public bool Exclude(Int32 cursorPosition, bool exclude, bool isCurrent) {
            // hasSGMFile decides both whether the file is consulted and what is returned: true
            // only when a path is set and the file opened.
            bool hasSGMFile = !string.IsNullOrEmpty(recordingPath);
            Application.ISegmentInfo info = null;
            SegmentRecording recording = null;

            if (hasSGMFile) {
                this.recording = SIRecording.GetRecording(recordingPath, FileMode.Open);
                if (this.recording == null) {
                    return false;
                }

                // The local recording holds the segment entry and shadows the field, which still
                // holds the open file.
                recording = this.recording.LookupRecording(cursorPosition);
            }

            if (recording != null) {
                short status = recording.Status;
                if (exclude) {
                    // Bit 0x80 of the status marks exclusion. For example, 0x05 becomes 0x85 when
                    // excluded and 0x85 becomes 0x05 when included; other bits are left alone.
                    status = (short)(status | (short)0x80);
                } else {
                    status = (short)(status & ~(short)0x80);
                }

                // The status change is written to the file, and the cell is replaced by a
                // SegmentInfo built from the updated recording.
                recording = this.recording.ModifyStatus(cursorPosition, status);
                info = new SegmentInfo(recording, model);
                surfaceInfo[info.Row, info.Column] = info;
            } else {
                // Without a stored recording, a fresh SegmentInfo carrying only the exclusion flag
                // replaces the cell, so anything the previous in-memory SegmentInfo held for it is
                // dropped.
                Int16 row;
                Int16 column;
                UnpackInteger(cursorPosition, out row, out column);
                info = new SegmentInfo(row, column);
                info.Excluded = exclude;
                surfaceInfo[row, column] = info;
            }

            // Only the current segment is published. Excluding another cell changes memory and the
            // file without a notification.
            if (isCurrent) {
                Application.ISegmentInfo[] segments = new Application.ISegmentInfo[] { info };
                parameterSegmentState.UserObject = segments;
                parameterSegmentState.Value = true;
            }

            if (hasSGMFile) {
                this.recording.Close();
                return true;
            }

            // Reached when no recording path is set, even though the in-memory cell was still
            // updated.
            return false;
        }

        public void ResetData(bool signal) {
            // Every cell is emptied, and a blank SegmentInfo for each is attached in row-major
            // order (all columns of row 0, then row 1, and so on), regardless of StepPattern.
            Application.ISegmentInfo[] info = new Application.ISegmentInfo[rows * columns];
            int index = 0;
            for (int row = 0; row < rows; row++) {
                for (int column = 0; column < columns; column++) {
                    info[index++] = new SegmentInfo((Int16)row, (Int16)column);
                    surfaceInfo[row, column] = null;
                }
            }

            parameterSegmentState.UserObject = info;

            // With signal false the blank array is only attached and Value is not set. LoadData
            // relies on this to reset quietly before it publishes the loaded data.
            if (signal) {
                parameterSegmentState.Value = true;
            }
        }

        public virtual void LoadData(bool update) {
            // After the first complete load the files are not read again. The in-memory segments
            // are republished and, if update is set, pushed to the model's parameters.
            if (dataLoaded) {
                ReloadData();
                if (update) {
                    UpdateSurfaceParameters();
                }
                return;
            }

            // The reset uses the rows and columns in effect before the XML is read.
            ResetData(false);

            surfaceInfo.ReadXML();
            // The manager's grid size is taken from the SurfaceInfo after reading, so later loops
            // and scan conversions use the stored dimensions.
            this.rows = surfaceInfo.Rows;
            this.columns = surfaceInfo.Columns;

            if (!string.IsNullOrEmpty(recordingPath)) {
                recording = SIRecording.GetRecording(recordingPath, FileMode.Open);
                // If the file cannot be opened, the method returns without republishing and
                // without setting dataLoaded, so the next call attempts the full load again.
                if (recording == null) {
                    return;
                }

                // surfaceInfo is passed by ref, so ReadAll may assign a different SurfaceInfo to
                // this field.
                recording.ReadAll(ref this.surfaceInfo, this.model);
                recording.Close();
            }

            ReloadData();
            if (update) {
                UpdateSurfaceParameters();
            }

            dataLoaded = true;
        }

        public static void DeleteSGMFiles(IStorageFolder dataFolder) {
            // Walks backwards so that, if deleting a node removes it from Nodes, the entries still
            // to be checked keep their indices. The extension test is an ordinal, case-sensitive
            // comparison, so only lowercase .sgm names match.
            for (int index = dataFolder.Nodes.Count - 1; index >= 0; --index) {
                if (System.IO.Path.GetExtension(dataFolder.Nodes[index].Name) == ".sgm") {
                    dataFolder.Nodes[index].Delete(false);
                }
            }
        }

        //Convert segment files to new format
        public static void ConvertSegmentFiles(IStorageFolder dataFolder)
        {
            // Converts every .sgm file in the folder that can be opened. The full path is the
            // device path, the folder path, a backslash and the file name.
            for (int index = 0; index < dataFolder.Nodes.Count; ++index)
            {
                string fileName = dataFolder.Nodes[index].Name;
                if (Path.GetExtension(fileName) == ".sgm")
                {
                    SIRecording SegmentRecording = SIRecording.GetRecording(dataFolder.Device.DevicePath + dataFolder.FullPath + "\\" + fileName, FileMode.Open);
                    if (SegmentRecording == null)
                        continue;

                    // ConvertData receives only the file name, not the full path used to open the
                    // file.
                    SegmentRecording.ConvertData(fileName);
                    SegmentRecording.Close();
                }
            }
        }

        public void ReloadData() {
            // Publishes every cell in row-major order. Empty cells get a blank placeholder that is
            // not stored back into surfaceInfo, and Value is set unconditionally, unlike
            // ResetData.
            Application.ISegmentInfo[] info = new Application.ISegmentInfo[rows * columns];
            int index = 0;
            for (int row = 0; row < rows; row++) {
                for (int column = 0; column < columns; column++) {
                    if (surfaceInfo[row, column] == null) {
                        info[index++] = new SegmentInfo((Int16)row, (Int16)column);
                    } else {
                        info[index++] = surfaceInfo[row, column];
                    }
                }
            }

            parameterSegmentState.UserObject = info;

            parameterSegmentState.Value = true;
        }

        public void SaveSurfaceInfo() {
            // Writing is skipped while init is true, that is, during UpdateSurfaceParameters.
            if (!init) {
                surfaceInfo.WriteXML();
            }
        }

        public void SetCursorParameter(int row, int column) {
            // Without a GridCursor parameter (before CreateSurfaceManager or after Dispose) the
            // cursor does not move and nothing is published.
            if (parameterCursor == null) {
                return;
            }

            Int16 previousRow;
            Int16 previousColumn;
            // The previous position is read from the parameter's packed value rather than from
            // currentIndex, because callers such as NextSegment have already changed currentIndex.
            UnpackInteger(parameterCursor.ValueInt32, out previousRow, out previousColumn);


            Application.ISegmentInfo info = new SegmentInfo((Int16)row, (Int16)column);
            // The segment state follows the cursor: the previous cell's state is copied to the new
            // cell, and the previous cell is reset to None. Moving onto the same cell keeps its
            // state, since the state is read before it is cleared.
            if (surfaceInfo[previousRow, previousColumn] != null) {
                info.State = surfaceInfo[previousRow, previousColumn].State;
                surfaceInfo[previousRow, previousColumn].State = SegmentState.None;
            }
            if (surfaceInfo[row, column] == null) {
                surfaceInfo[row, column] = info;
            }
            // If no previous cell exists, the target receives the default State of a new
            // SegmentInfo, even when the target already existed.
            surfaceInfo[row, column].State = info.State;
            info = surfaceInfo[row, column];

            Application.ISegmentInfo[] segments = new Application.ISegmentInfo[1];
            // Two notifications go out through the same one-element array: first the previous
            // cell, then the new one.
            if (surfaceInfo[previousRow, previousColumn] != null) {
                segments[0] = surfaceInfo[previousRow, previousColumn];
                parameterSegmentState.UserObject = segments;
                parameterSegmentState.Value = true;
            }
            segments[0] = info;
            parameterSegmentState.UserObject = segments;
            parameterSegmentState.Value = true;

            // The packed cursor is written to both the SurfaceInfo and the GridCursor parameter;
            // for example, row 1, column 2 gives 65538.
            surfaceInfo.CursorIndex = PackInteger((Int16)row, (Int16)column);
            parameterCursor.ValueInt32 = surfaceInfo.CursorIndex;
        }

        public void RecalculateSurfaceValues() {
            // Surface-level results are computed by SIPostProcessing from the model and the
            // current SurfaceInfo.
            SIPostProcessing.UpdateSoundPowerSurface(model, surfaceInfo);
        }

        public void RecalculateSegmentValues() {
            // Only cells with both IntensityCPBZ and PressureCPBZ are recalculated. The published
            // array is row-major and, unlike ReloadData, keeps null entries for empty cells.
            Application.ISegmentInfo[] info = new Application.ISegmentInfo[rows * columns];
            int index = 0;
            for (int row = 0; row < rows; row++) {
                for (int column = 0; column < columns; column++) {
                    Application.ISegmentInfo segmentInfo = surfaceInfo[row, column];
                    if (segmentInfo != null && segmentInfo.IntensityCPBZ != null && segmentInfo.PressureCPBZ != null) {
                        segmentInfo.CalculateValues(model);
                    }
                    info[index++] = segmentInfo;
                }
            }

            parameterSegmentState.UserObject = info;
            parameterSegmentState.Value = true;
        }

        public Single SurfaceHeight {
            get { return surfaceInfo.SurfaceHeight; }
            set {
                // Ignored while init is true, as are the surface setters that follow.
                if (!init) {
                    surfaceInfo.SurfaceHeight = value;
                }
            }
        }

        public Single SurfaceWidth {
            get { return surfaceInfo.SurfaceWidth; }
            set {
                if (!init) {
                    surfaceInfo.SurfaceWidth = value;
                }
            }
        }

        public float SegmentHeight {
            get { return surfaceInfo.SegmentHeight; }
            set {
                if (!init) {
                    surfaceInfo.SegmentHeight = value;
                }
            }
        }

        public float SegmentWidth {
            get { return surfaceInfo.SegmentWidth; }
            set {
                if (!init) {
                    surfaceInfo.SegmentWidth = value;
                }
            }
        }

        public string Name {
            get { return surfaceInfo.SurfaceName; }
            set {
                if (!init) {
                    surfaceInfo.SurfaceName = value;
                }
            }
        }

        public bool Excluded {
            get { return surfaceInfo.Excluded; }
        }

        public string ImageName {
            get { return surfaceInfo.ImageName; }
            set {
                if (!init) {
                    surfaceInfo.ImageName = value;
                }
            }
        }

        public int[] ImageSelection {
            get { return surfaceInfo.ImageSelection; }
            set {
                if (!init) {
                    surfaceInfo.ImageSelection = value;
                }
            }
        }

        public int ImageMeasurementBlendMode {
            get { return surfaceInfo.ImageMeasurementBlendmode; }
            set {
                if (!init) {
                    surfaceInfo.ImageMeasurementBlendmode = value;
                }
            }
        }

        public bool ImageMeasurementVisible {
            get { return surfaceInfo.ImageMeasurementVisible; }
            set {
                if (!init) {
                    surfaceInfo.ImageMeasurementVisible = value;
                }
            }
        }

        public Int32 ImageResultBlendMode {
            get { return surfaceInfo.ImageResultBlendmode; }
            set {
                if (!init) {
                    surfaceInfo.ImageResultBlendmode = value;
                }
            }
        }

        public Boolean ImageResultVisible {
            get { return surfaceInfo.ImageResultVisible; }
            set {
                if (!init) {
                    surfaceInfo.ImageResultVisible = value;
                }
            }
        }

        public SurfaceInfo GetSurfaceInfo() {
            return surfaceInfo;
        }

        #endregion

        #region - Methods - 

        /// <summary>
        /// Check if any segment has data in the region to be deleted
        /// </summary>
        /// <param name="newNoOfRows"></param>
        /// <returns></returns>
        public bool RowsHasData(Int32 newNoOfRows) {
            // Checks the rows that shrinking to newNoOfRows would drop, from newNoOfRows to rows -
            // 1; shrinking 5 rows to 3 checks rows 3 and 4. A value at or above the current count
            // checks nothing and returns false.
            for (int row = newNoOfRows; row < this.rows; row++) {
                for (int column = 0; column < this.columns; column++) {
                    Application.ISegmentInfo segmentInfo = this.SegmentInfo(row, column);

                    if (segmentInfo != null && segmentInfo.HasData)
                        return true;
                }
            }

            return false;
        }

        public bool ColumnsHasData(Int32 newNoOfColumns) {
            // Same check for the columns from newNoOfColumns to columns - 1.
            for (int column = newNoOfColumns; column < this.columns; column++) {
                for (int row = 0; row < this.rows; row++) {
                    Application.ISegmentInfo segmentInfo = this.SegmentInfo(row, column);

                    if (segmentInfo != null && segmentInfo.HasData)
                        return true;
                }
            }

            return false;
        }

        public void NewRowsAndColumns(Int32 rows, Int32 columns) {
            // Unlike the Rows and Columns setters, this resizes the existing SurfaceInfo through
            // ChangeSegments and is not blocked by init.
            surfaceInfo.ChangeSegments(rows, columns);
            this.rows = rows;
            this.columns = columns;
        }

        private void Initialize() {
            // The first call creates a SurfaceInfo. Later calls build a new one of the current
            // size from the previous instance, which this manager then stops referencing.
            if (surfaceInfo == null) {
                surfaceInfo = new SurfaceInfo(rows, columns);
            } else {
                surfaceInfo = new SurfaceInfo(rows, columns, surfaceInfo);
            }
        }

        private void GetRowAndColumnFromIndex(out Int32 row, out Int32 column, Int32 index) {
            // Each SegmentOrder defines a walk over the grid. The first eight cases reverse
            // direction on alternate rows or columns, while the last eight walk every row or
            // column from the same side. For example, RightDownRight with 2 rows and 3 columns
            // maps indices 0 to 5 to (0,2), (0,1), (0,0), (1,0), (1,1), (1,2).
            switch (segmentOrder) {
                case SegmentOrder.RightDownRight:
                    row = index / columns;
                    column = index % columns;
                    if ((row % 2) == 0) {
                        column = columns - column - 1;
                    }
                    break;

                case SegmentOrder.RightUpRight:
                    // Rows are counted from the bottom: index 0 lands on row rows - 1, and that
                    // first row is reversed because rows - row is 1 there.
                    row = rows - (index / columns) - 1;
                    column = index % columns;
                    if (((rows - row) % 2) == 1) {
                        column = columns - column - 1;
                    }
                    break;

                case SegmentOrder.LeftDownLeft:
                    row = index / columns;
                    column = index % columns;
                    if ((row % 2) == 1) {
                        column = columns - column - 1;
                    }
                    break;

                case SegmentOrder.LeftUpLeft:
                    row = rows - (index / columns) - 1;
                    column = index % columns;
                    if (((rows - row) % 2) == 0) {
                        column = columns - column - 1;
                    }
                    break;

                case SegmentOrder.UpLeftUp:
                    // Column-major orders divide by rows instead of columns. Here index 0 starts
                    // in the last column: with 2 rows and 3 columns, column = 3 - 0 - 1 = 2, and
                    // since 3 - 2 = 1 is odd the row is not flipped, giving (0,2).
                    column = columns - (index / rows) - 1;
                    row = index % rows;
                    if (((columns - column) % 2) == 0) {
                        row = rows - row - 1;
                    }
                    break;

                case SegmentOrder.UpRightUp:
                    column = index / rows;
                    row = index % rows;
                    if ((column % 2) == 1) {
                        row = rows - row - 1;
                    }
                    break;

                case SegmentOrder.DownLeftDown:
                    column = columns - (index / rows) - 1;
                    row = index % rows;
                    if (((columns - column) % 2) == 1) {
                        row = rows - row - 1;
                    }
                    break;

                case SegmentOrder.DownRightDown:
                    column = index / rows;
                    row = index % rows;
                    if ((column % 2) == 0) {
                        row = rows - row - 1;
                    }
                    break;

                case SegmentOrder.RightDownLeft:
                    // Every row is walked in the same direction. For example, index 4 in a 2 by 3
                    // grid gives row 1 and column 3 - 1 - 1 = 1.
                    row = index / columns;
                    column = columns - (index % columns) - 1;
                    break;

                case SegmentOrder.RightUpLeft:
                    row = rows - (index / columns) - 1;
                    column = columns - (index % columns) - 1;
                    break;

                case SegmentOrder.LeftDownRight:
                    row = index / columns;
                    column = (index % columns);
                    break;

                case SegmentOrder.LeftUpRight:
                    row = rows - (index / columns) - 1;
                    column = (index % columns);
                    break;

                case SegmentOrder.UpLeftDown:
                    row = (index % rows);
                    column = columns - (index / rows) - 1;
                    break;

                case SegmentOrder.UpRightDown:
                    row = (index % rows);
                    column = (index / rows);
                    break;

                case SegmentOrder.DownLeftUp:
                    row = rows - (index % rows) - 1;
                    column = columns - (index / rows) - 1;
                    break;

                case SegmentOrder.DownRightUp:
                    row = rows - (index % rows) - 1;
                    column = (index / rows);
                    break;

                default:
                    // An unlisted order maps every index to the first cell, so all movement stays
                    // on (0,0).
                    row = 0;
                    column = 0;
                    break;
            }
        }

        private Int32 GetCoordinateFromIndex(Int32 index) {
            Int32 row;
            Int32 column;
            GetRowAndColumnFromIndex(out row, out column, index);
            // Gives the packed cursor value for a scan index.
            return PackInteger((Int16)row, (Int16)column);
        }

        private void GetIndexFromRowAndColumn(out int index, int row, int column) {
            // For every listed order this inverts GetRowAndColumnFromIndex, so an in-range index
            // converted to a cell and back is unchanged. For example, with RightDownRight and 3
            // columns, row 0, column 2 gives (1 * 3) - 2 - 1 = 0, and row 1, column 2 gives 3 + 2
            // = 5.
            switch (segmentOrder) {
                case SegmentOrder.RightDownRight:
                    if ((row % 2) == 0) { // even rows count from right
                        index = ((row + 1) * columns) - column - 1;
                    } else { // odd rows count from left
                        index = (row * columns) + column;
                    }
                    break;

                case SegmentOrder.RightUpRight:
                    if (((rows - row) % 2) == 0) {
                        index = ((rows - row - 1) * columns) + column;
                    } else {
                        index = ((rows - row) * columns) - column - 1;
                    }
                    break;

                case SegmentOrder.LeftDownLeft:
                    if ((row % 2) == 0) { // even rows count from left
                        index = (row * columns) + column;
                    } else { // odd rows count from right
                        index = ((row + 1) * columns) - column - 1;
                    }
                    break;

                case SegmentOrder.LeftUpLeft:
                    if (((rows - row) % 2) == 0) { // even rows count from right
                        index = ((rows - row) * columns) - column - 1;
                    } else { // odd rows count from left
                        index = ((rows - row - 1) * columns) + column;
                    }
                    break;

                case SegmentOrder.UpLeftUp:
                    if (((columns - column) % 2) == 0) {
                        index = ((columns - column) * rows) - row - 1;
                    } else {
                        index = ((columns - column - 1) * rows) + row;
                    }
                    break;

                case SegmentOrder.UpRightUp:
                    if ((column % 2) == 0) {
                        index = (column * rows) + row;
                    } else {
                        index = ((column + 1) * rows) - row - 1;
                    }
                    break;

                case SegmentOrder.DownLeftDown:
                    if (((columns - column) % 2) == 0) { // even columns count from top
                        index = ((columns - column - 1) * rows) + row;
                    } else { // odd columns count from bottom
                        index = ((columns - column) * rows) - row - 1;
                    }
                    break;

                case SegmentOrder.DownRightDown:
                    if ((column % 2) == 0) { // even columns count from bottom
                        index = ((column + 1) * rows) - row - 1;
                    } else { // odd columns count from top
                        index = (column * rows) + row;
                    }
                    break;

                case SegmentOrder.RightDownLeft:
                    index = ((row + 1) * columns) - column - 1;
                    break;

                case SegmentOrder.RightUpLeft:
                    index = ((rows - row) * columns) - column - 1;
                    break;

                case SegmentOrder.LeftDownRight:
                    index = (row * columns) + column;
                    break;

                case SegmentOrder.LeftUpRight:
                    index = ((rows - row - 1) * columns) + column;
                    break;

                case SegmentOrder.UpLeftDown:
                    index = (rows * (columns - column - 1)) + row;
                    break;

                case SegmentOrder.UpRightDown:
                    index = (rows * column) + row;
                    break;

                case SegmentOrder.DownLeftUp:
                    index = (rows * (columns - column)) - row - 1;
                    break;

                case SegmentOrder.DownRightUp:
                    index = (rows * (column + 1)) - row - 1;
                    break;

                default:
                    index = 0;
                    break;
            }
        }

        private void UpdateSurfaceParameters() {
            // init stays true while the surface values and then the cursor are pushed to the
            // model, so the guarded setters and SaveSurfaceInfo ignore any value set in between.
            init = true;
            model.SetupParameters["Rows"].Value = surfaceInfo.Rows;
            model.SetupParameters["Columns"].Value = surfaceInfo.Columns;
            model.SetupParameters["SurfaceHeight"].Value = surfaceInfo.SurfaceHeight;
            model.SetupParameters["SurfaceWidth"].Value = surfaceInfo.SurfaceWidth;
            model.SetupParameters["SurfaceName"].Value = ANSISurfaceManager.GetBaseName(surfaceInfo.SurfaceName);
            model.SetupParameters["SurfaceImageAnnotation"].Value = surfaceInfo.ImageName;
            model.SetupParameters["SurfaceImageSelection"].Value = surfaceInfo.ImageSelection;
            model.SetupParameters["SurfaceMeasurementImageBlendMode"].Value = (short)surfaceInfo.ImageMeasurementBlendmode;
            model.SetupParameters["SurfaceMeasurementImageVisible"].Value = surfaceInfo.ImageMeasurementVisible;
            model.SetupParameters["SurfaceResultImageBlendMode"].Value = (short)surfaceInfo.ImageResultBlendmode;
            model.SetupParameters["SurfaceResultImageVisible"].Value = surfaceInfo.ImageResultVisible;
            model.SetupParameters["DoubleNoOf"].Value = surfaceInfo.DoubleNoOf;

            int row;
            int column;
            // The cursor is re-derived from currentIndex, which also republishes the cell under
            // it.
            GetRowAndColumnFromIndex(out row, out column, currentIndex);
            SetCursorParameter(row, column);
            init = false;
        }

        private void SetState(SegmentState state) {
            // A blank SegmentRecording carrying only the GridCursor value supplies the row and
            // column of the cursor cell.
            SegmentRecording recording = new SegmentRecording();
            recording.Coordinate = parameterCursor.ValueInt32;
            Application.ISegmentInfo info = new SegmentInfo(recording, model);

            if (surfaceInfo[info.Row, info.Column] == null) {
                surfaceInfo[info.Row, info.Column] = info;
            }

            // The cell under the cursor, created if missing, gets the new state and is published
            // alone.
            if (surfaceInfo[info.Row, info.Column] != null) {
                surfaceInfo[info.Row, info.Column].State = state;
                Application.ISegmentInfo[] segments = new Application.ISegmentInfo[] { surfaceInfo[info.Row, info.Column] };
                parameterSegmentState.UserObject = segments;
                parameterSegmentState.Value = true;
            }
        }

        /// <summary>
        /// Set SegmentInfo at certain coordinates according to the given SegmentRecording
        /// </summary>
        /// <param name="segmentRecording"></param>
        /// <param name="update"></param>
        public void SetSegmentInfo(SegmentRecording segmentRecording, Boolean update) {
            Application.ISegmentInfo info = new SegmentInfo(segmentRecording, model);
            // Replaces the cell named by the recording's coordinates, discarding any SegmentInfo
            // already there.
            surfaceInfo[info.Row, info.Column] = info;
            if (update) {
                Application.ISegmentInfo[] segments = new Application.ISegmentInfo[] { info };
                parameterSegmentState.UserObject = segments;
                parameterSegmentState.Value = true;
            }
        }

        private bool LoadFromRecording(PRIROLOR.Platform.Utility.IParameterCollection parameters) {
            // Reads the segment at the current scan position into parameters. The result says only
            // whether the file opened; the outcome of ReadRecording is not returned.
            recording = SIRecording.GetRecording(recordingPath, FileMode.Open);
            if (recording != null) {
                Int32 cursorValue = GetCoordinateFromIndex(currentIndex);
                recording.ReadRecording(cursorValue, parameters);
                recording.Close();

                return true;
            }

            return false;
        }

        private Application.ISegmentInfo GetSegmentInfo(Int32 cursorValue) {
            Int16 row;
            Int16 column;
            UnpackInteger(cursorValue, out row, out column);
            if (surfaceInfo[row, column] == null) {
                return null;
            }

            return surfaceInfo[row, column];
        }

        private int PackInteger(Int16 upper, Int16 lower) {
            // The row goes to the upper 16 bits and the column to the lower ones; for example, (2,
            // 3) gives 131072 + 3 = 131075.
            return (upper << 16) + lower;
        }

        private void UnpackInteger(Int32 anInt32, out Int16 upper, out Int16 lower) {
            upper = (Int16)(anInt32 >> 16);
            // Shifting left and then arithmetically right by 16 sign-extends the low half, so
            // 131075 unpacks to row 2 (131075 >> 16) and column 3.
            lower = (Int16)((anInt32 << 16) >> 16);
        }
        #endregion
    }
}
