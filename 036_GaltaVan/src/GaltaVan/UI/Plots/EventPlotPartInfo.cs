/*
 * Captures an event plot part's axis, data and text-drawing settings as plain fields, and create
 * turns that captured state back into a new EventPlotPart attached to a given plot.
 */
namespace GaltaVan.UI.Plots;


using GaltaVan.Drawing;

public class EventPlotPartInfo : PlotPartInfo
{
    public ScalarAxisInfo axisInfo;
    public AxisType axisType;

    public PlotDataArray plotDataArray;
    public HybridPen eventLinePen;
    public FontDescr eventFont;
    public System.Drawing.Color textColor;
    public int textAlign;
    public int orientation;
    public bool isRichText;

    internal EventPlotPartInfo(EventPlotPart plotPart) : base(plotPart)
    {
        // The explicit cast requires the part's axis info to be a ScalarAxisInfo, so an axis info
        // of any other type throws InvalidCastException here.
        this.axisInfo = (ScalarAxisInfo)plotPart.getAxis().getAxisInfo();
        this.axisType = plotPart.axisType;

        this.plotDataArray = plotPart.plotDataArray;
        this.eventFont = plotPart.getEventFont();
        this.eventLinePen = plotPart.getEventLinePen();
        this.isRichText = plotPart.getIsRichText();
        this.orientation = plotPart.getOrientation();
        this.textAlign = plotPart.getTextAlign();
        this.textColor = plotPart.getTextColor();
    }

    public override PlotPart create(Plot plot)
    {
        return new EventPlotPart(plot, this);
    }

}
