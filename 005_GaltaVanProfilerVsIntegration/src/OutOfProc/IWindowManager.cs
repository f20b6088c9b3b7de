namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    /// <summary>
    /// The windows that the out-of-process server shows in the host.
    /// </summary>
    internal interface IWindowManager
    {
        /// <summary>
        /// The presenter shown in the window with the id, or null.
        /// </summary>
        object GetPresenter(OutOfProcWindowId windowId);
    }
}
