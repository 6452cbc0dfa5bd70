/*
 * Lets a CppSurface's native grid be driven through the ISegment and ICursor interfaces. A
 * CppSegment addresses one cell by row and column and forwards display changes to CppExternal with
 * surface.Control, throwing InvalidOperationException on a zero return; these cover value, text,
 * colors, smiley, the excluded and valid flags, and activation. Several setters keep a local copy
 * and skip the native call when the new value equals it. The pressure, intensity, CPB and status
 * members only hold data and never reach the native control. CppCursor forwards frame, fill and
 * appearance settings for the surface's cursor.
 */
namespace PRIROLOR.BasicEnv.Presentation
{
	using System;
	using System.Drawing;

	public class CppSegment : ISegment
	{
		/// <summary>
		/// This is the owning surface. Every native call goes through its Control, and SetActive
		/// reports back to it.
		/// </summary>
		private CppSurface surface;

		/// <summary>
		/// The constructor replaces these -1 defaults, so the cell coordinates always come from the
		/// caller.
		/// </summary>
		private short row = -1;
		private short column = -1;
		private string text;
		private bool hasData;
		private State state;
		/// <summary>
		/// The cached colors start as White text on Black. Because the equality check sees no
		/// change, a first assignment of those same colors is skipped and makes no native call.
		/// </summary>
		private Color foreColor = Color.White;
		private Color backColor = Color.Black;
		private Smiley smiley;
		/// <summary>
		/// The stored-only values start at short.MinValue and the arrays at null. Reading one
		/// before it is assigned returns those values, not zero or an empty array.
		/// </summary>
		private short pressureZ = short.MinValue;
		private short pressureA = short.MinValue;
		short[] intensityZ=null;
		short[] intensityA=null;
		short[] pIA_Index=null, pIZ_Index=null;

		short differenceA=short.MinValue, differenceZ=short.MinValue;
		short statusBroadbandA=short.MinValue, statusBroadbandZ=short.MinValue;
		

		#region CPB support Members
		short[] powerZ=null; //short[] used for storing Power values for 34Band
		short[] powerA=null;
		short[] pressureCPBZ=null;//short[] used for storing PeakIndex Pressure for 34Band
		short[] pressureCPBA=null;
		short[] intensityCPBZ=null; //short[] used for storing ISO Intensity for 34Band
		short[] intensityCPBA=null;
		short[] differenceCPB=null;//short[] used for storing ISO Difference for 34Band
		short[] dynamicCapabilityCPB=null;//short[] used for storing ISO Dynamic Capability for 34Band
		short[] pICPB_Index=null;//short[] used for storing ISO PeakIndex for 34Band
		short[] powerCPBZ=null;
		short[] powerCPBA=null;
		short[] statusCPB =null;
		#endregion

		#region SER_SPLGraph support Members
		CppExternal.StatusCategory[] statusValues=null;
		CppExternal.StatusCategory statusValue;
		#endregion

		public CppSegment(CppSurface surface, short row, short column)
		{
			this.surface = surface;
			this.row = row;
			this.column = column;
		}

		/// <summary>
		/// Changing Row or Column only redirects later native calls to another cell; nothing is
		/// moved on the native side.
		/// </summary>
		short ISegment.Row
		{
			get
			{ 
				return row; 
			} 
			set 
			{ 
				row = value; 
			}
		}
		
		short ISegment.Column
		{
			get { return column; } 
			set { column = value; }
		}
	
		/// <summary>
		/// Setting HasData goes through SetHasData, so the native valid flag changes only when the
		/// value differs from the cached one.
		/// </summary>
		bool ISegment.HasData
		{
			get { return hasData; }
			set { SetHasData(value); }
		}

		State ISegment.State
		{
			get { return state; }
			set { state = value; }
		}

		bool ISegment.Excluded
		{
			get { return GetExcluded(); }
			set { SetExcluded(value); }
		}

		float ISegment.Value
		{
			get { return GetValue();}
			set { SetValue(value); }
		}

		void ISegment.ValueAndDirection(float value,FieldDirection direction)
		{
			SetValueAndDirection(value,direction);
		}

		string ISegment.Text
		{
			get { return text; }
			set { SetText(value); }
		}
	
		Color ISegment.BackColor
		{
			set { SetBackColor(value); }
		}

		Color ISegment.TextColor
		{
			set { SetForeColor(value); }
		}

		Appearence ISegment.Appearence
		{
			set { SetAppearence(value); }
		}

		Smiley ISegment.Smiley
		{
			get { return smiley; }
			set {SetSmiley(value);}
		}

		void ISegment.Activate()
		{
			SetActive();
		}
		short ISegment.PressureZ
		{
			get { return pressureZ; }
			set {pressureZ = value;}
		}

