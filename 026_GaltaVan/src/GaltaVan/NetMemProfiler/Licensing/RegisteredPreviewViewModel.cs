/*
 * View model for a registered-preview dialog, created through DevExpress POCO ViewModelSource so
 * its virtual properties raise change notifications. Ok sets DialogResult to true for the view to
 * act on.
 */
using GaltaVan.ComponentModel;

namespace GaltaVan.NetMemProfiler.Licensing
{
    public class RegisteredPreviewViewModel : ObservableBase
    {
        #region Constructors

        protected RegisteredPreviewViewModel()
        {
        }

        #endregion  // Constructors

        #region Factory Methods

        public static RegisteredPreviewViewModel Create()
        {
            // Factory returns a generated subclass, so the constructor stays protected and the
            // notifying properties must be virtual.
            return DevExpress.Mvvm.POCO.ViewModelSource.Factory(() => new RegisteredPreviewViewModel())();
        }
        #endregion  // Factory Methods

        public string PreviewText { get; set; }

        public virtual EvaluationSelection EvaluationSelection { get; set; }

        public virtual bool AllowEnterprise { get; protected internal set; }

        public virtual bool? DialogResult { get; set; }

        public void Ok()
        {
            this.DialogResult = true;
        }
    }
}
