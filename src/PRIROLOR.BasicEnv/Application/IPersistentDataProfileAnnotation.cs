/*
 * An annotation that adds a read-only AnnotationIndex.
 */
namespace PRIROLOR.BasicEnv.Application
{
    public interface IPersistentDataProfileAnnotation : IPersistentDataAnnotation, IPersistentDataLockableObject
	{
        int AnnotationIndex { get;}
   }
} // PRIROLOR.BasicEnv.Application
