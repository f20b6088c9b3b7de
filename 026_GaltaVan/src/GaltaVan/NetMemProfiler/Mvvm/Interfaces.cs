using GaltaVan.Mvvm;
using GaltaVan.NetMemProfiler.Controls;
using System.Windows.Controls;
using System.Windows;
using DevExpress.Xpf.Docking;
using DevExpress.Mvvm;

namespace GaltaVan.NetMemProfiler.Mvvm
{
    /// <summary>
    /// Tool tip whose content is built for each parameter when it is shown.
    /// </summary>
    public interface IDynamicToolTip
    {
        /// <summary>
        /// Initializes this tool tip for the specified parameter. 
        /// </summary>
        /// <param name="parameter">The parameter passed to the tool tip provider callback. 
        /// Either a string or an instance of ValueWithTag.</param>
        /// <param name="isTrimmed">Specifies whether the tool tip if the value is trimmed and a tool tip should be shown.</param>
        void Init(object parameter, bool isTrimmed);

        
        /// <summary>
        /// Releases what Init set up, before the tool tip is reused or discarded.
        /// </summary>
        void Cleanup();
    }

    /// <summary>
    /// Comparison operators for simple filters. Contains and StartsWith apply to text values.
    /// </summary>
    public enum SimpleOperatorType
    {
        Greater, 
        GreaterOrEqual,
        Less, 
        LessOrEqual,
        Equal, 
        NotEqual, 
        Contains, 
        StartsWith
    }
}
