/*
 * Lets profiler dialogs, running out of process, be owned by and positioned over a window of the
 * host IDE. Every call to the host goes through the site context's background invoke against the
 * server provider's window-host service. Dialogs get the host's owner handle, are bracketed by
 * BeginShowDialog and EndShowDialog, and give the owner handle back with ReleaseDialogOwner when
 * they close. When no usable owner is suggested, ShowDialogWithOwner shows an invisible
 * ProfilerOwner window under the host handle and runs the caller's dialog from inside it.
 */
using System;
using System.Windows;
using GaltaVan.NetMemProfiler.WpfControls;
using GaltaVan.Threading;
using System.Windows.Threading;
using System.Windows.Interop;
using GaltaVan.Services;
using GaltaVan.NetMemProfiler;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
	internal class DialogOwnerService : DispatcherObject, GaltaVan.Services.IDialogOwnerService
	{
        private readonly GaltaVan.NetMemoryProfiler.OutOfProcServiceProvider serverImpl;
        private global::A.DispatcherReentrantSyncContext site;

		internal DialogOwnerService(GaltaVan.NetMemoryProfiler.OutOfProcServiceProvider serverImpl, global::A.DispatcherReentrantSyncContext site)
		{
			this.serverImpl = serverImpl;
            this.site = site;
        }

		#region IDialogOwnerService Members

		public void BeginShowDialog()
		{
			this.InvokeVsService(s => s.BeginShowDialog());
		}

		public void EndShowDialog()
		{
			this.InvokeVsService(s => s.EndShowDialog(false));
		}

		public bool InitDialogOwner(Window window)
		{
			// A missing reply from the host becomes zero through GetValueOrDefault, which means no
			// owner: the method then returns false and leaves the window untouched.
			IntPtr hWnd = OutOfProcParameter.WidenSigned(
				this.InvokeVsServiceValue(s => s.GetDialogOwner()).GetValueOrDefault());

			if (hWnd != IntPtr.Zero)
			{
				// Shared by the handlers below, so EndShowDialog is sent only after the Activated
				// handler has sent BeginShowDialog.
				bool initialized = false;

				WindowInteropHelper ownerHelper = new WindowInteropHelper(window);
				ownerHelper.Owner = hWnd;

				// BeginShowDialog is sent on the first activation rather than here, because the
				// window may never be shown.
				window.Activated += (s, e) =>
				{
					if (!initialized)
					{
						Console.WriteLine("Window_Activated");
						this.InvokeVsService(p => p.BeginShowDialog());
						initialized = true;
					}
				};

				// Switching to Manual stops WPF placing the window itself; the host centers it
				// instead once Loaded gives both the dialog and owner handles.
				if (window.WindowStartupLocation == WindowStartupLocation.CenterOwner)
				{
					window.WindowStartupLocation = WindowStartupLocation.Manual;

					window.Loaded += (s, e) =>
					{
						WindowInteropHelper helper = new WindowInteropHelper((Window)s);
						IntPtr dialogHwnd = helper.Handle;
						IntPtr owner = helper.Owner;

						InvokeVsService(p => p.CenterDialog(OutOfProcParameter.NarrowSigned(dialogHwnd), OutOfProcParameter.NarrowSigned(owner)));
					};
				}

				// A DialogWindow ends the dialog in BeforeClose, before it closes; any other
				// window ends it in Closed, and the null check there keeps the two paths from both
				// sending EndShowDialog.
				DialogWindow profilerDialog = window as DialogWindow;
				if (profilerDialog != null)
				{
					profilerDialog.BeforeClose += (s, e) =>
					{
						if (initialized)
						{
							InvokeVsService(p => p.EndShowDialog(false));
						}
					};
				}

				window.Closed += (s, e) =>
				{
					// The owner handle is released on every close, even if the window was never
					// activated.
					this.InvokeVsService(p => p.ReleaseDialogOwner(OutOfProcParameter.NarrowSigned(hWnd)));

					if (initialized && profilerDialog == null)
					{
						InvokeVsService(p => p.EndShowDialog(false));
					}
				};

				return true;
			}

			return false;
		}

		private S InvokeVsService<S>(Func<IOutOfProcWindowHostService, S> func)
			 where S : class
		{
			return this.site.InvokeInBackground(serverImpl.OutOfProcWindowHostService, func);
		}

		private void InvokeVsService(Action<IOutOfProcWindowHostService> func)
		{
			this.site.InvokeInBackground(serverImpl.OutOfProcWindowHostService, func);
		}

		/// <summary>
		/// Value-type replies come back nullable, and callers turn a missing reply into the default
		/// value.
		/// </summary>
		private S? InvokeVsServiceValue<S>(Func<IOutOfProcWindowHostService, S> func)
			 where S : struct
		{
			return this.site.InvokeInBackgroundValue(serverImpl.OutOfProcWindowHostService, func);
		}

        /// <summary>
        /// The try/finally sends EndShowDialog even when the callback throws, so every
        /// BeginShowDialog here is matched.
        /// </summary>
        public T ShowDialogWithOwner<T>(Window? suggestedOwner, Func<Window, T> func)
        {
			this.InvokeVsService(p=>p.BeginShowDialog());
			try
            {
				T result = default!;

				// A suggested owner that DialogServices accepts is used directly; otherwise the
				// host's window becomes the owner.
				if (!DialogServices.CanUseOwner(suggestedOwner))
                {
					IntPtr hWnd = OutOfProcParameter.WidenSigned(
						this.InvokeVsServiceValue(s => s.GetDialogOwner()).GetValueOrDefault());

					if (hWnd == IntPtr.Zero)
					{
						// With no host owner the callback runs with a null owner.
						result = func(null!);
					}
					else
					{
						try
						{
							Window ownerWindow = new ProfilerOwner();
							// The callback is queued from Loaded, so it runs in the nested message
							// loop of ownerWindow.ShowDialog once loading is done; closing
							// ownerWindow afterwards ends that ShowDialog, and the result set in
							// the callback is returned.
							ownerWindow.Loaded += (s,e)=> 
							{ 
								this.Dispatcher.BeginInvoke( 
									(Action)delegate 
									{ 
										result = func(ownerWindow);
										ownerWindow.Close(); 						
									}
								); 
							};

							ownerWindow.ShowInTaskbar = false;

							WindowInteropHelper helper = new WindowInteropHelper(ownerWindow);
							helper.Owner = hWnd;
							ownerWindow.ShowDialog();
						}
						finally
						{
							// Released even when ShowDialog throws.
							this.InvokeVsService(p => p.ReleaseDialogOwner(OutOfProcParameter.NarrowSigned(hWnd)));
						}
					}
				}
				else
				{
					result = func(suggestedOwner);
				}
				return result;
			}
			finally
            {
				this.InvokeVsService(p=>p.EndShowDialog(false));
			}
		}

		public IntPtr GetOwnerHwnd()
		{
			// A local main window handle wins; the host is asked only when it is zero.
			IntPtr hWnd = NativeMethods.TryGetMainWindowHwnd();
			if (hWnd != IntPtr.Zero) 
				return hWnd;

			return OutOfProcParameter.WidenSigned(
				this.InvokeVsServiceValue(s => s.GetDialogOwner()).GetValueOrDefault());
		}

		public void ReleaseOwnerHwnd(IntPtr hWnd)
		{
			this.InvokeVsService(p => p.ReleaseDialogOwner(OutOfProcParameter.NarrowSigned(hWnd)));
		}

		#endregion

		/// <summary>
		/// A borderless, zero-size, non-resizable window kept off the taskbar; ArrangeOverride
		/// gives content no space, so it only carries ownership.
		/// </summary>
		private class ProfilerOwner : Window
		{
			private const uint SWP_NOMOVE = 0x0002;
			private const uint SWP_NOACTIVATE = 0x0010;

			internal ProfilerOwner()
			{
				this.SizeToContent = SizeToContent.Manual;
				this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				this.ShowInTaskbar = false;
				this.WindowStyle = WindowStyle.None;

				this.Width = this.Height = 0;
				this.MaxWidth = this.MaxHeight = 0;
				this.ResizeMode = ResizeMode.NoResize;
			}

			protected override Size ArrangeOverride(Size arrangeBounds)
			{
				return default(Size);
			}


			protected override void OnSourceInitialized(EventArgs e)
			{
				base.OnSourceInitialized(e);

				WindowInteropHelper helper = new WindowInteropHelper(this);
				// The call below passes a zero size without SWP_NOSIZE, so the native window is
				// sized to 0x0, while SWP_NOMOVE makes the zero coordinates ignored.
				IntPtr hWnd = helper.Handle;
				// Avoid bring the profiler window to the top
				NativeMethods.SetWindowPos(hWnd, IntPtr.Zero, 0, 0, 0, 0,
					SWP_NOMOVE | SWP_NOACTIVATE);
			}
		}
	}
}
