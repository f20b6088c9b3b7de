/*
 * Adapts a WizardPage to the wizard navigation interfaces. The constructor binds the view model's
 * dependency properties to the page's Allow flags, its DataContext, and its next and previous
 * pages. Changes to the four flags are raised as PropertyChanged. Each interface member asks the
 * page's DataContext first when it implements that interface, and otherwise falls back to the
 * page's own flag. The view model also listens to the current DataContext and forwards its change
 * notices for the four Can properties, so bindings refresh whichever source supplies the value.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI.Native;
using IWizardBackCommand = DevExpress.Mvvm.ISupportWizardBackCommand;
using IWizardCancelCommand = DevExpress.Mvvm.ISupportWizardCancelCommand;
using IWizardFinishCommand = DevExpress.Mvvm.ISupportWizardFinishCommand;
using IWizardNextCommand = DevExpress.Mvvm.ISupportWizardNextCommand;
namespace DevExpress.Xpf.Controls {
	class WizardPageViewModel : DependencyObject, IWizardFinishCommand, IWizardNextCommand, IWizardBackCommand, IWizardCancelCommand, ISupportCustomNavigation, INotifyPropertyChanged {
		public static readonly DependencyProperty CanCancelProperty;
		public static readonly DependencyProperty CanFinishProperty;
		public static readonly DependencyProperty CanGoBackProperty;
		public static readonly DependencyProperty CanGoForwardProperty;
		public static readonly DependencyProperty ContextProperty;
		public static readonly DependencyProperty NextPageProperty;
		public static readonly DependencyProperty PreviousPageProperty;
		/// <summary>
		/// The four flags default to false and the others to null. Only the flags raise
		/// PropertyChanged. Context's callback moves the change subscription to the new data
		/// context. NextPage and PreviousPage have no callback, so changes to them raise no
		/// notification.
		/// </summary>
		static WizardPageViewModel() {
			DependencyPropertyRegistrator<WizardPageViewModel>.New()
				.Register(d => d.CanCancel, out CanCancelProperty, false, (d, e) => d.RaisePropertyChanged(e))
				.Register(d => d.CanFinish, out CanFinishProperty, false, (d, e) => d.RaisePropertyChanged(e))
				.Register(d => d.CanGoBack, out CanGoBackProperty, false, (d, e) => d.RaisePropertyChanged(e))
				.Register(d => d.CanGoForward, out CanGoForwardProperty, false, (d, e) => d.RaisePropertyChanged(e))
				.Register(d => d.Context, out ContextProperty, null, (d, e) => d.OnContextChanged(e.OldValue))
				.Register(d => d.NextPage, out NextPageProperty, null)
				.Register(d => d.PreviousPage, out PreviousPageProperty, null);
		}
		/// <summary>
		/// Builds a binding whose source is a specific object rather than an inherited DataContext.
		/// The path is taken from the source dependency property.
		/// </summary>
		static void SetBinding(DependencyObject target, DependencyProperty targetProperty, object source, DependencyProperty sourceProperty) {
			BindingOperations.SetBinding(target, targetProperty, new Binding() { Path = new PropertyPath(sourceProperty), Source = source });
		}
		/// <summary>
		/// Owner must be set before the bindings, since each binding uses it as its source. When
		/// the bound DataContext becomes non-null, OnContextChanged fires and hooks the listener.
		/// </summary>
		public WizardPageViewModel(WizardPage owner) {
			Owner = owner;
			SetBinding(this, CanCancelProperty, Owner, WizardPage.AllowCancelProperty);
			SetBinding(this, CanFinishProperty, Owner, WizardPage.AllowFinishProperty);
			SetBinding(this, CanGoBackProperty, Owner, WizardPage.AllowBackProperty);
			SetBinding(this, CanGoForwardProperty, Owner, WizardPage.AllowNextProperty);
			SetBinding(this, ContextProperty, Owner, FrameworkElement.DataContextProperty);
			SetBinding(this, NextPageProperty, Owner, WizardPage.NextPageProperty);
			SetBinding(this, PreviousPageProperty, Owner, WizardPage.PreviousPageProperty);
		}
		public event PropertyChangedEventHandler PropertyChanged;
		public bool CanCancel {
			get { return (bool)GetValue(CanCancelProperty); }
			set { SetValue(CanCancelProperty, value); }
		}
		public bool CanFinish {
			get { return (bool)GetValue(CanFinishProperty); }
			set { SetValue(CanFinishProperty, value); }
		}
		public bool CanGoBack {
			get { return (bool)GetValue(CanGoBackProperty); }
			set { SetValue(CanGoBackProperty, value); }
		}
		public bool CanGoForward {
			get { return (bool)GetValue(CanGoForwardProperty); }
			set { SetValue(CanGoForwardProperty, value); }
		}
		public object Context {
			get { return GetValue(ContextProperty); }
			set { SetValue(ContextProperty, value); }
		}
		public object NextPage {
			get { return GetValue(NextPageProperty); }
			set { SetValue(NextPageProperty, value); }
		}
		public object PreviousPage {
			get { return GetValue(PreviousPageProperty); }
			set { SetValue(PreviousPageProperty, value); }
		}
		public WizardPage Owner { get; private set; }
		/// <summary>
		/// Unhooks the previous context before hooking the new one, so only the current data
		/// context forwards notices. Without the removal, a replaced context would keep raising
		/// events on this view model and keep a reference to it.
		/// </summary>
		void OnContextChanged(object oldValue) {
			(oldValue as INotifyPropertyChanged).Do(x => x.PropertyChanged -= OnContextPropertyChanged);
			(Context as INotifyPropertyChanged).Do(x => x.PropertyChanged += OnContextPropertyChanged);
		}
		/// <summary>
		/// Forwards a context notice only for the four Can properties, under the same name, so
		/// listeners re-read the interface value. Other property names are ignored. The names come
		/// from the interface members themselves.
		/// </summary>
		void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e) {
			if(e.PropertyName == ExpressionHelper.GetPropertyName<IWizardNextCommand, bool>(x => x.CanGoForward)) {
				RaisePropertyChanged(e.PropertyName);
				return;
			}
			if(e.PropertyName == ExpressionHelper.GetPropertyName<IWizardFinishCommand, bool>(x => x.CanFinish)) {
				RaisePropertyChanged(e.PropertyName);
				return;
			}
			if(e.PropertyName == ExpressionHelper.GetPropertyName<IWizardCancelCommand, bool>(x => x.CanCancel)) {
				RaisePropertyChanged(e.PropertyName);
				return;
			}
			if(e.PropertyName == ExpressionHelper.GetPropertyName<IWizardBackCommand, bool>(x => x.CanGoBack)) {
				RaisePropertyChanged(e.PropertyName);
			}
		}
		void RaisePropertyChanged(DependencyPropertyChangedEventArgs e) {
			RaisePropertyChanged(e.Property.Name);
		}
		/// <summary>
		/// The handler is copied to a local first so that a listener removed between the null check
		/// and the call cannot cause a null reference.
		/// </summary>
		void RaisePropertyChanged(string name) {
			var handler = PropertyChanged;
			if(handler != null) {
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
		/// <summary>
		/// Example: if the DataContext implements IWizardFinishCommand and returns false, Finish is
		/// unavailable even when the page's AllowFinish is true. When the context does not
		/// implement the interface, the bound AllowFinish value decides. The other three interface
		/// getters follow the same rule.
		/// </summary>
		bool IWizardFinishCommand.CanFinish {
			get { return (Context as IWizardFinishCommand).Return(x => x.CanFinish, () => CanFinish); }
		}
		/// <summary>
		/// Finish, like the other actions, reaches only a DataContext that implements the
		/// interface. Otherwise the call does nothing and leaves the CancelEventArgs unchanged.
		/// </summary>
		void IWizardFinishCommand.OnFinish(CancelEventArgs e) {
			(Context as IWizardFinishCommand).Do(x => x.OnFinish(e));
		}
		bool IWizardBackCommand.CanGoBack {
			get { return (Context as IWizardBackCommand).Return(x => x.CanGoBack, () => CanGoBack); }
		}
		void IWizardBackCommand.OnGoBack(CancelEventArgs e) {
			(Context as IWizardBackCommand).Do(x => x.OnGoBack(e));
		}
		bool IWizardNextCommand.CanGoForward {
			get { return (Context as IWizardNextCommand).Return(x => x.CanGoForward, () => CanGoForward); }
		}
		void IWizardNextCommand.OnGoForward(CancelEventArgs e) {
			(Context as IWizardNextCommand).Do(x => x.OnGoForward(e));
		}
		bool IWizardCancelCommand.CanCancel {
			get { return (Context as IWizardCancelCommand).Return(x => x.CanCancel, () => CanCancel); }
		}
		void IWizardCancelCommand.OnCancel(CancelEventArgs e) {
			(Context as IWizardCancelCommand).Do(x => x.OnCancel(e));
		}
	}
}
