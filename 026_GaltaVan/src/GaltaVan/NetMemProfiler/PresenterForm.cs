using System.Windows.Forms;

namespace GaltaVan.NetMemProfiler
{

    using GaltaVan.UI;
}
