using System;
using System.Globalization;
using System.Xml;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Contains utility functions used in the BasicEnv package.
    /// </summary>
    public class Utility
    {
        #region Xml retrieval functions

        /// <summary>
        /// Returns the value of an attribute (of the type bool) for a given node.
        /// </summary>
        /// <param name="node">The node containing the attribute</param>
        /// <param name="name">The name of the attribute</param>
        /// <returns>Returns the value of an attribute</returns>
        public static bool GetAttributeBool(XmlNode node, string name)
        {
            // A missing attribute throws on the Value access; an unparsable value throws
            // FormatException.
            return Convert.ToBoolean(node.Attributes[name].Value);
        }
        /// <summary>
        /// Returns the value of an attribute (of the type short) for a given node.
        /// </summary>
        /// <param name="node">The node containing the attribute</param>
        /// <param name="name">The name of the attribute</param>
        /// <returns>Returns the value of an attribute</returns>
        public static Int16 GetAttributeShort(XmlNode node, string name)
        {
            return Convert.ToInt16(node.Attributes[name].Value);
        }
        /// <summary>
        /// Returns the value of an attribute (of the type int) for a given node.
        /// </summary>
        /// <param name="node">The node containing the attribute</param>
        /// <param name="name">The name of the attribute</param>
        /// <returns>Returns the value of an attribute</returns>
        public static Int32 GetAttributeInt(XmlNode node, string name)
        {
            return Convert.ToInt32(node.Attributes[name].Value);
        }
        /// <summary>
        /// Returns the value of an attribute (of the type double) for a given node.
        /// </summary>
        /// <param name="node">The node containing the attribute</param>
        /// <param name="name">The name of the attribute</param>
        /// <returns>Returns the value of an attribute</returns>
        public static Double GetAttributeDouble(XmlNode node, string name)
        {
            // Written in the invariant culture; a value written before in the current culture's
            // form is still read in that form.
            double value;
            if (Double.TryParse(node.Attributes[name].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return value;
            return Convert.ToDouble(node.Attributes[name].Value);
        }
        /// <summary>
        /// Returns the value of an attribute (of the type string) for a given node.
        /// </summary>
        /// <param name="node">The node containing the attribute</param>
        /// <param name="name">The name of the attribute</param>
        /// <returns>Returns the value of an attribute</returns>
        public static string GetAttributeString(XmlNode node, string name)
        {
            return node.Attributes[name].Value;
        }

        #endregion

        #region Xml document functions

        /// <summary>
        /// Creates an attribute for a node.
        /// </summary>
        /// <param name="node">The node to which the attribute is assigned.</param>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="value">The value of the attribute.</param>
        /// <param name="document">The XML document.</param>
        public static void CreateAttribute(XmlNode node, string name, bool value, ref XmlDocument document)
        {
            XmlAttribute attribute = document.CreateAttribute(name);
            attribute.Value = value.ToString();
            node.Attributes.Append(attribute);
        }
        /// <summary>
        /// Creates an attribute for a node.
        /// </summary>
        /// <param name="node">The node to which the attribute is assigned.</param>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="value">The value of the attribute.</param>
        /// <param name="document">The XML document.</param>
        public static void CreateAttribute(XmlNode node, string name, Int16 value, ref XmlDocument document)
        {
            XmlAttribute attribute = document.CreateAttribute(name);
            attribute.Value = value.ToString();
            node.Attributes.Append(attribute);
        }
        /// <summary>
        /// Creates an attribute for a node.
        /// </summary>
        /// <param name="node">The node to which the attribute is assigned.</param>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="value">The value of the attribute.</param>
        /// <param name="document">The XML document.</param>
        public static void CreateAttribute(XmlNode node, string name, Int32 value, ref XmlDocument document)
        {
            XmlAttribute attribute = document.CreateAttribute(name);
            attribute.Value = value.ToString();
            node.Attributes.Append(attribute);
        }
        /// <summary>
        /// Creates an attribute for a node.
        /// </summary>
        /// <param name="node">The node to which the attribute is assigned.</param>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="value">The value of the attribute.</param>
        /// <param name="document">The XML document.</param>
        public static void CreateAttribute(XmlNode node, string name, Double value, ref XmlDocument document)
        {
            XmlAttribute attribute = document.CreateAttribute(name);
            // Written in the invariant culture, so it reads back the same under any culture.
            attribute.Value = value.ToString(CultureInfo.InvariantCulture);
            node.Attributes.Append(attribute);
        }
        /// <summary>
        /// Creates an attribute for a node.
        /// </summary>
        /// <param name="node">The node to which the attribute is assigned.</param>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="value">The value of the attribute.</param>
        /// <param name="document">The XML document.</param>
        public static void CreateAttribute(XmlNode node, string name, string value, ref XmlDocument document)
        {
            XmlAttribute attribute = document.CreateAttribute(name);
            attribute.Value = value;
            node.Attributes.Append(attribute);
        }

        #endregion
        
        /// <summary>
        /// Calculates the segment and last segment lengths if there's still an open grid
        /// cell to be filled with wind screen measurements
        /// </summary>
        /// <param name="numberOfSegments">Number of segments to accommodate the total length</param>
        /// <param name="total">The total width/height of the surface</param>
        /// <param name="segment">Width/height of a segment</param>
        /// <param name="lastSegment">Width/height of the last segment if it exists, 0 otherwise</param>
        public static void CalculateSegment(int numberOfSegments, int total, ref int segment, ref int lastSegment)
        {
            // numberOfSegments of 0 or less is treated like 1, which also avoids division by zero.
            bool eitherDimensionIsOne = (numberOfSegments <= 1);

            int multiplyerFirstComparison;
            int addToTotalFirstCalc;
            int modMeasPointsFirstCalc;
            int multiplyerSecondComparison;
            int addToTotalSecondCalc;
            int modMeasPointsSecondCalc;

            int addToTotalThirdCalc;
            int modMeasPointsThirdCalc;
            int addToTotalForthCalc;
            int modMeasPointsForthCalc;
            // Always Script, so only the first branch runs; the other set of factors is kept for
            // another screen type.
            ScreenType  screenType = ScreenType.Script;
				
            if(screenType == ScreenType.Script)
            {
                multiplyerFirstComparison = 50;
                modMeasPointsFirstCalc = 100;
                multiplyerSecondComparison = 25;
                modMeasPointsSecondCalc = 50;
                addToTotalThirdCalc = 5;
                modMeasPointsThirdCalc = 10;
                addToTotalForthCalc = 1;
                modMeasPointsForthCalc = 5;
            }
            else
            {
                multiplyerFirstComparison = 48;
                modMeasPointsFirstCalc = 96;
                multiplyerSecondComparison = 24;
                modMeasPointsSecondCalc =48;
                addToTotalThirdCalc = 4;
                modMeasPointsThirdCalc = 8;
                addToTotalForthCalc = 1;
                modMeasPointsForthCalc = 4;
            }


            // Use a grid size evenly divisible by modMeasPointsFirstCalc
            if (!eitherDimensionIsOne)
            {
                // Rounds to the nearest multiple of 100; total 1000 and 3 segments give
                // 333+50=383, 383/100*100=300, last 400.
                segment = (total / numberOfSegments + multiplyerFirstComparison) / modMeasPointsFirstCalc * modMeasPointsFirstCalc;
                // The remainder goes to the last segment; it is accepted if it lies between half
                // and 1.5 times the segment.
                lastSegment = total - segment * (numberOfSegments - 1);

                // Remainder belongs to the last segment, if it's too narrow try another size of segment
                if ((lastSegment < (segment / 2)) || (lastSegment > (segment * 1.5)))
                {                    
                    // Lower precision if needed
                    segment = (total / numberOfSegments + multiplyerSecondComparison) / modMeasPointsSecondCalc * modMeasPointsSecondCalc;
                    lastSegment = total - segment * (numberOfSegments - 1);


                    // Remainder belongs to the last segment, if it's too narrow try another size of segment
                    if ((lastSegment < (segment / 2)) || (lastSegment > (segment * 1.5)))
                    {
                        // Multiples of 10, then 5, are tried in turn until the last segment falls
                        // within the range.
                        segment = (total / numberOfSegments + addToTotalThirdCalc) / modMeasPointsThirdCalc * modMeasPointsThirdCalc;
                        lastSegment = total - segment * (numberOfSegments - 1);


                        // Remainder belongs to the last segment, if it's too narrow try another size of segment
                        if ((lastSegment < (segment / 2)) || (lastSegment > (segment * 1.5)))
                        {   
                            // Last attempt to find an even size: Lower precision if needed
                            segment = (total / numberOfSegments + addToTotalForthCalc) / modMeasPointsForthCalc * modMeasPointsForthCalc;
                            lastSegment = total - segment * (numberOfSegments - 1);

                            
                            // Too harsh: give up and settle for any size
                            if ((lastSegment < (segment / 2)) || (lastSegment > (segment * 1.5)))
                            {
                                // Plain integer division; the last segment takes the remainder,
                                // e.g. 1000/7=142 and last 148.
                                segment = total / numberOfSegments;
                                lastSegment = total - segment * (numberOfSegments - 1);
                            }
                        }
                    }
                }
                

                // Equal sizes mean a uniform grid, shown as lastSegment 0.
                if (segment == lastSegment)
                    lastSegment = 0;
            }
            else
            {
                // Some special cases..
                segment = total;
                lastSegment = 0;
            }
        }

        /// <summary>
        /// Calculates the last segment length, when the grid size is set and there's a wind screen measurement
        /// potentially modifying the length
        /// </summary>
        /// <param name="numberOfSegments">Number of segments to accommodate the total length</param>
        /// <param name="total">The total width/height of the surface</param>
        /// <param name="segment">Width/height of a segment</param>
        /// <param name="lastSegment">Width/height of the last segment if it exists, 0 otherwise</param>
        /// <returns> True if still room for segments, false if full</returns>
        public static bool CalculateLastSegment(int numberOfSegments, int total, ref int segment, ref int lastSegment)
        {
            // Only exactly 1 counts as the single case; 0 or fewer would divide by zero in the
            // recalculation.
            bool eitherDimensionIsOne = (numberOfSegments == 1);

            int width = total;
            int newSegment = segment;
            int lastSeg = lastSegment;
            
            // Some special cases..
            if (eitherDimensionIsOne)
            {
                lastSeg = width - newSegment;
                lastSeg = Math.Max(0, lastSeg);
                // Here the segment shrinks so that segment plus lastSeg equal width.
                newSegment = width - lastSeg; 
            }
            else
            {
                lastSeg = width - (newSegment * (numberOfSegments - 1));
                // Negative values are clamped to 0 when the segments already exceed the width.
                lastSeg = Math.Max(0, lastSeg);  // no negative values

                if (lastSeg == 0)
                {
                    if (width == 0) // -"- and nothing left to measure
                    {
                        newSegment = 0; // nullify everything
                        lastSeg = 0;
                    }
                    else		// all segments filled but something is measured outside
                    {
                        // Returns false without changing segment or lastSegment.
                        return false;
                    }
                }
                else
                    newSegment = (width - lastSeg)/(numberOfSegments - 1); // recalc segment length
            }

            // Equal sizes are reported as lastSegment 0, as in CalculateSegment.
            if (newSegment == lastSeg) // remove the last segment if it has the same size
                lastSegment = 0;
            else
                lastSegment = lastSeg;

            // send values back
            segment = newSegment;
            

            return true;
        }
    }
}
