/*
 * Silverlight start modes, ApplicationPackage 0 to IIS 5, matching the serialized form.
 */
namespace GaltaVan.Profiler
{
    public enum SilverlightStartType
    {
        ApplicationPackage,

        OutOfBrowserApplicationPackage,

        WebDevServer,

        RequestUrl,

        IISExpress,

        IIS
    }
}
