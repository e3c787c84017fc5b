namespace Quarovan.Stability.Calculation2
{
    public struct PolyPoint
    {
        public double X;
        public double Y;
    }

    public enum TPreStressType
    {
        psPop = 0,
        psPreConStress = 1,
        psOcr = 2
    }
}
