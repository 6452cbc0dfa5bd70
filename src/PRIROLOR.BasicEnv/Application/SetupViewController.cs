/*
 * Builds a setup page as a tree view whose nodes and leaves show setup parameters, either read
 * from an XML "View" description or added at run time, and lets the user edit them by clicking
 * leaves. SetupViewController parses the view into SetupNode objects, and each SetupNode parses
 * its children into ParameterGroup and ParameterConfiguration controllers. Those controllers add
 * leaves to the shared tree view and remember a node index and a leaf offset so they can address
 * their leaves later. Leaf clicks return through treeView_LeafClick, which offers the click to a
 * SetupPageController first and then opens an editor, runs a command or shows a
 * parameter-selection drop-down. Run-time leaf changes detach a node's leaves, edit the detached
 * list and reattach them, so leaf counts and offsets stay in step with the tree. Each class writes
 * itself back to the same XML shape with BKXmlSerialize.
 */
#region using

using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;

using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.Win32;
using PRIROLOR.BasicEnv.Calculations;

#endregion

namespace PRIROLOR.BasicEnv.Application
{
  /// <summary>
  /// Summary description for SetupView.
  /// </summary>
  public class SetupViewController : ViewController
  {
    /// <summary>The local tree view.</summary>
    protected CppTreeView2 treeView;
    /// <summary>The current selected parameter.</summary>
    private IParameter parameter;
    /// <summary>
    /// Holds the SetupNode objects in the same order as the tree view's nodes. A node's position in
    /// this list is its tree node index, which is why RemoveNode removes the same index from both
    /// and then renumbers the nodes that follow.
    /// </summary>
    private ArrayList nodes = new ArrayList();

    /// <summary>
    /// Next node index handed to a new SetupNode. It is incremented on every add and decremented in
    /// RemoveNode, so it equals nodes.Count as long as only these methods change the list.
    /// </summary>
    private int nodeIndex;

    /// <summary>
    /// When excludeFullView is true, ParseElement stops taking view content once the parsed view
    /// Name equals fullViewName.
    /// </summary>
    private bool excludeFullView;
    private string fullViewName = "";

    /// <summary>
    /// Once set during parsing, every later LocalName, Name, help and Node element of the view is
    /// ignored. Nothing in this class resets it, so it lasts for the rest of this controller's
    /// parse.
    /// </summary>
    private bool skipThis;

    /// <summary>The page controller for the view.</summary>
    protected PageController pageController;

    /// <summary>
    /// The selection group of the last clicked selection leaf. SelectedItem reads its
    /// parameterName, so a selection leaf must have been clicked before a drop-down choice is
    /// confirmed.
    /// </summary>
    private SelectionGroup m_group;
    /// <summary>
    /// The direction chosen in the first doubling dialog. It is kept so that SecondAnswer can send
    /// it with the "DoubleExisting" command after the user confirms.
    /// </summary>
    private DoubleWhat doubleNoOf;

    /// <summary>
    /// Native entry point from CoreDll.dll, called when the ScreenCalibration command leaf is
    /// clicked. SetLastError lets the Win32 error code be read through Marshal.GetLastWin32Error
    /// after the call.
    /// </summary>
    [DllImport("CoreDll.dll", SetLastError=true)]
    public static extern IntPtr TouchCalibrate();

    /// <summary>Create view controller.</summary>
    public SetupViewController(IModel model, DynamicForm parent, ArrayList parameterGroups, ArrayList selectionCollections,
      BKXmlTextReader xmlReader, bool excludeFullView, string fullViewName, PageController pageController) : base(model, parent)
    {
      // The shared lists are stored before parsing because every SetupNode created during
      // ParseObject receives them and passes them on to its groups.
      this.parameterGroups = parameterGroups;
      this.selectionCollections = selectionCollections;
      this.excludeFullView = excludeFullView;
      this.fullViewName = fullViewName;
      this.pageController = pageController;
      // The View Panel 'is the view' as far as the Parameter Controller is concerned
      theViewPanel.Width = 240;
      // A single tree view fills the panel instead of tabbed pages.
      this.TabbedView = false;
      // Add a treeview
      treeView = new CppTreeView2(theViewPanel);
      theViewPanel.Location = new Point(0, 20);  // 20 pixels for title text
      treeView.Row = 1;
      theViewPanel.CppControls.Add(treeView);
      // The tree is 15 pixels narrower than the panel and starts with zero height. The second
      // constructor subtracts the same 15 pixels only when scrolling is on.
      treeView.Size = new Size(theViewPanel.Width - 15, 0);
      treeView.Location = new Point(0, 0);
      treeView.Column = 0;
      treeView.ElementClass = ElementClass.TreeView;
      // Every leaf click in the tree goes through treeView_LeafClick. Dispose removes this handler
      // again.
      treeView.LeafClick +=new EventHandler(treeView_LeafClick);
      // Parse xml-schema
      if (xmlReader != null)
      { 
        // ParseObject calls ParseElement for each child up to the end of "View". The tree view
        // must already exist at this point because each parsed SetupNode adds its node and leaves
        // to it.
        ParseObject(xmlReader, "View");
      }
      // Scrolling input for this view is sent to the tree.
      this.Scrollable = treeView;

      // Focus starts on the title panel's Return button rather than on a leaf.
      this.InitActiveElementManager();
      activeElementManager.SetActive(form.TitlePanel.ReturnButton);
      // Reset View Name
      Controller.viewName = "";
      // End add a treeview
    }

    /// <summary>
    /// Variant used to place the tree at a given screen row. It has no selection collections and
    /// never excludes a full view, and the caller decides whether the tree scrolls.
    /// </summary>
    public SetupViewController(IModel model, DynamicForm parent, ArrayList parameterGroups,
                               BKXmlTextReader xmlReader, PageController pageController, int row, bool scroll) : base(model, parent)
    {
      this.parameterGroups = parameterGroups;
      this.selectionCollections = null;
      this.excludeFullView = false;
      this.fullViewName = "";
      this.pageController = pageController;

      // The panel's position and height follow from the row. For example, with row 2 the panel
      // starts 2 line heights down and is (NoOfLines - 3) lines tall, leaving 2 lines above it and
      // 1 line below it.
      theViewPanel.Location = new Point(0, row * CppControlStyle.LineHeight );
      theViewPanel.Size = new Size(240, (CppControlStyle.NoOfLines - row - 1)*CppControlStyle.LineHeight);
      this.TabbedView = false;
      // Add a treeview
      treeView = new CppTreeView2(theViewPanel);
      theViewPanel.CppControls.Add(treeView);
      treeView.Row = row;
      treeView.Column = 0;
      // When scroll is false the tree takes the full panel width, because no space has to be kept
      // for scrolling.
      treeView.Size = new Size(theViewPanel.Width - (scroll ? 15 : 0), 0);
      treeView.Location = new Point(0, 0);
      treeView.ElementClass = ElementClass.TreeView;
      treeView.LeafClick += new EventHandler(treeView_LeafClick);
      // Parse xml-schema
      if (xmlReader != null)
      {
        ParseObject(xmlReader, "View");
      }
      // Without scrolling no scrollable control is registered, so scroll input is not passed to
      // the tree.
      this.Scrollable = scroll ? treeView : null;

      this.InitActiveElementManager();
      activeElementManager.SetActive(form.TitlePanel.ReturnButton);
      // Reset View Name
      Controller.viewName = "";
      // End add a treeview
    }
    /// <summary>The internal nodes of this controller.</summary>
    public ArrayList Nodes
    {
      // Returns the list object itself, so callers see later changes and any change they make
      // affects this controller.
      get { return nodes; }
    }

    /// <summary>
    /// The disposed flag stops a second disposal. The tree handler is removed before the tree is
    /// disposed. Each node is disposed and its slot cleared, and base.Dispose runs in finally so
    /// the base cleanup still happens if a node's Dispose throws.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (!disposed)
      {
        try
        {
          lock (this)
          {
            if (disposing)
            {
              treeView.LeafClick -= new EventHandler(treeView_LeafClick);
              treeView.Dispose();
              cppControls.Clear();
              // The count is read once into i before the loop. Entries are nulled and disposed in
              // place, and the list is cleared afterwards.
              for (int i = nodes.Count, j = 0; j < i; j++)
              {
                ((SetupNode)nodes[j]).Dispose();
                nodes[j] = null;
              }
              nodes.Clear();
            }
          }
        }
        finally
        {
          base.Dispose(disposing);
        }
      }
    }
    /// <summary>The tree view of this controller.</summary>
    public CppTreeView2 TreeView
    {
      get { return treeView; }
    }

    /// <summary>Make the specified parameter's 'leaf' visible if available in the tree view.</summary>
    /// <param name="parameter">The parameter.</param>
    public void SetParameterActive(IParameter parameter)
    {
      // nodeIndex counts the nodes searched so far. leafIndex ends as the parameter's position in
      // its group's collection. For example, if node 1 holds a group {A, B, C}, searching for C
      // gives nodeIndex 1 and leafIndex 2.
      int nodeIndex = 0;
      int leafIndex = 0;      // The leaf position in the 'active' parameters collection (typically param.collection or param.configGroup.parameters)
      int activeLeafIndex = 0;// The number of enabled leaves before the parameter
      bool foundIt = false;

      // Find the nodeIndex and leafIndex for the specified parameter
      foreach (SetupNode node in nodes)
      {
        // Only the first item of each node is searched, and only when it is a ParameterGroup. A
        // parameter that sits in a later group or in a configuration is not found.
        ParameterGroup paramGroup = node.nodeItems[0] as ParameterGroup;
        if (paramGroup != null)
        {
          activeLeafIndex = 0;
          for (leafIndex = 0; leafIndex < paramGroup.collection.Count; leafIndex++)
          {
            if (paramGroup.collection[leafIndex] == parameter)
            {
              foundIt = true;
              break;
            }
            else if (paramGroup.collection[leafIndex].Enabled)
            {
              activeLeafIndex++;
            }
          }
        }
        // nodeIndex is advanced only after a miss, so on a hit it equals the matching node's
        // position in nodes.
        if (foundIt) break;
        nodeIndex++;
      }

      // Activate the leaf if the parameter was found
      this.activeElementManager.SetActive(this.form.TitlePanel.ReturnButton);
      if (foundIt)
      {
        // All nodes are collapsed, the found node is expanded, and its leaf is activated.
        // leafIndex matches the leaf position because the first group of a node starts at leaf
        // offset 0.
        TreeView.CollapseAll();
        TreeView.Expand(nodeIndex);
        TreeView.LeafActive(nodeIndex, leafIndex);
      }
    }

