using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace GaltaVan.UI.Properties
{
    /// <summary>
    /// Strongly typed access to the GaltaVan.UI string resources.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("GaltaVan.UI.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string NoMenuItemsItem { get { return ResourceManager.GetString("NoMenuItemsItem", resourceCulture); } }
    }
}
