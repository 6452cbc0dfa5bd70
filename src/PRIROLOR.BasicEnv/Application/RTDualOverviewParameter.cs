
/*
 * Overview parameters numbered 0 to 3. NoOfValues is 4, which equals the count of members above
 * it.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum RTDualOverviewParameter { 
            T20 = 0, 
            T20Ch2, 
            T30,
            T30Ch2,
            NoOfValues
}
}
