/*
 * Declares the COM-dual factory interfaces that build IParameter and IParameterGroup objects
 * (IParameterFactory) and IParameterTimeHistory objects (IParameterFactory2). Each creation form
 * is declared twice, once with a ParameterDataType and once with a DataType from
 * PRIROLOR.Platform.Data, and appears as a rank-taking method next to Scalar and Vector methods
 * that take no rank. The trailing arguments choose the overload: a default value, an undefined
 * flag, a format string, a minimum and maximum, a stepped list with a step, or a params list of
 * values. COM has no overloading, so the type library exporter gives repeated names numbered
 * suffixes in declaration order, and the dual vtable follows that order too; reordering or
 * inserting declarations therefore changes what COM clients bind to.
 */
using System;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// ComVisible(true) exposes this interface to COM whatever the assembly default is, the Guid
    /// fixes its interface ID, and the dual type lets clients call through the vtable or through
    /// IDispatch.
    /// </summary>
    [ComVisible(true)]
    [Guid("B1290603-370D-40bc-B378-03AF97B53EB3")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterFactory
    {
        /// <summary>
        /// A call with only name, type and rank binds here rather than to the params overload,
        /// because C# prefers a method that applies without expanding params.
        /// </summary>
        IParameter CreateParameter(string name, ParameterDataType dataType, int rank);
        /// <summary>
        /// Scalar and Vector forms drop the rank argument and otherwise take the same arguments as
        /// the rank-taking form beside them; that pattern repeats in every group below.
        /// </summary>
        IParameter CreateScalarParameter(string name, ParameterDataType dataType);
        IParameter CreateVectorParameter(string name, ParameterDataType dataType);

        /// <summary>
        /// Create a parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="dataType">The data type of the parameter.</param>
        /// <param name="rank">The rank of the parameter.</param>
        IParameter CreateParameter(string name, DataType dataType, int rank);
        /// <summary>
        /// The DataType family mirrors each ParameterDataType group, so the type of the second
        /// argument alone picks the family.
        /// </summary>
        IParameter CreateScalarParameter(string name, DataType dataType);
        IParameter CreateVectorParameter(string name, DataType dataType);

        /// <summary>
        /// Default values are typed object, so a string argument binds to the format overload and a
        /// bool argument to the undefined-flag overload; cast to object to pass a string or bool
        /// default.
        /// </summary>
        IParameter CreateParameter(string name, ParameterDataType dataType, int rank, object defaultValue);
        IParameter CreateScalarParameter(string name, ParameterDataType dataType, object defaultValue);
        IParameter CreateVectorParameter(string name, ParameterDataType dataType, object defaultValue);

        /// <summary>
        /// Any bool in the fourth position lands here, including a boolean meant as a default
        /// value.
        /// </summary>
        IParameter CreateParameter(string name, ParameterDataType dataType, int rank, bool undefined);
        IParameter CreateScalarParameter(string name, ParameterDataType dataType, bool undefined);
        IParameter CreateVectorParameter(string name, ParameterDataType dataType, bool undefined);

        /// <summary>
        /// Create a parameter with a default value.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="dataType">The data type of the parameter.</param>
        /// <param name="rank">The rank of the parameter.</param>
        /// <param name="defaultValue">The scalar or array default value of the parameter.</param>
        IParameter CreateParameter(string name, DataType dataType, int rank, object defaultValue);
        IParameter CreateScalarParameter(string name, DataType dataType, object defaultValue);
        IParameter CreateVectorParameter(string name, DataType dataType, object defaultValue);

        /// <summary>
        /// Create a parameter with an undefined flag.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="dataType">The data type of the parameter.</param>
        /// <param name="rank">The rank of the parameter.</param>
        /// <param name="undefined">The scalar or array undefined flag.</param>
        IParameter CreateParameter(string name, DataType dataType, int rank, bool undefined);
        IParameter CreateScalarParameter(string name, DataType dataType, bool undefined);
        IParameter CreateVectorParameter(string name, DataType dataType, bool undefined);

        /// <summary>
        /// A bare null as the fourth argument does not compile: it fits object, string and the
        /// unexpanded object[] of the params overload, and string and object[] are not ranked
        /// against each other.
        /// </summary>
        IParameter CreateParameter(string name, ParameterDataType dataType, int rank, string format);
        IParameter CreateScalarParameter(string name, ParameterDataType dataType, string format);
        IParameter CreateVectorParameter(string name, ParameterDataType dataType, string format);

        IParameter CreateParameter(string name, DataType dataType, int rank, string format);
        IParameter CreateScalarParameter(string name, DataType dataType, string format);
        IParameter CreateVectorParameter(string name, DataType dataType, string format);

        /// <summary>
        /// Exactly two extra values bind here, because a method that applies in normal form beats
        /// the expanded params overload.
        /// </summary>
        IParameter CreateParameter(string name, ParameterDataType dataType, int rank, object minValue, object maxValue);
        IParameter CreateScalarParameter(string name, ParameterDataType dataType, object minValue, object maxValue);
        IParameter CreateVectorParameter(string name, ParameterDataType dataType, object minValue, object maxValue);

        IParameter CreateParameter(string name, DataType dataType, int rank, object minValue, object maxValue);
        IParameter CreateScalarParameter(string name, DataType dataType, object minValue, object maxValue);
        IParameter CreateVectorParameter(string name, DataType dataType, object minValue, object maxValue);

        /// <summary>
        /// Chosen when a ParameterSteppedList is followed by minimum, maximum and step; a literal 0
        /// in that position also converts to the enum and selects this overload.
        /// </summary>
        IParameter CreateParameter(string name, ParameterDataType dataType, int rank, ParameterSteppedList listType, object minValue, object maxValue, object step);
        IParameter CreateScalarParameter(string name, ParameterDataType dataType, ParameterSteppedList listType, object minValue, object maxValue, object step);
        IParameter CreateVectorParameter(string name, ParameterDataType dataType, ParameterSteppedList listType, object minValue, object maxValue, object step);

        IParameter CreateParameter(string name, DataType dataType, int rank, ParameterSteppedList listType, object minValue, object maxValue, object step);
        IParameter CreateScalarParameter(string name, DataType dataType, ParameterSteppedList listType, object minValue, object maxValue, object step);
        IParameter CreateVectorParameter(string name, DataType dataType, ParameterSteppedList listType, object minValue, object maxValue, object step);

        /// <summary>
        /// Receives extra values as one object[]; zero extras go to the base form and one or two to
        /// the single-value or min/max forms, so this is reached with three or more values or an
        /// explicit object[].
        /// </summary>
        IParameter CreateParameter(string name, ParameterDataType dataType, int rank, params object[] values);
        IParameter CreateScalarParameter(string name, ParameterDataType dataType, params object[] values);
        IParameter CreateVectorParameter(string name, ParameterDataType dataType, params object[] values);

        IParameter CreateParameter(string name, DataType dataType, int rank, params object[] values);
        IParameter CreateScalarParameter(string name, DataType dataType, params object[] values);
        IParameter CreateVectorParameter(string name, DataType dataType, params object[] values);

        /// <summary>
        /// Group creators return IParameterGroup rather than IParameter and take neither a data
        /// type nor a rank; the second one adds an object default.
        /// </summary>
        IParameterGroup CreateGroupIntersectionParameter(string name);
        IParameterGroup CreateGroupIntersectionParameter(string name, object defaultValue);
    }

    /// <summary>
    /// Separate dual interface with its own Guid; every creator adds an int capacity and returns
    /// IParameterTimeHistory, and there are no undefined-flag or format variants.
    /// </summary>
    [Guid("55BA72B8-CFB1-4a55-A097-74ED1D36B702")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IParameterFactory2
    {
        /// <summary>
        /// Rank and capacity are adjacent ints, so swapping them still compiles; in the Scalar and
        /// Vector forms capacity is the only int.
        /// </summary>
        IParameterTimeHistory CreateTimeHistoryParameter(string name, ParameterDataType dataType, int rank, int capacity);
        IParameterTimeHistory CreateScalarTimeHistoryParameter(string name, ParameterDataType dataType, int capacity);
        IParameterTimeHistory CreateVectorTimeHistoryParameter(string name, ParameterDataType dataType, int capacity);

        /// <summary>
        /// Create a time history parameter.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="dataType">The data type of the parameter.</param>
        /// <param name="rank">The rank of the parameter.</param>
        /// <param name="capacity">The capacity of the time history.</param>
        IParameterTimeHistory CreateTimeHistoryParameter(string name, DataType dataType, int rank, int capacity);
        IParameterTimeHistory CreateScalarTimeHistoryParameter(string name, DataType dataType, int capacity);
        IParameterTimeHistory CreateVectorTimeHistoryParameter(string name, DataType dataType, int capacity);

        /// <summary>
        /// With no format or bool overloads in this interface, a string or bool default binds to
        /// this object parameter without a cast.
        /// </summary>
        IParameterTimeHistory CreateTimeHistoryParameter(string name, ParameterDataType dataType, int rank, int capacity, object defaultValue);
        IParameterTimeHistory CreateScalarTimeHistoryParameter(string name, ParameterDataType dataType, int capacity, object defaultValue);
        IParameterTimeHistory CreateVectorTimeHistoryParameter(string name, ParameterDataType dataType, int capacity, object defaultValue);

        /// <summary>
        /// Create a time history parameter with a default value.
        /// </summary>
        /// <param name="name">The name of the parameter.</param>
        /// <param name="dataType">The data type of the parameter.</param>
        /// <param name="rank">The rank of the parameter.</param>
        /// <param name="capacity">The capacity of the time history.</param>
        /// <param name="defaultValue">The scalar or array default value of the parameter.</param>
        IParameterTimeHistory CreateTimeHistoryParameter(string name, DataType dataType, int rank, int capacity, object defaultValue);
        IParameterTimeHistory CreateScalarTimeHistoryParameter(string name, DataType dataType, int capacity, object defaultValue);
        IParameterTimeHistory CreateVectorTimeHistoryParameter(string name, DataType dataType, int capacity, object defaultValue);

        /// <summary>
        /// Two extra values bind here over the params form, as in the first interface.
        /// </summary>
        IParameterTimeHistory CreateTimeHistoryParameter(string name, ParameterDataType dataType, int rank, int capacity, object minValue, object maxValue);
        IParameterTimeHistory CreateScalarTimeHistoryParameter(string name, ParameterDataType dataType, int capacity, object minValue, object maxValue);
        IParameterTimeHistory CreateVectorTimeHistoryParameter(string name, ParameterDataType dataType, int capacity, object minValue, object maxValue);

        IParameterTimeHistory CreateTimeHistoryParameter(string name, DataType dataType, int rank, int capacity, object minValue, object maxValue);
        IParameterTimeHistory CreateScalarTimeHistoryParameter(string name, DataType dataType, int capacity, object minValue, object maxValue);
        IParameterTimeHistory CreateVectorTimeHistoryParameter(string name, DataType dataType, int capacity, object minValue, object maxValue);

        IParameterTimeHistory CreateTimeHistoryParameter(string name, ParameterDataType dataType, int rank, int capacity, ParameterSteppedList listType, object minValue, object maxValue, object step);
        IParameterTimeHistory CreateScalarTimeHistoryParameter(string name, ParameterDataType dataType, int capacity, ParameterSteppedList listType, object minValue, object maxValue, object step);
        IParameterTimeHistory CreateVectorTimeHistoryParameter(string name, ParameterDataType dataType, int capacity, ParameterSteppedList listType, object minValue, object maxValue, object step);

        IParameterTimeHistory CreateTimeHistoryParameter(string name, DataType dataType, int rank, int capacity, ParameterSteppedList listType, object minValue, object maxValue, object step);
        IParameterTimeHistory CreateScalarTimeHistoryParameter(string name, DataType dataType, int capacity, ParameterSteppedList listType, object minValue, object maxValue, object step);
        IParameterTimeHistory CreateVectorTimeHistoryParameter(string name, DataType dataType, int capacity, ParameterSteppedList listType, object minValue, object maxValue, object step);

        /// <summary>
        /// Reached with three or more extra values or an explicit object[], unless the first is a
        /// ParameterSteppedList followed by exactly three more.
        /// </summary>
        IParameterTimeHistory CreateTimeHistoryParameter(string name, ParameterDataType dataType, int rank, int capacity, params object[] values);
        IParameterTimeHistory CreateScalarTimeHistoryParameter(string name, ParameterDataType dataType, int capacity, params object[] values);
        IParameterTimeHistory CreateVectorTimeHistoryParameter(string name, ParameterDataType dataType, int capacity, params object[] values);

        IParameterTimeHistory CreateTimeHistoryParameter(string name, DataType dataType, int rank, int capacity, params object[] values);
        IParameterTimeHistory CreateScalarTimeHistoryParameter(string name, DataType dataType, int capacity, params object[] values);
        IParameterTimeHistory CreateVectorTimeHistoryParameter(string name, DataType dataType, int capacity, params object[] values);
    }
}
