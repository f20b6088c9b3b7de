/*
 * Persists the instance graph view options through the profiler settings provider. Each stored
 * property reads and writes through Get and Set under its own name. InitCore registers defaults
 * for all seven of them: the listed GraphElementType flags, level 2, ReduceGraph on, OldCollapse
 * and FitContents off, field names shown in the node, and syncing with other views on. Enum values
 * are stored as int, and the getters unbox as int before converting. IncludedRoots is the
 * exception: it lives only in a field and raises its own change notification.
 */
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.NetMemProfiler.Presenters;
using System;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public class InstanceGraphSettings : PreferencesBase
    {
        private InstanceGraphRoots includedRoots = InstanceGraphRoots.All;

        public InstanceGraphSettings(
            ProfilerSettingsProvider settingsProvider)
            : base(settingsProvider)
        {
        }
        public bool FitContents
        {
            get { return (bool)Get(nameof(FitContents)); }
            set { Set(nameof(FitContents), value); }
        }

        public GraphFieldNames IncludeFieldNames
        {
            get { return (GraphFieldNames)(int)Get(nameof(IncludeFieldNames)); }
            set
            {
                // Only the three listed values are accepted. Any other value throws
                // ArgumentOutOfRangeException before anything is stored.
                switch (value)
                {
                    case GraphFieldNames.None:
                    case GraphFieldNames.InNode:
                    case GraphFieldNames.AtEdge:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value));
                }

                Set(nameof(IncludeFieldNames), (int)value);
            }
        }

        public GraphElementType IncludeGraphContents
        {
            // Uses the same key as nameof would. The stored int is unboxed as int, because
            // unboxing a boxed int straight to short throws, and is then narrowed to short, which
            // keeps only the low 16 bits; for example, 0x10001 reads back as 1.
            get { return (GraphElementType)(short)(int)Get("IncludeGraphContents"); }
            // Unlike IncludeFieldNames, any value is stored without a check.
            set { Set("IncludeGraphContents", (int)value); }
        }

        public int IncludeLevel
        {
            get { return (int)Get(nameof(IncludeLevel)); }
            set { Set(nameof(IncludeLevel), value); }
        }

        public bool ReduceGraph
        {
            get { return (bool)Get(nameof(ReduceGraph)); }
            set { Set(nameof(ReduceGraph), value); }
        }

        public bool OldCollapse
        {
            get { return (bool)Get(nameof(OldCollapse)); }
            set { Set(nameof(OldCollapse), value); }
        }

        public bool SyncWithOtherViews
        {
            get { return (bool)Get(nameof(SyncWithOtherViews)); }
            set { Set(nameof(SyncWithOtherViews), value); }
        }

        public InstanceGraphRoots IncludedRoots
        {
            get { return includedRoots; }
            set
            {
                // Notification is raised only on a real change, so assigning the current value is
                // silent.
                if (includedRoots != value)
                {
                    includedRoots = value;
                    RaisePropertyChanged(nameof(IncludedRoots));
                }
            }
        }

        protected override void InitCore(ProfilerSettingsProvider settingsProvider)
        {
            // The IncludeGraphContents default is the flags combined with OR and stored as int,
            // matching how its getter unboxes.
            settingsProvider.InitSettings(
                  new ProfilerSettingsProvider.SettingsEntry(nameof(IncludeGraphContents),
                        (int)(GraphElementType.AnyRootPath | GraphElementType.HotPath | GraphElementType.Rooted | GraphElementType.Origin |
                              GraphElementType.Held | GraphElementType.Reachable | GraphElementType.Referrer | GraphElementType.RootReferrer |
                              GraphElementType.Weak | GraphElementType.Finalizer | GraphElementType.ResourceInstance)),
                  new ProfilerSettingsProvider.SettingsEntry(nameof(IncludeLevel), 2),
                  new ProfilerSettingsProvider.SettingsEntry(nameof(ReduceGraph), true),
                  new ProfilerSettingsProvider.SettingsEntry(nameof(OldCollapse), false),
                  new ProfilerSettingsProvider.SettingsEntry(nameof(FitContents), false),
                  new ProfilerSettingsProvider.SettingsEntry(nameof(IncludeFieldNames), (int)GraphFieldNames.InNode),
                  new ProfilerSettingsProvider.SettingsEntry(nameof(SyncWithOtherViews), true));
        }
    }
}
