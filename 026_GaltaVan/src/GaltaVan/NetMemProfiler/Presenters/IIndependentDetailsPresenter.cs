using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Represents a <see cref="IDetailsPresenter"/> that doesn't have an <see cref="IDetailsPresenter.Owner"/>.
    /// </summary>
	interface IIndependentDetailsPresenter
	{
        /// <summary>
        /// Initializes a new owner for the <see cref="IDetailsPresenter"/>.
        /// </summary>
        /// <param name="newOwner">The new owner.</param>
		void InitPresenter(IProfilerMainPresenter newOwner);
	}
}
