/*
 * Wraps one real-time source and its source item for display, deriving names and labels from the
 * optional session index and the session file or session object. The chosen origin and end time
 * offsets are mirrored into the source item. The lists of choices for those offsets are set from
 * outside through internal setters, and the reset commands pick the first available origin or
 * clear the end time. Data-error reporting flags an offset that was chosen but resolved to no
 * value. The static helpers select the primary source from a list.
 */
using DevExpress.Mvvm;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.Series;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace GaltaVan.Profiler.RealTime.ViewModels
{
    public class RealTimeSourceViewModel : ObservableBase, INotifyDataErrorInfo
    {
        /// <summary>
        /// Zero-based, but shown to users one-based, so index 0 is displayed as '[1]'.
        /// </summary>
        private int? sessionIndex;
        private ResolvedTimeOffset originTime;
        private ResolvedTimeOffset endTime;
        /// <summary>
        /// Both arrays are replaced whole through setters that compare references, so changing
        /// their elements in place raises no change notification.
        /// </summary>
        private ResolvedTimeOffset[] availableTimeOrigins;
        private ResolvedTimeOffset[] availableEndTimes;

        public RealTimeSourceViewModel(RealTimeSourceItem sourceItem, RealTimeSource source)
        {
            ArgumentChecker.NotNull(sourceItem, nameof(sourceItem));
            ArgumentChecker.NotNull(source, nameof(source));

            this.SourceItem = sourceItem;
            this.Source = source;

            this.ResolvedTimeOffsets = new SeriesTimeOffsets();

            this.ResetOriginTimeCommand = new DelegateCommand(
                () =>
                {
                    // The ?. makes a null array compare as not greater than zero, so a null or
                    // empty list resets the origin to null.
                    if (availableTimeOrigins?.Length > 0)
                    {
                        this.OriginTime = availableTimeOrigins[0];
                    }
                    else
                    {
                        this.OriginTime = null;
                    }
                });

            this.ResetEndTimeCommand = new DelegateCommand(
                () =>
                {
                    // Unlike the origin, the end time has no default entry, so it always resets to
                    // null.
                    this.EndTime = null;
                });
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged
        {
            add
            {
            }

            remove
            {
            }
        }

        public RealTimeSourceItem SourceItem { get; }

        public RealTimeSource Source { get; }

        /// <summary>
        /// A source counts as the current session when its reference names no session file.
        /// </summary>
        public bool IsCurrentSession => this.Source.SourceReference.Session == null;

        public int? SessionIndex
        {
            get => this.sessionIndex;
            set
            {
                // Name, ShortName and Label are all built from the index, so every change notifies
                // all four properties.
                if (this.sessionIndex != value)
                {
                    this.sessionIndex = value;
                    this.RaisePropertyChanged(nameof(this.SessionIndex));
                    this.RaisePropertyChanged(nameof(this.Name));
                    this.RaisePropertyChanged(nameof(this.ShortName));
                    this.RaisePropertyChanged(nameof(this.Label));
                }
            }
        }

        public ResolvedTimeOffset OriginTime
        {
            get => this.originTime;
            set
            {
                // Compared by reference, so a distinct ResolvedTimeOffset that wraps the same
                // OffsetInfo still counts as a change; null clears the source item's origin.
                if (!object.ReferenceEquals(this.originTime, value))
                {
                    this.originTime = value;
                    this.SourceItem.OriginTime = this.originTime?.OffsetInfo;

                    this.RaisePropertyChanged(nameof(this.OriginTime));
                }
            }
        }

        public ResolvedTimeOffset EndTime
        {
            get => this.endTime;
            set
            {
                if (!object.ReferenceEquals(this.endTime, value))
                {
                    this.endTime = value;
                    this.SourceItem.EndTime = this.endTime?.OffsetInfo;

                    this.RaisePropertyChanged(nameof(this.EndTime));
                }
            }
        }

        /// <summary>
        /// Example: index 2 gives '[3]'; with no index the short name is an empty string.
        /// </summary>
        public string ShortName => this.sessionIndex is { } index ? $"[{index + 1}]" : "";

        public string Name
        {
            get
            {
                string name;
                // For a session loaded from a file, the name is the file name without its
                // extension; if Path throws on the path, the raw path is used instead.
                if (this.Source.SourceReference.Session is { } sessionRef)
                {
                    try
                    {
                        name = System.IO.Path.GetFileNameWithoutExtension(sessionRef.FilePath);
                    }
                    catch (Exception)
                    {
                        name = sessionRef.FilePath;
                    }
                }
                else
                {
                    // Without a file reference, the name falls back to the session's display name,
                    // then to '<Unknown>'.
                    name = this.Source.Session?.DisplayName ?? "<Unknown>";
                }

                // Example: index 0 and the file name 'trace' give '[1] trace'.
                return sessionIndex is { }
                    ? this.ShortName + " " + name
                    : name;
            }
        }

        /// <summary>
        /// The current session gets a fixed label, prefixed with ShortName when an index is set;
        /// every other source uses Name.
        /// </summary>
        public string Label => this.IsCurrentSession
            ? this.sessionIndex is { } index ? $"{this.ShortName} Current session" : "Current session"
            : this.Name;

        public virtual bool IsIncluded
        {
            get => this.SourceItem.IsIncluded;
            set => this.SourceItem.IsIncluded = value;
        }

        public ResolvedTimeOffset[] AvailableTimeOrigins
        {
            get => this.availableTimeOrigins;
            internal set
            {
                if (this.availableTimeOrigins != value)
                {
                    this.availableTimeOrigins = value;
                    this.RaisePropertyChanged(nameof(this.AvailableTimeOrigins));
                }
            }
        }

        public ResolvedTimeOffset[] AvailableEndTimes
        {
            get => this.availableEndTimes;
            internal set
            {
                if (this.availableEndTimes != value)
                {
                    this.availableEndTimes = value;
                    this.RaisePropertyChanged(nameof(this.AvailableEndTimes));
                }
            }
        }

        public DelegateCommand ResetOriginTimeCommand { get; }
        public DelegateCommand ResetEndTimeCommand { get; }

        public ICommand ShowSettingsCommand { get; internal set; }

        public SeriesTimeOffsets ResolvedTimeOffsets { get; }

        bool INotifyDataErrorInfo.HasErrors
        {
            get
            {
                // A chosen offset whose Value is null counts as an error; a null offset, meaning
                // none chosen, does not.
                return (this.OriginTime != null && !originTime.Value.HasValue)
                    || (this.EndTime != null && !endTime.Value.HasValue);
            }
        }

        IEnumerable INotifyDataErrorInfo.GetErrors(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(OriginTime):
                    // Messages are produced only for an active source or one whose Session object
                    // is set.
                    if (this.IsActive || this.Source.Session is { })
                    {
                        if (this.OriginTime is { Value: null })
                        {
                            yield return "Origin time not resolved";
                        }
                    }
                    break;
                case nameof(EndTime):
                    if (this.IsActive || this.Source.Session is { })
                    {
                        if (this.EndTime is { Value: null })
                        {
                            yield return "End time not resolved";
                        }
                    }
                    break;
            }
        }

        public object AxisId { get; internal set; }

        internal bool IsActive
        {
            get
            {
                // A source is active when its session is an ActiveSession, or when it has neither
                // a session object nor a session file reference.
                var sessionType = this.Source.Session;
                return sessionType is GaltaVan.Profiler.ActiveSession ||
                    (sessionType == null && this.Source.SourceReference.Session == null);
            }
        }

        internal static RealTimeSourceViewModel GetPrimarySource(IList<RealTimeSourceViewModel> sources)
        {
            int primaryIndex = GetPrimarySourceIndex(sources);

            // An index of -1 maps to null.
            return primaryIndex >= 0 ? sources[primaryIndex] : null;
        }

        /// <summary>
        /// Two passes: the first included source flagged as primary wins, otherwise the first
        /// included source. Example: [excluded primary, included, included primary] gives 2; a list
        /// with no included source gives -1.
        /// </summary>
        internal static int GetPrimarySourceIndex(IList<RealTimeSourceViewModel> sources)
        {
            // Find primary

            for (int i = 0; i < sources.Count; i++)
            {
                var source = sources[i];
                if (source.IsIncluded && source.SourceItem.IsPrimary)
                {
                    return i;
                }
            }

            for (int i = 0; i < sources.Count; i++)
            {
                if (sources[i].IsIncluded)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