    /// <summary>
    /// Handles a leaf click in a fixed order: the page controller first, then disabled leaves, then
    /// the leaf's user object. That object is a parameter for group leaves, a Commands value for
    /// command leaves, or a SelectionGroup for configuration leaves.
    /// </summary>
    protected virtual void treeView_LeafClick(object sender, EventArgs e)
    {
      // The tree raises LeafClick with LeafClickEventArgs, which carries the clicked line, the
      // leaf's user object and the user object of its node.
      CppTreeView2.LeafClickEventArgs treeE = (CppTreeView2.LeafClickEventArgs)e;
      // A SetupPageController gets the first chance at the click. If its ParameterClick returns
      // true, the click is fully handled. Because this check comes first, the page controller also
      // sees clicks on disabled leaves.
      if (pageController is SetupPageController
        && ((SetupPageController)pageController).ParameterClick(this, treeE.UserObject, (SetupNode)treeE.NodeUserObject))
      {
        return;
      }
      if (treeE.disabledLeaf) return;
      if (treeE.UserObject is IParameter)
      {
        // The parameter is stored in a field because HandleSetupParameter, and later FirstAnswer,
        // read it from there rather than from the event args. It must therefore be set before
        // CheckForMessageBox runs.
        parameter = (IParameter)treeE.UserObject;
        // Parameters that are not active open no editor.
        if (!parameter.Active) return;
        CheckForMessageBox(parameter, treeView, treeE);
      }
      else if (treeE.UserObject is Commands)
      {
        Commands cmd = (Commands)treeE.UserObject;

        switch (cmd)
        {
          case Commands.ScreenCalibration:
            // After the native calibration call, HKEY_LOCAL_MACHINE is flushed so that pending
            // registry writes under it are committed to the registry store.
            TouchCalibrate();
            Registry.RegFlushKey(Registry.HKEY_LOCAL_MACHINE);
            break;
          default:
            // We should never reach this
            break;
        }
      }
      else if (treeE.UserObject is SelectionGroup) // Selection group
      {
        int map = treeE.Line - treeView.Scroll;
        m_group = (SelectionGroup)treeE.UserObject;
        ParameterSelection selectionCollection = m_group.selection;
        // With a matching selection, the drop-down lists the selection's collection, shows groups
        // and hides date/time parameters. The "none" choice is turned off only for
        // "BroadbandLoggingParameter1".
        if (m_group.selection != null) // The selectionCollection exist
        {
          showGroups = true;
          filterOutDateTimesInSelectionGroups = true;
          availableParameters = selectionCollection.collection;
          // p is the parameter this leaf configures. Its ValueString names the parameter that is
          // currently chosen, which is looked up and passed in as the preselected entry.
          IParameter p = GetParameter(m_group.parameterName);
          if (m_group.parameterName == "BroadbandLoggingParameter1")
          {
            allowNoneParameter = false;
          }
          else
          {
            allowNoneParameter = true;
          }
          ShowParameters(new Point(2, treeView.GlobalLocation.Y + CppControlStyle.LineHeight * map), 80, GetParameter(p.ValueString));
        }
        else
        {
          // Without a selection, the drop-down lists the configuration's own collection without
          // groups, and "none" is always allowed.
          showGroups = false;
          availableParameters = (UserInterfaceParameterCollection)m_group.parameterCollection;
          allowNoneParameter = true;
          IParameter p = GetParameter(m_group.parameterName);
          ShowParameters(new Point(2, treeView.GlobalLocation.Y + CppControlStyle.LineHeight * map), 80, GetParameter(p.ValueString));
        }
      
      }
    }


    //===========================================================
    // Check for specific parameters to display message boxes.
    //===========================================================
    private void CheckForMessageBox(IParameter parameter, CppTreeView2 treeView, CppTreeView2.LeafClickEventArgs treeE)
    {
      // For Rows, Columns or DoubleNoOf under the ISO9614_2 standard, the normal editor is
      // replaced by a chain of confirmation dialogs. In every other case HandleSetupParameter
      // opens the editor directly.
      bool handleByDefault = true;
      string name = parameter.Name;
      if (name == "Rows" || name == "Columns" || name == "DoubleNoOf")
      {
        if ((SIStandard)model.SetupParameters["Standard"].Value == SIStandard.ISO9614_2)
        {
          handleByDefault = false;
          // The click context is kept in fields because the dialog answer arrives later through
          // the FirstAnswer callback, which uses the context and then clears it.
          treeV = treeView;
          args  = treeE;
          string s = model.Localization.GetString("GUI.SI.DoubleExisting1");
          bool doubleRows =  DoubleWhat.Rows   == (DoubleWhat)model.SetupParameters["DoubleNoOf"].Value;
          // Box 0 starts checked. Box 1 is checked when DoubleNoOf is Rows and box 2 when it is
          // not, so exactly one of the two later boxes starts checked.
          bool[] boxes = new bool[] {  true,  
                                        doubleRows,
                                        ! doubleRows};
          ShowSetupMsgBox(s, boxes, new MessageBoxClass.OnChkBoxAnswered(this.FirstAnswer));
        }
      }
      if (handleByDefault)
      {
        HandleSetupParameter(treeView, treeE);
      }
    }

    /// <summary>
    /// These fields carry the click context from CheckForMessageBox to FirstAnswer. They are set to
    /// null on every path through FirstAnswer.
    /// </summary>
    private CppTreeView2 treeV;
    private CppTreeView2.LeafClickEventArgs args;

    /// <summary>
    /// Only an Ok answer does anything; any other answer just clears the saved context. If box 0 is
    /// unchecked, the normal editor opens for the saved click.
    /// </summary>
    private void FirstAnswer(PopUpAnswer theAnswer, bool[] checkBoxes)
    {
      switch (theAnswer)
      {
        case PopUpAnswer.Ok:
        {
          if (! checkBoxes[0])
          {
            HandleSetupParameter(treeV, args);
            treeV = null;
            args = null;
            return;
          }

          int i = 0;
          int boxes = checkBoxes.Length;
          // This finds the first checked box after box 0. With boxes {true, false, true} it
          // stops at 2, which selects SurfaceNo; if neither later box is checked, i equals Length
          // and nothing happens.
          while (++i < boxes)
          {
            if (checkBoxes[i])
            {
              break;
            }
          }

          // Box 1 selects Rows and box 2 selects Columns. If neither box is checked, the doubling
          // flow ends here.
          if (i < boxes)
          {
            doubleNoOf = (i == 1) ? DoubleWhat.Rows : DoubleWhat.Columns;
            int rows  = model.SetupParameters["Rows"].ValueInt32;
            int cols  = model.SetupParameters["Columns"].ValueInt32;
            int surfn = model.SetupParameters["SurfaceNumber"].ValueInt32;
            // For an odd SurfaceNumber, the stored size is first doubled along the current
            // DoubleNoOf direction. For example, rows 3, cols 4, SurfaceNumber 1 and DoubleNoOf
            // Columns give cols 8.
            if (surfn % 2 != 0)
            {
              if (DoubleWhat.Columns == (DoubleWhat)model.SetupParameters["DoubleNoOf"].Value)
              {
                cols *= 2;
              }
              else
              {
                rows *= 2;
              }
            }
            // Doubling in the chosen direction may not take the count above 14. For example, cols
            // 8 becomes 16, which is above 14, so a warning is shown and the flow ends with the
            // context cleared.
            if (DoubleWhat.Columns == doubleNoOf)
            {
              if (cols * 2 > 14)
              {
                string mess = model.Localization.GetString("GUI.Warning.TooManyCols");
                base.ShowMessageBox(mess, PopUpSeverity.Warning);
                treeV = null;
                args = null;
                return;
              }
            }
            else
            {
              if (rows * 2 > 14)
              {
                string mess = model.Localization.GetString("GUI.Warning.TooManyRows");
                base.ShowMessageBox(mess, PopUpSeverity.Warning);
                treeV = null;
                args = null;
                return;
              }
            }
            // rows2 and cols2 are the sizes after doubling, shown next to the current ones. For
            // example, rows 3 and cols 4 doubled by Rows give 6 rows and 4 columns.
            int rows2;
            int cols2;
            if (DoubleWhat.Columns == doubleNoOf)
            {
              rows2 = rows;
              cols2 = cols * 2;
            }
            else
            {
              rows2 = rows * 2;
              cols2 = cols;
            }

            // The confirmation text is assembled from localized strings and lists both the current
            // and the doubled dimensions.
            string s = model.Localization.GetString("GUI.SI.DoubleExisting2") + "\n\n";
            s += model.Localization.GetString("GUI.SI.NewDimensions") + ":\n";
            s += "Surf.N/2: " + rows.ToString() + " " + model.Localization.GetString("GUI.SI.Rows");
            s += ", "  + cols.ToString()  + " " + model.Localization.GetString("GUI.SI.Cols") + "\n";
            s += "Surf.N:   " + rows2.ToString() + " " + model.Localization.GetString("GUI.SI.Rows");
            s += ", "  + cols2.ToString()  + " " + model.Localization.GetString("GUI.SI.Cols") + "\n\n";
            s += model.Localization.GetString("GUI.SI.DoContinue") + "?";
            // SecondAnswer needs only doubleNoOf, so clearing the click context right after this
            // call, at the end of the method, does not affect it.
            ShowMessageBox(s, PopUpButtons.YesAndNo, PopUpSeverity.Warning, new MessageBoxClass.OnAnswered(SecondAnswer));

          }
          break;
        }
      }
      // Reached after any answer other than Ok and after the Yes/No dialog has been shown; the
      // saved click context is no longer needed.
      treeV = null;
      args = null;
    }

    private void SecondAnswer(PopUpAnswer theAnswer)
    {
      // Only Yes sends the "DoubleExisting" command with the chosen direction; any other answer
      // leaves the setup unchanged.
      if (theAnswer == PopUpAnswer.Yes)
      {
        form.Dispatcher.PutCommand("DoubleExisting", doubleNoOf, true);
      }
    }

