/*
 * Event handler signature that carries DynamicToolTipEventArgs.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GaltaVan.NetMemProfiler.WpfControls
{
    public delegate void DynamicToolTipEventHandler(Object source, DynamicToolTipEventArgs e);
}
