using System.Windows;

using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
}
