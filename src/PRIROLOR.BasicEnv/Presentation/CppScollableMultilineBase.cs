/*
 * Provides shared scrolling and active-line tracking for native multiline controls. scroll is the
 * first visible line, lineHeight is the number of visible rows, and activeAt is the active line's
 * visible row, so the absolute line is activeAt + scroll. Each change to scroll calls the
 * subclass's UpdateScroll to push the visible area to the native control and then raises
 * ScrollChanged; each change to the active row is sent with CppSetActiveLine. MoveUp and MoveDown
 * skip lines flagged in disabledOnScreen and scroll only as far as needed to keep the active row
 * visible.
 */
using System;
using Microsoft.WindowsCE.Forms;

namespace PRIROLOR.BasicEnv.Presentation
{
    /// <summary>
    /// Abstract base class which has methods that obtains and renders text in a C++ base control
    /// </summary>
    public abstract class CppScollableMultilineBase : CppControl, IScrollable, IMultiline
    {
        private const int scrollStepSize = 1;
        private const int maxLineHeight = 15;
        /// <summary>
        /// Size of disabledOnScreen, so absolute line indexes checked against it must stay below
        /// 400.
        /// </summary>
        protected const int maxTotalLines = 400;
        private int scroll;
        protected string typeName;
        protected int totalLines;
        /// <summary>
        /// Count of visible rows, not pixels; it stays 0 until a subclass sets it.
        /// </summary>
        protected int lineHeight;
        /// <summary>
        /// Lines flagged true are skipped by MoveUp, MoveDown and IsActiveBottom.
        /// </summary>
        protected bool[] disabledOnScreen = new bool[maxTotalLines];
        /// <summary>
        /// Visible row of the active line, with -1 meaning none.
        /// </summary>
        protected int activeAt = -1;

        /// <summary>
        /// Updates the scroll count
        /// </summary>
        protected abstract void UpdateScroll();

        /// <summary>
        /// Gets a single line of text from a file list text in a given line number
        /// </summary>
        /// <param name="lineNumber">The file number</param>
        /// <returns>The file name</returns>
        public abstract string GetTextLine(int lineNumber, int position);

        /// <summary>
        /// Create a new C++ scrollable multiline base control
        /// </summary>
        /// <param name="parent">The controls parent, typically a top level form</param>
        /// <param name="typeName">The type name of the type of text to be rendered, as registered on the C++ end</param>
        public CppScollableMultilineBase(CppControl parent, string typeName)
            : base(parent)
        {
            // The native control is registered under typeName as a child of the parent's window.
            if (CppExternal.CppCreateControl(this.hWndParent, typeName, out this.cppControl) == 0)
            {
                throw new InvalidOperationException("Could not create C++ label control");
            }
            this.typeName = typeName;
            this.InitializeInput();
        }

        protected void OnScrollStepsChanged()
        {
            if (scrollStepsChanged != null)
            {
                // Subclasses call this after the line count changes, so listeners can recompute
                // ScrollSteps.
                scrollStepsChanged(this, null);
            }
        }
        private EventHandler scrollStepsChanged;

        /// <summary>
        /// Raised when the number of scroll steps change.  When files are added, or removed.
        /// </summary>
        public event EventHandler ScrollStepsChanged
        {
            add
            {
                lock (this)
                {
                    this.scrollStepsChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    this.scrollStepsChanged -= value;
                }
            }
        }

        protected void OnScrollChanged()
        {
            if (scrollChanged != null)
            {
                scrollChanged(this, null);
            }
        }
        private EventHandler scrollChanged;

        /// <summary>
        /// Raised when the list is scrolled up or down
        /// </summary>
        public event EventHandler ScrollChanged
        {
            add
            {
                lock (this)
                {
                    this.scrollChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    this.scrollChanged -= value;
                }
            }
        }


        /// <summary>
        /// Scrolls up a single line
        /// </summary>
        public void ScrollUp()
        {
            if (!this.CanScrollUp)
            {
                return;
            }
            this.scroll--;
            this.UpdateScroll();

            // Scrolling up moves the content down one row, so the active row goes up by one to
            // stay on the same line. On the bottom row it stays put and so lands on the line
            // above.
            if (this.IsActive && this.activeAt + 1 < this.lineHeight )
            {
                this.activeAt++;
                if (CppExternal.CppSetActiveLine(cppControl,this.activeAt) == 0)
                {
                    throw new InvalidOperationException("Could not set actve line of C++ scrollable multiline base control");
                }
            }
            if (this.scrollChanged != null)
            {
                this.scrollChanged(this, null);
            }
        }

