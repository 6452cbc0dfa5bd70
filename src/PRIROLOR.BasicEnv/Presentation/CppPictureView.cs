using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Summary description for CppPictureView.
	/// </summary>
	public class CppPictureView : CppCompositeControl
	{
		private CppSurfaceGraph  surfaceGraph;

		public bool disabled = false;

		// is .Disposed()
		private Boolean disposed=false;
		



		#region Constructors

		public CppPictureView(CppControl parent) : base(parent)
		{	
			// Fixed starting size of 240 by 280; the toolbar uses the same 240 width.
			this.Bounds = new Rectangle(0, 0, 240, 280);

			// The graph is created with this view as its parent, so it lives inside the view's
			// bounds.
			this.surfaceGraph = new CppSurfaceGraph(this);

			
			// The row is set after the graph exists, so any row-based layout in the base already
			// sees the graph.
			this.Row = 1;



		}
		
		private void cppPicture_Click(object sender, EventArgs e)
		{

		}

		#endregion

	/// <summary>
	/// Only passes through to the base. The hosted graph is not given the font here.
	/// </summary>
	public override Font Font
		{
			get {   return base.Font;
				}
			set {   base.Font = value;
				}
		}
		public override string ImageScheme
		{
			get	{   return base.ImageScheme;
				}
			set {   base.ImageScheme = value;
			}
		}
		/// <summary>
		/// Reads come from the base, but a value that is set is not stored or forwarded.
		/// </summary>
		public override Color BackColor
		{
			get	{   return base.BackColor;
				}
			set {   
			}
		}

		/// <summary>
		/// Returns this view's BackColor, not a separate panel colour. A value that is set has no
		/// effect.
		/// </summary>
		public Color PicturePanelColor
		{
			get	{   return this.BackColor;
					
				}
			set {   
			
			}
		}
		public override Color ForeColor
		{
			get	{   return base.ForeColor;
				}
			set {   base.ForeColor = value;
				}
		} 

		/// <summary>
		/// Passes through to the base, which decides how the active element is highlighted.
		/// </summary>
		public override Color ActiveElementColor
		{
			get   { return base.ActiveElementColor;   }
			set   { base.ActiveElementColor = value;  }
		}

		public override int ActiveElementWidth
		{
			get   { return base.ActiveElementWidth;   }
			set   { base.ActiveElementWidth = value;  }
		}


		#region IDisposable Members

		/// <summary>
		/// The finalizer passes false, so the base only releases what is safe without managed
		/// references.
		/// </summary>
		~CppPictureView()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// The lock and the flag make repeated or concurrent calls do nothing after the first one,
		/// so the base is disposed once.
		/// </summary>
		override protected void Dispose(Boolean disposing)
		{
			lock(this)
			if(!this.disposed)
			{
				this.disposed=true;
				base.Dispose(disposing);
			}
		}
		#endregion


	}
}
