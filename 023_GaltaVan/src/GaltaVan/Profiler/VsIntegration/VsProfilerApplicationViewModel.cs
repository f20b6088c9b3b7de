/*
 * Extends the profiler application view model with the commands offered by the Visual Studio
 * integration: starting or debugging projects, starting an executable, unit tests, ASP.NET,
 * services, WPF, Silverlight or Store apps, attaching, and importing dumps. Instances come only
 * from Create, which goes through DevExpress ViewModelSource, and the protected constructor keeps
 * outside code from calling new directly. Each property is a public getter over a private field
 * with an internal setter, so only code in the same assembly assigns the commands. The setters are
 * plain field writes and raise no change notification.
 */
using System.Windows.Input;
using GaltaVan.Mvvm;
using DevExpress.Mvvm.POCO;

namespace GaltaVan.Profiler.VsIntegration
{
    /// <summary>
    /// All command members default to null until assigned through their internal setters.
    /// </summary>
    public class VsProfilerApplicationViewModel : GaltaVan.NetMemProfiler.ViewModels.ProfilerApplicationViewModel
    {
        /// <summary>
        /// The project-related commands and the attach and import-dump commands are held as
        /// NewCommandData rather than as a bare ICommand.
        /// </summary>
        private NewCommandData _startVsProjectCommandData;
        private NewCommandData _debugVsProjectCommandData;
        private NewCommandData _startSelectedVsProjectCommandData;
        private NewCommandData _debugSelectedVsProjectCommandData;
        private NewCommandData _startSelectedVsWebProjectCommandData;
        private NewCommandData _debugSelectedVsWebProjectCommandData;
        private NewCommandData _startProjectActiveCommandData;
        /// <summary>
        /// These launch commands are exposed as plain ICommand instances.
        /// </summary>
        private ICommand _startExeCommand;
        private ICommand _startUnitTestCommand;
        private ICommand _startAspNetCommand;
        private ICommand _startServiceCommand;
        private ICommand _startWpfAppCommand;
        /// <summary>
        /// The only command held as CheckCommandData.
        /// </summary>
        private CheckCommandData _profileTestsCommandData;
        private ICommand _startSilverlightCommand;
        private ICommand _startWinStoreCommand;
        private NewCommandData _attachCommandData;
        private NewCommandData _importDumpCommandData;

        /// <summary>
        /// Protected so that ViewModelSource can derive its generated type from this class.
        /// </summary>
        protected VsProfilerApplicationViewModel()
        { }

        public static VsProfilerApplicationViewModel Create()
        {
            // ViewModelSource.Create builds an instance of a runtime-generated subclass, so the
            // object returned is not exactly of this type.
            return ViewModelSource.Create(() => new VsProfilerApplicationViewModel() );
        }

        /// <summary>
        /// Assigned from inside the assembly; reading it before assignment returns null.
        /// </summary>
        public NewCommandData StartVsProjectCommandData
        {
            get
            {
                return this._startVsProjectCommandData;
            }

            internal set
            {
                this._startVsProjectCommandData = value;
            }
        }

        public NewCommandData DebugVsProjectCommandData
        {
            get
            {
                return this._debugVsProjectCommandData;
            }

            internal set
            {
                this._debugVsProjectCommandData = value;
            }
        }

        /// <summary>
        /// Gets the startSelectedVsProjectCommandData.
        /// </summary>
        public NewCommandData StartSelectedVsProjectCommandData
        {
            get
            {
                return this._startSelectedVsProjectCommandData;
            }

            internal set
            {
                this._startSelectedVsProjectCommandData = value;
            }
        }

        public NewCommandData DebugSelectedVsProjectCommandData
        {
            get
            {
                return this._debugSelectedVsProjectCommandData;
            }

            internal set
            {
                this._debugSelectedVsProjectCommandData = value;
            }
        }
         
        /// <summary>
        /// The web-project pair mirrors the selected-project pair above, with separate command data
        /// for start and debug.
        /// </summary>
        public NewCommandData StartSelectedVsWebProjectCommandData
        {
            get
            {
                return this._startSelectedVsWebProjectCommandData;
            }

            internal set
            {
                this._startSelectedVsWebProjectCommandData = value;
            }
        }

        /// <summary>
        /// Gets the debugSelectedVsWebProjectCommand.
        /// </summary>
        public NewCommandData DebugSelectedVsWebProjectCommandData
        {
            get
            {
                return this._debugSelectedVsWebProjectCommandData;
            }

            internal set
            {
                this._debugSelectedVsWebProjectCommandData = value;
            }
        }

        /// <summary>
        /// Gets the startProjectActiveCommand.
        /// </summary>
        public NewCommandData StartProjectActiveCommandData
        {
            get
            {
                return this._startProjectActiveCommandData;
            }

            internal set
            {
                this._startProjectActiveCommandData = value;
            }
        }

        public ICommand StartExeCommand
        {
            get
            {
                return this._startExeCommand;
            }

            internal set
            {
                this._startExeCommand = value;
            }
        }

        public ICommand StartUnitTestCommand
        {
            get
            {
                return this._startUnitTestCommand;
            }

            internal set
            {
                this._startUnitTestCommand = value;
            }
        }

        public ICommand StartAspNetCommand
        {
            get
            {
                return this._startAspNetCommand;
            }

            internal set
            {
                this._startAspNetCommand = value;
            }
        }

        /// <summary>
        /// Gets the startServiceCommand.
        /// </summary>
        public ICommand StartServiceCommand
        {
            get
            {
                return this._startServiceCommand;
            }

            internal set
            {
                this._startServiceCommand = value;
            }
        }

        public ICommand StartWpfAppCommand
        {
            get
            {
                return this._startWpfAppCommand;
            }

            internal set
            {
                this._startWpfAppCommand = value;
            }
        }

        /// <summary>
        /// Unlike its neighbours, this is typed as CheckCommandData.
        /// </summary>
        public CheckCommandData ProfileTestsCommandData
        {
            get
            {
                return this._profileTestsCommandData;
            }

            internal set
            {
                this._profileTestsCommandData = value;
            }
        }

        public ICommand StartSilverlightCommand
        {
            get
            {
                return this._startSilverlightCommand;
            }

            internal set
            {
                this._startSilverlightCommand = value;
            }
        }

        public ICommand StartWinStoreCommand
        {
            get
            {
                return this._startWinStoreCommand;
            }

            internal set
            {
                this._startWinStoreCommand = value;
            }
        }

        /// <summary>
        /// Gets the attachCommand.
        /// </summary>
        public NewCommandData AttachCommandData
        {
            // Same storage pattern as the other NewCommandData members: getter public, setter
            // internal.
            get
            {
                return this._attachCommandData;
            }

            internal set
            {
                this._attachCommandData = value;
            }
        }

        /// <summary>
        /// Gets the importDumpCommandData.
        /// </summary>
        public NewCommandData ImportDumpCommandData
        {
            // Last member. Like the others, it stays null unless assembly code assigns it.
            get
            {
                return this._importDumpCommandData;
            }

            internal set
            {
                this._importDumpCommandData = value;
            }
        }

    }
}
