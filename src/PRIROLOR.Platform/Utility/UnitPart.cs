using System;
using System.Runtime.InteropServices;
using System.Text;

using PRIROLOR.Platform.Utility.COM;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// A structure containing value information about a specified unit part
    /// </summary>
    [Serializable]
    [GuidAttribute("3A9A5192-6DDB-42e7-AD33-D26A1BD4F38A")]	// Class id from IDL file
    [ComVisible(true)]	// TypeLibrary contains type
    public struct UnitPart
    {
        #region Fields

        /// <summary>
        /// Compared with a relative tolerance in Equals, and left out of GetHashCode for that
        /// reason.
        /// </summary>
        private double m_number;
        /// <summary>
        /// Gets/Sets the Number Part
        /// </summary>
        public double Number
        {
            get { return m_number; }
            set { m_number = value; }
        }

        // Exponents are doubles - supporting fractional exponents
        private double m_exponent;
        /// <summary>
        /// Gets/Sets the Exponent Part
        /// </summary>
        public double Exponent
        {
            get { return m_exponent; }
            set { m_exponent = value; }
        }

        /// <summary>
        /// Not serialized: after restore the associated UnitInfo is null, and Equals compares it as
        /// such.
        /// </summary>
        [NonSerialized]
        private IUnitInfo m_unitInfo;	// UnitInfo of the Name of the UnitPart

        private string m_name;
        /// <summary>
        /// Gets/Sets the Name Part
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set
            {
                if (m_unitInfo != null)
                {
                    if (string.Compare(m_unitInfo.Name, value, StringComparison.InvariantCulture) != 0)
                    {
                        throw ErrorUtility.Argument("Name", "{0} - The specified name: '{1}' is different som the name of the associated unit symbol: '{2}'",
                            "UnitPart.Name (set)", value, m_unitInfo.Name);
                    }
                }
                m_name = value;
                if (m_unitInfo == null)
                {
                    // The first assignment also associates the unit-table entry found under the
                    // new name.
                    m_unitInfo = UnitFactory.Factory.UnitTable[value];
                }
            }
        }

        private string m_prefix;
        /// <summary>
        /// Gets/Sets the Prefix Part
        /// </summary>
        public string Prefix
        {
            get { return m_prefix; }
            set { m_prefix = value; }
        }


        /// <summary>
        /// Gets the associated UnitInfo of this UnitPart. Gets the actual associated UnitInfo object of the
        /// unit (if the reference is initially 'null' or cleared by ResetUnitInfo. Note that the associated UnitInfo is
        /// by default same <b>CaseSensitivity</b> as the <b>UnitPart</b> e.g. when parsing, unit are set to upper case and
        /// parsed as case insensitive. Note that changing the associated UnitInfo to a new object also
        /// changes the name and the prefix. The introduced new UnitInfo must have same CaseSensitivity as the
        /// UnitPart object
        /// </summary>
        public IUnitInfo UnitInfo
        {
            get
            {
                if (m_unitInfo == null)
                {
                    if (!string.IsNullOrEmpty(m_name))
                    {
                        m_unitInfo = UnitFactory.Factory.UnitTable[m_name];
                    }
                }
                return m_unitInfo;
            }
            set
            {
                // The name always follows the assigned UnitInfo; a null value raises a
                // NullReferenceException.
                m_unitInfo = value;
                m_name = m_unitInfo.Name;
            }
        }

        private ParseParameters[] m_parameters;
        /// <summary>
        /// Gets/Sets the Parameters
        /// </summary>
        public ParseParameters[] Parameters
        {
            get { return m_parameters; }
            set { m_parameters = value; }
        }
        #endregion

        #region UnitPart methods
        /// <summary>
        /// Returns whether the specified object equals this object. Applies a bitwise compare
        /// for doubles - no mathematical tolerance test
        /// </summary>
        /// <param name="obj">The object to compare to this object</param>
        /// <returns>true: same - otherwise false</returns>
        public override bool Equals(object obj)
        {
            if (!(obj is UnitPart))
            {
                return false;
            }
            return Equals((UnitPart)obj);
        }

        /// <summary>
        /// Returns whether the specified UnitPart equals this UnitPart. Applies 
        /// bitwise compare for doubles - no tolerance mathematical test
        /// </summary>
        /// <param name="part">The UnitPart to compare to this part</param>
        /// <returns>true: same - otherwise false</returns>
        public bool Equals(UnitPart part)
        {
            // Numbers are compared only when both are non-zero: 0 against 5 does not make parts
            // unequal.
            if (m_number != 0.0 && part.m_number != 0.0)
            {
                // Relative difference against UnitConsts.Precision (about 1e-7). For 2.0 and
                // 2.0000001 it is about 5e-8, so the numbers match.
                double difference = Math.Abs((this.m_number - part.m_number) / Math.Max(Math.Abs(this.m_number), Math.Abs(part.m_number)));
                if (Math.Abs(difference) > UnitConsts.Precision)
                {
                    return false;
                }
            }
            // Exponent, prefix and name must match exactly.
            if (m_exponent != part.m_exponent)
            {
                return false;
            }
            if (m_prefix != part.m_prefix)
            {
                return false;
            }
            if (m_name != part.m_name)
            {
                return false;
            }
            // object.Equals also handles null, so two parts without an associated UnitInfo match
            // here.
            if (!object.Equals(m_unitInfo, part.m_unitInfo))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Retrieves the hashcode of the structure
        /// </summary>
        /// <returns>The hash code</returns>
        public override int GetHashCode()
        {
            // Built only from exponent, prefix and name. The number is left out because Equals
            // matches numbers within a tolerance.
            int code = 0;

            code ^= m_exponent.GetHashCode();
            code ^= (m_prefix != null) ? m_prefix.GetHashCode() : 0;
            code ^= (m_name != null) ? m_name.GetHashCode() : 0;

            return code;
        }

        /// <summary>
        /// Produces a string expression - expression may not be exactly as the original
        /// </summary>
        /// <returns>A string textual expression of the unit part</returns>
        public override string ToString()
        {
            StringBuilder	sb = new StringBuilder();

            // Number 1 and exponent 0 are omitted, so prefix "k", name "m", exponent 2 gives
            // "km^2". Numbers use the current culture.
            if (m_number != 1)
            {
                sb.AppendFormat("{0:G} ", m_number);
            }

            if (!string.IsNullOrEmpty(m_prefix))
            {
                sb.Append(m_prefix);
            }

            if (!string.IsNullOrEmpty(m_name))
            {
                sb.Append(m_name);
            }

            if (m_exponent != 0.0)
            {
                sb.AppendFormat("^{0:G}", m_exponent);
            }
            return sb.ToString().Trim();
        }
        #endregion

        #region Operator overloads
        /// <summary>
        /// Both operators use Equals, including its number tolerance.
        /// </summary>
        public static bool operator ==(UnitPart part1, UnitPart part2)
        {
            return part1.Equals(part2);
        }

        public static bool operator !=(UnitPart part1, UnitPart part2)
        {
            return !part1.Equals(part2);
        }
        #endregion
    }
}