        /// <summary>
        /// Scrolls down a single line
        /// </summary>
        public void ScrollDown()
        {
            if (!this.CanScrollDown)
            {
                return;
            }
            this.scroll++;
            this.UpdateScroll();
            // Scrolling down moves the content up a row, so the active row goes down by one; on
            // row 0 it stays and so lands on the next line.
            if (this.IsActive && this.activeAt > 0)
            {
                activeAt--;
                if (CppExternal.CppSetActiveLine(cppControl,this.activeAt) == 0)
                {
                    throw new InvalidOperationException("Could not set actve line of C++ scrollable multiline base control");
                }
            }
            if (this.scrollChanged != null)
            {
                this.scrollChanged(this, null);
            }
        }

        /// <summary>
        /// Returns whether the control can scroll up
        /// </summary>
        public bool CanScrollUp
        {
            get
            {
                return this.scroll > 0;
            }
        }

        /// <summary>
        /// Returns whether the control can scroll down
        /// </summary>
        public bool CanScrollDown
        {
            get
            {
                return (this.scroll < this.ScrollSteps);
            }
        }

        /// <summary>
        /// Returns the total number of scroll steps, for scrollbars and such
        /// </summary>
        public int ScrollSteps
        {
            get
            {
                // The largest scroll, which leaves the last line on the bottom row: 25 lines with
                // 8 rows gives 17, and 8 lines or fewer give 0.
                if (this.totalLines / scrollStepSize <= this.lineHeight)
                {
                    return 0;
                }
                return this.totalLines / scrollStepSize - this.lineHeight;
            }
        }

        /// <summary>
        /// Gets or sets the number of lines by which to scroll down in the list
        /// </summary>
        public int Scroll
        {
            get
            {
                return this.scroll;
            }
            set
            {
                // No range check is done here; the value goes straight to the native control.
                this.scroll = value;
                this.UpdateScroll();
                this.OnScrollChanged();
            }
        }

        public void ValidateScroll()
        {
            // Resets to the top, instead of clamping, when rows past the last line would show: 10
            // lines, 8 rows and scroll 5 need 13 lines, so scroll becomes 0.
            if(this.scroll > 0 && this.totalLines < lineHeight + scroll)
            {
                this.Scroll = 0;
            }
        }

        /// <summary>
        /// Gets or sets the total number of lines; the control is only visible when there are lines
        /// </summary>
        [CLSCompliant(false)]
        public int TotalLines
        {
            get
            {
                return this.totalLines;
            }
            set
            {
                this.totalLines = value;
                // A count of 0 hides the control and any count above 0 shows it.
                this.Visible = value > 0;
            }
        }

        /// <summary>
        /// Moves to the next line that is not disabled, scrolling only far enough to keep it on the
        /// bottom row. It returns false, scrolled to the end, when no such line exists.
        /// </summary>
        public virtual bool MoveDown()
        {
            if(!IsActive)
            {
                return false;
            }
            int jumpTo = 0;
            bool jump = false;
            for(int i = 1; i < (totalLines - activeAt - scroll); i++)
            {
                if(!disabledOnScreen[activeAt + scroll + i])
                {
                    jump = true;
                    jumpTo = i;
                    break;
                }
            }
            if(jump)
            {
                activeAt += jumpTo;
                if(activeAt >= lineHeight)
                {
                    // Brings the row back onto the screen: with 4 rows, row 5 gives a difference
                    // of 2, so the result is row 3 and scroll grows by 2.
                    int diff = (activeAt) - lineHeight + 1;
                    activeAt -= diff;
                    scroll+= diff;
                    UpdateScroll();
                    if (scrollChanged != null)
                    {
                        scrollChanged(this, null);
                    }
                }
                if (CppExternal.CppSetActiveLine(cppControl, activeAt) == 0)
                {
                    throw new InvalidOperationException("Could not set actve line of C++ scrollable multiline base control");
                }
            }
            else
            {
                // With no enabled line below, the list only scrolls to the end; the active row is
                // left unchanged.
                scroll = this.ScrollSteps;
                UpdateScroll();
                if (scrollChanged != null)
                {
                    scrollChanged(this, null);
                }
            }
            return jump;
        }




