using System.ComponentModel;

namespace GaltaVan.ComponentModel
{
    /// <summary>
    /// Notifying view model whose rules are checked by ValidateCore; the errors found are kept by
    /// Validator and reported to bound editors through IDataErrorInfo.
    /// </summary>
    public abstract class ObservableBaseWithError : ObservableBase, IDataErrorInfo
    {
        private readonly ModelValidator validator = new ModelValidator();

        public ModelValidator Validator
        {
            get { return this.validator; }
        }

        /// <summary>
        /// Validates for a commit; returns false when an error was found.
        /// </summary>
        public bool Validate()
        {
            return Validate(true, null);
        }

        public bool Validate(bool forCommit)
        {
            return Validate(forCommit, null);
        }

        public bool Validate(bool forCommit, string changedProperty)
        {
            using (this.validator.BeginValidate(forCommit, changedProperty))
            {
                ValidateCore(this.validator, changedProperty);
            }
            return !this.validator.HasError;
        }

        /// <summary>
        /// Validates into the validator of a containing model, so that its errors become the
        /// container's.
        /// </summary>
        public bool Validate(ModelValidator validator, string changedProperty)
        {
            ValidateCore(validator, changedProperty);
            return !validator.HasError;
        }

        protected virtual void ValidateCore(ModelValidator validator, string changedProperty)
        {
        }

        string IDataErrorInfo.Error
        {
            get { return this.validator.ErrorText; }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                Validate(false, columnName);
                return this.validator[columnName];
            }
        }
    }
}
