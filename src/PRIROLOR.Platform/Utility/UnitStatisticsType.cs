/*
 * Kinds of performance statistics for unit creation, lexing and parsing, not visible to COM.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Type of statistics.
	/// </summary>
    [ComVisibleAttribute(false)]
	public enum UnitStatisticsType : int
	{
		None,
		CreateUnit,
		NewUnit,
		NewUnitLexer,
		NewUnitParser,
		SetText,
		Parse,
		ResetAnalyserLexer,
		GetNextTokenLexer,
		DetermineNumberTokenLexer,
		DeterminePrefixLexer,
		DetermineUnitLexer,
		GetNameLexer,
		GetNumberLexer,
		RemoveWhiteSpaceLexer,
		ResetAnalyserKeyLexer,
		ResetAnalyserParse,
		GetNextTokenParser,
		/// <summary>
		/// Members take implicit values from 0 upward, so Count is 18, the number of kinds before
		/// it; new kinds must go above it.
		/// </summary>
		Count,	// number of performance testing statistics
	}
}
