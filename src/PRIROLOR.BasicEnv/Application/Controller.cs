using PRIROLOR.BasicEnv.Presentation;
using System;
using System.Collections;
using System.Xml;
using PRIROLOR.Platform.Utility;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

/** @addtogroup BasicEnv_ViewController 
 *  @{
 */
namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Interface defining the common core for a controller. A controller in the Controller-Model-View pattern
	/// is the counterpart to a control in the Control-Model-View pattern. It is a processing unit of the application.
	/// One control may use more than one controller.
	/// Controllers are bound to controls via delegates (makes it easier to use more that one controller within one control).
	/// </summary>
	public abstract class Controller : SerializableObject, IDisposable
	{
        /// <summary>
        /// Written by AffixAndUnit and read afterwards by ShowNumberInputPanel as the start value
        /// for double parameters. When a unit prefix was chosen, it holds the value scaled to that
        /// prefix; otherwise it holds the value parsed from the one-decimal text.
        /// </summary>
        private double paramValue;
        /// <summary>
        /// The trigger flag parameter watched while a number panel with trigger check is open. Its
        /// AfterChange handler and the panel's OnValidating handler are detached together in
        /// NumberInputPanelClosed, keyed on this field being non-null.
        /// </summary>
        private IParameter levelFlag;
        
        #region Field variables
        // standard functions
        internal static string colon = ": ";
		internal static string UEn = "UEn";
		internal static string UEx = "UEx";
		internal static string UN = "UN";
		internal static string UT = "UT";
		internal static string UV = "UV";
		internal static string UU = "UU";

        protected IModel model;
        protected object parent;
        protected DynamicForm form;
 		/// <summary>
 		/// Reset to 0 when a list is skipped for having a single item and when the last open list
 		/// closes.
 		/// </summary>
 		protected int   dropdownReason;

        // variables used when disabling the control.
		// The GUIController sets these properties and passes them to all other Controllers
		// Each of the contolled controls has to decide how to handle them
		// Conflicting settings will be solved by evaluating the priority of the command
        // these variables are not used in all controllers. it's just a standard, not a requirement.

        // LEVEL 10
		protected string  dropDownSelectedItem;		// string to pass the selected item in DropDownList
	    protected System.Object dropDownSelectedObject; // object to pass the selected object in the DropDownList
        /// <summary>
        /// After ResetDropDownVariables the value is -1, meaning nothing has been selected yet.
        /// </summary>
        protected int dropDownSelectedIndex;	// 1-based index to selected DropDownList element
        protected TimeSpan timeInputPanelSelectedTimeSpan;	// Value selected on DigitalInputPanel
        protected string dropDownSelectedImage; // specific parameter of the model or other DropDownList data providers
        /// <summary>
        /// Limits passed to the time panel. They default to 1 s through 1 day and are replaced by
        /// the first value-domain interval when the parameter has one.
        /// </summary>
        protected TimeSpan minTS;
        protected TimeSpan maxTS;

        // LEVEL 20
		protected string keyBoardInputPanelString;  // Value selected on KeyBoardInputPanel
		protected string numberInputPanelString;    // Value selected on NumberInputPanel
        /// <summary>
        /// True only between ShowClockInputPanel and ClockInputPanelClosed. The time panel uses the
        /// same DigitalInputPanel but does not set this flag.
        /// </summary>
        protected bool clockInputPanelActive;

        // LEVEL 30
        protected bool isTALicenseAvailable;
        protected bool isDevelopmentBuild;

        // for more efficient access to frequently used objects
        protected ApplicationController applicationController;

        /// <summary>
        /// Registry of every live controller, keyed by store name. Because it is static, it holds a
        /// strong reference, so a registered controller cannot be finalized; only Dispose() removes
        /// the entry.
        /// </summary>
        private static System.Collections.Hashtable controllers = new System.Collections.Hashtable();
        private string storeName;

        /// <summary>
        /// Static naming context shared by all controllers. The most recently constructed
        /// PageController and ViewController set these, and every controller built afterwards uses
        /// them as its name prefix, so construction order decides store names.
        /// </summary>
        protected static string pageName = "";
        protected static string taskName = "";
        protected static string viewName = "";

        protected bool disposed;

        // for use with digital and number input panels
        protected double dLowest;
        protected double dHighest;
        protected double dStep;
        protected double dPrecision;
        protected float fLowest;
        protected float fHighest;
        protected float fStep;
        protected float fPrecision;
        #endregion Field variables
		#region Constructors

        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="model">The model containing the data base</param>
        /// <param name="controller">The parent Controller</param>
        /// <param name="form">A logical pointer to the top-level controller (is responsible for all dialog between controls and controllers)</param>
        protected Controller(IModel model, object parent, DynamicForm form, string name)
		{
			this.model = model;
			this.parent = parent;
            this.form = form;

            // A given name is used as it stands; only when no name is given is one built from the
            // current context. For example, taskName "T", pageName "P", an empty viewName and type
            // Foo give "T-P-Foo".
            string current = name;
            if (current == null)
            {
                current = (taskName == "") ? "" : taskName + "-";
                current = (pageName == "") ? current : current + pageName + "-";
                current = (viewName == "") ? current : current + viewName + "-";
                current = current + this.GetType().Name;
            }
            storeName = current; // default

            int unique = 0;
            // Duplicate names get a counter appended, starting at 1, so a second "T-P-Foo" becomes
            // "T-P-Foo1" and a third becomes "T-P-Foo2". The loop only ends on a free key, so the
            // Add below never meets a duplicate.
            while (controllers.ContainsKey(storeName))
            {
                unique++;
                storeName = current + unique.ToString();
            }

            if (this is PageController)
            {
                // The page name gets the same counter as the store name. Controllers created under
                // a second instance of a page are then prefixed with the counted name and do not
                // collide with those of the first instance.
                pageName = (unique > 0) ? this.GetType().Name + unique.ToString() : this.GetType().Name;
            }
            if (this is ViewController)
            {
                viewName = (unique > 0) ? this.GetType().Name + unique.ToString() : this.GetType().Name;
            }
            controllers.Add(storeName, this);
            // Only the exact, case-sensitive value "Yes" enables this; a missing key gives null
            // and therefore false.
            isDevelopmentBuild = (System.Configuration.ConfigurationManager.AppSettings["DevelopmentBuild"] == "Yes");

            // form is dereferenced only for controllers that are not the ApplicationController, so
            // only the ApplicationController may be constructed with a null form.
            if(!(this is ApplicationController))
            {
                applicationController = form.ApplicationController; // cache to speed up
            }
        }

        protected Controller(IModel model, object parent, DynamicForm form)
            : this(model, parent, form, null)
        {
            isDevelopmentBuild = (System.Configuration.ConfigurationManager.AppSettings["DevelopmentBuild"] == "Yes");

            if (!(this is ApplicationController))
            {
                applicationController = form.ApplicationController; // cache to speed up
            }
        }
        #endregion Constructors

        public string GetStoreName()
        {
            return storeName;
        }

        /// <summary>
        /// Search for controller, using storeName as search string
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Controller GetController(string name)
        {
            // Every failure, including an unknown name or an empty registry, reaches the caller as
            // an InvalidOperationException whose message ends in "failed"; the specific reason is
            // in InnerException. A successful call never returns null.
            try
            {
                if (controllers != null && controllers.Count > 0)
                {
                    Object obj = controllers[name];
                    if (obj != null && obj is Controller)
                    {
                        return obj as Controller;
                    }
                    else
                    {
                        throw new InvalidOperationException("Get Controller: " + name + " returned null or an invalid object. ");
                    }
                }
                else
                {
                    throw new InvalidOperationException("Get Controller: " + name + " / No controllers available! ");
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Get Controller: " + name + " failed. ", ex);
            }
        }

        public static int GetControllerCount()
        {
            try
            {
                return controllers.Count;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when enumeration fails; an empty registry gives an
        /// empty array.
        /// </summary>
        public static string[] GetControllerNames()
        {
            List<string> names = new List<string>();
            try
            {
                IEnumerator enumerator = controllers.Keys.GetEnumerator();
                enumerator.Reset();
                while(enumerator.MoveNext())
                {
                    names.Add(enumerator.Current.ToString());
                }
            }
            catch
            {
                return null;
            }
            return names.ToArray();
        }

        /// <summary>
        /// Renames every controller whose store name starts with oldName followed by "-". With
        /// oldName "T" and newName "U", "T-P-Foo" becomes "U-P-Foo" and "TX-Foo" is left alone. The
        /// static taskName is not changed.
        /// </summary>
        public static void ChangeTaskName(string oldName, string newName)
        {
            int count = 0;
            // Iterates over a copied name array, so removing and re-adding Hashtable entries
            // inside the loop does not break the enumeration.
            foreach (string name in GetControllerNames())
            {
                if (name.IndexOf(oldName + "-") == 0)
                {
                    string newStore = newName + name.Remove(0, oldName.Length);
                    object controller = controllers[name];
                    // The entry moves to its new key, and the controller's own storeName is
                    // updated to match it so that Dispose removes the right entry.
                    controllers.Remove(name);
                    (controller as Controller).storeName = newStore;
                    // Add throws ArgumentException if another controller already holds newStore.
                    controllers.Add(newStore, controller);
                    count++;
                }
            }
        }

        /// <summary>
        /// Deserialize the controller properties from an xml tag.
        /// </summary>
        protected override void ParseObject(BKXmlTextReader xmlReader, string elementString)
        {
            base.ParseObject(xmlReader, elementString);

            // After a TaskController has been read, the task prefix is cleared, so controllers
            // constructed afterwards get no task part in their generated names.
            if (this is TaskController)
            {
                taskName = "";
            }
		}

        public IParameter LevelFlag
        {
            get 
            { 
                return levelFlag; 
            }
            set 
            { 
                levelFlag = value; 
            }
        }
		#region Destructor

        /// <summary>
        /// Runs only for instances already removed from the registry, since the static registry
        /// keeps registered ones alive. It passes false, so no managed objects are touched.
        /// </summary>
        ~Controller()
		{
			Dispose(false);
		}
        #endregion Destructor

		#region Public functions

        /// <summary>
        /// Release all allocated resources. Remove handlers to be sure that not pointers to non-existing
        /// object remain in one of the .NET lists. if you use Form instead of DynamicForm in your Controller-View-Pattern
        /// setup you have to call this for all controllers since Form.Dispose does not call this base's Dispose.
        /// see http://msdn2.microsoft.com/de-ch/library/system.componentmodel.component.dispose(vs.71).aspx for details
        /// </summary>
        public virtual void Dispose()
        {
            // Finalization is suppressed before the managed cleanup. Dispose(bool) sets disposed
            // on both paths, so a second call returns at once.
            System.GC.SuppressFinalize(this);
            
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
		{
			if (disposed) return;

            lock(this)
            {
                // The registry entry is removed first, while storeName is still set. Disconnect
                // then runs while model and parent are still assigned, so overrides may use them,
                // and only after that are the references cleared.
                if (disposing)
                {
                    controllers.Remove(storeName);
                    storeName = null;
                    // now disconnect handlers
				    Disconnect();
                    applicationController = null;
				    // here we could free ressources of local objects like e.g. other controllers
                    model = null;
                    parent = null;
                }
			    disposed = true;
            }
		}

		public virtual void Disconnect()
		{
		}

		public virtual void Connect()
		{
		}

		/// <summary>
		/// This function must guarantee to set the controller to stand by or model mode.
        /// In DP base implementation it just calls Disconnect. Can be overridden e.g. to
        /// setup some specific DP in general mode.
		/// </summary>
		public virtual void DeConnect()
		{
			Disconnect();
		}

		/// <summary>
		/// This function must guarantee to set the controller to active mode.
        /// In DP base implementation it just calls Connect. Can be overridden e.g. to
        /// setup some specific DP in instrument mode.
		/// </summary>
		public virtual void ReConnect()
		{
			Connect();
		}
		#endregion Public functions

		#region Protected functions

		/// <summary>
		/// Lists the unit texts whose displayed value may take an SI prefix. Matching is exact and
		/// case-sensitive, so a text that already carries a prefix, such as "mm", is not in the
		/// list and gives false.
		/// </summary>
		protected bool IsAffixSupported(string unit)
        {
            bool supportsAffix = false;
            switch(unit)
            {
                case "m":
                case "m/s":
                case "m/s²":
                case "m²":
                case "(m/s)²":
                case "(in/s)²":
                case "(in/s)²/Hz":
                case "(in/s)² s/Hz":
                case "(m/s²)²":
                case "m²/Hz":
                case "(m/s)²/Hz":
                case "(m/s²)²/Hz":
                case "m² s/Hz":
                case "(m/s)² s/Hz":
                case "(m/s²)² s/Hz":
                case "Mil":
                case "g":
                case "Mil²":
                case "g²":
                case "Mil²/Hz":
                case "g²/Hz":
                case "Mil² s/Hz":
                case "g² s/Hz":
                case "V":
                case "V²":
                case "V²/Hz":
                case "V² s/Hz":
                case "V/V":
                case "in/s":
                    supportsAffix = true;
                    break;
                default:
                    break;
            }
            return supportsAffix;
        }

		/// <summary>
		/// Shows a Drop Down at the specified location. If the location is  only meant as a suggestion the drop down list can adapt and
		/// use another position (depending on the other parameters and the current position of the drop down.
		/// </summary>
		/// <param name="contents">Contents of the Drop Down.</param>
		/// <param name="x1">Suggestion for the position of the first column in the list.</param>
		/// <param name="x2">Suggestion for the position of the second column in the list.</param>
		/// <param name="y">Suggestion for the top-most position of the list.</param>
		/// <param name="minWidth">The minimum width of the active area of the list: if the list is wider: it takes precedence over this parameter.</param>
        protected void ShowDropDownList(CppDropDownList.DropDownContents contents, int x1, int x2, int y, int minWidth)
        {
            // The selection fields are cleared before the list opens, so a cancelled list leaves
            // no stale result.
            ResetDropDownVariables();

            // ActiveDropDown is the top of a stack of nested lists, and -1 means none is open.
            // Each show pushes one level and CloseDropDownList pops one, so every show needs
            // exactly one matching close.
            form.ActiveDropDown++;
            // initialisation of the drop down list with the prepared content
            form.DropDownLists[form.ActiveDropDown].Initialize(contents, x1, x2, y, minWidth);

            // CloseDropDownList detaches this handler with a new delegate that has the same target
            // and method; delegate equality treats the two as the same handler.
            form.DropDownLists[form.ActiveDropDown].Closing += new OnClosing(SelectedItem);

            form.DropDownLists[form.ActiveDropDown].Visible = true;
            form.DropDownLists[form.ActiveDropDown].BringToFront();
            // tell the keyboard manager which element in the list has the focus
            form.DropDownActiveElementManager[form.ActiveDropDown].Start();
            // Focus starts on the first child control of the list.
            form.DropDownActiveElementManager[form.ActiveDropDown].SetActive(((CppCompositeControl)form.DropDownLists[form.ActiveDropDown]).CppControls[0]);

            // is removed when closing event comes from DropDownList
            form.AddModalControl(form.DropDownLists[form.ActiveDropDown]);
        }

        /// <summary>
		/// Shows a Drop Down at the specified location. If the location is  only meant as a suggestion the drop down list can adapt and
		/// use another position (depending on the other parameters and the current position of the drop down.
		/// </summary>
		/// <param name="contents">Contents of the Drop Down.</param>
		/// <param name="location">MouseLocation + offset</param>
		/// <param name="exitIfOneItem">If set and there is only one possible line in the dropdown the active item is selected and no list is rendered.</param>
        protected void ShowDropDownList(CppDropDownList.DropDownContents contents, Point location, bool exitIfOneItem)
		{
			ShowDropDownList(contents, location, false, false, 0, exitIfOneItem, -1, null);
		}

        protected void ShowDropDownList(CppDropDownList.DropDownContents contents, Point location, string ddlTitle)
		{
			// With a title, a single-item list is never shown, because exitIfOneItem is passed as
			// true.
			ShowDropDownList(contents, location, false, false, 0, true, -1, ddlTitle);
		}

		/// <summary>
		/// Shows a Drop Down at the specified location. If the location is  only meant as a suggestion the drop down list can adapt and
		/// use another position (depending on the other parameters and the current position of the drop down.
		/// </summary>
		/// <param name="contents">Contents of the Drop Down.</param>
		/// <param name="location">MouseLocation + offset</param>
		/// <param name="minWidth">If set: the minimum width guaranteed for the list. Lables are not reduced in size if list is cut off by minWidth.</param>
		/// <param name="exitIfOneItem">If set and there is only one possible line in the dropdown the active item is selected and no list is rendered.</param>
        protected void ShowDropDownList(CppDropDownList.DropDownContents contents, Point location, int minWidth, bool exitIfOneItem)
		{
			ShowDropDownList(contents, location, false, false, minWidth, exitIfOneItem, -1, null);
		}

		/// <summary>
		/// Shows a Drop Down at the specified location. If the location is  only meant as a suggestion the drop down list can adapt and
		/// use another position (depending on the other parameters and the current position of the drop down.
		/// </summary>
		/// <param name="contents">Contents of the Drop Down.</param>
		/// <param name="location">MouseLocation + offset</param>
		/// <param name="rightAlignText">If set then the labels are right-aligned.</param>
		/// <param name="rightAlignList">If set then the boxes are right-aligned.</param>
		/// <param name="exitIfOneItem">If set and there is only one possible line in the dropdown the active item is selected and no list is rendered.</param>
        protected void ShowDropDownList(CppDropDownList.DropDownContents contents, Point location, bool rightAlignList, bool rightAlignText, bool exitIfOneItem)
		{
			ShowDropDownList(contents, location, rightAlignList, rightAlignText, 0, exitIfOneItem, -1, null);
		}

		/// <summary>
		/// Shows a Drop Down at the specified location. If the location is  only meant as a suggestion the drop down list can adapt and
		/// use another position (depending on the other parameters and the current position of the drop down.
		/// </summary>
		/// <param name="contents">Contents of the Drop Down.</param>
		/// <param name="location">MouseLocation + offset</param>
		/// <param name="rightAlignList">If set then the boxes are right-aligned.</param>
		/// <param name="exitIfOneItem">If set and there is only one possible line in the dropdown the active item is selected and no list is rendered.</param>
        /// <param name="activeIndex">The line which is highlighted by default.</param>
        protected void ShowDropDownList(CppDropDownList.DropDownContents contents, Point location, bool rightAlignList, bool exitIfOneItem, int activeIndex)
		{
			ShowDropDownList(contents, location, rightAlignList, false, 0, exitIfOneItem, activeIndex, null);
		}

		/// <summary>
		/// Shows a Drop Down at the specified location. If the location is  only meant as a suggestion the drop down list can adapt and
		/// use another position (depending on the other parameters and the current position of the drop down.
		/// </summary>
		/// <param name="contents">Contents of the Drop Down.</param>
		/// <param name="location">MouseLocation + offset</param>
		/// <param name="minWidth">The minimum width of the active area of the list: if the list is wider: it takes precedence over this parameter.</param>
		/// <param name="rightAlignList">If set then the boxes are right-aligned.</param>
        protected void ShowDropDownList(CppDropDownList.DropDownContents contents, Point location, bool rightAlignList, int minWidth)
		{
			// Passes activeIndex 0, so focus starts on the first line rather than on the list's
			// active item, and single-item lists are still shown.
			ShowDropDownList(contents, location, rightAlignList, false, minWidth, false, 0, null);
		}

		// old version of ShowDropDownList that allow rendering the dropDown with an L line at the top
		/// <summary>
		/// Shows a Drop Down at the specified location. If the location is  only meant as a suggestion the drop down list can adapt and
		/// use another position (depending on the other parameters and the current position of the drop down.
		/// </summary>
		/// <param name="contents">Contents of the Drop Down.</param>
		/// <param name="location">MouseLocation + offset</param>
		/// <param name="rightAlignList">If set then the boxes are right-aligned.</param>
		/// <param name="rightAlignText">If set then the labels are right-aligned.</param>
		/// <param name="minWidth">The minimum width of the active area of the list: if the list is wider: it takes precedence over this parameter.</param>
		/// <param name="exitIfOneItem">If set and there is only one possible line in the dropdown the active item is selected and no list is rendered.</param>
		/// <param name="activeIndex">The line which is highlighted by default.</param>
		/// <param name="ddlTitle">If true a L line is added at the top of the frame with the given string.</param>
        protected void ShowDropDownList(CppDropDownList.DropDownContents contents, Point location, bool rightAlignList, bool rightAlignText, int minWidth, bool exitIfOneItem, int activeIndex, string ddlTitle)
		{
			// With exitIfOneItem set, a list with zero or one names is not shown at all. No
			// Closing callback follows; instead, dropdownReason is reset to 0 here.
			if (!exitIfOneItem || contents.SelectionNames.Length > 1)
			{
				ResetDropDownVariables();

				form.ActiveDropDown++;
				// initialisation of the drop down list with the prepared content
				form.DropDownLists[form.ActiveDropDown].Initialize(contents, location, rightAlignList, rightAlignText, minWidth, ddlTitle);

				form.DropDownLists[form.ActiveDropDown].Closing += new OnClosing(SelectedItem);

                form.DropDownLists[form.ActiveDropDown].Visible = true;
                form.DropDownLists[form.ActiveDropDown].BringToFront();

				// A negative activeIndex means the list's own active line is used. A non-empty
				// title occupies the first child control, which shifts the index by one:
				// ActiveIndex 2 with a title focuses CppControls[3].
				if (activeIndex < 0)
					activeIndex = form.DropDownLists[form.ActiveDropDown].ActiveIndex + ((ddlTitle != null && ddlTitle.Length > 0) ? 1 : 0);

				// tell the keyboard manager which element in the list has the focus
				form.DropDownActiveElementManager[form.ActiveDropDown].Start();
				form.DropDownActiveElementManager[form.ActiveDropDown].SetActive(((CppCompositeControl)form.DropDownLists[form.ActiveDropDown]).CppControls[activeIndex]);

				// is removed when closing event comes from DropDownList
				form.AddModalControl(form.DropDownLists[form.ActiveDropDown]);
			}
			else
			{
				dropdownReason = 0;
			}
		}

		private void ResetDropDownVariables()
		{
			dropDownSelectedItem = "";
			dropDownSelectedObject = null;
			dropDownSelectedIndex = -1;
			dropDownSelectedImage = "";
		}

		// event handler that is called OnClosing of the DropDownList
		protected virtual void SelectedItem( bool ok )
		{
			// On Ok, this base handler only copies the result and leaves the list open and modal;
			// only the cancel path closes it here.
			if (ok)
            {
                dropDownSelectedItem = form.DropDownLists[form.ActiveDropDown].SelectedText;
				dropDownSelectedObject = form.DropDownLists[form.ActiveDropDown].SelectedObject;
                dropDownSelectedIndex = form.DropDownLists[form.ActiveDropDown].SelectedIndex;
				dropDownSelectedImage = form.DropDownLists[form.ActiveDropDown].SelectedImage;
            }
			else
			{
				CloseDropDownList();
			}
		}

		// event handler that is called OnClosing of the DropDownList
		protected virtual void CloseDropDownList()
		{
			// With no list open there is nothing to pop, so only the reason is cleared.
			if (form.ActiveDropDown < 0)
			{
				dropdownReason = 0;
				return;
			}
			// some deselecting and removal from lists
			form.DropDownLists[form.ActiveDropDown].Closing -= new OnClosing(SelectedItem);
			form.DropDownLists[form.ActiveDropDown].Visible = false;
			form.DropDownLists[form.ActiveDropDown].SendToBack();
			form.DropDownActiveElementManager[form.ActiveDropDown].Stop();
            form.RemoveModalControl(form.DropDownLists[form.ActiveDropDown]);
			// The decrement comes last because every step above addresses the list through
			// ActiveDropDown.
			form.ActiveDropDown--;
			// dropdownReason is kept while an outer list is still open and is cleared only when
			// the last list closes.
			if (form.ActiveDropDown < 0)
			{
				dropdownReason = 0;
			}
		}

        protected void Closed()
        {
            CloseDropDownList();
        }

        protected void CloseAll()
        {
            // Each CloseDropDownList pops one level, so the loop ends when the stack is empty at
            // -1.
            while(form.ActiveDropDown > -1)
            {
                CloseDropDownList();
            }
        }

        protected void ShowClockInputPanel(CppControl sender)
        {
            // Security check before opening the time input panel because it not used in every mode
            if (model != null)
            {
                IParameter nmtStatus = model.OutputParameters["NMTStatus"];
                if (nmtStatus != null)
                {
                    int currentStatus = nmtStatus.ValueInt32;
                    // The panel opens only if bit value 2 or bit value 8 is set in NMTStatus. Both
                    // flags are true when their bit is clear, so a status of 0 returns, while a
                    // status of 2 or 8 opens the panel. A missing NMTStatus parameter skips the
                    // check.
                    bool bitStandBy = (currentStatus & 2) != 2;
                    bool bitInHome  = (currentStatus & 8) != 8;
                    // return if in standby and in home -> time input is not allowed.
                    if (bitStandBy && bitInHome)
                        return;
                }
            }

            // The panel appears to the right of the sender, top-aligned with it.
            Point location = new Point(sender.GlobalLocation.X + sender.Width, sender.GlobalLocation.Y);
            string preferencesFormat = form.PreferencesParameters.DateTimeFormat.ToString();
            string currentFormat = model.CurrentUser.Preferences.DateTimeFormat;
            string dateSeparator = model.CurrentUser.Preferences.DateSeparator;
            form.DigitalInputPanel.TitleString = GetDateTimeSyntax(currentFormat, dateSeparator);
            form.DigitalInputPanel.Initialize(location, preferencesFormat, currentFormat, false);

            // Closing and LocalDateTimeChanged are both attached here and both detached in
            // ClockInputPanelClosed, so each show must be paired with exactly one close.
            form.DigitalInputPanel.Closing += new OnClosing(ClockInputPanelClosed);
            form.DigitalInputPanel.Visible = true;
            // tell the keyboard manager which element in the list has the focus
            form.DigitInputPanelActiveElementManager.Start();
            form.DigitalInputPanel.RestoreLastActive();
            form.AddModalControl(form.DigitalInputPanel);
            form.DigitalInputPanel.BringToFront();
            clockInputPanelActive = true;

            // Subscribed last. From here on, every date and time change on the panel is executed
            // as SetLocalDateTime, not only the final value on Ok.
            form.DigitalInputPanel.LocalDateTimeChanged += new CppDigitalInputPanel.DateTimeChangedEventHandler(LocalDateTime_Changed);
        }

        protected string GetDateTimeSyntax(string currentFormat, string dateSeparator)
        {
            string syntax = "";
            string dateTimeSyntax = "";
            // Only these six exact format strings have a syntax text. Any other format leaves the
            // syntax line empty, so only the "Syntax" heading is shown.
            if (currentFormat == "yyyy/MM/dd HH:mm:ss")
            {
                dateTimeSyntax = model.Localization.GetString("SyntaxyyyyMMddHH24");
            }
            else if (currentFormat == "dd/MM/yyyy HH:mm:ss")
            {
                dateTimeSyntax = model.Localization.GetString("SyntaxddMMyyyyHH24");
            }
            else if (currentFormat == "MM/dd/yyyy HH:mm:ss")
            {
                dateTimeSyntax = model.Localization.GetString("SyntaxMMddyyyyHH24");
            }
            else if (currentFormat == "yy/MM/dd hh:mm:ss tt")
            {
                dateTimeSyntax = model.Localization.GetString("SyntaxyyMMddhh12");
            }
            else if (currentFormat == "dd/MM/yy hh:mm:ss tt")
            {
                dateTimeSyntax = model.Localization.GetString("SyntaxddMMyyhh12");
            }
            else if (currentFormat == "MM/dd/yy hh:mm:ss tt")
            {
                dateTimeSyntax = model.Localization.GetString("SyntaxMMddyyhh12");
            }

            // Every "/" in the syntax text is replaced by the user's separator, so "-" turns
            // "dd/MM/yyyy" into "dd-MM-yyyy".
            dateTimeSyntax = dateTimeSyntax.Replace("/", dateSeparator);
            syntax = model.Localization.GetString("Syntax")+": \n"+dateTimeSyntax;

            return syntax;
        }

        /// <summary>
        /// Unlike TimeInputPanelClosed, this reads no result, because the changes were already
        /// applied while the panel was open.
        /// </summary>
        protected virtual void ClockInputPanelClosed(bool ok)
        {
            // This handler is called if the user hits the "ESC" key or the "Ok" button on the DigitalInputPanel
            form.DigitalInputPanel.LocalDateTimeChanged -= new CppDigitalInputPanel.DateTimeChangedEventHandler(LocalDateTime_Changed);
            clockInputPanelActive = false;
            form.DigitalInputPanel.Closing -= new OnClosing(ClockInputPanelClosed);
            form.DigitalInputPanel.Visible = false;
            form.DigitInputPanelActiveElementManager.Stop();
            form.RemoveModalControl(form.DigitalInputPanel);
        }

        protected void ShowTimeInputPanel(IParameter parameter, Point location, bool hideDate)
        {
			// The title starts empty so that a title left on the shared panel by an earlier use
			// does not show. Only the date/time case with the date visible sets one.
			string headline = "";
            form.DigitalInputPanel.TitleString = headline;
            form.DigitalInputPanel.Closing += new OnClosing(TimeInputPanelClosed);
            if (parameter is IParameterTimeSpan)
            {
                // set defaults
                this.minTS = new TimeSpan(0, 0, 0, 1, 0); // one second
                this.maxTS = new TimeSpan(1, 0, 0, 0, 0); // one day (it's not the maximum of TimePan - but more than practical)

                // The first value-domain element, if there is one, must be an interval with
                // TimeSpan bounds; otherwise the casts throw.
                if (parameter.ValueDomain.Elements.Count > 0)
                {
                    IValueDomainInterval element = (IValueDomainInterval)parameter.ValueDomain.Elements[0];
                    this.minTS = (TimeSpan)element.Min;
                    this.maxTS = (TimeSpan)element.Max;
                }
                form.DigitalInputPanel.Initialize(location, parameter.ValueTimeSpan, minTS, maxTS, false);
            }
			else if (parameter is IParameterDateTime)
			{
				string dialogformat = model.CurrentUser.Preferences.DateTimeFormat;
				string datetext = parameter.ValueDateTime.ToString(dialogformat);
				
				// With hideDate, no syntax title is set, so the title stays empty.
				if (hideDate)
				{
					form.DigitalInputPanel.Initialize(location, datetext, dialogformat, false, false);
				}
				else
				{
					form.DigitalInputPanel.TitleString = GetDateTimeSyntax(dialogformat, model.CurrentUser.Preferences.DateSeparator);
					form.DigitalInputPanel.Initialize(location, datetext, dialogformat, false);
				}
			}
			else if (parameter is IParameterDateTimeZone)
			{
				string dialogformat = model.CurrentUser.Preferences.DateTimeFormat;
				// Zone-aware values are converted to local time before they are formatted.
				string datetext = parameter.ValueDateTime.ToLocalTime().ToString(dialogformat);
				form.DigitalInputPanel.Initialize(location, datetext, dialogformat, false);
			}

            form.DigitalInputPanel.Visible = true;
            // tell the keyboard manager which element in the list has the focus
            form.DigitInputPanelActiveElementManager.Start();
            form.DigitalInputPanel.RestoreLastActive();
            form.AddModalControl(form.DigitalInputPanel);
        }

        /// <summary>
        /// Shows the time input panel to the right of the given control.
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="sender"></param>
        /// <param name="hideDate"></param>
        protected void ShowTimeInputPanel(IParameter parameter, CppControl sender, bool hideDate)
        {
			Point location = new Point(sender.GlobalLocation.X + sender.Width, sender.GlobalLocation.Y);
			ShowTimeInputPanel(parameter, location, hideDate);
        }

        /// <summary>
        /// The result is taken only on Ok; on cancel, timeInputPanelSelectedTimeSpan keeps its
        /// previous value.
        /// </summary>
        protected virtual void TimeInputPanelClosed(bool ok)
        {
            if (ok)
                timeInputPanelSelectedTimeSpan = form.DigitalInputPanel.ResultTimeSpan;
            form.DigitalInputPanel.Closing -= new OnClosing(TimeInputPanelClosed);
            form.DigitalInputPanel.Visible = false;
            form.DigitInputPanelActiveElementManager.Stop();
            form.RemoveModalControl(form.DigitalInputPanel);
        }

        protected void ShowKeyBoardInputPanel(IParameter parameter, Point location, string text)
        {
            // Trailing NUL characters are stripped so they do not reach the keyboard panel. text
            // must not be null.
            text = text.TrimEnd(new char[1] { '\0' });

            string paramName = string.Empty;
            if (parameter != null )
			{
				paramName = parameter.Name;
			}

			// A lookup whose result equals the key itself is treated as having no translation, and
			// the panel then keeps its default title. A null parameter looks up the bare key
			// "GUI.Keyboard.Titles.".
			string titleString = model.Localization.GetString("GUI.Keyboard.Titles." + paramName);
			if (titleString.Equals("GUI.Keyboard.Titles." + paramName))
			{
				form.KeyBoardPanel.Initialize(location, text, (CppKeyboardPanel.Keyboards)model.CurrentUser.Preferences.Keyboard);
			}
			else
			{
				form.KeyBoardPanel.Initialize(location, text, (CppKeyboardPanel.Keyboards)model.CurrentUser.Preferences.Keyboard, titleString);
			}

            form.KeyBoardPanel.Closing += new OnClosing(KeyBoardInputPanelClosed);
            form.KeyBoardPanel.Visible = true;
            form.KeyBoardPanel.BringToFront();
            // tell the keyboard manager which element in the list has the focus
            form.KeyBoardInputPanelActiveElementManager.Start();
            form.AddModalControl(form.KeyBoardPanel);
        }

        protected virtual void KeyBoardInputPanelClosed(bool ok)
        {
            if (ok)
            {
                keyBoardInputPanelString = form.KeyBoardPanel.OutputString;
            }
            form.KeyBoardPanel.Closing -= new OnClosing(KeyBoardInputPanelClosed);
            form.KeyBoardPanel.Visible = false;
            form.KeyBoardInputPanelActiveElementManager.Stop();
            form.RemoveModalControl(form.KeyBoardPanel);
        }

        /// <summary>
        /// this function takes double and float values.
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="sender"></param>
        /// <param name="numberFormatInfo"></param>
        protected void ShowNumberInputPanel(IParameter parameter, CppControl sender, NumberFormatInfo numberFormatInfo)
        {
            // The unboxing cast requires Value to hold a double. The "f" format uses
            // numberFormatInfo.NumberDecimalDigits, which is 2 for the invariant culture.
            ShowNumberInputPanel(parameter, sender, numberFormatInfo, ((double)parameter.Value).ToString("f", numberFormatInfo));
        }

        protected void ShowNumberInputPanel(IParameter parameter, CppControl sender, NumberFormatInfo numberFormatInfo, int decimals)
        {
            String formatString = "f" + decimals.ToString();
            ShowNumberInputPanel(parameter, sender, numberFormatInfo, ((double)parameter.Value).ToString(formatString, numberFormatInfo));
        }

		/// <summary>
		/// use this function for all not-double values, i.e. the parameter HAS to have the units in the user object:
		/// set parameter display unit, physical unit, affix.
		/// </summary>
		/// <param name="parameter"></param>
		/// <param name="sender"></param>
		/// <param name="numberFormatInfo"></param>
		/// <param name="startText"></param>
		protected void ShowNumberInputPanel(IParameter parameter, CppControl sender, NumberFormatInfo numberFormatInfo, string startText)
		{
            // Point.Empty makes the main overload call the panel's Initialize without a location.
            ShowNumberInputPanel(parameter, Point.Empty, numberFormatInfo, startText, string.Empty);
		}

        protected void ShowNumberInputPanel(IParameter parameter, Point location, NumberFormatInfo numberFormatInfo)
        {
            if (parameter is IParameterDouble)
            {
                ShowNumberInputPanel(parameter, location, numberFormatInfo, parameter.Text("0.0"), string.Empty);
            }
            else
            {
                ShowNumberInputPanel(parameter, location, numberFormatInfo, parameter.Text("0.0"), string.Empty);
            }
		}
        
		protected void ShowNumberInputPanel(IParameter parameter, Point location, NumberFormatInfo numberFormatInfo, int decimals)
		{
			String formatString = "f"+decimals.ToString();
			if (parameter is IParameterDouble)
			{
				ShowNumberInputPanel(parameter, location, numberFormatInfo, parameter.Text(formatString), string.Empty);
			}
			else
			{
				ShowNumberInputPanel(parameter, location, numberFormatInfo, parameter.Text(formatString), string.Empty);
			}
		}

        protected void ShowNumberInputPanel(IParameter parameter, Point location, NumberFormatInfo numberFormatInfo, string startText, string revertToValue)
        {
            int currentDigits = -1;

            if (parameter == null)
                return;

            // AffixAndUnit must run before the start text is chosen, because it fills paramValue
            // and the double branch below reads it. Moving the call down would show a stale value
            // from an earlier parameter.
            String affix;
            String unit;

            // set parameter display unit, physical unit, affix.
            AffixAndUnit(parameter, numberFormatInfo, out affix, out unit);

            // For single-precision parameters, a DigitsAfterDecimal other than 1 rounds the start
            // text to that many digits and is kept for the range text. For example, 3.14159 with 2
            // digits starts as "3.14".
            if (parameter is IParameterSingle)
            {
                if (parameter.UserObject != null)
                {
                    if (parameter.UserObject is UserObject)
                    {
                        if (((UserObject)parameter.UserObject).DigitsAfterDecimal != 1)
                        {
                            currentDigits = ((UserObject)parameter.UserObject).DigitsAfterDecimal;
                            startText = ((float)Math.Round(float.Parse(parameter.Text(), numberFormatInfo), currentDigits)).ToString(numberFormatInfo);
                        }
                    }
                }
            }

            if (parameter is IParameterDouble)
            {
                if (parameter.UserObject != null && parameter.UserObject is UserObject && ((UserObject)parameter.UserObject).DigitsAfterDecimal != 1)
                {
                    currentDigits = ((UserObject)parameter.UserObject).DigitsAfterDecimal;
                    startText = ((double)Math.Round(double.Parse(parameter.Text(), numberFormatInfo), currentDigits)).ToString(numberFormatInfo);
                }
                else if (parameter.UserObject == null || !(parameter.UserObject is UserObject) || (!((UserObject)parameter.UserObject).AffixDDNotRequired && !((UserObject)parameter.UserObject).IsCalibrationSensitivity))
                {
                    startText = paramValue.ToString(numberFormatInfo);
                }
            }

            // build the string for the input panel
            string inputPanelString = "";
			IValueDomainElementCollection elements;

            if (parameter is IParameterSingle)
            {
                elements = parameter.ValueDomain.Elements;
                if (elements.Count > 0 && elements[0] is IValueDomainInterval)
                {
					float min = (float)(((IValueDomainInterval)elements[0]).Min);
					float max = (float)(((IValueDomainInterval)elements[0]).Max);
                    if (parameter.Unit != null && parameter.UnitOutput != null)
                    {
                        // Bounds are held in the parameter's unit and are converted to its output
                        // unit before display.
                        min = (float)parameter.Unit.Conversion(parameter.UnitOutput).ConvertTo(min);
                        max = (float)parameter.Unit.Conversion(parameter.UnitOutput).ConvertTo(max);
                    }

                    inputPanelString = model.Localization.GetString("GUI.General.Range") + ": \n";

                    // -1 means no digits setting, so the bounds use their default ToString form.
                    if (currentDigits == -1)
                    {
                        inputPanelString = inputPanelString + min.ToString() + " – " + max.ToString() + " " + ((parameter.UnitOutput != null) ? parameter.UnitOutput.UnitText : "");
                    }
                    else
                    {
                        String formatString1;
                        String formatString2;

                        // Bounds below 10 show currentDigits decimals, and bounds of 10 or more
                        // show none. With 2 digits, min 0.5 and max 120 read "0.50 – 120".
                        if (min < 10)
                            formatString1 = "f" + currentDigits;
                        else
                            formatString1 = "f" + 0;

                        if (max < 10)
                            formatString2 = "f" + currentDigits;
                        else
                            formatString2 = "f" + 0;

                        inputPanelString = inputPanelString + min.ToString(formatString1) + " – " + max.ToString(formatString2) + " " + ((parameter.UnitOutput != null) ? parameter.UnitOutput.UnitText : "");
                    }
                }
            }
            else if (parameter is IParameterDouble)
            {
                elements = parameter.ValueDomain.Elements;
                if (elements.Count > 0 && elements[0] is IValueDomainInterval)
                {
                    double min = (double)(((IValueDomainInterval)elements[0]).Min);
                    double max = (double)(((IValueDomainInterval)elements[0]).Max);
                    // Bounds at double.MinValue or double.MaxValue mean unbounded, and then no
                    // range text is shown.
                    if ((min != double.MinValue) && (max != double.MaxValue))
                    {
                        if (parameter.Unit != null && parameter.UnitOutput != null)
                        {
                            min = parameter.Unit.Conversion(parameter.UnitOutput).ConvertTo(min);
                            max = parameter.Unit.Conversion(parameter.UnitOutput).ConvertTo(max);
                        }

                        inputPanelString = model.Localization.GetString("GUI.General.Range") + ": \n";

                        if (currentDigits == -1)
                        {
                            inputPanelString = inputPanelString + min.ToString() + " – " + max.ToString() + " " + ((parameter.UnitOutput != null) ? parameter.UnitOutput.UnitText : "");
                        }
                        else
                        {
                            String formatString1;
                            String formatString2;

                            if (min < 10)
                                formatString1 = "f" + currentDigits;
                            else
                                formatString1 = "f" + 0;

                            if (max < 10)
                                formatString2 = "f" + currentDigits;
                            else
                                formatString2 = "f" + 0;

                            inputPanelString = inputPanelString + min.ToString(formatString1) + " – " + max.ToString(formatString2) + " " + ((parameter.UnitOutput != null) ? parameter.UnitOutput.UnitText : "");
                        }
                    }
                }
            }
            else if (parameter is IParameterInt32)
            {
                elements = parameter.ValueDomain.Elements;
                if (elements.Count > 0 && elements[0] is IValueDomainInterval)
                {
					int min = (int)(((IValueDomainInterval)elements[0]).Min);
					int max = (int)(((IValueDomainInterval)elements[0]).Max);
                    if (parameter.Unit != null && parameter.UnitOutput != null)
                    {
                        min = (int)parameter.Unit.Conversion(parameter.UnitOutput).ConvertTo(min);
                        max = (int)parameter.Unit.Conversion(parameter.UnitOutput).ConvertTo(max);
                    }
					inputPanelString = model.Localization.GetString("GUI.General.Range") + ": \n";
                    inputPanelString = inputPanelString + min.ToString() + " – " + max.ToString() + " " + ((parameter.UnitOutput != null) ? parameter.UnitOutput.UnitText : "");
                }
            }
            else if (parameter is IParameterInt64)
            {
                elements = parameter.ValueDomain.Elements;
                if (elements.Count > 0 && elements[0] is IValueDomainInterval)
                {
					long min = (long)(((IValueDomainInterval)elements[0]).Min);
					long max = (long)(((IValueDomainInterval)elements[0]).Max);
                    if (parameter.Unit != null && parameter.UnitOutput != null)
                    {
                        min = (long)parameter.Unit.Conversion(parameter.UnitOutput).ConvertTo(min);
                        max = (long)parameter.Unit.Conversion(parameter.UnitOutput).ConvertTo(max);
                    }
					inputPanelString = model.Localization.GetString("GUI.General.Range") + ": \n";
                    inputPanelString = inputPanelString + min.ToString() + " – " + max.ToString() + " " + ((parameter.UnitOutput != null) ? parameter.UnitOutput.UnitText : "");
                }
            }

            // Int16 parameters take their range text from GetParameterRangeText, which also
            // handles the hundredth-scaled units.
            if(parameter is IParameterInt16)
            {
                inputPanelString = GetParameterRangeText(parameter, numberFormatInfo);
            }

            // An empty string here means the panel shows no range.
            form.NumberInputPanel.TitleString = inputPanelString;
			form.NumberInputPanel.RevertToString = revertToValue;
            // Trigger check: the panel is initialized in its validating mode, NumberString is
            // captured on every validation, and the trigger flag is watched through
            // levelFlag_AfterChange. When both flags are required, the external flag takes
            // precedence.
            if ((parameter.UserObject != null) && (parameter.UserObject is UserObject) && ((UserObject)parameter.UserObject).IsTriggerCheckRequired)
            {
                form.NumberInputPanel.Initialize(location, numberFormatInfo, startText, affix, unit, true);
                this.form.NumberInputPanel.OnValidating += new EventHandler(ValidateNumberInputPanel);
                if (((UserObject)parameter.UserObject).IsExternalFlagRequired)
                {
                    this.levelFlag = model.OutputParameters["ExternalTriggerFlag"];
                }
                else if (((UserObject)parameter.UserObject).IsInternalFlagRequired)
                {
                    this.levelFlag = model.OutputParameters["InternalTriggerFlag"];
                }
                this.levelFlag.AfterChange += new ParameterEventHandler(levelFlag_AfterChange);
            }
            else
			{
				if (location != Point.Empty)
				{
					form.NumberInputPanel.Initialize(location, numberFormatInfo, startText, affix, unit);
				}
				else
				{
					form.NumberInputPanel.Initialize(numberFormatInfo, startText, affix, unit);
				}
			}

            form.NumberInputPanel.Closing += new OnClosing(NumberInputPanelClosed);
            form.NumberInputPanel.Visible = true;
            form.NumberInputPanel.BringToFront();
            form.NumberInputActiveElementManager.Start();
            // Focus is forced onto the input label so key presses edit the number immediately.
            form.NumberInputActiveElementManager.ForceActive(form.NumberInputPanel.InputLabel);
            form.AddModalControl(form.NumberInputPanel);
        }

        protected string GetParameterRangeText(IParameter parameter, NumberFormatInfo numberFormatInfo)
        {
            string inputPanelString = "";
            IValueDomainElementCollection elements = parameter.ValueDomain.Elements;
            // With no value-domain elements, the result is an empty string and the panel shows no
            // range.
            if (elements.Count > 0)
            {
                if ((elements[0] is IValueDomainList) || (elements[0] is IValueDomainInterval))
                {
                    IUnit valueUnit = parameter.Unit;
                    short min = (elements[0] is IValueDomainList) ? (short)((IValueDomainList)elements[0]).Min : (short)((IValueDomainInterval)elements[0]).Min;
                    short max = (elements[0] is IValueDomainList) ? (short)((IValueDomainList)elements[0]).Max : (short)((IValueDomainInterval)elements[0]).Max;
                    string sMin = min.ToString();
                    string sMax = max.ToString();
                    // These units store hundredths in the short value, so the raw bounds are
                    // divided by 100. With a two-decimal number format, -1000 and 2550 in dB100
                    // read "-10.00 – 25.50".
                    if ((valueUnit == ModelUnits.UnitdB100) || (valueUnit == ModelUnits.UnitPercent100) || (valueUnit == ModelUnits.Units100))
                    {
                        string formatString = "f";
                        float max100 = min / 100.0f;
                        sMin = max100.ToString(formatString, numberFormatInfo);
                        max100 = max / 100.0f;
                        sMax = max100.ToString(formatString, numberFormatInfo);
                    }

                    inputPanelString = model.Localization.GetString("GUI.General.Range") + ": \n";
                    inputPanelString = inputPanelString + sMin + " – " + sMax +  " " + ((parameter.UnitOutput != null) ? parameter.UnitOutput.UnitText : "");
                }
            }
            return inputPanelString;
        }

        #region Affixes

        /// <summary>
        /// Scales limits given in base units into the unit selected by affix, so they can be
        /// compared with a prefixed entry. For "k", a range of 0–20000 becomes 0–20; for "m", 0.001
        /// becomes 1. An empty or unknown affix leaves both values unchanged. When Unit is set and
        /// the domain is not empty, UnitOutput must be set as well.
        /// </summary>
        protected virtual void GetMinMaxAffixConvertedValues(IParameter parameter, string affix, ref double minValue, ref double maxValue)
         {
            IValueDomainElementCollection elements = parameter.ValueDomain.Elements;
                        
            if(elements.Count > 0 && parameter.Unit != null && IsAffixSupported(parameter.UnitOutput.UnitText))
            {
                switch(affix)
                {
                    case "Y":
                        minValue = minValue / Math.Pow(10, 24);
                        maxValue = maxValue / Math.Pow(10, 24);
                        break;
                    case "Z":
                        minValue = minValue / Math.Pow(10, 21);
                        maxValue = maxValue / Math.Pow(10, 21);
                        break;
                    case "E":
                        minValue = minValue / Math.Pow(10, 18);
                        maxValue = maxValue / Math.Pow(10, 18);
                        break;
                    case "P":
                        minValue = minValue / Math.Pow(10, 15);
                        maxValue = maxValue / Math.Pow(10, 15);
                        break;
                    case "T":
                        minValue = minValue / Math.Pow(10, 12);
                        maxValue = maxValue / Math.Pow(10, 12);
                        break;
                    case "G":
                        minValue = minValue / Math.Pow(10, 9);
                        maxValue = maxValue / Math.Pow(10, 9);
                        break;
                    case "M":
                        minValue = minValue / Math.Pow(10, 6);
                        maxValue = maxValue / Math.Pow(10, 6);
                        break;
                    case "k":
                        minValue = minValue / Math.Pow(10, 3);
                        maxValue = maxValue / Math.Pow(10, 3);
                        break;
                    case "m":
                        minValue = minValue * Math.Pow(10, 3);
                        maxValue = maxValue * Math.Pow(10, 3);
                        break;
                    case "µ":
                        minValue = minValue * Math.Pow(10, 6);
                        maxValue = maxValue * Math.Pow(10, 6);
                        break;
                    case "n":
                        minValue = minValue * Math.Pow(10, 9);
                        maxValue = maxValue * Math.Pow(10, 9);
                        break;
                    case "p":
                        minValue = minValue * Math.Pow(10, 12);
                        maxValue = maxValue * Math.Pow(10, 12);
                        break;
                    case "f":
                        minValue = minValue * Math.Pow(10, 15);
                        maxValue = maxValue * Math.Pow(10, 15);
                        break;
                    case "a":
                        minValue = minValue * Math.Pow(10, 18);
                        maxValue = maxValue * Math.Pow(10, 18);
                        break;
                    case "z":
                        minValue = minValue * Math.Pow(10, 21);
                        maxValue = maxValue * Math.Pow(10, 21);
                        break;
                    case "y":
                        minValue = minValue * Math.Pow(10, 24);
                        maxValue = maxValue * Math.Pow(10, 24);
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion

        protected virtual void levelFlag_AfterChange(object sender, ParameterEventArgs e)
        {
        }

        /// <summary>
        /// Called on each validation while a trigger-check panel is open; it captures the text
        /// without closing the panel.
        /// </summary>
        protected virtual void ValidateNumberInputPanel(object sender, EventArgs e)
        {
            this.numberInputPanelString = this.form.NumberInputPanel.NumberString;
        }

        protected virtual void NumberInputPanelClosed(bool ok)
        {
            // On cancel, numberInputPanelString keeps its previous value.
            if (ok)
            {
                numberInputPanelString = form.NumberInputPanel.NumberString;
            }
            form.NumberInputPanel.Closing -= new OnClosing(NumberInputPanelClosed);
            form.NumberInputPanel.Visible = false;

            //Removing Flag 
            if (levelFlag != null)
            {
                // Only a trigger-check panel attached these two handlers, so both are detached
                // together; levelFlag itself is kept.
                levelFlag.AfterChange -= new ParameterEventHandler(levelFlag_AfterChange);
                form.NumberInputPanel.OnValidating -= new EventHandler(ValidateNumberInputPanel);
            } 
            
            form.NumberInputActiveElementManager.Stop();
            form.RemoveModalControl(form.NumberInputPanel);
        }

        /// <summary>
        /// Splits the output unit into its prefix (affix) and base unit for the number panel. For
        /// example, output unit "mV" whose first part has prefix "m" gives affix "m" and unit "V".
        /// </summary>
        private void AffixAndUnit(IParameter parameter, NumberFormatInfo numberFormatInfo, out string affix, out string unit)
        {
            affix = "";
            unit = "";
            IUnit valueUnit = parameter.UnitOutput;
            if (parameter is IParameterDouble)
            {
                // Fixed at one decimal, so a value shown as 12.34 is stored as 12.3. This is
                // replaced below when a prefix is computed.
                paramValue = double.Parse(parameter.Text("f1"), numberFormatInfo);
            }
            if(parameter.UserObject != null)
            {
                if(parameter.UserObject is UserObject)
                {
                    // With affixes suppressed or a calibration sensitivity, the whole unit text is
                    // used and there is no prefix. UnitOutput must be set on this path.
                    if (((UserObject)(parameter.UserObject)).AffixDDNotRequired || ((UserObject)(parameter.UserObject)).IsCalibrationSensitivity)
                    {
                        affix = "";
                        unit = valueUnit.UnitText;
                        return;
                    }
                }
            }

            if (valueUnit != null)
            {
                string currentUnitText = valueUnit.UnitText;
                // An empty unit text leaves both affix and unit empty.
                if (currentUnitText.Length > 0)
                {
                    UnitPart unitPart = (UnitPart)(valueUnit.UnitParts[0]);
                    affix = unitPart.Prefix;

                    // Doubles in prefix-capable units get their prefix chosen from the value
                    // itself. The unit is then the full unit text, and paramValue is the value
                    // scaled to that prefix.
                    if (parameter is IParameterDouble && parameter.Unit != null && IsAffixSupported(parameter.UnitOutput.UnitText))
                    {
                        UnitsPrefix size = new UnitsPrefix();
                        affix = size.AppendUnit(double.Parse(parameter.Text(), numberFormatInfo), size.precision, FormatType.Eng);
                        unit = currentUnitText;
                        paramValue = size.ValueToPrefixUnitsValue(double.Parse(parameter.Text(), numberFormatInfo), size.precision, FormatType.Eng);
                        return;
                    }

                    int prefixLength = affix.Length;
                    if (prefixLength > 0)
                    {
                        // Only the first occurrence of the prefix is removed, so "mm" with prefix
                        // "m" gives "m".
                        int index = currentUnitText.IndexOf(affix);
                        unit = currentUnitText.Remove(index, prefixLength);
                    }
                    else
                    {
                        unit = currentUnitText;
                    }
                }
            }
        }

        /// <summary>
        /// The unboxing casts require Value to be a boxed double, or a boxed float for every other
        /// parameter type.
        /// </summary>
        protected void ShowGainInputPanel(IParameter parameter, Point location, NumberFormatInfo numberFormatInfo)
        {
            string startText;
            if(parameter is IParameterDouble)
            {
                startText = ((double)parameter.Value).ToString("f", numberFormatInfo);
            }
            else
            {
                startText = ((float)parameter.Value).ToString("f", numberFormatInfo);
            }
            string unit = parameter.UnitOutput.UnitText;
            form.GainInputPanel.Initialize(parameter, location, numberFormatInfo, startText, unit);
            this.GainInputPanelInit(parameter);
        }

         protected void ShowGainInputPanel(IParameter parameter, NumberFormatInfo numberFormatInfo, string startText)
        {
            string unit = parameter.UnitOutput.UnitText;
            form.GainInputPanel.Initialize(parameter, numberFormatInfo, startText, unit);
            this.GainInputPanelInit(parameter);
        }

        /// <summary>
        /// Detaches both Closing and Applying. Each GainInputPanelInit attaches them once, so shows
        /// and closes must be paired.
        /// </summary>
        protected virtual void GainInputPanelClosed(bool ok)
        {
            if (ok)
            {
                numberInputPanelString = form.GainInputPanel.NumberString;
            }
            form.GainInputPanel.Closing -= new OnClosing(GainInputPanelClosed);
            form.GainInputPanel.Applying -= new CppGainInputPanel.OnApplying(GainInputPanelApply);
            form.GainInputPanel.Visible = false;
            form.GainInputActiveElementManager.Stop();
            form.RemoveModalControl(form.GainInputPanel);
        }

        /// <summary>
        /// Apply captures the value while the panel stays open; on Ok, the Closed handler captures
        /// it again.
        /// </summary>
        protected virtual void GainInputPanelApply(bool ok)
        {
            if (ok)
            {
                numberInputPanelString = form.GainInputPanel.NumberString;
            }
        }

        protected void GainInputPanelInit(IParameter parameter)
        {
            SetGainLimits(form.GainInputPanel, parameter);
            form.GainInputPanel.TitleString = model.Localization.GetString("GUI.General.GainTitle");
            form.GainInputPanel.Closing += new OnClosing(GainInputPanelClosed);
            form.GainInputPanel.Applying += new CppGainInputPanel.OnApplying(GainInputPanelApply);
            form.GainInputPanel.Visible = true;
            form.GainInputPanel.BringToFront();
            form.GainInputActiveElementManager.Start();
            form.GainInputActiveElementManager.ForceActive(form.GainInputPanel.InputLabel);
            form.AddModalControl(form.GainInputPanel);
        }

        /// <summary>
        /// Double parameters get no limits from here. For single-precision parameters, list and
        /// interval bounds are read the same way, and the user object must be a NumberUserObject
        /// for step and precision, otherwise the cast throws. With an empty domain, nothing is set.
        /// </summary>
        protected void SetGainLimits(CppCompositeControl panel, IParameter parameter)
        {
            IValueDomainElementCollection elements = parameter.ValueDomain.Elements;
            if (parameter is IParameterDouble)
                return;
            if (parameter is IParameterSingle)
            {
                if (elements.Count > 0)
                {
                    if (elements[0] is IValueDomainList)
                    {
                        IValueDomainList element = (IValueDomainList)elements[0];
                        fLowest = (float)element.Min;
                        fHighest = (float)element.Max;
                    }
                    else if (elements[0] is IValueDomainInterval)
                    {
                        IValueDomainInterval element = (IValueDomainInterval)elements[0];
                        fLowest = (float)element.Min;
                        fHighest = (float)element.Max;
                    }
                    fStep = ((NumberUserObject)parameter.UserObject).Step;
                    fPrecision = ((NumberUserObject)parameter.UserObject).Precision;
                    panel.SetLimits(fLowest, fHighest, fStep);
                }
            }
        }
       

        /// <summary>
        /// Runs on every change while the clock panel is open.
        /// </summary>
        protected virtual void LocalDateTime_Changed(DateTime localDateTime)
        {
            model.Commands["SetLocalDateTime"].Execute(localDateTime);
        }

        /// <summary>
        /// Replaced by own class.
        /// </summary>
        /// <param name="messageText"></param>
        /// <param name="severity"></param>
        protected void ShowMessageBox(string messageText, PopUpSeverity severity)
		{
            form.PopupMessage.DisplayMessage(messageText, severity);
		}

        protected void ShowMessageBox(string messageText, PopUpSeverity severity, int seconds)
		{
            form.PopupMessage.DisplayMessage(messageText, severity, seconds);
		}

        protected void NewMessageText(string messageText)
        {
            form.PopupMessage.NewMessage(messageText);
        }

        protected void ClearMessage()
        {
            form.PopupMessage.ClearTimedMessage();
        }

        protected IDisplayMessage ShowMessageBox(string messageText, PopUpButtons buttons, PopUpSeverity severity, MessageBoxClass.OnAnswered onAnswered)
        {
            // None shows a non-blocking popup and returns it. The check-box variants use the
            // check-box message box, and all other button sets use a box bound to onAnswered.
            if (buttons == PopUpButtons.None)
            {
                form.PopupMessage.DisplayMessage(messageText, severity);
                return form.PopupMessage;
            }
            else if (buttons == PopUpButtons.OkAndCancelCheckBox || buttons == PopUpButtons.OkAndCancelCheckBox)
            {
                MessageBoxClass messageBox = (MessageBoxClass)form.GetChkMessageBox();
                messageBox.ShowMessageBox(messageText, buttons, severity);
                return messageBox;
            }
            else
            {
                MessageBoxClass messageBox = form.GetMessageBox(onAnswered);
                messageBox.ShowMessageBox(messageText, buttons, severity);
                return messageBox;
            } 
        }

        protected IDisplayMessage ShowMessageBox(string messageText, PopUpButtons buttons, PopUpSeverity severity, MessageBoxClass.OnAnswered onAnswered, string checkBoxText)
        {
            if (buttons == PopUpButtons.None)
            {
                form.PopupMessage.DisplayMessage(messageText, severity);
                return form.PopupMessage;
            }
            else if (buttons == PopUpButtons.OkAndCancelCheckBox || buttons == PopUpButtons.OkAndCancelCheckBox)
            {
                // Unlike the overload above, the check-box variants here also receive onAnswered
                // and show checkBoxText.
                MessageBoxClass messageBox = (MessageBoxClass)form.GetChkMessageBox(onAnswered);
                messageBox.ShowMessageBox(messageText, buttons, severity, checkBoxText); 
                return messageBox;
            }
            else
            {
                MessageBoxClass messageBox = form.GetMessageBox(onAnswered);
                messageBox.ShowMessageBox(messageText, buttons, severity); 
                return messageBox;
            }
        }

        protected IDisplayMessage ShowSetupMsgBox(string messageText, bool[] chkBoxes, MessageBoxClass.OnChkBoxAnswered onAnswered)
        {
            // Always shows Yes/No buttons with warning severity; chkBoxes gives the check boxes to
            // show.
            MessageBoxClass messageBox = (MessageBoxClass)form.GetSetupMessageBox(onAnswered);
            messageBox.ShowMessageBox(messageText, PopUpButtons.YesAndNo, PopUpSeverity.Warning, chkBoxes);
            return messageBox;
        }

        protected virtual void OnAddAnnotationAnswered(PopUpAnswer answer)
        {
            // The container is dropped whatever the answer is.
            form.SoundAnnotationsContainer = null;
        }

        protected virtual void OnRenameAnswered(PopUpAnswer answer)
        {
            // Ok reopens the keyboard where it was, starting from the last accepted text; with a
            // null parameter it uses the generic keyboard title.
            if (answer == PopUpAnswer.Ok)
            {
                this.ShowKeyBoardInputPanel(null, form.KeyBoardPanel.GlobalLocation, keyBoardInputPanelString);
            }
        }

        protected void OnOkOrCancelNoAction(PopUpAnswer answer)
        {
            // Nothing
        }
		#region SerializableObject overrides

		/// <summary>
		/// Skips the xml content up to the end element with the given name.
		/// </summary>
		/// <param name="xmlReader"></param>
		/// <param name="elementString"></param>
		protected void DiscardTag(BKXmlTextReader xmlReader, string elementString)
		{
			// Stops at the first end element with this name, so a nested element with the same
			// name ends the skip early. The reader must be positioned inside the element.
			bool finishedReading = false;
			while (!finishedReading)
			{
				xmlReader.Read();
				XmlNodeType nType = xmlReader.NodeType;
				if (nType == XmlNodeType.EndElement)
				{
					finishedReading = (xmlReader.Name == elementString);
				}
			}
		}
		#endregion SerializableObject overrides
		
        /// <summary>
        /// Shows the measure status message as single line text box
        /// </summary>
        /// <param name="control">The control to which the finger is pointing</param>
        /// <param name="status">The status represented as bitwise combination of values.</param>
        /// <param name="head">"Tone assessment" or "Tonality assessment", depending on the controller.</param>
        /// <param name="right">Evaluates to true, when this pop up expands to the left.</param>
		protected void ShowMeasStatusPanel(CppControl control, ushort status, string head, bool right)
        {
			// close open cpp composite before adding a new modal control
			form.AddModalControl(form.MeasStatusPanel);

			// The handler must be attached on every show, because MeasStatusPanel_Closing detaches
			// it.
			form.MeasStatusPanel.Closing += new OnClosing(MeasStatusPanel_Closing);
            form.measStatusActiveElementManager.Start();
			form.MeasStatusPanel.SetText(control.GlobalLocation, MeasStatusText(status, head).ToArray(), right);
        }
        /// <summary>
        /// Overload resolution on the status type picks the text set. A ushort status gives the
        /// Sound Intensity texts, and a uint status gives the Building Acoustics or Reverberation
        /// Time texts. Casting the status at the call site therefore changes what its bits mean.
        /// </summary>
        protected void ShowMeasStatusPanel(CppControl control, uint status, string head, bool right)
        {
            // close open cpp composite before adding a new modal control
            form.AddModalControl(form.MeasStatusPanel);

            form.MeasStatusPanel.Closing += new OnClosing(MeasStatusPanel_Closing);
            form.measStatusActiveElementManager.Start();
            form.MeasStatusPanel.SetText(control.GlobalLocation, MeasStatusText(status, head).ToArray(), right);
        }

		protected void ShowMeasStatusPanel(CppControl control, uint status)
		{
			// close open cpp composite before adding a new modal control
			form.AddModalControl(form.MeasStatusPanel);

			form.MeasStatusPanel.Closing += new OnClosing(MeasStatusPanel_Closing);
			form.measStatusActiveElementManager.Start();

            // The tone variant always opens at this fixed position, whatever the control.
            Point point = new Point(147, 45);
			form.MeasStatusPanel.SetText(point, MeasStatusToneText(status).ToArray(), true);
		}
        /// <summary>
        /// Helper for generating the status message, only for BuildingAcoustics and Reverberation time.
        /// </summary>
        /// <param name="position">The top left corner of the DD-L accont to which the
        /// finger points to</param>
        /// <param name="status"></param>
        /// <param name="head"></param>
        /// <param name="right">Evaluates to true, when pops to the left.</param>
        protected void ShowMeasStatusPanel(Point position, uint status, string head, bool right)
        {
            // close open cpp composite before adding a new modal control
            form.AddModalControl(form.MeasStatusPanel);
            form.MeasStatusPanel.Closing += new OnClosing(MeasStatusPanel_Closing);
            form.measStatusActiveElementManager.Start();
            form.MeasStatusPanel.SetText(position, MeasStatusText(status, head).ToArray(), right);
        }
        protected void ShowMeasStatusPanel(Point position, ushort status, string head, bool right)
        {
            // close open cpp composite before adding a new modal control
            form.AddModalControl(form.MeasStatusPanel);
            form.MeasStatusPanel.Closing += new OnClosing(MeasStatusPanel_Closing);
            form.measStatusActiveElementManager.Start();
            form.MeasStatusPanel.SetText(position, MeasStatusText(status, head).ToArray(), right);
        }
		
		/// <summary>
		/// Bit meanings differ between the FFT template and all other templates. For example,
		/// 0x0200 selects TwinPeaks for FFT but GraphLabelNotLeq otherwise. Lines appear in the
		/// order of the checks, not in bit order, and no head line is added.
		/// </summary>
		private ArrayList MeasStatusToneText(uint status)
		{
			ILocalizationManager locMan = model.Localization;
			ArrayList statusMsg = new ArrayList(20);

            // only for FFTAnalyzer the messages are different
            switch (model.TemplateModel.TemplateTypeName)
            {
                case "FFT":
                    if ((status & 0x0002) == (0x0002))
                    {
                        statusMsg.Add(locMan.GetString("GUI.FFTSpectrum.Graph.AveragingTimeLongerNeeded"));
                    }
                    if ((status & 0x0008) == (0x0008))
                    {
                        statusMsg.Add(locMan.GetString("GUI.FFTSpectrum.Graph.AWeightingNeeded"));
                    }
                    if ((status & 0x0004) == (0x0004))
                    {
                        statusMsg.Add(locMan.GetString("GUI.FFTSpectrum.Graph.LinearAveragingNeeded"));
                    }
                    if ((status & 0x0010) == (0x0010))
                    {
                        statusMsg.Add(locMan.GetString("GUI.FFTSpectrum.Graph.HanningNeeded"));
                    }
                    // RMax errors are deluting
                    if ((status & 0x0020) == (0x0020))
                    {
                        statusMsg.Add(locMan.GetString("GUI.FFTSpectrum.Graph.AssessmentOnMAX"));
                    }
                    if ((status & 0x0040) == (0x0040))
                    {
                        statusMsg.Add(locMan.GetString("GUI.FFTSpectrum.Graph.AssessmentOnRef"));
                    }
                    if ((status & 0x0800) == (0x0800))
                    {
                        statusMsg.Add(locMan.GetString("GUI.FFTSpectrum.Graph.NPWiderThanCB"));
                    }
                    if ((status & 0x400) == (0x0400))
                    {
                        statusMsg.Add(locMan.GetString("GUI.FFTSpectrum.Graph.ToneTooCloseToBorder"));
                    }
                    if ((status & 0x0200) == (0x0200))
                    {
                        statusMsg.Add(locMan.GetString("GUI.FFTSpectrum.Graph.TwinPeaks"));
                    }
                    if ((status & 0x0100) == 0x0100)
                    {
                        statusMsg.Add(locMan.GetString("GUI.FFTSpectrum.Graph.ZoomInNeeded"));
                    }
                    if ((status & 0x1000) == 0x1000)
                    {
                        statusMsg.Add(locMan.GetString("GUI.FFTSpectrum.Graph.ZWeightingNeeded"));
                    }
                    break;
                default:
                    if ((status & 0x0200) == 0x0200)
                    {
                        statusMsg.Add(locMan.GetString("GUI.CPBToneStatusIndication.GraphLabelNotLeq"));
                    }
                    if ((status & 0x8000) == 0x8000)
                    {
                        statusMsg.Add(locMan.GetString("GUI.CPBToneStatusIndication.LZeqNotLogged"));
                    }
                    if ((status & 0x0400) == 0x0400)
                    {
                        statusMsg.Add(locMan.GetString("GUI.CPBToneStatusIndication.NotMicrophone"));
                    }
                    if ((status & 0x0800) == 0x0800)
                    {
                        statusMsg.Add(locMan.GetString("GUI.CPBToneStatusIndication.SoundFieldMismatch"));
                    }
                    if ((status & 0x2000) == 0x2000)
                    {
                        statusMsg.Add(locMan.GetString("GUI.CPBToneStatusIndication.NoiseValuesNotDisplayed"));
                    }
                    if ((status & 0x1000) == 0x1000)
                    {
                        statusMsg.Add(locMan.GetString("GUI.CPBToneStatusIndication.OctavesForCurve"));
                    }
                    if ((status & 0x4000) == 0x4000)
                    {
                        statusMsg.Add(locMan.GetString("GUI.CPBToneStatusIndication.ThirdOctavesForLoudness"));
                    }
                    if ((status & 0x0001) == 0x0001)
                    {
                        statusMsg.Add(locMan.GetString("GUI.CPBToneStatusIndication.One_OneOctaves"));
                    }
                    if ((status & 0x0002) == 0x0002)
                    {
                        statusMsg.Add(locMan.GetString("GUI.CPBToneStatusIndication.Accelerometer"));
                    }
                    if ((status & 0x0004) == 0x0004)
                    {
                        statusMsg.Add(locMan.GetString("GUI.CPBToneStatusIndication.LZFmin"));
                    }
                    if ((status & 0x0008) == 0x0008)
                    {
                        statusMsg.Add(locMan.GetString("GUI.CPBToneStatusIndication.InstantaneousParam"));
                    }
                    if ((status & 0x0010) == 0x0010)
                    {
                        statusMsg.Add(locMan.GetString("GUI.CPBToneStatusIndication.DirectInput"));
                    }
                    if ((status & 0x0020) == 0x0020)
                    {
                        statusMsg.Add(locMan.GetString("GUI.CPBToneStatusIndication.FrequencyRange"));
                    }
                    // RMax errors are deluting
                    if ((status & 0x0040) == 0x0040)
                    {
                        statusMsg.Add(locMan.GetString("GUI.CPBToneStatusIndication.Min_MaxSpectrum"));
                    }
                    if ((status & 0x0080) == 0x0080)
                    {
                        statusMsg.Add(locMan.GetString("GUI.CPBToneStatusIndication.OutOfRangeISO"));
                    }
                    if ((status & 0x0100) == 0x0100)
                    {
                        statusMsg.Add(locMan.GetString("GUI.CPBToneStatusIndication.OutOfRangeDM"));
                    }
                    break;
            }

			return statusMsg;
		}

        //RT + BA Status Texts
        private ArrayList MeasStatusText(uint status, string head)
        {
            ILocalizationManager locMan = model.Localization;
            ArrayList statusMsg = new ArrayList(20);
            string baseString = "GUI.BuildingAcoustics.StatusTexts.";

            // Reverberation Time templates use their own key set; any other template, or none,
            // uses the Building Acoustics keys.
            if (model.TemplateModel != null && model.TemplateModel.TemplateTypeName == "RT")
            {
                baseString = "GUI.ReverberationTime.StatusTexts.";
            }

            // The first line is the head wrapped in dashes, for example "--Status--".
            head = "--" + head + "--";
            statusMsg.Add(head);
            uint selector = 1;

            // The selector is shifted before the test, so iteration i tests bit i. For example,
            // i=1 tests 0x2 and i=31 tests 0x80000000. Bit 0 is never tested, and bit 1 matches
            // but adds no line. A status of 0x0C adds the "ml" and "M" texts.
            for (int i = 1; i < 32; i++)
            {
                selector = selector << 1;

                if ((status & selector) > 0)
                {
                    switch (i)
                    {
                        case 1:
                            continue;
                        case 2:
                            statusMsg.Add(locMan.GetString(baseString + "ml"));
                            continue;
                        case 3:
                            statusMsg.Add(locMan.GetString(baseString + "M"));
                            continue;
                        case 4:
                            statusMsg.Add(locMan.GetString(baseString + "B"));
                            continue;
                        case 5:
                            statusMsg.Add(locMan.GetString(baseString + "bl"));
                            continue;
                        case 6:
                            statusMsg.Add(locMan.GetString(baseString + "U"));
                            continue;
                        case 7:
                            statusMsg.Add(locMan.GetString(baseString + "O"));
                            continue;
                        case 8:
                            statusMsg.Add(locMan.GetString(baseString + "C"));
                            continue;
                        case 9:
                            statusMsg.Add(locMan.GetString(baseString + "cl"));
                            continue;
                        case 10:
                            statusMsg.Add(locMan.GetString(baseString + "tilde"));
                            continue;
                        case 11:
                            statusMsg.Add(locMan.GetString(baseString + "sl"));
                            continue;
                        case 12:
                            statusMsg.Add(locMan.GetString(baseString + "asterix"));
                            continue;
                        case 13:
                            statusMsg.Add(locMan.GetString(baseString + "S"));
                            continue;
                        case 14:
                            statusMsg.Add(locMan.GetString(baseString + "G"));
                            continue;
                        case 15:
                            statusMsg.Add(locMan.GetString(baseString + "H"));
                            continue;
                        case 16:
                            statusMsg.Add(locMan.GetString(baseString + "V"));
                            continue;
                        case 17:
                            statusMsg.Add(locMan.GetString(baseString + "N"));
                            continue;
                        case 18:
                            statusMsg.Add(locMan.GetString(baseString + "yl"));
                            continue;
                        case 19:
                            statusMsg.Add(locMan.GetString(baseString + "tl"));
                            continue;
                        case 20:
                            statusMsg.Add(locMan.GetString(baseString + "Y"));
                            continue;
                        case 21:
                            statusMsg.Add(locMan.GetString(baseString + "T"));
                            continue;
                        case 22:
                            statusMsg.Add(locMan.GetString(baseString + "nl"));
                            continue;
                        case 23:
                            statusMsg.Add(locMan.GetString(baseString + "pl"));
                            continue;
                        case 24:
                            statusMsg.Add(locMan.GetString(baseString + "Z"));
                            continue;
                        case 25:
                            statusMsg.Add(locMan.GetString(baseString + "P"));
                            continue;
                        case 26:
                            statusMsg.Add(locMan.GetString(baseString + "F"));
                            continue;
                        case 27:
                            statusMsg.Add(locMan.GetString(baseString + "pct"));
                            continue;
                        case 28:
                            statusMsg.Add(locMan.GetString(baseString + "kl"));
                            continue;
                        case 29:
                            statusMsg.Add(locMan.GetString(baseString + "R"));
                            continue;
                        case 30:
                            statusMsg.Add(locMan.GetString(baseString + "dB"));
                            continue;
                        case 31:
                            statusMsg.Add(locMan.GetString(baseString + "RefCurveIncrement0_1DB"));
                            continue;
                        default:
                            continue;
                    }
                }
            }
            return statusMsg;
        }

        //Sound Intensity Status Texts
        private ArrayList MeasStatusText(ushort status, string head)
        {
            ILocalizationManager locMan = model.Localization;
            ArrayList statusMsg = new ArrayList(16);
            string baseString = "GUI.SoundIntensity.StatusTexts.";

            head = "--" + head + "--";
            statusMsg.Add(head);
            ushort selector = 1;

            // Here the shift happens in the increment, so i equals the bit index starting from 0.
            // Bits 7 and 12 have no case and add no line, so a status of 0x0081 adds only the "x"
            // text. The ushort cast is needed because shifting a ushort yields an int.
            for (int i = 0; i < 16; selector = (ushort)(selector << 1), i++)
            {
                if ((status & selector) > 0)
                {
                    switch (i)
                    {
                        case 0:
                            statusMsg.Add(locMan.GetString(baseString + "x"));
                            continue;
                        case 1:
                            statusMsg.Add(locMan.GetString(baseString + "D"));
                            continue;
                        case 2:
                            statusMsg.Add(locMan.GetString(baseString + "R"));
                            continue;
                        case 3:
                            statusMsg.Add(locMan.GetString(baseString + "E"));
                            continue;
                        case 4:
                            statusMsg.Add(locMan.GetString(baseString + "S"));
                            continue;
                        case 5:
                            statusMsg.Add(locMan.GetString(baseString + "U"));
                            continue;
                        case 6:
                            statusMsg.Add(locMan.GetString(baseString + "F"));
                            continue;
                        case 8:
                            statusMsg.Add(locMan.GetString(baseString + "V"));
                            continue;
                        case 9:
                            statusMsg.Add(locMan.GetString(baseString + "O"));
                            continue;
                        case 10:
                            statusMsg.Add(locMan.GetString(baseString + "C"));
                            continue;
                        case 11:
                            statusMsg.Add(locMan.GetString(baseString + "H"));
                            continue;
                        case 13:
                            statusMsg.Add(locMan.GetString(baseString + "T"));
                            continue;
                        case 14:
                            statusMsg.Add(locMan.GetString(baseString + "I"));
                            continue;
                        case 15:
                            statusMsg.Add(locMan.GetString(baseString + "N"));
                            continue;
                    }
                }
            }
            return statusMsg;
        }

		protected virtual void MeasStatusPanel_Closing(bool ok)
        {
            // Stops the element manager and detaches the handler before removing the modal
            // control, which reverses the order used when the panel is shown.
            form.measStatusActiveElementManager.Stop();
            form.MeasStatusPanel.Closing -= new OnClosing(MeasStatusPanel_Closing);
            form.RemoveModalControl(form.MeasStatusPanel);
        }

        /// <summary>
        /// Treats the string itself as XML content, not as a file path, and copies each char into
        /// one byte.
        /// </summary>
        protected BKXmlTextReader GetXmlReader(string xmlFile)
        {
            byte[] skin = new byte[xmlFile.Length];

            int curPos;
            int maxPos;
			for (curPos = xmlFile.Length, maxPos = 0; maxPos < curPos; maxPos++)
            {
                skin[maxPos] = (byte)xmlFile[maxPos];
            }

            MemoryStream skinXmlMemoryStream = new MemoryStream(skin.Length);
            skinXmlMemoryStream.Write(skin, 0, skin.Length);
            // The position is reset to 0 so the reader starts at the beginning of the stream and
            // not after the written bytes.
            skinXmlMemoryStream.Position=0;
			return new BKXmlTextReader(skinXmlMemoryStream);
		}

		/// <summary>
		/// The licence counts as available only on a real instrument (InstrumentType not None), and
		/// only if every listed licence without "|" is valid for its major version. An entry
		/// containing "|" lists alternatives, at least one of which must be valid.
		/// </summary>
		protected virtual bool IsToneAssessmentLicenseAvailable()
		{
			bool IsToneAssessmentLicenseAvailable = true;
			IPersistentDataResourceManagement data = model.PersistentData.ResourceManagement;

			string[] licences = new string[]{"BZ7231"}; //OPTIONSTONEASSESS
            int licLen = licences.Length;

            string[] physLicences;
            string[] physVersions;

            string[] license;
            string[] version;

            string currentLicense = "";

            physLicences = new string[licLen];
            physVersions = new string[licLen];

            license = new string[licLen];
            version = new string[licLen];

            int physIndex = 0;
            int licIndex = 0;

            for (int j = 0; j < licLen; j++)
            {
                // loop through all supported licences, according to the board name(!)
                currentLicense = licences[j];
                string[] eachPart = currentLicense.Split(new char[]{'|'});
                if (eachPart.Length == 1)
                {
                    physLicences[physIndex] = currentLicense;
                    // The version is taken from VersionInformation, because the controller from the physical MCA is not initialized in case of a UA
                    physVersions[physIndex++] = (string)model.VersionInformation[currentLicense];
                }
                else
                {
                    for (int k = 0; k < eachPart.Length && licIndex < license.Length; k++)
                    {
                        license[licIndex] = eachPart[k];
						version[licIndex++] = (string)model.VersionInformation[eachPart[k]];
                    }
                }
            }

            if (model.InstrumentType != InstrumentTypes.TypeUnknown)
            {
                for (int i = 0; i < physIndex; i++)
                {
                    // Only the major version is checked: "3.2" is cut at its first dot and checked
                    // as 3. The version string must contain a dot.
                    if (physLicences[i] == "BZ7231")
                    {
                        // The version number does not support compare between different digits (therefore cut after the "." and cast value)
						IsToneAssessmentLicenseAvailable &= data.Valid(physLicences[i], Int32.Parse(physVersions[i].Substring(0, physVersions[i].IndexOf("."))));
                    }
                }
            }
            else
            {
                // Without an instrument type the result stays false, because the alternatives
                // below are combined with it by AND.
                IsToneAssessmentLicenseAvailable = false;
            }

            if (licIndex > 0)
            {
                bool hasLicense = false;
                for (int i = 0; i < licIndex; i++)
                {
                    // The version number does not support compare between different digits (therefore cut after the "." and cast value)
                    hasLicense |= data.Valid(license[i], Int32.Parse(version[i].Substring(0, version[i].IndexOf("."))));
                }
                // At least one alternative must be valid, and that result is ANDed with the result
                // above.
                IsToneAssessmentLicenseAvailable &= hasLicense;
            }
			return IsToneAssessmentLicenseAvailable;
		}

        /// <summary>
        /// location is "column,row" in grid cells and is parsed culture-invariantly. The pixel
        /// position is relative to parent, which must be a CppControl. For example, column 5, row 3
        /// under a parent at column 2, row 1 gives (3 × ColumnWidth, 2 × LineHeight).
        /// </summary>
        protected void ParseLocation(string location, CppControl control, object parent)
        {
            string[] locations = location.Split(new char[] { ',' });
            int column = int.Parse(locations[0], CultureInfo.InvariantCulture);
            int row = int.Parse(locations[1], CultureInfo.InvariantCulture);
            control.Column = column;
            control.Row = row;
            control.Location = new Point(CppControlStyle.ColumnWidth * (column - ((CppControl)parent).Column), CppControlStyle.LineHeight * (row - ((CppControl)parent).Row));
        }

		protected void ParseRange(string range, CppCompositeControl control)
		{
			string[] ranges = range.Split(new char[]{','});
			// Whole-number bounds are stored in hundredths, so "-10,20" gives -1000 and 2000.
			// Bounds must stay within -327 to 327, because otherwise the product does not fit a
			// short.
			short min = (short)(100 * Int16.Parse(ranges[0]));
			short max = (short)(100 * Int16.Parse(ranges[1]));

			control.YMinValue = min;
			control.YMaxValue = max;
		}
		#endregion Protected functions
	}	
}
