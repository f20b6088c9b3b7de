/*
 * Adds a single CloseCommand to the inherited issue view model and sets nothing else in its
 * constructor.
 */
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Grid;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class AnalysisIssueToolTipViewModel : AnalysisIssueViewModel
    {
        #region Constructors and Destructors

        public AnalysisIssueToolTipViewModel()
            : base()
        {

        }

        #endregion

        #region Commands

        /// <summary>
        /// This stays null until code in this assembly assigns it, because the setter is internal
        /// and the constructor leaves it unset.
        /// </summary>
        public ICommand CloseCommand { get; internal set; }

        #endregion
    }
}
