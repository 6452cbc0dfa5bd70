/*
 * Computes the vertical scale of an FFT spectrum plot that a native control draws, and pushes that
 * scale to the control. dB values are kept multiplied by 100 and zoom through the spans in
 * yDbRanges. Engineering values step along a 1-2-5 ladder made of yEnggValues times the powers of
 * 1000 in yEnggRanges. YaxisOperations routes a named action to the dB or engineering path, which
 * updates realMinValue, realMaxValue, zoomInCounter and scaleCounter, lays out the ticks again and
 * calls SetRange and SetUnit. SetYaxisRange and SetYAxisOnOpenProject rebuild the range from full
 * scale by replaying those counters, and dB-to-engineering conversion comes from ConvertDbToEngg
 * handlers.
 */
namespace PRIROLOR.BasicEnv.Presentation {
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Collections;
/// <summary>
/// minValue, maxValue, realMinValue, realMaxValue, tickmarkValue, realTickMarkValue, noOfTickmarks,
/// tickMarkSpacing, Height and cppControl are inherited, not declared here, and every method below
/// reads or rewrites them as shared state.
/// </summary>
public class CppFFTYAxis : CppAxis
    {
    #region Declarations
    
    /// <summary>
    /// Largest dB span, in the same ×100 units as fullScale; the full scale rounded up, minus this,
    /// gives minValue, and the dB AutoZoom and ZoomOut code derive a cap on span steps from it.
    /// </summary>
    private double maxFullScale;
    /// <summary>
    /// True selects the dB path; false selects engineering units, drawn linear or log according to
    /// isScaleLinear.
    /// </summary>
    private bool yaxisInDb = true;
    /// <summary>
    /// Full scale stored multiplied by 100; the FullScale property divides back, so setting 123.45
    /// keeps 12345 here.
    /// </summary>
    private double fullScale;
    /// <summary>
    /// Added to the range ends after integer division by 100, so 250 shifts them by 2 and any value
    /// below 100 shifts them by nothing.
    /// </summary>
    private int scalingCompensationFactor;
    
    /// <summary>
    /// Scale ends used as the base for dB scale up and scale down steps; most updates copy them
    /// from realMaxValue and realMinValue.
    /// </summary>
    public double scaleMaxValue = Double.MaxValue;
    public double scaleMinValue = Double.MinValue;

    private UnitsPrefix unitsPrefix;
    private bool isOnOpenProject;
    /// <summary>
    /// Converted, compensated full scale set by SetNewRangeEngg; engineering ScaleUp stops raising
    /// the top once it reaches this, and ZoomIn measures scaleCounterUpLimitEngg from it.
    /// </summary>
    public double scaleUpLimit;
    
    /// <summary>
    /// Comma-separated tick label string sent to the native control by SetUnit, one entry per tick.
    /// </summary>
    public string unitPrefix;
    private string spectrumDisplay;
    private string physicalUnit;
    public int exp;

    /// <summary>
    /// Position on the 1-2-5 ladder: an engineering top is yEnggValues[valueIndex] *
    /// yEnggRanges[rangeIndex], so a lower valueIndex or a higher rangeIndex gives a smaller top.
    /// </summary>
    public int rangeIndex;
    public int valueIndex;
    /// <summary>
    /// Ladder position of the unzoomed full scale, saved by SetNewRangeEngg so that AutoZoom and
    /// AutoScale can start from it.
    /// </summary>
    public int rangeIndexInitial;
    public int valueIndexInitial;

    /// <summary>
    /// Count of zoom-in steps applied; the rebuild methods replay this many steps, and mode
    /// switches rescale it because dB and engineering steps differ in size.
    /// </summary>
    public int zoomInCounter = 0;
    /// <summary>
    /// Net tick steps of scale up (positive) or scale down (negative) applied on top of the zoom.
    /// </summary>
    int scaleCounter = 0;
    public const short dB100=100;
    bool isScaleLinear = true;
    double maxValueOnAutoZoom;
    double minValueOnAutoZoom;
    private bool callYaxisOperationsFlag = true;
    /// <summary>
    /// Caps on how far scaleCounter may grow, counted in tick spacings between the current top and
    /// the top limit; set on zoom.
    /// </summary>
    int scaleCounterUpLimitDB;
    int scaleCounterUpLimitEngg;
    /// <summary>
    /// Set when a dB scale step hit maxValue or minValue; with scaleCounter at 0, SetNewRangedB
    /// then pins the window to that end.
    /// </summary>
    bool adjustScaleUp;
    bool adjustScaleDown;
    private bool stopSetRange = true;
    /// <summary>
    /// Raised by the YAxis Log action and lowered by YAxis Linear on the engineering path.
    /// </summary>
    public short logToDbFlag = 0;

    #region YAxis DB Arrays
    /// <summary>
    /// dB span steps multiplied by 100; after integer division by 100 they read 5, 10, 20, 40, 60
    /// ... 340, 350, and zooming moves between neighbouring entries.
    /// </summary>
    private int[] yDbRanges = new int[]{500,1000,2000,4000,6000,8000,10000,12000,14000,16000,18000,
                                      20000,22000,24000,26000,28000,30000,32000,34000,35000};

    /// <summary>
    /// Multipliers in powers of 1000, largest first; searches walk forward until the value is no
    /// smaller than the entry.
    /// </summary>
    private double[] yEnggRanges = new double[]{1e+24, 1e+21, 1e+18, 1e+15, 1e+12, 1e+9, 1e+6
                                               , 1e+3, 1, 1e-03, 1e-06, 1e-9, 1e-12, 1e-15, 1e-18, 1e-21, 1e-24};

    /// <summary>
    /// Mantissa steps within one multiplier; with yEnggRanges they form the 1-2-5 ladder of
    /// possible axis tops.
    /// </summary>
    private double[] yEnggValues = new double[]{1, 2, 5, 10, 20, 50, 100, 200, 500};

    #endregion

    /// <summary>
    /// Raised to turn dB values (×100) into engineering values; results are read back from
    /// convertibleValues or the passed array. Raising it with no handler attached throws
    /// NullReferenceException.
    /// </summary>
    public EventHandler ConvertDbToEngg;
    bool transducerChanged;
    public bool autoZoomed = false, autoScaled = false;
    private bool resetAutoZoom;
    /// <summary>
    /// Offset below full scale, in ×100 units, where the noise band starts; IndicateNoiseLevel
    /// resets it from spectrumDisplay on every call.
    /// </summary>
    private int noiseLimit = 15300;
    /// <summary>
    /// Buffer shared with ConvertDbToEngg handlers; ConvertedValues can replace it while the event
    /// runs.
    /// </summary>
    private double[] convertibleValues;
    private bool disposed = false;
    #endregion

    #region Constructor

    /// <summary>
    /// Both constructors hook GotActive and LostActive so that the native border marks the axis
    /// while it is active, and they size the conversion buffer, which later conversions replace.
    /// </summary>
    public CppFFTYAxis (Form parent) :
        base (parent, "BasicEnvCppFFTYAxis") {
    	GotActive += new EventHandler (CppFFTYAxis_GotActive);
    	LostActive += new EventHandler (CppFFTYAxis_LostActive);
    	convertibleValues = new double[2];
	}
       
    public CppFFTYAxis (CppControl parent) :
        base (parent, "BasicEnvCppFFTYAxis") {
         GotActive += new EventHandler (CppFFTYAxis_GotActive);
    	LostActive += new EventHandler (CppFFTYAxis_LostActive);
    	convertibleValues = new double[2];
	}
					
	#endregion
	#region Dispose 
	/// <summary>
	/// The disposed flag makes repeat calls return at once, and the finally block marks disposal
	/// and calls the base even if unhooking throws. Handlers are unhooked only on an explicit
	/// dispose; removing a new delegate for the same method removes the earlier subscription.
	/// </summary>
	protected override void Dispose(bool disposing)
		{
			if(disposed)
				return;
			try
			{
                lock(this)
                {
					if (disposing)
					{
						GotActive -= new EventHandler (CppFFTYAxis_GotActive);
						LostActive -= new EventHandler (CppFFTYAxis_LostActive);
					}
				}
			}
			finally
			{
				disposed = true;
				base.Dispose (disposing);
			}
		}
    #endregion
    #region Properties

    #region IsScaleLinear
   
    public bool IsScaleLinear
    {
        get
        {
            return isScaleLinear;
        }
        set
        {
            isScaleLinear = value;
        }
    }
    #endregion

