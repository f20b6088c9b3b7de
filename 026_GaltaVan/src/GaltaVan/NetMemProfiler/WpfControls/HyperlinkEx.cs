using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace GaltaVan.NetMemProfiler.WpfControls
{
	/// <summary>
	/// HyperlinkEx is a Hyperlink supporting IsExternalUri dependency property.
	/// </summary>
    public class HyperlinkEx:System.Windows.Documents.Hyperlink
    {
        /// <summary>
        /// Identifies the IsExternalUri dependency property.
        /// </summary>
        public static readonly DependencyProperty IsExternalUriProperty;

        /// <summary>
        /// Initialize the IsExternalUriProperty to false and overrides the framework metadata.
        /// </summary>
        static HyperlinkEx()
        {
            // Defaults to false, so links only leave the application when explicitly flagged.
            IsExternalUriProperty = DependencyProperty.Register("IsExternalUri", 
                                                                typeof(bool),
                                                                typeof(HyperlinkEx),
                                                                new PropertyMetadata(false));
            // Makes the theme look up a style keyed by HyperlinkEx rather than reusing the
            // Hyperlink style.
            FrameworkContentElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(HyperlinkEx), new FrameworkPropertyMetadata(typeof(HyperlinkEx)));

        }
        
        /// <summary>
        /// Constructor.
        /// </summary>
        public HyperlinkEx()
        {
            this.RequestNavigate += HyperlinkEx_RequestNavigate;
        }

        /// <summary>
        /// Handler for the RequestNavigate event
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">The RequestNavigateEventArgs.</param>
        private void HyperlinkEx_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // A link without a NavigateUri, or one not flagged external, is left to normal
            // Hyperlink navigation.
            if (IsExternalUri && NavigateUri != null)
            {
                String destination = NavigateUri.AbsoluteUri;
                try
                {
                    // Hands the absolute URI to the operating system shell, so the system's
                    // default handler for that scheme, such as the browser, opens it instead of
                    // WPF navigation.
                    Process.Start(new ProcessStartInfo(destination));
                    // Marked handled only after the process starts; if starting fails, the
                    // exception is swallowed and the event stays unhandled for other handlers.
                    e.Handled = true;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Gets or sets the IsExternalUri dependency property.
        /// </summary>
        public bool IsExternalUri
        {
            get { return (bool)GetValue(IsExternalUriProperty); }
            set { SetValue(IsExternalUriProperty, value); }
        }
    }
}
