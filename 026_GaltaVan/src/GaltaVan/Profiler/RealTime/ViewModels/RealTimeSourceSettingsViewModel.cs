/*
 * Backs a settings flyout that picks where real-time data comes from: the current session, an
 * external session path, or neither, and whether the comparison context or the selected context is
 * used. The POCO change callbacks keep the two session choices mutually exclusive, and entering a
 * path selects the external session when nothing else is chosen. Commands, title and visibility
 * flags are set from within the assembly.
 */
using System;
using System.Windows.Input;
using System.Windows.Interop;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using System.Linq.Expressions;
using System.Windows;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.ViewModels;

namespace GaltaVan.Profiler.RealTime.ViewModels
{
    public class RealTimeSourceSettingsViewModel : FlyoutSettingsViewModel
    {
        protected RealTimeSourceSettingsViewModel()
        {
        }
        
        /// <summary>
        /// Built through ViewModelSource so that the virtual properties raise notifications and the
        /// On...Changed callbacks run.
        /// </summary>
        public static RealTimeSourceSettingsViewModel Create()
        {
            return ViewModelSource.Factory(() => new RealTimeSourceSettingsViewModel())();
        }

        #region Session information
        
        public virtual bool UseCurrentSession { get; set; }

        public virtual bool UseExternalSession { get; set; }

        public virtual string? SessionPath { get; set; }
        
        public GaltaVan.Profiler.ViewModels.ExecutionContextSelectorViewModel ContextSelector { get; } = GaltaVan.Profiler.ViewModels.ExecutionContextSelectorViewModel.Create();


        public virtual string? Title { get; protected internal set; }

        public virtual string? ApplyText { get; protected internal set; }

        public virtual bool AllowDelete { get; protected internal set; }

        public ICommand? BrowseCommand { get; internal set; }
        public ICommand? ApplyCommand { get; internal set; }
        public ICommand? DeleteCommand { get; internal set; }
        public ICommand? CancelCommand { get; internal set; }

        public virtual bool IsLoading { get; protected internal set; }
        
        protected void OnSessionPathChanged()
        {
            // Only acts when neither choice is set; for example, typing a path while both flags
            // are false turns on UseExternalSession.
            if (!this.UseCurrentSession && !this.UseExternalSession && !string.IsNullOrEmpty(this.SessionPath))
            {
                // If nothing else, the user ought to have specified a session path...
                this.UseExternalSession = true;
            }
        }

        /// <summary>
        /// Setting either session flag to true clears the other one; setting a flag to false leaves
        /// the other unchanged.
        /// </summary>
        protected void OnUseCurrentSessionChanged()
        {
            if (this.UseCurrentSession)
            {
                this.UseExternalSession = false;
            }
        }

        protected void OnUseExternalSessionChanged()
        {
            if (this.UseExternalSession)
            {
                this.UseCurrentSession = false;
            }
        }
        #endregion

        #region Comparison
        
        public virtual bool UseComparisonContext { get; set; }

        /// <summary>
        /// Stored as the inverse of UseComparisonContext. Because this property is not virtual, its
        /// notification is raised from OnUseComparisonContextChanged.
        /// </summary>
        public bool UseSelectedContext
        {
            get => !this.UseComparisonContext;
            set => this.UseComparisonContext = !value;
        }

        protected void OnUseComparisonContextChanged()
        {
            this.RaisePropertyChanged(nameof(this.UseSelectedContext));
        }

        #endregion

        #region Visibility

        public virtual bool ContextSelectorVisible { get; protected internal set; }

        public virtual bool ContextSelectionVisible { get; protected internal set; }

       
        #endregion
    }
}
