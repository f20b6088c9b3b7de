/*
 * Declares a presenter type whose only member is a public parameterless constructor with an empty
 * body; it holds no fields or state.
 */
using System.Windows.Markup;

using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;

using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Core;
using GaltaVan.NetMemProfiler.Core.UI;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Util;

namespace GaltaVan.NetMemProfiler.Presenters
{
    public class ProfilerApplicationPresenter
    {
        public ProfilerApplicationPresenter()
        {
        }
    }
}