    private void HandleSetupParameter(CppTreeView2 treeView, CppTreeView2.LeafClickEventArgs treeE)
    {
      // The editor is chosen by the stored parameter's type, and the first matching branch wins.
      // Most editors open at the tree's right edge on the clicked row, while the string editor
      // opens at x 0. A string parameter whose value domain has a list falls through to the enum
      // editor.
      int map = treeE.Line - treeView.Scroll;
      if (parameter is IParameterTimeSpan)
      {
        HandleTimeSpanSetup(new Point(treeView.Width, treeView.GlobalLocation.Y + CppControlStyle.LineHeight * map), parameter);
      }
      else if (parameter is IParameterObject)
      {
        HandleObjectSetup(new Point(treeView.Width, treeView.GlobalLocation.Y + CppControlStyle.LineHeight * map), parameter);
      }
      else if (parameter is IParameterString && parameter.ValueDomain.List.Count == 0)
      {
        HandleStringSetup(new Point(0, treeView.GlobalLocation.Y + (CppControlStyle.LineHeight * map)), parameter);
      }
      else if (parameter is IParameterDouble || parameter is IParameterSingle)
      {
        HandleDoubleSingleSetup(new Point(treeView.Width, treeView.GlobalLocation.Y + (CppControlStyle.LineHeight * map)), parameter);
      }
      else if (parameter is IParameterDateTime)
      {
        HandleDateTimeSetupAsTimeOnly(new Point(treeView.Width, treeView.GlobalLocation.Y + (CppControlStyle.LineHeight * map)), parameter);
      }
      else if (parameter is IParameterInt32  || parameter is IParameterInt16 || parameter is IParameterInt64)
      {
        HandleIntegerSetup(new Point(treeView.Width, treeView.GlobalLocation.Y + (CppControlStyle.LineHeight * map)), parameter);
      }
      else
      {
        // SegmentOrder uses an image picker. Its image names are listed in the same order as the
        // names used by ParameterGroup.UpdateValueAndUnit, and the two lists must be kept in step.
        if (parameter.Name == "SegmentOrder")
        {
          string[] strImage = {  "RIGHT_UP_LEFT",   
                                  "RIGHT_DOWN_LEFT", 
                                  "RIGHT_UP_RIGHT",  
                                  "RIGHT_DOWN_RIGHT",
                                  "LEFT_UP_RIGHT",   
                                  "LEFT_DOWN_RIGHT", 
                                  "LEFT_UP_LEFT",    
                                  "LEFT_DOWN_LEFT",  
                                  "DOWN_RIGHT_UP",   
                                  "DOWN_LEFT_UP",    
                                  "DOWN_RIGHT_DOWN", 
                                  "DOWN_LEFT_DOWN",  
                                  "UP_RIGHT_DOWN",   
                                  "UP_LEFT_DOWN",    
                                  "UP_RIGHT_UP",     
                                  "UP_LEFT_UP"       };
          HandleEnumImageSetup(new Point(treeView.Width, treeView.GlobalLocation.Y + (CppControlStyle.LineHeight * map)), parameter, false, -1, "", strImage);
        }
        else
        {
          HandleEnumSetup(new Point(treeView.Width, treeView.GlobalLocation.Y + (CppControlStyle.LineHeight * map)), parameter);
        }
      }
    }

    /// <summary>
    /// After the base handling, this acts only when the choice was confirmed and a drop-down is
    /// open. A Command object is invoked and nothing else happens. Any other choice is written, by
    /// parameter name, into the parameter that m_group configures.
    /// </summary>
    protected override void SelectedItem(bool ok)
    {
      base.SelectedItem(ok);
      if (ok && form.ActiveDropDown != -1)
      {
        if (dropDownSelectedObject != null && dropDownSelectedObject is ParameterController.Command)
        {
          ParameterController.Command rcl = (ParameterController.Command)dropDownSelectedObject;
          if (rcl != null)
          {
            rcl();
            return;
          }
        }
        else
        {
          IParameter p = GetParameter(m_group.parameterName);
          if (dropDownSelectedObject != null)
          {   // Show the parameters
            // When ActiveDropDown is not 0, the selected object is an IParameter. When it is 0, it
            // is a parameter name string that is looked up first.
            if(form.ActiveDropDown != 0)
            {   // The parameter is shown in the same group as the selection
              IParameter[] tt = new IParameter[] {(IParameter)dropDownSelectedObject};
              form.Dispatcher.PutParameter(p, tt[0].Name, true, false);
              CloseAll();
            }
            else
            {   // The user selection parameter is in a different group than the selection
              IParameter[] tt = new IParameter[] {GetParameter((string)dropDownSelectedObject)};
              form.Dispatcher.PutParameter(p, tt[0].Name, true, false);
              Closed();
            }
          }
          else
          {   // Discard the selection
            // A null selection means "none". The parameter named by noParameterName is written,
            // which clears the choice.
            IParameter[] nonet = new IParameter[] {form.GUIParameters[noParameterName]};
            form.Dispatcher.PutParameter(p, nonet[0].Name, true, false);
            Closed();
          }
        }
      }
    }

    protected override void ParseElement(BKXmlTextReader xmlReader)
    {
      // The order in which a view's children arrive matters. Once skipThis is set by a Name or
      // LocalName element, every later element of these kinds is ignored. For example, with
      // excludeFullView true and a Name equal to fullViewName, the Node elements that follow are
      // skipped.
      switch (xmlReader.Name)
      {
        case "LocalName":
          if(!skipThis)
          {
            LocalName = ParseNode(xmlReader);
            // After LocalName the check still compares Name, so it only takes effect if Name was
            // already set.
            skipThis = excludeFullView && (this.Name == fullViewName);
          }
          break;
        case "Name":
          if(!skipThis)
          {
            Name = this.ParseNode(xmlReader);
            skipThis = excludeFullView && (this.Name == fullViewName);
          }
          break;
        case "LocalHelp":
          if(!skipThis)
          {
            LocalHelp = ParseNode(xmlReader);
          }
          break;
        case "Help":
          if(!skipThis)
          {
            Help = this.ParseNode(xmlReader);
          }
          break;
        case "Node":
          if(!skipThis)
          {
            // Each Node element becomes a SetupNode with the current index. It adds its own tree
            // node during parsing, so the order of the list and the order of the tree stay the
            // same.
            Controller controller = new SetupNode(model, parent, form, xmlReader, treeView, 
              parameterGroups, selectionCollections, nodeIndex);
            nodeIndex++;
            this.nodes.Add(controller);
          }
          break;
        case "View": // This is what we are parsing
          break;
        default:
          // Unknown tags are read past so that parsing can continue with the next element.
          this.DiscardTag(xmlReader, xmlReader.Name);
          break;
      }
    }

    /// <summary>
    /// Adds a run-time node that shows a whole collection through one ParameterGroup. The node
    /// takes the next index, so it appears after all existing nodes.
    /// </summary>
    public void AddNode(UserInterfaceParameterCollection collection, string localName)
    {
      Controller controller = new SetupNode(model, parent, form, collection, treeView, 
        parameterGroups, selectionCollections, nodeIndex, localName);
      nodeIndex++;
      this.nodes.Add(controller);
    }

    /// <summary>
    /// Adds a run-time node that holds one ParameterConfiguration, with a single leaf for the given
    /// parameter.
    /// </summary>
    public void AddNode(UserInterfaceParameterCollection collection, string localName, IParameter parameter)
    {
      Controller controller = new SetupNode(model, parent, form, collection, treeView,
        parameterGroups, selectionCollections, nodeIndex, localName, parameter);
      nodeIndex++;
      this.nodes.Add(controller);
    }

    public void AddLeafNode(IParameter parameter, string groupName)
    {
      // The leaf is added to the first node that holds a ParameterGroup with the given name. If no
      // such group exists, nothing happens.
      for (int i = 0; i < nodes.Count; i++)
      {
        SetupNode node = (SetupNode)nodes[i];
        for (int j = 0; j < node.nodeItems.Count; j++)
        {
          if (node.nodeItems[j] is ParameterGroup)
          {
            ParameterGroup group = (ParameterGroup)node.nodeItems[j];
            if (group.name == groupName)
            {
              // The node's leaves are removed, the group's detached list is extended, and then all
              // leaves are added back, so leaf offsets are recalculated in nodeItems order.
              DetachNodeFromTree(node);
              node.AddLeaf(group, parameter);
              AttachNodeToTree(node);
              return;
            }
          }
        }
      }
    }

    /// <summary>Add new leaf into a group.</summary>
    internal void AddLeafNode(SetupViewController.SetupNode node, ParameterConfiguration configGroup, SelectionGroup group, IParameter parameter)
    {
      // Same detach, edit and attach sequence as above, for a node and configuration the caller
      // already has.
      DetachNodeFromTree(node);
      node.AddLeaf(configGroup, group, parameter);
      AttachNodeToTree(node);
    }

    /// <summary>Remove all child leafes from the tree.</summary>
    /// <param name="node">The node to handle.</param>
    internal void DetachNodeFromTree(SetupNode node)
    {
      // Each group removes its leaves from the tree and subtracts them from node.leafCount through
      // ref. Commands items are not touched and keep their leaves.
      for (int j = 0; j < node.nodeItems.Count; j++)
      {
        if (node.nodeItems[j] is ParameterGroup)
        {
          ParameterGroup group = (ParameterGroup)node.nodeItems[j];
          group.DetachFromTree(ref node.leafCount);
        }
        else if (node.nodeItems[j] is ParameterConfiguration)
        {
          ParameterConfiguration group = (ParameterConfiguration)node.nodeItems[j];
          group.DetachFromTree(ref node.leafCount);
        }
      }
    }

    /// <summary>Add all child leafes into the tree.</summary>
    /// <param name="node">The node to handle.</param>
    internal void AttachNodeToTree(SetupNode node)
    {
      // Groups are reattached in nodeItems order, and each takes the current leafCount as its
      // offset. For example, a node with a group of 3 and a configuration of 2 gets offsets 0 and
      // 3 and ends with leafCount 5.
      for (int j = 0; j < node.nodeItems.Count; j++)
      {
        if (node.nodeItems[j] is ParameterGroup)
        {
          ParameterGroup group = (ParameterGroup)node.nodeItems[j];
          group.AttachToTree(ref node.leafCount);
        }
        else if (node.nodeItems[j] is ParameterConfiguration)
        {
          ParameterConfiguration group = (ParameterConfiguration)node.nodeItems[j];
          group.AttachToTree(ref node.leafCount);
        }
      }
    }

