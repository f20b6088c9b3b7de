/*
 * Abstract base for issue records: type instance, combined source, related links and an untyped
 * Tag object.
 */
namespace GaltaVan.Profiler.Memory.Analysis
{
    internal abstract class IssueData {

        internal GaltaVan.Profiler.Memory.TypeInstanceId TypeInstanceId;

        internal GaltaVan.Profiler.Memory.Analysis.CombinedIssueSource Source;

        internal GaltaVan.Profiler.Memory.Analysis.IssueLink[] Links;

        internal object Tag;
    }
}
