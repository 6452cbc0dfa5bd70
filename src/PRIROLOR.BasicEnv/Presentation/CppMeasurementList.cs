/*
 * Displays a scrollable list of named measurements by driving a native control through CppExternal
 * calls, while keeping parallel managed arrays (name, value, smiley flag, annotation flag, defined
 * flag, caller argument) whose indices match the native row indices. Rows are added one at a time,
 * and an optional Total row always occupies index 0. Each native call returning 0 is turned into
 * an InvalidOperationException, usually before the managed arrays change. The keyboard or mouse
 * position is tracked as an active line (activeAt, relative to Scroll) plus a column: 0 excluded
 * box, 1 name, 2 annotation, 3 smiley. Navigation and activation code moves that column off
 * annotation or smiley cells the current row does not have.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace PRIROLOR.BasicEnv.Presentation
{
    /// <summary>
    /// The absolute row index used for every array below is activeAt + Scroll, because activeAt
    /// counts only visible lines.
    /// </summary>
    public class CppMeasurementList : CppScollableMultilineBase, IMulticolumn
    {
        /// <summary>
        /// Current capacity of the parallel arrays, not the row count; Redimension updates it
        /// whenever the arrays are reallocated.
        /// </summary>
        private int maxMeasurements = 20;

        /// <summary>
        /// Number of filled slots; the same index is the native row number passed to CppExternal.
        /// </summary>
        private int measurementCount;
        private string[] measurementNames;
        private string[] values;
        private bool[] hasSmiley;
        private bool[] hasAnnotations;
        private bool[] isDefined;
        /// <summary>
        /// Opaque per-row objects supplied by callers and handed back in
        /// MeasurementClickEventArgs.Arg.
        /// </summary>
        private object[] args;
        private bool hasTotal;
        /// <summary>
        /// Active cell column: 0 excluded, 1 name, 2 annotation, 3 smiley, or -1 while the control
        /// is not active.
        /// </summary>
        private int column;

        /// <summary>
        /// Line and column saved by LostActive so GotActive can restore the same cell; -1 means
        /// nothing saved yet.
        /// </summary>
        private int storedActive = -1;
        private int storedColumn = -1;

        public event EventHandler MeasurementClick;

        public CppMeasurementList(CppControl parent) 
            :base (parent, "BasicEnvCppMeasurementList")
        {
            this.ActivePossible = true;
            this.GotActive += new EventHandler(this.CppMeasurementList_GotActive);
            this.LostActive += new  EventHandler(this.CppMeasurementList_LostActive);
            Resize += new  EventHandler(this.CppMeasurementList_Resize);
            Click += new EventHandler(CppMeasurementList_Click);
            // column still holds its default 0 here, so the native control starts with the
            // excluded column active.
            if (CppExternal.CppSetActiveColumn(cppControl, column) == 0)
            {
                throw new InvalidOperationException("Could not set column");
            }
           
            // Allocates the initial 20 slots; the arrays are null until this runs.
            Redimension(maxMeasurements);
        }

        public bool GetHasTotal()
        {
            return hasTotal;
        }
        private bool disposed = false;
        /// <summary>
        /// Frees all resources
        /// </summary>
        /// <param name="disposing">False if called from destructor</param>
        protected override void Dispose(bool disposing)
        {
            // Repeated Dispose calls return early so handlers are unsubscribed and base.Dispose
            // runs only once.
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                // Removing a freshly created delegate works because delegates compare equal when
                // they share the target and method.
                this.GotActive -= new EventHandler(this.CppMeasurementList_GotActive);
                LostActive -= new EventHandler(this.CppMeasurementList_LostActive);
                Resize -= new EventHandler(this.CppMeasurementList_Resize);
                Click -= new EventHandler(CppMeasurementList_Click);
            }
            disposed = true;
            base.Dispose(disposing);
        }

        public void AddMeasurement(string measurementName, string measurementLocalName, string value,
            CppExternal.StatusCategory category, bool hasAnnotations, bool isDefined, bool excluded, object arg)        
        {
            // yellow maps to the neutral smiley, red to the unhappy one, and any other category to
            // an empty name, meaning no smiley.
            string s = "";
            switch (category)
            {
                case CppExternal.StatusCategory.yellow:
                    s = "SMILEY_NEUTRAL";
                    break;
                case CppExternal.StatusCategory.red:
                    s = "SMILEY_UNHAPPY";
                    break;
            }
            // The native row is added first; if it fails the exception is thrown before any
            // managed slot or count changes.
            if (CppExternal.CppAddMeasurement(cppControl, measurementName, measurementLocalName, value, s,
                hasAnnotations, isDefined, excluded) == 0)
            {
                throw new InvalidOperationException("Could not add a measurement");
            }
            // Capacity grows by doubling one step ahead of need: with 20 slots, the 21st add finds
            // count 20 and grows to 40 before writing slot 20.
            if (measurementCount >= maxMeasurements)
            {
                Redimension(maxMeasurements*2);
            }
            measurementNames[measurementCount] = measurementName;
            values[measurementCount] = value;
            // The smiley flag feeds click hit-testing and column navigation, which skip column 3
            // when it is false.
            hasSmiley[measurementCount] = (s != "");
            this.hasAnnotations[measurementCount] = hasAnnotations;
            this.isDefined[measurementCount] = isDefined;
            args[measurementCount] = arg;
            measurementCount++;
            // Keeping totalLines and the scroll steps in step with the row count lets the base
            // class size its scrolling range.
            totalLines++;
            OnScrollStepsChanged();
            Invalidate();
        }

        /// <summary>
        /// Same bookkeeping as AddMeasurement, but the native row is created as a check box; both
        /// kinds share one index sequence.
        /// </summary>
        public void AddCheckBox(string measurementName, string measurementLocalName, string value,
            CppExternal.StatusCategory category, bool hasAnnotations, bool isDefined, bool excluded, object arg)        
        {
            string s = "";
            switch (category)
            {
                case CppExternal.StatusCategory.yellow:
                    s = "SMILEY_NEUTRAL";
                    break;
                case CppExternal.StatusCategory.red:
                    s = "SMILEY_UNHAPPY";
                    break;
            }
            if (CppExternal.CppAddCheckBox(cppControl, measurementName, measurementLocalName, value, s,
                hasAnnotations, isDefined, excluded) == 0)
            {
                throw new InvalidOperationException("Could not add a measurement");
            }
            if (measurementCount >= maxMeasurements)
            {
                Redimension(maxMeasurements * 2);
            }
            measurementNames[measurementCount] = measurementName;
            values[measurementCount] = value;
            hasSmiley[measurementCount] = (s != "");
            this.hasAnnotations[measurementCount] = hasAnnotations;
            this.isDefined[measurementCount] = isDefined;
            args[measurementCount] = arg;
            measurementCount++;
            totalLines++;
            OnScrollStepsChanged();
            Invalidate();
        }

        /// <summary>
        /// Adds the Total row only while the list is empty, which is what puts it at index 0; on a
        /// non-empty list the call does nothing. hasTotal itself is set separately through
        /// SetHasTotal.
        /// </summary>
        public void AddTotal(string measurementName, string measurementLocalName, string value, string unit,
            CppExternal.StatusCategory category, bool hasAnnotations, bool isDefined, object arg)        
        {
            if (measurementCount == 0)
            {
                string s = "";
                switch (category)
                {
                    case CppExternal.StatusCategory.yellow:
                        s = "SMILEY_NEUTRAL";
                        break;
                    case CppExternal.StatusCategory.red:
                        s = "SMILEY_UNHAPPY";
                        break;
                }
                // The native row shows value and unit joined by a space, e.g. "5" and "ms" give "5
                // ms", while the managed values array keeps only "5".
                string v = value + " " + unit;
                if (CppExternal.CppAddMeasurement(cppControl, measurementName, measurementLocalName, v, s,
                    hasAnnotations, isDefined, false) == 0)
                {
                    throw new InvalidOperationException("Could not add Total");
                }
                measurementNames[measurementCount] = measurementName;
                // No capacity check is needed because this branch only writes slot 0.
                values[measurementCount] = value;
                hasSmiley[measurementCount] = (s != "");
                this.hasAnnotations[measurementCount] = hasAnnotations;
                this.isDefined[measurementCount] = isDefined;
                args[measurementCount] = arg;
                measurementCount++;
                totalLines++;
                OnScrollStepsChanged();
                Invalidate();
            }
        }

        public override string ImageScheme
        {
            get
            {
                return base.ImageScheme;
            }
            set
            {
                base.ImageScheme = value;
                // The native suffix is the scheme prefixed with an underscore, e.g. "dark" becomes
                // "_dark".
                string s = "_" + value;  
                if (CppExternal.CppSetImageSuffix(cppControl, s) == 0)
                {
                    throw new InvalidOperationException("Could set image suffix");
                }

            }
        }

        public override int ActiveElementWidth
        {
            get
            {
                return base.ActiveElementWidth;
            }
            set
            {
                base.ActiveElementWidth = value;
                // ToArgb() & 0xffffff drops the alpha byte and keeps the RGB part, used here for
                // both border colour arguments.
                if (CppExternal.CppSetBorder(cppControl, (int)(255 + (255 << 8)), ActiveElementWidth,
                    ActiveElementColor.ToArgb() & 0xffffff, ActiveElementColor.ToArgb() & 0xffffff) == 0)
                {
                    throw new InvalidOperationException("Could set border");
                }
            }
        }

        public override Color ActiveElementColor
        {
            get
            {
                return base.ActiveElementColor;
            }
            set
            {
                // Stores the colour in the base first so the getter used in the native call below
                // returns the new value.
                base.ActiveElementColor = value;
                if (CppExternal.CppSetBorder(cppControl, (int)(255 + (255 << 8)), ActiveElementWidth,
                    ActiveElementColor.ToArgb() & 0xffffff, ActiveElementColor.ToArgb() & 0xffffff) == 0)
                {
                    throw new InvalidOperationException("Could set border");
                }
            }
        }
        /// <summary>
        /// Reallocates every parallel array at newMax and copies the old contents in. newMax must
        /// not be smaller than the current length, because Array.CopyTo throws when the target is
        /// too short.
        /// </summary>
        private void Redimension(int newMax)
        {
            lock (this)
            {
                string[] newMeasurementNames = new string[newMax];
                string[] newValues = new string[newMax];
                bool[] newHasAnnotations = new bool[newMax];
                bool[] newIsDefined = new bool[newMax];
                object[] newArgs = new object[newMax];
                bool[] newHasSmileyses = new bool[newMax];
                // The null checks cover the first call from the constructor, when no arrays exist
                // yet.
                if (measurementNames != null)
                {
                    measurementNames.CopyTo(newMeasurementNames, 0);
                }
                if (values != null)
                {
                    values.CopyTo(newValues, 0);
                }
                if (hasAnnotations != null)
                {
                    hasAnnotations.CopyTo(newHasAnnotations, 0);
                }
                if (isDefined != null)
                {
                    isDefined.CopyTo(newIsDefined, 0);
                }
                if (args != null)
                {
                    args.CopyTo(newArgs, 0);
                }
                if (hasSmiley != null)
                {
                    hasSmiley.CopyTo(newHasSmileyses, 0);
                }
                measurementNames = newMeasurementNames;
                values = newValues;
                hasAnnotations = newHasAnnotations;
                isDefined = newIsDefined;
                args = newArgs;
                hasSmiley = newHasSmileyses;
                maxMeasurements = newMax;
            }
        }
        /// <summary>
        /// Linear search over the whole capacity, not just measurementCount, using ordinal string
        /// equality; the first match wins and null is returned when no name matches.
        /// </summary>
        public string GetValue(string name)
        {
            string retVal = null;
            for (int i=0; i < measurementNames.Length; i++)
            {
                if (measurementNames[i] == name)
                {
                    retVal = values[i];
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// When a Total exists, slot 0 is kept and only rows from index 1 upwards are cleared;
        /// otherwise every filled slot is cleared.
        /// </summary>
        public void Clear()
        {
            int r = 0;
            if (hasTotal)
            {
                r++;
            }
            for (int i = r; i < measurementCount; i++)
            {
                measurementNames[i] = null;
                hasAnnotations[i] = false;
                isDefined[i]= false;
                args[i] = null;
                hasSmiley[i] = false;
            }
            // The native control drops all its rows, and the counts are then reset to 1 or 0 to
            // match the kept Total slot.
            if (CppExternal.CppRemoveAllMeasurements(cppControl) == 0)
            {
                throw new InvalidOperationException("Could not remove all measurements");
            }
            if (hasTotal)
            {
                measurementCount = 1;
                totalLines = 1;
            } else
            {
                measurementCount = 0;
                totalLines = 0;
            }
            OnScrollStepsChanged();
        }

        /// <summary>
        /// measurementNumber counts rows after the Total, so with hasTotal set, number 0 becomes
        /// native and array index 1.
        /// </summary>
        public void SetMeasurementName(int measurementNumber, string name)
        {
            if (hasTotal)
            {
                measurementNumber++;
            }
            if (CppExternal.CppSetMeasurementName(cppControl, measurementNumber, name) == 0)
            {
                throw new InvalidOperationException("Could not set a measurement name");
            }
            measurementNames[measurementNumber] = name;
        }

        /// <summary>
        /// The index is passed to the native control as given; the managed arrays do not store
        /// local names.
        /// </summary>
        public void SetMeasurementLocalName(int measurementNumber, string localName)
        {
            if (CppExternal.CppSetMeasurementLocalName(cppControl, measurementNumber, localName) == 0)
            {
                throw new InvalidOperationException("Could not set a measurement local name");
            }
        }
        
        /// <summary>
        /// Updates the first row whose name matches, natively first and then in the arrays, and
        /// marks it defined; an unknown name changes nothing.
        /// </summary>
        public void SetMeasurementValue(string measName, string value, CppExternal.StatusCategory category, 
            object arg)        
        {
            string s = "";
            switch (category)
            {
                case CppExternal.StatusCategory.yellow:
                    s = "SMILEY_NEUTRAL";
                    break;
                case CppExternal.StatusCategory.red:
                    s = "SMILEY_UNHAPPY";
                    break;
            }
            for (int i = 0; i < measurementNames.Length; i++)
            {
                if (measurementNames[i] == measName)
                {
                    if (CppExternal.CppSetMeasurementValue(cppControl, i, value, s) == 0)
                    {
                        throw new InvalidOperationException("Could not set a measurement value");
                    }
                    values[i]= value;
                    isDefined[i] = true;
                    args[i] = arg;
                    hasSmiley[i] = (s !="");
                    break;
                }
            }
        }
       
        /// <summary>
        /// The Total is always native row and array slot 0.
        /// </summary>
        public void SetTotalName(string name)
        {
            if (CppExternal.CppSetMeasurementName(cppControl, 0, name) == 0)
            {
                throw new InvalidOperationException("Could not set the Total name");
            }
            measurementNames[0] = name;
        }

        /// <summary>
        /// The native value is value + " " + unit, and the smiley name passed is always empty, so
        /// hasSmiley[0] ends up false.
        /// </summary>
        public void SetTotalValue(string measName, string value, string unit, CppExternal.StatusCategory category, object arg)        
        {
            string s = "";
            string v = value + " " + unit;
            if (CppExternal.CppSetMeasurementValue(cppControl, 0, v, s) == 0)
            {
                throw new InvalidOperationException("Could not set a Total value");
            }
            isDefined[0] = true;
            args[0] = arg;
            hasSmiley[0] = (s !="");
        }
        
        /// <summary>
        /// Makes the first row with a matching name the native current measurement; an unknown name
        /// changes nothing.
        /// </summary>
        public void SetCurrentMeasurement(string measName)
        {
            for (int i = 0; i < measurementNames.Length; i++)
            {
                if (measurementNames[i] == measName)
                {
                    if (CppExternal.CppSetCurrentMeasurement(cppControl, i) == 0)
                    {
                        throw new InvalidOperationException("Could not set current measurement");
                    }
                    break;
                }
            }

        }

        /// <summary>
        /// Like the overload above, but it can also move the active cell to that row when the
        /// control is active, meaning activeAt and column are not -1.
        /// </summary>
        public void SetCurrentMeasurement(string measName, bool adjustActive)
        {
            for (int i = 0; i < measurementNames.Length; i++)
            {
                if (measurementNames[i] == measName)
                {
                    if (CppExternal.CppSetCurrentMeasurement(cppControl, i) == 0)
                    {
                        throw new InvalidOperationException("Could not set current measurement");
                    }
                    // activeAt is relative to the view, so absolute row i maps to i - Scroll;
                    // nothing happens when the cell is already there.
                    if (adjustActive && activeAt > -1 && activeAt != i - Scroll && column > -1)
                    {
                        activeAt = i - Scroll;
                        storedActive = i - Scroll;
                        // Reusing the GotActive handler pushes the new line to the native control
                        // and clamps the column to cells this row actually has.
                        CppMeasurementList_GotActive(null, EventArgs.Empty);
                    }
                    break;
                }
            }

        }

        /// <summary>
        /// Only forwards the flag to the native control; no managed state depends on it.
        /// </summary>
        public void SetShowCurrentMeasurement(bool show)
        {
            if (CppExternal.CppSetShowCurrentMeasurement(cppControl, show) == 0)
            {
                throw new InvalidOperationException("Could not set show current measurement");
            }
        }
        /// <summary>
        /// The index is passed through unchanged, with no Total offset applied.
        /// </summary>
        public void SetMeasurementExcluded(int measurementNumber, bool excluded)
        {
            if (CppExternal.CppSetMeasurementExcluded(cppControl, measurementNumber, excluded) == 0)
            {
                throw new InvalidOperationException("Could not set measurement excluded");
            }
        }

        /// <summary>
        /// Looks the row up by name and excludes or includes the first match; an unknown name
        /// changes nothing.
        /// </summary>
        public void SetMeasurementExcluded(string measName, bool excluded)
        {
            for (int i = 0; i < measurementNames.Length; i++)
            {
                if (measurementNames[i] == measName)
                {
                    if (CppExternal.CppSetMeasurementExcluded(cppControl, i, excluded) == 0)
                    {
                        throw new InvalidOperationException("Could not set measurement excluded");
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// The managed flag is updated before the native call, so it is already changed if that
        /// call fails.
        /// </summary>
        public void SetMeasurementAnnotations(string measName, bool annotations)
        {
            for (int i = 0; i < measurementNames.Length; i++)
            {
                if (measurementNames[i] == measName)
                {
                    hasAnnotations[i] = annotations;
                    if (CppExternal.CppSetMeasurementAnnotations(cppControl, i, annotations) == 0)
                    {
                        throw new InvalidOperationException("Could not set measurement excluded");
                    }
                    break;
                }
            }
        }
        
        /// <summary>
        /// The field is set before the native call and stays set even if the call fails and throws.
        /// </summary>
        public void SetHasTotal(bool hasTotalIn)
        {
            hasTotal = hasTotalIn;
            if (CppExternal.CppSetHasTotal(cppControl, hasTotalIn) == 0)
            {
                throw new InvalidOperationException("Could not set Total");
            }
        }

        /// <summary>
        /// The native name gets a trailing "*" while temporary; the managed name is not changed, so
        /// later lookups still match the plain name.
        /// </summary>
        public void SetMeasurementTemporary(string measName, bool temporary)
        {
            for (int i = 0; i < measurementNames.Length; i++)
            {
                if (measurementNames[i] == measName)
                {
                    if (CppExternal.CppSetMeasurementName(cppControl, i,
                        measurementNames[i] + (temporary ? "*" : "")) == 0)
                    {
                        throw new InvalidOperationException("Could not set measurement excluded");
                    }
                    break;
                }
            }
        }
        public override string ImageVariant
        {
            get
            {
                return base.ImageVariant;
            }
            set
            {
                // The native variant is prefixed with an underscore, in the same way as
                // ImageScheme.
                if (CppExternal.CppSetImageVariant(cppControl, "_" + value) == 0)
                {
                    throw new InvalidOperationException("Could not set image variant to CppMeasurementList control");
                }
            }
        }
     
        public virtual Color CurrentForeColor
        {
            set
            {
                // Write-only; the alpha byte is masked off and only RGB reaches the native
                // control.
                if (CppExternal.CppSetCurrentForeColor(cppControl,
                    value.ToArgb() & 0x00ffffff) == 0)
                {
                    throw new InvalidOperationException("Could not set the currentforeground colour of a C++ control");
                }
            }

        }
        public virtual Color CurrentBackColor
        {
            set
            {
                if (CppExternal.CppSetCurrentBackColor(cppControl,
                    value.ToArgb() & 0x00ffffff) == 0)
                {
                    throw new InvalidOperationException("Could not set the currentbackground colour of a C++ control");
                }
            }
        }
       
        /// <summary>
        /// Order matches the column numbers: Excluded 0, Name 1, Annotation 2, Smiley 3.
        /// </summary>
        public enum MeasurementClickParts
        {
            Excluded, Name, Annotation, Smiley
        };

        /// <summary>
        /// Measurement is the absolute row index, while line is the same row relative to Scroll.
        /// </summary>
        public class MeasurementClickEventArgs :EventArgs
        {
            public MeasurementClickParts Part;
            public int Measurement;
            public int line;
            public string Name;
            /// <summary>
            /// Starts as a boxed 0, but the click handler always replaces it with the row's stored
            /// argument.
            /// </summary>
            public Object Arg=0;
        }

        /// <summary>
        /// Maps a mouse position to a row and column, makes that cell active natively, and raises
        /// MeasurementClick.
        /// </summary>
        private void CppMeasurementList_Click(object sender, EventArgs e)
        {
            // Row comes from pixel height plus scroll offset, e.g. with a line height of 20 and
            // Scroll 3, Y = 45 gives 45 / 20 + 3 = 5. Clicks below the last row return without any
            // change.
            int line = ((MouseEventArgs)e).Y / CppControlStyle.LineHeight + Scroll;
            if (line >= measurementCount)
            {
                return;
            }
            MeasurementClickEventArgs m = new MeasurementClickEventArgs();
            m.Measurement = line;
            m.Arg = args[line];
            int x = ((MouseEventArgs)e).X;
            // Hit zones by X: below 20 is the excluded box (the Total row has none, so it counts
            // as Name); 96 to 109 is the annotation icon and above 205 the smiley, each only if
            // the row has one; anything else is Name.
            if (x < 20)
            {
                if (line == 0 && hasTotal)
                {
                    m.Part = MeasurementClickParts.Name;
                    column = 1;
                }
                else
                {
                    m.Part = MeasurementClickParts.Excluded;
                    column = 0;
                }

            }
            else if (x > 95 && x < 110 && hasAnnotations[line])
            {
                m.Part = MeasurementClickParts.Annotation;
                column = 2;
            }
            else if (x> 205 && hasSmiley[line])
            {
                m.Part = MeasurementClickParts.Smiley;
                column = 3;
            }
            else
            {
                m.Part = MeasurementClickParts.Name;
                column = 1;
            }
            // Activating the clicked line makes later keyboard navigation start from this cell.
            activeAt = line - Scroll;
            IsActive = true;
            m.line = activeAt;
            m.Name = measurementNames[line];

            // The native line and column are set before the event is raised, so handlers see the
            // updated highlight.
            if (CppExternal.CppSetActiveLine(cppControl, activeAt) == 0)
            {
                throw new InvalidOperationException("Could not set active line to CppMeasurementList control");
            }
            if (CppExternal.CppSetActiveColumn(cppControl, column) == 0)
            {
                throw new InvalidOperationException("Could not set active column to CppMeasurementList control");
            }
            if (MeasurementClick != null)
            {
                MeasurementClick.Invoke(this, m);
            }
        }

        /// <summary>
        /// Shows rows starting at Scroll; Height / LineHeight + 1 includes one extra row for a
        /// partly visible line at the bottom.
        /// </summary>
        protected override void UpdateScroll()
        {
            if (CppExternal.CppSetVisibleArea(cppControl, Scroll, Height / CppControlStyle.LineHeight + 1) == 0)
            {
                throw new InvalidOperationException("Could not set visible area to CppMeasurementList control");
            }
        }

        /// <summary>
        /// Saves the current cell, then sets line and column to -1 both here and natively, which
        /// removes the highlight.
        /// </summary>
        private void CppMeasurementList_LostActive(object sender, EventArgs e)
        {
            storedActive = activeAt;
            activeAt = -1;
            storedColumn = column;
            column = -1;
            if (CppExternal.CppSetActiveColumn(cppControl, column) == 0)
            {
                throw new InvalidOperationException("Could not set column");
            }
            if (CppExternal.CppSetActiveLine(cppControl, activeAt) == 0)
            {
                throw new InvalidOperationException("Could not set active line to CppMeasurementList control");
            }
        }

        private void CppMeasurementList_GotActive(object sender, EventArgs e)
        {

            // Restores the saved line, or falls back to the first visible line when nothing was
            // saved.
            if (activeAt == -1)
            {
                activeAt = (storedActive == -1 ? 0 : storedActive);
            }
            if (column == -1)
            {
                column = (storedColumn == -1 ? 0 : storedColumn);
            }
            //Cannot be at annotation place if no annotation available
            if (!hasAnnotations[activeAt + Scroll] && column == 2)
            {
                column = 1;
            }
            //Cannot be at smiley place if no smiley available
            if (!hasSmiley[activeAt + Scroll] && column == 3)
            {
                column = (hasAnnotations[activeAt + Scroll])?2:1;
            }
            if (CppExternal.CppSetActiveLine(cppControl, activeAt) == 0)
            {
                throw new InvalidOperationException("Could not set active line to CppMeasurementList control");
            }
            // With a Total present, a restored excluded column is turned into the name column
            // before it reaches the native control.
            if (hasTotal && column == 0)
            {
                column = 1;
            }
            if (CppExternal.CppSetActiveColumn(cppControl, column) == 0)
            {
                throw new InvalidOperationException("Could not set column");
            }
        }

        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            // Scroll is checked again on becoming visible, and the active column is clamped again
            // because the row under activeAt may have changed.
            set
            {
                //This control is replaced after getting invisible and other control becomes visible.
                //this requires calculation of Scroll
                base.Visible = value;
                if (value)
                {
                    ValidateScroll();
                }
                //column clipping:
                if (IsActive && activeAt > -1)
                {
                    //Cannot be at annotation place if no annotation available
                    if (!hasAnnotations[activeAt + Scroll] && column == 2)
                    {
                        column = 1;
                    }
                    //Cannot be at smiley place if no smiley available
                    if (!hasSmiley[activeAt + Scroll] && column == 3)
                    {
                        column = (hasAnnotations[activeAt + Scroll]) ? 2 : 1;
                    }
                    if (CppExternal.CppSetActiveColumn(cppControl, column) == 0)
                    {
                        throw new InvalidOperationException("Could not set column");
                    }
                }
            }
        }

        private void CppMeasurementList_Resize(object sender, EventArgs e)
        {
            // Stores how many whole rows fit in the current height.
            lineHeight = Height / CppControlStyle.LineHeight;
        }

        /// <summary>
        /// position is ignored; the text is the name at the absolute row lineNumber + Scroll.
        /// </summary>
        public override string GetTextLine(int lineNumber, int position)
        {
            return measurementNames[lineNumber + Scroll];
        }

        /// <summary>
        /// After the base moves the line, the column is pulled left off cells the new row lacks;
        /// from column 3, MoveLeft lands on 2 or 1 depending on annotations.
        /// </summary>
        public override bool MoveUp()
        {
            bool retVal = base.MoveUp();
            //Cannot be at annotation place if no annotation available
            if (!hasAnnotations[activeAt + Scroll] && column == 2)
            {
                MoveLeft();
            }
                //Cannot be at smiley place if no smiley available
            if (!hasSmiley[activeAt + Scroll] && column == 3)
            {
                MoveLeft();
            }
            return retVal;
        }
        /// <summary>
        /// Mirrors MoveUp: the same column clamping is applied after moving down.
        /// </summary>
        public override bool MoveDown()
        {
            bool retVal = base.MoveDown();
            //Cannot be at annotation place if no annotation available
            if (!hasAnnotations[activeAt + Scroll] && column == 2)
            {
                MoveLeft();
            }
                //Cannot be at smiley place if no smiley available
            if (!hasSmiley[activeAt + Scroll] && column == 3)
            {
                MoveLeft();
            }
            return retVal;
        }

        /// <summary>
        /// Turns the active cell into a click by using an X inside that column's hit zone: 10 for
        /// excluded, 50 name, 100 annotation, 210 smiley.
        /// </summary>
        public override void Return()
        {
            int x = 0;
            if (column == 0)
            {
                x = 10;
            }
            else if (column == 1)
            {
                x = 50;
            }
            else if (column == 2)
            {
                x = 100;
            }
            else if (column == 3)
            {
                x = 210;
            }
            // Y is 20 pixels per active line, counted from the top of the view.
            OnClick(x, 20 * activeAt);
        }

        /// <summary>
        /// Entering from the bottom or top always starts in column 0.
        /// </summary>
        public override bool IsActiveBottom
        {
            set
            {
                column =0;
                base.IsActiveBottom = value;
            }
        }
        public override bool IsActiveTop
        {
            set
            {
                column = 0;
                base.IsActiveTop = value;
            }
        }
        /// <summary>
        /// Moves one cell right and skips missing cells: 0 goes to 1; 1 goes to 2 with annotations,
        /// to 3 with only a smiley, otherwise stays; 2 goes to 3 only with a smiley; 3 never moves.
        /// Returns whether the column changed.
        /// </summary>
        public bool MoveRight()
        {
            bool retVal =false;
            int increment = 0;
            // identifier and annotation -> annotation; identifier -> smiley
            switch (column)
            {
                case 0:
                    increment = 1;
                    break;
                case 1:
                    if (hasAnnotations[activeAt + Scroll])
                    {
                        increment = 1;
                    }
                    else if (hasSmiley[activeAt + Scroll])
                    {
                        increment = 2;
                    }
                    break;
                case 2:
                    if (hasSmiley[activeAt + Scroll])
                    {
                        increment = 1;
                    }
                    break;
                default:
                    break;
            }
            if (increment !=0)
            {
                column += increment;
                if (CppExternal.CppSetActiveColumn(cppControl, column) == 0)
                {
                    throw new InvalidOperationException("Could not set column");
                }
                retVal = true;
            }
            return retVal;
        }
        /// <summary>
        /// Moves one cell left: 1 goes to 0 and 2 goes to 1; 3 goes to 2 with annotations,
        /// otherwise to 1; 0 stays. Returns whether the column changed.
        /// </summary>
        public bool MoveLeft()
        {
            bool retVal =false;
            int increment = 1;
            // identifier and annotation -> annotation; identifier -> smiley
            //Not if line is 0 and Total is present
            if (hasTotal && activeAt+Scroll == 0 && column == 1)
            {
                // The Total row has no excluded box, so its name column is the left edge.
                increment = 0;
            }
            else
            {
                switch (column)
                {
                    case 0:
                        increment = 0;
                        break;
                    case 3:
                        increment = (hasAnnotations[activeAt + Scroll]) ? 1 : 2;
                        break;
                    default:
                        break;
                }
                if (increment !=0)
                {
                    column -= increment;
                    if (CppExternal.CppSetActiveColumn(cppControl, column) == 0)
                    {
                        throw new InvalidOperationException("Could not set column");
                    }
                    retVal = true;
                }
            }
            return retVal;
        }

    }
}
