/*
 * Declares attached properties that let a view element carry a visible flag, an active flag, an
 * active item and two window-lifetime commands, with the static Get and Set accessors that XAML
 * and code use to read and write them. None of the registrations has a change callback, so setting
 * a value here only stores it on the element. Any reaction must come from bindings or from code
 * that reads the values back.
 */
using System;
using System.Windows;
using System.ComponentModel;
using DevExpress.Mvvm;
using System.Windows.Input;

namespace GaltaVan.Mvvm
{
    public static class Activator
    {
        public static readonly DependencyProperty VisibleProperty =
             DependencyProperty.RegisterAttached("Visible", typeof(bool), typeof(Activator), new PropertyMetadata(false));
        public static readonly DependencyProperty ActiveProperty =
             DependencyProperty.RegisterAttached("Active", typeof(bool), typeof(Activator), new PropertyMetadata(false));
        /// <summary>
        /// The closing command is typed as the DevExpress DelegateCommand&lt;CancelEventArgs&gt;,
        /// so it receives cancel arguments, and a plain ICommand cannot be stored here, unlike the
        /// closed command below.
        /// </summary>
        public static readonly DependencyProperty ClosingCommandProperty =
           DependencyProperty.RegisterAttached("ClosingCommand", typeof(DelegateCommand<CancelEventArgs>), typeof(Activator), new PropertyMetadata(null));

        public static readonly DependencyProperty ClosedCommandProperty =
            DependencyProperty.RegisterAttached("ClosedCommand", typeof(ICommand), typeof(Activator), new PropertyMetadata(null));

        /// <summary>
        /// Typed as object with a null default, so an item of any type can be stored.
        /// </summary>
        public static readonly DependencyProperty ActiveItemProperty =
            DependencyProperty.RegisterAttached("ActiveItem", typeof(object), typeof(Activator), new PropertyMetadata(null));
        public static bool GetVisible(DependencyObject obj)
        {
            return (bool)obj.GetValue(VisibleProperty);
        }
        public static void SetVisible(DependencyObject obj, bool value)
        {
            obj.SetValue(VisibleProperty, value);
        }

        public static bool GetActive(DependencyObject obj)
        {
            return (bool)obj.GetValue(ActiveProperty);
        }
        
        public static void SetActiveItem(DependencyObject obj, object value)
        {
            obj.SetValue(ActiveItemProperty, value);
        }

        public static object GetActiveItem(DependencyObject obj)
        {
            return obj.GetValue(ActiveItemProperty);
        }

        public static void SetActive(DependencyObject obj, bool value)
        {
            obj.SetValue(ActiveProperty, value);
        }

        public static DelegateCommand<CancelEventArgs> GetClosingCommand(DependencyObject obj)
        {
            return (DelegateCommand<CancelEventArgs>)obj.GetValue(ClosingCommandProperty);
        }

        public static void SetClosingCommand(DependencyObject obj, DelegateCommand<CancelEventArgs> value)
        {
            obj.SetValue(ClosingCommandProperty, value);
        }

        public static ICommand GetClosedCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(ClosedCommandProperty);
        }

        public static void SetClosedCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(ClosedCommandProperty, value);
        }
    }
}
