/*
 * Base factory that keeps its source host's model and creates renderers for a control.
 */
namespace Plots
{
    public abstract class ElementFactory
    {

        public abstract CurveHost CreateRenderer( PlotControl control);
        protected ElementFactory ( CurveHost source)
        {
			Model = source.GetModel();
		}
        public object Model;
    }
}
