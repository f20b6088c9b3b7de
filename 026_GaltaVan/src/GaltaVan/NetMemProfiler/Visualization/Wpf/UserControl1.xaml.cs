/*
 * Hosts a graph view control and raises ValueChanged, with empty arguments, whenever the slider
 * handler fires. Listeners must read the value elsewhere, and View exposes the hosted control
 * within the assembly.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.Visualization.Wpf
{
    /// <summary>
    /// Interaction logic for UserControl1.xaml
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        public UserControl1()
        {
            this.InitializeComponent();
   
        }

        internal WpfGraphViewControl View
        {
            get { return this.graphViewControl; }
        }

        internal event EventHandler ValueChanged;

        private void normPowerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (ValueChanged != null)
                ValueChanged(this, EventArgs.Empty);
        }
    }
}
