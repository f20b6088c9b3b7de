using System;
using System.Windows;

namespace GaltaVan.Services
{
    /// <summary>
    /// Takes over the owner handling of the dialogs shown through <see cref="DialogServices"/>,
    /// e.g. when the profiler runs out of process under a host window.
    /// </summary>
    public interface IDialogOwnerService
    {
        void BeginShowDialog();

        void EndShowDialog();

        bool InitDialogOwner(Window window);

        IntPtr GetOwnerHwnd();

        void ReleaseOwnerHwnd(IntPtr hWnd);

        T ShowDialogWithOwner<T>(Window suggestedOwner, Func<Window, T> func);
    }
}
