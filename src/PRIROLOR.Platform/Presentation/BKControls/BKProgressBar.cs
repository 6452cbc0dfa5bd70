/*
 * Draws a horizontal progress bar and keeps its value clamped to the minimum–maximum range. Each
 * property setter stores the incoming number in a shared field and runs the matching Set method,
 * either directly or through Invoke when called off the control's thread. That method reads the
 * field, applies the change and invalidates what needs redrawing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIROLOR.Platform.Presentation.BKControls
{
	/// <summary>
	/// Summary description for ProgressBar.
	/// </summary>
	public class BKProgressBar : BKControl
	{
		#region Private members
		/// <summary>
		/// Carries the number from a setter to its Set method, which reads it back instead of
		/// taking it as an argument.
		/// </summary>
		private int invokeInt = 0;
		private int myMaximum = 0;
		private int myMinimum = 0;
		private int myValue = 0;
		#endregion

		#region Constructors and destructors
		public BKProgressBar()
		{
			// init members
			myMaximum = 100;
			myMinimum = 0;
			myValue = 0;
			ForeColor = Color.Black;
			BackColor = Color.White;
		}
		#endregion

		#region Public Members

		protected override void OnPaint(PaintEventArgs e)
		{
			// Drawing goes to an off-screen bitmap first and is then copied in a single call, so a
			// half-drawn bar is never shown.
			using (Bitmap bmp = new Bitmap(Width, Height))
			using (Graphics g = Graphics.FromImage(bmp))
			using (SolidBrush backBrush = new SolidBrush(BackColor))
			using (SolidBrush foreBrush = new SolidBrush(ForeColor))
			using (Pen forePen = new Pen(ForeColor))
			{
				g.FillRectangle(backBrush, new Rectangle(0, 0, Width, Height));
				g.FillRectangle(foreBrush, new Rectangle(0, 0, ValueToPosition(myValue), Height));
				g.DrawRectangle(forePen, new Rectangle(0, 0, Width-1, Height-1));
				e.Graphics.DrawImage(bmp, 0, 0);
			}
		}
		
		public int Maximum
		{
			get { return myMaximum; }
			set
			{
				invokeInt = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetMaximum));
				else
					SetMaximum(this, EventArgs.Empty);
			}
		}
		
		public int Minimum
		{
			get { return myMinimum; }
			set
			{
				invokeInt = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetMinimum));
				else
					SetMinimum(this, EventArgs.Empty);
			}
		}
		
		public int Value
		{
			get { return myValue; }
			set
			{
				invokeInt = value;
				if(InvokeRequired)
					Invoke(new EventHandler(SetValue));
				else
					SetValue(this, EventArgs.Empty);
			}
		}
		#endregion
		
		#region Private members
		
		private void SetMaximum(Object o, EventArgs e)
		{
			int origMax = myMaximum;
			// A maximum that is not above the minimum is ignored and the old one stays.
			if(invokeInt > Minimum)
				myMaximum = invokeInt;
			if(myMaximum != origMax)
			{
				// Reassigning Value clamps it to the new range; for example, a value of 80 becomes
				// 50 when the maximum drops to 50.
				Value = myValue;
				Invalidate();
			}

		}
		
		private void SetMinimum(Object o, EventArgs e)
		{
			int origMin = myMinimum;
			if(invokeInt < Maximum)
				myMinimum = invokeInt;
			if(myMinimum != origMin)
			{
				Value = myValue;
				Invalidate();
			}
		}
		
		private void SetValue(Object o, EventArgs e)
		{
			int origValue = myValue;
			if(invokeInt > Maximum)
				myValue = Maximum;
			else if(invokeInt < Minimum)
				myValue = Minimum;
			else
				myValue = invokeInt;
			if(myValue != origValue)
			{
				// Only the strip between the old and new fill edges is repainted; for example, at
				// width 200 and range 0–100, going from 30 to 40 repaints x 60 to 80.
				int rectStart = ValueToPosition(Math.Min(myValue, origValue));
				int rectWidth = Math.Abs(ValueToPosition(origValue) - ValueToPosition(myValue));
				Rectangle rect = new Rectangle(rectStart, 0, rectWidth, Height);
				Invalidate(rect);
			}

		}
		
		private int ValueToPosition(int theValue)
		{
			// Maps a value linearly onto 0..Width and truncates it; for example, 25 in the range
			// 0–100 at width 200 gives 50.
			return (int)((float)(theValue - myMinimum)/(float)(myMaximum - myMinimum) * (float)Width);
		}
		#endregion
	}
}
