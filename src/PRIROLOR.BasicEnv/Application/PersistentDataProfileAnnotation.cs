namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// An annotation of a logging profile; AnnotationIndex is its number in the profile
    /// annotation container.
    /// </summary>
    public class PersistentDataProfileAnnotation : PersistentDataAnnotation, IPersistentDataProfileAnnotation
    {
        private readonly int annotationIndex;

        internal PersistentDataProfileAnnotation(int annotationIndex, PersistentDataAnnotationType type, PersistentDataProfileAnnotationContainer container)
            : base(PersistentDataProfileAnnotationContainer.AnnotationName(annotationIndex), type, container)
        {
            this.annotationIndex = annotationIndex;
        }

        public int AnnotationIndex
        {
            get { return annotationIndex; }
        }
    }
}
