using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime.Presenters;
using GaltaVan.Profiler.RealTime.ViewModels;
using GaltaVan.Profiler.Storage;
using GaltaVan.Threading;
using Xunit;

namespace GaltaVan.Tests.RealTime
{
    // What the real-time summary's "Save layout..." opens (the summary view model itself needs WPF):
    // saving the selected layout under a new name stores a copy in the session's layouts and, when
    // asked, also in the default layouts that the storage provider offers.
    public class SaveRealTimeLayoutTests
    {
        /// <summary>
        /// Offers fixed storages with the first one as default. Its events do nothing, and
        /// CombinedItems lists the default storage's layouts.
        /// </summary>
        private sealed class Provider : IProfilerStorageProvider<RealTimeLayoutsStorage, RealTimePresentationLayout>
        {
            public Provider(params StorableStorageItem<RealTimeLayoutsStorage, RealTimePresentationLayout>[] storages)
            {
                this.AvailableStorages = Array.AsReadOnly(storages);
                // At least one storage must be passed, or this index throws.
                this.DefaultStorage = storages[0];
            }

            public event EventHandler AvailableStoragesChanged { add { } remove { } }
            public event EventHandler CombinedItemsChanged { add { } remove { } }
            public ProfilerStorageType SourceStorageType => ProfilerStorageType.Session;
            public StorableStorageItem<RealTimeLayoutsStorage, RealTimePresentationLayout> DefaultStorage { get; }
            public ReadOnlyCollection<StorableStorageItem<RealTimeLayoutsStorage, RealTimePresentationLayout>> AvailableStorages { get; }
            /// <summary>
            /// A new copied list on each get.
            /// </summary>
            public ReadOnlyCollection<RealTimePresentationLayout> CombinedItems => this.DefaultStorage.Storage.Collection.ToList().AsReadOnly();
            public void ApplyChanges() { }
            public void Dispose() { }
        }

        /// <summary>
        /// A file manager whose async load never completes on its own: Task.Delay(-1) only ends
        /// when the token is canceled, so the load stays pending.
        /// </summary>
        private sealed class PendingLoads : ISessionFileManager
        {
            public event EventHandler ActiveSessionsChanged { add { } remove { } }
            public ActiveSession GetActiveSession(SessionId sessionId) => null;
            public ActiveSession[] GetActiveSessions() => new ActiveSession[0];
            public ProfilerSession LoadSession(SessionFileHeader sessionFile) => null;
            public async Task<ProfilerSession> LoadSessionAsync(SessionFileHeader sessionFile, OpInfoToken opInfo)
            {
                await Task.Delay(-1, opInfo.CancellationToken);
                return null;
            }
            public SessionFileHeader LookupSessionFile(string sessionFilePath) => null;
            public ProfilerSession LookupSession(SessionFileHeader sessionReference) => null;
        }

        [Fact]
        public void Reset_EndsThePendingLoad_AndTheSameFileLoadsAgainAfterwards()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".prfsession");
            // An empty file, so the chosen path exists; loading it never gets far enough to read
            // it.
            File.WriteAllText(file, "");
            try
            {
                var layouts = new RealTimeLayoutsStorage();
                var standard = new RealTimePresentationLayout("Standard");
                layouts.Collection.Add(standard);
                var provider = new Provider(new StorableStorageItem<RealTimeLayoutsStorage, RealTimePresentationLayout>("Current session", ProfilerStorageType.Session, layouts, false));
                var presenter = new SaveRealTimeLayoutPresenter(new RealTimeLayoutItem(standard, false), provider, false, new PendingLoads());
                var vm = presenter.ViewModel;
                // Choosing a file starts a load that stays pending.
                vm.SelectedLayoutFile = file;
                Assert.True(vm.IsLoading);

                // Reset must end the pending load, not just leave it waiting.
                presenter.Reset();
                Assert.False(vm.IsLoading);

                // Retrieving layouts starts the load again, so Reset must not leave the view model
                // stuck.
                vm.SelectedLayoutAction = ManageLayoutAction.RetrieveLayouts;
                Assert.True(vm.IsLoading);
                // Disposed while the second load is still pending.
                presenter.Dispose();
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void SavedLayout_GoesToTheSessionAndToTheDefaultLayouts()
        {
            var sessionLayouts = new RealTimeLayoutsStorage();
            var standard = new RealTimePresentationLayout("Standard");
            sessionLayouts.Collection.Add(standard);
            var defaultLayouts = new RealTimeLayoutsStorage();
            var provider = new Provider(
                new StorableStorageItem<RealTimeLayoutsStorage, RealTimePresentationLayout>("Current session", ProfilerStorageType.Session, sessionLayouts, false),
                new StorableStorageItem<RealTimeLayoutsStorage, RealTimePresentationLayout>("Default layouts", ProfilerStorageType.Default, defaultLayouts, false));
            // No file manager: this test loads no session.
            var presenter = new SaveRealTimeLayoutPresenter(new RealTimeLayoutItem(standard, false), provider, false, null);
            bool closed = false;
            presenter.Closed += (s, e) => closed = true;

            var saveVm = presenter.ViewModel;
            // Opened as the view would open it, before the fields are set.
            saveVm.IsOpen = true;
            saveVm.ItemName = "Mine";
            saveVm.SaveAsNew = true;
            // DefaultAvailable is true because the provider has a storage of type Default.
            Assert.True(saveVm.DefaultAvailable);
            saveVm.SaveToDefault = true;
            saveVm.ApplyCommand.Execute(null);

            // The new layout goes after Standard and becomes the session's selection.
            Assert.Equal(new[] { "Standard", "Mine" }, sessionLayouts.Collection.Select(l => l.Name));
            Assert.Equal("Mine", sessionLayouts.SelectedLayout.Name);
            // The default layouts get the same instance as the session's selected layout.
            Assert.Same(sessionLayouts.SelectedLayout, defaultLayouts.Collection.Single());
            // Applying the save also closes the presenter.
            Assert.True(closed);
        }
    }
}