    #region GetMaxDataValue
    /// <summary>
    /// Returns the largest sample below the ceiling maxValue*100. It starts from minValue, so it
    /// returns minValue when no sample qualifies. dB and log samples are divided by 100 first. For
    /// an engineering linear axis it first overwrites the inherited maxValue with the ladder step
    /// at or above the converted full scale.
    /// </summary>
    private double GetMaxDataValue (double[] values, short noOfPositions) {

        double maxvalue = 0.0;
        maxvalue = minValue;
        
        if(!yaxisInDb)
        {
            if(isScaleLinear)
            {
                double tempMaxValueHolder=0;
                short i=0;
                short j=0;
                
                // realMaxValue is saved because ConvertDBValues converts it in place; it is
                // restored once the ceiling is known.
                tempMaxValueHolder = realMaxValue;
                realMaxValue = FullScale;
                scaleMaxValue = FullScale;
                scaleMaxValue = scaleMaxValue + (ScalingCompensationFactor / 100);
                realMaxValue = realMaxValue + (ScalingCompensationFactor / 100);

                ConvertDBValues();

                float value = 0;
                value = (float)unitsPrefix.ValueToPrefixUnitsValue(realMaxValue,unitsPrefix.precision,FormatType.Eng);

                // Finds the first multiplier not above the converted value; 3.2e-3 stops at 1e-3,
                // index 9. The break holds the index on the last entry for values under 1e-24.
                for(i=0;realMaxValue<yEnggRanges[i];i++)
                {
                    if(i >= yEnggRanges.Length-1)
                        break;
                }

                // Finds the first mantissa not below the prefix value; a prefix value of 3.2 stops
                // at 5, index 2, giving a ceiling of 5 * 1e-3. Values above 500 stay on 500.
                for(j=0;value>yEnggValues[j];j++)
                {
                    if(j >= yEnggValues.Length-1)
                        break;
                }

                maxValue = yEnggValues[j] * yEnggRanges[i];
                realMaxValue = tempMaxValueHolder;
            }
        }
        // Scans only the first noOfPositions samples; a sample must stay below maxValue*100 to
        // count.
        for (int i=0; i<noOfPositions; i++){
            if(yaxisInDb || !isScaleLinear)
            {
                if (values[i]/100 > maxvalue && values[i]/100 < maxValue*100)
                maxvalue = values[i]/100;
            }
            else
            {
                if (values[i] > maxvalue && values[i] < maxValue*100)
                maxvalue = values[i];
            }
        }
        return maxvalue;
    }
    
    #endregion
    #region GetMinDataValue
    
    /// <summary>
    /// Returns the smallest sample divided by 100 that lies below maxValue and above minValue,
    /// skipping double.MinValue; with no such sample it returns maxValue.
    /// </summary>
    private double GetMinDataValue(double[] values, short noOfPositions) {

        double minvalue = maxValue;
        for (int i=0; i<noOfPositions; i++){
            if (values[i]/100 < minvalue && values[i]/100 > minValue && values[i]/100 != double.MinValue)
                minvalue = values[i]/100;
        }
        return minvalue;
    }
    #endregion
    #region CalculateIndex
    
    /// <summary>
    /// Returns the first yDbRanges index below length whose step (÷100) covers range, or length
    /// when none does; for range 45 the steps 5, 10, 20, 40, 60 give index 4.
    /// </summary>
    private int CalculateIndex(int length, float range)
    {
        int index = 0;
        
        for(; index < length; index++)
        {
            if(yDbRanges[index]/100 >= range)
                break;
        }
        return index;
    }
    #endregion

    #region YaxisOperations
    
    /// <summary>
    /// Sends an action to the dB path when the axis is in dB or log mode, except YAxis Linear,
    /// which goes to the engineering path because it leaves log mode. It then records the resulting
    /// real range as the auto-zoom range, which SetYAxisOnOpenProject restores.
    /// </summary>
    public void YaxisOperations(string action, System.Collections.ArrayList values, System.Collections.ArrayList rawValues, short noOfPositions)
    {
        if((yaxisInDb || !isScaleLinear) && "YAxis Linear" != action)
        {
            yAxisOperationsDB(action, values, rawValues, noOfPositions);
        }
        else
        {
            yAxisOperationsEngg(action, values, rawValues, noOfPositions);
        }

        if (action == "YAxis AutoScale")
            autoScaled = true;

        maxValueOnAutoZoom = realMaxValue;
        minValueOnAutoZoom = realMinValue;
    }
    #endregion

