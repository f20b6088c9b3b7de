using System;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    /// <summary>
    /// A hover button attached to a graph element.
    /// </summary>
    public interface IGraphElementPanelButtonView
    {
        /// <summary>
        /// Shows panel button and returns the panel button's bounds in container coordinates.
        /// </summary>
        RectangleD ShowPanelButton(
            RectangleD elementContainerBounds, 
            PointD hoverContainerLocation);

        /// <summary>
        /// Call this when the hover ends. IsMouseOverPanelButton lets the caller keep the button
        /// while the pointer is on it.
        /// </summary>
        void HidePanelButton();

        event EventHandler PanelButtonClick;

        event EventHandler PanelButtonHover;

        bool IsMouseOverPanelButton { get; }
    }
}
