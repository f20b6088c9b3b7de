using System.Windows.Forms;

using DevExpress.XtraLayout;

namespace GaltaVan.NetMemProfiler.Controls
{
    using Visualization;
    using GaltaVan.NetMemProfiler.Presenters;
}
