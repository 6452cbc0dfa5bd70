/*
 * Declares PersistentDataType, which has three explicit options, and PersistentDataObjectType,
 * which lists the kinds of persistent data object.
 */
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application {
        public enum PersistentDataType {
            Full = 0,
            StorageCard = 1,
            None = 2
        }
        /// <summary>
        /// Object kinds are numbered 0 to 22 without gaps. Each value is explicit, so
        /// PersistentData stays 0 and MetaData stays 22 even if members are reordered.
        /// </summary>
        public enum PersistentDataObjectType {
            PersistentData = 0,
            Preferences = 1,
            User = 2,
            Annotation = 3,
            TemplateFolder = 4,
            Template = 5,
            Job = 6,
            Device = 7,
            Project = 8,
            TransducerDatabase = 9,
            Transducer = 10,
            CalibrationHistory = 11,
            Calibration = 12,
            CalibrationSetup = 13,
            Calibrator = 14,
            ProfileAnnotationContainer = 15,
            ProfileAnnotation = 16,
            Source = 17,
            Receiver = 18,
            Relation = 19,
            Function = 20,
            CICCalibration = 21,
            MetaData = 22
    }
}
