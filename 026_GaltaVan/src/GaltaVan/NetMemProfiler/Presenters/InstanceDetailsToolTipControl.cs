using System.Windows.Forms;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Presenters;

using GaltaVan.UI;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;

using DevExpress.XtraEditors;
using DevExpress.XtraBars;
using DevExpress.Utils;
using DevExpress.XtraTab;

namespace GaltaVan.NetMemProfiler.Presenters
{
}
