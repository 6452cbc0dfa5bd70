/*
 * Contract for scrollable views: step up or down, availability flags, and a settable position and
 * step count, both with change events.
 */
using System;

namespace PRIROLOR.BasicEnv.Presentation
{
	public interface IScrollable
	{
		void ScrollUp();
		void ScrollDown();
		bool CanScrollUp { get; }
		bool CanScrollDown { get; }
		int ScrollSteps { get; }
		int Scroll { get; set; }
		event EventHandler ScrollStepsChanged;
		event EventHandler ScrollChanged;
	}
}
