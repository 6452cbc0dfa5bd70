/*
 * Represents one face of a CppBox, identified by a BoxSurface value. It forwards Excluded, Text,
 * Value, direction and Smiley to the native box through the owner's Control handle. These setters
 * cache the new value only after the native call succeeds, so a failure leaves the getter's answer
 * unchanged. The measurement arrays, status values, colours and HasData are plain fields with no
 * native call, held here for other code to read.
 */
using System;

namespace PRIROLOR.BasicEnv.Presentation
{
	public class CppBoxSurface : IBoxSurface 
	{
		/// <summary>
		/// box has to be non-null before any native setter runs, because each one dereferences
		/// box.Control.
		/// </summary>
		public CppBoxSurface(CppBox box, BoxSurface boxSurface)
		{
			this.box = box;
			this.boxSurface = boxSurface;
		}

		// IBoxSurface
		BoxSurface IBoxSurface.BoxSurface
		{
			get {return boxSurface;}
		}

		bool IBoxSurface.HasData
		{
			get {return hasData;}
			set {hasData = value;}
		}

		bool IBoxSurface.Excluded
		{
			get {return excluded;}
			set {SetBoxSurfaceExcluded(value);}
		}

		float IBoxSurface.Value
		{
			get {return this.value;}
			set {SetValue(value);}
		}

		/// <summary>
		/// Only the value is cached; the direction is sent to the native control but not stored.
		/// </summary>
		void IBoxSurface.ValueAndDirection(float value, FieldDirection direction)
		{
			SetValueAndDirection(value, (short)direction);
		}

		string IBoxSurface.Text
		{
			get {return text;}
			set {SetText(value);}
		}

		System.Drawing.Color IBoxSurface.BackColor
		{
			// The colour is stored, but these two properties have no getter.
			set {backColor = value;}
		}

		System.Drawing.Color IBoxSurface.TextColor
		{
			set {textColor = value;}
		}

		Smiley IBoxSurface.Smiley
		{
			get {return smiley;}
			set {SetSmiley(value);}
		}

		short IBoxSurface.PressureZ
		{
			get {return pressureZ;}
			set {pressureZ = value;}
		}

		short IBoxSurface.PressureA
		{
			get {return pressureA;}
			set {pressureA = value;}
		}

		short[] IBoxSurface.IntensityZ
		{
			get {return intensityZ;}
			// Array setters store the caller's reference, so later changes to that array show up
			// through the getter.
			set {intensityZ = value;}
		}

		short[] IBoxSurface.IntensityA
		{
			get {return intensityA;}
			set {intensityA = value;}
		}

		short[] IBoxSurface.PIA_Index
		{
			get {return pIA_Index;}
			set {pIA_Index = value;}
		}

		short[] IBoxSurface.PIZ_Index
		{
			get {return pIZ_Index;}
			set {pIZ_Index = value;}
		}

		short[] IBoxSurface.PowerZ
		{
			get {return powerZ;}
			set {powerZ = value;}
		}

		short[] IBoxSurface.PowerA
		{
			get {return powerA;}
			set {powerA = value;}
		}

		short[] IBoxSurface.PressureCPBZ
		{
			get {return pressureCPBZ;}
			set {pressureCPBZ = value;}
		}

		short[] IBoxSurface.PressureCPBA
		{
			get {return pressureCPBA;}
			set {pressureCPBA = value;}
		}

		short[] IBoxSurface.IntensityCPBZ
		{
			get {return intensityCPBZ;}
			set {intensityCPBZ = value;}
		}

		short[] IBoxSurface.IntensityCPBA
		{
			get {return intensityCPBA;}
			set {intensityCPBA = value;}
		}

		short[] IBoxSurface.PICPB_Index
		{
			get {return pICPB_Index;}
			set {pICPB_Index = value;}
		}

		short[] IBoxSurface.PowerCPBZ
		{
			get {return powerCPBZ;}
			set {powerCPBZ = value;}
		}

		short[] IBoxSurface.PowerCPBA
		{
			get {return powerCPBA;}
			set {powerCPBA = value;}
		}

