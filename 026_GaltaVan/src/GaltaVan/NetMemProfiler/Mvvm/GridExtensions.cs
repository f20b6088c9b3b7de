using System.Windows;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Core.DataProcessingCore;
using DevExpress.Xpf.Grid;

namespace GaltaVan.NetMemProfiler.Mvvm
{
}
