/*
 * Combines a box view and a colour scale into one composite control, with the scale as a strip
 * along the right edge. The children's SurfaceClicked, SurfaceMoved and ColorScaleClicked events
 * are raised again as this control's own. Every overridden property setter first turns off the
 * box's DrawEnable, applies the change to itself and the children, and then restores the saved
 * flag, so a change is not repainted partway through. UpdateLayout does nothing until the control
 * has a non-zero size. DoPaint forces a repaint through CppExternal.CppDoPaint.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;

namespace PRIROLOR.BasicEnv.Presentation
{
	public class CppBoxGraph: CppCompositeControl, IBoxGraph
	{

		const int IMAGEPANEL_WIDTH = 212;
		const int IMAGEPANEL_HEIGHT = 160;

		public delegate void SurfaceClickedEventHandler(BoxSurface surface, int x, int y);
		public delegate void SurfaceMovedEventHandler(BoxSurface surface);
		public delegate void ColorScaleClickedEventHandler (int x, int y);

		public event SurfaceClickedEventHandler  SurfaceClicked;
		public event SurfaceMovedEventHandler    SurfaceMoved;
		public event ColorScaleClickedEventHandler ColorScaleClicked;
		#region member variables

		private CppBox cppBox;
		private CppColorScale cppColorScale;

		// interface declaration
		private IBoxGraph graph;
		/// <summary>
		/// box and colorScale are the same objects as cppBox and cppColorScale, seen through their
		/// interfaces. This class reads and sets DrawEnable only through these fields.
		/// </summary>
		private IBox box;
		private IColorScale colorScale;

		/// <summary>
		/// Read by UpdateLayout; when false, the colour scale gets zero width.
		/// </summary>
		bool showColorScale = true;
		ColorScaleScheme colorScaleScheme = ColorScaleScheme.MultiColor;

		PRIROLOR.Platform.Utility.ILocalizationManager lm;
		#endregion

		#region interface implementation

		IBox IBoxGraph.Box
		{
			get { return cppBox; }
		}

		IColorScale IBoxGraph.ColorScale
		{
			get { return cppColorScale; }
		}

		ColorScaleScheme IBoxGraph.ColorScaleScheme
		{
			get { return colorScaleScheme; }
			set { colorScaleScheme = value; }
		}

		#endregion

		#region structors

		bool disposed = false;
		public CppBoxGraph(CppControl parent, PRIROLOR.Platform.Utility.ILocalizationManager lm) 
			: base(parent)
		{
			this.lm = lm;

			cppBox = new CppBox(this);
			cppColorScale = new CppColorScale(this);

			graph = this;
			box = cppBox;
			colorScale = cppColorScale;
			
			// Drawing is off while the children are added, stacked and wired. Afterwards the saved
			// flags are put back rather than forced on, so a child that started with drawing
			// disabled stays disabled.
			bool boxDrawEnable = box.DrawEnable;
			box.DrawEnable = false;				// avoid double paint

			bool colorScaleDrawEnable = colorScale.DrawEnable;
			colorScale.DrawEnable = false;		// avoid double paint

			this.CppControls.Add(cppBox);
			this.CppControls.Add(cppColorScale);
			cppBox.BringToFront();
			cppColorScale.BringToFront();

			cppBox.Resize += new EventHandler(this.cppBox_Resize);
			cppBox.SurfaceClicked +=new CppBox.SurfaceClickedEventHandler(this.cppBox_SurfaceClicked);
			cppBox.SurfaceMoved += new CppBox.SurfaceMovedEventHandler(this.cppBox_SurfaceMoved);
			cppColorScale.ColorScaleClicked +=new CppColorScale.ColorScaleClickedEventHandler(this.cppColorScale_ColorScaleClicked);

			box.DrawEnable = boxDrawEnable;			// restore old values
			colorScale.DrawEnable = colorScaleDrawEnable;
		}

		/// <summary>
		/// Raised again only when there is a subscriber; with none, the child's event has no
		/// further effect.
		/// </summary>
		private void cppBox_SurfaceClicked(BoxSurface surface, int x, int y)
		{
			if (this.SurfaceClicked != null)
				SurfaceClicked(surface, x, y);
		}
		
		private void cppBox_SurfaceMoved(BoxSurface surface)
		{
			if (this.SurfaceMoved != null)
				SurfaceMoved(surface);
		}

		private void cppColorScale_ColorScaleClicked(int x, int y)
		{
			if (ColorScaleClicked != null)
				ColorScaleClicked(x, y);
		}

		/// <summary>
		/// CppDoPaint receives the box's Control. A return value of 0 is treated as failure and
		/// raises InvalidOperationException, so callers must be ready for that exception.
		/// </summary>
		public void DoPaint()
		{
			if (CppExternal.CppDoPaint(this.cppBox.Control) == 0)
			{
				throw new InvalidOperationException("Could not force paint of C++ Box View");
			}

		}
		/// <summary>
		/// Returns early at zero width or height, leaving the children as they were. With the scale
		/// shown, the box takes Width minus colorScaleSize and the scale sits at the right, one
		/// pixel lower and one pixel shorter. For example, Width 240 and colorScaleSize 28 give a
		/// 212-wide box and a scale spanning x 212 to 239. When the scale is hidden, it is placed
		/// at x = Width with zero width and the box fills the whole width.
		/// </summary>
		public void UpdateLayout(short colorScaleSize)
		{
			if (this.Width == 0 || this.Height == 0)
			{
				// cannot update since we are not on the panel
				return;
			}

			bool boxDrawEnable = box.DrawEnable;
			bool colorScaleDrawEnable = colorScale.DrawEnable;

			box.DrawEnable = false;
			colorScale.DrawEnable = false;

			this.cppBox.Location = new Point(0,0);
			this.cppBox.Height = this.Height;
			this.cppColorScale.Height = this.Height - 1;

			if (showColorScale)
			{
				this.cppBox.Width = this.Width - colorScaleSize;
				this.cppColorScale.Location = new Point(this.Width - colorScaleSize, 1);
				this.cppColorScale.Width = colorScaleSize;
			}
			else
			{
				this.cppBox.Width = this.Width;
				this.cppColorScale.Location = new Point(this.Width, 0);
				this.cppColorScale.Width = 0;
			}

			box.DrawEnable = boxDrawEnable;
			colorScale.DrawEnable = colorScaleDrawEnable;
		}

		private void cppBox_Resize(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Rebuilds the directory part with a backslash after each segment, then puts append
		/// between the base name and the extension. With a backslash separator, "C:\data\scan.bmp"
		/// and "_2" give "C:\data\scan_2.bmp". Only the text before the first dot and the text
		/// after it are kept, so "a.b.c" gives "a_2.b". A name with no dot makes nameArray[1] throw
		/// IndexOutOfRangeException.
		/// </summary>
		private string CloneAndAppendFileName(string sourceFileName, string append)
		{
			string[] fullNameArray = sourceFileName.Split(Path.DirectorySeparatorChar);

			string FilePath = "";
			for (int i = 0; i <= fullNameArray.Length - 2; i++)
			{
				FilePath = FilePath + fullNameArray[i] + "\\";
			}

			// extracts the filename from the extension 
			// this is the last element in the fullNamaArray since
			// we're splicting at the '\' which is the last character in FilePath

			string name = fullNameArray[fullNameArray.Length - 1];
			string[] nameArray = name.Split('.');

			// returns the new FilePath appended with the new filename
			return FilePath + nameArray[0] + append + "." + nameArray[1];
		}

		#endregion

		#region property forwarding

		// color/fonts					
		public override Font Font
		{
			get {return base.Font;}
			set 
			{
				bool drawEnable = box.DrawEnable;
				box.DrawEnable = false;

				base.Font = value;
				this.cppBox.Font = value;

				box.DrawEnable = drawEnable;
			}
		}

		public override string ImageScheme {
			get {return base.ImageScheme;}
			set 
			{
				bool drawEnable = box.DrawEnable;
				box.DrawEnable = false;

				base.ImageScheme = value;
				cppBox.ImageScheme = value;
	
				box.DrawEnable = drawEnable;
			}
		}		
		/// <summary>
		/// Only this control takes the variant; it is not passed on to the box or the scale.
		/// </summary>
		public override string ImageVariant {
			get {return base.ImageVariant;}
			set 
			{
				bool drawEnable = box.DrawEnable;
				box.DrawEnable = false;

				base.ImageVariant = value;

				box.DrawEnable = drawEnable;
			}
		}
		
		public override Color BackColor
		{
			get {return base.BackColor;}
			set 
			{
				bool drawEnable = box.DrawEnable;
				box.DrawEnable = false;

				base.BackColor = value;
				cppBox.BackColor = value;
				cppColorScale.BackColor = value;

				box.DrawEnable = drawEnable;
			}
		}

		public override Color ForeColor
		{
			get {return base.ForeColor;}
			set 
			{
				bool drawEnable = box.DrawEnable;
				box.DrawEnable = false;

				base.ForeColor = value; 
				cppBox.ForeColor = value;
				cppColorScale.ForeColor = value;

				box.DrawEnable = drawEnable;
			}
		}

		public override Color ActiveElementColor
		{
			get {return base.ActiveElementColor;}
			set 
			{
				bool drawEnable = box.DrawEnable;
				box.DrawEnable = false;

				base.ActiveElementColor = value; 
				cppBox.ActiveElementColor = value;
				cppColorScale.ActiveElementColor = value;

				box.DrawEnable = drawEnable;
			}
		}

		public override int  ActiveElementWidth
		{
			get {return base.ActiveElementWidth;}
			set 
			{ 
				bool drawEnable = box.DrawEnable;
				box.DrawEnable = false;

				base.ActiveElementWidth = value; 
				cppBox.ActiveElementWidth = value;

				box.DrawEnable = drawEnable;
			}
		}		


		/// <summary>
		/// The composite itself is always set to not active-possible, whatever value is assigned.
		/// The value goes to the box alone, so activation lands on the box.
		/// </summary>
		public override bool ActivePossible
		{
			get { return base.ActivePossible;}
			set
			{
				bool drawEnable = box.DrawEnable;
				box.DrawEnable = false;

				base.ActivePossible = false;	// no active possible for graph
				cppBox.ActivePossible = value;

				box.DrawEnable = drawEnable;
			}
		}

		/// <summary>
		/// Row and Column are passed to the box but not to the colour scale.
		/// </summary>
		public override int Row
		{
			get {return base.Row;}
			set 
			{
				bool drawEnable = box.DrawEnable;
				box.DrawEnable = false;

				base.Row = value; 
				cppBox.Row = value;

				box.DrawEnable = drawEnable;
			}
		}

		public override int Column
		{
			get {return base.Column;}
			set 
			{
				bool drawEnable = box.DrawEnable;
				box.DrawEnable = false;

				base.Column = value; 
				cppBox.Column = value;

				box.DrawEnable = drawEnable;
			}
		}


		/// <summary>
		/// Unsubscribes from the children with fresh delegates, which match the originals by target
		/// and method. The flag makes repeat calls do nothing.
		/// </summary>
		protected override void Dispose( bool disposing ) 
		{
			if ( !disposed )
			{
				if( disposing )
				{
					cppBox.Resize -= new EventHandler(this.cppBox_Resize);
					cppBox.SurfaceClicked -= new CppBox.SurfaceClickedEventHandler(this.cppBox_SurfaceClicked);
					cppBox.SurfaceMoved -= new CppBox.SurfaceMovedEventHandler(this.cppBox_SurfaceMoved);
					cppColorScale.ColorScaleClicked -= new CppColorScale.ColorScaleClickedEventHandler(this.cppColorScale_ColorScaleClicked);
				}		
				disposed = true;
				base.Dispose( disposing );
			}
		}

		#endregion
	}
}
