/*
 * Holds the parameter names as constants, so code that looks parameters up by name can share one
 * spelling instead of repeating string literals. Each constant's value is the same as its own
 * name. A parameter can only be found this way if the model registers it under exactly that
 * string.
 */
namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Names of the model parameters that the user interface looks up by name.
    /// </summary>
    public static class Tags
    {
        public const string ModelMode = "ModelMode";
        public const string MultiUser = "MultiUser";
        public const string TemplateDirty = "TemplateDirty";
        public const string LocalDateTime = "LocalDateTime";
        public const string Notification = "Notification";
        public const string UILanguage = "UILanguage";
        public const string BatteryStatus = "BatteryStatus";
        public const string BatteryChargePercent = "BatteryChargePercent";
        public const string BatteryLifeTime = "BatteryLifeTime";
        public const string BatteryCalibrating = "BatteryCalibrating";
        public const string BAFunction = "BAFunction";
        public const string SITask = "SITask";
        public const string PrinterUsed = "PrinterUsed";
        public const string ManualNotification = "ManualNotification";
    }
}
