/*
 * Builds and drives a spectrum chart for one form. The outer controller creates a CppSpectrumView,
 * adds it to the parent control, and keeps a list of BaseGraphController objects. Each graph
 * shares that view and is bound to one main parameter, drawn at its own graphNumber. Initialize
 * disconnects, rebuilds the x-axis from one of two parameters, places the view, connects, and then
 * hands parameters and the display range to graphs 0 and 1. Clicks on the x- and y-axes open
 * drop-down lists, and SelectedItem routes the chosen entry by dropdownReason. The display range,
 * y range and graph bindings are written to and read from XML elements.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Data;
using EventHandler = System.EventHandler;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
   #region BaseSpectrumController
   /// <summary>
   /// Owns the spectrum view and its graph controllers. It routes axis menus, table-page entry and
   /// XML persistence for them.
   /// </summary>
   public class BaseSpectrumController :ParameterController
   {
      #region private variables

      /// <summary>
      /// Set by the "Absolute" and "dB" entries in SelectedItem. It starts as dB.
      /// </summary>
      protected DataFormat dataFormat = DataFormat.dB;
      protected bool accelerometer;
      /// <summary>
      /// False for the template types BA, DUALCHBA, NMT, RT and SI. When false, the x-axis menu
      /// gets no low or high display entries, and graphs are told not to apply a display range.
      /// </summary>
      protected bool dispRangeOk;
      protected string myCtrlName = "No Name";
      /// <summary>
      /// Index set passed to Connect and Disconnect by ReConnect and DeConnect.
      /// </summary>
      protected int[] indices;
      protected bool isTableViewSelected;
      /// <summary>
      /// Captured from the model's template at construction and used only to compute dispRangeOk.
      /// </summary>
      protected string templateTypeName;

      #endregion

      #region variables

      protected CppSpectrumView spectrum;
      /// <summary>
      /// Holds BaseGraphController instances. Several methods index entries 0 and 1 directly, so
      /// they need at least two graphs.
      /// </summary>
      protected ArrayList graphs = new ArrayList();
      protected int graphNumber;

      /// <summary>
      /// Count of entries built by xAxisClickAction. It is -1 until the first x-axis click.
      /// </summary>
      protected int xAxisDdEntries = -1;
      /// <summary>
      /// Cached display range bounds. XML parsing and AdjustDisplayRange fill them, and they are
      /// forwarded to every graph through UpdateDisplayRange.
      /// </summary>
      protected string lowDispFreq = string.Empty;
      protected string hghDispFreq = string.Empty;

      protected string uiCursorPos = string.Empty; // Cursor frequency POS
      /// <summary>
      /// True between a completed Initialize and the next Initialize. It makes Initialize
      /// disconnect before rebinding.
      /// </summary>
      protected bool connected;
      /// <summary>
      /// Set only by BaseSpectrum after it subscribes to NoOfDecimals. Dispose uses it to decide
      /// whether to unsubscribe.
      /// </summary>
      protected bool connectedToPreferences;
      /// <summary>
      /// True only while Connect or ReConnect runs from this controller.
      /// </summary>
      protected bool reconnecting;
      protected CppTableView.SpectrumTableType tableType;

      /// <summary>
      /// Set only by the viewer constructor. It removes the Table entry from the y-axis menu.
      /// </summary>
      protected bool isInViewer = false;                   // Are we connected to the viewer
      #endregion

      #region constructors and destructor

      /// <summary>
      /// Full constructor. After the base constructor runs, it delegates all setup to BaseSpectrum.
      /// </summary>
      public BaseSpectrumController(IModel model, CppControl parent, DynamicForm form,
                                    ArrayList parameterGroups,
                                    ArrayList selectionCollections,
        bool fixedBB, bool smileys,
        bool valueEdit, bool xAxisSelectable)
        : base(model, parent, form)
      {
        // The spectrum view is created inside this call, so the view does not exist while the base
        // constructor runs.
        BaseSpectrum(model, parent, form,
                                    parameterGroups,
                                    selectionCollections, fixedBB, smileys, valueEdit,
                                    xAxisSelectable);
      }


      /// <summary>
      /// Same as the constructor above, but passes a controller name to the base constructor.
      /// </summary>
      public BaseSpectrumController(IModel model, CppControl parent, DynamicForm form,
                                    ArrayList parameterGroups,
                                    ArrayList selectionCollections,
        bool fixedBB, bool smileys,
        bool valueEdit, bool xAxisSelectable, string name)
        : base(model, parent, form, name)
      {
        BaseSpectrum(model, parent, form,
                                    parameterGroups,
                                    selectionCollections, fixedBB, smileys, valueEdit,
                                    xAxisSelectable);
      }


      /// <summary>
      /// Shared setup for both editing constructors. It stores groups and collections, creates and
      /// registers the view, wires the axis clicks, and subscribes to the NoOfDecimals preference.
      /// </summary>
      private void BaseSpectrum(IModel model, CppControl parent, DynamicForm form,
                                    ArrayList parameterGroups,
                                    ArrayList selectionCollections,
        bool fixedBB, bool smileys,
        bool valueEdit, bool xAxisSelectable)
      {
        this.parameterGroups = parameterGroups;
        this.selectionCollections = selectionCollections;
        // This runs before CreateSpectrumView, so the NoOfDecimals setter finds spectrum still
        // null and only updates the base value.
        NoOfDecimals = 1;

        CreateSpectrumView(parent, fixedBB, smileys, valueEdit, xAxisSelectable);
        spectrum.ElementClass = ElementClass.Spectrum;

        // The XaxisClick handler is attached only when selectable. Dispose checks
        // spectrum.XAxisSelectable so it detaches under the same condition.
        if (xAxisSelectable)
        {
          spectrum.XaxisClick += new EventHandler(xAxis_Click);
        }
        spectrum.YaxisClick += new EventHandler(yAxis_Click);
        parent.CppControls.Add(spectrum);

        templateTypeName = model.TemplateModel.TemplateTypeName;
        dispRangeOk = (templateTypeName != "BA") && (templateTypeName != "DUALCHBA")
          && (templateTypeName != "NMT") && (templateTypeName != "RT") && (templateTypeName != "SI");

        connectedToPreferences = true;
        // This subscription is the reason connectedToPreferences is set just above. Dispose
        // removes it only when that flag is true.
        GetParameter("NoOfDecimals").AfterChange += new ParameterEventHandler(NoOfDecimals_AfterChange);
      }


      /// <summary>
      /// Viewer constructor. It has no parameter groups, no x-axis menu and no NoOfDecimals
      /// subscription, so connectedToPreferences stays false.
      /// </summary>
      public BaseSpectrumController(IModel model, CppControl parent, DynamicForm form, bool fixedBB,
        bool smileys, bool valueEdit)
        : base(model, parent, form)
      {
        NoOfDecimals = 1;

        isInViewer = true;

        CreateSpectrumView(parent, fixedBB, smileys, valueEdit, false);
        spectrum.ElementClass = ElementClass.Spectrum;

        spectrum.YaxisClick += new EventHandler(yAxis_Click);
        parent.CppControls.Add(spectrum);

        templateTypeName = model.TemplateModel.TemplateTypeName;
        dispRangeOk = (templateTypeName != "BA") && (templateTypeName != "DUALCHBA")
          && (templateTypeName != "NMT") && (templateTypeName != "RT") && (templateTypeName != "SI");
      }


      // Creates the spectrum view control
      protected virtual void CreateSpectrumView(CppControl parent, bool fixedBB, bool smileys,
        bool valueEdit, bool xAxisSelectable)
      {
        // Virtual so a derived controller can supply its own view type. The base constructors read
        // spectrum right after this call, so an override must assign it.
        spectrum = new CppSpectrumView(parent, fixedBB, smileys, valueEdit, xAxisSelectable);
      }
      #endregion

      #region properties

      // Cursor related data and properties
      public string Cursor
      {
        get
        {
          // Cursor position as a frequency text, taken from the view.
          return spectrum.CursorFrequency;
        }
        set
        {
          spectrum.CursorFrequency = value;
        }
      }

      public int CursorIndex
      {
        get
        {
          // Cursor position as an index into the view's spectral lines.
          return spectrum.Cursor;
        }
        set
        {
          spectrum.Cursor = value;
        }
      }

      public short Min
      {
        get
        {
          return spectrum.YMinValue;
        }
        set
        {
          spectrum.YMinValue = value;
        }
      }

      public virtual short Max
      {
        get
        {
          return spectrum.YMaxValue;
        }
        set
        {
          spectrum.YMaxValue = value;
        }
      }

      /// <summary>
      /// Keeps the view's decimal count in step with the controller's. The null check matters
      /// during construction, before the view exists.
      /// </summary>
      public override int NoOfDecimals
      {
        get
        {
          return base.NoOfDecimals;
        }
        set
        {
          base.NoOfDecimals = value;

          if (spectrum != null)
          {
            spectrum.NoOfDecimals = value;
          }
        }
      }

      public virtual int NoOfSpectralLines
      {
        get
        {
          return spectrum.NoSpectralLines;
        }
      }

      public string LowerDispFreq
      {
        get
        {
          return spectrum.LowDisplayRangeValue;
        }
      }

      public string HigherDispFreq
      {
        get
        {
          return spectrum.HighDisplayRangeValue;
        }
      }

      /// <summary>
      /// The getter returns the stored name with ".Spectrum" appended, not the raw value that was
      /// set.
      /// </summary>
      public string ControllerName
      {
        get
        {
          return myCtrlName;
        }
        set
        {
          // Example: setting "Page1" stores "Page1.Spectrum", names graphs "Page1.Graph.0",
          // "Page1.Graph.1", and names the view "Page1.Ctrl".
          myCtrlName = value + ".Spectrum";

          // Update my graphs controller names
          if (graphs != null)
          {
            for (int i = 0; i < graphs.Count; ++i)
            {
              ((BaseGraphController)graphs[i]).ControllerName = value + ".Graph." + i.ToString();
            }
          }

          if (spectrum != null)
          {
            spectrum.ControlName = value + ".Ctrl";
          }
        }
      }

      #endregion

      #region public methods

      // Initializes the controller for viewing. One of the parameter0 and parameter1 references should point to a
      // valid IParameter.
      internal virtual void Initialize(IModel model, int column, int row, int noOfDecimals, 
        ArrayList parameterGroups, ArrayList selectionCollection, IParameter parameter0, IParameter parameter1)
      {
        // Rebinding to a new model needs the old parameter feeds released first. Otherwise the old
        // and new feeds would both stay attached.
        if (connected)
        {
          Disconnect();
          connected = false;
        }

        // The x-axis comes from parameter0 unless it is null or is the no-parameter placeholder.
        // In that case parameter1 is used, and if both fail the axis is left untouched.
        if (parameter0 != null && parameter0.Name != noParameterName)
        {
          XAxisReset(parameter0);
        }
        else if (parameter1 != null)
        {
          XAxisReset(parameter1);
        }

        this.model = model;
        NoOfDecimals = noOfDecimals;
        this.parameterGroups = parameterGroups;
        selectionCollections = selectionCollection;
        spectrum.Column = column;
        spectrum.Row = row;
        // Places the view on a grid of 15 pixels per column and 20 per row, relative to the
        // parent. Example: column 4 with the parent at column 1, and row 3 with the parent at row
        // 2, gives the point (45, 20).
        spectrum.Location = new Point(
          15 * (spectrum.Column - ((CppControl)parent).Column), 20 * (spectrum.Row - ((CppControl)parent).Row));
        
        // Hook for derived classes. It runs after the model and groups are stored and before
        // Connect.
        InitializeSpectrumParameters();

        // The reconnecting flag is raised only around Connect, so code reached from Connect can
        // tell a rebind from a first connect.
        reconnecting = true;
        Connect();
        reconnecting = false;
        connected = true;
        // Only graphs 0 and 1 get parameters, from parameter0 and parameter1. Every graph,
        // including any beyond index 1, receives the cached display range.
        for (int i = 0; i < graphs.Count; ++i)
        {
          switch (i)
          {
            case 0:
              if (graphs[0] != null && parameter0 != null)
              {
                ((BaseGraphController)graphs[0]).Initialize(parameterGroups, availableParameters, parameter0);
              }
              break;

            case 1:
              if (graphs[1] != null && parameter1 != null)
              {
                ((BaseGraphController)graphs[1]).Initialize(parameterGroups, availableParameters, parameter1);
              }
              break;
          }
          ((BaseGraphController)graphs[i]).UpdateDisplayRange(lowDispFreq, hghDispFreq, dispRangeOk);
        }
      }


      /// <summary>
      /// Empty hook for derived controllers, called by Initialize before connecting.
      /// </summary>
      internal virtual void InitializeSpectrumParameters()
      {
      }


      protected void SetModel(IModel viewModel)
      {
        model = viewModel;
      }

      // De/Connects to parameter feeds and GUI (but not IModel). Cannot use base in DeConnect since a uni/bipolar
      // check is needed to find correct array of indexes.
      public override void Disconnect()
      {
        // Disconnects this controller's own feeds first, then each graph. The null check covers
        // calls made after Dispose has cleared the graph list.
        base.Disconnect();
        if (graphs != null)
        {
          for (int i = 0; i < graphs.Count; i++)
          {
            ((BaseGraphController)graphs[i]).Disconnect();
          }
        }
      }

      /// <summary>
      /// Graphs are detached before the controller's own indexed parameters.
      /// </summary>
      public override void DeConnect()
      {
        for (int i = 0; i < graphs.Count; ++i)
        {
          ((BaseGraphController)graphs[i]).DeConnect();
        }
        Disconnect(indices);
      }

      /// <summary>
      /// Uses graphs 0 and 1 directly, so it needs at least two graphs. isReconnected is false
      /// while connections are rebuilt and true once all graphs have reconnected, so any
      /// AfterChange listener on it, such as Reconnected_AfterChange, refreshes only at the end.
      /// </summary>
      public override void ReConnect()
      {
        reconnecting = true;
        ((BaseGraphController)graphs[0]).isReconnected.ValueBoolean = !reconnecting;
        ((BaseGraphController)graphs[1]).isReconnected.ValueBoolean = !reconnecting;

        Connect(indices);

        for (int i = 0; i < graphs.Count; ++i)
        {
          ((BaseGraphController)graphs[i]).ReConnect();
        }
        reconnecting = false;
        ((BaseGraphController)graphs[0]).isReconnected.ValueBoolean = !reconnecting;
        ((BaseGraphController)graphs[1]).isReconnected.ValueBoolean = !reconnecting;
      }


      /// <summary>
      /// Returns the bound parameter of the graph at that index. An index outside the list throws.
      /// </summary>
      public IParameter MainParameter(int graph)
      {
        return ((BaseGraphController)graphs[graph]).MainParameter;
      }
      #endregion

      #region protected methods

      // Destructors are needed for easy garbage collecting. Destructors make sure events and delegates are removed.
      private bool BaseSpectrumControllerDisposed;
      /// <summary>
      /// The flag and the finally block make a second call do nothing. base.Dispose and the flag
      /// still run if a cleanup step throws.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
        if (!BaseSpectrumControllerDisposed)
        {
          try
          {
            lock (this)
            {
              if (disposing)
              {
                // Disconnect runs while graphs is still populated, so the graphs are disconnected
                // before they are disposed.
                Disconnect();

                if (connectedToPreferences)
                {
                  // Removing a newly created delegate works because delegates compare equal when
                  // they share target and method.
                  GetParameter("NoOfDecimals").AfterChange -= new ParameterEventHandler(NoOfDecimals_AfterChange);
                }

                if (spectrum.XAxisSelectable)
                {
                  spectrum.XaxisClick -= new EventHandler(xAxis_Click);
                }
                spectrum.YaxisClick -= new EventHandler(yAxis_Click);

                // Also removes any table-exit subscription left by TableEnter that no
                // TableExit_AfterChange has removed yet.
                TableViewController.TableExit -= new EventHandler(TableExit_AfterChange);

                // Each graph is taken out of the list before being disposed, so the list never
                // holds a disposed graph.
                while (graphs.Count > 0)
                {
                  BaseGraphController graph = (BaseGraphController)graphs[0];
                  graphs.Remove(graph);
                  graph.Dispose();
                }
                // After this, graphs is null. Disconnect's null check depends on that.
                graphs = null;

                ((CppControl)parent).CppControls.Remove(spectrum);
                spectrum.Dispose();
                spectrum = null;
              }
            }
          }
          finally
          {
            base.Dispose(disposing);
            BaseSpectrumControllerDisposed = true;
          }
        }
      }


      /// <summary>
      /// Mirrors the view cursor into the FrequencySelector parameter. It swaps the view's
      /// Separator for a period and does nothing when that parameter is absent.
      /// </summary>
      protected virtual void SpectrumCursor_Changed(object sender, EventArgs e)
      {
        IParameter cursor = GetParameter("FrequencySelector");
        if (cursor != null)
        {
          cursor.ValueString = spectrum.CursorFrequency.Replace(spectrum.Separator, ".");
        }
      }


      protected virtual void xAxis_Click(object sender, EventArgs e)
      {
        // The click position comes from the sender's global location. No extra entry is passed, so
        // only display-range entries can appear.
        Point location = (sender as CppControl).GlobalLocation;

        xAxisClickAction(location, string.Empty, null);
      }

      /// <summary>
      /// Builds the x-axis menu. An optional caller entry sits at slot 0, then Low and High display
      /// when dispRangeOk, then a Reset entry when a display range is active. Example: with
      /// dispRangeOk, a range in use and no extra entry, there are 3 slots: Low, High, Reset.
      /// </summary>
      protected void xAxisClickAction(Point location, string entryTxt, object entryVal)
      {
        int extraEntry = 0;
        xAxisDdEntries = dispRangeOk ? 2 : 0; // First dd item, will always be there
        // An extra entry needs both non-empty text and a non-null object.
        if ((entryVal != null) && (entryTxt != null) && (entryTxt != string.Empty))
        {
          extraEntry = 1;
          xAxisDdEntries++;
        }

        // With dispRangeOk false and no extra entry, xAxisDdEntries is 0 and no menu is shown.
        if (xAxisDdEntries > 0)
        {
          CppDropDownList.DropDownContents contents;
          // Display range has not been set, so the NoDisplayRange cannot be reset
          if (!dispRangeOk || !spectrum.DisplayRangeInUse)
          {
            contents = new CppDropDownList.DropDownContents(xAxisDdEntries, DropDownType.TextOnly);
          }
          else // Contents has room for NoDisplayRange if needed
          {
            contents = new CppDropDownList.DropDownContents(xAxisDdEntries + 1, DropDownType.TextOnly);
            contents.SelectionNames[xAxisDdEntries] = model.Localization.GetString("GUI.DropDownList.ResetDisplay");
            // A null object marks Reset. xAxisSelectedItem treats a null selection as a request to
            // reset the display range.
            contents.SelectionObjects[xAxisDdEntries] = null;
            xAxisDdEntries++;
          }

          if (extraEntry > 0)
          {
            contents.SelectionNames[0] = entryTxt;
            contents.SelectionObjects[0] = entryVal;
          }

          // If no DispRange is set then there are no dd items 1 and 2.
          if (dispRangeOk)
          {
            // Converts the current range bounds to spectral-line indices so they can be packed
            // into the entry objects.
            int spectrumMax = spectrum.SpectralLineIndex(spectrum.HighDisplayRangeValue);
            int spectrumMin = spectrum.SpectralLineIndex(spectrum.LowDisplayRangeValue);

            contents.SelectionNames[extraEntry] = model.Localization.GetString("GUI.DropDownList.LowDisplay");
            // Packs the action in bits 24 and up, the high index in bits 12 to 23, and the low
            // index in bits 0 to 11. Example: high 30 and low 5 give 0x01000000 + 30*4096 + 5 =
            // 16900101. xAxisSelectedItem decodes this back to action 1, high 30 and low 5.
            contents.SelectionObjects[extraEntry] = 0x01000000 + (spectrumMax << 12) + spectrumMin;

            extraEntry++;
            contents.SelectionNames[extraEntry] = model.Localization.GetString("GUI.DropDownList.HighDisplay");
            contents.SelectionObjects[extraEntry] = 0x02000000 + (spectrumMax << 12) + spectrumMin;
          }

          contents.Indentation = null;
          // Reason 1 tells xAxisSelectedItem that the first-level x-axis menu produced the
          // selection.
          dropdownReason = 1;
          ShowDropDownList(contents, location, false);
        }
      }

      /// <summary>
      /// Handles selections for reasons 1, 20 and 21, and returns false for any other reason so
      /// SelectedItem can continue. Reason 1 opens a frequency list for the chosen bound. Reasons
      /// 20 and 21 apply the picked frequency and reconnect.
      /// </summary>
      protected bool xAxisSelectedItem()
      {
        if (dropdownReason == 20) // Selected frequency for lower end of display range
        {
          CloseAll();
          // The entry object is the frequency name string placed in the list built under reason 1.
          spectrum.LowDisplayRangeValue = dropDownSelectedObject as string;
          AdjustDisplayRange();
          ReConnect();
          return true;
        }
        else if (dropdownReason == 21) // Selected frequency for upper end of display range.
        {
          CloseAll();
          spectrum.HighDisplayRangeValue = dropDownSelectedObject as string;
          AdjustDisplayRange();
          ReConnect();
          return true;
        }
        else if (dropdownReason == 1)
        {
          // Set to true if first entry in dd is parameter in x-axis
          bool toHighDisplay = false;
          // Index for selecting frequency name for new display range that was clicked.
          int priorIndex = -1;
          // Index of the first frequency name shown in the dd list
          int firstIndex = -1;
          // # frequencies in displayed range
          int noSpectrum = spectrum.FullNoOfSpectralLines;
          // action choice of drop down, reset display, low display, high display
          int action = -1;
          // The last or spectralline selected in x-axis
          int colFreq = noSpectrum - 1;
          // Adjust first choice
          int prevFreq = 0;
          Point location = new Point(0, 0);

          // An item has been selected
          if (dropDownSelectedObject != null)
          {
            // This object comes from an extra entry supplied by a derived class, and it bypasses
            // the bit decoding below.
            if (dropDownSelectedObject is String && "ToggleBandSerial" == (dropDownSelectedObject as string))
            {
              Closed();
              UpdateSerialMeasurementIndexes();
              return true;
            }

            // The shift pairs undo the packing from xAxisClickAction. Left then arithmetic right
            // shifts keep 12 bits, so each index must be 2047 or less to come back non-negative.
            action = (int)dropDownSelectedObject >> 24; // Bits 24-31: 1 = setLow, 2=setHigh
            colFreq = (int)dropDownSelectedObject << 8 >> 20;
            prevFreq = (int)dropDownSelectedObject << 20 >> 20;
          }
          else // No choice made
          {
            // A null object is the Reset entry. The display range is cleared and graphs are
            // refreshed and reconnected.
            Closed();
            spectrum.ResetDisplayRange();
            AdjustDisplayRange();
            ReConnect();
            return true;
          }

          // Else a choice has been made, set up contents and display dd menu
          switch (action)
          {
            case 1:
              priorIndex = prevFreq;
              noSpectrum = colFreq + 1;
              firstIndex = 0;
              location = new Point(0, 100);
              dropdownReason = 20;
              break;
            case 2:
              priorIndex = colFreq - prevFreq;
              noSpectrum -= prevFreq;
              firstIndex = prevFreq;
              location = new Point(239, 100);
              toHighDisplay = true;
              dropdownReason = 21;
              break;
          }

          // The names are copied from the full axis, not the displayed range, offset by
          // firstIndex.
          string[] freqNames = spectrum.FullFrequencyNames();
          CppDropDownList.DropDownContents contents = new CppDropDownList.DropDownContents(noSpectrum, DropDownType.TextOnly);
          for (int i = 0; i < noSpectrum; ++i)
          {
            // Fill in prior prefix choice
            contents.SelectionNames[i] = freqNames[i + firstIndex];
            contents.SelectionObjects[i] = freqNames[i + firstIndex];
          }
          contents.Indentation = null;
          contents.PriorIndex = priorIndex;
          ShowDropDownList(contents, location, toHighDisplay, false, false);
          return true;
        }
        return false;
      }

      /// <summary>
      /// Reads the view's current low and high bounds, caches them, pushes them to every graph, and
      /// returns the pair. Derived classes can override it to return other data.
      /// </summary>
      protected virtual object AdjustDisplayRange()
      {
        string[] lowHigh = spectrum.LowHigh;
        lowDispFreq = lowHigh[0];
        hghDispFreq = lowHigh[1];

        for (int i = 0; i < graphs.Count; ++i)
        {
          ((BaseGraphController)graphs[i]).UpdateDisplayRange(lowDispFreq, hghDispFreq, dispRangeOk);
        }

        return lowHigh;
      }

      /// <summary>
      /// Clears the display range, then rebuilds the axis from the parameter's AxisDescriptor and
      /// clears every graph's trace. A parameter without that descriptor leaves the axis as it was.
      /// </summary>
      protected void XAxisReset(IParameter parameter)
      {
        spectrum.DisplayRangeInUse = false;
        if (parameter != null)
        {
          // The axis descriptor holds the x-axis description; a parameter without it leaves the
          // axis as it was, but the display range is still cleared.
          AxisDescriptor xAxisValues = (AxisDescriptor)parameter.Descriptors[AxisDescriptor.DescriptorType];
          if (xAxisValues != null)
          {
            CppSpectrumView.AllBandWidths bandWidth;
            // 1 means equidistant between freqvalues else exponential type.
            if (xAxisValues.Delta == 1)
            {
              bandWidth = CppSpectrumView.AllBandWidths.EquidistantFrequency;
            }
            else
            {
              bandWidth = CppSpectrumView.AllBandWidths.OctaveBand;
            }
            spectrum.ChangedXaxis(bandWidth, xAxisValues.FirstValue, xAxisValues.Count);
            for (int i = 0; i < graphs.Count; i++)
            {
              spectrum.ResetGraph(i);
            }
          }
        }
      }

      // For validation of graph view with graphs of 2 overlappig parameters
      protected virtual void yAxis_Click(object sender, EventArgs e)
      {
        // Six zoom and scale entries plus Close, and also Table when not in the viewer. That gives
        // 7 entries in the viewer and 8 otherwise.
        int entries = 8;
        if (isInViewer)
        {
          entries--;
        }

        string[] names = new string[entries];
        object[] objs = new object[entries];
        // All entries stay false, so no entry shows a submenu mark.
        bool[] subMenuIndication = new bool[entries];
        int index = -1;

        names[0] = model.Localization.GetString("GUI.Graph.AutoZoom");
        objs[0] = "AutoZoom";
        names[1] = model.Localization.GetString("GUI.Graph.ZoomIn");
        objs[1] = "ZoomIn";
        names[2] = model.Localization.GetString("GUI.Graph.ZoomOut");
        objs[2] = "ZoomOut";
        names[3] = model.Localization.GetString("GUI.Graph.AutoScale");
        objs[3] = "AutoScale";
        names[4] = model.Localization.GetString("GUI.Graph.ScaleUp");
        objs[4] = "ScaleUp";
        names[5] = model.Localization.GetString("GUI.Graph.ScaleDown");
        objs[5] = "ScaleDown";
        if (isInViewer)
        {
          names[6] = model.Localization.GetString("GUI.Graph.Close");
          objs[6] = "Close";
        }
        else
        {
          names[6] = model.Localization.GetString("GUI.Graph.Table");
          objs[6] = "Table";
          names[7] = model.Localization.GetString("GUI.Graph.Close");
          objs[7] = "Close";
        }

        // show dd list
        CppDropDownList.DropDownContents ddlContents = new CppDropDownList.DropDownContents();
        ddlContents.Indentation = null;
        ddlContents.SelectionNames = names;
        ddlContents.SelectionObjects = objs;
        ddlContents.PriorIndex = index;
        ddlContents.SubMenuIndication = subMenuIndication;
        Point location;
        // Anchors the list at the bottom-right corner of the clicked axis control.
        location = new Point(((CppControl)sender).GlobalLocation.X + ((CppControl)sender).Width, ((CppControl)sender).GlobalLocation.Y + ((CppControl)sender).Height);
        // Will now be to just below the parameter label
        location.Y = location.Y - location.Y % CppControlStyle.LineHeight;
        // Example: with LineHeight 20, a Y of 130 becomes 120.
        ShowDropDownList(ddlContents, location, true);
      }


      /// <summary>
      /// Unsubscribes itself first, so each TableEnter gets exactly one exit callback. It then
      /// copies the table type and the chosen parameter names back into the graphs by position, so
      /// the table must return no more names than there are graphs.
      /// </summary>
      protected virtual void TableExit_AfterChange(object sender, EventArgs e)
      {
        TableViewController.TableExit -= new EventHandler(TableExit_AfterChange);
        TableExitArgs tableExited = (TableExitArgs)e;
        tableType = tableExited.TableType;
        string[] tableParameters = tableExited.TableParameters;
        for (int i = 0, n = tableParameters.Length; i < n; ++i)
        {
          ((BaseGraphController)graphs[i]).MainParameterName = tableParameters[i];
        }
        isTableViewSelected = false;
      }

      /// <summary>
      /// Opens a single table page for two parameters, using the main parameters of graphs 0 and 1
      /// and the available parameters of graph 0.
      /// </summary>
      protected virtual void TableEnter(bool exitPreviousPage)
      {
        TablePageEnterArgs data = new TablePageEnterArgs(tableType, 2, spectrum, selectionCollections,
          ((BaseGraphController)graphs[0]).AvailableParameters);
        data.TableParameters[0] = ((BaseGraphController)graphs[0]).MainParameterName;
        data.TableParameters[1] = ((BaseGraphController)graphs[1]).MainParameterName;
        data.ExitPreviousPage = exitPreviousPage;        
        data.SinglePageMode = true;

        // Subscribing before EnterTablePage means an exit raised during that call is still
        // received. If EnterTablePage throws, the exception is caught here and the subscription
        // stays.
        TableViewController.TableExit += new EventHandler(TableExit_AfterChange);
        try
        {
          applicationController.EnterTablePage(data);
        }
        catch (Exception ex)
        {
          string message = ex.Message;
        }
      }

      /// <summary>
      /// Method needed for event handler delegates.
      /// </summary>
      protected void SelectedItem(bool ok, short dummy)
      {
        // This overload calls base.SelectedItem directly, so the axis and menu handling in the
        // override below does not run on this path.
        base.SelectedItem(ok);
      }

      protected override void SelectedItem(bool ok)
      {
        // The base handling runs before this class looks at the selection, even when nothing was
        // chosen.
        base.SelectedItem(ok);

        // Nothing was selected
        if (!ok)
        {
          return;
        }

        // X-axis reasons are consumed first. Only selections with other reasons reach the y-axis
        // items below.
        if (xAxisSelectedItem())
        {
          return;
        }

        // A graph item was selected
        string item = (string)(dropDownSelectedObject);
        // Any other selected object must be a string here.
        if (item == null)
        {
          return;
        }

        switch (item)
        {
          case "Close":
            {
              Closed();
              return;
            }
          case "Table":
            {
              Closed();
              // The previous page is exited unless exactly one page controller is active.
              bool exitPreviousPage = PageController.ActivePageControllers == 1 ? false : true;
              isTableViewSelected = true;
              TableEnter(exitPreviousPage);
              return;
            }
          case "Absolute":
            {
              Closed();
              dataFormat = DataFormat.Absolute;
              return;
            }
          case "dB":
            {
              Closed();
              dataFormat = DataFormat.dB;
              return;
            }
        }
        // Items not handled above, such as ZoomIn or ScaleDown, go to the view. The list stays
        // open after ZoomIn, ZoomOut, ScaleUp and ScaleDown, and only AutoZoom and AutoScale close
        // it.
        spectrum.yAxisOperations(item);
        if (item == "AutoZoom" || item == "AutoScale")
        {
          Closed();
        }
      }

      protected void UpdateDataFormat()
      {
        switch (dataFormat)
        {
          case DataFormat.Absolute:
            break;
          case DataFormat.dB:
            break;
        }
      }

      protected virtual void UpdateSerialMeasurementIndexes()
      {
      }

      /// <summary>
      /// Parse xml data
      /// </summary>
      /// <param name="xmlReader"></param>
      protected override void ParseElement(BKXmlTextReader xmlReader)
      {
      }


      public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
      {
      }

      /// <summary>
      /// Reads one child element of the spectrum node. Each case advances to the text node and
      /// leaves its field unchanged if the content is not text. Cursor and RangeRT, which
      /// BKXmlSerialize writes, fall to the default case and are discarded.
      /// </summary>
      protected void ParseElement(BKXmlTextReader xmlReader, string nodeName)
      {
        switch (nodeName)
        {
          case "Location":
            {
              xmlReader.Read();
              if (xmlReader.NodeType != XmlNodeType.Text)
                break;

              string location = xmlReader.Value;
              ParseLocation(location, spectrum, parent);
              break;
            }
          case "Range":
            {
              xmlReader.Read();
              if (xmlReader.NodeType != XmlNodeType.Text)
                break;

              string range = xmlReader.Value;
              ParseRange(range, spectrum);
              break;
            }
          case "DisplayLow":
            {
              xmlReader.Read();
              if (xmlReader.NodeType != XmlNodeType.Text)
                  break;

              string displayRanges = xmlReader.Value;
              // "%" is the written form of an empty bound, so it is turned back into an empty
              // string.
              lowDispFreq = displayRanges == "%" ? String.Empty : displayRanges;
              break;
            }
          case "DisplayHigh":
            {
              xmlReader.Read();
              if (xmlReader.NodeType != XmlNodeType.Text)
                break;
              
              string displayRanges = xmlReader.Value;
              hghDispFreq = displayRanges == "%" ? String.Empty:displayRanges;
              break;
            }
          case "TableType":
            {
              xmlReader.Read();
              if (xmlReader.NodeType != XmlNodeType.Text)
                break;

              string type = xmlReader.Value;
              // The name is matched case-sensitively, and a name outside the enum makes Enum.Parse
              // throw.
              tableType = (CppTableView.SpectrumTableType)Enum.Parse(typeof(CppTableView.SpectrumTableType), type, false);
              break;
            }
          default:
            DiscardTag(xmlReader, nodeName);
            break;
        }
      }


      /// <summary>
      /// Writes the spectrum element with its children in this order: Location, Cursor, Range,
      /// optional RangeRT, DisplayLow, DisplayHigh, one Graph per graph controller, then TableType.
      /// </summary>
      protected void BKXmlSerialize(XmlTextWriter xmlTextWriter, string spectrumTag, bool isRT)
      {
        xmlTextWriter.WriteStartElement(spectrumTag);

        xmlTextWriter.WriteStartElement("Location");
        xmlTextWriter.WriteString(spectrum.Column.ToString() + "," + spectrum.Row.ToString());
        xmlTextWriter.WriteEndElement();

        xmlTextWriter.WriteStartElement("Cursor");
        xmlTextWriter.WriteString(spectrum.CursorFrequency);
        xmlTextWriter.WriteEndElement();

        xmlTextWriter.WriteStartElement("Range");
        // Stored y values are divided by 100 with integer division before being written. Example:
        // a YMinValue of -5000 is written as -50.
        Int16 yMin = (Int16)(spectrum.YMinValue / 100);
        Int16 yMax = (Int16)(spectrum.YMaxValue / 100);
        xmlTextWriter.WriteString(yMin.ToString() + "," + yMax.ToString());
        xmlTextWriter.WriteEndElement();

        if (isRT)
        {
          xmlTextWriter.WriteStartElement("RangeRT");
          // Division by 100.0 keeps the fraction. The float is formatted with the current culture.
          float rtMax = (float)(spectrum.YMaxValueRT / 100.0);
          xmlTextWriter.WriteString(rtMax.ToString());
          xmlTextWriter.WriteEndElement();
        }

        xmlTextWriter.WriteStartElement("DisplayLow");
        string nextDispLowValue = spectrum.LowDisplayRangeValue;
        // An empty bound is written as "%", which ParseElement maps back to empty.
        xmlTextWriter.WriteString(nextDispLowValue == string.Empty? "%" : nextDispLowValue);
        xmlTextWriter.WriteEndElement();

        xmlTextWriter.WriteStartElement("DisplayHigh");
        string nextDispHighValue = spectrum.HighDisplayRangeValue;
        xmlTextWriter.WriteString(nextDispHighValue == string.Empty ? "%" : nextDispHighValue);
        xmlTextWriter.WriteEndElement();

        int noGraphs = graphs.Count;
        for (int i = 0; i < noGraphs; i++)
        {
          ((BaseGraphController)graphs[i]).BKXmlSerialize(xmlTextWriter);
        }

        xmlTextWriter.WriteStartElement("TableType");
        xmlTextWriter.WriteString(tableType.ToString());
        xmlTextWriter.WriteEndElement();

        xmlTextWriter.WriteEndElement();
      }
      #endregion

      //*************************************************************************************
      //*           B a s e  G r a p h   C o n t r o l l e r   c l a s s
      //*************************************************************************************
      protected class BaseGraphController : ParameterController
      {
        protected CppSpectrumView spectrum;
        protected int graphNumber;
        protected bool connected;
        protected bool dispRangeOk;
        protected string templateTypeName;
        // The selected main parameter, that should be shown in the graph is the parameter at positin 0
        // in the parameter array.
        protected string selectedParameterName;

        /// <summary>
        /// Each graph owns its own Boolean "Reconnected" parameter. The spectrum controller sets it
        /// during ReConnect, and this graph disposes it.
        /// </summary>
        public IParameter isReconnected = ParameterFactory.CreateParameter("Reconnected", DataType.Boolean, 0, false);
        /// <summary>
        /// Position in parameters of the array read by SpectrumSmiley_Click. Constructors set it to
        /// 6, and a negative value turns smiley clicks off.
        /// </summary>
        protected int statusIndex = -1;

        protected string lowDispFreq = string.Empty;
        protected string hghDispFreq = string.Empty;
        protected string groupName = "";
        protected string myCtrlName = "No Name";


        /// <summary>
        /// XML constructor. parameterGroups is stored before ParseObject because the ParameterGroup
        /// case searches it. The first parsed parameter name becomes the selected one, so the XML
        /// must contain a Parameter element.
        /// </summary>
        public BaseGraphController(IModel model, object parent, DynamicForm form,
                                   ArrayList parameterGroups,
                                   ArrayList selectionCollections, BKXmlTextReader xmlReader,
          CppSpectrumView spectrum, int graphNumber)
          : base(model, parent, form)
        {
          this.parameterGroups = parameterGroups;
          this.selectionCollections = selectionCollections;
          this.graphNumber = graphNumber;
          this.spectrum = spectrum;

          if (spectrum.Smileys)
          {
            // Every graph on a view with smileys subscribes to the same event.
            // SpectrumSmiley_Click filters the clicks by graphNumber.
            spectrum.SmileyClick += new EventHandler(SpectrumSmiley_Click);
          }

          allowMultiRegistration = true;

          templateTypeName = model.TemplateModel.TemplateTypeName;

          ParseObject(xmlReader, xmlReader.Name);
          selectedParameterName = parameterNames[0];

          statusIndex = 6;
        }


        /// <summary>
        /// Constructor for graphs bound later through Initialize. It leaves parameterGroups and
        /// parameterNames unset.
        /// </summary>
        public BaseGraphController(IModel model, object parent, DynamicForm form,
          CppSpectrumView spectrum, int graphNumber)
          : base(model, parent, form)
        {
          this.graphNumber = graphNumber;
          this.spectrum = spectrum;

          if (spectrum.Smileys)
          {
            spectrum.SmileyClick += new EventHandler(SpectrumSmiley_Click);
          }

          allowMultiRegistration = true;

          templateTypeName = model.TemplateModel.TemplateTypeName;

          statusIndex = 6;
        }


        /// <summary>
        /// Rebinds the graph. An existing connection is dropped first. A null parameter connects by
        /// the localized "GUI.Graph.None" name and leaves selectedParameterName null.
        /// </summary>
        internal virtual void Initialize(ArrayList parameterGroups, UserInterfaceParameterCollection availableParameters, IParameter parameter)
        {
          if (connected)
          {
            Disconnect();
            connected = false;
          }

          this.parameterGroups = parameterGroups;
          this.availableParameters = availableParameters;
          selectedParameterName = parameter != null ? parameter.Name : null;

          if (parameter != null)
          {
            ConnectAllParameters(parameter.Name);
          }
          else
          {
            ConnectAllParameters(model.Localization.GetString("GUI.Graph.None"));
          }
          connected = true;
        }

        // Destructors are needed for easy garbage collecting.
        // Destructors asure events and delegates are removed.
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
                  if (isReconnected != null)
                  {
                    isReconnected.AfterChange -= new ParameterEventHandler(Reconnected_AfterChange);
                    ((IDisposable)isReconnected).Dispose();
                    isReconnected = null;
                  }

                  if (spectrum.Smileys)
                  {
                    spectrum.SmileyClick -= new EventHandler(SpectrumSmiley_Click);
                  }
                  spectrum = null;
                  parent = null;
                }
              }
            }
            finally
            {
              base.Dispose(disposing);
            }
          }
        }

        public string ControllerName
        {
          get
          {
            return myCtrlName;
          }
          set
          {
            myCtrlName = value;
          }
        }

        /// <summary>
        /// Returns null only when parameters itself is null. Otherwise it returns slot 0, which may
        /// also be null.
        /// </summary>
        public IParameter MainParameter
        {
          get
          {
            if (parameters != null)
            {
              return parameters[0];
            }
            return null;
          }
        }

        /// <summary>
        /// Unlike MainParameterName, this setter writes without checking whether parameterNames is
        /// null.
        /// </summary>
        public string ParameterName
        {
          set
          {
            parameterNames[0] = value;
          }
        }

        public virtual string MainParameterName
        {
          get
          {
            if (parameterNames != null)
            {
              return parameterNames[0];
            }
            return null;
          }
          set
          {
            if (parameterNames != null)
            {
              parameterNames[0] = value;
            }
          }
        }

        /// <summary>
        /// Marks the label active and opens the parameter list with the current parameter as the
        /// prior choice, under reason 2.
        /// </summary>
        protected virtual void ParameterLabel_Click(object sender, EventArgs e)
        {
          CppControl label = (CppControl)sender;
          label.IsActive = true;

          allowNoneParameter = true;
          dropdownReason = 2;
          ShowParameters(label.GlobalLocation, 0, parameters[0]);
        }

        /// <summary>
        /// Looks up the status of the line under the cursor in the int array held at
        /// parameters[statusIndex], and shows it in a panel headed by the main parameter's local
        /// name.
        /// </summary>
        protected virtual void SpectrumSmiley_Click(object sender, EventArgs e)
        {
          if (statusIndex < 0)
          {
            return;
          }

          ((CppControl)sender).IsActive = true;
          if ((e as CppSpectrumView.SmileyClickEventArgs).graphNumber == graphNumber)
          {
            int cursorPosition = (e as CppSpectrumView.SmileyClickEventArgs).cursorPosition;
            // The int is reinterpreted as uint, so negative values become large unsigned status
            // words.
            uint status = (uint)((int[])parameters[statusIndex].Value)[cursorPosition];
            string header = SmileyHeader(parameters[0].LocalName, "");

            ShowMeasStatusPanel((CppControl)(CppButton)sender, status, header, true);
          }
        }

        /// <summary>
        /// Reacts only to value changes that set the flag to true, and then refreshes every
        /// connected parameter slot. A change to false or to other parts is ignored.
        /// </summary>
        protected void Reconnected_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
          IParameter param = sender as IParameter;
          if (param == null)
            return;

          ParameterChange paramChange = eventArgs.Part;
          switch (paramChange)
          {
            case ParameterChange.Value:
              if (param.ValueBoolean) // better would be fast track if false
              {
                // Need to update the whole lot
                for (int i = 0; i < parameters.Length; ++i)
                {
                  UpdateValue(i);
                }
              }
              break;
          }
        }

        /// <summary>
        /// Method needed for event handler delegates.
        /// </summary>
        protected void SelectedItem(bool ok, short dummy)
        {
          base.SelectedItem(ok);
        }

        /// <summary>
        /// Handles the graph's parameter menu. A Command entry is invoked. Any other non-null
        /// object replaces the main parameter and reconnects. A null object connects the
        /// no-parameter placeholder.
        /// </summary>
        protected override void SelectedItem(bool ok)
        {
          base.SelectedItem(ok);

          // Nothing was selected
          if (!ok)
          {
            return;
          }

          // A parameter or a (this:)MeasurementParameter.Command was selected
          IParameter selectedParameter = null;

          if (dropDownSelectedObject != null && dropDownSelectedObject is ParameterController.Command)
          {
            ParameterController.Command command = (ParameterController.Command)(dropDownSelectedObject);
            if (command != null)
            {
              command();
            }
          }
          else
          {
            if (dropDownSelectedObject != null)
            {
              // When a drop-down is active the object is the IParameter itself, and all lists are
              // closed. Otherwise it is a parameter name to look up, and only this list is closed.
              if (form.ActiveDropDown != 0)  // best if there was a label reference and not just this literal
              {
                selectedParameter = (IParameter)(dropDownSelectedObject);
                if (selectedParameter != null)
                {
                  // Available parameters are told about the swap from the old main parameter
                  // before the graph reconnects to the new one.
                  availableParameters.OnParameterChanged(parameters[0], selectedParameter);
                  ConnectAllParameters(selectedParameter.Name);
                }
                CloseAll();
              }
              else
              {
                selectedParameter = GetParameter((string)dropDownSelectedObject);
                if (selectedParameter != null)
                {
                  availableParameters.OnParameterChanged(parameters[0], selectedParameter);
                  ConnectAllParameters(selectedParameter.Name);
                }
                Closed();
              }
            }
            else
            {
              selectedParameter = form.GUIParameters[noParameterName];
              if (selectedParameter != null)
              {
                ConnectAllParameters(selectedParameter.Name);
              }
              Closed();
            }
          }
        }

        /// <summary>
        /// Clears the trace and label. With parameterNames set to null, ReConnect does nothing,
        /// MainParameterName returns null, and serialization writes the no-parameter name.
        /// </summary>
        protected virtual void ResetGraph()
        {
          spectrum.GetParameterLabel(graphNumber).Text = model.Localization.GetString("GUI.Graph.None");
          spectrum.ResetGraph(graphNumber);
          parameterNames = null;
        }

        /// <summary>
        /// Rebinds to the stored name. It does nothing when no name is stored.
        /// </summary>
        public override void ReConnect()
        {
          // Connect to plotted parameter
          if (parameterNames != null && parameterNames.Length > 0)
          {
            ConnectAllParameters(parameterNames[0]);
          }
        }

        /// <summary>
        /// Only stores the range. XAxisAdjust later applies the stored bounds after a descriptor
        /// change.
        /// </summary>
        public virtual void UpdateDisplayRange(string lowFreq, string hghFreq, bool displayRangeOk)
        {
          dispRangeOk = displayRangeOk;
          lowDispFreq = lowFreq;
          hghDispFreq = hghFreq;
        }

        /// <summary>
        /// Only slot 0, the main parameter, updates the view label. A failure is traced and, in a
        /// development build, rethrown as InvalidOperationException.
        /// </summary>
        public override void UpdateName(int index)
        {
          IParameter param = parameters[index];
          if (param == null)
          {
            return;
          }

          string pre;
          try
          {
            switch (index)
            {
              case 0:
                spectrum.GetParameterLabel(graphNumber).Text = param.LocalName;
                break;
            }
          }
          catch
          {
            pre = UN + colon + param.Name;
            DebugPrint.Trace("BGCtrl." + pre, true);

            if (isDevelopmentBuild)
            {
              throw new InvalidOperationException("BGCtrl." + pre);
            }
          }
        }


        /// <summary>
        /// Only slot 0 sets the view's unit text, and an empty unit text leaves the previous unit
        /// in place. Failures are handled as in UpdateName.
        /// </summary>
        public override void UpdateUnit(int index)
        {
          IParameter param = parameters[index];
          if (param == null)
          {
            return;
          }

          string pre;
          try
          {
            switch (index)
            {
              case 0:
                if (param.UnitOutput.UnitText != "")
                {
                  spectrum.UnitString = param.UnitOutput.UnitText;
                }
                break;
            }
          }
          catch
          {
            pre = UU + colon + param.Name;
            DebugPrint.Trace("BGCtrl." + pre, true);

            if (isDevelopmentBuild)
            {
              throw new InvalidOperationException("BGCtrl." + pre);
            }
          }
        }

        // Parameter is the current graph main parameter.
        // Resets XAxis range and type after a template change, from dialog or 
        // when the main graph parameter has changed.
        public virtual string XAxisAdjust(IParameter parameter, string lowerFreq, string higherFreq)
        {
          // Stays empty unless the axis is rebuilt. Callers get a cursor frequency only after a
          // rebuild.
          string cursorFreq = string.Empty;
          AxisDescriptor xAxisValues;

          if (parameter != null)
          {
            xAxisValues = (AxisDescriptor)parameter.Descriptors[13L];

            if (xAxisValues != null)
            {
              CppSpectrumView.AllBandWidths bandWidth;
              // 1 means equidistant between freqvalues else exponential type.
              if (xAxisValues.Delta == 1)
              {
                bandWidth = CppSpectrumView.AllBandWidths.EquidistantFrequency;
              }
              else
              {
                bandWidth = CppSpectrumView.AllBandWidths.OctaveBand;
              }

              bool newDisplayRange = spectrum.Bandwidth != bandWidth;

              // Nothing changes unless the line count, first value or band type differ from the
              // view's current axis.
              if (spectrum.NoSpectralLines != xAxisValues.Count || spectrum.FirstValue != xAxisValues.FirstValue || newDisplayRange)
              {
                // The axis is rebuilt when the band type changed or no display range is active.
                // The cursor is mapped from the old axis to the new one.
                if (newDisplayRange || !spectrum.DisplayRangeInUse)
                {
                  cursorFreq = spectrum.CursorFrequency;
                  spectrum.ChangedXaxis(bandWidth, xAxisValues.FirstValue, xAxisValues.Count);
                  cursorFreq = spectrum.NewCursorFromOld(cursorFreq);
                }

                // Set display range 
                if (dispRangeOk)
                {
                  // Explicit bounds from the caller take priority. Otherwise the bounds stored by
                  // UpdateDisplayRange are applied once, only on a descriptor change, and then
                  // cleared.
                  if (lowerFreq != null && higherFreq != null)
                  {
                    spectrum.SetDisplayRange(lowerFreq, higherFreq);
                  }
                  else if (paramChange == ParameterChange.Descriptors && lowDispFreq != string.Empty && hghDispFreq != string.Empty)
                  {
                    spectrum.SetDisplayRange(lowDispFreq, hghDispFreq);
                    lowDispFreq = string.Empty;
                    hghDispFreq = string.Empty;
                  }
                }
              }
            }
          }

          return cursorFreq;
        }


        protected override void ParseElement(BKXmlTextReader xmlReader)
        {
          string nodeName = xmlReader.Name;
          switch (nodeName)
          {
            case "Parameter":
              {
                xmlReader.Read();
                if (xmlReader.NodeType != XmlNodeType.Text)
                  break;

                // Each Parameter element replaces the whole name list with a single entry.
                parameterNames = new string[1];
                parameterNames[0] = xmlReader.Value;
                break;
              }
            case "ParameterGroup":
              {
                xmlReader.Read();
                if (xmlReader.NodeType != XmlNodeType.Text)
                  break;

                groupName = xmlReader.Value;
                int groupIndex = parameterGroups.Count;
                // Every group is checked, so the last group with a matching name wins. With no
                // match, availableParameters keeps its previous value.
                for (int i = 0; i < groupIndex; i++)
                {
                  if (((UserInterfaceParameterCollection)parameterGroups[i]).Name == groupName)
                  {
                    availableParameters = (UserInterfaceParameterCollection)parameterGroups[i];
                    availableParameters.InUse = true;
                  }
                }
                break;
              }
            default:
              DiscardTag(xmlReader, nodeName);
              break;
          }
        }


        /// <summary>
        /// Writes a Graph element holding the parameter name, or the no-parameter name when none is
        /// set, and the group name only when it is non-empty.
        /// </summary>
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
          xmlTextWriter.WriteStartElement("Graph");
          xmlTextWriter.WriteStartElement("Parameter");

          if (parameterNames != null && parameterNames[0] != null)
          {
            xmlTextWriter.WriteString(parameterNames[0]);
          }
          else
          {
            xmlTextWriter.WriteString(noParameterName);
          }
          xmlTextWriter.WriteEndElement();

          if (groupName != null && groupName.Length > 0)
          {
            xmlTextWriter.WriteStartElement("ParameterGroup");
            xmlTextWriter.WriteString(groupName);
            xmlTextWriter.WriteEndElement();
          }
          xmlTextWriter.WriteEndElement();
        }
      } // End class BaseGraphController
   }
   #endregion Controller
}