        /// <summary>
        /// After lines are added below the active line, scrolls so they come into view while the
        /// active line stays on screen.
        /// </summary>
        public void ScrollWhenLinesAdded(int lines)
        {
            int scrollDiff = 0;
            if(activeAt <= 0)
            {
                scrollDiff = activeAt;
            }
            else if (activeAt + lines + 1 >= lineHeight )
            {
                // With 8 rows, row 5 and 4 new lines, the difference is 5 + 4 - 8 + 2 = 3. It is
                // capped at the active row and at the remaining scroll steps, so it gives row 2
                // and the new lines fill rows 3 to 6.
                scrollDiff =  activeAt + lines - lineHeight + 2;
                if(scrollDiff > activeAt)   scrollDiff = activeAt;
                if(scroll + scrollDiff > ScrollSteps)
                {
                    scrollDiff = ScrollSteps - scroll;
                }
            }

            // Nothing happens when there is no active line, or when no scroll is needed and the
            // list is at the top.
            if (activeAt >= 0 && (scrollDiff != 0 || scroll > 0))
            {
                // The active line is kept off row 0: at row 0 with scroll 2 the difference becomes
                // -1, giving row 1 and scroll 1.
                if(activeAt - scrollDiff == 0)
                {
                    scrollDiff--;
                }
                activeAt-=scrollDiff;
                scroll+= scrollDiff;
                UpdateScroll();
                if (scrollChanged != null)
                {
                    scrollChanged(this, null);
                }
                if (CppExternal.CppSetActiveLine(cppControl, activeAt) == 0)
                {
                    throw new InvalidOperationException("Could not set actve line of C++ scrollable multiline base control");
                }
            }
        }
        
        
        
        /// <summary>
        /// Mirror of MoveDown: moves to the previous line that is not disabled, or returns false
        /// after scrolling to the top.
        /// </summary>
        public virtual bool MoveUp()
        {
            if(!IsActive)
            {
                return false;
            }
            int jumpTo = 0;
            bool jump = false;
            for(int i = -1;(activeAt + scroll + i) >= 0; i--)
            {
                if(!disabledOnScreen[activeAt + scroll + i])
                {
                    jump = true;
                    jumpTo = i;
                    break;
                }
            }
            if(jump)
            {
                activeAt += jumpTo;
                if(activeAt < 0 )
                {
                    // A negative row scrolls up by the same amount: row -2 becomes row 0 and
                    // scroll drops by 2.
                    int diff = (activeAt);
                    activeAt -= diff;
                    scroll+= diff;
                    UpdateScroll();
                    if (scrollChanged != null)
                    {
                        scrollChanged(this, null);
                    }
                }
                if (CppExternal.CppSetActiveLine(cppControl, activeAt) == 0)
                {
                    throw new InvalidOperationException("Could not set actve line of C++ scrollable multiline base control");
                }
            }
            else
            {
                scroll = 0;
                UpdateScroll();
                if (scrollChanged != null)
                {
                    scrollChanged(this, null);
                }
            }
            return jump;
        }
        

        public virtual bool IsActiveTop
        {
            set
            {
                // The assigned value is ignored; any assignment scrolls to the top and makes row 0
                // active.
                scroll = 0;
                UpdateScroll();
                if (scrollChanged != null)
                {
                    scrollChanged(this, null);
                }
                activeAt = 0;
                IsActive = true;
            }
        }


        public virtual bool IsActiveBottom
        {
            set
            {
                scroll = this.ScrollSteps;
                UpdateScroll();
                if (scrollChanged != null)
                {
                    scrollChanged(this, null);
                }
                // The assigned value is ignored. The active row is the bottom visible row, or the
                // last line when fewer lines than rows exist: with 8 rows and 5 lines it is row 4.
                // It then moves up past disabled lines.
                int useActiveAt = lineHeight - 1;
                activeAt = useActiveAt > totalLines-1?totalLines-1:useActiveAt;
                while(activeAt + scroll > 0 && disabledOnScreen[activeAt + scroll])
                {
                    activeAt--;
                }
                IsActive = true;
            }
        }

        public virtual void Return()
        {
            // Simulates a click at the left edge of the active row, using a fixed 20 pixels per
            // row.
            OnClick(0, 20*activeAt);
        }
    }
}
