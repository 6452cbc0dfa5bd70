/*
 * Builds every control of the panel once, in the constructor, at fixed positions computed from
 * lineHeight, iconWidth and the panel width of 240. ShowGroups derives the visibility of line
 * three from the template type, the lineThreeShown flag, the generator flag and the momentary
 * limit state. The setters store their value in a field and then recompute the derived text,
 * colour or visibility, so they can be set in any order. The style setters reach every button
 * added through NewButton. The controls themselves are exposed so that callers can set their texts
 * and images.
 */
using System;
using System.Drawing;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// States of the limit exceedance indicators of the status panel.
	/// </summary>
	public enum INDICATOR_STATES
	{
		INDICATOR_STATE_OFF,
		INDICATOR_STATE_EXCEEDENCE,
		INDICATOR_STATE_EXCEEDENCE_MN,
		/// <summary>
		/// Both overload states give the indicator the overload colour; the other states that are
		/// not off use the limit exceedance colour.
		/// </summary>
		INDICATOR_STATE_OVERLOAD,
		INDICATOR_STATE_OVERLOAD_MN
	}

	/// <summary>
	/// The status panel at the top of the measurement screens, three lines of 20 pixels.
	/// Line one: measurement state, annotations, path (job and project), project smiley and the two
	/// transducers. Line two: state or time text, overload, recording, lock and calibration marks.
	/// Line three holds the controls of the template type given by Type (logging, reverberation
	/// time, building acoustics, FFT, noise monitoring or sound intensity); the others are hidden.
	/// </summary>
	public class CppStatusPanel : CppCompositeControl
	{
		#region types

		/// <summary>
		/// Selects the image of the state button in line one; Stopped and any value without its own
		/// case show STOPPED.
		/// </summary>
		public enum State
		{
			Stopped,
			Playing,
			Busy,
			Locked,
			Error
		}

		#endregion types

		#region members

		/// <summary>
		/// Every control is one line high, except the big text label. The panel is three lines
		/// high, or two when line three is hidden or moved up.
		/// </summary>
		private const int lineHeight = 20;
		private const int iconWidth = 20;

		// line one
		private CppButton stateImage;
		private CppButton annotationsImage;
		private CppLabel pathLabel;
		private CppButton projectSmiley;
		private CppButton transducer1Icon;
		private CppButton transducer2Icon;
		private CppButton connectedImage;
		// line two
		private CppLabel timeLabel;
		private CppLabel overloadLabel;
		private CppButton recordingImage;
		private CppLabel recordingTime;
		private CppButton lockStateImage;
		private CppButton uncalibratedImage;
		private CppLabel bigTextLabel;
		// line three, by template type
		private CppButton freezeButton;
		private CppLabel sampleLabel;
		private CppLabel timeCursorLabel;
		private CppButton previousLoggingButton;
		private CppButton nextLoggingButton;
		private CppLabel viewSelector;
		private CppLabel relationSelector;
		private CppButton relationSmiley;
		private CppButton previousRelationButton;
		private CppButton nextRelationButton;
		private CppLabel functionLabel;
		private CppLabel resultLabel;
		private CppButton generatorButton;
		private CppButton smileyToneStatusIndication;
		private CppLabel limitExceedenceText;
		private CppLabel serviceLabel;
		private CppLabel rowLabel;
		private CppLabel colLabel;
		private CppLabel surfaceName;
		private CppLabel displayLabel;

		/// <summary>
		/// Line three controls shown together for each template type. A control can belong to more
		/// than one group: the previous and next relation buttons are in both relationGroup and
		/// siGroup.
		/// </summary>
		private CppControl[] loggingGroup;
		private CppControl[] reverberationGroup;
		private CppControl[] relationGroup;
		private CppControl[] fftGroup;
		private CppControl[] nmtGroup;
		private CppControl[] siGroup;
		/// <summary>
		/// Used only by HideLineTwo; the big text label is not part of it.
		/// </summary>
		private CppControl[] lineTwo;
		/// <summary>
		/// Every line three control, once. ShowGroups hides each one that is not in the chosen
		/// group. generatorButton is in no group, and its visibility is set separately.
		/// </summary>
		private CppControl[] lineThree;

		/// <summary>
		/// Never null; the Type setter turns null into "".
		/// </summary>
		private string type = "";
		private string stateText = "";
		private string overrideStateText = "";
		private string pathText = "";
		private bool dirtyMark = false;
		private bool latchedOverload = false;
		private bool makeGeneratorVisible = false;
		/// <summary>
		/// False while line three is hidden; every visibility rule of line three requires it.
		/// </summary>
		private bool lineThreeShown = true;
		private Color overloadColor = Color.Red;
		private Color fftMomentoryLimitExceedenceColor = Color.Yellow;
		private string limitExceedanceImageScheme = "";
		private INDICATOR_STATES momentoryLimitExceedence = INDICATOR_STATES.INDICATOR_STATE_OFF;
		private INDICATOR_STATES persistentLimitExceedence = INDICATOR_STATES.INDICATOR_STATE_OFF;

		#endregion members

		#region constructor

		public CppStatusPanel(CppControl parent) : base(parent)
		{
			// Bounds must be set first, because the positions below are computed from Width. E.g.
			// pathLabel gets 240 - 6 * 20 = 120 pixels.
			this.Bounds = new Rectangle(0, 0, 240, 3 * lineHeight);

			// line one
			stateImage = NewButton(0, 0, iconWidth, "STOPPED");
			annotationsImage = NewButton(iconWidth, 0, iconWidth, "ANNOTATION");
			annotationsImage.Visible = false;
			// Runs from x 40 to 160, where the project smiley begins.
			pathLabel = NewLabel(2 * iconWidth, 0, Width - 6 * iconWidth);
			projectSmiley = NewButton(Width - 4 * iconWidth, 0, iconWidth, "SMILEY_NEUTRALSMALL");
			projectSmiley.Visible = false;
			connectedImage = NewButton(Width - 3 * iconWidth, 0, iconWidth, "CONNECTED");
			connectedImage.Visible = false;
			// The first transducer sits at x 200 and the second at x 220, both in line one.
			transducer1Icon = NewButton(Width - 2 * iconWidth, 0, iconWidth, "TRANSDUCER");
			transducer2Icon = NewButton(Width - iconWidth, 0, iconWidth, "TRANSDUCER");
			transducer2Icon.Visible = false;

			// line two
			timeLabel = NewLabel(0, lineHeight, 100);
			overloadLabel = NewLabel(100, lineHeight, 60);
			overloadLabel.Visible = false;
			recordingImage = NewButton(160, lineHeight, iconWidth, "SOUNDRECORDING");
			recordingImage.Visible = false;
			// Takes the same area as overloadLabel; both start hidden.
			recordingTime = NewLabel(100, lineHeight, 60);
			recordingTime.Visible = false;
			// Lock mark at x 200 and calibration mark at x 220 in line two, until AdjustLineTwo
			// moves them.
			lockStateImage = NewButton(Width - 2 * iconWidth, lineHeight, iconWidth, "LOCKED");
			lockStateImage.Visible = false;
			uncalibratedImage = NewButton(Width - iconWidth, lineHeight, iconWidth, "UNCALIBRATED");
			uncalibratedImage.Visible = false;
			lineTwo = new CppControl[] { timeLabel, overloadLabel, recordingImage, recordingTime, lockStateImage, uncalibratedImage };

			// A big text covers lines one and two while it is shown.
			bigTextLabel = NewLabel(0, 0, Width);
			bigTextLabel.Height = 2 * lineHeight;
			bigTextLabel.TextAlign = CppTextAlign.MiddleCenter;
			bigTextLabel.Visible = false;

			// line three
			int y = 2 * lineHeight;
			freezeButton = NewButton(0, y, iconWidth, "FREEZEOFF");
			previousLoggingButton = NewButton(iconWidth, y, iconWidth, "PREVIOUS");
			sampleLabel = NewLabel(2 * iconWidth, y, 80);
			// Starts at x 120 and is 240 - 80 - 80 = 80 wide, ending at 200. The next button sits
			// at x 220.
			timeCursorLabel = NewLabel(2 * iconWidth + 80, y, Width - 4 * iconWidth - 80);
			nextLoggingButton = NewButton(Width - iconWidth, y, iconWidth, "NEXT");
			loggingGroup = new CppControl[] { freezeButton, previousLoggingButton, sampleLabel, timeCursorLabel, nextLoggingButton };

			viewSelector = NewLabel(0, y, 120);
			reverberationGroup = new CppControl[] { viewSelector };

			previousRelationButton = NewButton(0, y, iconWidth, "PREVIOUS");
			relationSelector = NewLabel(iconWidth, y, 60);
			nextRelationButton = NewButton(iconWidth + 60, y, iconWidth, "NEXT");
			relationSmiley = NewButton(2 * iconWidth + 60, y, iconWidth, "SMILEY_NEUTRALSMALL");
			functionLabel = NewLabel(3 * iconWidth + 60, y, 60);
			// Starts at x 180 and is 240 - 60 - 120 = 60 wide, filling the line.
			resultLabel = NewLabel(3 * iconWidth + 120, y, Width - 3 * iconWidth - 120);
			relationGroup = new CppControl[] { previousRelationButton, relationSelector, nextRelationButton, relationSmiley, functionLabel, resultLabel };

			// The generator button shares x 0 with the other groups' first control, but it is not
			// in fftGroup; MakeGeneratorVisible controls it.
			generatorButton = NewButton(0, y, iconWidth, "TONEGENERATOROFF");
			smileyToneStatusIndication = NewButton(iconWidth, y, iconWidth, "SMILEY_NEUTRALSMALL");
			limitExceedenceText = NewLabel(2 * iconWidth, y, Width - 2 * iconWidth);
			fftGroup = new CppControl[] { smileyToneStatusIndication, limitExceedenceText };

			serviceLabel = NewLabel(0, y, Width);
			nmtGroup = new CppControl[] { serviceLabel };

			// Row starts at x 20 because x 0 is taken by the shared previous relation button. The
			// shared next button stays at x 80 between the column label and the surface name.
			rowLabel = NewLabel(iconWidth, y, 30);
			colLabel = NewLabel(iconWidth + 30, y, 30);
			surfaceName = NewLabel(2 * iconWidth + 60, y, 80);
			displayLabel = NewLabel(2 * iconWidth + 140, y, Width - 2 * iconWidth - 140);
			siGroup = new CppControl[] { previousRelationButton, rowLabel, colLabel, nextRelationButton, surfaceName, displayLabel };

			lineThree = new CppControl[] { freezeButton, previousLoggingButton, sampleLabel, timeCursorLabel, nextLoggingButton,
				viewSelector, previousRelationButton, relationSelector, nextRelationButton, relationSmiley, functionLabel, resultLabel,
				generatorButton, smileyToneStatusIndication, limitExceedenceText, serviceLabel, rowLabel, colLabel, surfaceName, displayLabel };
			// At this point type is "", so no group matches and all of line three starts hidden.
			ShowGroups();
		}

		/// <summary>
		/// One line high and left aligned. The label is added to CppControls so that the style
		/// setters reach it.
		/// </summary>
		private CppLabel NewLabel(int x, int y, int width)
		{
			CppLabel label = new CppLabel(this);
			label.Bounds = new Rectangle(x, y, width, lineHeight);
			label.TextAlign = CppTextAlign.MiddleLeft;
			CppControls.Add(label);
			return label;
		}

		/// <summary>
		/// Added to CppControls so that ButtonColor and the other button style setters apply to it.
		/// </summary>
		private CppButton NewButton(int x, int y, int width, string imageName)
		{
			CppButton button = new CppButton(this);
			button.Bounds = new Rectangle(x, y, width, lineHeight);
			button.ImageName = imageName;
			CppControls.Add(button);
			return button;
		}

		#endregion constructor

		#region layout

		/// <summary>
		/// Template type of the screen, e.g. "BasicLogging" or "DualChBuildingAcoustics"; line three
		/// shows the controls of that type.
		/// </summary>
		public string Type
		{
			get { return type; }
			set
			{
				// Setting the type reapplies the group visibility at once.
				type = value == null ? "" : value;
				ShowGroups();
			}
		}

		/// <summary>
		/// The type is matched by substring, and the first matching test wins. E.g.
		/// "DualChBuildingAcoustics" shows relationGroup. "SI" must match exactly. A type that
		/// matches nothing leaves the empty array and hides all of line three.
		/// </summary>
		private void ShowGroups()
		{
			CppControl[] shown = new CppControl[0];
			if (type.IndexOf("Logging") >= 0)
				shown = loggingGroup;
			else if (type.IndexOf("Reverberation") >= 0)
				shown = reverberationGroup;
			else if (type.IndexOf("BuildingAcoustics") >= 0)
				shown = relationGroup;
			else if (type.IndexOf("FFT") >= 0)
				shown = fftGroup;
			else if (type.IndexOf("NMT") >= 0)
				shown = nmtGroup;
			else if (type == "SI" || type.IndexOf("SoundIntensity") >= 0)
				shown = siGroup;
			foreach (CppControl control in lineThree)
			{
				// Array.IndexOf compares references, so a control shared by groups is shown
				// whenever it is in the chosen one.
				control.Visible = lineThreeShown && Array.IndexOf(shown, control) >= 0;
			}
			// The generator button ignores the group; only its flag and lineThreeShown decide.
			generatorButton.Visible = lineThreeShown && makeGeneratorVisible;
			// Shown only in the FFT group and only while a momentary exceedance is on.
			limitExceedenceText.Visible = lineThreeShown && shown == fftGroup && momentoryLimitExceedence != INDICATOR_STATES.INDICATOR_STATE_OFF;
		}

		public void ShowLineThree(bool show)
		{
			lineThreeShown = show;
			// Two lines give 40 pixels and three give 60. ShowGroups then hides or restores line
			// three to match.
			this.Height = (show ? 3 : 2) * lineHeight;
			ShowGroups();
		}

		public void HideLineTwo()
		{
			// This only hides. The individual setters such as LockStateImage and Uncalibrated make
			// those controls visible again.
			foreach (CppControl control in lineTwo)
			{
				control.Visible = false;
			}
		}

		/// <summary>
		/// Moves the controls of line three up to line two and makes the panel two lines high.
		/// </summary>
		public void MoveLineThreeToLineTwo()
		{
			foreach (CppControl control in lineThree)
			{
				// Only Y changes, and visibility is left as it was. ShowLineThree does not move
				// the controls back; it only sets the height.
				control.Location = new Point(control.Location.X, lineHeight);
			}
			this.Height = 2 * lineHeight;
		}

		/// <summary>
		/// Line two gives way to the first transducer icon when that one is shown in line two.
		/// </summary>
		public void AdjustLineTwo(bool transducerIconVisible1)
		{
			// With the transducer icon shown, the lock mark moves to x 180 and the calibration
			// mark to x 200. Otherwise they return to x 200 and x 220.
			int right = transducerIconVisible1 ? Width - 3 * iconWidth : Width - 2 * iconWidth;
			lockStateImage.Location = new Point(right, lineHeight);
			uncalibratedImage.Location = new Point(right + iconWidth, lineHeight);
		}

		/// <summary>
		/// Shows the text big over lines one and two; null shows the lines again.
		/// </summary>
		public void BigText(string text)
		{
			bigTextLabel.Visible = text != null;
			if (text != null)
			{
				bigTextLabel.Text = text;
				// Brought to front each time it is shown, so that it covers the controls of lines
				// one and two.
				bigTextLabel.BringToFront();
			}
		}

		#endregion layout

		#region state and texts

		public State StateImage
		{
			set
			{
				switch (value)
				{
					case State.Playing: stateImage.ImageName = "PLAYING"; break;
					case State.Busy: stateImage.ImageName = "BUSY"; break;
					case State.Locked: stateImage.ImageName = "LOCKED"; break;
					case State.Error: stateImage.ImageName = "ERROR"; break;
					default: stateImage.ImageName = "STOPPED"; break;
				}
			}
		}

		public bool LockStateImage
		{
			set { lockStateImage.Visible = value; }
		}

		public string StateText
		{
			set
			{
				// Stored separately from the override, so the state text comes back when the
				// override is cleared.
				stateText = value;
				UpdateStateText();
			}
		}

		/// <summary>
		/// A text shown instead of the state text while it is not empty.
		/// </summary>
		public string OverrideStateText
		{
			set
			{
				overrideStateText = value;
				UpdateStateText();
			}
		}

		private void UpdateStateText()
		{
			// The override wins only when it is neither null nor empty. E.g. an override of ""
			// shows the state text.
			timeLabel.Text = (overrideStateText != null && overrideStateText != "") ? overrideStateText : stateText;
		}

		public string TimeLabelText
		{
			set
			{
				// Writes the same field as StateText, so the later of the two setters decides the
				// text.
				stateText = value;
				UpdateStateText();
			}
		}

		public string PathText
		{
			set
			{
				pathText = value;
				UpdatePathText();
			}
		}

		/// <summary>
		/// Marks the path with a "*" while there are changes that are not saved.
		/// </summary>
		public bool DirtyMark
		{
			set
			{
				dirtyMark = value;
				UpdatePathText();
			}
		}

		private void UpdatePathText()
		{
			// E.g. path "Job1" with changes shows as "Job1*".
			pathLabel.Text = dirtyMark ? pathText + "*" : pathText;
		}

		public string FunctionText
		{
			set { functionLabel.Text = value; }
		}

		public string RecordingTimeText
		{
			set { recordingTime.Text = value; }
		}

		public bool Uncalibrated
		{
			set { uncalibratedImage.Visible = value; }
		}

		/// <summary>
		/// An overload that stays until it is reset: the overload label in the overload colour.
		/// </summary>
		public bool LatchedOverload
		{
			set
			{
				latchedOverload = value;
				// When the latch is off, the label takes the panel's background colour as it is at
				// that moment.
				overloadLabel.BackColor = value ? overloadColor : this.BackColor;
			}
		}

		public bool MakeGeneratorVisible
		{
			set
			{
				makeGeneratorVisible = value;
				// Stored as well, so that ShowGroups keeps the generator button in step when line
				// three is hidden or shown again.
				generatorButton.Visible = lineThreeShown && value;
			}
		}

		public INDICATOR_STATES MomentoryLimitExceedence
		{
			set
			{
				momentoryLimitExceedence = value;
				ShowLimitExceedence();
			}
		}

		public INDICATOR_STATES PersistentLimitExceedence
		{
			set
			{
				persistentLimitExceedence = value;
				ShowLimitExceedence();
			}
		}

		/// <summary>
		/// The limit indicator: hidden when both states are off, in the overload colour for an
		/// overload, otherwise in the limit exceedance colour; a persistent exceedance gets the limit
		/// exceedance image scheme.
		/// </summary>
		private void ShowLimitExceedence()
		{
			// The momentary state takes precedence. E.g. momentary off with persistent OVERLOAD
			// shows the overload colour.
			INDICATOR_STATES state = momentoryLimitExceedence != INDICATOR_STATES.INDICATOR_STATE_OFF ? momentoryLimitExceedence : persistentLimitExceedence;
			bool overload = state == INDICATOR_STATES.INDICATOR_STATE_OVERLOAD || state == INDICATOR_STATES.INDICATOR_STATE_OVERLOAD_MN;
			limitExceedenceText.Visible = lineThreeShown && state != INDICATOR_STATES.INDICATOR_STATE_OFF;
			limitExceedenceText.BackColor = overload ? overloadColor : fftMomentoryLimitExceedenceColor;
			// The scheme is applied only while a persistent exceedance is on and a scheme has been
			// given.
			if (persistentLimitExceedence != INDICATOR_STATES.INDICATOR_STATE_OFF && limitExceedanceImageScheme != "")
				limitExceedenceText.ImageScheme = limitExceedanceImageScheme;
		}

		#endregion state and texts

		#region style

		public Color ButtonColor
		{
			set
			{
				// Includes hidden buttons and the line three buttons of every group.
				foreach (CppControl control in CppControls)
				{
					if (control is CppButton)
						control.BackColor = value;
				}
			}
		}

		public int ButtonActiveElementWidth
		{
			set
			{
				foreach (CppControl control in CppControls)
				{
					if (control is CppButton)
						control.ActiveElementWidth = value;
				}
			}
		}

		public Color ButtonActiveElementColor
		{
			set
			{
				foreach (CppControl control in CppControls)
				{
					if (control is CppButton)
						control.ActiveElementColor = value;
				}
			}
		}

		public Color OverloadColor
		{
			set
			{
				overloadColor = value;
				overloadLabel.ForeColor = value;
				// Reapplies the latch so that the overload label background picks up the new
				// colour at once.
				LatchedOverload = latchedOverload;
			}
		}

		public Color FFTMomentoryLimitExceedenceColor
		{
			set
			{
				fftMomentoryLimitExceedenceColor = value;
				// Recomputes the indicator so the new colour shows at once.
				ShowLimitExceedence();
			}
		}

		public string LimitExceedanceImageScheme
		{
			set
			{
				// Null is stored as "", which ShowLimitExceedence treats as no scheme.
				limitExceedanceImageScheme = value == null ? "" : value;
				ShowLimitExceedence();
			}
		}

		/// <summary>
		/// Colour of the texts that can be clicked like a link: path, selectors and sample.
		/// </summary>
		public Color LinkColor
		{
			set
			{
				pathLabel.ForeColor = value;
				relationSelector.ForeColor = value;
				viewSelector.ForeColor = value;
				sampleLabel.ForeColor = value;
				timeCursorLabel.ForeColor = value;
			}
		}

		#endregion style

		#region controls

		/// <summary>
		/// These give callers the controls themselves. Setting Visible on a line three control
		/// directly is overridden the next time ShowGroups runs.
		/// </summary>
		public CppButton AnnotationsImage { get { return annotationsImage; } }
		public CppLabel PathLabel { get { return pathLabel; } }
		public CppButton ProjectSmiley { get { return projectSmiley; } }
		public CppButton Transducer1Icon { get { return transducer1Icon; } }
		public CppButton Transducer2Icon { get { return transducer2Icon; } }
		public CppButton ConnectedImage { get { return connectedImage; } }
		public CppLabel TimeLabel { get { return timeLabel; } }
		public CppLabel OverloadLabel { get { return overloadLabel; } }
		public CppButton RecordingImage { get { return recordingImage; } }
		public CppLabel RecordingTime { get { return recordingTime; } }
		public CppButton FreezeButton { get { return freezeButton; } }
		public CppLabel SampleLabel { get { return sampleLabel; } }
		public CppLabel TimeCursorLabel { get { return timeCursorLabel; } }
		public CppButton PreviousLoggingButton { get { return previousLoggingButton; } }
		public CppButton NextLoggingButton { get { return nextLoggingButton; } }
		public CppLabel ViewSelector { get { return viewSelector; } }
		public CppLabel RelationSelector { get { return relationSelector; } }
		public CppButton RelationSmiley { get { return relationSmiley; } }
		public CppButton PreviousRelationButton { get { return previousRelationButton; } }
		public CppButton NextRelationButton { get { return nextRelationButton; } }
		public CppLabel FunctionLabel { get { return functionLabel; } }
		public CppLabel ResultLabel { get { return resultLabel; } }
		public CppButton GeneratorButton { get { return generatorButton; } }
		public CppButton SmileyToneStatusIndication { get { return smileyToneStatusIndication; } }
		public CppLabel LimitExceedenceText { get { return limitExceedenceText; } }
		public CppLabel ServiceLabel { get { return serviceLabel; } }
		public CppLabel RowLabel { get { return rowLabel; } }
		public CppLabel ColLabel { get { return colLabel; } }
		public CppLabel SurfaceName { get { return surfaceName; } }
		public CppLabel DisplayLabel { get { return displayLabel; } }

		#endregion controls
	}
}
