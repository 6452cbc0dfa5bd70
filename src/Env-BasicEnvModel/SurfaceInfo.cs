/*
 * Holds one examined surface: a grid of segment entries, the surface size in cm, an image name and
 * selection rectangle, display flags and a set of measurement arrays. FileName and SetFullPath
 * build the file path. WriteXML saves part of this state in a fixed element order, and ReadXML
 * walks the same elements back, rebuilding only the segments that were saved as excluded. Surface
 * and segment sizes are linked through the row and column counts, so those counts must be set
 * before the sizes. Static helpers convert a selection rectangle between a fixed 212x160 panel and
 * a bitmap size that SetBitmapSize sets once for all instances.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv {
    using System;
    using System.Text;
    using System.Xml;
    using System.IO;
    using System.Globalization;

    using PRIROLOR.Platform.Data;
    using PRIROLOR.Platform.Utility;

    /// <summary>
    /// Implements ISurfaceInfo and IDisposable; Dispose releases the SegmentInfo objects held in
    /// the grid.
    /// </summary>
    public class SurfaceInfo : ISurfaceInfo, IDisposable {
        
        /// <summary>
        /// Fixed size of the image panel in screen pixels; the coordinate helpers scale against it.
        /// </summary>
        private const int IMAGEPANEL_WIDTH = 212;
        private const int IMAGEPANEL_HEIGHT = 160;
        /// <summary>
        /// Static, so one bitmap size is shared by every instance and by both coordinate helpers;
        /// it stays 0 until SetBitmapSize is called.
        /// </summary>
        private static int bitmapWidth = 0;
        private static int bitmapHeight = 0;
        /// <summary>
        /// Lock object used only by FileName.
        /// </summary>
        private static object lockObj = new object();

        /// <summary>
        /// Must be called before Screen2ImageCoordinates or Image2ScreenCoordinates, since both
        /// derive their scale factors from these two values.
        /// </summary>
        public static void SetBitmapSize(int width, int height) {
            bitmapWidth = width;
            bitmapHeight = height;
        }

        /// <summary>
        /// Maps a four-entry screen rectangle, indexed by ISImagePane.Index, to bitmap pixels by
        /// dividing each edge by panel size / bitmap size. Example: with a 424x320 bitmap, factorX
        /// = 212/424 = 0.5, so a screen left edge of 100 becomes 100/0.5 = 200. The cast to int
        /// truncates toward zero, so a round trip can lose a pixel.
        /// </summary>
        public static int[] Screen2ImageCoordinates(int[] screenSelection) {
            double factorX = ((double)IMAGEPANEL_WIDTH / bitmapWidth);
            double factorY = ((double)IMAGEPANEL_HEIGHT / bitmapHeight);
            int[] imageSelection = new int[4];
            // X edges (left, right) use factorX and Y edges (top, bottom) use factorY, so
            // non-uniform scaling is handled per axis.
            imageSelection[((int)(ISImagePane.Index.ImageIndexLeft))] = (int)(screenSelection[((int)(ISImagePane.Index.ImageIndexLeft))] / factorX);
            imageSelection[((int)(ISImagePane.Index.ImageIndexTop))] = (int)(screenSelection[((int)(ISImagePane.Index.ImageIndexTop))] / factorY);
            imageSelection[((int)(ISImagePane.Index.ImageIndexRight))] = (int)(screenSelection[((int)(ISImagePane.Index.ImageIndexRight))] / factorX);
            imageSelection[((int)(ISImagePane.Index.ImageIndexBottom))] = (int)(screenSelection[((int)(ISImagePane.Index.ImageIndexBottom))] / factorY);
            return imageSelection;
        }

        /// <summary>
        /// Inverse of Screen2ImageCoordinates: multiplies each edge by the same factors. Example:
        /// with a 424x320 bitmap, an image left edge of 200 times 0.5 gives 100. The input must
        /// hold at least four entries, or the indexing throws.
        /// </summary>
        public static int[] Image2ScreenCoordinates(int[] imageSelection) {
            double factorX = ((double)IMAGEPANEL_WIDTH / bitmapWidth);
            double factorY = ((double)IMAGEPANEL_HEIGHT / bitmapHeight);
            int[] screenSelection = new int[4];
            screenSelection[((int)(ISImagePane.Index.ImageIndexLeft))] = (int)(imageSelection[((int)(ISImagePane.Index.ImageIndexLeft))] * factorX);
            screenSelection[((int)(ISImagePane.Index.ImageIndexTop))] = (int)(imageSelection[((int)(ISImagePane.Index.ImageIndexTop))] * factorY);
            screenSelection[((int)(ISImagePane.Index.ImageIndexRight))] = (int)(imageSelection[((int)(ISImagePane.Index.ImageIndexRight))] * factorX);
            screenSelection[((int)(ISImagePane.Index.ImageIndexBottom))] = (int)(imageSelection[((int)(ISImagePane.Index.ImageIndexBottom))] * factorY);
            return screenSelection;
        }
        #region fields
        
        /// <summary>
        /// Grid indexed [row, column] with the dimensions given by rows and columns; entries may be
        /// null, for example for segments that were not excluded after ReadXML.
        /// </summary>
        private ISegmentInfo[,] segments;

        private int rows;          // Anzahl der Zeilen

        private int columns;      // Anzahl der Spalten
        
        /// <summary>
        /// Holds the row in the upper 16 bits and the column in the lower 16 bits, as ReadXML
        /// decodes it; row 2, column 3 is stored as (2 &lt;&lt; 16) | 3 = 131075.
        /// </summary>
        private int cursorIndex;       // Cursorposition im Messdialog

        private string path;        // Pfad zur XML-Datei mit den Segment-Infos (inclusive des Dateinamens)

        private float surfaceHeight;   // Höhe der Untersuchungsfläche (in cm)

        private float surfaceWidth;   // Breite der Untersuchungsfläche (in cm)

        private float segmentHeight;   // Höhe eins Messareals (in cm)

        private float segmentWidth;  // Breite eines Messareals (in cm)

        private string surfaceName;    // ShortName of the Surface

        private string imageName;      // Name der Bilddatei

        /// <summary>
        /// Length 1 means no selection. Length 4 holds left, top, right and bottom at the
        /// ISImagePane.Index positions; only that form is written by WriteXML.
        /// </summary>
        private int[] imageSelection;  // an active Selection of an Image ... 

        /// <summary>
        /// Stored and round-tripped through XML as a plain integer; this class gives the value no
        /// meaning.
        /// </summary>
        private int imageMeasurementBlendmode;  // Info for the Measurememt Process

        private int imageResultBlendmode;       // Info for Print/Review Process
        
        #region To Store the Values from Ultrasound Measurement
        /// <summary>
        /// The fields in this region are plain storage for other code: they are neither written to
        /// XML nor copied by the copy constructor.
        /// </summary>
        private short pressureZ;

        private short pressureA;

        /// <summary>
        /// Defaults to true; ReadXML changes it only when the file holds exactly "0" or "1".
        /// </summary>
        private bool imageMeasurementVisible = true;

        private bool imageResultVisible = true;

        private short[] intensityZ;

        private short[] intensityA;

        private short[] piIndexA;

        private short[] piIndexZ;

        private short[] powerZ;

        private short[] powerA;

        private short[] pressureCPBZ;

        private short[] pressureCPBA;

        private short[] intensityCPBZ;

        private short[] intensityCPBA;

        private short[] piIndexCPB;

        private short[] powerCPBZ;

        private short[] powerCPBA;

        private short[] statusCPB;

        private short statusBroadbandZ;

        private short statusBroadbandA;
        #endregion
        private bool excluded;         // Nicht messbare Untersuchungsfläche

        /// <summary>
        /// Stored and read back by its enum name.
        /// </summary>
        private DoubleWhat doubleNoOf = DoubleWhat.Rows;

        /// <summary>
        /// Not copied by the copy constructor and not saved to XML.
        /// </summary>
        private short[] dynamicCapabilityCpb;

        /// <summary>
        /// Set by Dispose(bool) on both the explicit and the finalizer path; only the explicit path
        /// uses it to avoid disposing the segments twice.
        /// </summary>
        protected bool disposed;
        #endregion

        #region constructors / destructors

        /// <summary>
        /// Builds a 1x1 grid with a 1 cm square surface, so each segment size also starts at 1 cm.
        /// </summary>
        public SurfaceInfo() {
            surfaceName = "";
            imageName = "";
            imageSelection = new int[1];
            rows = 1;
            columns = 1;
            cursorIndex = 0;
            // rows and columns are assigned above this line because the SurfaceHeight and
            // SurfaceWidth setters divide by them to derive the segment size.
            SurfaceHeight = 1.0f;
            SurfaceWidth = 1.0f;
            // Matrix mit Messinfos
            segments = new ISegmentInfo[rows, columns];

            excluded = false;
            doubleNoOf = DoubleWhat.Rows;
        }

        /// <summary>
        /// Same defaults as the parameterless constructor, but with the given grid size; segment
        /// sizes become 1/rows and 1/columns cm. A count of 0 makes those divisions yield infinity,
        /// and a negative count makes the array allocation throw.
        /// </summary>
        public SurfaceInfo(int rows, int columns) {
            surfaceName = "";
            imageName = "";
            imageSelection = new int[1];
            this.rows = rows;
            this.columns = columns;
            cursorIndex = 0;
            SurfaceHeight = 1.0f;
            SurfaceWidth = 1.0f;
            // Matrix mit Messinfos
            segments = new ISegmentInfo[rows, columns];

            excluded = false;

            doubleNoOf = DoubleWhat.Rows;
        }

        /// <summary>
        /// Copies settings from another surface into a grid of a possibly different size. Segment
        /// entries, the image selection array and the segment objects are shared by reference, not
        /// cloned, so disposing either instance also disposes segments the other still holds.
        /// </summary>
        public SurfaceInfo(int rows, int columns, SurfaceInfo surfaceInfo) {
            this.rows = rows;
            this.columns = columns;
            // Copied as the raw packed value, without checking it against the new row and column
            // counts.
            cursorIndex = surfaceInfo.cursorIndex;
            surfaceName = surfaceInfo.SurfaceName;
            ImageName = surfaceInfo.ImageName;
            ImageSelection = surfaceInfo.ImageSelection;
            // Passing through the property recomputes the segment size for the new row count; for
            // example, a 10 cm surface copied into 4 rows gives 2.5 cm segments, whatever the
            // source's row count was.
            SurfaceHeight = surfaceInfo.SurfaceHeight;
            SurfaceWidth = surfaceInfo.SurfaceWidth;
            ImageMeasurementBlendmode = surfaceInfo.ImageMeasurementBlendmode;
            ImageMeasurementVisible = surfaceInfo.ImageMeasurementVisible;
            ImageResultBlendmode = surfaceInfo.ImageResultBlendmode;
            ImageResultVisible = surfaceInfo.ImageResultVisible;
            Path = surfaceInfo.Path;
            segments = new ISegmentInfo[rows, columns];
            // Loops over the new dimensions; the source indexer returns null outside its own grid,
            // so growing leaves the new cells null and shrinking drops the surplus cells.
            for (int i = 0; i < Rows; i++) {
                for (int j = 0; j < Columns; j++) {
                    segments[i, j] = surfaceInfo[i, j];
                }
            }

            excluded = surfaceInfo.Excluded;

            doubleNoOf = surfaceInfo.DoubleNoOf;
        }

        /// <summary>
        /// Disposes every SegmentInfo in the current grid and replaces it with an empty grid of the
        /// new size. SegmentHeight and SegmentWidth keep their values until SurfaceHeight or
        /// SurfaceWidth is next assigned.
        /// </summary>
        public void ChangeSegments(int rows, int columns) {
            // Uses the old counts, which still match the old array, so the loop stays within its
            // bounds.
            for (int i = 0; i < Rows; i++) {
                for (int j = 0; j < Columns; j++) {
                    SegmentInfo si = segments[i, j] as SegmentInfo;
                    if (si != null) {
                        si.Dispose();
                    }
                }
            }
            // The new counts are set only after the old segments are released, and before the new
            // array is allocated from them.
            this.rows = rows;
            this.columns = columns;
            segments = new ISegmentInfo[rows, columns];
        }

        /// <summary>
        /// The finalizer path only marks the object as disposed; managed segments are not touched
        /// here because they may already have been finalized.
        /// </summary>
        ~SurfaceInfo() {
            Dispose(false);
        }


        /// <summary>
        /// Suppresses finalization first, so the finalizer will not call Dispose(false) later.
        /// </summary>
        public void Dispose() {
            GC.SuppressFinalize(this);
            this.Dispose(true);
        }

        /// <summary>
        /// Follows the standard dispose pattern: only a disposing call releases references and
        /// disposes segments, and the disposed flag guards that work so a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            lock (this) {
                if (disposing) {
                    if (!this.disposed) {
                        // If you need to do it more than once, 
                        // then set references to null here...            
                        path = null;
                        // Clearing path as well makes any later WriteXML call return immediately.
                        imageName = null;

                        // Only entries that are actually SegmentInfo instances are disposed; other
                        // ISegmentInfo implementations and null cells are skipped.
                        for (int i = 0; i < rows; i++) {
                            for (int j = 0; j < columns; j++) {
                                SegmentInfo si = segments[i, j] as SegmentInfo;
                                if (si != null) {
                                    si.Dispose();
                                    si = null;
                                }
                            }
                        }
                    }
                }
                // Set on both paths, so a finalizer call after an explicit Dispose finds the flag
                // already true.
                this.disposed = true;
            }
        }
        #endregion

        /// <summary>
        /// Returns the bare file name for a surface number; numbers up to 1 share the unnumbered
        /// name. Example: 1 gives "SegmentInfos.xml" and 3 gives "SegmentInfos3.xml".
        /// </summary>
        public static string FileName(int surfaceNo) {
            lock (lockObj) {
                string fileName = "SegmentInfos";
                if (surfaceNo > 1) {
                    fileName = fileName + surfaceNo.ToString() + ".xml";
                }else{
                    fileName += ".xml";
                }
                return fileName;
            }
        }

        /// <summary>
        /// Concatenates the folder and file name with no separator added, so the caller's folder
        /// string must already end with one.
        /// </summary>
        public void SetFullPath(string path, int surfaceNo) {
            this.path = path + FileName(surfaceNo);
        }

        /// <summary>
        /// Loads the settings saved by WriteXML from path and returns true only if the file exists
        /// and its first node is the SegmentInfos root. Only IOException is swallowed; a malformed
        /// number or enum value throws out of the method after the finally block has restored an
        /// array and closed the reader.
        /// </summary>
        public bool ReadXML() {
            bool retVal = false;
            BKXmlTextReader reader = null;
            // Element depth counter: it starts at 1 for the root, rises on each non-empty start
            // tag, falls on each end tag, and the loop stops when the root's end tag brings it
            // back to 0.
            int counter = 1;
            string attrib;
            // r, c and excludedS collect the children of the current Segment element and are used
            // when its end tag arrives.
            int r = 0;
            int c = 0;
            bool excludedS = false;
            // Reset even when the file is missing, so a failed load always leaves the cursor at
            // the first cell.
            cursorIndex = 0;
            try {
                if (File.Exists(path)) {
                    // Replaces the grid before reading, so a file that exists but has the wrong
                    // root still discards the old segment entries.
                    segments = new ISegmentInfo[rows, columns];
                    reader = new BKXmlTextReader(path);
                    // WriteXML writes no XML declaration, so the first node read here is the root
                    // element itself.
                    reader.Read();
                    if (reader.Name.Contains("SegmentInfos")) {
                        // Set to null so the grid is rebuilt on the first Segment end tag, after
                        // the Rows and Columns elements that precede it in the file have set the
                        // dimensions.
                        segments = null;
                        imageName = "";
                        surfaceName = "";
                        imageSelection = new int[1];
                        // Depth is checked before Read, so nothing after the root's end tag is
                        // consumed.
                        while (counter > 0 && reader.Read()) {
                            switch (reader.NodeType) {
                                case XmlNodeType.Element:
                                    // An empty element has no end tag to decrement the counter, so
                                    // it must not increment it either.
                                    if (reader.IsEmptyElement) {
                                        break;
                                    }
                                    counter++;
                                    switch (reader.Name) {
                                        case "R":
                                            // Each value element is read by stepping onto its text
                                            // node; the following end tag is then handled by the
                                            // EndElement case.
                                            reader.Read();
                                            // If the element has no text, Read has already landed
                                            // on its end tag; the check after this switch
                                            // decrements the counter for it.
                                            if (reader.NodeType != XmlNodeType.Text) {
                                                break;
                                            }
                                            attrib = reader.Value;
                                            r = int.Parse(attrib);
                                            break;
                                        case "C":
                                            reader.Read();
                                            if (reader.NodeType != XmlNodeType.Text) {
                                                break;
                                            }
                                            attrib = reader.Value;
                                            c = int.Parse(attrib);
                                            break;
                                        case "Exclude":
                                            reader.Read();
                                            if (reader.NodeType != XmlNodeType.Text) {
                                                break;
                                            }
                                            attrib = reader.Value;
                                            // Any value other than "0" or "1" leaves excludedS
                                            // unchanged from the previous segment.
                                            if (attrib == "0") excludedS = false; 
                                            else if (attrib == "1") excludedS = true;
                                            break;
                                        case "Rows":
                                            reader.Read();
                                            if (reader.NodeType != XmlNodeType.Text) {
                                                break;
                                            }
                                            attrib = reader.Value;
                                            // Only the count changes here; the grid is allocated
                                            // from it later, and segment sizes are not recomputed.
                                            rows = int.Parse(attrib);
                                            break;
                                        case "Columns":
                                            reader.Read();
                                            if (reader.NodeType != XmlNodeType.Text) {
                                                break;
                                            }
                                            attrib = reader.Value;
                                            columns = int.Parse(attrib);
                                            break;
                                        case "SurfaceH":
                                            reader.Read();
                                            if (reader.NodeType != XmlNodeType.Text) {
                                                break;
                                            }
                                            attrib = reader.Value;
                                            // Going through the property derives segmentHeight
                                            // from the rows value read so far, which WriteXML
                                            // places before this element.
                                            SurfaceHeight = float.Parse(attrib, CultureInfo.InvariantCulture);
                                            break;
                                        case "SurfaceW":
                                            reader.Read();
                                            if (reader.NodeType != XmlNodeType.Text) {
                                                break;
                                            }
                                            attrib = reader.Value;
                                            SurfaceWidth = float.Parse(attrib, CultureInfo.InvariantCulture);
                                            break;
                                        case "SurfaceN":
                                            reader.Read();
                                            if (reader.NodeType != XmlNodeType.Text) {
                                                break;
                                            }
                                            surfaceName = reader.Value;
                                            break;
                                        case "ImageN":
                                            reader.Read();
                                            if (reader.NodeType != XmlNodeType.Text) {
                                                break;
                                            }
                                            imageName = reader.Value;
                                            break;
                                        case "ImageL":
                                            // The first image edge found turns the one-entry "no
                                            // selection" array into a four-entry rectangle; later
                                            // edges reuse it.
                                            if (imageSelection.Length == 1) {
                                                imageSelection = new int[4];
                                            }
                                            reader.Read();
                                            if (reader.NodeType != XmlNodeType.Text) {
                                                break;
                                            }
                                            attrib = reader.Value;
                                            imageSelection[(int)ISImagePane.Index.ImageIndexLeft] = int.Parse(attrib);
                                            break;
                                        case "ImageT":
                                            if (imageSelection.Length == 1) {
                                                imageSelection = new int[4];
                                            }
                                            reader.Read();
                                            if (reader.NodeType != XmlNodeType.Text) {
                                                break;
                                            }
                                            attrib = reader.Value;
                                            imageSelection[(int)ISImagePane.Index.ImageIndexTop] = int.Parse(attrib);
                                            break;
                                        case "ImageR":
                                            if (imageSelection.Length == 1) {
                                                imageSelection = new int[4];
                                            }
                                            reader.Read();
                                            if (reader.NodeType != XmlNodeType.Text) {
                                                break;
                                            }
                                            attrib = reader.Value;
                                            imageSelection[(int)ISImagePane.Index.ImageIndexRight] = int.Parse(attrib);
                                            break;
                                        case "ImageB":
                                            if (imageSelection.Length == 1) {
                                                imageSelection = new int[4];
                                            }
                                            reader.Read();
                                            if (reader.NodeType != XmlNodeType.Text) {
                                                break;
                                            }
                                            attrib = reader.Value;
                                            imageSelection[(int)ISImagePane.Index.ImageIndexBottom] = int.Parse(attrib);
                                            break;
                                        case "ImageMBM":
                                            reader.Read();
                                            if (reader.NodeType != XmlNodeType.Text) {
                                                break;
                                            }
                                            attrib = reader.Value;
                                            imageMeasurementBlendmode = int.Parse(attrib);
                                            break;
                                        case "ImageMV":
                                            reader.Read();
                                            if (reader.NodeType != XmlNodeType.Text) {
                                                break;
                                            }
                                            attrib = reader.Value;
                                            if (attrib == "0") imageMeasurementVisible = false;
                                            else if (attrib == "1") imageMeasurementVisible = true;
                                            break;
                                        case "ImageRBM":
                                            reader.Read();
                                            if (reader.NodeType != XmlNodeType.Text) {
                                                break;
                                            }
                                            attrib = reader.Value;
                                            imageResultBlendmode = int.Parse(attrib);
                                            break;
                                        case "ImageRV":
                                            reader.Read();
                                            if (reader.NodeType != XmlNodeType.Text) {
                                                break;
                                            }
                                            attrib = reader.Value;
                                            if (attrib == "0") imageResultVisible = false;
                                            else if (attrib == "1") imageResultVisible = true;
                                            break;
                                        case "CursorIndex":
                                            reader.Read();
                                            if (reader.NodeType != XmlNodeType.Text) {
                                                break;
                                            }
                                            attrib = reader.Value;
                                            // Unpacks the stored value as row in the upper 16 bits
                                            // and column in the lower 16. Example: 131075 gives
                                            // column 131075 & 0xFFFF = 3 and row 131075 >> 16 = 2.
                                            int valueI = int.Parse(attrib);
                                            int cI = valueI & 0xFFFF ;
                                            int rI = valueI >> 16;
                                            // Compared against the counts already read from the
                                            // file; a cell outside the grid falls back to 0, the
                                            // first cell.
                                            if (cI < columns && rI < rows) {
                                                cursorIndex = valueI;
                                            } else {
                                                cursorIndex = 0;
                                            }
                                            break;
                                        case "Excluded":         // gehört zu surfaceInfo
                                            reader.Read();
                                            if (reader.NodeType != XmlNodeType.Text) {
                                                break;
                                            }
                                            attrib = reader.Value;
                                            // bool.Parse accepts the "true"/"false" text that
                                            // WriteXML writes for this element.
                                            excluded = bool.Parse(attrib);
                                            break;
                                        case "DoubleNoOf":
                                            reader.Read();
                                            if (reader.NodeType != XmlNodeType.Text) {
                                                break;
                                            }
                                            attrib = reader.Value;
                                            // Parsed by enum name with case-sensitive matching,
                                            // matching the ToString output written by WriteXML.
                                            doubleNoOf = (DoubleWhat)Enum.Parse(typeof(DoubleWhat), attrib, false);
                                            break;
                                        default:
                                            break;
                                    }
                                    // Catches the end tag reached by a value element that had no
                                    // text, so the depth counter stays balanced.
                                    if (reader.NodeType == XmlNodeType.EndElement) {
                                        counter--;
                                    }
                                    break;
                                case XmlNodeType.EndElement:
                                    // A Segment end tag creates a fresh entry from the R, C and
                                    // Exclude values collected since the start of that segment;
                                    // HasData starts false because measurement data is not stored
                                    // in this file.
                                    if (reader.Name == "Segment") {
                                        ISegmentInfo si = new SegmentInfo((short)r, (short)c);
                                        si.Excluded = excludedS;
                                        si.HasData = false;
                                        try {
                                            // The grid is created here only if no earlier segment
                                            // has created it, using the rows and columns read so
                                            // far.
                                            if (segments == null) {
                                                segments = new ISegmentInfo[rows, columns];
                                            }
                                            // The indexer ignores cells outside the grid, and any
                                            // exception from creating the entry is swallowed, so a
                                            // bad segment is simply skipped.
                                            this[r, c] = si;
                                        } catch {}
                                    }
                                    // Every end tag, including the root's, lowers the depth; the
                                    // root's brings it to 0 and ends the loop.
                                    counter--;
                                    break;
                            }
                        }
                        retVal = true;
                    }
                }
            } catch (IOException) {
            } finally {
                // Guarantees a non-null grid after any exit, including when the root had no
                // Segment children or an exception was thrown mid-read.
                if (segments == null) {
                    segments = new ISegmentInfo[rows, columns];
                }
                if (reader != null) {
                    reader.Close();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Saves the surface settings to path in the order ReadXML relies on: Rows and Columns
        /// first, then sizes, names, the image selection, display flags, excluded segments, cursor,
        /// the Excluded flag and DoubleNoOf. Any exception is swallowed, and the writer is closed
        /// in finally.
        /// </summary>
        public void WriteXML() {
            // Locks on the instance, the same lock Dispose(bool) takes, so a save and a dispose
            // cannot run at the same time.
            lock (this) {
                XmlTextWriter xtwWriter = null;
                // A null path means no target file, including after Dispose, so nothing is
                // written.
                if (path == null) {   // It is no SurfaceInfo
                    return;
                }
                try {
                    // XmlTextWriter creates or overwrites the file at path.
                    xtwWriter = new XmlTextWriter(path, Encoding.UTF8);
                    xtwWriter.Formatting = Formatting.Indented;
                    xtwWriter.WriteStartElement("SegmentInfos");

                    xtwWriter.WriteStartElement("Rows");
                    xtwWriter.WriteValue(rows);
                    xtwWriter.WriteEndElement();

                    xtwWriter.WriteStartElement("Columns");
                    xtwWriter.WriteValue(columns);
                    xtwWriter.WriteEndElement();

                    xtwWriter.WriteStartElement("SurfaceH");
                    // The "R" round-trip format with the invariant culture lets float.Parse in
                    // ReadXML restore the exact value whatever the system locale.
                    xtwWriter.WriteString(surfaceHeight.ToString("R", CultureInfo.InvariantCulture));
                    xtwWriter.WriteEndElement();

                    xtwWriter.WriteStartElement("SurfaceW");
                    xtwWriter.WriteString(surfaceWidth.ToString("R", CultureInfo.InvariantCulture));
                    xtwWriter.WriteEndElement();

                    xtwWriter.WriteStartElement("SurfaceN");
                    // A null name is written as an empty element so the element is still present.
                    if (surfaceName == null) {
                        xtwWriter.WriteValue("");
                    }else{
                        xtwWriter.WriteValue(surfaceName);
                    }
                    xtwWriter.WriteEndElement();

                    xtwWriter.WriteStartElement("ImageN");
                    if (imageName == null) {
                        xtwWriter.WriteValue("");
                    } else {
                        xtwWriter.WriteValue(imageName);
                    }
                    xtwWriter.WriteEndElement();
                    // The four edges are written only for a full rectangle; a one-entry "no
                    // selection" array writes none, and ReadXML then keeps its one-entry default.
                    if (imageSelection.Length == 4){
                        xtwWriter.WriteStartElement("ImageL");
                        xtwWriter.WriteValue(imageSelection[(int)ISImagePane.Index.ImageIndexLeft]);
                        xtwWriter.WriteEndElement();

                        xtwWriter.WriteStartElement("ImageT");
                        xtwWriter.WriteValue(imageSelection[(int)ISImagePane.Index.ImageIndexTop]);
                        xtwWriter.WriteEndElement();

                        xtwWriter.WriteStartElement("ImageR");
                        xtwWriter.WriteValue(imageSelection[(int)ISImagePane.Index.ImageIndexRight]);
                        xtwWriter.WriteEndElement();

                        xtwWriter.WriteStartElement("ImageB");
                        xtwWriter.WriteValue(imageSelection[(int)ISImagePane.Index.ImageIndexBottom]);
                        xtwWriter.WriteEndElement();
                    }
                    xtwWriter.WriteStartElement("ImageMBM");
                    xtwWriter.WriteValue(imageMeasurementBlendmode);
                    xtwWriter.WriteEndElement();

                    xtwWriter.WriteStartElement("ImageMV");
                    if (imageMeasurementVisible == true) {
                        xtwWriter.WriteValue("1");
                    } else {
                        xtwWriter.WriteValue("0");
                    }
                    xtwWriter.WriteEndElement();

                    xtwWriter.WriteStartElement("ImageRBM");
                    xtwWriter.WriteValue(imageResultBlendmode);
                    xtwWriter.WriteEndElement();

                    xtwWriter.WriteStartElement("ImageRV");
                    if (imageResultVisible == true) {
                        xtwWriter.WriteValue("1");
                    } else {
                        xtwWriter.WriteValue("0");
                    }
                    xtwWriter.WriteEndElement();
                    // Walks the grid row by row; only excluded segments are saved, so after a
                    // reload the non-excluded cells are null.
                    for (int i = 0; i < rows; i++) {
                        for (int j = 0; j < columns; j++) {
                            ISegmentInfo si = segments[i, j];
                            // Because of this filter, the Exclude value written below is always
                            // "1".
                            if (si != null && si.Excluded) {
                                xtwWriter.WriteStartElement("Segment");

                                xtwWriter.WriteStartElement("R");
                                xtwWriter.WriteValue(i);
                                xtwWriter.WriteEndElement();

                                xtwWriter.WriteStartElement("C");
                                xtwWriter.WriteValue(j);
                                xtwWriter.WriteEndElement();

                                xtwWriter.WriteStartElement("Exclude");
                                if (si.Excluded == true) {
                                    xtwWriter.WriteValue("1");
                                } else {
                                    xtwWriter.WriteValue("0");
                                }
                                xtwWriter.WriteEndElement();

                                xtwWriter.WriteEndElement();
                            }
                        }
                    }
                    // Written after Rows and Columns so that ReadXML can bounds-check the packed
                    // cell against them.
                    xtwWriter.WriteStartElement("CursorIndex");
                    xtwWriter.WriteValue(cursorIndex);
                    xtwWriter.WriteEndElement();

                    xtwWriter.WriteStartElement("Excluded");
                    // Written as XML boolean text ("true" or "false"), which is different from the
                    // "1"/"0" form used for the other flags.
                    xtwWriter.WriteValue(excluded);
                    xtwWriter.WriteEndElement();

                    xtwWriter.WriteStartElement("DoubleNoOf");
                    xtwWriter.WriteValue(doubleNoOf.ToString());
                    xtwWriter.WriteEndElement();

                    // Closes the SegmentInfos root element.
                    xtwWriter.WriteEndElement();
                } catch {
                } finally {
                    if (xtwWriter != null) {
                        xtwWriter.Close();
                    }
                }
            }
        }

        #region properties
        /// <summary>
        /// Bounds-checked access: negative or out-of-range indices return null on get and are
        /// ignored on set, so no exception is thrown. Bounds use rows and columns, so those must
        /// match the array dimensions.
        /// </summary>
        public ISegmentInfo this[int row, int column] {
            get {
                if (row < 0 || column < 0) {
                    return null;
                }
                if (row < rows && column < columns) {
                    return segments[row, column];
                }
                return null;
            }
            set {
                if (row < 0 || column < 0) {
                    return;
                }
                if (row < rows && column < columns) {
                    segments[row, column] = value;
                }
            }
        }

        /// <summary>
        /// Exposes the array itself; assigning it does not update Rows or Columns, so the caller
        /// must keep the dimensions consistent.
        /// </summary>
        public ISegmentInfo[,] Segments {
            get { return segments; }
            set { segments = value; }
        }

        public string Path {
            get { return path; }
            set { path = value; }
        }
        /// <summary>
        /// Changes only the count, not the grid or the segment sizes; use ChangeSegments to resize
        /// the array along with it.
        /// </summary>
        public int Rows {
            get { return rows; }
            set { 
                if (rows != value) {
                    rows = value;
                } 
            }
        }
        /// <summary>
        /// Same rule as Rows: the count changes but the grid array and segment width stay as they
        /// are.
        /// </summary>
        public int Columns {
            get { return columns; }
            set { 
                if (columns != value) {
                    columns = value;
                } 
            }
        }
        /// <summary>
        /// Uses the packed row/column form that ReadXML checks; this setter accepts any value
        /// without checking it.
        /// </summary>
        public int CursorIndex {
            get { return cursorIndex; }
            set { 
                if (cursorIndex != value) {
                    cursorIndex = value;
                }
            }
        }
        /// <summary>
        /// Each assignment also derives segmentHeight = surfaceHeight / rows. Example: 10 cm over 4
        /// rows gives 2.5 cm; 0 rows gives infinity.
        /// </summary>
        public float SurfaceHeight {
            get { return surfaceHeight; }
            set { 
                surfaceHeight = value;
                segmentHeight = (float)((double)surfaceHeight / (double)rows);
            }
        }
        /// <summary>
        /// Each assignment also derives segmentWidth = surfaceWidth / columns. Example: 12 cm over
        /// 3 columns gives 4 cm.
        /// </summary>
        public float SurfaceWidth {
            get { return surfaceWidth; }
            set { 
                surfaceWidth = value;
                segmentWidth = (float)((double)surfaceWidth / (double)columns);
            }
        }
        /// <summary>
        /// The inverse link: setting the segment height rescales the surface. Example: 2.5 cm with
        /// 3 rows makes the surface 7.5 cm. An unchanged value leaves both fields as they are.
        /// </summary>
        public float SegmentHeight {
            get { return segmentHeight; }
            set {
                if (segmentHeight != value) {
                    segmentHeight = value;
                    surfaceHeight = segmentHeight * rows;
                }
            }
        }
        /// <summary>
        /// Setting the segment width rescales the surface to segmentWidth * columns. Example: 4 cm
        /// with 5 columns gives 20 cm.
        /// </summary>
        public float SegmentWidth {
            get { return segmentWidth; }
            set {
                if (segmentWidth != value) {
                    segmentWidth = value;
                    surfaceWidth = segmentWidth * columns;
                }
            }
        }
        public string SurfaceName {
            get { return surfaceName; }
            set { 
                if (surfaceName != value) {
                    surfaceName = value;

                }
            }
        }
        public string ImageName {
            get { return imageName; }
            set { 
                if (imageName != value) {
                    imageName = value;
                } 
            }
        }
        /// <summary>
        /// Gets and sets the array itself, not a copy, so changes made through the returned array
        /// alter this instance.
        /// </summary>
        public int[] ImageSelection
        {
            get { return imageSelection; }
            set { imageSelection = value; }
        }
        public int ImageMeasurementBlendmode {
            get { return imageMeasurementBlendmode; }
            set {
                if (imageMeasurementBlendmode != value) {
                    imageMeasurementBlendmode = value;
                }
            }
        }
        public int ImageResultBlendmode {
            get { return imageResultBlendmode; }
            set {
                if (imageResultBlendmode != value) {
                    imageResultBlendmode = value;
                }
            }
        }
        public bool ImageMeasurementVisible {
            get { return imageMeasurementVisible; }
            set {
                if (imageMeasurementVisible != value) {
                    imageMeasurementVisible = value;
                }
            }
        }
        public bool ImageResultVisible {
            get { return imageResultVisible; }
            set {
                if (imageResultVisible != value) {
                    imageResultVisible = value;
                }
            }
        }
        /// <summary>
        /// Returns the Axis of the first non-null segment in row-major order, or null when every
        /// cell is empty.
        /// </summary>
        public IDescriptor AxisDescriptor {
            get {
                IDescriptor retDesc = null;
                for (int i = 0; i < rows; i++) {
                    for (int j = 0; j < columns; j++) {
                        ISegmentInfo si = segments[i, j];
                        if (si != null) {
                            retDesc = si.Axis;
                            return retDesc;
                        }
                    }
                }
                return retDesc;
            }
        }

        /// <summary>
        /// The measurement properties from here onward only store and return their values; array
        /// properties hand out the arrays themselves.
        /// </summary>
        public short PressureZ {
            get { return pressureZ; }
            set { pressureZ = value; }
        }

        public short PressureA {
            get { return pressureA; }
            set { pressureA = value; }
        }

        public short[] IntensityZ {
            get { return intensityZ; }
            set { intensityZ = value; }
        }

        public short[] IntensityA {
            get { return intensityA; }
            set { intensityA = value; }
        }

        public short[] PIA_Index {
            get { return piIndexA; }
            set { piIndexA = value; }
        }

        public short[] PIZ_Index {
            get { return piIndexZ; }
            set { piIndexZ = value; }
        }

        public short[] PowerZ {
            get { return powerZ; }
            set { powerZ = value; }
        }

        public short[] PowerA {
            get { return powerA; }
            set { powerA = value; }
        }

        public short[] PressureCPBZ {
            get { return pressureCPBZ; }
            set { pressureCPBZ = value; }
        }

        public short[] PressureCPBA {
            get { return pressureCPBA; }
            set { pressureCPBA = value; }
        }

        public short[] IntensityCPBZ {
            get { return intensityCPBZ; }
            set { intensityCPBZ = value; }
        }

        public short[] IntensityCPBA {
            get { return intensityCPBA; }
            set { intensityCPBA = value; }
        }

        public short[] PICPB_Index {
            get { return piIndexCPB; }
            set { piIndexCPB = value; }
        }

        public short[] PowerCPBZ {
            get { return powerCPBZ; }
            set { powerCPBZ = value; }
        }

        public short[] PowerCPBA {
            get { return powerCPBA; }
            set { powerCPBA = value; }
        }

        public short[] StatusCPB {
            get { return statusCPB; }
            set { statusCPB = value; }
        }

        public short StatusBroadbandZ
        {
            get { return statusBroadbandZ; }
            set { statusBroadbandZ = value; }
        }

        public short StatusBroadbandA
        {
            get { return statusBroadbandA; }
            set { statusBroadbandA = value; }
        }

        /// <summary>
        /// Surface-level flag, separate from each segment's own Excluded flag; WriteXML saves it as
        /// the Excluded element.
        /// </summary>
        public bool Excluded {
            get { return excluded; }
            set { excluded = value; }
        }

        /// <summary>
        /// Saved and restored by enum name through WriteXML and ReadXML.
        /// </summary>
        public DoubleWhat DoubleNoOf {
            get { return doubleNoOf; }
            set { doubleNoOf = value; }
        }

        /// <summary>
        /// Plain storage like the measurement arrays; it is not saved to XML and not copied by the
        /// copy constructor.
        /// </summary>
        public short[] DynamicCapabilityCPB {
            get { return dynamicCapabilityCpb; }
            set {
                dynamicCapabilityCpb = value;
            }
        }
        #endregion
    }
}