    public void RemoveLeaf(IParameter parameter, string groupName)
    {
      // Only the first group with this name is handled. A group whose collection ends up empty is
      // removed from parameterGroups and from the node, and a node left with no leaves is removed
      // from the tree.
      for (int i = 0; i < nodes.Count; i++)
      {
        SetupNode node = (SetupNode)nodes[i];
        for (int j = 0; j < node.nodeItems.Count; j++)
        {
          if (node.nodeItems[j] is ParameterGroup)
          {
            ParameterGroup group = (ParameterGroup)node.nodeItems[j];
            if (group.name == groupName)
            {
              DetachNodeFromTree(node);
              node.RemoveLeaf(group, parameter);
              AttachNodeToTree(node);
              if (group.collection.Count == 0)
              {
                parameterGroups.Remove(group.collection);
                node.nodeItems.RemoveAt(j);
              }
              if (node.leafCount == 0)
              {
                RemoveNode(i);
              }
              return;
            }
          }
        }
      }
    }

    /// <summary>Remove node from tree.</summary>
    private void RemoveNode(int index)
    {
      // The node is removed from the list and from the tree at the same index. Every later node's
      // NodeIndex is then reduced by one, which also updates its groups. For example, removing
      // node 1 of 4 makes the old nodes 2 and 3 become 1 and 2, and nodeIndex goes from 4 to 3.
      SetupNode node = (SetupNode)nodes[index];
      this.nodes.Remove(node);
      this.treeView.RemoveNode(index);
      for (int i = index; i < nodes.Count; i++)
      {
        ((SetupNode)nodes[i]).NodeIndex = ((SetupNode)nodes[i]).NodeIndex - 1;
      }
      nodeIndex--;
    }

    /// <summary>Remove leaf from tree.</summary>
    internal void RemoveLeaf(SelectionGroup group, IParameter parameter)
    {
      // The configuration is matched by comparing its name with the name of the SelectionGroup's
      // collection. LeafCount reads the configuration's parameters array after reattaching, and
      // the same empty-item and empty-node removal as in the group case then applies.
      for (int i = 0; i < nodes.Count; i++)
      {
        SetupNode node = (SetupNode)nodes[i];
        for (int j = 0; j < node.nodeItems.Count; j++)
        {
          if (node.nodeItems[j] is ParameterConfiguration)
          {
            ParameterConfiguration config = (ParameterConfiguration)node.nodeItems[j];
            if (((UserInterfaceParameterCollection)group.parameterCollection).Name == config.name)
            {
              DetachNodeFromTree(node);
              node.RemoveLeaf(config, group, parameter);
              AttachNodeToTree(node);
              if (config.LeafCount == 0)
              {
                node.nodeItems.RemoveAt(j);
              }
              if (node.leafCount == 0)
              {
                RemoveNode(i);
              }
              return;
            }
          }
        }
      }
    }

    /// <summary>
    /// Writes LocalName when it is set and Name otherwise, then every node in list order, then
    /// LocalHelp or else Help. ParseElement accepts these elements in any order.
    /// </summary>
    public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
    {
      xmlTextWriter.WriteStartElement("View");
      if (LocalName != null)
      {
        xmlTextWriter.WriteStartElement("LocalName");
        xmlTextWriter.WriteString(LocalName);
        xmlTextWriter.WriteEndElement();
      }
      else
      {
        xmlTextWriter.WriteStartElement("Name");
        xmlTextWriter.WriteString(Name);
        xmlTextWriter.WriteEndElement();
      }
      for (int i = nodes.Count, j = 0; j < i; j++)
      {
        ((SetupNode)nodes[j]).BKXmlSerialize(xmlTextWriter);
      }
      if (LocalHelp != null)
      {
          xmlTextWriter.WriteStartElement("LocalHelp");
          xmlTextWriter.WriteString(LocalHelp);
          xmlTextWriter.WriteEndElement();
      }
      else if (Help != null)
      {
          xmlTextWriter.WriteStartElement("Help");
          xmlTextWriter.WriteString(Help);
          xmlTextWriter.WriteEndElement();
      }
      xmlTextWriter.WriteEndElement();
    }

    /// <summary>Represents a setup page node.</summary>
    internal class SetupNode : ParameterController, ILocalizable
    {
      private CppTreeView2 treeView;
      /// <summary>
      /// This node's position in the tree, -1 until a constructor sets it. Its setter passes the
      /// new value on to the node's groups.
      /// </summary>
      private int nodeIndex = -1;
      /// <summary>
      /// name is the text shown for the node. XMLTag is the localization key when the node came
      /// from LocalName or was added at run time, and null when it came from Name. That choice
      /// decides how the node is serialized and whether Localize refreshes its text.
      /// </summary>
      public string name;
      public string XMLTag;
      /// <summary>
      /// Number of leaves this node currently has in the tree. Groups add to it through ref when
      /// they are built or attached and subtract from it when detached, and its value is used as
      /// the next group's leaf offset.
      /// </summary>
      internal int leafCount;
      /// <summary>
      /// Items in creation order: ParameterGroup, ParameterConfiguration or a Commands value. The
      /// same order is used for serialization and for assigning leaf offsets on attach.
      /// </summary>
      public ArrayList nodeItems = new ArrayList();

      /// <summary>Create node controller.</summary>
      public SetupNode(IModel model, object parent, DynamicForm form, BKXmlTextReader xmlReader, CppTreeView2 treeView,
        ArrayList parameterGroups, ArrayList selectionCollections, int nodeIndex) : base(model, parent, form)
      {
        this.treeView = treeView;
        this.parameterGroups = parameterGroups;
        this.selectionCollections = selectionCollections;
        this.nodeIndex = nodeIndex;
        // The tree node is added when the LocalName or Name child is parsed. Leaves added by later
        // children address the node through nodeIndex.
        ParseObject(xmlReader, "Node");
        model.Localization.Localize(this, "");
        treeView.HeightWidth(260, 225);
      }

      public SetupNode(IModel model, object parent, DynamicForm form, UserInterfaceParameterCollection collection, 
        CppTreeView2 treeView, ArrayList parameterGroups, ArrayList selectionCollections,
        int nodeIndex, string localName) : base(model, parent, form)
      {
        this.treeView = treeView;
        this.parameterGroups = parameterGroups;
        this.selectionCollections = selectionCollections;
        this.nodeIndex = nodeIndex;
        XMLTag = localName;
        // For a run-time node the tree node is added first, so the group created next can attach
        // its leaves to it.
        name = model.Localization.GetString(XMLTag);
        treeView.AddNode(this.name, this);
        ParameterGroup group = new ParameterGroup(model, parent, form, collection, treeView,
          parameterGroups, selectionCollections, nodeIndex, ref leafCount);
        nodeItems.Add(group);
        model.Localization.Localize(this, "");
        treeView.HeightWidth(260, 225);
      }

      public SetupNode(IModel model, object parent, DynamicForm form, UserInterfaceParameterCollection collection,
        CppTreeView2 treeView, ArrayList parameterGroups, ArrayList selectionCollections,
        int nodeIndex, string localName, IParameter parameter) : base(model, parent, form)
      {   // Add a leaf
        this.treeView = treeView;
        this.parameterGroups = parameterGroups;
        this.selectionCollections = selectionCollections;
        this.nodeIndex = nodeIndex;
        XMLTag = localName;
        name = model.Localization.GetString(XMLTag);
        treeView.AddNode(this.name, this);
        // A run-time configuration node starts with one leaf for the given parameter.
        ParameterConfiguration group = new ParameterConfiguration(model, parent, form,parameter, collection, treeView,
          parameterGroups, selectionCollections, nodeIndex, ref leafCount);
        nodeItems.Add(group);
        model.Localization.Localize(this, "");
        treeView.HeightWidth(260, 225);
      }

      /// <summary>The node index.</summary>
      internal int NodeIndex
      {
        get { return nodeIndex; }
        set
        {
          // Command items keep no index of their own. Only the groups and configurations are
          // renumbered, and RemoveNode relies on this.
          nodeIndex = value;
          for (int j = 0; j < nodeItems.Count; j++)
          {
            ParameterGroup pg = nodeItems[j] as ParameterGroup;
            if(pg != null)
            {
              pg.NodeIndex = value;
            }
            ParameterConfiguration cg = nodeItems[j] as ParameterConfiguration;
            if (cg != null)
            {
              cg.NodeIndex = value;
            }
          }
        }
      }

      protected override void Dispose(bool disposing)
      {
        if(!disposed)
        {
          try
          {
            lock(this)
            {
              if (disposing)
              {
                // The localization registration and the parameter connections are undone first.
                // Items that implement IDisposable are disposed, which excludes the Commands
                // values, and the list is dropped, so no member that walks nodeItems may be used
                // afterwards.
                model.Localization.RemoveAutoLocalization(this);
                this.Disconnect();
                for (int i = nodeItems.Count, j = 0; j < i; j++)
                {
                  if (nodeItems[j] is IDisposable)
                    ((IDisposable)nodeItems[j]).Dispose();
                  nodeItems[j] = null;
                }
                nodeItems = null;
              }
            }
          }
          finally
          {
            base.Dispose(disposing);
          }
        }
      }
      /// <summary>Add new leaf into a group.</summary>
      public void AddLeaf(ParameterGroup group, IParameter parameter)
      {
        // These forwarders change only a group's detached list. Callers wrap them between
        // DetachNodeFromTree and AttachNodeToTree, as the outer class does.
        group.AddLeaf(parameter);
      }

      /// <summary>Add new leaf into a configuration group.</summary>
      public void AddLeaf(ParameterConfiguration configGroup, SelectionGroup group, IParameter parameter)
      {
        configGroup.AddLeaf(group, parameter);
      }

      /// <summary>Remove leaf from group.</summary>
      public void RemoveLeaf(ParameterGroup group, IParameter parameter)
      {
        group.RemoveLeaf(parameter);
      }
      
      /// <summary>Remove leaf from a configuration group.</summary>
      public void RemoveLeaf(ParameterConfiguration configGroup, SelectionGroup group, IParameter parameter)
      {
        configGroup.RemoveLeaf(group, parameter);
      }

