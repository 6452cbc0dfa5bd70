using System;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// <see cref="UnitToken"/> is a list of tokens to be recognized when parsing
    /// a unit from its string representation.
    /// </summary>
    [System.Runtime.InteropServices.Guid("CB9A3B3D-125C-4e0f-825A-7219832A28D0")]
    public enum UnitToken
    {
        #region enum markers
        /// <summary>
        /// Marker - first value in enumeration - equal to <see cref="None"/>
        /// </summary>
        First = UnitToken.None,
        #endregion enum markers

        #region enum values

        /// <summary>
        /// No token - either not found or to be ignored.
        /// </summary>
        None = 0,

        /// <summary>
        /// The token '.' - dot.
        /// </summary>
        Dot = (None+1),

        /// <summary>
        /// The token '/' - slash.
        /// </summary>
        Slash = (Dot+1),

        /// <summary>
        /// The '(' token - left parenthesis.
        /// </summary>
        LeftParenthesis = (Slash+1),

        /// <summary>
        /// The ')' token - right parenthesis.
        /// </summary>
        RightParenthesis = (LeftParenthesis+1),

        /// <summary>
        /// The power token '^'
        /// </summary>
        Power = (RightParenthesis + 1),

        /// <summary>
        /// The minus token
        /// </summary>
        Minus = (Power + 1),

        /// <summary>
        /// Token for an int
        /// </summary>
        Integer = (Minus + 1),

        /// <summary>
        /// Token for a floating point value - f.ex. 6.783.
        /// </summary>
        Floating = (Integer + 1),

        /// <summary>
        /// The prefix token - f.ex. 'pico'.
        /// </summary>
        Prefix = (Floating + 1),

        /// <summary>
        /// A basic SI unit - f.ex. 's'
        /// </summary>
        SIBasic = (Prefix + 1),

        /// <summary>
        /// A derived SI unit like Newton, Hertz etc.
        /// </summary>
        SIDerived = (SIBasic + 1),

        /// <summary>
        /// A other SI unit like Roentgen, Orders etc.
        /// </summary>
        SIOther = (SIDerived + 1),

        /// <summary>
        /// A user tag.f.ex. 'tag'
        /// </summary>
        Other = (SIOther + 1),

        /// <summary>
        /// Physical quantity like Mass, Length, Time etc.
        /// </summary>
        Name = (Other + 1),

        /// <summary>
        /// White space...
        /// </summary>
        WhiteSpace = (Name + 1),

        /// <summary>
        /// An error occurred during processing - will stop processing
        /// as well.
        /// </summary>
        Error = (WhiteSpace + 1),

        /// <summary>
        /// End of parsing...
        /// </summary>
        Eot = (Error + 1),
        #endregion enum values

        #region enum markers
        /// <summary>
        /// Marker - last value in enumeration - equal to <see cref="Eot"/>
        /// </summary>
        Last = UnitToken.Eot
        #endregion enum markers
    }
}
