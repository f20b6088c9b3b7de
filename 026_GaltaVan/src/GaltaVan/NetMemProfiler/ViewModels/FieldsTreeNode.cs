namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// A node of a fields tree, as handed out by an IFieldsNodeProvider and passed to the add
    /// field command of the instance details tooltip: a field and its formatted value.
    /// </summary>
    public class FieldsTreeNode
    {
        public FieldsTreeNode(GaltaVan.Profiler.Memory.RetrievedFieldData field, string value)
        {
            this.Field = field;
            this.Value = value;
        }

        public GaltaVan.Profiler.Memory.RetrievedFieldData Field { get; }

        public string Name => this.Field.Field.Name;

        public string Value { get; }
    }
}
