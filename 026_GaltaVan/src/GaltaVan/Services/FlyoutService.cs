/*
 * Shows a view model in a DevExpress flyout anchored to a target element, and passing the same
 * target again closes it. If no flyout is bound, Show first creates one inside the nearest panel
 * of the attached element, then fills it with a templated view or the view model and opens it at
 * the target. The active target and view model are kept in fields. The view model's IsOpen and
 * StaysOpen drive the control through PropertyChanged, and the control's Closed event clears that
 * state. DialogResult and StaysOpen also push into the control, and detaching removes any flyout
 * the service created.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Editors.Flyout;
using GaltaVan.Mvvm;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace GaltaVan.Services
{
	public class FlyoutService : ViewServiceBase, GaltaVan.Mvvm.IFlyoutService
	{
		/// <summary>
		/// The element the flyout is anchored to now: a second Show with it closes the flyout, and
		/// Closed only clears state while PlacementTarget still equals it.
		/// </summary>
		private UIElement activeTarget;
		private GaltaVan.Mvvm.IFlyoutViewModel activeContent;
		/// <summary>
		/// Set only when InitFlyoutControl built the flyout, so OnDetaching removes only that
		/// control from its panel.
		/// </summary>
		private FlyoutControl createdFlyoutControl;
		/// <summary>
		/// View built from the template; while Content still holds it, Show treats the content slot
		/// as its own to replace.
		/// </summary>
		private object createdView;

		public FlyoutService()
		{
		}
		/// <summary>
		/// Swapping controls moves the Closed handler to the new one and closes and unanchors the
		/// old one.
		/// </summary>
		public static readonly DependencyProperty FlyoutControlProperty =
			DependencyProperty.Register("FlyoutControl", typeof(FlyoutControl), typeof(FlyoutService),
				new PropertyMetadata(null, (d, e) => ((FlyoutService)d).UpdateFlyoutControl((FlyoutControl)e.NewValue, (FlyoutControl)e.OldValue)));

		public static readonly DependencyProperty DialogResultProperty =
			DependencyProperty.Register("DialogResult", typeof(bool?), typeof(FlyoutService), new PropertyMetadata(null, (d, e) =>
			{
				var flyoutService = (FlyoutService)d;
				var flyoutControl = flyoutService.FlyoutControl;
				// A non-null result clears StaysOpen so the flyout can close. Resetting it to null
				// restores the service's StaysOpen. Without a FlyoutControl there is nothing to change.
				if(flyoutControl == null)
					return;
				if(e.NewValue != null)
				{
					flyoutControl.StaysOpen = false;
					flyoutControl.IsOpen = false;
				}
				else
				{
					flyoutControl.StaysOpen = flyoutService.StaysOpen;
				}
			}));

		public static readonly DependencyProperty StaysOpenProperty =
			DependencyProperty.Register("StaysOpen", typeof(bool), typeof(FlyoutService), new PropertyMetadata(false, (d, e) =>
			{
				var flyoutService = (FlyoutService)d;
				var flyoutControl = flyoutService.FlyoutControl;
				if(flyoutControl != null)
				{
					if(!flyoutService.DialogResult.HasValue)
					{
						// Only a false-to-true change acts here: the animation is set to zero so
						// the flyout shows at once, and the control is kept open. The whole block
						// is skipped while DialogResult holds a value, since that value has
						// already forced StaysOpen off.
						if((bool)e.NewValue && !(bool)e.OldValue)
						{
							flyoutControl.AnimationDuration = TimeSpan.Zero;
							flyoutControl.StaysOpen = true;
						}
						else if(!(bool)e.NewValue && (bool)e.OldValue)
						{
							// Turning it off clears the control's StaysOpen and restores the
							// 500 ms animation only at Render priority.
							flyoutControl.StaysOpen = false;

							flyoutControl.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
							{
								flyoutControl.AnimationDuration = TimeSpan.FromMilliseconds(500); ;
							}));
						}
					}
				}
			}));

		public bool? DialogResult
		{
			get { return (bool?)GetValue(DialogResultProperty); }
			set { SetValue(DialogResultProperty, value); }
		}

		public bool StaysOpen
		{
			get { return (bool)GetValue(StaysOpenProperty); }
			set { SetValue(StaysOpenProperty, value); }
		}

		public FlyoutControl FlyoutControl
		{
			get { return (FlyoutControl)GetValue(FlyoutControlProperty); }
			set { SetValue(FlyoutControlProperty, value); }
		}

		/// <summary>
		/// Replacing the view model unhooks the old one and marks it closed, hooks the new one, and
		/// copies its StaysOpen to the control, or false when there is none. FlyoutControl must be
		/// non-null here.
		/// </summary>
		GaltaVan.Mvvm.IFlyoutViewModel ActiveContent
		{
			get { return activeContent; }
			set
			{
				if(activeContent != value)
				{
					if(activeContent != null)
					{
						activeContent.PropertyChanged -= ActiveContent_PropertyChanged;
						activeContent.IsOpen = false;
					}

					activeContent = value;
					if(activeContent != null)
					{
						activeContent.PropertyChanged += ActiveContent_PropertyChanged;
						FlyoutControl.StaysOpen = activeContent.StaysOpen;
					}
					else
						FlyoutControl.StaysOpen = false;
				}
			}
		}

		void ActiveContent_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			string propertyName = e.PropertyName;
			// A null or empty property name means every property changed, so both blocks run.
			if(string.IsNullOrEmpty(propertyName) || propertyName == nameof(GaltaVan.Mvvm.IFlyoutViewModel.IsOpen))
			{
				// Only closing is passed on; setting IsOpen to true on the view model does not
				// open the flyout.
				if(!activeContent.IsOpen)
				{
					FlyoutControl.IsOpen = false;
				}
			}

			if(string.IsNullOrEmpty(propertyName) || propertyName == nameof(GaltaVan.Mvvm.IFlyoutViewModel.StaysOpen))
			{
				var flyoutControl = this.FlyoutControl;
				if(activeContent.IsOpen && activeContent.StaysOpen)
				{
					// Show immediately
					flyoutControl.AnimationDuration = TimeSpan.Zero;
				}
				else
				{
					// Away from the stay-open state, the 500 ms animation is restored through the
					// dispatcher at Render priority instead of at once.
					flyoutControl.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
					{
						flyoutControl.AnimationDuration = TimeSpan.FromMilliseconds(500);
					}));
				}

				flyoutControl.StaysOpen = activeContent.StaysOpen;
			}
		}

		public void Show(object target, object viewModel)
		{
			InitFlyoutControl();

			var flyoutControl = this.FlyoutControl;
			if(flyoutControl != null)
			{
				UIElement newTarget = GetUIElement(target);

				// Precedence groups this as (active target passed again) or (no UIElement found);
				// either case closes the flyout and clears the active view model.
				if(activeTarget != null && newTarget == activeTarget || newTarget == null)
				{
					this.ActiveContent = null;
					this.activeTarget = null;
					flyoutControl.IsOpen = false;
					flyoutControl.PlacementTarget = null;
					return;
				}

				// Empty content, or content that is still the created view, counts as the
				// service's own. A template then builds a fresh view on every call. Without a
				// template, FrameworkElement content gets the view model as DataContext, and
				// anything else is replaced by the view model itself.
				if(flyoutControl.Content == null || flyoutControl.Content == createdView)
				{
					if(this.ViewTemplate != null || this.ViewTemplateSelector != null)
					{
						createdView = base.CreateAndInitializeView(null, viewModel, null, null, null);
						flyoutControl.Content = createdView;
					}
					else if(flyoutControl.Content is FrameworkElement content)
					{
						content.DataContext = viewModel;
					}
					else
						flyoutControl.Content = viewModel;
				}
				else if(flyoutControl.Content is FrameworkElement content)
				{
					// Content placed from outside is kept, and only its DataContext changes.
					content.DataContext = viewModel;
				}
				else
					flyoutControl.Content = viewModel;

				activeTarget = newTarget;
				// A view model that is not an IFlyoutViewModel leaves ActiveContent null, so no
				// IsOpen or StaysOpen syncing happens.
				this.ActiveContent = viewModel as GaltaVan.Mvvm.IFlyoutViewModel;
				flyoutControl.PlacementTarget = activeTarget;
				flyoutControl.IsOpen = activeTarget != null;

				if(activeContent != null)
					activeContent.IsOpen = flyoutControl.IsOpen;
			}
		}

		protected override void OnAttached()
		{
			base.OnAttached();

			var flyoutControl = this.FlyoutControl;
			// A control bound before attaching is hooked here, because UpdateFlyoutControl only
			// hooks Closed while IsAttached is true.
			if(flyoutControl != null)
				flyoutControl.Closed += flyoutControl_Closed;
		}

		protected override void OnDetaching()
		{
			// Clearing the property first runs UpdateFlyoutControl, which unhooks Closed and
			// closes the flyout before the created control leaves its panel.
			this.FlyoutControl = null;
			if(createdFlyoutControl != null)
			{
				if(createdFlyoutControl.Parent is Panel parentPanel)
				{
					parentPanel.Children.Remove(createdFlyoutControl);
				}

				createdFlyoutControl = null;
			}

			base.OnDetaching();
		}

		void InitFlyoutControl()
		{
			// If no panel is found, FlyoutControl stays null and Show does nothing.
			if(FlyoutControl == null && createdFlyoutControl == null)
			{
				var container = FindContainer();
				if(container != null)
				{
					createdFlyoutControl = new MyFlyoutControl();
					createdFlyoutControl.FollowTarget = true;
					createdFlyoutControl.Padding = new Thickness(4);
					createdFlyoutControl.Settings = new FlyoutSettings { Placement = FlyoutPlacement.Bottom };
					container.Children.Add(createdFlyoutControl);
					FlyoutControl = createdFlyoutControl;
				}
			}
		}

		Panel FindContainer()
		{
			DependencyObject currObject = AssociatedObject;
			while(currObject != null)
			{
				if(currObject is Panel panel)
					return panel;
				// Follows only ContentControl.Content: for a Window whose Content is a Grid, the
				// Grid is returned, and any other non-panel ends the search with null.
				currObject = (currObject as ContentControl)?.Content as DependencyObject;
			}
			return null;
		}

		static UIElement GetUIElement(object currObject)
		{
			// Climbs FrameworkContentElement.Parent links until it reaches a UIElement; any other
			// kind of object gives null.
			UIElement res = currObject as UIElement;
			while(currObject != null && res == null)
			{
				if(currObject is FrameworkContentElement currFCH)
					currObject = currFCH.Parent;
				else
					currObject = null;
				res = currObject as UIElement;
			}
			return res;
		}

		void UpdateFlyoutControl(FlyoutControl newFlyoutControl, FlyoutControl oldFlyoutControl)
		{
			if(oldFlyoutControl != null)
			{
				oldFlyoutControl.Closed -= flyoutControl_Closed;
				oldFlyoutControl.IsOpen = false;
				oldFlyoutControl.PlacementTarget = null;
			}
			// Any control change forgets the target, so the next Show opens the flyout instead of
			// toggling it closed.
			activeTarget = null;
			if(IsAttached)
			{
				if(newFlyoutControl != null)
					newFlyoutControl.Closed += flyoutControl_Closed;
			}
		}

		void flyoutControl_Closed(object sender, EventArgs e)
		{
			var flyoutControl = this.FlyoutControl;
			// Ignores Closed from a control that is no longer bound, or when the flyout has since
			// moved to another target.
			if((object)flyoutControl == sender && flyoutControl.PlacementTarget == activeTarget)
			{
				// A view model that is open and wants to stay open keeps its state even though the
				// control closed.
				if(activeContent != null && activeContent.IsOpen && activeContent.StaysOpen)
				{
					return;
				}

				activeTarget = null;
				this.ActiveContent = null;
			}
		}
	}

	/// <summary>
	/// A flag makes repeated SubscribeWindowCore calls subscribe only once, and makes
	/// UnsubscribeWindowCore act only after a subscribe.
	/// </summary>
	public class MyFlyoutControl : FlyoutControl
	{
		public MyFlyoutControl() : base()
		{

		}

		static GaltaVan.Diagnostics.ILogger DbgLogger = GaltaVan.Diagnostics.LoggerManager.GetLogger("-GaltaVan.Services.MyFlyoutControl");

		bool isSubscribing;

		protected override void SubscribeWindowCore()
		{
			if(!isSubscribing)
			{
				isSubscribing = true;

				base.SubscribeWindowCore();
			}
		}

		protected override void UnsubscribeWindowCore()
		{
			if(isSubscribing)
			{
				base.UnsubscribeWindowCore();
				isSubscribing = false;
			}
		}
	}
}
