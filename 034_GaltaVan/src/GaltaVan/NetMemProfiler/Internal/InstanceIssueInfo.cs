/*
 * Plain data record that ties one type instance to its issue source, issue links and an untyped
 * tag.
 */
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;

namespace GaltaVan.NetMemProfiler.Internal;

internal struct InstanceIssueInfo
{
	internal TypeInstanceId InstanceId;

	internal CombinedIssueSource Source;

	internal IssueLink[] Links;

	internal object Tag;
}
