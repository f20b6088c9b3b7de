using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace GaltaVan.Profiler.Remote.Client
{
    /// <summary>
    /// The Silverlight provider of this machine, used when no remote agent is selected: the
    /// installed Silverlight launcher, and the manifest inside an application package.
    /// </summary>
    class LocalClientSilverlightService : IClientSilverlightService
    {
        /// <summary>
        /// Silverlight is installed when its out-of-browser launcher is present.
        /// </summary>
        public Task<bool> GetIsSilverlightInstalled()
        {
            return Task.Run(() =>
            {
                foreach (var programFiles in new[] { Environment.GetEnvironmentVariable("ProgramFiles(x86)"), Environment.GetEnvironmentVariable("ProgramFiles") })
                {
                    if (!string.IsNullOrEmpty(programFiles) && File.Exists(Path.Combine(programFiles, "Microsoft Silverlight\\sllauncher.exe")))
                        return true;
                }
                return false;
            });
        }

        /// <summary>
        /// Reads AppManifest.xaml in the package; the application may run out of the browser when
        /// the manifest holds out-of-browser settings.
        /// </summary>
        public Task<SilverlightPackageInfo> GetSilverlightPackageInfo(string packagePath)
        {
            return Task.Run(() =>
            {
                using (var archive = new ZipArchive(File.OpenRead(packagePath), ZipArchiveMode.Read))
                {
                    var entry = archive.GetEntry("AppManifest.xaml");
                    if (entry == null)
                        return new SilverlightPackageInfo(false);

                    using (var stream = entry.Open())
                    {
                        var manifest = XDocument.Load(stream);
                        foreach (var element in manifest.Descendants())
                        {
                            if (element.Name.LocalName == "OutOfBrowserSettings")
                                return new SilverlightPackageInfo(true);
                        }
                    }
                    return new SilverlightPackageInfo(false);
                }
            });
        }
    }
}
