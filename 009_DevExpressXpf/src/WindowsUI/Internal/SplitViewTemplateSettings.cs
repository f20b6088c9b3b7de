/*
 * Holds pane sizes derived from the SplitView's open and compact lengths, for templates and
 * SplitViewAnimationBuilder to use. Every size property except CompactWidthClipOffset has a
 * private setter, so only UpdateTemplateSize changes them. Each change goes through
 * BindableBase.SetProperty so bindings see the new value.
 */
using System.Windows;
using DevExpress.Mvvm;

namespace DevExpress.Xpf.WindowsUI.Internal
{
	public sealed class SplitViewTemplateSettings : BindableBase
	{
		public GridLength CompactPaneGridLength
		{
			get { return GetProperty(() => CompactPaneGridLength); }
			private set { SetProperty(() => CompactPaneGridLength, value); }
		}
		public GridLength OpenPaneGridLength
		{
			get { return GetProperty(() => OpenPaneGridLength); }
			private set { SetProperty(() => OpenPaneGridLength, value); }
		}
		public double NegativeOpenPaneWidth
		{
			get { return GetProperty(() => NegativeOpenPaneWidth); }
			private set { SetProperty(() => NegativeOpenPaneWidth, value); }
		}
		public double NegativeOpenPaneWidthMinusCompactWidth
		{
			get { return GetProperty(() => NegativeOpenPaneWidthMinusCompactWidth); }
			private set { SetProperty(() => NegativeOpenPaneWidthMinusCompactWidth, value); }
		}
		public double OpenPaneWidth
		{
			get { return GetProperty(() => OpenPaneWidth); }
			private set { SetProperty(() => OpenPaneWidth, value); }
		}
		public double OpenPaneWidthMinusCompactWidth
		{
			get { return GetProperty(() => OpenPaneWidthMinusCompactWidth); }
			private set { SetProperty(() => OpenPaneWidthMinusCompactWidth, value); }
		}
		public double CompactWidthClipOffset
		{
			get { return GetProperty(() => CompactWidthClipOffset); }
			internal set { SetProperty(() => CompactWidthClipOffset, value); }
		}
		/// <summary>
		/// Returns false, and changes nothing, when the normalized lengths equal the stored grid
		/// lengths; otherwise it rewrites every derived value and returns true.
		/// </summary>
		internal bool UpdateTemplateSize(double openPaneLength, double compactPaneLength)
		{
			bool isAutoValue = false;
			// NaN means an automatic open width. The grid length becomes Auto and OpenPaneWidth
			// becomes NaN, but the offset values are worked out as if the width were 0.
			if (double.IsNaN(openPaneLength))
			{
				isAutoValue = true;
				openPaneLength = 0;
			}
			if (double.IsNaN(compactPaneLength))
				compactPaneLength = 0;
			if (openPaneLength == OpenPaneGridLength.Value && compactPaneLength == CompactPaneGridLength.Value)
				return false;
			OpenPaneGridLength = isAutoValue ? GridLength.Auto : new GridLength(openPaneLength);
			CompactPaneGridLength = new GridLength(compactPaneLength);
			NegativeOpenPaneWidth = -openPaneLength;
			OpenPaneWidth = isAutoValue ? double.NaN : openPaneLength;
			// For example, open 320 and compact 48 give 272 here and -272 for the negative twin.
			// With compact 48 and open 40 the difference is clamped to 0, so neither value turns
			// the wrong sign.
			OpenPaneWidthMinusCompactWidth = openPaneLength - compactPaneLength;
			if (OpenPaneWidthMinusCompactWidth < 0)
				OpenPaneWidthMinusCompactWidth = 0;
			NegativeOpenPaneWidthMinusCompactWidth = -OpenPaneWidthMinusCompactWidth;
			return true;
		}
	}
}
