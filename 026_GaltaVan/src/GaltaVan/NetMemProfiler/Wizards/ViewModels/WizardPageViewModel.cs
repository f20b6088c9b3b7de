/*
 * Base view model for the wizard pages. It forwards every property change as SettingsChanged,
 * opens context help, and validates the page. Validate first waits for the asynchronous operations
 * that subclasses report through AppendAsyncOps. It then runs ValidateCore against a shared
 * ModelValidator, raises PropertyChanged for each error and, when a message box service exists,
 * shows the error text. The IDataErrorInfo indexer reuses the same validator and ValidateCore to
 * check a single column. The base versions of the overridable members do nothing or return null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using GaltaVan.Threading;
using GaltaVan.ComponentModel;
using GaltaVan.Collections;
using GaltaVan.Mvvm;

namespace GaltaVan.NetMemProfiler.Wizards.ViewModels
{
    /// <summary>
    /// View model class for the individual wizard steps.
    /// </summary>
    public abstract class WizardPageViewModel : ViewModelBase, IDisposable, IDataErrorInfo
    {
        /// <summary>
        /// Shared by Validate and the IDataErrorInfo indexer; each brackets ValidateCore with
        /// BeginValidate and EndValidate.
        /// </summary>
        private readonly ModelValidator validator = new ModelValidator();

        protected WizardPageViewModel()
        {
            // Every PropertyChanged, including those Validate raises for errors, is passed on as
            // SettingsChanged.
            PropertyChanged += new PropertyChangedEventHandler(WizardPageViewModel_PropertyChanged);
        }


        /// <summary>
        /// Gets or sets the title of the page
        /// </summary>
        /// <value>
        /// The title of the page.
        /// </value>
        public virtual string PageTitle { get; protected set; }


        /// <summary>
        /// Occurs when a property of the page changes.
        /// </summary>
        public event EventHandler SettingsChanged;

        /// <summary>
        /// Set to true by the first Validate call even when validation fails or times out, and
        /// never reset here.
        /// </summary>
        public bool IsValidated { get; private set; }

        /// <summary>
        /// Gets or sets the help topic.
        /// </summary>
        /// <value>The help topic.</value>
        protected string HelpTopic { get; set; }

        internal IHelpProvider HelpProvider { get; set; }
        /// <summary>
        /// The base getter returns null, so Validate shows no message box unless a derived or
        /// generated type supplies the service.
        /// </summary>
        [ServiceProperty(ServiceSearchMode.PreferLocal)]
        protected virtual IMessageBoxService MessageBoxService
        {
            get { return null; }
        }

        void WizardPageViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnSettingsChanged(EventArgs.Empty);
        }

        public virtual void Dispose()
        {
        }

        protected virtual void OnSettingsChanged(EventArgs e)
        {
            if (SettingsChanged != null)
                SettingsChanged(this, e);
        }


        /// <summary>
        /// Performs context sensitive help.
        /// </summary>
        public void Help()
        {
            // Help does nothing unless both a topic and a provider are set.
            if (!String.IsNullOrEmpty(HelpTopic) && HelpProvider != null)
            {
                HelpProvider.ShowHelpTopic(HelpTopic);
            }
        }

        public virtual bool Active { get; protected internal set; }

        public virtual bool Validate()
        {
            bool timeout = false;
            try
            {
                // Only TimeoutException is caught. The InvalidOperationException thrown when
                // operations are pending and no waiter exists leaves Validate.
                WaitForAsyncOps(TimeSpan.FromSeconds(3));
            }
            catch (TimeoutException)
            {
                timeout = true;
            }

            IsValidated = true;

            // The finally block keeps BeginValidate and EndValidate paired even if ValidateCore
            // throws.
            validator.BeginValidate(true);
            try
            {
                if (timeout)
                {
                    // On a timeout ValidateCore is skipped, so this is the only error reported.
                    validator.AddError("Time out while waiting for response.");
                }
                else
                {
                    ValidateCore(validator);
                }
            }
            finally
            {
                validator.EndValidate();
            }
            // Each non-empty error string is raised as a property name, which also fires
            // SettingsChanged through the constructor's handler.
            foreach (string error in validator.Errors)
            {
                if (!String.IsNullOrEmpty(error))
                    RaisePropertyChanged(error);
            }
            if (validator.HasError && MessageBoxService != null)
            {
                MessageBoxService.Show(validator.ErrorText, ".NET Memory Profiler");
            }
            return !validator.HasError;
        }

        /// <summary>
        /// With the base null value, WaitForAsyncOps throws whenever any operation is still
        /// incomplete.
        /// </summary>
        protected virtual IAsyncOpWaiterService AsyncOpWaiter
        {
            get { return null; }
        }

        protected virtual void AppendAsyncOps(IList<AsyncOp> asyncOps)
        {
        }

        /// <summary>
        /// A new list is built on each call, so every loop pass in WaitForAsyncOps sees the
        /// operations as they are now.
        /// </summary>
        ICollection<AsyncOp> GetAsyncOps()
        {
            var asyncOps = new List<AsyncOp>();
            AppendAsyncOps(asyncOps);
            return asyncOps;
        }

        /// <summary>
        /// Loops until there are no operations or all of them are complete, asking for the list
        /// again after each wait. The timeout is passed to each wait call, so it limits one wait
        /// rather than the whole loop.
        /// </summary>
        public void WaitForAsyncOps(TimeSpan timeout)
        {
            while (true)
            {
                var asyncOps = GetAsyncOps();
                if (asyncOps == null || asyncOps.Count <= 0)
                    break;

                if (!asyncOps.Any(op => !op.IsCompleted))
                    break;

                var asyncOpWaiterService = AsyncOpWaiter;

                if (asyncOpWaiterService == null)
                    throw new InvalidOperationException("No AsyncOp waiter available.");
                asyncOpWaiterService.WaitForOperations(asyncOps, WaitBehavior.Default, timeout);

            }
        }

        public IPropertiesProvider PropertiesProvider { get; set; }

        protected bool HasAnyProperty(string value)
        {
            // Returns false when no provider is set or when the provider returns null.
            return PropertiesProvider?.HasAnyProperty(value) ?? false;
        }

        public virtual void ValidateCore(ModelValidator validator)
        {
        }

        string IDataErrorInfo.Error
        {
            get { return String.Empty; }
        }

        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                // Unlike Validate, this validates only the named column (BeginValidate's first
                // argument is false) and uses no try/finally.
                validator.BeginValidate(false, columnName);
                ValidateCore(validator);
                validator.EndValidate();
                return validator != null ? validator[columnName] : null;
            }
        }
    }
}
