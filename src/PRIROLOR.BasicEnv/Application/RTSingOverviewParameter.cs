
/*
 * Overview parameters T20, T30 and EDT. NoOfValues is 3, which equals the count of members above
 * it.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum RTSingOverviewParameter { 
            T20 = 0, 
            T30, 
            EDT,
            NoOfValues
}
}
