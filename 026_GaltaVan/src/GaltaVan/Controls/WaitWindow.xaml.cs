/*
 * A WPF window showing a text message in its infoLabel element, which Message reads or replaces
 * after construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace GaltaVan.Controls {
	/// <summary>
	/// Interaction logic for WaitWindow.xaml
	/// </summary>
	public partial class WaitWindow : Window {
		public WaitWindow() {
            InitializeComponent();
		}

		/// <summary>
		/// InitializeComponent must run first so that infoLabel exists before its text is set.
		/// </summary>
		public WaitWindow(Window owner, string msg) {
            InitializeComponent();
            Owner = owner;
            infoLabel.Text = msg;
		}

        public string Message
        {
            get { return infoLabel.Text; }
            set { infoLabel.Text = value;}
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
        }
	}
}
