/*
 * Contract for one grid cell placed by row and column, carrying a displayed value, state, text,
 * colours, appearance and smiley, plus many measurement members. Back colour, text colour and
 * appearance are write-only, so callers can set them but never read them back through this
 * interface.
 */
using System.Drawing;
using static PRIROLOR.BasicEnv.Presentation.CppExternal;

namespace PRIROLOR.BasicEnv.Presentation
{
	public interface ISegment
	{
		short Row { get; set; }
		short Column { get; set; }
		bool HasData { get; set; }
		bool Excluded { get; set; }
		
		float Value { get; set; }
		/// <summary>
		/// Sets value and direction together in one call, which the plain Value setter cannot do.
		/// </summary>
		void ValueAndDirection(float value, FieldDirection direction);
		
		State State { get; set; }
		string Text { get; set; }
		Color BackColor { set; }
		Color TextColor { set; }
		Appearence Appearence { set; }
		Smiley Smiley { get; set; }
		void Activate();
		
		/// <summary>
		/// The measurement members below mostly come in A and Z pairs, either as single shorts or
		/// as short arrays.
		/// </summary>
		short PressureZ{ get; set; }
		short PressureA{ get; set; }
		short[] IntensityZ{ get; set; }
		short[] IntensityA{ get; set; }
		short DifferenceA{ get; set; }
		short DifferenceZ{ get; set; }
		short[] DifferenceCPB{ get; set; }
		short[] DynamicCapabilityCPB{ get; set; }
		short[] PIA_Index{ get; set; }
		short[] PIZ_Index{ get; set; }
		short[] PowerZ{ get; set; }
		short[] PowerA{ get; set; }
		short[] PressureCPBZ{ get; set; }
		short[] PressureCPBA{ get; set; }
		short[] IntensityCPBZ{ get; set; }
		short[] IntensityCPBA{ get; set; }
		short[] PICPB_Index{ get; set; }
		short[] PowerCPBZ{ get; set; }
		short[] PowerCPBA{ get; set; }
		short[] StatusCPB{ get; set; }
		short StatusBroadbandA{ get; set; }
		short StatusBroadbandZ{ get; set; }
		StatusCategory[] StatusValues{ get; set; }
		StatusCategory StatusValue{ get; set; }
		
		void Update( float value, Smiley smiley,  string text);
	}
}
