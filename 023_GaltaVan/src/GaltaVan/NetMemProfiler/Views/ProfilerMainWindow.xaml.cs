using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

using DevExpress.Xpf.Core;

using GaltaVan.Diagnostics;
using GaltaVan.IO;
using DevExpress.Xpf.Docking;
using GaltaVan.WpfControls;

using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Views
{
	/// <summary>
	/// Interaction logic for ProfilerMainWindow.xaml
	/// </summary>
	public partial class ProfilerMainWindow : ThemedWindow
	{
		static readonly ILogger DbgLogger = GaltaVan.Diagnostics.LoggerManager.GetLogger("-" + "GaltaVan.NetMemProfiler.Views.ProfilerMainWindow");

		bool isInit = false;

		public ProfilerMainWindow()
		{
			InitializeComponent();

			Loaded += ProfilerMainWindow_Loaded;

			Closing += ProfilerMainWindow_Closing;
		}

		void ProfilerMainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The command gets the CancelEventArgs so it can cancel closing.
			var closingCommand = GaltaVan.Mvvm.Activator.GetClosingCommand(this);
			if (closingCommand != null)
				closingCommand.Execute(e);
			

		}

		void ProfilerMainWindow_Loaded(object sender, RoutedEventArgs e)
		{
		    // Loaded can fire more than once, so unsubscribe to restore the layout only once.
		    Loaded -= ProfilerMainWindow_Loaded;

			RestoreDockLayout();

			var ctx = SynchronizationContext.Current;
			DbgLogger.Info("SynchronizationContext in ProfilerMainWindow_Loaded: " + ctx + "-" + (ctx?.GetHashCode() ?? 0));

			DbgLogger.Info("Current thread: " + Thread.CurrentThread.GetHashCode());
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);

			if (!isInit)
			{
				isInit = true;

				GaltaVan.WpfControls.SplashScreen.SetOwner(this);

				// MoveToVisibleScreen runs only when SetPlacement returns false, and isInit limits
				// it to the first call.
				if (!WindowPlacement.SetPlacement(this, Properties.Settings.Default.MainFormGeometry))
				{
					// Do only move to visible screen for the first invocation
					MoveToVisibleScreen();
				}
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);

			// base.OnClosing raises Closing first, so the close command can set Cancel before this
			// check. Nothing is saved when closing is cancelled.
			if (!e.Cancel)
			{
				string layoutPath = Path.Combine(ProfilerFolders.LocalApplicationDataFolder, "DockWindowsLayout.xml");

				layoutPath = FileUtilities.ValidateFilePath(layoutPath, true);
				// An empty path skips only the dock layout; grid layouts and geometry are still
				// saved.
				if (!String.IsNullOrEmpty(layoutPath))
				{
					try
					{
						dockLayoutManager.SaveLayoutToXml(layoutPath);
					}
					catch (Exception _e)
					{
						DbgLogger.Error("Failed to save dock layout.", _e);
					}
				}

				GaltaVan.NetMemProfiler.WpfControls.GridControlEx.SaveAllLayouts();
				GaltaVan.NetMemProfiler.WpfControls.DockLayoutManagerEx.SaveAllLayouts();


				Properties.Settings.Default.MainFormGeometry = WindowPlacement.GetPlacement(this);
				Properties.Settings.Default.Save();
			}
		}


		void RestoreDockLayout()
		{
			// The first folder that holds a layout file wins. A non-fatal failure is logged and
			// the next folder is tried.
			foreach (string localAppFolder in ProfilerFolders.LocalApplicationDataFolders)
			{
				try
				{
					string layoutPath = Path.Combine(localAppFolder, "DockWindowsLayout.xml");
					if (File.Exists(layoutPath))
					{
						dockLayoutManager.RestoreLayoutFromXml(layoutPath);

						// By default the task pane is hidden at the start (this is incorrectly processed by the standard 
						// Restore method, leaving that at the edge)
						if (layoutPanelTasks.AllowHide && layoutPanelTasks.Parent != null)
						{
							dockLayoutManager.HideView(layoutPanelTasks.Parent, true);
						}
						return;
					}
				}
				catch (Exception ex)
				{
					if (GaltaVan.Diagnostics.ExceptionManager.IsFatalException(ex))
					{
						throw;
					}
					DbgLogger.Error("Failed to restore RestoreDockLayout", ex);
				}
			}
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			base.OnLocationChanged(e);
		}

		void MoveToVisibleScreen()
		{
			// Ensure that the window is placed entirely on a visible screen (in case where the previous position was
			// on a screen that is no longer available).

			HwndSource source = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;

			if (source != null)
			{
				System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(source.Handle);
				if (screen != null)
				{
					Matrix deviceTransform = source.CompositionTarget.TransformToDevice;
					Point ptTopLeft = deviceTransform.Transform(new Point(Left, Top));
					Point ptBottomRight = deviceTransform.Transform(new Point(Left + Width, Top + Height));

					// Scale to device size (do not know how to do this in a more minimalistic way)
					int width = (int)(ptBottomRight.X - ptTopLeft.X);
					int height = (int)(ptBottomRight.Y - ptTopLeft.Y);

					// Both the window and the working area are in device pixels here. The size is
					// capped to the working area, and only right or bottom overflow moves the
					// window. For example, with a right edge of 1920, a width of 1200 and a left
					// of 1000, the left becomes 720, but never less than the working area's left.
					int mw = Math.Min(width, screen.WorkingArea.Width);
					int mh = Math.Min(height, screen.WorkingArea.Height);


					/* The window is outside of the bounds on some side. Only change left/top. This allows multiple screens 
					 * with different DPI settings. */
				
					if (ptTopLeft.X + mw > screen.WorkingArea.Right)
						ptTopLeft.X = Math.Max(screen.WorkingArea.Right - mw, screen.WorkingArea.Left);
					if (ptTopLeft.Y + mh > screen.WorkingArea.Bottom)
						ptTopLeft.Y = Math.Max(screen.WorkingArea.Bottom - mh, screen.WorkingArea.Top);


					// Transform back to WPF to set new position and size
					Matrix deviceTransformInv = source.CompositionTarget.TransformFromDevice;
					Point ptTopLeftNew = deviceTransformInv.Transform(new Point(ptTopLeft.X, ptTopLeft.Y));
					Point ptBottomRightNew = deviceTransformInv.Transform(new Point(ptTopLeft.X + mw, ptTopLeft.Y + mh));
					Left = ptTopLeftNew.X;
					Top = ptTopLeftNew.Y;
					Width = ptBottomRightNew.X - ptTopLeftNew.X;
					Height = ptBottomRightNew.Y - ptTopLeftNew.Y;
				}
			}

		}

		internal void ResetDockLayout()
		{
			string s = null; 
			try
			{
				s = Path.Combine(ProfilerFolders.LocalApplicationDataFolder, "DockWindowsLayout.xml");
				File.Delete(s);
			}
			catch (Exception _e)
			{
				if (ExceptionManager.IsFatalException(_e))
				{
					throw;
				}
				DbgLogger.Warn(String.Format("Failed to delete dockwindows layout file '{0}'.", s), _e);
			}
			// Only the primary folder's file is deleted, so RestoreDockLayout may still load a
			// file from another folder.
			Properties.Settings.Default.TasksAutoHide = false;

			RestoreDockLayout();
		}
	}
}