      /// <summary>Add new leaf group.</summary>
      public void AddConfigurationGroup(UserInterfaceParameterCollection collection, IParameter parameter)
      {
        // The new configuration starts at the current leafCount and adds its leaf immediately,
        // then it is appended to the item list.
        ParameterConfiguration group = new ParameterConfiguration(model, parent, form, parameter, collection, treeView,
          parameterGroups, selectionCollections, nodeIndex, ref leafCount);
        nodeItems.Add(group);
      }

      /// <summary>Add new leaf group.</summary>
      public void AddParameterGroup(UserInterfaceParameterCollection collection)
      {
        // The new group lists its collection's leaves starting at the current leafCount and
        // advances leafCount by the group's size.
        ParameterGroup group = new ParameterGroup(model, parent, form, collection, treeView, parameterGroups, selectionCollections, nodeIndex, ref leafCount);
        nodeItems.Add(group);
      }

      protected override void ParseElement(BKXmlTextReader xmlReader)
      {
        // LocalName stores the key, shows its localized text and registers this node as the tree
        // node's user object. Name shows the plain text and adds the tree node without a user
        // object.
        switch (xmlReader.Name)
        {
          case "LocalName":
            XMLTag = ParseNode(xmlReader);
            name = model.Localization.GetString(XMLTag);
            treeView.AddNode(this.name, this);
            break;
          case "Name":
            name = ParseNode(xmlReader);
            treeView.AddNode(this.name);
            break;
          case "ParameterGroup":
            ParameterGroup group = new ParameterGroup(model, parent, form, xmlReader, treeView,
              parameterGroups, selectionCollections, nodeIndex, ref leafCount);
            nodeItems.Add(group);
            break;
          case "Command":
            // Only "ScreenCalibration" is recognized. It adds a link leaf at the current leafCount
            // and raises the count by one. For example, after a group of 4 leaves the link becomes
            // leaf 4 and leafCount becomes 5.
            string cmd = ParseNode(xmlReader);
            if (String.Equals(cmd, "ScreenCalibration"))
            {
              Commands commands = Commands.ScreenCalibration;
              treeView.AddLeaf("", model.Localization.GetString("GUI.Preferences.ScreenCalibrationLink"), Commands.ScreenCalibration);
              treeView.SetLeafLink(nodeIndex, leafCount, true);
              nodeItems.Add(commands);
              leafCount++;
            }
            break;
          case "ParameterConfiguration":
            ParameterConfiguration config = new ParameterConfiguration(model, parent, form, xmlReader , treeView,
              parameterGroups, selectionCollections, nodeIndex, ref leafCount);
            nodeItems.Add(config);
            break;
          default:
            break;
        }
      }

      public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
      {
        xmlTextWriter.WriteStartElement("Node");
        // The form that was parsed is written back: LocalName when a key is known, otherwise the
        // plain Name.
        if (XMLTag != null)
        {
          xmlTextWriter.WriteStartElement("LocalName");
          xmlTextWriter.WriteString(XMLTag);
          xmlTextWriter.WriteEndElement();
        }
        else
        {
          xmlTextWriter.WriteStartElement("Name");
          xmlTextWriter.WriteString(name);
          xmlTextWriter.WriteEndElement();
        }
        for (int i = nodeItems.Count, j = 0; j < i; j++)
        {
          if (nodeItems[j] is Commands)
          {
            Commands cmd = (Commands)nodeItems[j];
            xmlTextWriter.WriteStartElement("Command");
            // The command is written as its enum name, which is the same text that ParseElement
            // compares against.
            xmlTextWriter.WriteString(cmd.ToString());
            xmlTextWriter.WriteEndElement();
          }
          else if (nodeItems[j] is ParameterConfiguration)
          {
            ParameterConfiguration config = (ParameterConfiguration)nodeItems[j];
            config.BKXmlSerialize(xmlTextWriter);
          }
          else if (nodeItems[j] is ParameterGroup)
          {
            ParameterGroup group = (ParameterGroup)nodeItems[j];
            group.BKXmlSerialize(xmlTextWriter);
          }
        }
        xmlTextWriter.WriteEndElement();
      }

      /// <summary>
      /// Refreshes the node text from XMLTag. The calibration leaf is addressed as the node's last
      /// leaf (leafCount - 1), so its text is correct only while that leaf is last. Returns true in
      /// every case.
      /// </summary>
      public bool Localize(ILocalizationManager lm, System.Reflection.Assembly assembly, String contextName, String componentName)
      {
        if (XMLTag != null)
        {
          name = model.Localization.GetString(XMLTag);
          treeView.SetNodeText(nodeIndex, name, "");
        }
        for (int i = nodeItems.Count, j = 0; j < i; j++)
        {
          if (nodeItems[j] is Commands)
          {
            Commands cmd = (Commands)nodeItems[j];
            switch (cmd)
            {
              case Commands.ScreenCalibration:
                treeView.SetLeafText(nodeIndex, leafCount - 1, "", model.Localization.GetString("GUI.Preferences.ScreenCalibrationLink"));
                break;
            }
          }
        }
        return true;
      }
    }

    /// <summary>This class represents a parameter configuration group.</summary>
    internal class ParameterConfiguration: ParameterController
    {
      private CppTreeView2 treeView;
      /// <summary>
      /// Parameters in the order they were parsed or added, before the working arrays are built
      /// from them.
      /// </summary>
      private ArrayList parameterParsed = new ArrayList();
      internal string name;
      /// <summary>
      /// leafOffset is the index of this configuration's first leaf within its node, and nodeIndex
      /// is the node's tree index.
      /// </summary>
      private int leafOffset, nodeIndex = -1;
      private UserInterfaceParameterCollection collection;
      /// <summary>
      /// The ParameterSelection whose collection has the same name as this configuration's
      /// collection, or null when there is none.
      /// </summary>
      private ParameterSelection parameterSelection;
      /// <summary>
      /// UpdateValue does nothing until this is set, which happens after Connect returns.
      /// </summary>
      private bool initialized;
      /// <summary>
      /// parametersExtended[i] is the parameter named by parameters[i].ValueString, the one
      /// currently chosen, and parameterNamesExtended[i] holds that name. Both arrays run parallel
      /// to parameters.
      /// </summary>
      private IParameter[] parametersExtended;
      /// <summary>
      /// A snapshot taken by DetachFromTree. AddLeaf and RemoveLeaf edit it, and AttachToTree
      /// rebuilds the leaves from it.
      /// </summary>
      private IParameter[] detachedParameters;
      private string[] parameterNamesExtended;

      /// <summary>Create new configuration group.</summary>
      public ParameterConfiguration(IModel model, object parent, DynamicForm form, BKXmlTextReader xmlReader, CppTreeView2 treeView,
        ArrayList parameterGroups, ArrayList selectionCollections, int nodeIndex, ref int leafCount) : base(model, parent, form)
      {
        this.treeView = treeView;
        this.parameterGroups = parameterGroups;
        this.selectionCollections = selectionCollections;
        this.nodeIndex = nodeIndex;
        this.leafOffset = leafCount;
        // A Parameter leaf takes its selection and collection at the moment it is parsed, because
        // SelectionGroup is a struct and is copied into the leaf. The ParameterGroup child must
        // therefore come before the Parameter children for the leaves to carry the collection.
        ParseObject(xmlReader, "ParameterConfiguration");
        int count = parameterParsed.Count;
        parameters = new IParameter[count];
        parameterNames = new string[count];
        parametersExtended = new IParameter[count];
        parameterNamesExtended = new string[count];
        for (int i = 0; i < count; i++)
        {
          parameters[i] = (IParameter)parameterParsed[i];
          parameterNamesExtended[i] = parameters[i].ValueString;
          parametersExtended[i] = GetParameter(parameters[i].ValueString);
        }
        // leafCount is advanced by this configuration's size, so the next group in the node starts
        // right after it.
        leafCount += parameters.Length;
        Connect();
        initialized = true;
      }

      public ParameterConfiguration(IModel model, object parent, DynamicForm form, IParameter parameter, UserInterfaceParameterCollection collection, CppTreeView2 treeView,
        ArrayList parameterGroups, ArrayList selectionCollections, int nodeIndex, ref int leafCount) : base(model, parent, form)
      {
        this.treeView = treeView;
        this.parameterGroups = parameterGroups;
        this.selectionCollections = selectionCollections;
        this.nodeIndex = nodeIndex;
        this.leafOffset = leafCount;
        this.collection = collection;
        name = collection.Name;
        collection.InUse = true;
        // Determine if it has a matching ParameterSelection
        parameterSelection = null;
        bool found = false;
        // The loop variable is left on the last entry when nothing matches, so it is reset to null
        // afterwards.
        for (int i = 0; i < selectionCollections.Count; i++)
        {
          parameterSelection = (ParameterSelection)selectionCollections[i];
          if (parameterSelection.collection.Name == collection.Name)
          {
            found = true;
            break;
          }
        }
        if (!found)
        {
          parameterSelection = null;
        }
        parameterParsed.Add(parameter);
        SelectionGroup group;
        group.selection = parameterSelection;
        group.parameterCollection = collection;
        group.nodeIndex = nodeIndex;
        group.parameterName = parameter.Name;
        group.configuration = this;
        // The leaf's user object is a SelectionGroup, which treeView_LeafClick recognizes to open
        // the selection drop-down.
        treeView.AddLeaf(parameter.LocalName, parameter.Text(), group, null, nodeIndex);

        int count = parameterParsed.Count;
        parameters = new IParameter[count];
        parameterNames = new string[count];
        parametersExtended = new IParameter[count];
        parameterNamesExtended = new string[count];
        for (int i = 0; i < count; i++)
        {
          parameters[i] = (IParameter)parameterParsed[i];
          parameterNames[i] = parameters[i].Name;
          parameterNamesExtended[i] = parameters[i].ValueString;
          parametersExtended[i] = GetParameter(parameters[i].ValueString);
        }
        leafCount += parameters.Length;
        Connect();
        initialized = true;
      }

      /// <summary>The internal node index.</summary>
      internal int NodeIndex
      {
        get { return nodeIndex; }
        set
        {
          nodeIndex = value;
        }
      }

