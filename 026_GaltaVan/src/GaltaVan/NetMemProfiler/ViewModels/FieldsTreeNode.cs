namespace GaltaVan.NetMemProfiler.ViewModels
{
    /// <summary>
    /// A node of a fields tree, as handed out by an IFieldsNodeProvider and passed to the add
    /// field command of the instance details tooltip.
    /// </summary>
    public class FieldsTreeNode
    {
    }
}
