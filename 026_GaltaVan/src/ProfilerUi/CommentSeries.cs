/*
 * Plots timestamped text comments as annotation points: each list entry becomes one point whose X
 * value is the comment's time in seconds and whose second slot carries the comment text. The list
 * is held by reference and its Count is read on every call, so whoever changes it should then call
 * the matching notify method.
 */
using System.Collections.Generic;
using b;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;

namespace ProfilerUi {
    internal sealed class CommentSeries : DataView {
        private IList<RealTimeComment> comments;

        internal CommentSeries(IList<RealTimeComment> comments) {
            this.comments = comments;
        }

        public override int GetValueCount() {
            return comments.Count;
        }

        public override PlotterDataLabel[] GetDataLabels() {
            // Slot 0 keeps its default value; slot 1 marks the second value as an annotation
            // rather than a number.
            PlotterDataLabel[] labels = new PlotterDataLabel[2];
            labels[1] = PlotterDataLabel.YAnnotation;
            return labels;
        }


        public override bool GetValues(int index, PlotterPoint point) {
            RealTimeComment comment = comments[index];
            point.Values[0].Value = comment.Time.TotalSeconds;
            point.Values[1].Text = comment.Comment;
            return false;
        }

        internal void OnItemsAddedNotify() {
            OnDataChanged();
        }

        internal void OnItemsRemovedNotify() {
            OnDataRangeChanged();
        }
    }
}
