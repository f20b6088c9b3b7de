using GaltaVan.Profiler;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.NetMemProfiler.Guides;

namespace GaltaVan.NetMemProfiler.Presenters
{
}
