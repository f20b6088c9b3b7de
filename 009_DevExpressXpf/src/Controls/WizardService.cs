/*
 * Exposes back, forward and navigate operations for a Wizard through IWizardService, forwarding
 * each call to the wizard's Controller. An explicit Wizard property value sets the target.
 * Otherwise the associated object is used if it is already a loaded Wizard, or else a Wizard is
 * searched for from it once it loads. Whenever the target changes, the service registers itself on
 * the new wizard's controller and binds six of the wizard's properties to its own. It then
 * unregisters from the previous wizard and clears those properties there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Threading;
using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;

namespace DevExpress.Xpf.Controls {
    [TargetType(typeof(Wizard))]
    public class WizardService : ViewServiceBase, IWizardService {
		public static readonly DependencyProperty ClearDataContextOnNavigationProperty;
		public static readonly DependencyProperty PageGeneratorTemplateProperty;
		public static readonly DependencyProperty PageGeneratorTemplateSelectorProperty;
		public static readonly DependencyProperty WizardProperty;

		/// <summary>
		/// Registers the four properties with defaults of false and null. Only Wizard gets a change
		/// callback, so only an explicit assignment replaces an already resolved target.
		/// </summary>
		static WizardService() {
			var dProp = DependencyPropertyRegistrator<WizardService>.New();
			dProp.Register(d => d.ClearDataContextOnNavigation, out ClearDataContextOnNavigationProperty, false)
				 .Register(d => d.PageGeneratorTemplate,	    out PageGeneratorTemplateProperty,	   (DataTemplate)null)
				 .Register(d => d.PageGeneratorTemplateSelector, out PageGeneratorTemplateSelectorProperty, (DataTemplateSelector)null)
				 .Register(d => d.Wizard,						out WizardProperty,						   (Wizard)null, (d, oldValue, newValue) => d.OnWizardChanged(oldValue, newValue));
		}

		public bool ClearDataContextOnNavigation {
			get { return (bool)GetValue(ClearDataContextOnNavigationProperty); }
			set { SetValue(ClearDataContextOnNavigationProperty, value); }
		}
		public DataTemplate PageGeneratorTemplate {
			get { return (DataTemplate)GetValue(PageGeneratorTemplateProperty); }
			set { SetValue(PageGeneratorTemplateProperty, value); }
		}
		public DataTemplateSelector PageGeneratorTemplateSelector {
			get { return (DataTemplateSelector)GetValue(PageGeneratorTemplateSelectorProperty); }
			set { SetValue(PageGeneratorTemplateSelectorProperty, value); }
		}
		public Wizard Wizard {
			get { return (Wizard)GetValue(WizardProperty); }
			set { SetValue(WizardProperty, value); }
		}

		protected override bool AllowAttachInDesignMode { get { return true; } }

		Wizard _ActualWizard;
		Wizard ActualWizard {
			get { return _ActualWizard; }
			set {
				if(_ActualWizard == value)
					return;
				var oldValue = _ActualWizard;
				_ActualWizard = value;
				OnActualWizardChanged(oldValue, value);
			}
		}
		object IWizardService.Current { get { return ActualWizard.Controller.CurrentPage; } }

		public void GoBack(object parameter) {
			CheckWizard();
			ActualWizard.Controller.Back(parameter);
		}
		public void GoForward(object parameter) {
			CheckWizard();
			ActualWizard.Controller.Next(parameter);
		}
		public void Navigate(string viewType, object viewModel, object parameter, object parentViewModel) {
			CheckWizard();
			ActualWizard.Controller.Navigate(viewType, viewModel, parameter, parentViewModel);
		}
		/// <summary>
		/// Resolves the target lazily when none is set, preferring the Wizard property over the
		/// associated object. Throws InvalidOperationException with ExceptionWizardNotSet when
		/// neither yields a Wizard, and each public navigation method calls it first.
		/// </summary>
		protected void CheckWizard() {
			if(ActualWizard == null)
				ActualWizard = Wizard ?? AssociatedObject as Wizard;
			if(ActualWizard == null)
				throw new InvalidOperationException(ExceptionWizardNotSet);
		}
		/// <summary>
		/// An already loaded associated object is used directly, but only if it is a Wizard.
		/// Otherwise resolution waits for Loaded.
		/// </summary>
		protected override void OnAttached() {
			base.OnAttached();
			if(AssociatedObject.IsLoaded)
				SetActualWizard(AssociatedObject as Wizard);
			else
				AssociatedObject.Loaded += OnAssociatedObjectLoaded;
		}
		protected override void OnDetaching() {
			AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
			base.OnDetaching();
		}
		void IWizardService.GoBack(object param) {
			GoBack(param);
		}
		void IWizardService.GoForward(object param) {
			GoForward(param);
		}
		void IWizardService.Navigate(string viewType, object viewModel, object param, object parentViewModel) {
			Navigate(viewType, viewModel, param, parentViewModel);
		}

		/// <summary>
		/// Binds the new wizard before releasing the old one. Each binding uses this service as its
		/// source, so later changes here, including to ViewLocator and the view template properties
		/// declared outside this class, reach the wizard. ClearValue on the old wizard removes
		/// those bindings.
		/// </summary>
		void OnActualWizardChanged(Wizard oldValue, Wizard value) {
			if(value != null) {
				value.Controller.WizardService = this;
				value.SetBinding(Wizard.ClearDataContextOnNavigationProperty, new Binding("ClearDataContextOnNavigation") { Source = this });
				value.SetBinding(Wizard.ViewLocatorProperty, new Binding("ViewLocator") { Source = this });
				value.SetBinding(Wizard.ViewTemplateProperty, new Binding("ViewTemplate") { Source = this });
				value.SetBinding(Wizard.ViewTemplateSelectorProperty, new Binding("ViewTemplateSelector") { Source = this });
				value.SetBinding(Wizard.PageGeneratorTemplateProperty, new Binding("PageGeneratorTemplate") { Source = this });
				value.SetBinding(Wizard.PageGeneratorTemplateSelectorProperty, new Binding("PageGeneratorTemplateSelector") { Source = this });
			}
			if(oldValue != null) {
				oldValue.Controller.WizardService = null;
				oldValue.ClearValue(Wizard.ClearDataContextOnNavigationProperty);
				oldValue.ClearValue(Wizard.ViewLocatorProperty);
				oldValue.ClearValue(Wizard.ViewTemplateProperty);
				oldValue.ClearValue(Wizard.ViewTemplateSelectorProperty);
				oldValue.ClearValue(Wizard.PageGeneratorTemplateProperty);
				oldValue.ClearValue(Wizard.PageGeneratorTemplateSelectorProperty);
			}
		}
		/// <summary>
		/// Unsubscribes first so the search runs only on the first load, then looks upward from the
		/// associated object with LayoutHelper.FindParentObject.
		/// </summary>
		void OnAssociatedObjectLoaded(object sender, RoutedEventArgs e) {
			AssociatedObject.Loaded -= OnAssociatedObjectLoaded;
			SetActualWizard(LayoutHelper.FindParentObject<Wizard>(AssociatedObject));
		}
		/// <summary>
		/// An explicit value always replaces the target; assigning null unbinds the previous
		/// wizard.
		/// </summary>
		void OnWizardChanged(Wizard oldValue, Wizard newValue) {
			ActualWizard = newValue;
		}
		/// <summary>
		/// Fills only an empty target, so a Wizard set through the property is not replaced by one
		/// found from the associated object.
		/// </summary>
		void SetActualWizard(Wizard frame) {
			if(ActualWizard == null)
				ActualWizard = frame;
		}

		internal const string ExceptionWizardNotSet = "Navigation failed because the Wizard property has not been set. Try to attach WizardService directly to Wizard.";
	}
}
