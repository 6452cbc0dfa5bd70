/*
 * Builds the cursor readouts of the FFT spectrum view: it selects which cursor is active, then
 * writes frequency and amplitude text into the graph, auxiliary and tone labels. SetCursorType
 * switches cursor and layout, and UpdateCursorLabels routes each refresh to the readout methods
 * for the active cursor. The readout methods share the Graph0FFTLineNo field: each one sets it
 * before reading spectrum arrays, and CorrectedFrequencyAndAmpl reads whatever line was set last.
 * When frequency correction is on, GetCorrectedFrequencyAndAmpl fills the shared FreqOffset and
 * AmplOffset fields, which the callers then add to the uncorrected frequency and amplitude. In
 * linear mode the corrected amplitude is not written here; it goes out through the
 * GotCorrectedFrequency event instead.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Presentation
{
    public partial class CppFFTSpectrumView : CppCompositeControl, ILocalizable
    {
        #region Public overridden methods

        /// <summary>
        /// Switches the active cursor from an action string such as "Delta" or "Delta Move" and
        /// relays out the readout labels to match. An empty action acts as "Main". A " Move" suffix
        /// also applies the current drag line positions to the newly selected cursor. An action
        /// that matches no known cursor still enables the auxiliary cursor, but it keeps the
        /// previously selected cursor.
        /// </summary>
        public void SetCursorType(string action, string CursorLabelText, string auxCursorLabelText)
        {
            if (string.IsNullOrEmpty(action))
            {
                action = "Main";
            }
            // These start on the main cursor line and are only overwritten, from the drag pixels,
            // in the " Move" branch below.
            short dragLineStartFFTLineNo = cursorProperties.MainCursorFFTLineNo;
            short dragLineEndFFTLineNo = cursorProperties.MainCursorFFTLineNo;

            //Going back from Tone cursor to other cursor
            if (selectedCursor == toneCursor)
            {
                this.ResetTonesDrawing();
                // Staying in tone mode ("Tone" or "Tone Move") keeps the critical band, and any
                // other target clears it.
                if (action != "Tone" && action != "Tone Move")
                {
                    //Going back from Tone cursor to other cursor
                    this.ResetCriticalBand();
                }
            }
            // Every non-tone target marks each tone pixel position with the short.MinValue
            // sentinel and redraws with a tone count of 0, so no tone markers remain on screen.
            if (action != "Tone" && action != "Tone Move")
            {
                if (tonePixelPosition != null)
                {
                    for (int i = 0; i < toneCursor.toneCount; i++)
                    {
                        tonePixelPosition[i] = short.MinValue;
                    }
                }
                DrawTones(0);
            }
            #region Show or hide Up / Down jump arrows near softkeys

            this.isToneCursorSelected = false;
            jumpLeftImage.Visible = false;
            jumpRightImage.Visible = false;
            #endregion
            // The harmonic index is 1-based and is reset to the first harmonic whenever the
            // harmonic cursor is not the target.
            if (action != "Harmonic" && action != "Harmonic Move")
            {
                cursorProperties.MainHarmonicIndex = 1;
            }
            // Only the main cursor leaves signatureLabels[1] visible. Main disables the auxiliary
            // cursor, Tone enables it with the tone flag, and every other action enables it
            // without that flag.
            if (action == "Main" || action == "Main Move")
            {
                EnableAuxilaryCursor(false, false);
                selectedCursor = mainCursor;
                selectedCursorName = "Main";
                ((CppButton)signatureLabels[1]).Visible = true;
            }
            else if (action == "Tone" || action == "Tone Move")
            {
                this.EnableAuxilaryCursor(true, true);
                this.selectedCursor = this.toneCursor;
                this.selectedCursorName = "Tone";
                ((CppButton)signatureLabels[1]).Visible = false;
                #region Show or hide Up / Down jump arrows near softkeys

                this.jumpLeftImage.Visible = true;
                this.jumpRightImage.Visible = true;
                #endregion
                this.isToneCursorSelected = true;
            }
            else
            {
                EnableAuxilaryCursor(true, false);
                if (action == "Delta" || action == "Delta Move")
                {
                    selectedCursor = deltaCursor;
                    selectedCursorName = "Delta";
                    ((CppButton)signatureLabels[1]).Visible = false;
                }
                if (action == "Reference" || action == "Reference Move")
                {
                    selectedCursor = referenceCursor;
                    selectedCursorName = "Reference";
                    ((CppButton)this.signatureLabels[1]).Visible = false;
                }
                if (action == "Harmonic" || action == "Harmonic Move")
                {
                    selectedCursor = harmonicCursor;
                    selectedCursorName = "Harmonic";
                    ((CppButton)this.signatureLabels[1]).Visible = false;
                    this.auxHarmonicIndexLabel.Visible = true;
                }
                if (action == "SymmetricDelta" || action == "SymmetricDelta Move")
                {
                    selectedCursor = symmetricDeltaCursor;
                    selectedCursorName = "SymmetricDelta";
                    ((CppButton)this.signatureLabels[1]).Visible = false;
                }
            }
            // A drag converts the start and end pixel positions to FFT line numbers. Cursors that
            // span two lines (Delta, Reference, SymmetricDelta, Tone) receive both ends, and
            // single-line cursors receive only the start.
            if (action.EndsWith(" Move"))
            {
                dragLineStartFFTLineNo = fftXAxis.GetFFTLineNoFromPixel(dragLineX);
                dragLineEndFFTLineNo = fftXAxis.GetFFTLineNoFromPixel(dragLineEndX);

                if (action.StartsWith("Delta") || action.StartsWith("Reference") || action.StartsWith("SymmetricDelta"))
                {
                    selectedCursor.StylusIsTapped(dragLineStartFFTLineNo, dragLineEndFFTLineNo, fftValues);
                }
                else if (action.StartsWith("Harmonic"))
                {
                    selectedCursor.StylusIsTapped(dragLineStartFFTLineNo, fftValues);
                }
                else if (action.StartsWith("Tone"))
                {
                    // The tone cursor refreshes graph 0 and redraws immediately after the tap,
                    // before the generic Initialize below runs.
                    selectedCursor.StylusIsTapped(dragLineStartFFTLineNo, dragLineEndFFTLineNo, fftValues);
                    this.UpdateGraphReadOut(0);
                    this.DrawCursor();
                }
                else
                {
                    selectedCursor.StylusIsTapped(dragLineStartFFTLineNo, fftValues);
                }
            }

            // The tone cursor is initialised without the spectrum values, and every other cursor
            // gets fftValues.
            if (selectedCursorName != "Tone")
            {
                selectedCursor.Initialize(fftValues);
            }
            else
            {
                selectedCursor.Initialize();
            }
            CursorLabel.Text = CursorLabelText;

            // The auxiliary label is 15 pixels wider than graphLabels[1] for Reference and
            // SymmetricDelta, and exactly as wide for every other cursor.
            if (selectedCursorName == "Reference")
            {
                auxCursorLabel.Width = ((CppLabel)graphLabels[1]).Bounds.Width + 15;
            }
            else if (selectedCursorName == "SymmetricDelta")
            {
                if (selectedCursorName != "Reference")
                {
                    auxCursorLabel.Width = ((CppLabel)graphLabels[1]).Bounds.Width + 15;
                }
            }
            else
            {
                auxCursorLabel.Width = ((CppLabel)graphLabels[1]).Bounds.Width;
            }
            auxCursorLabel.Text = auxCursorLabelText;

            // The delta cursor uses its own layout. For example, with graphPositions[1] = 5, the
            // frequency label is placed at 5 * 20 - 11 = 89. With a control width of 320 and a
            // margin of 4, the value label width is (320 - 8 - 24) / 3 - 7 = 89. Other cursors
            // restore the stored left, width and alignment values.
            if (selectedCursor == deltaCursor)
            {
                auxCursorFrequencyLabel.Left = graphPositions[1] * 20 - 11;
                auxCursorValueLabel.Width = (this.Width - 2 * CppControlStyle.Margin - 24) / 3 - 7;
                auxCursorValueLabel.Left = 110;
                auxCursorValueLabel.TextAlign = CppTextAlign.MiddleRight; ;
            }
            else
            {
                auxCursorFrequencyLabel.Left = auxCurFreqLabelLeft;
                auxCursorValueLabel.Width = auxCurValueLabelWidth;
                auxCursorValueLabel.Left = auxCurValueLabelLeft;
                auxCursorValueLabel.TextAlign = CppTextAlign.MiddleLeft;
            }

            // SymmetricDelta always takes the generic update even when the main cursor is not
            // selected. Tone instead redraws its markers, only when tones are shown, assessment is
            // on and at least one tone exists, and then refreshes its softkey.
            if (isMainCursorSelected || selectedCursorName == "SymmetricDelta")
            {
                UpdateCursor();
            }
            else
            { 
                if (selectedCursorName == "Tone")
                {
                    if (this.ShowTonesAndCursor && this.IsToneAssessmentOn && toneCursor.toneCount != 0)
                    {
                        DrawTones(toneCursor.toneCount);
                    }
                    UpdateToneCursorOnSoftKey();
                }
                else
                {
                    UpdateCursor();
                }
            }
        }

        /// <summary>
        /// Turns a click on the cursor panel into a click on the graph label row under the pointer.
        /// Each row is treated as 20 pixels tall from the label's Y, and only the first matching
        /// row is clicked. The event args are cast to MouseEventArgs, so this handler expects mouse
        /// clicks.
        /// </summary>
        private void doClick(object sender, EventArgs e)
        {
            CppControl control = (CppControl)sender;

            if (control == cursorPanel)
            {
                int y = ((MouseEventArgs)e).Y;
                for (int i = 0; i < graphs; i++)
                {
                    Point p = ((CppControl)graphLabels[i]).Location;
                    if (y >= p.Y && y < p.Y + 20)
                    {
                        ((CppControl)graphLabels[i]).PerformClick();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// With the main cursor, every graph gets its own readout. With any other cursor, only
        /// graph 0 is refreshed, followed by the cursor-specific readout. The auxiliary readout and
        /// parameter label are skipped while the selected cursor reports a key press.
        /// </summary>
        public void UpdateCursorLabels()
        {
            if (isMainCursorSelected)
            {
                for (int i = 0; i < graphs; i++)
                {
                    UpdateGraphReadOut(i);
                }
            }
            else if (selectedCursor == toneCursor)
            {
                this.UpdateGraphReadOut(0);
                this.UpdateToneCursorReadOut();
            }
            else
            {
                UpdateGraphReadOut(0);
                if (selectedCursor == harmonicCursor)
                {
                    UpdateHarmonicCursorReadOut();
                }
                if (!selectedCursor.isKeyPressed)
                {
                    UpdateAuxCursorReadOut();
                    UpdateAuxParameterLabel();
                }
            }
        }

        /// <summary>
        /// Writes the frequency and value labels for one graph at the current cursor line. For
        /// graph 0 under the harmonic cursor, it uses the first harmonic's line and frequency
        /// rather than the main cursor. It sets Graph0FFTLineNo first, which
        /// CorrectedFrequencyAndAmpl and the value label methods then read.
        /// </summary>
        void UpdateGraphReadOut(int graphNumber)
        {
            string frequency = "";
            float frequencyValue = 0;
            short[] graphValues = null;
            double[] spectrumValues = null;
            double correctedAmplitude = 0;
            double amplitude = 0;
            string updatedAmplitudeValue = "";
            
            CorrectedFrequencyEventArgs e = new CorrectedFrequencyEventArgs(0, 0, 0);
            if (graphNumber == 0 && selectedCursor == harmonicCursor)
            {
                Graph0FFTLineNo = cursorProperties.HarmonicCursorFFTLineNo[0];
                frequencyValue = cursorProperties.HarmonicFrequencies[0];
            }
            else
            {
                Graph0FFTLineNo = cursorProperties.MainCursorFFTLineNo;
                frequencyValue = fftXAxis.GetFrequency(Graph0FFTLineNo);
            }
            this.cursorFrequency = frequencyValue;
            spectrumValues = (double[])fftValues[graphNumber];
            // If the cursor line lies beyond this graph's spectrum, the method returns before
            // touching any label, so the previous text stays.
            if (spectrumValues.Length <= (int)Graph0FFTLineNo)
            {
                return;
            }
            double ampWithoutCorFreq = spectrumValues[(int)Graph0FFTLineNo];

            if (isFrequencyCorrectionOn)
            {
                // A corrected reading adds FreqOffset to the frequency and prefixes the label with
                // "c". When the neighbouring lines do not qualify, the plain frequency and value
                // are shown.
                if (CorrectedFrequencyAndAmpl(graphNumber))
                {
                    frequencyValue = frequencyValue + (float)FreqOffset;
                    frequency = FrequencyToKHz(frequencyValue);
                    ((CppLabel)frequencyLabels[graphNumber]).Text = "c" + frequency;

                    // In linear mode, the raw sample plus AmplOffset plus 0.5 is handed to
                    // GotCorrectedFrequency subscribers, and this method does not write the value
                    // label. In dB mode, the stored value is divided by 100 for display, and the
                    // undivided figure is kept in ampWithCorFreqOn.
                    if (!this.YaxisInDb)
                    {
                        graphValues = (short[])fftRawValues[graphNumber];
                        short ampWithoutCorFreqRaw = graphValues[(int)Graph0FFTLineNo];
                        correctedAmplitude = (double)(ampWithoutCorFreqRaw + (AmplOffset + 0.5));
                        e.correctedAmplitude = correctedAmplitude;
                        e.GraphNumber = graphNumber;
                        e.correctedFrequencyValue = frequencyValue;
                        GotCorrectedFrequency(this, e);
                    }
                    else
                    {
                        amplitude = (double)(ampWithoutCorFreq + (AmplOffset + 0.5)) / 100;
                        ampWithCorFreqOn[graphNumber] = amplitude * 100;
                        string format = "f" + noOfDecimals;
                        string updatedAmplitude = amplitude.ToString(format, System.Threading.Thread.CurrentThread.CurrentCulture);
                        updatedAmplitudeValue = updatedAmplitude;
                        ((CppLabel)valueLabels[graphNumber]).Text = "c" + updatedAmplitudeValue;
                    }
                }
                else
                {
                    frequency = FrequencyToKHz(frequencyValue);
                    ((CppLabel)frequencyLabels[graphNumber]).Text = frequency;
                    this.UpdateCursorValueLabel(graphNumber);
                }
            }
            else
            {
                frequency = FrequencyToKHz(frequencyValue);
                ((CppLabel)frequencyLabels[graphNumber]).Text = frequency;
                this.UpdateCursorValueLabel(graphNumber);
            }
        }

        /// <summary>
        /// Formats a frequency in Hz with three decimals in the current culture, switching to kHz
        /// at 1000 and above. For example, 2500 gives "2.500 kHz" and 250 gives "250.000 Hz".
        /// Negative values always stay in Hz.
        /// </summary>
        public string SCB_ECBFrequencyToKHz(float frequencyValue)
        {
            float frequencyInKhz = (float)0.1;
            string frequency;
            string floatFormat = "f3";
            
            frequencyInKhz = frequencyValue;
            if (frequencyValue >= 1000)
            {
                frequencyInKhz = (float)((frequencyValue)/1000f);
                frequency = frequencyInKhz.ToString(floatFormat, System.Threading.Thread.CurrentThread.CurrentCulture) + " kHz";
            }
            else
            {
                frequency = frequencyInKhz.ToString(floatFormat, System.Threading.Thread.CurrentThread.CurrentCulture) + " Hz";
            }
            return frequency;
        }

        /// <summary>
        /// Uses the same formatting as SCB_ECBFrequencyToKHz and is applied to tone frequencies.
        /// </summary>
        string ToneFrequencyToKHz(float frequencyValue)
        {
            float frequencyInKhz = (float)0.1;
            string frequency;
            string floatFormat = "f3";

            frequencyInKhz = frequencyValue;
            if (frequencyValue >= 1000)
            {
                frequencyInKhz = (float)((frequencyValue) / 1000f);
                frequency = frequencyInKhz.ToString(floatFormat, System.Threading.Thread.CurrentThread.CurrentCulture) + " kHz";
            }
            else
            {
                frequency = frequencyInKhz.ToString(floatFormat, System.Threading.Thread.CurrentThread.CurrentCulture) + " Hz";
            }
            return frequency;
        
        }
        /// <summary>
        /// When tones are shown, displays the tone cursor line's frequency and picks the name text
        /// by whether the cursor sits on mostPromToneIndex. Otherwise it shows the plain tone
        /// caption and a "- - -" frequency.
        /// </summary>
        private void UpdateToneCursorReadOut()
        {
            string frequency = "";
            float frequencyValue = 0;
            bool correctedFrequency = false;

            if (this.ShowTonesAndCursor)
            {
                Graph0FFTLineNo = cursorProperties.ToneCursorFFTLineNo;
                frequencyValue = fftXAxis.GetFrequency(Graph0FFTLineNo);
                frequency = ToneFrequencyToKHz(frequencyValue);
                toneCursorFreqLabel.Text = frequency;
                if (toneCursor.CurrentCursorFFTLineIndex == mostPromToneIndex)
                {
                    this.toneNameLabel.Text = this.mostPromToneFreqText;
                }
                else
                {
                    this.toneNameLabel.Text = this.toneFrequencyText;
                }
                UpdateToneCursorValueLabel(correctedFrequency, frequencyValue);

            }
            else
            {
                this.toneNameLabel.Text = this.toneFrequencyText;
                this.toneCursorFreqLabel.Text = "- - -";
            }
        }

        /// <summary>
        /// Computes the auxiliary frequency for the active cursor. The harmonic cursor uses the
        /// selected harmonic (index minus one), the delta cursor uses its own line, and the
        /// reference cursor uses its offset from the main cursor. SymmetricDelta shows the
        /// frequency span between its two lines and does not set Graph0FFTLineNo, so the amplitude
        /// lookup below reuses the line left by the previous readout call.
        /// </summary>
        private void UpdateAuxCursorReadOut()
        {
            string frequency = "";
            float frequencyValue = 0;
            bool correctedFrequency = false;
            double[] ampValues = null;
            
            if (selectedCursor == harmonicCursor)
            {
                Graph0FFTLineNo = cursorProperties.HarmonicCursorFFTLineNo[(int)cursorProperties.MainHarmonicIndex-1];
                frequencyValue = cursorProperties.HarmonicFrequencies[(int)cursorProperties.MainHarmonicIndex - 1];
            }
            else if (selectedCursor == symmetricDeltaCursor)
            {
                frequencyValue = fftXAxis.GetFrequency(cursorProperties.SymmetricDeltaCursorFFTLineNo[1]) - fftXAxis.GetFrequency(cursorProperties.SymmetricDeltaCursorFFTLineNo[0]);
            }
            else if (selectedCursor == deltaCursor)
            {
                Graph0FFTLineNo = cursorProperties.DeltaCursorFFTLineNo;
                frequencyValue = fftXAxis.GetFrequency(Graph0FFTLineNo);
            }
            else if (selectedCursor == referenceCursor)
            {
                Graph0FFTLineNo =  cursorProperties.ReferenceCursorFFTLineNo;
                frequencyValue = fftXAxis.GetFrequency(Graph0FFTLineNo) - fftXAxis.GetFrequency(cursorProperties.MainCursorFFTLineNo);
            }
            else if (selectedCursor == toneCursor)
            {
                // The tone cursor writes its tone label here, from toneFreq at the cursor index,
                // besides the auxiliary labels below.
                if (toneFreq != null)
                {
                    string toneString = ToneFrequencyToKHz((float)toneFreq[(int)toneCursor.CurrentCursorFFTLineIndex]);

                    if (correctedFrequency)
                    {
                        toneCursorFreqLabel.Text = "c" + toneString;
                    }
                    else
                    {
                        toneCursorFreqLabel.Text = toneString;
                    }
                }
            }

            ampValues = (double[])fftValues[0];
            double amplitudeValue = ampValues[(int)Graph0FFTLineNo];
            // SymmetricDelta shows a span rather than a point, so it never receives frequency
            // correction.
            if (isFrequencyCorrectionOn && selectedCursor != symmetricDeltaCursor)
            {
                if(CorrectedFrequencyAndAmpl(0))
                {
                    correctedFrequency = true;
                    frequencyValue = frequencyValue + (float)FreqOffset;
                    frequency = FrequencyToKHz(frequencyValue);
                }
                else
                {
                    frequency = FrequencyToKHz(frequencyValue);
                }
            }
            else
            {
                frequency = FrequencyToKHz(frequencyValue);
            }

            frequency = FrequencyToKHz(frequencyValue);
            // The "c" prefix marks a corrected frequency, and the same flag decides how
            // UpdateAuxCursorValueLabel shows the amplitude.
            if (correctedFrequency)
            {
                auxCursorFrequencyLabel.Text = "c" + frequency;
            }
            else
            {
                auxCursorFrequencyLabel.Text = frequency;
            }
            this.UpdateAuxCursorValueLabel(correctedFrequency, frequencyValue);
        }

        /// <summary>
        /// Shows the selected harmonic's frequency (MainHarmonicIndex is 1-based) and publishes it
        /// to MainFrequency and cursorFrequency before writing the value label.
        /// </summary>
        void UpdateHarmonicCursorReadOut()
        {
            string frequency = "";
            float frequencyValue = 0;
            double[] ampValues = null;
            
            Graph0FFTLineNo = cursorProperties.HarmonicCursorFFTLineNo[(int)cursorProperties.MainHarmonicIndex - 1];
            frequencyValue = cursorProperties.HarmonicFrequencies[(int)cursorProperties.MainHarmonicIndex - 1];
            cursorProperties.MainFrequency = frequencyValue;
            cursorFrequency = frequencyValue;
            ampValues = (double[])fftValues[0];
            double amplitudeValue = ampValues[(int)Graph0FFTLineNo];
            frequency = FrequencyToKHz(frequencyValue);
            auxCursorFrequencyLabel.Text = frequency;
            UpdateHarmonicCursorValueLabel();
            
        }
        
        /// <summary>
        /// Behaves like the other formatters but also switches to kHz at -1000 and below, because
        /// delta and reference readouts can be negative. For example, -1500 gives "-1.500 kHz".
        /// </summary>
        string FrequencyToKHz(float frequencyValue)
        {
            float frequencyInKhz = (float)0.1;
            string frequency;
            string floatFormat = "f3";

            frequencyInKhz = frequencyValue;
            if (frequencyValue >= 1000 || frequencyValue <= -1000)
            {
                frequencyInKhz = (float)((frequencyValue) / 1000f);
                frequency = frequencyInKhz.ToString(floatFormat, System.Threading.Thread.CurrentThread.CurrentCulture) + " kHz";
            }
            else
            {
                frequency = frequencyInKhz.ToString(floatFormat, System.Threading.Thread.CurrentThread.CurrentCulture) + " Hz";
            }
            return frequency;
        }
        bool CorrectedFrequencyAndAmpl(int graph) 
        {
            short[] graphValues = null;
            short value1 = 0, value2 = 0, value3 = 0;
            bool correctedFrequencyAmplitude = false;
            graphValues = (short[])fftRawValues[graph];
            value2 = graphValues[(int)Graph0FFTLineNo];
            short baseBandOffset = 0;
            if (cursorProperties.BasebandOffset == 0)
            {
                baseBandOffset = 1;
            }
            if (this.Graph0FFTLineNo == baseBandOffset || this.Graph0FFTLineNo >= TotalNoOfFFTLines || Graph0FFTLineNo == 0)
            {
                return false;
            }
            value1 = graphValues[this.Graph0FFTLineNo - 1];
            value3 = graphValues[this.Graph0FFTLineNo + 1];
            correctedFrequencyAmplitude = GetCorrectedFrequencyAndAmpl(value1, value2, value3);
            return correctedFrequencyAmplitude;
        }

        /// <summary>
        /// Estimates how far the true peak lies from the centre line, using its level differences
        /// to both neighbours, and stores the results in FreqOffset and AmplOffset. Correction
        /// happens only with isHanning, when neither neighbour is above the centre, one difference
        /// is at most 602 and the other is at least 300. Otherwise it returns false and leaves both
        /// offsets as they were.
        /// </summary>
        bool GetCorrectedFrequencyAndAmpl(short Value1, short Value2, short Value3)
        {
            double percOffset = 0;
            double power;
            double pi = 3.141592654;
            bool FFTLineNoCorrected = false;
            bool correctedFreqAmplitude = false;
            
            short valueDiff1 = (short)(Value2 - Value1);
            short valueDiff2 = (short)(Value2 - Value3);
            if (isHanning && valueDiff1 >= 0 && valueDiff2 >= 0)
            {
                if (valueDiff1 <= 602 && valueDiff2 >= 300)
                {
                    FFTLineNoCorrected = true;
                }
                else if (valueDiff2 <= 602 && valueDiff1 >= 300)
                {
                    FFTLineNoCorrected = true;
                }
            }
            // With the smaller difference d, power = 10^(d/2000) and the offset fraction is
            // 1/(1+power) * (2-power). For example, differences 200 and 500 give d = 200, power ≈
            // 1.2589 and fraction ≈ 0.4427 * 0.7411 ≈ 0.328. Because the left difference is
            // smaller, FreqOffset ≈ -0.328 line, which is then scaled by FreqResolution.
            if (FFTLineNoCorrected)
            {
                percOffset = valueDiff2;
                if (valueDiff1 < valueDiff2)
                {
                    percOffset = valueDiff1;
                }

                power = System.Math.Pow(10, percOffset / 2000);
                percOffset = 1 / (1 + power);
                if (isHanning)
                {
                    percOffset = percOffset * (2 - power);
                }
                FreqOffset = percOffset;
                if (valueDiff1 < valueDiff2)
                {
                    FreqOffset = FreqOffset * -1;
                }
                correctedFreqAmplitude = true;

                //Calculating frequency offset from FFT line based on  percentage value 
                FreqOffset = FreqOffset * fftXAxis.FreqResolution;

                //Calculating amplitude offset from maximum value
                double factor = percOffset * pi;
                double correctedAmpl = (percOffset == 0) ? 1 : (System.Math.Sin(factor) / pi / percOffset);
                if (isHanning)
                {
                    correctedAmpl = correctedAmpl / (1 - percOffset * percOffset);
                }
                if (correctedAmpl < 0)
                {
                    correctedAmpl = correctedAmpl * -1;
                }
                correctedAmpl = System.Math.Log10(correctedAmpl) * -2000;
                AmplOffset = (short)correctedAmpl;
            }
            return correctedFreqAmplitude;
        }

        /// <summary>
        /// Writes one graph's uncorrected value at the cursor line. A stored short.MinValue means
        /// no data and shows "- - - ". In dB mode the value is divided by 100 and printed with
        /// noOfDecimals, so 4512 with two decimals gives "45.12". Linear values use engineering
        /// prefixes with 4 as the digit argument. A fresh UnitsPrefix is assigned to the shared
        /// field on every call.
        /// </summary>
        void UpdateCursorValueLabel(int graph)
        {
           double amplitudeValue = 0.0; 
           string valueText = "";
           unitsPrefix = new UnitsPrefix();

            if(graph == 0 && selectedCursor == harmonicCursor)
            {
                Graph0FFTLineNo = cursorProperties.HarmonicCursorFFTLineNo[0];
                auxHarmonicIndexLabel.Text = "#" + cursorProperties.MainHarmonicIndex.ToString();
            }
            else
            {
                Graph0FFTLineNo = cursorProperties.MainCursorFFTLineNo;
            }
            double[] ampValue = (double[])fftValues[graph];
            if (ampValue[(int)Graph0FFTLineNo] != short.MinValue)
            {
                if (this.YaxisInDb)
                {
                    amplitudeValue = ampValue[(int)Graph0FFTLineNo] / 100;
                    ampWithCorFreqOn[graph] = amplitudeValue * 100;
                    string format = "f" + noOfDecimals;
                    string updatedAmplitude = amplitudeValue.ToString(format, System.Threading.Thread.CurrentThread.CurrentCulture);
                    valueText = updatedAmplitude;
                }
                else
                {
                    amplitudeValue = ampValue[(int)Graph0FFTLineNo];
                    ampWithCorFreqOn[graph] = amplitudeValue;
                    valueText = unitsPrefix.ValueToPrefixUnitsCursorValue(amplitudeValue, 4, FormatType.Eng, noOfDecimals);
                }
                ((CppLabel)valueLabels[graph]).Text = valueText;
            }
            else
            {
                ((CppLabel)valueLabels[graph]).Text = "- - - ";
            }
        }

        /// <summary>
        /// Shows an externally supplied corrected linear amplitude with a "c" prefix and 12 as the
        /// digit argument. Graph number 3 means the auxiliary label and stores into
        /// ampWithCorFreqOn[1], matching the GraphNumber that UpdateAuxCursorValueLabel puts on its
        /// event. A short.MinValue input shows "- - - ".
        /// </summary>
        public void UpdateCorrectedEngineeringValueLabel(double value, int graph)
        {
            double amplitudeValue = 0.0;
            string valueText = "";
            unitsPrefix = new UnitsPrefix();

            if (value != short.MinValue)
            {
                amplitudeValue = value;
                valueText = unitsPrefix.ValueToPrefixUnitsCursorValue(amplitudeValue, 12, FormatType.Eng, noOfDecimals);
                if (graph == 3)
                {
                    auxCursorValueLabel.Text = "c" + valueText;
                    ampWithCorFreqOn[1] = amplitudeValue;
                }
                else
                {
                    ((CppLabel)valueLabels[graph]).Text = "c" + valueText;
                    ampWithCorFreqOn[graph] = amplitudeValue;
                }
            }
            else
            {
                ((CppLabel)valueLabels[graph]).Text = "- - - ";
                ampWithCorFreqOn[graph] = amplitudeValue;
            }
        }

        /// <summary>
        /// Only parameter 1 is handled: it sets the observation time, parsed with double.Parse in
        /// the current culture, which throws on text that is not a number. Every other parameter
        /// number is ignored.
        /// </summary>
        public void SetValue(short parameterNumber, string value)
        {
            short FunctionName = parameterNumber;
            switch (FunctionName)
            {
                case 1:
                    this.cursorProperties.ObservationTime = double.Parse(value);
                    break;

                default:
                    break;
            }
        }
        /// <summary>
        /// The value comes from FindSelectedToneParamValue, which must run before toneParamValue is
        /// read. A null result shows "- - -".
        /// </summary>
        void UpdateToneCursorValueLabel(bool correctedFrequency, float frequencyValue)
        {
            this.toneParamsLabel.Text = selectedToneParam + ":";
            FindSelectedToneParamValue();
            if (toneParamValue != null)
            {
                this.toneParamValueLabel.Text = toneParamValue + " " + toneParamUnit; 
            }
            else
            {
                this.toneParamValueLabel.Text = "- - -";
            }
        }

        /// <summary>
        /// Fills the auxiliary value label. SymmetricDelta shows the amplitude difference between
        /// its two lines, and Delta shows the frequency difference to the main cursor in that
        /// label. The remaining cursors show the amplitude at their current line, corrected or not.
        /// Both short.MinValue and -327.68 (short.MinValue / 100) count as missing, so a sentinel
        /// is still caught after the dB division.
        /// </summary>
        void UpdateAuxCursorValueLabel(bool correctedFrequency, float frequencyValue)
        {
            double amplitudeValue = short.MinValue;
            string valueText = "";
            short[] tempValues = null;

            if (selectedCursor == symmetricDeltaCursor)
            {
                double value1 = ((double[])fftValues[0])[(int)cursorProperties.SymmetricDeltaCursorFFTLineNo[0]];
                double value2 = ((double[])fftValues[0])[(int)cursorProperties.SymmetricDeltaCursorFFTLineNo[1]];

                // Both lines must hold real data; otherwise amplitudeValue stays at short.MinValue
                // and the label shows "- - - " below.
                if (value1 != short.MinValue && value1 != -327.68 && value2 != short.MinValue && value2 != -327.68)
                {
                    amplitudeValue = value1 - value2;
                    if (this.YaxisInDb)
                    {
                        amplitudeValue = amplitudeValue / 100;
                        string format = "f" + noOfDecimals;
                        string updatedAmplitude = amplitudeValue.ToString(format, System.Threading.Thread.CurrentThread.CurrentCulture);
                        valueText = updatedAmplitude;
                    }
                    else
                    {
                        valueText = unitsPrefix.ValueToPrefixUnitsCursorValue(amplitudeValue, 12, FormatType.Eng, noOfDecimals);
                    }
                }
            }
            else
            {
                if (selectedCursor == harmonicCursor)
                {
                    auxHarmonicIndexLabel.Text = "#" + cursorProperties.MainHarmonicIndex.ToString();
                }
                float mainFFTLineFrequency = 0;
                float otherCursorFFTLineFrequency = 0;
                float frequency = 0;
                // Delta writes its label here and is excluded from the final write below, so its
                // frequency text is not overwritten.
                if (selectedCursor == deltaCursor)
                {
                    mainFFTLineFrequency = fftXAxis.GetFrequency(cursorProperties.MainCursorFFTLineNo);
                    otherCursorFFTLineFrequency = fftXAxis.GetFrequency(cursorProperties.DeltaCursorFFTLineNo);
                    frequency = otherCursorFFTLineFrequency - mainFFTLineFrequency;
                    valueText = FrequencyToKHz(frequency);
                    auxCursorValueLabel.Text = valueText;
                }
                else
                {
                    if (!correctedFrequency)
                    {
                        if (this.YaxisInDb)
                        {
                            amplitudeValue = ((double[])fftValues[0])[(int)selectedCursor.CurrentCursorFFTLineNo] / 100;
                            ampWithCorFreqOn[1] = amplitudeValue * 100;
                            string format = "f" + noOfDecimals;
                            string updatedAmplitude = amplitudeValue.ToString(format, System.Threading.Thread.CurrentThread.CurrentCulture);
                            valueText = updatedAmplitude;
                        }
                        else
                        {
                            amplitudeValue = ((double[])fftValues[0])[(int)selectedCursor.CurrentCursorFFTLineNo];
                            ampWithCorFreqOn[1] = amplitudeValue;
                            valueText = unitsPrefix.ValueToPrefixUnitsCursorValue(amplitudeValue, 12, FormatType.Eng, noOfDecimals);
                        }
                    }
                    else
                    {
                        // A corrected linear amplitude leaves through the event as graph 3, and
                        // the final write below skips this case so that the event's result is not
                        // overwritten. A corrected dB amplitude adds AmplOffset plus 0.5 before
                        // the divide by 100 and is marked with "c".
                        if (!this.YaxisInDb)
                        {
                            
                            CorrectedFrequencyEventArgs e = new CorrectedFrequencyEventArgs(0, 0, 0);
                            tempValues = (short[])fftRawValues[0];
                            short ampWithoutCorFreqRaw = tempValues[(int)Graph0FFTLineNo];
                            amplitudeValue = (double)(ampWithoutCorFreqRaw + (AmplOffset + 0.5));
                            e.correctedAmplitude = amplitudeValue;
                            e.GraphNumber = 3;
                            e.correctedFrequencyValue = frequencyValue;
                            GotCorrectedFrequency(this,e);
                        }
                        else
                        {
                            double ampValue = ((double[])fftValues[0])[(int)selectedCursor.CurrentCursorFFTLineNo];
                            amplitudeValue = (double)(ampValue + (AmplOffset + 0.5)) / 100;
                            ampWithCorFreqOn[1] = amplitudeValue * 100;

                            string format = "f" + noOfDecimals;
                            string updatedAmplitude = amplitudeValue.ToString(format, System.Threading.Thread.CurrentThread.CurrentCulture);
                            valueText = "c" + updatedAmplitude;
                        }
                    }
                }
            }
            if (selectedCursor != deltaCursor)
            {
                if (!correctedFrequency || this.YaxisInDb)
                {
                    if (amplitudeValue != short.MinValue && amplitudeValue != -327.68)
                    {
                        auxCursorValueLabel.Text = valueText;
                    }
                    else
                    {
                        auxCursorValueLabel.Text = "- - - ";
                    }
                }
            }
            auxCursorParameterTitleLabel.Text = selectedCursor.valueName;
        }

        /// <summary>
        /// Shows the amplitude of the selected harmonic (MainHarmonicIndex minus one) in the
        /// auxiliary label, as dB divided by 100 or with engineering prefixes. It relies on the
        /// shared unitsPrefix field being assigned earlier, for example by UpdateCursorValueLabel.
        /// Both sentinel forms show "- - - ".
        /// </summary>
        void UpdateHarmonicCursorValueLabel()
        {
            double amplitudeValue = 0.0;
            string valueText = "";

            if (this.YaxisInDb)
            {
                amplitudeValue = ((double[])fftValues[0])[(int)cursorProperties.HarmonicCursorFFTLineNo[(int)cursorProperties.MainHarmonicIndex - 1]] / 100;
                string format = "f" + noOfDecimals;
                string updatedAmplitude = amplitudeValue.ToString(format, System.Threading.Thread.CurrentThread.CurrentCulture);
                valueText = updatedAmplitude;
            }
            else
            {
                amplitudeValue = ((double[])fftValues[0])[(int)cursorProperties.HarmonicCursorFFTLineNo[(int)cursorProperties.MainHarmonicIndex - 1]];
                valueText = unitsPrefix.ValueToPrefixUnitsCursorValue(amplitudeValue, 12, FormatType.Eng, noOfDecimals);
            }

            if (amplitudeValue != short.MinValue && amplitudeValue != -327.68)
            {
                auxCursorValueLabel.Text = valueText;
            }
            else
            {
                auxCursorValueLabel.Text = "- - - ";
            }
            
            auxCursorParameterTitleLabel.Text = selectedCursor.valueName;
        }

        #endregion
    }
}
