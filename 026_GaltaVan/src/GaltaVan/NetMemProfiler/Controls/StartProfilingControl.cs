using System.Windows.Forms;

using DevExpress.XtraEditors;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;
using GaltaVan.NetMemProfiler.Guides;
using System.Windows;

namespace GaltaVan.NetMemProfiler.Controls
{
    using GaltaVan.NetMemProfiler.Forms;
}
