/*
 * Keeps two FastVector lists: one of PlotText entries, and one of DrawnPlotText entries that each
 * hold an id, a rectangle and a scroll direction. Each add method takes an element from
 * getNewObject and copies the given values into it. The index accessors cast elements back to
 * their type.
 */
using D=System.Diagnostics;
using Draw=System.Drawing;

namespace GaltaVan.UI.Plots {
internal sealed class FastPlotTextVector : FastVector {

    internal FastPlotTextVector() { }

    /// <summary>
    /// The casts in addPlotText and plotTextAt rely on this returning a PlotText.
    /// </summary>
    override protected object createObject() {
        return new PlotText();
    }

    internal void addPlotText(PlotText plotText) {
        PlotText r=(PlotText)getNewObject();

        r.str=plotText.str;
        r.font=plotText.font;
        r.pos=plotText.pos;
        r.textBrush=plotText.textBrush;
        r.width=plotText.width;
        r.align=plotText.align;
        r.moveDirection=plotText.moveDirection;
        r.scrollDirection=plotText.scrollDirection;
        r.orientation=plotText.orientation;
        r.priority=plotText.priority;

        r.id.objectId=plotText.id.objectId;
        r.id.internalId=plotText.id.internalId;
        r.isRichText=plotText.isRichText;
    }

    internal PlotText plotTextAt(int index) {
        return (PlotText)this[index];
    }
}


internal sealed class FastDrawnPlotTextVector : FastVector {

    internal FastDrawnPlotTextVector() { }

    /// <summary>
    /// Both add overloads and drawnPlotTextAt cast elements to DrawnPlotText, so this must create
    /// that type.
    /// </summary>
    override protected object createObject() {
        return new DrawnPlotText();
    }

    internal void addDrawnPlotText(DrawnPlotText drawnPlotText) {
        DrawnPlotText r=(DrawnPlotText)getNewObject();

        r.id.setId(drawnPlotText.id);
        r.SetRectangle(drawnPlotText.plot, drawnPlotText.Rectangle);
        r.scrollDirection=drawnPlotText.scrollDirection;
    }

    /// <summary>
    /// Same steps as the other overload, but built from separate values instead of an existing
    /// DrawnPlotText.
    /// </summary>
    internal void addDrawnPlotText(Plot plot, PlotTextId id,
            Draw.RectangleF rect, int scrollDirection) {
        DrawnPlotText r=(DrawnPlotText)getNewObject();

        r.id.setId(id);
        r.SetRectangle(plot, rect);
        r.scrollDirection=scrollDirection;
    }

    internal DrawnPlotText drawnPlotTextAt(int index) {
        return (DrawnPlotText)this[index];
    }
}

} // NameSpace
