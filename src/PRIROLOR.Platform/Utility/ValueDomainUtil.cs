/*
 * Computes the overlap of two value domain elements, each an interval, an explicit list or a
 * stepped list. ValueDomainElementsCanIntersect checks that both elements are non-null and of a
 * known kind. It then asks ParameterUtil.DataTypeIntersect whether the two domains' data types
 * combine into something other than None or String. ValueDomainElementsIntersect uses that check,
 * converts bounds and list values to the target domain's data type, and builds a new interval or
 * explicit list on the given domain. When nothing overlaps, or the elements cannot intersect, it
 * returns a ValueDomainElementNone rather than null.
 */
using System;
using System.Collections;
using System.Reflection.Emit;

using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [ComVisible(false)]
    public class ValueDomainUtil
    {
        /// <summary>
        /// The constructor is internal and empty; both methods of the class are static, so callers
        /// need no instance.
        /// </summary>
        internal ValueDomainUtil()
        {

        }

        /// <summary>
        /// Decides from data types alone whether an intersection is possible. The values are never
        /// inspected, so disjoint intervals get the same answer as overlapping ones of the same
        /// types. Throws ArgumentNullException if either element is null, and
        /// InvalidOperationException if an element is not an interval, an explicit list or a
        /// stepped list.
        /// </summary>
        public static bool ValueDomainElementsCanIntersect(IValueDomainElement element1, IValueDomainElement element2)
        {
            if (element1 == null || element2 == null)
            {
                throw new System.ArgumentNullException("element1/2", "ValueDomainUtil.ValueDomainElementsCanIntersect - both value domain elements must be non-null");
            }

            // An element may implement more than one of these interfaces; the test rejects only an
            // element that implements none of them.
            if (!(element1 is IValueDomainInterval) && !(element1 is IValueDomainExplicitList) && !(element1 is IValueDomainSteppedList))
            {
                throw new System.InvalidOperationException(string.Format("ValueDomainUtil.ValueDomainElementsCanIntersect - unknown interface type of first value domain element list - type is: '{0}'", element1.GetType().ToString()));
            }

            if (!(element2 is IValueDomainInterval) && !(element2 is IValueDomainExplicitList) && !(element2 is IValueDomainSteppedList))
            {
                throw new System.InvalidOperationException(string.Format("ValueDomainUtil.ValueDomainElementsCanIntersect - unknown interface type of second value domain element list - type is: '{0}'", element2.GetType().ToString()));
            }

            // depending on data types of value domains involved continuous or discrete
            // the DataTypeIntersect operator is used. If the intersection is empty then
            // there is no intersection between the two value domain elements
            ParameterDataType datatype;
            datatype = ParameterUtil.DataTypeIntersect
                                (element1.ValueDomain.DataType, element2.ValueDomain.DataType);
            // String is treated like None, so string-typed elements never count as intersecting,
            // and ValueDomainElementsIntersect then falls through to the empty element.
            if (datatype == ParameterDataType.None || datatype == ParameterDataType.String)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns a new element built on valueDomain rather than on either input. Interval with
        /// interval gives an interval; a list with an interval or another list gives an explicit
        /// list of the common values; any other case gives an empty element. Values are converted
        /// to valueDomain.DataType, so the caller's domain decides the type of the result even when
        /// the two inputs differ.
        /// </summary>
        public static IValueDomainElement ValueDomainElementsIntersect(IValueDomain valueDomain, IValueDomainElement element1, IValueDomainElement element2)
        {
            if (valueDomain == null)
            {
                throw new System.ArgumentNullException("valueDomain", "ValueDomainUtil.ValueDomainElementsIntersect - The value domain must not 'null'");
            }

            if (element1 == null || element2 == null)
            {
                throw new System.ArgumentNullException("element1/2", "ValueDomainUtil.ValueDomainElementsIntersect - both value domain elements must be different from 'null'");
            }

            // Create an empty default value domain element - this will be returned
            // as the result of the operation if we do not find a non-empty intersection,
            // for example if there is no intersection between the two value domain elements
            // Only value domains with the same data type can be interesected
            IValueDomainElement result = null;

            // depending on data types of value domains involved continuous or discrete
            // the DataTypeIntersect operator is used. If the intersection is empty then
            // there is no intersection between the two value domain elements
            if (ValueDomainUtil.ValueDomainElementsCanIntersect(element1, element2))
            {
                ParameterDataType datatype;
                // Values from both elements are converted to the target domain's type before any
                // comparison, so Compare always receives like-typed objects.
                datatype = valueDomain.DataType;
                bool conti;
                conti = element1.Continuous && element2.Continuous;
                if (element1 is IValueDomainInterval)
                {
                    IValueDomainInterval interval1;
                    interval1 = (IValueDomainInterval)element1;
                    object min1;
                    min1 = ParameterUtil.ValueToDataType(datatype, interval1.Min);
                    object max1;
                    max1 = ParameterUtil.ValueToDataType(datatype, interval1.Max);
                    bool minInclusive1;
                    minInclusive1 = interval1.MinInclusive;
                    bool maxInclusive1;
                    maxInclusive1 = interval1.MaxInclusive;
                    // If either bound of the first interval converts to null, nothing is built and
                    // the empty element is returned at the end.
                    if (min1 != null && max1 != null)
                    {
                        if (element2 is IValueDomainInterval)
                        {
                            IValueDomainInterval interval2;
                            interval2 = (IValueDomainInterval)element2;
                            object min2;
                            min2 = ParameterUtil.ValueToDataType(datatype, interval2.Min);
                            object max2;
                            max2 = ParameterUtil.ValueToDataType(datatype, interval2.Max);
                            bool minInclusive2;
                            minInclusive2 = interval2.MinInclusive;
                            bool maxInclusive2;
                            maxInclusive2 = interval2.MaxInclusive;
                            object min;
                            min = null;
                            object max;
                            max = null;
                            bool minInclusive;
                            minInclusive = true;
                            bool maxInclusive;
                            maxInclusive = true;
                            if (min2 != null && max2 != null)
                            {
                                int cmp;
                                cmp = ParameterUtil.Compare(datatype, min1, min2, "ValueDomainUtil.ValueDomainElementsIntersect");
                                // The larger lower bound wins: for [1,5] and (3,8], min1 is less
                                // than min2, so min becomes 3 and is exclusive.
                                if (cmp < 0)
                                {
                                    min = min2;
                                    minInclusive = minInclusive2;
                                }
                                else
                                if (cmp > 0)
                                {
                                    min = min1;
                                    minInclusive = minInclusive1;
                                }
                                else
                                {
                                    // On a tie the bound is inclusive only if both intervals
                                    // include it, so [3,... and (3,... give (3,...
                                    min = min1;
                                    minInclusive = minInclusive1 && minInclusive2;
                                }
                                cmp = ParameterUtil.Compare(datatype, max1, max2, "ValueDomainUtil.ValueDomainElementsIntersect");
                                // The smaller upper bound wins: for [1,5] and (3,8], max becomes 5
                                // and is inclusive, so the result is (3,5].
                                if (cmp < 0)
                                {
                                    max = max1;
                                    maxInclusive = maxInclusive1;
                                }
                                else
                                if (cmp > 0)
                                {
                                    max = max2;
                                    maxInclusive = maxInclusive2;
                                }
                                else
                                {
                                    max = max1;
                                    maxInclusive = maxInclusive1 && maxInclusive2;
                                }
                                // An empty overlap such as [1,2] and [4,5] leaves min greater than
                                // max, and no interval is built. Equal bounds make an interval only
                                // when both sides include them, so [3,3) is empty as well.
                                cmp = ParameterUtil.Compare(datatype, min, max, "ValueDomainUtil.ValueDomainElementsIntersect");
                                if (cmp < 0 || (cmp == 0 && minInclusive && maxInclusive))
                                {
                                    result = new ValueDomainInterval(valueDomain,
                                                                 "Interval", min, minInclusive,
                                                                 max, maxInclusive);
                                }
                            }
                        }
                        else
                        if (element2 is IValueDomainExplicitList || element2 is IValueDomainSteppedList)
                        {
                            System.Collections.ArrayList datas;
                            datas = new System.Collections.ArrayList();
                            System.Collections.ArrayList texts;
                            texts = new System.Collections.ArrayList();
                            // Each list value that converts to the target type is kept only if the
                            // interval's Exist reports it. For example, interval [0,10] with list
                            // {5, 12, 7} yields the list {5, 7}, in list order.
                            foreach (ValueDomainListRecord rec in element2.List)
                            {
                                // Only add the value in list 2 if value also exists in the interval
                                object data;
                                data = ParameterUtil.ValueToDataType(datatype, rec.Value);
                                if (data != null && element1.Exist(data))
                                {
                                    datas.Add(data);
                                    texts.Add(rec.Text);
                                }
                            }
                            // No matching value leaves result null, and the end of the method
                            // turns that into the empty element.
                            if (datas.Count > 0)
                            {
                                object[] vs;
                                // ToArray with the object type produces an object[] in the order
                                // the values were found; duplicates in the source list are kept.
                                vs = (object[])datas.ToArray(ParameterUtil.typeObject);
                                result = new ValueDomainExplicitList(valueDomain, "List", vs);
                            }
                        }
                    }
                }
                else
                if (element1 is IValueDomainExplicitList || element1 is IValueDomainSteppedList)
                {
                    // swap parameters
                    if (element2 is IValueDomainInterval)
                    {
                        // Reversing the arguments reuses the interval-first branch above. This
                        // recursion happens at most once, because after the swap element1 is the
                        // interval.
                        return ValueDomainUtil.ValueDomainElementsIntersect(valueDomain, element2, element1);
                    }
                    else
                    if (element2 is IValueDomainExplicitList || element2 is IValueDomainSteppedList)
                    {
                        IValueDomainListCollection recs;
                        recs = element1.List;
                        IValueDomainListCollection recs2;
                        recs2 = element2.List;
                        System.Collections.ArrayList datas;
                        datas = new System.Collections.ArrayList();
                        System.Collections.ArrayList texts;
                        texts = new System.Collections.ArrayList();
                        // The result follows the order of list 1, and a value repeated in list 1
                        // also appears repeated in the result.
                        foreach (ValueDomainListRecord rec in recs)
                        {
                            // Only add the value in list1 if value also exist in list 2
                            object data;
                            data = ParameterUtil.ValueToDataType(datatype, rec.Value);
                            if (data != null && element2.Exist(data))
                            {
                                datas.Add(data);
                                texts.Add(rec.Text);
                            }
                        }
                        if (datas.Count > 0)
                        {
                            object[] vs;
                            vs = (object[])datas.ToArray(ParameterUtil.typeObject);
                            result = new ValueDomainExplicitList(valueDomain, "List", vs);
                        }
                    }
                }
            }

            // Every path that found no overlap ends here, including element pairs whose data types
            // cannot intersect.
            if (result == null)
            {
                result = new ValueDomainElementNone(valueDomain, "Empty");
            }
            return result;

        }

    }

}
