/*
 * Dual COM interface to a unit parser: set Text, call Parse, then read Number, UnitParts, Error
 * and Message.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.COM
{
	/// <summary>
	/// COM interface to specialized sub-class <code>UnitParser</code>
	/// </summary>
	[Guid("B960A038-9CB0-48dd-86DC-D1DF7DDB848B")]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IUnitParserCOM
	{
		[DispId(1610743808)]
		string Text {get; set;}
		[DispId(1610743809)]
		double Number {get;}
		[DispId(1610743810)]
		ArrayList UnitParts {get;}
		[DispId(1610743811)]
		string Message {get;}
		[DispId(1610743812)]
		bool Error {get;}
		[DispId(1610743813)]
		void Parse();
		/// <summary>
		/// Builds expression text from a number and unit parts, and is the only Construct overload
		/// exposed to COM.
		/// </summary>
		[DispId(1610743814)]
		string Construct(bool extractExponent, double number, ArrayList parts);
	}
}
