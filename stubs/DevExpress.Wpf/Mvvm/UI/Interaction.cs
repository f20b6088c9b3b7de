// Stand-in for DevExpress MVVM UI: the attached Behaviors collection through which XAML attaches behaviors (and services) to an element.
using System.Collections.ObjectModel;
using System.Windows;

namespace DevExpress.Mvvm.UI.Interactivity
{
    /// <summary>The behaviors of one element: each is attached to the element when added and detached when removed.</summary>
    public sealed class BehaviorCollection : ObservableCollection<Behavior>
    {
        DependencyObject associatedObject;

        internal void Attach(DependencyObject obj)
        {
            associatedObject = obj;
            foreach (Behavior behavior in this)
                behavior.Attach(obj);
        }

        internal void Detach()
        {
            foreach (Behavior behavior in this)
                behavior.Detach();
            associatedObject = null;
        }

        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            if (associatedObject != null)
                item.Attach(associatedObject);
        }

        protected override void SetItem(int index, Behavior item)
        {
            this[index].Detach();
            base.SetItem(index, item);
            if (associatedObject != null)
                item.Attach(associatedObject);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Detach();
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (Behavior behavior in this)
                behavior.Detach();
            base.ClearItems();
        }
    }

    /// <summary>Holds the behaviors of an element (XAML: &lt;dxmvvm:Interaction.Behaviors&gt;).</summary>
    public static class Interaction
    {
        public static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached("Behaviors", typeof(BehaviorCollection), typeof(Interaction),
            new PropertyMetadata(null, OnBehaviorsChanged));

        /// <summary>The element's collection, created (and attached) on first use.</summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }

        public static void SetBehaviors(DependencyObject obj, BehaviorCollection value)
        {
            obj.SetValue(BehaviorsProperty, value);
        }

        static void OnBehaviorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BehaviorCollection)e.OldValue)?.Detach();
            ((BehaviorCollection)e.NewValue)?.Attach(d);
        }
    }
}
