namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Enumeration describing the different blend modes.
    /// </summary>
    public enum BlendMode
    {
        /// <summary> No dial and source based blend </summary>
        None = 0, 
        /// <summary> Dial and source based blend low </summary>
        Low = 1,  
        /// <summary> Dial and source based blend medium </summary>
        Medium = 2, 
        /// <summary> Dial and source based blend high </summary>
        High = 3,  
        /// <summary> Dial and source based blend full </summary>
        Full = 4   
    }
}