    #region yAxisOperationsEngg
    private void yAxisOperationsEngg(string action, System.Collections.ArrayList values 
        , System.Collections.ArrayList rawValues, short noOfPositions)
    {
        if("YAxis AutoZoom" != action || "YAxis Linear" != action || "YAxis Log" != action)
            autoZoomed = false;

        // Zoom in moves one step down the ladder, at most 38 times, with the axis bottom at 0.
        if("YAxis ZoomIn" == action)
        {
            if(zoomInCounter < 38)
            {
                scaleCounter = 0;
                zoomInCounter++;
                FindZoomInRangeEngg();
                realMaxValue = yEnggValues[valueIndex] * yEnggRanges[rangeIndex]; 
                realMinValue = 0;
                // Tick spacings between the full-scale limit and the new top; engineering ScaleUp
                // increments scaleCounter only while it is within this.
                scaleCounterUpLimitEngg = (int)((scaleUpLimit - realMaxValue) / tickMarkSpacing);
                SetTickMarkValuesEngg();
                SetRange();
                SetUnit();
            }
        }
        else if("YAxis ZoomOut" == action)
        {
            if(zoomInCounter > 0)
            {
                scaleCounter = 0;
                zoomInCounter -- ;
                // One step up the ladder; past 500 it moves to mantissa 1 of the next larger
                // multiplier, so 500 * 1e-3 becomes 1 * 1.
                valueIndex ++ ;
                if(valueIndex > yEnggValues.Length - 1 && rangeIndex > 0)
                {
                    rangeIndex -- ;
                    valueIndex = 0;
                }
                realMaxValue = yEnggValues[valueIndex] * yEnggRanges[rangeIndex]; 
                realMinValue = 0;
                SetTickMarkValuesEngg();
                SetRange();
                SetUnit();
            }
        }
        else if("YAxis AutoZoom" == action)
        {
            double value;
            
            double maxvalue0 = 0;
            double maxvalue1 = 0;

            // minValue is lowered to double.MinValue during the scan so that GetMaxDataValue's
            // starting floor does not hide low samples, then restored.
            double tempHolder = minValue;
            double maxValueHolder = 0;
            
            minValue = double.MinValue;
            maxValueHolder = realMaxValue;

            maxvalue0 = GetMaxDataValue((double[])values[0], noOfPositions);
            maxvalue1 = GetMaxDataValue((double[])values[1], noOfPositions);

            minValue = tempHolder;

            // A trace pair whose first samples are both -32768, or both 0, counts as holding no
            // data, and the auto zoom is skipped.
            if (((double[])values[0])[0] == -32768 && ((double[])values[1])[0] == -32768
                || ((double[])values[0])[0] == 0 && ((double[])values[1])[0] == 0)
                callYaxisOperationsFlag = false;
            else
                callYaxisOperationsFlag = true;

            if(callYaxisOperationsFlag)
            {
                autoZoomed = true;

                value = maxvalue0;
                if(value < maxvalue1)
                    value = maxvalue1;

                short i=0;
                short j=0;

                // Recomputes the ladder ceiling of the converted full scale so that the data
                // maximum can be clamped to it; realMaxValue is put back afterwards.
                realMaxValue = FullScale;
                scaleMaxValue = FullScale;
                scaleMaxValue = scaleMaxValue + (ScalingCompensationFactor / 100);
                realMaxValue = realMaxValue + (ScalingCompensationFactor / 100);

                ConvertDBValues();

                float valuefull = 0;
                valuefull = (float)unitsPrefix.ValueToPrefixUnitsValue(realMaxValue,unitsPrefix.precision,FormatType.Eng);

                for(i=0;realMaxValue<yEnggRanges[i];i++)
                {
                    if(i >= yEnggRanges.Length-1)
                        break;
                }

                for(j=0;valuefull>yEnggValues[j];j++)
                {
                    if(j >= yEnggValues.Length-1)
                        break;
                }
                
                realMaxValue = yEnggValues[j] * yEnggRanges[i];

                value = value>realMaxValue ? realMaxValue : value;

                realMaxValue = maxValueHolder;
                

                tickmarkValue[0] = (float)unitsPrefix.ValueToPrefixUnitsValue(value,unitsPrefix.precision,FormatType.Eng);

                // Starts from the unzoomed position and counts zoom steps again from zero.
                rangeIndex = rangeIndexInitial;
                valueIndex = valueIndexInitial;

                zoomInCounter = 0;
                scaleCounter = 0;
                realMinValue = 0;

                // Walks down while the data maximum is below the current step and steps back up on
                // overshoot, so the top settles on the smallest step not below the data. From 10
                // with a maximum of 3: 10 goes to 5 (zoomInCounter 1), then 2 is too low and every
                // later pass returns to 5.
                for (int r = 0; r < 38; r ++)
                {
                    if(value < yEnggValues[valueIndex] * yEnggRanges[rangeIndex])
                    {
                        FindZoomInRangeEngg();

                        if(valueIndex >= 0)
                        {
                            if(value > yEnggValues[valueIndex] * yEnggRanges[rangeIndex])
                            {
                                valueIndex ++;
                                if(valueIndex > yEnggValues.Length - 1)
                                {
                                    rangeIndex --;
                                    valueIndex = 0;
                                }
                            }
                            else if(zoomInCounter < 38)
                                zoomInCounter++;
                        }
                        
                    }
                }
                realMaxValue = yEnggValues[valueIndex] * yEnggRanges[rangeIndex];
                maxValueOnAutoZoom = realMaxValue;
                minValueOnAutoZoom = 0;

                SetTickMarkValuesEngg();
                SetRange();;
                SetUnit();
            }
        }
        else if("YAxis ScaleUp" == action)
        {
            double tempMaxValue=0;
            double maxValueHolder=0;
            // The top is raised only while its prefix value is below the full-scale limit's, or
            // while their formatted labels differ.
            string maxValueCompareString=unitsPrefix.AppendUnit(scaleUpLimit,unitsPrefix.precision,FormatType.Eng);
            string realMaxCompareString=unitsPrefix.AppendUnit(realMaxValue,unitsPrefix.precision,FormatType.Eng);
            maxValueHolder=unitsPrefix.ValueToPrefixUnitsValue(scaleUpLimit, unitsPrefix.precision,FormatType.Eng);
            double realMaxValueHolder=unitsPrefix.ValueToPrefixUnitsValue(realMaxValue, unitsPrefix.precision, FormatType.Eng);
            
            if((realMaxValueHolder<maxValueHolder)||(maxValueCompareString!=realMaxCompareString))
            {
                double tickMarkSpace;

                // Tops of 5, 50 or 500 (valueIndex 2, 5, 8) blank every odd tick, so one visible
                // step is two spacings. Top 5 with 5 ticks: spacing 1.25, step 2.5, new top 7.5;
                // CalculateTickMarksEngg then lays ticks down from 7.5 and lifts realMinValue to
                // 2.5.
                if(valueIndex == 2 || valueIndex == 5 || valueIndex == 8)
                    tickMarkSpace = tickMarkSpacing * 2;
                else
                    tickMarkSpace = tickMarkSpacing;

                tempMaxValue = realMaxValue + tickMarkSpace;
                realMaxValue = tempMaxValue;
                CalculateTickMarksEngg();

                if(scaleCounter<=scaleCounterUpLimitEngg)
                    scaleCounter ++;

                unitPrefix = null;
                SetEnggUnitPrefixStr(0);	

                SetRange();
                SetUnit();
            }
        }
        else if ("YAxis ScaleDown" == action)
        {
            // scaleCounter can drop twice in one action, once here and once after the step.
            if(scaleCounter>0)
                scaleCounter--;

            // Scale down runs only while the lowest tick is not 0.
            if(realTickMarkValue[0] != 0)
            {
                double tickMarkSpace;

                if(valueIndex == 2 || valueIndex == 5 || valueIndex == 8)
                    tickMarkSpace = tickMarkSpacing * 2;
                else
                    tickMarkSpace = tickMarkSpacing;
                
                double tempMinValue=0;
                tempMinValue = realMaxValue - tickMarkSpace;
                realMaxValue = tempMinValue;
                CalculateTickMarksEngg();

                if(scaleCounter>0)
                    scaleCounter--;

                // Once the lowest tick is 0, its label stays blank and the labels are built from
                // tick 1.
                if(realTickMarkValue[0]==0)
                {
                    unitPrefix = " ,";
                    SetEnggUnitPrefixStr(1);	
                }
                else 
                {
                    unitPrefix = null;
                    SetEnggUnitPrefixStr(0);	
                }

                SetRange();
                SetUnit();
            }
        }
        else if ("YAxis AutoScale" == action)
        {
            // Auto scale clears the scale steps and sets the top from the data maximum without
            // changing the zoom count.
            scaleCounter = 0;

            double maxValue = 0;
            double maxvalue0 = 0;
            double maxvalue1 = 0;

            double tempHolder = minValue;

            minValue = double.MinValue;

            maxvalue0 = GetMaxDataValue((double[])values[0], noOfPositions);
            maxvalue1 = GetMaxDataValue((double[])values[1], noOfPositions);

            minValue = tempHolder;

            if (((double[])values[0])[0] == -32768 && ((double[])values[1])[0] == -32768
                || ((double[])values[0])[0] == 0 && ((double[])values[1])[0] == 0)
                callYaxisOperationsFlag = false;
            else
                callYaxisOperationsFlag = true;

            if(callYaxisOperationsFlag)
            {
                maxValue = maxvalue0;
                if(maxValue < maxvalue1)
                    maxValue = maxvalue1;
                if(callYaxisOperationsFlag)
                {
                    // These locals shadow the fields of the same names, so the stored ladder
                    // position is not changed; CalculateTickMarksEngg and SetEnggUnitPrefixStr
                    // still read the field valueIndex.
                    int rangeIndex = 0;
                    int valueIndex = 0;

                    tickmarkValue[0] = (float)unitsPrefix.ValueToPrefixUnitsValue(maxValue,unitsPrefix.precision,FormatType.Eng);

                    rangeIndex = rangeIndexInitial; 
                    valueIndex = valueIndexInitial; 

                    // The search starts at rangeIndexInitial and moves only toward smaller
                    // multipliers, so the chosen multiplier is never larger than the full-scale
                    // one.
                    for(;maxValue<yEnggRanges[rangeIndex];rangeIndex++)
                    {
                        if(rangeIndex >= yEnggRanges.Length - 1)
                            break;
                    }
                    
                    for(valueIndex=0;tickmarkValue[0]>yEnggValues[valueIndex];valueIndex++)
                    {
                        if(valueIndex >= yEnggValues.Length - 1)
                            break;
                    }

                    double tempMaxValue = yEnggValues[valueIndex] * yEnggRanges[rangeIndex];

                    // The new top is applied only when it is at least the current span.
                    if(tempMaxValue >= realMaxValue - realMinValue)
                    {
                        realMaxValue = tempMaxValue;

                        CalculateTickMarksEngg();

                        if(realTickMarkValue[0] == 0)
                        {
                            unitPrefix = " ,";
                            SetEnggUnitPrefixStr(1);	
                        }
                        else 
                        {
                            unitPrefix = null;
                            SetEnggUnitPrefixStr(0);	
                        }

                        callYaxisOperationsFlag = true;
                        SetRange();
                        SetUnit();
                    }
                    maxValueOnAutoZoom = realMaxValue;
                    minValueOnAutoZoom = 0;
                }
            }
        }
        else if("YAxis Linear" == action)
        {
            // Turns a log-mode zoom count n into the engineering count 2n-1, so 3 becomes 5, then
            // rebuilds the ladder range from full scale.
            logToDbFlag -- ;
            isScaleLinear = true;

            if(zoomInCounter != 0)
                zoomInCounter = (zoomInCounter * 2) - 1;

            SetNewRangeEngg();
            SetRange();
            SetUnit();
        }
        else if("YAxis Log" == action)
        {
            logToDbFlag ++ ;
            isScaleLinear = false;

            // Halves the zoom count and rounds up, so 5 becomes 3 and 4 becomes 2; Log after
            // Linear restores the original count.
            if(zoomInCounter % 2 == 0)
                zoomInCounter = zoomInCounter/2;
            else
            {
                zoomInCounter ++;
                zoomInCounter = zoomInCounter/2;
            }

            SetNewRangedB();
            SetTickMarkValuesLog();
            SetRange();
            SetUnit();
        }
    }
    #endregion 

    #region FindZoomInRangeEngg
    /// <summary>
    /// Moves one step down the 1-2-5 ladder: 5 * 1e-3 becomes 2 * 1e-3, and 1 * 1e-3 becomes 500 *
    /// 1e-6. At the smallest multiplier it stays on mantissa 1.
    /// </summary>
    private void FindZoomInRangeEngg ()
    {
        #region Selecting lesser values comparing with previous value

        valueIndex -- ;

        if(valueIndex < 0)
        {
            if(rangeIndex < yEnggRanges.Length - 1)
            {
                rangeIndex ++;
                valueIndex = yEnggValues.Length-1;
            }
            else
                valueIndex ++;
        }

        #endregion
    }
    #endregion

