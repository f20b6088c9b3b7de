/*
 * Defines the routed event arguments that carry a tool tip object, which a handler can set or
 * replace.
 */
#region Using directives

using System.Windows;

#endregion

namespace GaltaVan.NetMemProfiler.WpfControls
{
    public class DynamicToolTipEventArgs : RoutedEventArgs
    {
        public DynamicToolTipEventArgs( RoutedEvent routedEvent, object source )
            : base( routedEvent, source )
        {
        }

        public object ToolTip { get; set; }
    }
}
