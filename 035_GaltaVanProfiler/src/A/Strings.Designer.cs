using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace A
{
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    internal class Strings
    {
        private static ResourceManager resourceManager;
        private static CultureInfo resourceCulture;

        internal Strings()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                {
                    resourceManager = new ResourceManager("A.YGQ", typeof(Strings).Assembly);
                }

                return resourceManager;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string UnidentifiedRoot
        {
            get { return ResourceManager.GetString("UnidentifiedRoot", resourceCulture); }
        }

        internal static string UnknownAssemblyName
        {
            get { return ResourceManager.GetString("UnknownAssemblyName", resourceCulture); }
        }

        internal static string UnknownGCHandle
        {
            get { return ResourceManager.GetString("UnknownGCHandle", resourceCulture); }
        }

        internal static string UnknownModuleName
        {
            get { return ResourceManager.GetString("UnknownModuleName", resourceCulture); }
        }

        internal static string UnknownTypeName
        {
            get { return ResourceManager.GetString("UnknownTypeName", resourceCulture); }
        }
    }
}
