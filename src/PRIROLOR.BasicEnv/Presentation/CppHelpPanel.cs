/*
 * Keeps up to 100 help entries, each plain text, bold text or a link with an argument object, and
 * lays them out on a native panel in fixed 16-pixel lines. AddText and AddLink only fill parallel
 * arrays. UpdatePanel clears the native control, word-wraps every entry to the panel width and
 * records in lineSpan how many lines each entry took. Click and GetTextLine add up lineSpan to
 * turn a line number back into an entry, so they follow the layout of the last UpdatePanel call.
 * Clicking a link entry raises LinkClick, and the active line is saved on LostActive and restored
 * on GotActive.
 */
using System;
using System.Drawing;

namespace PRIROLOR.BasicEnv.Presentation
{
    public class CppHelpPanel : CppScollableMultilineBase
    {
        /// <summary>
        /// Capacity of the parallel entry arrays; a 101st AddText or AddLink before Clear throws
        /// IndexOutOfRangeException.
        /// </summary>
        private const int maxTexts = 100;
        /// <summary>
        /// Click, UpdateScroll, the resize handler and Return all divide or multiply by this to
        /// convert between pixels and line numbers.
        /// </summary>
        private const int internalLineHeight = 16;  //It is fixed at 16 !!!
        /// <summary>
        /// texts, isLink, bold and args are parallel: index i describes entry i, and only the first
        /// textCount slots are in use.
        /// </summary>
        private string[] texts = new string[maxTexts];
        private bool[] isLink = new bool[maxTexts];
        private bool[] bold = new bool[maxTexts];
        private object[] args = new object[maxTexts];
        private int textCount = 0;
        /// <summary>
        /// Number of wrapped lines each entry produced in the last UpdatePanel; running sums of
        /// these map a line back to its entry.
        /// </summary>
        private int[] lineSpan = new int[maxTexts];
        /// <summary>
        /// Active line saved by the lost-active handler and restored by the got-active handler when
        /// nothing newer was set; -1 means none.
        /// </summary>
        private int storedActive = -1;

        /// <summary>
        /// The base constructor receives the native class name; the four handlers wired here are
        /// removed again in Dispose.
        /// </summary>
        public CppHelpPanel(CppControl parent) : base(parent, "BasicEnvCppHelpPanel")
        {
            ActivePossible = true;
            GotActive += new EventHandler(this.CppHelpPanel_GotActive);
            LostActive += new EventHandler(this.CppHelpPanel_LostActive);
            Resize += new EventHandler(this.CppHelpPanel_Resize);
            Click += new EventHandler(this.CppHelpPanel_Click);
        }

        #region Dispose
        private bool disposed;

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                lock (this)
                {
                    if (disposing)
                    {
                        // A new delegate for the same instance and method compares equal, so these
                        // removals undo the subscriptions made in the constructor.
                        GotActive -= new EventHandler(this.CppHelpPanel_GotActive);
                        LostActive -= new EventHandler(this.CppHelpPanel_LostActive);
                        Resize -= new EventHandler(this.CppHelpPanel_Resize);
                        Click -= new EventHandler(this.CppHelpPanel_Click);
                    }
                    disposed = true;
                    base.Dispose(disposing);
                }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Passed as the EventArgs of LinkClick; Link is the entry index and LinkClickArgs the
        /// object given to AddLink.
        /// </summary>
        public class LinkClickEventArgs : EventArgs
        {
            public int Link;
            public object LinkClickArgs;
        }

        /// <summary>
        /// Declared as a plain EventHandler, so subscribers cast e to LinkClickEventArgs to read
        /// the link.
        /// </summary>
        private EventHandler LinkClickEvent;
        public event EventHandler LinkClick
        {
            add
            {
                // Uses the same lock on this as Dispose.
                lock (this)
                {
                    LinkClickEvent += value;
                }
            }
            remove
            {
                lock (this)
                {
                    LinkClickEvent -= value;
                }
            }
        }
        #endregion

        public void AddText(string text, bool bold)
        {
            // Writes slot textCount and then advances it; args keeps whatever that slot held
            // before.
            this.bold[textCount] = bold;
            texts[textCount] = text;
            isLink[textCount] = false;
            textCount++;
        }

        public void AddText(string text)
        {
            AddText(text, false);
        }

