/*
 * Connects a scrollbar to the axis in a bound axis collection whose Id matches AxisId, rather than
 * taking the axis directly. Changes to the collection or to AxisId queue one deferred lookup on
 * the dispatcher, which assigns the found axis, or null, to Axis. UpdateAxisBindings then binds
 * the selected range and data range one way from that axis. Non-Default selection changes raised
 * by the scrollbar go back to the axis through ViewportManagerEx, and isUpdating stops that write
 * from re-entering the handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

using SciChart.Charting.Model;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Events;
using SciChart.Data.Model;

namespace GaltaVan.Charts
{
    public class SciChartScrollbarEx : SciChartScrollbar
    {
        /// <summary>
        /// True while an UpdateAxisCore call is queued, so repeated collection or id changes before
        /// it runs queue nothing more.
        /// </summary>
        private bool hasPendingAxisUpdate;
        /// <summary>
        /// Set while a selected range is being written back to the axis, so SelectedRangeChanged
        /// events raised during that write are ignored.
        /// </summary>
        private bool isUpdating;

        public SciChartScrollbarEx()
        {
            // This handler is the only path from scrollbar to axis; the bindings set in
            // UpdateAxisBindings carry values the other way.
            this.SelectedRangeChanged += this.SciChartScrollbarEx_SelectedRangeChanged;
        }

        public static readonly DependencyProperty AxisCollectionProperty =
            DependencyProperty.Register(nameof(AxisCollection), typeof(AxisCollection), typeof(SciChartScrollbarEx), new PropertyMetadata(null, UpdateAxisCollection));

        public static readonly DependencyProperty AxisIdProperty =
            DependencyProperty.Register(nameof(AxisId), typeof(string), typeof(SciChartScrollbarEx), new PropertyMetadata(null, (d, e) =>
            {
                ((SciChartScrollbarEx)d).UpdateAxis();
            }));

        public string AxisId
        {
            get => (string)this.GetValue(AxisIdProperty);
            set => this.SetValue(AxisIdProperty, value);
        }

        private static void UpdateAxisCollection(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SciChartScrollbarEx scrollbar = (SciChartScrollbarEx)d;
            // Only AxisCollection instances are tracked, and the old collection is released so it
            // stops triggering lookups after replacement.
            if (e.OldValue is AxisCollection oldCollection)
                oldCollection.CollectionChanged -= scrollbar.AxisCollection_CollectionChanged;

            if (e.NewValue is AxisCollection newCollection)
                newCollection.CollectionChanged += scrollbar.AxisCollection_CollectionChanged;

            scrollbar.UpdateAxis();
        }

        private void AxisCollection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.UpdateAxis();
        }

        private void UpdateAxis()
        {
            if (!this.hasPendingAxisUpdate)
            {
                this.hasPendingAxisUpdate = true;
                // Queuing at Render priority means a burst of changes, such as three axes added in
                // a row, triggers one lookup that sees the final collection.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Render, (Action)this.UpdateAxisCore);
            }
        }

        private void UpdateAxisCore()
        {
            // Cleared first so that a change made during this lookup queues a new one.
            this.hasPendingAxisUpdate = false;
            if (this.AxisCollection != null && !string.IsNullOrEmpty(this.AxisId))
            {
                IAxis selectedAxis = null;
                foreach (var axis in this.AxisCollection)
                {
                    if (axis is FrameworkElement e)
                    {
                        // Refreshes each visited axis's Id binding from its source before
                        // comparing, so a newly bound Id is read before the match.
                        var expr = e.GetBindingExpression(AxisCore.IdProperty);
                        expr?.UpdateTarget();
                    }

                    // The first match wins and stops the loop; if none matches, selectedAxis stays
                    // null and the scrollbar is detached.
                    if (axis.Id == this.AxisId)
                    {
                        selectedAxis = axis;
                        break;
                    }
                }

                this.UpdateAxis(selectedAxis);
            }
            else
                this.UpdateAxis(null);
        }

        private void UpdateAxis(IAxis axis)
        {
            // Skips assignment when the lookup finds the same axis again.
            if (this.Axis != axis)
                this.Axis = axis;
        }

        /// <summary>
        /// Does not call the base method; both ranges are bound one way from the axis.
        /// </summary>
        protected override void UpdateAxisBindings(IAxis axis)
        {
            if (axis != null)
            {
                Binding visibleRangeBinding = new Binding()
                {
                    Source = axis,
                    Path = new PropertyPath(AxisBase.VisibleRangeProperty),
                    Mode = BindingMode.OneWay,
                };

                this.SetBinding(SelectedRangeProperty, visibleRangeBinding);
                Binding dataRangeBinding = new Binding()
                {
                    Source = axis,
                    Path = new PropertyPath(ViewportManagerEx.ScaledDataRangeProperty),
                    Mode = BindingMode.OneWay,
                };

                this.SetBinding(DataRangeProperty, dataRangeBinding);
            }
            else
            {
                // Without an axis, both ranges lose their bindings.
                BindingOperations.ClearBinding(this, SelectedRangeProperty);
                BindingOperations.ClearBinding(this, DataRangeProperty);
            }
        }

        public ICollection<IAxis> AxisCollection
        {
            get { return (ICollection<IAxis>)this.GetValue(AxisCollectionProperty); }
            set { this.SetValue(AxisCollectionProperty, value); }
        }

        private void SciChartScrollbarEx_SelectedRangeChanged(object sender, SelectedRangeChangedEventArgs e)
        {
            // Default events are not written back; other event types are.
            if (e.EventType == SelectedRangeEventType.Default)
                return;

            if (this.isUpdating)
                return;

            IRange selectedRange = this.SelectedRange;
            if (selectedRange != null)
            {
                this.isUpdating = true;
                try
                {
                    AxisBase axis = this.Axis as AxisBase;
                    if (axis != null)
                    {
                        AutoscaleSettings settings = ViewportManagerEx.GetAutoscaleSettings(axis);
                        if (settings != null)
                            settings.NotifyManualScaling(e.EventType != SelectedRangeEventType.ToX,
                                e.EventType != SelectedRangeEventType.ToY);

                        ViewportManagerEx.SetUserVisibleRange(axis, selectedRange);
                        IRange validatedRange = ViewportManagerEx.GetValidatedVisibleRange(axis, selectedRange);
                        // IRange is an interface, so != compares references, and an equal but
                        // distinct validated range is still assigned.
                        if (validatedRange != ViewportManagerEx.GetTargetVisibleRange(axis))
                            ViewportManagerEx.SetTargetVisibleRange(axis, validatedRange);
                    }
                }
                finally
                {
                    // Reset in finally so that an exception from ViewportManagerEx does not leave
                    // later changes ignored.
                    this.isUpdating = false;
                }
            }
        }
    }
}
