/*
 * Lets the generic selector strategy drive a PageView. Register maps PageView to SelectorStrategy
 * over PageViewWrapper in the default manager, and the wrapper forwards each member to Target,
 * which must be set first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.WindowsUI;

namespace DevExpress.Mvvm.UI.ModuleInjection {
    public static class PageViewStrategyRegistrator {
        public static void Register() {
            StrategyManager.Default.RegisterStrategy<PageView, SelectorStrategy<PageView, PageViewWrapper>>();
        }
    }

    public class PageViewWrapper : ISelectorWrapper<PageView> {
        public PageView Target { get; set; }
        /// <summary>
        /// A non-null value that is not IEnumerable makes the cast throw.
        /// </summary>
        public object ItemsSource { get { return Target.ItemsSource; } set { Target.ItemsSource = (System.Collections.IEnumerable)value; } }
        public DataTemplate ItemTemplate { get { return Target.ContentTemplate; } set { Target.ContentTemplate = value; } }
        public DataTemplateSelector ItemTemplateSelector { get { return Target.ContentTemplateSelector; } set { Target.ContentTemplateSelector = value; } }
        public object SelectedItem { get { return Target.SelectedItem; } set { Target.SelectedItem = value; } }
        public event EventHandler SelectionChanged {
            // Removal builds a new delegate over the same value.Invoke, which compares equal to
            // the one added, so passing the same handler detaches it.
            add { Target.SelectionChanged += new SelectionChangedEventHandler(value.Invoke); }
            remove { Target.SelectionChanged -= new SelectionChangedEventHandler(value.Invoke); }
        }
    }
}
