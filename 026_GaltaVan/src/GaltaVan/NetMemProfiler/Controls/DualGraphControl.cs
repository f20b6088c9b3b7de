using System.Windows;
using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler.Controls
{
    using Design;
    using global::GaltaVan.NetMemProfiler.Visualization;
    using UI;
}
