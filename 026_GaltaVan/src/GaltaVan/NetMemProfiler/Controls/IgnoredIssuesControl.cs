using System.Windows.Forms;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;

using GaltaVan.NetMemProfiler.Presenters;

using DevExpress.XtraLayout.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;

namespace GaltaVan.NetMemProfiler.Controls
{
}
