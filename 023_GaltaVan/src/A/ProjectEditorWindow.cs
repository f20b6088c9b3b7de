/*
 * Wraps the project editor view as an out-of-proc window. Its commands are registered in the
 * guidProjectToolWindowPackage group, and the settings view model is handed on after the base
 * constructor runs.
 */
using System.Windows;
using System.Windows.Interop;

using GaltaVan.Diagnostics;
using GaltaVan.Profiler.Settings.ViewModels;
using GaltaVan.Profiler.VsIntegration.OutOfProc;

namespace A
{
    internal class ProjectEditorWindow : OutOfProcWindowBase
    {

        /// <summary>
        /// The null custom action means the cached check in ExecCommand becomes true, so only a
        /// command's own CanExecute limits it.
        /// </summary>
        public ProjectEditorWindow(FrameworkElement element, IInputElement cmdHandlingElement, SettingsEditorViewModel viewModel, OutOfProcWindowId windowID, IOutOfProcWindowHostService service)
            : base(OutOfProcGuids.guidProjectToolWindowPackage, element, cmdHandlingElement, windowID, service, null)
        {
            this.InitializeViewModel(viewModel);
        }

        private void InitializeViewModel(SettingsEditorViewModel viewModel)
        { }
    }
}
