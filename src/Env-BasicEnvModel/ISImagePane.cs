namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// The image pane of a sound intensity surface; Index numbers the four edges of a selection
    /// rectangle as stored in the selection arrays.
    /// </summary>
    public static class ISImagePane
    {
        public enum Index
        {
            ImageIndexLeft = 0,
            ImageIndexTop = 1,
            ImageIndexRight = 2,
            ImageIndexBottom = 3
        }
    }
}
