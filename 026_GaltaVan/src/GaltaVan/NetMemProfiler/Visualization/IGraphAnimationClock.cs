/*
 * Animation clock that reports progress changes and completion and has a nullable current
 * progress.
 */
using System;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public interface IGraphAnimationClock
    {
        event EventHandler Completed;
        event EventHandler ProgressChanged;

        Nullable<double> CurrentProgress { get; }
    }
}