    #region yAxisOperationsDb
    /// <summary>
    /// Each branch sets a candidate top (value) and bottom (temp) in dB, mostly keeping the current
    /// span tempRange and clamping it inside minValue..maxValue. The shared tail applies the
    /// candidate, lays out the ticks and pushes the range. index starts at the last yDbRanges
    /// entry.
    /// </summary>
    private void yAxisOperationsDB(string action, System.Collections.ArrayList values 
        , System.Collections.ArrayList rawValues, short noOfPositions)
    {
        double value = 0;
                        
        double tempMid = 0, temp = 0, actualMin =  0, actualMax = 0;
        double tempMax = 0;
        double tempMin = 0;
        double tempModulus = 0;

        float tempRange;
        
        int index = 0;
        int tempIndex = 0;

        tempRange = (float)(scaleMaxValue - scaleMinValue);
        index = yDbRanges.Length-1;

        if ("YAxis AutoScale" == action)
        {
            tempMax = GetMaxDataValue((double[])values[0], noOfPositions);

            tempMin = GetMaxDataValue((double[])values[1], noOfPositions);
            

            if (((double[])values[0])[0] == -32768 && ((double[])values[1])[0] == -32768
                || ((double[])values[0])[0] == 0 && ((double[])values[1])[0] == 0)
                callYaxisOperationsFlag = false;
            else
                callYaxisOperationsFlag = true;

            if(callYaxisOperationsFlag)
            {
                // Both results are maxima, one per trace, and the higher becomes the candidate
                // top.
                value = tempMax;
                if(value < tempMin)
                    value = tempMin;


                if((value==maxValue) && (temp==minValue))
                    return ;

                if(value != minValue)
                {
                    // Rounds the top up to a multiple of 10: 43 becomes 50, and -43 (remainder -3)
                    // becomes -40.
                    tempModulus=value%10;
                    if(tempModulus != 0)
                        value = value - tempModulus + (tempModulus > 0 ? 10 : 0);

                    // Clamps the top to maxValue at the same span; if the bottom then falls under
                    // minValue, the window is pushed up to sit on minValue.
                    value = value > maxValue ? maxValue : value;
                    temp = value - tempRange;

                    if(temp < minValue)
                    {
                        temp = minValue;
                        value = temp + tempRange;
                    }
                }

                maxValueOnAutoZoom = value;
                minValueOnAutoZoom = temp; 
            }
        }
        else if ("YAxis ScaleUp" == action)
        {
            // One step is span/(ticks-1), so span 100 with 5 ticks gives 25 and a top of -20
            // becomes 5. A step past maxValue pins the top there, and adjustScaleUp records this
            // for SetNewRangedB.
            float temp1 =  (float)(scaleMaxValue - scaleMinValue)/(noOfTickmarks - 1);

            if(scaleMaxValue + temp1 <= maxValue)
                value = scaleMaxValue + (float)(scaleMaxValue - scaleMinValue)/(noOfTickmarks - 1);
            else
            {
                value = maxValue;
                adjustScaleUp = true;
                adjustScaleDown = false;
                
            }
                            
            value = value > maxValue ? maxValue : value;
            temp = value - tempRange;

            if(temp < minValue)
            {
                temp = minValue;
                value = temp + tempRange;
            }
            if(scaleCounter<= scaleCounterUpLimitDB)
                scaleCounter ++ ;

        }
        else if ("YAxis ScaleDown" == action)
        {
            // Mirror of scale up: when the top cannot drop a full step without passing minValue,
            // the window is placed with its bottom on minValue and adjustScaleDown records it.
            float temp1 =  (float)(scaleMaxValue - scaleMinValue)/(noOfTickmarks - 1);

            if(scaleMaxValue - temp1 >= minValue)
                value = scaleMaxValue - (float)(scaleMaxValue - scaleMinValue)/(noOfTickmarks - 1);
            else
            {
                value = minValue + tempRange;
                adjustScaleDown = true;
                adjustScaleUp = false;
            }

            value = value > maxValue ? maxValue : value;
            temp = value - tempRange;

            if(temp < minValue)
            {
                temp = minValue;
                value = temp + tempRange;
            }
            if(scaleCounter>= -scaleCounterUpLimitDB)
                scaleCounter -- ;
        }

        else if("YAxis AutoZoom" == action)
        {
            tempMax = GetMaxDataValue((double[])values[0], noOfPositions);

            tempMin = GetMaxDataValue((double[])values[1], noOfPositions);


            if (((double[])values[0])[0] == -32768 && ((double[])values[1])[0] == -32768
                || ((double[])values[0])[0] == 0 && ((double[])values[1])[0] == 0)
                callYaxisOperationsFlag = false;
            else
                callYaxisOperationsFlag = true;

            if(callYaxisOperationsFlag)
            {
                autoZoomed = true;
            
                // The window must run from the lower of the two trace minima to the higher of the
                // two maxima.
                actualMin = GetMinDataValue((double[])values[0], noOfPositions);
                actualMax = GetMinDataValue((double[])values[1], noOfPositions);
                value = tempMax;
                if(value < tempMin)
                    value = tempMin;
                temp = actualMin;
                if(temp > actualMax)
                    temp = actualMax;

                if((value==maxValue) && (temp==minValue))
                    return ;

                tempModulus=value%10;
                if(tempModulus != 0)
                    value = value - tempModulus + (tempModulus > 0 ? 10 : 0);

                // Caps the zoom span: maxFullScale is rounded up to the next multiple of 1000 (an
                // exact multiple gains a full 1000), index drops until yDbRanges[index-1] is not
                // above that, then drops once more. 12000 becomes 13000, the loop stops at 8, and
                // the cap is 7.
                tempModulus=maxFullScale%1000;
                for( ;index>0;index--)
                    if(maxFullScale+(1000-tempModulus)<yDbRanges[index-1])
                        continue;
                    else 
                        break;
                index--;

                double tempRangeCalculation=0;
                tempRangeCalculation=value - temp;
                
                int indexZoomIn = 0;

                // Picks the smallest span step below the cap that covers the data; a data span of
                // 35 picks 40 at index 3, and zoomInCounter becomes 19 - 3 = 16.
                for(indexZoomIn=0;indexZoomIn<index;indexZoomIn++)
                    if(yDbRanges[indexZoomIn]/100 < tempRangeCalculation)
                        continue;
                    else
                        break;
                tempRange = yDbRanges[indexZoomIn]/100;

                value = value > maxValue ? maxValue : value;
                temp = value - tempRange;

                if(temp < minValue)
                {
                    temp = minValue;
                    value = temp + tempRange;
                }

                maxValueOnAutoZoom = value;
                minValueOnAutoZoom = temp;
                zoomInCounter = 19-indexZoomIn;

            }
        }
        else if ("YAxis ZoomIn" == action )
        {
            // Zoom in narrows the real range directly; scaleCounterUpLimitDB becomes the tick
            // spacings from the new top to maxValue, plus one.
            CalculateZoomInRangedB();
            
            value = realMaxValue;
            temp = realMinValue;
            scaleCounterUpLimitDB = (int)((maxValue - realMaxValue) / tickMarkSpacing) + 1;

        }
        else if ("YAxis ZoomOut" == action)
        {
            // Finds the step covering the current span, then widens to the next step around the
            // same midpoint unless the maxFullScale cap is reached. A span of 40 from -60 to -20
            // has midpoint -40 and widens to 60, giving -70..-10 before clamping.
            tempIndex = CalculateIndex(index, tempRange);

            tempMid = (double)(tempRange / 2 + scaleMinValue);
            
            tempModulus=maxFullScale%1000;
            for( ;index>0;index--)
                if(maxFullScale+(1000-tempModulus)<yDbRanges[index-1])
                    continue;
                else 
            	    break;


            if(tempIndex > 0)
            {
                if(yDbRanges[tempIndex]/100 > tempRange)
                    tempIndex --;
            }

            if(tempIndex < index)
            {
                tempRange = yDbRanges[tempIndex + 1]/100;
                if(zoomInCounter > 0)
                    zoomInCounter --;
            }
            
            value = tempMid + (tempRange / 2);
            
            value = value > maxValue ? maxValue : value;
            temp = value - tempRange;

            if(temp < minValue)
            {
                temp = minValue;
                value = temp + tempRange;
            }
            scaleCounterUpLimitDB = (int)((maxValue - realMaxValue) / tickMarkSpacing) + 1;
        }
           
        
        // Applies the candidate unless an auto action found no data; a top equal to minValue is
        // not applied, and the current real range is kept.
        if(("YAxis AutoZoom" != action && "YAxis AutoScale" != action) || callYaxisOperationsFlag)
        {
            if(value != minValue)
            {
                realMaxValue = value;
                realMinValue = temp;
            }
            scaleMaxValue = realMaxValue;
            scaleMinValue = realMinValue;
       
            SetNumberOfTickMarks();

            SetTickMarkValues();

            // Log axes convert the new dB ticks to engineering labels.
            if(!IsScaleLinear) 
                SetTickMarkValuesLog();
      
            SetRange();
            SetUnit();
        }
    }
    #endregion
    #region CalculateZoomInRangedB
    /// <summary>
    /// Shrinks the real range to the next smaller yDbRanges step around its midpoint and keeps it
    /// inside the old range. -50..10 (span 60, index 4) becomes span 40 centred on -20, that is
    /// -40..0. At the smallest step the span stays the same and the counter is not raised.
    /// </summary>
    private void CalculateZoomInRangedB()
    {
        double value = 0, temp = 0;
        float range;
        int index = 0;
        int length = 0;
            
        range = (float) (realMaxValue - realMinValue);

        length = yDbRanges.Length-1;

        index = CalculateIndex(length, range);

        double mid = range / 2 + realMinValue;

        if(index>0)
        {
            range = yDbRanges[index - 1]/100;
            if(zoomInCounter < 19)
                zoomInCounter ++;
        }
        
        value = mid + range / 2;
        value = value > realMaxValue ? realMaxValue : value;
        temp = value - range;

        if(temp < realMinValue)
        {
            temp = realMinValue;
            value = temp + range;
        }
        realMinValue = temp;
        realMaxValue = value;
    }
    #endregion
    #region CppFFTYAxis_GotActive
    /// <summary>
    /// Draws a border with the active element width and colour, alpha masked off; a zero return
    /// from the native call throws.
    /// </summary>
    private void CppFFTYAxis_GotActive(object sender, EventArgs e) {
    	if (CppExternal.CppSetBorder(cppControl, 0xFFFF, ActiveElementWidth, ActiveElementColor.ToArgb () & 0xFFFFFF, 
            ActiveElementColor.ToArgb () & 0xFFFFFF) == 0)
            throw new InvalidOperationException 
                ("Could not set border of C++ CppFFTYAxis control");
	}

