// Stand-in for SciChart's chart events (SciChart.Charting.Visuals.Events).
using System;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Events
{
    public class VisibleRangeChangedEventArgs : EventArgs
    {
        public VisibleRangeChangedEventArgs(IRange oldRange, IRange newRange, bool isAnimating)
        {
            OldVisibleRange = oldRange;
            NewVisibleRange = newRange;
            IsAnimating = isAnimating;
        }

        public IRange OldVisibleRange { get; }
        public IRange NewVisibleRange { get; }
        public bool IsAnimating { get; }
    }

    public enum SelectedRangeEventType
    {
        Default,
        Drag,
        Resize,
        ToX,
        ToY
    }

    public class SelectedRangeChangedEventArgs : EventArgs
    {
        public SelectedRangeChangedEventArgs(IRange selectedRange, SelectedRangeEventType eventType)
        {
            SelectedRange = selectedRange;
            EventType = eventType;
        }

        public IRange SelectedRange { get; }
        public SelectedRangeEventType EventType { get; }
    }
}
