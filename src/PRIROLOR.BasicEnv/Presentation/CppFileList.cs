/*
 * Keeps a native file list and a managed copy of it in step. Each file's name, annotation flag,
 * info flag and caller argument live in parallel arrays, and every add, rename or clear goes to
 * the native control through CppExternal before those arrays change. The mouse handlers turn a
 * pointer's Y into a visible row (Y / LineHeight) and add Scroll to get a file index; they turn X
 * into a column: 0 image, 1 name, 3 annotation. MouseDown starts either a single active line or a
 * range, MouseMove extends it while the button is held, and Click ends the drag and raises
 * FileClick with the clicked argument or the range's arguments. The keyboard-style moves keep the
 * active row (activeAt, relative to the first visible file) and the column in step with the native
 * control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace PRIROLOR.BasicEnv.Presentation
{
    /// <summary>
    /// C++ control that renders a list of file names
    /// </summary>
    public class CppFileList : CppScollableMultilineBase, IMulticolumn
    {
        /// <summary>
        /// Number of files added so far; only indexes below it in the parallel arrays hold data.
        /// </summary>
        private int fileCount;
        private string[] fileNames;
        private bool[] hasAnnotations;
        private bool[] hasInfo;
        /// <summary>
        /// Capacity of the parallel arrays; it starts at 20 and AddFile doubles it when the arrays
        /// are full.
        /// </summary>
        private int maxFiles = 20;
        /// <summary>
        /// Active column, sent to the native control on each change: 0 image, 1 name, 3 annotation,
        /// and -1 between LostActive and GotActive.
        /// </summary>
        private int column;
        /// <summary>
        /// Set by a left-button MouseDown on a file row and cleared by Click; MouseMove does
        /// nothing unless it is set.
        /// </summary>
        private bool mouseIsDown;
        /// <summary>
        /// Last active visible row; LostActive saves it here so GotActive can restore it, and
        /// SetActive compares against it to skip needless repaints.
        /// </summary>
        private int storedActive = -1;
        /// <summary>
        /// Column saved by LostActive and restored by GotActive; -1 means none was saved, and then
        /// GotActive uses column 0.
        /// </summary>
        private int storedColumn = -1;
        /// <summary>
        /// Visible row where the dragged range starts; it is the smaller of the anchor row and the
        /// pointer row.
        /// </summary>
        private int currentSelectionIndex = -1;
        /// <summary>
        /// Visible row where the drag began, which is the anchor the range grows from in MouseMove.
        /// </summary>
        private int selectionLineStartIdx = -1;
        /// <summary>
        /// Absolute index of the first selected file, or -1 when no range is set; Click reads the
        /// range's arguments from here.
        /// </summary>
        private int selectionStartFileIdx = -1;
        /// <summary>
        /// Number of selected files, or -1 when none; Click reports several arguments only when
        /// this is above 1.
        /// </summary>
        private int selectionCount = -1;
        private bool canMultiselect;
        /// <summary>
        /// Count from the last SelectRange call, used to repaint only when the count changes; Click
        /// resets it to -1 so the next selection always repaints.
        /// </summary>
        private int previousCount = -1;

        /// <summary>
        /// Argument for the FileClick event
        /// </summary>
        public class FileClickEventArgs : EventArgs
        {
            /// <summary>
            /// Where the file was clicked
            /// </summary>
            public FileClickParts Part;

            /// <summary>
            /// The index of the file clicked
            /// </summary>
            public int File;

            /// <summary>
            /// Visible row of the clicked file (activeAt), while File holds the absolute index in
            /// the list.
            /// </summary>
            public int line;

            /// <summary>
            /// The argument associated with the clicked item
            /// </summary>
            public object Arg = 0;

            /// <summary>
            /// The arguments associated with the selected items
            /// </summary>
            public object[] Args = new object[0];
        }

        /// <summary>
        /// Where the file was clicked
        /// </summary>
        public enum FileClickParts
        {
            /// <summary>
            /// The file was clicked near its image
            /// </summary>
            Image,

            /// <summary>
            /// The file was clicked near its name
            /// </summary>
            Name,

            /// <summary>
            /// The file was clicked near its info string
            /// </summary>
            Info,

            /// <summary>
            /// The file was clicked near its annotation image
            /// </summary>
            Annotation
        }

        /// <summary>
        /// Raised when a file is clicked
        /// </summary>
        public event EventHandler FileClick
        {
            // Adding and removing under lock(this) stops two threads that subscribe at once from
            // losing one handler when the delegate is combined.
            add
            {
                lock (this)
                {
                    this.fileClick += value;
                }
            }
            remove
            {
                lock (this)
                {
                    this.fileClick -= value;
                }
            }
        }
        /// <summary>
        /// Backing delegate for FileClick; it stays null while there are no subscribers, and Click
        /// checks for that before raising.
        /// </summary>
        private EventHandler fileClick;

        /// <summary>
        /// Create a new C++ file list control
        /// </summary>
        /// <param name="parent">The controls parent, typically a top level form</param>
        public CppFileList(CppControl parent)
            : base(parent, "BasicEnvCppFileList")
        {
            // Stays false until the first AddFile sets it, so an empty list does not take the
            // active state.
            this.ActivePossible = false;
            this.GotActive += new EventHandler(CppFileList_GotActive);
            this.LostActive += new EventHandler(CppFileList_LostActive);
            this.Resize += new EventHandler(CppFileList_Resize);
            this.Click += new EventHandler(CppFileList_Click);
            this.MouseDown += new EventHandler(CppFileList_MouseDown);
            this.MouseMove += new EventHandler(CppFileList_MouseMove);
            // Sends the starting column (0) to the native control; a result of 0 means the call
            // failed.
            if (CppExternal.CppSetActiveColumn(cppControl, this.column) == 0)
            {
                throw new InvalidOperationException("Could not set column");
            }
            // Allocates the arrays at the starting capacity of 20; Redimension accepts the null
            // arrays that exist at this point.
            this.Redimension(this.maxFiles);
        }

        private bool disposed;
        /// <summary>
        /// The disposed flag makes repeat calls no-ops; handlers are detached only on an explicit
        /// dispose, and both steps run under the same lock used by the event accessors.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            lock (this)
            {
                if (disposing)
                {
                    this.GotActive -= new EventHandler(CppFileList_GotActive);
                    this.LostActive -= new EventHandler(CppFileList_LostActive);
                    this.Resize -= new EventHandler(CppFileList_Resize);
                    this.Click -= new EventHandler(CppFileList_Click);
                    this.MouseDown -= new EventHandler(CppFileList_MouseDown);
                    this.MouseMove -= new EventHandler(CppFileList_MouseMove);
                }

                this.disposed = true;
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// While the button is held, tracks the pointer row and either grows a range from the
        /// anchor row or moves the single active line.
        /// </summary>
        void CppFileList_MouseMove( object sender, EventArgs e)
        {
            if(this.mouseIsDown)
            {
                // Row under the pointer: with LineHeight 20, Y 65 gives row 3.
                int lineAt = ((MouseEventArgs)e).Y / CppControlStyle.LineHeight;
                // The unclamped row is kept for the single-selection path, which clamps it on its
                // own terms.
                int originalLineAt = lineAt;
                // Clamps to the last file's visible row: with 10 files and Scroll 4, row 8 (file
                // 12) becomes row 5 (file 9).
                if(lineAt + this.Scroll >= fileCount)
                {
                    lineAt = fileCount-1-this.Scroll;
                }
                else if(lineAt < 0)
                {
                    // A negative Y, from a pointer above the control, clamps to the top row.
                    lineAt = 0;
                }
                // The range always runs from its smaller row to its larger one. With anchor 2 and
                // pointer 5 it starts at 2 with count 4; with pointer 0 it starts at 0 and ends at
                // the anchor, count 3.
                if(lineAt < selectionLineStartIdx)
                {
                    currentSelectionIndex = lineAt;
                    lineAt = selectionLineStartIdx;
                }
                else
                {
                    currentSelectionIndex = selectionLineStartIdx;
                }
                int count = lineAt - currentSelectionIndex + 1;
                // A range can be dragged only in the name column with multiselect on; otherwise
                // the active line follows the pointer.
                if(this.canMultiselect && this.column == 1)
                {
                    this.SelectRange(currentSelectionIndex, count);
                }
                else
                {
                    // Uses the pointer row, converted to an absolute line and kept within the files.
                    this.SetActive(Math.Max(0, Math.Min(originalLineAt + this.Scroll, fileCount - 1)), this.column);
                }
            }
        }

        /// <summary>
        /// Starts a press on a file row: picks the column from X, records the anchor row and
        /// selects that row.
        /// </summary>
        void CppFileList_MouseDown( object sender, EventArgs e)
        {
            // Events without pointer coordinates are ignored, and so are buttons other than the
            // left one.
            if(!(e is MouseEventArgs))
            {
                return;
            }
            MouseEventArgs mouse_e = (MouseEventArgs) e;
            if(mouse_e.Button != MouseButtons.Left)
            {
                return;
            }

            int lineAt = mouse_e.Y / CppControlStyle.LineHeight;
            // A press below the last file clears any range and returns without setting
            // mouseIsDown, so later moves are ignored until the next press.
            if(lineAt + this.Scroll >= fileCount)
            {
                SelectRange(-1, 0);
                return;
            }
            int x = ((MouseEventArgs)e).X;
            // X bands match those in Click: below 20 is the image, below 205 the name, and beyond
            // that the annotation only when the file has one, else the name.
            if(x < 20)
            {
                this.column = 0;
            }
            else if(x < 205)
            {
                this.column = 1;
            }
            else if(this.hasAnnotations[lineAt + this.Scroll])
            {
                this.column = 3;
            }
            else
            {
                this.column = 1;
            }
            CppExternal.CppSetActiveColumn(cppControl,this.column);
            // The anchor is a visible row, not a file index; MouseMove compares visible rows
            // against it.
            this.selectionLineStartIdx = lineAt;
            if(this.canMultiselect)
            {
                // SelectRange takes a visible row and adds Scroll itself, while SetActive below
                // takes an absolute line.
                this.SelectRange(this.selectionLineStartIdx, 1);
            }
            else
            {
                this.SetActive(lineAt + this.Scroll, this.column);
            }
            this.mouseIsDown = true;
        }

        /// <summary>
        /// Selects count files starting at visible row startIndex, which is file startIndex +
        /// Scroll. A count of zero or less, or a negative start, clears the selection instead.
        /// </summary>
        public void SelectRange(int startIndex, int count)
        {
            if(count > 0 && startIndex > -1)
            {
                if (count > this.fileCount)
                {
                    throw new ArgumentOutOfRangeException("count",
                                                          "The count argument needs to be LESS that the current number of files in the list");
                }
                // The range must end within the list: with 10 files and Scroll 3, start 4 with
                // count 5 reaches file 12 and throws.
                if (startIndex + this.Scroll + count > this.fileCount || startIndex < 0 || startIndex + count < 0)
                {
                    throw new ArgumentOutOfRangeException("count",
                                                          "The count and startIndex arguments must contain values that are valid for the" +
                                                          " current amount of files in the list, such that: startIndex + count < (numFiles - 1) AND" +
                                                          " startIndex > 0 AND startIndex + count > 0");
                }
                // The native control gets the visible row, the count and the scroll separately.
                if (CppExternal.CppSelectRange(cppControl, startIndex, count, this.Scroll) == 0)
                {
                    throw new InvalidOperationException("Unable to set the current selection range for the C++ control");
                }
                // Stored as an absolute index so Click can read the selected arguments from args
                // directly.
                this.selectionStartFileIdx = startIndex + this.Scroll;
                this.selectionCount = count;
            }
            else
            {
                // Indicates that there is no range selection anymore
                CppExternal.CppSelectRange(cppControl, 0, 0, 0);
                // Resetting both fields to -1 makes Click treat the next click as a single-file
                // click.
                this.selectionStartFileIdx = -1;
                this.selectionCount = -1;
            }
            // On the mirror, TPS does not send values to the C++ control if it has the same values as the previous request, so we must check here and remember the previous...
            if (count != this.previousCount)
            {
                // The repaint pushes the new state to the native side; when the count is unchanged
                // nothing is repainted.
                this.Invalidate();
            }
            this.previousCount = count;
        }

        /// <summary>
        /// The image scheme to use when displaying images (for names and annotations-type image icons)
        /// </summary>
        public override string ImageScheme
        {
            get
            {
                return base.ImageScheme;
            }
            set
            {
                // The native control receives the scheme with a leading underscore: scheme "dark"
                // is sent as "_dark".
                base.ImageScheme = value;
                string imageSuffix = "_" + value;
                if (CppExternal.CppSetImageSuffix(cppControl,imageSuffix) == 0)
                {
                    throw new InvalidOperationException("Could set image suffix");
                }
            }
        }

        /// <summary>
        /// The width of the active element border
        /// </summary>
        public override int ActiveElementWidth
        {
            get
            {
                return base.ActiveElementWidth;
            }
            set
            {
                base.ActiveElementWidth = value;
                // Alpha is masked off with 0x00ffffff so only the RGB bytes go to the native
                // control, and the same color fills both color arguments. Each of the two setters
                // sends the whole border, so changing one keeps the other.
                if (CppExternal.CppSetBorder(cppControl, 0xffff, this.ActiveElementWidth, this.ActiveElementColor.ToArgb() & 0x00ffffff, this.ActiveElementColor.ToArgb() & 0x00ffffff) == 0)
                {
                    throw new InvalidOperationException("Could set border");
                }
            }
        }

        /// <summary>
        /// The color of the active element border
        /// </summary>
        public override System.Drawing.Color ActiveElementColor
        {
            get
            {
                return base.ActiveElementColor;
            }
            set
            {
                base.ActiveElementColor = value;
                // Same border call as in ActiveElementWidth, so the current width is sent again
                // along with the new color.
                if (CppExternal.CppSetBorder(cppControl, 0xffff, this.ActiveElementWidth, this.ActiveElementColor.ToArgb() & 0x00ffffff, this.ActiveElementColor.ToArgb() & 0x00ffffff) == 0)
                {
                    throw new InvalidOperationException("Could set border");
                }
            }
        }

        /// <summary>
        /// Redimensions the intenral arrays, holding the file names, file annotation flags, file info availability and arguments
        /// </summary>
        /// <param name="newMax">The new required size of the arrays</param>
        private void Redimension(int newMax)
        {
            // Replaces all four arrays with copies of size newMax. newMax must be at least the
            // current length, because CopyTo into a shorter array throws. Holding the lock keeps
            // the arrays and maxFiles swapped together.
            lock (this)
            {
                string[] tempNames = new string[newMax];
                bool[] tempAnnotations = new bool[newMax];
                bool[] tempInfos = new bool[newMax];
                object[] tempArgs = new object[newMax];
                if (this.fileNames != null)
                {
                    this.fileNames.CopyTo(tempNames, 0);
                }
                if (this.hasAnnotations != null)
                {
                    this.hasAnnotations.CopyTo(tempAnnotations, 0);
                }
                if (this.hasInfo != null)
                {
                    this.hasInfo.CopyTo(tempInfos, 0);
                }
                if (this.args != null)
                {
                    this.args.CopyTo(tempArgs, 0);
                }
                this.fileNames = tempNames;
                this.hasAnnotations = tempAnnotations;
                this.hasInfo = tempInfos;
                this.args = tempArgs;
                this.maxFiles = newMax;
            }
        }

        /// <summary>
        /// Removes all files from the control
        /// </summary>
        public void Clear()
        {
            // Releases the names and arguments of every used entry; the capacity stays as it is.
            for (int i = 0; i < this.fileCount; i++)
            {
                this.fileNames[i] = null;
                this.hasAnnotations[i] = false;
                this.hasInfo[i] = false;
                this.args[i] = null;
            }
            if (CppExternal.CppRemoveAllFiles(cppControl) == 0)
            {
                throw new InvalidOperationException("Could not remove all files");
            }
            this.fileCount = 0;
            // Setting TotalLines to 0 also hides the control, through the base setter.
            this.TotalLines = 0;
            this.OnScrollStepsChanged();
        }

        /// <summary>
        /// Replaces a file name
        /// </summary>
        /// <param name="fileNumber">File number of file to rename</param>
        /// <param name="name">New name</param>
        public void SetFileName(int fileNumber, string name)
        {
            // The managed copy of the name changes only after the native call succeeds.
            if (CppExternal.CppSetFileName(cppControl, fileNumber, name) == 0)
            {
                throw new InvalidOperationException("Could not set a file name");
            }
            this.fileNames[fileNumber] = name;
        }

        /// <summary>
        /// Handles the file click
        /// </summary>
        /// <param name="sender">The C++ control invoking this method</param>
        /// <param name="e">Standard event arguments</param>
        private void CppFileList_Click(object sender, EventArgs e)
        {
            // The click ends any drag, so later mouse moves stop changing the selection.
            this.mouseIsDown = false;
            this.previousCount = -1; // Set it so that the count will be sent again for new elements
            // Absolute file index, the pointer row plus Scroll; clicks below the last file raise
            // no event.
            int lineAt = ((MouseEventArgs)e).Y / CppControlStyle.LineHeight + this.Scroll;


            if (lineAt >= this.fileCount)
            {
                return;
            }
            FileClickEventArgs fce = new FileClickEventArgs();
            fce.File = lineAt;
            fce.Arg = this.args[lineAt];
            int x = ((MouseEventArgs)e).X;
            // The X bands decide both the reported part and the new active column; the Info part
            // is never chosen here.
            if (x < 20)
            {
                fce.Part = FileClickParts.Image;
                this.column = 0;
            }
            else if (x < 205)
            {
                fce.Part = FileClickParts.Name;
                this.column = 1;
            }
            else if (this.hasAnnotations[lineAt])
            {
                fce.Part = FileClickParts.Annotation;
                this.column = 3;
            }
            else
            {
                fce.Part = FileClickParts.Name;
                this.column = 1;
            }
            // Stored as a visible row, so it is converted back from the absolute index.
            this.activeAt = lineAt - this.Scroll;
            this.IsActive = true;
            fce.line = this.activeAt;
            // The active line is sent only when at most one file is selected, which leaves a
            // multi-file native range in place.
            if (this.selectionCount <= 1 && CppExternal.CppSetActiveLine(cppControl, this.activeAt) == 0)
            {
                throw new InvalidOperationException("Could not set active line to CppFileList control");
            }
            if (CppExternal.CppSetActiveColumn(cppControl, this.column) == 0)
            {
                throw new InvalidOperationException("Could not set active column to CppFileList control");
            }
            // For a range, File becomes the first selected file and Args holds each selected
            // argument in order: with start 3 and count 2, Args is args[3], args[4].
            if (this.selectionCount > 1)
            {
                fce.File = this.selectionStartFileIdx;
                fce.Args = new object[this.selectionCount];
                for (int i = this.selectionStartFileIdx; i < this.selectionStartFileIdx + this.selectionCount; i++)
                {
                    fce.Args[i - this.selectionStartFileIdx] = this.args[i];
                }
            }
            // Handlers run on the thread that delivered the click.
            if (this.fileClick != null)
            {
                this.fileClick(this, fce);
            }
        }
        /// <summary>
        /// Caller objects for each file, kept parallel to fileNames and resized with it.
        /// </summary>
        private object[] args; 

        /// <summary>
        /// Adds a file to the list
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="imageName">The file type</param>
        /// <param name="info">Additional info about the file</param>
        /// <param name="hasAnnotations">Indicates whether the file has annotations</param>
        public void AddFile(string fileName, string imageName, string info, bool hasAnnotations, object arg)
        {
            // The native list is updated first; the managed arrays change only if that call
            // succeeds.
            if (CppExternal.CppAddFile(cppControl, fileName, imageName, info, hasAnnotations) == 0)
            {
                throw new InvalidOperationException("Could not add a file");
            }
            // Doubles the capacity when it is full: adding the 21st file grows the arrays from 20
            // to 40.
            if (this.fileCount >= this.maxFiles)
            {
                this.Redimension(this.maxFiles * 2);
            }
            this.fileNames[this.fileCount] = fileName;
            this.hasAnnotations[this.fileCount] = hasAnnotations;
            this.args[this.fileCount] = arg;
            // A file has info only when the string is neither null nor empty.
            this.hasInfo[this.fileCount] = info != null && info != "";
            this.fileCount++;
            // Raising TotalLines above 0 also makes the control visible.
            this.TotalLines++;
            this.ActivePossible = true;
            this.OnScrollStepsChanged();
        }

        /// <summary>
        /// Makes absolute line the active one, scrolling just enough to bring it on screen, and
        /// ends any range selection.
        /// </summary>
        public void SetActive(int line, int column)
        {
            int scrollDiff = 0;
            if (!IsActive)
            {
                IsActive = true;
            }
            // Here lineHeight is the number of visible rows set in Resize, not a pixel height.
            activeAt = line + -1 * this.Scroll;
            if (activeAt >= this.lineHeight)
            {
                scrollDiff = (activeAt) - this.lineHeight + 1;
            }
            else if (activeAt < 0)
            {
                scrollDiff = activeAt;
            }
            if (scrollDiff != 0)
            {
                activeAt -= scrollDiff;
                // The Scroll setter sends the visible area to the native control and raises
                // ScrollChanged.
                this.Scroll += scrollDiff;
            }
            if (CppExternal.CppSetActiveLine(cppControl, this.activeAt) == 0)
            {
                throw new InvalidOperationException("Could not set active line to CppFileList control");
            }
            if (CppExternal.CppSetActiveColumn(cppControl, column) == 0)
            {
                throw new InvalidOperationException("Could not set active column to CppFileList control");
            }
            // Setting a single active line drops the managed range state, so Click treats the next
            // click as a single-file click.
            this.selectionStartFileIdx = -1;
            this.selectionCount = -1;
            this.selectionLineStartIdx = -1;
            // Repaints only when the visible active row has changed since the last call.
            if (this.storedActive != this.activeAt)
            {
                this.Invalidate();
            }
            this.storedActive = this.activeAt;
        }

        /// <summary>
        /// Called under the hood to provide the C++ control with the currently visible area of files
        /// </summary>
        protected override void UpdateScroll()
        {
            // Sends the first visible file and one more row than fit whole: a Height of 170 with
            // LineHeight 20 sends 9 rows.
            if (CppExternal.CppSetVisibleArea(cppControl, this.Scroll, this.Height / CppControlStyle.LineHeight + 1) == 0)
            {
                throw new InvalidOperationException("Could not set visible area to CppFileList control");
            }
        }

        private void CppFileList_LostActive(object sender, EventArgs e)
        {
            // Saves the row and column for GotActive, then sends -1 for both so the native control
            // shows no active element.
            this.storedActive = this.activeAt;
            this.activeAt = -1;
            this.storedColumn = this.column;
            this.column = -1;
            this.selectionCount = 0;
            this.selectionLineStartIdx = 0;
            this.selectionStartFileIdx = 0;
            if (CppExternal.CppSetActiveColumn(cppControl, this.column) == 0)
            {
                throw new InvalidOperationException("Could not set column");
            }
            if (CppExternal.CppSetActiveLine(cppControl, this.activeAt) == 0)
            {
                throw new InvalidOperationException("Could not set active line to CppFileList control");
            }
        }

        /// <summary>
        /// Only the mouse handlers read this; changing it does not alter the current selection.
        /// </summary>
        public bool EnableMutliselect
        {
            get
            {
                return this.canMultiselect;
            }
            set
            {
                this.canMultiselect = value;
            }
        }

        private void CppFileList_GotActive(object sender, EventArgs e)
        {
            // An out-of-range row falls back to the saved row: row 0 when none was saved, and the
            // last file when the saved row is past the end.
            if (this.activeAt < 0 || this.activeAt >= this.fileCount)
            {
                if (this.storedActive < 0)
                {
                    this.activeAt = 0;
                }
                else if (this.storedActive >= this.fileCount)
                {
                    this.activeAt = this.fileCount - 1;
                }
                else
                {
                    this.activeAt = this.storedActive;
                }
            }
            // With no files, the fallback above gives fileCount - 1 = -1, and this resets it to 0.
            if (this.activeAt < 0)
            {
                this.activeAt = 0;
            }
            if (this.column == -1)
            {
                this.column = this.storedColumn == -1 ? 0 : this.storedColumn;
            }
            // The annotation column falls back to the name column when the active file has no
            // annotations.
            if (!this.hasAnnotations[this.activeAt + this.Scroll] && this.column == 3)
            {
                this.column = 1;
            }
            if (CppExternal.CppSetActiveLine(cppControl, this.activeAt) == 0)
            {
                throw new InvalidOperationException("Could not set active line to CppFileList control");
            }
            if (CppExternal.CppSetActiveColumn(cppControl, this.column) == 0)
            {
                throw new InvalidOperationException("Could not set column");
            }
        }

        /// <summary>
        /// Whether the control is visible
        /// </summary>
        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                // After a visibility change the column is sent again, and a column of 3 falls back
                // to 1 on a file without annotations.
                base.Visible = value;
                if (this.IsActive && this.activeAt > -1)
                {
                    if (!this.hasAnnotations[this.activeAt + this.Scroll] && this.column == 3)
                    {
                        this.column = 1;
                    }
                    if (CppExternal.CppSetActiveColumn(cppControl, this.column) == 0)
                    {
                        throw new InvalidOperationException("Could not set column");
                    }
                }
            }
        }

        private void CppFileList_Resize(object sender, EventArgs e)
        {
            // Stores the number of whole rows that fit: a Height of 170 with LineHeight 20 gives
            // 8.
            this.lineHeight = this.Height / CppControlStyle.LineHeight;
        }

        /// <summary>
        /// Returns the file name
        /// </summary>
        /// <param name="lineNumber">File number</param>
        /// <returns>The file name</returns>
        public override string GetTextLine(int lineNumber, int position)
        {
            // lineNumber is a visible row, so Scroll is added; position is not used.
            return this.fileNames[lineNumber + this.Scroll];
        }

        /// <summary>
        /// Moves the active state to the previous file
        /// </summary>
        /// <returns>Whether the selection was moved successfully</returns>
        public override bool MoveUp()
        {
            // After the base moves the line, a column of 3 on a file without annotations steps
            // left to the name column.
            bool moved = base.MoveUp();
            if (this.column == 3 && !this.hasAnnotations[this.activeAt + this.Scroll])
            {
                this.MoveLeft();
            }
            return moved;
        }

        /// <summary>
        /// Moves the active state to the next file
        /// </summary>
        /// <returns>Whether the selection was moved successfully</returns>
        public override bool MoveDown()
        {
            bool moved = base.MoveDown();
            if (this.column == 3 && !this.hasAnnotations[this.activeAt + this.Scroll])
            {
                this.MoveLeft();
            }
            return moved;
        }

        /// <summary>
        /// Simulates a click on the active element. X is set inside the active column's band: 0 for
        /// the image, 20 for the name, and 205 for the annotation, which Click maps to Annotation
        /// because 205 is not below 205. Y uses a fixed 20 per row.
        /// </summary>
        public override void Return()
        {
            int x = 0;
            if (column == 1)
            {
                x = 20;
            }
            else if (column == 3)
            {
                x = 205;
            }
            OnClick(x, 20 * activeAt);
        }

        public override bool IsActiveBottom
        {
            set
            {
                // The column is reset to the image column before the base moves the active line to
                // the bottom.
                this.column = 0;
                base.IsActiveBottom = value;
            }
        }

        public override bool IsActiveTop
        {
            set
            {
                // The column is reset to the image column before the base moves the active line to
                // the top.
                this.column = 0;
                base.IsActiveTop = value;
            }
        }

        /// <summary>
        /// Steps from 0 to 1, and from 1 to 3 only when the file has annotations. From 1 without
        /// annotations the column stays 1, but the column is still sent again and the call returns
        /// true; from 3 it returns false.
        /// </summary>
        public bool MoveRight()
        {
            bool moved = false;
            if (this.column < 3)
            {
                this.column = this.column == 0?1:this.hasAnnotations[this.activeAt+this.Scroll]?3:this.column; // Make sure that annotations are skipped when the file has no annotations
                if (CppExternal.CppSetActiveColumn(cppControl,this.column) == 0)
                {
                    throw new InvalidOperationException("Could not set column");
                }
                moved = true;
            }
            return moved;
        }

        /// <summary>
        /// Steps from 3 to 1 and from 1 to 0; at column 0 it returns false and sends nothing.
        /// </summary>
        public bool MoveLeft()
        {
            bool moved = false;
            if (this.column > 0)
            {
                this.column = this.column==3?1:this.column-1;
                if (CppExternal.CppSetActiveColumn(cppControl,this.column) == 0)
                {
                    throw new InvalidOperationException("Could not set column");
                }
                moved = true;
            }
            return moved;
        }
    }

}