    /// <summary>
    /// Passes zero mask and width to take the border off.
    /// </summary>
    private void CppFFTYAxis_LostActive(object sender, EventArgs e) {
    	if (CppExternal.CppSetBorder(cppControl, 0, 0, ActiveElementColor.ToArgb () & 0xFFFFFF, 
            ActiveElementColor.ToArgb () & 0xFFFFFF) == 0)
            throw new InvalidOperationException 
                ("Could not set border of C++ CppFFTYAxis control");
	}

    #endregion

    #region ZoomCounter
    public int ZoomCounter {
        get {
            return zoomInCounter;
        }
        set{
            zoomInCounter = value;
        }
    }
    #endregion
    
    #region ScaleCounter
    public int ScaleCounter {
        get {
                return scaleCounter;
            }
        set{
            scaleCounter = value;
            }
    }
    #endregion
    
    #region RealTickMarkValues
    public double[] RealTickMarkValues {
        get {
            return realTickMarkValue;
            }
        set {
            realTickMarkValue = value;
            }
    }
    #endregion
    #region MaxValueOnAutoZoom
    public double MaxValueOnAutoZoom{
        get{
            return maxValueOnAutoZoom;
            }
        set{
            maxValueOnAutoZoom = value;
            }
    }
    #endregion

    #region MinValueOnAutoZoom
    public double MinValueOnAutoZoom{
        get{
            return minValueOnAutoZoom;
            }
        set{
            minValueOnAutoZoom = value;
            }
    }
    #endregion

    #region IsAutoZoom
    public bool IsAutoZoom{
        get{
            return autoZoomed;
            }
        set{
            autoZoomed = value;
            }
    }
    #endregion

    #region IsAutoScale
    public bool IsAutoScale{
        get{
            return autoScaled;
            }
        set{
            autoScaled = value;
            }
    } 
    #endregion
    
    #region FullScale
    
    /// <summary>
    /// Setting it rebuilds the axis through SetYaxisRange, which also updates the native control
    /// unless stopSetRange or autoZoomed is set.
    /// </summary>
    public double FullScale {
        get {
            return fullScale/100;
        }
        set{
            fullScale = value * 100;
            SetYaxisRange();
        }
    }
    #endregion
    
    #region ScalingCompensationFactor
    
    /// <summary>
    /// Setting it rebuilds the range, because the factor is added to the range ends there.
    /// </summary>
    public int ScalingCompensationFactor {
        get {
                return scalingCompensationFactor;
            }
        set{
            scalingCompensationFactor = value;
            SetYaxisRange();
            }
    }
    #endregion

    #region StopSetRange
    public bool StopSetRange 
    {
        get 
        {
            return stopSetRange;
        }
        set 
        {
            stopSetRange = value;
        }
    }
    #endregion

    #region TransducerChanged
    /// <summary>
    /// Any set, true or false, drops the zoom, scale and auto states and rebuilds from full scale.
    /// </summary>
    public bool TransducerChanged {
        get {
                return transducerChanged;
            }
        set{
            transducerChanged = value;
            callYaxisOperationsFlag  = false;
            autoZoomed = false;
            autoScaled = false;
            zoomInCounter = 0;
            scaleCounter = 0;
            SetYaxisRange();
        }
    }
    #endregion

    #region ResetAutoZoom
    /// <summary>
    /// Only a true value resets the zoom and scale state; false is just stored.
    /// </summary>
    public bool ResetAutoZoom
    {
        get {
            return resetAutoZoom;
        }
        set{
            resetAutoZoom = value;
            if(resetAutoZoom)
            {
                autoZoomed = false;
                autoScaled = false;
                zoomInCounter = 0;
                scaleCounter = 0;
                SetYaxisRange();
            }
        }
    }
    #endregion

    #region MaxFullScale

    public double MaxFullScale {
        get {
            return maxFullScale;
        }
        set{
            maxFullScale = value; 
        }
    }
    #endregion

    #region YaxisInDb
    
    /// <summary>
    /// Switching mode forces linear scale and converts zoomInCounter between dB and engineering
    /// counts (halved and rounded up going into dB, 2n-1 going out) before rebuilding.
    /// </summary>
    public bool YaxisInDb
    {
        get
        {
            return yaxisInDb;
        }
        set
        {
            yaxisInDb = value;
            isScaleLinear = true;
            if(yaxisInDb)
            {
                if(zoomInCounter % 2 == 0)
                    zoomInCounter = zoomInCounter/2;
                else
                {
                    zoomInCounter ++;
                    zoomInCounter = zoomInCounter/2;
                }
            }
            else
            {
                if(zoomInCounter != 0)
                    zoomInCounter = (zoomInCounter * 2) - 1;
            }
            SetYaxisRange();
        }
    }
    #endregion

    #region IsYaxisInDbOnOpen
    /// <summary>
    /// Unlike YaxisInDb, it only forces linear scale and leaves the counters and range untouched.
    /// </summary>
    public bool IsYaxisInDbOnOpen
    {
        get
        {
            return yaxisInDb;
        }
        set 
        {
            yaxisInDb = value;
            isScaleLinear = true;
        }
    }
    #endregion

    #region SpectrumDisplay
    /// <summary>
    /// IndicateNoiseLevel compares this with "Acc", "Vel" and "Dis" to choose the noise band.
    /// </summary>
    public string SpectrumDisplay
    {
        get
        {
            return this.spectrumDisplay;
        }
        set
        {
            this.spectrumDisplay = value;
        }
    }
    #endregion

    #region PhysicalUnit
    public string PhysicalUnit
    {
        get
        {
            return this.physicalUnit;
        }
        set 
        {
            this.physicalUnit = value;
        }
    }
    #endregion

    #endregion
    #region Methods

    #region SetNewRangeEngg
    
