/*
 * Part of the FFT spectrum view: Enter-key and label-click handlers, tone data display and tone
 * navigation, and the properties that pass appearance, layout and settings on to child controls.
 * Tone data enters through ShowToneData, which caches the per-tone arrays. It maps each tone
 * frequency to an FFT line on the X axis, and FindToneBucket maps those lines to pixels.
 * fftSpectrum draws the tones, the tone cursor and the critical band only while the tone cursor is
 * the selected cursor. SetMainAtTone and ToneGenerator read these cached tone lines and the main
 * cursor line held in cursorProperties. MostPromToneIndex should be set before ShowToneData, and
 * IsAccSelected before SpectrumDisplayText, because each reads the other's value.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;
using PRIROLOR.Platform.Utility;

#endregion



namespace PRIROLOR.BasicEnv.Presentation
{
    public partial class CppFFTSpectrumView:CppCompositeControl,ILocalizable
    {
        /// <summary>
        /// Finishes an Enter press on the previous-image button, which previousImage_KeyDown
        /// started by setting IsSoftKeyDown.
        /// </summary>
        private void previousImage_KeyUp(object sender, KeyEventArgs e)
        {
            // KeyData includes modifiers, so Shift+Enter or Ctrl+Enter does not match and is
            // ignored.
            if (e.KeyData == Keys.Enter)
            {
                // The readouts are refreshed only when KeyDown saw the press first; a KeyUp with
                // no matching KeyDown skips them.
                if (selectedCursor.IsSoftKeyDown)
                {
                    // The auxiliary readout and parameter label belong only to the auxiliary
                    // cursor, so they are skipped while the main cursor is selected.
                    if (!IsMainCursorSelected)
                    {
                        UpdateAuxCursorReadOut();
                        UpdateAuxParameterLabel();
                       
                    }
                    // Cursor labels are refreshed for both the main and the auxiliary cursor.
                    UpdateCursorLabels();
                }
              
                // This runs on every Enter release, even without a matching KeyDown, and the flag
                // is cleared only afterwards. ToneGenerator still raises nothing unless the main
                // cursor line has changed.
                ToneGenerator();
                selectedCursor.IsSoftKeyDown = false;
            }

        }
        /// <summary>
        /// Marks the start of an Enter press so that KeyUp knows to refresh the readouts.
        /// </summary>
        private void previousImage_KeyDown(object sender, KeyEventArgs e)
        {
            // The flag check makes auto-repeated KeyDown events while Enter is held leave the
            // state unchanged; it is set once per press.
            if ((e.KeyData == Keys.Enter) && (!selectedCursor.IsSoftKeyDown))
            {
                selectedCursor.IsSoftKeyDown = true;
            }

        }
        /// <summary>
        /// On lost active the label is deactivated
        /// </summary>
        private void spectrumDisplay_LostActive(object sender, EventArgs e)
        {
            // Only the display label's active flag is cleared; focus and the active element
            // elsewhere are left as they are.
            spectrumDisplay.IsActive = false;
        }

        /// <summary>
        /// Handles the click of the frequency label below of the fftXaxis
        /// </summary>
        private void fftXAxis_Click(object sender, EventArgs e)
        {
            // The back panel is activated before the axis is made the active element, so the axis
            // is active inside an active panel.
            backPanel.IsActive = true;
            SetActive(fftXAxis);
            fftXAxis.IsActive = true;
            // The click is forwarded with a null EventArgs, so handlers of XaxisClick must not
            // depend on e.
            XaxisClick(fftXAxis, null);
        }
       

        /// <summary>
        /// Raises ToneGeneratorFrequency with the frequency of the main cursor's FFT line, so a
        /// listener can play a tone at the cursor.
        /// </summary>
        private void ToneGenerator()
        {
            // The line number is copied into fields, so the frequency read here is the one
            // compared and sent below.
            mainCursorFFTLineNo = cursorProperties.MainCursorFFTLineNo;
            frequencyValue = fftXAxis.GetFrequency(mainCursorFFTLineNo);
            if ((!Single.IsNaN(frequencyValue)) && (frequencyValue != Single.MinValue) && (ToneGeneratorFrequency != null) && (oldToneLineNumber != mainCursorFFTLineNo))
            {

                EventArgs e = new EventArgs();
                // The last-sent line is recorded before the event is raised. If a handler calls
                // back into ToneGenerator, the same line is then not sent twice.
                oldToneLineNumber = mainCursorFFTLineNo;
                // The frequency itself is passed as the sender argument, and the EventArgs carries
                // no data.
                ToneGeneratorFrequency(frequencyValue, e);
            }
        }

        /// <summary>
        /// Handles the click of the frequency correction label
        /// </summary>
        private void frequencyCorrection_Click(object sender, EventArgs e)
        {
            ((CppLabel)sender).IsActive = true;
            // The label is marked active before the click is forwarded, so the handler sees it
            // already active.
            FrequencyCorrectionLabelClick(sender, e);
        }

        /// <summary>
        /// Handles the click of the scaling type label
        /// </summary>
        
        private void ScalingType_Click(object sender, EventArgs e)
        {
            ((CppLabel)sender).IsActive = true;
            // The label is marked active before the scaling click is forwarded.
            ScalingTypeClick(sender, e);
        }

        /// <summary>
        /// Handles the click of the post weighting label
        /// </summary>
        private void PostWeighing_Click(object sender, EventArgs e)
        {
            ((CppLabel)sender).IsActive = true;
            // The label is marked active before the post-weighting click is forwarded.
            PostWeighingClick(sender, e);
        }
        /// <summary>
        /// Handles the click of the spectrumDisplay label
        /// </summary>
        private void spectrumDisplay_Click(object sender, EventArgs e)
        {
            ((CppLabel)sender).IsActive = true;
            // The label is marked active before the spectrum display click is forwarded.
            SpectrumDisplayLabelClick(sender, e);
        }

        /// <summary>
        /// Sets the tone frequencies, tone lines and tone pixel positions
        /// </summary>
        public void ShowToneData(short toneCount, float[] toneFrequencies, float[] toneLevels, float[] toneAudibilitys, float[] maskingNoiseLevels, float[] criticalStartBandFrequencys, float[] criticalEndBandFrequencys,float toneAdj)
        {
            // Every cached tone array is reallocated to toneCount entries, which replaces the
            // previous tone set. All the input arrays must have at least toneCount entries, and
            // toneCount must not be negative.
            toneLines = new short[toneCount];
            toneAdjustment = toneAdj;
            toneFreq = new float[toneCount];
            toneLevel = new float[toneCount];
            toneAudibility = new float[toneCount];
            maskingNoiseLevel = new float[toneCount];
            criticalStartFreq = new float[toneCount];
            criticalEndFreq = new float[toneCount];
            // The tone cursor gets its own array filled with the same line numbers as toneLines,
            // so it does not share the view's array.
            toneCursor.toneLines = new short[toneCount];
            toneCursor.toneCount = toneCount;
            for (int count = 0; count < toneCount; count++)
            {
                // Tone frequencies are converted to FFT line numbers on the X axis. SetMainAtTone
                // scans these lines in order and expects them in ascending order.
                toneLines[count] = fftXAxis.GetFFTLineNoFromFrequency(toneFrequencies[count]);
                toneCursor.toneLines[count] = toneLines[count];
                toneFreq[count] =toneFrequencies[count];
                toneLevel[count] = toneLevels[count];
                toneAudibility[count] = toneAudibilitys[count];
                maskingNoiseLevel[count] = maskingNoiseLevels[count];
                criticalStartFreq[count] = criticalStartBandFrequencys[count];
                criticalEndFreq[count] = criticalEndBandFrequencys[count];
            }
            // The tone cursor starts on the most prominent tone, so MostPromToneIndex must already
            // hold the index for this tone set.
            toneCursor.CurrentCursorFFTLineIndex = (short)mostPromToneIndex;
            // Pixel positions are cached here for DrawTones. They depend on the current X-axis
            // scroll and expansion.
            FindToneBucket(toneLines, toneCount);
            // Setting this to true only redraws the cursor when the tone cursor is selected. The
            // tones themselves are drawn just below.
            ShowTonesAndCursor = true;
            // Tones, the tone cursor and the critical band are drawn only while the tone cursor is
            // the selected cursor; otherwise the data is just cached.
            if(selectedCursor == toneCursor)
            {
                DrawTones(toneCount);
                SetToneCursor();
                // The critical band is drawn for the tone at the tone cursor's current index,
                // which was just set to the most prominent tone.
                DrawCriticalBand(criticalStartFreq, criticalEndFreq, maskingNoiseLevel);
            }
           

        }

        

        /// <summary>
        /// By using the "direction"field, moves the main cursor to the next or previous tone
        /// </summary>
        /// <param name="direction">Next: Right or Previous: Left</param>
        public void SetMainAtTone(string direction)
        {
            /*Find the first tone line which is greater than the main cursor position*/
            int index = 0;
            // With no tones, the main cursor does not move and neither the scroll nor UpdateCursor
            // runs.
            if (toneCursor.toneCount > 0)
            {
                // Linear scan for the first tone line strictly above the main cursor; index ends
                // at toneLines.Length when no tone lies above. Example: lines {10, 20, 30} and
                // cursor at 20 give index 2.
                for (; (index < toneLines.Length) && (cursorProperties.MainCursorFFTLineNo >= toneLines[index]); index++) ;
                // Direction is compared as an exact string; any value other than "Right" or "Left"
                // moves nothing but still runs the scroll check and UpdateCursor.
                if (direction == "Right")
                {
                    // Steps back to the last tone at or below the cursor. The first test below is
                    // then true only when the cursor lies before the first tone.
                    if (index > 0)
                    {
                        index--;
                    }
                    // Example: lines {10, 20, 30} with the cursor at 5 give index 0, so the cursor
                    // jumps to 10.
                    if (cursorProperties.MainCursorFFTLineNo < toneLines[index])
                    {
                        cursorProperties.MainCursorFFTLineNo = toneLines[index];
                    }
                    else if ((cursorProperties.MainCursorFFTLineNo >= toneLines[index]) && (index != toneLines.Length - 1))
                    {
                        cursorProperties.MainCursorFFTLineNo = toneLines[index + 1];
                    }
                }
                else if (direction == "Left")
                {
                    // Index 0 means no tone lies at or below the cursor, so moving left does
                    // nothing.
                    if (index > 0)
                    {
                        // If the cursor sits exactly on a tone, that tone is skipped so the cursor
                        // moves to the one before it. Example: lines {10, 20, 30} with the cursor
                        // at 20 move it to 10, while the cursor at 25 moves it to 20.
                        if (cursorProperties.MainCursorFFTLineNo==toneLines[index-1])
                        {
                            index--;
                        }
                        // Checked again because skipping the current tone can leave index at 0
                        // (cursor on the first tone), which leaves no tone to the left.
                        if (index > 0)
                        {
                            cursorProperties.MainCursorFFTLineNo = toneLines[index - 1];
                        }
                    }
                }
                // The axis is scrolled only when the new cursor line lies outside the visible
                // range, as CheckForScroll reports.
                if (CheckForScroll())
                {
                    fftXAxis.PerformScrolling(cursorProperties.MainCursorFFTLineNo);
                }
                // Redraws the cursor at its new line after any scrolling, so it is placed against
                // the final axis position.
                UpdateCursor();
            }
        }

        /// <summary>
        /// Calculates the tone frequency pixel positions and calls a method to draw the tones
        /// </summary>
        private void DrawTones(int toneCount)
        {
            //Scrolls to the tone cursor position
            if (ShowTonesAndCursor && IsToneAssessmentOn)
            {
                // The tone cursor is scrolled into view only when there are tones, the axis is
                // expanded and the cursor lies outside it.
                if (toneCursor.toneCount != 0)
                {
                    if (fftXAxis.IsExpanded && CheckForScrollForToneCursor())
                    {
                        fftXAxis.PerformScrolling(cursorProperties.ToneCursorFFTLineNo);
                        // Pixel positions are computed again because scrolling changed the mapping
                        // from FFT line to pixel; the positions cached before the scroll would be
                        // off.
                        FindToneBucket(toneLines, toneCursor.toneCount);
                    }
                }
            }
            
            // Draws from the pixel positions cached by FindToneBucket, which are computed again
            // above when the axis scrolls to the tone cursor. All tones are kept, also when
            // toneCount is 0.
            fftSpectrum.DrawTones(tonePixelPosition, toneCount,true);
            // The cursor is drawn after the tones so that it is painted over them.
            DrawCursor();
        }

        
        /// <summary>
        /// Draws the critical band of the tone at the tone cursor's index as a horizontal line. Its
        /// start and end frequencies become pixels on the X axis, and the masking noise level
        /// becomes a pixel on the Y axis.
        /// </summary>
        private void DrawCriticalBand(float[] criticalStartFreq, float[] criticalEndFreq, float[] maskingNoiseLevel)
        {
            // All three arrays are read at the tone cursor's current index, so that index must be
            // within the tone count last passed to ShowToneData.
            float criticalStartFrequency =(float)criticalStartFreq[(int)toneCursor.CurrentCursorFFTLineIndex];
            // Frequencies go through FFT line numbers first because GetPixel works on lines, not
            // on frequencies.
            short criticalStartFFTLineNo = fftXAxis.GetFFTLineNoFromFrequency(criticalStartFrequency);
            short criticalStartPixel = fftXAxis.GetPixel(criticalStartFFTLineNo);
            float criticalEndFrequency = (float)criticalEndFreq[(int)toneCursor.CurrentCursorFFTLineIndex];
            short criticalEndFFTLineNo = fftXAxis.GetFFTLineNoFromFrequency(criticalEndFrequency);
            short criticalEndPixel = fftXAxis.GetPixel(criticalEndFFTLineNo);
            double maskingNoiseLevelValue = maskingNoiseLevel[(int)toneCursor.CurrentCursorFFTLineIndex];
            short maskingNoiseLevelPixel;
            // ValuesToPositions works on arrays, so the single level is wrapped in one-element
            // arrays and the pixel is read back from index 0.
            short[] minimumBuckets = new short[1];
            double[] values = new double[1];
            values[0] = maskingNoiseLevelValue;
            fftYAxis.ValuesToPositions(values, minimumBuckets);
            maskingNoiseLevelPixel = minimumBuckets[0];
            fftSpectrum.DrawCriticalBandLine(criticalStartPixel, criticalEndPixel, maskingNoiseLevelPixel);
        }

        /// <summary>
        /// Finds the pixels corresponding to the tone lines
        /// </summary>
        /// <param name="lines">FFTLineNo array containing all the tone lines numbers</param>
        /// <param name="toneCount">No. of tones</param>
        private void FindToneBucket(short[] lines, short toneCount)
        {
            // A new array of toneCount entries replaces the old cache. lines must have at least
            // toneCount entries; a count of 0 gives an empty array.
            tonePixelPosition = new short[toneCount];
            for (int count = 0; count < toneCount; count++)
            {
                // Each pixel depends on the X axis's current expansion and scroll, so this must
                // run again after either changes.
                tonePixelPosition[count] = fftXAxis.GetPixel(lines[count]);
            }
        }

        /// <summary>
        /// Sets the main cursor active
        /// </summary>
        public void ActivateMainCursor()
        {
            // The back panel is activated first and the spectrum is then made the active element,
            // as in the X-axis click handler.
            backPanel.IsActive = true;
            SetActive(fftSpectrum);
        }
       
        /// <summary>
        /// Only stores the flag; no label or drawing is refreshed here.
        /// </summary>
        public bool ISFrequencyCorrectionOn
        {
            get { return isFrequencyCorrectionOn; }
            set { isFrequencyCorrectionOn = value; }
        }
        
        /// <summary>
        /// Sets select acc setting if acc unit is selected
        /// </summary>
        public bool IsAccSelected
        {
            // Read by the SpectrumDisplayText setter to decide whether the display label is
            // visible. Setting it alone does not change visibility.
            get { return isAccSelected; }
            set { isAccSelected = value; }
        }
       
        /// <summary>
        /// Returns a Boolean value whether the window is Hanning
        /// </summary>
        public bool IsHanning
        {
            get { return isHanning; }
            // The flag is mirrored into cursorProperties so that cursor calculations use the same
            // window setting.
            set { isHanning = value; cursorProperties.IsHanning = value; }
        }
      
       
        /// <summary>
        /// Sets the unit according to the localization
        /// </summary>
        public string SpectrumDisplayText
        {
            get { return spectrumDisplay.Text; }
            set
            {
                // The text is given to both the label and the Y axis so that both show the same
                // display type.
                spectrumDisplay.Text = value;
                fftYAxis.SpectrumDisplay = value;
                // Visibility follows IsAccSelected as it is when this setter runs, so
                // IsAccSelected should be set first.
                if (IsAccSelected)
                {
                    spectrumDisplay.Visible = true;
                }
                else
                {
                    spectrumDisplay.Visible = false;
                }
                // Tolerance windows are refreshed after the Y axis has taken the new display
                // setting.
                UpdateToleranceWindows();
            }
        }
      
        /// <summary>
        /// Shows or removes the tones
        /// </summary>
        public bool ShowTonesAndCursor
        {
            get { return showTonesAndCursor; }
            set
            {
                showTonesAndCursor = value;
                // Turning the tones off clears their drawing and labels, then drops the cached
                // tone arrays and zeroes the tone cursor's count. SetMainAtTone and DrawTones then
                // see zero tones.
                if (showTonesAndCursor == false)
                {
                    ResetTones();
                   
                    ResetToneLabels();
                    toneLines = null;
                    toneFreq = null;
                    toneCursor.toneCount = 0;
                    toneCursor.toneLines = null;
                }
                else
                {
                    // Turning the tones on redraws only the cursor, and only when the tone cursor
                    // is selected; the tones are drawn later by ShowToneData or DrawTones.
                    if (selectedCursor == toneCursor)
                    {
                        fftSpectrum.ResetAuxillaryCursor = false;
                        DrawCursor();
                    }
                    
                    /*To avoid screen flicker we should not draw tones here*/
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the total number of FFT lines
        /// </summary>
        public short TotalNoOfFFTLines
        {
            get { return noOfLines; }
            set
            {
                // The axis is compressed first so the new line count is not applied while an
                // expanded view still holds the old range.
                if (fftXAxis.IsExpanded)
                {
                    fftXAxis.Compress("NoExpand");
                }
                noOfLines = value;
                fftXAxis.TotalNoOfFFTLines = noOfLines;
                // Lines per pixel, as a float. Example: 1600 lines over 400 pixels give 4.0, and
                // 400 lines over 400 pixels give 1.0.
                fftSpectrum.DisplayResolution = (float)noOfLines / (float)fftXAxis.NoOfPixels;
                cursorProperties.MaxCursorFFTLineNo = noOfLines;
                // The main cursor is placed on the line of the centre frequency. This comes after
                // the axis has the new line count, so the conversion uses it.
                cursorProperties.MainCursorFFTLineNo = fftXAxis.GetFFTLineNoFromFrequency(CentreFrequency);
                // Whether the axis starts at 0 Hz sets the cursor's lowest line and the baseband
                // offset. From 0 Hz the lowest line is 1 and the offset 0; otherwise the lowest
                // line is 0 and the offset 1.
                if (fftXAxis.MinDisplayFrequency == 0)
                {
                    cursorProperties.MinCursorFFTLineNo = 1;
                    cursorProperties.BasebandOffset = 0;
                }
                else
                {
                    cursorProperties.MinCursorFFTLineNo = 0;
                    cursorProperties.BasebandOffset = 1;
                }
                // The resolution is read back from the axis, after it has taken the new line
                // count.
                cursorProperties.DisplayResolution = fftXAxis.DisplayResolution;
            }
        }

    
        /// <summary>
        /// Gets and sets the image scheme 
        /// </summary>
        public override string ImageScheme
        {
            get
            {
                return base.ImageScheme;
            }
            set
            {
                base.ImageScheme = value;
                // Every entry of signatureLabels must be a CppButton, or the cast throws.
                int number = signatureLabels.Count;
                for (int i = 0; i < number; i++)
                {
                    ((CppButton)signatureLabels[i]).ImageScheme = value;
                }
                // The navigation and expand images get the same scheme as the signature buttons.
                previousImage.ImageScheme = value;
                nextImage.ImageScheme = value;
                expandLeft.ImageScheme = value;
                expandRight.ImageScheme = value;
                jumpLeftImage.ImageScheme = value;
                jumpRightImage.ImageScheme = value;
            }
        }

        /// <summary>
        /// Gets and sets the image variant
        /// </summary>
        public override string ImageVariant
        {
            get
            {
                return base.ImageVariant;
            }
            set
            {
                base.ImageVariant = value;
                // Only the signature buttons take the variant; the navigation and expand images
                // keep theirs.
                int number = signatureLabels.Count;
                for (int i = 0; i < number; i++)
                {
                    ((CppButton)signatureLabels[i]).ImageVariant = value;
                }
            }
        }
       
        /// <summary>
        /// Sets and gets back color for cursor selection symbols
        /// </summary>
        public Color CursorSelectionBackColor
        {
            get
            {
                return cursorSelectionPanel.BackColor;
            }
            set
            {
                // The cursor selection panel and its three labels all take the same color, and the
                // getter reads it back from the panel.
                cursorSelectionPanel.BackColor = value;
                CursorLabel.BackColor = value;
                avgNumberLabel.BackColor = value;
                triggerNumberLabel.BackColor = value;
            }
        }
      
        /// <summary>
        /// Sets and gets fore color for cursor selection symbols
        /// </summary>
        public Color CursorSelectionForeColor
        {
            get
            {
                return cursorSelectionPanel.ForeColor;
            }
            set
            {
                // As with the back color, the panel and its three labels get one fore color, read
                // back from the panel.
                cursorSelectionPanel.ForeColor = value;
                CursorLabel.ForeColor = value;
                avgNumberLabel.ForeColor = value;
                triggerNumberLabel.ForeColor = value;
            }
        }

        /// <summary>
        /// Sets and gets the background color
        /// </summary>
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                // The background color is passed on to every child panel, axis, label group and
                // button group, so the whole view changes color in one step.
                base.BackColor = value;
                backPanel.BackColor = value;
                fftYAxis.BackColor = value;
                fftXAxis.BackColor = value;
                fftSpectrum.BackColor = value;
                cursorPanel.BackColor = value;
                int number = graphLabels.Count;
                for (int i = 0; i < number; i++)
                {
                    ((CppLabel)graphLabels[i]).BackColor = value;
                }
                number = signatureLabels.Count;
                for (int i = 0; i < number; i++)
                {
                    ((CppButton)signatureLabels[i]).BackColor = value;
                }
                number = valueLabels.Count;
                for (int i = 0; i < number; i++)
                {
                    ((CppLabel)valueLabels[i]).BackColor = value;
                }
                number = frequencyLabels.Count;
                for (int i = 0; i < number; i++)
                {
                    ((CppLabel)frequencyLabels[i]).BackColor = value;
                }
                number = totalLabels.Count;
                for (int i = 0; i < number; i++)
                {
                    ((CppLabel)totalLabels[i]).BackColor = value;
                }
                number = totalTitleLabels.Count;
                for (int i = 0; i < number; i++)
                {
                    ((CppLabel)totalTitleLabels[i]).BackColor = value;
                }
                auxCursorLabel.BackColor = value;
                auxHarmonicIndexLabel.BackColor=value;
                auxCursorFrequencyLabel.BackColor = value;
                auxCursorValueLabel.BackColor = value;
                auxCursorParameterLabel.BackColor = value;
                auxCursorParameterTitleLabel.BackColor = value;
                // The previous, next and jump images get this color for their back, fore, border
                // and 3D border alike. The ForeColor setter does not touch them, so their fore
                // color stays this value.
                previousImage.BackColor = value;
                nextImage.BackColor = value;
                jumpLeftImage.BackColor = value;
                jumpRightImage.BackColor = value;
                previousImage.ForeColor = value;
                nextImage.ForeColor = value;
                jumpLeftImage.ForeColor = value;
                jumpRightImage.ForeColor = value;
                previousImage.BorderColor = value;
                nextImage.BorderColor = value;
                jumpLeftImage.BorderColor = value;
                jumpRightImage.BorderColor = value;
                previousImage.BorderColor3D = value;
                nextImage.BorderColor3D = value;
                jumpLeftImage.BorderColor3D = value;
                jumpRightImage.BorderColor3D = value;
                parameterPanel.BackColor = value;
                expandLeft.BackColor = value;
                expandRight.BackColor = value;
                spectrumDisplay.BackColor = value;
                scalingType.BackColor = value;
                postWeighing.BackColor = value;
                frequencyCorrection.BackColor = value;
                averagingType.BackColor = value;
                toneNameLabel.BackColor = value;
                toneCursorFreqLabel.BackColor = value;
                toneParamsLabel.BackColor = value;
                toneParamValueLabel.BackColor = value;
            }
        }

        /// <summary>
        /// Sets and gets the fore color 
        /// </summary>
        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                // The fore color is passed on to the axes, panels, label groups and signature
                // buttons. The previous, next and jump images are not included.
                base.ForeColor = value;
                backPanel.ForeColor = value;
                fftYAxis.ForeColor = value;
                fftXAxis.ForeColor = value;
                fftSpectrum.ForeColor = value;
                cursorPanel.ForeColor = value;
                int number = graphLabels.Count;
                for (int i = 0; i < number; i++)
                {
                    ((CppLabel)graphLabels[i]).ForeColor = value;
                }
                number = signatureLabels.Count;
                for (int i = 0; i < number; i++)
                {
                    ((CppButton)signatureLabels[i]).ForeColor = value;
                }
                number = valueLabels.Count;
                for (int i = 0; i < number; i++)
                {
                    ((CppLabel)valueLabels[i]).ForeColor = value;
                }
                number = frequencyLabels.Count;
                for (int i = 0; i < number; i++)
                {
                    ((CppLabel)frequencyLabels[i]).ForeColor = value;
                }
                number = totalLabels.Count;
                for (int i = 0; i < number; i++)
                {
                    ((CppLabel)totalLabels[i]).ForeColor = value;
                }
                number = totalTitleLabels.Count;
                for (int i = 0; i < number; i++)
                {
                    ((CppLabel)totalTitleLabels[i]).ForeColor = value;
                }
                auxCursorLabel.ForeColor = value;
                auxHarmonicIndexLabel.ForeColor = value;
                auxCursorFrequencyLabel.ForeColor = value;
                auxCursorValueLabel.ForeColor = value;
                auxCursorParameterLabel.ForeColor = value;
                auxCursorParameterTitleLabel.ForeColor = value;
                parameterPanel.ForeColor = value;
                spectrumDisplay.ForeColor = value;
                scalingType.ForeColor = value;
                postWeighing.ForeColor = value;
                frequencyCorrection.ForeColor = value;
                averagingType.ForeColor = value;
                toneNameLabel.ForeColor = value;
                toneCursorFreqLabel.ForeColor = value;
                toneParamsLabel.ForeColor = value;
                toneParamValueLabel.ForeColor = value;
            }
        }
        /// <summary>
        /// Sets and gets the active element color
        /// </summary>
        public override Color ActiveElementColor
        {
            get
            {
                return base.ActiveElementColor;
            }
            set
            {
                // Only the label groups, the axes, the parameter labels and the jump images take
                // the active element color. The previous and next images take theirs from
                // ButtonActiveElementColor.
                base.ActiveElementColor = value;
                int number = graphLabels.Count;
                for (int i = 0; i < number; i++)
                {
                    ((CppLabel)graphLabels[i]).ActiveElementColor = value;
                }
                fftYAxis.ActiveElementColor = value;
                fftXAxis.ActiveElementColor = value;
                spectrumDisplay.ActiveElementColor = value;
                scalingType.ActiveElementColor = value;
                postWeighing.ActiveElementColor = value;
                frequencyCorrection.ActiveElementColor = value;
                averagingType.ActiveElementColor = value;
                jumpRightImage.ActiveElementColor = value;
                jumpLeftImage.ActiveElementColor = value;
               
            }
        }
      
        /// <summary>
        ///  Sets and gets the active  element width
        /// </summary>
        public override int ActiveElementWidth
        {
            get
            {
                return base.ActiveElementWidth;
            }
            set
            {
                // The active element width reaches the same set of controls as ActiveElementColor.
                base.ActiveElementWidth = value;
                int number = graphLabels.Count;
                for (int i = 0; i < number; i++)
                {
                    ((CppLabel)graphLabels[i]).ActiveElementWidth = value;
                }
                fftYAxis.ActiveElementWidth = value;
                fftXAxis.ActiveElementWidth = value;
                spectrumDisplay.ActiveElementWidth = value;
                scalingType.ActiveElementWidth = value;
                postWeighing.ActiveElementWidth = value;
                frequencyCorrection.ActiveElementWidth = value;
                averagingType.ActiveElementWidth = value;
                jumpRightImage.ActiveElementWidth = value;
                jumpLeftImage.ActiveElementWidth = value;
            }
        }
        /// <summary>
        /// Sets the Button active element width
        /// </summary>
        public int ButtonActiveElementWidth
        {
            set
            {
                // This setter has no getter; the width is written to the previous and next images
                // only.
                nextImage.ActiveElementWidth = value;
                previousImage.ActiveElementWidth = value;
            }
        }
        /// <summary>
        /// Sets and gets the Button active element color
        /// </summary>
        public Color ButtonActiveElementColor
        {
            get
            {
                // The getter reads from nextImage alone, on the assumption that both buttons hold
                // the same color.
                return nextImage.ActiveElementColor;
            }
            set
            {
                // The previous and next images get this color; the jump images take theirs from
                // ActiveElementColor.
                nextImage.ActiveElementColor = value;
                previousImage.ActiveElementColor = value;
            }
        }
       
        /// <summary>
        /// Sets and gets the button color
        /// </summary>
        public Color ButtonColor
        {
            get
            {
                // The getter reads from nextImage alone; the setter sets both the next and
                // previous images.
                return nextImage.BackColor;
            }
            set
            {
                nextImage.BackColor = value;
                previousImage.BackColor = value;
            }
        }
      
        
        /// <summary>
        /// Sets and gets the font
        /// </summary>
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                // Only the base control takes the given font. The child labels and panels always
                // get a fixed Tahoma 8 pt regular font, whatever value is passed.
                base.Font = value;
                // A new Font object is created on every set and shared by all the child controls
                // below.
                Font singleLineFont = new Font("Tahoma", 8, FontStyle.Regular);
                int number = graphLabels.Count;
                for (int i = 0; i < number; i++)
                {
                    ((CppLabel)graphLabels[i]).Font = singleLineFont;
                }
                number = valueLabels.Count;
                for (int i = 0; i < number; i++)
                {
                    ((CppLabel)valueLabels[i]).Font = singleLineFont;
                }
                number = frequencyLabels.Count;
                for (int i = 0; i < number; i++)
                {
                    ((CppLabel)frequencyLabels[i]).Font = singleLineFont;
                }
                number = totalLabels.Count;
                for (int i = 0; i < number; i++)
                {
                    ((CppLabel)totalLabels[i]).Font = singleLineFont;
                }
                number = totalTitleLabels.Count;
                for (int i = 0; i < number; i++)
                {
                    ((CppLabel)totalTitleLabels[i]).Font = singleLineFont;
                }
                auxCursorLabel.Font = singleLineFont;
                auxHarmonicIndexLabel.Font = singleLineFont;
                auxCursorFrequencyLabel.Font = singleLineFont;
                auxCursorValueLabel.Font = singleLineFont;
                auxCursorParameterLabel.Font = singleLineFont;
                auxCursorParameterTitleLabel.Font = singleLineFont;
                nextImage.Font = singleLineFont;
                previousImage.Font = singleLineFont;
                parameterPanel.Font = singleLineFont;
                spectrumDisplay.Font = singleLineFont;
                scalingType.Font = singleLineFont;
                postWeighing.Font = singleLineFont;
                frequencyCorrection.Font = singleLineFont;
                averagingType.Font = singleLineFont;
                toneNameLabel.Font = singleLineFont;
                toneCursorFreqLabel.Font = singleLineFont;
                toneParamsLabel.Font = singleLineFont;
                toneParamValueLabel.Font = singleLineFont;
            }
        }
        /// <summary>
        /// Sets and gets the axis font
        /// </summary>
        public Font AxisFont
        {
            get
            {
                return fftYAxis.Font;
            }
            set
            {
                // The axes always get a fixed Tahoma 7.5 pt regular font. The getter returns the Y
                // axis font, not the value that was set.
                Font axisFont = new Font("Tahoma", 7.5f, FontStyle.Regular);
                fftYAxis.Font = axisFont;
                fftXAxis.Font = axisFont;
                // With a null value, the spectrum keeps its current font.
                if (value != null)
                {
                    // The spectrum font is one point smaller than the value and keeps its style.
                    // Example: 9 pt bold gives 8 pt bold. A value of 1 pt or less gives a size
                    // that is not positive, which the Font constructor rejects.
                    Font lineFont = new Font("Tahoma", value.Size - 1, value.Style);
                    fftSpectrum.Font = lineFont;
                }
            }
        }
       
        /// <summary>
        /// Sets and gets the cursor frequency
        /// </summary>
        public float CursorFrequency
        {
            get { return cursorFrequency; }
            // Only stores the value; no label or drawing is refreshed here.
            set { cursorFrequency = value; }
        }
       
   
        /// <summary>
        /// Sets and gets the Y axis max value
        /// </summary>
        public double YMaxValue
        {
            get { return fftYAxis.AxisMaxValue; }
            // The Y-axis limits are stored on the axis itself, so the getter reads them back from
            // it.
            set { fftYAxis.AxisMaxValue = value; }
        }
        /// <summary>
        /// Sets and gets the Y axis minimum value
        /// </summary>
        public double YMinValue
        {
            get { return fftYAxis.AxisMinValue; }
            set { fftYAxis.AxisMinValue = value; }
        }
        /// <summary>
        /// Sets and gets the X axis max value
        /// </summary>
        public double XMaxValue
        {
            get { return fftXAxis.AxisMaxValue; }
            // The X-axis limits are stored on the axis itself, so the getter reads them back from
            // it.
            set { fftXAxis.AxisMaxValue = value; }
        }
        /// <summary>
        /// Sets and gets the X axis min value
        /// </summary>
        public double XMinValue
        {
            get { return fftXAxis.AxisMinValue; }
            set { fftXAxis.AxisMinValue = value; }
        }
        /// <summary>
        /// Sets and gets the decimal separator
        /// </summary>
        public string Separator
        {
            get { return separator; }
            set {
                // Both axes get the separator before the labels are reformatted, so the axis
                // scales and the readouts match.
                separator = value;
                fftYAxis.Separator = value;
                fftXAxis.Separator = value;
                UpdateCursorLabels();
                // The tone readout is reformatted only while it is shown: tone cursor selected,
                // tone assessment on and tones displayed.
                if (selectedCursor == toneCursor && IsToneAssessmentOn && ShowTonesAndCursor)
                {
                    UpdateToneCursorReadOut();
                }
            }
        }
       
        /// <summary>
        /// Sets and gets the selected cursor name
        /// </summary>
        public string SelectedCursorName
        {
            get { return selectedCursorName; }
            set { selectedCursorName = value; }
        }
        /// <summary>
        /// Method called when key is released
        /// </summary>
        /// <param name="keyArgs">Key pressed up EventArgs</param>
        public void KeyReleased(KeyEventArgs keyArgs)
        {
            // A null argument is ignored, and the release is passed on only while the spectrum is
            // the active element.
            if ((keyArgs!=null)&&fftSpectrum.IsActive)
            {
                // Only plain Left or Right releases reach the cursor; KeyData includes modifiers,
                // so Shift+Left does not match.
                if (keyArgs.KeyData == Keys.Right || keyArgs.KeyData == Keys.Left)
                {
                    selectedCursor.KeyReleased();
                }
            }

        }
      
        /// <summary>
        /// Sets and gets the unit  with its selection
        /// </summary>
        public string UnitString
        {
            get { return unitString; }
            set 
            {
                unitString = value;
                // A null or empty unit clears the spectrum text only when both graphs are off;
                // otherwise the previous text stays.
                if (string.IsNullOrEmpty(value))
                {
                    if (isGraphOff[0] && isGraphOff[1])
                    {
                        fftSpectrum.Text = value;
                    }
                }
                else
                {
                    // Example: a unit of "m/s" with dBref "ref 1" shows "m/s ref 1".
                    fftSpectrum.Text = value + " " + dBref;
                }
            }
        }

        /// <summary>
        /// Sets and gets the variable spectrumDisplayValue
        /// </summary>
        public string Unit
        {
            // This reads and writes the same label as SpectrumDisplayText but skips the Y-axis
            // update, the visibility change and the tolerance refresh.
            get { return spectrumDisplay.Text; }
            set { spectrumDisplay.Text = value; }
        }
       
        /// <summary>
        /// Sets and gets the scaling local name
        /// </summary>
        public string ScalingLocalName
        {
            get { return scalingType.Text; }
            set { scalingType.Text = value; }
        }
        /// <summary>
        /// Sets and gets the scaling value
        /// </summary>
        public string Scaling
        {
            get { return cursorProperties.Scaling; }
            // Scaling is stored in cursorProperties, separate from the text of the scaling label.
            set { cursorProperties.Scaling = value; }
        }
       
       
        /// <summary>
        /// Sets and gets the Weighting value
        /// </summary>
        public string Weighting
        {
            get { return postWeighing.Text; }
            // The raw value is kept apart from the label. The label shows the prefix plus the
            // value, so the getter returns the combined text, not what was set.
            set { postweightingValue = value; postWeighing.Text = postweightingText + value; }
        }
        /// <summary>
        /// Sets and gets the corrected frequency
        /// </summary>
        public string CorrectedFrequency
        {
            get { return frequencyCorrection.Text; }
            // As with Weighting, the getter returns the prefix plus the value, not the value
            // alone.
            set { frequencyCorrectionValue = value; frequencyCorrection.Text = frequencyCorrectionText + value; }
        }
        /// <summary>
        /// Sets and gets the averaging mode
        /// </summary>
        public string Averaging
        {
            get { return averagingType.Text; }
            // Only the label text is set; no separate copy of the value is kept.
            set { averagingType.Text = value; }
        }
     
        /// <summary>
        /// Sets and gets the average number label
        /// </summary>
        public string AvgerageNumberLabel
        {
            get { return avgNumberLabel.Text; }
            // The raw value is kept separately, and the getter returns the prefixed label text.
            set { averagingValue = value; avgNumberLabel.Text = averagingText + value; }
        }
        /// <summary>
        /// Sets and gets the trigger number label
        /// </summary>
        public string TriggerNumberLabel
        {
            get { return triggerNumberLabel.Text; }
            // The raw value is kept separately, and the getter returns the prefixed label text.
            set { triggerValue = value; triggerNumberLabel.Text = triggerText + value; }
        }
        /// <summary>
        /// Sets and gets the no. of decimals
        /// </summary>
        public int NoOfDecimals
        {
            get { return noOfDecimals; }
            // The cursor labels are reformatted right away with the new number of decimals.
            set { noOfDecimals = value; UpdateCursorLabels(); }
        }
        
        /// <summary>
        /// Disables the graph
        /// </summary>
        /// <param name="graph">Graph to be disabled</param>
        public void DisableGraph(int graph)
        {
            ((CppLabel)valueLabels[graph]).Visible = false;
            ((CppLabel)frequencyLabels[graph]).Visible = false;
            ((CppLabel)totalLabels[graph]).Visible = false;
            ((CppLabel)totalTitleLabels[graph]).Visible = false;
            // The signature button is left visible, unlike in EnableGraph. Flags 0 and 1 are the
            // ones read by AreGraphsOff and the UnitString setter.
            isGraphOff[graph] = true;
        }

        /// <summary>
        /// Enables the graph
        /// </summary>
        /// <param name="graph">graph to be enabled</param>
        public void EnableGraph(int graph)
        {
            ((CppLabel)valueLabels[graph]).Visible = true;
            ((CppLabel)frequencyLabels[graph]).Visible = true;
            ((CppButton)signatureLabels[graph]).Visible = true;
            ((CppLabel)totalLabels[graph]).Visible = true;
            ((CppLabel)totalTitleLabels[graph]).Visible = true;
            // Clearing the flag means an empty UnitString no longer clears the spectrum text.
            isGraphOff[graph] = false;
        }

        /// <summary>
        /// Sets and gets the row
        /// </summary>
        public override int Row
        {
            get
            {
                return base.Row;
            }
            set
            {
                // Graph labels are offset from the new row by their entries in graphPositions, and
                // graphPositions needs at least as many entries as there are labels.
                int count = graphLabels.Count;
                for (int i = 0; i < count; i++)
                {
                    ((CppLabel)graphLabels[i]).Row = value + graphPositions[i];
                }
                base.Row = value;
                // The rows stack below the graph labels. Example: Row 10 with five graph labels
                // puts the tone parameter label at 16 and the parameter and jump row at 17.
                toneParamsLabel.Row = value + count+1;
                jumpLeftImage.Row = value + count + 2;
                jumpRightImage.Row = value + count + 2;
                spectrumDisplay.Row = value + count + 2;
                scalingType.Row = value + count + 2;
                postWeighing.Row = value + count + 2;
                frequencyCorrection.Row = value + count + 2;
                averagingType.Row = value + count + 2;
                // count is raised by 3 for the blocks below. In the same example the back panel,
                // spectrum and Y axis go to row 18 and the X axis to 19.
                count = count + 3;
                backPanel.Row = value + count;
                fftSpectrum.Row = value + count;
                fftYAxis.Row = value + count;
                fftXAxis.Row = value + count + 1;
            }
        }

        /// <summary>
        /// Sets and gets the selected tone param which is chosen in the soft key each time
        /// </summary>
        public string SelectedToneParam
        {
            get { return selectedToneParam; }
            set
            {
                selectedToneParam = value;
                // The value is looked up before the label text is built, so the value label below
                // shows the value for the new parameter.
                FindSelectedToneParamValue();
                toneParamsLabel.Text = selectedToneParam + ":";
                // The value is shown only when one was found and tones are displayed; otherwise a
                // dash placeholder is shown.
                if (toneParamValue != null && ShowTonesAndCursor)
                    toneParamValueLabel.Text = toneParamValue + " " + toneParamUnit;
                else
                    toneParamValueLabel.Text = "- - -";
            }
        }

        /// <summary>
        /// Sets and gets the name of the frequency that is set in cursor
        /// </summary>
        public string ToneFrequencyText
        {
            get
            {
                return toneFrequencyText;
            }
            set
            {
                toneFrequencyText = value;
                // When the tone cursor is on the most prominent tone and tones are shown, the
                // label shows the most prominent tone text instead. The stored text is used in all
                // other cases.
                if (toneCursor.CurrentCursorFFTLineIndex == mostPromToneIndex&&showTonesAndCursor)
                {
                    toneNameLabel.Text = mostPromToneFreqText;
                }
                else
                {
                    toneNameLabel.Text = toneFrequencyText;
                }
            }
        }

        /// <summary>
        /// Finds the value for the tone param based on the "selectedToneParam" variable
        /// </summary>
        private void FindSelectedToneParamValue()
        {
            string LPF = "f1";
            // When tone assessment is off or tones are hidden, toneParamValue keeps its previous
            // value; the SelectedToneParam setter still shows the placeholder while tones are
            // hidden.
            if (isToneAssessmentOn && ShowTonesAndCursor)
            {
                EventArgs e = new EventArgs();
                // Listeners are told the tone cursor's index, passed as the sender, before the
                // local value is formatted.
                if (ToneParametersValue != null)
                    ToneParametersValue(toneCursor.CurrentCursorFFTLineIndex, e);
              
                if (toneAudibility != null)
                {
                    // The audibility at the tone cursor's index is divided by 100 and formatted
                    // with one decimal in the thread's culture. Example: 1234 gives "12.3 dB" in
                    // an invariant-style culture.
                    toneParamValue = (toneAudibility[toneCursor.CurrentCursorFFTLineIndex] / 100).ToString(LPF, System.Threading.Thread.CurrentThread.CurrentCulture) + " dB";
                    // The unit is already part of the value string, so the separate unit is
                    // emptied.
                    toneParamUnit = "";
                }
                else
                    toneParamValue = "- - -";
            }
        }

        /// <summary>
        /// Sets and gets the isToneAssessmentOn field, if the field is false, then the tone drawing is reseted
        /// </summary>
        public bool IsToneAssessmentOn
        {
            get { return isToneAssessmentOn; }
            set
            {
                isToneAssessmentOn = value;
                // The tones are redrawn with the current count only while they are shown and the
                // tone cursor is selected. DrawTones scrolls to the tone cursor only when
                // assessment is on.
                if (ShowTonesAndCursor&&selectedCursor==toneCursor)
                {
                    fftSpectrum.ResetAuxillaryCursor =false;
                    DrawTones(toneCursor.toneCount);
                    UpdateToneCursorOnSoftKey();
                }
                // When assessment is switched off, the tone and critical-band drawings are cleared
                // after any redraw above, so they end up removed.
                if (isToneAssessmentOn == false)
                {
                    ResetTonesDrawing();
                    ResetCriticalBand();
                }
            }
        }

        /// <summary>
        /// Sets and gets the toneAtCursorOn setting  
        /// </summary>
        public bool ToneAtCursorOn
        {
            get { return toneAtCursorOn; }
            set 
            { 
               toneAtCursorOn = value;
               // Turning it on sends the current cursor frequency at once. Nothing is sent if that
               // line was already the last one sent.
               if (toneAtCursorOn == true)
               {
                   ToneGenerator();
               }
            }
        }

        /// <summary>
        /// Resets the tone labels
        /// </summary>
        private void ResetToneLabels()
        {
            // Listeners get -1 as the sender, which is not a valid tone index.
            EventArgs e = new EventArgs();
            if (ToneParametersResetValue != null)
                ToneParametersResetValue(-1, e);
            toneNameLabel.Text = toneFrequencyText;
            toneCursorFreqLabel.Text ="- - -";
            // Clearing the value makes the SelectedToneParam setter show the dash placeholder
            // until a new value is found.
            toneParamValue = null;
            toneParamValueLabel.Text = "- - -";
        }

        /// <summary>
        /// Sets and gets the frequency of the most prominent tone.
        /// </summary>
        public float MostPromToneFreq
        {
            get { return mostPromToneFreq; }
            set 
            { 
                mostPromToneFreq = value;
                // The frequency is turned into an FFT line with the X axis's current line count,
                // so TotalNoOfFFTLines should be set first.
                mostPromToneLine = fftXAxis.GetFFTLineNoFromFrequency(mostPromToneFreq);
                cursorProperties.MostPromToneLineNo = mostPromToneLine;
                // The tone cursor moves to the most prominent line as soon as the frequency is
                // set.
                toneCursor.CurrentCursorFFTLineNo = cursorProperties.MostPromToneLineNo;
                
            }
        }

        /// <summary>
        /// Sets or gets the tone index for most prominent tone
        /// </summary>
        public int MostPromToneIndex
        {
            get { return mostPromToneIndex; }
            set
            {
                mostPromToneIndex = value;
                // The index is narrowed to short for cursorProperties and the tone cursor.
                // ShowToneData reads it again, so it must be set before tone data arrives.
                cursorProperties.MostPromToneLineIndex = (short)mostPromToneIndex;
                toneCursor.CurrentCursorFFTLineIndex = cursorProperties.MostPromToneLineIndex;
            }
        }

        /// <summary>
        /// Gets the number of graphs
        /// </summary>
        public int Graphs
        {
            // The count of graphs is fixed at 2, matching the two flags checked by AreGraphsOff.
            get { return 2; }
        }

        /// <summary>
        /// check if gphs off the spectrum subview
        /// </summary>
        public bool AreGraphsOff()
        {
            // True only when both graphs have been turned off through DisableGraph.
            return isGraphOff[0] && isGraphOff[1];
        }
    }
}
