/*
 * Builds a root scope from an existing Scope by copying its axes, line, marker and value markers,
 * then creates child Scopes that are given this root.
 */
namespace App.Scopes
{
    public class RootScope : ScopeBase
    {
        internal RootScope(Scope original)
            : base(original)
        {
            this.xAxis = (ScopeHandle)(object)original.XAxis().Clone();
            this.yAxis = (ScopeHandle)(object)original.YAxis().Clone();
            this.line = original.Line();
            this.marker = original.Marker;
            valueMarkers = (ScopeOptions)original.ValueMarkers.Clone();
        }

        public override ScopeResult CreateChildScope(ScopeArgs source)
        {
            // Each child is built from the caller's arguments plus this root.
            Scope newData = new Scope(source, this);
            return newData;
        }
    }
}
