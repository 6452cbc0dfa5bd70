using System;
using System.Runtime.InteropServices;
using System.Text;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// A structure containing value information about a specified unit part
    /// </summary>
    [Serializable]
    [GuidAttribute("AB9FD153-6FF0-4cce-A239-9E886752B109")]	// Class id from IDL file
    [ComVisible(true)]	// TypeLibrary contains type
    public struct UnitExpressionPart
    {
        #region Fields

        /// <summary>
        /// Number 1 and exponent 0 are both treated as "not written" by ToString.
        /// </summary>
        private double m_number;
        private double m_exponent;
        private string m_expression;
        #endregion

        #region UnitExpressionPart properties
        /// <summary>
        /// Gets/Sets the Number Part
        /// </summary>
        public double Number
        {
            get { return m_number; }
            set { m_number = value; }
        }

        /// <summary>
        /// Gets/Sets the Exponent Part
        /// </summary>
        public double Exponent
        {
            get { return m_exponent; }
            set { m_exponent = value; }
        }

        /// <summary>
        /// Gets/Sets the Expression Part
        /// </summary>
        public string Expression
        {
            get { return m_expression; }
            set { m_expression = value; }
        }
        #endregion

        #region UnitExpressionPart methods
        /// <summary>
        /// Returns whether the specified object equals this object. Applies a bitwise compare
        /// for doubles - no mathematical tolerance test
        /// </summary>
        /// <param name="obj">The object to compare to this object</param>
        /// <returns>true: same - otherwise false</returns>
        public override bool Equals(object obj)
        {
            // Boxed UnitExpressionPart values only; any other type, including null, is unequal.
            if (!(obj is UnitExpressionPart))
            {
                return false;
            }
            return Equals((UnitExpressionPart)obj);
        }

        /// <summary>
        /// Returns whether the specified UnitExpressionPart equals this UnitExpressionPart. Applies 
        /// bitwise compare for doubles - no tolerance mathematical test
        /// </summary>
        /// <param name="part">The UnitExpressionPart to compare to this part</param>
        /// <returns>true: same - otherwise false</returns>
        public bool Equals(UnitExpressionPart part)
        {
            // Exact comparison of number and exponent with no tolerance, unlike UnitPart.Equals;
            // the expression text is compared ordinally.
            if (m_number != part.m_number)
            {
                return false;
            }
            if (m_exponent != part.m_exponent)
            {
                return false;
            }
            if (m_expression != part.m_expression)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// GetHashCode as per base Structure implementation
        /// </summary>
        /// <returns>The hash code</returns>
        public override int GetHashCode()
        {
            // Uses the default structure hash rather than the three fields Equals compares.
            return base.GetHashCode();
        }

        /// <summary>
        /// Produces a string expression - expression may not be exactly as the original
        /// </summary>
        /// <returns>Expression contruct from currrent data</returns>
        public override string ToString()
        {
            StringBuilder	sr = new StringBuilder();

            // A number of 1 and an exponent of 0 are left out. Number 2, Expression "m/s",
            // Exponent 2 gives "2 (m/s)^2", and Number 3 alone gives "3".
            if (m_number != 1)
            {
                // {0:G} formats with the current culture, so 2.5 may appear as "2,5".
                sr.AppendFormat("{0:G} ", m_number);
            }

            if (!string.IsNullOrEmpty(m_expression))
            {
                sr.AppendFormat("({0})", m_expression);
            }

            if (m_exponent != 0.0)
            {
                sr.AppendFormat("^{0:G}", m_exponent);
            }
            // Trim removes the space left after a number when nothing follows it.
            return sr.ToString().Trim();
        }

        #endregion

        #region Operator overloads
        /// <summary>
        /// Both operators use Equals, so == is the same exact field comparison.
        /// </summary>
        public static bool operator ==(UnitExpressionPart part1, UnitExpressionPart part2)
        {
            return part1.Equals(part2);
        }

        public static bool operator !=(UnitExpressionPart part1, UnitExpressionPart part2)
        {
            return !part1.Equals(part2);
        }
        #endregion
    }
}
