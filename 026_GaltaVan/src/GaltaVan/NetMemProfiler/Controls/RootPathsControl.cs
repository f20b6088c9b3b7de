using DevExpress.XtraBars;

using GaltaVan.NetMemProfiler.Presenters;

using GaltaVan.Profiler.Memory;
using GaltaVan.Metadata.Managed;

namespace GaltaVan.NetMemProfiler.Controls
{
}
