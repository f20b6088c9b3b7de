using System;
using System.Collections.ObjectModel;

using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;

namespace GaltaVan.NetMemProfiler.Guides
{
    /// <summary>
    /// Leads the user through the steps of a profiler guide in an active session. Derived runners
    /// decide the state of each step and what clicking a step does; the runner keeps the current
    /// step and passes on the snapshots collected in, and the stopping of, its session.
    /// </summary>
    public abstract class ProfilerGuideRunner
    {
        private readonly IProfilerGuide guide;
        private readonly IProfilerMainPresenter mainPresenter;
        private ReadOnlyCollection<ProfilerGuideStep> allSteps = new ReadOnlyCollection<ProfilerGuideStep>(new ProfilerGuideStep[0]);
        private ProfilerGuideStep currentStep;
        private ActiveSession session;

        /// <summary>
        /// Occurs when the current step has changed.
        /// </summary>
        public event EventHandler CurrentStepChanged;

        protected ProfilerGuideRunner(IProfilerGuide guide, IProfilerMainPresenter mainPresenter)
        {
            this.guide = guide;
            this.mainPresenter = mainPresenter;
        }

        public IProfilerGuide Guide => this.guide;

        public IProfilerMainPresenter MainPresenter => this.mainPresenter;

        protected ProfilerApplication Application => this.mainPresenter.Application;

        public ReadOnlyCollection<ProfilerGuideStep> AllSteps => this.allSteps;

        public ProfilerGuideStep CurrentStep => this.currentStep;

        /// <summary>
        /// Gets whether the guide is still shown after its session has stopped.
        /// </summary>
        public virtual bool ShowAfterStop => false;

        /// <summary>
        /// Gets or sets the session the guide runs in. Assigning a session starts the guide on it;
        /// null detaches the runner from its session.
        /// </summary>
        public ActiveSession Session
        {
            get { return this.session; }
            set
            {
                if (!ReferenceEquals(value, this.session))
                {
                    if (this.session != null)
                    {
                        this.session.StateChanged -= this.session_StateChanged;
                        this.session.SessionFile.SnapshotsChanged -= this.sessionFile_SnapshotsChanged;
                    }

                    this.session = value;

                    if (this.session != null)
                    {
                        this.session.StateChanged += this.session_StateChanged;
                        this.session.SessionFile.SnapshotsChanged += this.sessionFile_SnapshotsChanged;
                        this.OnSessionAssigned();
                    }
                }
            }
        }

        public abstract GuideStepState GetStepState(ProfilerGuideStep step);

        /// <summary>
        /// Performs what clicking the step does. By default a click does nothing.
        /// </summary>
        public virtual void HandleStepAction(ProfilerGuideStep step)
        {
        }

        protected void InitSteps(ProfilerGuideStep[] steps)
        {
            this.allSteps = new ReadOnlyCollection<ProfilerGuideStep>((ProfilerGuideStep[])steps.Clone());
        }

        protected void GotoStep(ProfilerGuideStep step)
        {
            if (!ReferenceEquals(step, this.currentStep))
            {
                this.currentStep = step;
                this.CurrentStepChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected virtual void OnSessionAssigned()
        {
        }

        protected virtual void OnSnapshotCollected()
        {
        }

        protected virtual void OnSessionStopped()
        {
        }

        private void sessionFile_SnapshotsChanged(object sender, EventArgs e)
        {
            this.OnSnapshotCollected();
        }

        private void session_StateChanged(object sender, SessionStateEventArgs e)
        {
            if (e.State == ActiveSessionState.Stopped)
            {
                this.OnSessionStopped();
            }
        }
    }
}
