namespace GaltaVan.Profiler.RealTime.Presenters
{
    /// <summary>
    /// A time marker that a source's origin or end time refers to: a marker category (snapshot,
    /// comment, ...) and its text, each with an index telling apart markers of the same name.
    /// </summary>
    public class TimeOffsetInfo
    {
        public string Category { get; set; }

        public int CategoryIndex { get; set; }

        public string Text { get; set; }

        public int TextIndex { get; set; }
    }
}
