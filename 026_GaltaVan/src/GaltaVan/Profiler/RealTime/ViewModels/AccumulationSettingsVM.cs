/*
 * Exposes accumulation settings for editing by forwarding three interval properties to the wrapped
 * AccumulationSettings object, and offers two pick lists drawn from one fixed table of intervals
 * in seconds. The recent-data list is built once at construction and keeps only entries of at most
 * 60 seconds. The accumulation list is recomputed from the current recent-data interval, so it
 * offers only entries at least that long.
 */
using GaltaVan.ComponentModel;
using GaltaVan.Mvvm;
using GaltaVan.Profiler.RealTime.Presenters;
using System.Collections.Generic;
using System.Linq;

namespace GaltaVan.Profiler.RealTime.ViewModels
{
    public class AccumulationSettingsVM : WrapperVM<AccumulationSettings>
    {
        /// <summary>
        /// Upper bound, in seconds, for the recent-data choices; with the table below it admits 1
        /// second, 10 seconds and 1 minute.
        /// </summary>
        private const double MaxRecentDataInterval = 60;

        /// <summary>
        /// Ordered from shortest to longest, values in seconds; both filtered lists keep this order
        /// because Where preserves it.
        /// </summary>
        private static readonly AccumulationIntervalItem[] AllIntervals = new[]
                {
                    new AccumulationIntervalItem("1 second", 1),
                    new AccumulationIntervalItem("10 seconds", 10),
                    new AccumulationIntervalItem("1 minute", 60),
                    new AccumulationIntervalItem("10 minutes", 10*60),
                    new AccumulationIntervalItem("15 minutes", 15*60),
                    new AccumulationIntervalItem("30 minutes", 30*60),
                    new AccumulationIntervalItem("1 hour", 60*60),
                    new AccumulationIntervalItem("1 day", 24*60*60),
                };

        public AccumulationSettingsVM(AccumulationSettings settings) : base(settings)
        {
            this.AvailableRecentDataAccumulationIntervals = AllIntervals
                .Where(i => i.Value <= MaxRecentDataInterval)
                .ToArray();

            // Runs once here so the accumulation list exists from the start; it reads
            // RecentDataAccumulationInterval from the settings already passed to the base.
            UpdateAvailableAccumulationIntervals();
        }

        public double AveragingWindow
        {
            get => InnerData.AveragingWindow;
            set => InnerData.AveragingWindow = value;
        }

        public double AccumulationInterval
        {
            get => InnerData.AccumulationInterval;
            set => InnerData.AccumulationInterval = value;
        }

        public double RecentDataAccumulationInterval
        {
            get => InnerData.RecentDataAccumulationInterval;
            set => InnerData.RecentDataAccumulationInterval = value;
        }

        public virtual IReadOnlyList<AccumulationIntervalItem> AvailableAccumulationIntervals { get; protected set; }
        public virtual IReadOnlyList<AccumulationIntervalItem> AvailableRecentDataAccumulationIntervals { get; protected set; }

        /// <summary>
        /// Rebuilds the accumulation choices after the recent-data interval changes; without this
        /// call the list would keep the old lower bound.
        /// </summary>
        protected void OnRecentDataAccumulationIntervalChanged()
        {
            UpdateAvailableAccumulationIntervals();
        }

        /// <summary>
        /// The filter is inclusive: a recent-data interval of 10 leaves seven entries, from 10
        /// seconds up to 1 day, and a value above 86400 leaves the list empty.
        /// </summary>
        private void UpdateAvailableAccumulationIntervals()
        {
            // Make sure that the accumulation interval is not smaller than the recent data accumulation interval.
            AvailableAccumulationIntervals = AllIntervals
                .Where(i => i.Value >= RecentDataAccumulationInterval)
                .ToArray();
        }
    }

    public class AccumulationIntervalItem : ValueTextItem<double>
    {
        public AccumulationIntervalItem(string text, double value) : base(text, value)
        {
        }
    }
}
