/*
 * Lays out a 240-wide status block of two or three 20-pixel lines. The first line holds a
 * parameter label and a right-aligned value label, and the second an info label. When a column
 * count above zero is given, a third line holds a panel of column labels that start out equally
 * wide. The Row and Column setters place the children on grid rows and columns relative to the
 * block, and the colour setters push values down to the children, with separate setters for the
 * column line.
 */
using System;

namespace PRIROLOR.BasicEnv.Presentation
{
	public class CppCalibrationHistoryStatusPanel : CppCompositeControl
	{
		private const int lineHeight = 20;

		public CppLabel parameterLabel;
		public CppLabel valueLabel;
		public CppLabel infoLabel;
		private CppLabel[] columnLabels;
		private CppPanel columnPanel;

		public CppCalibrationHistoryStatusPanel(CppControl parent) : this(parent, 0)
		{
		}

		public CppCalibrationHistoryStatusPanel(CppControl parent, int noOfColumnLabels) : base(parent)
		{
			int line =lineHeight;
			this.noOfColumnLabels = noOfColumnLabels;
			// The height is 40 with no columns and 60 with columns, one 20-pixel line each.
			Bounds = new System.Drawing.Rectangle(0, line, 240, (noOfColumnLabels == 0) ? 2 * lineHeight : 3 * lineHeight);

			parameterLabel = new CppLabel(this); 
			parameterLabel.Bounds = new System.Drawing.Rectangle(CppControlStyle.Margin, 0, 100, lineHeight);
			parameterLabel.TextAlign = CppTextAlign.MiddleCenter;
			CppControls.Add(parameterLabel);

			valueLabel = new CppLabel(this); 
			// With a Width of 240, the value label's x is 240 - (240 - 100 - 2*Margin) - 2*Margin,
			// which is 100 for any margin.
			int width = this.Width - parameterLabel.Width - CppControlStyle.Margin*2;
			valueLabel.Bounds = new System.Drawing.Rectangle(Width - width - 2 * CppControlStyle.Margin, 0, width, lineHeight);
			valueLabel.TextAlign = CppTextAlign.MiddleRight;
			CppControls.Add(valueLabel);

			infoLabel = new CppLabel(this); 
			infoLabel.Bounds = new System.Drawing.Rectangle(CppControlStyle.Margin, lineHeight, Width - CppControlStyle.Margin*2, lineHeight);
			CppControls.Add(infoLabel);

			if (noOfColumnLabels != 0)
			{
				columnPanel = new CppPanel(this);
				columnPanel.Bounds = new System.Drawing.Rectangle(0, 2 * lineHeight, Width, lineHeight);
				CppControls.Add(columnPanel);

				// Column labels start as equal slices that show their index. Three columns give
				// 80-pixel labels at x 0, 80 and 160, with texts "0", "1" and "2".
				columnLabels = new CppLabel[noOfColumnLabels];
				for (int i = 0; i < noOfColumnLabels; i++)
				{
					columnLabels[i] = new CppLabel(columnPanel); 
					columnLabels[i].Bounds = new System.Drawing.Rectangle(Width/noOfColumnLabels*i, 0, Width/noOfColumnLabels, lineHeight);
					columnLabels[i].Text = i.ToString();
					columnPanel.CppControls.Add(columnLabels[i]);
				}
			}

			Row = 1; 
			Column = 0;
		}

		#region IDisposable Members

		bool disposed = false;
		/// <summary>
		/// The flag keeps base.Dispose from running more than once.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}
			disposed = true;
			base.Dispose(disposing);
		}

		#endregion
		#region property override
		public override System.Drawing.Font Font 
		{
			get {return base.Font;}
			set 
			{
				base.Font = value;
				parameterLabel.Font = value;
				valueLabel.Font = value;
				infoLabel.Font = value;
				// With no columns the loop does not run, so the null columnLabels array is never
				// touched.
				for (int i = 0; i < noOfColumnLabels; i++) columnLabels[i].Font = value;
			}
		}
		public override System.Drawing.Color BackColor 
		{
			get {return base.BackColor;}
			set 
			{
				base.BackColor = value; 
				parameterLabel.BackColor = value; 
				valueLabel.BackColor = value; 
				infoLabel.BackColor = value; 
			}
		}

		public override System.Drawing.Color ForeColor 
		{
			get {return base.ForeColor;}
			set 
			{ 
				base.ForeColor = value; 
				parameterLabel.ForeColor = value; 
				valueLabel.ForeColor = value; 
				infoLabel.ForeColor = value;
			}
		}

		/// <summary>
		/// Needs a column count above zero, since columnPanel and columnLabels exist only then;
		/// otherwise the setter throws NullReferenceException.
		/// </summary>
		public System.Drawing.Color ColumnBackColor
		{
			set 
			{ 
				columnPanel.BackColor = value; 
				for (int i = 0; i < noOfColumnLabels; i++) columnLabels[i].BackColor = value; 
			}
		}

		public System.Drawing.Color ColumnForeColor
		{
			set 
			{ 
				columnPanel.ForeColor = value; 
				for (int i = 0; i < noOfColumnLabels; i++)
				{ 
					columnLabels[i].ForeColor = value; 
					// Column labels also use the text colour as their highlight colour.
					columnLabels[i].ActiveElementColor = value; 
				}
			}
		}

		/// <summary>
		/// The info label goes one row below and the column labels two rows below, while
		/// columnPanel itself stays on the block's row.
		/// </summary>
		public override int  Row 
		{
			get {return base.Row;}
			set 
			{
				base.Row = value; 
				parameterLabel.Row = value; 
				valueLabel.Row = value; 
				infoLabel.Row = value + 1;
				if (columnPanel != null) columnPanel.Row = value;
				for (int i = 0; i < noOfColumnLabels; i++) columnLabels[i].Row = value + 2;
			}
		}

		public override int Column 
		{
			get {return base.Column;}
			set 
			{
				base.Column = value; 
				parameterLabel.Column = value;
				// The value label goes five columns to the right of the parameter label.
				valueLabel.Column = value + 5;
				infoLabel.Column = value;
			}
		}
		public string ParameterText { set { parameterLabel.Text = value; }}

		public string ValueText { set { valueLabel.Text = value; }}

		public string InfoText { set { infoLabel.Text = value; }}

		private int noOfColumnLabels;
		public void SetColumnText(string text, int labelNo, int width, int x)
		{
			SetColumnText(text, labelNo, width, x, CppTextAlign.MiddleCenter);
		}
		/// <summary>
		/// labelNo must lie between 0 and the column count minus one. The label keeps its Y and is
		/// moved to x and resized to width, replacing the equal slice set in the constructor.
		/// </summary>
		public void SetColumnText(string text, int labelNo, int width, int x, CppTextAlign align)
		{
			columnLabels[labelNo].Text = text;
			columnLabels[labelNo].Width = width;
			columnLabels[labelNo].Location = new System.Drawing.Point(x, columnLabels[labelNo].Location.Y);
			columnLabels[labelNo].TextAlign = align;
		}
		#endregion
	}
}
