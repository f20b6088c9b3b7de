/*
 * Holds the options shown when new leak assertions are created, together with a nested assertions
 * view model. Init requires a process and a leak array. When the process belongs to an active
 * session, Init also seeds the snapshot, stop-session and start-UI options from that session's
 * settings. Close sets the dialog result.
 */
using System;

using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.ComponentModel;
using GaltaVan.Profiler.Services;
using GaltaVan.NetMemProfiler.Mvvm;

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class NewLeakAssertionsWindowViewModel : ObservableBase
    {
        private readonly LeakAssertionsViewModel assertionsVm;

        private MemoryLeak[] memoryLeaks;

        // Called by the POCO view model factory
        protected NewLeakAssertionsWindowViewModel()
        {
            // The assertions view model is created once here and exposed read-only, so its
            // identity never changes for the life of the window.
            assertionsVm = LeakAssertionsViewModel.Create();

            // This option is visible by default; the constructor runs before any Init call.
            this.ShowStartUI = true;
        }

        public static NewLeakAssertionsWindowViewModel Create()
        {
            return ViewModelSource.Create(() => new NewLeakAssertionsWindowViewModel());
        }

        public LeakAssertionsViewModel Assertions
        {
            get
            {
                return this.assertionsVm;
            }
        }

        public void Init(ProfiledProcess process, MemoryLeak[] memoryLeaks)
        {
            if (process == null)
            {
                throw new ArgumentNullException(nameof(process));
            }
            if(memoryLeaks == null)
            {
                throw new ArgumentNullException(nameof(memoryLeaks));
            }
            this.memoryLeaks = memoryLeaks;
            
            // Only an ActiveSession carries these settings. For any other session the three
            // options keep their default of false.
            if(process.Session is ActiveSession activeSession)
            {
                SessionSettings settings = activeSession.Settings;
                 this.CollectFullSnapshot = settings.MemLeakCollectFullSnapshot;
                 this.StopSession = settings.MemLeakStopSession;
                 this.StartUI = settings.MemLeakStartUI;                
            }
        }

        public void Close()
        {
            this.DialogResult = true;

        }

        /// <summary>
        /// The setter is protected, so outside code can only set the result to true, by calling
        /// Close.
        /// </summary>
        public virtual bool? DialogResult { get; protected set; }
     
        public virtual bool ShowStartUI { get; set; }

        public virtual bool CollectFullSnapshot { get; set; }

        public virtual bool StopSession { get; set; }

        public virtual bool StartUI { get; set; }
    }
}
