using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler
{
    using GaltaVan.Rendering.Forms;

    using GaltaVan.UI;
}
