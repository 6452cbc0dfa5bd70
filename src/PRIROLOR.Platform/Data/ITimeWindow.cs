using PRIROLOR.Platform.Utility;

namespace PRIROLOR.Platform.Data
{
}