      /// <summary>Remove all child leafes from the tree.</summary>
      public void DetachFromTree(ref int leafCount)
      {
        // The parameters are copied, disconnected, and then leaf 0 of the node is removed once per
        // parameter. This removes this configuration's leaves only while they are the node's first
        // leaves, which holds because DetachNodeFromTree detaches groups in nodeItems order.
        detachedParameters = new IParameter[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
          detachedParameters[i] = parameters[i];
        }
        Disconnect();
        for (int i = 0; i < detachedParameters.Length; i++)
        {
          treeView.RemoveLeaf(0, nodeIndex);
        }
        leafCount -= detachedParameters.Length;
      }

      /// <summary>Add all child leafes into the tree.</summary>
      public void AttachToTree(ref int leafCount)
      {
        // The offset is taken from the node's current leaf count, the leaves are appended in the
        // order of the detached list, and ConnectToParameter binds the controller to that list.
        leafOffset = leafCount;
        for (int i = 0; i < detachedParameters.Length; i++)
        {
          IParameter param = detachedParameters[i];
          SelectionGroup group;
          group.selection = parameterSelection;
          group.parameterCollection = collection;
          group.nodeIndex = nodeIndex;
          group.parameterName = param.Name;
          group.configuration = this;
          treeView.AddLeaf(param.LocalName, param.Text(), group, null, nodeIndex);
        }
        ConnectToParameter(detachedParameters);
        leafCount += detachedParameters.Length;
      }

      /// <summary>The leaf count.</summary>
      internal int LeafCount
      {
        // Returns 0 while no parameters array exists.
        get { return parameters == null ? 0 : parameters.Length; }
      }  

      /// <summary>
      /// Besides the base connection, each chosen parameter's LocalNameChanged event is subscribed
      /// and the leaf text is written once. parametersExtended must have the same length as
      /// parameters.
      /// </summary>
      public override void Connect()
      {
        base.Connect();
        for (int i = 0; i < parameters.Length; i++)
        {
          parametersExtended[i].LocalNameChanged += new EventHandler(ParameterConfiguration_LocalNameChanged);
          UpdateNameExtended(i);
        }
      }
      
      /// <summary>
      /// Parameters are compared by Name, not by reference.
      /// </summary>
      public bool ConnectedToParameter(IParameter parameter)
      {
        if (parameters != null)
        {
          for (int i = 0; i < parameters.Length; i++)
          {
            if (parameters[i].Name == parameter.Name)
            {
              return true;
            }
          }
        }
        return false;
      }

      /// <summary>
      /// Builds arrays one longer than the detached list and refreshes the chosen parameters for
      /// all entries. For example, 2 detached entries plus the new one give 3. The new list takes
      /// effect when the node is reattached.
      /// </summary>
      public void AddLeaf(SelectionGroup group, IParameter parameter)
      {
        int length = detachedParameters.Length;
        IParameter[] parameters = new IParameter[length + 1];
        parametersExtended = new IParameter[length + 1];
        parameterNamesExtended = new string[length + 1];
        for (int i = 0; i < length; i++)
        {
          parameters[i] = detachedParameters[i];
          parameterNamesExtended[i] = parameters[i].ValueString;
          parametersExtended[i] = GetParameter(parameters[i].ValueString);
        }
        parameters[length] = parameter;
        parameterNamesExtended[length] = parameter.ValueString;
        parametersExtended[length] = GetParameter(parameter.ValueString);
        detachedParameters = parameters;
      }

      /// <summary>
      /// The parameter is matched by Name and must be in the detached list exactly once, because
      /// the new arrays are sized one smaller before the copy starts.
      /// </summary>
      public void RemoveLeaf(SelectionGroup group, IParameter parameter)
      {
        int j = 0;
        int length = detachedParameters.Length;
        IParameter[] parameters = new IParameter[length - 1];
        parametersExtended = new IParameter[length - 1];
        parameterNamesExtended = new string[length - 1];
        for (int i = 0; i < length; i++)
        {
          if (detachedParameters[i].Name != parameter.Name)
          {
            parameters[j] = detachedParameters[i];
            parameterNamesExtended[j] = parameters[j].ValueString;
            parametersExtended[j] = GetParameter(parameters[j].ValueString);
            j++;
          }
        }
        detachedParameters = parameters;
      }

      /// <summary>
      /// Finds the first leaf whose chosen parameter raised the event and refreshes only that
      /// leaf's text.
      /// </summary>
      private void ParameterConfiguration_LocalNameChanged(object sender, EventArgs e)
      {
        IParameter p = (IParameter)sender;
        for (int i = 0; i < parametersExtended.Length; i++)
        {
          if (parametersExtended[i] == p)
          {
            UpdateNameExtended(i);
            return;
          }
        }
      }

      /// <summary>
      /// Removes the LocalNameChanged subscriptions that Connect added, using the current
      /// parametersExtended.
      /// </summary>
      public override void Disconnect()
      {
        base.Disconnect();
        for (int i = 0; i < parametersExtended.Length; i++)
        {
          parametersExtended[i].LocalNameChanged -= new EventHandler(ParameterConfiguration_LocalNameChanged);
        }
      }

      protected override void ParseElement(BKXmlTextReader xmlReader)
      {
        switch (xmlReader.Name)
        {
          // Looks up the named parameter and adds its leaf with a SelectionGroup built from the
          // collection and selection known so far.
          case "Parameter":
            IParameter parameter = GetParameter(ParseNode(xmlReader));
            parameterParsed.Add(parameter);
            SelectionGroup group;
            group.selection = parameterSelection;
            group.parameterCollection = collection;
            group.nodeIndex = nodeIndex;
            group.parameterName = parameter.Name;
            group.configuration = this;
            treeView.AddLeaf(parameter.LocalName, parameter.Text(), group);
            break;
          case "ParameterGroup":
            // The group name must exist in parameterGroups; otherwise an InvalidOperationException
            // is thrown. The matching collection is marked as in use, and a selection with the
            // same collection name is looked up.
            this.name = this.ParseNode(xmlReader);
            int size = this.parameterGroups.Count;
            bool found = false;
            int foundIndex = 0; 
            for (int i = 0; i < size; i++)
            {
              if (((UserInterfaceParameterCollection)parameterGroups[i]).Name == name)
              {
                found = true;
                foundIndex = i;
                break;
              }
            }
            if (!found)
            {
              throw new InvalidOperationException(String.Format("Parameter group: {0} not found", this.name));
            }
            collection = (UserInterfaceParameterCollection)parameterGroups[foundIndex];
            collection.InUse = true;
            // Determine if it has a matching ParameterSelection
            parameterSelection = null;
            found = false;
            for (int i = 0; i < selectionCollections.Count; i++)
            {
              parameterSelection = (ParameterSelection)selectionCollections[i];
              if (parameterSelection.collection.Name == collection.Name)
              {
                found = true;
                break;
              }
            }
            if (!found)
            {
              parameterSelection = null;
            }
            break;
        }
      }

      /// <summary>
      /// The leaf shows the parameter's local name together with the chosen parameter's local name.
      /// Names starting with "_HEADLINE_" are drawn as headlines.
      /// </summary>
      override public void UpdateName(int index)
      {
        treeView.SetLeafText(nodeIndex, index + leafOffset, parameters[index].LocalName, parametersExtended[index].LocalName, 
          parameters[index].Name.StartsWith("_HEADLINE_"));
      }

      private void UpdateNameExtended(int index)
      {
        treeView.SetLeafText(nodeIndex, index + leafOffset, parameters[index].LocalName, parametersExtended[index].LocalName, 
          parameters[index].Name.StartsWith("_HEADLINE_"));
      }
      
      /// <summary>
      /// When a choice changes, the new chosen parameter is shown and the LocalNameChanged
      /// subscription moves from the old chosen parameter to the new one. Unless the choice is
      /// "none", the available list is then told about the change, passing its last entry and the
      /// new choice.
      /// </summary>
      override public void UpdateValue(int index)
      {
        if (initialized)
        {
          IParameter selectedParam = GetParameter(parameters[index].ValueString);
          treeView.SetLeafText(nodeIndex, index + leafOffset, parameters[index].LocalName, selectedParam.LocalName);
          parametersExtended[index].LocalNameChanged -= new EventHandler(ParameterConfiguration_LocalNameChanged);
          parametersExtended[index] = selectedParam;
          parametersExtended[index].LocalNameChanged += new EventHandler(ParameterConfiguration_LocalNameChanged);
          if (parameters[index].ValueString != noParameterName)
          {
            if (parameterSelection != null)
            {
              availableParameters = parameterSelection.collection;
            }
            else
            {
              // Without a matching selection, the configuration's own collection serves as the
              // available list.
              availableParameters = collection;
            }
            IParameter tmp = availableParameters[availableParameters.Count - 1];
            availableParameters.OnParameterChanged(tmp, selectedParam);
          }
        }
      }

      /// <summary>
      /// Greys out or enables the leaf that matches the parameter at this index.
      /// </summary>
      override public void UpdateEnabled(int index)
      {
        treeView.SetLeafEnabled(nodeIndex, index + leafOffset, parameters[index].Enabled);
      }

      /// <summary>
      /// ParameterGroup is written before the Parameter elements, which is the order the parser
      /// needs for leaves to carry the collection.
      /// </summary>
      public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
      {
        xmlTextWriter.WriteStartElement("ParameterConfiguration");
        xmlTextWriter.WriteStartElement("ParameterGroup");
        xmlTextWriter.WriteString(name);
        xmlTextWriter.WriteEndElement();

        for (int i = 0; i < parameters.Length; i++)
        {
          xmlTextWriter.WriteStartElement("Parameter");
          xmlTextWriter.WriteString(parameters[i].Name);
          xmlTextWriter.WriteEndElement();
        }
        xmlTextWriter.WriteEndElement();
      }
    }

    /// <summary>This class represents a parameter group.</summary>
    internal class ParameterGroup: ParameterController
    {
      private CppTreeView2 treeView;
      private int nodeIndex = -1;
      public string name;
      private int leafOffset;
      /// <summary>
      /// The collection whose parameters this group shows. Dispose disposes it.
      /// </summary>
      internal UserInterfaceParameterCollection collection;

      /// <summary>
      /// A snapshot taken by DetachFromTree and edited by AddLeaf and RemoveLeaf before
      /// AttachToTree rebuilds the leaves.
      /// </summary>
      private IParameter[] detachedParameters;

