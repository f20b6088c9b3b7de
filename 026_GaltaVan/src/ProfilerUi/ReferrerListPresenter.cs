/*
 * Builds a newline-separated list of root referrer descriptions up to a cap. AppendRefDesc is
 * called once per referrer with a shared counter. It appends descriptions while the count is below
 * maxDescriptionCount, appends one "(...)" marker when the count reaches it, and after that only
 * increments.
 */
using System.Text;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Graph;
using GaltaVan.Metadata.Managed;

using GaltaVan.Presenters;

namespace ProfilerUi
{
    public partial class ReferrerListPresenter : FormatterBase
    {
        internal ReferrerListPresenter(
            GraphViewBase<TypeInstanceId> parent,
            CollectionPresenterSettings settings)
            : base(parent, settings)
        {
        }

        internal CollectionPresenterSettings ReferrerSettings
        {
            get { return (CollectionPresenterSettings)ViewSettings; }
        }

        internal GraphViewBase<TypeInstanceId> ProfilerContext
        {
            get { return (GraphViewBase<TypeInstanceId>)base.Parent; }
        }

        /// <summary>
        /// If count starts at 0 and the cap is 3, calls one to three append descriptions, call four
        /// appends the marker, and later calls add nothing. Count ends equal to the number of
        /// referrers seen.
        /// </summary>
        void AppendRefDesc(RootReferrer referrer, StringBuilder str, ref int count)
        {
            if (count < maxDescriptionCount)
            {
                string description = InstanceRootGraphView.DescribeRootReferrer(referrer, DisplayStyles.Default, ((BrowserBase)ProfilerContext).NameProvider);
                // The separator goes before every description except when the builder is still
                // empty.
                if (str.Length > 0)
                    str.Append("\r\n");
                str.Append(description);
            }
            else if (count == maxDescriptionCount)
            {
                str.Append("\r\n(...)");
            }

            count++;
        }
    }
}
