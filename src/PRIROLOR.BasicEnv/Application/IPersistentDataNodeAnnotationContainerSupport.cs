/*
 * Has no access modifier, so it is internal: only this assembly sees these annotation hooks.
 */
namespace PRIROLOR.BasicEnv.Application
{
    interface IPersistentDataNodeAnnotationContainerSupport
    {
        void InternalDeleteAnnotation(IPersistentDataAnnotation annotation);
        void InternalRenameAnnotation(IPersistentDataAnnotation annotation, string oldName, string newName);
    }
}
