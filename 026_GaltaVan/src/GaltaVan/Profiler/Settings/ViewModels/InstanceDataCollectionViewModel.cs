/*
 * Hosts the instance data collection settings page and wraps a CollectionRulesViewModel that does
 * the editing. A rule collection supplied through DataCollectionRules is loaded into that editor.
 * Each property change in the editor is reported as a settings change, and ApplyChanges writes the
 * editor's rebuilt rules back into the supplied collection.
 */
using System.ComponentModel;
using DevExpress.Mvvm.POCO;
using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    public class InstanceDataCollectionViewModel : SessionSettingsViewModel, IInstanceDataCollectionEditor
    {
        private DataCollectionRuleCollection? collectionRules;

		public CollectionRulesViewModel RulesViewModel { get; } = new CollectionRulesViewModel();

        protected InstanceDataCollectionViewModel()
        {
            this.Caption = "Instance Data Collection";

            RulesViewModel.PropertyChanged += RulesViewModel_PropertyChanged;
        }

        private void RulesViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            SettingsFieldChanged();
        }

        internal protected override void ApplyChanges()
        {
            base.ApplyChanges();

            if (collectionRules != null)
            {
                // The supplied object is updated through its Assign call rather than replaced, so
                // holders of it see the applied rules. With no collection supplied, nothing is
                // written.
                collectionRules.Assign(RulesViewModel.CollectionRules);
            }
        }

        public static InstanceDataCollectionViewModel Create()
        {
            return ViewModelSource.Create(() => new InstanceDataCollectionViewModel());
        }

        public DataCollectionRuleCollection? DataCollectionRules
        {
            get
            {
                return collectionRules;
            }
            set
            {
                if (collectionRules != value)
                {
                    // Loading sits between BeginUIUpdate and EndUIUpdate, with the end call in
                    // finally, so the pair stays balanced even if loading throws.
                    BeginUIUpdate();
                    try
                    {
                        collectionRules = value;
                        RulesViewModel.CollectionRules = collectionRules;

                        UpdateState();
                    }
                    finally
                    {
                        EndUIUpdate();
                    }
                }
            }
        }
    }
}
