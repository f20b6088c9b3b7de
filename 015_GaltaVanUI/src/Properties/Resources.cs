using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace GaltaVan.UI.Properties
{
    /// <summary>
    /// Strongly typed access to the GaltaVan.UI string and image resources.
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

        internal static System.Drawing.Bitmap msg_info { get { return (System.Drawing.Bitmap)ResourceManager.GetObject("msg_info", resourceCulture); } }

        internal static System.Drawing.Bitmap msg_warning { get { return (System.Drawing.Bitmap)ResourceManager.GetObject("msg_warning", resourceCulture); } }

        internal static System.Drawing.Bitmap msg_critical { get { return (System.Drawing.Bitmap)ResourceManager.GetObject("msg_critical", resourceCulture); } }

        internal static System.Drawing.Bitmap dnarrow { get { return (System.Drawing.Bitmap)ResourceManager.GetObject("dnarrow", resourceCulture); } }

        internal static System.Drawing.Bitmap uparrow { get { return (System.Drawing.Bitmap)ResourceManager.GetObject("uparrow", resourceCulture); } }
    }
}
