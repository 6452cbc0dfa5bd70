/*
 * Lays out a two-line status panel holding a fixed "Update" caption and a time label that starts
 * empty, both left-aligned and stacked one line height apart. Callers reach both labels through
 * the read-only properties. Most appearance overrides store the value on the base control, then
 * copy it to both labels so they match the panel.
 */
using System.Drawing;

namespace PRIROLOR.BasicEnv.Presentation
{
	public class CppNMTInventoryStatusPanel : CppCompositeControl 
	{
		#region member variables

		private CppLabel   update;
		private CppLabel   updateTime;

		#endregion member variables

		public CppNMTInventoryStatusPanel(CppControl parent) : base(parent)
		{
			
			Column = 0;
			Row    = 1;

			// The panel sits one line height below its parent's top and is two line heights tall;
			// with LineHeight 20 that gives y 20 and height 40, matching the labels' y offsets of
			// 0 and 20.
			Bounds = new System.Drawing.Rectangle(
				0, 
				CppControlStyle.LineHeight, 
				240, 
				2 * (CppControlStyle.LineHeight));

			#region update label

			update = new CppLabel(this);
			update.Row = 1;
			update.Column = 0;
			update.Bounds = new Rectangle(
				CppControlStyle.Margin, 
				0, 
				150, 
				CppControlStyle.LineHeight);
			update.ActivePossible = true;

			CppControls.Add(update);
			update.TextAlign = CppTextAlign.MiddleLeft;
            update.Text = "Update";
			
			#endregion update label

			#region updateTime label

			updateTime = new CppLabel(this);
			updateTime.Row = 2;
			updateTime.Column = 0;
			updateTime.Bounds = new Rectangle(
				CppControlStyle.Margin, 
				CppControlStyle.LineHeight, 
				150, 
				CppControlStyle.LineHeight);
			updateTime.ActivePossible = true;

			CppControls.Add(updateTime);
			updateTime.TextAlign = CppTextAlign.MiddleLeft;

			// Stays blank until a caller sets UpdateTime.Text through the property.
			updateTime.Text = "";
			#endregion updateTime label
		}

		#region properties
		public CppLabel Update
		{
			get { return update; }
		}

		public CppLabel UpdateTime
		{
			get { return updateTime; }
		}

		public override Color ActiveElementColor
		{
			get
			{
				return base.ActiveElementColor;
			}
			set
			{
				// Each getter reads only the base value, so a label added to this panel also needs
				// its own assignment in every forwarding setter.
				base.ActiveElementColor = value;
				update.ActiveElementColor          = value;
				updateTime.ActiveElementColor      = value;
			}
		}

		public override Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				base.Font = value;
				update.Font             = value;
				updateTime.Font         = value;

			}
		}


		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
				update.BackColor             = value;
				updateTime.BackColor         = value;

			}
		}

	
		public override Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}
			set
			{
				base.ForeColor           = value;
				update.ForeColor         = value;
				updateTime.ForeColor     = value;

			}
		}

		public override Color NormalForeColor  
		{
			get
			{
				return base.NormalForeColor ;
			}
			set
			{
				base.NormalForeColor  = value;
				update.NormalForeColor         = value;
				updateTime.NormalForeColor     = value;
			}
		}

		public override string ImageScheme     
		{
			get
			{
				return base.ImageScheme;
			}
			set
			{
				// Unlike the other overrides, ImageScheme is kept on the panel only and is not
				// copied to the labels.
				base.ImageScheme  = value;
			}
		}

		public override int ActiveElementWidth
		{
			get
			{
				return base.ActiveElementWidth;
			}
			set
			{
				base.ActiveElementWidth   = value;
				update.ActiveElementWidth         = value;
				updateTime.ActiveElementWidth     = value;

			}
		}


		#endregion properties

	}


}