        public void AddLink(string text, object arguments)
        {
            // Link entries are never bold.
            texts[textCount] = text;
            isLink[textCount] = true;
            bold[textCount] = false;
            args[textCount] = arguments;
            textCount++;
        }

        /// <summary>
        /// Nothing is drawn again until UpdatePanel runs; Scroll returns to the top and the saved
        /// active line is forgotten.
        /// </summary>
        public void Clear()
        {
            textCount = 0;
            texts = new string[maxTexts];
            isLink = new bool[maxTexts];
            storedActive = -1;
            Scroll = 0;
            // The native control reports failure by returning 0, which every native call in this
            // class turns into an InvalidOperationException.
            if (CppExternal.CppClear(cppControl) == 0)
                throw new InvalidOperationException("Could not clear CppHelpPanel");
        }

        public override System.Drawing.Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                // Size is copied to a local because the native call takes it by reference.
                float size = value.Size;
                if (CppExternal.CppSetBoldFont(cppControl, value.Name, ref size, 1, 0, 0) == 0)
                    throw new InvalidOperationException("Could not set bold font to CppHelpPanel");
            }
        }

        public Color LinkColor
        {
            set
            {
                // ToArgb() & 0xffffff drops the alpha byte, so Color.Red (0xFFFF0000) is sent as
                // 0xFF0000.
                if (CppExternal.CppSetLinkColor(cppControl, value.ToArgb() & 0xffffff) == 0)
                    throw new InvalidOperationException("Could not set link color to CppHelpPanel");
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
                // The base stores the width first, so the native border below is built from the
                // new value and the current ActiveElementColor.
                base.ActiveElementWidth = value;
                if (CppExternal.CppSetBorder (cppControl, 0xffff, ActiveElementWidth, ActiveElementColor.ToArgb() & 0xffffff, ActiveElementColor.ToArgb() & 0xffffff) == 0)
                    throw new InvalidOperationException("Could not set border to CppHelpPanel");
            }
        }
        
        /// <summary>
        /// Finds the entry under the mouse, makes its line active and, for a link, raises
        /// LinkClick; e must be a MouseEventArgs.
        /// </summary>
        private void CppHelpPanel_Click(object sender, EventArgs e)
        {
            // Absolute wrapped line: for Y = 40 and Scroll = 3 this is 40 / 16 + 3 = 5.
            int clicked = ((System.Windows.Forms.MouseEventArgs)e).Y / internalLineHeight + Scroll;
            int sum = 0, current = -1;
            for (int i = 0; i < textCount; i++)
            {
                sum += lineSpan[i];
                if (sum > clicked)
                {
                    current = i;
                    break;
                }
            }
            // A click below the last wrapped line matches no entry and is ignored without changing
            // the active line.
            if (current == -1 || current >= textCount) return;
            // activeAt is relative to the visible area, so Scroll is taken off again.
            activeAt = clicked - Scroll;
            IsActive = true;
            if (CppExternal.CppSetActiveLine(cppControl, activeAt) == 0)
                throw new InvalidOperationException("Could not set active line to CppHelpPanel");
            if (isLink[current])
            {
                LinkClickEventArgs le = new LinkClickEventArgs();
                le.Link = current;
                le.LinkClickArgs = args[current];
                if (LinkClickEvent != null)
                    LinkClickEvent(this, le);
            }
        }

        protected override void UpdateScroll()
        {
            // Shows lines from Scroll onward, one more than fit whole: Height 100 gives 6 + 1 = 7.
            if (CppExternal.CppSetVisibleArea(cppControl, Scroll, Height / internalLineHeight + 1) == 0)
                throw new InvalidOperationException("Could not set visible area to CppHelpPanel");
        }

        /// <summary>
        /// Rebuilds all native text from the stored entries; call it after adding entries and after
        /// a width change, since wrapping depends on Width.
        /// </summary>
        public void UpdatePanel()
        {
            if (CppExternal.CppClear(cppControl) == 0)
                throw new InvalidOperationException("Could not clear CppHelpPanel");
            // TotalLines and lineSpan are recounted from zero, so both match only the layout built
            // here.
            TotalLines = 0;
            char[] S = { ' ' };
            for (int i = 0; i < textCount; i++) 
            {
                lineSpan[i] = 0;
                string[] arr;
                if (texts[i] != null)
                {
                    arr = texts[i].Split(S);
                }
                else
                {
                    // A null entry is laid out as a single space and still takes one line.
                    arr = new string[1];
                    arr[0] = " ";
                }
                int index = 0;
                // Usable line width in pixels, two less than the control width.
                int maxWidth = Width - 2;
                int width = 0;
                int limit = arr.Length;
                string text = "";
                while (index < limit)
                {
                    // Measured with the trailing space that is appended to the line along with the
                    // word.
                    int newWidth = GetTextWidth(arr[index] + ' ');
                    if (width + newWidth > maxWidth)
                    {
                        // Ends the current line before this word; an empty line has nothing to
                        // flush.
                        if (text.Length > 0)
                        {
                            if (CppExternal.CppAddText(cppControl, text, isLink[i], bold[i]) == 0)
                                throw new InvalidOperationException("Could not add text to CppHelpPanel: 1");
                            lineSpan[i]++;
                            text = "";
                            TotalLines++;
                            width = 0;
                        }

                        // When the word fits on an empty line, index is not advanced and the next
                        // pass places it on the fresh line.
                        if (newWidth > maxWidth) //voorkomt loop als woord te lang is.
                        {
                            string word = arr[index];
                            int l = 0, max = word.Length;
                            while(l < max)
                            {
                                // A character is always added to an empty line, so even a
                                // character wider than the line makes progress.
                                if (text.Length > 0 && GetTextWidth(text + word[l]) > maxWidth)
                                {
                                    if (CppExternal.CppAddText(cppControl, text, isLink[i], bold[i]) == 0)
                                        throw new InvalidOperationException("Could not add text to CppHelpPanel: 2");
                                    lineSpan[i]++;
                                    text = ""; 
                                    TotalLines++;
                                }
                                else
                                {
                                    text += word[l];
                                    l++;
                                }
                            }
                            if (text.Length > 0)
                            {
                                // The rest of the split word starts the next line, and width is
                                // re-measured from it.
                                text = text + " ";
                                width = GetTextWidth(text);
                            }                                    
                            index++;
                        }
                    }
                    else
                    {
                        text = text + arr[index] + ' ';
                        width = width + newWidth;
                        index++;
                    }
                }
                // Flushes the last partial line of the entry.
                if (text.Length > 0)
                {
                    if (CppExternal.CppAddText(cppControl, text, isLink[i], bold[i]) == 0)
                        throw new InvalidOperationException("Could not add text to CppHelpPanel: 3");
                    lineSpan[i]++;
                    TotalLines++;
                }
            }
            // Runs after TotalLines is final so scroll limits use the new count.
            OnScrollStepsChanged();
        }

        private void CppHelpPanel_LostActive(object sender, EventArgs e)
        {
            // Keeps the line so GotActive can restore it, and sends -1 to clear the native
            // highlight.
            storedActive = activeAt;
            activeAt = -1;
            if (CppExternal.CppSetActiveLine(cppControl, activeAt) == 0)
                throw new InvalidOperationException("Could not set active line to CppHelpPanel");
        }

        private void CppHelpPanel_GotActive(object sender, EventArgs e)
        {
            // A line set by a click while inactive takes priority over the stored one.
            if (activeAt == -1)
            {
                activeAt = storedActive;
            }
            if (CppExternal.CppSetActiveLine(cppControl, activeAt) == 0)
                throw new InvalidOperationException("Could not set active line to CppHelpPanel");
        }

        private void CppHelpPanel_Resize(object sender, EventArgs e)
        {
            // Number of whole 16-pixel lines that fit in the new height.
            lineHeight = Height / internalLineHeight;
        }

        public override string GetTextLine(int lineNumber, int position)
        {
            // Maps the screen line plus Scroll to the entry whose wrapped lines contain it, using
            // the spans from the last UpdatePanel.
            int line = lineNumber*CppControlStyle.LineHeight / internalLineHeight + Scroll;
            int sum = 0;
            for (int i = 0; i < textCount; i++)
            {
                sum += lineSpan[i];
                if (sum > line)
                    return texts[i];
            }
            // Lines past the last entry give null.
            return null;
        }

        public override void Return()
        {
            // Passes a y of 16 * activeAt, which the click handler divides back into the active
            // line.
            OnClick (0, internalLineHeight * activeAt);
        }
    }
}
