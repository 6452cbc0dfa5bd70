/*
 * Builds the FFT spectrum view's control tree and runs the press-and-hold behaviour of its
 * previous/next soft keys. A back panel holds the Y axis, spectrum, expand buttons and a row of
 * clickable parameter labels. A cursor panel holds the soft-key row and one readout row per graph,
 * with hidden auxiliary and tone labels laid over the second row. Six cursor objects share one
 * CursorProperties instance, and the main cursor starts selected. For the soft keys, MouseDown
 * starts a timer that calls SoftKeyPressed every tick, first after 500 ms and then every 25 ms,
 * until a click or leaving the key stops it and resets the interval to 500.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Presentation
{
	public partial class CppFFTSpectrumView : CppCompositeControl, ILocalizable
	{
		/// <summary>
		/// Row number of each graph's readout line, set to i + 1 in the constructor; label Y
		/// positions are computed as row times cursorLineHeight.
		/// </summary>
		private int[] graphPositions = new int[graphs];
		/// <summary>
		/// Only indices 0 to 9 are filled at the end of the constructor, so _MAX_WINDOWS must be at
		/// least 10 or that loop throws.
		/// </summary>
		private ToleranceWindows[] toleranceWindows = new ToleranceWindows[_MAX_WINDOWS];
		private int noOfDecimals = 1;
		private short preWeighting = 3;
		/// <summary>
		/// One amplitude per graph, zeroed at the end of the constructor.
		/// </summary>
		private double[] ampWithCorFreqOn = new double[graphs];
		/// <summary>
		/// Auto-repeat timer for the previous/next soft keys; the interval is 500 ms before the
		/// first repeat and 25 ms after it, and every stop path sets it back to 500.
		/// </summary>
		private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		private string toneFrequencyText = "Tone";
		private string mostPromToneFreqText = "Prom.Tone";
		private string toneParamValue = "- - -";
		private string toneParamUnit = " dB";
		private string logText = "Log";
		private short oldToneLineNumber = -1;

		public CppFFTSpectrumView(CppControl parent):base(parent)
		{
			// The view opens with the main cursor selected, which matches selectedCursor being set
			// to mainCursor further down.
			this.isMainCursorSelected = true;
			this.Size = new Size(240,200);
			this.selectedCursorName = "Main";

			this.parameters = new ArrayList();

			// Each of these lists gets one array per graph in the loop below, indexed by graph
			// number; values and raw values are sized maxNoOfLines, positions and pixel values
			// noOfPositions.
			fftValues = new ArrayList();
			fftRawValues = new ArrayList();
            fftPositions = new ArrayList();
			fftPixelValues = new ArrayList();
			// Every graph starts switched off until other code turns it on.
			isGraphOff = new bool[graphs];

			for (int i = 0; i < graphs ; i++)
			{
                fftValues.Add(new double[maxNoOfLines]);
                fftRawValues.Add(new short[maxNoOfLines]);

				fftPositions.Add(new Int16[noOfPositions]);
				fftPixelValues.Add(new double[noOfPositions]);
				isGraphOff[i] = true;

                // Both value arrays start at -32768, the smallest short, so every line starts at
                // the lowest value the raw data can hold.
                for (int j = 0; j < maxNoOfLines; j++)
                {
                    ((double[])fftValues[i])[j] = -32768;

                    ((short[])fftRawValues[i])[j] = -32768;
                }
			}

			// For Tone Cursors initialization
            this.cursorPixelValues = new ArrayList(); // No conversion to Xaxis
			this.cursorPixelValues.Add (new Int16[10]);

			// create the back panel to be able to hide all the widgets from point of view when
			// we navigate from one parameter to another
			this.backPanel = new CppCompositeControl(this);
			// The back panel occupies the lower 150 px (y 50 to 200) of the 240x200 view, and most
			// widgets are created as its children.
			this.backPanel.Bounds = new System.Drawing.Rectangle(0,50,240,150);
			this.CppControls.Add(this.backPanel);
			this.backPanel.ActivePossible = true;
            // Activation and key events of the back panel are routed to this view's shared
            // handlers.
            this.backPanel.GotActive += new EventHandler(gotActive);
            this.backPanel.LostActive += new EventHandler(lostActive);
            this.backPanel.KeyDown +=new KeyEventHandler(keyDown);
            this.backPanel.KeyUp +=new KeyEventHandler(keyUp);

			// The Y- Axis.
			this.fftYAxis = new CppFFTYAxis(backPanel);
			backPanel.CppControls.Add(fftYAxis);

			fftYAxis.Font = this.AxisFont;
			// With the 150 px back panel this axis is 120 px high, starting 15 px down.
			fftYAxis.Size = new Size(35,this.backPanel.Height - 30);
			fftYAxis.Location = new Point(0,15);
			this.fftYAxis.Click += new EventHandler (this.Yaxis_Click);

			// The X- Axis.
			this.fftXAxis = new CppFFTXAxis(backPanel);
			fftXAxis.Font = this.Font;
			this.CppControls.Add(fftXAxis);
			fftXAxis.ActivePossible = true;
			fftXAxis.Size = new Size(200,cursorLineHeight);
			// X 38 and width 200 line the axis up with the spectrum, which uses the same X and
			// width.
			fftXAxis.Location = new Point(38,131);             

			// Expand and compress share one handler; scrolling uses a separate one.
			fftXAxis.OnXAxisExpand      += new EventHandler(SetValuesOnExpandCompress); 
			fftXAxis.OnXAxisCompress    += new EventHandler(SetValuesOnExpandCompress); 
			fftXAxis.OnXAxisScroll      += new EventHandler(SetValuesOnXAxisOperations);

			// Five parameter labels of this width sit side by side at X 0, 48, 96, 144 and 192,
			// filling the 240 px row.
			int symbolWidth = 48;

			// create the display line in normal mode
			parameterPanel = new CppCompositeControl(backPanel);
			parameterPanel.Size = new Size(240,cursorLineHeight);
			parameterPanel.Bounds = new Rectangle(0,0,240,cursorLineHeight);
			CppControls.Add(parameterPanel);

			// the spectrum display
			spectrumDisplay = new CppLabel(parameterPanel);
			parameterPanel.CppControls.Add(spectrumDisplay);
			spectrumDisplay.Bounds=new Rectangle(0,0,symbolWidth,15);
			spectrumDisplay.TextAlign = CppTextAlign.MiddleCenter;
			// Column values 0 to 6 number the row's items: the display label, the two jump
			// buttons, then scaling, window, frequency correction and averaging.
			spectrumDisplay.Column = 0;
			spectrumDisplay.ActivePossible = true;
			spectrumDisplay.Click += new EventHandler(this.spectrumDisplay_Click);
			spectrumDisplay.LostActive += new EventHandler(this.spectrumDisplay_LostActive);
			// jump left

			jumpLeftImage = new CppButton (parameterPanel);
			parameterPanel.CppControls.Add (jumpLeftImage);
			jumpLeftImage.Column = 1;
			jumpLeftImage.Bounds = new Rectangle (0,0,15,15);
			jumpLeftImage.Border = (BorderStyle)0xFFFF;
			jumpLeftImage.ImageName = "PREVIOUSLOGGING";
			jumpLeftImage.ImageAlign = CppTextAlign.MiddleLeft;
			jumpLeftImage.ActivePossible = true;
			// The jump buttons start hidden; their click handlers act only when tone assessment is
			// on and tones are shown.
			jumpLeftImage.Visible = false;
			jumpLeftImage.Click += new EventHandler (this.jumpLeft_Click);

			// jump right
			jumpRightImage = new CppButton (parameterPanel);
			parameterPanel.CppControls.Add (jumpRightImage);
			jumpRightImage.Column = 2;
			// Places the right jump button just after the left one: X = 0 + 15 + Margin.
			jumpRightImage.Bounds = new Rectangle (jumpLeftImage.Location.X+ jumpLeftImage.Width+CppControlStyle.Margin, 0, 15, 15);
			jumpRightImage.Border = (BorderStyle)0xFFFF;
			jumpRightImage.ImageName = "NEXTLOGGING";
			jumpRightImage.ImageAlign = CppTextAlign.MiddleLeft;
			jumpRightImage.ActivePossible = true;
			jumpRightImage.Visible = false;
			jumpRightImage.Click += new EventHandler (this.jumpRight_Click);

			//the scaling type
			this.scalingType = new CppLabel(parameterPanel);
			parameterPanel.CppControls.Add(scalingType);
			this.scalingType.Bounds=new Rectangle(symbolWidth,0,symbolWidth,15);
			scalingType.TextAlign = CppTextAlign.MiddleCenter;
			this.scalingType.Column = 3;
			this.scalingType.ActivePossible = true;
			this.scalingType.Click += new EventHandler (this.ScalingType_Click);
		
			// the window
			this.postWeighing = new CppLabel(parameterPanel);
			parameterPanel.CppControls.Add(postWeighing);
			this.postWeighing.Bounds=new Rectangle(2*symbolWidth,0,symbolWidth,15);
			postWeighing.TextAlign = CppTextAlign.MiddleCenter;
			this.postWeighing.Column = 4;
			this.postWeighing.ActivePossible = true;
            this.postWeighing.Click += new EventHandler(this.PostWeighing_Click);

			// the frequency correction
			this.frequencyCorrection = new CppLabel(parameterPanel);
			parameterPanel.CppControls.Add(frequencyCorrection);
			this.frequencyCorrection.Bounds=new Rectangle(3*symbolWidth,0,symbolWidth,15);
			frequencyCorrection.TextAlign = CppTextAlign.MiddleCenter;
			this.frequencyCorrection.Column = 5;
			this.frequencyCorrection.ActivePossible = true;
			this.frequencyCorrection.Click += new EventHandler (this.frequencyCorrection_Click);
			this.frequencyCorrection.Text = "FC";

			// the spectrum averaging
			this.averagingType = new CppLabel(parameterPanel);
			parameterPanel.CppControls.Add(averagingType);
			this.averagingType.Bounds=new Rectangle(4*symbolWidth,0,symbolWidth,15);
			averagingType.TextAlign = CppTextAlign.MiddleCenter;
			averagingType.Column = 6;
			this.averagingType.ActivePossible = true;
			this.averagingType.Click += new EventHandler (this.SpectrumAveraging_Click);

			//creates the fft spectrum
			this.fftSpectrum = new CppFFTSpectrum (backPanel);
			backPanel.CppControls.Add (fftSpectrum);

			this.fftSpectrum.Click += new EventHandler (this.fftSpectrum_Click);

			// The spectrum is 200 px wide at X 38 like the X axis, and 110 px high (back panel
			// height 150 minus 40).
			this.fftSpectrum.Bounds = new Rectangle (38,cursorLineHeight,200,backPanel.Height-40);

			// Clicks on empty space in the cursor panel go to doClick, the same handler the value
			// and total labels use.
			this.cursorPanel=new CppCompositeControl(this);
			cursorPanel.Size=new Size(240,60);
			cursorPanel.Click+=new EventHandler(this.doClick);
			CppControls.Add(this.cursorPanel);
						
			this.cursorSelectionPanel=new CppCompositeControl(this.cursorPanel);
			this.cursorSelectionPanel.Size=new Size(240,cursorLineHeight);
			this.cursorPanel.CppControls.Add(this.cursorSelectionPanel);

			//========================================================
			// Expansion and compression buttons
			//========================================================
			expandLeft = new CppButton (backPanel);
			this.backPanel.CppControls.Add (expandLeft);
			// Expand buttons sit 10 px apart at Y 133 (5 + Margin and 15 + Margin) and stay hidden
			// until other code shows them.
			expandLeft.Location = new Point (15-10+CppControlStyle.Margin,133);
			expandLeft.Size =new Size (8,15);
			expandLeft.ImageName = "EXPANDLEFT";
			expandLeft.Visible = false;

			expandRight = new CppButton (backPanel);
			backPanel.CppControls.Add (expandRight);
			expandRight.Location = new Point (15+CppControlStyle.Margin,133); 
			expandRight.Size = new Size(9,15);
			expandRight.ImageName = "EXPANDRIGHT";
			expandRight.Visible = false;
			//========================================================


			//========================================================
			// Soft Keys Next and Previous
			//========================================================
			previousImage=new CppButton(cursorSelectionPanel);
			cursorSelectionPanel.CppControls.Add(previousImage);
			// Soft-key row layout from left to right: averaging counter at Margin (88 wide),
			// previous at 85 + Margin, cursor name at 106 + Margin (46 wide), next at 152 +
			// Margin, trigger counter at 174 + Margin.
			previousImage.Row=3;
			previousImage.Column=0;
			previousImage.Bounds = new Rectangle(85+CppControlStyle.Margin,0,cursorLineHeight,18);
			previousImage.ActiveElementWidth=2;
			previousImage.Border= (BorderStyle)0xFFFF;
			previousImage.ImageName="PREVIOUS";
			previousImage.ActivePossible=true;

			// Click ends any running repeat and steps once, MouseDown starts the repeat, and
			// MouseMove stops it once the pointer leaves the key.
			previousImage.Click+= new EventHandler (this.previousImage_Click);
			previousImage.KeyDown+=new KeyEventHandler(this.previousImage_KeyDown);
			previousImage.KeyUp+=new KeyEventHandler(this.previousImage_KeyUp);
            previousImage.MouseDown += new EventHandler(this.previousImage_MouseDown);
            previousImage.MouseMove += new EventHandler(this.SoftKey_MouseMove);
			

			// Clicking the cursor name goes to CursorLabel_Click; the label shows
			// selectedCursorName, "Main" at start.
			this.CursorLabel=new CppLabel(this.cursorSelectionPanel);
			this.cursorSelectionPanel.CppControls.Add(CursorLabel);
			this.CursorLabel.Row=3;
			this.CursorLabel.Column=1;
			this.CursorLabel.Bounds = new Rectangle (95+11+CppControlStyle.Margin,0,46,18);
			this.CursorLabel.ActiveElementWidth=2;
			this.CursorLabel.Border= BorderStyle.BorderNone;
			this.CursorLabel.ActivePossible=true;
			this.CursorLabel.Click +=new EventHandler (this.CursorLabel_Click);

            this.selectedCursorName = "Main";
            this.CursorLabel.Text = this.selectedCursorName;
			this.CursorLabel.TextAlign = CppTextAlign.MiddleLeft;

			// The Averaging display line
			this.avgNumberLabel=new CppLabel(this.cursorSelectionPanel);			
			this.cursorSelectionPanel.CppControls.Add(avgNumberLabel);
			this.avgNumberLabel.Bounds = new Rectangle (CppControlStyle.Margin,0,88,18);
			this.avgNumberLabel.ActiveElementWidth=2;
			this.avgNumberLabel.Border=BorderStyle.BorderNone;
			// The averaging and trigger counters are display-only and cannot become active.
			this.avgNumberLabel.ActivePossible=false;
			
            this.averagingText = "Av#";
            this.avgNumberLabel.Text = this.averagingText;
			this.avgNumberLabel.TextAlign = CppTextAlign.MiddleLeft;	
			
			// The trigger display line
			this.triggerNumberLabel=new CppLabel(this.cursorSelectionPanel);
			this.cursorSelectionPanel.CppControls.Add(triggerNumberLabel);
			this.triggerNumberLabel.Bounds = new Rectangle (161+13+CppControlStyle.Margin,0,80,18);
			this.triggerNumberLabel.ActiveElementWidth=2;
			this.triggerNumberLabel.Border=BorderStyle.BorderNone;
			this.triggerNumberLabel.ActivePossible=false;			
            this.triggerText = "Tr#";
            this.triggerNumberLabel.Text = this.triggerText;
			this.triggerNumberLabel.TextAlign = CppTextAlign.MiddleCenter;			
		
			nextImage=new CppButton(cursorSelectionPanel);
			cursorSelectionPanel.CppControls.Add(nextImage); 
			nextImage.Row=3;
			nextImage.Column=2;
			nextImage.Bounds = new Rectangle (152+CppControlStyle.Margin,0,cursorLineHeight,18);
			nextImage.ActiveElementWidth=2;
			nextImage.Border=(BorderStyle)0xFFFF;
			nextImage.ImageName="NEXT";
			nextImage.ActivePossible=true;

			nextImage.Click+= new EventHandler (this.nextImage_Click);
            nextImage.MouseDown += new EventHandler(this.nextImage_MouseDown);
            nextImage.MouseMove += new EventHandler(this.SoftKey_MouseMove);
			nextImage.KeyDown+=new KeyEventHandler(this.nextImage_KeyDown);
			nextImage.KeyUp+=new KeyEventHandler(this.nextImage_KeyUp);
			//========================================================
			
			// the labels for bars
			int cursorValueWidth=(this.Width-2*CppControlStyle.Margin-24)/3-1;
			
			//======================== deltaCursor labels ==========================
			this.graphLabels=new ArrayList();
			// Row i sits at (i + 1) * cursorLineHeight minus i * 5 for these labels (minus i * 3
			// for the other columns), so lower rows are pulled up a little; for i = 1 the Y is 2 *
			// cursorLineHeight - 5.
			for (int i=0;i<graphs;i++)
			{
				graphPositions[i] = i + 1;
				CppLabel cursorValueLabel = new CppLabel (cursorPanel);
				cursorValueLabel.Bounds = new Rectangle (CppControlStyle.Margin,graphPositions[i]*cursorLineHeight - i*5,cursorValueWidth-37,15);
				cursorValueLabel.Font = Font; 
				cursorValueLabel.TextAlign = CppTextAlign.MiddleRight;
				cursorValueLabel.ActivePossible = true;
				cursorValueLabel.Enabled = true;
				cursorValueLabel.Column = 0;
				
				graphLabels.Add(cursorValueLabel);
				cursorPanel.CppControls.Add(cursorValueLabel);
			}
			///////////////////////////////////////////////////////////////////////////		
			this.signatureLabels=new ArrayList();
			for (int i=0; i<graphs; i++)
			{
				CppButton symbolLabel = new CppButton(this.cursorPanel);
				int _dashSignature = 13;
				symbolLabel.Bounds = new Rectangle(CppControlStyle.Margin+cursorValueWidth-37,graphPositions[i]*cursorLineHeight+2-i*3,_dashSignature, 15);
				// Graph 0 belongs to the main cursor and gets the bar legend image; every other
				// graph gets the secondary legend.
				if (i==0)
				{
					symbolLabel.ImageName = "FFTLEGENDBAR"; //FFT Symbol legend changed for Main cursor
				}
				else
				{
					symbolLabel.ImageName = "FFTLEGEND"; //FFT Secondary Symbol legend 
				}
				symbolLabel.Visible = true;
				signatureLabels.Add(symbolLabel);
				cursorPanel.CppControls.Add(symbolLabel);
			}		

			frequencyLabels=new ArrayList();
			for (int i=0; i< graphs; i++)
			{
				CppLabel frequencyValueLabel=new CppLabel(cursorPanel);
				CppButton signLabel = (CppButton)this.signatureLabels[i];
				frequencyValueLabel.Bounds = new Rectangle(CppControlStyle.Margin+(cursorValueWidth-40)+25,graphPositions[i]*cursorLineHeight-i*3,cursorValueWidth,15);
				frequencyValueLabel.Font=Font;
				frequencyValueLabel.TextAlign = CppTextAlign.MiddleLeft;
				frequencyLabels.Add(frequencyValueLabel);
				cursorPanel.CppControls.Add(frequencyValueLabel);
			}		

			valueLabels=new ArrayList();
			for(int i=0; i< graphs; i++)
			{
				CppLabel valueLabel=new CppLabel(cursorPanel);
				CppLabel frequencyLabel = (CppLabel)this.frequencyLabels[i];
				valueLabel.Bounds = new Rectangle(CppControlStyle.Margin+2*cursorValueWidth-22,graphPositions[i]*cursorLineHeight-i*3,cursorValueWidth-15,15);
				valueLabel.Font=Font;
				valueLabel.TextAlign = CppTextAlign.MiddleLeft;

                valueLabel.Click += new EventHandler(this.doClick);
				this.valueLabels.Add(valueLabel);
				cursorPanel.CppControls.Add(valueLabel);
			}		
			
			this.totalTitleLabels=new ArrayList();
			for(int i=0; i< graphs; i++)
			{
				CppLabel totalTitleLabel=new CppLabel(cursorPanel);
				CppLabel valueLabel = (CppLabel)this.valueLabels[i];
				totalTitleLabel.Bounds = new Rectangle(CppControlStyle.Margin+3*cursorValueWidth-40,graphPositions[i]*cursorLineHeight-i*3,cursorValueWidth-45,15);
				totalTitleLabel.Font=Font;
				totalTitleLabel.TextAlign = CppTextAlign.MiddleRight;
				totalTitleLabel.Text = "Tot:";
                totalTitleLabel.Click += new EventHandler(this.doClick);
				this.totalTitleLabels.Add(totalTitleLabel);
				cursorPanel.CppControls.Add(totalTitleLabel);
			}		
			
			this.totalLabels=new ArrayList();
			// Only two total labels are built, for rows 0 and 1. Code below also reads index 1 of
			// graphPositions, graphLabels and the other row lists, so graphs must be at least 2.
			for(int i=0; i< 2; i++)
			{
				CppLabel totalLabel = new CppLabel(cursorPanel);
				totalLabel.Bounds = new Rectangle(CppControlStyle.Margin+4*cursorValueWidth-87,graphPositions[i]*cursorLineHeight-i*3,cursorValueWidth,18);
				totalLabel.Font=Font;
				totalLabel.TextAlign = CppTextAlign.MiddleRight;
				totalLabel.Text = "- - - ";

                totalLabel.Click += new EventHandler(this.doClick);
				totalLabels.Add(totalLabel);
				cursorPanel.CppControls.Add(totalLabel);
			}   

			// the label for the left hand side
			auxCursorLabel = new CppLabel(cursorPanel);
			auxCursorLabel.Bounds = new Rectangle(CppControlStyle.Margin,graphPositions[1]*cursorLineHeight-3,cursorValueWidth-40,15);
			// Replaces the width set just above with the width of graph label 1 (cursorValueWidth
			// - 37).
			auxCursorLabel.Width = ((CppLabel)this.graphLabels[1]).Bounds.Width;
			auxCursorLabel.Font=Font;
			auxCursorLabel.TextAlign = CppTextAlign.MiddleRight;
			auxCursorLabel.Visible = false;

			cursorPanel.CppControls.Add(auxCursorLabel);

			auxHarmonicIndexLabel = new CppLabel(cursorPanel);
			auxHarmonicIndexLabel.Bounds = new Rectangle(CppControlStyle.Margin+31,graphPositions[1]*cursorLineHeight-3,cursorValueWidth-45,cursorLineHeight);
			auxHarmonicIndexLabel.Font=Font;
			auxHarmonicIndexLabel.TextAlign = CppTextAlign.MiddleRight;
			auxHarmonicIndexLabel.Visible = false;
			cursorPanel.CppControls.Add(auxHarmonicIndexLabel);
			
			//////////////////////////////////////////////////////////////////////////

			// the frequency label for the left hand side
			auxCursorFrequencyLabel = new CppLabel(cursorPanel);
			auxCursorFrequencyLabel.Bounds = ((CppLabel)this.frequencyLabels[1]).Bounds;
			auxCursorFrequencyLabel.Font=Font;
			auxCursorFrequencyLabel.TextAlign = CppTextAlign.MiddleLeft;
			auxCursorFrequencyLabel.Visible = false;
			
			cursorPanel.CppControls.Add(auxCursorFrequencyLabel);

			// the value label for left hand side
			auxCursorValueLabel = new CppLabel(cursorPanel);
			auxCursorValueLabel.Bounds = ((CppLabel)this.valueLabels[1]).Bounds;
			auxCursorValueLabel.Font=Font;
			auxCursorValueLabel.TextAlign = CppTextAlign.MiddleLeft;
			auxCursorValueLabel.Visible = false;


			
			cursorPanel.CppControls.Add(auxCursorValueLabel);

			// the parameter value title
			auxCursorParameterTitleLabel = new CppLabel(cursorPanel);
			auxCursorParameterTitleLabel.Bounds = ((CppLabel)this.totalTitleLabels[1]).Bounds;
			auxCursorParameterTitleLabel.Font=Font;
			auxCursorParameterTitleLabel.TextAlign = CppTextAlign.MiddleRight;
            auxCursorParameterTitleLabel.Text = "Sum:";
			auxCursorParameterTitleLabel.Visible = false;
			
			cursorPanel.CppControls.Add(auxCursorParameterTitleLabel);

			// the parameter value
			auxCursorParameterLabel = new CppLabel(cursorPanel);
			auxCursorParameterLabel.Bounds = ((CppLabel)this.totalLabels[1]).Bounds;
			auxCursorParameterLabel.Font=Font;
			auxCursorParameterLabel.TextAlign = CppTextAlign.MiddleRight;
			auxCursorParameterLabel.Text = "- - - ";
			auxCursorParameterLabel.Visible = false;
			cursorPanel.CppControls.Add(auxCursorParameterLabel);
						
			// Tone readout labels also overlay row 1 and start hidden, with "- - -" as the
			// placeholder value.
			toneNameLabel = new CppLabel(cursorPanel);
			
			toneNameLabel.Bounds = new Rectangle(CppControlStyle.Margin,graphPositions[1]*cursorLineHeight-3,cursorValueWidth-8,15);
			toneNameLabel.Font=Font;
			toneNameLabel.TextAlign = CppTextAlign.MiddleRight;
			toneNameLabel.Text = this.toneFrequencyText;
			toneNameLabel.Visible = false;
			
			cursorPanel.CppControls.Add(toneNameLabel);

			toneCursorFreqLabel = new CppLabel(cursorPanel);
			cursorPanel.CppControls.Add(toneCursorFreqLabel);
			toneCursorFreqLabel.Bounds = new Rectangle(CppControlStyle.Margin+(cursorValueWidth-40)+cursorLineHeight,graphPositions[1]*cursorLineHeight-3,cursorValueWidth+5,15);
			toneCursorFreqLabel.Font=Font;
			toneCursorFreqLabel.TextAlign = CppTextAlign.MiddleLeft;
			toneCursorFreqLabel.Text = "- - -";
			toneCursorFreqLabel.Visible = false;

			toneParamsLabel = new CppLabel(cursorPanel);
			toneParamsLabel.Bounds = new Rectangle(CppControlStyle.Margin+3*cursorValueWidth-51,graphPositions[1]*cursorLineHeight-3,cursorValueWidth-33,15);
			toneParamsLabel.Font=Font;
			toneParamsLabel.TextAlign = CppTextAlign.MiddleLeft;
			// Text is selectedToneParam followed by a colon.
			toneParamsLabel.Text = this.selectedToneParam+":";
			toneParamsLabel.Visible = false;
			cursorPanel.CppControls.Add(toneParamsLabel);

			toneParamValueLabel = new CppLabel(cursorPanel);
			toneParamValueLabel.Bounds = new Rectangle(CppControlStyle.Margin+4*cursorValueWidth-87,graphPositions[1]*cursorLineHeight-3,cursorValueWidth,18);
			toneParamValueLabel.Font=Font;
			toneParamValueLabel.TextAlign = CppTextAlign.MiddleRight;
			toneParamValueLabel.Text = "- - -";
			toneParamValueLabel.Visible = false;
			cursorPanel.CppControls.Add(toneParamValueLabel);

            this.separator = ".";
			this.unitString = "dB";
		
			// float.MinValue marks that no cursor frequency has been set yet.
			this.cursorFrequency = float.MinValue;

            this.cursorProperties = new CursorProperties();
			this.cursorProperties.MainCursorFFTLineNo = 0;
			this.cursorProperties.MaxCursorFFTLineNo = 6400;
            this.cursorProperties.MinCursorFFTLineNo = 0;
            this.cursorProperties.DeltaDifference = 0;
			this.cursorProperties.ReferenceDifference = 0;

			this.mainCursor = new MainCursor(cursorProperties);
			this.deltaCursor = new DeltaCursor(cursorProperties);
			this.referenceCursor = new ReferenceCursor(cursorProperties);
			this.symmetricDeltaCursor = new SymmetricDeltaCursor(cursorProperties);
			// The harmonic cursor also receives the X axis, unlike the other cursors.
			this.harmonicCursor = new HarmonicCursor(cursorProperties,fftXAxis);
			this.toneCursor = new ToneCursor(cursorProperties);

			// The soft-key and timer handlers use selectedCursor without a null check, so it has
			// to be set here before any event can fire.
			this.selectedCursor = this.mainCursor;

			// Register for the events
			this.fftSpectrum.MouseDown +=new EventHandler(this.fftSpectrum_MouseDown);
			this.fftSpectrum.MouseMove +=new EventHandler(this.fftSpectrum_MouseMove);

			this.firstDraw = true;

			fftXAxis.Click += new EventHandler (this.fftXAxis_Click);
			this.dBref = "";

			// The first repeat comes 500 ms after a soft key is pressed.
			this.timer.Interval = 500;			
			this.timer.Tick +=new EventHandler(this.timer_Tick);
			this.isLeftSoftKeyPressed = false;

			for (short i=0;i<graphs;i++)
			{
				this.ampWithCorFreqOn[i] = 0.0;
			}
			// With no tone lines and a tone count of 0, the jump handlers do nothing until tones
			// are loaded.
			toneLines=null;
			this.toneCursor.toneCount=0;
			// Saves the auxiliary frequency and value labels' left edges and width as they are
			// after layout, so later code has the starting geometry.
			auxCurFreqLabelLeft = this.auxCursorFrequencyLabel.Left;
			auxCurValueLabelWidth = this.auxCursorValueLabel.Width;
			auxCurValueLabelLeft = this.auxCursorValueLabel.Left;
			auxCursorValueLabel.TextAlign = CppTextAlign.MiddleLeft;

			for (short i=0; i<10; i++)
			{
				this.toleranceWindows[i] = new ToleranceWindows();
			}
			

		}

        /// <summary>
        /// Cancels auto-repeat once the pointer leaves the pressed key. Mouse capture keeps
        /// MouseMove events arriving after the pointer leaves. The limits are X &lt;= 0 or X &gt;=
        /// Width - 4, and Y &lt;= 0 or Y &gt;= Height - 3; for the 18 px high keys, Y from 15 up
        /// counts as outside. On cancel the timer stops, the interval returns to 500, IsSoftKeyDown
        /// is cleared, the key fires once more, and capture is released.
        /// </summary>
        private void SoftKey_MouseMove(object sender, EventArgs e)
        {
            // The EventArgs is cast to MouseEventArgs, so this handler only works with mouse
            // events that carry coordinates.
            int x = ((MouseEventArgs)e).X;
            int y = ((MouseEventArgs)e).Y;
            
            if (this.timer.Enabled)
            {
                if (x <= 0 || x >= this.activeSoftKey.Width - 4)
                {
                    this.timer.Enabled = false;
                    this.timer.Interval = 500;
                    this.selectedCursor.IsSoftKeyDown = false;
                    this.SoftKeyPressed(this.activeSoftKey, null);

                    this.activeSoftKey.Capture = false;
                }

                if (y <= 0 || y >= this.activeSoftKey.Height - 3)
                {
                    this.timer.Enabled = false;
                    this.timer.Interval = 500;
                    this.selectedCursor.IsSoftKeyDown = false;
                    this.SoftKeyPressed(this.activeSoftKey, null);
                    
                    this.activeSoftKey.Capture = false;
                }
            }
        }

		/// <summary>
		/// If a repeat is running it is stopped and reset first. The key then always fires exactly
		/// once, so a short click that ends before the first tick still moves one step.
		/// </summary>
		private void previousImage_Click (object sender,EventArgs e)
		{
			if (timer.Enabled)
			{
				this.timer.Enabled = false;
				this.timer.Interval = 500;
				this.selectedCursor.IsSoftKeyDown = false;
				this.previousImage.Capture = false;
			}
			this.SoftKeyPressed (this.previousImage, null);
		}

        /// <summary>
        /// Records which key is held and its direction, clears the held flag until the first tick,
        /// and captures the mouse so SoftKeyPressed keeps repeating from the timer.
        /// </summary>
        private void previousImage_MouseDown(object sender, EventArgs e)
        {
            this.activeSoftKey = previousImage;
            this.selectedCursor.IsSoftKeyDown = false;
            this.isLeftSoftKeyPressed = true;
            previousImage.Capture = true;
            this.timer.Enabled = true;
        }

		/// <summary>
		/// Mirror of previousImage_Click for the next key: stops any repeat, then fires once.
		/// </summary>
		private void nextImage_Click (object sender, EventArgs e)
		{
			if (timer.Enabled)
			{
				this.timer.Enabled = false;
				this.timer.Interval = 500;
				selectedCursor.IsSoftKeyDown = false;
				nextImage.Capture = false;
			}
			this.SoftKeyPressed (this.nextImage, null);
		}

		/// <summary>
		/// Marks the button active, then moves the main cursor to the nearest tone on the left. It
		/// does this only when tone assessment is on, tones and cursor are shown, and at least one
		/// tone exists.
		/// </summary>
		private void jumpLeft_Click (object sender, EventArgs e)
		{
			((CppButton)sender).IsActive = true;
			if (this.isToneAssessmentOn && ShowTonesAndCursor)
			{
				if (this.toneCursor.toneCount > 0)
					this.SetMainAtTone("Left");
			}
		}
        /// <summary>
        /// This method is used for enabling or disabling the drawing of the tolerance windows
        /// </summary>
        /// <param name="enable">true to draw the tolerance windows</param>
        public  void EnableDisableDrawingOfToleranceWindows(bool enable)
        {
            fftSpectrum.EnableDisableDrawingOfToleranceWindows(enable);
        }

		/// <summary>
		/// Same checks as jumpLeft_Click, but moves to the tone on the right.
		/// </summary>
		private void jumpRight_Click (object sender, EventArgs e)
		{
			((CppButton)sender).IsActive = true;
			if (this.isToneAssessmentOn && ShowTonesAndCursor)
			{
				if (this.toneCursor.toneCount > 0)
					this.SetMainAtTone("Right");
			}
		}


		/// <summary>
		/// Each tick sets IsSoftKeyDown, then fires the previous or next key according to
		/// isLeftSoftKeyPressed. After the first tick the interval drops from 500 to 25 ms, so
		/// holding for one second gives one step at 500 ms and about 20 more after it.
		/// </summary>
		private void timer_Tick (object sender, EventArgs e)
		{
			if (!this.selectedCursor.IsSoftKeyDown)
			{
				this.selectedCursor.IsSoftKeyDown = true;
			}
			
			if (this.isLeftSoftKeyPressed)
			{
				this.SoftKeyPressed (this.previousImage, null);
			}
			else
			{
				this.SoftKeyPressed (this.nextImage, null);
			}
			if (this.timer.Interval == 500)
				this.timer.Interval = 25;
		}

        /// <summary>
        /// Mirror of previousImage_MouseDown for the next key; isLeftSoftKeyPressed is cleared so
        /// timer_Tick fires nextImage.
        /// </summary>
        private void nextImage_MouseDown(object sender, EventArgs e)
        {
            this.selectedCursor.IsSoftKeyDown = false;
            this.isLeftSoftKeyPressed = false;
            nextImage.Capture = true;
            this.timer.Enabled = true; 
            this.activeSoftKey = this.nextImage;
        }

		/// <summary>
		/// Marks the averaging label active before passing the click to AveragingTypeClick.
		/// </summary>
		private void SpectrumAveraging_Click (object sender, EventArgs e)
		{
			((CppLabel)sender).IsActive = true;
			this.AveragingTypeClick (sender ,e);			
		}

		/// <summary>
		/// On release of Enter, readouts are refreshed only if the key was held (IsSoftKeyDown was
		/// set by KeyDown). Auxiliary readout and parameter labels are refreshed only when the main
		/// cursor is not selected. ToneGenerator runs on every Enter release, and the held flag is
		/// cleared last.
		/// </summary>
		private void nextImage_KeyUp (object sender, KeyEventArgs e)
		{
			if (e.KeyData == Keys.Enter)
			{
				if (this.selectedCursor.IsSoftKeyDown)
				{
					if (!this.IsMainCursorSelected)
					{
						this.UpdateAuxCursorReadOut ();
						this.UpdateAuxParameterLabel ();
					}
					this.UpdateCursorLabels();
				}
				this.ToneGenerator ();

				this.selectedCursor.IsSoftKeyDown = false;
			}
		}

		/// <summary>
		/// Enter press only sets the held flag and the "next" direction; this handler does not step
		/// the cursor.
		/// </summary>
		private void nextImage_KeyDown (object sender, KeyEventArgs e)
		{
			if (e.KeyData == Keys.Enter)
			{
				if (!this.selectedCursor.IsSoftKeyDown)
				{
					this.selectedCursor.IsSoftKeyDown = true;
				}
				this.isLeftSoftKeyPressed = false;
			}
		}

	}
}
