/*
 * Wraps a native form created through CppExternal, either as a top-level form or as a child inside
 * a managed Form. Its handle is kept in cppControl. Closing and Paint subscribers are kept in
 * lock-guarded delegates that OnClosing and OnPaint raise. OnClosed sets the flag that IsClosed
 * reports and WaitUntilClosed polls. ModalControl, ScreenLocked and ScreenAllLocked are stored
 * values, and UserActionInLock raises OnUserActionInLock.
 */
using System;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.Threading;
using System.ComponentModel;

namespace PRIROLOR.BasicEnv.Presentation
{
    /// <summary>
    /// A C++ form control
    /// </summary>
    public class CppForm : CppControl, ISynchronizeInvoke, IWin32Window, IDisposable, IModalContainer
    {

        private CancelEventHandler closing;
        private PaintEventHandler paint;
        private bool disposed;
        private bool formClosed;
        private IModalControl modalControl;
        private bool screenLocked;
        private bool screenAllLocked;
        private EventHandler userActionInLock;


        public event CancelEventHandler Closing
        {
            add
            {
                lock (this)
                {
                    this.closing += value;
                }
            }
            remove
            {
                lock (this)
                {
                    this.closing -= value;
                }
            }
        }

        public event PaintEventHandler Paint
        {
            add
            {
                lock (this)
                {
                    this.paint += value;
                }
            }
            remove
            {
                lock (this)
                {
                    this.paint -= value;
                }
            }
        }

        /// <summary>
        /// The flag lets base disposal run once, whether it is reached from Dispose or from the
        /// finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
            base.Dispose(disposing);
        }

        public void Close()
        {
            // Forwards to the native form; IsClosed becomes true only when OnClosed runs.
            CppExternal.CppClose(this.cppControl);
        }

        /// <summary>
        /// Shows the form modally
        /// </summary>
        public void ShowDialog()
        {
            CppExternal.CppShowDialog(this.cppControl);
        }

        public virtual bool IsClosed
        {
            get
            {
                return this.formClosed;
            }
        }

        public virtual bool IsReady
        {
            get
            {
                // The form counts as ready as soon as it is visible.
                return this.Visible;
            }
        }

        /// <summary>
        /// Polls IsClosed every 100 ms on the calling thread. A timeout of 0 or less waits with no
        /// limit; otherwise it returns false once the sleeps use up the timeout. With 250, the
        /// remainder goes 150, 50, then -50, so it gives up after three sleeps.
        /// </summary>
        public bool WaitUntilClosed(int timeout)
        {
            bool timeoutSet = timeout > 0;
            while (!this.IsClosed)
            {
                Thread.Sleep(100);
                if (timeoutSet)
                {
                    timeout -= 100;
                    if (timeout <= 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public CppForm()
        {
            // Creates a top-level native form with no parent window.
            if (CppExternal.CppCreateForm("BasicEnvCppForm", out this.cppControl) == 0)
            {
                throw new InvalidOperationException("Could not create C++ form");
            }
            this.InitializeInput();
        }

        /// <summary>
        /// Create a new C++ form
        /// </summary>
        /// <param name="parent">The controls parent, typically a top level form</param>
        public CppForm(Form parent)
            : base(parent)
        {
            // Creates the native form as a child of the parent's window handle.
            if (CppExternal.CppCreateControl(this.hWndParent, "BasicEnvCppForm", out this.cppControl) == 0)
            {
                throw new InvalidOperationException("Could not create C++ form control");
            }
            this.InitializeInput();
        }

        ~CppForm()
        {
            Dispose(false);
        }


        protected virtual void OnClosed(EventArgs e)
        {
            // This flag is the only thing IsClosed and WaitUntilClosed observe.
            this.formClosed = true;
        }


        public virtual void OnClosing(CancelEventArgs e)
        {
            if (this.closing != null)
            {
                this.closing(this, e);
            }
        }

        public virtual void OnPaint(PaintEventArgs e)
        {
            if (this.paint != null)
            {
                this.paint(this, e);
            }
        }


        public event EventHandler OnUserActionInLock
        {
            add
            {
                lock (this)
                {
                    this.userActionInLock += value;
                }
            }
            remove
            {
                lock (this)
                {
                    this.userActionInLock -= value;
                }
            }
        }

        public IModalControl ModalControl
        {
            get
            {
                return this.modalControl;
            }
            set
            {
                this.modalControl = value;
            }
        }

        public bool ScreenLocked
        {
            get
            {
                return this.screenLocked;
            }
            set
            {
                this.screenLocked = value;
            }
        }

        public bool ScreenAllLocked
        {
            get
            {
                return this.screenAllLocked;
            }
            set
            {
                this.screenAllLocked = value;
            }
        }

        public void UserActionInLock()
        {
            if (this.userActionInLock != null)
            {
                // Handlers receive null instead of an EventArgs instance.
                this.userActionInLock(this, null);
            }
        }
    }
}
