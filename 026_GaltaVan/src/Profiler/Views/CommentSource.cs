/*
 * Exposes a list of timed comments as a two-column chart source, where each row holds the comment
 * time in seconds and the comment text. The list is held by reference and its count is read on
 * every call, so entries added to it later are counted.
 */
using System.Collections.Generic;
using GaltaVan.Profiler.RealTime.Memory;

namespace Profiler.Views
{
    internal sealed class CommentSource : ChartDataSource
    {
        private IList<RealTimeComment> comments;
        internal CommentSource(IList<RealTimeComment> comments)
        {
            this.comments = comments;
        }

        public override int GetCount()
        {
            return comments.Count;
        }

        public override ChartColumnType[] GetColumnTypes()
        {
            // Column 0 keeps the enum's default value, and only column 1 is marked as a label.
            var results = new ChartColumnType[2];
            results[1] = ChartColumnType.Label;
            return results;
        }

        public override bool FillPoint(int index, ChartRow row)
        {
            RealTimeComment comment = comments[index];
            row.E[0].b = comment.Time.TotalSeconds;
            row.E[1].s = comment.Comment;
            return false;
        }


        internal void NotifyAppended()
        {
            base.C();
        }

        internal void NotifyReset()
        {
            base.Q();
        }
    }
}