    /// <summary>
    /// Rebuilds an engineering linear axis: converts the compensated full scale through
    /// ConvertDbToEngg, keeps it as scaleUpLimit, takes the ladder step at or above it as the
    /// unzoomed top, then replays zoomInCounter zoom steps and a positive scaleCounter.
    /// </summary>
    private void SetNewRangeEngg()
    {
        rangeIndex = 0;
        valueIndex = 0;
        noOfTickmarks = 5;

        realMaxValue = FullScale;
        scaleMaxValue = FullScale;
        realMinValue = 0;
        scaleMinValue = 0;

        scaleMaxValue = scaleMaxValue + (ScalingCompensationFactor / 100);
        realMaxValue = realMaxValue + (ScalingCompensationFactor / 100);

        ConvertDBValues();
        scaleUpLimit = realMaxValue;
        float tempvalue = 0;

        tempvalue = (float)unitsPrefix.ValueToPrefixUnitsValue(realMaxValue,unitsPrefix.precision,FormatType.Eng);

        for(;realMaxValue<yEnggRanges[rangeIndex];rangeIndex++)
        {
            if(rangeIndex >= yEnggRanges.Length - 1)
                break;
        }

        for(valueIndex=0;tempvalue>yEnggValues[valueIndex];valueIndex++)
        {
            if(valueIndex >= yEnggValues.Length - 1)
                break;
        }

        rangeIndexInitial = rangeIndex; 
        valueIndexInitial = valueIndex; 

        for(int value = 0; value < zoomInCounter; value++)
            FindZoomInRangeEngg();

        realMaxValue = yEnggValues[valueIndex] * yEnggRanges[rangeIndex]; 

        if(scaleCounter>0)
        {
            // Replays scale-ups, each adding one visible step (two spacings on 5, 50, 500 tops);
            // top 5 with spacing 1.25 and scaleCounter 2 gives 10.
            tickMarkSpacing=(realMaxValue - realMinValue)/(noOfTickmarks-1);

            float tickMarkSpace = 0;

            if(valueIndex == 2 || valueIndex == 5 || valueIndex == 8)
                tickMarkSpace = (float)(tickMarkSpacing * 2);
            else
                tickMarkSpace = (float)tickMarkSpacing;

            realMaxValue += scaleCounter * tickMarkSpace;
            CalculateTickMarksEngg();
        }
        SetTickMarkValuesEngg();
    }
    #endregion

    #region FFTSetOnOpenProject
    /// <summary>
    /// Restores the axis from the saved counters and the saved auto-zoom range. Counters of -1 and
    /// -1 mean no saved state, so the range is rebuilt from full scale. With no zoom, scale or auto
    /// action, the current real range first becomes the saved range.
    /// </summary>
    public void SetYAxisOnOpenProject()
    {
        if(yaxisInDb == true)
            isScaleLinear = true;
        callYaxisOperationsFlag = false;
        if((zoomInCounter == -1) && (scaleCounter == -1))
            SetYaxisRange();
        else
        {
            if((zoomInCounter == 0)&&(scaleCounter==0)&&(autoZoomed==false)&&(autoScaled==false))
            {
                // Log axes take the top from stored full scale plus compensation, both ×100, so
                // 12000 and 250 give 122.5.
                if(isScaleLinear == false)
                    realMaxValue = (fullScale + scalingCompensationFactor) / 100;
				minValueOnAutoZoom = realMinValue;
				maxValueOnAutoZoom = realMaxValue;
            }
            realMinValue =  minValueOnAutoZoom;
            realMaxValue =  maxValueOnAutoZoom;
        
            scaleMaxValue = realMaxValue;
            scaleMinValue = realMinValue;
           
            SetNumberOfTickMarks();
            // Stops CalculateTickMarksEngg from moving realMinValue to the lowest tick while the
            // ticks are rebuilt.
            isOnOpenProject = true;
            // dB lays ticks directly; linear finds the ladder step for the restored top again; log
            // restores the dB limits and relabels.
            if(yaxisInDb == true)
                SetTickMarkValues();
            else if(IsScaleLinear == true)
            {
                rangeIndex = 0;
                valueIndex = 0;

                float tempvalue = 0;
            
                tempvalue = (float)unitsPrefix.ValueToPrefixUnitsValue(realMaxValue,unitsPrefix.precision,FormatType.Eng);

                for(;realMaxValue<yEnggRanges[rangeIndex];rangeIndex++)
                {
                    if(rangeIndex >= yEnggRanges.Length - 1)
                        break;
                }

                for(valueIndex=0;tempvalue>yEnggValues[valueIndex];valueIndex++)
                {
                    if(valueIndex >= yEnggValues.Length - 1)
                        break;
                }

                realMaxValue = yEnggValues[valueIndex] * yEnggRanges[rangeIndex]; 

                SetTickMarkValuesEngg();
            }
            else
            {
                InitializeMinAndMaxValues();
                SetNumberOfTickMarks();
                SetTickMarkValues();
                SetTickMarkValuesLog();
            }
        
            SetRange();
            SetUnit();
        }
        isOnOpenProject = false;
    }
       
    /// <summary>
    /// Sets the dB limits: full scale rounded up to a multiple of 1000, divided by 100, is
    /// maxValue, and the same minus maxFullScale is minValue. fullScale 12345 with maxFullScale
    /// 10000 gives 130 and 30.
    /// </summary>
    private void InitializeMinAndMaxValues()
    {
        double modulusValue, equMaxValue;        
        
        modulusValue = (short)(fullScale % 1000);
        
        if (0 == modulusValue)
            equMaxValue = fullScale;
        else
            equMaxValue = fullScale + (1000 - modulusValue);

        double equMinValue = equMaxValue - maxFullScale;     

        if ((maxValue != (float)equMaxValue / 100) ||
            (minValue != (float)equMinValue / 100))
        {
            maxValue = (float)equMaxValue / 100;
            minValue = (float)equMinValue / 100;
        }
    }

    #endregion

    #region SetNumberOfTickMarks
    private void SetNumberOfTickMarks()
    {
        if(realMaxValue - realMinValue > 10)
            noOfTickmarks = 5;
        else
            noOfTickmarks = 6;
    }
    #endregion

    #region SetYaxisRange
    
    /// <summary>
    /// Rebuilds the range for the current mode; log engineering axes are laid out in dB and then
    /// relabelled. Nothing reaches the native control while stopSetRange is set or the axis is auto
    /// zoomed.
    /// </summary>
    public void SetYaxisRange () {
        if(yaxisInDb)
            SetNewRangedB();
        else
        {
            if(IsScaleLinear == true)
                SetNewRangeEngg();
            else
            {
                SetNewRangedB();
                SetTickMarkValuesLog();
            }
        }
        if(stopSetRange == false && autoZoomed == false)
        {
            SetRange ();
            SetUnit ();
        }
    }
    #endregion

    #region SetNewRangedB
    
    /// <summary>
    /// Works out the dB limits as InitializeMinAndMaxValues does. Only when they changed does it
    /// reset the real range to them, replay the zoom count, shift by scaleCounter or the pinned
    /// end, and add the compensation. Ticks are laid out in either case.
    /// </summary>
    private void SetNewRangedB()
    {
        double modulusValue, equMaxValue;
        
        int index = 0;
        
        modulusValue = (short)(fullScale % 1000);
        
        if (0 == modulusValue)
            equMaxValue = fullScale;
        else
            equMaxValue = fullScale + (1000 - modulusValue);

        double equMinValue = equMaxValue - maxFullScale;     
        
        if ((maxValue != (float)equMaxValue / 100) ||
            (minValue != (float)equMinValue / 100))
        {
            maxValue = (float)equMaxValue / 100;
            minValue = (float)equMinValue / 100;

            realMaxValue = maxValue;
            realMinValue = minValue;


            int limit;
            if(zoomInCounter > 0)
            {
                // The count is zeroed first because each CalculateZoomInRangedB call raises it
                // again, ending at the same count unless the smallest step is reached.
                index = zoomInCounter;
                zoomInCounter = 0;
                for (limit = 0; limit < index; limit++)
                    CalculateZoomInRangedB();
            }
        
            float realRange = (float)(realMaxValue - realMinValue);
                
            // Shifts by scaleCounter spacings, using the spacing from the previous tick layout; a
            // shift past a limit pins that end and keeps the span.
            if(scaleCounter > 0)
            {
                if(realMaxValue + scaleCounter * tickMarkSpacing <= maxValue)
                    realMaxValue = realMaxValue + scaleCounter * tickMarkSpacing;
                else
                {
                    realMaxValue = maxValue;
                    realMinValue = realMaxValue - realRange;
                }
            }
            else if(scaleCounter < 0)
            {
                if(realMinValue + scaleCounter * tickMarkSpacing >= minValue)
                    realMinValue = realMinValue + scaleCounter * tickMarkSpacing;
                else
                {
                    realMinValue = minValue;
                    realMaxValue = realMinValue + realRange;
                }
            }
            else if(scaleCounter == 0)
            {
                if(adjustScaleUp == true)
                {
                    realMaxValue = maxValue;
                    realMinValue = realMaxValue - realRange;
                }
                else if(adjustScaleDown == true)
                {
                    realMinValue = minValue;
                    realMaxValue = realMinValue + realRange;
                }
                else
                {   
                    realMaxValue = realMaxValue > maxValue ? maxValue : realMaxValue;
                    realMinValue = realMaxValue - realRange;

                    if(realMinValue < minValue)
                    {
                        realMinValue = minValue;
                        realMaxValue = realMinValue + realRange;
                    }
                }
            }

            SetNumberOfTickMarks();
            scaleMaxValue = realMaxValue;
            scaleMinValue = realMinValue;

            scaleMaxValue = scaleMaxValue + (ScalingCompensationFactor / 100);
            scaleMinValue = scaleMinValue + (ScalingCompensationFactor / 100);
            realMinValue = realMinValue + (ScalingCompensationFactor / 100);
            realMaxValue = realMaxValue + (ScalingCompensationFactor / 100);
        }
        
        SetTickMarkValues();
    }
    #endregion

