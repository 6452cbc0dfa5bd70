/*
 * Shows a pop-up message panel whose body is a measurement list used as check boxes. The
 * single-entry constructor adds one "Do not ask again" box, and clicking it flips blnShowMsg. The
 * counted constructor starts every box true, and its click handler keeps at most one box false;
 * callers read the flags back through GetExcludedStatus. ResizePopUp stacks the severity label,
 * the message label with the list at its bottom, and the button row, then moves the panel up by
 * half the growth. Up and Down keys step a parameter value within the SetLimits range, but only
 * while a parameter is set, and ShowPanel clears it.
 */
using System.Reflection;
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Windows.Forms;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Presentation
{
	public class CppCheckBoxPopUpPanel : CppPopUpPanel, IMessageBox, IModalControl, ILocalizable
	{
		//private variables
		private bool disposed = false;
		/// <summary>
		/// Latch set by Spin so that one key press applies a single step; nothing in this class
		/// clears it.
		/// </summary>
		private bool hasSpinned = false;
		/// <summary>
		/// Range and increment stored by SetLimits; Spin clamps its result to this range.
		/// </summary>
		private float fLowest, fHighest, fStep;
		private IParameter parameter = null;
		/// <summary>
		/// One flag per box in the counted constructor; it stays null in the single-box
		/// constructor, which is how ShowPanel tells the two modes apart.
		/// </summary>
		private bool[] myCheckBoxes;
		/// <summary>
		/// Toggle state of the "Do not ask again" box; the click handler copies it to blnShowMsg
		/// before flipping it.
		/// </summary>
		private bool excluded;


		//Constructor
		public CppCheckBoxPopUpPanel(CppControl parent)
			: base (parent, 1) //One additional checkbox
		{
			excluded = false;
			myCheckBoxes = null;
			// The entry is named "chk1", the name the click handler and ShowPanel use to address
			// it.
			measurementList.AddCheckBox("chk1", "Do not ask again", "", CppExternal.StatusCategory.none, false, false, true, "");
			measurementList.MeasurementClick += new EventHandler(blnShowMsg_MeasurementClick);

		}

		/// <summary>
		/// Adds one entry per box, named "chk0", "chk1" and so on, with every flag true; severity 1
		/// maps to the Information text in Localize.
		/// </summary>
		public CppCheckBoxPopUpPanel(CppControl parent, int noOfCheckBoxes)
			: base (parent, noOfCheckBoxes)
		{
			buttons = 2;
			severity = 1;
			myCheckBoxes = new bool[checkBoxes];
			for (int i=0;i<checkBoxes;i++)
			{
				myCheckBoxes[i] = true;
				measurementList.AddCheckBox("chk" + i.ToString(), "", "", CppExternal.StatusCategory.none, false, false, myCheckBoxes[i], "");
			}
			measurementList.MeasurementClick += new EventHandler(checkBoxes_MeasurementClick);
		}
		//Implementation IDisposable		
		protected override void Dispose(bool disposing)
		{
			// A second Dispose call returns here, so the handlers are removed and base.Dispose
			// runs only once.
			if (disposed)
				return;
			lock (this)
			{
				if (disposing)
				{
					okButton.KeyDown -= new System.Windows.Forms.KeyEventHandler(popup_KeyDown);
					okButton.KeyDown -= new System.Windows.Forms.KeyEventHandler(popup_KeyDownSpin);
					cancelButton.KeyDown -= new System.Windows.Forms.KeyEventHandler(popup_KeyDown);
					cancelButton.KeyDown -= new System.Windows.Forms.KeyEventHandler(popup_KeyDownSpin);
					if(measurementList != null)
					{
						measurementList.MeasurementClick -= new EventHandler(blnShowMsg_MeasurementClick);
						measurementList.MeasurementClick -= new EventHandler(checkBoxes_MeasurementClick);
					}
				}
				disposed = true;
				base.Dispose(disposing);
			}
		}
		/// <summary>
		/// Labels boxes by index; nothing changes when the array is shorter than the box count, and
		/// surplus texts are ignored.
		/// </summary>
		public void InitializeCheckBoxes(string[] texts)
		{
			if (texts.Length >= checkBoxes)
			{
				for (int i=0;i<checkBoxes;i++)
				{
					measurementList.SetMeasurementLocalName(i, texts[i]);
				}
			}
		}
		/// <summary>
		/// Only flags that differ from the stored ones reach SetMeasurementExcluded; the same
		/// length rule applies as for the texts.
		/// </summary>
		public void InitializeCheckBoxes(bool[] excluded)
		{
			bool bValue;
			if (excluded.Length >= checkBoxes)
			{
				for (int i=0;i<checkBoxes;i++)
				{
					bValue = excluded[i];
					if(bValue != myCheckBoxes[i])
					{
						measurementList.SetMeasurementExcluded(i, bValue);
						myCheckBoxes[i] = bValue;
					}
				}
			}
		}

		/// <summary>
		/// Returns the live array, not a copy, so a caller writing to it changes the panel's state
		/// without updating the list; it is null in single-box mode.
		/// </summary>
		public bool[] GetExcludedStatus()
		{
			return myCheckBoxes;
		}

		//implementation ILocalizable
		public bool Localize(ILocalizationManager lm, Assembly assembly, string contextName,
			string componentName)
		{
			okButton.Text = lm.GetString(assembly, contextName, componentName + ".OK");
			cancelButton.Text = lm.GetString(assembly, contextName, componentName + ".Cancel");
			// Severity 0 clears the label, and values outside 0 to 3 leave its previous text
			// untouched.
			switch (severity)
			{
				case 0:
					severityLabel.Text = "";
					break;

				case 1:
					severityLabel.Text = lm.GetString(assembly, contextName, componentName + ".Information");
					break;

				case 2:
					severityLabel.Text = lm.GetString(assembly, contextName, componentName + ".Warning");
					break;

				case 3:
					severityLabel.Text = lm.GetString(assembly, contextName, componentName + ".Error");
					break;

			}
			return true;
		}

		// Methods
		private void popup_KeyDown(object sender, KeyEventArgs e)
		{
			// Arrow keys move focus only when both buttons exist: Left and Right pick OK or
			// Cancel, Down leaves the list for OK, and Up returns to the list.
			if (buttons > 1)
			{
				switch (e.KeyData)
				{
					case Keys.Left:
						cancelButton.IsActive = false;
						okButton.IsActive = true;
						break;

					case Keys.Right:
						okButton.IsActive = false;
						cancelButton.IsActive = true;
						break;

					case Keys.Down:
						okButton.IsActive = true;
						cancelButton.IsActive = false;
						measurementList.IsActive = false;
						break;

					case Keys.Up:
						okButton.IsActive = false;
						cancelButton.IsActive = false;
						measurementList.IsActive = true;
						break;
				}
			}
		}

		public override void SetLimits(float lowest, float highest, float step)
		{
			fLowest = lowest;
			fHighest = highest;
			fStep = step;
		}

		/// <summary>
		/// Reacts to any click on the list. Starting from ShowPanel (excluded false, box shown
		/// excluded), the first click shows the box not excluded, sets blnShowMsg false and
		/// excluded true; a second click restores both.
		/// </summary>
		private void blnShowMsg_MeasurementClick(object sender, EventArgs e)
		{
			measurementList.SetMeasurementExcluded("chk1", excluded);
			blnShowMsg = excluded;
			excluded = !excluded;
		}

		private void checkBoxes_MeasurementClick(object sender, EventArgs e)
		{
			bool bValue;
			int nID;
			string strName;
			CppMeasurementList.MeasurementClickEventArgs ee =
				(CppMeasurementList.MeasurementClickEventArgs) e;

			// Only clicks on an entry's excluded toggle count; clicks on other parts leave every
			// box as it is.
			if (ee.Part != CppMeasurementList.MeasurementClickParts.Excluded)
				return;
			strName = ee.Name;
			nID = ee.Measurement;
			// Flips the clicked box, then sets every other false box back to true, so at most one
			// box is false. Example: with box 1 false, clicking box 2 makes box 2 false and box 1
			// true again.
			bValue = !myCheckBoxes[nID];
			measurementList.SetMeasurementExcluded(strName, bValue);
			myCheckBoxes[nID] = bValue;
			for(int i=0;i<checkBoxes;i++)
			{
				if(i != nID)
				{
					if(!myCheckBoxes[i])
					{
						bValue = !myCheckBoxes[i];
						measurementList.SetMeasurementExcluded(i, bValue);
						myCheckBoxes[i] = bValue;
					}
				}
			}

		}

		private void popup_KeyDownSpin(object sender, KeyEventArgs e)
		{
			// Does nothing while parameter is null, which ShowPanel sets; Right is consumed with
			// no effect.
			if (parameter != null)
			{
				switch (e.KeyData)
				{
					case Keys.Right:
						break;

					case Keys.Down:
						if (!hasSpinned)
							Spin(false);
						break;

					case Keys.Up:
						if (!hasSpinned)
							Spin(true);
						break;
				}
			}
		}

		/// <summary>
		/// One step of the spin wheel: the parameter's value moved up or down by the step and kept
		/// within the limits is handed to Applying. Further steps wait until the spin is acknowledged.
		/// </summary>
		private void Spin(bool up)
		{
			// Example: value 9.5, step 1 and highest 10 give 10.5, which is clamped to 10.
			float value = parameter.ValueSingle + (up ? fStep : -fStep);
			if (value > fHighest)
				value = fHighest;
			if (value < fLowest)
				value = fLowest;
			hasSpinned = true;
			Apply(value);
		}

		protected override void ResizePopUp(int lines)
		{
			int yc = 0;
			int m, y, adjust = 0;
			m = margin;
			y = yLocation;

			// Fewer lines than noOfLines are raised to noOfLines; extra lines are recorded in
			// adjust, and only adjust triggers the upward shift below.
			if(lines > noOfLines)
				adjust = lines - noOfLines;
			else
				lines = noOfLines;
			// The message label's height includes the list, and the list is then placed at the
			// label's bottom edge, just above the button row.
			messageLabel.Height = textHeight * lines + 1 + measurementList.Size.Height;
			low = severityLabel.Height + messageLabel.Height + margin * 4;
			high = low + okButton.Height + margin * 2;
			Height = high;

			y = margin * 2 + severityLabel.Height + messageLabel.Height;
			measurementList.Location = new Point(measurementList.Location.X, y - measurementList.Size.Height);
			switch (buttons)
			{
				case 0:
					cancelButton.Visible = false;
					okButton.Visible = false;
					// Without buttons the panel ends at low and the shift is measured against
					// stdLow; with buttons it is measured against stdHigh.
					Height = low;
					if (adjust > 0)
					  yc = low - stdLow;
					break;

				case 1:
					if (singleOk)
					{
						okButton.Location = new Point(xCenter, y);
						cancelButton.Visible = false;
						okButton.Visible = true;
					}
					else
					{
						cancelButton.Location = new Point(xCenter, y);
						cancelButton.Visible = true;
						okButton.Visible = false;
					}
					if (adjust > 0)
						yc = high - stdHigh;
					break;

				case 2:
					okButton.Location = new Point(xOk, y);
					cancelButton.Location = new Point(xCancel, y);
					cancelButton.Visible = true;
					okButton.Visible = true;
					if (adjust > 0)
						yc = high - stdHigh;
					break;
			}
			// Moving up by half the extra height keeps the grown panel centred on yLocation; for
			// example, yLocation 100 and yc 40 give 80, and a negative result is clamped to 0.
			y = yLocation - yc / 2;
			if (y < 0)
				y = 0;
			Location = new Point(Location.X, y);
		}

		/// <summary>
		/// Write-only; the prompt becomes the text of list entry 0.
		/// </summary>
		public override string MsgBoxPrompt
		{
			set
			{
				strPrompt = value;
				measurementList.SetMeasurementLocalName(0, strPrompt);
			}
		}
		public override void ShowPanel()
		{
			// Resets the per-showing state: spin input off, the message shown and the "Do not ask
			// again" toggle cleared.
			directly = false;
			parameter = null;		// disable input through rotary spinning
			blnShowMsg = true;
			excluded = false;
			// Only in single-box mode is "chk1" shown excluded, which matches excluded being false
			// so that the first click flips it.
			if(myCheckBoxes == null)
				measurementList.SetMeasurementExcluded("chk1", true);
			ShowPopup(false);
		}

		public override Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				base.Font = value;
				cancelButton.Font = value;
				okButton.Font = value;
				messageLabel.Font = value;
				measurementList.Font = value;
			}
		}

		public override Color ActiveElementColor
		{
			get
			{
				return base.ActiveElementColor;
			}
			set
			{
				base.ActiveElementColor = value;
				okButton.ActiveElementColor = value;
				cancelButton.ActiveElementColor = value;
				measurementList.ActiveElementColor = value;
			}

		}

		public override string ImageScheme
		{
			get
			{
				return base.ImageScheme;
			}
			set
			{
				// The image scheme goes to the severity button, not to the OK and Cancel buttons.
				base.ImageScheme = value;
				severityButton.ImageScheme = value;
				measurementList.ImageScheme = value;
			}
		}


		public override Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}
			set
			{
				base.ForeColor = value;
				messageLabel.ForeColor = value;
				measurementList.ForeColor = value;
			}
		}
	}
}
