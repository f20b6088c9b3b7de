using System;
using GaltaVan.Util;

namespace GaltaVan.Util.StdMath.Function {
  /// <summary>
  /// A real valued function of one real variable.
  /// </summary>
  public class SimpleFunction {
    // This function consists of zero or more intervals in x.
    // For each interval it may furthermore be defined whether its edges
    // are open or closed - this may fail, however.
    // If the intervals overlap, then the function is undefined.
    protected Interval[] intervals;
    /// <summary>
    /// Caches the last interval found so repeated lookups near the same x skip the search.
    /// </summary>
    private Interval currentInterval = null;

    /// <summary>
    /// Defines an empty function.
    /// </summary>
    public SimpleFunction() {
    }

    /// <summary>
    /// Defines a function by a set of intervals.
    /// </summary>
    public SimpleFunction(Interval[] intervals) {
      if (intervals==null)
        throw new ArgumentNullException("intervals");
      this.intervals = intervals;
    }

    /// <summary>
    /// Defines a function by 1 interval.
    /// </summary>
    public SimpleFunction(Interval interval) : this(new Interval[] {interval}) {}

    /// <summary>
    /// Set the interval(s) for an empty function. Cannot be changed after being defined.
    /// </summary>
    /// <param name="intervals"></param>
    protected void SetIntervals(Interval[] intervals) {
      if (intervals==null)
        throw new ArgumentNullException("intervals");
      if (this.intervals != null)
        throw new InvalidOperationException("Intervals can only be set once");
      this.intervals = intervals;
    }

    /// <summary>
    /// Set a single interval for an empty function. Cannot be changed after being defined.
    /// </summary>
    protected void SetSingleInterval(Interval interval) {
      SetIntervals(new Interval[] {interval} );
    }

    /// <summary>
    /// To get intervals that parts of or completely covers a given x range.
    /// </summary>
    /// <param name="min">Minimum x value</param>
    /// <param name="max">Maximum x value</param>
    /// <returns>The intervals of this function; null if none are defined.</returns>
    public Interval[] getIntervalsOverSpan(double min, double max) {
      // Always returns every interval and ignores min and max. Callers still test Contains
      // themselves.
      return intervals;
    }

    /// <summary>
    /// Get the interval containing the given point. Synchronized by lock of this for performance.
    /// </summary>
    public Interval getIntervalAt(double x) {
      // Locked because currentInterval is shared between calling threads.
      lock (this) {
        if (currentInterval != null && currentInterval.Contains(x))
          return currentInterval;
        // No existing interval where this x-value is contained, so find a new one.
        try {
          Interval[] intervals = getIntervalsOverSpan(x,x);
          if (intervals != null) {
            foreach (Interval interval in intervals) {
              if (interval.Contains(x)) {
                currentInterval = interval;
                return currentInterval;
              }
            }
          }
        } catch (CalculationFailedException) {
          // No intervals one this or an other point: terminare loop
        }
        return null;                            // We did not find one
      }
    }

    /// <summary>
    /// To evaluate the function for a given x.
    /// </summary>
    public virtual double evaluate(double x) {
      Interval interval = getIntervalAt(x);
      if (interval != null)
        return interval.evaluate(x);
      // An x that lies in no interval gives NaN rather than an exception.
      return Double.NaN;
    }

    /// <summary>
    /// Hook to use if several threads need to access a SimpleFunction
    /// Do not use for single threaded applications !!
    /// </summary>

    public virtual void Lock() { }

    /// Hook to use if several threads need to access a SimpleFunction
    /// Do not use for single threaded applications !!
    public virtual void Unlock() { }

    /// <summary>
    /// An interval of x-values where the function is defined (by the 'evaluate' method).
    /// </summary>
    public abstract class Interval {
      protected double min;
      protected bool includingMin;
      protected double max;
      protected bool includingMax;
      protected bool areBoundsLenient;
      
      private double lastX2, lastY2;
      private bool hasLastPt = false;

      public abstract double evaluate(double x);

      public Interval() {}

      public Interval(double min, bool includingMin, double max, bool includingMax) {
        this.min = min;
        this.includingMin = includingMin;
        this.max = max;
        this.includingMax = includingMax;
      }

      /// <summary>
      /// To check whether a given x lies within this interval.
      /// </summary>
      public bool Contains(double x) {
        // The open interior is always tested. Each endpoint counts only if that side is closed.
        return ((x>min) && (x<max)) || (includingMin && x==min) || (includingMax && x==max);
      }

      public virtual void getMinMaxOver(double x1, double x2, Bounds minMax) {
        double y1, y2;
        lock (this) {
          // Optimize slightly by remembering the last value
          if (hasLastPt && x1==lastX2)
            y1 = lastY2;
          else
            y1 = evaluate(x1);
          y2 = evaluate(x2);
          minMax.isValid = true;
          // Only the two endpoints are compared, so a peak or dip between x1 and x2 is not
          // reflected in the bounds.
          if (y1 < y2) {
            minMax.min = y1;
            minMax.max = y2;
          } else {
            minMax.min = y2;
            minMax.max = y1;
          }
          hasLastPt = true;
          lastX2 = x2;
          lastY2 = y2;
        }
      }

      /// <summary>
      /// To get the minimum and maximum of this interval over a part or all of its x-extent.
      /// </summary>
      public Bounds getMinMaxOver(double x1, double x2) {
        Bounds result = new Bounds();
        getMinMaxOver(x1,x2,result);
        return result;
      }

      /// <summary>
      /// The minimum x limit, whether open or cloded.
      /// </summary>
      public double MinX { get { return min; } }

      /// <summary>
      /// Whether the minimum x limit is open (true) or closed (false).
      /// </summary>
      public bool IsMinXOpen { get { return !includingMin; } }

      /// <summary>
      /// The maximum x limit, whether open or cloded.
      /// </summary>
      public double MaxX { get { return max; } }

      /// <summary>
      /// Whether the maximum x limit is open (true) or closed (false).
      /// </summary>
      public bool IsMaxXOpen { get { return !includingMax; } }

      /// <summary>
      /// Is true if the value from evaluate(x) should not be used if x lies outside MinX and MaxX.
      /// </summary>
      public bool AreBoundsLenient {
        get { return areBoundsLenient; }
      }


    }
  }

}
