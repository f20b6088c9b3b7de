/*
 * Details presenter that selects type instances by call stack and depth, by an ID collection or by
 * predicate, raises an event on selection changes and returns the selection asynchronously.
 */
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using System;
using System.Collections.Generic;

using System.Threading.Tasks;


namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Represents an entity presenter for a browser for types instances
    /// </summary>
    public interface ITypeInstancesPresenter : IDetailsPresenter
    {
        void SelectCallStackInstances(ConstructedCallStack callStack, int stackDepth);

		void SelectInstances(ICollection<TypeInstanceId> instances);

        void SelectInstances(Predicate<TypeInstance> instancePredicate);

        Task<TypeInstanceId[]> GetSelectedInstancesAsync();

        event EventHandler SelectedInstancesChanged;
    }
}
