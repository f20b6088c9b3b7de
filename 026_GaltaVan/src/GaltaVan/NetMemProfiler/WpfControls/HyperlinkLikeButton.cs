using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.WpfControls
{
	/// <summary>
	/// HyperlinkLikeButton is a Button with its own default style.
	/// </summary>
    public class HyperlinkLikeButton:Button
    {
        static HyperlinkLikeButton()
        { 
            // Points the default style key at this type, so the theme style keyed by
            // HyperlinkLikeButton replaces the normal Button appearance.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(HyperlinkLikeButton), 
                                                                      new FrameworkPropertyMetadata(typeof(HyperlinkLikeButton)));
        }
    }
}