		short ISegment.PressureA
		{
			get { return pressureA; }
			set {pressureA = value;}
		}

		/// <summary>
		/// Arrays are stored by reference, so later changes to the caller's array show through
		/// these properties.
		/// </summary>
		short[] ISegment.IntensityZ
		{
			get { return intensityZ; }
			set {intensityZ = value;}
		}
		short[] ISegment.IntensityA
		{
			get { return intensityA; }
			set {intensityA = value;}
		}
		short[] ISegment.PIA_Index
		{
			get{return pIA_Index;}
			set{pIA_Index = value;}
		}

		short[] ISegment.PIZ_Index
		{
			get{return pIZ_Index;}
			set{pIZ_Index = value;}
		}

		#region CPB support - Implementation
		short[] ISegment.PowerZ 
		{
			get {return powerZ;}
			set {powerZ = value;}
		}
		short[] ISegment.PowerA 
		{
			get {return powerA;}
			set {powerA = value;}
		}

		short[] ISegment.PressureCPBZ
		{
			get { return pressureCPBZ; }
			set {pressureCPBZ = value;}
		}
		short[] ISegment.PressureCPBA
		{
			get { return pressureCPBA; }
			set {pressureCPBA = value;}
		}

		short[] ISegment.IntensityCPBZ
		{
			get { return intensityCPBZ; }
			set {intensityCPBZ = value;}
		}
		short[] ISegment.IntensityCPBA
		{
			get { return intensityCPBA; }
			set {intensityCPBA = value;}
		}
		
		short ISegment.DifferenceA
		{
			get { return differenceA; }
			set {differenceA = value;}
		}

		short ISegment.DifferenceZ
		{
			get { return differenceZ; }
			set {differenceZ = value;}
		}
		short[] ISegment.DifferenceCPB
		{
			get { return differenceCPB; }
			set {differenceCPB = value;}
		}
		short[] ISegment.DynamicCapabilityCPB
		{
			get { return dynamicCapabilityCPB; }
			set {dynamicCapabilityCPB = value;}
		}
		
		short[] ISegment.PICPB_Index
		{
			get { return pICPB_Index; }
			set {pICPB_Index = value;}
		}
		short[] ISegment.PowerCPBZ
		{
			get { return powerCPBZ; }
			set {powerCPBZ = value;}
		}
		short[] ISegment.PowerCPBA
		{
			get { return powerCPBA; }
			set {powerCPBA = value;}
		}

		short[] ISegment.StatusCPB
		{
			get{return statusCPB;}
			set{statusCPB = value;}
		}
		#endregion

		#region SER_SPLGraph support - Implementation
		short ISegment.StatusBroadbandA
		{
			get {return statusBroadbandA;}
			set {statusBroadbandA = value;}
		}
		short ISegment.StatusBroadbandZ
		{
			get {return statusBroadbandZ;}
			set {statusBroadbandZ = value;}
		}

		/// <summary>
		/// StatusValues and StatusValue are separate fields, and setting one leaves the other
		/// untouched.
		/// </summary>
		CppExternal.StatusCategory[] ISegment.StatusValues
		{
			get{return statusValues;}
			set{statusValues = value;}
		}

		CppExternal.StatusCategory ISegment.StatusValue
		{
			get{return statusValue;}
			set{statusValue = value;}
		}


		#endregion

		void ISegment.Update(float value, Smiley smiley, string text)
		{
			Update(value,smiley,text);
		}

		/// <summary>
		/// This always calls the native side, even when smiley and text match the cache, and it
		/// bypasses the equality checks in SetSmiley and SetText. The cache is updated only after
		/// success, so a failed call leaves the old smiley and text in place.
		/// </summary>
		private void Update(float value, Smiley smiley, string text)
		{
			if (CppExternal.CppUpdateSegment(surface.Control, row, column, value, (short)smiley, text) == 0)
				throw new InvalidOperationException("Could not update the segment");

			this.smiley = smiley;
			this.text = text;
		}

		private bool GetExcluded()
		{
			short value;

			// After a nonzero result, only a returned -1 counts as excluded; a value of 1 or any
			// other number gives false.
			if (CppExternal.CppGetSegmentExcluded(surface.Control, row, column, out value) == 0)
				throw new InvalidOperationException("Could not get the excluded for the segment");
			
			//Microsoft embedded C++ BOOL TRUE = -1 !!!!
			if (value == -1) 
				return true;
			else
				return false;
		}

		private void SetExcluded(bool value)
		{
			short bExcluded = 0;
			if (value == true) bExcluded = -1; //BOOL TRUE = -1 !!!!
			if (CppExternal.CppSetSegmentExcluded(surface.Control, row, column, bExcluded) == 0)
				throw new InvalidOperationException("Could not set the excluded for the segment");
		}

