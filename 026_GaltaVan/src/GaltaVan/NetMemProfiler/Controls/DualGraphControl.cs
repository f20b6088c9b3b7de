using System.Windows;
using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler.Controls
{
    using Design;
    using global::GaltaVan.NetMemProfiler.Visualization;
    using GaltaVan.Rendering;
    using GaltaVan.Rendering.Commands;
    using GaltaVan.Rendering.Forms;
    using GaltaVan.Rendering.Forms.Visualization;
    using GaltaVan.Rendering.Presenters;
    using GaltaVan.Rendering.Services.Visualization;
    using GaltaVan.Rendering.Visualization;
    using UI;
}
