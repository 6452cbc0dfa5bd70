/*
 * Builds a status block of two stacked selectable labels: a bordered label reading "Clear" and,
 * below it, an initially empty label for a time. Both are exposed read-only so callers can set
 * their text or handle their events. Theme setters pass colors, font and active-element settings
 * down to both labels.
 */
using System.Drawing;

namespace PRIROLOR.BasicEnv.Presentation
{
	public class CppNMTDataStatusStatusPanel : CppCompositeControl
	{
		private CppLabel clear;
		private CppLabel clearTime;
		/// <summary>
		/// Guards Dispose so that repeated calls reach the base only once.
		/// </summary>
		private bool disposed;

		//-----------------------------------------------------------------
		public CppNMTDataStatusStatusPanel(CppControl parent)
			: base(parent)
		{
			this.Column = 0;
			this.Row = 1;
			// The block sits one line down in its parent, 240 pixels wide and exactly two lines
			// tall, which fits the two labels.
			this.Bounds = new Rectangle(0,
				CppControlStyle.LineHeight,
				240,
				2 * CppControlStyle.LineHeight);

			clear = new CppLabel(this);
			clear.Row = 1;
			clear.Column = 0;
			// The "Clear" label starts 1 pixel down and carries a full border; it is row 1 among
			// the selectable elements.
			clear.Bounds = new Rectangle(CppControlStyle.Margin, 1, 150, CppControlStyle.LineHeight);
			clear.ActivePossible = true;
			clear.Border = BorderStyle.BorderAll;
			this.CppControls.Add(clear);
			clear.TextAlign = CppTextAlign.MiddleLeft;
			clear.Text = "Clear";

			clearTime = new CppLabel(this);
			clearTime.Row = 2;
			clearTime.Column = 0;
			// The time label sits one full line down, directly under the "Clear" label, as row 2.
			clearTime.Bounds = new Rectangle(CppControlStyle.Margin, CppControlStyle.LineHeight, 150, CppControlStyle.LineHeight);
			clearTime.ActivePossible = true;
			this.CppControls.Add(clearTime);
			clearTime.TextAlign = CppTextAlign.MiddleLeft;
			// Left empty until a caller fills it in through ClearTime.
			clearTime.Text = "";

		}

		//-----------------------------------------------------------------
		protected override void Dispose(bool disposing)
		{
			if (disposed)
				return;

			disposed = true;
			base.Dispose(disposing);
		}

		public CppLabel Clear
		{
			// Returns the label itself, so callers can change its text or subscribe to its events.
			get { return clear; }
		}
		public CppLabel ClearTime
		{
			get { return clearTime; }
		}
		//-----------------------------------------------------------------
		public override Color ActiveElementColor
		{
			get
			{
				return base.ActiveElementColor;
			}
			set
			{
				base.ActiveElementColor = value;
				// Both labels are selectable, so both need the same highlight color as the panel.
				clear.ActiveElementColor = value;
				clearTime.ActiveElementColor = value;
			}
		}

		//-----------------------------------------------------------------
		public override Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				base.Font = value;
				clear.Font = value;
				clearTime.Font = value;
			}
		}

		//-----------------------------------------------------------------
		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
				clear.BackColor = value;
				clearTime.BackColor = value;
			}
		}
		//-----------------------------------------------------------------
		public override Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}
			set
			{
				base.ForeColor = value;
				clear.ForeColor = value;
				clearTime.ForeColor = value;
			}
		}

		//-----------------------------------------------------------------
		public override Color NormalForeColor
		{
			get
			{
				return base.NormalForeColor;
			}
			set
			{
				base.NormalForeColor = value;
				clear.NormalForeColor = value;
				clearTime.NormalForeColor = value;
			}
		}

		//-----------------------------------------------------------------
		public override string ImageScheme
		{
			get
			{
				return base.ImageScheme;
			}
			set
			{
				// Neither label shows an image, so only the panel's own setting changes.
				base.ImageScheme = value;
			}
		}

		//-----------------------------------------------------------------
		public override int ActiveElementWidth
		{
			get
			{
				return base.ActiveElementWidth;
			}
			set
			{
				base.ActiveElementWidth = value;
				clear.ActiveElementWidth = value;
				clearTime.ActiveElementWidth = value;
			}
		}
	}
}
