// Stand-in for DevExpress Data filtering helpers: where the display text of a filter's property names and values comes from.
namespace DevExpress.Data.Filtering.Helpers
{
    public interface IDisplayCriteriaGeneratorNamesSource
    {
        string GetDisplayPropertyName(OperandProperty property);
        string GetValueScreenText(OperandProperty property, object value);
    }
}
