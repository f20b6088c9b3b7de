using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler.Controls
{
    using GaltaVan.Profiler;
    using GaltaVan.Profiler.Memory;
    using GaltaVan.NetMemProfiler.Presenters;
}
