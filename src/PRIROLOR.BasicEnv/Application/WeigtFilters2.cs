/*
 * Two IWeigtFilters implementations, each holding three uint values in an instance array.
 * WeigtFilt(i) returns them unchanged as uint, with no int cast, and Length() is 3.
 */
namespace PRIROLOR.BasicEnv.Application
{
    class WeigtFilt_A : IWeigtFilters
    {
        uint[] weigtFilters = {   117432, 772361, 1536252, };

        public int Length() { return weigtFilters.Length; }
        /// <summary>
        /// An index outside 0..2 throws IndexOutOfRangeException.
        /// </summary>
        public uint WeigtFilt(int i) { return weigtFilters[i]; }
    }

    class WeigtFilt_B : IWeigtFilters
    {
        uint[] weigtFilters = {   172250, 824, 16804,  };
     
        public int Length() { return weigtFilters.Length; }
        public uint WeigtFilt(int i) { return weigtFilters[i]; }
    }
}
