/*
 * Declares an internal contract that groups eight read-only sub-views over memory data: types,
 * type details, an instance list keyed by TypeInstanceId, a node list, instance details, call
 * stacks, fields and references. SnapshotViewOptions carries four independent show flags that all
 * default to false, as any struct field does.
 */
using GaltaVan.Profiler.Memory;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.Views
{
    internal interface ISnapshotViews : IBaseMemoryDataView
    {
        ITypesView TypesView
        {
            get;
        }

        ITypeDetailsView TypeDetailsView
        {
            get;
        }

        IItemListView<TypeInstanceId> InstancesView
        {
            get;
        }

        INodeListView NodeListView
        {
            get;
        }

        IInstanceDetailsView InstanceDetailsView
        {
            get;
        }

        ICallStackView CallStackView
        {
            get;
        }

        IFieldsView FieldsView
        {
            get;
        }

        IReferencesView ReferencesView
        {
            get;
        }
    }

    public struct SnapshotViewOptions
    {
        public bool ShowTypes;
        public bool ShowInstances;
        public bool ShowNodes;
        public bool ShowCallStacks;
    }
}
