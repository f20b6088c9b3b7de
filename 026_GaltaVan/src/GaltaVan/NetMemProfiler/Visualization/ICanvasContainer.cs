/*
 * Host of an AnimatedCanvas. It adds mouse capture, conversion between screen and container
 * points, render invalidation with a Render event, current and target bounds with a change event,
 * and context menus to layer drawing.
 */
using System;
using System.Collections.Generic;
using GaltaVan.Mvvm;
using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public interface ICanvasContainer : ICanvasLayerProvider
    {
        AnimatedCanvas Canvas { get; }

        void CaptureMouse();

        void ReleaseCapture();

        /// <summary>
        /// ToScreen and ScreenToContainer convert in opposite directions, between double-based
        /// PointD and integer System.Drawing.Point.
        /// </summary>
        System.Drawing.Point ToScreen(PointD containerPoint);

        PointD ScreenToContainer(System.Drawing.Point point);

        void InvalidateRender();

        event EventHandler Render;

        RectangleD TargetContainerBounds { get; }

        RectangleD ContainerBounds { get; }

        RectangleD TargetEffectiveContainerBounds { get; }

        RectangleD EffectiveContainerBounds { get; }

        event EventHandler ContainerBoundsChanged;

        void ShowContextMenu(PointD position, IList<NewCommandData> commands);
    }
}
