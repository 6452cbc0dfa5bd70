/*
 * A relation with a read-only Name, a settable measurement name, exclusion and temporary flags,
 * and CreateRelationEnd for relations returned by IPersistentDataFunction.CreateRelationBegin.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataRelation : IPersistentDataAnnotationContainer, 
                                               IPersistentDataLockableObject
	{
        string Name 
		{
			get;
		}
		
        string MeasurementName
		{
			get; set;
		}
		
        bool Excluded
		{
			get; set;
		}

		void CreateRelationEnd();

        bool Temporary
		{
			get; set;
		}
		
        void Delete();

        bool HasData
		{
			get;
		}
				
        IPersistentDataRelation MoveTo(string targetName);

        string ParentFunctionName
		{
			get;
		}
	}
} // PRIROLOR.BasicEnv.Application
