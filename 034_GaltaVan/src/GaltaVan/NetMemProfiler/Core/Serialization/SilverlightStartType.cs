using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Threading;

using System.Xml.Serialization;
using System.ComponentModel.Composition;


namespace GaltaVan.NetMemProfiler.Core.Serialization
{
    /// <summary>
    /// Specifies how a Silverlight application is loaded.
    /// </summary>
	public enum SilverlightStartType
	{
        /// <summary>
        /// An application package, such as the application .xap file.
        /// </summary>
		ApplicationPackage,

        /// <summary>
        /// An out-of-browser application package, such as the application .xap file.
        /// </summary>
        OutOfBrowserApplicationPackage,

        /// <summary>
        /// Hosts the application on a web server automatically using a lightweight Visual Studio-based 
        /// web server.
        /// </summary>
        WebDevServer,

        /// <summary>
        /// Requests the URL from a browser.
        /// </summary>
        RequestUrl, 

        /// <summary>
        /// Hosts the application on IIS Express.
        /// </summary>
        IISExpress,

        /// <summary>
        /// Hosts the application on an IIS-hosted website.
        /// </summary>
        IIS
	}
}
