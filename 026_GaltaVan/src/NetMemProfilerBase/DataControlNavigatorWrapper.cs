/*
 * Adapts a DevExpress ControlNavigator to the data-control wrapper interfaces. The navigated
 * control and the text format pass straight through to the navigator, and EndEdit refreshes the
 * navigator's button states.
 */
using System.Windows.Forms;

using GaltaVan;
using GaltaVan.UI;
using GaltaVan.UI.ComponentModel;

using DevExpress.XtraEditors;

namespace NetMemProfilerBase
{
    /// <summary>
    /// Wraps a ControlNavigator.
    /// </summary>
    public class DataControlNavigatorWrapper : DataControlWrapper, IDataControlWrapper, IDesignLayoutControl
    {
        ControlNavigator mNavigator;

        /// <summary>
        /// Params.CheckArgNotNull throws when navigator is null, so mNavigator is never null after
        /// construction.
        /// </summary>
        public DataControlNavigatorWrapper(ControlNavigator navigator)
        {
            Params.CheckArgNotNull(navigator, "navigator");
            mNavigator = navigator;
        }

        public INavigatableControl Navigator
        {
            get
            {
                return mNavigator.NavigatableControl;
            }
            set
            {
                mNavigator.NavigatableControl = value;
            }
        }

        /// <summary>
        /// Nothing is committed here; it only re-evaluates which navigator buttons are enabled for
        /// the current position.
        /// </summary>
        public void EndEdit()
        {
            mNavigator.Buttons.UpdateButtonsState();
        }

        public string TextStringFormat
        {
            get { return mNavigator.TextStringFormat; }
            set
            {
                // The assignment is skipped when the format is unchanged, so a repeated set leaves
                // the navigator untouched.
                if (mNavigator.TextStringFormat != value)
                    mNavigator.TextStringFormat = value;
            }
        }
    }
}
