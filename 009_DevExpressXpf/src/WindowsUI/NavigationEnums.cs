/*
 * Reveal highlight flags (BackgroundAndBorder = 1|2 = 3), navigation cache modes and navigation
 * status values.
 */
using System;
using System.Windows;

namespace DevExpress.Xpf.WindowsUI {
	[Flags]
	public enum RevealHighlightEffectMode { Disabled = 0, Background = 1, Border = 2, BackgroundAndBorder = Background | Border }
	public enum NavigationCacheMode { Disabled, Enabled, Required }
	public enum NavigationStatus { NotStarted, Executing, Completed, Aborted, Failed }
}
