namespace PRIROLOR.BasicEnv.Presentation
{
	using System.Drawing;

	/// <summary>
	/// A panel that shows a loading image.
	/// </summary>
	public class CppLoadPanel : CppCompositeControl
	{
		#region CppControl Objects
		private CppButton imageButton;
		#endregion

		bool disposed = false;

		public CppLoadPanel(CppControl parent) : base (parent)
		{
			// The fixed 240 by 280 size matches the multi-line keyboard panel, placed 20 pixels
			// down.
			Width = 240;
			Height = 280;
			Location = new Point(0, 20);

			imageButton = new CppButton(this);
			CppControls.Add(imageButton);
			// The image is made 2 pixels wider and shifted left by 1 so its side borders fall
			// outside the panel.
			imageButton.Height = 280;
			imageButton.Width = 242;
			imageButton.Location = new Point(-1, 0);
			imageButton.ImageName = "LOAD";
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// If you need thread safety, use a lock around these  
			// operations, as well as in your methods that use the resource. 
			if (!disposed)
			{
				disposed = true;			
				base.Dispose( disposing );
			}
		}

		/// <summary>
		/// Image scheme and variant are passed to the image button so it follows the panel's theme.
		/// </summary>
		public override string ImageScheme
		{
			get { return base.ImageScheme; }
			set 
			{
				base.ImageScheme = value;
				imageButton.ImageScheme = value;
			}
		}

		public override string ImageVariant
		{
			get { return base.ImageVariant; }
			set 
			{
				base.ImageVariant = value;
				imageButton.ImageVariant = value;
			}
		}
	}
}
