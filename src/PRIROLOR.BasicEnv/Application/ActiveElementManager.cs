#region NameSpaces
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
#endregion

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Management of active elements on the dynamic form.
    /// The user use the keyboard or the mouse to select an element and in 
    /// this case an element gets an active state.
    /// A keyboard event is send to the active element and act according to this.
    /// It moves from element to element with the arrow keys.
    /// </summary>

    public class ActiveElementManager : System.IDisposable
    {
        #region Fields
        /// <summary>The ArrayList which contains all the elements with the active state </summary>
        protected System.Collections.ArrayList myControls;
        /// <summary>The number of rows in the array.</summary>
        private int noOfRows;
        /// <summary>The number of columns in the array.</summary>
        private int noOfColumns;
        /// <summary>Contains information whether the manager is active (listens the keyboard events)</summary>
        private bool running;
        /// <summary>The array element which got the active state or -1 if the state is not dedicated yet.</summary>
        protected int currentActive = -1;
        /// <summary>The parent form.</summary>
        protected DynamicForm myForm;
        /// <summary>The array element which got the active state when the form was closed.</summary>
        internal object savedActive;
        /// <summary>The active element managers.</summary>
        internal static ArrayList managers;
        /// <summary>Whether the next element is searched on E/W and N/S edges of the screen or not.</summary>
        private bool wrapping;
        /// <summary>Indicates whether this instance has been disposed.</summary>
        protected bool disposed = false;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="noOfRows">The number of rows of the two dimensional array.</param>
        /// <param name="noOfColumns">The number of Columns of the two dimensional array.</param>
        public ActiveElementManager(System.Collections.ArrayList Controls, DynamicForm form, int noOfRows, int noOfColumns, bool wrapping)
        {
            // The manager list is static and shared by every instance, so the first constructor
            // creates it and later ones reuse it; Start and Stop treat its last entry as the one
            // that receives keys.
            if (ActiveElementManager.managers == null)
            {
                ActiveElementManager.managers = new ArrayList();
            }
            // Initialize sets currentActive to -1 when no control is ActivePossible, and the key
            // handlers then ignore keys; CurrentActive and the Move methods expect a control.
            Initialize(Controls, form, noOfRows, noOfColumns, wrapping);
        }

        /// <summary>
        /// Constructor without wrapping.
        /// </summary>
        public ActiveElementManager(System.Collections.ArrayList Controls, DynamicForm form, int noOfRows, int noOfColumns)
            : this(Controls, form, noOfRows, noOfColumns, false)
        {
        }

        /// <summary>
        /// Destructor method.
        /// </summary>
        ~ActiveElementManager()
        {
            // The finalizer passes false, so the manager list, the control subscriptions and the
            // form handlers are left alone; only an explicit Dispose releases them.
            this.Dispose(false);
        }
        #endregion Initialization

        #region IDisposable Member
        /// <summary>
        /// Implementation of the IDisposable interface
        /// </summary>

        public virtual void Dispose()
        {
            // Finalization is suppressed before cleanup runs, so an exception thrown during
            // cleanup does not lead to a second, finalizer-driven attempt.
            System.GC.SuppressFinalize(this);
            this.Dispose(true);
        }

        /// <summary>
        /// called when the instance is being disposed
        /// </summary>
        /// <param name="disposing">true : The method have been called directly or indirectly by a user's code.<br />
        /// false : This method have been called by the runtime from inside the finalizer and shouldn't be referenced
        /// other objects in the Application Domain.<br />
        /// </param>

        protected virtual void Dispose(bool disposing)
        {
            // A repeated Dispose call returns here, so disposing twice is harmless.
            if (disposed)
                return;
            if (disposing)
            {
                //Free other state (managed object).
                if (running)
                {
                    // Stop runs first so that the next manager down the stack resumes and the form
                    // key handlers are detached before the control list is cleared.
                    this.Stop();
                }
                managers.Remove(this);
                // GotActive handlers are detached by walking myControls and the children of each
                // entry, so each control stops holding a reference to this manager.
                RemoveAllElements(myControls);
                myControls.Clear();
                myControls = null;
            }
            disposed = true;
        }

        #endregion

        #region Initialization
        /// <summary>
        /// Initializes the manager with the CppControl-s of the parent form.
        /// </summary>
        /// <param name="Controls">The active CppControls.</param>
        /// <param name="form">The form.</param>
        /// <param name="noOfRows">The number of rows of the control array.</param>
        /// <param name="noOfColumns">The number of columns of the control array.</param>
        /// <param name="wrapping">Whether the next element is searched on E/W and N/S edges of the screen or not.</param>
        internal void Initialize(System.Collections.ArrayList Controls, DynamicForm form, int noOfRows, int noOfColumns, bool wrapping)
        {
            // On re-initialization the old controls still hold GotActive handlers that point at
            // this manager and would keep it alive, so they are detached before the list is
            // replaced.
            if (myControls != null)
            {
                this.RemoveAllElements(myControls); // Avoid memoryleak
            }
            this.noOfRows = noOfRows;
            this.noOfColumns = noOfColumns;
            this.wrapping = wrapping;
            myForm = form;
            myControls = new ArrayList();
            AddElements(Controls);
            currentActive = myControls.Count > 0 ? 0 : -1;
        }
        #endregion Initialization

        #region Properties
        /// <summary>
        /// There is no bounds check: this throws when the list is empty, for example after Dispose
        /// has set it to null or when no control was ActivePossible.
        /// </summary>
        public CppControl CurrentActive
        {
            get { return (CppControl)myControls[currentActive]; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Adds an element to the list
        /// </summary>
        /// <param name="control"></param>
        public void AddElement(CppControl control)
        {
            // Only ActivePossible controls are kept. Unlike AddElements, children of the control
            // are not added.
            if (control.ActivePossible)
            {
                myControls.Add(control);
                if (currentActive < 0)
                    currentActive = 0;
                control.GotActive += new System.EventHandler(ActiveElementManager_GotActive);
            }
        }

        /// <summary>
        /// Adds the active elements to the list
        /// </summary>
        /// <param name="controls"></param>
        public void AddElements(System.Collections.ArrayList controls)
        {
            // This recurses into CppControls, so nested controls join the same flat list in
            // depth-first order. A parent and its children can all be entries, and every entry is
            // subscribed to GotActive.
            int c = controls.Count;
            for (int i = 0; i < c; i++)
            {
                if (((CppControl)controls[i]).ActivePossible)
                {
                    myControls.Add(controls[i]);
                    if (currentActive < 0)
                        currentActive = 0;
                    ((CppControl)controls[i]).GotActive += new System.EventHandler(ActiveElementManager_GotActive);
                }
                // The child list is read without a null check, so every CppControl is expected to
                // return a non-null CppControls list.
                AddElements(((CppControl)controls[i]).CppControls);
            }
        }

        /// <summary>
        /// Removes the active elements
        /// </summary>
        /// <param name="controls"></param>
        public void RemoveElements(ArrayList controls)
        {
            int c = controls.Count;
            for (int i = 0; i < c; i++)
            {
                if (((CppControl)controls[i]).ActivePossible)
                {
                    ((CppControl)controls[i]).GotActive -= new System.EventHandler(ActiveElementManager_GotActive);
                    // currentActive is shifted to keep pointing at the same control, or at a
                    // remaining one when the active control itself is removed.
                    int index = myControls.IndexOf(controls[i]);
                    myControls.Remove(controls[i]);
                    if (index >= 0 && (index < currentActive || currentActive >= myControls.Count))
                    {
                        currentActive--;
                    }

                }
                RemoveElements(((CppControl)controls[i]).CppControls);
            }
        }

        /// <summary>
        /// This only unsubscribes. It does not remove entries, because it is called while iterating
        /// myControls, and Dispose clears the list afterwards.
        /// </summary>
        private void RemoveAllElements(ArrayList controls)
        {
            int c = controls.Count;
            for (int i = 0; i < c; i++)
            {
                if (((CppControl)controls[i]).ActivePossible)
                {
                    ((CppControl)controls[i]).GotActive -= new System.EventHandler(ActiveElementManager_GotActive);
                }
                RemoveAllElements(((CppControl)controls[i]).CppControls);
            }
        }

        /// <summary>
        /// Set the running status of the ActiveElementManager to on
        /// and starts the handling of the events
        /// </summary>
        /// 

        public virtual void Start()
        {
            // Managers form a stack: the one that was on top is suspended, and this one is pushed
            // on top and becomes the only one listening to the form's keys.
            lock (managers)
            {
                if (!running)
                {
                    if (managers.Count != 0)
                    {
                        ((ActiveElementManager)managers[managers.Count - 1]).Suspend();
                    }
                    managers.Add(this);

                    myForm.KeyDown += new System.Windows.Forms.KeyEventHandler(this.form_KeyDown);
                    myForm.KeyUp += new System.Windows.Forms.KeyEventHandler(this.form_KeyUp);
                    running = true;
                }
            }
            // This restores the highlight saved by a previous Stop or Suspend. ForceActive skips
            // the visible and enabled check that SetActive performs.
            if (this.savedActive != null)
                ForceActive(this.savedActive);
        }
        /// <summary>
        /// Set the running status of the ActiveElementManager to off
        /// so that it doesn't respond to key events
        /// and remove the form event handlers
        /// </summary>
        public virtual void Stop()
        {
            // The element is saved before the running check, so calling Stop on a suspended
            // manager overwrites the value stored by Suspend with the current element.
            savedActive = currentActive >= 0 ? myControls[currentActive] : null;
            lock (managers)
            {
                if (running)
                {
                    // Remove finds this manager wherever it sits in the stack, but only the entry
                    // now on top is resumed.
                    managers.Remove(this);

                    myForm.KeyDown -= new System.Windows.Forms.KeyEventHandler(this.form_KeyDown);
                    myForm.KeyUp -= new System.Windows.Forms.KeyEventHandler(this.form_KeyUp);
                    running = false;
                    if (managers.Count != 0)
                    {
                        ((ActiveElementManager)managers[managers.Count - 1]).Resume();
                    }
                }
                else
                {
                    // A suspended manager is still in the stack, so it is taken out here as well;
                    // otherwise it could be resumed later.
                    managers.Remove(this);
                }
            }
        }

        /// <summary>
        /// Set the running status of the ActiveElementManager to off
        /// so that it doesn't respond to key events
        /// and remove the form event handlers
        /// </summary>
        protected virtual void Suspend()
        {
            if (running)
            {
                myForm.KeyDown -= new System.Windows.Forms.KeyEventHandler(this.form_KeyDown);
                myForm.KeyUp -= new System.Windows.Forms.KeyEventHandler(this.form_KeyUp);
                running = false;
                // The highlighted element is remembered so that Resume can restore it through
                // SetActive.
                savedActive = currentActive >= 0 ? myControls[currentActive] : null;
            }

        }
        /// <summary>
        /// Set the running status of the ActiveElementManager to on
        /// to reset the responses to key events
        /// and reinstates the form event handlers
        /// </summary>
        protected virtual void Resume()
        {
            if (!running)
            {
                myForm.KeyDown += new System.Windows.Forms.KeyEventHandler(this.form_KeyDown);
                myForm.KeyUp += new System.Windows.Forms.KeyEventHandler(this.form_KeyUp);
                running = true;
                if (savedActive != null)
                    SetActive(savedActive);
            }
        }

        /// <summary>
        /// Move the active state of the items.
        /// This methods are not only called with the [Cursor up] key event.
        /// </summary>
        /// 

        public void MoveUp()
        {
            // A multiline control first tries to move inside its own lines, and the manager moves
            // to another row only when the control reports that it has reached its edge.
            CppControl current = (CppControl)myControls[currentActive];
            if ( current is IMultiline 
                && ((IMultiline)current).MoveUp())
            {
                return;
            }
            CppControl next = this.NextUp();
            if (next != null)
            {
                if (next is IMultiline)
                {
                    ((IMultiline)next).IsActiveBottom = true;
                }
                else
                {
                    next.IsActive = true;
                }
            }
        }

        public CppControl NextUp()
        {
            int currentRow = ((CppControl)myControls[currentActive]).Row;
            // Rows are scanned outward from the current row until one contains a visible, enabled
            // element. For example, with wrapping, noOfRows = 4 and currentRow = 1, the rows tried
            // are 0, 3, 2 and 1.
            for (int i = 1; i <= noOfRows; i++)
            {
                int row = currentRow - i;
                if (row < 0)
                {
                    if (!wrapping)
                        break;
                    // Up wraps into the range 0..noOfRows-1, but NextDown treats noOfRows as a
                    // valid row. Each method scans exactly noOfRows candidate rows.
                    row = noOfRows + row;
                }
                CppControl control = FindFirstOrSavedElement(row);
                if (control != null)
                    return control;
            }
            return null;

        }

        public void MoveDown()
        {
            CppControl current = (CppControl)myControls[currentActive];
            if (  current is IMultiline
                && ((IMultiline)current).MoveDown())
            {
                return;
            }
            CppControl next = NextDown();
            if (next != null)
            {
                if (next is IMultiline)
                {
                    ((IMultiline)next).IsActiveTop = true;
                }
                else
                {
                    next.IsActive = true;
                }
            }
        }

        public CppControl NextDown()
        {

            int currentRow = ((CppControl)myControls[currentActive]).Row;
            for (int i = 1; i <= noOfRows; i++)
            {
                int row = currentRow + i;
                // Row noOfRows still counts as in range here, so wrapping starts at row
                // noOfRows+1. For example, with noOfRows = 4, row 5 becomes 0.
                if (row > noOfRows)
                {
                    if (!wrapping)
                        break;
                    row = row - noOfRows - 1;
                }
                CppControl control = FindFirstOrSavedElement(row);
                if (control != null)
                    return control;
            }
            return null;

        }

        public void MoveLeft()
        {
            CppControl current = (CppControl)myControls[currentActive];
            if ( current is IMulticolumn
                && ((IMulticolumn)current).MoveLeft())
            {
                return;
            }
            int currentColumn	= current.Column;
            int currentRow		= current.Row;
            // At most noOfColumns-1 other columns are checked, so the loop never comes back to the
            // starting column.
            for (int i = 1; i < noOfColumns; i++)
            {
                int column = currentColumn - i;
                if (column < 0)
                {
                    if (!wrapping)
                        break;
                    column = noOfColumns + column;
                }
                CppControl control = (CppControl)GetElement(currentRow, column);
                if (control != null
                    &&	control.ActivePossible)
                {
                    control.IsActive = true;
                    return;
                }
            }
        }

        public void MoveRight()
        {
            CppControl current = (CppControl)myControls[currentActive];
            if (  current is IMulticolumn
                && ((IMulticolumn)current).MoveRight())
            {
                return;
            }
            int currentColumn	= current.Column;
            int currentRow		= current.Row;
            for (int i = 1; i < noOfColumns; i++)
            {
                int column = currentColumn + i;
                // As in MoveLeft, columns run from 0 to noOfColumns-1 before wrapping. For
                // example, with noOfColumns = 3, column 3 becomes 0.
                if (column >= noOfColumns)
                {
                    if (!wrapping)
                        break;
                    column = column - noOfColumns;
                }
                CppControl control = (CppControl)GetElement(currentRow, column);
                if (control != null
                    &&	control.ActivePossible)
                {
                    control.IsActive = true;
                    return;
                }
            }
        }

        private bool IsVisibleAndEnabled(object control)
        {
            return ((CppControl)control).Enabled && ((CppControl)control).Visible;
        }

        /// <summary>
        /// This returns the first PreferedActive element in the row. Otherwise it returns the
        /// element with the smallest column, and on ties the last such element in list order,
        /// because of the &lt;= test.
        /// </summary>
        private CppControl FindFirstOrSavedElement(int row)
        {
            CppControl firstControl = null;
            // 20 is the starting limit, so an element with Column above 20 is found only when it
            // is PreferedActive.
            int firstColumn = 20;
            int count = myControls.Count;
            for (int i = 0; i < count; i++)
            {
                CppControl current = (CppControl)myControls[i];
                if (current.Row == row
                    && IsVisibleAndEnabled(current))
                {
                    if (current.PreferedActive
                        || current.Column <= firstColumn)
                    {
                        if (current.PreferedActive)
                        {
                            return current;
                        }
                        firstColumn		= current.Column;
                        firstControl	= current;
                    }
                }
            }
            return firstControl;
        }

        private object GetElement(int row, int column)
        {
            for (int i = 0; i < myControls.Count; i++)
            {
                if (((CppControl)myControls[i]).Row == row
                    &&  ((CppControl)myControls[i]).Column == column
                    &&  IsVisibleAndEnabled(myControls[i]))
                {
                    return myControls[i];
                }
            }
            return null;
        }

        private void SetAllInactive()
        {
            int count = myControls.Count;
            for (int i = 0; i < count; i++)
            {
                ((CppControl)myControls[i]).IsActive = false;
            }
        }

        /// <summary>
        /// Unlike SetActive, this does not check visibility, Enabled or ActivePossible.
        /// </summary>
        public void ForceActive(object control)
        {
            SetAllInactive();
            ((CppControl)control).IsActive = true;
        }

        public void SetActive(object control)
        {
            if (IsVisibleAndEnabled(control)
                && ((CppControl)control).ActivePossible)
            {
                SetAllInactive();

                ((CppControl)control).IsActive = true;
            }
            else
            {
                // A control that cannot take the highlight passes it to the first suitable control
                // found among its own children, searched depth-first.
                SetFirstActive(((CppControl)control).CppControls);
            }
        }

        public bool SetFirstActive(ArrayList cppControls)
        {
            // SetAllInactive runs again at every level of the recursion; it only resets IsActive
            // flags, so calling it more than once does nothing further.
            SetAllInactive();
            if (cppControls != null)
            {

                int count = cppControls.Count;
                bool firstActiveFound = false;
                for (int i = 0; i < count; i++)
                {
                    if (((CppControl)cppControls[i]).ActivePossible
                        && IsVisibleAndEnabled(cppControls[i]))
                    {
                        ((CppControl)cppControls[i]).IsActive = true;
                        firstActiveFound = true;
                    }
                    else
                    {
                        firstActiveFound = SetFirstActive(((CppControl)cppControls[i]).CppControls);
                    }

                    if (firstActiveFound)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Handles the key press [Enter]
        /// and perform click of the selected item.
        /// </summary>
        public void Return()
        {
            CppControl activeControl = (CppControl)myControls[currentActive];
            if (activeControl is IMultiline)
            {
                ((IMultiline)activeControl).Return();
            }
            else if (activeControl.IsActive)
            {
                // OnClick is called only while the control still reports IsActive; the arguments
                // are fixed coordinates.
                activeControl.OnClick(1, 1);
            }
        }
        #endregion

        #region Event Handling
        private void ActiveElementManager_GotActive(object sender, System.EventArgs e)
        {
            // GotActive can fire while this manager is suspended. It is ignored then, so a manager
            // that is not on top of the stack does not change its highlight.
            if (!running)
                return;
            int count = myControls.Count;
            for (int i = 0; i < count; i++)
            {
                if (myControls[i] == sender)
                {
                    // The previous element is cleared before the index moves, so at most one
                    // element stays highlighted. The check against i prevents clearing the control
                    // that just became active.
                    if (currentActive >= 0 && i!=currentActive)
                    {
                        ((CppControl)myControls[currentActive]).IsActive = false;
                    }
                    currentActive = i;
                    return;
                }
            }
        }
        #endregion

        #region keyboard handling
        private void form_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (running)
                ReceiveKeyDown(sender, e);
        }

        private void form_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (running)
                ReceiveKeyUp(sender, e);
        }

        protected virtual void ReceiveKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (currentActive < 0)
                return;
            switch (e.KeyData)
            {
                case Keys.Left:
                    MoveLeft();
                    break;
                case Keys.Right:
                    MoveRight();
                    break;
                case Keys.Down:
                    MoveDown();
                    break;
                case Keys.Up:
                    MoveUp();
                    break;
                case Keys.Return:
                    Return();
                    break;
            }
            // After a navigation key the manager may have been stopped, for example when Return
            // closes the form, so the key is forwarded to the now-current control only while the
            // manager is still running.
            if (running)
            {
                ((CppControl)myControls[currentActive]).OnKeyDown(e);
            }
        }

        protected virtual void ReceiveKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (running && currentActive >= 0)
            {
                ((CppControl)myControls[currentActive]).OnKeyUp(e);
            }
        }
        #endregion
    }
}
