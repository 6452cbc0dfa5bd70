/*
 * Runs an overview page that shows the working project's relations in a four-column measurement
 * list, one column per entry of functionNames, and reacts to clicks on that list. The list is
 * rebuilt by UpdateValueDomain(0) when the RelationsLoaded parameter changes or localization is
 * redone, while the BATask parameter only relabels the column headers. Clicks are queued on the
 * form dispatcher and then toggle exclusion, open a one-entry menu leading to the annotations
 * page, or show a status panel built from GetStatus. Between the view's Enter and Exit events the
 * controller listens to persistent data changes and updates single rows, using clickedGlobalColumn
 * to pick the column.
 */
using System;
using PRIROLOR.BasicEnv.Presentation;
using Parameter=PRIROLOR.Platform.Utility.IParameter;
using MeasurementClickParts=PRIROLOR.BasicEnv.Presentation.CppMeasurementListMultiColumn.MeasurementClickParts;
using MeasurementClickEventArgs=PRIROLOR.BasicEnv.Presentation.CppMeasurementListMultiColumn.MeasurementClickEventArgs;
using StatusCategory=PRIROLOR.BasicEnv.Presentation.CppExternal.StatusCategory;
using ILocalizable=PRIROLOR.Platform.Utility.ILocalizable;
using ILocalizationManager=PRIROLOR.Platform.Utility.ILocalizationManager;
using BACalculation=PRIROLOR.BasicEnv.Calculations.BACalculation;
using DropDownContents=PRIROLOR.BasicEnv.Presentation.CppDropDownList.DropDownContents;

namespace PRIROLOR.BasicEnv.Application
{
  public class BAResultOverviewControllerEventArgs : EventArgs
  {
    public int dropDownReason;
  }

  /// <summary>
  /// Overviewcontroller for virtual instrument
  /// </summary>
  public class BAResultOverviewController : ParameterController, ILocalizable
  {
    ViewController viewController;
    /// <summary>
    /// Name of the row last clicked, kept so that the menu callback, which runs later through the
    /// dispatcher, still knows which relation to open annotations for.
    /// </summary>
    string inputRelation;
    CppMeasurementListMultiColumn measurementList;
    /// <summary>
    /// Index into functionNames of the last clicked column, or -1 when none is known; ValidColumn
    /// may fill it in from Function.
    /// </summary>
    int clickedGlobalColumn;
    /// <summary>
    /// Overwritten by every GetStatus call with the spectrum and status parameters of the function
    /// last asked about.
    /// </summary>
    Parameter spectrumParameter;
    Parameter statusParameter;
    /// <summary>
    /// Maps a list column to its function name: column 0 is L1, 1 is L2, 2 is B2 and 3 is T2.
    /// </summary>
    private string[] functionNames = {"L1", "L2", "B2", "T2"};

    public BAResultOverviewController(IModel model,
                                      CppControl parent, 
                                      DynamicForm form, 
                                      System.Collections.ArrayList selectionCollections,
                                      ViewController viewController,
                                      Platform.Utility.BKXmlTextReader xmlReader) 
      : base(model, parent, form)
    {
      this.viewController = viewController;
      clickedGlobalColumn = -1;
      viewController.Enter+=new EventHandler(BAResultOverviewController_Enter);
      viewController.Exit+=new EventHandler(BAResultOverviewController_Exit);

      // The list is created before ParseObject runs, because ParseElement hands the parsed
      // Location straight to this control.
      measurementList = new CppMeasurementListMultiColumn(parent);
      // Eleven text lines high, and narrowed by one column width so the scroll bar placed below
      // fits inside the 240 pixel width.
      measurementList.HeightWidth(11*CppControlStyle.LineHeight, 240 - CppControlStyle.ColumnWidth);
      measurementList.ElementClass = ElementClass.MeasurementListMultiColumn;
      measurementList.Visible = true;
      parent.CppControls.Add(measurementList);

      ParseObject(xmlReader, "Overview");

      // Index 0 of these arrays drives the list rebuild and index 1 the header text in
      // UpdateValue.
      parameterNames = new string[2];
      parameters = new Parameter[2];
      parameterNames[0] = "RelationsLoaded";
      parameterNames[1] = "BATask";

      model.Localization.Localize(this, "");
      measurementList.MeasurementClick += new EventHandler(measurementList_MeasurementClick);

      viewController.Scrollable = measurementList;
      viewController.theScrollBar.Height = 11*CppControlStyle.LineHeight;
      viewController.theScrollBar.Visible = true;
      // The scroll bar sits directly right of the list, at x = 240 - ColumnWidth and on the list's
      // own Y.
      viewController.theScrollBar.Location = new System.Drawing.Point(240 - CppControlStyle.ColumnWidth, measurementList.Location.Y);
    }