      /// <summary>Create new parameter group.</summary>
      public ParameterGroup(IModel model, object parent, DynamicForm form, BKXmlTextReader xmlReader, CppTreeView2 treeView,
        ArrayList parameterGroups, ArrayList selectionCollections, int nodeIndex, ref int leafCount) : base(model, parent, form)
      {
        this.treeView = treeView;
        this.parameterGroups = parameterGroups;
        this.selectionCollections = selectionCollections;
        this.nodeIndex = nodeIndex;
        this.leafOffset = leafCount;
        // ParseElement is called directly instead of ParseObject, because the ParameterGroup
        // element's content is just the group name, which AddNode resolves into leaves.
        this.ParseElement(xmlReader);
        // AddNode filled parameters during parsing, so leafCount can be advanced by the group's
        // size.
        leafCount += parameters.Length;
        // TimeFormat and DecimalPoint changes re-render the date/time and frequency leaves.
        // Dispose removes these handlers.
        GetParameter("TimeFormat").AfterChange += new ParameterEventHandler(TimeFormatAfterChange);
        GetParameter("DecimalPoint").AfterChange += new ParameterEventHandler(DecimalSeparator_AfterChange);
        Connect();
      }

      /// <summary>Create new parameter group.</summary>
      public ParameterGroup(IModel model, object parent, DynamicForm form, UserInterfaceParameterCollection collection, CppTreeView2 treeView,
        ArrayList parameterGroups, ArrayList selectionCollections, int nodeIndex, ref int leafCount) : base(model, parent, form)
      {
        this.treeView = treeView;
        this.parameterGroups = parameterGroups;
        this.selectionCollections = selectionCollections;
        this.nodeIndex = nodeIndex;
        this.leafOffset = leafCount;
        name = collection.Name;
        this.collection = collection;
        collection.InUse = true;
        // The collection must also be listed in parameterGroups, because AddNode looks it up there
        // by name.
        this.AddNode(collection.Name);
        leafCount += parameters.Length;
     
        // AddLeaf and RemoveLeaf cast serializor back to SerializableParameterCollection to keep
        // it in step with the leaves.
        collection.serializor = new TaskController.SerializableParameterCollection(model, this, form, collection);
        GetParameter("TimeFormat").AfterChange += new ParameterEventHandler(TimeFormatAfterChange);
        GetParameter("DecimalPoint").AfterChange += new ParameterEventHandler(DecimalSeparator_AfterChange);
        Connect();
      }

      /// <summary>The internal node index.</summary>
       internal int NodeIndex
      {
        get { return nodeIndex; }
        set
        {
          nodeIndex = value;
        }
      }

      /// <summary>Remove all child leafes from the tree.</summary>
      public void DetachFromTree(ref int leafCount)
      {
        // Same detach steps as ParameterConfiguration.DetachFromTree. The leaves are removed from
        // position 0, which relies on groups being detached in nodeItems order.
        detachedParameters = new IParameter[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
          detachedParameters[i] = parameters[i];
        }
        Disconnect();
        for (int i = 0; i < detachedParameters.Length; i++)
        {
          treeView.RemoveLeaf(0, nodeIndex);
        }
        leafCount -= detachedParameters.Length;
      }

      /// <summary>Add all child leafes into the tree.</summary>
      public void AttachToTree(ref int leafCount)
      {
        // On reattach, singles and doubles use the "f1" format and all other parameters use
        // Text(). The enabled state is set per leaf at i + leafOffset.
        leafOffset = leafCount;
        for (int i = 0; i < detachedParameters.Length; i++)
        {
          IParameter param = detachedParameters[i];
          if (param is IParameterSingle || param is IParameterDouble)
          {
            treeView.AddLeaf(param.LocalName, param.Text("f1"), param, null, nodeIndex);
          }
          else
          {
            treeView.AddLeaf(param.LocalName, param.Text(), param, null, nodeIndex);
          }
          treeView.SetLeafEnabled(nodeIndex, i + leafOffset, param.Enabled);
        }
        ConnectToParameter(detachedParameters);
        leafCount += detachedParameters.Length;
      }

      public void AddNode(string name)
      {
        // The collection is looked up by name and an InvalidOperationException is thrown when it
        // is missing. The parameters and parameterNames arrays are then sized to the collection,
        // and one leaf is added per parameter.
        int size = this.parameterGroups.Count;
        bool found = false;
        int foundIndex = 0; 
        for (int i = 0; i < size; i++)
        {
          if (((UserInterfaceParameterCollection)parameterGroups[i]).Name == name)
          {
            found = true;
            foundIndex = i;
            break;
          }
        }
        if (!found)
        {
          throw new InvalidOperationException(String.Format("Parameter group: {0} not found", name));
        }
        collection = (UserInterfaceParameterCollection)parameterGroups[foundIndex];
        collection.InUse = true;

        size = collection.Count;
        parameters = new IParameter[size];
        parameterNames = new string[size];

        for (int i = 0; i < size; i++)
        {
          IParameter param = collection[i];
          parameters[i] = param;
          if (param is IParameterSingle || param is IParameterDouble)
          {
            treeView.AddLeaf(param.LocalName, param.Text("f1"), param, null, nodeIndex);
          }
          else if (param.Name == "AveragingTime" || param.Name == "TotalAveragingTime")
          {
            // The averaging times are written as [days.]hh:mm:ss.fff. For example, 1 day, 2 h, 3
            // min and 4.005 s give "1.02:03:04.005", and without days the text is "02:03:04.005".
            StringBuilder sb = null;
            TimeSpan span = param.ValueTimeSpan;

            if (sb != null)
            {
              sb.Remove(0, sb.Length);
            }
            else
            {
              sb = new StringBuilder(null, 20);
            }
            if (span.Days != 0)
            {
              sb.Append(span.Days.ToString());
              sb.Append(".");
            }
            sb.Append(span.Hours.ToString("0#"));
            sb.Append(":");
            sb.Append(span.Minutes.ToString("0#"));
            sb.Append(":");
            sb.Append(span.Seconds.ToString("0#"));
            sb.Append(".");
            sb.Append(span.Milliseconds.ToString("00#"));
            treeView.AddLeaf(param.LocalName, sb.ToString(), param, null, nodeIndex);
          }
          else if (param.Name.StartsWith("_HEADLINE_"))
          {
            // A headline leaf shows the localized parameter name with an empty value, and
            // SetLeafText then marks it as a headline.
            treeView.AddLeaf(this.model.Localization.GetString(param.Name), "", param, null, nodeIndex);
            treeView.SetLeafText(nodeIndex, i+leafOffset, this.model.Localization.GetString(param.Name), "", true);
          }
          else
          {
            treeView.AddLeaf(param.LocalName, param.Text(), param, null, nodeIndex);
          }
          // i + leafOffset is the leaf's index in the node, because this group's leaves follow
          // those of earlier groups.
          treeView.SetLeafEnabled(nodeIndex, i+leafOffset, param.Enabled);
        }
      }

      /// <summary>Add new leaf into a group.</summary>
      public void AddLeaf(IParameter parameter)
      {
        // The parameter is appended to the detached list and registered with the collection's
        // serializer. It appears in the tree on the next AttachToTree.
        int length = detachedParameters.Length;
        IParameter[] parameters = new IParameter[length+1];
        for (int i = 0; i < length; i++)
        {
          parameters[i] = detachedParameters[i];
        }
        parameters[length] = parameter;
        this.detachedParameters = parameters;
        ((TaskController.SerializableParameterCollection)collection.serializor).AddParameter(parameter);
      }

      /// <summary>Remove leaf from group.</summary>
      public void RemoveLeaf(IParameter parameter)
      {
        // The parameter is matched by Name and must be present exactly once, because the new array
        // is one shorter. It is also removed from the collection's serializer.
        int length = detachedParameters.Length;
        int i, j = 0;
        IParameter[] parameters = new IParameter[length - 1];
        for (i = 0; i < length; i++)
        {
          if (detachedParameters[i].Name != parameter.Name)
          {
            parameters[j] = detachedParameters[i];
            j++;
          }
        }
        this.detachedParameters = parameters;
        ((TaskController.SerializableParameterCollection)collection.serializor).RemoveParameter(parameter);
      }

      /// <summary>
      /// Reads the group name and builds the leaves for that collection.
      /// </summary>
      protected override void ParseElement(BKXmlTextReader xmlReader)
      {
        name = ParseNode(xmlReader);
        this.AddNode(name);
      }

      /// <summary>
      /// Value-domain, value and unit changes all redraw the leaf through UpdateValueAndUnit.
      /// </summary>
      override public void UpdateValueDomain(int index)
      {
        UpdateValueAndUnit(index);
      }

      /// <summary>
      /// The leaf's value column shows Text(), and names starting with "_HEADLINE_" keep the
      /// headline style.
      /// </summary>
      override public void UpdateName(int index)
      {
        treeView.SetLeafText(nodeIndex, index + leafOffset, parameters[index].LocalName, parameters[index].Text(),
          parameters[index].Name.StartsWith("_HEADLINE_"));
      }

      override public void UpdateValue(int index)
      {
        UpdateValueAndUnit(index);
      }

      public override void UpdateUnit(int index)
      {
        UpdateValueAndUnit(index);
      }

