/*
 * Wraps a native profile control, created under the class name BasicEnvCppProfile, in a .NET class
 * derived from CppControl. Each constructor creates the native control under hWndParent, stores
 * its handle in cppControl, and then calls InitializeInput. Every other member passes that handle
 * to one CppExternal function and turns a zero return into an InvalidOperationException, so
 * failures surface as exceptions rather than return values.
 */
namespace PRIROLOR.BasicEnv.Presentation
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	public class CppProfile : CppControl
	{
		public CppProfile(Form parent) : base(parent) 
		{
			// cppControl is filled through the out argument. A zero result throws from the
			// constructor, so the caller never receives an object without a native handle.
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppProfile", out cppControl) == 0)
				throw new InvalidOperationException("Could not create C++ profile control");
			
			// InitializeInput must stay after the create call, because cppControl is not set until
			// then.
			InitializeInput();
		}

		public CppProfile(CppControl parent) : base(parent) 
		{
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppProfile", out cppControl) == 0)
				throw new InvalidOperationException("Could not create C++ profile control");
			
			InitializeInput();
		}

		/// <summary>
		/// The three arrays and the length go through unchanged. Nothing here checks that length
		/// fits the arrays, so the native side gets whatever count the caller gives.
		/// </summary>
		public void SetValues(int[] xPositions, int[] yPositions, int[] overload, int length)
		{
			if (CppExternal.CppSetValues(cppControl, xPositions, yPositions, overload, length) == 0)
				throw new InvalidOperationException("Could not set values of C++ profile control");
		}
		
		public void ResetGraphs()
		{
			// ResetGraphs takes no graph number, while ResetGraph below targets a single graph by
			// index.
			if (CppExternal.CppResetGraphs(cppControl)
				== 0) {
				throw new InvalidOperationException("Could not reset values of C++ profile control");
			}
		}

		public void ResetGraph (int graphNo)
		{
			if (CppExternal.CppResetGraph(cppControl, graphNo)
				== 0) {
				throw new InvalidOperationException("Could not reset values of C++ profile control");
			}
		}
		
		public int Cursor 
		{
			get
			{
				int retValue;
				if (CppExternal.CppGetCursor(cppControl, out retValue) == 0)
					throw new InvalidOperationException("Could not get cursor of C++ profile control");

				return retValue;
			}
			set
			{
				if (CppExternal.CppSetCursor(cppControl, value) == 0)
					throw new InvalidOperationException("Could not set cursor of C++ profile control");
			}
		}

		/// <summary>
		/// This property is write-only, so the native side is only told the new state. Callers that
		/// need the current state must track it themselves.
		/// </summary>
		public bool CursorOn
		{
			set
			{
				if (CppExternal.CppSetCursorOn(cppControl, value) == 0)
					throw new InvalidOperationException("Could not get cursor on of C++ profile control");
			}
		}

		public int Points
		{
			get
			{
				int retValue;
				if (CppExternal.CppGetPoints(cppControl, out retValue) == 0)
					throw new InvalidOperationException("Could not get points of C++ profile control");

				return retValue;
			}
		}

		public bool ActiveCursor
		{
			set
			{
				if (CppExternal.CppSetActiveCursor(cppControl, value) == 0)
					throw new InvalidOperationException("Could not set active cursor of C++ profile control");
			}
		}

		public void SetGraphColor(int graph, Color color)
		{
			// ToArgb packs alpha into the top byte, and masking with 0xffffff keeps only red,
			// green and blue. For example, Color.Red (0xFFFF0000) is sent as 0xFF0000 and any
			// transparency is dropped.
			if (CppExternal.CppSetGraphColor(cppControl, graph, color.ToArgb() & 0xffffff) == 0)
				throw new InvalidOperationException("Could not set graph color of C++ profile control");
		}

		public override void SetGraphColors(Color[] colors)
		{
			// The array index is the graph number, so colors[0] goes to graph 0. An empty array
			// makes no calls, and a failure partway through throws with the earlier graphs already
			// recolored.
			for (int i = 0; i < colors.Length; i++)
			{
				SetGraphColor(i, colors[i]);
			}
		}

		public void NewMarker(int x1, int x2, int y)
		{
			if (CppExternal.CppNewMarker(cppControl, x1,x2,y)==0)
				throw new InvalidOperationException("CppProfile.NewMarker: C++ operation failed.");
		}

		/// <summary>
		/// This takes only a new x2, with no marker id or other coordinates.
		/// </summary>
		public void IncreaseMarker(int x2)
		{
			if (CppExternal.CppIncreaseMarker(cppControl, x2)==0)
				throw new InvalidOperationException("CppProfile.IncreaseMarker: C++ operation failed.");
		}

		public void AddSoundAnnotation(int x, int id)
		{
			if (CppExternal.CppAddSoundAnnotation(cppControl, x, id) == 0)
				throw new InvalidOperationException("CppProfile.AddSoundAnnotation: C++ operation failed.");
		}

		public void AddTextAnnotation(int x, int id)
		{
			if (CppExternal.CppAddTextAnnotation(cppControl, x, id) == 0)
				throw new InvalidOperationException("CppProfile.AddTextAnnotation: C++ operation failed.");
		}

		public void AddImageAnnotation(int x, int id)
		{
			if (CppExternal.CppAddImageAnnotation(cppControl, x, id) == 0)
				throw new InvalidOperationException("CppProfile.AddImageAnnotation: C++ operation failed.");
		}

		public void SetSoundAnnotationImage(string imageID)
		{
			// The image is chosen by a string id, and the four Set...Image methods differ only in
			// which native entry point receives it.
			if (CppExternal.CppSetSoundAnnotationImage(cppControl, imageID) == 0)
				throw new InvalidOperationException("CppProfile.SetSoundAnnotationImage: C++ operation failed.");
		}

		public void SetTextAnnotationImage(string imageID)
		{
			if (CppExternal.CppSetTextAnnotationImage(cppControl, imageID) == 0)
				throw new InvalidOperationException("CppProfile.SetTextAnnotationImage: C++ operation failed.");
		}

		public void SetImageAnnotationImage(string imageID)
		{
			if (CppExternal.CppSetImageAnnotationImage(cppControl, imageID) == 0)
				throw new InvalidOperationException("CppProfile.SetImageAnnotationImage: C++ operation failed.");
		}

		public void SetOverloadImage(string imageID)
		{
			if (CppExternal.CppSetOverloadImage(cppControl, imageID) == 0)
				throw new InvalidOperationException("CppProfile.SetOverloadImage: C++ operation failed.");
		}

		public void RemoveAnnotation(int id)
		{			
			if (CppExternal.CppRemoveAnnotation(cppControl, id) == 0)
				throw new InvalidOperationException("CppProfile.RemoveAnnotation: C++ operation failed.");
		}
		
		public void ReDraw()
		{
			if (CppExternal.CppRedraw(cppControl) == 0)
				throw new InvalidOperationException("Could not redraw C++ profile control");
		}
		/// <summary>
		/// This empty override means a click on this control performs no action.
		/// </summary>
		public override void PerformClick () {}

		public short BarValue
		{
			get
			{
				short retValue;
				if (CppExternal.CppGetValue(cppControl, out retValue) == 0)
					throw new InvalidOperationException("Could not get value of C++ profile control");

				return retValue;
			}
			set
			{
				// BarValue is a short, unlike the int Cursor and Points, so values outside
				// -32768..32767 cannot be passed.
				if (CppExternal.CppSetValue(cppControl, value) == 0)
					throw new InvalidOperationException("Could not set value of C++ profile control");
			}
		}
	}
}
