using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public interface IComparedCallStackBrowser : ISortableProfilerBrowser<ComparedInstanceSetCallStack>, IDetailsPresenter
    {
        /// <summary>
        /// Declared alongside the settable StackDepth below.
        /// </summary>
        event System.EventHandler StackDepthChanged;

        /// <summary>
        /// Takes a plain call stack and returns its compared counterpart.
        /// </summary>
        ComparedInstanceSetCallStack FindComparedCallStack(ConstructedCallStack callStack);

        /// <summary>
        /// The number of methods to show per call stack. A value of 0 indicates that
        /// all method calls should be used.
        /// </summary>
        int StackDepth { get; set; }

        /// <summary>
        /// Gets the current function visibility level; either show all functions or only
        /// public and protected functions.
        /// </summary>
        FunctionVisibilityLevel FunctionVisibilityLevel { get; }    
    }
}
