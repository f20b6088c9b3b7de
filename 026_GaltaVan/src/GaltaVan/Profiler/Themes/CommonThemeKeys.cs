using System.Windows;

namespace GaltaVan.Profiler.Themes
{
    /// <summary>
    /// Keys for shared theme resources. The remarks give the expected resource type where it is
    /// known.
    /// </summary>
    public enum CommonThemeKeys
    {
        /// <summary>
        /// navbar text
        /// </summary>
        NavBarItemForeground,

        /// <summary>
        /// navbar - group header/item background
        /// </summary>
        NavBarGroupBackground,

        /// <summary>
        /// Information box/notifications foreground
        /// </summary>
        InfoForeground,

        /// <summary>
        /// Information box/notifications background
        /// </summary>
        InfoBackground,

        /// <summary>
        /// Tooltip text
        /// </summary>
        ToolTipForeground,

        /// <summary>
        /// Tooltip background
        /// </summary>
        ToolTipBackground,
        
        /// <summary>
        /// The key for the information box border, which pairs with InfoForeground and
        /// InfoBackground.
        /// </summary>
        InfoBorder,

        /// <summary>
        /// Background, used for instance for snapshot comparison max memory usage
        /// </summary>
        Background,


        /// <summary>
        /// Memory layout panels,  used for instance for snapshot comparison max memory usage
        /// </summary>
        /// <remarks>
        /// Type: Style
        /// </remarks>
        LayoutPanelStyle,


        /// <remarks>
        /// Type: Brush
        /// </remarks>
        Foreground,

        /// <summary>
        /// "Faded" text and borders, used for instance for snapshot comparison max memory usage
        /// </summary>
        /// <remarks>
        /// Type: Brush
        /// </remarks>
        Faded,

        /// <summary>
        /// Background used for instance form object editing type resolving.
        /// </summary>
        /// <remarks>
        /// Type: Brush
        /// </remarks>
        EditorBackground,

        /// <summary>
        /// Specifies source code background color
        /// </summary>
        /// <remarks>
        /// Type: Brush
        /// </remarks>
        SourceCodeBackground,

        /// <summary>
        /// Specifies source code foreground/text color
        /// </summary>
        /// <remarks>
        /// Type: Brush
        /// </remarks>
        SourceCodeForeground,
    }
}
