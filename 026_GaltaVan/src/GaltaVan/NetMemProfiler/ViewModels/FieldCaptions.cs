/*
 * Holds the column captions and numeric format strings for the memory profiler's allocation views,
 * and rewrites them together when the display mode changes. Each caption is a FieldCaption object
 * that is created once and kept for the object's lifetime; UpdateCaptions only reassigns each
 * one's Text. Three flags pick the wording: whether resources are listed alongside types, whether
 * values are rates per second, and whether the generation columns show utilization percentages.
 * The constructor applies the all-false mode, so every caption has text before any caller reads
 * it.
 */
using GaltaVan.ComponentModel;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public sealed class FieldCaptions : ObservableBase
    {
        /// <summary>
        /// Remembers the last showUtilPercent passed to UpdateCaptions, and ShowUtilPercent reads
        /// it back; it is false until a call passes true.
        /// </summary>
        private bool showUtilPercent;

        /// <summary>
        /// These instances are never replaced, only their Text changes, so a caller can keep a
        /// reference across mode changes.
        /// </summary>
        private readonly FieldCaption assemblyOrModule = new FieldCaption(null);

        private readonly FieldCaption namespaceOrSystem = new FieldCaption(null);

        private readonly FieldCaption typeOrResource = new FieldCaption(null);

        private readonly FieldCaption typeOrResourceName = new FieldCaption(null);

        private readonly FieldCaption typeOrResourceInfo = new FieldCaption(null);

        private readonly FieldCaption methodName = new FieldCaption(null);

        private readonly FieldCaption allocatedInstancesCount = new FieldCaption(null);

        private readonly FieldCaption associatedAllocatedInstancesCount = new FieldCaption(null);

        private readonly FieldCaption allocatedBytesCount = new FieldCaption(null);

        private readonly FieldCaption allocsAndBytes = new FieldCaption(null);

        private readonly FieldCaption allocsFormat = new FieldCaption(null);

        private readonly FieldCaption bytesFormat = new FieldCaption(null);

        private readonly FieldCaption associatedAllocatedBytesCount = new FieldCaption(null);

        private readonly FieldCaption genAllocsCount = new FieldCaption(null);

        private readonly FieldCaption gen0AllocsCount = new FieldCaption(null);

        private readonly FieldCaption gen1AllocsCount = new FieldCaption(null);

        private readonly FieldCaption gen2AllocsCount = new FieldCaption(null);

        private readonly FieldCaption largeAllocsCount = new FieldCaption(null);

        private readonly FieldCaption genAllocsFormat = new FieldCaption(null);

        /// <summary>
        /// Runs the default mode: plain names such as "Assembly", absolute counts, and "N0"
        /// formats.
        /// </summary>
        public FieldCaptions()
        {
            UpdateCaptions(false, false, false);
        }

        public FieldCaption AssemblyOrModule
        {
            get { return assemblyOrModule; }
        }

        public FieldCaption NamespaceOrSystem
        {
            get { return namespaceOrSystem; }
        }

        public FieldCaption TypeOrResource
        {
            get { return typeOrResource; }
        }

        public FieldCaption TypeOrResourceName
        {
            get { return typeOrResourceName; }
        }

        public FieldCaption TypeOrResourceInfo
        {
            get { return typeOrResourceInfo; }
        }

        public FieldCaption MethodName
        {
            get { return methodName; }
        }

        public FieldCaption AllocatedInstancesCount
        {
            get { return allocatedInstancesCount; }
        }

        public FieldCaption AssociatedAllocatedInstancesCount
        {
            get { return associatedAllocatedInstancesCount; }
        }

        public FieldCaption AllocatedBytesCount
        {
            get { return allocatedBytesCount; }
        }

        public FieldCaption AllocsAndBytes
        {
            get { return allocsAndBytes; }
        }

        public FieldCaption AllocsFormat
        {
            get { return allocsFormat; }
        }

        public FieldCaption BytesFormat
        {
            get { return bytesFormat; }
        }

        public FieldCaption AssociatedAllocatedBytesCount
        {
            get { return associatedAllocatedBytesCount; }
        }

        public FieldCaption GenAllocsCount
        {
            get { return genAllocsCount; }
        }

        public FieldCaption Gen0AllocsCount
        {
            get { return gen0AllocsCount; }
        }

        public FieldCaption Gen1AllocsCount
        {
            get { return gen1AllocsCount; }
        }

        public FieldCaption Gen2AllocsCount
        {
            get { return gen2AllocsCount; }
        }

        public FieldCaption LargeAllocsCount
        {
            get { return largeAllocsCount; }
        }

        public FieldCaption GenAllocsFormat
        {
            get { return genAllocsFormat; }
        }

        /// <summary>
        /// Read-only here; UpdateCaptions is the only thing that changes it.
        /// </summary>
        public bool ShowUtilPercent
        {
            get { return showUtilPercent; }
        }

        /// <summary>
        /// Every caption is rewritten on each call, so the result depends only on the three
        /// arguments and not on earlier calls.
        /// </summary>
        public void UpdateCaptions(bool showPerSec, bool showUtilPercent, bool resourcesIncluded)
        {
            AssemblyOrModule.Text = resourcesIncluded ? "Assembly/Module" : "Assembly";
            NamespaceOrSystem.Text = resourcesIncluded ? "Namespace/System" : "Namespace";
            TypeOrResource.Text = resourcesIncluded ? "Type/Resource" : "Type";
            TypeOrResourceName.Text = resourcesIncluded ? "Name/Resource" : "Name";
            TypeOrResourceInfo.Text = resourcesIncluded ? "Type/Resource info" : "Type info";

            MethodName.Text = resourcesIncluded ? "Method/Function" : "Method";

            // The chained assignment gives both captions the same string, so the direct and
            // associated columns always match.
            AllocatedInstancesCount.Text = AssociatedAllocatedInstancesCount.Text =
                showPerSec ? "Allocs/sec" : "Allocs";

            AllocsAndBytes.Text = showPerSec ? "Allocs/sec, Bytes/sec" : "Allocs, Bytes";

            AllocatedBytesCount.Text = AssociatedAllocatedBytesCount.Text =
                showPerSec ? "Bytes/sec" : "Bytes";

            // These are standard .NET numeric format strings: "N0" has no decimals and "N2" or
            // "N1" keep two or one, with culture-dependent group separators. For example, 1234.56
            // formats as 1,235 with N0 and as 1,234.56 with N2; per-second rates are fractional,
            // so only they keep decimals.
            AllocsFormat.Text = showPerSec ? "N2" : "N0";
            BytesFormat.Text = showPerSec ? "N1" : "N0";

            // The generation captions mention per-second only when utilization percent is off. For
            // example, showPerSec=true with showUtilPercent=true gives "Allocs in heap", and
            // showPerSec=true with showUtilPercent=false gives "Allocs/sec in heap".
            GenAllocsCount.Text = (showPerSec && !showUtilPercent) ? "Allocs/sec in heap" : "Allocs in heap";
            Gen0AllocsCount.Text = (showPerSec && !showUtilPercent) ? "Allocs/sec in gen #0" : "Allocs in gen #0";
            Gen1AllocsCount.Text = (showPerSec && !showUtilPercent) ? "Allocs/sec in gen #1" : "Allocs in gen #1";
            Gen2AllocsCount.Text = (showPerSec && !showUtilPercent) ? "Allocs/sec in gen #2" : "Allocs in gen #2";
            LargeAllocsCount.Text =
                (showPerSec && !showUtilPercent) ? "Allocs/sec in large heap" : "Allocs in large heap";

            // Percent mode takes priority over per-second mode. "P1" multiplies by 100 and keeps
            // one decimal, so 0.123 shows as about 12.3 percent; otherwise the choice between N2
            // and N0 matches AllocsFormat.
            genAllocsFormat.Text = showUtilPercent ? "P1" : (showPerSec ? "N2" : "N0");

            // "this." is needed because the parameter has the same name as the field.
            this.showUtilPercent = showUtilPercent;
        }
    }
}
