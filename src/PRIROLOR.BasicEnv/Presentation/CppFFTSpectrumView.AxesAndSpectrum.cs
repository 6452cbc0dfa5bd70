namespace PRIROLOR.BasicEnv.Presentation
{
    using System.Collections;
    using PRIROLOR.Platform.Utility;
    using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

    /// <summary>
    /// This class composites the FFT Spectrum graph.
    /// </summary>
    public partial class CppFFTSpectrumView : CppCompositeControl, ILocalizable
    {
        /// <summary>
        /// The frequency span
        /// </summary>
        public short FrequencySpan
        {
            get { return fftXAxis.FrequencySpan; }
            set
            {

                if (fftXAxis.IsExpanded)
                {
                    // Leaving expanded mode before the span changes means the new span is applied
                    // to the full, compressed axis and not to a zoomed window.
                    fftXAxis.Compress("NoExpand");
                }
                fftXAxis.FrequencySpan = value;
                this.UpdateToleranceWindows();
                // When the displayed range starts at 0 Hz the cursor may not sit on line 0, so the
                // minimum cursor line becomes 1 and the baseband offset is cleared; any other
                // start frequency allows line 0 and sets the offset to 1.
                if (fftXAxis.MinDisplayFrequency == 0)
                {
                    cursorProperties.MinCursorFFTLineNo = 1;
                    cursorProperties.BasebandOffset = 0;
                    return;
                }
                cursorProperties.MinCursorFFTLineNo = 0;
                cursorProperties.BasebandOffset = 1;
            }
        }

        /// <summary>
        /// It will move the main cursor to the value given at frequency
        /// </summary>
        /// <param name="frequency"></param>
        public void MainToToneAtCursorFreq(float frequency)
        {
            float frequencyValue = frequency;
            short newFFTLineNo = this.fftXAxis.GetFFTLineNoFromFrequency(frequencyValue);

            // The requested line is clamped to the cursor limits, so a frequency off either end of
            // the axis parks the cursor on the nearest allowed line.
            if (newFFTLineNo < this.cursorProperties.MinCursorFFTLineNo)
            {
                newFFTLineNo = this.cursorProperties.MinCursorFFTLineNo;
            }
            else if (newFFTLineNo > this.cursorProperties.MaxCursorFFTLineNo)
            {
                newFFTLineNo = this.cursorProperties.MaxCursorFFTLineNo;
            }

            //Move the the cursor if the fftline is not same
            if (this.cursorProperties.MainCursorFFTLineNo != newFFTLineNo)
            {
                this.cursorProperties.MainCursorFFTLineNo = newFFTLineNo;
                // While a key is held down for continuous movement, the readout labels are skipped
                // and only the cursor line is drawn.
                if (!this.selectedCursor.IsContinuousKeyPressed)
                {
                    this.UpdateCursorLabels();
                    if(this.symmetricDeltaCursor == this.selectedCursor ||
                       this.deltaCursor == this.selectedCursor)
                    {
                        this.UpdateAuxCursorReadOut();
                    }
                }
                this.DrawCursor();
            }
        }

        /// <summary>
        /// It will cause main cursor to follow tone cursor frequency if
        /// it hasn't already been set.
        /// </summary>
        public void SetMainInViewer()
        {
            // A main cursor line of 0 is treated as "not yet placed"; once any other line is set,
            // this call does nothing.
            if (this.cursorProperties.MainCursorFFTLineNo == 0)
            {
                short newFFTLineNo = this.fftXAxis.GetFFTLineNoFromFrequency(this.CentreFrequency);

                this.cursorProperties.MainCursorFFTLineNo = newFFTLineNo;
                this.UpdateCursor();
            }
        }

        /// <summary>
        /// The centre frequency
        /// </summary>
        public float CentreFrequency
        {
            get { return fftXAxis.CentreFrequency; }
            set
            {
                //To move out of the expanded mode when span is changed
                if (fftXAxis.IsExpanded)
                {
                    // Compressing first means the new centre frequency is applied to the full,
                    // unzoomed axis.
                    fftXAxis.Compress("NoExpand");//Go to compress Mode on Center Frequency Change
                }
                fftXAxis.CentreFrequency = value;
                this.UpdateToleranceWindows();
                // Same rule as in FrequencySpan: a range starting at 0 Hz keeps the cursor off
                // line 0 and clears the baseband offset.
                if (fftXAxis.MinDisplayFrequency == 0)
                {
                    cursorProperties.MinCursorFFTLineNo = 1;
                    cursorProperties.BasebandOffset = 0;
                    return;
                }
                cursorProperties.MinCursorFFTLineNo = 0;
                cursorProperties.BasebandOffset = 1;
            }
        }

        /// <summary>
        ///  Sets the total for the graphs. This method sets the totals of all graphs
        ///  according to the graphnumbers
        /// </summary>
        public void SetGraphTotal(double totalValue, int graphNumber)
        {
            // NoOfDecimals = 2 gives the format "f2", so a total of 3.14159 is shown in dB as
            // "3.14".
            string formatString = "f" + NoOfDecimals.ToString();
            string totalString = "- - -";
            // double.MinValue marks a total that has no value; that graph's total label then shows
            // "- - -".
            if (totalValue != double.MinValue)
            {
                if(YaxisInDb)
                {
                    totalString = totalValue.ToString(formatString, Thread.CurrentThread.CurrentCulture);
                }
                else
                {
                    // In linear mode the total is formatted with a unit prefix, using 12 and
                    // noOfDecimals as the formatting arguments.
                    unitsPrefix = new UnitsPrefix();
                    totalString = unitsPrefix.ValueToPrefixUnitsCursorValue(totalValue, 12, FormatType.Eng, noOfDecimals);
                }
            }
            ((CppLabel)this.totalLabels[graphNumber]).Text = totalString;
        }

        /// <summary>
        /// Checks for all the graphs are switched off.
        /// </summary>
        public bool AreBothGraphsOff()
        {
            return this.isGraphOff[0] &&
                   this.isGraphOff[1];
        }

        /// <summary>
        /// The full scale
        /// </summary>
        public double FullScale
        {
            get { return fftYAxis.FullScale; }
            set
            {
                this.fftYAxis.FullScale = value;
                this.UpdateToleranceWindows();
            }
        }

        /// <summary>
        /// The scaling compensation factor
        /// </summary>
        public int ScalingCompensationFactor
        {
            get { return FFTYaxis.ScalingCompensationFactor; }
            set
            {
                this.fftYAxis.ScalingCompensationFactor = value;
                this.UpdateToleranceWindows();
                // The spectrum is refreshed and each graph that is switched on is re-plotted, so
                // the new compensation factor shows up in the drawn values.
                this.fftSpectrum.Refresh();
                for (int graphNumber = 0; graphNumber < graphs; graphNumber++)
                {
                    if (!this.isGraphOff[graphNumber])
                    {
                        this.SetSpectrumValue((double[])this.fftValues[graphNumber], (short[])this.fftRawValues[graphNumber], graphNumber);
                    }
                }
                // Auto zoom runs only when no viewer is open; with a viewer open, the current Y
                // range is kept.
                if (!isViewerOpened)
                {
                    this.YAxisOperations("YAxis AutoZoom");
                }
            }
        }

        /// <summary>
        /// The stop set range
        /// </summary>
        public bool StopSetRange
        {
            get { return fftYAxis.StopSetRange; }
            set
            {
                this.fftYAxis.StopSetRange = value;
            }
        }

        /// <summary>
        /// The max full scale
        /// </summary>
        public double MaxFullScale
        {
            get { return fftYAxis.MaxFullScale; }
            set
            {
                this.fftYAxis.MaxFullScale = value;
            }
        }

        /// <summary>
        /// Yaxis is in Linear mode or Log Mode.
        /// </summary>
        public bool YaxisInDb
        {
            get { return this.fftYAxis.YaxisInDb; }
            set
            {
                this.fftYAxis.YaxisInDb = value;
                // A flag value of 1 is moved on to 2, so this step happens only for the first
                // change made while the flag is 1.
                if (this.fftYAxis.logToDbFlag == 1)
                {
                    this.fftYAxis.logToDbFlag++;
                }
                if (!isViewerOpened)
                {
                    this.YAxisOperations("YAxis AutoZoom");
                }
                this.UpdateToleranceWindows();
            }
        }

        public ArrayList Parameters
        {
            get { return this.parameters; }
        }

        /// <summary>
        /// The dB reference
        /// </summary>
        public string dBReference
        {
            get { return dBref; }
            set
            {
                this.dBref = value;
                fftSpectrum.Text = this.unitString + " " + this.dBref;
            }
        }

        //Event Handling
        //Called when the Y axis is clicked
        private void Yaxis_Click(object sender, System.EventArgs e)
        {
            //Brings the dialog in view
            backPanel.IsActive = true;
            SetActive(fftYAxis);
            if (YaxisClick != null)
            {
                YaxisClick.Invoke(fftYAxis, null);
            }
        }

        public void YAxisOperations(string action)
        {
            // Two scratch buffers of 200 pixels are used, one per graph; the X axis fills them
            // from the raw FFT lines before the Y axis operation runs.
            ArrayList pixelValues = new ArrayList();
            //Grab both graph values
            //Convert the graph value to pixel
            //If its DB scale then Don't do anything
            //Else Convert the pixel to Linear

            //Grab both graph values
            for (int graphNumber = 0; graphNumber < graphs; graphNumber++)
            {
                pixelValues.Add(new double[noOfPositions]);
            }

            //Convert the graph value to pixel
            for (int graphNumber = 0; graphNumber < graphs; graphNumber++)
            {
                fftXAxis.LinesToPixels((short[])fftRawValues[graphNumber], (double[])pixelValues[graphNumber]);
            }

            //Do the Yaxis Operations based on the OperationType
            fftYAxis.YaxisOperations(action, this.fftPixelValues, pixelValues, 200);
            //View the tolerance windows - update the scale to the values set in the y-axis.
            this.UpdateToleranceWindows();

           //Set the value
            for (int graphNumber = 0; graphNumber < graphs; graphNumber++)
            {
               SetSpectrumValue((double[])fftValues[graphNumber], (short[])fftRawValues[graphNumber], graphNumber);
            }

            // Switching to linear or log scale triggers an automatic zoom by recursion when no
            // viewer is open. The recursive call has action "YAxis AutoZoom", so it does not
            // recurse again.
            if (!isViewerOpened)
            {
                if (action == "YAxis Linear" || action == "YAxis Log")
                {
                    this.YAxisOperations("YAxis AutoZoom");
                }
            }


            // Update the tolerance windows.
            this.UpdateToleranceWindows();

            // Adjust tone windows on scale change.
            for (int graphNumber = 0; graphNumber < graphs; graphNumber++)
            {
                SetSpectrumValue((double[])fftValues[graphNumber], (short[])fftRawValues[graphNumber], graphNumber);
            }

            // The critical band overlay depends on the Y scale, so it is redrawn only while the
            // tone cursor is active with tone assessment shown.
            if (this.ShowTonesAndCursor && this.isToneAssessmentOn && this.selectedCursor == this.toneCursor)
            {
                this.DrawCriticalBand(this.criticalStartFreq, this.criticalEndFreq, this.maskingNoiseLevel);
            }

        }

        /// <summary>
        /// This is the open-project version of YAxisOperations. The scale comes from
        /// SetYAxisOnOpenProject instead of an action, there is no auto zoom, and graphs that are
        /// switched off are not re-plotted.
        /// </summary>
        public void YAxisOperationsOnOpen()
        {
            ArrayList pixelValues = new ArrayList();
            //Grab both graph values
            //Convert the graph value to pixel
            //If its DB scale then Don't do anything
            //Else Convert the pixel to Linear

            //Grab both graph values
            for (int graphNumber = 0; graphNumber < graphs; graphNumber++)
            {
                pixelValues.Add(new double[noOfPositions]);
            }

            //Convert the graph value to pixel
            for (int graphNumber = 0; graphNumber < graphs; graphNumber++)
            {
                fftXAxis.LinesToPixels((short[])fftRawValues[graphNumber], (double[])pixelValues[graphNumber]);
            }

            //Do the Yaxis Operations based on the OperationType
            fftYAxis.SetYAxisOnOpenProject();
            //View the tolerance windows - update the scale to the values set in the y-axis.
            this.UpdateToleranceWindows();

            // Set the value
            for (int graphNumber = 0; graphNumber < graphs; graphNumber++)
            {
                if (!isGraphOff[graphNumber])
                {
                    SetSpectrumValue((double[])fftValues[graphNumber], (short[])fftRawValues[graphNumber], graphNumber);
                }
            }

        }

        /// <summary>
        /// Indicates whether the scale on the yaxis is Linear.
        /// </summary>
        public bool IsScaleLinear
        {
            get { return this.fftYAxis.IsScaleLinear; }
        }

        /// <summary>
        /// Value of the lower limit. The pixel position
        /// lowerLimit of the tolerance window is computed
        /// bases on the value bbeing passed and the scale.
        /// </summary>
        private double LowerLimitValue
        {
            get { return this.lowerLimitValue; }
            set
            {
                double[] localValues = new double[1];
                short[] positions = new short[1];

                this.lowerLimitValue = value;

                // In dB mode the limit is multiplied by 100 before the Y axis converts it, so a
                // limit of 0.5 is passed as 50.
                if (YaxisInDb)
                {
                    //the limit value is concverted
                    //as in percentage and its value is passed to
                    //the level conversion.
                    localValues[0] = this.lowerLimitValue * 100;
                }
                else if (IsScaleLinear)
                {
                    localValues[0] = this.lowerLimitValue;
                }
                else
                {
                    localValues[0] = this.lowerLimitValue;
                    ConvertValuesArgs convertValuesArgEvent = new ConvertValuesArgs(localValues);
                    this.ConvertSpecDisplay(this, convertValuesArgEvent);
                }

                positions[0] = 0;
                // Only the resulting pixel level is stored in lowerLimitLevel, and
                // DrawToleranceWindow reads that level right after setting this property.
                this.fftYAxis.ValuesToPositions(localValues, positions);
                this.lowerLimitLevel = positions[0];
            }
        }

        /// <summary>
        /// Value of the UpperLimit. The upper limit
        /// pixel position is calculated.
        /// </summary>
        private double UpperLimitValue
        {
            get { return this.upperLimitValue; }
            set
            {
                double[] localValues = new double[1];
                short[] positions = new short[1];

                this.upperLimitValue = value;

                // The upper limit follows the same conversion rules as LowerLimitValue: ×100 in dB
                // mode, converted through ConvertSpecDisplay on a non-linear, non-dB scale.
                if (YaxisInDb)
                {
                    //the limit value is concverted
                    //as in percentage and its value is passed to
                    //the level conversion.
                    localValues[0] = this.upperLimitValue * 100;
                }
                else if (IsScaleLinear)
                {
                    localValues[0] = this.upperLimitValue;
                }
                else
                {
                    localValues[0] = this.upperLimitValue;
                    ConvertValuesArgs convertValuesArgEvent = new ConvertValuesArgs(localValues);
                    this.ConvertSpecDisplay(this, convertValuesArgEvent);
                }

                positions[0] = 0;
                this.fftYAxis.ValuesToPositions(localValues, positions);
                this.upperLimitLevel = positions[0];
            }
        }

        /// <summary>
        /// Update the tolerance Windows based on the setup.
        /// </summary>
        public void UpdateToleranceWindows()
        {
            // Exactly 10 tolerance window slots are scanned. Only visible windows are redrawn,
            // using their stored frequencies and limits under the current axis scaling.
            for (short winIndex = 0; winIndex < _MAX_WINDOWS; winIndex++)
            {
                if (this.toleranceWindows[winIndex].ShowWindow)
                {
                    this.DrawToleranceWindow(winIndex,
                                        true,
                                        this.toleranceWindows[winIndex].LeftFrequency,
                                        this.toleranceWindows[winIndex].TopLimitLevel,
                                        this.toleranceWindows[winIndex].RightFrequency,
                                        this.toleranceWindows[winIndex].BottomLimitLevel,
                                        this.toleranceWindows[winIndex].Caption);
                }
            }
        }

        /// <summary>
        /// Remove all the tolerance windows.
        /// </summary>
        public void ResetToleranceWindows()
        {
            // Each visible window is redrawn with showWindow false, which also stores ShowWindow =
            // false in its slot; after that the chart's own window list is cleared.
            for (short winIndex = 0; winIndex < _MAX_WINDOWS; winIndex++)
            {
                if (this.toleranceWindows[winIndex].ShowWindow)
                {
                    this.DrawToleranceWindow(winIndex,
                                         false,
                                         this.toleranceWindows[winIndex].LeftFrequency,
                                         this.toleranceWindows[winIndex].TopLimitLevel,
                                         this.toleranceWindows[winIndex].RightFrequency,
                                         this.toleranceWindows[winIndex].BottomLimitLevel,
                                         this.toleranceWindows[winIndex].Caption);
                }
            }
            this.fftSpectrum.ResetToleranceWindows();
        }


        /// <summary>
        /// Draw the Tolerance Window on the Fft spectrum.
        /// </summary>
        /// <param name="selectedWindowIndex">
        /// Selected Tolerance Window Index
        /// </param>
        /// <param name="showWindow">Status of the tolerance window</param>
        /// <param name="lowerFrequency">LowerFrequency of the window</param>
        /// <param name="upperLimitValue">Upper Limit value of the window</param>
        /// <param name="upperFrequency">UpperFrequency of the window</param>
        /// <param name="lowerLimitValue">Lower Limit value of the window</param>
        /// <param name="caption">Caption of the window</param>
        public void DrawToleranceWindow(short selectedWindowIndex,
                                        bool showWindow,
                                        float lowerFrequency,
                                        double upperLimitValue,
                                        float upperFrequency,
                                        double lowerLimitValue,
                                        string caption)
        {
            short leftFFTLineNo = 0;
            short rightFFTLineNo = 0;
            short leftPixel = 0;
            short topLimitLevel = 0;
            short rightPixel = 0;
            short bottomLimitLevel = 0;

            leftFFTLineNo = this.fftXAxis.GetFFTLineNoFromFrequency(lowerFrequency);
            rightFFTLineNo = this.fftXAxis.GetFFTLineNoFromFrequency(upperFrequency);

            //Check if there is any fftline inbetween the selcted frequency.
            if (leftFFTLineNo != rightFFTLineNo)
            {
                //Verify whether the lineNumber is within the display limit
                if (leftFFTLineNo <= 0)
                {
                    leftFFTLineNo = 0;
                    leftPixel = 0;
                }
                else
                {
                    leftPixel = fftXAxis.GetPixel(leftFFTLineNo);
                }

                // A right line of 0 or less is treated as the right edge: line 6401 at pixel 199,
                // the last of the 200 pixels.
                if (rightFFTLineNo <= 0)
                {
                    rightFFTLineNo = 6401;
                    rightPixel = 199;
                }
                else
                {
                    rightPixel = fftXAxis.GetPixel(rightFFTLineNo);
                }
            }
            else
            {
                leftPixel = fftXAxis.GetPixel(leftFFTLineNo);
                rightPixel = fftXAxis.GetPixel(rightFFTLineNo);
            }

            // These property setters compute lowerLimitLevel and upperLimitLevel as a side effect,
            // so they must run before the two levels are read below.
            this.LowerLimitValue = lowerLimitValue;
            this.UpperLimitValue = upperLimitValue;

            topLimitLevel = this.upperLimitLevel;
            bottomLimitLevel = this.lowerLimitLevel;

            this.toleranceWindows[selectedWindowIndex].Caption = caption;
            // The slot stores the raw limit values and frequencies, not the pixel positions, so
            // UpdateToleranceWindows can recompute the pixels after any scale change.
            this.toleranceWindows[selectedWindowIndex].BottomLimitLevel = lowerLimitValue;
            this.toleranceWindows[selectedWindowIndex].TopLimitLevel = upperLimitValue;
            this.toleranceWindows[selectedWindowIndex].LeftFrequency = lowerFrequency;
            this.toleranceWindows[selectedWindowIndex].RightFrequency = upperFrequency;
            this.toleranceWindows[selectedWindowIndex].ShowWindow = showWindow;
            this.fftSpectrum.DrawToleranceWindow(selectedWindowIndex, showWindow, leftPixel, topLimitLevel, rightPixel, bottomLimitLevel, caption);
        }

        /// <summary>
        /// The value of the x-axis to the logrithmic or linear depending upon the
        /// property set.
        /// </summary>
        public bool IsXaxisLogScale
        {
            get { return isXaxisLogScale; }
            set
            {
                // LogText is set on the X axis before the scale flag so that it is already in
                // place when the axis switches mode.
                this.fftXAxis.LogText = this.logText;
                this.isXaxisLogScale = value;
                this.fftXAxis.IsFFTXaxisLogScale = value;
            }
        }

        /// <summary>
        /// Indicates the preweighting filter to show the psophometric graph.
        /// </summary>
        public short PreWeighting
        {
            get { return preWeighting; }

            set
            {
                preWeighting = value;
            }
        }

        /// <summary>
        /// Gets the Frequency from the specified Pixel
        /// </summary>
        public float GetFrequencyFromPixel(short position)
        {
            short fftLineNo = 0;
            float frequency = 0;
            fftLineNo = fftXAxis.GetFFTLineNoFromPixel(position);
            frequency = fftXAxis.GetFrequency(fftLineNo);
            return frequency;
        }

        /// <summary>
        /// Gets the value based on the position.
        /// </summary>
        /// <param name="position">position</param>
        /// <param name="isLowerLimit">to indicate lower or upper limit.</param>
        /// <returns>position based limit value.</returns>
        public double GetValueFromPosition(short position, bool isLowerLimit)
        {
            // In linear or dB mode the position maps straight to a value. Only the remaining scale
            // needs the ×100 and ConvertDBtoEngg conversion back to engineering units.
            if (IsScaleLinear || YaxisInDb)
            {
                return this.fftYAxis.PositionToValue(position);
            }

            double[] localValues = new double[1];
            if (isLowerLimit)
            {
                this.lowerLimitValue = this.fftYAxis.PositionToValue(position);
                // The position value is multiplied by 100 before conversion, matching the ×100
                // applied in the limit setters.
                localValues[0] = this.lowerLimitValue * 100; //this value is sent to get the actual
                //value according to the scaling.
                ConvertValuesArgs convertValuesArgEvent = new ConvertValuesArgs(localValues);
                this.ConvertDBtoEngg(this, convertValuesArgEvent);
                // ConvertDBtoEngg writes its result back into localValues[0]; that result becomes
                // the stored limit and is returned.
                this.lowerLimitValue = localValues[0];
                return this.lowerLimitValue;
            }
            this.upperLimitValue = this.fftYAxis.PositionToValue(position);
            localValues[0] = this.upperLimitValue * 100;
            ConvertValuesArgs convertLimitValuesArgEvent = new ConvertValuesArgs(localValues);
            this.ConvertDBtoEngg(this, convertLimitValuesArgEvent);
            this.upperLimitValue = localValues[0];
            return this.upperLimitValue;
        }

        /// <summary>
        /// Handles Expand Event.
        /// </summary>
        /// <param name="dragStartX">Start point.</param>
        /// <param name="dragEndX">End point.</param>
        public void OnExpand(short dragStartX, short dragEndX)
        {
           // The lock serialises zoom changes on this control with OnCompress.
           lock (this)
             {
                //To update the Graphs correctly at the end points.
                if (this.fftXAxis.IsExpanded &&
                    this.fftXAxis.MinDisplayFFTLineNumber > 0)
                {
                    this.fftXAxis.MinDisplayFFTLineNumber--;
                }
                this.fftXAxis.Expand(dragStartX, dragEndX);
             }
        }

        public void XaxisLog(string selectedAction)
        {
            //Call the backend objects to convert into log or linear
            // based on the selected action
            if (selectedAction == "Log X axis")
            {
                this.IsXaxisLogScale = true;
            }
            else
            {
                this.IsXaxisLogScale = false;
            }

            for (int graphNumber = 0; graphNumber < graphs; graphNumber++)
            {
                SetSpectrumValue((double[])fftValues[graphNumber], (short[])fftRawValues[graphNumber], graphNumber);
            }

            this.DrawCursor();

            // With tone assessment shown, the tone buckets, tone lines and critical band are
            // recomputed, because their pixel positions depend on the X scale.
            if (this.ShowTonesAndCursor && this.isToneAssessmentOn && this.selectedCursor == this.toneCursor)
            {
                this.FindToneBucket(toneLines, this.toneCursor.toneCount);
                this.DrawTones(this.toneCursor.toneCount);
                this.DrawCriticalBand(this.criticalStartFreq, this.criticalEndFreq, this.maskingNoiseLevel);
            }

            // Update the tolerance windows.
            this.UpdateToleranceWindows();
        }

        /// <summary>
        /// Handles Compress Event.
        /// </summary>
        public void OnCompress(string action)
        {
            lock (this)
            {
                //To update the Graphs correctly at the end points.
                if (this.fftXAxis.IsExpanded &&
                    this.fftXAxis.MinDisplayFFTLineNumber > 0)
                {
                    this.fftXAxis.MinDisplayFFTLineNumber--;
                }
                this.fftXAxis.Compress(action);
            }
        }

        /// <summary>
        /// Event called while doing the Expand/Compress Operation in the xaxis
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void SetValuesOnExpandCompress(object sender, System.EventArgs e)
        {
            bool updatedLine = false;
            // The general X-axis update runs first, so the graphs and the expand buttons already
            // match the new range before the cursors are handled.
            this.SetValuesOnXAxisOperations(this, null);

            //Set the display resolution for the fftspectrum
            fftSpectrum.DisplayResolution = fftXAxis.DisplayResolution;
            cursorProperties.DisplayResolution = fftXAxis.DisplayResolution;

            // A null event argument means the cursors are not touched at all.
            if (e != null)
            {
                if (((ExpandCompressArgs)e).GetOperation() == "Expand")
                {
                    //If mainCursorfftLine is less than startOffFFT
                    if (cursorProperties.MainCursorFFTLineNo < fftXAxis.MinDisplayFFTLineNumber)
                    {
                        updatedLine = true;
                    }
                    else if (cursorProperties.MainCursorFFTLineNo >= fftXAxis.MaxDisplayFFTLineNumber)
                    {
                        updatedLine = true;
                    }

                    if (!isMainCursorSelected)
                    {
                        //If selectedCursorfftLine is less than startOffFFT
                        if ((selectedCursor.CurrentCursorFFTLineNo < fftXAxis.MinDisplayFFTLineNumber
                           ||
                            selectedCursor.CurrentCursorFFTLineNo > fftXAxis.MaxDisplayFFTLineNumber
                           ||
                            updatedLine))
                        {
                            // An auxiliary cursor that leaves the view is re-initialised on the
                            // current values; the tone cursor is never re-initialised here.
                            if (selectedCursor != toneCursor)
                            {
                                selectedCursor.Initialize(fftValues);
                            }
                        }
                    }
                    if (selectedCursor == toneCursor)
                    {
                        UpdateToneCursorReadOut();
                    }
                    else
                    {
                        UpdateAuxCursorReadOut();
                        UpdateAuxParameterLabel();
                    }
                    UpdateCursor();
                    return;
                }
                // Any operation other than "Expand" only redraws the cursor.
                this.DrawCursor();
            }
        }


        private void SetValuesOnXAxisOperations(object sender, System.EventArgs e)
        {
            byte minFFTLine = 0;
            // The first usable line is 1 when the range starts at 0 Hz, and 0 otherwise; it is
            // used to decide whether the left end is reached.
            if (fftXAxis.MinDisplayFrequency == 0)
            {
                minFFTLine = 1;
            }

            this.UpdateToleranceWindows();
            // handle the expand buttons.
            if((minFFTLine == fftXAxis.MinDisplayFFTLineNumber) && (TotalNoOfFFTLines == fftXAxis.MaxDisplayFFTLineNumber))
            {
                this.expandLeft.Visible = false;
                this.expandRight.Visible = false;

                // No need to update, when the span is maximum.
            }
            else if(minFFTLine == fftXAxis.MinDisplayFFTLineNumber)
            {
                this.expandLeft.Visible = false;
                this.expandRight.Visible = true;
            }
            else if(TotalNoOfFFTLines == fftXAxis.MaxDisplayFFTLineNumber)
            {
                this.expandLeft.Visible = true;
                this.expandRight.Visible = false;
            }
            else
            {
                // both expand buttons are visible.
                this.expandLeft.Visible = true;
                this.expandRight.Visible = true;
            }

            // The logarithmic values are recomputed before re-plotting, so the graphs use the new
            // range.
            this.fftXAxis.GetLogarithmicValues();

            for (byte index = 0; index < graphs; index++)
            {
                SetSpectrumValue((double[])fftValues[index], (short[])fftRawValues[index], index);
            }

            // Tone buckets are recomputed whenever tones exist; the tones themselves are drawn
            // only while tone assessment is shown with the tone cursor.
            if (this.toneCursor.toneCount > 0)
            {
                this.FindToneBucket(this.toneLines, this.toneCursor.toneCount);
                if (this.ShowTonesAndCursor &&
                    this.isToneAssessmentOn &&
                    this.selectedCursor == this.toneCursor)
                {
                    this.fftSpectrum.DrawTones(this.tonePixelPosition, this.toneCursor.toneCount, true);
                    this.DrawCursor();
                    this.DrawCriticalBand(this.criticalStartFreq, this.criticalEndFreq, this.maskingNoiseLevel);
                }

            }

            // The baseband offset is 1 only when the view starts at XMinValue and that value is
            // not zero.
            if (fftXAxis.MinDisplayFrequency == this.XMinValue && this.XMinValue != 0)
            {
                cursorProperties.BasebandOffset = 1;
            }
            else
            {
                cursorProperties.BasebandOffset = 0;
            }
        }

        /// <summary>
        ///   modifiedArray should contain the values clipped between 0 & max range [6400 fftlines or 6401 fftlines without baseBand]
        /// </summary>
        public void SetSpectrumValue(double[] newValues, short[] newRawValues, int graph)
        {

            // The arrays are stored even for a graph that is switched off, so it can be re-plotted
            // later from the same data.
            this.fftValues[graph] = newValues;
            this.fftRawValues[graph] = newRawValues;
            if (!isGraphOff[graph])
            {

                //Convert the Fft Lines into Pixel and call this.YaxisOperations() with the resources
                if (this.IsScaleLinear)
                {

                    this.fftXAxis.LinesToPixels(newValues, (double[])this.fftPixelValues[graph]);
                    //convert the 'n' number of pixel values to [0 - fftYAxis.NumberOfPixels]
                    this.fftYAxis.ValuesToPositions((double[])this.fftPixelValues[graph], (short[])this.fftPositions[graph]);
                }
                else
                {

                    // The event argument wraps the pixel buffer itself, so the conversion works in
                    // place on the values that LinesToPixels writes.
                    ConvertValuesArgs convertValuesEvent = new ConvertValuesArgs((double[])this.fftPixelValues[graph]);
                    this.fftXAxis.LinesToPixels(newValues, (double[])this.fftPixelValues[graph]);
                    // A first value of -32768 marks a reset graph, see ResetSpectrumValues, and
                    // such a graph skips the display conversion.
                    if (newValues[0] != -32768d)
                    {
                        this.ConvertSpecDisplay(this, convertValuesEvent);
                    }

                    //convert the 'n' number of pixel values to [0 - fftYAxis.NumberOfPixels]
                    this.fftYAxis.ValuesToPositions((double[])this.fftPixelValues[graph], (short[])this.fftPositions[graph]);
                }


                fftSpectrum.SetGraph((short[])this.fftPositions[graph], (byte)graph);
                // Readouts are skipped during continuous key movement. With the tone cursor
                // selected, only the main labels or the graph readout are updated.
                if (!selectedCursor.IsContinuousKeyPressed && selectedCursor != toneCursor)
                {

                    //Update the text for the 3 labels - cursor, frequency, value
                    if (isMainCursorSelected)
                    {
                        // Returning early here skips the auxiliary and tone readouts when the main
                        // cursor is selected.
                        this.UpdateCursorLabels();
                        return;
                    }
                    this.UpdateGraphReadOut(0);

                    //Update the text for the 3 auxcursor labels - cursor, frequency, value
                    //Update the parameter text label
                    this.UpdateAuxCursorReadOut();
                    this.UpdateAuxParameterLabel();
                    this.UpdateToneCursorReadOut();
                }
                else
                {
                    if (selectedCursor == toneCursor)
                    {
                        if (isMainCursorSelected)
                        {
                            this.UpdateCursorLabels();
                            return;
                        }

                        //Update the text for the 3 auxcursor labels - cursor, frequency, value
                        this.UpdateGraphReadOut(0);
                        if (!this.isToneAssessmentOn && !showTonesAndCursor)
                        {
                            this.ResetToneLabels();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the graph values on all the components
        /// </summary>
        /// <param name="graph">The graph to reset the values for</param>
        public void ResetGraph(int graph)
        {
            this.ResetSpectrumValues(graph);
            this.ResetLabels(graph);
        }

        /// <summary>
        /// Resets specific lables
        /// </summary>
        /// <param name="graph">The graph to reset values for</param>
        private void ResetLabels(int graph)
        {
            ((CppLabel)valueLabels[graph]).Text = "- - - ";
            ((CppLabel)totalLabels[graph]).Text = "- - - ";
        }

        /// <summary>
        /// Resets specific spectrum values
        /// </summary>
        /// <param name="graph">The graph to reset values for</param>
        public void ResetSpectrumValues(int graph)
        {
            // Positions of 32767 are outside any valid pixel range, so the chart draws nothing for
            // the reset graph.
            short[] tempPositions = new short[fftXAxis.NoOfPixels];
            // 6401 is the full FFT line buffer size for each graph; -32768 marks every value as
            // empty.
            double[] tempValues = new double[maxNoOfLines];
            short[] tempRawValues = new short[maxNoOfLines];
            double[] tempPixelValues = new double[fftXAxis.NoOfPixels];

            //Fill the position with an x out of range
            for (int index = 0; index < fftXAxis.NoOfPixels; index++)
            {
                tempPositions[index] = 32767;
            }

            //Fill the values with -32768 as they are to be reset
            for (int index = 0; index < maxNoOfLines; index++)
            {
                tempValues[index] = -32768d;
                tempRawValues[index] = -32768;
            }

            //Fill the pixel values with -32768 as they are to be reset
            for (int index = 0; index < fftXAxis.NoOfPixels; index++)
            {
                tempPixelValues[index] = -32768d;
            }

            //Reset the cursorValues
            fftValues[graph] = tempValues;
            fftRawValues[graph] = tempRawValues;
            fftPixelValues[graph] = tempPixelValues;

            //Reset the spectrum
            fftSpectrum.SetGraph(tempPositions, (byte)graph);

            this.UpdateCursorLabels();
            // Tone overlays belong to graph 0, so only resetting graph 0 clears the tones, the
            // critical band and the tone labels.
            if (this.selectedCursor == this.toneCursor && graph == 0)
            {
                ResetTonesDrawing();
                this.ResetCriticalBand();
                this.ResetToneLabels();
            }
        }

        /// <summary>
        /// To clear all the tone lines drawing for the current graph
        /// </summary>
        private void ResetTonesDrawing()
        {
            if (this.toneCursor.toneCount > 0)
            {
                // An all-zero pixel array is passed with the draw flag false to erase the tone
                // lines that are currently drawn.
                short[] tempPixelPosition = new short[this.toneCursor.toneCount];
                if (this.selectedCursor == this.toneCursor)
                {
                    this.fftSpectrum.ResetAuxillaryCursor = true;
                    this.fftSpectrum.DrawTones(tempPixelPosition, this.toneCursor.toneCount, false);

                    // Load the Main Cursor
                    this.DrawCursor();
                }
            }
        }

        private void ResetCriticalBand()
        {
            short leftCriticalLeftPixel = 0;
            short criticalLeftPixel = 0;
            short criticalRightPixel = 0;
            // All three pixels are 0, which clears the critical band line.
            this.fftSpectrum.DrawCriticalBandLine(leftCriticalLeftPixel, criticalLeftPixel, criticalRightPixel);//CRITICAL BAND
        }

        private void ResetTones()
        {
            if (this.toneCursor.toneCount > 0 && this.selectedCursor == this.toneCursor)
            {
                this.fftSpectrum.ResetAuxillaryCursor = true;
                this.fftSpectrum.DrawTones(this.tonePixelPosition, this.toneCursor.toneCount, false);
                // reset the critical band.
                this.ResetCriticalBand();

                // Load the Main Cursor
                this.DrawCursor();
            }
        }

        /// <summary>
        /// Makes cursor line inactive
        /// </summary>
        private bool ActiveCursor
        {
            set { this.fftSpectrum.ActiveMainCursor = value; }
        }

        public void UpdateMainCursor(float frequencyValue)
        {
            short fftLineNo = fftXAxis.GetFFTLineNoFromFrequency(frequencyValue);
            this.cursorProperties.MainCursorFFTLineNo = fftLineNo;
            short cursorPixel = fftXAxis.GetPixel(fftLineNo);
            fftSpectrum.DrawCursor(true, cursorPixel);
        }

        public void UpdateCursorOnSetupChange()
        {
            short fftLineNo;
            float cursorValue = cursorFrequency;

            fftLineNo = fftXAxis.GetFFTLineNoFromFrequency(cursorValue);

            // The cursor frequency is clamped to the allowed cursor line range for the new setup.
            if (fftLineNo < this.cursorProperties.MinCursorFFTLineNo)
            {
                fftLineNo = this.cursorProperties.MinCursorFFTLineNo;
            }
            else if (fftLineNo > this.cursorProperties.MaxCursorFFTLineNo)
            {
                fftLineNo = this.cursorProperties.MaxCursorFFTLineNo;
            }

            this.cursorProperties.MainCursorFFTLineNo = fftLineNo;


            //Update the cursor properties variables when the freqresolution changes
            if (this.cursorProperties.FrequencyResolution != 0)
            {
                double tempValue;
                tempValue = (cursorProperties.DeltaDifference * cursorProperties.FrequencyResolution) / fftXAxis.FreqResolution;
                tempValue = System.Math.Round(tempValue);
                this.cursorProperties.DeltaDifference = (short)tempValue;

                tempValue = (cursorProperties.ReferenceDifference * cursorProperties.FrequencyResolution) / fftXAxis.FreqResolution;
                tempValue = System.Math.Round(tempValue);
                this.cursorProperties.ReferenceDifference = (short)tempValue;

                tempValue = (cursorProperties.SymmetricDeltaDifference * cursorProperties.FrequencyResolution) / fftXAxis.FreqResolution;
                tempValue = System.Math.Round(tempValue);
                this.cursorProperties.SymmetricDeltaDifference = (short)tempValue;
            }
            this.cursorProperties.MainHarmonicIndex = 1;
            // The new resolution has to be stored after the rescale above, because the rescale
            // reads the old value.
            cursorProperties.FrequencyResolution = fftXAxis.FreqResolution;
            selectedCursor.Initialize(fftValues);

            // reset the values.
            this.oldToneLineNumber = -1;

            UpdateCursor();
        }

        private void UpdateCursor()
        {
            if (!selectedCursor.IsContinuousKeyPressed)
            {
                UpdateCursorLabels();
                if (this.symmetricDeltaCursor == selectedCursor ||
                    this.deltaCursor == selectedCursor)
                {
                    UpdateAuxCursorReadOut();
                }
                this.ToneGenerator();
            }

            DrawCursor();
        }

        private void UpdateCursorOnSoftKey()
        {
            if (!selectedCursor.IsContinuousKeyPressed)
            {
                UpdateAuxCursorReadOut();
                UpdateAuxParameterLabel();
            }

            DrawCursor();
        }

        private void UpdateToneCursorOnSoftKey()
        {
            if (isToneAssessmentOn && ShowTonesAndCursor)
            {
                if (!selectedCursor.IsContinuousKeyPressed)
                {
                    UpdateToneCursorReadOut();
                }

                DrawCursor();

                if (this.criticalStartFreq != null && this.criticalEndFreq != null && this.maskingNoiseLevel != null &&
                    this.selectedCursor == this.toneCursor)
                {
                    this.DrawCriticalBand(this.criticalStartFreq, this.criticalEndFreq, this.maskingNoiseLevel);
                }
            }
        }

        public void DrawCursor()
        {
            short pixel = 0;

            if (selectedCursor == harmonicCursor)
            {
                // MainHarmonicIndex counts from 1, so 1 is subtracted to index the harmonic line
                // array.
                pixel = fftXAxis.GetPixel(cursorProperties.HarmonicCursorFFTLineNo[cursorProperties.MainHarmonicIndex - 1]);
            }
            else
            {
                pixel = fftXAxis.GetPixel(cursorProperties.MainCursorFFTLineNo);
            }

            // only the main cursor is loaded in one chart.
            if (this.fftSpectrum.MainCursor != pixel)
            {
                fftSpectrum.DrawCursor(true, pixel);
            }

            if (!isMainCursorSelected && selectedCursor != toneCursor)
            {
                short[] cursorFFTLineNos = selectedCursor.CursorFFTLineNos;
                int[] tempCursor = fftSpectrum.AuxillaryCursor;
                // There are 10 auxiliary cursor slots; unused ones stay at -1. This assumes the
                // cursor has at most 10 lines.
                short[] currentCursorPixel = new short[10];
                short index;

                for (index = 0; index < 10; index++)
                {
                    currentCursorPixel[index] = -1;
                }

                //Follow the cursor
                bool lineChanged = false;
                for (short i = 0; i < cursorFFTLineNos.Length; i++)
                {
                    currentCursorPixel[i] = fftXAxis.GetPixel(cursorFFTLineNos[i]);

                    if (tempCursor[i] != currentCursorPixel[i])
                    {
                        lineChanged = true;
                    }
                }

                if (lineChanged)
                {
                    // A single-line auxiliary cursor is drawn as one line; cursors with more lines
                    // are drawn from the pixel array.
                    if (1 == cursorFFTLineNos.Length)
                    {
                        fftSpectrum.DrawCursor(false, currentCursorPixel[0]);
                    }
                    else
                    {
                        fftSpectrum.DrawCursor(currentCursorPixel);
                    }
                }
            }
            else if (selectedCursor == toneCursor)
            {
                short[] cursorFFTLineNos = selectedCursor.CursorFFTLineNos;
                // The tone cursor line is drawn only while tone assessment is shown and at least
                // one tone exists.
                if (this.isToneAssessmentOn && this.ShowTonesAndCursor && toneCursor.toneCount > 0)
                {
                    fftSpectrum.DrawCursor(false, fftXAxis.GetPixel(cursorFFTLineNos[0]));
                }
            }
        }


        /// <summary>
        /// This is the active fft spectrum chart displayed with the help of fft spectrum.
        /// </summary>
        public CppFFTSpectrum FFTSpectrum
        {
            get { return this.fftSpectrum; }
        }


        /// <summary>
        ///gets the cursor selection label text.
        /// </summary>
        public string CursorSelectionLabelText
        {
            get { return this.CursorLabel.Text; }
        }

        public CppFFTXAxis FFTXaxis
        {
            get { return fftXAxis; }
        }

        public CppFFTYAxis FFTYaxis
        {
            get { return fftYAxis; }
        }

        public CppLabel GetCursorSelectionLabel()
        {
            return this.CursorLabel;
        }

        public bool IsMainCursorSelected
        {
            get { return this.isMainCursorSelected; }
        }

        /// <summary>
        /// Gets the tone cursor selection status.
        /// </summary>
        public bool IsToneCursorSelected
        {
            get { return this.isToneCursorSelected; }
        }


        /// <summary>
        /// Gets the lablel for a specified graph number
        /// </summary>
        /// <param name="graph">Graph number</param>
        /// <returns>label</returns>
        public CppLabel GetGraphLabel(int graph)
        {
            return (CppLabel)this.graphLabels[graph];
        }

        /// <summary>
        /// Displays lable readouts for the selected auxilary cursor.
        /// </summary>
        private void EnableAuxilaryCursor(bool isAuxCursor, bool isToneCursor)
        {
            // Selecting an auxiliary cursor hides graph 1's readout labels, because the auxiliary
            // readouts take their place.
            isMainCursorSelected = !isAuxCursor;

            ((CppLabel)graphLabels[1]).Visible = isMainCursorSelected;
            ((CppLabel)valueLabels[1]).Visible = isMainCursorSelected;
            ((CppLabel)frequencyLabels[1]).Visible = isMainCursorSelected;
            ((CppLabel)totalLabels[1]).Visible = isMainCursorSelected;
            auxHarmonicIndexLabel.Visible = false;

            if (!isToneCursor)
            {
                auxCursorLabel.Visible = isAuxCursor;
                auxCursorFrequencyLabel.Visible = isAuxCursor;
                auxCursorValueLabel.Visible = isAuxCursor;
                auxCursorParameterLabel.Visible = isAuxCursor;
                auxCursorParameterTitleLabel.Visible = isAuxCursor;

                toneNameLabel.Visible = false;
                toneCursorFreqLabel.Visible = false;
                toneParamsLabel.Visible = false;
                toneParamValueLabel.Visible = false;

                this.fftSpectrum.ResetAuxillaryCursor = isMainCursorSelected;
            }
            else
            {
                // The auxiliary cursor drawing is kept only when tone assessment is shown;
                // otherwise it is reset.
                if (this.IsToneAssessmentOn && this.ShowTonesAndCursor)
                {
                    fftSpectrum.ResetAuxillaryCursor = false;
                }
                else
                {
                    fftSpectrum.ResetAuxillaryCursor = true;
                }

                auxCursorLabel.Visible = false;
                auxCursorFrequencyLabel.Visible = false;
                auxCursorValueLabel.Visible = false;
                auxCursorParameterLabel.Visible = false;
                auxCursorParameterTitleLabel.Visible = false;

                this.toneNameLabel.Visible = isAuxCursor;
                this.toneCursorFreqLabel.Visible = isAuxCursor;
                this.toneParamsLabel.Visible = isAuxCursor;
                this.toneParamValueLabel.Visible = isAuxCursor;
            }
        }

        private void SetToneCursor()
        {
            // This does the same label switching as EnableAuxilaryCursor(true, true), and also
            // makes the tone cursor the selected one.
            this.isMainCursorSelected = false;

            ((CppLabel)graphLabels[1]).Visible = isMainCursorSelected;
            ((CppLabel)valueLabels[1]).Visible = isMainCursorSelected;
            ((CppLabel)frequencyLabels[1]).Visible = isMainCursorSelected;
            ((CppLabel)totalLabels[1]).Visible = isMainCursorSelected;
            auxHarmonicIndexLabel.Visible = false;

            auxCursorLabel.Visible = false;
            auxCursorFrequencyLabel.Visible = false;
            auxCursorValueLabel.Visible = false;
            auxCursorParameterLabel.Visible = false;
            auxCursorParameterTitleLabel.Visible = false;

            this.toneNameLabel.Visible = true;
            this.toneCursorFreqLabel.Visible = true;
            this.toneParamsLabel.Visible = true;
            this.toneParamValueLabel.Visible = true;

            this.selectedCursor = this.toneCursor;
            this.selectedCursorName = "Tone";
            ((CppButton)signatureLabels[1]).Visible = false;

            this.isToneCursorSelected = true;

            // The tone cursor is initialised without spectrum values, unlike the other cursors,
            // which receive fftValues.
            this.selectedCursor.Initialize();

            this.UpdateToneCursorOnSoftKey();

        }
    }
}
