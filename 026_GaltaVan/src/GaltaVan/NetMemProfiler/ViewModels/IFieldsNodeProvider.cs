/*
 * Supplies the list of FieldsTreeNode items on request.
 */
using System.Collections.Generic;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public interface IFieldsNodeProvider
    {
        IList<FieldsTreeNode> GetFields();
    }
}
