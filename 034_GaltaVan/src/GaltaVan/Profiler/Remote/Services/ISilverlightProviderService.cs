/*
 * WCF contract that reports whether Silverlight is installed and returns package information for a
 * given package path.
 */
using System.ServiceModel;

namespace GaltaVan.Profiler.Remote.Services
{
    [ServiceContract()]
    public interface ISilverlightProviderService
    {
    
        [OperationContract()]
        bool GetIsSilverlightInstalled();
    
        [OperationContract()]
        SilverlightPackageInfo GetSilverlightPackageInfo(string packagePath);
    }
}
