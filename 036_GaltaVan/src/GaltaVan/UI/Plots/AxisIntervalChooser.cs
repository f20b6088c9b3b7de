/*
 * Lets the user drag out intervals along one axis of a plot and keeps them as a list of Range
 * values. mouseDown inside the plot area fixes the start value and captures the mouse. mouseMove
 * clamps the pointer to the plot area, updates the end and raises ChoosingInterval. mouseUp stores
 * the ordered interval and raises IntervalChosen. Selections are shown by inverting screen
 * rectangles, and Paint redraws every stored selection plus the band being dragged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using GaltaVan.Drawing;
using GaltaVan.Util;

using GaltaVan;
using GaltaVan.WinInterop;
using Gdi = GaltaVan.WinInterop.Gdi.UnsafeNativeMethods;
using Math = System.Math;


namespace GaltaVan.UI.Plots
{
  public class AxisIntervalChooser : PlotInteractorAdapter
  {
    IPlotContainer plotContainer;
    protected AxisType axisType;
    protected ScalarAxis axis;
    /// <summary>
    /// True from a mouseDown inside the plot area until the next mouseUp. While it is set, the
    /// public setters and clearSelections do nothing.
    /// </summary>
    protected bool selecting;
    protected double start;
    protected double end;
    /// <summary>
    /// start and end are axis values that are meaningful only while these flags are set. They are
    /// not ordered, so start may exceed end.
    /// </summary>
    protected bool hasStart;
    protected bool hasEnd;

    private bool allowMultiSelect;

    public event AxisIntervalEventHandler IntervalChosen;
    public event AxisIntervalEventHandler ChoosingInterval;

    protected ArrayList selections=new ArrayList();

    public Range[] getSelections()
    {
      Range[] ranges=new Range[selections.Count];
      selections.CopyTo(ranges);
      return ranges;
    }

    public Range getSelection()
    {
      if(selections.Count>0)
        return (Range)selections[selections.Count-1];
      else
        return new Range();
    }

    public void setSelections(Range[] newSelections)
    {
      // Ignore the operation if an operation is already in progress.
      if(selecting)
        return;

      selections.Clear();
      for(int i=0;i<newSelections.Length;i++)
        selections.Add(newSelections[i]);
      plotContainer.Redraw();
    }

    public void setSelection(Range newSelection)
    {
      // Ignore the operation if an operation is already in progress.
      if(selecting)
        return;

      selections.Clear();
      selections.Add(newSelection);
      plotContainer.Redraw();
    }

    public void clearSelections()
    {
      // Ignore the operation if an operation is already in progress.
      if(selecting)
        return;

      selections.Clear();
      plotContainer.Redraw();
    }

    public AxisIntervalChooser(IPlotContainer plotContainer, ScalarAxis axis)
    {
      this.plotContainer=plotContainer;
      this.axisType=axis.AxisType;
      this.axis=axis;
    }

    public AxisIntervalChooser(IPlotContainer plotContainer, AxisType axisType, PlotPart plotPart)
    {
      this.plotContainer=plotContainer;
      this.axisType=axisType;
      
      if(plotPart is XYCurve)
      {        
        if(axisType==AxisType.X)
          axis=((XYCurve)plotPart).getXAxis();
        else
          axis=((XYCurve)plotPart).getYAxis();
      }        
    }

    /// <summary>
    /// Merges the drag with a stored selection it touches and reports whether one was removed. With
    /// a stored 2..6 and a press at 4, that selection is dropped and the drag becomes start 2, end
    /// 4. If only end falls inside one, that selection is dropped and absorbed into the drag. At
    /// most one is removed per call, which is why the loop returns right after RemoveAt.
    /// </summary>
    protected bool checkSelections()
    {
      if(hasEnd || hasStart)
      {        
        for(int i=0;i<selections.Count;i++)
        {
          Range selection=(Range)selections[i];
          if (hasStart && start >= selection.From && start <= selection.To)
          {
            // Go wider
            selections.RemoveAt(i);
            
            end=start;
            hasEnd=true;
            
            start=selection.From;

            return true;
          }

          if (hasEnd && end >= selection.From && end <= selection.To)
          {
            selections.RemoveAt(i);                
            return true;
          }
        }
      }
      return false;
    }

    protected void drawSelection(HybridGraphics g, double from, double to)
    {
      int left;
      int top;
      int width;
      int height;

      Plot plot=plotContainer.getPlot();
      RectangleF plotPartArea=plot.PlotPartArea;

      if(axisType==AxisType.X)
      {
        top=(int)plotPartArea.Top;
        height=(int)plotPartArea.Height;

        left=axis.AxisToScreen(from);
        width=axis.AxisToScreen(to)-left;
      }
      else
      {
        left=(int)plotPartArea.Left;
        width=(int)plotPartArea.Width;

        top=axis.AxisToScreen(from);
        height=axis.AxisToScreen(to)-top;
      }
      // Inverting the destination pixels means drawing the same rectangle a second time restores
      // them.
      IntPtr hdc=g.GetHdc();
      // DSTINVERT
      Gdi.PatBlt(hdc,left,top,width,height,0x00550009);
      g.ReleaseHdc(hdc);
    }

    public override bool mouseDown(MouseEventArgs e, Keys modifierKeys, bool handled)
    {
      if (handled)
        return false;

      // Without Ctrl, or with multi-select off, a new press discards the existing selections and
      // repaints to erase them.
      if((modifierKeys & Keys.Control)==0 || !allowMultiSelect)
      {        
        if(selections.Count>0)
        {
          selections.Clear();
          plotContainer.Redraw();
        }
      }

      PointF p=new Point(e.X,e.Y);
      Plot plot=plotContainer.getPlot();
      if(plot.PlotPartArea.Contains(p))
      {
        if(axisType==AxisType.X)
          start=axis.ScreenToAxis(p.X+0.5);
        else
          start=axis.ScreenToAxis(p.Y+0.5);

        hasStart=true;
        hasEnd=false;

        selecting=true;

        // A redraw is needed when a stored selection was merged away, because its inverted band is
        // still on screen.
        if(checkSelections())
          plotContainer.Redraw();

        // Capture keeps mouseMove and mouseUp arriving if the pointer leaves the control during
        // the drag.
        plotContainer.setCapture(true);

        return true;
      }
      else
        return false;
    }

    public override bool mouseMove(MouseEventArgs e, Keys modifierKeys, bool handled)
    {
      if(!hasStart || !selecting)
        return false;

      bool oldHasEnd=hasEnd;
      double oldEnd=end;

      Plot plot=plotContainer.getPlot();
      RectangleF plotPartArea=plot.PlotPartArea;
      int intPoint;
      // The pointer is clamped to the plot area edges, so the end value stays within the visible
      // axis range.
      if(axisType==AxisType.X)
      {
        if(e.X<plotPartArea.Left)
          intPoint=(int)plotPartArea.Left;
        else if(e.X>plotPartArea.Right)
          intPoint=(int)plotPartArea.Right;
        else
          intPoint=e.X;
      }
      else
      {
        if(e.Y<plotPartArea.Top)
          intPoint=(int)plotPartArea.Top;
        else if(e.Y>plotPartArea.Bottom)
          intPoint=(int)plotPartArea.Bottom;
        else
          intPoint=e.Y;
      }

      end=axis.ScreenToAxis(intPoint+0.5);
      hasEnd=true;

      // After a merge a full redraw is done. Otherwise only the strip between the previous end (or
      // start, on the first move) and the new end is inverted, which updates the band already on
      // screen.
      bool selectionsChanged=checkSelections();
      if(selectionsChanged)
        plotContainer.Redraw();
      else
      {
        using(HybridGraphics g=plotContainer.CreateGraphics())
        {
          if(g != null)
          {
            drawSelection(g,oldHasEnd ? oldEnd : start,end);
          }
        }
      }

      // The interval is ordered low to high, so start 7 and end 3 give 3..7.
      Range currInterval=new Range(Math.Min(start,end),Math.Max(start,end));
      AxisIntervalEventArgs _event = new AxisIntervalEventArgs(true,currInterval);        
      OnChoosingInterval(_event);
      
      return true;
    }

    public override bool mouseUp(MouseEventArgs e, Keys modifierKeys, bool handled)
    {
      if(!selecting)
        return false;

      // A click without movement has no end, so nothing is stored or reported.
      if(hasStart && hasEnd)
      {
        Range interval=new Range(Math.Min(start,end),Math.Max(start,end));
        selections.Add(interval);

        AxisIntervalEventArgs _event = new AxisIntervalEventArgs(true,interval);        
        OnIntervalChosen(_event);
        
        // The args are created with remove already true, so the interval is taken back out unless
        // a handler sets remove to false.
        if(_event.remove)
        {
          selections.Remove(interval);
          plotContainer.Redraw();
        }         
      }      

      plotContainer.setCapture(false);

      // Clearing both flags also stops Paint from drawing an in-progress band.
      hasStart=hasEnd=false;
      selecting=false;
      return true;
    }

    public override void Paint(HybridGraphics g, System.Drawing.RectangleF paintRect)
    {
      for(int i=0;i<selections.Count;i++)
      {
        Range selection=(Range)selections[i];
        drawSelection(g,selection.From,selection.To);
      }
      if (hasStart && hasEnd)
        drawSelection(g,start,end);

    }

    protected virtual void OnIntervalChosen(AxisIntervalEventArgs _event)
    {
       if(IntervalChosen != null)
          IntervalChosen(this, _event);
    }

    protected virtual void OnChoosingInterval(AxisIntervalEventArgs _event)
    {
       if(ChoosingInterval != null)
          ChoosingInterval(this, _event);
    }
  }

  public class AxisIntervalEventArgs
  {
    public bool remove;
    public Range range;

    public AxisIntervalEventArgs(bool remove,Range range)
    {
      this.remove=remove;
      this.range=range;
    }

  }
}
