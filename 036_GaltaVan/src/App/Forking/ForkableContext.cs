namespace App.Forking
{
  /// <summary>
  /// Snapshot of a curve's axis providers, data source, caption and options.
  /// </summary>
  public class ForkableContext : ContextBase
  {
    /// <summary>
    /// Creates a context from the given curve.
    /// </summary>
    internal ForkableContext(XYCurve parent) : base(parent)
    {
      _xProvider = (Provider)parent.GetXAxisModel().CreateProvider();
      _yProvider = (Provider)parent.GetYAxisModel().CreateProvider();
      _dataSource = parent.GetDataSource();
      _caption = parent.Caption;
      // Options are cloned so a curve rebuilt from this context does not share, and later change,
      // the source curve's option object.
      _options = (Options)parent.Options.Clone();
    }
    /// <summary>
    /// Creates a curve bound to the given host from this context.
    /// </summary>
    override public WorkItem CreateContext(Host parent)
    {
      // The new curve takes its state from this context, so one context can build several
      // independent curves.
      XYCurve result = new XYCurve(parent, this);
      return result;
    }
  }
}
