// Stand-in for DevExpress MVVM UI: behaviors attached to a WPF element, and services that register themselves with the view model of the element they sit on.
using System;
using System.Windows;

namespace DevExpress.Mvvm.UI.Interactivity
{
    /// <summary>An object attached to one element; OnAttached and OnDetaching bracket the attachment.</summary>
    public abstract class Behavior : DependencyObject
    {
        readonly Type associatedType;

        protected Behavior(Type associatedType)
        {
            this.associatedType = associatedType;
        }

        protected DependencyObject AssociatedObjectCore { get; private set; }

        public bool IsAttached => AssociatedObjectCore != null;

        public void Attach(DependencyObject obj)
        {
            if (obj == AssociatedObjectCore)
                return;
            if (AssociatedObjectCore != null)
                throw new InvalidOperationException("The behavior is already attached to another object.");
            if (obj != null && !associatedType.IsInstanceOfType(obj))
                throw new InvalidOperationException("The behavior cannot be attached to " + obj.GetType());
            AssociatedObjectCore = obj;
            if (obj != null)
                OnAttached();
        }

        public void Detach()
        {
            if (AssociatedObjectCore == null)
                return;
            OnDetaching();
            AssociatedObjectCore = null;
        }

        protected virtual void OnAttached() { }

        protected virtual void OnDetaching() { }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T)) { }

        public T AssociatedObject => (T)AssociatedObjectCore;
    }

    /// <summary>A behavior that acts when something happens on its element (what happens is up to the subclass).</summary>
    public abstract class TriggerBase<T> : Behavior<T> where T : DependencyObject
    {
    }
}

namespace DevExpress.Mvvm.UI
{
    using DevExpress.Mvvm.UI.Interactivity;

    /// <summary>Turns the arguments of an event into a command parameter.</summary>
    public interface IEventArgsConverter
    {
        object Convert(object sender, object args);
    }

    /// <summary>
    /// A service on a view: while attached it is registered (under its Name, when set) in the
    /// service container of the element's DataContext, where the view model's service properties find it.
    /// </summary>
    public abstract class ServiceBase : Behavior<FrameworkElement>
    {
        IServiceContainer registeredIn;

        public string Name { get; set; }

        public bool YieldToParent { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.DataContextChanged += OnDataContextChanged;
            Register(AssociatedObject.DataContext);
        }

        protected override void OnDetaching()
        {
            AssociatedObject.DataContextChanged -= OnDataContextChanged;
            Register(null);
            base.OnDetaching();
        }

        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Register(e.NewValue);
        }

        void Register(object dataContext)
        {
            registeredIn?.UnregisterService(this);
            registeredIn = (dataContext as ISupportServices)?.ServiceContainer;
            registeredIn?.RegisterService(string.IsNullOrEmpty(Name) ? null : Name, this, YieldToParent);
        }
    }

    /// <summary>A service that shows views: it creates the view of a view model and tracks the window of its element.</summary>
    public abstract class ViewServiceBase : ServiceBase
    {
        Window window;

        public IViewLocator ViewLocator { get; set; }

        public DataTemplate ViewTemplate { get; set; }

        public System.Windows.Controls.DataTemplateSelector ViewTemplateSelector { get; set; }

        protected Window AssociatedWindow => window;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += OnLoaded;
            SubscribeWindow();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= OnLoaded;
            UnsubscribeWindow();
            base.OnDetaching();
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            SubscribeWindow();
        }

        void SubscribeWindow()
        {
            Window current = Window.GetWindow(AssociatedObject);
            if (current == window)
                return;
            UnsubscribeWindow();
            window = current;
            if (window != null)
                SubscribeWindowCore();
        }

        void UnsubscribeWindow()
        {
            if (window == null)
                return;
            UnsubscribeWindowCore();
            window = null;
        }

        protected virtual void SubscribeWindowCore() { }

        protected virtual void UnsubscribeWindowCore() { }

        /// <summary>
        /// Creates the view (from the template, else through the view locator, else the view model
        /// itself) and gives it the view model, its parameter and parent.
        /// </summary>
        protected object CreateAndInitializeView(string documentType, object viewModel, object parameter, object parentViewModel, object documentOwner)
        {
            object view;
            if (ViewTemplate != null || ViewTemplateSelector != null)
            {
                DataTemplate template = ViewTemplateSelector?.SelectTemplate(viewModel, AssociatedObject) ?? ViewTemplate;
                view = template.LoadContent();
            }
            else if (!string.IsNullOrEmpty(documentType))
                view = (ViewLocator ?? DevExpress.Mvvm.UI.ViewLocator.Default).ResolveView(documentType);
            else
                view = viewModel;
            if (view is FrameworkElement element && viewModel != null && !ReferenceEquals(view, viewModel))
                element.DataContext = viewModel;
            if (viewModel is ISupportParentViewModel child && parentViewModel != null && !ReferenceEquals(viewModel, parentViewModel))
                child.ParentViewModel = parentViewModel;
            return view;
        }
    }
}