    #region ConvertLogValues
    /// <summary>
    /// Sends every tick value, multiplied by 100, through ConvertDbToEngg and writes the results
    /// back into realTickMarkValue. A fresh UnitsPrefix serves the formatting that follows.
    /// </summary>
    private void ConvertLogValues()
    {
        unitsPrefix = new UnitsPrefix();
        convertibleValues = new double[noOfTickmarks];

        for(int i = 0; i < noOfTickmarks; i ++)
            convertibleValues[i] = realTickMarkValue[i] * 100;

        ConvertValuesArgs dataValues = new ConvertValuesArgs(convertibleValues);

        ConvertDbToEngg(this, dataValues);

        for(int i = 0; i < noOfTickmarks; i ++)
            realTickMarkValue[i] = convertibleValues[i];

    }
    #endregion

    #region ConvertDBValues
    /// <summary>
    /// Converts realMaxValue from dB to engineering units in place, but only when it is at most
    /// 35000, the last yDbRanges entry; otherwise it stays as it is.
    /// </summary>
    private void ConvertDBValues()
    {
        unitsPrefix = new UnitsPrefix();
        convertibleValues = new double[1];
        convertibleValues[0] = realMaxValue * 100;

        ConvertValuesArgs dataValues = new ConvertValuesArgs(convertibleValues);
        if(realMaxValue <= yDbRanges[19])
        {
            ConvertDbToEngg(this, dataValues);
            realMaxValue = convertibleValues[0];
        }
    }
    #endregion

    #region SetTickMarkValuesLog
    private void SetTickMarkValuesLog()
    {
        ConvertLogValues();

        for(int i = 0; i < noOfTickmarks; i++)
            tickmarkValue[i] = unitsPrefix.ValueToPrefixUnitsValue(realTickMarkValue[i], unitsPrefix.precision
                , FormatType.Eng);

        SetEnggUnitPrefixStr(0);
    }
    #endregion

    #region SetYAxisPrefixStr
    /// <summary>
    /// Appends one formatted label per tick, from startIndex on and each followed by a comma, to
    /// whatever unitPrefix already holds. Callers pass 1 after setting " ," so that tick 0 shows
    /// blank. A positive scaleCounter overrides this and labels from tick 0. Linear 5, 50, 500 tops
    /// get "B" on odd ticks.
    /// </summary>
    private void SetEnggUnitPrefixStr(int startIndex)
    {
        int i =0;

        if(scaleCounter>0)
        {
            startIndex = 0;
            unitPrefix = null;
        }
        else if(startIndex == 0)
            unitPrefix = null;
        
        for (i = startIndex; i < noOfTickmarks; i++)
        {
            if(valueIndex == 2 || valueIndex == 5 || valueIndex == 8)
            {
                if(IsScaleLinear)
                {
                    if(i % 2 != 0)
                        unitPrefix = unitPrefix + "B";
                    else
                        unitPrefix = unitPrefix + unitsPrefix.AppendUnit(realTickMarkValue[i],unitsPrefix.precision,FormatType.Eng);
                }
                else
                    unitPrefix = unitPrefix + unitsPrefix.AppendUnit(realTickMarkValue[i],unitsPrefix.precision,FormatType.Eng);
            }
            else
                unitPrefix = unitPrefix + unitsPrefix.AppendUnit(realTickMarkValue[i],unitsPrefix.precision,FormatType.Eng);

            unitPrefix = unitPrefix + ",";
        }
    }
    #endregion

    #region SetTickMarkValue
    /// <summary>
    /// Divides the span into spacings and lays ticks from the top. If a neighbouring pair at or
    /// above 100 prefix units would show the same integer, the odd ticks below the top are blanked.
    /// Tick 0 then gets a blank label.
    /// </summary>
    private void SetTickMarkValuesEngg()
    {
        tickMarkSpacing=(realMaxValue - realMinValue)/(noOfTickmarks-1);
    
        CalculateTickMarksEngg();

        for (int i=0; i<noOfTickmarks-1; i++)
        {
            if(tickmarkValue[i]/100 >= 1)
            {
                if((int)tickmarkValue[i] == (int)tickmarkValue[i+1])
                {
                    for (int j=0; j<noOfTickmarks-1; j++)
                    {
                        if(j % 2 != 0)
                        {
                            tickmarkValue[j] = double.MinValue;
                            realTickMarkValue[j] = tickmarkValue[j];
                        }
                    }
                }
            }
            
        }

        unitPrefix = " ,";
        SetEnggUnitPrefixStr(1);		
    }
    #endregion

    #region CalculateTickMarksEngg
    /// <summary>
    /// Fills ticks from the top down, one spacing each, keeping raw values in realTickMarkValue and
    /// prefix values in tickmarkValue; odd ticks of 5, 50, 500 tops hold the double.MinValue
    /// marker. A lowest tick under 5e-24, negatives included, snaps to 0, and realMinValue follows
    /// it unless a project is being opened.
    /// </summary>
    private void CalculateTickMarksEngg()
    {
        int count = 0;

        for(int i=noOfTickmarks-1;i>=0;i--)
        {
            if(valueIndex == 2 || valueIndex == 5 || valueIndex == 8)
            {
                if(i % 2 != 0)
                {
                    tickmarkValue[i] = double.MinValue;
                    realTickMarkValue[i] = tickmarkValue[i];
                }
                else
                {
                    tickmarkValue[i]=realMaxValue - tickMarkSpacing * count ;
                    realTickMarkValue[i] = tickmarkValue[i];
                    tickmarkValue[i] = (float)unitsPrefix.ValueToPrefixUnitsValue(realTickMarkValue[i], unitsPrefix.precision
                        , FormatType.Eng);
                }
            }
            else
            {
                tickmarkValue[i]=realMaxValue - tickMarkSpacing * count ;
                realTickMarkValue[i] = tickmarkValue[i];
                tickmarkValue[i] = (float)unitsPrefix.ValueToPrefixUnitsValue(realTickMarkValue[i], unitsPrefix.precision
                    , FormatType.Eng);
            }
                
                
            count ++;
        }

        if(isOnOpenProject == false)
        {
            if(realTickMarkValue[0] < 5e-24)
            {
                realTickMarkValue[0] = 0;
                tickmarkValue[0] = 0;
            }
            realMinValue = realTickMarkValue[0];
        }
    }
    #endregion

    #region SetTickMarkValues
    /// <summary>
    /// Lays dB ticks evenly upward from realMinValue. When both ends have a nonzero tenths digit,
    /// both are cut toward zero: 12.5 and -37.5 become 12 and -37. Every label is left empty, one
    /// comma per tick.
    /// </summary>
    private void SetTickMarkValues()
    {
        byte i;

        if((short)(realMaxValue * 10 % 10) != 0 && (short)(realMinValue * 10 % 10) != 0)
        {
            realMinValue = realMinValue - (realMinValue * 10 % 10) / 10;
            realMaxValue = realMaxValue - (realMaxValue * 10 % 10) / 10;
        }

        tickMarkSpacing=(realMaxValue - realMinValue)/(noOfTickmarks-1);

        for (i=0; i<noOfTickmarks; i++)
        {
            tickmarkValue[i]=(float)(realMinValue + tickMarkSpacing * i);
            realTickMarkValue[i] = tickmarkValue[i];
        }

        unitPrefix = null;

        for (i=0; i<noOfTickmarks; i++)
        {
                unitPrefix = unitPrefix + ",";
        }
    }


    #endregion

    #region ConvertedValues
    /// <summary>
    /// Replaces the shared buffer; ConvertLogValues and ConvertDBValues read their results back
    /// from it after raising ConvertDbToEngg.
    /// </summary>
    public void ConvertedValues(double[] values)
    {
        convertibleValues = values;
    }
    #endregion

    #region SetRange

