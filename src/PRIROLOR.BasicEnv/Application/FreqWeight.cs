/*
 * FreqWeight numbers A, C, Z and B as 0 to 3, with NoOfFreqWeights = 4 as their count;
 * NoFreqWeight (-1) and Input (5) lie outside that range. CalculationOperator skips from 8 to 11.
 */
namespace PRIROLOR.BasicEnv.Application
{ 
    public enum FreqWeight
    {
        NoFreqWeight = -1,
        A = 0,
        C = 1,
        Z = 2,
        B = 3,
        NoOfFreqWeights = 4,
        Input = 5
    }

    public enum CalculationOperator
    {
        None = 0,
        AddArithmetic = 1,
        AddEnergetic = 2,
        SubtractArithmetic = 3,
        SubtractEnergetic = 4,
        AverageArithmetic = 5,
        AverageEnergetic = 6,
        BackgroundCorrection = 7,
        PostWeight = 8,
        ConstantSubtract = 11
    }
}


/* end of file */
