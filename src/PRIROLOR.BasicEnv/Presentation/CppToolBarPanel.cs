using System;
using System.Drawing;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Defines the toolbar panels in various windows.
	/// </summary>
	public class CppToolBarPanel : CppCompositeControl
	{
		/// <summary>
		/// Object to hold the add source button
		/// </summary>
		private CppButton addSourceButton;

		/// <summary>
		/// Object to hold the add receiver button
		/// </summary>
		private CppButton addReceiverButton;

		/// <summary>
		/// Object to show current toolbar mode
		/// </summary>
		private CppLabel parameterLabel;

		/// <summary>
		/// Object to show signature for current result
		/// </summary>
		private CppButton signatureLabel;

		/// <summary>
		/// Object to select next displayed frequency
		/// </summary>
		private CppButton nextFrequencyImage;

		/// <summary>
		/// Object to select current frequency
		/// </summary>
		private CppLabel frequencySelector;

		/// <summary>
		/// Object to select previous displayed frequency
		/// </summary>
		private CppButton previousFrequencyImage;
		
		/// <summary>
		/// Object to show current value
		/// </summary>
		private CppLabel valueLabel;

		/// <summary>
		/// Object to show result quality
		/// </summary>
		private CppButton currentSmiley;

		/// <summary>
		/// Default text displayed for invalid readings
		/// </summary>
		private string undefText = "- - -";

		/// <summary>
		/// Default unit of displayed value
		/// </summary>
		private string unitText = " s";

		/// <summary>
		/// Default number of decimals to be displayed
		/// </summary>
		private int noOfDecimals = 1;

		/// <summary>
		/// Height of control lines
		/// </summary>
		private int lineHeight = CppControlStyle.LineHeight;

		/// <summary>
		/// Saves filename for signature type images
		/// </summary>
		private string signatureImageName;

		/// <summary>
		/// Total type of toolbar
		/// </summary>
		private ToolBarPanelType toolBarPanelType;

		/// <summary>
		/// True if there is a current smiley 
		/// </summary>
		private bool useSmiley;

		/// <summary>
		/// True if source/receiver buttons shall be visible
		/// </summary>
		private bool srButtons;

		/// <summary>
		/// Width of paramterLabel
		/// </summary>
		private int labelWidth;

		/// <summary>
		/// X position of paramterLabel
		/// </summary>
		private int labelXpos;

		/// <summary>
		/// Boolean that holds if receiver button shoul be visible
		/// </summary>
		private bool hideReceiverButton;

		/// <summary>
		/// flag to know if Dispose was alerady called
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Enumeration to define the panel type.
		/// </summary>
		public enum ToolBarPanelType {
			/// <summary>
			/// Panel for decay.
			/// </summary>
			decay,
			/// <summary>
			/// Panel for overview.
			/// </summary>
			overview,
			/// <summary>
			/// Panel for spectrum.
			/// </summary>
			spectrum,
			/// <summary>
			/// Panel for surface.
			/// </summary>
			surface
		};

		/// <summary>
		/// Constructor for type overview and surface (no need for signature name).
		/// </summary>
		///<param name="parent">Cpp container the toolbarPanel will belong to</param>
		///<param name="type">ToolBarPanelType; must be overview or surface.</param>
		public CppToolBarPanel(CppControl parent, ToolBarPanelType type) : base(parent)
		{
			this.toolBarPanelType = type;
			// Overview shows the source and receiver buttons and surface does not; both show a
			// smiley. Decay and spectrum are rejected here because they need a signature image
			// name.
			switch(toolBarPanelType){
				case ToolBarPanelType.overview:
					useSmiley = true;
					srButtons = true;
					break;
				case ToolBarPanelType.surface:
					useSmiley = true;
					srButtons = false;
					break;
				default:
					throw new ArgumentException(type.ToString() + " not a valid argument to this constructor.");
			}
			// Layout reads toolBarPanelType, useSmiley and signatureImageName, so those must be
			// set before this call.
			CreateToolBarPanel();
		}

		/// <summary>
		/// Constructor for type decay or spectrum.
		/// </summary>
		///<param name="parent">Cpp container the toolbarPanel will belong to</param>
		///<param name="type">ToolBarPanelType; must be decay or spectrum.</param>
		///<param name="imageName">String representing name (plus variant ending) of image.</param>
		public CppToolBarPanel(CppControl parent, ToolBarPanelType type, string imageName) : base(parent)
		{
			this.toolBarPanelType = type;
			switch(toolBarPanelType){
				case ToolBarPanelType.decay:
				case ToolBarPanelType.spectrum:
					// The image name is not checked; it is passed as it stands to the signature
					// button's ImageName.
					signatureImageName = imageName;
					useSmiley = true;
					srButtons = false;
					break;
				default:
					throw new ArgumentException(type.ToString() + " not a valid argument to this constructor.");
			}
			CreateToolBarPanel();
		}

		/// <summary>
		/// Constructor for spectrum.
		/// </summary>
		///<param name="parent">Cpp container the toolbarPanel will belong to</param>
		/// <param name="type">ToolBarPanelType; in this constructor limited to type spectrum.</param>
		///<param name="imageName">String representing name (plus variant ending) of image.</param>
		///<param name="useSmiley">Boolean indicating if current readings have smiley (Not used in overview).</param>
		public CppToolBarPanel(CppControl parent, ToolBarPanelType type, string imageName, bool useSmiley) : base(parent)
		{
			this.toolBarPanelType = type;
			switch(toolBarPanelType){
				case ToolBarPanelType.spectrum:
					// Spectrum is the only type whose smiley can be switched off, so currentSmiley
					// stays null when useSmiley is false.
					this.useSmiley = useSmiley;
					signatureImageName = imageName;
					srButtons = false;
					break;
				default:
					throw new ArgumentException(type.ToString() + " not a valid argument to this constructor.");
			}
			CreateToolBarPanel();
		}

		#region Dispose

		/// <summary>
		/// Method to dispose sub controls and member objects.
		/// </summary>
		///<param name="disposing">Flag to indicate if we are manually disposing objects.</param>
		protected override void Dispose(bool disposing)
		{
			// The guard makes a second Dispose call a no-op, so the base class disposes the child
			// controls only once.
			if(disposed)
				return;

			disposed = true;
			// Call parent which iterates all disposable objects.
			base.Dispose(disposing);
		}
		#endregion Dispose

		/// <summary>
		/// Method to create the panel.
		/// </summary>
		private void CreateToolBarPanel()
		{
			int columnCounter = 0;
			// Every child goes on row 4 and gets consecutive columns in the order it is added, so
			// adding or reordering children shifts the columns of all later ones.
			int rowCounter = 4;

			// The fixed width of 240 is read below to right-align the smiley and the value label,
			// so it must be set before any child Bounds.
			Size = new Size(240,lineHeight);

			// Add source/receiver buttons:
			if (toolBarPanelType == ToolBarPanelType.overview){
				// Button to enable adding source
				addSourceButton = new CppButton(this);				
				CppControls.Add(addSourceButton);
				addSourceButton.Row = rowCounter;
				addSourceButton.Column = columnCounter++;
				addSourceButton.ActivePossible = true;
				// The source and receiver buttons sit side by side, each 18 wide. For example,
				// with a margin m the receiver starts at m+18 and the parameter label at m+36.
				addSourceButton.Bounds = new Rectangle(CppControlStyle.Margin,1,18,(CppControlStyle.LineHeight-2));
				addSourceButton.ImageAlign = CppTextAlign.MiddleCenter;
				addSourceButton.ImageName = "ADDSOURCE";
			
				// Button to enable adding receiver
				addReceiverButton = new CppButton(this);
				CppControls.Add(addReceiverButton);
				addReceiverButton.Row = rowCounter;
				addReceiverButton.Column = columnCounter++;
				addReceiverButton.ActivePossible = true;
				addReceiverButton.Bounds = new Rectangle(addSourceButton.Location.X+addSourceButton.Width,1,18,(CppControlStyle.LineHeight-2));
				addReceiverButton.ImageAlign = CppTextAlign.MiddleCenter;
				addReceiverButton.ImageName = "ADDRECEIVER";
				// The parameter label is narrower in overview (36 wide) to leave room for the two
				// buttons in front of it.
				labelWidth = 36;
				labelXpos = addReceiverButton.Location.X+addReceiverButton.Width;
			}
			else if(toolBarPanelType == ToolBarPanelType.surface){
				labelWidth = 71;
				labelXpos = CppControlStyle.Margin;
			}
			else{
				labelWidth = 66;
				labelXpos = CppControlStyle.Margin;
			}
				
			// Object to show current toolbar mode
			parameterLabel = new CppLabel(this);
			CppControls.Add(parameterLabel);
			parameterLabel.Row = rowCounter;
			parameterLabel.Column = columnCounter++;
			parameterLabel.ActivePossible = true;

			parameterLabel.Bounds = new Rectangle(labelXpos,1,labelWidth,(lineHeight-2));
			parameterLabel.Text="";

			// Object to show signature
			if(toolBarPanelType != ToolBarPanelType.overview){
				signatureLabel = new CppButton(this);
				CppControls.Add(signatureLabel);
				signatureLabel.Row = rowCounter;
				signatureLabel.Column = columnCounter++;
				signatureLabel.ActivePossible = false;
				signatureLabel.ImageAlign = CppTextAlign.MiddleCenter;
				signatureLabel.ImageName = signatureImageName;
			}

			// Button to prvious measurement position
			if(toolBarPanelType == ToolBarPanelType.decay ||
					toolBarPanelType == ToolBarPanelType.overview ||
					toolBarPanelType == ToolBarPanelType.surface){
				previousFrequencyImage = new CppButton(this);
				CppControls.Add(previousFrequencyImage);
				previousFrequencyImage.Row = rowCounter;
				previousFrequencyImage.Column = columnCounter++;
				previousFrequencyImage.ActivePossible = true;
				previousFrequencyImage.ImageName = "PREVIOUSSMALL";			
			}

			// Label to display frequency selector
			frequencySelector = new CppLabel(this);
			CppControls.Add(frequencySelector);
			frequencySelector.Row = rowCounter;
			frequencySelector.Column = columnCounter++;
			frequencySelector.ActivePossible = true;
			frequencySelector.TextAlign = CppTextAlign.MiddleLeft;						
						
			// Button to next measurement position
			if(toolBarPanelType == ToolBarPanelType.decay ||
					toolBarPanelType == ToolBarPanelType.overview ||
					toolBarPanelType == ToolBarPanelType.surface){							
				nextFrequencyImage = new CppButton(this);
				CppControls.Add(nextFrequencyImage);
				nextFrequencyImage.Row = rowCounter;
				nextFrequencyImage.Column = columnCounter++;
				nextFrequencyImage.ActivePossible = true;
				nextFrequencyImage.ImageName = "NEXTSMALL";
			}

			// Label for value
			valueLabel = new CppLabel(this);
			CppControls.Add(valueLabel);
			valueLabel.Row = rowCounter;
			valueLabel.Column = columnCounter++;
			valueLabel.ActivePossible = false;
			valueLabel.TextAlign = CppTextAlign.MiddleRight;						
			// The panel starts with undefText plus unit text, for example "- - - s", until the
			// first SetValue call.
			valueLabel.Text = undefText + unitText;
			

			if(useSmiley){
				// add smiley
				currentSmiley = new CppButton(this);
				CppControls.Add(currentSmiley);
				currentSmiley.Row = rowCounter;
				currentSmiley.Column = columnCounter++;
				currentSmiley.ActivePossible = true;
				// The smiley is 13x13 at x = Width-14, so it is 1 pixel from the right edge. With
				// width 240 it starts at 226.
				currentSmiley.Bounds = new Rectangle(Width-14,4,13,13);
				currentSmiley.ImageAlign = CppTextAlign.MiddleCenter;
				currentSmiley.SetSmiley(CppExternal.StatusCategory.none,false);					
			}

			// Bounds are set here, after all children exist, because each position is chained from
			// the previous control's X plus its Width.
			switch(toolBarPanelType){
				case ToolBarPanelType.decay:
					// In decay the signature sits 7 past the parameter label, the previous button
					// 7 further on, then 2-pixel gaps around the 56-wide frequency label. The
					// value label ends just left of the smiley: 240-14-48 = 178.
					signatureLabel.Bounds = new Rectangle(parameterLabel.Location.X+parameterLabel.Width+7,1,13,(lineHeight-2));
					previousFrequencyImage.Bounds = new Rectangle(signatureLabel.Location.X+signatureLabel.Width+7,1,11,(lineHeight-2));
					frequencySelector.Bounds = new Rectangle(previousFrequencyImage.Location.X+previousFrequencyImage.Width+2,1,56,(lineHeight-2));
					nextFrequencyImage.Bounds = new Rectangle(frequencySelector.Location.X+frequencySelector.Width+2,1,11,(lineHeight-2));
					valueLabel.Bounds = new Rectangle(Width-14-48,1,46,(lineHeight-2));
					break;

				case ToolBarPanelType.overview:
					// The previous button is at a fixed x of 79, not derived from the parameter
					// label's position.
					previousFrequencyImage.Bounds = new Rectangle(79,1,11,(lineHeight-2));
					frequencySelector.Bounds = new Rectangle(previousFrequencyImage.Location.X+previousFrequencyImage.Width+2,1,55,(lineHeight-2));
					nextFrequencyImage.Bounds = new Rectangle(frequencySelector.Location.X+frequencySelector.Width+2,1,11,(lineHeight-2));
					valueLabel.Bounds = new Rectangle(Width-14-48-10,1,56,(lineHeight-2));
					break;

				case ToolBarPanelType.spectrum:
					signatureLabel.Bounds = new Rectangle(parameterLabel.Location.X+parameterLabel.Width+7,1,13,(lineHeight-2));
					frequencySelector.Bounds = new Rectangle(signatureLabel.Location.X+signatureLabel.Width+20,1,56,(lineHeight-2));
					// Without a smiley the value label moves right by 15 (240-47 = 193 instead of
					// 178) to take up the free space.
					if(useSmiley)
						valueLabel.Bounds = new Rectangle(Width-14-48,1,46,(lineHeight-2));					
					else
						valueLabel.Bounds = new Rectangle(Width-47,1,46,(lineHeight-2));										
					break;

				case ToolBarPanelType.surface:
					// The surface layout leaves 52+20 after the margin for the 71-wide parameter
					// label, so the two overlap.
					previousFrequencyImage.Bounds = new Rectangle(CppControlStyle.Margin+52+20,1,11,(lineHeight-2));
					frequencySelector.Bounds = new Rectangle(previousFrequencyImage.Location.X+previousFrequencyImage.Width+1,1,59,(lineHeight-2));
					nextFrequencyImage.Bounds = new Rectangle(frequencySelector.Location.X+frequencySelector.Width+1,1,11,(lineHeight-2));
					valueLabel.Bounds = new Rectangle(nextFrequencyImage.Location.X+nextFrequencyImage.Width,1,70,(lineHeight-2));
					break;

				// This branch cannot be reached from the constructors, because each one rejects
				// other types before layout.
				default:
					throw new ArgumentException(toolBarPanelType.ToString() + " not a valid argument to this constructor.");
			}
		}

		/// <summary>
		/// Sets new value.
		/// </summary>
		///<param name="value">short value, value should be in 1/100 dB.</param>
		public void SetValue(short value)
		{
			valueLabel.Text = GetValueStr(value) + unitText;
		}

		/// <summary>
		/// Sets new value and quality status.
		/// </summary>
		///<param name="value">short value, value should be in 1/100 dB.</param>
		///<param name="status">StatusCategory, new quality.</param>
		public void SetValue(short value, CppExternal.StatusCategory status)
		{
			valueLabel.Text = GetValueStr(value) + unitText;
			// This overload and the next need a smiley; currentSmiley is null for a spectrum panel
			// built with useSmiley false.
			currentSmiley.SetSmiley(status,false);
		}

		/// <summary>
		/// Sets new value, type and quality status.
		/// </summary>
		///<param name="value">short value should be in 1/100 dB.</param>
		///<param name="positive">bool, type is positive.</param>
		///<param name="status">StatusCategory, new quality.</param>
		public void SetValue(short value, bool positive, CppExternal.StatusCategory status)
		{
			// The minus sign has a leading space and the plus sign does not, so the two texts
			// differ in length.
			string sign = positive ? "+" : " -";
			valueLabel.Text = GetValueStr(value) + unitText + sign;
			currentSmiley.SetSmiley(status,false);
		}

		/// <summary>
		/// Translates short value to string with given number of decimals.
		/// </summary>
		///<param name="value">short value.</param>
		///<returns>String on format 100.0</returns>
		private string GetValueStr(short value)
		{			
			string parsedValue;
			// short.MinValue marks an invalid reading and shows undefText instead of a number.
			if(value != short.MinValue){
				// The comparison works because UnitText stores the unit with one leading space,
				// for example " dB". Only dB uses NoOfDecimals; every other unit uses two
				// decimals.
				if(unitText==" dB"){
					string noOfDecimalsStr = "f" + NoOfDecimals.ToString();
					// Input is in hundredths, so with one decimal 1234 becomes 12.34 and shows as
					// "12.3".
					float worker = (float)value/100.0f;
					parsedValue  = worker.ToString(noOfDecimalsStr,PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.CurrentThread.CurrentCulture);
				}
				else{
					string noOfDecimalsStr = "f2";
					parsedValue = ((float)value/100.0f).ToString(noOfDecimalsStr,PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.CurrentThread.CurrentCulture);
					// Non-dB text is cut to 5 characters. For example 12345 gives "123.45", which
					// shows as "123.4", and -12345 shows as "-123.".
					if(parsedValue.Length > 5)
						parsedValue = parsedValue.Remove(5,parsedValue.Length-5);
				}
			}
			else					
				parsedValue = undefText;

			return parsedValue;
		}
		
		/// <summary>
		/// Gets/sets true if source/receiver buttons shall be visible
		/// </summary>
		public bool SRButtons
		{
			get{ return srButtons; }
			set{			
                // This only acts when both buttons exist, which happens only in overview; on other
                // types the setter does nothing and srButtons keeps its value.
                if (value != srButtons && addSourceButton != null && addReceiverButton != null)
                {
                    if (value)
                    {
                        labelWidth = 36;
                        // On a toggle the label gets a 2-pixel gap after the receiver button,
                        // unlike the initial layout which has none.
                        labelXpos = addReceiverButton.Location.X + addReceiverButton.Width + 2;
                    }
                    else
                    {
                        labelWidth = 66;
                        labelXpos = CppControlStyle.Margin;
                    }
                    parameterLabel.Bounds = new Rectangle(labelXpos, 1, labelWidth, (lineHeight - 2));
                    addSourceButton.Visible = value;
                    // hideReceiverButton is applied here too, so the receiver button stays hidden
                    // whenever it is set.
                    addReceiverButton.Visible = value && !hideReceiverButton;
                    srButtons = value;
                }
            }
		}

		/// <summary>
		/// Sets if receiver button should be visible - regardles of setting of SRButtons
		/// </summary>
		public bool HideReceiverButton
		{
			set{
				hideReceiverButton = value;
				// addReceiverButton exists only in overview, so this setter is usable only there.
				addReceiverButton.Visible = srButtons && !hideReceiverButton;
			}
		}

		/// <summary>
		/// Method to get add source button.
		/// </summary>
		public CppButton AddSourceButton
		{
			get{ return addSourceButton; }
		}

		/// <summary>
		/// Method to get add receiver button.
		/// </summary>
		public CppButton AddReceiverButton
		{
			get{ return addReceiverButton; }
		}

		/// <summary>
		/// Method to get label object with current main heading.
		/// </summary>
		public CppLabel ParameterLabel
		{
			get{ return parameterLabel; }
		}

		/// <summary>
		/// Method to get button to select previous measurement position.
		/// </summary>
		public CppButton PreviousFrequencyButton
		{
			get{ return previousFrequencyImage; }
		}

		/// <summary>
		/// Method to get label object with current position.
		/// </summary>
		public CppLabel FrequencySelector
		{
			get{ return frequencySelector; }
		}

		/// <summary>
		/// Method to get button to select next measurement position.
		/// </summary>
		public CppButton NextFrequencyButton
		{
			get{ return nextFrequencyImage; }
		}
		
		/// <summary>
		/// Method to get label object with current value.
		/// </summary>
		public CppLabel ValueLabel
		{
			get{ return valueLabel; }
		}

		/// <summary>
		/// Method to get button with current quality smiley.
		/// </summary>
		public CppButton CurrentSmiley
		{		
			get{ return currentSmiley; }		
		}

		/// <summary>
		/// Gets/Sets column.
		/// </summary>
		public override int Column{
			get{ return base.Column; }
			set{
				base.Column = value;
				
				// Overview is the only type with no signature, so its columns start with the two
				// buttons and end at value+7.
				if(toolBarPanelType == ToolBarPanelType.overview){
					addSourceButton.Column = value;
					addReceiverButton.Column = value+1;
					parameterLabel.Column = value+2;
					previousFrequencyImage.Column = value+3;
					frequencySelector.Column = value+4;
					nextFrequencyImage.Column = value+5;
					valueLabel.Column = value+6;
					currentSmiley.Column = value+7;
				}
				else if(toolBarPanelType == ToolBarPanelType.spectrum){
					parameterLabel.Column = value;
					signatureLabel.Column = value+1;
					frequencySelector.Column = value+2;
					valueLabel.Column = value+3;
					if(useSmiley){
						currentSmiley.Column = value+4;
					}
				}
				else{
					parameterLabel.Column = value;
					signatureLabel.Column = value+1;
					previousFrequencyImage.Column = value+2;
					frequencySelector.Column = value+3;
					nextFrequencyImage.Column = value+4;
					valueLabel.Column = value+5;
					currentSmiley.Column = value+6;
				}
			}
		}

		/// <summary>
		/// Gets/Sets row.
		/// </summary>
		public override int Row{
			get{ return base.Row; }
			set{
				base.Row = value;

				if(toolBarPanelType == ToolBarPanelType.overview){
					addSourceButton.Row = value;
					addReceiverButton.Row = value;
				}
				else{
					signatureLabel.Row = value;
				}

                parameterLabel.Row = value;
                frequencySelector.Row = value;
				if(nextFrequencyImage!=null)
					nextFrequencyImage.Row = value;
				if(previousFrequencyImage!=null)
					previousFrequencyImage.Row = value;
				valueLabel.Row = value;
				if(currentSmiley!=null)
					currentSmiley.Row = value;
			}
		}

		/// <summary>
		/// Gets/Sets number of decimals displayed.
		/// </summary>
		public int NoOfDecimals
		{
			set{ noOfDecimals  = value; }
			get{ return noOfDecimals; }
		}

		/// <summary>
		/// Gets/Sets Text showed when value is invalid.
		/// </summary>
		public string UndefinedText		{
			set{ undefText  = value; }
			get{ return undefText; }
		}

		/// <summary>
		/// Gets/sets unit appended to displayed value.
		/// </summary>
		public string UnitText{
			// The unit is stored with exactly one leading space, which GetValueStr and the display
			// both rely on. The getter returns it trimmed.
			set{ unitText  = " " + value.Trim(); }
			get{ return unitText.Trim(); }
		}

		/// <summary>
		/// Gets/Sets image scheme name.
		/// </summary>
		public override string ImageScheme{
			get{ return base.ImageScheme; }
			set{
				base.ImageScheme = value;

				if(toolBarPanelType == ToolBarPanelType.overview){
					addSourceButton.ImageScheme = value;
					addReceiverButton.ImageScheme = value;
				}
				else if(signatureLabel!=null){
					signatureLabel.ImageScheme = value;
				}

				parameterLabel.ImageScheme = value;
				frequencySelector.ImageScheme = value;
				if(nextFrequencyImage!=null)
					nextFrequencyImage.ImageScheme = value;
				if(previousFrequencyImage!=null)
					previousFrequencyImage.ImageScheme = value;
				valueLabel.ImageScheme = value;
				if(currentSmiley!=null)
					currentSmiley.ImageScheme = value;
			}
		}

		/// <summary>
		/// Gets/Sets the image variant.
		/// </summary>
		public override string ImageVariant{
			get{ return base.ImageVariant; }
			set{
				base.ImageVariant = value;

				if(nextFrequencyImage!=null)
					nextFrequencyImage.ImageVariant = value;
				if(previousFrequencyImage!=null)
					previousFrequencyImage.ImageVariant = value;
				if(toolBarPanelType != ToolBarPanelType.overview && signatureLabel!=null)
					signatureLabel.ImageVariant = value;
			}
		}

		/// <summary>
		/// Gets/sets the background color.
		/// </summary>
		public override Color BackColor{
			get{ return base.BackColor; }
			set{
				Color color;

				// Overview always uses black, whatever value is passed.
				if(toolBarPanelType == ToolBarPanelType.overview)
					color = Color.FromArgb(0,0,0);					
				else
					color = value;

				base.BackColor = color;
				
				if(toolBarPanelType == ToolBarPanelType.overview){
					addSourceButton.BackColor = color;
					addReceiverButton.BackColor = color;
				}
				else if(signatureLabel!=null){
					signatureLabel.BackColor = color;
				}

				parameterLabel.BackColor = color;
				if(nextFrequencyImage!=null)
					nextFrequencyImage.BackColor = color;
				frequencySelector.BackColor = color;
				if(previousFrequencyImage!=null)
					previousFrequencyImage.BackColor = color;
				valueLabel.BackColor = color;
				if(currentSmiley!=null)
					currentSmiley.BackColor = color;
			}
		}

		/// <summary>
		/// Gets/sets the foreground color.
		/// </summary>
		public override Color ForeColor{
			get{ return base.ForeColor; }
			set{ 
				base.ForeColor = value;

				if(toolBarPanelType == ToolBarPanelType.overview){
					addSourceButton.ForeColor = value;
					addReceiverButton.ForeColor = value;
				}
				else if(signatureLabel!=null){
					signatureLabel.ForeColor = value;
				}				

				parameterLabel.ForeColor = value;
				if(nextFrequencyImage!=null)
					nextFrequencyImage.ForeColor = value;
				frequencySelector.ForeColor = value;
				if(previousFrequencyImage!=null)
					previousFrequencyImage.ForeColor = value;
				valueLabel.ForeColor = value;
				if(currentSmiley!=null)
					currentSmiley.ForeColor = value;
			}
		}

		/// <summary>
		/// Gets/sets the active element color.
		/// </summary>
		public override Color ActiveElementColor{
			get{ return base.ActiveElementColor; }
			set{
				base.ActiveElementColor = value;
				
				if(toolBarPanelType == ToolBarPanelType.overview){
					addSourceButton.ActiveElementColor = value;
					addReceiverButton.ActiveElementColor = value;
				}					
				else if(signatureLabel!=null)
					signatureLabel.ActiveElementColor = value;

				parameterLabel.ActiveElementColor = value;
				frequencySelector.ActiveElementColor = value;
				if(nextFrequencyImage!=null)
					nextFrequencyImage.ActiveElementColor = value;
				if(previousFrequencyImage!=null)
					previousFrequencyImage.ActiveElementColor = value;
				valueLabel.ActiveElementColor = value;
				if(currentSmiley!=null)
					currentSmiley.ActiveElementColor = value;
			}
		}

		/// <summary>
		/// Gets/sets the active element width.
		/// </summary>
		public override int ActiveElementWidth{
			get{ return base.ActiveElementWidth; }
			set{
				// The panel's own width is always 0 and most children always get 1; only the
				// signature button uses the passed value.
				base.ActiveElementWidth = 0;

				if(toolBarPanelType == ToolBarPanelType.overview){
					addSourceButton.ActiveElementWidth = 1;
					addReceiverButton.ActiveElementWidth = 1;
				}					
				else if(signatureLabel!=null)
					signatureLabel.ActiveElementWidth = value;

				parameterLabel.ActiveElementWidth = 1;
				frequencySelector.ActiveElementWidth = 1;
				if(nextFrequencyImage!=null)
					nextFrequencyImage.ActiveElementWidth = 1;
				if(previousFrequencyImage!=null)
					previousFrequencyImage.ActiveElementWidth = 1;
				valueLabel.ActiveElementWidth = 1;
				if(currentSmiley!=null)
					currentSmiley.ActiveElementWidth = 1;
			}
		}

		/// <summary>
		/// Sets the active element color for buttons.
		/// </summary>
		public Color ButtonActiveElementColor{
			set{
				if(toolBarPanelType == ToolBarPanelType.overview){
					addSourceButton.ActiveElementColor = value;
					addReceiverButton.ActiveElementColor = value;
				}					
				else if(signatureLabel!=null)
					signatureLabel.ActiveElementColor = value;

				if(nextFrequencyImage!=null)
					nextFrequencyImage.ActiveElementColor = value;
				if(previousFrequencyImage!=null)
					previousFrequencyImage.ActiveElementColor = value;
				if(currentSmiley!=null)
					currentSmiley.ActiveElementColor = value;
			}
		}

		/// <summary>
		/// Sets the active element width for buttons.
		/// </summary>
		public int ButtonActiveElementWidth{
			set{
				if(toolBarPanelType == ToolBarPanelType.overview){
					addSourceButton.ActiveElementWidth = 1;
					addReceiverButton.ActiveElementWidth = 1;
				}					
				else if(signatureLabel!=null)
					signatureLabel.ActiveElementWidth = value;

				if(nextFrequencyImage!=null)
					nextFrequencyImage.ActiveElementWidth = 1;
				if(previousFrequencyImage!=null)
					previousFrequencyImage.ActiveElementWidth = 1;
				if(currentSmiley!=null)
					currentSmiley.ActiveElementWidth = 1;
			}
		}

		/// <summary>
		/// Sets whether the parameter label is visible.
		/// </summary>
		public bool ParameterLabelIsVisible{
			set{ 
                // The text is cleared whether the label is being shown or hidden.
                parameterLabel.Text="";
                parameterLabel.Visible = value;
				}
		}		
	}
}
