using System.Windows.Forms;

using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Memory.Presenters;

using DevExpress.XtraLayout.Utils;

namespace GaltaVan.NetMemProfiler.Controls
{
}
