/*
 * ResolvedTimeOffset pairs a time offset description with the number it resolved to, or with null
 * when it could not be resolved. RealTimeLayoutItem follows an editable clone of a presentation
 * layout and compares it with the layout it was cloned from. It recomputes IsModified on every
 * change event from the clone, and that flag drives the starred display text and the
 * ModifiedChanged event. Dispose calls Update with nulls, which unsubscribes the handlers.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;
using System;

namespace GaltaVan.Profiler.RealTime.ViewModels
{
    public sealed class ResolvedTimeOffset
    {
        public ResolvedTimeOffset(TimeOffsetInfo offsetInfo, double? value)
        {
            this.OffsetInfo = offsetInfo;
            // A null value marks an offset that could not be resolved; the source view model
            // reports it as a data error.
            this.Value = value;
        }

        public string Category => this.OffsetInfo.Category;

        public string Text => this.OffsetInfo.Text;

        public double? Value { get; }

        public TimeOffsetInfo OffsetInfo { get; }
    }

    public class RealTimeLayoutItem : ObservableBase, IDisposable
    {
        private bool onlyLayout;
        private bool modified;

        public RealTimeLayoutItem(RealTimePresentationLayout layout, bool onlyLayout)
        {
            this.onlyLayout = onlyLayout;
            // Edits go to the clone, while the layout passed in stays as the baseline for
            // comparison.
            this.Update(layout.Clone(false), layout);
        }

        public RealTimePresentationLayout OriginalLayout { get; private set; }
        public RealTimePresentationLayout ActiveLayout { get; private set; }

        public event EventHandler ModifiedChanged;

        public void Update(RealTimePresentationLayout activeLayout, RealTimePresentationLayout originalLayout)
        {
            // Handlers are moved only when the active layout object changes, so calling Update
            // again with the same layout does not subscribe twice.
            if (!object.ReferenceEquals(activeLayout, this.ActiveLayout))
            {
                if (this.ActiveLayout != null)
                {
                    this.ActiveLayout.ItemChanged -= this.ActiveLayout_Changed;
                    this.ActiveLayout.ItemsChanged -= this.ActiveLayout_Changed;
                }

                this.ActiveLayout = activeLayout;

                if (this.ActiveLayout != null)
                {
                    this.ActiveLayout.ItemChanged += this.ActiveLayout_Changed;
                    this.ActiveLayout.ItemsChanged += this.ActiveLayout_Changed;
                }
            }

            this.OriginalLayout = originalLayout;

            // Every update resets the modified flag and treats the new pair as matching.
            IsModified = false;
        }

        private void ActiveLayout_Changed(object sender, EventArgs e)
        {
            // Runs on every item or collection change in the active layout.
            IsModified = !RealTimePresentationItem.Matches(OriginalLayout, ActiveLayout);
        }

        /// <summary>
        /// Example: a modified layout named 'Memory' shows 'Memory*' unless onlyLayout is set; with
        /// no active layout the text is empty.
        /// </summary>
        public string Text => modified && !onlyLayout ? this.ActiveLayout.Name + "*" : this.ActiveLayout?.Name ?? "";
        public bool IsModified
        {
            get => this.modified;
            private set
            {
                if (this.modified != value)
                {
                    this.modified = value;
                    this.RaisePropertyChanged(nameof(IsModified));
                    this.RaisePropertyChanged(nameof(Text));
                    // Raised after the property notifications, and only when the flag actually
                    // changes.
                    this.ModifiedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool CanSave => true;

        public override string ToString()
        {
            return this.Text;
        }

        public void Dispose()
        {
            this.Update(null, null);
        }

    }
}
