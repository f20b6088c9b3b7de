using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Presenters;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.NetMemProfiler.Controls
{
}
