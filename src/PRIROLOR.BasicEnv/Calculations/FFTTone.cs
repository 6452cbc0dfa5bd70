/*
 * Finds tonal components in a spectrum of per-line levels and rates how far each one stands out of
 * the surrounding noise. DoToneAssessment copies the input and lets DetermineNoisePause mark every
 * line as Noise or NoisePause. It then repeatedly asks GetNextToneCandidate for the next prominent
 * peak, fixes a band around it with SetCriticalBand, and measures it with CalculatePureToneLevel
 * and CalculateMaskingNoiseLevel before storing an FFTToneData in the ToneObject. The helpers pass
 * most data through shared fields: m_spectrumClassification, m_currentToneLineIndex and m_toneData
 * are read and rewritten by nearly every step. So DetermineNoisePause must run first, and
 * SetCriticalBandBorders must set the band fields before IsTone or the level calculations read
 * them. Derived classes supply CalculateCentreFrequency and PenaltyFromAudibility; the base
 * versions return false and throw.
 */
using System;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Calculations {

    /// <summary>
    /// All working data lives in instance fields that each assessment resets or rewrites, so one
    /// instance runs one assessment at a time and later calls see the values left by earlier ones.
    /// </summary>
    public class FFTTone {

        /// <summary>
        /// Starting value for every maximum search below, and the audibility passed on when no
        /// stored tone is chosen; it equals the smallest short value, the type levels are cast to.
        /// </summary>
        protected const double LOWEST_LEVEL_VALUE = -32768;
        /// <summary>
        /// Width in Hz given to a critical band whose centre is at or below 500 Hz; above that the
        /// width is a fifth of the centre frequency.
        /// </summary>
        protected const float MINIMUM_CRITICAL_BANDWIDTH = 100;
        /// <summary>
        /// Marks a peak index or run position that has not been found; CalculatePureToneLevel also
        /// compares its -1 against idx.
        /// </summary>
        protected const short UNDEFINED_VALUE = -1;
        /// <summary>
        /// Subtracted from summed levels when IsWindowHanning is set: FindTonesInBand removes it
        /// plus 0.5 from runs of more than one line, CalculateMaskingNoiseLevel removes it from the
        /// masking level.
        /// </summary>
        protected const float HANNING_CORRECTION_FACTOR = 180;

        /// <summary>
        /// Level constants are written as 100 times the dB count in their names and are compared
        /// with differences of m_fftData values; FIVE_DB and FOUR_AND_HALF_DB are also compared
        /// with frequencies in Hz below, as 500 and 450.
        /// </summary>
        protected const double THREE_DB = 300;
        protected const float FOUR_DB = 400;
        protected const float FOUR_AND_HALF_DB = 450;
        protected const float FIVE_DB = 500;
        protected const float SIX_DB = 600;
        protected const float TEN_DB = 1000;

        /// <summary>
        /// Enables the Hanning correction in FindTonesInBand and CalculateMaskingNoiseLevel; set
        /// through IsWindowHanning before DoToneAssessment.
        /// </summary>
        protected bool m_isWindowHanning;
        /// <summary>
        /// Outcome of the last CalculateMaskingNoiseLevel in the candidate loop; reset at the start
        /// of each assessment.
        /// </summary>
        protected bool m_isMaskingLevelOk;
        /// <summary>
        /// Set when a candidate fails; the loop then marks its line Tone and its neighbours
        /// ToneContent and clears the flag again.
        /// </summary>
        protected bool m_isRemoveToneCandidate;

        /// <summary>
        /// One SpectrumClassifier value per line of m_fftData. DetermineNoisePause fills it with
        /// Noise and NoisePause; later steps overwrite lines with Tone, ToneCandidate and
        /// ToneContent, which hides them from GetNextToneCandidate because it looks only for
        /// NoisePause runs.
        /// </summary>
        protected byte[] m_spectrumClassification;

        /// <summary>
        /// Count of lines taken from the input; DoToneAssessment adds one to it when
        /// LowestFrequency is non-zero, and the new value stays for later calls.
        /// </summary>
        protected short m_numberOfFFTLines = 6400;
        /// <summary>
        /// Line of the candidate being assessed; GetNextToneCandidate moves it to the accepted peak
        /// and the loop in DoToneAssessment steps it one further, so the next search starts to the
        /// right.
        /// </summary>
        protected short m_currentToneLineIndex;

        /// <summary>
        /// Bit set of FFT_ArrowBits flags gathered over one assessment and exposed through
        /// StatusCode.
        /// </summary>
        protected int m_statusCode;

        /// <summary>
        /// Frequency in Hz of m_fftData[0]; every line frequency below is LowestFrequency + line *
        /// m_frequencyResolution.
        /// </summary>
        protected float m_lowestFrequency;
        /// <summary>
        /// Hz per line, FrequencySpan / NumberOfFFTLines; 20000 / 6400 gives 3.125.
        /// </summary>
        protected float m_frequencyResolution;

        protected int m_frequencySpan = 20000;		// [Hz]
        /// <summary>
        /// Smallest rise or fall between neighbouring lines that DetermineNoisePause treats as a
        /// slope edge, in the same units as m_fftData.
        /// </summary>
        protected double m_toneSeekCriterion = 100;

        /// <summary>
        /// Both status fields are tested with &gt; Failed, so that test depends on the declared
        /// order of the enum members.
        /// </summary>
        protected CriticalBandStatus m_criticalBandStatus;
        protected ToneStatus m_pureToneStatus;

        /// <summary>
        /// Working copy of the assessed lines, NumberOfFFTLines entries, indexed the same as
        /// m_spectrumClassification.
        /// </summary>
        protected double[] m_fftData;
        /// <summary>
        /// Collects accepted FFTToneData, their count and the final ToneAdjustment; a new one is
        /// made on each DoToneAssessment.
        /// </summary>
        protected ToneObject m_toneObject;

        /// <summary>
        /// GetNextToneCandidate creates a fresh instance, the band and level methods fill its
        /// fields, and it is added to m_toneObject when the tone is accepted.
        /// </summary>
        protected FFTToneData m_toneData;	// only used as an auxiliary variable

        /// <summary>
        /// Checked once per candidate in DoToneAssessment, so setting it through
        /// IsAssessmentAborted stops the search after the current candidate.
        /// </summary>
        private bool m_isAssessmentAborted;

        /// <summary>
        /// Raised with null event arguments when isNoisySignalMsgRequired is set and progress moves
        /// to a new even percent; it is invoked without a null check, so a handler must be attached
        /// in that mode.
        /// </summary>
        public System.EventHandler tonelineProgress;
        /// <summary>
        /// Last percent reported, so each even value fires the event once; it is not reset between
        /// assessments.
        /// </summary>
        protected short oldToneAssProgressPercent;
        /// <summary>
        /// Progress of the candidate loop, m_currentToneLineIndex * 100 / m_numberOfFFTLines,
        /// readable from the handler.
        /// </summary>
        public short tAprogressPercent;

        public FFTTone() {
            m_criticalBandStatus = CriticalBandStatus.Ok;
            m_pureToneStatus = ToneStatus.Ok;
        }

        /// <summary>
        /// Runs a full assessment over fftSpectrumData, which needs at least NumberOfFFTLines + 1
        /// entries, and leaves its results in ToneObject and StatusCode. Any exception from the
        /// steps is rethrown wrapped, with the original as inner exception.
        /// </summary>
        public void DoToneAssessment(double[] fftSpectrumData, bool isNoisySignalMsgRequired) {

            short offset = 0;
            short upperLimit = 0;
            short count = 0;
            short idx0 = 0;
            short mostProminentToneLine = 0;

            float maxAudibility = (float)LOWEST_LEVEL_VALUE;
            float fftToneAudibility = (float)LOWEST_LEVEL_VALUE;
            float minimalCriticalBandWidth = 0;
            
            float modifiedAudibility;
            short referenceLine = 0;

            float toneLine;
            float referenceLevel;
            
            short line;

            m_isMaskingLevelOk = false;
            m_criticalBandStatus = CriticalBandStatus.Ok;
            m_pureToneStatus = ToneStatus.Ok;

            m_statusCode = 0;
            m_isRemoveToneCandidate = false;

            // Computed from the line count before the increment below, so both branches use the
            // same resolution.
            m_frequencyResolution = (float)FrequencySpan / NumberOfFFTLines;

            upperLimit = (short)(NumberOfFFTLines + 1);
            if (m_lowestFrequency == 0) {
                offset = 1;
                m_lowestFrequency = m_frequencyResolution;
            }
            else {
                offset = 0;
                NumberOfFFTLines++;
            }

            // Both branches copy exactly NumberOfFFTLines values, so the array is filled
            // completely.
            m_fftData = new double[NumberOfFFTLines];

            for (line = offset; line < upperLimit; line++) {
                m_fftData[count++] = fftSpectrumData[line];
            }

            // Every entry is written by DetermineNoisePause before any read.
            m_spectrumClassification = new byte[NumberOfFFTLines];

            m_toneObject = new ToneObject();
            try {
                m_currentToneLineIndex = 0;

                DetermineNoisePause();

                // Each pass handles one candidate: GetNextToneCandidate sets
                // m_currentToneLineIndex and a fresh m_toneData, and the band and level steps
                // below fill that m_toneData.
                while (GetNextToneCandidate() && !IsAssessmentAborted) {
                    m_criticalBandStatus = SetCriticalBand();

                    // A band status not above Failed rejects the candidate without any level
                    // measurement.
                    if (m_criticalBandStatus > CriticalBandStatus.Failed) {

                        m_pureToneStatus = CalculatePureToneLevel();
                        m_isMaskingLevelOk = CalculateMaskingNoiseLevel();

                        if ((m_pureToneStatus > ToneStatus.Failed) && m_isMaskingLevelOk) {

                            // Frequency-dependent term added to the tone-to-masking difference:
                            // 100 * (2 + log10(1 + (fc / 502)^2.5)). At fc = 502 Hz this is 100 *
                            // (2 + log10 2), about 230.1, and it grows with fc.
                            modifiedAudibility = (float)(100 * (2 + Math.Log10(1 + Math.Pow(m_toneData.CriticalBandCentreFrequency / 502, 2.5))));
                            m_toneData.Audibility = m_toneData.TotalToneLevel - m_toneData.MaskingNoiseLevel + modifiedAudibility;

                            // Largest audibility among stored tones; the exact value is searched
                            // for again after the loop.
                            if (m_toneData.Audibility > maxAudibility) {
                                maxAudibility = m_toneData.Audibility;
                            }

                            if (m_toneData != null) {
                                // Recomputed from ToneLineIndex because FindTonesInBand overwrites
                                // ToneFrequency during the band and level steps.
                                m_toneData.ToneFrequency = LowestFrequency + m_frequencyResolution * m_toneData.ToneLineIndex;

                                m_toneObject.ToneResultData.Add(m_toneData);
                                m_toneObject.ToneCount++;

                                // Flags are only ORed in, so one TwinPeaks or wide band among the
                                // stored tones is enough to set the bit.
                                if (m_pureToneStatus == ToneStatus.TwinPeaks) {
                                    m_statusCode |= (int)FFT_ArrowBits.AB_SPECIALPROBLEMWITHRESULTS;
                                }
                                if (m_criticalBandStatus == CriticalBandStatus.ToneWide) {
                                    m_statusCode |= (int)FFT_ArrowBits.AB_PUTBANDINLOWFREQUENCIES;
                                }
                                if (m_criticalBandStatus == CriticalBandStatus.TooWide) {
                                    m_statusCode |= (int)FFT_ArrowBits.AB_FREQUENCYSPANTOOLOW;
                                }

                                // Dropped so the stored instance is not changed by later steps;
                                // the next GetNextToneCandidate makes a new one.
                                m_toneData = null;
                            }
                        }
                        else {
                            m_isRemoveToneCandidate = true;
                        }
                    }
                    else {
                        m_isRemoveToneCandidate = true;
                    }

                    // Rejected candidate: its line becomes Tone and the non-Noise lines on both
                    // sides become ToneContent up to the first Noise line, so no part of that peak
                    // is offered again as a NoisePause run.
                    if (m_isRemoveToneCandidate) {
                        idx0 = (short)(m_currentToneLineIndex - 1);
                        m_spectrumClassification[m_currentToneLineIndex] = (int)SpectrumClassifier.Tone;
                        while (idx0 >= 0 && m_spectrumClassification[idx0] != (int)SpectrumClassifier.Noise) {
                            m_spectrumClassification[idx0--] = (int)SpectrumClassifier.ToneContent;
                        }

                        idx0 = (short)(m_currentToneLineIndex + 1);
                        while (idx0 < NumberOfFFTLines && m_spectrumClassification[idx0] != (int)SpectrumClassifier.Noise) {
                            m_spectrumClassification[idx0++] = (int)SpectrumClassifier.ToneContent;
                        }

                        m_isRemoveToneCandidate = false;
                    }
                    // Next search begins one line right of the candidate, whether it was accepted
                    // or not.
                    m_currentToneLineIndex++;
                    
                    if (isNoisySignalMsgRequired) {
                        
                        tAprogressPercent = (short)(m_currentToneLineIndex * 100 / m_numberOfFFTLines);

                        if (oldToneAssProgressPercent != tAprogressPercent && tAprogressPercent % 2 == 0) {
                            oldToneAssProgressPercent = tAprogressPercent;                            
                            tonelineProgress(this, null);
                        }
                    }
                }

                // An abort discards the results only in progress mode; without
                // isNoisySignalMsgRequired the partial list is still evaluated below.
                if (isNoisySignalMsgRequired && IsAssessmentAborted) {
                    m_toneObject.ToneResultData.Clear();
                    m_toneObject.ToneCount = 0;
                    m_toneObject.ToneAdjustment = 0;
                }
                else {
                    // The tone with the highest audibility fixes the band to search; the exact
                    // float match works because maxAudibility was copied from these fields. Within
                    // that band, the ToneCandidate line with the highest PureToneLevel becomes the
                    // most prominent tone, and on a tie the higher line wins.
                    foreach (FFTToneData fty in m_toneObject.ToneResultData) {
                        if (fty.Audibility == maxAudibility) {

                            toneLine = fty.PureToneLevel;
                            referenceLevel = (float)LOWEST_LEVEL_VALUE;

                            for (referenceLine = fty.CriticalBandStartIndex; referenceLine <= fty.CriticalBandEndIndex; referenceLine++) {
                                if ((byte)SpectrumClassifier.ToneCandidate == m_spectrumClassification[referenceLine]) {
                                    foreach (FFTToneData fty2 in m_toneObject.ToneResultData) {

                                        if (fty2.ToneLineIndex == referenceLine) {
                                            referenceLevel = fty2.PureToneLevel;
                                            break;
                                        }
                                    }
                                    if (toneLine <= referenceLevel) {
                                        mostProminentToneLine = referenceLine;
                                        toneLine = referenceLevel;
                                    }
                                }
                            }
                            // Only the first stored tone with the maximum audibility is examined.
                            break;
                        }
                    }
                    // Marks the chosen line and takes its audibility for the penalty. If no stored
                    // tone has that line, as with an empty list where mostProminentToneLine stays
                    // 0, nothing is marked and fftToneAudibility stays LOWEST_LEVEL_VALUE.
                    foreach (FFTToneData fty3 in m_toneObject.ToneResultData) {
                        if (fty3.ToneLineIndex == mostProminentToneLine) {
                            fty3.IsMostProminentTone = true;
                            fftToneAudibility = fty3.Audibility;
                            break;
                        }
                    }

                    // Smallest critical band width at the lowest frequency: 100 Hz below 450 Hz,
                    // else 2/9 of LowestFrequency, so 1000 Hz gives about 222 Hz.
                    if (LowestFrequency < FOUR_AND_HALF_DB) {
                        minimalCriticalBandWidth = MINIMUM_CRITICAL_BANDWIDTH;
                    }
                    else {
                        minimalCriticalBandWidth = (float)(2 * LowestFrequency / 9);
                    }
                    // Flags a resolution too coarse for that band: 1.5 lines must stay below 5
                    // percent of it. With 3.125 Hz lines and a 100 Hz band, 4.69 < 5 and no flag
                    // is set; 3.75 Hz lines give 5.63 and set it.
                    if (1.5 * m_frequencyResolution >= 0.05 * minimalCriticalBandWidth) {
                        m_statusCode |= (int)FFT_ArrowBits.AB_LOWFREQUENCYRESOLUTION;
                    }

                    // Ends in PenaltyFromAudibility, so a class that does not override it throws
                    // here and the catch below wraps that exception.
                    AudibilityPenalty(fftToneAudibility);
                }
            }
            catch (Exception ex) {
                string msg = String.Format("Could not perform Tone Assessment");
                throw new Exception(msg, ex);
            }
        }

        private void AudibilityPenalty(float maxAudibility) {
            m_toneObject.ToneAdjustment = PenaltyFromAudibility(maxAudibility);
        }

        /// <summary>
        /// 'Penalty' for audible tones. 
        /// Not abstract to be able to compile tests, derived classes must implement
        /// </summary>
        /// <param name="audibility"></param>
        /// <returns></returns>
        public virtual float PenaltyFromAudibility(float audibility) {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Marks each line Noise or NoisePause. A forward pass opens a NoisePause where a line
        /// rises at least ToneSeekCriterion above its left neighbour after a flatter step, and
        /// closes it at a line that falls at least that much to its right neighbour, after which
        /// the slope flattens; a backward pass does the same mirrored. A line ends as NoisePause
        /// only when both passes mark it, and as Noise otherwise.
        /// </summary>
        protected void DetermineNoisePause() {
            byte[] noisePauseSpectrumClassificationHead = new byte[NumberOfFFTLines];
            byte[] noisePauseSpectrumClassificationTail = new byte[NumberOfFFTLines];
            SpectrumClassifier identifiedAsHead = SpectrumClassifier.Noise;
            SpectrumClassifier identifiedAsTail = SpectrumClassifier.Noise;

            double line;
            double previousLine;
            double line_2;
            double nextLine;
            double nextLine2;

            for (short index = 0; index < NumberOfFFTLines; index++) {

                if (index > 1 && index < NumberOfFFTLines - 2) {

                    line = m_fftData[index];
                    previousLine = m_fftData[index - 1];
                    line_2 = m_fftData[index - 2];
                    nextLine = m_fftData[index + 1];
                    nextLine2 = m_fftData[index + 2];

                    // NOISE_PAUSE HEAD  -page 33
                    if (identifiedAsHead == SpectrumClassifier.Noise) {

                        // Rising edge: this line is at least ToneSeekCriterion above the previous
                        // one while the step before was smaller. With criterion 100, levels 5000,
                        // 5050, 5300 at lines i-2..i open a pause at i.
                        if ((line - previousLine >= ToneSeekCriterion) && (previousLine - line_2 < ToneSeekCriterion)) {

                            identifiedAsHead = SpectrumClassifier.NoisePause;
                            identifiedAsTail = identifiedAsHead;

                            // If the same line is also a falling edge, a one-line peak, the pause
                            // covers only this line.
                            if ((line - nextLine >= ToneSeekCriterion) && (nextLine - nextLine2 < ToneSeekCriterion)) {
                                identifiedAsHead = SpectrumClassifier.Noise;
                            }
                        }
                    }
                    else {

                        // Falling edge: the state returns to Noise after this line.
                        if ((line - nextLine >= ToneSeekCriterion) && (nextLine - nextLine2 < ToneSeekCriterion)) {
                            identifiedAsHead = SpectrumClassifier.Noise;
                        }
                    }
                }
                // identifiedAsTail lags identifiedAsHead by one line, so the line that closes a
                // pause is still written as NoisePause and only the following line becomes Noise.
                noisePauseSpectrumClassificationHead[index] = (byte)identifiedAsTail;
                identifiedAsTail = identifiedAsHead;
            }

            //NOISE_PAUSE TAIL  -page 34
            identifiedAsHead = SpectrumClassifier.Noise;
            identifiedAsTail = SpectrumClassifier.Noise;

            line = 0;
            previousLine = 0;
            line_2 = 0;
            nextLine = 0;
            nextLine2 = 0;

            // Mirror pass from the last line down: rising and falling edges swap sides, so a pause
            // opens at a line that falls steeply to its right and closes at one that rises steeply
            // from its left.
            for (short index = (short)(NumberOfFFTLines - 1); index >= 0; index--) {

                if (index > 1 && index < NumberOfFFTLines - 2) {

                    line = m_fftData[index];
                    previousLine = m_fftData[index - 1];
                    line_2 = m_fftData[index - 2];
                    nextLine = m_fftData[index + 1];
                    nextLine2 = m_fftData[index + 2];

                    if (identifiedAsHead == SpectrumClassifier.Noise) {

                        if ((line - nextLine >= ToneSeekCriterion) && (nextLine - nextLine2 < ToneSeekCriterion)) {

                            identifiedAsHead = SpectrumClassifier.NoisePause;
                            identifiedAsTail = identifiedAsHead;

                            if ((line - previousLine >= ToneSeekCriterion) && (previousLine - line_2 < ToneSeekCriterion)) {
                                identifiedAsHead = SpectrumClassifier.Noise;
                            }
                        }
                    }
                    else {

                        if ((line - previousLine >= ToneSeekCriterion) && (previousLine - line_2 < ToneSeekCriterion)) {
                            identifiedAsHead = SpectrumClassifier.Noise;
                        }
                    }
                }
                noisePauseSpectrumClassificationTail[index] = (byte)identifiedAsTail;
                identifiedAsTail = identifiedAsHead;
            }

            // Merge: lines where the two passes disagree fall back to Noise, so a pause survives
            // only where both scan directions found it.
            for (short i = 0; i < NumberOfFFTLines; i++) {

                // Determination of Head (+Tail) NoisePauses
                if (noisePauseSpectrumClassificationHead[i] != noisePauseSpectrumClassificationTail[i]) {

                    m_spectrumClassification[i] = (byte)SpectrumClassifier.Noise;
                    continue;
                }
                m_spectrumClassification[i] = noisePauseSpectrumClassificationHead[i];
            }
        }

        /// <summary>
        /// Finds the next NoisePause run at or right of m_currentToneLineIndex whose highest line
        /// exceeds both lines just outside the run by more than SIX_DB. On success it moves
        /// m_currentToneLineIndex to that peak, marks it Tone and fills ToneLineIndex and
        /// ToneFrequency of m_toneData; it returns false when no such run is left. A new m_toneData
        /// is created on every call, found or not.
        /// </summary>
        protected bool GetNextToneCandidate() {
            bool quitWithCandidate = false;
            short startLineIndex = m_currentToneLineIndex;
            short maxLevelIndex = 0;
            short index;
            double maxLevel = LOWEST_LEVEL_VALUE;

            m_toneData = new FFTToneData();

            for (; ; ) {

                // Skip tone and marked tone lines
                while (startLineIndex < NumberOfFFTLines && (byte)SpectrumClassifier.NoisePause != m_spectrumClassification[startLineIndex]) {
                    startLineIndex++;
                }
                // No further NoisePause run.
                if (startLineIndex == NumberOfFFTLines) {
                    break;
                }

                // Find end of noisePause
                index = startLineIndex;
                while (index < NumberOfFFTLines && (byte)SpectrumClassifier.NoisePause == m_spectrumClassification[index]) {
                    index++;
                }
                // A run reaching the last line has no right neighbour to compare with, so the
                // search stops.
                if (index == NumberOfFFTLines) {
                    break;
                }
                // index is now the last line of the run.
                index--;

                // Search NoisePause for maximum
                maxLevel = LOWEST_LEVEL_VALUE;
                for (short line = startLineIndex; line <= index; line++) {
                    if (m_fftData[line] > maxLevel) {
                        maxLevel = m_fftData[line];
                        maxLevelIndex = line;
                    }
                }

                if (m_fftData[maxLevelIndex] - m_fftData[startLineIndex - 1] > SIX_DB &&
                        m_fftData[maxLevelIndex] - m_fftData[index + 1] > SIX_DB) {
                    quitWithCandidate = true;
                    break;
                }
                else {
                    // Too flat: continue after this run.
                    startLineIndex = (short)(index + 1);
                }
            }

            if (quitWithCandidate) {
                m_currentToneLineIndex = maxLevelIndex;
                m_spectrumClassification[maxLevelIndex] = (int)SpectrumClassifier.Tone;
                m_toneData.ToneLineIndex = maxLevelIndex;
                m_toneData.ToneFrequency = LowestFrequency + m_frequencyResolution * maxLevelIndex;
            }

            return quitWithCandidate;
        }

        /// <summary>
        /// Chooses the critical band for the current candidate and stores it in m_toneData. It
        /// looks for tone runs in a wider enclosing band; with one run the band is centred on the
        /// frequency FindTonesInBand left in ToneFrequency. With several it tries groups of
        /// neighbouring runs around the candidate, asks CalculateCentreFrequency for each group's
        /// centre and keeps the group whose total tone level most exceeds its masking level. In the
        /// base class CalculateCentreFrequency returns false, so the several-run case returns
        /// Failed there.
        /// </summary>
        protected CriticalBandStatus SetCriticalBand() {
            bool quitWithCandidate = false;
            bool enoughNarrowBands = false;
            short CentredNarrowBandCountCandidate = -1;
            short index2 = 0;
            short startLine;
            short endLine;

            short[] maxLevelIndexOfNarrowBands = new short[NumberOfFFTLines];
            short centredNarrowBandCountIndex = 0;
            short arrayIdx2 = 0;

            float narrowBandCentreFrequencyCandidate = 0;
            double resultingLevelCandidate = LOWEST_LEVEL_VALUE;
            double resultingLevel = LOWEST_LEVEL_VALUE;
            double[] resultingLevelPerNarrowBand = new double[NumberOfFFTLines];

            CriticalBandStatus sequenceStatus = CriticalBandStatus.Ok;
            CriticalBandStatus returnValue = CriticalBandStatus.Ok;
            ToneStatus toneSequenceStatus = ToneStatus.Ok;


            //temporary critical band limits aus einem vorhandenen Bereich auswenden bzw herausfinden.
            EnclosingCriticalBand(out startLine, out endLine);
            // A first band at the candidate frequency gives m_toneData a CriticalBandWidth, which
            // IsTone inside FindTonesInBand reads.
            sequenceStatus = SetCriticalBandBorders(m_toneData.ToneFrequency);
            if (sequenceStatus > CriticalBandStatus.Failed) {
                // Fills one level and one peak line per tone run in the enclosing band and returns
                // the number of runs.
                centredNarrowBandCountIndex = FindTonesInBand(resultingLevelPerNarrowBand, maxLevelIndexOfNarrowBands, startLine, endLine, out toneSequenceStatus);
            }
            // A candidate whose own run extends past the enclosing band comes back as
            // ToneStatus.ToneWide and is reported as CriticalBandStatus.ToneWide.
            if (toneSequenceStatus <= ToneStatus.Failed || sequenceStatus <= CriticalBandStatus.Failed) {
                resultingLevelPerNarrowBand = null;
                maxLevelIndexOfNarrowBands = null;
                if (toneSequenceStatus == ToneStatus.ToneWide) {
                    sequenceStatus = CriticalBandStatus.ToneWide;
                }
                return sequenceStatus;
            }

            if (centredNarrowBandCountIndex > 1) {
                // index1 drops runs from the right end as long as the rightmost kept run peaks at
                // or right of the candidate line; the inner loop drops runs from the left while
                // the leftmost kept run peaks at or left of it. Each pair thus selects a
                // contiguous group of runs around the candidate.
                for (short index1 = 0; centredNarrowBandCountIndex > index1 && m_toneData.ToneLineIndex <= maxLevelIndexOfNarrowBands[centredNarrowBandCountIndex - 1 - index1] && !quitWithCandidate; index1++) {
                    enoughNarrowBands = false;

                    for (short index = 0; centredNarrowBandCountIndex > index1 + index && m_toneData.ToneLineIndex >= maxLevelIndexOfNarrowBands[index] && !enoughNarrowBands; index++) {
                        // Number of runs in the group, from position index to
                        // centredNarrowBandCountIndex - 1 - index1; with 4 runs, index1 = 1 and
                        // index = 1 give runs 1 and 2.
                        arrayIdx2 = (short)(centredNarrowBandCountIndex - index1 - index);
                        if (CalculateCentreFrequency(out narrowBandCentreFrequencyCandidate, arrayIdx2, resultingLevelPerNarrowBand, maxLevelIndexOfNarrowBands, index)) {

                            // When runs were dropped on a side, the band held in m_toneData must
                            // lie clear of the nearest dropped run's peak on that side.
                            if ((0 == index) || ((index > 0) && (m_toneData.CriticalBandStartIndex > maxLevelIndexOfNarrowBands[index - 1]))) {
                                if ((0 == index1) || ((index1 > 0) && (m_toneData.CriticalBandEndIndex < maxLevelIndexOfNarrowBands[centredNarrowBandCountIndex - index1]))) {

                                    returnValue = SetCriticalBandBorders(narrowBandCentreFrequencyCandidate);

                                    // These calls run FindTonesInBand again over the new band, so
                                    // they may rewrite ToneFrequency and classification entries.
                                    if (CalculatePureToneLevel() > ToneStatus.Failed && CalculateMaskingNoiseLevel()) {
                                        resultingLevel = m_toneData.TotalToneLevel - m_toneData.MaskingNoiseLevel;
                                        if (resultingLevel > resultingLevelCandidate) {
                                            resultingLevelCandidate = resultingLevel;
                                            CentredNarrowBandCountCandidate = index;
                                            index2 = arrayIdx2;
                                        }
                                        // One usable group per right-hand trim is enough; the
                                        // inner loop then moves on to the next index1.
                                        enoughNarrowBands = true;
                                    }
                                }
                            }
                        }
                    }
                }
                // The best group's centre is recomputed and its borders stored, because the trials
                // left the last tried band in m_toneData.
                if (CentredNarrowBandCountCandidate != -1) {
                    CalculateCentreFrequency(out narrowBandCentreFrequencyCandidate, index2, resultingLevelPerNarrowBand, maxLevelIndexOfNarrowBands, CentredNarrowBandCountCandidate);
                    returnValue = SetCriticalBandBorders(narrowBandCentreFrequencyCandidate);
                }
                else {
                    resultingLevelPerNarrowBand = null;
                    maxLevelIndexOfNarrowBands = null;
                    return CriticalBandStatus.Failed;
                }
            }
            else {
                // Single run: centre the band on the loudest tone run found, whose frequency
                // FindTonesInBand wrote into ToneFrequency.
                returnValue = SetCriticalBandBorders(m_toneData.ToneFrequency);
            }


            resultingLevelPerNarrowBand = null;
            maxLevelIndexOfNarrowBands = null;

            // A TooWide first band is kept only when the final band came back Ok; no tone run at
            // all means Failed.
            if (centredNarrowBandCountIndex > 0) {
                if (returnValue == CriticalBandStatus.Ok && sequenceStatus == CriticalBandStatus.TooWide) {
                    returnValue = sequenceStatus;
                }
            }
            else {
                returnValue = CriticalBandStatus.Failed;
            }

            return returnValue;
        }

        protected void EnclosingCriticalBand(out short enclosingCriticalBandStart, out short enclosingCriticalBandEnd) {

            int start = 0;
            int end = 0;
            float toneLineFrequency = (LowestFrequency + m_currentToneLineIndex * m_frequencyResolution);
            float tmpLowFrequency = 0f;
            float tmpHighFrequency = 0f;
            float tmpBandwidth = 0f;

            if ((toneLineFrequency - 50) < FIVE_DB) {
                tmpLowFrequency = toneLineFrequency - 50;
            }
            else {
                tmpLowFrequency = toneLineFrequency / (float)1.1;
            }

            if (tmpLowFrequency > FIVE_DB) {
                tmpBandwidth = tmpLowFrequency / 5;
            }
            else {
                tmpBandwidth = MINIMUM_CRITICAL_BANDWIDTH;
            }
            start = (int)Math.Ceiling((tmpLowFrequency - tmpBandwidth / 2 - LowestFrequency) / m_frequencyResolution);
            if (start < 0) {
                start = 0;
            }

            if ((toneLineFrequency + 50) < FIVE_DB) {
                tmpHighFrequency = toneLineFrequency + 50;
            }
            else {
                tmpHighFrequency = toneLineFrequency / (float)0.9;
            }

            if (tmpHighFrequency > FIVE_DB) {
                tmpBandwidth = tmpHighFrequency / 5;
            }
            else {
                tmpBandwidth = MINIMUM_CRITICAL_BANDWIDTH;
            }
            end = (int)Math.Floor((tmpHighFrequency + tmpBandwidth / 2 - LowestFrequency) / m_frequencyResolution);
            if (end >= NumberOfFFTLines) {
                end = NumberOfFFTLines - 1;
            }

            enclosingCriticalBandStart = (short)start;
            enclosingCriticalBandEnd = (short)end;
        }

        /// <summary>
        /// Moves startLine right and endLine left past lines of a non-Noise run that the range
        /// cuts, stopping at a NoisePause or Noise line or at the candidate line. Returns false
        /// when a side reaches the candidate line and the line beyond it is not Noise, meaning the
        /// candidate's own run extends past the range; FindTonesInBand turns that into ToneWide.
        /// </summary>
        protected bool SkipPartialNoisePauses(ref short startLine, ref short endLine) {
            bool returnValue = true;
            // skip partial noisePauses on left or right side of current tone line
            if (m_spectrumClassification[startLine] != (int)SpectrumClassifier.Noise
                        && m_spectrumClassification[startLine - 1] != (int)SpectrumClassifier.Noise && startLine > 0) {

                while (startLine < m_currentToneLineIndex
                        && (m_spectrumClassification[startLine] != (int)SpectrumClassifier.NoisePause
                            && m_spectrumClassification[startLine] != (int)SpectrumClassifier.Noise)) {
                    startLine++;
                }
            }
            if (endLine < NumberOfFFTLines - 1
                        && m_spectrumClassification[endLine] != (int)SpectrumClassifier.Noise
                        && m_spectrumClassification[endLine + 1] != (int)SpectrumClassifier.Noise) {

                while (endLine > m_currentToneLineIndex
                        && (m_spectrumClassification[endLine] != (int)SpectrumClassifier.NoisePause
                            && m_spectrumClassification[endLine] != (int)SpectrumClassifier.Noise)) {
                    endLine--;
                }
            }

            if (startLine == m_currentToneLineIndex && startLine > 0 && m_spectrumClassification[startLine - 1] != (int)SpectrumClassifier.Noise) {
                returnValue = false;
            }
            else if (endLine < NumberOfFFTLines - 1 && endLine == m_currentToneLineIndex && m_spectrumClassification[endLine + 1] != (int)SpectrumClassifier.Noise) {
                returnValue = false;
            }
            return returnValue;
        }


        protected CriticalBandStatus SetCriticalBandBorders(float criticalBandCentreFrequency) {
            short critBandStartIndex = 0;
            short critBandEndIndex = 0;
            CriticalBandStatus returnValue = CriticalBandStatus.Ok;
            float critBandWidthLines = 0;
            float critBandCentreFreqLines = 0;

            m_toneData.CriticalBandCentreFrequency = criticalBandCentreFrequency;

            if (criticalBandCentreFrequency > FIVE_DB) {
                m_toneData.CriticalBandWidth = (criticalBandCentreFrequency / 5);
            }
            else {
                m_toneData.CriticalBandWidth = MINIMUM_CRITICAL_BANDWIDTH;
            }
            critBandWidthLines = m_toneData.CriticalBandWidth / m_frequencyResolution;
            critBandCentreFreqLines = (criticalBandCentreFrequency - LowestFrequency) / m_frequencyResolution;

            critBandStartIndex = (short)(0.5 + critBandCentreFreqLines - critBandWidthLines / 2);
            if (critBandStartIndex < 0) {
                critBandStartIndex = 0;
                returnValue = CriticalBandStatus.TooWide;
            }

            critBandEndIndex = (short)(0.5 + critBandStartIndex + critBandWidthLines);
            if (critBandEndIndex >= NumberOfFFTLines) {
                critBandEndIndex = (short)(NumberOfFFTLines - 1);
                returnValue = CriticalBandStatus.TooWide;
            }

            if (m_currentToneLineIndex < critBandStartIndex || m_currentToneLineIndex > critBandEndIndex) {
                returnValue = CriticalBandStatus.Failed;
            }

            m_toneData.CriticalBandStartIndex = critBandStartIndex;
            m_toneData.CriticalBandEndIndex = critBandEndIndex;

            m_toneData.CriticalBandStartFrequency = m_toneData.CriticalBandCentreFrequency - (m_toneData.CriticalBandWidth / 2);
            m_toneData.CriticalBandEndFrequency = m_toneData.CriticalBandCentreFrequency + (m_toneData.CriticalBandWidth / 2);

            return returnValue;
        }

        /// <summary>
        /// Walks the non-Noise runs in startLine..endLine after SkipPartialNoisePauses trimmed the
        /// ends. A run counts as a tone when its peak exceeds both lines just outside it by more
        /// than SIX_DB and IsTone accepts it; its peak line and a level go into the next position
        /// of the two arrays, and the count of tones is returned. It also writes ToneFrequency,
        /// marks ToneContent lines and reports Failed when no tone run holds the candidate line, or
        /// TwinPeaks when lines near a run's peak form separate groups.
        /// </summary>
        protected short FindTonesInBand(double[] toneLevelNP, short[] maxLevelIndexOfNP, short startLine, short endLine, out ToneStatus toneStatus) {

            short index1 = 0;
            short index = 0;
            short index2 = 0;
            short arrayIdx = 0;
            short maxToneIndex = 0;
            short maxToneIndex2 = (short)UNDEFINED_VALUE;

            short[] tmpLevel = new short[NumberOfFFTLines];
            double[] maxLevel = new double[NumberOfFFTLines];
            double overallMaxLevel = LOWEST_LEVEL_VALUE;

            SummationStateMode summationStatus = SummationStateMode.NoToneAdded;

            toneStatus = ToneStatus.Ok;

            //partial NoisePauses, die anstossen werden, gehören nicht zur Critical-Band - (aus Automat rausfiltern)
            //Eingansparameter sind Indizes
            if (!SkipPartialNoisePauses(ref startLine, ref endLine)) {
                maxLevel = null;
                tmpLevel = null;
                toneStatus = ToneStatus.ToneWide;
                return arrayIdx;
            }

            // Empty loop body: only index advances past leading Noise lines.
            for (index = startLine; index < endLine && (byte)SpectrumClassifier.Noise == m_spectrumClassification[index]; index++) {
            }
            for (index = index; index <= endLine; ) {

                // index < NumberOfFFTLines guards the read when endLine is the last line.
                if (index < NumberOfFFTLines && (byte)SpectrumClassifier.Noise != m_spectrumClassification[index]) {
                    index1 = index;

                    maxLevelIndexOfNP[arrayIdx] = UNDEFINED_VALUE;
                    maxLevel[arrayIdx] = LOWEST_LEVEL_VALUE;
                    while (index <= endLine && (byte)SpectrumClassifier.Noise != m_spectrumClassification[index]) {
                        if (m_fftData[index] > maxLevel[arrayIdx]) {
                            maxLevel[arrayIdx] = m_fftData[index];
                            maxLevelIndexOfNP[arrayIdx] = index;
                        }
                        index++;
                    }
                    index2 = (short)(index - 1);

                    // Same prominence test as in GetNextToneCandidate, against the lines just
                    // before and after the run.
                    if ((UNDEFINED_VALUE != maxLevelIndexOfNP[arrayIdx]) && m_fftData[maxLevelIndexOfNP[arrayIdx]] - m_fftData[index1 - 1] > SIX_DB && m_fftData[maxLevelIndexOfNP[arrayIdx]] - m_fftData[index2 + 1] > SIX_DB) {

                        m_toneData.ToneFrequency = LowestFrequency + m_frequencyResolution * maxLevelIndexOfNP[arrayIdx];

                        // IsTone reads the ToneFrequency just written to locate the peak.
                        if (IsTone()) {

                            if (maxLevel[arrayIdx] > overallMaxLevel) {
                                overallMaxLevel = maxLevel[arrayIdx];
                                maxToneIndex = maxLevelIndexOfNP[arrayIdx];
                            }

                            toneLevelNP[arrayIdx] = 0;
                            tmpLevel[arrayIdx] = 0;

                            // Each run starts its summation afresh, except that a Restarted state
                            // from an earlier run is kept so TwinPeaks holds to the end.
                            if (summationStatus != SummationStateMode.Restarted) {
                                summationStatus = SummationStateMode.NoToneAdded;
                            }

                            // Lines within SIX_DB of the peak are summed. The state goes from
                            // NoToneAdded to ToneAdded on the first such line, to Stopped on a
                            // lower line after that, and to Restarted if a line within 6 dB
                            // follows again. With peak 6000, levels 5500, 6000, 5300, 5700 sum the
                            // first, second and fourth, and the fourth restarts.
                            for (short j = index1; j <= index2; j++) {
                                if (m_fftData[j] + SIX_DB >= m_fftData[maxLevelIndexOfNP[arrayIdx]]) {
                                    if (SummationStateMode.NoToneAdded == summationStatus) {
                                        summationStatus = SummationStateMode.ToneAdded;
                                    }
                                    else if (summationStatus == SummationStateMode.Stopped) {
                                        summationStatus = SummationStateMode.Restarted;
                                    }
                                    tmpLevel[arrayIdx]++;

                                    toneLevelNP[arrayIdx] += DB100.FromdB100((short)m_fftData[j]);

                                    // Only the run holding the current tone line sets
                                    // maxToneIndex2 and gets its non-peak lines marked ToneContent.
                                    if (m_currentToneLineIndex >= index1 && m_currentToneLineIndex <= index2) {
                                        maxToneIndex2 = arrayIdx;
                                        if (j != maxLevelIndexOfNP[arrayIdx]) {
                                            m_spectrumClassification[j] = (int)SpectrumClassifier.ToneContent;
                                        }
                                    }
                                }
                                else if (summationStatus == SummationStateMode.ToneAdded) {
                                    summationStatus = SummationStateMode.Stopped;
                                }
                            }
                            // The per-line values were converted with DB100.FromdB100 and added;
                            // converting the sum back with DB100.TodB100 gives one level for the
                            // run.
                            toneLevelNP[arrayIdx] = DB100.TodB100(toneLevelNP[arrayIdx]);
                            // The correction applies only when more than one line was summed.
                            if (IsWindowHanning && tmpLevel[arrayIdx] > 1) {
                                toneLevelNP[arrayIdx] -= HANNING_CORRECTION_FACTOR + 0.5;
                            }
                            arrayIdx++;
                        }
                    }
                }
                else {
                    index++;
                }
            }


            // After the scan ToneFrequency holds the frequency of the loudest accepted tone run,
            // or LowestFrequency when none was accepted.
            m_toneData.ToneFrequency = LowestFrequency + m_frequencyResolution * maxToneIndex;

            if (0 == summationStatus || UNDEFINED_VALUE == maxToneIndex2) {
                toneStatus = ToneStatus.Failed;
            }
            else if (summationStatus == SummationStateMode.Restarted) {
                toneStatus = ToneStatus.TwinPeaks;
            }

            return arrayIdx;
        }

        protected bool IsTone() {
            bool returnValue = false;

            // Line index of ToneFrequency, rounded to nearest.
            short toneIndex = (short)(0.5 + (m_toneData.ToneFrequency - LowestFrequency) / m_frequencyResolution);
            short startIndexOfEnclosingBand = toneIndex;
            short endIndexOfEnclosingBand = toneIndex;
            float startFreqOfEnclosingBand = 0;
            float endFreqOfEnclosingBand = 0;

            // The candidate line is Tone while being checked and becomes ToneCandidate only on
            // success. DoToneAssessment later picks the most prominent tone among ToneCandidate
            // lines.
            m_spectrumClassification[m_toneData.ToneLineIndex] = (int)SpectrumClassifier.Tone;

            while (m_fftData[startIndexOfEnclosingBand - 1] + THREE_DB >= m_fftData[toneIndex]) {
                if (--startIndexOfEnclosingBand <= 0) {
                    return returnValue;
                }
            }

            while (m_fftData[endIndexOfEnclosingBand + 1] + THREE_DB >= m_fftData[toneIndex]) {
                if (++endIndexOfEnclosingBand >= NumberOfFFTLines) {
                    return returnValue;
                }
            }

            startFreqOfEnclosingBand = LowestFrequency + m_frequencyResolution * startIndexOfEnclosingBand;
            endFreqOfEnclosingBand = LowestFrequency + m_frequencyResolution * endIndexOfEnclosingBand;

            if (endFreqOfEnclosingBand - startFreqOfEnclosingBand <= m_toneData.CriticalBandWidth * 0.1) {
                m_spectrumClassification[m_toneData.ToneLineIndex] = (int)SpectrumClassifier.ToneCandidate;
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// Base version finds nothing, which makes SetCriticalBand fail whenever the enclosing band
        /// holds more than one tone run. SetCriticalBand passes the group's run count as
        /// numberOfTones and its first position as startIndex; a true result means centreFrequency
        /// holds the centre to try.
        /// </summary>
        protected virtual bool CalculateCentreFrequency(out float centreFrequency, short numberOfTones, double[] toneLevelOfNP, short[] maxLevelIndexOfNP, short startIndex) {
            centreFrequency = 0;
            //upon derivation, provide working version

            return false;
        }

        /// <summary>
        /// Measures the candidate in its current critical band: runs FindTonesInBand over
        /// CriticalBandStartIndex..CriticalBandEndIndex, stores the combined level of all tone runs
        /// there as TotalToneLevel and the level of the run peaking at m_currentToneLineIndex as
        /// PureToneLevel. Fails when no run peaks on the candidate line, and otherwise passes on
        /// the status from FindTonesInBand.
        /// </summary>
        protected ToneStatus CalculatePureToneLevel() {

            short idx = -1;
            short count = 0;
            short i;

            short startLine = m_toneData.CriticalBandStartIndex;
            short endLine = m_toneData.CriticalBandEndIndex;

            short[] maximumsOfNP = new short[NumberOfFFTLines];
            double[] levelInCriticalBand = new double[NumberOfFFTLines];
            double resultingLevel = 0;

            ToneStatus toneSequenceStatus;

            count = FindTonesInBand(levelInCriticalBand, maximumsOfNP, startLine, endLine, out toneSequenceStatus);

            for (i = 0; i < count; i++) {
                // Each run level is rounded to a short before conversion and summing.
                resultingLevel += DB100.FromdB100((short)(0.5 + levelInCriticalBand[i]));
            }

            m_toneData.TotalToneLevel = DB100.TodB100(resultingLevel);

            for (i = 0; i < count; i++) {
                if (m_currentToneLineIndex == maximumsOfNP[i]) {
                    idx = i;
                    m_toneData.PureToneLevel = (short)(0.5 + levelInCriticalBand[idx]);
                }
            }
            if (idx == UNDEFINED_VALUE) {
                toneSequenceStatus = ToneStatus.Failed;
            }
            return toneSequenceStatus;
        }

        /// <summary>
        /// Estimates the noise under the tone: takes the Noise lines within ±0.75, ±1 and then ±2
        /// critical band widths of the band centre until more than three are found, fits a straight
        /// line through their levels and sums that line over the critical band lines. Returns false
        /// when even the widest window has three or fewer Noise lines; MaskingNoiseLevel is then
        /// left unchanged.
        /// </summary>
        protected bool CalculateMaskingNoiseLevel() {
            bool returnValue = false;

            short index = 0;
            short index1 = 0;
            short bandwidthIndex = 0;
            short startLine;
            short endLine;
            short arrayIdx = 0;
            short toneLineIndex = (short)(0.5 + (m_toneData.CriticalBandCentreFrequency - LowestFrequency) / m_frequencyResolution);

            double resultingLevel = 0;
            double noisePauseLevel = 0;

            short[] availableNoiseLines = new short[NumberOfFFTLines];
            double[] noiseLevelOfAvNoiseLines = new double[NumberOfFFTLines];
            double[] bandwidthFactor = { 0.75, 1, 2 };
            double correctedBandwidth = 0;	// scaled by bandwidthFactor

            do {
                double constantOfRegressionLine = 0;
                double slopeOfRegressionLine = 0;

                correctedBandwidth = m_toneData.CriticalBandWidth * bandwidthFactor[bandwidthIndex];
                // Half-window in lines, rounded; a 200 Hz band with 3.125 Hz lines gives 48, 64
                // and 128 lines for the three factors.
                index1 = (short)(0.5 + correctedBandwidth / m_frequencyResolution);

                startLine = (short)(toneLineIndex - index1);
                if (startLine < 0) {
                    startLine = 0;
                }
                endLine = (short)(toneLineIndex + index1);
                if (endLine >= NumberOfFFTLines) {
                    endLine = (short)(NumberOfFFTLines - 1);
                }

                arrayIdx = 0;
                for (index = startLine; index <= endLine; index++) {
                    if (index < NumberOfFFTLines && (byte)SpectrumClassifier.Noise == m_spectrumClassification[index]) {
                        availableNoiseLines[arrayIdx] = index;
                        noiseLevelOfAvNoiseLines[arrayIdx++] = m_fftData[index];
                    }
                }

                resultingLevel = 0;

                // The fit is made only with at least four points.
                if (arrayIdx > 3) {
                    returnValue = true;
                    FitRegressionLine(availableNoiseLines, noiseLevelOfAvNoiseLines, arrayIdx, out constantOfRegressionLine, out slopeOfRegressionLine);

                    // The fitted level at each band line is rounded, converted with FromdB100 and
                    // summed, and the sum is converted back below.
                    for (index = m_toneData.CriticalBandStartIndex; index <= m_toneData.CriticalBandEndIndex; index++) {
                        noisePauseLevel = DB100.FromdB100((short)(0.5 + constantOfRegressionLine + slopeOfRegressionLine * index));
                        resultingLevel += noisePauseLevel;
                    }
                    m_toneData.MaskingNoiseLevel = DB100.TodB100(resultingLevel) - (IsWindowHanning ? HANNING_CORRECTION_FACTOR : 0);
                }
            }
            while (++bandwidthIndex < bandwidthFactor.Length && !returnValue);

            return returnValue;
        }

        protected void FitRegressionLine(short[] linesOfRegression, double[] levelOfRegression, short numberOfNoiseLines, out double constantOfRegressionLine, out double slopeOfRegressionLine) {

            short index;
            float tonalComponent = 0;
            float tonalComponentBandCentreFrequency = 0;
            float tonalComponentBandCentreLine = 0;
            float numerator = 0;
            double sumOfSquaredNoiseLevels = 0;

            slopeOfRegressionLine = 0;

            for (index = 0; index < numberOfNoiseLines; index++) {
                tonalComponentBandCentreFrequency += linesOfRegression[index];
                sumOfSquaredNoiseLevels += levelOfRegression[index];
            }

            tonalComponentBandCentreLine = tonalComponentBandCentreFrequency / numberOfNoiseLines;

            for (index = 0; index < numberOfNoiseLines; index++) {
                tonalComponent = linesOfRegression[index] - tonalComponentBandCentreLine;

                numerator += tonalComponent * tonalComponent;

                slopeOfRegressionLine += tonalComponent * levelOfRegression[index];
            }

            slopeOfRegressionLine /= numerator;

            constantOfRegressionLine = (sumOfSquaredNoiseLevels - tonalComponentBandCentreFrequency * slopeOfRegressionLine) / numberOfNoiseLines;
        }

        /// <summary>
        /// Finalizer path: Dispose(false) releases nothing.
        /// </summary>
        ~FFTTone() {
            Dispose(false);
        }

        /// <summary>
        /// Drops the references to the working arrays and results; ToneObject returns null
        /// afterwards.
        /// </summary>
        public void Dispose() {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        protected void Dispose(bool disposing) {
            if (disposing) {
                m_spectrumClassification = null;
                m_fftData = null;
                m_toneData = null;
                m_toneObject = null;
            }
        }

        /// <summary>
        /// Span in Hz covered by NumberOfFFTLines lines; only its ratio to the line count is used.
        /// </summary>
        public int FrequencySpan {
            get {
                return m_frequencySpan;
            }
            set {
                m_frequencySpan = value;
            }
        }

        /// <summary>
        /// DoToneAssessment may increase this by one and uses it as the length of every working
        /// array.
        /// </summary>
        public short NumberOfFFTLines {
            get {
                return m_numberOfFFTLines;
            }
            set {
                m_numberOfFFTLines = value;
            }
        }

        public double ToneSeekCriterion {
            get {
                return m_toneSeekCriterion;
            }
            set {
                m_toneSeekCriterion = value;
            }
        }

        public float LowestFrequency {
            get {
                return m_lowestFrequency;
            }
            set {
                m_lowestFrequency = value;
            }
        }

        public bool IsWindowHanning {
            get {
                return m_isWindowHanning;
            }
            set {
                m_isWindowHanning = value;
            }
        }

        /// <summary>
        /// Results of the last assessment; each DoToneAssessment replaces the object.
        /// </summary>
        public ToneObject ToneObject {
            get {
                return m_toneObject;
            }
        }

        public int StatusCode {
            get {
                return m_statusCode;
            }
        }

        public bool IsAssessmentAborted {
            get { return m_isAssessmentAborted; }
            set { m_isAssessmentAborted = value; }
        }
    }
}
