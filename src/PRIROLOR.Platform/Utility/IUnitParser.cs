using System.Collections;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// A Physical Quantity styled expression is input in the property <code>Text</code>. The method
	/// <code>Parse</code> parses the expression. After <b>successful</b> parsing the result can
	/// be found in the properties <br/><code>Number</code><br/> and<br/> <code>UnitParts</code>
	/// <br/>
	/// See the Class Diagram for more info.
	/// </summary>
    [ComVisibleAttribute(false)]
	public interface IUnitParser
	{
		/// <summary>
		/// Parse reads this expression; Number, UnitParts, Message and Error hold meaning only
		/// after Parse has run.
		/// </summary>
		string Text {get; set;}
		double Number {get;}
		ArrayList UnitParts {get;}
		string Message {get;}
		/// <summary>
		/// Check this after Parse before using Number or UnitParts.
		/// </summary>
		bool Error {get;}
		void Parse();
		/// <summary>
		/// The shorter overloads take fewer options; only the longest one takes a reference number
		/// and reference parts.
		/// </summary>
		string Construct(bool extractExponent, double number, ArrayList parts);
		string Construct(bool extractExponent, bool allowDivisions, double number, ArrayList parts);
		string Construct(bool extractExponent, bool allowDivisions, double number, ArrayList parts,
			double referenceNumber, ArrayList referenceParts, bool skipRedundantNumberPrefix);
	}
}