    private void BAResultOverviewController_Enter(object sender, EventArgs e)
    {
      // Data change events are only handled while the page is entered; Exit removes this
      // subscription again.
      model.PersistentData.Changed += new PersistentDataChangedEventHandler(PersistentData_Changed);
    }

    private void BAResultOverviewController_Exit(object sender, EventArgs e)
    {
      model.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);
      // The clicked column survives only when the exit goes to a back page, so returning keeps the
      // column context; any other exit resets it to -1.
      if (!(e is PageEnterArgs) || !(e as PageEnterArgs).BackPage)
      {
        clickedGlobalColumn = -1;
      }
    }

    private void measurementList_MeasurementClick(object sender, EventArgs e)
    {
      // Defers click handling to the form dispatcher instead of running it inside the list's
      // event.
      form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(Dispatched_measurementList_MeasurementClick), e);
    }

    private void Dispatched_measurementList_MeasurementClick(object e)
    {
      MeasurementClickEventArgs ea = (MeasurementClickEventArgs)e;

      // Set before the switch, so even a click whose case does nothing changes the column used
      // later by ValidColumn and DoShowAnnotations.
      clickedGlobalColumn = ea.globalColumn;

      switch (ea.Part)
      {
        case MeasurementClickParts.Excluded:
        {
          IPersistentDataFunctionProject pdProject = (IPersistentDataFunctionProject)GetParameter("WorkingProject").Value;
          if (pdProject != null)
          {
            // ea.Arg carries the relation name for this part; the lookup uses the clicked column's
            // function.
            IPersistentDataRelation rel = pdProject.Functions[functionNames[clickedGlobalColumn]].Relations[(string)ea.Arg];
            // Only stored relations that hold data can be toggled; a temporary or empty one is
            // ignored.
            if (rel!=null && rel.HasData && !rel.Temporary)
            {
              form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(DispatchedExclude), rel, true, false);
              // In traffic mode the L1 and L2 columns are paired, so toggling one also queues a
              // toggle of the same relation name in the other column. The pair is only checked for
              // null, and each queued call flips its own flag independently.
              if (IsTraffic)
              {
                if (clickedGlobalColumn==0 || clickedGlobalColumn==1)
                {
                  int otherColumn;
                  if (clickedGlobalColumn == 0)
                    otherColumn = 1;
                  else
                    otherColumn = 0;
                  rel = pdProject.Functions[functionNames[otherColumn]].Relations[(string)ea.Arg];
                  if (rel != null)
                    form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(DispatchedExclude), rel, true, false);
                }
              }
            }
          }
          break;
        }
        case MeasurementClickParts.Name:
          inputRelation = ea.Name;
          IPersistentDataFunctionProject pdp_Name = (IPersistentDataFunctionProject)GetParameter("WorkingProject").Value;
          if (pdp_Name != null)
          {
            // In map-based mode the menu opens even when the clicked column's function has no
            // relation of that name, since DoShowAnnotations can create it.
            if (IsMapBased || pdp_Name.Functions[functionNames[clickedGlobalColumn]].Relations[inputRelation] != null)
            {
              ShowMeasurementMenu(new System.Drawing.Point(20 + clickedGlobalColumn*45, ((CppControl)measurementList).GlobalLocation.Y + 20*ea.line));
            }
          }
          break;
        case MeasurementClickParts.Annotation:
          inputRelation = ea.Name;
          DoShowAnnotations(inputRelation);
          break;
        case MeasurementClickParts.Smiley:
          inputRelation = ea.Name;
          uint status;
          // Status is summed over all frequencies of this relation; a relation with no status data
          // gives 0.
          GetStatus(inputRelation, out status, functionNames[clickedGlobalColumn]);
          string func = functionNames[clickedGlobalColumn];
          // T2 has no status parameters of its own, so the panel is labelled with the function
          // chosen in CalculateUsing, matching the substitution inside GetStatus.
          if (func == "T2")
            func = GetParameter("CalculateUsing").Text();
          ShowMeasStatusPanel(new System.Drawing.Point(40 + clickedGlobalColumn*45, ((CppControl)measurementList).GlobalLocation.Y + 20*ea.line), status, func, true);
          break;
      }
    }

    private void DispatchedExclude(object arg)
    {
      IPersistentDataRelation rel = (IPersistentDataRelation)arg;
      // Flips the flag rather than setting it; the resulting change event lets pd_changedDoIt grey
      // or ungrey the row.
      rel.Excluded = !rel.Excluded;
    }

    private void ShowMeasurementMenu(System.Drawing.Point location)
    {
      // The menu holds one entry, so counter ends at 1; more entries need a larger length here.
      int dropDownLength = 1;
      DropDownContents ddContent = new DropDownContents(dropDownLength);
      ddContent.Indentation = null;
      
      ILocalizationManager lm = model.Localization;
      
      int counter = 0;
      ddContent.SelectionNames[counter] = lm.GetString("GUI.DropDownList.Annotations");
      // The selection object is the handler that SelectedItem invokes when this entry is chosen.
      ddContent.SelectionObjects[counter++] = new EventHandler(ShowAnnotations);

      ShowDropDownList(ddContent, location, false);
    }

    /// <summary>
    /// Builds a relation's status by OR-ing its status words over all frequencies, looked up in the
    /// parameters named after the function.
    /// </summary>
    private void GetStatus(string relation, out uint status, string func)
    {
      if (func == "T2")
        func = GetParameter("CalculateUsing").Text();

      // Parameter names are the function name with a fixed suffix, for example L1RelationSpectrum
      // and L1RelationStatus.
      spectrumParameter = GetParameter(func + "RelationSpectrum");
      statusParameter = GetParameter(func + "RelationStatus");

      // we check if the relation and the frequency are available
      // In that case we use the result to display status information
      status = 0;
      // The spectrum parameter's UserObject must be an array of relation names; its order gives
      // the row index into the status values.
      if (spectrumParameter != null && spectrumParameter.UserObject != null && spectrumParameter.UserObject is string[])
      {
        string[] relations = (string[])spectrumParameter.UserObject;
        if (relations != null)
        {
          int relationIndex = -1;
          for (int i=0; i<relations.Length; i++)
            if (relations[i] == relation)
            {
              relationIndex = i;
              break;
            }

          int numberOfFrequencies;
          // The frequency index only has to exist; its value is not used, while
          // numberOfFrequencies sets the row width.
          int frequencyIndex = CurrentFrequency(out numberOfFrequencies);
          if (relationIndex != -1 && frequencyIndex != -1)
          {
            if (statusParameter != null && !statusParameter.Undefined)
            {
              // Status values are stored as a flat int array with one row per relation. For
              // relationIndex 2 and 5 frequencies, entries 10 to 14 are OR-ed together, so a bit
              // set at any frequency shows up in the result.
              for (int frequencies=0; frequencies<numberOfFrequencies; frequencies++)
                status |= (uint)((int[])statusParameter.Value)[relationIndex*numberOfFrequencies + frequencies];
            }
          }
        }
      }
    }

    /// <summary>
    /// The working project's entry for the current Function, or null when there is no working
    /// project.
    /// </summary>
    IPersistentDataFunction CurrentFunction
    {
      get
      {
        IPersistentDataFunctionProject p = (IPersistentDataFunctionProject)GetParameter("WorkingProject").Value;
        if (p != null)
          return p.Functions[Function];
        return null;
      }
    }

    public override void UpdateValue(int index)
    {
      Parameter p = parameters[index];
      if (p==null)
        return;

      // Any exception while updating is traced with the parameter name; development builds turn it
      // into an InvalidOperationException, other builds carry on.
      try
      {
        switch(index)
        {
          case 0: // update of measurement list
          {
            IPersistentDataFunctionProject pdProject = (IPersistentDataFunctionProject)model.SetupParameters["WorkingProject"].Value;
            if (pdProject != null)
            {
              UpdateValueDomain(0);
            }
            break;
          }

          case 1:// Supplementary quantities flag
          {
            // When BATask is on, the first column header is blank and the other three keep their
            // localized function names.
            if ((OffOn)p.Value == OffOn.on)
            {
              measurementList.SetHeader("", model.Localization.GetString("BAFunction.Enum.L2"), model.Localization.GetString("BAFunction.Enum.B2"), model.Localization.GetString("BAFunction.Enum.T2"));
            }
            else
            {
              measurementList.SetHeader(model.Localization.GetString("BAFunction.Enum.L1"), model.Localization.GetString("BAFunction.Enum.L2"), model.Localization.GetString("BAFunction.Enum.B2"), model.Localization.GetString("BAFunction.Enum.T2"));
            }
            break;
          }
        }
      }
      catch
      {
        string text = "BAResultOverviewController.UpdateValue: Parameter " + p.Name;
        DebugTraces.DebugPrint.Trace(text, true);
        if (isDevelopmentBuild) throw new System.InvalidOperationException(text);
      }
    }

    /// <summary>
    /// Parameter update DOMAIN
    /// </summary>
    /// <param name="index">
    /// The <see cref="System.Int32"/>
    /// </param>
    public override void UpdateValueDomain(int index)
    {
      switch (index)
      {
        case 0: // update of measurement list
        {
          IPersistentDataFunctionProject pdProject = (IPersistentDataFunctionProject)GetParameter("WorkingProject").Value;
          if (pdProject != null)
          {
            // Locked while the list is cleared and refilled, so other code that locks the same
            // list never sees it half built.
            lock (measurementList)
            {
              measurementList.Clear();
              bool levelPlanned = (OffOn)model.SetupParameters["LevelPlannedMeas"].Value == OffOn.on;
              bool reverbPlanned = (OffOn)model.SetupParameters["ReverbPlannedMeas"].Value == OffOn.on;
              bool someRelation = false;
              // A relation with no data or a temporary one is never listed, in both the planned
              // and the unplanned branch.
              for (int function=0; function<4; function++)
              {
                int relationCount = pdProject.Functions[functionNames[function]].Relations.Count;
                if (relationCount > 0)
                  someRelation = true;
                // Planned measurements are grouped by source: level planning applies to L1 and L2,
                // and reverb planning applies to T2.
                if ((levelPlanned && (function == 0 || function == 1))
                 || (reverbPlanned && function == 3))
                {
                  // loop through all source numbers
                  int maxSourceNumber;
                  if (function == 3)
                    maxSourceNumber = model.SetupParameters["NoOfReverbSources"].ValueInt32;
                  else
                    maxSourceNumber = model.SetupParameters["NoOfLevelSources"].ValueInt32;
                  // Source numbers count from 1; relations whose parsed source number matches none
                  // of 1 to max are not shown.
                  for (int sourceNumber=1; sourceNumber<=maxSourceNumber;sourceNumber++)
                  {
                    // Reset for every source, so a heading row is added each time the measurement
                    // name changes within that source's pass.
                    string oldMeasurementName = "";
                    for (int i=0; i<relationCount; i++)
                    {
                      IPersistentDataRelation relation = pdProject.Functions[functionNames[function]].Relations[i];
                      if (relation != null)
                      {
                        StatusCategory relstatus = StatusCategory.green;
                        if (!relation.Temporary)
                        {
                          uint result = 0;
                          if (relation.HasData)
                          {
                            int pos;
                            // The name must have a number between its first character and an R.
                            // For a name such as "S3R2", pos is 2, "3" gives source 3 and "S3"
                            // becomes the heading. Without an R, or with non-digits there,
                            // Substring or int.Parse throws.
                            pos = relation.Name.IndexOf("R");
                            if (sourceNumber == int.Parse(relation.Name.Substring(1,pos-1)))
                            {
                              string measurementName = relation.Name.Substring(0,pos);
                              if (oldMeasurementName != measurementName)
                              {
                                oldMeasurementName = measurementName;
                                // The heading row uses the default green status, before any status
                                // is read.
                                measurementList.AddMeasurement(oldMeasurementName, oldMeasurementName, functionNames[function], relstatus, false, true, false, oldMeasurementName, true);
                              }
                              GetStatus(relation.Name,out result, functionNames[function]);
                              // The relation row gets the status evaluated from GetStatus and is
                              // drawn as excluded when the relation is excluded or holds no data.
                              relstatus = EvaluateRTStatus(result);
                              measurementList.AddMeasurement(relation.Name, LocalSourceReceiverName(relation.Name), functionNames[function], relstatus, relation.HasAnnotations, true, relation.Excluded || !relation.HasData, relation.Name, false);
                            }
                          }
                        }
                      }
                    }
                  }
                }
                else
                {
                  // loop through all relations
                  for (int i=0; i<relationCount; i++)
                  {
                    IPersistentDataRelation relation = pdProject.Functions[functionNames[function]].Relations[i];
                    if (relation != null)
                    {
                      StatusCategory relstatus = StatusCategory.green;
                      if (!relation.Temporary)
                      {
                        uint result = 0;
                        if (relation.HasData)
                        {
                          GetStatus(relation.Name, out result, functionNames[function]);
                          relstatus = EvaluateRTStatus(result);
                          measurementList.AddMeasurement(relation.Name, LocalSourceReceiverName(relation.Name), functionNames[function], relstatus, relation.HasAnnotations, true, relation.Excluded || !relation.HasData, relation.Name, false);
                        }
                      }
                    }
                  }
                }
                // someRelation never goes back to false, so after the loop the list is enabled
                // when any of the four functions has at least one relation.
                measurementList.Enabled = someRelation;
              }
            }
          }
          break;
        }
      }
    }

    protected override void SelectedItem(bool ok)
    {
      base.SelectedItem(ok);

      // Invokes the EventHandler stored with the chosen menu entry, which in this file is
      // ShowAnnotations.
      if (ok && dropDownSelectedObject != null)
      {
         ((EventHandler)dropDownSelectedObject)(this, null);
      }
    }

    private void ShowAnnotations(object sender, EventArgs e)
    {
      form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(Dispatched_ShowAnnotations), e);
    }

    private void Dispatched_ShowAnnotations(object e)
    {
      // The drop-down is closed before the annotations page is entered.
      CloseAll();
      DoShowAnnotations(inputRelation);
    }

    private void DoShowAnnotations(object container)
    {
      AnnotationPageEnterEventArgs enterArgs = new AnnotationPageEnterEventArgs();

      string function;
      // Falls back to the current Function when no valid column was clicked, for example after
      // Exit reset it.
      if (clickedGlobalColumn >= 0 && clickedGlobalColumn < functionNames.Length)
      {
        function = functionNames[clickedGlobalColumn];
      }
      else
      {
        function = Function;
      }

      string relationName = (string)container;

      IPersistentDataFunctionProject pdProject = (IPersistentDataFunctionProject)GetParameter("WorkingProject").Value;
      if (pdProject != null)
      {
        // create relation if needed
        IPersistentDataRelation relation = pdProject.Functions[function].Relations[relationName];
        // A missing relation is created between CreateRelationBegin and CreateRelationEnd, with
        // its measurement name set to the relation name, so annotations can be attached to
        // something not yet measured.
        if (relation == null)
        {
          relation = pdProject.Functions[function].CreateRelationBegin(relationName);
          relation.MeasurementName = relationName;
          relation.CreateRelationEnd();
        }

        enterArgs.container = relation;
        // The overview page is not exited when the annotations page is entered.
        enterArgs.ExitPreviousPage = false;
        applicationController.EnterAnnotationsPage(enterArgs);
      }
    }

    /// <summary>
    /// Copies of a changed node's properties, read on the thread that raised the change, before the
    /// call moves to the form's thread.
    /// </summary>
    struct SourceReceiverInfo
    {
      public SourceReceiverInfo(String name, String location, Boolean nodeHasAnnotations, Boolean temporary)
      {
        this.name = name;
        this.location = location;
        this.nodeHasAnnotations = nodeHasAnnotations;
        this.temporary = temporary;
        this.owningSource = "";
      }
      public String name;               //name of this IPersistentDataSourceReceiverNode
      public String location;           //location of this IPersistentDataSourceReceiverNode
      public Boolean nodeHasAnnotations;//this object has annotations
      public Boolean temporary;         //this object is temporarily created;
      public String owningSource;       //for IPersistentDataReceiver: the name of the source to which it belongs
    }

    /// <summary>
    /// Copies of a changed relation's properties taken before the change is moved to the form's
    /// thread.
    /// </summary>
    struct RelationInfo
    {
      public RelationInfo(String MeasurementName, Boolean Excluded, Boolean Temporary, Boolean HasData, Boolean HasAnnotations, String Name)
      {
     	this.MeasurementName = MeasurementName; 
   	    this.Excluded = Excluded; 
  	    this.Temporary = Temporary; 
   	    this.HasData = HasData; 
   	    this.HasAnnotations = HasAnnotations; 
        this.Name = Name;
      }
      public String MeasurementName;
      public Boolean Excluded;
      public Boolean Temporary;
      public Boolean HasData;
      public Boolean HasAnnotations;
      public String Name;
    };
    
    private delegate void DelegateInitializeOverview();
    private delegate void DelegateInvokePD_changed(PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject, SourceReceiverInfo sourceReceiverInfo, RelationInfo relationInfo);
    private void InvokePD_changed(PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject, SourceReceiverInfo sourceReceiverInfo, RelationInfo relationInfo)
    {
      pd_changedDoIt(objectType, changedObject, eventType, oldFullPath, userObject, sourceReceiverInfo, relationInfo);
    }

    /// <summary>
    /// When the changed object is neither a node nor a relation, the matching info struct keeps its
    /// default values, with null strings and false flags.
    /// </summary>
    protected void PersistentData_Changed(PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject)
    {
      IPersistentDataSourceReceiverNode sourceReceiverNode = changedObject as IPersistentDataSourceReceiverNode;
      SourceReceiverInfo sourceReceiverInfo = new SourceReceiverInfo();
      if (sourceReceiverNode != null)
      {
        sourceReceiverInfo = new SourceReceiverInfo(sourceReceiverNode.Name, sourceReceiverNode.Location, sourceReceiverNode.HasAnnotations, sourceReceiverNode.Temporary);
        if (sourceReceiverNode is IPersistentDataReceiver)
          sourceReceiverInfo.owningSource = ((IPersistentDataReceiver)sourceReceiverNode).Source;
      }

      IPersistentDataRelation relation = changedObject as IPersistentDataRelation;
      RelationInfo relationInfo = new RelationInfo();
      if (relation != null)
        relationInfo = new RelationInfo(IsMapBased ? relation.Name : relation.MeasurementName, relation.Excluded, relation.Temporary, relation.HasData, relation.HasAnnotations, relation.Name);

      // List updates have to run on the form's thread, so a change raised on another thread is
      // forwarded synchronously through form.Invoke.
      if (form.InvokeRequired)
      {
        form.Invoke(new DelegateInvokePD_changed(InvokePD_changed), new object[]{objectType, changedObject, eventType, oldFullPath, userObject, sourceReceiverInfo, relationInfo});
      }
      else
      {
        pd_changedDoIt(objectType, changedObject, eventType, oldFullPath, userObject, sourceReceiverInfo, relationInfo);
      }
    }

    private void pd_changedDoIt(PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject, SourceReceiverInfo sourceReceiverInfo, RelationInfo relationInfo)
    {
      // Only exclusion and annotation changes of relations update the list; source, receiver and
      // function events are accepted and ignored.
      switch (objectType)
      {
        case PersistentDataObjectType.Relation:
        {
          switch ((PersistentDataRelationEventType)eventType)
          {
            case PersistentDataRelationEventType.Excluded:
            {
              // The row is updated only in the clicked column, or in the column deduced from
              // Function; if neither is known, nothing changes.
              if (ValidColumn())
              {
                  measurementList.SetMeasurementExcluded(relationInfo.Name, functionNames[clickedGlobalColumn], relationInfo.Excluded || !relationInfo.HasData);
                  // Mirrors the paired L1/L2 toggle made on click, so both traffic columns show
                  // the same excluded state.
                  if (IsTraffic)
                  {
                    if (clickedGlobalColumn==0 || clickedGlobalColumn==1)
                    {
                      int otherColumn;
                      if (clickedGlobalColumn == 0)
                          otherColumn = 1;
                      else
                          otherColumn = 0;
                      measurementList.SetMeasurementExcluded(relationInfo.Name, functionNames[otherColumn], relationInfo.Excluded || !relationInfo.HasData);
                    }
                  }
              }
              break;
            }

            case PersistentDataRelationEventType.AnnotationAdded:
            {
              if (ValidColumn())
              {
                measurementList.SetMeasurementAnnotations(relationInfo.Name, functionNames[clickedGlobalColumn], relationInfo.HasAnnotations);
              }
              break;
            }
          }
          break;
        }
        case PersistentDataObjectType.Source:
        {
          break;
        }
        case PersistentDataObjectType.Receiver:
        {
          break;
        }
        case PersistentDataObjectType.Function:
        {
          break;
        }
      }
    }

    private bool ValidColumn()
    {
      if (clickedGlobalColumn < 0) 
      {
        // This can happen when a source or receiver was measured from the RTA page.
        // Hence a 'clicked' column was not set. In that case we try to deduce from the 
        // current function.
        String function = Function;
        // The deduced column is stored, so later calls keep it until Exit resets it.
        for (int i = 0; i < functionNames.Length; ++i)
        {
          if (function == functionNames[i])
          {
            clickedGlobalColumn = i;
            break;
          }
        }

      }
      return (clickedGlobalColumn >= 0 && clickedGlobalColumn < functionNames.Length);
    }
    
    protected override void Dispose(bool disposing)
    {
      if (!disposed)
      {
        try
        {
          // All handlers added in the constructor and on Enter are removed; base.Dispose still
          // runs in the finally block if removing one of them throws.
          lock(this)
          {
            if (disposing)
            {
              model.Localization.RemoveAutoLocalization(this, "");
              measurementList.MeasurementClick -= new EventHandler(measurementList_MeasurementClick);
              model.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);
              viewController.Enter -= new EventHandler(BAResultOverviewController_Enter);
              viewController.Exit -= new EventHandler(BAResultOverviewController_Exit);
            }
          }
        }
        finally
        {
          base.Dispose(disposing);
        }
      }
    }

    /// <summary>
    /// Called then an "non-overview page" is entered.
    /// </summary>
    public override void DeConnect()
    {
    }

    /// <summary>
    /// Called then an "non-overview page" is left.
    /// </summary>
    public override void ReConnect()
    {
    }

    protected override void ParseElement(Platform.Utility.BKXmlTextReader xmlReader)
    {
      string name = xmlReader.Name;
      switch(name)
      {
        case "Location":
        {
          xmlReader.Read();
          if (xmlReader.NodeType == System.Xml.XmlNodeType.Text)
          {
            string monitorString = xmlReader.Value;
            // The text is the "column,row" pair written by BKXmlSerialize and positions the list
            // inside the parent.
            ParseLocation(monitorString, measurementList, parent);
          }
          break;
        }
        default:
        {
          // Any other child element is skipped.
          DiscardTag(xmlReader, name);
          break;
        }
      }
    }

    /// <summary>
    /// Serializing
    /// </summary>
    /// <param name="xmlTextWriter"></param>
    public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
    {
      xmlTextWriter.WriteStartElement("Overview");

      xmlTextWriter.WriteStartElement("Location");
      // Written as column then row, for example "2,5", the form ParseElement reads back under
      // Location.
      xmlTextWriter.WriteString(measurementList.Column.ToString() + "," + measurementList.Row.ToString());
      xmlTextWriter.WriteEndElement();

      xmlTextWriter.WriteEndElement();
    }

    public bool Localize(ILocalizationManager lm, System.Reflection.Assembly assembly, string contextName, string componentName)
    {
      // Source and receiver prefixes are reloaded before the rebuild, so the relation rows are
      // shown in the new language.
      GetSourceReceiverPrefixes(lm);
      UpdateValueDomain(0);
      return true;
    }

  }
}
