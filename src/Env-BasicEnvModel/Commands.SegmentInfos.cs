/*
 * Holds a grid of per-segment records for a measured surface, together with its size, name and
 * image rectangle, and saves and loads these settings and the excluded segments as a small XML
 * file named by Path. ReadXML rebuilds the grid from that file, and WriteXML writes the counts,
 * sizes, names, an optional four-value image rectangle and one Segment element per excluded cell.
 * Surface and segment dimensions are linked through the row and column counts, so setting one
 * recomputes the other. A command that asks the NMT measurement machine for an inventory update
 * also lives here, along with an IDisposable class whose disposal only records that it has run.
 */
using PRIROLOR.Platform.Data;
using System.Xml;
using PRIROLOR.Platform.Utility;
using System;
using PRIROLOR.BasicEnv.Application;
using System.IO;
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    //===================================================
    internal class NMTInventoryUpdateCommand : BasicEnvModelCommand
    {
        /// <summary>
        /// Registers the command under the name "NMTInventoryUpdate" with the model and measurement
        /// machine it will act on.
        /// </summary>
        public NMTInventoryUpdateCommand(ITemplateModelSupport model, IMeasurementMachine measMachine)
            : base( "NMTInventoryUpdate", model, measMachine ) { }

        public override void Execute()
        {
			// The cast throws InvalidCastException unless the machine passed to the constructor is
			// a MeasurementMachineNMT, so the command only works when it is built with one.
			MeasurementMachineNMT measMachineNMT = (MeasurementMachineNMT)measMachine;
			measMachineNMT.InventoryUpdate(true);
        }

        /// <summary>
        /// The command reports itself enabled unconditionally and holds nothing to release on
        /// Dispose.
        /// </summary>
        public override bool Enabled { get { return true; } }
        public override void Dispose() { }
    }
    //=======================================================
    /// <summary>
    /// Summary description for SIExcelExport.
    /// </summary>
    public class SIExcelExport : IDisposable
    {
        /// <summary>
        /// Set to true by the first Dispose(bool) call. Nothing else in this class reads it.
        /// </summary>
        protected bool disposed = false;

        /// <summary>
        /// Runs only if Dispose() was never called, because Dispose() suppresses finalization.
        /// Passing false tells Dispose(bool) that it is running from the finalizer.
        /// </summary>
        ~SIExcelExport()
        {
            Dispose( false );
        }

        public void Dispose()
        {
            // Take yourself off the Finalization queue
            // to prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize( this );

            // Dispose of the managed and unmanaged resources.
            Dispose( true );
        }

        /// <summary>
        /// Under the lock, the flag is flipped once and any later calls do nothing. This class
        /// releases nothing itself, so the method is the extension point for derived classes.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            lock ( this )
            {
                if ( !disposed )
                {
                    disposed = true;
                }
            }
        }
    }

    //====================================================================
    /// <summary>
    /// Repräsentiert den horizontlen Bereich einer PosNeg Messung mit Komponenten sowohl im Bereich von P als auch von N
    /// Der gesamte horizontale Bereich kann mehrzeilig sein 
    /// Eine oder mehrere SegmentInfos repräsentieren eine Zeile
    /// Wenn mehr als eine SegmentInfos zu einer Zeile gehört ist der Nulldurchgang (N->P) innerhalb dieser Zeile enthalten.
    /// </summary>
    public class SegmentInfos
    {
        /// <summary>
        /// Standard file name for the persisted settings. Nothing in this class uses it; Path is
        /// set separately.
        /// </summary>
        public const string SegmentInfosFileName = "SegmentInfos.xml";

        /// <summary>
        /// Grid indexed [row, column]. Its real size can differ from rows and columns, because
        /// those setters do not reallocate it, so the indexer checks both.
        /// </summary>
        ISegmentInfo[,] segments;
        int rows;
        int columns;
        string path;
        float surfaceHeight;
        float surfaceWidth;
        /// <summary>
        /// Segment sizes are derived values: surface size divided by the row or column count, kept
        /// in step by the size property setters.
        /// </summary>
        float segmentHeight;
        float segmentWidth;
        string surfaceName;

        string imageName;
        /// <summary>
        /// A one-element array means no image rectangle. A four-element array holds left, top,
        /// right and bottom in that order, and only that form is written to XML.
        /// </summary>
        int[] imageSelection;
        /// <summary>
        /// Blend modes and visibility flags live only in memory. WriteXML and ReadXML neither save
        /// nor restore them.
        /// </summary>
        int imageMeasurementBlendmode;
        int imageResultBlendmode;
        bool imageMeasurementVisible = true;
        bool imageResultVisible = true;

        /// <summary>
        /// Starts with an empty 0-by-0 grid, empty names and a one-element image selection meaning
        /// no rectangle.
        /// </summary>
        public SegmentInfos()
        {
            surfaceName = "";
            imageName = "";
            imageSelection = new int[1];
            rows = 0;
            columns = 0;
            SurfaceHeight = 1;
            SurfaceWidth = 1;
            segments = new ISegmentInfo[rows, columns];
        }
        /// <summary>
        /// All cells start null. Setting the surface size to 1 through the properties derives
        /// segment sizes from the counts, for example rows 4 gives a SegmentHeight of 0.25.
        /// </summary>
        public SegmentInfos(int rows, int columns)
        {
            surfaceName = "";
            imageName = "";
            imageSelection = new int[1];

            this.rows = rows;
            this.columns = columns;
            SurfaceHeight = 1;
            SurfaceWidth = 1;
            segments = new ISegmentInfo[rows, columns];
        }

        /// <summary>
        /// Copies the settings of another instance into a grid of a new size. The surface size is
        /// set after the new counts, so segment sizes are recomputed: a source 10 high with 5 rows,
        /// copied to 10 rows, gives a SegmentHeight of 1. Blend modes and visibility are not copied
        /// and keep their defaults.
        /// </summary>
        public SegmentInfos(int rows, int columns, SegmentInfos segmentInfos)
        {
            this.rows = rows;
            this.columns = columns;
            surfaceName = segmentInfos.SurfaceName;
            ImageName = segmentInfos.ImageName;
            // Assigns the same array reference, so element changes made through either instance
            // are visible in both.
            ImageSelection = segmentInfos.ImageSelection;
            SurfaceHeight = segmentInfos.SurfaceHeight;
            SurfaceWidth = segmentInfos.SurfaceWidth;
            Path = segmentInfos.Path;
            segments = new ISegmentInfo[rows, columns];
            // Reads through the source's indexer, which returns null outside its own bounds. When
            // the grid grows, the new cells stay null; when it shrinks, the extra cells are
            // dropped. The segment objects themselves are shared, not cloned.
            for (int row = 0; row < Rows; row++)
            {

                for (int column = 0; column < Columns; column++)
                {
                    segments[row, column] = segmentInfos[row, column];
                }
            }
        }

        //--------------------------------------------------------
        /// <summary>
        /// Reads the segment information from the file at Path.
        /// </summary>
        public void ReadXML()
        {
            BKXmlTextReader reader = null;
            // Counts open elements, starting at 1 for the root. The loop ends when the root's end
            // tag brings it back to 0.
            int count = 1;
            string val;
            int row = 0;
            int column = 0;
            // Holds the most recent Exclude value, which is applied when the enclosing Segment end
            // tag is reached.
            bool excluded = false;

            try
            {
                // A missing file is not an error: the grid is reset to empty cells of the current
                // size and every other setting is kept.
                if (!File.Exists(path))
                {
                    segments = new ISegmentInfo[rows, columns];
                    return;
                }

                reader = new BKXmlTextReader(path);
                reader.Read();

                // If the root is not SegmentInfos, nothing is changed. The finally block still
                // closes the reader.
                if (reader.Name != "SegmentInfos")
                {
                    return;
                }

                // Clears the grid so that it can be allocated lazily at the first Segment end tag,
                // once Rows and Columns have been read.
                segments = null;
                imageName = "";
                surfaceName = "";
                imageSelection = new int[1];

                while (count > 0 && reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:

                            // An empty element such as <R/> produces no EndElement node, so it is
                            // neither counted nor handled.
                            if (!reader.IsEmptyElement)
                            {
                                count++;
                                switch (reader.Name)
                                {
                                    // Nothing happens at the start tag. R, C and Exclude are
                                    // collected from the children, and the record is built at the
                                    // Segment end tag.
                                    case  "Segment":
                                        break;

                                    // Read moves onto the text content. int.Parse throws
                                    // FormatException on non-numeric text; only IOException is
                                    // caught, so that propagates after the finally block runs.
                                    case "R":
                                        reader.Read();
                                        if (reader.NodeType == XmlNodeType.Text)
                                        {
                                            val = reader.Value;
                                            row = int.Parse(val);
                                        }
                                        break;

                                    case "C":
                                        reader.Read();
                                        if (reader.NodeType == XmlNodeType.Text)
                                        {
                                            val = reader.Value;
                                            column = int.Parse(val);
                                        }
                                        break;

                                    // Only the texts "0" and "1" change the flag. Any other text
                                    // leaves the previous value in place.
                                    case "Exclude":
                                        reader.Read();
                                        if (reader.NodeType == XmlNodeType.Text)
                                        {
                                            val = reader.Value;
                                            if (val == "0")
                                            {
                                                excluded = false;
                                            }
                                            else if (val == "1")
                                            {
                                                excluded = true;
                                            }
                                        }
                                        break;

                                    // Rows and Columns must come before any Segment, because they
                                    // size the lazily created grid. WriteXML writes them first.
                                    case "Rows":
                                        reader.Read();
                                        if (reader.NodeType == XmlNodeType.Text)
                                        {
                                            val = reader.Value;
                                            rows = int.Parse(val);
                                        }
                                        break;

                                    case "Columns":
                                        reader.Read();
                                        if (reader.NodeType == XmlNodeType.Text)
                                        {
                                            val = reader.Value;
                                            columns = int.Parse(val);
                                        }
                                        break;

                                    // Goes through the property, so SegmentHeight is derived from
                                    // the rows already read. Invariant-culture parsing matches the
                                    // writer's formatting.
                                    case "SurfaceH":
                                        reader.Read();
                                        if (reader.NodeType == XmlNodeType.Text)
                                        {
                                            val = reader.Value;
                                            SurfaceHeight = float.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
                                        }
                                        break;

                                    case "SurfaceW":
                                        reader.Read();
                                        if (reader.NodeType == XmlNodeType.Text)
                                        {
                                            val = reader.Value;
                                            SurfaceWidth = float.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
                                        }
                                        break;

                                    case "SurfaceN":
                                        reader.Read();
                                        if (reader.NodeType == XmlNodeType.Text)
                                        {
                                            surfaceName = reader.Value;
                                        }
                                        break;

                                    case "ImageN":
                                        reader.Read();
                                        if (reader.NodeType == XmlNodeType.Text)
                                        {
                                            imageName = reader.Value;
                                        }
                                        break;

                                    // The first of ImageL, ImageT, ImageR and ImageB replaces the
                                    // empty one-element selection with four zeros. Any of the four
                                    // that is missing stays 0.
                                    case "ImageL":
                                        if (imageSelection.Length == 1)
                                        {
                                            imageSelection = new int[4];
                                        }
                                        reader.Read();
                                        if (reader.NodeType == XmlNodeType.Text)
                                        {
                                            val = reader.Value;
                                            imageSelection[0] = int.Parse(val);
                                        }
                                        break;

                                    case "ImageT":
                                        if (imageSelection.Length == 1)
                                        {
                                            imageSelection = new int[4];
                                        }
                                        reader.Read();
                                        if (reader.NodeType == XmlNodeType.Text)
                                        {
                                            val = reader.Value;
                                            imageSelection[1] = int.Parse(val);
                                        }
                                        break;

                                    case "ImageR":
                                        if (imageSelection.Length == 1)
                                        {
                                            imageSelection = new int[4];
                                        }
                                        reader.Read();
                                        if (reader.NodeType == XmlNodeType.Text)
                                        {
                                            val = reader.Value;
                                            imageSelection[2] = int.Parse(val);
                                        }
                                        break;

                                    case "ImageB":
                                        if (imageSelection.Length == 1)
                                        {
                                            imageSelection = new int[4];
                                        }
                                        reader.Read();
                                        if (reader.NodeType == XmlNodeType.Text)
                                        {
                                            val = reader.Value;
                                            imageSelection[3] = int.Parse(val);
                                        }
                                        break;
                                }

                                // For an element written with separate open and close tags but no
                                // text, such as <R></R>, the Read above lands on its end tag. It
                                // is counted here, because the outer loop's next Read moves past
                                // it.
                                if (reader.NodeType == XmlNodeType.EndElement)
                                {
                                    count--;
                                }
                            }

                            break;

                        case XmlNodeType.EndElement:

                            // Builds a record from the last R, C and Exclude values, marked as
                            // having no data.
                            if (reader.Name == "Segment")
                            {
                                SegmentInfo segment = new SegmentInfo((short)row, (short)column);
                                segment.Excluded = excluded;
                                segment.HasData = false;
                                try
                                {
                                    // Allocates the grid with the Rows and Columns read so far.
                                    if (segments == null)
                                    {
                                        segments = new ISegmentInfo[rows, columns];
                                    }
                                    // The indexer setter silently ignores positions outside the
                                    // grid, and any other failure is swallowed, so a bad segment
                                    // entry does not stop the load.
                                    this[row, column] = segment;
                                }
                                catch
                                { }
                            }

                            // Each end tag closes one counted element. The root's end tag brings
                            // the count to 0 and ends the loop.
                            count--;
                            break;
                    }
                }
            }
            catch (IOException)
            { }
            finally
            {
                // Guarantees a non-null grid even when reading stopped early, for example on a
                // parse exception before the first Segment.
                if (segments == null)
                {
                    segments = new ISegmentInfo[rows, columns];
                }

				if ( reader != null )
				{
					reader.Close ();
				}
            }
        }
        //--------------------------------------------------------
        public void WriteXML()
        {
            XmlTextWriter writer=null;

            // Without a path nothing is written, and no error is raised.
            if (path == null)
            {
                return;
            }

            try
            {
                // Creates or overwrites the file at Path, encoded as UTF-8.
                writer = new XmlTextWriter(path, System.Text.Encoding.UTF8);
                writer.Formatting = System.Xml.Formatting.Indented;

                writer.WriteStartElement("SegmentInfos");

                writer.WriteStartElement("Rows");
                writer.WriteValue(rows);
                writer.WriteEndElement();
				
				writer.WriteStartElement("Columns");
                writer.WriteValue(columns);
                writer.WriteEndElement();

                writer.WriteStartElement("SurfaceH");
                // The "R" round-trip format with invariant culture lets ReadXML's float.Parse
                // restore the exact value.
                writer.WriteString(surfaceHeight.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteEndElement();

                writer.WriteStartElement("SurfaceW");
                writer.WriteString(surfaceWidth.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteEndElement();

                writer.WriteStartElement("SurfaceN");
                if (surfaceName == null)
                {
                    writer.WriteValue("");
                }
                else
                {
                    writer.WriteValue(surfaceName);
                }
                writer.WriteEndElement();
				
                writer.WriteStartElement("ImageN");
                if (imageName == null)
                {
                    writer.WriteValue("");
                }
                else
                {
                    writer.WriteValue(imageName);
                }
                writer.WriteEndElement();

                // The rectangle is written only in its four-value form. A one-element selection
                // writes nothing, so reading the file back also yields no rectangle.
                if (imageSelection.Length == 4)
                {
                    writer.WriteStartElement("ImageL");
                    writer.WriteValue(imageSelection[0]);
                    writer.WriteEndElement();

                    writer.WriteStartElement("ImageT");
                    writer.WriteValue(imageSelection[1]);
                    writer.WriteEndElement();

                    writer.WriteStartElement("ImageR");
                    writer.WriteValue(imageSelection[2]);
                    writer.WriteEndElement();

                    writer.WriteStartElement("ImageB");
                    writer.WriteValue(imageSelection[3]);
                    writer.WriteEndElement();
                }

                for (int row = 0; row < rows; row++)
                {
                    for (int column = 0; column < columns; column++)
                    {
                        ISegmentInfo segment = segments[row, column];
						// Only cells that exist and are excluded are saved. After a round trip
						// through ReadXML, every other cell comes back null.
						if ( segment != null && segment.Excluded )
						{
							writer.WriteStartElement ("Segment");
					
							writer.WriteStartElement ("R");
							writer.WriteValue ( row );
							writer.WriteEndElement ();

							writer.WriteStartElement ("C");
							writer.WriteValue ( column );
							writer.WriteEndElement ();

							writer.WriteStartElement ("Exclude");
							if ( segment.Excluded )
							{
								writer.WriteValue ( "1" );
							}
							else
							{
								writer.WriteValue ( "0" );
							}
							writer.WriteEndElement ();

							writer.WriteEndElement (); // Segment
						}
                    }
                }

                // Any exception while writing is swallowed, so the file may be left incomplete.
                // The finally block still closes the writer.
                writer.WriteEndElement(); // SegmentInfos
            }
            catch
            { }
            finally
            {
                if(writer!=null)
                    writer.Close();
            }
        }
        //---------------------------------------
        public ISegmentInfo this[int row, int column]
        {
            // Negative indexes give null. The index must also lie inside both the logical counts
            // and the allocated array, which can differ after Rows or Columns change: with rows 3
            // and a 2-row array, row 2 returns null.
            get
            {
                if (row < 0 || column < 0)
                {
                    return null;
                }

                if (row < rows && column < columns && row < segments.GetLength(0) && column < segments.GetLength(1))
                    return segments[row, column];

                return null;
            }

            // Uses the same bounds as the getter. Writes outside them are dropped without an
            // error.
            set
            {
                if (row < 0 || column < 0)
                {
                    return;
                }

                if (row < rows && column < columns && row < segments.GetLength(0) && column < segments.GetLength(1))
                    segments[row, column] = value;
            }
        }

        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        /// <summary>
        /// Changing a count neither resizes the grid nor recomputes segment sizes. Set the surface
        /// size again afterwards to refresh them.
        /// </summary>
        public int Rows { get { return rows; } set { if (rows != value) { rows = value; } } }
        public int Columns { get { return columns; } set { if (columns != value) { columns = value; } } }

        /// <summary>
        /// Also recomputes when only the row count has changed since the last call, because
        /// segmentHeight then no longer equals value / rows. For example, 10 over 5 rows gives a
        /// SegmentHeight of 2.
        /// </summary>
        public float SurfaceHeight
        {
            get { return surfaceHeight; }
            set {
                if(surfaceHeight != value || segmentHeight != value / rows){
                    surfaceHeight = value;
                    segmentHeight = surfaceHeight / rows;
                }
            }
        }
        /// <summary>
        /// Same rule as SurfaceHeight, using the column count: a width of 12 over 4 columns gives a
        /// SegmentWidth of 3.
        /// </summary>
        public float SurfaceWidth
        {
            get { return surfaceWidth; }
            set {
                if(surfaceWidth != value || segmentWidth != value / columns){
                    surfaceWidth = value;
                    segmentWidth = surfaceWidth / columns;
                }
            }
        }

        /// <summary>
        /// The inverse direction: with 5 rows, setting SegmentHeight to 3 makes SurfaceHeight 15.
        /// </summary>
        public float SegmentHeight
        {
            get { return segmentHeight; }
            set { if (segmentHeight != value) { 
                segmentHeight = value;
                surfaceHeight = segmentHeight*rows; 
            } }
        }

        /// <summary>
        /// With 4 columns, setting SegmentWidth to 2 makes SurfaceWidth 8.
        /// </summary>
        public float SegmentWidth
        {
            get { return segmentWidth; }
            set { if (segmentWidth != value) { 
                segmentWidth = value;
                surfaceWidth = segmentWidth*columns; 
            } }
        }

        public string SurfaceName
        {
            get { return surfaceName; }
            set { if (surfaceName != value) { surfaceName = value; } }
        }

        public string ImageName
        {
            get { return imageName; }
            set { if (imageName != value) { imageName = value; } }
        }

        /// <summary>
        /// Returns and stores the array reference itself. Only a four-element array is written by
        /// WriteXML.
        /// </summary>
        public int[] ImageSelection
        {
            get { return imageSelection; }
            set { imageSelection = value; }
        }

        /// <summary>
        /// These four values are kept only in memory and are reset to their defaults in new
        /// instances, including copies.
        /// </summary>
        public int ImageMeasurementBlendmode { get { return imageMeasurementBlendmode; } set { if (imageMeasurementBlendmode != value) { imageMeasurementBlendmode = value; } } }
        public int ImageResultBlendmode { get { return imageResultBlendmode; } set { if (imageResultBlendmode != value) { imageResultBlendmode = value; } } }
        public bool ImageMeasurementVisible { get { return imageMeasurementVisible; } set { if (imageMeasurementVisible != value) { imageMeasurementVisible = value; } } }
        public bool ImageResultVisible { get { return imageResultVisible; } set { if (imageResultVisible != value) { imageResultVisible = value; } } }
    }
}
