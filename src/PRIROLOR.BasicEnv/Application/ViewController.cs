using System;
using System.Collections;
using System.Drawing;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Summary description for ViewController.
	/// </summary>
	public abstract class ViewController : ParameterController , ILocalizable
	{
        /// <summary>
        /// A list of the cpp controls which are part of the view.  Can be use
        /// for translating the language.
        /// </summary>
        protected System.Collections.ArrayList cppControls;

        /// <summary>
        /// Allows support for a view to have focusables on it.
        /// </summary>
        public ActiveElementManager activeElementManager;

        // *************************************************
        #region Events

        /// <summary>
        /// A generic handler for any events connected to ViewController.  Used
        /// to generate any readily accessible events without having to make up
        /// a corresponding event type.
        /// </summary>
        public event EventHandler Enter;

        public event EventHandler Exit;

        #endregion

        // *************************************************
        #region MemberVariables

        /// <summary>
        /// The list of controllers which are a part of the view.
        /// </summary>
        protected ArrayList controllers = new ArrayList( );

        /// <summary>
        /// The name of the view controller.
        /// </summary>
        private string name;

        private string localName;

        /// <summary>
        /// The help text associated with the view controller.
        /// </summary>
        private string help;

        private string localHelp;

        /// <summary>
        /// Whether or not the view is visible.
        /// </summary>
        protected bool visible;

        /// <summary>
        /// The panel onto which the view is drawn.
        /// </summary>
        protected CppPanel theViewPanel;

        /// <summary>
        /// A vertical scrollbar that will go along with the view.
        /// </summary>
        private IScrollable theScrollable;

        /// <summary>
        /// Scrollable interface for the view.
        /// </summary>
        internal CppScrollBar theScrollBar;

        #endregion
        /// <summary>
        /// Constructor without optional ID parameter.
        /// </summary>
        public ViewController(IModel model, DynamicForm parent)
            :
            base(model, parent, parent)
        {
            cppControls = new ArrayList();
            visible = false;

            // create the panel onto which the view is drawn
            theViewPanel = new CppPanel(parent.mainPanel);
            // The panel is fixed at 240 pixels wide; the scroll bar is placed at Width - 15 so it
            // sits on the right edge, and child labels assume the same width.
            theViewPanel.Width = 240;
            theViewPanel.Visible = false;
            theViewPanel.ElementClass = ElementClass.Form;
            // Starts one line below the top (Row 1, Y = 20), leaving the first line for the title
            // panel; TabbedView derives the height from this Y, so set Location before TabbedView.
            theViewPanel.Location = new Point(0, 20);
            theViewPanel.Row = 1;
            theViewPanel.Column = 0;
            // The panel is registered both on the form's main panel and in cppControls; Dispose
            // removes it from both, so a panel added here must not be added again elsewhere.
            parent.MainPanel.CppControls.Add(theViewPanel);
            cppControls.Add(theViewPanel);

            // base view size on whether or not tab buttons will be displayed
            this.TabbedView = false;

            // Localization runs last so that LocalName and LocalHelp, set by a derived constructor
            // after this one returns, are picked up by the later Localize pass rather than here.
            model.Localization.Localize(this, "");
        }

        /// <summary>
        /// Constructor with optional ID parameter.
        /// </summary>
        public ViewController(IModel model, DynamicForm parent, string name)
            :
            base(model, parent, parent, name)
        {
            cppControls = new ArrayList();
            visible = false;

            // create the panel onto which the view is drawn
            theViewPanel = new CppPanel(parent.mainPanel);
            // Same layout as the other constructor; keep both in step when changing size or
            // position.
            theViewPanel.Width = 240;
            theViewPanel.Visible = false;
            theViewPanel.ElementClass = ElementClass.Form;
            theViewPanel.Location = new Point(0, 20);
            theViewPanel.Row = 1;
            theViewPanel.Column = 0;
            parent.MainPanel.CppControls.Add(theViewPanel);
            cppControls.Add(theViewPanel);

            // base view size on whether or not tab buttons will be displayed
            this.TabbedView = false;

            // Registers the view for automatic localization; Dispose undoes this with
            // RemoveAutoLocalization.
            model.Localization.Localize(this, "");
        }

        /// <summary>
        /// True only while a scroll bar is attached; UpdateViewTabs uses this to decide whether the
        /// tab row scrolls.
        /// </summary>
        public bool ScrollBar
        {
            get { return theScrollBar != null; }
        }

        /// <summary>
        /// Add or remove the scrollbar for the view.  Work in progress, not fully functional. 
        /// </summary>
        public IScrollable Scrollable
        {
            set
            {
                // Detaches any earlier scrollable first, so assigning twice never leaves two
                // scroll bars or doubled event handlers. Assigning null only removes the current
                // one.
                Unscrollable();

                if (value == null)
                {
                    return;
                }

                theScrollable = value;
                theScrollBar = new CppScrollBar(theViewPanel);
                theScrollBar.ElementClass = ElementClass.ScrollBar;
                theViewPanel.CppControls.Add(theScrollBar);
                theScrollBar.Location = new Point(theViewPanel.Width - 15, 0);
                // The scrollable is cast to CppControl, so any IScrollable passed in must also be
                // a CppControl or this throws. The bar is 15 pixels wide and as tall as the
                // scrollable.
                theScrollBar.HeightWidth(((CppControl)theScrollable).Height, 15);
                // The range starts empty and is widened below only after the handlers are
                // attached, so a steps change during setup is already observed.
                theScrollBar.SetRange(0, 0);
                theScrollBar.Value = 0;
                theScrollBar.Click += new System.EventHandler(theScrollBar_Click);
                cppControls.Add(theScrollBar);

                // add events we need to respond to
                theScrollable.ScrollStepsChanged += new EventHandler(theScrollable_ScrollStepsChanged);
                theScrollable.ScrollChanged += new EventHandler(theScrollable_ScrollChanged);

                // A scrollable with 0 steps gives the range 0..0; the click handler then ignores
                // taps.
                theScrollBar.SetRange(0, theScrollable.ScrollSteps);

                StyleManager.theManager.UpdateStyle(theViewPanel.CppControls);
                // Follows the view's current visibility, so a bar added while the view is hidden
                // stays hidden until OnEnter.
                theScrollBar.Visible = Visible;
                theScrollBar.BringToFront();
            }
        }

        /// <summary>
        /// Executes the disconnection of the views, being called to do this by
        /// its parent's RemoveData.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here, so the panel is never disposed twice.
            if (disposed)
            {
                return;
            }

            try
            {
                lock (this)
                {
                    if (disposing)
                    {
                        // stop listening to events
                        Unscrollable();

                        // remove us from the view
                        cppControls.Remove(theViewPanel);

                        ((DynamicForm)parent).MainPanel.CppControls.Remove(theViewPanel);
                        // The panel is disposed after Unscrollable has removed the scroll bar from
                        // it, because Unscrollable still reads theViewPanel.
                        theViewPanel.Dispose();
                        theViewPanel = null;

                        if (activeElementManager != null)
                        {
                            activeElementManager.Dispose();
                            activeElementManager = null;
                        }

                        // remove all it's text from localization
                        model.Localization.RemoveAutoLocalization(this, "");
                    }
                }
            }
            finally
            {
                // Runs even if the cleanup above throws, so the base class always completes its
                // own disposal.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Make sure the scrollbar is no longer a part of the view.  Also hides and clears
        /// the scrollbar.
        /// </summary>
        public void Unscrollable()
        {
            // Does nothing when no scroll bar is attached, so it is safe to call from the
            // Scrollable setter and from Dispose alike.
            if (theScrollBar != null)
            {
                theScrollBar.Click -= new System.EventHandler(this.theScrollBar_Click);
                if (theScrollable != null)
                {
                    // Removing with new delegate instances works because delegates compare equal
                    // by target and method.
                    theScrollable.ScrollStepsChanged -= new EventHandler(theScrollable_ScrollStepsChanged);
                    theScrollable.ScrollChanged -= new EventHandler(theScrollable_ScrollChanged);

                    theScrollable = null;
                }

                theViewPanel.CppControls.Remove(theScrollBar);
                cppControls.Remove(theScrollBar);
                theScrollBar.Dispose();
                theScrollBar = null;
            }
        }

        /// <summary>
        /// Initialize the behavior of the UI tabbing.
        /// </summary>
        protected virtual void InitActiveElementManager(CppControl defaultActive)
        {
            ArrayList list = new ArrayList();
            // Focus order is title panel, status panel, the view's own controls in the order
            // added, then the tab row and bottom panel.
            list.Add(form.TitlePanel);

            // Result views use their own status panel when the form has one; otherwise the common
            // status panel is used.
            if (this is BAResultViewController &&
                form.BAResultStatusPanel != null)
            {
                list.Add(form.BAResultStatusPanel);
            }
            else if (this is SIResultViewController &&
                form.SIResultStatusPanel != null)
            {
                list.Add(form.SIResultStatusPanel);
            }
            else
            {
                list.Add(form.StatusPanel);
            }

            for (int i = 0, count = cppControls.Count; i < count; i++)
            {
                list.Add(cppControls[i]);
            }

            list.Add(form.ViewTabPanel);
            list.Add(form.BottomPanel);

            if (activeElementManager == null)
            {
                // The savedActive default is applied only on first creation; later calls
                // re-initialize the list but keep the current saved element.
                activeElementManager = new ActiveElementManager(list, form, 15, 
                                                                15);
                activeElementManager.savedActive = defaultActive;
            }
            else
            {
                activeElementManager.Initialize(list, form, 15, 
                                                            15, false);
            }
        }

        /// <summary>
        /// This overload will intialize the active manager with the return button
        /// as the default element.
        /// </summary>
        protected virtual void InitActiveElementManager()
        {
            // Default focus goes to the title panel's return button.
            InitActiveElementManager(form.TitlePanel.ReturnButton);
        }

        /// <summary>
        /// Informs the view a page has been entered.  Clients of the view are then
        /// free to update the content of the view.
        /// </summary>
        public virtual void OnEnter()
        {
            Visible = true;
            // Throws if InitActiveElementManager was never called; every derived view must create
            // the manager before the first enter.
            activeElementManager.Start();

            // we cannot use posted parameter as vc doesn't know about parameters belonging to pc
            // We have to use our own event mechanisme in this case.
            if (Enter != null)
            {
                Enter(this, EventArgs.Empty);
            }        
        }

        /// <summary>
        /// Informs the view a page has been entered.  Clients of the view are then
        /// free to update the content of the view.
        /// </summary>
        /// <param name="e">Extra information when entering a page.  For example whether the previous page will
        ///  be still visible.</param>
        public virtual void OnEnter(PageEnterArgs e)
        {
            Visible = true;
            // Same precondition as OnEnter(): the active element manager must already exist.
            activeElementManager.Start();

            // we cannot use posted parameter as vc doesn't know about parameters belonging to pc
            // We have to use our own event mechanisme in this case.
            if (Enter!=null)
            {
                Enter(this, e);
            }            
        }

        /// <summary>
        /// Informs the view a page is being exited.  Should be a method for pausing anything in the view.
        /// </summary>
        public virtual void OnExit()
        {
            Visible = false;
            // Stops focus handling; the manager must exist here too.
            activeElementManager.Stop();

            if (Exit!=null)
            {
                Exit(this, EventArgs.Empty);
            }            
        }

        /// <summary>
        /// Informs the view a page is being exited to a second level page.  Should be a method for pausing anything in the view.
        /// Default implementation does NOTHING !
        /// </summary>
        public virtual void OnExitToSecondLevel()
        {
            if (Exit!=null)
            {
                // Raises Exit with BackPage set and ExitPreviousPage cleared, while the view stays
                // visible and focus handling keeps running.
                PageEnterArgs e = new PageEnterArgs();
                e.BackPage = true;
                e.ExitPreviousPage = false;

                Exit(this, e);
            }            
        }	

        /// <summary>
        /// Find a Parameter Controller in this View.
        /// Returns the first Controller found.
        /// Old implementation has no way to determinte which Controller is required!!!!!!
        /// In this version the new Controller array is responsible.
        /// </summary>
        public ParameterController GetController()
        {
            // Returns only the first controller in the list; views holding several controllers get
            // the first one added.
            if( controllers != null && controllers.Count > 0 )
                return controllers[0] as ParameterController;
            else
                return null;
        }

        // *************************************************
        #region Properties

        /// <summary>
        /// Determines the visibility of the controller.
        /// </summary>
        public virtual bool Visible
        {
            set
            {
                visible = value;
                // The panel and scroll bar follow the flag; theViewPanel is null after Dispose, so
                // this setter must not be used then.
                theViewPanel.Visible = value;
                if (theScrollBar != null)
                {
                    theScrollBar.Visible = value;
                }
            }
            get { return visible; }
        }

        /// <summary>
        /// Name of the View Controller.
        /// </summary>
        public string Name
        {
            set { name = value; }
            get { return name; }
        }

        public string LocalName
        {
            set
            {
                localName = value;

                if (localName != null)
                {
                    // Name holds the translated text and LocalName holds the key; a null key
                    // leaves Name unchanged.
                    Name = model.Localization.GetString(localName);
                }
            }
            get { return localName; }
        }

        /// <summary>
        /// Help for the View Controller.
        /// </summary>
        public virtual string Help
        {
            set { help = value; }
            get { return help; }
        }

        public string LocalHelp
        {
            set
            {
                localHelp = value;

                if (localHelp != null)
                {
                    // Help holds the translated text and LocalHelp the key; a null key leaves Help
                    // as it is.
                    Help = model.Localization.GetString(localHelp);
                }
            }
            get { return localHelp; }
        }

        /// <summary>
        /// Sets the position of the view based on whether or not tabs are being displayed
        /// at the top of the screen.
        /// </summary>
        public bool TabbedView
        {
            set
            {
                // The screen is 15 lines high. Lines above the panel are subtracted, and one more
                // line is taken when tabs are shown. With Y = 60 and a line height of 20: 15 - 3 -
                // 1 = 11 lines, or 220 pixels.
                int availableSpace = 15 - (theViewPanel.Location.Y /
                                     CppControlStyle.LineHeight);

                if (value)
                {
                    availableSpace--;
                }

                theViewPanel.Height = availableSpace * CppControlStyle.LineHeight;

                if (theScrollBar != null)
                {
                    ((CppControl)theScrollable).Height = availableSpace * CppControlStyle.LineHeight;
                    theScrollBar.Height = availableSpace * CppControlStyle.LineHeight;
                }
            }
        }
        #endregion

        /// <summary>
        /// Allow users to click on the scrollbar and move the page.
        /// </summary>
        private void theScrollBar_Click( object sender, EventArgs e )
        {
            // Returning here also avoids a division by zero in pixelsPerStep.
            if (theScrollable.ScrollSteps <= 0)
            {
                return;
            }

            // We must adjust the coordinates from the tap to match the coordinates
            // for the scrollbar (which starts at 10 px).
            int tapYLocation = ((System.Windows.Forms.MouseEventArgs)e).Y - 10;

            // the scroll bar has a hard-coded 10px on either side for the arrows
			float pixelsPerStep = (float)(theScrollBar.Height - 40) / theScrollable.ScrollSteps;
            // This is the thumb's pixel position for the current value. With a height of 240 and
            // 10 steps: 200 / 10 = 20 pixels per step, so value 3 sits at 70.
            int valueYLocation = (int)((pixelsPerStep * theScrollBar.Value) + 10);

            if (tapYLocation > valueYLocation)
            {
                // Taps in the bottom 20 pixels, the arrow area, move one step. The loop runs
                // increment + 1 times, so an arrow tap scrolls two steps when possible.
                int increment = (tapYLocation < (theScrollBar.Height - 20)) ?
                                    (int)((tapYLocation - valueYLocation) / (pixelsPerStep)) : 1;
                // Each step checks CanScrollDown, so overshooting the tap position stops at the
                // end of the range.
                for (int i = 0; i <= increment; i++)
                {
                    if (theScrollable.CanScrollDown)
                    {
                        theScrollable.ScrollDown();
                    }
                }
            }
            else
            {
                // Taps at or above the top arrow (tapYLocation <= 0) move one step; the loop again
                // runs increment + 1 times.
                int increment = tapYLocation <= 0 ? 1 : (int)((valueYLocation - tapYLocation) / pixelsPerStep);
                for (int i = 0; i <= increment; i++)
                {
                    if (theScrollable.CanScrollUp)
                    {
                        theScrollable.ScrollUp();
                    }
                }
            }
        }

        /// <summary>
        /// Set the localized strings for the name and optional help screen.
        /// </summary>
        public virtual bool Localize(ILocalizationManager lm, System.Reflection.Assembly assembly, string contextName, string componentName)
        {
            // Re-assigning the keys reruns their setters, which fetch the strings for the current
            // language.
            LocalName = LocalName;
            LocalHelp = LocalHelp;

            return true;
        }

        /// <summary>
        /// Respond to any changes in the number of steps the scrollable has.  This could
        /// happen for instance from a scrollable list.
        /// </summary>
        private void theScrollable_ScrollStepsChanged(object sender, EventArgs e)
        {
            // The range is updated before Scroll is compared, so the bar never holds a value
            // outside a range that has shrunk.
            theScrollBar.SetRange(0, theScrollable.ScrollSteps);
            if (theScrollable.ScrollSteps < theScrollable.Scroll)
            {
                // reset the scrollable
                theScrollable.Scroll = 0;
            }
            else
            {
                // The cast to short limits positions to 32767 steps.
                theScrollBar.Value = (short)theScrollable.Scroll;
            }
        }

        /// <summary>
        /// Respond to any scrollbar changes from the scrollable.
        /// </summary>
        private void theScrollable_ScrollChanged(object sender, EventArgs e)
        {
            // Keeps the bar in step when scrolling is driven by the scrollable itself, for example
            // by keys.
            theScrollBar.Value = (short)theScrollable.Scroll;
        }
	}
}
