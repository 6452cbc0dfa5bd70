/*
 * Runs a modal pick over its parent room overview: it captures one click location, then tells
 * subscribers whether the pick ended with a point or was cancelled. Initialize hooks the click
 * handler, asks the room overview to set up, and sets Active. A real click, Return and Cancel all
 * go through Close, which unhooks the handler, asks the room overview to close, clears Active and
 * raises Closing with true or false. Callers read ClickLocation after Closing fires.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Presentation
{
    public class CppMovePanel : CppCompositeControl, IModalControl
    {
        MouseEventArgs mea = null;
        CppRoomOverview roomOverview = null;
        private bool disposed = false;


        #region Construction
        public CppMovePanel(CppControl parent)
            : base(parent)
        {
            // The cast throws InvalidCastException when the parent is not a CppRoomOverview.
            roomOverview = (CppRoomOverview)parent;
        }
        #endregion

        #region Methods

        #region Private methods

        private void CppMovePanel_Click(object sender, EventArgs e)
        {
            // The cast assumes Click is raised with MouseEventArgs.
            mea = (MouseEventArgs)e;
            Close(true);
        }
        #endregion

        #region Protected methods

        protected override void Dispose(bool disposing)
        {
            if (this.disposed)
                return;

            if (disposing)
            {
                this.Click -= new EventHandler(this.CppMovePanel_Click);
            }

            disposed = true;

            base.Dispose(disposing);
        }

        private bool active = false;
        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

        #endregion

        #region Public methods

        public void Return(int x, int y)
        {
            // Builds a synthetic single left click so that ClickLocation reports (x, y), as if the
            // user had clicked there.
            mea = new MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, x, y, 0);
            Close(true);
        }

        public void Initialize()
        {
            this.Click += new EventHandler(this.CppMovePanel_Click);
            roomOverview.InitializeMovePanel();
            Active = true;
        }

        public Point ClickLocation
        {
            get
            {
                // Returns (0, 0) until a click is recorded. Cancel does not clear mea, so an
                // earlier point stays readable.
                if (mea != null)
                    return new Point(mea.X, mea.Y);
                return new Point();
            }
        }

        public void Cancel()
        {
            Close(false);
        }

        private void Close(bool ok)
        {
            // Removing a handler that is not attached does nothing, so repeated closes do no harm
            // here.
            this.Click -= new EventHandler(this.CppMovePanel_Click);
            roomOverview.CloseMovePanel();
            Active = false;
            if (closingHandlers != null)
                closingHandlers(ok);
        }

        event OnClosing closingHandlers;
        public event OnClosing Closing
        {
            // Synchronized makes add and remove lock the instance, so concurrent subscriptions are
            // serialized.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { closingHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { closingHandlers -= value; }
        }
        #endregion
        #endregion
    }
}
