using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout.Utils;

using GaltaVan.Profiler.Memory;

using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.Controls
{    
}
