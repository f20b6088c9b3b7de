/*
 * Real-time tree entry for one managed type, combining an instances tracker and a size tracker.
 * Both trackers are enabled or disabled together at construction. New data resets both trackers,
 * and each UpdateState call lets both refresh, marking the item dirty when either one reports a
 * change. The displayed name is the type's nested name from the supplied name provider.
 */
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.NetMemProfiler.UI
{
    internal sealed class TypeRealTimeItem : RealTimeTreeItem
    {
        private ManagedType managedType;
        private NameProvider nameProvider;
        private InstancesTracker instancesTracker;
        private SizeTracker sizeTracker;

        internal TypeRealTimeItem( ManagedType managedType, bool isExpanded, bool trackingEnabled, int level, NameProvider nameProvider )
            : base( isExpanded, level )
        {
            this.managedType = managedType;
            this.nameProvider = nameProvider;
            this.instancesTracker = new InstancesTracker( this );
            this.sizeTracker = new SizeTracker( this );
            this.instancesTracker.Enabled = trackingEnabled;
            this.sizeTracker.Enabled = trackingEnabled;
        }

        public ManagedType ManagedType
        {
            get
            {
                return managedType;
            }
        }

        public override string Name
        {
            get
            {
                return nameProvider.GetNestedName( managedType );
            }
        }

        public bool HasSizeData
        {
            get
            {
                return sizeTracker.HasData;
            }
        }

        public bool HasInstanceData
        {
            get
            {
                return instancesTracker.HasData;
            }
        }

        protected override void OnDataChanged()
        {
            // Whenever the item's data changes, both trackers start over.
            instancesTracker.Reset();
            sizeTracker.Reset();
        }

        protected override void UpdateState()
        {
            // Both updates run on every call, even when the first one has already marked the item
            // dirty.
            if( instancesTracker.Update() )
                MarkDirty();
            if( sizeTracker.Update() )
                MarkDirty();
        }
    }
}
