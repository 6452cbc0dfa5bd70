/*
 * Shows a device-upgrade page that holds one view, whose button starts or stops an upgrade and
 * whose panels display its progress. The page controller builds that view in its constructor and
 * hooks its own Enter and Exit handlers, which connect the page, set up the title and tab panels
 * and pass OnEnter and OnExit to the current view. The view builds its panels by parsing an
 * embedded XML layout into child controllers, and its Connect, Disconnect, ReConnect and DeConnect
 * calls are passed on to those children. Clicking the button reads a boolean parameter, sends
 * UpgradeStart or UpgradeStop through the dispatcher and flips that parameter, and UpdateValue
 * sets the button label from the same parameter.
 */
using System;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Summary description for UpgradePageController.
	/// </summary>
	public class UpgradePageController : Application.PageController
	{
    public UpgradePageController(IModel model, DynamicForm parent, System.Collections.ArrayList parameterGroups) : base(model, parent)
		{
      this.parameterGroups = parameterGroups;

      // currentView indexes viewList, which gets exactly one entry below, so 0 is the only valid
      // value for the Enter and Exit handlers' lookups.
      currentView = 0;
      UpgradeViewController upgradeViewController = new UpgradeViewController(model,parent,parameterGroups);
      viewList.Add(upgradeViewController);
      ((UpgradeViewController)viewList[0]).Name = model.Localization.GetString("GUI.Upgrade.LocalTitle");

      // The constructor subscribes these handlers and Dispose removes them, so each controller
      // instance must be disposed to drop the subscriptions.
      Enter += new Application.PageController.EnterPageHandler(EnterUpgradePage);
      Exit += new System.EventHandler(ExitUpgradePage);

      LocalTitle = "GUI.Upgrade.LocalTitle";
      
      ConnectToLocalization();
      // The page itself watches no parameters, so both arrays are empty; the view declares its
      // own.
      int parameterCount = 0;
      parameterNames = new string[parameterCount];
      parameters = new IParameter[parameterCount];

      Controller.pageName = "";
		}
		#region dispose
		protected override void Dispose( bool disposing )
		{
			if (!disposed)
			{
				try
				{
					lock( this )
					{
						if( disposing )
						{
						  // This removes the tab-panel subscription that EnterUpgradePage adds, in
						  // case the page is disposed while it is still entered.
						  form.ViewTabPanel.Selected -= new Presentation.CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
							Enter -= new Application.PageController.EnterPageHandler(EnterUpgradePage);
							Exit -= new System.EventHandler(ExitUpgradePage);
							cppControls.Clear();
						}
					}
				}
				finally
				{
					// Base disposal runs in finally, so it still happens if removing a handler or
					// clearing the controls throws.
					base.Dispose( disposing );
				}
			}
		}
		#endregion dispose
		#region Parse
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
		}
    public System.Collections.ArrayList ViewList
    {
      get {return (this.viewList);}
    }
		#endregion

		#region EnterLeave
      private void EnterUpgradePage(object sender, Application.PageEnterArgs e)
      {
        // The handler is removed before it is added again below, so entering the page several
        // times never leaves it subscribed more than once.
        form.ViewTabPanel.Selected -= new Presentation.CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
        // Connect runs only when the page is not reached as a back page.
        if (!e.BackPage)
        {
          Connect();
        }
        // The two false arguments are passed on entry to this page; what each flag controls is not
        // shown here.
        form.TitlePanel.ChangeApplicationPossible(false, false);
        UpdateViewTabs(false);
        form.ViewTabPanel.Selected += new Presentation.CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
        form.TitlePanel.TitleText = model.Localization.GetString("GUI.Upgrade.LocalTitle");
        form.ViewTabPanel.Visible = true;
        form.ViewTabPanel.SelectedIndex = currentView;
        ((UpgradeViewController)viewList[currentView]).OnEnter();
      }
      private void ExitUpgradePage(object sender, EventArgs e)
      {
        // The tab handler is removed before the view's OnExit and the page's Disconnect run.
        form.ViewTabPanel.Selected -= new Presentation.CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
        ((UpgradeViewController)viewList[currentView]).OnExit();
        Disconnect();
      }
		#endregion EnterLeave

		#region Serialize
    public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
    {
    }
		#endregion Serialize
	}

  #region UpgradeViewController
  public class UpgradeViewController : ViewController
  {
    private CppLabel checkUpgradeButton;

		#region XML
    private string xmlGroups()
    {
      string xmlString;
	    // Two value panels on rows 4 and 5 and a setup panel on row 7; during construction
	    // ParseElement turns each element into a child controller.
	    xmlString = 
        @"
              <Upgrade>
                <ValuePanel>
                  <Location>0,4</Location>
                  <Size>Normal</Size>
                  <Parameter>UpgradeProgress</Parameter>
                </ValuePanel>
                <ValuePanel>
                  <Location>0,5</Location>
                  <Size>Normal</Size>
                  <Parameter>UpgradeMessage</Parameter>
                </ValuePanel>
                <SetupPanel>
                  <Location>0,7</Location>
                  <Size>Normal</Size>
                  <Parameter>UpgradeServer</Parameter>
                </SetupPanel>
               </Upgrade>
               ";
      return xmlString;
    }
    #endregion XML

    #region UpgradeViewController
    public UpgradeViewController(IModel model, DynamicForm parent, System.Collections.ArrayList parameterGroups) : base( model, parent)
    {
      LocalName = "GUI.Upgrade.LocalTitle";
      this.parameterGroups = parameterGroups;

      // The view panel is 280 high and spans the full width of the parent form.
      theViewPanel.HeightWidth(280,parent.Width);
      theViewPanel.Location = new System.Drawing.Point(0,0);
      theViewPanel.Row = 0;
      theViewPanel.Column = 0;

      // The button is a CppLabel styled as a button: every border is drawn, it can become active,
      // and Click toggles the upgrade.
      checkUpgradeButton = new CppLabel(theViewPanel);
      theViewPanel.CppControls.Add(checkUpgradeButton as CppControl);
      checkUpgradeButton.Text = model.Localization.GetString("GUI.Upgrade.UpgradeStart");
      checkUpgradeButton.Row = 2;
      checkUpgradeButton.Column = 0;
      checkUpgradeButton.HeightWidth(20,140);
      checkUpgradeButton.Location = new System.Drawing.Point(50,40);
      checkUpgradeButton.Border = (BorderStyle.BorderBottom | BorderStyle.BorderAll | 
                                                              BorderStyle.BorderRight | BorderStyle.BorderLeft | BorderStyle.BorderTop);
      checkUpgradeButton.ElementClass = ElementClass.Button;
      checkUpgradeButton.ActivePossible = true;
      checkUpgradeButton.TextAlign = Presentation.CppTextAlign.MiddleCenter;
      checkUpgradeButton.Click += new EventHandler(CheckUpgradeButton_Click);

      // Each listed instrument type gets its own help topic; any other type leaves LocalHelp at
      // its inherited value.
      switch (model.InstrumentType)
      {
          case InstrumentTypes.Type2270:
            this.LocalHelp = "Help2270.Upgrade";
          break;
          case InstrumentTypes.Type2250:
            this.LocalHelp = "Help.Upgrade";
          break;
          case InstrumentTypes.Type2250Light:
            this.LocalHelp = "HelpLight.Upgrade";
          break;
          case InstrumentTypes.Type2250MatronLight:
            this.LocalHelp = "HelpMatronLight.Upgrade";
          break;
          default:
          break;
      }

      // Read moves onto the root element before ParseObject walks the children of "Upgrade"; the
      // controllers list is empty until this step has run.
      BKXmlTextReader xmlReader = GetXmlReader(xmlGroups());
      xmlReader.Read();
      ParseObject(xmlReader,"Upgrade");

      InitActiveElementManager();
      // Focus is first forced onto the title label, not onto the upgrade button.
      activeElementManager.ForceActive(form.TitlePanel.TitleLabel as CppControl);

      // One parameter, named UpgradeState, is declared here; the click and update handlers read
      // parameters[0], so that slot must hold a parameter before either of them runs.
      int count = 1;
      parameterNames = new string[count];
      parameters = new IParameter[count];
      parameterNames[0] = "UpgradeState";
      Controller.viewName = "";
      }
    #endregion  UpgradeViewController
		#region Properties
		public override bool Visible
		{
      get {return base.Visible;}
      // The setter stores the flag and also shows or hides the view panel, so both stay in step.
      set 
      { 
        this.visible = value;
        this.theViewPanel.Visible = value;
      }
    }
		#endregion
		#region Connect
    /// <summary>
    /// The base connects first and the children after; Disconnect reverses this, with the children
    /// first and the base last.
    /// </summary>
    public override void Connect()
    {
      base.Connect ();
      int count = controllers.Count;
      for (int i = 0; i < count; i++)
      {
        ((Controller)controllers[i]).Connect();
      }
	  }
    public override void Disconnect()
    {
      int count = controllers.Count;
      for (int i = 0; i < count; i++)
      {
        ((Controller)controllers[i]).Disconnect();
      }
      base.Disconnect ();
    }
    /// <summary>
    /// ReConnect and DeConnect touch only the child controllers, not the base; OnEnter and OnExit
    /// call them.
    /// </summary>
    public override void ReConnect ()
    {
      int count = controllers.Count;
      for (int i = 0; i < count; i++)
      {
        ((Controller)controllers[i]).ReConnect();
      }
    }
    public override void DeConnect ()
    {
      int count = controllers.Count;
      for (int i = 0; i < count; i++)
      {
        ((Controller)controllers[i]).DeConnect();
      }
    }
    #endregion Connect

		#region Dispose
		protected override void Dispose( bool disposing )
		{
			if (!disposed)
			{
				try
				{
					lock( this )
					{
						if( disposing )
						{
							//Controller en subcontrollers dispose
              checkUpgradeButton.Click -= new EventHandler(CheckUpgradeButton_Click);

              // Each child controller built while parsing is disposed together with the view.
              cppControls.Clear();
              int count = controllers.Count;
              for (int i = 0; i < count; i++)
              {
                ((Controller)controllers[i]).Dispose();
              }
						}
					}
				}
				finally
				{
					base.Dispose( disposing );
				}
			}
		}
		#endregion Dispose

		#region Enter Leave
    public override void OnEnter ()
    {
      base.OnEnter ();
      ReConnect ();
    }
    public override void OnExit ()
    {
      base.OnExit ();
      DeConnect ();
    }
		#endregion Enter Leave

		#region Connect/De-Connect
		/// <summary>
		/// With the state false, a click sends UpgradeStart and sets it to true; the next click
		/// sends UpgradeStop and sets it back to false. The label text is not changed here; that
		/// happens only in UpdateValue.
		/// </summary>
		private void CheckUpgradeButton_Click(object sender, EventArgs e)
		{
      CppLabel iconLabel = (CppLabel) sender;
      iconLabel.IsActive = true;
      bool set = parameters[0].ValueBoolean;
      if (!set)
      {
        form.Dispatcher.PutCommand("UpgradeStart");
        parameters[0].Value = true;
      }
      else
      {
        form.Dispatcher.PutCommand("UpgradeStop");
        parameters[0].Value = false;
      }
    }
		#endregion Connect/De-Connect

		#region Update
    /// <summary>
    /// The index is ignored: the label always follows parameters[0], with true showing the stop
    /// text and false the start text.
    /// </summary>
    public override void UpdateValue (int index)
    {
      bool set = parameters[0].ValueBoolean;
      if (!set)
      {
        checkUpgradeButton.Text = model.Localization.GetString("GUI.Upgrade.UpgradeStart");
      }
      else
      {
        checkUpgradeButton.Text = model.Localization.GetString("GUI.Upgrade.UpgradeStop");
      }
    }
		#endregion Update

		#region Parse
    /// <summary>
    /// Unknown tags are discarded; the final true argument is passed only to value panels.
    /// </summary>
    protected override void ParseElement(BKXmlTextReader xmlReader)
    {
      string tag = xmlReader.Name;

      switch( tag )
      {
          case "LocalName":
            LocalName = ParseNode(xmlReader);
          break;
          case "Name":
            Name = ParseNode(xmlReader);
          break;
          case "ValuePanel":
						controllers.Add(new ValuePanelController(model, theViewPanel, form, parameterGroups,selectionCollections, 
                                                     xmlReader,true));
            break;
          case "SetupPanel":
						controllers.Add(new SetupPanelController(model, theViewPanel, form, parameterGroups, xmlReader));
            break;

          default:
            DiscardTag(xmlReader,tag);
          break;
      }
    }
		#endregion Parse

		#region Serialize
    /// <summary>
    /// Serializing writes nothing, just as the page's own ParseElement reads nothing.
    /// </summary>
    public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
    {
    }
		#endregion Serialize

		#region Localization
    /// <summary>
    /// Localization is handed straight to the base and its result returned.
    /// </summary>
    public override bool Localize(ILocalizationManager lm, System.Reflection.Assembly assembly, string contextName, string componentName)
    {
      return base.Localize (lm,assembly,contextName,componentName);
    }
    #endregion Localization
  }
  #endregion UpgradeViewController
}
