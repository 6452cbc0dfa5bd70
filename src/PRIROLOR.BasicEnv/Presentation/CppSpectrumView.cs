using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Spectrum view of the CPB templates: above the graph a parameter label, a cursor value label
	/// and (with smileys) a smiley for each of the two graphs, and the cursor frequency; below them
	/// the y-axis, the spectrum with its spectral lines and two broadband bars, the frequency x-axis
	/// and the broadband x-axis.
	/// </summary>
	/// <remarks>
	/// Values are in hundredths of a dB and -32768 is undefined. The cursor runs over the spectral
	/// lines and then over the two broadbands (positions lines and lines + 1). Bands are numbered as
	/// third octaves from 1 Hz (index 0; 1 kHz is 30); with a display range only the lines from
	/// LowOffset on are shown, and longer value arrays are cut from there.
	/// </remarks>
	public class CppSpectrumView : CppCompositeControl
	{
		#region types

		public enum AllBandWidths
		{
			OneThird,
			OctaveBand,
			EquidistantFrequency,
			GUIBW_33
		}

		/// <summary>
		/// Graph and cursor position of a click on a smiley or on a cursor value.
		/// </summary>
		public class SmileyClickEventArgs : EventArgs
		{
			public int graphNumber;
			public int cursorPosition;

			public SmileyClickEventArgs(int graphNumber, int cursorPosition)
			{
				this.graphNumber = graphNumber;
				this.cursorPosition = cursorPosition;
			}
		}

		public class CursorIndexEventArgs : EventArgs
		{
			public int cursorPosition;

			public CursorIndexEventArgs(int cursorPosition)
			{
				this.cursorPosition = cursorPosition;
			}
		}

		#endregion types

		#region members

		protected const short Undefined = -32768;
		private const int lineHeight = 20;
		private const int yAxisWidth = 32;
		private const int broadbandWidth = 30;
		private const int xAxisHeight = 16;
		// Nominal third octave frequencies of one decade.
		private static readonly double[] mantissas = { 1, 1.25, 1.6, 2, 2.5, 3.15, 4, 5, 6.3, 8 };

		protected int lines;
		protected ArrayList myValues;
		protected ArrayList myPositions;
		protected ArrayList myBBValues;
		protected ArrayList myBBPositions;
		protected ArrayList myStatusValues;
		protected ArrayList myBBStatusValues;
		protected ArrayList mySpectrumCursor;
		protected ArrayList myBroadBandCursor;
		protected ArrayList myBroadBandStatusCursor;
		protected ArrayList valueLabels;
		protected ArrayList smileyButtons;
		protected CppSpectrum mySpectrum;
		protected CppYAxis myYAxis;
		protected CppXAxis myXAxis;
		protected CppXAxis myBroadbandXAxis;
		protected bool showBarOnGraphOne = false;

		private CppLabel cursorLabel;
		private CppLabel[] parameterLabels;
		private CppLabel[] noiseLabels;
		private string[] noiseNames;
		private bool[] graphEnabled;
		private bool fixedBB;
		private bool smileys;
		private bool xAxisSelectable;
		private bool displayRangeInUse = false;
		private bool enableToneGraph = false;
		private int fullLines;
		private int firstValue;
		private int lowOffset = 0;
		private AllBandWidths bandwidth = AllBandWidths.OneThird;
		private string separator = ".";
		private string unitString = "dB";
		private string[] bbNames = { "A", "C" };
		private int noOfDecimals = 1;
		private string controlName = "";
		private Font axisFont;
		private short[] tones;

		// A field, not an event, so that derived views can test it before raising it.
		public EventHandler CursorIndexChanged;
		public event EventHandler CursorChanged;
		public event EventHandler SmileyClick;
		public event EventHandler ValueClick;
		public event EventHandler XaxisClick;
		public event EventHandler YaxisClick;
		public event EventHandler UpdateAdjustment;

		#endregion members

		#region constructors

		/// <summary>
		/// A view of 33 third octave lines, 12.5 Hz to 20 kHz, until the x-axis is changed.
		/// </summary>
		public CppSpectrumView(CppControl parent, bool fixedBB, bool smileys, bool valueEdit, bool xAxisSelectable)
			: this(parent, 33, 11, fixedBB, smileys, valueEdit, xAxisSelectable)
		{
		}

		/// <summary>
		/// A view of the given number of third octave lines from 25 Hz.
		/// </summary>
		public CppSpectrumView(CppControl parent, int lines, bool fixedBB, bool smileys, bool valueEdit, bool xAxisSelectable)
			: this(parent, lines, 14, fixedBB, smileys, valueEdit, xAxisSelectable)
		{
		}

		private CppSpectrumView(CppControl parent, int lines, int firstValue, bool fixedBB, bool smileys, bool valueEdit, bool xAxisSelectable)
			: base(parent)
		{
			this.lines = lines;
			this.fullLines = lines;
			this.firstValue = firstValue;
			this.fixedBB = fixedBB;
			this.smileys = smileys;
			this.xAxisSelectable = xAxisSelectable;
			this.Size = new Size(240, 200);
			AllocateGraphs();
			CreateSpectrumView(70, valueEdit);
		}

		#endregion constructors

		#region creation

		private void AllocateGraphs()
		{
			myValues = new ArrayList();
			myPositions = new ArrayList();
			myBBValues = new ArrayList();
			myBBPositions = new ArrayList();
			myStatusValues = new ArrayList();
			myBBStatusValues = new ArrayList();
			mySpectrumCursor = new ArrayList();
			myBroadBandCursor = new ArrayList();
			myBroadBandStatusCursor = new ArrayList();
			for (int i = 0; i < Graphs; i++)
			{
				myValues.Add(UndefinedValues(lines));
				myPositions.Add(new int[lines]);
				myBBValues.Add(UndefinedValues(2));
				myBBPositions.Add(new int[2]);
				myStatusValues.Add(new CppExternal.StatusCategory[lines]);
				myBBStatusValues.Add(new CppExternal.StatusCategory[2]);
				mySpectrumCursor.Add(UndefinedValues(lines));
				myBroadBandCursor.Add(UndefinedValues(2));
				myBroadBandStatusCursor.Add(new short[2]);
			}
			tones = new short[lines];
		}

		private static short[] UndefinedValues(int length)
		{
			short[] values = new short[length];
			for (int i = 0; i < length; i++)
			{
				values[i] = Undefined;
			}
			return values;
		}

		/// <summary>
		/// Creates the labels, axes and spectrum of the view.
		/// </summary>
		/// <param name="newCursorLabelWidth">Width of the cursor value label of each graph.</param>
		/// <param name="valueEdit">If a click on a cursor value raises ValueClick.</param>
		protected virtual void CreateSpectrumView(int newCursorLabelWidth, bool valueEdit)
		{
			int smileyWidth = smileys ? 20 : 0;
			parameterLabels = new CppLabel[Graphs];
			noiseLabels = new CppLabel[Graphs];
			noiseNames = new string[Graphs];
			graphEnabled = new bool[Graphs];
			valueLabels = new ArrayList();
			smileyButtons = new ArrayList();

			// Row 0: the parameter of each graph; row 1: cursor frequency and the cursor values.
			cursorLabel = new CppLabel(this);
			cursorLabel.Bounds = new Rectangle(0, lineHeight, Width - Graphs * newCursorLabelWidth, lineHeight);
			cursorLabel.TextAlign = CppTextAlign.MiddleLeft;
			CppControls.Add(cursorLabel);

			for (int graph = 0; graph < Graphs; graph++)
			{
				int half = Width / Graphs;
				graphEnabled[graph] = true;

				if (smileys)
				{
					CppButton smiley = new CppButton(this);
					smiley.Bounds = new Rectangle(graph * half, 0, smileyWidth, lineHeight);
					smiley.Click += new EventHandler(smiley_Click);
					smiley.Visible = false;
					smileyButtons.Add(smiley);
					CppControls.Add(smiley);
				}

				CppLabel parameterLabel = new CppLabel(this);
				parameterLabel.Bounds = new Rectangle(graph * half + smileyWidth, 0, half - smileyWidth, lineHeight);
				parameterLabel.TextAlign = CppTextAlign.MiddleLeft;
				parameterLabel.ActivePossible = true;
				parameterLabels[graph] = parameterLabel;
				CppControls.Add(parameterLabel);

				CppLabel valueLabel = new CppLabel(this);
				valueLabel.Bounds = new Rectangle(Width - (Graphs - graph) * newCursorLabelWidth, lineHeight, newCursorLabelWidth, lineHeight);
				valueLabel.TextAlign = CppTextAlign.MiddleRight;
				if (valueEdit)
				{
					valueLabel.ActivePossible = true;
					valueLabel.Click += new EventHandler(value_Click);
				}
				valueLabels.Add(valueLabel);
				CppControls.Add(valueLabel);

				// The noise rating (NC, NR, NCB, RC) of the graph, shown once it is enabled.
				CppLabel noiseLabel = new CppLabel(this);
				noiseLabel.Bounds = new Rectangle(yAxisWidth + graph * half, 2 * lineHeight, half - yAxisWidth, lineHeight);
				noiseLabel.TextAlign = CppTextAlign.MiddleLeft;
				noiseLabel.Visible = false;
				noiseLabels[graph] = noiseLabel;
				CppControls.Add(noiseLabel);
			}

			int graphTop = 2 * lineHeight;
			int graphHeight = Height - graphTop - xAxisHeight;
			int spectrumWidth = Width - yAxisWidth - broadbandWidth;

			myYAxis = new CppYAxis(this);
			myYAxis.Bounds = new Rectangle(0, graphTop, yAxisWidth, graphHeight);
			myYAxis.ActivePossible = true;
			myYAxis.Click += new EventHandler(yAxis_Click);
			CppControls.Add(myYAxis);

			mySpectrum = new CppSpectrum(this);
			mySpectrum.Bounds = new Rectangle(yAxisWidth, graphTop, spectrumWidth + broadbandWidth, graphHeight);
			mySpectrum.ActivePossible = true;
			mySpectrum.Click += new EventHandler(spectrum_Click);
			CppControls.Add(mySpectrum);

			myXAxis = new CppXAxis(this);
			myXAxis.Bounds = new Rectangle(yAxisWidth, graphTop + graphHeight, spectrumWidth, xAxisHeight);
			myXAxis.ActivePossible = xAxisSelectable;
			myXAxis.Click += new EventHandler(xAxis_Click);
			CppControls.Add(myXAxis);

			myBroadbandXAxis = new CppXAxis(this);
			myBroadbandXAxis.Bounds = new Rectangle(yAxisWidth + spectrumWidth, graphTop + graphHeight, broadbandWidth, xAxisHeight);
			CppControls.Add(myBroadbandXAxis);

			UpdateXAxis();
			CalculateAndDrawSpectrum();
			UpdateCursorPositionLabels();
		}

		/// <summary>
		/// Gives the x-axes and the spectrum the current lines and band names.
		/// </summary>
		private void UpdateXAxis()
		{
			int spectrumWidth = myXAxis.Width;
			int lineSpacing = lines > 0 ? spectrumWidth / lines : spectrumWidth;
			mySpectrum.SetLines(lines, lineSpacing, fixedBB ? 2 : 0);

			// A tick name on every third line (every line for octaves), the others blank.
			string[] names = FrequencyNames();
			int step = BandsPerOctave == 3 ? 3 : 1;
			string tickmarks = "";
			for (int i = 0; i < names.Length; i++)
			{
				if (i > 0)
					tickmarks += "/";
				tickmarks += ((firstValue + lowOffset + i) % step == 0) ? ShortName(names[i]) : " ";
			}
			myXAxis.SetXAxis(tickmarks, 3, lineSpacing, 0);
			myBroadbandXAxis.SetXAxis(bbNames[0] + "/" + bbNames[1], 3, broadbandWidth / 2, 0);
		}

		/// <summary>
		/// "31.5 Hz" gives "31.5", "1.25 kHz" gives "1.25k".
		/// </summary>
		private static string ShortName(string name)
		{
			return name.Replace(" kHz", "k").Replace(" Hz", "");
		}

		#endregion creation

		#region band names

		/// <summary>
		/// Bands per octave of the x-axis: an equidistant axis has one band per octave, the others
		/// three.
		/// </summary>
		private int BandsPerOctave
		{
			get { return bandwidth == AllBandWidths.EquidistantFrequency ? 1 : 3; }
		}

		/// <summary>
		/// Nominal frequency of a band of the x-axis, e.g. "31.5 Hz" or "1.25 kHz", with the
		/// separator as decimal mark.
		/// </summary>
		private string BandName(int band)
		{
			int third = BandsPerOctave == 1 ? 3 * band : band;
			int decade = (int)Math.Floor(third / 10.0);
			double frequency = mantissas[third - 10 * decade] * Math.Pow(10, decade);
			string text = frequency >= 1000
				? (frequency / 1000).ToString(System.Globalization.CultureInfo.InvariantCulture) + " kHz"
				: frequency.ToString(System.Globalization.CultureInfo.InvariantCulture) + " Hz";
			return text.Replace(".", separator);
		}

		/// <summary>
		/// Names of the lines shown (the display range).
		/// </summary>
		public string[] FrequencyNames()
		{
			string[] names = new string[lines];
			for (int i = 0; i < lines; i++)
			{
				names[i] = BandName(firstValue + lowOffset + i);
			}
			return names;
		}

		/// <summary>
		/// Names of all lines of the x-axis.
		/// </summary>
		public string[] FullFrequencyNames()
		{
			string[] names = new string[fullLines];
			for (int i = 0; i < fullLines; i++)
			{
				names[i] = BandName(firstValue + i);
			}
			return names;
		}

		/// <summary>
		/// Index of the named line among all lines, -1 if there is none. "." and "," count alike.
		/// </summary>
		public int SpectralLineIndex(string frequency)
		{
			if (frequency == null)
				return -1;
			string[] names = FullFrequencyNames();
			for (int i = 0; i < names.Length; i++)
			{
				if (names[i].Replace(",", ".") == frequency.Replace(",", "."))
					return i;
			}
			return -1;
		}

		public int NoSpectralLines
		{
			get { return lines; }
			set
			{
				fullLines = value;
				ResetDisplayRange();
			}
		}

		public int FullNoOfSpectralLines
		{
			get { return fullLines; }
		}

		/// <summary>
		/// Band index of the first line of the x-axis.
		/// </summary>
		public int FirstValue
		{
			get { return firstValue; }
			set
			{
				firstValue = value;
				UpdateXAxis();
				UpdateCursorPositionLabels();
			}
		}

		public AllBandWidths Bandwidth
		{
			get { return bandwidth; }
			set
			{
				bandwidth = value;
				UpdateXAxis();
				UpdateCursorPositionLabels();
			}
		}

		/// <summary>
		/// A new x-axis: every graph loses its values and the display range is reset.
		/// </summary>
		public void ChangedXaxis(AllBandWidths bandWidth, int firstValue, int count)
		{
			this.bandwidth = bandWidth;
			this.firstValue = firstValue;
			this.fullLines = count;
			ResetDisplayRange();
		}

		public string Separator
		{
			get { return separator; }
			set
			{
				separator = value;
				myYAxis.Separator = value;
				UpdateXAxis();
				UpdateCursorPositionLabels();
				UpdateCursorValueLabels();
			}
		}

		/// <summary>
		/// Names of the two broadbands, e.g. the frequency weightings "A" and "C".
		/// </summary>
		public void SetFreqWeights(string broadband1, string broadband2)
		{
			bbNames = new string[] { broadband1, broadband2 };
			myBroadbandXAxis.SetXAxis(bbNames[0] + "/" + bbNames[1], 3, broadbandWidth / 2, 0);
			UpdateCursorPositionLabels();
		}

		#endregion band names

		#region display range

		public bool DisplayRangeInUse
		{
			get { return displayRangeInUse; }
			set
			{
				if (!value)
					ResetDisplayRange();
				displayRangeInUse = value;
			}
		}

		/// <summary>
		/// Index among all lines of the first line shown.
		/// </summary>
		public int LowOffset
		{
			get { return lowOffset; }
		}

		public string LowDisplayRangeValue
		{
			get { return BandName(firstValue + lowOffset); }
			set { SetDisplayRange(value, HighDisplayRangeValue); }
		}

		public string HighDisplayRangeValue
		{
			get { return BandName(firstValue + lowOffset + lines - 1); }
			set { SetDisplayRange(LowDisplayRangeValue, value); }
		}

		/// <summary>
		/// Names of the lowest and the highest line shown.
		/// </summary>
		public string[] LowHigh
		{
			get { return new string[] { LowDisplayRangeValue, HighDisplayRangeValue }; }
		}

		/// <summary>
		/// Shows only the lines from low to high. Names that are not lines of the x-axis, or a low
		/// above the high, leave the view as it is.
		/// </summary>
		public void SetDisplayRange(string low, string high)
		{
			int lowIndex = SpectralLineIndex(low);
			int highIndex = SpectralLineIndex(high);
			if (lowIndex < 0 || highIndex < lowIndex)
				return;
			lowOffset = lowIndex;
			lines = highIndex - lowIndex + 1;
			displayRangeInUse = true;
			NewAxis();
		}

		public void ResetDisplayRange()
		{
			lowOffset = 0;
			lines = fullLines;
			displayRangeInUse = false;
			NewAxis();
		}

		private void NewAxis()
		{
			int cursor = Cursor;
			AllocateGraphs();
			UpdateXAxis();
			for (int graph = 0; graph < Graphs; graph++)
			{
				mySpectrum.ReSetGraph(graph);
			}
			CalculateAndDrawSpectrum();
			if (cursor >= CursorPositions)
				mySpectrum.Cursor = CursorPositions - 1;
			UpdateCursorPositionLabels();
			UpdateCursorValueLabels();
		}

		/// <summary>
		/// The old cursor frequency if it is still shown, otherwise the nearest end of the display
		/// range.
		/// </summary>
		public string NewCursorFromOld(string oldCursorFrequency)
		{
			int index = SpectralLineIndex(oldCursorFrequency);
			if (index < lowOffset)
				return LowDisplayRangeValue;
			if (index >= lowOffset + lines)
				return HighDisplayRangeValue;
			return oldCursorFrequency;
		}

		/// <summary>
		/// An array of all lines cut to the lines shown; other lengths are returned as they are.
		/// </summary>
		private short[] ShownValues(short[] values)
		{
			if (values == null || values.Length == lines || values.Length < lowOffset + lines)
				return values;
			short[] shown = new short[lines];
			Array.Copy(values, lowOffset, shown, 0, lines);
			return shown;
		}

		#endregion display range

		#region graphs

		public int Graphs
		{
			get { return 2; }
		}

		public bool Smileys
		{
			get { return smileys; }
		}

		public bool XAxisSelectable
		{
			get { return xAxisSelectable; }
		}

		public bool ActivePossibleXAxis
		{
			set { myXAxis.ActivePossible = value; }
		}

		public CppSpectrum Spectrum
		{
			get { return mySpectrum; }
		}

		public string ControlName
		{
			get { return controlName; }
			set { controlName = value; }
		}

		public Font AxisFont
		{
			get { return axisFont; }
			set
			{
				axisFont = value;
				myYAxis.Font = value;
				myXAxis.Font = value;
				myBroadbandXAxis.Font = value;
			}
		}

		public CppLabel GetParameterLabel(int graph)
		{
			return parameterLabels[graph];
		}

		public void EnableGraph(int graph)
		{
			graphEnabled[graph] = true;
			parameterLabels[graph].Visible = true;
			((CppLabel)valueLabels[graph]).Visible = true;
			CalculateAndDrawSpectrum();
		}

		public void DisableGraph(int graph)
		{
			graphEnabled[graph] = false;
			mySpectrum.ReSetGraph(graph);
			((CppLabel)valueLabels[graph]).Visible = false;
			noiseLabels[graph].Visible = false;
			if (smileys)
				((CppButton)smileyButtons[graph]).Visible = false;
		}

		/// <summary>
		/// Clears values, cursor values and statuses of the graph.
		/// </summary>
		public void ResetGraph(int graph)
		{
			ResetSpectrumValues(graph);
			ResetBroadBandValue(graph, 0);
			ResetBroadBandValue(graph, 1);
			ResetCursorValues(graph);
			ResetBroadBandCursorValue(graph, 0);
			ResetBroadBandCursorValue(graph, 1);
			ResetStatusValues(graph);
		}

		public void Redraw()
		{
			CalculateAndDrawSpectrum();
			mySpectrum.ReDraw();
		}

		/// <summary>
		/// Calculates spectrum positions from the values and the y-axis and draws both graphs.
		/// </summary>
		public virtual void CalculateAndDrawSpectrum()
		{
			for (int graph = 0; graph < Graphs; graph++)
			{
				DrawGraph(graph);
			}
		}

		private void DrawGraph(int graph)
		{
			if (!graphEnabled[graph])
				return;
			myYAxis.ValuesToPositions((short[])myValues[graph], (int[])myPositions[graph]);
			myYAxis.ValuesToPositions((short[])myBBValues[graph], (int[])myBBPositions[graph]);
			// With showBarOnGraphOne set, graph 1 is drawn in slot 0 of the spectrum.
			mySpectrum.SetGraph((int[])myPositions[graph], (int[])myBBPositions[graph], (showBarOnGraphOne && graph == 1) ? 0 : graph);
		}

		/// <summary>
		/// Sets the values of the graph (all lines, or the lines shown) and draws it.
		/// </summary>
		public virtual void SetSpectrumValue(short[] newValues, int graph)
		{
			newValues = ShownValues(newValues);
			if (newValues == null || newValues.Length != lines)
				return;
			myValues[graph] = newValues;
			DrawGraph(graph);
			UpdateToneCursorValueLabel(graph);
		}

		public virtual void ResetSpectrumValues(int graph)
		{
			SetSpectrumValue(UndefinedValues(lines), graph);
		}

		public virtual void SetBroadBandValue(short bbValue, int bbNo, int graph)
		{
			((short[])myBBValues[graph])[bbNo] = bbValue;
			DrawGraph(graph);
			UpdateCursorValueLabel(graph);
		}

		public virtual void ResetBroadBandValue(int graph, int bbNo)
		{
			SetBroadBandValue(Undefined, bbNo, graph);
		}

		public virtual void SetSpectrumCursorValue(short[] spectrumValues, int graph)
		{
			mySpectrumCursor[graph] = ShownValues(spectrumValues);
			UpdateCursorValueLabel(graph);
		}

		public virtual void ResetCursorValues(int graph)
		{
			SetSpectrumCursorValue(UndefinedValues(lines), graph);
			if (smileys)
				((CppButton)smileyButtons[graph]).Visible = false;
		}

		public virtual void SetBroadBandCursorValue(short bbValue, int bbNo, int graph)
		{
			((short[])myBroadBandCursor[graph])[bbNo] = bbValue;
			UpdateCursorValueLabel(graph);
		}

		public virtual void ResetBroadBandCursorValue(int graph, int bbNo)
		{
			SetBroadBandCursorValue(Undefined, bbNo, graph);
		}

		/// <summary>
		/// Status of each line (all lines, or the lines shown): coloured on the x-axis and shown by
		/// the smiley at the cursor.
		/// </summary>
		public void SetSpectrumStatusValue(CppExternal.StatusCategory[] newStatusValues, int graph)
		{
			if (newStatusValues == null)
				return;
			if (newStatusValues.Length != lines && newStatusValues.Length >= lowOffset + lines)
			{
				CppExternal.StatusCategory[] shown = new CppExternal.StatusCategory[lines];
				Array.Copy(newStatusValues, lowOffset, shown, 0, lines);
				newStatusValues = shown;
			}
			if (newStatusValues.Length != lines)
				return;
			myStatusValues[graph] = newStatusValues;
			int[] status = new int[lines];
			for (int i = 0; i < lines; i++)
			{
				status[i] = (int)newStatusValues[i];
			}
			myXAxis.SetStatus(status, lines, graph);
			UpdateCursorValueLabel(graph);
		}

		public void ResetStatusValues(int graph)
		{
			myStatusValues[graph] = new CppExternal.StatusCategory[lines];
			myBBStatusValues[graph] = new CppExternal.StatusCategory[2];
			myXAxis.SetStatus(new int[lines], lines, graph);
			myBroadbandXAxis.SetStatus(new int[2], 2, graph);
			if (smileys)
				((CppButton)smileyButtons[graph]).Visible = false;
		}

		/// <summary>
		/// Draws or removes a reference curve of the graph, in hundredths of a dB per line.
		/// </summary>
		public void SetDrawCurve(bool enableCurve, short[] curve, int graph)
		{
			int[] positions, visible;
			CurvePositions(curve, out positions, out visible);
			mySpectrum.SetDrawCurve(enableCurve, positions, visible, graph);
		}

		/// <summary>
		/// Draws or removes the noise criterion curve of the graph.
		/// </summary>
		public void SetDrawCurveNoise(bool enableCurve, short[] curve, int graph)
		{
			int[] positions, visible;
			CurvePositions(curve, out positions, out visible);
			mySpectrum.SetDrawCurveNoise(enableCurve, positions, positions, positions, visible, graph);
		}

		private void CurvePositions(short[] curve, out int[] positions, out int[] visible)
		{
			positions = new int[curve.Length];
			visible = new int[curve.Length];
			myYAxis.ValuesToPositions(curve, positions);
			for (int i = 0; i < curve.Length; i++)
			{
				visible[i] = curve[i] == Undefined ? 0 : 1;
			}
		}

		public void ResetNoiseCurve()
		{
			mySpectrum.ResetNoiseCurve();
			for (int graph = 0; graph < Graphs; graph++)
			{
				noiseNames[graph] = null;
				noiseLabels[graph].Visible = false;
			}
		}

		public void EnableNC(int graph) { EnableNoise("NC", graph); }
		public void EnableNR(int graph) { EnableNoise("NR", graph); }
		public void EnableNCB(int graph) { EnableNoise("NCB", graph); }
		public void EnableRC(int graph) { EnableNoise("RC", graph); }

		private void EnableNoise(string name, int graph)
		{
			noiseNames[graph] = name;
			noiseLabels[graph].Text = name;
			noiseLabels[graph].Visible = true;
		}

		public void SetNCValue(short value, int graph) { SetNoiseValue(value, graph); }
		public void SetNRValue(short value, int graph) { SetNoiseValue(value, graph); }
		public void SetNCBValue(short value, int graph) { SetNoiseValue(value, graph); }
		public void SetRCValue(short value, int graph) { SetNoiseValue(value, graph); }

		private void SetNoiseValue(short value, int graph)
		{
			noiseLabels[graph].Text = noiseNames[graph] + " " + db100ToString(value);
		}

		/// <summary>
		/// Marks the tonal lines (1 for a tone).
		/// </summary>
		public void SetNumberOfTones(short[] toneResult)
		{
			tones = toneResult;
			mySpectrum.SetNumberOfTones(toneResult);
			UpdateCursorValueLabels();
		}

		public bool EnableToneGraph
		{
			get { return enableToneGraph; }
			set { enableToneGraph = value; }
		}

		public void InitializeToneLabels()
		{
			SetNumberOfTones(new short[lines]);
		}

		public void SetSerialMeasureIcons(short[] hasSerialMeasureIcon, int length)
		{
			mySpectrum.SetSerialMeasureIcons(hasSerialMeasureIcon, length);
		}

		#endregion graphs

		#region y-axis

		public string UnitString
		{
			get { return unitString; }
			set
			{
				unitString = value;
				myYAxis.UnitString = value;
				CalculateAndDrawSpectrum();
				UpdateCursorValueLabels();
			}
		}

		public override short YMaxValue
		{
			get { return myYAxis.YMaxValue; }
			set
			{
				myYAxis.YMaxValue = value;
				CalculateAndDrawSpectrum();
			}
		}

		public override short YMinValue
		{
			get { return myYAxis.YMinValue; }
			set
			{
				myYAxis.YMinValue = value;
				CalculateAndDrawSpectrum();
			}
		}

		public short YMaxValueRT
		{
			get { return myYAxis.YMaxValueRT; }
			set { myYAxis.YMaxValueRT = value; }
		}

		public short FullScale
		{
			get { return myYAxis.FullScale; }
			set
			{
				myYAxis.FullScale = value;
				CalculateAndDrawSpectrum();
			}
		}

		/// <summary>
		/// Zoom and scroll of the y-axis ("AutoZoom" ...), then the graphs are drawn again.
		/// </summary>
		public virtual void yAxisOperations(string action)
		{
			myYAxis.yAxisOperations(action, myValues, Graphs, lines);
			CalculateAndDrawSpectrum();
		}

		#endregion y-axis

		#region cursor

		/// <summary>
		/// Positions of the cursor: the lines and, with fixed broadbands, the two broadbands.
		/// </summary>
		private int CursorPositions
		{
			get { return lines + (fixedBB ? 2 : 0); }
		}

		public virtual int Cursor
		{
			get { return mySpectrum.Cursor; }
			set
			{
				if (value < 0 || value >= CursorPositions || mySpectrum.Cursor == value)
					return;
				mySpectrum.Cursor = value;
				UpdateCursorPositionLabels();
				UpdateCursorValueLabels();
				if (CursorChanged != null)
					CursorChanged(this, EventArgs.Empty);
				OnCursorIndexChanged();
				if (enableToneGraph && UpdateAdjustment != null)
					UpdateAdjustment(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Name of the line (or broadband) at the cursor; setting a name moves the cursor there.
		/// </summary>
		public string CursorFrequency
		{
			get
			{
				int cursor = Cursor;
				if (cursor >= lines)
					return bbNames[Math.Min(cursor - lines, 1)];
				return BandName(firstValue + lowOffset + cursor);
			}
			set
			{
				if (value == null)
					return;
				string[] names = FrequencyNames();
				for (int i = 0; i < names.Length; i++)
				{
					if (names[i].Replace(",", ".") == value.Replace(",", "."))
					{
						Cursor = i;
						return;
					}
				}
				for (int bb = 0; bb < 2 && fixedBB; bb++)
				{
					if (bbNames[bb] == value)
						Cursor = lines + bb;
				}
			}
		}

		protected void OnCursorIndexChanged()
		{
			if (CursorIndexChanged != null)
				CursorIndexChanged(this, new CursorIndexEventArgs(Cursor));
		}

		protected void UpdateCursorPositionLabels()
		{
			cursorLabel.Text = CursorFrequency;
		}

		private void UpdateCursorValueLabels()
		{
			for (int graph = 0; graph < Graphs; graph++)
			{
				UpdateCursorValueLabel(graph);
			}
		}

		/// <summary>
		/// The value at the cursor: the cursor values when they were given for every line, otherwise
		/// the spectrum; with smileys the status at the cursor is shown too.
		/// </summary>
		protected virtual void UpdateCursorValueLabel(int graph)
		{
			int cursor = Cursor;
			short value = Undefined;
			CppExternal.StatusCategory status = CppExternal.StatusCategory.none;
			if (cursor < lines)
			{
				short[] cursorValues = (short[])mySpectrumCursor[graph];
				short[] values = cursorValues.Length == lines && cursorValues[cursor] != Undefined ? cursorValues : (short[])myValues[graph];
				value = values[cursor];
				status = ((CppExternal.StatusCategory[])myStatusValues[graph])[cursor];
			}
			else if (cursor < lines + 2)
			{
				value = ((short[])myBroadBandCursor[graph])[cursor - lines];
				if (value == Undefined)
					value = ((short[])myBBValues[graph])[cursor - lines];
				status = ((CppExternal.StatusCategory[])myBBStatusValues[graph])[cursor - lines];
			}
			string text = db100ToString(value) + " " + UnitString;
			if (((CppLabel)valueLabels[graph]).Text != text)
				((CppLabel)valueLabels[graph]).Text = text;
			if (smileys)
			{
				((CppButton)smileyButtons[graph]).SetSmiley(status, true);
				((CppButton)smileyButtons[graph]).Visible = graphEnabled[graph] && value != Undefined && status != CppExternal.StatusCategory.none;
			}
		}

		/// <summary>
		/// The cursor value of the graph after new values; with the tone graph on, the tone
		/// adjustment is told too.
		/// </summary>
		protected void UpdateToneCursorValueLabel(int graph)
		{
			UpdateCursorValueLabel(graph);
			if (enableToneGraph && UpdateAdjustment != null)
				UpdateAdjustment(this, EventArgs.Empty);
		}

		public int NoOfDecimals
		{
			get { return noOfDecimals; }
			set
			{
				noOfDecimals = value;
				UpdateCursorValueLabels();
			}
		}

		/// <summary>
		/// Hundredths of a dB as text with NoOfDecimals decimals, "- - -" when undefined.
		/// </summary>
		protected string db100ToString(short value)
		{
			if (value == Undefined)
				return "- - -";
			return (value / 100.0).ToString("F" + noOfDecimals, System.Globalization.CultureInfo.InvariantCulture).Replace(".", separator);
		}

		#endregion cursor

		#region event handling

		private void spectrum_Click(object sender, EventArgs e)
		{
			// The click moves the cursor to the line (or broadband) under it.
			MouseEventArgs mouse = e as MouseEventArgs;
			if (mouse == null || mySpectrum.Width <= 0)
				return;
			int spectrumWidth = myXAxis.Width;
			int position = mouse.X < spectrumWidth
				? mouse.X * lines / Math.Max(spectrumWidth, 1)
				: lines + (mouse.X - spectrumWidth) * 2 / broadbandWidth;
			Cursor = Math.Min(position, CursorPositions - 1);
		}

		private void smiley_Click(object sender, EventArgs e)
		{
			if (SmileyClick != null)
				SmileyClick(sender, new SmileyClickEventArgs(smileyButtons.IndexOf(sender), Cursor));
		}

		private void value_Click(object sender, EventArgs e)
		{
			if (ValueClick != null)
				ValueClick(sender, new SmileyClickEventArgs(valueLabels.IndexOf(sender), Cursor));
		}

		private void xAxis_Click(object sender, EventArgs e)
		{
			if (XaxisClick != null)
				XaxisClick(sender, e);
		}

		private void yAxis_Click(object sender, EventArgs e)
		{
			if (YaxisClick != null)
				YaxisClick(sender, e);
		}

		#endregion event handling
	}
}
