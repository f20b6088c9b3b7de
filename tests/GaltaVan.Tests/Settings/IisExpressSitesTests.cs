using System.IO;
using Xunit;

namespace GaltaVan.Tests.Settings
{
    /// <summary>
    /// The IIS Express sites that the ASP.NET page offers, read from an applicationhost.config.
    /// </summary>
    public class IisExpressSitesTests
    {
        [Fact]
        public void SitesAreReadWithTheirBaseUrlsAndUnboundSitesAreLeftOut()
        {
            // A fixed name in the temp folder; each run overwrites it.
            string path = Path.Combine(Path.GetTempPath(), "aspwizard-applicationhost.config");
            File.WriteAllText(path,
                "<configuration><system.applicationHost><sites>" +
                "<site name=\"Shop\"><application path=\"/\" /><application path=\"admin\" />" +
                "<bindings><binding protocol=\"http\" bindingInformation=\"*:8080:localhost\" />" +
                "<binding protocol=\"http\" bindingInformation=\"*:x:localhost\" /></bindings></site>" +
                "<site name=\"Unbound\"><application path=\"/\" /></site>" +
                "</sites></system.applicationHost></configuration>");

            // "Unbound" has no bindings and is left out. The "*:x:localhost" binding has no
            // numeric port, so it adds no port and no URL.
            IISExpressSite[] sites = IISExpressHelper.GetSites(path);

            IISExpressSite site = Assert.Single(sites);
            Assert.Equal("Shop", site.Name);
            Assert.Equal(new[] { 8080 }, site.Ports);
            // Each application gets a URL on the bound host and port. The path "admin" has no
            // leading slash, yet it still becomes "/admin/".
            Assert.Equal(new[] { "http://localhost:8080/", "http://localhost:8080/admin/" }, site.BaseUrls);
        }
    }
}
