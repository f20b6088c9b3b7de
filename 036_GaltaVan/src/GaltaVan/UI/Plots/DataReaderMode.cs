/*
 * A user-interface mode that, while active, makes one data-reader interactor the plot container's
 * only interactor and removes all interactors when it is left. The interactor is built once in the
 * constructor and reused on every entry, so the show-indices setting it holds, reached through the
 * getter and setter, survives leaving and re-entering the mode.
 */
namespace GaltaVan.UI.Plots
{
    using GaltaVan;
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// DataReaderMode
    /// </summary>
    public class DataReaderMode : IUIMode
    {
        private IPlotContainer plotContainer = null;
        private DataReaderInteractor dataReaderInteractor = null;

        /// <summary>
        /// Initializes a new instance of DataReaderMode
        /// </summary>
        public DataReaderMode(IPlotContainer plotContainer, Control control, bool showIndices)
        {
            this.plotContainer = plotContainer;
            dataReaderInteractor = new DataReaderInteractor(plotContainer, control, showIndices);
        }

        public void onEnterMode(IUIMode previousMode)
        {
            plotContainer.SetInteractors(new IPlotInteractor[] { dataReaderInteractor });
        }

        public void onLeaveMode(IUIMode newMode)
        {
            plotContainer.SetInteractors(null);
        }

        /// <summary>
        /// Never blocks a switch to another mode.
        /// </summary>
        public Boolean canChangeMode()
        {
            return true;
        }

        public bool getShowDataReaderIndices()
        {
            return dataReaderInteractor.getShowDataReaderIndices();
        }

        public void setShowDataReaderIndices(bool value)
        {
            dataReaderInteractor.setShowDataReaderIndices(value);
        }

    }
}
