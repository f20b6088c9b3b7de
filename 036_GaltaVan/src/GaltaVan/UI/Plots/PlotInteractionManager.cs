namespace GaltaVan.UI.Plots
{
    /// <summary>
    /// Keeps the producer of a curve that one interactor leaves behind for the next one (the
    /// posterity curve). Replacing the interactors clears it, unless the leaving interactor asked
    /// to keep it; a keep lasts for one such clear.
    /// </summary>
    public sealed class PlotInteractionManager : IPlotInteractionManager
    {
        private XYCurveProducer curveProducer;
        private bool keep;

        public void SaveCurveForPosterity(XYCurveProducer curveProducer)
        {
            this.curveProducer = curveProducer;
            keep = false;
        }

        public void KeepPosterityCurve()
        {
            keep = true;
        }

        public bool HasPosteriorCurve
        {
            get { return curveProducer != null; }
        }

        /// <summary>
        /// Builds a new curve from the saved producer, or returns null when none is saved.
        /// </summary>
        public XYCurve CreatePosteriorCurve()
        {
            return curveProducer != null ? curveProducer() : null;
        }

        public void EradicatePosterityCurve()
        {
            curveProducer = null;
            keep = false;
        }

        internal void ClearPosterityCurve()
        {
            if (!keep)
                curveProducer = null;
            keep = false;
        }
    }
}
