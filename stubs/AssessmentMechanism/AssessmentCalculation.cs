// Stand-in for the maker's Quarovan.AssessmentMechanism host framework: what it hands a plug-in calculation
// for a dike location and what it gets back.
using System.Collections.Generic;
using Quarovan.Standard.Logging;

namespace Quarovan.AssessmentMechanism
{
    public class DikeLocation
    {
        public double AssessmentLevel { get; set; } = double.NaN;
    }

    public class DikeLocationInfo
    {
        public DikeLocation DikeLocation { get; set; } = new DikeLocation();
    }

    public class AssessmentCalculationResult
    {
        public double FactorOfSafety { get; set; }

        public double ZValue { get; set; }

        public bool Calculated { get; set; }

        public bool Approved { get; set; }

        public List<LogMessage> Messages { get; } = new List<LogMessage>();
    }

    public abstract class AssessmentCalculation
    {
        public abstract AssessmentCalculationResult Execute(DikeLocationInfo dikeLocationInfo);
    }
}
