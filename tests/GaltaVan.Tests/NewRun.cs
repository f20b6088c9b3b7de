using System;

namespace GaltaVan.Tests
{
    /// <summary>
    /// Runs a callback in an AppDomain of its own, as a later run of the program would: none of
    /// the static state (registrations, caches) of the run that calls it is there. The callback
    /// reads its argument from the domain's "path" data and leaves its answer in "result".
    /// </summary>
    internal static class NewRun
    {
        internal static object Call(CrossAppDomainDelegate callback, string path)
        {
            AppDomain domain = AppDomain.CreateDomain("new run", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("path", path);
                domain.DoCallBack(callback);
                return domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