      private void UpdateValueAndUnit(int index)
      {
        // The unit is appended after a space, or nothing is appended when there is no output unit.
        // The branches below are tested in order, and the first match decides how the value is
        // formatted.
        string unitText = "";
        if (parameters[index].UnitOutput != null && parameters[index].UnitOutput.UnitText != null)
        {
          unitText = " " + parameters[index].UnitOutput.UnitText;
        }
        // A DigitsAfterDecimal other than 1 rounds the parsed text to that many digits; otherwise
        // the value is formatted with "f1". For example, "12.346" with 2 digits shows "12.35"
        // followed by the unit text.
        if (parameters[index] is IParameterSingle)
        {
          if (parameters[index].UserObject != null && parameters[index].UserObject is UserObject 
            && ((UserObject)parameters[index].UserObject).DigitsAfterDecimal != 1)
          {
            float tmp = (float)Math.Round(float.Parse(parameters[index].Text(), numberFormatInfo), ((UserObject)parameters[index].UserObject).DigitsAfterDecimal);
            treeView.SetLeafText(nodeIndex, index + leafOffset, parameters[index].LocalName,
              tmp.ToString(numberFormatInfo)  + unitText);
          }
          else
          {
            treeView.SetLeafText(nodeIndex, index + leafOffset, parameters[index].LocalName, parameters[index].Text("f1") + unitText);
          }
        }
        else if (parameters[index] is IParameterDouble 
                  && parameters[index].UnitOutput != null 
                  && IsAffixSupported(parameters[index].UnitOutput.UnitText))
        { // Up scale this value
          // The value is scaled with engineering prefixes. The prefix returned by AppendUnit is
          // placed in front of the unit text.
          UnitsPrefix tp = new UnitsPrefix();
          string scaled  = null;
          string unit = "";
          double val = tp.ValueToPrefixUnitsValue(double.Parse(parameters[index].Text(), numberFormatInfo), tp.precision, FormatType.Eng);
          scaled = val.ToString(numberFormatInfo);
          unit = tp.AppendUnit(double.Parse(parameters[index].Text(), numberFormatInfo), tp.precision, FormatType.Eng);
          if (parameters[index].UnitOutput != null && parameters[index].UnitOutput.UnitText != null)
          {
            unitText = " " + unit + parameters[index].UnitOutput.UnitText;
          }
          treeView.SetLeafText(nodeIndex, index + leafOffset, parameters[index].LocalName, scaled + unitText);
        }
        else if (parameters[index] is IParameterDouble )
        {
          if (parameters[index].UserObject != null && parameters[index].UserObject is UserObject
            && ((UserObject)parameters[index].UserObject).DigitsAfterDecimal != 1)
          {
            double tmp = Math.Round(double.Parse(parameters[index].Text(), numberFormatInfo), ((UserObject)parameters[index].UserObject).DigitsAfterDecimal);
            treeView.SetLeafText(nodeIndex, index + leafOffset, parameters[index].LocalName, tmp.ToString(numberFormatInfo) + unitText);
          }
          else
          {
            treeView.SetLeafText(nodeIndex, index + leafOffset, parameters[index].LocalName, parameters[index].Text("f1") + unitText);
          }
        }
        else if (parameters[index] is IParameterDateTime)
        {
          // Date/time values are shown in local time through the preferences date/time format.
          treeView.SetLeafText(nodeIndex, index + leafOffset, parameters[index].LocalName, form.PreferencesParameters.DateTimeFormat.FormatLocalTime(parameters[index].ValueDateTime, false));
        }
        else if (parameters[index].Name == "AveragingTime" || parameters[index].Name == "TotalAveragingTime")
        {
          // Same [days.]hh:mm:ss.fff layout as in AddNode, followed by the unit text.
          StringBuilder sb = null;
          TimeSpan span = parameters[index].ValueTimeSpan;

          if (sb != null)
          {
            sb.Remove(0, sb.Length);
          }
          else
          {
            sb = new StringBuilder(null, 20);
          }
          if (span.Days != 0)
          {
            sb.Append(span.Days.ToString());
            sb.Append(".");
          }
          sb.Append(span.Hours.ToString("0#"));
          sb.Append(":");
          sb.Append(span.Minutes.ToString("0#"));
          sb.Append(":");
          sb.Append(span.Seconds.ToString("0#"));
          sb.Append(".");
          sb.Append(span.Milliseconds.ToString("00#"));
          treeView.SetLeafText(nodeIndex, index + leafOffset, parameters[index].LocalName, sb.ToString() + unitText);
        }
        else if ((parameters[index].Name == "PreWeighting" || parameters[index].Name == "PostWeighting")
                  && parameters[index].Undefined)
        {
          // An undefined weighting shows the localized "Undefined" text instead of a value.
          treeView.SetLeafText(nodeIndex, index + leafOffset, parameters[index].LocalName, model.Localization.GetString("GUI.Undefined"));
        }
        else if (parameters[index].Name == "FrequencySelector"
                  || parameters[index].Name == "HigherFrequency"
                  || parameters[index].Name == "LowerFrequency"
                  || parameters[index].Name == "WBHigherFrequency"
                  || parameters[index].Name == "WBLowerFrequency"
                  || parameters[index].Name == "GeneratorHigherFrequency"
                  || parameters[index].Name == "GeneratorLowerFrequency"
                  || parameters[index].Name == "LACZeqHigherFrequency"
                  || parameters[index].Name == "LACZeqLowerFrequency")
        {
          // The '.' in the value text is replaced by the configured decimal separator. For
          // example, "1000.5" with "," shows "1000,5". DecimalSeparator_AfterChange checks the
          // same list of names, so both lists must be kept equal.
          string locDecSeparator = GetParameter("DecimalPoint").ValueString;
          treeView.SetLeafText(nodeIndex, index + leafOffset, parameters[index].LocalName,
            parameters[index].Text().Replace(".", locDecSeparator) + unitText);
        }
        else if(parameters[index].Name == "SegmentOrder")
        {
          // The enum value is shown as an image whose name follows the order of the list in
          // HandleSetupParameter. Values not listed leave img null.
          SegmentOrder order = (SegmentOrder)parameters[index].Value;
          string img = null;
          switch(order)
          { 
            case SegmentOrder.RightUpLeft:
              img = "RIGHT_UP_LEFT";
              break;
            case SegmentOrder.RightDownLeft:
              img = "RIGHT_DOWN_LEFT";
              break;
            case SegmentOrder.RightUpRight:
              img = "RIGHT_UP_RIGHT";
              break;
            case SegmentOrder.RightDownRight:
              img = "RIGHT_DOWN_RIGHT";
              break;
            case SegmentOrder.LeftUpRight:      
              img = "LEFT_UP_RIGHT";
              break;
            case SegmentOrder.LeftDownRight:
              img = "LEFT_DOWN_RIGHT";
              break;
            case SegmentOrder.LeftUpLeft:
              img = "LEFT_UP_LEFT";
              break;
            case SegmentOrder.LeftDownLeft:
              img = "LEFT_DOWN_LEFT";
              break;
            case SegmentOrder.DownRightUp:
              img = "DOWN_RIGHT_UP";
              break;
            case SegmentOrder.DownLeftUp:
              img = "DOWN_LEFT_UP";
              break;
            case SegmentOrder.DownRightDown:
              img = "DOWN_RIGHT_DOWN";
              break;
            case SegmentOrder.DownLeftDown:
              img = "DOWN_LEFT_DOWN";
              break;
            case SegmentOrder.UpRightDown:
              img = "UP_RIGHT_DOWN";
              break;
            case SegmentOrder.UpLeftDown:
              img = "UP_LEFT_DOWN";
              break;
            case SegmentOrder.UpRightUp:
              img = "UP_RIGHT_UP";
              break;
            case SegmentOrder.UpLeftUp:
              img = "UP_LEFT_UP";
              break;
          
          }
          treeView.SetLeafImage(nodeIndex, index + leafOffset, parameters[index].LocalName, img);
        }
        else
        {
          // Default: the value text plus the unit, in headline style for "_HEADLINE_" names.
          treeView.SetLeafText(nodeIndex, index + leafOffset, parameters[index].LocalName, parameters[index].Text() + unitText, parameters[index].Name.StartsWith("_HEADLINE_"));
        }
      }
      
      /// <summary>
      /// Greys out or enables the leaf that matches the parameter at this index.
      /// </summary>
      override public void UpdateEnabled(int index)
      {
        treeView.SetLeafEnabled(nodeIndex, index + leafOffset, parameters[index].Enabled);
      }

      protected override void Dispose(bool disposing)
      {
        // The handlers added by the constructors are removed only when the parameters can still be
        // found. The owned collection is then disposed before the base cleanup.
        IParameter param = GetParameter("TimeFormat");
        if (param != null)
        {
          param.AfterChange -= new ParameterEventHandler(TimeFormatAfterChange);
        }
        param = GetParameter("DecimalPoint");
        if (param != null)
        {
          param.AfterChange -= new ParameterEventHandler(DecimalSeparator_AfterChange);
        }

        if (collection != null)
        {
          collection.Dispose();
          collection = null;
        }
        base.Dispose(disposing);
      }
 
      /// <summary>
      /// Only the group name is written, because parsing rebuilds the leaves from the named
      /// collection.
      /// </summary>
      public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
      {
        xmlTextWriter.WriteStartElement("ParameterGroup");
        xmlTextWriter.WriteString(name);
				xmlTextWriter.WriteEndElement();
      }

      /// <summary>
      /// Only date/time-zone parameters depend on the time format, so only their leaves are
      /// redrawn.
      /// </summary>
      void TimeFormatAfterChange(object sender, ParameterEventArgs e)
      {
        if (parameters != null)
        {
          for (int i = parameters.Length, j = 0; j < i; j++)
          {
            if (parameters[j] is IParameterDateTimeZone)
            {
              this.UpdateValueAndUnit(j);
            }
          }
        }
      }
      /// <summary>
      /// Only the frequency parameters use the decimal separator, so only their leaves are redrawn.
      /// </summary>
      void DecimalSeparator_AfterChange(object sender, ParameterEventArgs e)
      {
        if (parameters != null)
        {
          for (int i = parameters.Length, j = 0; j < i; j++)
          {
            if (parameters[j].Name == "FrequencySelector"
                || parameters[j].Name == "HigherFrequency"
                || parameters[j].Name == "LowerFrequency"
                || parameters[j].Name == "WBHigherFrequency"
                || parameters[j].Name == "WBLowerFrequency"
                || parameters[j].Name == "GeneratorHigherFrequency"
                || parameters[j].Name == "GeneratorLowerFrequency"
                || parameters[j].Name == "LACZeqHigherFrequency"
                || parameters[j].Name == "LACZeqLowerFrequency")  
            {
              this.UpdateValueAndUnit(j);
            }
          }
        }
      }
    }
    /// <summary>
    /// Command values are stored in SetupNode.nodeItems and as the user objects of command leaves,
    /// and they are serialized by name.
    /// </summary>
    private enum Commands
    {
      ScreenCalibration,
      ParameterConfiguration,
    }

    /// <summary>
    /// The user object of each configuration leaf. Because it is a struct, every leaf keeps its own
    /// copy of these values as they were when it was added, including nodeIndex, until the node is
    /// reattached.
    /// </summary>
    internal struct SelectionGroup 
    { 
      public ParameterSelection selection;
      public ParameterCollection parameterCollection;
      public int nodeIndex;
      public string parameterName;
      public ParameterConfiguration configuration;
    }
  }
}
