/*
 * Tree list painter whose indent drawing override passes the view info and level straight to the
 * base painter, so indents look like the stock painter's.
 */
namespace ProfilerUi {
    using DevExpress.XtraTreeList.Painter;

    /// <summary>
    /// Custom tree list painter.
    /// </summary>
    internal sealed class IndentPainter : TreeListPainter {
        protected override void DrawIndents(DevExpress.XtraTreeList.ViewInfo.IndentInfo viewInfo, int level) {
            base.DrawIndents(viewInfo, level);
        }
    }
}
