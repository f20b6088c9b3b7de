/*
 * Type predicate for grouped FilterByIds; membership is delegated to I.
 */
using GaltaVan.Metadata.Managed;

namespace ProfilerUi
{
	internal sealed partial class TypeInstancesPresenter
    {
		private sealed partial class ManagedTypeFilter
		{
            internal ManagedTypeFilter()
			{
			}

			public bool Contains(ManagedType managedType)
			{
				return this.I.Contains(managedType);
			}
		}
    }
}
