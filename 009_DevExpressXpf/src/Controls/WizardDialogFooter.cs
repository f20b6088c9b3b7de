/*
 * Hosts the footer's child in an extra ContentPresenter placed after the base visual children, and
 * sizes the footer only from that presenter during measure and arrange. The presenter shows the
 * child only while no dialog window is set. Attaching a window empties it before the base handler
 * runs, and detaching restores Child after the base handler. The presenter is created lazily on
 * first access and joins the visual tree in OnInitialized.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using DevExpress.Utils;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Controls;
using DevExpress.Xpf.Core.ConditionalFormatting;
using DevExpress.Xpf.Utils;
using System.Windows.Automation.Peers;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Core.Automation;

namespace DevExpress.Xpf.Controls {
	public class WizardDialogFooter : DialogFooter {
		ContentPresenter presenter;
		VisualCollection visualChildrenCore;
		public WizardDialogFooter() {
			this.visualChildrenCore = new VisualCollection(this);
		}
		protected override int VisualChildrenCount { get { return base.VisualChildrenCount + visualChildrenCore.Count; } }
		ContentPresenter Presenter { get { return presenter ?? (presenter = CreatePresenter()); } }
		protected override Size ArrangeOverride(Size arrangeSize) {
			Presenter.Arrange(new Rect(arrangeSize));
			return arrangeSize;
		}
		protected virtual ContentPresenter CreatePresenter() {
			return new ContentPresenter();
		}
		protected override Visual GetVisualChild(int index) {
			// Indices below the base count go to the base children and the rest map into the extra
			// collection; with a base count of 2, index 2 yields the presenter.
			if(index < base.VisualChildrenCount) return base.GetVisualChild(index);
			return visualChildrenCore[index - base.VisualChildrenCount];
		}
		protected override Size MeasureOverride(Size constraint) {
			Presenter.Measure(constraint);
			return Presenter.DesiredSize;
		}
		protected override void OnActualChildChanged(DependencyPropertyChangedEventArgs e) {
			if(this.ActualDialogWindow == null) {
				Presenter.Content = e.NewValue;
			}
			base.OnActualChildChanged(e);
		}
		protected override void OnActualDialogWindowChanged(DependencyPropertyChangedEventArgs e) {
			if(e.NewValue != null) {
				Presenter.Content = null;
			}
			base.OnActualDialogWindowChanged(e);
			if(e.NewValue == null) {
				Presenter.Content = this.Child;
			}
		}
		protected override void OnInitialized(EventArgs e) {
			base.OnInitialized(e);
			this.visualChildrenCore.Add(Presenter);
		}
	}

}
