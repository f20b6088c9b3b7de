using System.Windows;
using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler.Controls
{
    using global::GaltaVan.NetMemProfiler.Visualization;
    using UI;
}
