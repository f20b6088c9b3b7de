using System;
using System.Windows;
using System.Windows.Controls;
namespace Magnifier
{
    /// <summary>
    /// Interaction logic for usercontrol1.xaml
    /// </summary>
    public partial class SliderControl : UserControl
    {
		EventHandler mostRecentHandler;
		/// <summary>
		/// Initializes a new instance of the <see cref="SliderControl"/> class.
		/// </summary>
        public SliderControl()
        {
            InitializeComponent();
			
		}

        private void Slider_ValueChanged_1(Object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// All three sliders share this handler. Listeners receive this control and
			// EventArgs.Empty, not which slider moved or its value.
			if (mostRecentHandler != null)
				mostRecentHandler(this, EventArgs.Empty);
		}
	}
}
