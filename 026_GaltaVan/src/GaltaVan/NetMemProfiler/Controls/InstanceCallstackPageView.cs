using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler.Controls
{
    using Visualization;
    using GaltaVan.NetMemProfiler.Presenters;

}
