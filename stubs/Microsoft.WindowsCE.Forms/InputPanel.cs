// Stand-in for InputPanel of the Windows CE assembly Microsoft.WindowsCE.Forms: the soft keyboard
// of the device. This machine has a real keyboard, so the panel only keeps whether it is shown.
namespace Microsoft.WindowsCE.Forms
{
	public class InputPanel
	{
		private bool enabled;

		public bool Enabled
		{
			get { return this.enabled; }
			set { this.enabled = value; }
		}
	}
}
