/*
 * Shows modal dialogs, WinForms file dialogs and message boxes for view models, and picks an owner
 * window for each one. GetOwner tries, in order, a suggested owner, the window that holds the
 * associated element, the fallback owner and CalcOwner, and it keeps only a window that is
 * visible. A static IDialogOwnerService, set through InitDialogOwnerService and shared by every
 * instance, can bracket the modal calls, supply a native owner handle and wrap message box calls;
 * without it, plain defaults apply. The constructor builds the message box, dialog and folder
 * browser sub-services, and the FallbackOwner setter, attach and detach keep them in step with
 * this instance.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Markup;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Core;
using GaltaVan.Diagnostics;
using GaltaVan.Mvvm;
using GaltaVan.Presenters;
using GaltaVan.WinInterop.User;

namespace GaltaVan.Services
{
    public class DialogServices : ServiceBase, IDialogServices
    {
        /// <summary>
        /// Has no fallback owner and resolves views through ViewLocator.Default.
        /// </summary>
        public DialogServices()
            : this(null, ViewLocator.Default)
        {
        }

        /// <summary>
        /// fallbackOwner may be null, but viewLocator must not be. FallbackOwner is assigned after
        /// the sub-services exist because its setter casts and updates them; with a null owner the
        /// setter sees no change and does nothing.
        /// </summary>
        public DialogServices(Window fallbackOwner, IViewLocator viewLocator)
        {
            ArgumentChecker.NotNull(viewLocator, nameof(viewLocator));

            this.viewLocator = viewLocator;
            this.MessageBoxService = new MessageBoxService(fallbackOwner);
            this.DialogService = new DialogService(fallbackOwner);
            this.FolderBrowserService = new FolderBrowserDialogService(fallbackOwner);
            this.FallbackOwner = fallbackOwner;
        }

            /// <summary>
            /// The change callback passes the new style to the inner DialogService, relying on it
            /// being the concrete DialogService built in the constructor.
            /// </summary>
            public static readonly DependencyProperty DialogStyleProperty = DependencyProperty.Register("DialogStyle", typeof(Style), typeof(DialogServices),
                new PropertyMetadata(null, (d, e) =>
                {
                    ((DialogService)((DialogServices)d).DialogService).DialogStyle = (Style)e.NewValue;
                }));

        public Style DialogStyle
        {
            get { return (Style)GetValue(DialogStyleProperty); }
            set { SetValue(DialogStyleProperty, value); }
        }

        /// <summary>
        /// A hidden or null window is rejected at every step of GetOwner and in ShowDialogCore.
        /// </summary>
        public static bool CanUseOwner(Window owner)
        {
            return owner != null && owner.IsVisible;
        }

        /// <summary>
        /// Replaces the owner service for all instances; passing null returns every static helper
        /// to its default behaviour.
        /// </summary>
        public static void InitDialogOwnerService(IDialogOwnerService ownerService)
        {
            OwnerService = ownerService;
        }

        /// <summary>
        /// A viewModel that is itself a FrameworkElement is used as the view directly; otherwise
        /// the locator resolves a view and gets viewModel as its DataContext.
        /// InvalidOperationException is thrown when neither yields a view.
        /// </summary>
        public bool? ShowDialog(string title, object viewModel)
        {
            ArgumentChecker.NotNull(viewModel, nameof(viewModel));

            FrameworkElement view = viewModel as FrameworkElement;
            if (view == null)
            {
                view = this.viewLocator.ResolveViewFromViewModel(viewModel) as FrameworkElement;
                if (view != null)
                {
                    view.DataContext = viewModel;
                }
                else
                {
                    view = viewModel as FrameworkElement;
                    if (view == null)
                    {
                        throw new InvalidOperationException("View not registered for type" + viewModel.GetType());
                    }
                }
            }

            var window = view as Window;
            // Only a view that is a Window offers its own Owner as the suggestion; other views get
            // an owner from the associated element, the fallback owner or CalcOwner, possibly
            // none.
            var owner = GetOwner(window?.Owner, this.AssociatedObject, this.fallbackOwner);

            // A Window view is shown as it is, with the same three lifecycle handlers that the
            // DXDialog path uses.
            if (window != null)
            {
                // viewModel inherits from Window
                window.Closing += this.viewWin_Closing;
                window.Loaded += this.dlgWin_Loaded;
                window.Closed += this.dlgWin_Closed;
                window.Owner = owner;
                return ShowDialogCore(window);
            }

            // Any other view is wrapped in a DXDialog that sizes to its content, centres on its
            // owner and stays off the taskbar; a null title becomes empty.
            var dialogWindow = new DXDialog();
            if (this.fallbackOwner == null && this.AssociatedObject != null)
                Window.GetWindow(this.AssociatedObject);

            dialogWindow.Title = title ?? string.Empty;
            dialogWindow.Owner = owner;
            dialogWindow.SizeToContent = SizeToContent.WidthAndHeight;
            dialogWindow.Content = view;
            dialogWindow.DataContext = viewModel;
            dialogWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialogWindow.ShowInTaskbar = false;
            dialogWindow.Closing += this.viewWin_Closing;
            dialogWindow.Loaded += this.dlgWin_Loaded;
            dialogWindow.Closed += this.dlgWin_Closed;
            // ShowDialogCore may still change placement and taskbar visibility if no usable owner
            // was found.
            return ShowDialogCore(dialogWindow);
        }

        /// <summary>
        /// Returns the chosen path, or string.Empty when the user cancels; null settings keep the
        /// dialog defaults.
        /// </summary>
        public string ShowFileOpenDialog(FileDialogSettings settings)
        {
            var dialog = new OpenFileDialog();
            if (settings != null)
            {
                dialog.Title = settings.Caption;
                dialog.Filter = settings.Filter;
                dialog.DefaultExt = settings.DefaultExt;
            }

            // Begin and End bracket the modal call in try/finally, so the owner service hears
            // about the end even when showing throws.
            BeginShowDialog();
            try
            {
                bool releaseHwnd;
                // Only a handle obtained from the owner service or the active window is flagged
                // for release; a handle taken from a WPF window is not.
                var hWnd = GetOwnerHwnd(null, this.AssociatedObject, this.fallbackOwner, out releaseHwnd);
                try
                {
                    // The raw handle is wrapped so the WinForms dialog can be parented to a WPF or
                    // native window.
                    if (dialog.ShowDialog(new Win32Window(hWnd)) == DialogResult.OK)
                        return dialog.FileName;
                }
                finally
                {
                    if (releaseHwnd)
                        ReleaseOwnerHwnd(hWnd);
                }
            }
            finally
            {
                EndShowDialog();
            }
            return string.Empty;
        }

        /// <summary>
        /// Works like the open dialog, except that settings supply no caption and the initial file
        /// name and overwrite prompt are set first.
        /// </summary>
        public string ShowFileSaveDialog(string fileName, bool overwritePrompt, FileDialogSettings settings)
        {
            var dialog = new SaveFileDialog();
            dialog.OverwritePrompt = overwritePrompt;
            dialog.FileName = fileName;
            if (settings != null)
            {
                dialog.Filter = settings.Filter;
                dialog.DefaultExt = settings.DefaultExt;
            }

            BeginShowDialog();
            try
            {
                bool releaseHwnd;
                var hWnd = GetOwnerHwnd(null, this.AssociatedObject, this.fallbackOwner, out releaseHwnd);
                try
                {
                    if (dialog.ShowDialog(new Win32Window(hWnd)) == DialogResult.OK)
                        return dialog.FileName;
                }
                finally
                {
                    if (releaseHwnd)
                        ReleaseOwnerHwnd(hWnd);
                }
            }
            finally
            {
                EndShowDialog();
            }
            return string.Empty;
        }

        public virtual MessageBoxResult ShowMessage(string text, string caption, MessageBoxButton buttons, MessageBoxImage icon)
        {
            // No window is suggested, so the owner comes from the associated element, the fallback
            // owner or CalcOwner, and may be null.
            var suggestedOwner = GetOwner(null, this.AssociatedObject, this.fallbackOwner);
            return ShowDialogWithOwner(suggestedOwner, o=>DXMessageBox.Show(o, text, caption, buttons, icon));
        }

        public OptionalDialogResult2 ShowOptionalMessage(string messageId, FormattedText text, string caption, MessageButton buttons, MessageIcon icon, MessageResult defaultResult)
        {
            var suggestedOwner = GetOwner(null, this.AssociatedObject, this.fallbackOwner);
            // The MVVM button, icon and result enums are converted to their WPF counterparts;
            // messageId is handed to OptionalMessageBox with the other arguments.
            return ShowDialogWithOwner(suggestedOwner, o =>
                OptionalMessageBox.Show(messageId, o, text, caption, buttons.ToMessageBoxButton(), icon.ToMessageBoxImage(),
                defaultResult.ToMessageBoxResult(), System.Windows.MessageBoxOptions.None, FloatingMode.Window, false));
        }

        protected override void OnAttached()
        {
            // The sub-services are attached after the base call has set AssociatedObject.
            base.OnAttached();
            ((DialogService)this.DialogService).Attach(this.AssociatedObject);
            ((MessageBoxService)this.MessageBoxService).Attach(this.AssociatedObject);
        }

        protected override void OnDetaching()
        {
            ((MessageBoxService)this.MessageBoxService).Detach();
            ((DialogService)this.DialogService).Detach();
            base.OnDetaching();
        }

        protected internal static void BeginShowDialog()
        {
            OwnerService?.BeginShowDialog();
        }

        /// <summary>
        /// Works only on the application's UI thread and otherwise returns null. It picks the first
        /// active window whose Background is not the shared Brushes.Transparent instance, then
        /// falls back to the first window in the collection under the same test. That test compares
        /// references, so a window with some other fully transparent brush still qualifies.
        /// </summary>
        protected internal static Window CalcOwner()
        {
            Window result = null;
            if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                for (int i = 0; i < System.Windows.Application.Current.Windows.Count; i++)
                {
                    Window window = System.Windows.Application.Current.Windows[i];
                    if (window.IsActive && window.Background != System.Windows.Media.Brushes.Transparent)
                    {
                        result = window;
                        break;
                    }
                }
                if (result == null && System.Windows.Application.Current.Windows.Count > 0)
                {
                    var window = System.Windows.Application.Current.Windows[0];
                    if (window.Background != System.Windows.Media.Brushes.Transparent)
                        result = window;
                }
            }
            return result;
        }

        protected internal static void EndShowDialog()
        {
            OwnerService?.EndShowDialog();
        }

        /// <summary>
        /// Example: a hidden suggested owner inside a visible MainWindow is replaced by MainWindow
        /// from the visual parents of associatedObject; if every candidate is hidden, null is
        /// returned.
        /// </summary>
        protected internal static Window GetOwner(Window suggestedOwner, DependencyObject associatedObject, Window fallBackOwner)
        {
            Window result = suggestedOwner;
            if (!CanUseOwner(result) && associatedObject != null)
            {
                // The nearest Window among the visual parents is preferred, with Window.GetWindow
                // as a second try.
                result = LayoutTreeHelper.GetVisualParents(associatedObject).OfType<Window>().FirstOrDefault()
                    ?? Window.GetWindow(associatedObject);
            }
            if (!CanUseOwner(result))
            {
                result = fallBackOwner;
            }
            if (!CanUseOwner(result))
            {
                result = DialogServices.CalcOwner();
            }

            // Drops CalcOwner's pick when it is not visible, so callers see either a visible
            // window or null.
            if (!CanUseOwner(result))
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Without an owner service this is the Win32 active window of the calling thread, which
        /// can be zero.
        /// </summary>
        protected internal static IntPtr GetOwnerHwnd()
        {
            if (OwnerService != null)
                return OwnerService.GetOwnerHwnd();
            else
                return UnsafeNativeMethods.GetActiveWindow();
        }

        /// <summary>
        /// releaseHwnd becomes true only when no WPF owner was found and the service or
        /// active-window lookup returned a non-zero handle.
        /// </summary>
        protected internal static IntPtr GetOwnerHwnd(Window suggestedOwner, DependencyObject associatedObject, Window fallBackOwner, out bool releaseHwnd)
        {
            releaseHwnd = false;
            var owner = GetOwner(suggestedOwner, associatedObject, fallBackOwner);
            if (owner != null)
            {
                var interopHelper = new WindowInteropHelper(owner);
                return interopHelper.Handle;
            }

            var handle = DialogServices.GetOwnerHwnd();
            if (handle != IntPtr.Zero)
            {
                releaseHwnd = true;
            }
            return handle;
        }

        /// <summary>
        /// Returns false when no owner service is set, which makes ShowDialogCore use its ownerless
        /// placement.
        /// </summary>
        protected internal static bool InitDialogOwner(Window window)
        {
            if (OwnerService != null)
            {
                return OwnerService.InitDialogOwner(window);
            }
            return false;
        }

        protected internal static void ReleaseOwnerHwnd(IntPtr hWnd)
        {
            if (OwnerService != null)
            {
                OwnerService.ReleaseOwnerHwnd(hWnd);
            }
        }

        /// <summary>
        /// The owner service may substitute or prepare the owner; without it the function is called
        /// with the suggestion unchanged.
        /// </summary>
        protected internal static T ShowDialogWithOwner<T>(Window suggestedOwner, Func<Window, T> showDialogFunc)
        {
            if (OwnerService != null)
            {
                return OwnerService.ShowDialogWithOwner(suggestedOwner, showDialogFunc);
            }
            else
            {
                return showDialogFunc(suggestedOwner);
            }
        }

        /// <summary>
        /// When there is no visible owner and the service cannot supply one, CenterOwner becomes
        /// CenterScreen because there is nothing to centre on, and the window appears on the
        /// taskbar.
        /// </summary>
        protected bool? ShowDialogCore(Window window)
        {
            if (!CanUseOwner(window.Owner))
            {
                if (!InitDialogOwner(window))
                {
                    if (window.WindowStartupLocation == WindowStartupLocation.CenterOwner)
                    {
                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    window.ShowInTaskbar = true;
                }
            }
            return window.ShowDialog();
        }

        /// <summary>
        /// Static, so one owner service governs every DialogServices instance.
        /// </summary>
        private static IDialogOwnerService OwnerService;

        /// <summary>
        /// Closed calls OnClosed and Loaded calls OnOpen, but only when the window's DataContext
        /// implements IDialogViewModel.
        /// </summary>
        private void dlgWin_Closed(object sender, EventArgs e)
        {
            var viewModel = ((Window)sender).DataContext as IDialogViewModel;
            if (viewModel != null)
                viewModel.OnClosed();
        }

        private void dlgWin_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = ((Window)sender).DataContext as IDialogViewModel;
            if (viewModel != null)
                viewModel.OnOpen();
        }

        /// <summary>
        /// Closing is cancelled whenever the view model's CanClose returns false; a DataContext
        /// that is not an IDialogViewModel never blocks it.
        /// </summary>
        private void viewWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var viewModel = ((Window)sender).DataContext as IDialogViewModel;
            if (viewModel != null && !viewModel.CanClose())
                e.Cancel = true;
        }

		/// <summary>
		/// Each call creates a new service with the current fallback owner; later FallbackOwner
		/// changes do not reach services already returned.
		/// </summary>
		public IOpenFileDialogService CreateOpenFileDialogService()
		{
			return new OpenFileDialogService(fallbackOwner);
		}

		public ISaveFileDialogService CreateSaveFileDialogService()
		{
			return new SaveFileDialogService(fallbackOwner);
		}

		public IFolderBrowserDialogService CreateFolderBrowserService()
		{
			return new FolderBrowserDialogService(fallbackOwner);
		}


        /// <summary>
        /// The setter does nothing for an unchanged value. Otherwise it rebuilds the interop
        /// wrapper and passes the new owner to the three sub-services.
        /// </summary>
        public Window FallbackOwner
        {
            get { return this.fallbackOwner; }
            set
            {
                if (this.fallbackOwner != value)
                {
                    this.fallbackOwner = value;
                    if (this.fallbackOwner != null)
                    {
                        this.interopHelper = new WindowInteropHelper(this.fallbackOwner);
                        this.win32Window = new Win32Window(this.interopHelper);
                    }
                    else
                    {
                        this.interopHelper = null;
                        this.win32Window = null;
                    }
                    ((MessageBoxService)this.MessageBoxService).FallbackOwner = value;
                    ((DialogService)this.DialogService).FallbackOwner = value;
                    ((FolderBrowserDialogService)this.FolderBrowserService).FallbackOwner = value;
                }
            }
        }

        /// <summary>
        /// Kept private; it is reached only through DialogStyle and attach/detach.
        /// </summary>
        private IDialogService DialogService { get; }
        public IFolderBrowserDialogService FolderBrowserService { get; }
        public IMessageBoxService MessageBoxService { get; }

        private Window fallbackOwner;
        private WindowInteropHelper interopHelper;
        private IViewLocator viewLocator;
        private Win32Window win32Window;
    }
}
