using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
	/// <summary>
	/// Defines static constants used by the Utility member of the Spectrum Platform
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public static class UnitConsts
	{
        /// <summary>
        /// The Divide char '/'
        /// </summary>
        public const char Divide = '/';

        /// <summary>
        /// The Multiply char '·'
        /// </summary>
        public const char Multiply = '·';

        /// <summary>
        /// The Multiply char '*'
        /// </summary>
        public const char Multiply2 = '*';

        /// <summary>
        /// The Power char '^'
        /// </summary>
        public const char Power = '^';

        /// <summary>
        /// The Power char '^1'
        /// </summary>
        public const char Power1 = '¹';

        /// <summary>
        /// The Power char '^2'
        /// </summary>
        public const char Power2 = '²';

        /// <summary>
        /// The Power char '^3'
        /// </summary>
        public const char Power3 = '³';

        /// <summary>
        /// The Power char '^-'
        /// </summary>
        public const char PowerMinus = '¯';

        /// <summary>
        /// The minus sign '-'
        /// </summary>
        public const char Minus = '-';

        /// <summary>
        /// The plus sign '+'
        /// </summary>
        public const char Plus = '+';

        /// <summary>
        /// The left parenthesis '('
        /// </summary>
        public const char LeftParenthesis = '(';

        /// <summary>
        /// The right parenthesis ')'
        /// </summary>
        public const char RightParenthesis = ')';

        /// <summary>
        /// The exponent 'e'
        /// </summary>
        public const char Exponent1 = 'e';

        /// <summary>
        /// The exponent 'E'
        /// </summary>
        public const char Exponent2 = 'E';

        /// <summary>
        /// The period '.'
        /// </summary>
        public const char Period = '.';

        /// <summary>
        /// ½
        /// </summary>
        public const char Half = '½';

        /// <summary>
        /// PI - 3.141592653589793
        /// </summary>
        public static readonly double PI;

        /// <summary>
        /// Precision used when comparing doubles
        /// </summary>
        public static readonly float Precision;

        /// <summary>
        /// Precision used when comparing doubles
        /// </summary>
        public static readonly double PrecisionDouble;

		/// <summary>
		/// UnitConsts Static Initiator
		/// </summary>
		static UnitConsts()
        {
            // Assigned here at type initialization, so it is set before any member of UnitConsts
            // is used.
            UnitConsts.PI = 3.141592653589793;

            UnitConsts.Precision = 1.0f;
            // Steps down by powers of ten until 1 + P rounds to 1 as a float; that happens near
            // 1e-8. Multiplying back by 10 leaves the last step that still changed 1, about 1e-7.
            while ((float)(1.0 + UnitConsts.Precision) > 1.0f)
            {
                UnitConsts.Precision /= 10.0f;
            }
            UnitConsts.Precision *= 10.0f;

            UnitConsts.PrecisionDouble = 1.0;
            // Same search in double arithmetic: 1 + 1e-16 rounds to 1, so the loop stops there and
            // the result becomes about 1e-15.
            while (1 + UnitConsts.PrecisionDouble > 1)
            {
                UnitConsts.PrecisionDouble /= 10.0;
            }
            UnitConsts.PrecisionDouble *= 10.0;

        }
	}
}
