using GaltaVan.ComponentModel;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// How the root paths of a type are searched: the truncation mode, the depth used when paths
    /// are truncated, and whether static fields are preferred. A change raises PropertyChanged,
    /// which makes the owning browser retrieve its paths again.
    /// </summary>
    public class RootPathsSettings : ObservableBase
    {
        private RootPathTrunc rootPathTrunc;
        private int rootPathDepth;
        private bool prioritizeStaticFields;

        public RootPathTrunc RootPathTrunc
        {
            get { return this.rootPathTrunc; }
            set
            {
                if (this.rootPathTrunc != value)
                {
                    this.rootPathTrunc = value;
                    this.RaisePropertyChanged(nameof(this.RootPathTrunc));
                }
            }
        }

        public int RootPathDepth
        {
            get { return this.rootPathDepth; }
            set
            {
                if (this.rootPathDepth != value)
                {
                    this.rootPathDepth = value;
                    this.RaisePropertyChanged(nameof(this.RootPathDepth));
                }
            }
        }

        public bool PrioritizeStaticFields
        {
            get { return this.prioritizeStaticFields; }
            set
            {
                if (this.prioritizeStaticFields != value)
                {
                    this.prioritizeStaticFields = value;
                    this.RaisePropertyChanged(nameof(this.PrioritizeStaticFields));
                }
            }
        }
    }
}
