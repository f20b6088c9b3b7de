/*
 * Predicate for ShowRootPathInstances: an instance matches when the path info V is set and
 * contains its id; a null V matches nothing.
 */
using GaltaVan.Profiler.Memory;
namespace ProfilerUi
{
    internal sealed partial class TypeInstancesPresenter
    {
        private sealed partial class RootPathMatcher
        {
            internal RootPathMatcher(TypeRootPathInfo rootPathInfo)
            {
                V = rootPathInfo;
            }

            internal bool MatchesRootPath(TypeInstance instance)
            {
                return V != null && V.Contains(instance.InstanceId);
            }
        }
    }
}
