using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Project data interface assigned to one setup for one task
    /// </summary>
    /// <remarks>
    /// Assignment parameter description: are always generated only during the recordings and cannot be changed there after.
    /// </remarks>
    public interface IProjectData
    {
        /// <summary>
        /// Referens to a parameter collection containing the current measurement.
        /// </summary>
        IStorageRecording Recording { get; }

        /// <summary>
        /// Reference to a parameter collection containing current templates setup.
        /// </summary>
        IStorageSetup Setup { get; }

        /// <summary>
        /// Name of the template for which the project e.g. Building Acoustics, MemTest
        /// </summary>
        string TemplateTypeName { get; }
    };


    /// <summary>
    /// Extends IProjectData with all recordings of the project and the file that holds its markers.
    /// </summary>
    public interface IProjectData2 : IProjectData
    {
        /// <summary>
        /// All recordings of the project, not only the current one in Recording.
        /// </summary>
        IStorageRecording[] Recordings{ get; }

        /// <summary>
        /// File that holds the project markers; MarkerOperation values are stored in it.
        /// </summary>
        IStorageFile MarkerFile { get; }
    };

    /// <summary>
    /// Project data interface assigned to one setup for one templatemodule
    /// </summary>
    /// <remarks>
    /// Assignment parameter description: are always generated only during the recordings and cannot be changed there after.
    /// </remarks>
    /// <remarks>This interface is intended to replace IProjectData</remarks>
    public interface IProjectData3 : IProjectData
    {
        /// <summary>
        /// Recordings made by one named function of the template.
        /// </summary>
        IStorageRecording[] FunctionRecordings(string function);
        /// <summary>
        /// Total recording made by one named function.
        /// </summary>
        IStorageRecording FunctionTotalRecording(string function);
    };
}
