namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// The template type names the commands switch on (the TemplateModelTemplateTypeName of the
    /// template models).
    /// </summary>
    public static class ModelManager
    {
        public const string BA = "BA";
        public const string DUAL_CHBA = "DUALCHBA";
        public const string RT = "RT";
        public const string SI = "SI";
    }
}
