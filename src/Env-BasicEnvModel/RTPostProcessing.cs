/*
 * Keeps band-averaged reverberation-time results and their combined status up to date. The
 * constructor attaches change handlers to each named reverberation-time parameter, its room
 * average, and the status parameters of both, skipping BasicEnvModel.NoneName. Each change
 * recomputes the matching "+Average" output over the selected frequency range. A change of
 * WBLowerFrequency or WBHigherFrequency stores the new range string, rebuilds the average labels
 * and recomputes everything. Decimal point and UI language changes only rebuild labels. Range
 * limits are kept as strings and turned into FrequencySelector indices on every computation.
 * Dispose(true) detaches the same handlers.
 */
using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Data;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Calculations;

using System.Xml.Serialization;
using PRIROLOR.Platform.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Calculate the single number values.
    /// </summary>
    public class RTPostProcessing
    {
        #region Class variables

        /// <summary>
        /// Read and set only inside the lock in Dispose(bool), so the teardown runs at most once.
        /// </summary>
        protected bool disposed = false;
        /// <summary>
        /// The model instance
        /// </summary>
        private ITemplateModelSupport model;
        /// <summary>
        /// The measurement machine instance
        /// </summary>
        private IMeasurementMachine measurementMachine;
        /// <summary>
        /// The computation unit instance
        /// </summary>
        private RoomAverageRT roomAverage;
        /// <summary>
        /// Lowest frequency.
        /// </summary>
        private string lowerFrequency = GeneratorSetupParameterGroup.FrequencyListO[1];
        /// <summary>
        /// Highest frequency.
        /// </summary>
        private string upperFrequency = GeneratorSetupParameterGroup.FrequencyListO[6];
        /// <summary>
        /// Decimal point in currently set locale (as string).
        /// </summary>
        private string decimalPoint = ".";

        #endregion

        #region Class properties

        /// <summary>
        /// Exposes the RoomAverageRT created at the end of the constructor; nothing else in this
        /// class reads or changes it.
        /// </summary>
        public RoomAverageRT RoomAverage
        {
            get { return roomAverage; }
        }

        /// <summary>
        /// Only stores the string, with no relabelling or recomputation; the new limit takes effect
        /// at the next change event or ReCalculate call. The same holds for UpperFrequency.
        /// </summary>
        public string LowerFrequency
        {
            set { lowerFrequency = value; }
        }

        public string UpperFrequency
        {
            set { upperFrequency = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Subscribes to model parameters used in calculations.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="measurementMachine"></param>
        public RTPostProcessing(ITemplateModelSupport model, IMeasurementMachine measurementMachine)
        {
            // Both references must be set before any handler is attached, because every handler
            // reads them.
            this.model = model;
            this.measurementMachine = measurementMachine;
            // Add parameters used to check validity
            foreach (string rtParamName in ReverberationTimeSetupParameterGroup.rtParamNames)
            {
                // Entries equal to NoneName are skipped here and in every other loop over
                // rtParamNames, so they need no output parameters.
                if (rtParamName != BasicEnvModel.NoneName)
                {
                    // Four parameters per name are watched: the value and its room average feed
                    // the numeric average, and their Status companions feed the status average.
                    IParameter p1 = model.OutputParameters[rtParamName];
                    p1.AfterChange += new ParameterEventHandler(ParamReverberationTime_AfterChange);
                    IParameter p = model.OutputParameters[rtParamName + Parameters.RoomAverage];
                    p.AfterChange += new ParameterEventHandler(ParamReverberationTime_AfterChange);
                    p = model.OutputParameters[rtParamName + Parameters.Status];
                    p.AfterChange += new ParameterEventHandler(ParamReverberationStatus_AfterChange);
                    p = model.OutputParameters[rtParamName + Parameters.RoomAverage + Parameters.Status];
                    p.AfterChange += new ParameterEventHandler(ParamReverberationStatus_AfterChange);
                }
            }
            // Add parameters used in frequency range calculations
            model.SetupParameters["WBLowerFrequency"]
                .AfterChange += new ParameterEventHandler(WBLowerFrequencyAfterChangeHandler);
            model.SetupParameters["WBHigherFrequency"]
                .AfterChange += new ParameterEventHandler(WBHigherFrequencyAfterChangeHandler);
            // Decimal point and UI language only affect the text of the average labels, not their
            // values.
            model.SystemParameters["DecimalPoint"]
                .AfterChange += new ParameterEventHandler(DecimalPointAfterChangeHandler);
            model.SystemParameters["UILanguage"].AfterChange += new ParameterEventHandler(UILanguageParam_AfterChange);
            roomAverage = new RoomAverageRT();
        }
        #endregion

        #region Calculator

        private void ParamReverberationTime_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = (IParameter)sender;
            // All other change parts are ignored, so no recomputation follows from them.
            switch (eventArgs.Part)
            {
                // Undefined changes also recompute, so an average follows its source when that
                // becomes undefined or valid again.
                case ParameterChange.Undefined:
                case ParameterChange.Value:
                    SetFrequencyAverageParameter(parameter);
                    break;
            }
        }

        /// <summary>
        /// Takes the mean of the per-band values from the lower to the upper frequency index, both
        /// inclusive, and writes it to the parameter named name + Parameters.Average. Any check
        /// that fails returns without touching the average, so it keeps its previous value. The one
        /// exception is an undefined source, which also makes the average undefined.
        /// </summary>
        private void SetFrequencyAverageParameter(IParameter parameter)
        {
            string name = parameter.Name;
            IParameter averageParameter = model.OutputParameters[name + Parameters.Average];
            if (parameter.Undefined)
            {
                averageParameter.Undefined = true;
                return;
            }
            //Get lower frequency
            int lowerFrequencyIndex = this.FindFrequencyIndex(lowerFrequency);
            // -1 means the stored string is not in the FrequencySelector value domain.
            if (lowerFrequencyIndex == -1)
                return;
            //Get higher  frequency.
            int higherFrequencyIndex = this.FindFrequencyIndex(upperFrequency);
            if (higherFrequencyIndex == -1)
                return;
            //Chech if calculation range is out of measurement range
            //Calculation range (lowerFrequency) can't be lower than measurement range
            //so just check the parameter's extreemes.
            float calcLowerFrequency = ((MeasurementMachineReverberationTime)measurementMachine).GetFrequencyFromString(lowerFrequency);
            float paramLowerFrequency = ((MeasurementMachineReverberationTime)measurementMachine).GetFrequencyFromString((string)model.SetupParameters["LowerFrequency"].Value);
            // A calculation range starting below the measured LowerFrequency, or ending above
            // HigherFrequency, produces no new average.
            if (calcLowerFrequency < paramLowerFrequency)
                return;
            //Calculation range (upperFrequency) can't be higher than measurement range
            //so just check the parameter's extreemes.
            float calcUpperFrequency = ((MeasurementMachineReverberationTime)measurementMachine).GetFrequencyFromString(upperFrequency);
            float paramUpperFrequency = ((MeasurementMachineReverberationTime)measurementMachine).GetFrequencyFromString((string)model.SetupParameters["HigherFrequency"].Value);
            if (calcUpperFrequency > paramUpperFrequency)
                return;

            // The value must be a short[]; the code indexes it directly with FrequencySelector
            // positions.
            short[] value = (short[])parameter.Value;
            // Only the upper index is checked against the length. If the lower index is above the
            // upper one, the loop does not run and nothing is written.
            if (higherFrequencyIndex >= value.Length)
                return;

            int len = 0;
            double sum = 0;
            for (int iFrequencyIndex = lowerFrequencyIndex; iFrequencyIndex <= higherFrequencyIndex; iFrequencyIndex++)
            {
                // short.MinValue entries are left out of both the sum and the count. Example:
                // bands {120, MinValue, 130} give sum 250, count 2, average 125.
                if (value[iFrequencyIndex] != short.MinValue)
                {
                    sum += value[iFrequencyIndex];
                    len++;
                }
            }
            // When every band in range is MinValue, the count stays 0 and the average keeps its
            // previous value.
            if (len != 0)
                averageParameter.Value = (short)Math.Round(sum / len);
            return;
        }
        private void ParamReverberationStatus_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = (IParameter)sender;
            switch (eventArgs.Part)
            {
                // As for reverberation times, status changes recompute on both Value and
                // Undefined.
                case ParameterChange.Undefined:
                case ParameterChange.Value:
                    SetFrequencyAverageStatusParameter(parameter);
                    break;
            }
        }

        /// <summary>
        /// Combines the per-band status words over the same inclusive range with bitwise OR. The
        /// result is written to name + Parameters.Average after the same undefined and range checks
        /// as SetFrequencyAverageParameter.
        /// </summary>
        private void SetFrequencyAverageStatusParameter(IParameter parameter)
        {
            string name = parameter.Name;
            IParameter averageParameter = model.OutputParameters[name + Parameters.Average];
            if (parameter.Undefined)
            {
                averageParameter.Undefined = true;
                return;
            }
            //Get lower frequency
            int lowerFrequencyIndex = this.FindFrequencyIndex(lowerFrequency);
            if (lowerFrequencyIndex == -1)
                return;
            //Get higher  frequency.
            int higherFrequencyIndex = this.FindFrequencyIndex(upperFrequency);
            if (higherFrequencyIndex == -1)
                return;
            //Chech if calculation range is out of measurement range
            //Calculation range (lowerFrequency) can't be lower than measurement range
            //so just check the parameter's extreemes.
            float calcLowerFrequency = ((MeasurementMachineReverberationTime)measurementMachine).GetFrequencyFromString(lowerFrequency);
            float paramLowerFrequency = ((MeasurementMachineReverberationTime)measurementMachine).GetFrequencyFromString((string)model.SetupParameters["LowerFrequency"].Value);
            if (calcLowerFrequency < paramLowerFrequency)
                return;
            //Calculation range (upperFrequency) can't be higher than measurement range
            //so just check the parameter's extreemes.
            float calcUpperFrequency = ((MeasurementMachineReverberationTime)measurementMachine).GetFrequencyFromString(upperFrequency);
            float paramUpperFrequency = ((MeasurementMachineReverberationTime)measurementMachine).GetFrequencyFromString((string)model.SetupParameters["HigherFrequency"].Value);
            if (calcUpperFrequency > paramUpperFrequency)
                return;
            
            // The status value must be an int[]. Unlike the numeric average, no entry is skipped.
            int[] value = (int[])parameter.Value;
            if (higherFrequencyIndex >= value.Length)
                return;

            int rtStatusFrequencyGroup = 0;
            for (int iFrequencyIndex = lowerFrequencyIndex; iFrequencyIndex <= higherFrequencyIndex; iFrequencyIndex++)
            {
                // Example: bands with status 0x1, 0x0 and 0x4 give 0x5. An empty range (lower
                // index above upper) writes 0.
                rtStatusFrequencyGroup |= value[iFrequencyIndex];
            }
            averageParameter.Value = rtStatusFrequencyGroup;
            return;
        }

        /// <summary>
        /// Only Value changes are handled here; Defaulted and other parts leave the lower limit as
        /// it was.
        /// </summary>
        protected virtual void WBLowerFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
            {
                    // The same ValueString serves as the label text and as the lookup key in
                    // FindFrequencyIndex. It must therefore match a FrequencySelector domain
                    // string, or every later average computation stops early.
                    lowerFrequency = parameter.ValueString;

                    // Labels are rebuilt before recomputing, so they show the new range even when
                    // the range checks then block the recomputation.
                    SetAverageParameterNames();
                    ReCalculate();
                    break;
                }
            }
        }

        protected virtual void WBHigherFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    {
                        // Mirrors the lower-limit handler for the upper end of the range.
                        upperFrequency = parameter.ValueString;

                        SetAverageParameterNames();
                        ReCalculate();
                        break;
                    }
            }
        }

        /// <summary>
        /// Stores the separator used when the range labels are built; values are not recomputed.
        /// </summary>
        protected virtual void DecimalPointAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Defaulted:
                    {
                        // Defaulted changes are also taken so labels follow the decimal point
                        // when it returns to its default.
                        decimalPoint = parameter.ValueString;

                        SetAverageParameterNames();
                        break;
                    }
            }
        }

        /// <summary>
        /// Labels are built from each source parameter's LocalName, so they are rebuilt whenever
        /// the language changes.
        /// </summary>
        protected virtual void UILanguageParam_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    {
                        SetAverageParameterNames();
                        break;
                    }
            }
        }

        /// <summary>
        /// Calculates values again.
        /// </summary>
        public void ReCalculate()
        {
            // Recomputes all four averages for every name directly, without waiting for a change
            // event. Averages whose checks fail keep their previous values.
            foreach (string rtParamName in ReverberationTimeSetupParameterGroup.rtParamNames)
            {
                if (rtParamName != BasicEnvModel.NoneName)
                {
                    SetFrequencyAverageParameter(model.OutputParameters[rtParamName]);
                    SetFrequencyAverageStatusParameter(model.OutputParameters[rtParamName + Parameters.Status]);

                    SetFrequencyAverageParameter(model.OutputParameters[rtParamName + Parameters.RoomAverage]);
                    SetFrequencyAverageStatusParameter(model.OutputParameters[rtParamName + Parameters.RoomAverage + Parameters.Status]);
                }
            }
        }

        /// <summary>
        /// Displays average name text in local Locale.
        /// </summary>
        private void SetAverageParameterNames()
        {
            // Builds each average label from its source's LocalName plus the range in the current
            // decimal format. Example: limits "31.5" and "1000" with decimalPoint "," give the
            // suffix " (31,5-1000)".
            foreach (string rtParamName in ReverberationTimeSetupParameterGroup.rtParamNames)
            {
                if (rtParamName != BasicEnvModel.NoneName)
                {
                    //Get strings with correct decimal delimiter
                    string averageParameterPostfix = string.Format(" ({0}-{1})", lowerFrequency.Replace(".", decimalPoint),
                        upperFrequency.Replace(".", decimalPoint));

                    IParameter inputParameter = model.OutputParameters[rtParamName];
                    IParameter averageParameter = model.OutputParameters[rtParamName + Parameters.Average];
                    string localName = inputParameter.LocalName + averageParameterPostfix;
                    averageParameter.LocalName = localName;
                    inputParameter = model.OutputParameters[rtParamName + Parameters.RoomAverage];
                    // The room-average label goes to Parameters.RoomAverageAverage, while
                    // SetFrequencyAverageParameter writes to rtParamName + RoomAverage +
                    // Parameters.Average.
                    averageParameter = model.OutputParameters[rtParamName + Parameters.RoomAverageAverage];
                    localName = inputParameter.LocalName + averageParameterPostfix;
                    averageParameter.LocalName = localName;
                }
            }
        }

        /// <summary>
        /// Find the frequency index from String frequency value.
        /// </summary>
        /// <param name="frequency"></param>
        /// <returns></returns>
        private int FindFrequencyIndex(string frequency)
        {
            // Returns the position of the string in the FrequencySelector value domain. Callers
            // treat -1 as not found and then skip the calculation.
            IParameter setupParameter = model.SetupParameters["FrequencySelector"];
            return ModelParameterGroup.ValueDomainIndexString(setupParameter, frequency);
        }

        #endregion

        #region Disposing

        /// <summary>
        /// Implements finalizer.
        /// </summary>
        ~RTPostProcessing()
        {
            // Dispose(false) skips the unsubscription and only sets the disposed flag.
            Dispose(false);
        }

        /// <summary>
        /// Implements public Dispose method and suppress finalization.
        /// </summary>
        public void Dispose()
        {
            // Finalization is suppressed before the handlers are detached.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Implements Dispose functionality according to Microsoft recommendations.
        /// </summary>
        /// <param name="disposing">True - called via Dispose, false - called via destructor.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Serialises concurrent Dispose calls; a second call finds disposed set and does
            // nothing.
            lock (this)
            {
                if (!this.disposed)
                {
                    if (disposing)
                    {
                        //Unsubscribe from model parameters used in calculations.
                        foreach (string rtParamName in ReverberationTimeSetupParameterGroup.rtParamNames)
                        {
                            if (rtParamName != BasicEnvModel.NoneName)
                            {
                                IParameter p = model.OutputParameters[rtParamName];
                                // Removing through a new delegate works because delegates compare
                                // equal when their target and method match.
                                p.AfterChange -= new ParameterEventHandler(ParamReverberationTime_AfterChange);
                                p = model.OutputParameters[rtParamName + Parameters.RoomAverage];
                                p.AfterChange -= new ParameterEventHandler(ParamReverberationTime_AfterChange);
                                p = model.OutputParameters[rtParamName + Parameters.Status];
                                p.AfterChange -= new ParameterEventHandler(ParamReverberationStatus_AfterChange);
                                p = model.OutputParameters[rtParamName + Parameters.RoomAverage + Parameters.Status];
                                p.AfterChange -= new ParameterEventHandler(ParamReverberationStatus_AfterChange);
                            }
                        }
                        //Unsubscribe from model parameters used in frequency range calculations.
                        model.SetupParameters["WBLowerFrequency"]
                            .AfterChange -= new ParameterEventHandler(WBLowerFrequencyAfterChangeHandler);
                        model.SetupParameters["WBHigherFrequency"]
                            .AfterChange -= new ParameterEventHandler(WBHigherFrequencyAfterChangeHandler);
                        model.SystemParameters["DecimalPoint"]
                            .AfterChange -= new ParameterEventHandler(DecimalPointAfterChangeHandler);
                        model.SystemParameters["UILanguage"].AfterChange -= new ParameterEventHandler(UILanguageParam_AfterChange);
                    }
                    this.disposed = true;
                }
            }
        }

        #endregion
    }
}