		short[] IBoxSurface.StatusCPB
		{
			get {return statusCPB;}
			set {statusCPB = value;}
		}

		short IBoxSurface.StatusBroadbandA
		{
			get {return statusBroadbandA;}
			set {statusBroadbandA = value;}
		}

		short IBoxSurface.StatusBroadbandZ
		{
			get {return statusBroadbandZ;}
			set {statusBroadbandZ = value;}
		}

		CppExternal.StatusCategory[] IBoxSurface.StatusValues
		{
			get {return statusValues;}
			set {statusValues = value;}
		}

		CppExternal.StatusCategory IBoxSurface.StatusValue
		{
			get {return statusValue;}
			set {statusValue = value;}
		}

		private void SetBoxSurfaceExcluded(bool value)
		{
			// An unchanged value returns early without a native call.
			if (excluded == value)
				return;

			if (value == true)
			{
				// The native flag is -1 for excluded and 0 for included.
				if (CppExternal.CppSetBoxSurfaceExcluded(this.box.Control, (short)this.boxSurface, -1) == 0)
					throw new InvalidOperationException("Could not set excluded for the box surface");
			}
			else
			{
				if (CppExternal.CppSetBoxSurfaceExcluded(this.box.Control, (short)this.boxSurface, 0) == 0)
					throw new InvalidOperationException("Could not set excluded for the box surface");
			}

			excluded = value;
		}

		/// <summary>
		/// The text is cached only after the native call succeeds, so the Text getter returns it.
		/// </summary>
		private void SetText(string text)
		{
			// The surface is cast to int here, while Excluded and Smiley pass it as short.
			if (CppExternal.CppSetBoxSurfaceText(this.box.Control, (int)this.boxSurface, text) == 0)
				throw new InvalidOperationException("Could not set value for the box surface");

			this.text = text;
		}

		/// <summary>
		/// The value is cached too, only after the native call succeeds; the Value getter returns it.
		/// </summary>
		private void SetValue(float value)
		{
			// There is no same-value check, so every assignment reaches the native control.
			if (CppExternal.CppSetBoxSurfaceValue(this.box.Control, (int)this.boxSurface, value) == 0)
				throw new InvalidOperationException("Could not set value for the box surface");

			this.value = value;
		}

		private void SetValueAndDirection(float value, short direction)
		{
			if (CppExternal.CppSetBoxSurfaceValueAndDirection(this.box.Control, (int)this.boxSurface, value, direction) == 0)
				throw new InvalidOperationException("Could not set value for the box surface");

			this.value = value;
		}

		private void SetSmiley(Smiley value)
		{
			// Assigning the same smiley again is skipped.
			if (smiley == value)
				return;

			if (CppExternal.CppSetBoxSurfaceSmiley(this.box.Control, (short)this.boxSurface, (short)value) == 0)
				throw new InvalidOperationException("Could not set surface smiley");

			smiley = value;
		}

		/// <summary>
		/// The Undefined default is replaced by the constructor argument.
		/// </summary>
		private BoxSurface boxSurface = BoxSurface.Undefined;

		private bool hasData;
		private bool excluded;
		private float value;
		private string text;

		private CppBox box;

		// Colors
		private System.Drawing.Color backColor = System.Drawing.Color.White;
		private System.Drawing.Color textColor = System.Drawing.Color.Black;

		// Indicator Values
		private short pressureZ;
		private short pressureA;
		private short[] intensityZ;
		private short[] intensityA;
		private short[] pIA_Index;
		private short[] pIZ_Index;
		private short[] powerZ;
		private short[] powerA;

		// CPB values
		private short[] pressureCPBZ;
		private short[] pressureCPBA;
		private short[] intensityCPBZ;
		private short[] intensityCPBA;
		private short[] pICPB_Index;
		private short[] powerCPBZ;
		private short[] powerCPBA;
		private short[] statusCPB;

		// Broadband status
		private short statusBroadbandA;
		private short statusBroadbandZ;

		// Status values
		private CppExternal.StatusCategory[] statusValues;
		private CppExternal.StatusCategory statusValue;

		// Smiley
		private Smiley smiley;
	}
}
