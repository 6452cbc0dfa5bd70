/*
 * Metadata handling over a storage annotation group and an array of MetaDataPreferences: reads,
 * writes, group setup, index updates and removal of one named value. SetMetaData and
 * RemovePreferenceValue take a sendEvent flag.
 */
namespace PRIROLOR.BasicEnv.Application
{
	public interface IPersistentDataMetadata
    {
        void RemovePreferenceValue(PRIROLOR.BasicEnv.Storage.IStorageAnnotationGroup annotationGroup,
                                    int group,
                                    string annotationName,
                                     bool sendEvent);
        /// <summary>
        /// The event type is passed as object, so only the implementation fixes which kinds it
        /// accepts.
        /// </summary>
        void OnMetaData( PersistentDataObjectType objectType, object eventType);
 	    void GetMetaData(PRIROLOR.BasicEnv.Storage.IStorageAnnotationGroup annotationGroup, MetaDataPreferences[] mdPreferences, string header);
		void SetMetaData(PRIROLOR.BasicEnv.Storage.IStorageAnnotationGroup annotationGroup, int group, MetaDataPreferences[] mdPreferences, bool sendEvent);
		void SetMetaDataGroups(PRIROLOR.BasicEnv.Storage.IStorageAnnotationGroup annotationGroup, MetaDataPreferences[] mdPreferences);
        void NewMetaDataValue(PRIROLOR.BasicEnv.Storage.IStorageAnnotationGroup annotationGroup, int groupIndex, MetaDataPreferences[] mdPreferences, object objValue);
        void UpdateIndices(MetaDataPreferences[] mdPreferences);

	}
} // PRIROLOR.BasicEnv.Application
