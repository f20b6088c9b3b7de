/*
 * Navigation-frame support types: internal contracts for cache settings and a prefetching
 * strategy, handler delegates for navigating, navigated, failed and canceled events, and the
 * navigation modes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Utils;
using System.Windows.Markup;
using DevExpress.Xpf.Mvvm.UI.Native;
using DevExpress.Data.Linq.Native;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.WindowsUI.Navigation.Internal;

namespace DevExpress.Xpf.WindowsUI.Navigation {
	/// <summary>
	/// Settable cache size limit and cache mode for navigated content.
	/// </summary>
	internal interface ISupportNavigationCache {
		int NavigationCacheMaxSize { get; set; }
		NavigationCacheMode NavigationCacheMode { get; set; }
	}

	internal interface ISupportPrefetchingStrategy {
		IPrefetchingStrategy PrefetchingStrategy { get;  }
	}

    /// <summary>
    /// Navigating handler; its NavigatingEventArgs is also what INavigationAware.NavigatingFrom
    /// receives.
    /// </summary>
    public delegate void NavigatingCancelEventHandler(object sender, NavigatingEventArgs e);
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
	public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
	public delegate void NavigationCanceledEventHandler(object sender, NavigationCanceledEventArgs e);

	/// <summary>
	/// New is first, so an unset NavigationMode holds New.
	/// </summary>
	public enum NavigationMode { New, Back, Forward }
}