    /// <summary>
    /// Redraws the noise band first, then hands the tick count, range and both tick arrays to the
    /// native control; a zero return throws.
    /// </summary>
    public override void SetRange ()
    {
        IndicateNoiseLevel();

        if(CppExternal.CppFFTSetRange (cppControl, noOfTickmarks, 
            realMinValue, realMaxValue, tickmarkValue, realTickMarkValue) == 0)
            throw new InvalidOperationException 
                ("Could not set range of C++ CppFFTAxis control");
    }
    #endregion

    #region IndicateNoislevel
    /// <summary>
    /// Marks the band from the noise floor (full scale minus noiseLimit, in ×100 units) to the
    /// bottom. Engineering linear axes convert the floor first. Vel and Dis put the floor at
    /// realMinValue, which gives an empty band. A floor below the range leaves the band ending at
    /// the full control height.
    /// </summary>
    private void IndicateNoiseLevel()
    {
        double noiseFloorValue = 0;
        short startPos = 0;
        short endPos = (short)(this.Height);

        if(spectrumDisplay == "Acc" || spectrumDisplay == "Vel" || spectrumDisplay == "Dis")
            noiseLimit = 23000;
        else
            noiseLimit = 15300;

        if(spectrumDisplay == "Vel" || spectrumDisplay == "Dis")
        {
            endPos = ValueToPosition(realMinValue);
            noiseFloorValue = realMinValue;
        }
        else
        {
            if(!yaxisInDb && isScaleLinear)
            {
                noiseFloorValue = fullScale - noiseLimit;
                double[] dataValue = new double[1];
                dataValue[0] = noiseFloorValue;
                ConvertValuesArgs dataValues = new ConvertValuesArgs(dataValue);
                ConvertDbToEngg(this, dataValues);
                noiseFloorValue = dataValue[0];
                if(noiseFloorValue >= realMinValue)
                    endPos = ValueToPosition(realMinValue);
            }
            else
            {
                noiseFloorValue = fullScale - noiseLimit;

                if(noiseFloorValue >= realMinValue*100)
                    endPos = ValueToPosition(realMinValue*100);
            }
         }

           startPos = ValueToPosition(noiseFloorValue);

            if(CppExternal.CppDisplayNoiseRect (cppControl, startPos, endPos) == 0)
                throw new InvalidOperationException 
                    ("Could not display noise range on C++ CppFFTAxis control");
    }
    #endregion

    #region ValueToPosition
    /// <summary>
    /// Maps a value to a pixel row counted from the top, with Margin kept at each end; -32768 maps
    /// to row 200. dB and log values are ×100; linear engineering values are raw and scale between
    /// ticks 0 and 4. With Height 300, Margin 20 and a dB range of -100..0, the value -5000 gives
    /// row 150.
    /// </summary>
    public short ValueToPosition(double value)
    {
        short pos = 0;

        double lcdHeight = Height;

        if(value == -32768)
            pos = 200;
        else
        {
            if(yaxisInDb)
                pos = (short)(lcdHeight - Margin - (value/ 100 - realMinValue) / (realMaxValue - realMinValue) * (lcdHeight - 2 * Margin));
            else
            {
                if(isScaleLinear)
                    pos = (short)(lcdHeight - Margin - ((value - realTickMarkValue[0]) / (realTickMarkValue[4] - realTickMarkValue[0])) 
                    * (lcdHeight - 2 * Margin));
                else
                    pos = (short)(lcdHeight - Margin - ((double)(value/ 100) - realMinValue) / (realMaxValue - realMinValue) * (lcdHeight - 2 * Margin));
            }
            // A row equal to the height is moved one pixel inside the control.
            if(pos == lcdHeight)
                pos = (short)(lcdHeight - 1);
        }
        return pos;
    }
    #endregion

    #region SetUnit
    /// <summary>
    /// Sends the label string with a scale flag: 1 for linear, 0 for log.
    /// </summary>
    public void SetUnit ()
    {
        if(CppExternal.CppFFTSetUnit (cppControl, unitPrefix, IsScaleLinear ? 1 : 0) == 0)
            throw new InvalidOperationException 
                ("Could not set unit of C++ CppYAxis control");
    }
    #endregion
    
    #region Margin
    /// <summary>
    /// Read from the native control on every access, so each mapping call asks for it again.
    /// </summary>
    public int Margin {
        get {
                int margin;
                if (CppExternal.CppGetYAxisMargin (cppControl, out margin) == 0)
                    throw new InvalidOperationException 
                        ("Could not get margin of C++ CppYAxis control");
                return margin;
            }
    }
    #endregion

    #region SetNoiseFloorColor

    public void SetNoiseFloorColor (Color color) {
        if (CppExternal.CppSetNoiseFloorColor (cppControl, 
            color.ToArgb () & 0xFFFFFF) == 0)
            throw new InvalidOperationException 
                ("Could not set noise floor color of C++ CppFFTYaxis control");
    }
    #endregion

    #region ValuesToPositions

    /// <summary>
    /// Maps ×100 dB samples to rows inside the plot height (Height minus both margins), without the
    /// margin offset ValueToPosition adds. values[j] / 100 is integer division, so -4567 becomes
    /// -45; positions must be at least as long as values.
    /// </summary>
    public void ValuesToPositions (short[] values, short[] positions) {
        int height = Height - 2 * Margin;

        for (short i = (short) values.Length, j = 0; j < i; j++)
            positions[j] = (short) (height - 
                (values[j] / 100 - realMinValue) / 
                (realMaxValue - realMinValue) * height);
    }

    /// <summary>
    /// Maps samples to rows inside the plot height for the current mode, sending -32768 to 200.
    /// Linear engineering samples scale against the top tick. Results are clamped to the short
    /// range, samples above the top go to -height, and every row ends within
    /// -height..Height+height/2.
    /// </summary>
    public void ValuesToPositions (double[] values, short[] positions) {
        
        double height = Height - 2 * Margin;

        short i = (short) values.Length;

        double maxValue = realTickMarkValue [noOfTickmarks - 1];

        for (short j = 0; j < i; j++) {
            if (values[j] == -32768)
            positions[j] = 200;
            else {
                if(yaxisInDb)
                {
                    positions[j] = (short) (height - 
                        (values[j] / 100 - realMinValue) / 
                        (realMaxValue - realMinValue) * height);
                }
                else
                {
                    if(isScaleLinear)
                    {
                        // When the top tick holds the marker, the top is extrapolated one spacing
                        // above the second-highest tick: ticks 0, 2.5, 5, 7.5 with 5 ticks give
                        // (7.5 - 0)/3 + 7.5 = 10.
                        if(realTickMarkValue[noOfTickmarks - 1] == double.MinValue)
                             maxValue = ((realTickMarkValue[noOfTickmarks-2] - realTickMarkValue[0]) / (noOfTickmarks - 2)) + realTickMarkValue[noOfTickmarks - 2];
                        
                        double z = height - 
                            (values[j] - realTickMarkValue[0]) / 
                            (maxValue - realTickMarkValue [0]) * height;

                        if(z > 32767)
                            z = 32767;
                        else if(z < -32768)
                            z = -32768;

                        positions[j] = (short)z;

                        if(maxValue < values[j])
                            positions[j] = (short)(-1 * height);
                    }
                    else
                    {
                        positions[j] = (short) (height - 
                            ((double)(values[j] / 100) - realMinValue) / 
                            (realMaxValue - realMinValue) * height);
                    }
                }
                if(positions[j] == height)
                    positions[j] = (short)(height - 1);
            }
            if(positions[j] > Height + height / 2)
                positions[j] = (short)(Height + height / 2);
            if(positions[j] < -1 * height)
                positions[j] = (short)(-1 * height);
        }
    }

    #endregion

    #region Get SpectrogramValues

    #region PositionToValue

    /// <summary>
    /// Reverses the linear row mapping over the plot height: row 0 gives realMaxValue and row
    /// height gives realMinValue. Every mode uses the same formula, so dB results come in the axis
    /// units, not ×100.
    /// </summary>
    public double PositionToValue(short position) {

        double height = Height - 2 * Margin;
        
        double value = 0;
        double tempValue = 0;
        
        value = ((float)(height - position) / height) ;
        if(yaxisInDb == true)
        {
            tempValue = value * (realMaxValue - realMinValue) + realMinValue; 
            return tempValue;
        }
        else if(IsScaleLinear == true)
        {
            tempValue = value * (realMaxValue - realMinValue) + realMinValue; 
            return tempValue;
        }
        else
        {
            tempValue = value * (realMaxValue - realMinValue) + realMinValue; 
            return tempValue;
        }

    }
    #endregion

    #endregion

    #endregion

    
}
}
