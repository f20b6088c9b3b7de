/*
 * Carries a filter criteria and a settable display text as one command argument; the constructor
 * keeps only the criteria.
 */
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;

namespace GaltaVan.NetMemProfiler.Mvvm
{
    public class CustomFilterCommandParameter
    {
        public CustomFilterCommandParameter(CriteriaOperator filter, IDisplayCriteriaGeneratorNamesSource namesSource)
        {
            Filter = filter;
        }

        public CriteriaOperator Filter { get; private set; }

        public string FilterText { get; set; }
    }
}
