/*
 * Holds the project data for one template type: a total recording, a setup, and, for each of the
 * fixed function keys L1, L2, B2 and T2, a total recording and an array of recordings. Both
 * lookups use the Dictionary indexer, so a function name other than those four throws
 * KeyNotFoundException. Null values passed to the constructor are stored and returned as they are.
 */
using System.Collections.Generic;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Implementation of the IProjectData3 interface
    /// </summary>
    public class ProjectData3 : IProjectData3
    {
        #region fields

        private Storage.IStorageRecording recording;
        private Storage.IStorageSetup setup;
        private string templateTypeName;

        /// <summary>
        /// Maps each function key to its recordings; both dictionaries always contain exactly the
        /// four keys added by the constructor.
        /// </summary>
        private Dictionary<string, Storage.IStorageRecording[]> functionRecordings;
        private Dictionary<string, Storage.IStorageRecording> functionTotalRecordings;

        #endregion

        #region constructors

        /// <summary>
        /// Each function takes two arguments: its total recording and its array of recordings, for
        /// example L1Recording and L1 both go under the key "L1".
        /// </summary>
        public ProjectData3(string templateTypeName, Storage.IStorageRecording totalRecording, Storage.IStorageSetup setup,
                                Storage.IStorageRecording L1Recording, Storage.IStorageRecording L2Recording, Storage.IStorageRecording B2Recording, Storage.IStorageRecording T2Recording,
                                Storage.IStorageRecording[] L1, Storage.IStorageRecording[] L2, Storage.IStorageRecording[] B2, Storage.IStorageRecording[] T2)
        {
            this.templateTypeName = templateTypeName;
            this.recording = totalRecording;
            this.setup = setup;

            this.functionRecordings = new Dictionary<string, Storage.IStorageRecording[]>();

            this.functionRecordings.Add("L1", L1);
            this.functionRecordings.Add("L2", L2);
            this.functionRecordings.Add("B2", B2);
            this.functionRecordings.Add("T2", T2);

            this.functionTotalRecordings = new Dictionary<string, Storage.IStorageRecording>();
            this.functionTotalRecordings.Add("L1", L1Recording);
            this.functionTotalRecordings.Add("L2", L2Recording);
            this.functionTotalRecordings.Add("B2", B2Recording);
            this.functionTotalRecordings.Add("T2", T2Recording);
        }
        #endregion

        #region IProjectData3 Members

        public PRIROLOR.BasicEnv.Storage.IStorageRecording[] FunctionRecordings(string function)
        {
            // Keys are case-sensitive, since the dictionary uses the default string comparer: "l1"
            // is not found and throws.
            return this.functionRecordings[function];
        }

        public PRIROLOR.BasicEnv.Storage.IStorageRecording FunctionTotalRecording(string function)
        {
            // Returns whatever was passed for that function, which may be null.
            return this.functionTotalRecordings[function];
        }
        #endregion

        #region IProjectData Members

        public PRIROLOR.BasicEnv.Storage.IStorageRecording Recording
        {
            get { return this.recording; }
        }

        public PRIROLOR.BasicEnv.Storage.IStorageSetup Setup
        {
            get { return this.setup; }
        }

        public string TemplateTypeName
        {
            get { return this.templateTypeName; }
        }
        #endregion
    }
}
