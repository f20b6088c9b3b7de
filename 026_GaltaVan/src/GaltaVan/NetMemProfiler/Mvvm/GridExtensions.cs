using System.Windows;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Grid;

namespace GaltaVan.NetMemProfiler.Mvvm
{
}
