/*
 * Defines small data holders for the real-time charts: an immutable point that pairs a double X
 * with an integer Y, and a tooltip record with settable name, unit and value text plus a
 * comparable X value.
 */
using SciChart.Data.Model;
using GaltaVan.ComponentModel;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.NetMemProfiler.RealTime.Presenters;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.RealTime.ViewModels;
using System;

namespace GaltaVan.NetMemProfiler.RealTime.ViewModels
{
    public struct EventValue
    {
        private double x;
        private int y;

        public EventValue(double x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public double X { get { return x; } }

        public int Y { get { return y; } }
    }

    public class SeriesToolTipData : ObservableBase
    {
        public SeriesToolTipData()
        {
        }

        public String Name { set; get; }

        public String Unit { set; get; }

        public String Value { set; get; }

        /// <summary>
        /// Typed as IComparable so the X value can hold any comparable type, such as a number or a
        /// time.
        /// </summary>
        public IComparable XValue { set; get; }
    }
}
