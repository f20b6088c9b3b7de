/*
 * Connects a leak-assertions window view model to a LeakAssertionsPresenter and decides which
 * memory leaks that presenter shows. The constructor creates the view model, gives its Assertions
 * child to the inner presenter and subscribes to the view model's property changes. Init must be
 * called next with the process and both leak lists. It sets the window's show-mode toggle and
 * pushes the first list. After that, each change of ShowAssertions pushes either the full array or
 * the selected list again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;

using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler.Services;
using GaltaVan.NetMemProfiler.Mvvm;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class LeakAssertionsWindowPresenter
    {
        private LeakAssertionsPresenter assertionsPresenter;

        private MemoryLeak[] allMemoryLeaks;

        private IReadOnlyList<MemoryLeak> selectedMemoryLeaks;

        public LeakAssertionsWindowPresenter(ProfilerMainPresenter mainPresenter)
        {
            ViewModel = LeakAssertionsWindowViewModel.Create();
            // The inner presenter fills ViewModel.Assertions, so the view model must exist before
            // this line runs.
            assertionsPresenter = new LeakAssertionsPresenter(mainPresenter, ViewModel.Assertions);

            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        public LeakAssertionsWindowViewModel ViewModel { get; }

        internal void Init(ProfiledProcess process, MemoryLeak[] allMemoryLeaks, 
            IReadOnlyList<MemoryLeak> selectedMemoryLeaks, string selectedAssertionsText)
        {
            if (process == null)
            {
                throw new ArgumentNullException(nameof(process));
            }

            this.assertionsPresenter.Process = process;

            this.allMemoryLeaks = allMemoryLeaks;
            this.selectedMemoryLeaks = selectedMemoryLeaks;

            LeakAssertionsWindowViewModel vm = this.ViewModel;
            vm.ShowSelectedAssertionsText = selectedAssertionsText;
            // A null or empty selection makes the null-conditional comparison false, so the window
            // starts on All and the Selected option is disabled; with 3 selected leaks it starts
            // on Selected.
            vm.ShowAssertions = (selectedMemoryLeaks?.Count > 0) ? ShowAssertions.Selected : ShowAssertions.All;
            
            vm.ShowSelectedAssertionsEnabled = (selectedMemoryLeaks?.Count > 0);

            // This explicit push is needed because the assignment above raises PropertyChanged
            // only when the value actually changes, so the handler may not run on first Init.
            UpdateMemoryLeaks();
        }

        private void UpdateMemoryLeaks()
        {
            bool showAll = this.ViewModel.ShowAssertions == ShowAssertions.All;
            // The cast gives both branches of the conditional a common type; the array side
            // converts implicitly.
            this.assertionsPresenter.SetMemoryLeaks(showAll ? allMemoryLeaks : (IReadOnlyList<MemoryLeak>)selectedMemoryLeaks);
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.IsPropertyChanged(nameof(LeakAssertionsWindowViewModel.ShowAssertions)))
            {
                UpdateMemoryLeaks();
            }
        }
    }
}
