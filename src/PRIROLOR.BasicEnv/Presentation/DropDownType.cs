

/*
 * Kinds of content a drop-down item can show: text, image, or both.
 */
namespace PRIROLOR.BasicEnv.Presentation
{
    public enum DropDownType
    {
        TextOnly,
        ImageOnly,
        TextAndImage
    }

}
