using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Contains all functionality a spectrum view in the presentation layer should have for group <c>Spectrum &amp; Intensity</c>.
	/// </summary>
	/// <remarks>
	/// Contains all functionality a spectrum view in the presentation layer should have for group <c>Spectrum &amp; Intensity</c>.
	/// </remarks>
	public class CppSISpectrumView : CppSpectrumView
	{
		#region members

		/// <summary>
		/// Entry n of each list is a bool array for graph n; myUseDirections chooses whether these
		/// are used or the plain base drawing.
		/// </summary>
		private System.Collections.ArrayList myBBPositionDirections; // list of booleans that tells which side of the xaxis should be used. false: side value is > 0,  true: side value is < 0,
		private System.Collections.ArrayList myPositionDirections; // list of booleans that tells side to be used of the xAxis. false: positive,  true: negative,
		private bool[] myUseDirections; // list of booleans that determines if SIS or normal spectrum is used. Normal at false. SIS at true.

        // boolean for adjust of yaxis functionality
        private bool YaxisAdjusted = false;
        private short YmaxSave;
        private short YminSave;


        #endregion members

        #region constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		public CppSISpectrumView(CppControl parent, bool fixedBB, bool smileys, bool valueEdit, bool xAxisSelectable):
			base (parent, 27, fixedBB, smileys, valueEdit, xAxisSelectable)
		{
		}

		#endregion constructor

		#region private methods

		/// <summary>
		/// Creates elements in SpectrumView not done in its parent-class SpectrumView.
		/// </summary>
		/// <param name="newCursorLabelWidth">Width of value and time position of cursor on spectrum.</param>
		/// <param name="valueEdit">If the values should be editable.</param>
		protected override void CreateSpectrumView(int newCursorLabelWidth, bool valueEdit)
		{
			// init
			myPositionDirections = new System.Collections.ArrayList();
			myBBPositionDirections = new System.Collections.ArrayList();
			myUseDirections = new bool[2];
			for (int i = 0; i < Graphs; i++)
			{
				// One direction per spectrum line and two per graph for the broadband bars; they
				// are filled here, before base creation, because the base may already draw through
				// the overrides.
				myPositionDirections.Add(new bool[lines]);
				myBBPositionDirections.Add(new bool[2]);
			}
			// Passes a fixed cursor label width of 79, whatever newCursorLabelWidth is; there is
			// room for the sign after the unit.
			base.CreateSpectrumView(79, valueEdit);
            // save current yax values;
            YmaxSave = YMaxValue;
            YminSave = YMinValue;
            YaxisAdjusted = false;
		}

		#endregion private methods

		#region public methods

		/// <summary>
		/// Calculates spectrum-positions from spectrum-values and y-axis and draws spectrum.
		/// </summary>
		public override void CalculateAndDrawSpectrum()
		{
            for (int c = 0; c < 2; c++)
            {
                // spectrum
                if (myUseDirections[c] == false)
                {
                    // The standard overloads clear myUseDirections[c] and the SIS overloads set
                    // it, so the mode stays what it was at entry only because each call matches
                    // the current flag.
                    SetSpectrumValue((short[])myValues[c], c); // Standard
                }
                else
                {
                    SetSpectrumValue((short[])myValues[c], (bool[])myPositionDirections[c], c); //SIS
                }
                SetSpectrumStatusValue(c);

                // bb1
                if (myUseDirections[c] == false)
                {
                    SetBroadBandValue(((short[])myBBValues[c])[0], 0, c); // Standard
                }
                else
                {
                    SetBroadBandValue(((short[])myBBValues[c])[0], 0, ((bool[])myBBPositionDirections[c])[0], c); //SIS
                }

                // bb2
                if (myUseDirections[c] == false)
                {
                    SetBroadBandValue(((short[])myBBValues[c])[1], 1, c); // Standard
                }
                else
                {
                    SetBroadBandValue(((short[])myBBValues[c])[1], 1, ((bool[])myBBPositionDirections[c])[1], c); //SIS
                }
                SetBBStatusValue(c);
            }
		}
		
		/// <summary>
		/// Resets a broadband data.
		/// </summary>
		/// <param name="graph">Graph - 0 or 1.</param>
		/// <param name="bbNo">Broadband - 0 or 1.</param>
		public override void ResetBroadBandValue(int graph, int bbNo)
		{
			if (myUseDirections[graph] == false)
			{
				// -32768, the lowest short, marks a value as undefined; the same marker is used
				// for cursors and spectra below.
				SetBroadBandValue(-32768, bbNo, graph); // Standard
			}
			else
			{
				SetBroadBandValue(-32768, bbNo, ((bool[])myBBPositionDirections[graph])[bbNo], graph); //SIS
			}

			if (Smileys == true)
			{
				SetBBStatusValue(CppExternal.StatusCategory.none, bbNo, graph);
			}
		}
		
		/// <summary>
		/// Resets a broad band cursor data.
		/// </summary>
		/// <param name="graph">Graph - 0 or 1.</param>
		/// <param name="bbNo">Broadband - 0 or 1.</param>
		public override void ResetBroadBandCursorValue(int graph, int bbNo)
		{
			short[] bbCursor = new short[] {-32768};

			if (myUseDirections[graph] == false)
			{
				SetBroadBandCursorValue(bbCursor[0], bbNo, graph); // Standard
			}
			else
			{
				SetBroadBandCursorValue(bbCursor[0], bbNo, graph); //SIS
			}
		}

		/// <summary>
		/// Sets all the cursor data to undefined for the specified graph. 
		/// </summary>
		/// <param name="graph">Which graph - 0 or 1.</param>
		public override void ResetCursorValues(int graph)
		{
			short[] tempValues = new short[lines];

			for (int i = 0, max = tempValues.Length; i < max; i++)
			{
				tempValues[i] = -32768;
			}

			SetSpectrumCursorValue(tempValues, graph);

			if (Smileys == true)
			{
				((CppButton) smileyButtons[graph]).SetSmiley(CppExternal.StatusCategory.none, false);
			}
		}

		/// <summary>
		/// Resets the spectrum and broadband values for the specified graph. 
		/// </summary>
		/// <param name="graph">Which graph - 0 or 1.</param>
		public override void ResetSpectrumValues(int graph)
		{
			if (myUseDirections[graph] == false)
			{
				base.ResetSpectrumValues (graph);
			}
			else
			{
				short[] tempValues = new short[lines];
				for (int i = 0, max = tempValues.Length; i < max; i++)
				{
					tempValues[i] = -32768;
				}
				SetSpectrumValue(tempValues, (bool[])myPositionDirections[graph], graph);
			}
		}

		/// <summary>
		/// Sets value of chosen graph and draws spectrum. All broad bands are set to undefined.
		/// </summary>
		/// <param name="newValues">The new values.</param>
		/// <param name="graph">One or two.</param>
		public override void SetSpectrumValue(short[] newValues, int graph)
		{
			myUseDirections[graph] = false;
			base.SetSpectrumValue (newValues, graph);
		}
		
		/// <summary>
		/// Sets SIS value of chosen graph and draws spectrum. All broad bands are set to undefined.
		/// </summary>
		/// <param name="newValues">The new values</param>
		/// <param name="newDirectionValues">The new direction values.</param>
		/// <param name="graph">One or two.</param>
		public void SetSpectrumValue(short[] newValues, bool[] newDirectionValues, int graph)
		{
			// Values of the wrong length are ignored entirely, so the mode flag and the stored
			// directions stay as they were.
			if (newValues.Length != lines)
			{
				return;
			}
			myUseDirections[graph] = true;
			myValues[graph] = newValues;
			myPositionDirections[graph] = newDirectionValues;

			// calculate new spectrum graph
			myYAxis.ValuesToPositions(newValues, (int[]) myPositions[graph]);

			// With showBarOnGraphOne set, graph 1 is drawn in slot 0 of the spectrum.
			if (showBarOnGraphOne == true && graph == 1) 
			{
				mySpectrum.SetGraph((int[]) myPositions[graph], (int[]) myBBPositions[graph], (bool[])myPositionDirections[graph], (bool[])myBBPositionDirections[graph], 0);
			}
			else
			{
				mySpectrum.SetGraph((int[]) myPositions[graph], (int[]) myBBPositions[graph], (bool[])myPositionDirections[graph], (bool[])myBBPositionDirections[graph], graph);
			}

			// update cursor
			UpdateToneCursorValueLabel(graph);
		}
		
		/// <summary>
		/// Sets one broad band value and draws spectrum.
		/// </summary>
		/// <param name="bbValue">Broad band value.</param>
		/// <param name="bbNo">Broad band number (1 or 2).</param>
		/// <param name="graph">Graph value.</param>
		public override void SetBroadBandValue(short bbValue, int bbNo, int graph)
		{
			myUseDirections[graph] = false;
			base.SetBroadBandValue (bbValue, bbNo, graph);
		}

		/// <summary>
		/// Sets one broad band Sis value and draws spectrum.
		/// </summary>
		/// <param name="bbValue">Broad band value.</param>
		/// <param name="bbNo">Broad band number (1 or 2).</param>
		/// <param name="direction">Direction on xaxis: positive (higher) or negative (lower side).</param>
		/// <param name="graph">Graph value.</param>
		public void SetBroadBandValue(short bbValue, int bbNo, bool direction, int graph)
		{
			myUseDirections[graph] = true;
			((short[]) myBBValues[graph])[bbNo] = bbValue;

			// calculate new spectrum graph
			myYAxis.ValuesToPositions((short[]) myBBValues[graph], (int[]) myBBPositions[graph]);
			((bool[])myBBPositionDirections[graph])[bbNo] = direction;
			mySpectrum.SetGraph((int[]) myPositions[graph], (int[]) myBBPositions[graph], (bool[])myPositionDirections[graph], (bool[])myBBPositionDirections[graph], (showBarOnGraphOne == true && graph == 1) ? 0 : graph);

			UpdateCursorValueLabel(graph);
		}
		
		/// <summary>
		/// Sets status for broad band value.
		/// </summary>
		/// <param name="newStatusValue">New status.</param>
		/// <param name="bbNo">Broad band number (1 or 2).</param> 
		/// <param name="graph">Graph value.</param>
		public void SetBBStatusValue(CppExternal.StatusCategory newStatusValue, int bbNo, int graph)
		{
			((CppExternal.StatusCategory[]) myBBStatusValues[graph])[bbNo] = newStatusValue;
			
			SetBBStatusValue(graph);
			UpdateCursorValueLabel(graph);			
		}
		
		/// <summary>
		/// Sets the statuses for all broad bands for one graph.
		/// </summary>
		/// <param name="graph">Graph value.</param>
		private void SetBBStatusValue(int graph)
		{
			// Only runs when there are as many status arrays as broadband arrays; otherwise the
			// axis keeps its previous colours.
			int numberStatus = myBBStatusValues.Count;
			if (numberStatus != myBBValues.Count)
			{
				return;
			}
			int[] tempStatusArray = new int[numberStatus];
			int[] tempStatusArrayRef = new int[numberStatus];
			int[] tempStatusArrayAll = new int[numberStatus];
			// Each band's colour merges both graphs: graph ^ 1 selects the other graph (0 becomes
			// 1, 1 becomes 0), and the two statuses are OR'ed after overrange is cleared to 0, so
			// overrange alone never colours a band.
			if (((CppExternal.StatusCategory[]) myBBStatusValues[graph ^ 1]).Length == numberStatus)
			{
				for (int i = 0; i < numberStatus; i++)
				{
					tempStatusArray[i] = (int) ((CppExternal.StatusCategory[]) myBBStatusValues[graph])[i];
					if (tempStatusArray[i] == (int)CppExternal.StatusCategory.exclude)
					{
						tempStatusArray[i] = 0;
					}
					tempStatusArrayRef[i] = (int) ((CppExternal.StatusCategory[]) myBBStatusValues[graph ^ 1])[i];
					if (tempStatusArrayRef[i] == (int)CppExternal.StatusCategory.exclude)
					{
						tempStatusArrayRef[i] = 0;
					}
					tempStatusArrayAll[i] = tempStatusArray[i] | tempStatusArrayRef[i];
				}
				myBroadbandXAxis.SetStatus(tempStatusArrayAll, numberStatus, graph);
			}
		}

		/// <summary>
		/// set spectrum status color array
		/// </summary> 
		public void SetSpectrumStatusValue(int graph)
		{
			// Only runs when this graph has one status per line; the merge below also needs the
			// other graph to have the same count.
			int numberStatus = ((CppExternal.StatusCategory[])(myStatusValues[graph])).Length;
			if (numberStatus != lines)
			{
				return;
			}
			int[] tempStatusArray = new int[numberStatus];
			int[] tempStatusArrayRef = new int[numberStatus];
			int[] tempStatusArrayAll = new int[numberStatus];
			if (((CppExternal.StatusCategory[])(myStatusValues[graph ^ 1])).Length == numberStatus)
			{
				for (int i = 0; i < numberStatus; i++)
				{
					tempStatusArray[i] = (int)((CppExternal.StatusCategory[])(myStatusValues[graph]))[i];
					if (tempStatusArray[i] == (int)CppExternal.StatusCategory.exclude)
					{
						tempStatusArray[i] = 0;
					}
					tempStatusArrayRef[i] = (int)((CppExternal.StatusCategory[])(myStatusValues[graph ^ 1]))[i];
					if (tempStatusArrayRef[i] == (int)CppExternal.StatusCategory.exclude)
					{
						tempStatusArrayRef[i] = 0;
					}
					tempStatusArrayAll[i] = tempStatusArray[i] | tempStatusArrayRef[i];
				}
				myXAxis.SetStatus(tempStatusArrayAll, numberStatus, graph);
			}
		}

		/// <summary>
		/// Sets only broad band cursor value.
		/// </summary>
		/// <param name="bbValue">BB value</param>
		/// <param name="bbStatusValue">BB status value</param>
		/// <param name="bbNo">the cursor bb to set</param>
		/// <param name="graph">Which graph 0 or 1</param>
		public void SetBroadBandCursorValue(short bbValue, short bbStatusValue, int bbNo, int graph)
		{
			((short[]) myBroadBandCursor[graph])[bbNo] = bbValue;
			((short[]) myBroadBandStatusCursor[graph])[bbNo] = bbStatusValue;
			UpdateCursorValueLabel(graph);
		}

		/// <summary>
		/// Sets only broad band cursor value.
		/// </summary>
		/// <param name="bbValue">BB value</param>
		/// <param name="bbNo">the cursor bb to set</param>
		/// <param name="graph">Which graph 0 or 1</param>
		public override void SetBroadBandCursorValue(short bbValue, int bbNo, int graph)
		{
			((short[]) myBroadBandCursor[graph])[bbNo] = bbValue;
			UpdateCursorValueLabel(graph);
		}
		
		/// <summary>
		/// Sets only spectrum cursor value.
		/// </summary>
		/// <param name="spectrumValues">New value.</param>
		/// <param name="graph">Which graph 0 or 1</param>
		public override void SetSpectrumCursorValue(short[] spectrumValues, int graph)
		{
			mySpectrumCursor[graph] = spectrumValues;
			UpdateCursorValueLabel(graph);
		}
		
		/// <summary>
		/// Cursor value.
		/// </summary>
		public override int Cursor
		{
			get
			{
				return mySpectrum.Cursor;
			}
			set
			{
				// Relabels and raises the event only on a real change, so setting the same
				// position again does nothing.
				if (mySpectrum.Cursor != value)
				{
					mySpectrum.Cursor = value;
					UpdateCursorPositionLabels();
					UpdateCursorValueLabels();

					// Raises the event only when handlers are attached.
					if (this.CursorIndexChanged != null) 
						OnCursorIndexChanged();
				}
			}
		}

		/// <summary>
		/// Used for refreshing the cursor value labels at language change.
		/// </summary>
		public void UpdateCursorValueLabels()
		{
			for (int i = 0; i < 2; i++)
			{
				UpdateCursorValueLabel(i);
			}
		}
		
		/// <summary>
		/// Used by the methods that update <c>Cursor</c> value and by the interface custom property <c>Cursor</c>.
		/// </summary>
		/// <param name="graph">Total or MIC</param>
		protected override void UpdateCursorValueLabel(int graph)
		{
			// Serialised on this instance, as AdjustYAxis and RestoreYAxis are.
			lock (this)
			{
				int cursorPos = Cursor;
				// A cursor array twice as long as lines carries a status word per band in its
				// second half; only then is a sign shown after the value.
				bool statusCursor = (((short[]) mySpectrumCursor[graph]).Length == lines*2);

				short tempValue = 0;
				short tempStatusValue = 0;
				string newText;
				// The label is written only when the text changes, which avoids repaints.
				string oldText = ((CppControl)(CppLabel)valueLabels[graph]).Text;
				CppExternal.StatusCategory tempSmileyValue = CppExternal.StatusCategory.none;

				// Falls back to the base label when the cursor array matches neither layout (lines
				// values, or lines values followed by lines statuses) or the cursor is past the
				// two broadband slots at lines and lines+1.
				if ((((short[])mySpectrumCursor[graph]).Length / 2 != lines && ((short[])mySpectrumCursor[graph]).Length  != lines) || cursorPos > lines + 1)
				{
					base.UpdateCursorValueLabel(graph);
					return;
				}

				if (cursorPos < lines) 
				{
					tempValue = ((short[])mySpectrumCursor[graph])[cursorPos];
					if (statusCursor == true) 
					{
						tempStatusValue = ((short[])mySpectrumCursor[graph])[cursorPos + lines];
					}
					if (Smileys == true)
					{
						tempSmileyValue = ((CppExternal.StatusCategory[]) myStatusValues[graph])[cursorPos];
						((CppButton) smileyButtons[graph]).SetSmiley(tempSmileyValue, false);
					}
				}
				else
				{
					// Positions at and above lines address the broadband cursors: with 27 lines,
					// position 27 is broadband 0 and 28 is broadband 1.
					tempValue = ((short[]) myBroadBandCursor[graph])[cursorPos - lines];
					if (statusCursor == true) 
					{
						tempStatusValue = ((short[])myBroadBandStatusCursor[graph])[cursorPos - lines];
					}
					if (Smileys == true)
					{
						tempSmileyValue = ((CppExternal.StatusCategory[]) myBBStatusValues[graph])[cursorPos - lines];
						((CppButton) smileyButtons[graph]).SetSmiley(tempSmileyValue, false);
					}
				}
				newText = db100ToString(tempValue) + " " + UnitString;
				if (statusCursor == true)
				{
					// Bit 0x1000 of the status word selects the sign: clear gives "+", set gives "
					// -". Without status two spaces are appended instead.
					if ((tempStatusValue & 0x1000) == 0) 
					{
						newText = newText + "+";
					}
					else
					{
						newText = newText + " -";
					}
				}
				else
				{
					newText = newText + "  ";
				}
				if (newText != oldText) 
				{
					((CppControl)(CppLabel)valueLabels[graph]).Text = newText;
				}
			}
		}

		/// <summary>
		/// Color scheme for all elements.
		/// </summary>
		public override string ImageScheme 
		{
			set
			{
				base.ImageScheme = value;
				((CppControl)myBroadbandXAxis).ImageScheme = value;
			}
			get
			{
				return base.ImageScheme;
			}
		}

        public override void yAxisOperations(string action)
        {
            // Rescales only for dB or empty units; the spectrum is redrawn either way so that
            // positions follow the axis.
            if (UnitString == "dB" || UnitString == "")
            {
                myYAxis.yAxisOperations(action, myValues, 2, lines);
            }
            CalculateAndDrawSpectrum();
        }

        /// <summary>
        /// Only the first adjustment saves the range, so a series of adjustments is undone in one
        /// step back to the range that came before them.
        /// </summary>
        public void AdjustYAxis(short max, short min)
        {
            lock (this)
            {
                if (YaxisAdjusted == false)
                {
                    YmaxSave = YMaxValue;
                    YminSave = YMinValue;
                    YaxisAdjusted = true;
                }
                YMaxValue = max;
                YMinValue = min;
            }

        }
        public void RestoreYAxis()
        {
            lock (this)
            {
                // Does nothing when no adjustment is active, so calling it twice is harmless.
                if (YaxisAdjusted == true)
                {
                    YMaxValue = YmaxSave;
                    YMinValue = YminSave ;
                    YaxisAdjusted = false;
                }
            }
        }

		#endregion public methods
	}
}
