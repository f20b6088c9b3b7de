/*
 * Backs the profiling level settings page. Whenever settings change, it refreshes the description
 * text for the chosen level and shows the custom options only when the level is Custom.
 */
using GaltaVan.Profiler.Presenters;
using DevExpress.Mvvm.POCO;

namespace GaltaVan.Profiler.Settings.ViewModels
{
    public class ProfilingLevelViewModel : SessionSettingsViewModel
    {
		protected ProfilingLevelViewModel()
		{
            this.Caption = "Profiling Level";
		}

        /// <summary>
        /// ViewModelSource.Factory builds the DevExpress POCO subclass, which adds change
        /// notification to the virtual properties. The protected constructor steers callers to
        /// Create.
        /// </summary>
        public static ProfilingLevelViewModel Create() => ViewModelSource.Factory(() => new ProfilingLevelViewModel())();

        public virtual string LevelInfoText { get; protected set; }

        public virtual bool CustomVisible { get; protected set; }

		protected override void OnSettingsChanged()
		{
			base.OnSettingsChanged();

			UpdateInfoLabel();
            this.CustomVisible = this.Settings.ProfilingLevel == ProfilingLevel.Custom;
		}

		private void UpdateInfoLabel()
        {
            LevelInfoText = PresentersCommon.GetProfilingLevelText(this.Settings.ProfilingLevel);
        }
    }
}
