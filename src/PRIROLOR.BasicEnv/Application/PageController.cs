using System;
using System.Collections;
using System.Reflection;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Additional argument when entering a page.  For example the which page is to be replaced.
    /// </summary>
    public class PageEnterArgs : EventArgs
    {
		/// <summary>
		/// Does this is bloody screen anything if we are in single page mode?
		/// </summary>
	    public bool SinglePageMode;
		/// <summary>
		/// Ok, does this made any sense!?!?
		/// </summary>
	    public bool BackPage;

		/// <summary>
		/// Is this really a good idea?! Is it even necessary?
		/// </summary>
	    public bool ReplaceMeasurementPage;

        /// <summary>
        /// a dirty flag to indicate that previous screen should exit...or not.  this is a hack to work
        /// around jaw dropping behavior in page controller.
        /// </summary>
        public bool ExitPreviousPage = true;

        /// <summary>
        /// Empty constructor
        /// </summary>
        public PageEnterArgs()
        {
        }

        /// <summary>
        /// Empty PageEnterArgs
        /// </summary>
        public static PageEnterArgs Empty
        {
            // Each call returns a new instance, so callers can change fields without affecting one
            // another. ExitPreviousPage defaults to true.
            get
            {
                return new PageEnterArgs();
            }
        }
    }

    /// <summary>
    /// Start the annotation view in different mode.
    /// </summary>
    public class AnnotationPageEnterEventArgs : PageEnterArgs
    {
        /// <summary>
        /// If we are in the viewer mode.
        /// </summary>
        public bool ViewerMode;

        /// <summary>
        /// The container, if in a viewer mode.
        /// </summary>
        public IPersistentDataAnnotationContainer container;

        /// <summary>
        /// Is this come from the note page?
        /// </summary>
        public bool FromNotePage;
    }

	/// <summary>
	/// Summary description for TestPageController.
	/// </summary>
	public abstract class PageController : ParameterController , ILocalizable
	{
        /// <summary>
        /// A static list of all of the PageControllers which have been instantiated.
        /// </summary>
        protected static System.Collections.ArrayList pageControllers;

        // *************************************************
        #region Navigation Tracking

        /// <summary>
        /// A static list of active page controllers.
        /// </summary>
        protected static System.Collections.ArrayList activePageControllers;

        #endregion

        /// <summary>
        /// A list of the cpp controls which are part of the page.  Can be use
        /// for translating the language.
        /// </summary>
        protected System.Collections.ArrayList cppControls;

        // *************************************************
        #region Events

        /// <summary>
        /// A generic handler for any events connected to PageController.  Used
        /// to generate any readily accessible events without having to make up
        /// a corresponding event type.
        /// </summary>
        public event EnterPageHandler Enter;

        public event EventHandler Exit;
        #endregion

        // *************************************************
        #region MemberVariables

        /// <summary>
        /// A temporary variable to list all of the view controllers added to the
        /// page which are to be created by this page.
        /// </summary>
        protected System.Collections.ArrayList viewList = new System.Collections.ArrayList();

        /// <summary>
        /// The current view from the list of views to be displayed.
        /// </summary>
        protected int currentView;

        /// <summary>
        /// A type of identifier unique to the page in addition to its name.
        /// </summary>
        protected string type = "Standard";

        private bool visible;

        /// <summary>
        /// The title for the page, which is displayed in the header bar.
        /// </summary>
        private string title;

        private string localTitle;

        #endregion

        /// <summary>
        /// Constructor.  Adds itself to the static list of page controllers.
        /// </summary>
        public PageController(IModel model, DynamicForm parent) : 
            base(model, parent, parent)
        {
            // pageControllers and activePageControllers are static and shared by all pages; they
            // are created lazily and dropped to null by Dispose when they become empty.
            cppControls = new ArrayList();

            if (null == pageControllers)
            {
                pageControllers = new System.Collections.ArrayList();
            }
            // add this object to the list of page controllers
            pageControllers.Add(this);

            if (null == activePageControllers)
            {
                activePageControllers = new System.Collections.ArrayList();
            }
        }

        /// <summary>
        /// Executes the disconnection of the page and views, being called to do this by
        /// its parent's RemoveData.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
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
                        // stop listening to view tab events
                        form.ViewTabPanel.Selected -= new PRIROLOR.BasicEnv.Presentation.CppViewTabPanel.OnSelected(ViewTabPanel_Selected);

                        model.Localization.RemoveAutoLocalization(this, "");

                        // make sure all of the views are told to detach
                        if (viewList != null)
                        {
                            for (int i = 0, count = viewList.Count; i < count; i++)
                            {
                                ((ViewController)viewList[i]).Dispose();
                            }
                            viewList.Clear();
                        }

                        // destroy the static members we generated along the way
                        if (pageControllers != null)
                        {
                            pageControllers.Remove(this);
                            // After the last page is disposed the list is null; the next
                            // constructor creates it again.
                            if (pageControllers.Count == 0)
                            {
                                pageControllers = null;
                            }
                        }
                        if (activePageControllers != null)
                        {
                            activePageControllers.Remove(this);
                            if (activePageControllers.Count == 0 && pageControllers == null)
                            {
                                // Once this is null, PreviousPageController, ActivePageControllers
                                // and OnEnter would throw until a new page is constructed.
                                activePageControllers = null;
                            }
                        }
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Make sure all of the views of this page are also disconnected.
        /// </summary>
        public override void Disconnect()
        {
            // make sure all of the views are told to detach
            if (viewList != null)
            {
                for (int i = 0, count = viewList.Count; i < count; i++)
                {
                    ((ViewController)viewList[i]).Disconnect();
                }
            }

            base.Disconnect();
        }

        /// <summary>
        /// Make sure all of the views of this page are also reconnected.
        /// </summary>
        public override void Connect()
        {
            // make sure all of the views are told to reconnect
            if (viewList != null)
            {
                for (int i = 0, count = viewList.Count; i < count; i++)
                {
                    ((ViewController)viewList[i]).Connect();
                }
            }

            base.Connect();
        }

        /// <summary>
        /// Connect the page to the localization scheme
        /// </summary>
        protected void ConnectToLocalization()
        {
            model.Localization.Localize(this, "");
        }

        // *************************************************
        #region Navigation Methods

        /// <summary>
        /// Page control for the page on top of the active stack, aka the page currently
        /// on the screen.
        /// </summary>
        public static PageController CurrentPageController
        {
            get
            {
                // Returns null both before any page exists and when the stack is empty.
                if (null == activePageControllers)
                {
                    return null;
                }

                if (activePageControllers.Count != 0)
                {
                    // The top of the stack is the last entry in the list.
                    return (PageController)activePageControllers[activePageControllers.Count - 1];
                }

                return null;
            }
        }

        /// <summary>
        /// Page controller that was active before the current one.
        /// </summary>
        public static PageController PreviousPageController
        {
            get
            {
                // Unlike CurrentPageController, this does not check for null, so it must not be
                // called once the stack is gone.
                if (activePageControllers.Count < 2)
                {
                    return null;
                }
                return (PageController)activePageControllers[activePageControllers.Count - 2];
            }
        }

        /// <summary>
        /// Determines how many page controllers are on the active stack.
        /// </summary>
        public static int ActivePageControllers
        {
            get { return activePageControllers.Count; }
        }
        #endregion

        // *************************************************
        #region Properties
        /// <summary>
        /// The current view index.
        /// </summary>
        public virtual int CurrentViewIndex
        {
            get { return currentView; }
            set
            {
                // Any index out of range falls back to 0; an index of 0 is accepted even when
                // there are no views.
                if (value == 0 || value < viewList.Count)
                {
                    currentView = value;
                }
                else
                {
                    currentView = 0;
                }

                // Keeps the tab row in step; setting SelectedIndex may raise Selected, which
                // ViewTabPanel_Selected ignores once currentView already matches.
                form.ViewTabPanel.SelectedIndex = currentView;
                if (this is MeasurementPageController)
                {
                    // Measurement pages save the chosen view in a system parameter.
                    model.SystemParameters["CurrentMeasView"].ValueInt32 = currentView;
                }
            }
        }

        /// <summary>
        /// The current view.
        /// </summary>
        public ViewController CurrentViewController
        {
            get { return (ViewController)viewList[currentView]; }
        }

        public virtual void SwitchView(int viewNumber)
        {
            ((ViewController)viewList[currentView]).OnExit();
            // The old view exits before the index changes, and the new one enters after, so only
            // one view is visible at a time.
            CurrentViewIndex = viewNumber;
            ((ViewController)viewList[currentView]).activeElementManager.savedActive = form.ViewTabPanel.SelectedControl;
            ((ViewController)viewList[currentView]).OnEnter();
        }

        protected virtual void ViewTabPanel_Selected()
        {
            // All pages share the form's tab panel, so only the page on top of the stack reacts.
            if (CurrentPageController != this)
            {
                return;
            }

            if (currentView != form.ViewTabPanel.SelectedIndex)
            {
                if (!(this is MeasurementPageController))
                {
                    SwitchView(form.ViewTabPanel.SelectedIndex);
                }
                else
                {
                    // Measurement pages do not switch directly; they post the tab index to their
                    // first parameter through the dispatcher, so the switch goes through the
                    // parameter.
                    if (parameters != null)
                    {
                        IParameter p = parameters[0];
                        if (p != null)
                        {
                            form.Dispatcher.PutParameter(p, form.ViewTabPanel.SelectedIndex);
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the tab names from the view names. With scroll set, every view is exited first,
        /// and tabs scroll if any view has a scroll bar.
        /// </summary>
        protected virtual int UpdateViewTabs(bool scroll)
        {
            int views = viewList.Count;
            string[] viewNames = new string[views];
            bool scrolltabs = false;

            for (int i = 0; i < views; i++)
            {
                viewNames[i] = ((ViewController)viewList[i]).Name;
                if (scroll)
                {
                    ((ViewController)viewList[i]).OnExit();
                    if (((ViewController)viewList[i]).ScrollBar)
                    {
                        scrolltabs = true;
                    }
                }
            }

            form.ViewTabPanel.Initialize(viewNames, scrolltabs);
            return views;
        }

        // *************************************************
        #region Deserialization

        /// <summary>
        /// Match all of the pages againt
        /// </summary>
        public void InitViewController()
        {
            for (int i = 0; i < viewList.Count; i++)
            {
                ParameterController pcController = GetViewController(i);
                if (pcController != null)
                {
                    pcController.InitializeController(this);
                }
            }
        }

        public ParameterController GetViewController( int index )
        {
            ParameterController c = null;
            // An index out of range gives null rather than throwing.
            if (viewList.Count > index)
            {
                ViewController vc = viewList[index] as ViewController;
                c = vc.GetController();
            }
            return c;
        }
        #endregion

        // *************************************************
        #region Properties
        /// <summary>
        /// Decide if the page will be visible.
        /// </summary>
        public virtual bool Visible
        {
            set
            {
                // Setting the same value does nothing, so the views are not re-shown.
                if (visible != value)
                {
                    visible = value;

                    int count = cppControls.Count;
                    for (int i = 0; i < count; i++)
                    {
                        ((CppControl)cppControls[i]).Visible = value;
                    }

                    count = viewList.Count;
                    for (int i = 0; i < count; i++)
                    {
                        ((ViewController)viewList[i]).Visible = false;
                    }

                    if ((currentView < count) && (currentView > -1))
                    {
                        ((ViewController)viewList[currentView]).Visible = value;
                    }
                }
            }
            get { return visible; }
        }
        #endregion

        // *************************************************
        #region Actions

        #region OnEnter

        /// <summary>
        /// Delegate for page enter event.
        /// </summary>
        public delegate void EnterPageHandler(object sender, PageEnterArgs e);
     
        /// <summary>
        /// Handle requirements of incrementing and decrementing the page controller stack.
        /// </summary>
        /// <param name="e">Additional arguments like which page should be visible.</param>
        public virtual void OnEnter(PageEnterArgs e)
        {
            // PagesActive must exist on this page; it is written below and would throw when null.
            IParameter p = GetParameter("PagesActive");
            // A null e takes the last branch and pushes this page on top of the current one.
            if (e != null && e.ExitPreviousPage)
            {
                // go process in reverse order of the stack to shut down all screens
                for (int i = activePageControllers.Count - 1; i >= 0; i--)
                {
                    ((PageController)activePageControllers[i]).OnExit();
                }

                if (e.ReplaceMeasurementPage)
                {
                    activePageControllers.Clear();
                }
            }
            else if (e != null && e.BackPage)
            {
                ((PageController)activePageControllers[activePageControllers.Count-1]).OnExit();

                // hide all pages
                for (int i = 0, count = activePageControllers.Count; i < count; i++)
                {
                    ((PageController)activePageControllers[i]).Visible = false;
                }
            }
            else
            {
                //fix R-BGP10297:Entering a page into the navigation stack breaks the NavigationPageUp/Down
                int count = activePageControllers.Count;
                // Pushing over a page tells that page's current view it is going to a second
                // level, without hiding the view, before the pages are hidden.
                if (count > 0)
                {
                    PageController pc = (PageController)activePageControllers[count - 1];
                    ViewController vc = pc.CurrentViewController;
                    vc.OnExitToSecondLevel();
                }

                // hide all pages
                for (int i = 0; i < count; i++)
                {
                    ((PageController)activePageControllers[i]).Visible = false;
                }
            }
            // This page becomes visible after the others are hidden, so only this page is shown.
            Visible = true;

            // via the nav buttons pages can be invoked multiple times in a row, probably
            // requires some additional corrections, but this is merely a stop-gap to get the
            // idea to work
            if (CurrentPageController != this)
            {
                activePageControllers.Add(this);
            }

            // PagesActive reflects the stack depth after the push, for example 2 when one page is
            // stacked over another.
            p.ValueInt32 = activePageControllers.Count;

            // set the title
            if (title != null)
            {
                form.TitlePanel.TitleText = this.title;
            }

            // An implicit event interface for pages.
            // Others can subscribe via the discussed solution for setting events manually.
            if (Enter != null)
            {
                // Handlers receive the same arguments, and the same null, that were passed in.
                Enter(this, e);
            }
        }

        public virtual void OnExit()
        {
            Visible = false;

            // The last page on the stack is never removed by OnExit.
            if (activePageControllers.Count > 1)
            {
                activePageControllers.Remove(this);
            }

            if (Exit != null)
            {
                Exit(this, EventArgs.Empty);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Title of the page.
        /// </summary>
        protected string Title
        {
            set { title = value; }
            get { return title; }
        }

        protected string LocalTitle
        {
            set 
            {
                localTitle = value;

                if (localTitle != null)
                {
                    // This setter writes the field directly, so Title's setter is skipped; a null
                    // key leaves the title unchanged.
                    title = model.Localization.GetString(localTitle);
                }
            }
            get { return localTitle; }
        }

        public virtual bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
        {
            // Re-assigning the key reruns its setter and fetches the title in the current
            // language.
            LocalTitle = LocalTitle;

            if (activePageControllers == null)
            {
                return false;
            }

            // Only the top page changes the header, and only when more than one page is stacked.
            if (activePageControllers.Count > 1 && activePageControllers[activePageControllers.Count - 1] == this)
            {
                form.TitlePanel.TitleText = title;
            }

			if (activePageControllers.Count > 1 && activePageControllers[activePageControllers.Count - 1] == this)
            {
                // Rebuilds the tabs with the translated view names. With scroll set this exits
                // every view, so the current one is entered again at once.
                int newCount = UpdateViewTabs(true);
                ((ViewController)viewList[currentView]).OnEnter();
            }

            return true;
        }
	}
}
