// Stand-in for the maker's Quarovan.Geotechnics library: the degree of consolidation (%) of each layer under
// each consolidator (a load); an entry starts at 0 % and is set through the entry.
using System;
using System.Collections.Generic;
using Quarovan.Geotechnics.Soils;

namespace Quarovan.Geotechnics.Consolidation
{
    public class ConsolidationValue
    {
        public double Value { get; set; }
    }

    public class DegreeofConsolidationMatrix
    {
        private readonly Dictionary<Tuple<object, SoilLayer2D>, ConsolidationValue> values = new Dictionary<Tuple<object, SoilLayer2D>, ConsolidationValue>();

        public List<object> Consolidators { get; } = new List<object>();

        public ConsolidationValue GetConsolidationValue(object consolidator, SoilLayer2D consolidatedLayer)
        {
            var key = Tuple.Create(consolidator, consolidatedLayer);
            if (!values.ContainsKey(key))
            {
                values[key] = new ConsolidationValue();
            }
            return values[key];
        }
    }
}
