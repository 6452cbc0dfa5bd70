namespace PRIROLOR.BasicEnv.Presentation
{
    using System;
    using System.Collections;
    using System.Windows.Forms;
    using PRIROLOR.Platform;
    using PRIROLOR.Platform.Utility;

    /// <summary>
    /// Summary description for Spectrum.
    /// </summary>
    public partial class CppFFTSpectrumView : CppCompositeControl, ILocalizable
    {
        #region SymmetricDeltaCursor Class

        /// <summary>
        /// This Class is used for the symmetric delta cursor in the FFT
        /// Spectrum view
        /// </summary>
        private partial class SymmetricDeltaCursor : Cursor
        {
            #region Public Methods
            /// <summary>
            /// This method handles the soft key presses
            /// </summary>
            /// <param name="keyDirection">This parameter identifies the direction in
            /// which the soft keys have been pressed
            /// </param>
            /// <param name="fftValuesArray">This array contains the V and H
            /// components of the FFT analyser output signal
            /// </param>
            public override void SoftKeyPressed(Int32 keyDirection, ArrayList fftValuesArray)
            {
                HandleSymmetricSoftKeyPressed(keyDirection);
                UpdateSymmetricDeltaDiff();
            }

            /// <summary>
            /// This method handles the passing of the start and end of tapped
            /// coordinates from the From-To cursor after a stylus tap
            /// </summary>
            /// <param name="startFFTLineNo">This parameter indicates the start
            /// of the tap</param>
            /// <param name="endFFTLineNo">This parameter indicates the end of the
            /// tap</param>
            /// <param name="fftValuesArray">This array contains the V and H
            /// components of the FFT analyser output signal
            /// </param>	
            public override void StylusIsTapped(Int16 startFFTLineNo,
                Int16 endFFTLineNo, ArrayList fftValuesArray)
            {
                // Only element 0 of the array is read here, and the local is never used
                // afterwards, but the cast still throws if element 0 is not a double array.
                double[] fftValues = (double[])fftValuesArray[0];
                Int16 temp;
                // A drag from right to left gives an end before the start; swapping them makes
                // element 0 always the lower line and element 1 the higher one.
                if (endFFTLineNo < startFFTLineNo)
                {
                    temp = endFFTLineNo;
                    endFFTLineNo = startFFTLineNo;
                    startFFTLineNo = temp;
                }
                // The main cursor goes to the integer midpoint, rounded down. For example, a tap
                // from 10 to 15 puts it on 12, with the pair at 10 and 15.
                cursorProperties.MainCursorFFTLineNo =
                    (Int16)(startFFTLineNo + (Int16)((endFFTLineNo - startFFTLineNo) / 2));
                cursorProperties.SymmetricDeltaCursorFFTLineNo[1] = endFFTLineNo;
                cursorProperties.SymmetricDeltaCursorFFTLineNo[0] = startFFTLineNo;
                UpdateSymmetricDeltaDiff();

            }
            
            /// <summary>
            /// This method handles the passing of the tapped coordinate from
            /// the Symmetric cursor after a stylus tap
            /// </summary>
            /// <param name="newFFTLineNo">This parameter indicates the new position
            /// of the main cursor</param>
            /// <param name="fftValuesArray">This array contains the V and H
            /// components of the FFT analyser output signal
            /// </param>	
            public override void StylusIsTapped(Int16 newFFTLineNo, ArrayList fftValuesArray)
            {
                // Only element 0 is read and the local is unused, but the cast still throws if
                // that element is not a double array.
                double[] fftValues = (double[])fftValuesArray[0];
                // Only the main cursor moves here; UpdateSymDeltaCursor then repositions the pair
                // around it.
                cursorProperties.MainCursorFFTLineNo = newFFTLineNo;
                UpdateSymDeltaCursor();
            }
            #endregion

            #region Private Methods

            /// <summary>
            /// Handles the Key Presses
            /// </summary>
            /// <param name="keyDirection">
            /// This parameter gives the direction of the soft key pressed
            /// </param>
            private void HandleSymmetricContinuousSoftKeyPress(Int32 keyDirection)
            {
                // The step is the display resolution in whole lines, with a minimum of one. delta1
                // is the base step and delta2 is the accelerated step.
                Int16 delta1 = 00;
                Int16 delta2 = 00;
                if (cursorProperties. DisplayResolution >= 1)
                {
                    delta1 = (Int16)cursorProperties.DisplayResolution;
                    delta2 = delta1;
                }
                else
                {
                    delta1 = 1;
                    delta2 = 1;
                }

                // The step grows the longer the key is held: double above 15 counts, triple above
                // 35, and quadruple above 60. Exactly 35 or exactly 60 matches no branch, so those
                // counts keep the single step.
                if (acclCnt > 15
                    && acclCnt < 35)
                {
                    delta2 = (Int16)(delta1 * 2);
                }
                else
                    if (acclCnt > 35
                        && acclCnt < 60)
                    {
                        delta2 = (Int16)(delta1 * 3);
                    }
                    else
                        if (acclCnt > 60)
                        {
                            delta2 = (Int16)(delta1 * 4);
                        }

                if (1 == keyDirection)
                {
                    // The upper cursor may only move the full accelerated step when that keeps it
                    // below the maximum and keeps the mirrored lower cursor at or above the
                    // minimum.
                    if (cursorProperties.MaxCursorFFTLineNo - delta2 >
                        cursorProperties.SymmetricDeltaCursorFFTLineNo[1] &&
                        cursorProperties.SymmetricDeltaCursorFFTLineNo[0] - delta2 >=
                        cursorProperties.MinCursorFFTLineNo)
                    {
                        cursorProperties.SymmetricDeltaCursorFFTLineNo[1] += delta2;
                        // The upper cursor is clamped to MaxCursorFFTLineNo - delta1 + 1. For
                        // example, with a maximum of 400 and delta1 of 4, it stops at 397.
                        if ((cursorProperties.SymmetricDeltaCursorFFTLineNo[1]) + delta1
                            >= cursorProperties.MaxCursorFFTLineNo)
                        {
                            cursorProperties.SymmetricDeltaCursorFFTLineNo[1]
                                = (Int16)(cursorProperties.MaxCursorFFTLineNo - delta1 + 1);
                        }

                        // The lower cursor is mirrored around the main cursor, so the pair stays
                        // symmetric. For example, with the main cursor at 100 and the upper at
                        // 112, the lower goes to 88.
                        cursorProperties.SymmetricDeltaCursorFFTLineNo[0]
                            = (Int16)(cursorProperties.MainCursorFFTLineNo -
                            (cursorProperties.SymmetricDeltaCursorFFTLineNo[1] -
                            cursorProperties.MainCursorFFTLineNo));
                    }
                    else
                    {
                        // Near an edge the pair widens by a single line on each side. Clearing
                        // isSoftKeyDown then ends the continuous repeat.
                        if (cursorProperties.MaxCursorFFTLineNo > cursorProperties.SymmetricDeltaCursorFFTLineNo[1] &&
                            cursorProperties.SymmetricDeltaCursorFFTLineNo[0] > cursorProperties.MinCursorFFTLineNo)
                        {
                            cursorProperties.SymmetricDeltaCursorFFTLineNo[1] ++;
                            cursorProperties.SymmetricDeltaCursorFFTLineNo[0]--;
                            isSoftKeyDown = false;
                        }
                    }
                }
                else
                {
                    // BasebandOffset adds to the lower margin, so the upper cursor must stay more
                    // than delta2 plus that offset above the minimum before it can shrink.
                    if (cursorProperties.MinCursorFFTLineNo + delta2 + cursorProperties.BasebandOffset <
                        cursorProperties.SymmetricDeltaCursorFFTLineNo[1])
                    {
                        // The pair may shrink by the full step only if neither cursor would cross
                        // the main cursor.
                        if (cursorProperties.SymmetricDeltaCursorFFTLineNo[1] - delta2
                            >= cursorProperties.MainCursorFFTLineNo
                            && (cursorProperties.SymmetricDeltaCursorFFTLineNo[0] + delta2
                            <= cursorProperties.MainCursorFFTLineNo))
                        {

                            cursorProperties.SymmetricDeltaCursorFFTLineNo[1] -= delta2;

                            cursorProperties.SymmetricDeltaCursorFFTLineNo[0]
                                = (Int16)(cursorProperties.MainCursorFFTLineNo -
                                (cursorProperties.SymmetricDeltaCursorFFTLineNo[1]
                                - cursorProperties.MainCursorFFTLineNo));
                        }
                        else
                        {

                            // If the full step would cross the main cursor, the pair shrinks by
                            // one line instead and the key repeat stops. The pair can collapse
                            // onto the main cursor but never crosses it.
                            if (cursorProperties.SymmetricDeltaCursorFFTLineNo[1] - 1
                                >= cursorProperties.MainCursorFFTLineNo
                                && (cursorProperties.SymmetricDeltaCursorFFTLineNo[0] + 1
                                <= cursorProperties.MainCursorFFTLineNo))
                            {
                                cursorProperties.SymmetricDeltaCursorFFTLineNo[1]--;

                                cursorProperties.SymmetricDeltaCursorFFTLineNo[0]
                                    = (Int16)(cursorProperties.MainCursorFFTLineNo -
                                    (cursorProperties.SymmetricDeltaCursorFFTLineNo[1]
                                    - cursorProperties.MainCursorFFTLineNo));
                                isSoftKeyDown = false;
                            }
                        }
                    }
                }
            }

            #endregion
        }

        #endregion

        #region HarmonicCursor Class

        /// <summary>
        /// This Class is used for the Harmonic Cursor in the FFT Spectrum
        /// view
        /// </summary>
        private class HarmonicCursor : Cursor
        {
            /// <summary>
            /// Member to hold fft x-axis
            /// </summary>
            private CppFFTXAxis fftXaxis;

            #region Initialise
            /// <summary>
            /// Constructor of the Harmonic Cursor Class
            /// </summary>
            /// <param name="cursorProperties">
            /// This parameter gives the cursor properties
            /// </param>
            /// <param name="fftXAxisRef">
            /// This parameter gives the refrence to the FFT X-Axis
            /// </param>
            public HarmonicCursor(CursorProperties cursorProperties,
                CppFFTXAxis fftXAxisRef)
                : base(cursorProperties)
            {
                // Harmonic indexes are 1-based, from 1 to 10. Index 1 is the fundamental, and slot
                // index-1 of HarmonicCursorFFTLineNo is the selected harmonic.
                valueName = "THD:";
                cursorProperties.MainHarmonicIndex = 1;
                fftXaxis = fftXAxisRef;
            }
            #endregion
            #region Public Methods
            /// <summary>
            /// This method handles the cursor when a hard key gets pressed
            /// </summary>
            /// <param name="keyDetails">This parameter indicates which key has
            /// been pressed</param>
            /// <param name="fftValuesArray">This array contains the V and H
            /// components of the FFT analyser output signal
            /// </param>	
            public override void HardKeyPressed(Keys keyDetails, ArrayList fftValuesArray)
            {
                // Any key other than Right counts as direction 2, the backward direction. Harmonic
                // positions are rebuilt after every key.
                int direction = 2;
                if (keyDetails.Equals(Keys.Right))
                {
                    direction = 1;
                }
                KeyPressed(direction);
                Initialize(fftValuesArray);
            }
            #endregion

            #region Properties

            /// <summary>
            /// This method gets the Harmonic cursor positions
            /// </summary>
            /// <returns>Returns the Cursor FFT Line Nos</returns>
            public override Int16[] CursorFFTLineNos
            {
                get
                {
                    // A fresh array is returned on every read, so callers cannot change the stored
                    // harmonic positions through it.
                    Int16[] cursorFFTLineNos = new Int16[10];
                    for (int i = 0; i < 10; i++)
                    {
                        cursorFFTLineNos[i] =
                            cursorProperties.HarmonicCursorFFTLineNo[i];
                    }
                    return cursorFFTLineNos;
                }
            }

            /// <summary>
            /// This method gets the Harmonic cursor fft line Nos
            /// </summary>
            /// <returns>Returns the Cursor FFT Line Nos</returns>
            public override Int16 CurrentCursorFFTLineNo
            {
                get
                {
                    // Reading or writing this before MainHarmonicIndex is at least 1 would index
                    // element -1 and throw.
                    return cursorProperties.HarmonicCursorFFTLineNo[
                        cursorProperties.MainHarmonicIndex - 1];
                }
                set
                {
                    cursorProperties.HarmonicCursorFFTLineNo[
                        cursorProperties.MainHarmonicIndex - 1] = value;
                }
            }
            #endregion

            #region Private Methods

            /// <summary>
            /// This method initializes the Harmonic Cursor Class
            /// </summary>
            /// <param name="fftValuesArray">
            /// This parameter gives the V and H value of the 
            /// Spectrum
            /// </param>
            public override void Initialize(ArrayList fftValuesArray)
            {
                float fundamentalFrequency = 0;

                // The main cursor is treated as lying on harmonic number MainHarmonicIndex. The
                // fundamental is found by dividing its frequency by that index.
                cursorProperties.MainFrequency =
                    fftXaxis.GetFrequency(cursorProperties.MainCursorFFTLineNo);

                float minFrequency = fftXaxis.GetFrequency(
                    cursorProperties.MinCursorFFTLineNo);

                // With an index of 0, the fundamental stays 0 Hz, so all ten harmonic frequencies
                // become 0.
                if (cursorProperties.MainHarmonicIndex != 0)
                {
                    fundamentalFrequency =
                        (float)(cursorProperties.MainFrequency /
                        cursorProperties.MainHarmonicIndex);

                    // The fundamental is never allowed below the lowest frequency shown. For
                    // example, a main cursor at 30 Hz on harmonic 3, with a 20 Hz minimum, gives
                    // 10 Hz, which is raised to 20 Hz.
                    if (fundamentalFrequency < minFrequency)
                    {
                        fundamentalFrequency = minFrequency;
                    }
                }

                for (Int16 itr = 0; itr < 10; itr++)
                {
                    // Harmonic n, for n from 1 to 10, lies at n times the fundamental. For
                    // example, a 50 Hz fundamental gives 50, 100, up to 500 Hz.
                    cursorProperties.HarmonicFrequencies[itr] =
                        (float)((itr + 1) * fundamentalFrequency);
                }

                for (Int16 itr = 0; itr < 10; itr++)
                {
                    cursorProperties.HarmonicCursorFFTLineNo[itr]
                        = fftXaxis.GetFFTLineNoFromHarmonicFrequency(
                            cursorProperties.HarmonicFrequencies[itr]);

                }
            }

            /// <summary>
            /// This method calculates the harmonic cursor value
            /// </summary>
            /// <param name="harmonicValues">
            /// This parameter gives the array of harmonic values
            /// </param>
            public void UpdateValue(double[] harmonicValues)
            {
                // The THD is the root sum square of harmonics 2 to 10, divided by the root sum
                // square of all ten, times 100. A value of -32768 marks a missing harmonic, which
                // is skipped.
                double cursorValue = 0;
                double spectrum = 0;
                double SqrtSum = 0;

                // Element 0 is the fundamental and is left out of the distortion sum.
                for (int itr = 1; itr < 10; itr++)
                {
                    if (-32768d != harmonicValues[itr])
                    {
                        spectrum = harmonicValues[itr];
                        spectrum = spectrum * spectrum;
                        SqrtSum += spectrum;
                    }
                }
                spectrum = Math.Sqrt(SqrtSum);

                // When the fundamental is missing, the THD stays 0. If every value is 0, 0/0 gives
                // NaN.
                if (-32768d != harmonicValues[0])
                {
                    double root = 0;
                    root = harmonicValues[0];
                    root = root * root;
                    // For example, a fundamental of 1.0 with a single harmonic of 0.1 gives 0.1 /
                    // sqrt(1.01) * 100, which is about 9.95 %.
                    cursorValue = spectrum / Math.Sqrt(SqrtSum + root) * 100;
                }
                this.cursorValue = cursorValue;
            }			

            /// <summary>
            /// Handles the Key Presses
            /// </summary>
            /// <param name="keyDirection">
            /// This parameter gives the direction of the soft key pressed
            /// </param>
            /// <param name="fftValuesArray">
            /// This parameter gives the V and H value of the Spectrum
            /// </param>
            public override void SoftKeyPressed(Int32 keyDirection, ArrayList fftValuesArray)
            {
                if (2 == keyDirection)
                {
                    // Moving back to a lower harmonic is allowed only if that harmonic has a line,
                    // since -1 means the line falls outside the axis. The main cursor then jumps
                    // onto it.
                    if ((cursorProperties.MainHarmonicIndex > 1) &&
                        (cursorProperties.MainHarmonicIndex <= 10) &&
                        (cursorProperties.HarmonicCursorFFTLineNo[
                        cursorProperties.MainHarmonicIndex - 2] != -1))
                    {
                        cursorProperties.MainHarmonicIndex -= 1;
                        cursorProperties.MainCursorFFTLineNo
                            = cursorProperties.HarmonicCursorFFTLineNo[
                            cursorProperties.MainHarmonicIndex - 1];
                    }
                }
                else
                {
                    if (1 == keyDirection)
                    {
                        // Moving up is bounded at harmonic 10. Slot MainHarmonicIndex is the next
                        // harmonic's line, which must not be -1.
                        if ((cursorProperties.MainHarmonicIndex < 10) &&
                            (cursorProperties.MainHarmonicIndex >= 1) &&
                            (cursorProperties.HarmonicCursorFFTLineNo[
                            cursorProperties.MainHarmonicIndex] != -1))
                        {
                            cursorProperties.MainHarmonicIndex += 1;
                            cursorProperties.MainCursorFFTLineNo
                                = cursorProperties.HarmonicCursorFFTLineNo[
                                cursorProperties.MainHarmonicIndex - 1];
                        }
                    }
                }
            }
			
            	
            /// <summary>
            /// This method handles the passing of the tapped coordinate from
            /// the Harmonic cursor after a stylus tap
            /// </summary>
            /// <param name="newFFTLineNo">This parameter indicates the new position
            /// of the main cursor</param>
            /// <param name="fftValuesArray">This array contains the V and H
            /// components of the FFT analyser output signal
            /// </param>	
            public override void StylusIsTapped(Int16 newFFTLineNo, ArrayList fftValuesArray)
            {
                // A tap puts the main cursor on the current harmonic and rebuilds all ten
                // positions from it. The harmonic index is unchanged.
                cursorProperties.MainCursorFFTLineNo = newFFTLineNo;
                Initialize(fftValuesArray);
            }
	
            #endregion

            #region Implementation of IDisposable
            /// <summary>
            /// Implements IDisposable::Dispose
            /// </summary>
            public void Dispose()
            {
                // Suppressing finalization before the cleanup matters only for subclasses, because
                // this class has no finalizer.
                GC.SuppressFinalize(this);
                Dispose(true);
            }
		
            /// <summary>
            /// Releases the resources for this instance and optionally the other objects
            /// referenced by this instance
            /// </summary>
            /// <param name="disposing">True for also releasing the other objects
            /// referenced by this instance</param>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    fftXaxis = null;
                }
            }
            #endregion
        }

        #endregion

    }
}
