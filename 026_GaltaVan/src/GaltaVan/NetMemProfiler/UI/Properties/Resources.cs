using System.ComponentModel;
using System.Resources;

namespace GaltaVan.NetMemProfiler.UI.Properties
{
    /// <summary>
    /// Strongly typed access to the GaltaVan.NetMemProfiler.UI string resources; the display
    /// metadata of the graph enums reads its texts from here by key.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("GaltaVan.NetMemProfiler.UI.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }
    }
}
