using System.Windows.Forms;

using GaltaVan.ComponentModel;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler
{
    using GaltaVan.Diagnostics;
    using GaltaVan.NetMemProfiler.Controls;
    using GaltaVan.NetMemProfiler.Licensing;
    using GaltaVan.UI;
    using System.Windows;
    using GaltaVan.NetMemProfiler.Guides;
}
