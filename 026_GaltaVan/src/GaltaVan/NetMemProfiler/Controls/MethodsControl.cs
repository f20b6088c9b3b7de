using System.Windows.Forms;

using GaltaVan.Profiler.Memory.Presenters;
using GaltaVan.Profiler;

using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Metadata;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.UI;
using DevExpress.XtraBars;

namespace GaltaVan.NetMemProfiler.Controls
{
}
