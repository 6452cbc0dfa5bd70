using System;

using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
  /// <summary>
  /// Class Metadata.
  /// </summary>
  public class Metadata : IDisposable
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="Metadata" /> class.
    /// </summary>
    /// <param name="model">The model.</param>
    /// <param name="events">Whether parameter events are monitored.</param>
    public Metadata(Model model, bool events)
    {
      this.model = model;
      this.events = events;
      // Without events, no handlers are attached and the parameters are not kept in step with this
      // object. Dispose then also skips the unregistering.
      if (events)
      {
        // Register event handling for metadata related parameters
        model.SystemParameters["MetaDataNumber"].BeforeChange += new ParameterBeforeChangeEventHandler(MetaData_BeforeChange);
        model.SystemParameters["MetaDataType"].BeforeChange += new ParameterBeforeChangeEventHandler(MetaData_BeforeChange);
        model.SystemParameters["MetaDataEntryNumber"].BeforeChange += new ParameterBeforeChangeEventHandler(MetaData_BeforeChange);
        model.SystemParameters["MetaDataCurrentIndex"].BeforeChange += new ParameterBeforeChangeEventHandler(MetaData_BeforeChange);
        model.SystemParameters["MetaDataStep"].BeforeChange += new ParameterBeforeChangeEventHandler(MetaData_BeforeChange);
        model.SystemParameters["MetaDataLowLimit"].BeforeChange += new ParameterBeforeChangeEventHandler(MetaData_BeforeChange);
        model.SystemParameters["MetaDataHighLimit"].BeforeChange += new ParameterBeforeChangeEventHandler(MetaData_BeforeChange);
        model.SystemParameters["MetaDataNumber"].AfterChange += new ParameterEventHandler(MetaData_AfterChange);
        model.SystemParameters["MetaDataValue"].AfterChange += new ParameterEventHandler(MetaData_AfterChange);
        model.SystemParameters["MetaDataHeader"].AfterChange += new ParameterEventHandler(MetaData_AfterChange);
        model.SystemParameters["MetaDataType"].AfterChange += new ParameterEventHandler(MetaData_AfterChange);
        model.SystemParameters["MetaDataEntryNumber"].AfterChange += new ParameterEventHandler(MetaData_AfterChange);
        model.SystemParameters["MetaDataEntryText"].AfterChange += new ParameterEventHandler(MetaData_AfterChange);
        model.SystemParameters["MetaDataCurrentNumber"].AfterChange += new ParameterEventHandler(MetaData_AfterChange);
        model.SystemParameters["MetaDataCurrentIndex"].AfterChange += new ParameterEventHandler(MetaData_AfterChange);
        model.SystemParameters["MetaDataStep"].AfterChange += new ParameterEventHandler(MetaData_AfterChange);
        model.SystemParameters["MetaDataLowLimit"].AfterChange += new ParameterEventHandler(MetaData_AfterChange);
        model.SystemParameters["MetaDataHighLimit"].AfterChange += new ParameterEventHandler(MetaData_AfterChange);
      }
    }
    #region IDisposable Members

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing or resetting
    /// unmanaged resources.
    /// </summary>
    public void Dispose()
    {
      GC.SuppressFinalize(this);
      Dispose(true);
    }

    #endregion
    /// <summary>
    /// Releases unmanaged and - optionally - managed resources
    /// </summary>
    /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
    public void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The flag makes a second Dispose call do nothing, so the handlers are not removed twice.
        if (!disposed)
        {
          disposed = true;
          if (events)
          {
            // Unregister event handling for metadata related parameters
            model.SystemParameters["MetaDataNumber"].BeforeChange -= new ParameterBeforeChangeEventHandler(MetaData_BeforeChange);
            model.SystemParameters["MetaDataType"].BeforeChange -= new ParameterBeforeChangeEventHandler(MetaData_BeforeChange);
            model.SystemParameters["MetaDataEntryNumber"].BeforeChange -= new ParameterBeforeChangeEventHandler(MetaData_BeforeChange);
            model.SystemParameters["MetaDataCurrentIndex"].BeforeChange -= new ParameterBeforeChangeEventHandler(MetaData_BeforeChange);
            model.SystemParameters["MetaDataStep"].BeforeChange -= new ParameterBeforeChangeEventHandler(MetaData_BeforeChange);
            model.SystemParameters["MetaDataLowLimit"].BeforeChange -= new ParameterBeforeChangeEventHandler(MetaData_BeforeChange);
            model.SystemParameters["MetaDataHighLimit"].BeforeChange -= new ParameterBeforeChangeEventHandler(MetaData_BeforeChange);
            model.SystemParameters["MetaDataNumber"].AfterChange -= new ParameterEventHandler(MetaData_AfterChange);
            model.SystemParameters["MetaDataValue"].AfterChange -= new ParameterEventHandler(MetaData_AfterChange);
            model.SystemParameters["MetaDataHeader"].AfterChange -= new ParameterEventHandler(MetaData_AfterChange);
            model.SystemParameters["MetaDataType"].AfterChange -= new ParameterEventHandler(MetaData_AfterChange);
            model.SystemParameters["MetaDataEntryNumber"].AfterChange -= new ParameterEventHandler(MetaData_AfterChange);
            model.SystemParameters["MetaDataEntryText"].AfterChange -= new ParameterEventHandler(MetaData_AfterChange);
            model.SystemParameters["MetaDataCurrentNumber"].AfterChange -= new ParameterEventHandler(MetaData_AfterChange);
            model.SystemParameters["MetaDataCurrentIndex"].AfterChange -= new ParameterEventHandler(MetaData_AfterChange);
            model.SystemParameters["MetaDataStep"].AfterChange -= new ParameterEventHandler(MetaData_AfterChange);
            model.SystemParameters["MetaDataLowLimit"].AfterChange -= new ParameterEventHandler(MetaData_AfterChange);
            model.SystemParameters["MetaDataHighLimit"].AfterChange -= new ParameterEventHandler(MetaData_AfterChange);
          }
          // After disposal, any method that uses model or the lock fails, since lock on null
          // throws ArgumentNullException.
          model = null;
          metadataLock = null;
        }
      }
    }
    #region Private Methods

    /// <summary>
    /// MetaDatas the change.
    /// </summary>
    /// <param name="sender">Event sender</param>
    /// <param name="eventArgs">Event params</param>
    private void MetaData_BeforeChange(object sender, ParameterBeforeChangeEventArgs eventArgs)
    {
      // Only changes to the value part are validated. Changes to other parts, such as Enabled,
      // pass through unchecked.
      if (eventArgs.Part == ParameterChange.Value) // new part?
      {
        IParameter param = sender as IParameter;
        switch (param.Name)
        {
          case "MetaDataNumber":
            {
              int mdnumber = (int)eventArgs.NewValue;
              // The accepted range is 0 to 10. Here 0 means no selection and 10 matches the length
              // of mdPreferences, so every accepted number above 0 maps to a valid array slot.
              if (mdnumber < 0 || mdnumber > 10)
                eventArgs.Fail = true;
              break;
            }
          case "MetaDataEntryNumber":
            {
              int ennumber = (int)eventArgs.NewValue;
              // Entry numbers are one-based from 1 to 30, matching the 30 entry values. This keeps
              // the mdEntryNo - 1 indexing in the after-change handler inside the array.
              if (ennumber < 1 || ennumber > 30)
                eventArgs.Fail = true;
              break;
            }
        }
      }
    }

    /// <summary>
    /// MetaDatas the change.
    /// </summary>
    /// <param name="sender">Event sender</param>
    /// <param name="eventArgs">Event params</param>
    private void MetaData_AfterChange(object sender, ParameterEventArgs eventArgs)
    {
      // Only value changes update currMetaData. Enabling or disabling parameters from inside this
      // handler does not re-enter the switch.
      if (eventArgs.Part == ParameterChange.Value) // new part?
      {
        IParameter param = sender as IParameter;
        switch (param.Name)
        {
          case "MetaDataNumber":
            {
              if (param.ValueInt32 > 0)
              {
                // MetaDataNumber is one-based, and 0 means no field is selected, so nothing is
                // loaded for it. For example, number 3 selects mdPreferences[2].
                currMDIndex = param.ValueInt32;
                currMDIndex -= 1;
                // FillMDPreferences sets MetaDataNumber again with the same value. That write
                // therefore leaves currMDIndex unchanged.
                FillMDPreferences(currMDIndex, out this.currMetaData);
              }
              break;
            }
          case "MetaDataValue":
            {
              MetaDataValue mdvalue = (MetaDataValue)param.Value;
              currMetaData.mdValue = mdvalue;
              if (mdvalue == MetaDataValue.Enabled)
              {
                // Enable prefs
                model.SystemParameters["MetaDataHeader"].Enabled = true;
                model.SystemParameters["MetaDataType"].Enabled = true;
              }
              else
              {
                // Disable prefs
                model.SystemParameters["MetaDataHeader"].Enabled = false;
                model.SystemParameters["MetaDataType"].Enabled = false;
                // Disabling a field also hides every type-specific field, not just the header and
                // the type.
                DisableMDPreferences();
              }
              break;
            }
          case "MetaDataHeader":
            {
              string mdheader = param.ValueString;
              currMetaData.mdHeader = mdheader;
              break;
            }
          case "MetaDataType":
            {
              // All type fields are hidden first, so fields left over from the previous type stay
              // hidden. Only the fields of the new type are then shown.
              DisableMDPreferences();
              currMDType = (MetaDataType)param.Value;
              currMetaData.mdType = currMDType;
              switch (currMDType)
              {
                case MetaDataType.Undefined:
                  {
                    // Selecting Undefined clears the current record in memory. Stored values are
                    // removed later, on save.
                    currMetaData.ResetMetaData();
                    break;
                  }
                case MetaDataType.Text:
                  {
                    // Enable view of user entry text field
                    model.SystemParameters["MetaDataEntryText"].Enabled = true;
                    break;
                  }
                case MetaDataType.PickList:
                  {
                    // Enable view of user entry number and textfield
                    model.SystemParameters["MetaDataEntryNumber"].Enabled = true;
                    model.SystemParameters["MetaDataEntryText"].Enabled = true;
                    break;
                  }
                case MetaDataType.Number:
                  {
                    // Enable view of number field
                    model.SystemParameters["MetaDataCurrentNumber"].Enabled = true;
                    break;
                  }
                case MetaDataType.Index:
                  {
                    // Enable view of index fields
                    model.SystemParameters["MetaDataCurrentIndex"].Enabled = true;
                    model.SystemParameters["MetaDataStep"].Enabled = true;
                    model.SystemParameters["MetaDataLowLimit"].Enabled = true;
                    model.SystemParameters["MetaDataHighLimit"].Enabled = true;
                    break;
                  }
              }
              break;
            }
          case "MetaDataEntryNumber":
            {
              // The entry number only means something for pick lists. For other types the stored
              // entry text is left as it is.
              if (currMetaData.mdType == MetaDataType.PickList)
              {
                int mdentrynumber = param.ValueInt32;
                // Set entry text
                currMetaData.mdEntryNo = mdentrynumber;
                // The before-change check keeps the number between 1 and 30. For example, entry 4
                // reads mdEntryValues[3].
                currMetaData.mdEntryText = currMetaData.mdEntryValues[mdentrynumber - 1];
                model.SystemParameters["MetaDataEntryText"].ValueString = currMetaData.mdEntryText;
              }
              break;
            }
          case "MetaDataEntryText":
            {
              string mdentrytext = param.ValueString;
              switch (currMetaData.mdType)
              {
                case MetaDataType.Text:
                  {
                    // Set entry text
                    currMetaData.mdEntryText = mdentrytext;
                    break;
                  }
                case MetaDataType.PickList:
                  {
                    // Set entry text...
                    int mdentryno = currMetaData.mdEntryNo;
                    // Editing the text of a pick list overwrites the currently selected choice in
                    // the list and also makes it the current text.
                    currMetaData.mdEntryValues[mdentryno - 1] = mdentrytext;
                    // ...and current
                    currMetaData.mdEntryText = mdentrytext;
                    break;
                  }
              }
              break;
            }
          case "MetaDataCurrentNumber":
            {
              if (currMetaData.mdType == MetaDataType.Number)
              {
                double mdvalue = param.ValueDouble;
                // Set current number
                currMetaData.mdCurrentNo = mdvalue;
              }
              break;
            }
          case "MetaDataCurrentIndex":
            {
              if (currMetaData.mdType == MetaDataType.Index)
              {
                int mdvalue = param.ValueInt32;
                // Set current index
                currMetaData.mdCurrentIndex = mdvalue;
              }
              break;
            }
          case "MetaDataStep":
            {
              if (currMetaData.mdType == MetaDataType.Index)
              {
                int mdvalue = param.ValueInt32;
                // Set step
                currMetaData.mdStep = mdvalue;
              }
              break;
            }
          case "MetaDataLowLimit":
            {
              if (currMetaData.mdType == MetaDataType.Index)
              {
                int mdvalue = param.ValueInt32;
                // Set low limit
                currMetaData.mdLowLimit = mdvalue;
              }
              break;
            }
          case "MetaDataHighLimit":
            {
              if (currMetaData.mdType == MetaDataType.Index)
              {
                int mdvalue = param.ValueInt32;
                // Set high limit
                currMetaData.mdHighLimit = mdvalue;
              }
              break;
            }
        }
      }
    }

    private void DisableMDPreferences()
    {
      // Disable view of all type fields
      model.SystemParameters["MetaDataEntryNumber"].Enabled = false;
      model.SystemParameters["MetaDataEntryText"].Enabled = false;
      model.SystemParameters["MetaDataCurrentNumber"].Enabled = false;
      model.SystemParameters["MetaDataCurrentIndex"].Enabled = false;
      model.SystemParameters["MetaDataStep"].Enabled = false;
      model.SystemParameters["MetaDataLowLimit"].Enabled = false;
      model.SystemParameters["MetaDataHighLimit"].Enabled = false;
    }

    private void EnableMDPreferences(MetaDataType newType)
    {
      switch (newType)
      {
        case MetaDataType.Text:
          {
            // Enable view of user entry text field
            model.SystemParameters["MetaDataEntryText"].Enabled = true;
            break;
          }
        case MetaDataType.PickList:
          {
            // Enable view of user entry number and textfield
            model.SystemParameters["MetaDataEntryNumber"].Enabled = true;
            model.SystemParameters["MetaDataEntryText"].Enabled = true;
            break;
          }
        case MetaDataType.Number:
          {
            // Enable view of number field
            model.SystemParameters["MetaDataCurrentNumber"].Enabled = true;
            break;
          }
        case MetaDataType.Index:
          {
            // Enable view of index fields
            model.SystemParameters["MetaDataCurrentIndex"].Enabled = true;
            model.SystemParameters["MetaDataStep"].Enabled = true;
            model.SystemParameters["MetaDataLowLimit"].Enabled = true;
            model.SystemParameters["MetaDataHighLimit"].Enabled = true;
            break;
          }
      }
    }

    /// <summary>
    /// Fill the database preferences on meta data item.
    /// </summary>
    /// <param name="number">Meta data index</param>
    /// <param name="metaData">The selected meta data preferences.</param>
    private void FillMDPreferences(int number, out MetaDataPreferences metaData)
    {
      metaData = mdPreferences[number]; // index zero based
      // Special handling for current type not triggered by parameter change
      model.SystemParameters["MetaDataNumber"].Value = metaData.mdNumber;
      // Value
      if (metaData.mdValue == (MetaDataValue)model.SystemParameters["MetaDataValue"].Value)
        MetaData_AfterChange(model.SystemParameters["MetaDataValue"], new ParameterEventArgs(ParameterChange.Value));
      else
        model.SystemParameters["MetaDataValue"].Value = metaData.mdValue;
      // Header
      model.SystemParameters["MetaDataHeader"].ValueString = metaData.mdHeader;
      // Type
      MetaDataType currentType = (MetaDataType)model.SystemParameters["MetaDataType"].Value;
      // The type handler is invoked directly for the same reason, so the type-specific fields get
      // shown. An Undefined type that matches the current one is written instead, because the
      // handler has nothing to show for it.
      if (metaData.mdType == currentType && currentType != MetaDataType.Undefined)
        MetaData_AfterChange(model.SystemParameters["MetaDataType"], new ParameterEventArgs(ParameterChange.Value));
      else
        model.SystemParameters["MetaDataType"].Value = metaData.mdType;
      // These writes come after the type is applied. Their AfterChange handlers only copy values
      // when currMetaData already has the matching type.
      model.SystemParameters["MetaDataEntryNumber"].ValueInt32 = metaData.mdEntryNo;
      model.SystemParameters["MetaDataEntryText"].ValueString = metaData.mdEntryText;
      model.SystemParameters["MetaDataCurrentNumber"].ValueDouble = metaData.mdCurrentNo;
      model.SystemParameters["MetaDataCurrentIndex"].ValueInt32 = metaData.mdCurrentIndex;
      model.SystemParameters["MetaDataStep"].ValueInt32 = metaData.mdStep;
      model.SystemParameters["MetaDataLowLimit"].ValueInt32 = metaData.mdLowLimit;
      model.SystemParameters["MetaDataHighLimit"].ValueInt32 = metaData.mdHighLimit;
      // Special handling for current type not triggered by parameter change
      if (metaData.mdType == MetaDataType.PickList)
        MetaData_AfterChange(model.SystemParameters["MetaDataEntryNumber"], new ParameterEventArgs(ParameterChange.Value));
    }

    /// <summary>
    /// Check meta data preferences changes related to meta data type
    /// </summary>
    /// <param name="project">Project related data</param>
    /// <param name="somePreferences">Some valid metadata preferences.</param>
    /// <returns></returns>
    private int TypeChangedMDPreferences(IPersistentDataProject project, MetaDataPreferences[] somePreferences)
    {
      // The result is -1 when no valid field is selected or when the selected record's own number
      // does not match its slot. For example, slot 2 must hold mdNumber 3. Callers must then skip
      // saving.
      if (currMDIndex > -1 && currMDIndex < somePreferences.Length)
      {
        // With no project, the user's preferences are used. Every removal below checks for null.
        IPersistentDataMetadata preferences = project == null ? model.CurrentUser.Metadata : project.Metadata;
        int mdnumber = currMetaData.mdNumber;
        if (currMDIndex != mdnumber - 1)
          return -1; // error: inconsistency in meta data array; indicated by -1
        MetaDataType currtype = currMetaData.mdType;
        MetaDataType savedtype = somePreferences[currMDIndex].mdType;
        // No need to delete any stored values if never defined or type not changed
        if (savedtype != MetaDataType.Undefined && savedtype != currtype)
        {
          switch (savedtype)
          {
            case MetaDataType.Undefined:
              {
                // Enable type
                model.SystemParameters["MetaDataHeader"].Enabled = true;
                break;
              }
            case MetaDataType.Text:
              {
                // Reset current entry text
                currMetaData.mdEntryText = (string)model.SystemParameters["MetaDataEntryText"].DefaultValue;
                model.SystemParameters["MetaDataEntryText"].ValueString = currMetaData.mdEntryText;
                // Delete the stored value for entry text
                if (preferences != null)
                  preferences.RemovePreferenceValue(null, mdnumber, "MetaDataEntryText", false); // not from defaults
                break;
              }
            case MetaDataType.PickList:
              {
                // Reset current entry text
                currMetaData.mdEntryText = (string)model.SystemParameters["MetaDataEntryText"].DefaultValue;
                model.SystemParameters["MetaDataEntryText"].ValueString = currMetaData.mdEntryText;
                // Reset entry values
                currMetaData.ResetEntryValues();
                // Reset entry number
                currMetaData.mdEntryNo = (int)model.SystemParameters["MetaDataEntryNumber"].DefaultValue;
                model.SystemParameters["MetaDataEntryNumber"].ValueInt32 = currMetaData.mdEntryNo;
                // Delete the stored values for entry numbers and texts
                if (preferences != null)
                  preferences.RemovePreferenceValue(null, mdnumber, "MetaDataEntryNumber", false); // not from defaults
                // Pick lists are stored as EntryValue1 through EntryValue30. All 30 are removed
                // regardless of how many were actually filled.
                for (int i = 0; i < 30; i++)
                {
                  string entryname = "EntryValue" + (i + 1).ToString();
                  if (preferences != null)
                    preferences.RemovePreferenceValue(null, mdnumber, entryname, false); // not from defaults
                }
                break;
              }
            case MetaDataType.Number:
              {
                // Reset current number
                currMetaData.mdCurrentNo = (double)model.SystemParameters["MetaDataCurrentNumber"].DefaultValue;
                model.SystemParameters["MetaDataCurrentNumber"].ValueDouble = currMetaData.mdCurrentNo;
                // Delete the stored value for current number
                if (preferences != null)
                  preferences.RemovePreferenceValue(null, mdnumber, "MetaDataCurrentNumber", false); // not from defaults
                break;
              }
            case MetaDataType.Index:
              {
                // Reset index fields
                currMetaData.mdCurrentIndex = (int)model.SystemParameters["MetaDataCurrentIndex"].DefaultValue;
                currMetaData.mdStep = (int)model.SystemParameters["MetaDataStep"].DefaultValue;
                currMetaData.mdLowLimit = (int)model.SystemParameters["MetaDataLowLimit"].DefaultValue;
                currMetaData.mdHighLimit = (int)model.SystemParameters["MetaDataHighLimit"].DefaultValue;
                model.SystemParameters["MetaDataCurrentIndex"].ValueInt32 = currMetaData.mdCurrentIndex;
                model.SystemParameters["MetaDataStep"].ValueInt32 = currMetaData.mdStep;
                model.SystemParameters["MetaDataLowLimit"].ValueInt32 = currMetaData.mdLowLimit;
                model.SystemParameters["MetaDataHighLimit"].ValueInt32 = currMetaData.mdHighLimit;
                // Delete the stored values for current index fields
                if (preferences != null)
                {
                  preferences.RemovePreferenceValue(null, mdnumber, "MetaDataCurrentIndex", false); // not from defaults
                  preferences.RemovePreferenceValue(null, mdnumber, "MetaDataStep", false); // not from defaults
                  preferences.RemovePreferenceValue(null, mdnumber, "MetaDataLowLimit", false); // not from defaults
                  preferences.RemovePreferenceValue(null, mdnumber, "MetaDataHighLimit", false); // not from defaults
                }
                break;
              }
          }
          // Do following only if the current type is undefined
          if (currtype == MetaDataType.Undefined)
          {
            // Reset meta data disabled by default: first set to stored default
            currMetaData.mdValue = (MetaDataValue)model.SystemParameters["MetaDataValue"].DefaultValue;
            // Reset header as well: first set to stored default
            currMetaData.mdHeader = (string)model.SystemParameters["MetaDataHeader"].DefaultValue;
            // Delete the stored values for metadata number, value, header and type
            if (preferences != null)
            {
              preferences.RemovePreferenceValue(null, mdnumber, "MetaDataNumber", false); // not from defaults
              preferences.RemovePreferenceValue(null, mdnumber, "MetaDataValue", false); // not from defaults
              preferences.RemovePreferenceValue(null, mdnumber, "MetaDataHeader", false); // not from defaults
              preferences.RemovePreferenceValue(null, mdnumber, "MetaDataType", false); // not from defaults
            }
          }
          // Inform project about removed group
          if (preferences != null)
            preferences.OnMetaData(PersistentDataObjectType.MetaData, PersistentDataMetaDataEventType.MetaDataRemoved);
        }
        return currMDIndex;
      }
      return -1;
    }

    #endregion

    #region Internal methods

    /// <summary>
    /// Update the storage indices.
    /// </summary>
    internal void UpdateIndices()
    {
      // The lock keeps index updates from interleaving with saves and value changes on
      // mdPreferences.
      lock (metadataLock)
      {
        model.CurrentUser.Metadata.UpdateIndices(mdPreferences);
      }
    }

    internal MetaDataPreferences MetaDataFromParameter(int number, IParameter mdParam)
    {
      MetaDataPreferences preferences =
        new MetaDataPreferences(number, model.Localization.GetString("GUI.MetaData.LocalName"));
      // A field built from a parameter always starts out enabled, with the parameter's local name
      // as its header.
      preferences.mdValue = MetaDataValue.Enabled;
      preferences.mdHeader = mdParam.LocalName;
      // Find type and setup data contents for measurement task ////
      switch (mdParam.DataType)
      {
        case ParameterDataType.Single:
          {
            // Float
            preferences.mdType = MetaDataType.Number;
            preferences.mdCurrentNo = mdParam.ValueDouble;
            break;
          }
        case ParameterDataType.Int32:
          {
            // Indexed
            preferences.mdType = MetaDataType.Index;
            preferences.mdCurrentIndex = mdParam.ValueInt32;
            // The first domain element is cast as both an interval and a stepped list. A parameter
            // whose domain lacks either of these throws InvalidCastException here.
            IValueDomainElement container = mdParam.ValueDomain.Elements[0];
            preferences.mdLowLimit = (int)((IValueDomainInterval)container).Min;
            preferences.mdHighLimit = (int)((IValueDomainInterval)container).Max;
            preferences.mdStep = (int)((IValueDomainSteppedList)container).Step;
            break;
          }
        case ParameterDataType.String:
          {
            // Text/picker
            string currvalue = mdParam.ValueString;
            if (mdParam.ValueDomain.List.Count > 0)
            {
              // Picker
              preferences.mdType = MetaDataType.PickList;
              IValueDomainListCollection choices = mdParam.ValueDomain.List;
              int numchoice = choices.Count;
              int foundchoice = 1;
              for (int j = 0; j < numchoice; j++)
              {
                // Only the first 30 choices are copied. Any further choices are ignored.
                if (j < 30)
                {
                  string choice = choices[j].Text;
                  preferences.mdEntryValues[j] = choice;
                  if (choice == currvalue)
                    foundchoice = j + 1; // entry number one based
                }
              }
              // Write picker values and current
              preferences.mdEntryNo = foundchoice;
            }
            else
            {
              // Text
              preferences.mdType = MetaDataType.Text;
              // A fixed string with no pick list becomes free text, and its current value is kept
              // as the entry text.
              preferences.mdEntryText = currvalue;
            }
            break;
          }
      }
      return preferences;
    }

    internal IParameter MetaDataToParameter(int number)
    {
      MetaDataPreferences preferences;
      IParameter mdparam = null;
      // The number is one-based, from 1 to the array length. For 0 or any out-of-range number,
      // null is returned.
      if (number > 0 && number <= mdPreferences.Length)
      {
        string mdnumber = "MetaData" + number.ToString();
        // start adding task generated items
        preferences = mdPreferences[number - 1];
        switch (preferences.mdType)
        {
          case MetaDataType.Text:
            {
              string defaultarg = (string)model.SystemParameters["MetaDataEntryText"].DefaultValue;
              mdparam = ParameterFactory.CreateScalarParameter(mdnumber, ParameterDataType.String,
                defaultarg);
              mdparam.ValueString = preferences.mdEntryText;
              break;
            }
          case MetaDataType.PickList:
            {
              string defaultarg = preferences.mdEntryValues[0];
              // Fill out entry values, i.e. find the last non-blank element
              int i = 30;
              while (i > 0)
              {
                i--;
                if (preferences.mdEntryValues[i].Length > 0)
                  break;
              }
              // however keep also entry number within range...
              if (preferences.mdEntryNo - 1 > i)
                preferences.mdEntryNo = i + 1;
              // copy from member array
              string[] valueargs = new string[i + 1];
              if (i == 0)
                valueargs[i] = defaultarg;
              else
                for (int j = 0; j <= i; j++)
                  valueargs[j] = preferences.mdEntryValues[j];
              mdparam = ParameterFactory.CreateScalarParameter(mdnumber, ParameterDataType.String,
                valueargs);
              mdparam.DefaultValue = defaultarg;
              mdparam.ValueString = preferences.mdEntryValues[preferences.mdEntryNo - 1];
              break;
            }
          case MetaDataType.Number:
            {
              double defaultarg = (double)model.SystemParameters["MetaDataCurrentNumber"].DefaultValue;
              mdparam = ParameterFactory.CreateScalarParameter(mdnumber, ParameterDataType.Single,
                defaultarg);
              mdparam.ValueDouble = preferences.mdCurrentNo;
              break;
            }
          case MetaDataType.Index:
            {
              mdparam = ParameterFactory.CreateScalarParameter(mdnumber, ParameterDataType.Int32);
              // Index parameters take the low limit as their default value.
              mdparam.DefaultValue = preferences.mdLowLimit;
              mdparam.ValueInt32 = preferences.mdCurrentIndex;
              break;
            }
          default:
            {
              mdparam = null; // undefined, should not happen
              break;
            }
        }
        if (mdparam != null)
        {
          // A disabled field still produces a parameter, but that parameter is disabled.
          mdparam.Enabled = (preferences.mdValue == MetaDataValue.Enabled);
          mdparam.LocalName = preferences.mdHeader;
        }
      }
      return mdparam;
    }

    /// <summary>
    /// Gets the meta data preferences.
    /// </summary>
    /// <value>The meta data preferences.</value>
    internal MetaDataPreferences[] MetadataPreferences
    {
      get { return mdPreferences; }
    }

    /// <summary>
    /// Update metadata preferences with enabled and type only
    /// </summary>
    /// <param name="somePreferences">Some valid metadata preferences.</param>
    /// <returns></returns>
    internal int UpdateMetadata(MetaDataPreferences[] somePreferences)
    {
      int updatedmetadata = -1;
      lock (metadataLock)
      {
        if (TypeChangedMDPreferences(null, somePreferences) > -1)
        {
          // The current record is written into the caller's array only when the consistency check
          // passed. On failure the array is left untouched and -1 is returned.
          somePreferences[currMDIndex] = currMetaData;
          updatedmetadata = currMDIndex;
        }
      }
      return updatedmetadata;
    }

    /// <summary>
    /// Add/update metadata and annotation.
    /// </summary>
    /// <param name="project">The project, or null for the user preferences.</param>
    /// <param name="index">The meta data index.</param>
    /// <param name="type">The meta data type.</param>
    /// <param name="objValue">The new value.</param>
    internal void NewMetaDataValue(IPersistentDataProject project, int index, MetaDataType type, object objValue)
    {
      lock (metadataLock)
      {
        // Negative or too-large indices and Undefined types are ignored without any error.
        if (index < 0 || index >= mdPreferences.Length || type == MetaDataType.Undefined)
          return;
        // A project stores the value under its own annotation group. Without a project, the value
        // goes to the user's preferences with no group.
        if (project != null)
          project.Metadata.NewMetaDataValue(project.MetaDataAnnotationGroup, index, mdPreferences, objValue);
        else
          model.CurrentUser.Metadata.NewMetaDataValue(null, index, mdPreferences, objValue);
      }
    }

    /// <summary>
    /// Save modified metadata to preferences or project specific database and annotation.
    /// </summary>
    internal void MetaDataSave(IPersistentDataProject project, bool toPreferences)
    {
      lock (metadataLock)
      {
        // The record is stored only after any removal for a changed type has been done, so stale
        // values of the old type are not saved with it.
        if (TypeChangedMDPreferences(project, mdPreferences) > -1)
        {
          mdPreferences[currMDIndex] = currMetaData;
          // Exactly one target must be named: either a project with toPreferences false, or no
          // project with toPreferences true.
          if (!toPreferences && project == null)
            throw new ArgumentException("MetaDataSave( null, false);");
          if (toPreferences && project != null)
            throw new ArgumentException("MetaDataSave( NOT null, true);");
          if (project != null)
          {
            IStorageAnnotationGroup mdAnno = project.MetaDataAnnotationGroup;
            project.Metadata.SetMetaData(mdAnno, currMDIndex, mdPreferences, !toPreferences);
          }
          // Saving to preferences always goes to the user's global preferences.
          if (toPreferences)
            // always add to global preferences
            model.CurrentUser.Metadata.SetMetaData(null, currMDIndex, mdPreferences, true);
        }
      }
    }

    /// <summary>
    /// Save modified metadata groups
    /// </summary>
    internal void MetaDataSave(IPersistentDataProject project)
    {
      lock (metadataLock)
      {
        // This overload requires a project. Null is rejected with ArgumentNullException.
        if (project != null)
        {
          IStorageAnnotationGroup mdAnno = project.MetaDataAnnotationGroup;
          project.Metadata.SetMetaDataGroups(mdAnno, mdPreferences);
          // May have been modified by bar code reader script
          ((IStorageNode)project.StorageFolder).Refresh();
          project.Metadata.OnMetaData(PersistentDataObjectType.MetaData, PersistentDataMetaDataEventType.MetaDataChanged);
        }
        else
        {
          throw new ArgumentNullException("Method: MetaDataSave(IPersistentDataProject project)");
        }
      }
    }

    #endregion
    #region Private data ///////////////////////////////////////////////////

    private Model model;

    /// <summary>
    /// Flag if widget events are monitored; shuts off logic in headless mode (w/o widgets)
    /// </summary>
    private bool events;

    #region Meta data stuff

    /// <summary>
    /// Meta data preferences array.
    /// </summary>
    private MetaDataPreferences[] mdPreferences = new MetaDataPreferences[10];

    /// <summary>
    /// Meta data meta data preferences.
    /// </summary>
    private MetaDataPreferences currMetaData;

    /// <summary>
    /// Current meta data index
    /// </summary>
    private int currMDIndex;

    /// <summary>
    /// Current meta data type
    /// </summary>
    private MetaDataType currMDType;

    #endregion

    /// <summary>
    /// Prevent being disposed more than once.
    /// </summary>
    private bool disposed;

    /// <summary>
    /// Guard for iterating resources
    /// </summary>
    private object metadataLock = new object();

    #endregion
  }
}
