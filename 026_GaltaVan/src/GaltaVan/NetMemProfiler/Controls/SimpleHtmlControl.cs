namespace GaltaVan.NetMemProfiler.Controls
{
    /// <summary>
    /// Implements a simple Windows Forms control for displaying HTML text. The HTML text should not contain
    /// JavaScript, but can contain very basic HTML (only tested with very basic HTML so far... more
    /// complex HTML might cause unpredictable results. The class provides a few useful properties
    /// for configuring the behaviour with large HTML text, such as the MaxHeight and the AutoSizeHtml properties.
    /// </summary>
    /// <remarks>Warning: Should be used with care as it isn't extensively tested. Here be dragons.</remarks>
    public class SimpleHtmlControl : SimpleHtmlControlBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleHtmlControl"/> class.
        /// </summary>
        public SimpleHtmlControl()            
        {
        }

        /// <summary>
        /// Gets or sets the HTML text of the control.
        /// </summary>
        /// <remarks>Any JavaScript in the HTML text will not be executed, but is not guaranteed to be removed
        /// either at this point. The HTML should not contain JavaScript, and only contain static HTML.
        /// </remarks>
        public string HtmlText
        {
            // Public pass-through to HtmlTextCore, so setting null gives back an empty string and
            // an unchanged value does not reload the page.
            get { return HtmlTextCore; }
            set { HtmlTextCore = value; }
        }
    }


}
