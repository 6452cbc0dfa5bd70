namespace PRIROLOR.BasicEnv.Presentation
{
	#region Using Directives
	using System;
	using System.Windows.Forms;

	#endregion

	/// <summary>
	///	Represents X-Axis in spectrum.
	/// </summary>
	public class CppFFTXAxis : CppAxis
	{
		#region Constants
		private const short noOfPixels                          = 200;
		private const short MaxIndex_ThreeOctaveFreq            = 44;
		private const short MaxIndex_SixOctaveFreq              = 67;
		private const short MaxIndex_TwelveOctaveFreq           = 153;
		private const short MaxIndex_TwentyFourOctaveFreq       = 305;
		private const float constantLograthmicScale             = 0.005f;
		#endregion

		#region Data Members

		#region Private Fields
		private float logXmaxMinusXmin                          = 1;
		private float logXmin                                   = 1;
		/// <summary>
		/// Stores the span of the frequency.
		/// </summary>
		private short frequencySpan;
		
		/// <summary>
		/// Stores the total number of the FFT lines.
		/// </summary>
		private short totalNoOfFFTLines;

		/// <summary>
		/// Stores the total number of the actually displayed FFT lines.
		/// </summary>
		private short totalNoOfDisplayFFTLines;

		/// <summary>
		/// Stores the minimum FFT line number.
		/// </summary>
		private short minDisplayFFTLineNumber;

		/// <summary>
		/// Stores the maximum FFT line number.
		/// </summary>
		private short maxDisplayFFTLineNumber;

		/// <summary>
		/// Stores the display min frequency.
		/// </summary>
		private float minDisplayFrequency;

		/// <summary>
		/// Stores the display max frequency.
		/// </summary>
		private float maxDisplayFrequency;

		/// <summary>
		/// Stores the center frequency.
		/// </summary>
		private float centreFrequency;

		/// <summary>
		/// Stores the frequency resolution.
		/// </summary>
		private float freqResolution;

		/// <summary>
		/// Stores the display resolution.
		/// </summary>
		private float displayResolution;

		/// <summary>
		/// Indicates whether the FFT X axis is expaned or not.
		/// </summary>
		private bool isExpanded;

		/// <summary>
		/// Indicates whether in Base band or not.
		/// </summary>
		private bool isBaseBand;

		/// <summary>
		/// Indicates whether the control has been disposed.
		/// </summary>
		private bool disposed;

		#endregion

		#region Public Events

		/// <summary>
		///Invokes when FFT XAxis is expanded
		/// </summary>
		public EventHandler OnXAxisExpand;

		/// <summary>
		///Invokes when FFT XAxis is compressed
		/// </summary>
		public EventHandler OnXAxisCompress;

		/// <summary>
		///Invokes when FFT XAxis is scrolled
		/// </summary>
		public EventHandler OnXAxisScroll;

		#endregion

		//Array containing all ThreeOctave frequency values.
		Double[] threeOctaveFreq = new Double[]{1, 1.25, 1.6, 2, 2.5, 3.15, 4, 5, 6.3, 8, 
												  10, 12.5, 16, 20, 25, 31.5, 40, 50, 63, 80, 
												  100, 125, 160, 200, 250, 315, 
												  400, 500, 630, 800, 1000, 1250, 1600, 2000, 
												  2500, 3150, 4000, 5000, 6300, 8000, 
												  10000, 12500, 16000, 20000};

		//Array containing all SixOctave frequency values.
		Double[] sixOctaveFreq              = new Double[67];
		Double[] twelveOctaveFreq           = new Double[153];
		Double[] twentyfourOctaveFreq       = new Double[305];
		String logText						= "Log";
		
		#endregion

		#region Constructor
		/// <summary>
		/// Creates a new instance of CppFFTXAxis and sets the required properties.
		/// </summary>
		/// <param name="parent">Parent control for CppFFTXAxis.</param>
		public CppFFTXAxis(Form parent) : base(parent, "BasicEnvCppFFTXAxis") 
		{
			//Register the events.
			GotActive += new EventHandler(CppFFTXAxis_GotActive);
			LostActive += new EventHandler(CppFFTXAxis_LostActive);
			frequencySpan = 0;
			// float.MinValue here marks that no centre frequency has been set yet.
			centreFrequency = float.MinValue;
			totalNoOfFFTLines = 0;
			minDisplayFFTLineNumber = 0;
			maxDisplayFFTLineNumber = 0;
			MinDisplayFrequency = 0; 
			MaxDisplayFrequency = 0;
			freqResolution = 0;
			displayResolution = 0;
			GetOctaveFrequencies();
		}// End of Constructor

		/// <summary>
		/// Creates a new instance of CppFFTXAxis and sets the required properties.
		/// </summary>
		/// <param name="parent">Parent control for CppFFTXAxis.</param>
		public CppFFTXAxis(CppControl parent) : base(parent, "BasicEnvCppFFTXAxis") 
		{
			//Register the events.
			GotActive += new EventHandler(CppFFTXAxis_GotActive);
			LostActive += new EventHandler(CppFFTXAxis_LostActive);
			frequencySpan = 0;
			centreFrequency = float.MinValue;
			totalNoOfFFTLines = 0;
			minDisplayFFTLineNumber = 0;
			maxDisplayFFTLineNumber = 0;
			MinDisplayFrequency = 0; 
			MaxDisplayFrequency = 0;
			freqResolution = 0;
			displayResolution = 0;
			// Both constructors fill the 1/6, 1/12 and 1/24 octave tables.
			GetOctaveFrequencies();
		}// End of Constructor
		#endregion

		#region Event Handlers
		/// <summary>
		/// Called when cursor gets focus.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The event argument.</param>
		void CppFFTXAxis_GotActive(object sender, EventArgs e)
		{	
			//Enable the Border.
			if(CppExternal.CppSetBorder(cppControl,0XFFFF,ActiveElementWidth,ActiveElementColor.ToArgb()&0x00FFFFFF , ActiveElementColor.ToArgb()&0x00FFFFFF)==0)
			{
				throw new InvalidOperationException("Could not set border of C++ CppFFTXAxis control");
			}			

		}// End of CppFFTXAxis_GotActive

		
		/// <summary>
		/// Called when cursor loses focus.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The event argument.</param>
		void CppFFTXAxis_LostActive(object sender, EventArgs e)
		{	
			//Disable the Border.
			if(CppExternal.CppSetBorder(cppControl,0,0,this.ActiveElementColor.ToArgb()&0x00FFFFFF,this.ActiveElementColor.ToArgb()&0x00FFFFFF)==0)
			
			{
				throw new InvalidOperationException("Could not set border of C++ CppFFTYAxis control");
			}			

		}// End of CppFFTXAxis_LostActive
		#endregion

		#region Private Methods

		/// <summary>
		/// Sets the labels and pixel positions (on display) for Logarithmic Tick Marks.
		/// </summary>
		/// <param name="minFreq">The Minimum Frequency to be displayed.</param>
		/// <param name="maxFreq">The Maximum Frequency to be displayed.</param>
		/// <param name="noofticks">The total number of logarithmic tick marks to be displayed.</param>
		private void SetLogTicks(double minFreq , double maxFreq , short noofticks)
		{	
			int tickMarkIndexMax = -1;					//Stores the Max Possible Tick Mark Value.
			double tempFreq1 = 0;						//Variable to Store a temporary Frequency Value.
			int tickMarkIndexMin = -1;					//Variable that is used for Logarithmic Tick Mark Calculation
			bool foundRange = false;					//A Flag set internally to determine whether we need to look for a bigger Frequency Octave.
			bool bool_symmetricLog = false;				//A Flag set internally to determine whether we need to switch to a bigger Frequency Octave.
			short frequencyOctaveNumber = 0;			//A Variable that stores the Frequency Octave Value or the FrequencyRange.
			int TickIndex;								//Index variable into the tickMarkValues Array
			int position = 0;
			int minimumResolution;						//Index of the last octave frequency below the frequency resolution.
			int special_breakup1 = 0;					//Temporary Variable.
			int special_breakup2 = 0;					//Temporary Variable.
			int special_breakup3 = 0;					//Temporary Variable.
			int i;										//Temporary Variable.
			int tick_index;								//Temporary Variable.
			int noOfPoints = 0;							//Total Number of Frequency values (with '18' significant digits) in the selected Octave of Frequency.
			
			double[] tempSet = new double[305];			//Temporary Array to store the Octave of Frequencies as selected.
			double[] tempTickMark = new double[(int)noofticks];	//Temporary Array to store the Special Tick Marks Values if necessary.
			
			temptickmarkValue = new double[(int)noofticks];	//Temporary Array to store the final set of Logarithmic Tick Mark Values.
			int tempTicks = noofticks;
			int displayTickMark;						//Variable
			short tickMarkCount;						//Variable

			//Determines the Tick Mark Range to be selected for the Current Freq Range.
			while ((foundRange != true) && (frequencyOctaveNumber < 4))
			{
				tickMarkIndexMax=tickMarkIndexMin=-1;
				switch (frequencyOctaveNumber)
				{
					case 0:
						noOfPoints = MaxIndex_ThreeOctaveFreq;
						for (i=0;i<noOfPoints;++i)
						{
							tempSet[i] = threeOctaveFreq[i];
						}
						break;
				
					case 1:
						noOfPoints = MaxIndex_SixOctaveFreq;
						for (i=0;i<noOfPoints;++i)
						{
							tempSet[i] = sixOctaveFreq[i];
						}
						break;

					case 2:
						noOfPoints = MaxIndex_TwelveOctaveFreq;
						for (i=0;i<noOfPoints;++i)
						{
							tempSet[i] = twelveOctaveFreq[i];
						}
						break;

					case 3:
						noOfPoints = MaxIndex_TwentyFourOctaveFreq;
						for (i=0;i<noOfPoints;++i)
						{
							tempSet[i] = twentyfourOctaveFreq[i];
						}
						break;
				}
				
				for (i=0;i<noOfPoints;++i)
				{
					// Both bounds skip set entries at or below freqResolution. A minFreq below the
					// resolution therefore snaps to the first entry above it.
					if ((minFreq <= tempSet[i]) && (tickMarkIndexMin==-1) && (tempSet[i]>freqResolution))
					{
						tickMarkIndexMin = i;
					}
					if ((maxFreq <= tempSet[i]) && (tickMarkIndexMax==-1) && (tempSet[i]>freqResolution))
					{
						tickMarkIndexMax = i;
					}
				}
				// Finds the last octave frequency below freqResolution. It has no bound check, so
				// the chosen set must contain a value at or above freqResolution, or the loop
				// reads past noOfPoints into the unfilled zeros of tempSet and then beyond its 305
				// entries.
				for (i=0;tempSet[i]<freqResolution;i++)
				{
				}
				
				minimumResolution = i-1;
				
				// A set is accepted only when at least noofticks entries lie between the two
				// bounds. Otherwise the loop moves on to the next, denser set: 1/3, then 1/6, then
				// 1/12, then 1/24 octave.
				if ((tickMarkIndexMax - tickMarkIndexMin)>=noofticks)
				{
					foundRange=true;
				}
				else
				{
					foundRange=false;
				}
				frequencyOctaveNumber++;
			}

			//Logarithmic Tick Marks are calculated here.
			if (foundRange == true)
			{
				// The interior ticks are the midpoint index and the quarter points on either side
				// of it, all taken from the chosen set. Example: min index 10 and max index 30
				// give position 20, breakup1 15 and breakup3 25.
				position = (short)(((tickMarkIndexMin+tickMarkIndexMax))/2);
				special_breakup1 = (short)(((position + tickMarkIndexMin))/2);
				special_breakup3 = (short)(((tickMarkIndexMax + position))/2);
				
				//Decision making Logic.
				if (noofticks-2==4)
				{
					special_breakup2 = (short)(((tickMarkIndexMin + special_breakup1))/2);
					if(special_breakup2 == tickMarkIndexMin)
					{
						special_breakup2 = (short)(((tickMarkIndexMax + special_breakup3))/2);
						if (special_breakup2 == tickMarkIndexMax)
						{
							noofticks--;
							special_breakup2=-1;
						}
						else
						{
							// In this case the extra tick lies above breakup3, so it is stored
							// last in order to keep the ticks ascending.
							bool_symmetricLog=true;
						}
					}
				}
				
				if (noofticks==5)
				{
					tempTickMark[1]=tempSet[special_breakup1];
					tempTickMark[2]=tempSet[position];
					tempTickMark[3]=tempSet[special_breakup3];
				}
				else if (noofticks==6)
				{
					if (bool_symmetricLog)
					{
						tempTickMark[1]=tempSet[special_breakup1];
						tempTickMark[2]=tempSet[position];
						tempTickMark[3]=tempSet[special_breakup3];
						tempTickMark[4]=tempSet[special_breakup2];
					}
					else
					{
						tempTickMark[1]=tempSet[special_breakup2];
						tempTickMark[2]=tempSet[special_breakup1];
						tempTickMark[3]=tempSet[position];
						tempTickMark[4]=tempSet[special_breakup3];
					}
				}
				// The first and last ticks are always the exact range limits, not octave values.
				tempTickMark[0]=minFreq;
				tempTickMark[noofticks-1] = maxFreq;
				for(TickIndex =0;TickIndex <(noofticks);TickIndex ++)
				{
					temptickmarkValue[TickIndex] = tempTickMark[TickIndex];
				}
			}
		
			//This Logic is for determining the Number of Ticks in the Range of FreqResolution and Frequency.
			else if (tickMarkIndexMax > tickMarkIndexMin+1)
			{
				noofticks = (short)(tickMarkIndexMax-tickMarkIndexMin);
				tickMarkCount=0;

				if (minFreq < tempSet[tickMarkIndexMin])
				{
					temptickmarkValue[tickMarkCount++] = minFreq;
					noofticks++;
				}
				
				for (TickIndex = tickMarkIndexMin; TickIndex < tickMarkIndexMax && tickMarkCount < noofticks; ++TickIndex)
				{
					temptickmarkValue[tickMarkCount++] = tempSet[TickIndex];
				}
				
				if (temptickmarkValue[tickMarkCount-1]<maxFreq)
				{
					// The array holds only tempTicks entries. When it is already full, the last
					// set value is overwritten by maxFreq instead of being appended.
					if (tickMarkCount>=tempTicks)
					{
						tickMarkCount = (short)(tempTicks-1);
					}
					else
					{
						noofticks++;
					}
					temptickmarkValue[tickMarkCount] = maxFreq;
				}
			}

			//If the Frequency Range is such that the ticks are appearing at corners, then we need to 
			//find a more generalized option to represent the Frequency range.
			else if ((tickMarkIndexMax == tickMarkIndexMin) || (tickMarkIndexMax == (tickMarkIndexMin + 1)))
			{
				noofticks = 3;
				temptickmarkValue[0] = minFreq;
				temptickmarkValue[1] = (maxFreq + minFreq) / 2;
				temptickmarkValue[2] = maxFreq;
			}

			// A zero tick has no logarithm. It is dropped and the remaining ticks are shifted down
			// one place.
			if(temptickmarkValue[0]==0)
			{
				noofticks--;
				for (tick_index=0;tick_index<noofticks;tick_index++)
				{
					temptickmarkValue[tick_index]=temptickmarkValue[tick_index+1];
				}
			}
			logticksPixel = new short[(int)noofticks];
			// This refreshes logXmin and logXmaxMinusXmin so that GetPixelForLogScale below uses
			// the current display range.
			GetLogarithmicValues();

			//Final Calculation for Pixel Positions based on the Ticks Marks set out.
			for (i=0; i<noofticks; i++)
			{
				// These lines reduce the tick value to a fraction in the range [0.1, 1) and read
				// its first digit. Example: 3150 gives 310, then 0.31, so the digit is 3. Values
				// with leading digit 1 to 4 are rounded to 3 significant places, and 5 to 9 to 2.
				// The outer ticks are never rounded.
				tempFreq1 = temptickmarkValue[i] - temptickmarkValue[i]%10;
				for (;(int)tempFreq1!=0; tempFreq1/=10);
				tickMarkIndexMax = (int)(tempFreq1*10);
				if ((tickMarkIndexMax>=1)&&(tickMarkIndexMax<=4)&&(i!=0)&&(i!=(noofticks - 1)))
				{
					temptickmarkValue[i] = RoundLogTicks(temptickmarkValue[i],3);
				}
				else if((tickMarkIndexMax>=5)&&(tickMarkIndexMax<=9)&&(i!=0)&&(i!=(noofticks - 1)))
				{
					temptickmarkValue[i] = RoundLogTicks(temptickmarkValue[i],2);
				}
				displayTickMark = (int)GetFFTLineNoFromFrequency((float)temptickmarkValue[i]);
				logticksPixel[i]=GetPixelForLogScale((short)displayTickMark);
				// The pixel is clamped to the 0..200 width of the axis.
				if( logticksPixel[i] < 0 )
				{
					logticksPixel[i] = 0;
				}
				else if( logticksPixel[i] > 200 )
				{
					logticksPixel[i] = 200;
				}
			}
			
			SetLogScale(logticksPixel,temptickmarkValue,noofticks,minFreq,maxFreq);
			SetLogText(logText);
		}// End of SetLogTicks

		/// <summary>
		/// Rounds the Log Tick to a Specific number of Significant places.
		/// </summary>
		/// <param name="frequency">The value of the Log Tick Mark to be rounded. </param>
		/// <param name="noOfSignificantPlaces">The total number of Significant Places required in the Log Tick Mark.</param>
		private double RoundLogTicks(double frequency, short noOfSignificantPlaces)
		{
		
			//Local variable declaration.		
			double actualHz = 0;
			double fiveOrZeroAttached = 0 ;
			double actualResult = frequency;
			double finalResult=0;
			short power = 0;
			short power2 = 0;
			short power3 = 0;
			short power4 = 0;
			// power4 counts the integer digits, and actualResult becomes a fraction in the range
			// [0.1, 1).
			while ((int)actualResult!= 0)
			{
				actualResult /=10;
				power4++;
			}
			
			if (noOfSignificantPlaces == 3)
			{
				actualHz = actualResult * 1000;
	        					
			}
			else if (noOfSignificantPlaces == 2)    {
				actualHz = actualResult * 100;		
			}
			
			finalResult = actualHz;
			
			while ((int)finalResult != 0)
			{
				finalResult/=10;
				power2++;

			}

			for (power = 0; (power*5) < actualHz; power++);

			if (((power*5)-actualHz) > (actualHz - ((power-1)*5)))
			{
				actualHz = ((power-1)*5);
			}
			else if (((power*5)-actualHz) < (actualHz - ((power-1)*5)))   
			{		
				actualHz = power * 5;			
			}	
			
			finalResult = actualHz;
			
			while ((int)finalResult != 0)
			{
				finalResult/=10;
                power3++;

			}

			// When rounding up carries into a new digit (for example 998 to 1000), the overall
			// power of ten grows by one.
			if (power3 > power2)
			{
				power4++;
			}

			// The rounded digits are normalised back to a fraction and then scaled by 10^power4.
			while ((int)actualHz!=0)
			{
				actualHz/=10;
			}
			
			fiveOrZeroAttached = actualHz * Math.Pow(10,power4);
			
			return fiveOrZeroAttached;
		}//End of RoundLogTicks		

		/// <summary>
		/// Gets the corresponding armonic/octave values for the Log Tick Marks and places them into final arrays.
		/// </summary>
		private void GetOctaveFrequencies()
		{
			short index =0;
			double i = 0;
			for (index=0,i = -40 ;i <27 ; i+=1)
			{
				sixOctaveFreq[index++]=(Math.Pow(2,i/6))*1000;
			}
			for (index=0,i = -100 ;i <53 ; i+=1)
			{
				twelveOctaveFreq[index++]=(Math.Pow(2,i/12))*1000;
			}
			for (index=0,i = -200 ;i <105 ; i+=1)
			{
				twentyfourOctaveFreq[index++]=(Math.Pow(2,i/24))*1000;
			}
		}//End of GetOctaveFrequencies

		/// <summary>
		/// Calculates the maximum frequency value.
		/// </summary>
		/// <param name="cFreq">The center frequency.</param>
		/// <param name="fSpan">The frequeny span.</param>
		private void CalculateXMax(float cFreq, short fSpan)
		{	
			// Example: a centre of 1000 and a span of 400 give a maximum of 1200. The span is
			// divided in floating point, so odd spans keep their half-hertz.
			realMaxValue = cFreq + fSpan/2f;
			base.maxValue = realMaxValue;
			MaxDisplayFrequency = (float)base.maxValue;
		}// End of CalculateXMax

		/// <summary>
		/// Calculates the minimum frequency value.
		/// </summary>
		/// <param name="cFreq">The center frequency.</param>
		/// <param name="fSpan">The frequeny span.</param>
		private void CalculateXMin(float cFreq, short fSpan)
		{	
			realMinValue = cFreq - fSpan/2f;
			base.minValue = realMinValue;
			MinDisplayFrequency = (float)(base.minValue);
		}// End of CalculateXMin
		#endregion

		#region Public Methods		
		/// <summary>
		/// Performs the scrolling operation using external parameters.
		/// </summary>
		/// <param name="mainCursorLineNumber">The main cursor line number.</param>
		public void PerformScrolling(short mainCursorLineNumber)
		{
			//Local Varaibles
			short halfOfTotalSpanToBeScrolled = 0;
						
			// The minimum line is widened by one before centring. In baseband the matching ++
			// below restores it.
			if(minDisplayFFTLineNumber > 0)
			{
				minDisplayFFTLineNumber --;
			}
			
			halfOfTotalSpanToBeScrolled = (short)((maxDisplayFFTLineNumber - minDisplayFFTLineNumber) / 2);
			// When the cursor is at or before the left edge, the window is recentred on the cursor
			// and clamped at line 0. Otherwise it is recentred and clamped at the last line. In
			// both cases the window width stays totalNoOfDisplayFFTLines.
			if (mainCursorLineNumber <= minDisplayFFTLineNumber)
			{
				minDisplayFFTLineNumber = (short)(mainCursorLineNumber - halfOfTotalSpanToBeScrolled );
				
				if(minDisplayFFTLineNumber < 0)
				{
					minDisplayFFTLineNumber = 0;
				}

				maxDisplayFFTLineNumber = (short)(minDisplayFFTLineNumber + totalNoOfDisplayFFTLines);
			}
			else
			{
				maxDisplayFFTLineNumber = (short)(mainCursorLineNumber + halfOfTotalSpanToBeScrolled );
				
				if(maxDisplayFFTLineNumber > totalNoOfFFTLines)
				{
					maxDisplayFFTLineNumber = totalNoOfFFTLines;
				}
				
				minDisplayFFTLineNumber = (short)(maxDisplayFFTLineNumber - totalNoOfDisplayFFTLines);
			}
			// Going through the MinDisplayFrequency setter also recomputes isBaseBand, which the
			// following check depends on.
			MinDisplayFrequency = GetFrequency(minDisplayFFTLineNumber);
			MaxDisplayFrequency = GetFrequency(maxDisplayFFTLineNumber);
			if (isBaseBand == true && minDisplayFrequency != 0.0f)
			{
				minDisplayFFTLineNumber++;
			}

			realMinValue = minDisplayFrequency;
			realMaxValue = maxDisplayFrequency;
			SetTickMarkValues(minDisplayFrequency, maxDisplayFrequency);
			// OnXAxisScroll is raised only when a handler is attached. The same applies to
			// OnXAxisExpand and OnXAxisCompress.
			if(OnXAxisScroll != null) OnXAxisScroll(this,null);
		}// End of PerformScrolling
		#endregion

		#region Properties
		/// <summary>
		/// Gets the value indicating whether FFT X axis is expanded or not.
		/// </summary>
		public bool IsExpanded
		{
			get
			{
				return isExpanded;
			}
		}// End of IsExpanded

		public bool IsFFTXaxisLogScale
		{
			set
			{
				isFFTXaxisLog = value;
				// Tick marks are recomputed first, with the new scale flag, so that either the log
				// or the linear tick path runs.
				SetTickMarkValues(minDisplayFrequency, maxDisplayFrequency);
				if (!isFFTXaxisLog)
				{
					ResetLogScale();
				}
				GetLogarithmicValues();
				return;
			}
			get
			{
				return isFFTXaxisLog;
			}
		}

		/// <summary>
		/// Expands the FFT Xaxis.
		/// </summary>
		/// <param name="startPixelPosition">The starting pixel position from where to start the expanding.</param>
		/// <param name="endPixelPosition">The end pixel position upto where to expand.</param>
		public void Expand(short startPixelPosition, short endPixelPosition)
		{
			short startLineToExpand = 0;
			short endLineToExpand = 0;
			short startPixelForExpansion = 0;
			short endPixelForExpansion = 0;
			short totalLinesForExpansion = 0;

			// The pixel order is normalised, so a selection dragged from right to left expands the
			// same span.
			if(startPixelPosition <= endPixelPosition)
			{
				startPixelForExpansion = startPixelPosition;
				endPixelForExpansion = endPixelPosition;
			}		
			else
			{
				startPixelForExpansion = endPixelPosition;
				endPixelForExpansion = startPixelPosition;
			}

			startLineToExpand = GetFFTLineNoFromPixel(startPixelForExpansion);
			endLineToExpand = GetFFTLineNoFromPixel(endPixelForExpansion);
			totalLinesForExpansion = (short)(endLineToExpand - startLineToExpand);
			isExpanded = true;

			// The requested line count is snapped to an allowed display width before the window is
			// placed.
			AdjustTotalNumberOfLines("Expand",ref totalLinesForExpansion);
			AdjustParametersForExpandCompress("Expand", startLineToExpand, endLineToExpand, totalLinesForExpansion); 				
			
			if(OnXAxisExpand != null) OnXAxisExpand(this,new ExpandCompressArgs("Expand"));
		}// End of Expand
		
		/// <summary>
		/// Adjusts the total number of lines to be displayed after expanding/compressing (20/25/40/50/100/200, or multiples of noOfPixels)
		/// </summary>
		/// <param name="action">The action as "Expand" or "Compress"</param>
		/// <param name="totalLines">The reference to the variable on top of which the adjustment for total lines is to be made.</param>
		private void AdjustTotalNumberOfLines(string action , ref short totalLines)
		{
			if(totalLines >= noOfPixels)
			{
				if("Expand" == action)
				{
					if(totalLines % noOfPixels != 0)
					{
						totalLines += (short)(noOfPixels - totalLines % noOfPixels);
					}
				}

				if("Compress" == action)
				{
					totalLines = (short)(totalLines * 2);
				}
			}
			else
			{
				short[] totalDisplayFFTLines = new short[] {20,25,40,50,100,200};

				byte i = 0;
				byte totalLinesLength = (byte)totalDisplayFFTLines.Length;
				//Gets the lowest number from the array, which is above passed totalLines value
				for( i = 0; i < totalLinesLength; i ++)
				{
					if(totalLines <= totalDisplayFFTLines[i])
					{
						break;
					}
				}

				if("Compress" == action)
				{
					i ++;
				}
				totalLines = totalDisplayFFTLines[i];
			}

			// The setter does not recompute the window. AdjustParametersForExpandCompress does
			// that afterwards.
			TotalNoOfDisplayFFTLines = totalLines;
		}// End of AdjustTotalNumberOfLines

		/// <summary>
		/// Compress the FFT Xaxis.
		/// </summary>
		/// <param name="action">The action as "NoExpand" or "Compress"</param>
		public void Compress(string action)
		{
			if("NoExpand" == action)
			{
				TotalNoOfDisplayFFTLines = TotalNoOfFFTLines;
				AdjustParametersForExpandCompress("Compress", MinDisplayFFTLineNumber, MaxDisplayFFTLineNumber, TotalNoOfFFTLines);
				isExpanded = false;
				if(OnXAxisCompress != null) OnXAxisCompress(this,new ExpandCompressArgs("Compress"));
			}
			else if(("Compress" == action) && (TotalNoOfDisplayFFTLines < TotalNoOfFFTLines))
 			{
				short totalLines = TotalNoOfDisplayFFTLines;
				AdjustTotalNumberOfLines(action , ref totalLines);
				AdjustParametersForExpandCompress("Compress", MinDisplayFFTLineNumber, MaxDisplayFFTLineNumber, TotalNoOfDisplayFFTLines); 
				if(TotalNoOfDisplayFFTLines == TotalNoOfFFTLines)
				{
					isExpanded = false;
				}
				if(OnXAxisCompress != null) OnXAxisCompress(this,new ExpandCompressArgs("Compress"));
			}
		}// End of Compress

		/// <summary>
		/// Adjust all parameters relating to XAxis upon Expanding/Compressing
		/// </summary>
		/// <param name="operation">Action to be performed i.e. Expand or Compress.</param>
		/// <param name="minLineNumber">Min FFT Number to be considered for operation.</param>
		/// <param name="maxLineNumber">Max FFT Number to be considered for operation.</param>
		/// <param name="totalLines">Total Number of Lines to be extended.</param>
		private void AdjustParametersForExpandCompress(string operation, short minLineNumber, short maxLineNumber, short totalLines)
		{
			short middleLine = 0;
			short centerLineNumber = 0;
			// The centre line rounds up on odd spans. Example: lines 10 to 15 give a centre of 13.
			middleLine = (short)(maxLineNumber - minLineNumber);
			if(middleLine % 2 == 0)
			{
				middleLine = (short)(middleLine / 2);
			}
			else
			{
				middleLine = (short)((middleLine + 1)/2);
			}
			centerLineNumber = (short)(minLineNumber + middleLine);

			// The new window of totalLines lines is centred on the old centre. The odd extra line
			// goes to the top side.
			minLineNumber = (short)(centerLineNumber - totalLines / 2);
			maxLineNumber = (short)(centerLineNumber + totalLines / 2 + totalLines % 2);

			// A window that runs past either end is shifted back inside 0..TotalNoOfFFTLines,
			// keeping its width where possible.
			if(minLineNumber < 0)
			{
				maxLineNumber = (short)(maxLineNumber - minLineNumber);//Add the +ve number
				minLineNumber = 0;
			}
			
			if(maxLineNumber > TotalNoOfFFTLines)
			{
				minLineNumber = (short)(minLineNumber - (maxLineNumber - TotalNoOfFFTLines));
				maxLineNumber = TotalNoOfFFTLines;
				if(minLineNumber < 0)
				{
					minLineNumber = 0;
				}
			}

			//Making sure that parameters(i.e. Min/Max line number) being adjusted are within the previous line number range.
			if(("Expand" == operation) && (minLineNumber != 0))
			{
				if(minLineNumber < MinDisplayFFTLineNumber)
				{
					maxLineNumber = (short)(maxLineNumber + (MinDisplayFFTLineNumber - minLineNumber));//Add the +ve number
					minLineNumber = MinDisplayFFTLineNumber;
				}
				
				if(maxLineNumber > MaxDisplayFFTLineNumber)
				{
					minLineNumber = (short)(minLineNumber - (maxLineNumber - MaxDisplayFFTLineNumber));
					maxLineNumber = MaxDisplayFFTLineNumber;
					
					if(minLineNumber < MinDisplayFFTLineNumber)
					{
						minLineNumber = MinDisplayFFTLineNumber;
					}
				}
			}
	
			MinDisplayFFTLineNumber = minLineNumber;
			MaxDisplayFFTLineNumber = maxLineNumber;
			this.totalNoOfDisplayFFTLines = (short)(MaxDisplayFFTLineNumber - MinDisplayFFTLineNumber);
			MinDisplayFrequency = GetFrequency(minLineNumber);
			MaxDisplayFrequency = GetFrequency(maxLineNumber);
			if (isBaseBand == true && minDisplayFrequency != 0.0f)
			{
				minDisplayFFTLineNumber++;
			}
			CalculateDisplayResolution();
		}// End of AdjustParametersForExpandCompress
		#region Line to Pixel, Pixel to Line Conversion

		/// <summary>
		/// To calculate the max and min values of the log scale
		/// </summary>
		public void GetLogarithmicValues()
		{
			// A zero minimum frequency (baseband) is replaced by 1 Hz so that its logarithm is
			// finite.
			float minValue = GetFrequency(MinDisplayFFTLineNumber);
			if ( minValue == 0 )
			{
				minValue = 1;
			}

			//Difference of the log of the max and min x values
			this.logXmaxMinusXmin = (float)(Math.Log(GetFrequency(MaxDisplayFFTLineNumber)) - Math.Log(minValue));
			
			//The log of the min x value
			this.logXmin         =  (float)(Math.Log(minValue));
		}

		/// <summary>
		/// Converts full number of lines to 200 pixels or converts 200 pixels upto the full number of lines	
		/// </summary>
		/// <param name="lineValues">An array of the lines to be converted (e.g. 400 for 800 lines)</param>
		/// <param name="maxValues">A buffer to store the converted values</param>
		public void LinesToPixels(double[] lineValues, double[] maxValues)
		{
			double tempMaxValue = lineValues[minDisplayFFTLineNumber];
			short tempCounter = (short)(minDisplayFFTLineNumber + 1);
			short buffCounter = 0;
			
			if (IsFFTXaxisLogScale)
			{
				LinesToPixelsForLogScale(lineValues, maxValues);
				return;
			}
			
			// A display resolution above 1 means more lines than pixels. Each pixel takes the peak
			// of its group of lines, so narrow peaks stay visible.
			float localResolution = displayResolution;
			if(localResolution > 1)
			{
				
				for(; tempCounter <= maxDisplayFFTLineNumber; tempCounter ++)
				{
					if(lineValues[tempCounter] > tempMaxValue)
					{
						//Store the lineValue as the max
						tempMaxValue = lineValues[tempCounter];
					}
		
					//If there would have been a whole number position then store the value
					if(tempCounter % localResolution == 0)
					{
						//Store the corresponding max value
						maxValues[buffCounter++] = tempMaxValue;
						
						//Increment the unit number only upto max
						if(tempCounter < maxDisplayFFTLineNumber)
						{
							tempMaxValue = lineValues[++ tempCounter];
						}
					}
				}
			}
			else
			{
				short tempBuffCounter = 0;
				float expandScaleFactor   = (1 / displayResolution);
				short tempDisplayLineStartNo = minDisplayFFTLineNumber;
				double tempValue       = 0;
				if( isBaseBand == false )
				{		
					if(lineValues[minDisplayFFTLineNumber] >= lineValues[minDisplayFFTLineNumber + 1])
					{
						tempValue = lineValues[minDisplayFFTLineNumber];
					}
					else
					{
						tempValue = lineValues[minDisplayFFTLineNumber + 1];
					}
					
					
					for(int i = 0; i < expandScaleFactor; i ++)
					{
						maxValues[tempBuffCounter++] = tempValue;
					}
					tempDisplayLineStartNo += 2;
				}
				
				for(tempCounter = tempDisplayLineStartNo; tempCounter <= maxDisplayFFTLineNumber; tempCounter ++)
				{
					for(int i = 0; i < expandScaleFactor; i ++)
					{
						maxValues[tempBuffCounter++] = lineValues[tempCounter];
					}
				}
			}
		}// End of LinesToPixels()

		/// <summary>
		/// Converts full number of lines to 200 pixels or converts 200 pixels upto the full number of lines	
		/// </summary>
		/// <param name="lineValues">An array of the lines to be converted (e.g. 400 for 800 lines)</param>
		/// <param name="maxValues">A buffer to store the converted values</param>
		public void LinesToPixels(short[] lineValues, double[] maxValues)
		{
			short tempMaxValue = lineValues[minDisplayFFTLineNumber];
			short tempCounter = (short)(minDisplayFFTLineNumber + 1);
			short buffCounter = 0;

			float localResolution = displayResolution;
			if(localResolution > 1)
			{
				
				for(; tempCounter <= maxDisplayFFTLineNumber; tempCounter ++)
				{
					if(lineValues[tempCounter] > tempMaxValue)
					{
						//Store the lineValue as the max
						tempMaxValue = lineValues[tempCounter];
					}
		
					//If there would have been a whole number position then store the value
					if(tempCounter % localResolution == 0)
					{
						//Store the corresponding max value
						maxValues[buffCounter++] = tempMaxValue;
						
						//Increment the unit number only upto max
						if(tempCounter < maxDisplayFFTLineNumber)
						{
							tempMaxValue = lineValues[++ tempCounter];
						}
					}
				}
			}
			else
			{
				short tempBuffCounter      = 0;
				float expandScaleFactor   =    (1 / displayResolution);
				short tempDisplayLineStartNo = minDisplayFFTLineNumber;
				double tempValue = 0;
				if( isBaseBand == false )
				{		
					if(lineValues[minDisplayFFTLineNumber] >= lineValues[minDisplayFFTLineNumber+1])
					{
						tempValue = lineValues[minDisplayFFTLineNumber];
					}
					else
					{
						tempValue = lineValues[minDisplayFFTLineNumber + 1];
					}
					
					
					for(int i = 0; i < expandScaleFactor; i ++)
					{
						maxValues[tempBuffCounter++] = tempValue;
					}
					tempDisplayLineStartNo += 2;
				}
				
				for(tempCounter = tempDisplayLineStartNo; tempCounter <= maxDisplayFFTLineNumber; tempCounter ++)
				{
					for(int i = 0; i < expandScaleFactor; i ++)
					{
						maxValues[tempBuffCounter++] = lineValues[tempCounter];
					}
				}
			}
		}// End of LinesToPixels()

		/// <summary>
		/// Converts the Lines To the corresponding Pixels in Logarithmic Scale
		/// </summary>
		/// <param name="lineValues">An array of FFT Lines on X-Axis that are to be displayed for their corresponding values.</param>
		/// <param name="maxValues">A buffer to store the converted values</param>
		private void LinesToPixelsForLogScale(double[] lineValues, double[] maxValues)
		{
			//Local variable declatration
			
			short tempIndex = 0;
			short startIndex = 0;
			short i = 0;
			short freqLineNum;
			float freqval;
			
			// Pixels that receive no line start at double.MinValue. Gaps between filled pixels are
			// filled by repeating the last filled value.
			for (i = 0; i < 200; i++)
			{
				maxValues[i] = double.MinValue;
			}
			
			//Log graph for all FFT Lines.
			for(freqLineNum = minDisplayFFTLineNumber; freqLineNum <= maxDisplayFFTLineNumber; freqLineNum++)
			{
				freqval = GetFrequency(freqLineNum); //This is the corresponding frequency value.			
				if((freqval!=0)&&(logXmaxMinusXmin!=0))
				{
					// The log position is scaled onto 200 pixels. The top frequency maps to 200
					// and is pulled back to 199, the last valid index.
					tempIndex = (short)(200 * ((Math.Log(freqval) - logXmin) / logXmaxMinusXmin));
					if(tempIndex == 200)
					{
						tempIndex = 199;
					}
					//Calculating Pixel Positions for the corresponding values in Log Scale.
					if(tempIndex < maxValues.GetLength(0) && tempIndex >= 0)
					{
						if (maxValues[tempIndex] < lineValues[freqLineNum])
						{
							maxValues[tempIndex] = lineValues[freqLineNum];	
						} 
						// This forward-fills the pixels skipped since the previous line. It only
						// works because lines are visited in ascending frequency.
						for(short j = (short)(startIndex + 1) ; j < tempIndex; j++)
						{
							maxValues[j]=maxValues[startIndex];
						}
						startIndex = tempIndex;
					}
				}
			}
			return;
		} // End of LinesToPixelsForLogScale()

		/// <summary>
		/// Get the pixel that corresponds to a FFT line number in Log Scale.
		/// </summary>
		/// <param name="FFTLineNo">The FFT line number.</param>
		private short GetPixelForLogScale(short FFTLineNo)
		{
			int zero = 0;
			short tickPixel2  = (short)zero;
			short tickPixel = (short)zero;			
			short testTemp  = (short)zero;
			//Calculates the frequency corresponding to the FFTLineNo which should be at this iteration.
			float tempFreq = GetFrequency(FFTLineNo);
			// The tick is placed halfway between the pixel of this line and the pixel of the next
			// line, so it sits at the centre of the line's pixel span.
			float tempFreq1 = tempFreq + FreqResolution;
		
			//Calculations for corresponding Pixel Position and Pixel Position + FreqResolution.
			if((tempFreq!=0)&&(tempFreq1!=0)&&(logXmaxMinusXmin!=0))
			{
				testTemp = (short)(200 * ((Math.Log(tempFreq)-logXmin)/logXmaxMinusXmin));
				tickPixel2 = (short)(200 * ((Math.Log(tempFreq1) - logXmin)/logXmaxMinusXmin));
				tickPixel = (short)(testTemp + (tickPixel2 - testTemp)/2);
				if((tickPixel == 200)||((testTemp<=200)&&(tickPixel2>=200)&&(tickPixel>=200)))
				{
					tickPixel = 199;
				}
			}

			return tickPixel;
		} //End of GetPixelForLogScale(FFTLineNo)
		
		/// <summary>
		/// Gives pixel position for an FFT Line (as per the number of display lines)
		/// </summary>
		/// <param name="FFTLineNo">The number that corresponds to the FFT Line number that we need to get the Pixel Position for.</param>
		public short GetPixel(short FFTLineNo)
		{
			float tempPixelPosition = 0;
			short returnpixelPosition = 0;
			//Check to see if the caller is sending -1 or -2 as the lineNo, if so return -1.
			if(-1 == FFTLineNo || -2 == FFTLineNo)
			{
				return -1;
			}
			if (isFFTXaxisLog)
			{
				returnpixelPosition = GetPixelForLogScale(FFTLineNo);
				return returnpixelPosition;
			}
			// When zoomed in, each line spans 1/resolution pixels. The offset `remainder` (half
			// that span, rounded up) places the line near the middle of its span.
			if(displayResolution < 1)
			{
				float inverseRes = 1 / displayResolution;
				int intIRes		= (int)inverseRes;
				int remainder	= 0;
				
				if(intIRes % 2 == 0)
				{
					remainder = intIRes / 2;
				}
				else
				{
					remainder = (intIRes + 1) / 2;
				}
				if ( isBaseBand )
				{
					inverseRes = (FFTLineNo - minDisplayFFTLineNumber) / displayResolution;
					tempPixelPosition = inverseRes + remainder - 1;
				}
				else
				{
					if( (FFTLineNo - minDisplayFFTLineNumber) != 0 )
					{
						inverseRes = (FFTLineNo - minDisplayFFTLineNumber) / displayResolution; 
						//First positioin will always be 1 i.e. FFTLine No. 2
						tempPixelPosition = inverseRes - remainder;
						if(intIRes % 2 == 0)
						{
							tempPixelPosition --;//To adjust it to the Right position.
						}
					}
					else
					{
						tempPixelPosition = remainder - 1;
					}
				}
			}
			else
			{
				float tempdisplayPosition = 0;
				// for BaseBand minDisplayFFTLineNumber=1, but the position should be 0
				if ( isBaseBand )
				{
					tempPixelPosition = (FFTLineNo - minDisplayFFTLineNumber) / displayResolution;
				}
					// for non BaseBand minDisplayFFTLineNumber=1/0, but the position should be 0
				else
				{
					// Outside baseband, a line that falls exactly on a group boundary maps one
					// pixel left, so it belongs to the group it closes.
					if(((FFTLineNo - minDisplayFFTLineNumber) % displayResolution == 0)&&(FFTLineNo != minDisplayFFTLineNumber))
					{
						tempdisplayPosition = (FFTLineNo - minDisplayFFTLineNumber) / displayResolution;
						tempPixelPosition    = tempdisplayPosition - 1;
					}
					else
					{
						tempPixelPosition = (FFTLineNo - minDisplayFFTLineNumber) / displayResolution;
					}
				}
			}
			
			// The value is clamped before the cast to short, so that far off-screen lines cannot
			// wrap around.
			if(tempPixelPosition < short.MinValue)
			{
				tempPixelPosition = short.MinValue;
			}
			else if(tempPixelPosition > short.MaxValue)
			{
				tempPixelPosition = short.MaxValue;
			}
			
			returnpixelPosition = (short)tempPixelPosition;
			return returnpixelPosition;
		} //End of GetPixel(FFTLineNo)
		
		/// <summary>
		/// Gives frequency value from a FFT Line number
		/// </summary>
		/// <param name="FFTLineNo">Corressponding FFT Line number</param>
		public float GetFrequency(short FFTLineNo)
		{
			// Line numbers count from the axis minimum, not from the display minimum. Example: a
			// minimum of 0 with a resolution of 2.5 puts line 4 at 10 Hz.
			return (float)(minValue + FFTLineNo * freqResolution);
		} //End of GetFrequency(FFTLineNo)
		
		/// <summary>
		/// Gets the FFT line number for a specified pixel position
		/// </summary>
		/// <param name="pixelPosition">Corresponding pixels to be converted</param>
		public short GetFFTLineNoFromPixel(short pixelPosition)
		{
			short tempLineNumber = 0;
			
			if(IsFFTXaxisLogScale)
			{
				tempLineNumber = GetFFTLineNoFromPixelLogScale(pixelPosition);
			}
			else if(isBaseBand == true)
			{
				tempLineNumber = (short)(Math.Round(minDisplayFFTLineNumber + pixelPosition * displayResolution));
			}
			else if (pixelPosition == 0)
			{
				tempLineNumber = (short)(Math.Round(minDisplayFFTLineNumber + pixelPosition * displayResolution));
			}
			else
			{
				tempLineNumber = (short)(Math.Round(minDisplayFFTLineNumber + pixelPosition * displayResolution + 1));
			}
			return tempLineNumber;
		} // End of GetFFTLineNoFromPixel()

		private short GetFFTLineNoFromPixelLogScale(short mouseXlogScale)
		{
			short iGetFFTLineNoFromPixelLogScale = 0;
			// This is the inverse of the log mapping. constantLograthmicScale is 1/200, so the
			// pixel is turned into a fraction of the axis width.
			float fFreqInLogScale = logXmaxMinusXmin * (float)(mouseXlogScale * constantLograthmicScale) + logXmin;
			fFreqInLogScale = (float)Math.Exp(fFreqInLogScale);
			if (IsExpanded)
			{
				iGetFFTLineNoFromPixelLogScale = (short)((fFreqInLogScale - minValue) / freqResolution);
			}
			else
			{
				iGetFFTLineNoFromPixelLogScale = (short)((fFreqInLogScale - MinDisplayFrequency) / freqResolution);
			}
			return iGetFFTLineNoFromPixelLogScale;
		} // End of GetFFTLineNoFromPixelLogScale()

		/// <summary>
		/// Converts the frequency value to the nearest FFT line number
		/// </summary>
		/// <param name="frequency">The frequency value to be converted</param>
		/// <returns>FFT line number or &lt; 0 if out of range.</returns>
		public short GetFFTLineNoFromFrequency(float frequency)
		{
			short returnedFFTLineNo;
			// -1 means below the axis and -2 means above it. GetPixel treats both values as
			// off-axis.
			if ( frequency < minValue )
			{
				returnedFFTLineNo = -1;
			}
			else if ( frequency > maxValue )
			{
				returnedFFTLineNo = -2;
			}
			else
			{
				double temp = ((frequency - minValue) / freqResolution);
				temp		= Math.Round( temp );
				returnedFFTLineNo = (short)temp;
			}
			return returnedFFTLineNo;
		} // End of GetFFTLineNoFromFrequency()

		/// <summary>
		/// Converts the frequency value of a harmonic marker to the nearest FFT line number
		/// </summary>
		/// <param name="frequency">The frequency value to be converted</param>
		/// <returns>FFT line number or &lt; 0 if out of range.</returns>
		public short GetFFTLineNoFromHarmonicFrequency(float frequency)
		{
			short returnValue = 0;
			// Both out-of-range cases return -1 here.
			if( frequency < minValue || frequency > maxValue )
			{
				returnValue = -1;
			}
			else
			{
				double temp = ((frequency - minValue) / freqResolution);
				temp		= Math.Round( temp );
				returnValue = (short)temp;
			}
			return returnValue;
		}// End of GetFFTLineNoFromHarmonicFrequency()
		#endregion

		#region Resolution, Tick calculations
		/// <summary>
		/// Calculates the frequency resolution.
		/// </summary>
		private void CalculateFrequencyResolution()
		{
			// Example: a span of 400 over 800 lines gives 0.5 Hz per line. Zero lines gives an
			// infinite resolution (or NaN when the span is also 0).
			this.freqResolution = (float)frequencySpan / (float)totalNoOfFFTLines;
		}// End of CalculateFrequencyResolution

		/// <summary>
		/// Calculates the display resolution.
		/// </summary>
		private void CalculateDisplayResolution()
		{
			// Lines per pixel. Example: 400 displayed lines over 200 pixels gives 2. Assigning
			// through the property also redraws the ticks.
			DisplayResolution = (totalNoOfDisplayFFTLines / (float)noOfPixels);
		}// End of CalculateDisplayResolution
		#endregion

		/// <summary>
		/// Gets and Sets the total frequency span.
		/// </summary>
		public short FrequencySpan
		{
			get
			{
				return frequencySpan;
			}

			set
			{
				frequencySpan = value;
				CalculateFrequencyResolution();
						
				// The resolution must be updated before the limits and ticks, because the tick
				// placement reads freqResolution.
				CalculateXMax(centreFrequency,frequencySpan);
				CalculateXMin(centreFrequency,frequencySpan);

				// A zero minimum frequency means baseband. Line 0 (DC) is then hidden, and the
				// display starts at line 1.
				if (MinDisplayFrequency == 0.0f)
				{
					MinDisplayFFTLineNumber = 1;
					isBaseBand = true;
				}
				else
				{
					MinDisplayFFTLineNumber = 0;
					isBaseBand = false;
				}
				SetTickMarkValues(minValue, maxValue);
			}
		}// End of FrequencySpan

		/// <summary>
		/// Sets the ticks on X-Axis based on range.
		/// </summary>
		/// <param name="minFrequency">The minimum frequency value.</param>
		/// <param name="maxFrequency">The max frequency value.</param>
		private void SetTickMarkValues(double minFrequency, double maxFrequency)
		{
			// Spans over 1 kHz get 6 ticks and narrower spans get 5. The log scale always uses 6.
			if ((maxFrequency - minFrequency) > 1000)
			{
				noOfTickmarks = 6;
			}
			else
			{
				noOfTickmarks = 5;
			}
			if (IsFFTXaxisLogScale)
			{
				noOfTickmarks = 6;
				SetLogTicks(minFrequency , maxFrequency, noOfTickmarks);
				return;
			}
			tickMarkSpacing = (maxFrequency - minFrequency)/(noOfTickmarks - 1);

			// Very small tick spacings reduce the count to 4 or 3 ticks. The thresholds are scaled
			// by 1000 when the maximum is 1 kHz or more.
			if(maxFrequency >= 1000)
			{
				if(((tickMarkSpacing /1000)<=.01) && ((tickMarkSpacing /1000)>.001))
				{
					noOfTickmarks = 4;
				}
				else if((tickMarkSpacing /1000)<=.001)
				{
					noOfTickmarks = 3;
				}
			}
			else
			{
				if((tickMarkSpacing<=.01) && (tickMarkSpacing>.001))
				{
					noOfTickmarks = 4;
				}
				else if(tickMarkSpacing<=.001)
				{
					noOfTickmarks = 3;
				}
			}
			tickMarkSpacing = (maxFrequency - minFrequency)/(noOfTickmarks - 1);

			for(int i = 0; i < noOfTickmarks; i ++)
			{
				this.tickmarkValue[i] = (float)(minFrequency + tickMarkSpacing * i);
			}
			SetRange();
		}// End of SetTickMarkValues

		/// <summary>
		/// Gets and Sets total number of FFT lines.
		/// </summary>
		public short TotalNoOfFFTLines
		{
			get
			{
				return totalNoOfFFTLines;
			}

			set
			{
				totalNoOfFFTLines = value;
				// Setting the line count resets the view to show every line, that is, unzoomed.
				totalNoOfDisplayFFTLines = totalNoOfFFTLines;
				if(MinDisplayFrequency == 0)
				{
					MinDisplayFFTLineNumber = 1;
					isBaseBand = true;
				}
				else
				{
					MinDisplayFFTLineNumber = 0;
					isBaseBand = false;
				}
				
				maxDisplayFFTLineNumber = totalNoOfFFTLines;
				CalculateFrequencyResolution();
				CalculateDisplayResolution();
			}

		}// End of TotalNoOfFFTLines

		/// <summary>
		/// Gets and Sets total number of Display FFT lines.
		/// </summary>
		public short TotalNoOfDisplayFFTLines
		{
			get
			{
				return totalNoOfDisplayFFTLines;
			}

			set
			{
				totalNoOfDisplayFFTLines = value;
			}
		}// End of TotalNoOfDisplayFFTLines

		/// <summary>
		/// Gets and Sets min. display FFT line number.
		/// </summary>
		public short MinDisplayFFTLineNumber
		{
			get
			{
				return minDisplayFFTLineNumber;
			}

			set
			{
				minDisplayFFTLineNumber = value;
				GetLogarithmicValues();

			}
		}// End of MinDisplayFFTLineNumber
		public string LogText
		{
			set
			{
				logText = value;
			}
		}
		/// <summary>
		/// Gets and sets max. display FFT line number.
		/// </summary>
		public short MaxDisplayFFTLineNumber
		{
			get
			{
				return maxDisplayFFTLineNumber;
			}

			set
			{
				maxDisplayFFTLineNumber = value;
				GetLogarithmicValues();
			}
		}// End of MaxDisplayFFTLineNumber

		/// <summary>
		/// Gets and Sets min. display frequency.
		/// </summary>
		public float MinDisplayFrequency
		{
			get
			{
				return minDisplayFrequency;
			}

			set
			{
				minDisplayFrequency = value;
				// Baseband here means the display minimum is not the nonzero axis minimum. A zero
				// display minimum also hides line 0.
				if (minDisplayFrequency == minValue && minDisplayFrequency != 0)
				{
					isBaseBand = false;
				}
				else
				{
					if(minDisplayFrequency == 0)
					{
						MinDisplayFFTLineNumber = 1;
					}
					isBaseBand = true;
				}
			}
		}// End of MinDisplayFrequency

		/// <summary>
		/// Gets and Sets max. display frequency.
		/// </summary>
		public float MaxDisplayFrequency
		{
			get
			{
				return maxDisplayFrequency;
			}

			set
			{
				maxDisplayFrequency = value;
			}
		}// End of MaxDisplayFrequency

		/// <summary>
		/// Gets and Sets center frequency.
		/// </summary>
		public float CentreFrequency
		{
			get
			{
				return centreFrequency;
			}

			set
			{
				centreFrequency = value;
				CalculateXMax(centreFrequency,frequencySpan);
				CalculateXMin(centreFrequency,frequencySpan);
				if (MinDisplayFrequency == 0.0f)
				{
					MinDisplayFFTLineNumber = 1;
					isBaseBand = true;
				}
				else
				{
					MinDisplayFFTLineNumber = 0;
					isBaseBand = false;
				}
				SetTickMarkValues(minValue, maxValue);
			}
		}// End of CentreFrequency

		/// <summary>
		/// Gets total number of pixels.
		/// </summary>
		public short NoOfPixels
		{
			get
			{
				return noOfPixels;
			}
		}// End of NoOfPixels

		/// <summary>
		/// Gets and Sets display resolution.
		/// </summary>
		public float DisplayResolution
		{
			get
			{
				return displayResolution;
			}

			set
			{
				displayResolution = value;
				// The axis range is reset to the display limits before the ticks are recomputed
				// for them.
				realMinValue = minDisplayFrequency;
				realMaxValue = maxDisplayFrequency;
				SetTickMarkValues(minDisplayFrequency, maxDisplayFrequency);
			}
		}// End of DisplayResolution

		/// <summary>
		/// Gets the frequency resolution.
		/// </summary>
		public float FreqResolution
		{
			get
			{
				return freqResolution;
			}
		}// End of FreqResolution

		/// <summary>
		/// Gets and Sets minimum value of the x-Axis.
		/// </summary>
		public override double AxisMinValue
		{
			get
			{
				return base.minValue;
			}

			set
			{
				if(value < 0)
				{
					//Lower Limit
					return;
				}
				else
				{
					base.AxisMinValue = value;
				}
			}
		}// End of AxisMinValue

		/// <summary>
		/// Gets and Sets maximum value of the x-Axis.
		/// </summary>
		public override double AxisMaxValue
		{
			get
			{
				return base.maxValue;
			}

			set
			{
				// Values above 20000 are ignored without notice, the same as negatives in
				// AxisMinValue.
				if(value > 20000)
				{
					return;
				}
				else
				{
					base.AxisMaxValue = value;
				}
			}
		}// End of AxisMaxValue
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Disposes control 
		/// </summary>
		/// <param name="disposing">
		///Flag indicating if Dispose(bool) was called by user code or by finalizer.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			if(disposed)
			{
				return;
			}
			try
			{
				lock(this)
				{
					if(disposing)
					{
						//UnRegister the events.
						GotActive -= new EventHandler(CppFFTXAxis_GotActive);
						LostActive -= new EventHandler(CppFFTXAxis_LostActive);
					}
				}
			}
			finally
			{
				// Disposal is marked in finally, so that a failure while unregistering still
				// disposes the base only once.
				disposed = true;
				base.Dispose(disposing);
			}

		}// End of Dispose
		#endregion // IDisposable Members

	}// End of Class
}// End of namespace
