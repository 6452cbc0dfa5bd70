/*
 * Pushes RT parameter values and evaluated status into a spectrum table, opens a status panel when
 * a status icon is clicked, and maps a parameter name to the name of its status parameter.
 * UpdateValue and the click handler read the same parameter slots: 0 and 1 hold values or status,
 * and 2 and 3 hold status only in the two-column-with-icons layout.
 */
using System;
using System.Windows.Forms;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Utility;
using static PRIROLOR.BasicEnv.Presentation.CppTableView;
using static PRIROLOR.BasicEnv.Presentation.CppExternal;

namespace PRIROLOR.BasicEnv.Application
{
  public class RTTableViewController : TableViewController
  {
    public RTTableViewController(IModel model, DynamicForm parent, PageController pageController, string type)
      : base(model, parent, pageController, type) 
    {
        
    }

    public override void UpdateValue(int index)
    {
      // Calls for a closed view or an index past the parameters are ignored.
      if (open && index < parameters.Length)
      {
        IParameter parameter = parameters[index];
        // Table value rows are counted from 1, so parameter 0 fills row 1.
        int valueIndex = index + 1;

        //parameter is invalid: clear the values
        if (parameter.Undefined)
        {
          table.ResetTableValues(valueIndex);
          return;
        }

        StatusCategory[] stats = null;
        switch (index)
        {
          case 0:
            table.SetTableValues(valueIndex, (short[])parameter.Value);
            break;
          case 1:
            switch (tableType)
            {
              // This layout shows only parameter 0, so parameter 1 is skipped.
              case SpectrumTableType.oneWithoutStatus:
                break;
              case SpectrumTableType.twoWithoutStatus:
              case SpectrumTableType.twoWithStatusIcons:
                table.SetTableValues(valueIndex, (short[])parameter.Value);
                break;
              case SpectrumTableType.oneWithStatusIcons:
                stats = EvaluateRTStatus(parameter);
                table.SetTableStatusIcons(index, stats);
                break;
              case SpectrumTableType.oneWithStatusCodes:
                stats = EvaluateRTStatus(parameter);
                table.SetTableStatusIcons(index, stats);
                // In this layout parameter 1 holds an int status-code array, not short values.
                table.SetTableStatusCodes((int[])parameter.Value);
                break;
            }
            break;
          case 2:
          case 3:
            if (tableType == SpectrumTableType.twoWithStatusIcons)
            {
              stats = EvaluateRTStatus(parameter);
              // valueIndex / 2 puts index 2 (3 / 2 = 1) in icon column 1 and index 3 (4 / 2 = 2)
              // in icon column 2.
              table.SetTableStatusIcons(valueIndex / 2, stats);
            }
            break;
        }        
      }
    }

    protected override void ScrollLabel_SmileyClicked(int x, int y, int frequencyIndex, string frequencyText)
    {
      // These layouts draw no status icons, so clicks are ignored.
      if ((tableType == SpectrumTableType.noColumns)
        || (tableType == SpectrumTableType.twoWithoutStatus)
        || (tableType == SpectrumTableType.oneWithoutStatus))
      {
        return;
      }

      bool showInfo = true;
      int statusIndex = 1;
      int paramIndex = 0;

      if (tableType == SpectrumTableType.twoWithStatusIcons)
      {
        // Clicks right of x = 140 hit the second column, so x = 200 gives status parameter 3 named
        // after parameter 1; the first column uses parameter 2 with info hidden.
        if (x > 140)
        {
          statusIndex = 3;
        }
        else
        {
          statusIndex = 2;
          showInfo = false;
        }
        paramIndex = statusIndex - 2;
      }

      int[] statusValues = (int[])parameters[statusIndex].Value;
      // A frequency with no status entry opens nothing.
      if (statusValues.Length <= frequencyIndex)
        return;

      uint statusCode = (uint)statusValues[frequencyIndex];
      StatusCategory category = EvaluateRTStatus(statusCode);

      // Only yellow, red and exclude open the panel; other categories do nothing.
      switch (category)
      {
        case StatusCategory.yellow :
        case StatusCategory.red :
        case StatusCategory.exclude :
          string statusSpecificText = parameters[paramIndex].LocalName + " " + frequencyText;
          ShowMeasStatusPanel(new System.Drawing.Point(x, y), statusCode, statusSpecificText, showInfo);
          break;
      }
    }

    protected override IParameter GetStatusParameter(IParameter parameter)
    {
      string parameterName = parameter.Name;
      //Room curves rule has changed. Now the "Average Level" (no status code array)
      //is used to evaluate the overall status
      if (parameterName.EndsWith("Room"))
      {
        parameterName += "AverageStatus";
      }
      else
      {
        char[] splitChar = {'-'};              
        string[] split = parameterName.Split(splitChar);
        //has suffix
        if (split.Length > 1)
        {
          // Keeps the first three characters and the text after the first hyphen, so "ABCxx-2"
          // becomes "ABCStatus-2".
          parameterName = parameterName.Substring(0, 3) + "Status" + splitChar[0] + split[1];
        }
        else
        {
          parameterName += "Status";
        }
      }
      return GetParameter(parameterName);
    }
  }
}
