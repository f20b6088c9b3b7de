using System.Windows.Markup;

using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;

using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Core;
using GaltaVan.NetMemProfiler.Core.UI;
using GaltaVan.Presenters;
using GaltaVan.Profiler.Controls;
using GaltaVan.Profiler.Controls.ExtResources;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.AccessServices;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Memory.Analysis.Exclusion;
using GaltaVan.Profiler.Memory.Collector;
using GaltaVan.Profiler.Presenters;
using GaltaVan.Profiler.UI;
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