		private void SetHasData(bool value)
		{
			// Comparing against the cache avoids a native call when nothing changes. Because
			// hasData starts false, a first assignment of false never reaches the native flag.
			if (hasData == value)
				return;

			if (value)
			{
				// True is sent as -1 and false as 0, the same convention SetExcluded uses.
				if (CppExternal.CppSetSegmentValid(surface.Control, row, column, -1) == 0)
					throw new InvalidOperationException("Could not set the valid flag for the segment");
			}
			else
			{
				if (CppExternal.CppSetSegmentValid(surface.Control, row, column, 0) == 0)
					throw new InvalidOperationException("Could not set the valid flag for the segment");
			}

			// The cache is updated only after the native call succeeds, so a failure leaves
			// hasData at its old value.
			hasData = value;
		}

		private float GetValue()
		{
			float retValue;

			if (CppExternal.CppGetSegmentValue(surface.Control, row, column, out retValue) == 0)
				throw new InvalidOperationException("Could not get the value for the segment");

			return retValue;

		}
		
		private void SetValue(float value)
		{
			if (CppExternal.CppSetSegmentValue(surface.Control, row, column, value) == 0)
				throw new InvalidOperationException("Could not set the value for the segment");
		}

		private void SetValueAndDirection(float value, FieldDirection direction)
		{
			// FieldDirection is cast to short for the native call.
			if (CppExternal.CppSetSegmentValueAndDirection(surface.Control, row, column, value,(short)direction) == 0)
				throw new InvalidOperationException("Could not set the number of decimals for C++ Surface control");
		}

		private void SetText(string value)
		{
			// Because text starts as null, assigning null to a fresh segment is skipped.
			if (value == text)
				return;

			if (CppExternal.CppSetSegmentText(surface.Control, row, column, value) == 0)
				throw new InvalidOperationException("Could not set the text for the segment");

			text = value;
		}

		private void SetBackColor(Color value)
		{
			if (backColor == value)
				return;

			// The full ToArgb value is passed here with the alpha byte included, unlike the graph
			// controls, which mask with 0xffffff.
			if (CppExternal.CppSetSegmentBackColor(surface.Control, row, column, value.ToArgb()) == 0)
				throw new InvalidOperationException("Could not set the back color for the segment");

			backColor = value;
		}

		private void SetForeColor(Color value)
		{
			if (foreColor == value)
				return;

			if (CppExternal.CppSetSegmentForeColor(surface.Control, row, column, value.ToArgb()) == 0)
				throw new InvalidOperationException("Could not set the fore color for the segment");

			foreColor = value;
		}

		private void SetAppearence(Appearence value)
		{
			// There is no cache check here, so the appearance is sent every time.
			if (CppExternal.CppSetSegmentAppearence(surface.Control, row, column, (short)value) == 0)
				throw new InvalidOperationException("Could not set the segment appearence");
		}

		private void SetSmiley(Smiley value) 
		{
			// Smiley starts at the enum's default value, so assigning that value first makes no
			// native call.
			if (smiley == value)
				return;

			if (CppExternal.CppSetSegmentSmiley(surface.Control, row, column, (short)value) == 0)
				throw new InvalidOperationException("Could not set segmente smiley");

			smiley = value;
		}

		private void SetActive() 
		{
			if (CppExternal.CppSetSegmentActive(surface.Control, row, column) == 0)
				throw new InvalidOperationException("Could not set segment active");
				
			// The surface is told only after the native call succeeds, using this segment's
			// current row and column.
			surface.SegmentActivated(row,column);
		}
	}

	/// <summary>
	/// CppCursor holds only the surface and keeps no state. Every setter is a native call on
	/// surface.Control with no equality check.
	/// </summary>
	public class CppCursor : ICursor
	{
		private CppSurface surface;
		
		public CppCursor(CppSurface surface) 
		{
			this.surface = surface;
		}

		Color ICursor.FrameColor
		{
			set { SetFrameColor(value); }
		}

		Color ICursor.FillColor
		{
			set { SetFillColor(value); }
		}

		Appearence ICursor.Appearence
		{
			set { SetAppearence(value); }
		}

		private void SetFrameColor(Color value)
		{
			if (CppExternal.CppSetCursorFrameColor(surface.Control, value.ToArgb()) == 0)
				throw new InvalidOperationException("Could not set cursor frame colorsegment active");
		}

		private void SetFillColor(Color value)
		{
			if (CppExternal.CppSetCursorFillColor(surface.Control, value.ToArgb()) == 0)
				throw new InvalidOperationException("Could not set segment active");
		}

		private void SetAppearence(Appearence value)
		{
			if (CppExternal.CppSetCursorAppearence(surface.Control, (short)value) == 0)
				throw new InvalidOperationException("Could not set segment active");
		}
	}
}
