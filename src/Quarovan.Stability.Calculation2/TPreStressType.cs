/*
 * Names three prestress types, with their integer values fixed explicitly as 0, 1 and 2.
 */
namespace Quarovan.Stability.Calculation2
{
    public enum TPreStressType
    {
        psPop = 0,
        psPreConStress = 1,
        psOcr = 2
    }
}
