/*
 * Presents the task pane. It shows a fixed Common group with collect-snapshot, stop-profiling and
 * optional real-time commands, one expanded group listing the running guide's steps, and a plain
 * group for each other available guide. Setting ActiveGuide tears down the current guide runner,
 * creates a new one only for a running active session that the guide accepts, rebuilds every group
 * and then follows the runner's step changes. A session change reloads guides, which are offered
 * only on active sessions, and rebuilds the groups. Expanding a guide group activates that guide,
 * while the Common group is held expanded. Pane visibility follows the session state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using GaltaVan;
using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler.Guides;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler;
using GaltaVan.Threading;

using DevExpress.Mvvm;
using GaltaVan.NetMemProfiler;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal class TasksPresenter : DetailsPresenterBase, ITasksPresenter
    {
        internal TasksPresenter(ProfilerMainPresenter mainPresenter)
            : base(mainPresenter, TasksViewModel.Create())
        {
            // Activation from the view goes through the ActiveGuide setter, which validates the
            // guide and may refuse it with a message.
            this.ViewModel.GuideActivatedCommand = new DelegateCommand<IProfilerGuide>(guide =>
            {
                this.ActiveGuide = guide;
            });

            // Deactivating a guide other than the running one leaves the running guide alone.
            this.ViewModel.GuideDeactivatedCommand = new DelegateCommand<IProfilerGuide>(guide =>
            {
                if (ReferenceEquals(guide, this.ActiveGuide))
                    this.ActiveGuide = null;
            });

            this.ViewModel.StepClickCommand = new DelegateCommand<ProfilerGuideStep>(step =>
            {
                // Assumes a runner exists; unlike the per-step item commands built in
                // GenerateTaskGroups, there is no null or active-task check here.
                this.m_guideRunner.HandleStepAction(step);
            });

            // Execute repeats the HasActiveTask check, so a click does nothing if a task has
            // started since the command was last enabled.
            this.collectSnapshotItem = TasksItem.Create(WpfResources.CollectSnapshotImageLarge, "Collect snapshot");
            this.collectSnapshotItem.ClickCommand = new DelegateCommand(() =>
            {
                if (!this.MainPresenter.HasActiveTask)
                    Application.CollectSnapshotAsync(MainPresenter, SnapshotCollection.AllSnapshots).Forget();
            }, () => !this.MainPresenter.HasActiveTask && this.MainPresenter.IsProfiling);

            // Stopping also collects a final snapshot; it is offered only while profiling with no
            // other task running.
            this.stopProfilingItem = TasksItem.Create(WpfResources.StopProfilingImageLarge, "Stop profiling");
            this.stopProfilingItem.ClickCommand = new DelegateCommand(() =>
            {
                if (!this.MainPresenter.HasActiveTask)
                    this.MainPresenter.StopProfilerAsync(ProfilerStop.StopProfilerAndCollectSnapshot).Forget();
            }, () => !this.MainPresenter.HasActiveTask && this.MainPresenter.IsProfiling);

            this.showRealTimeItem = TasksItem.Create(WpfResources.ShowRealTimeImageLarge, "Show real-time data");
            // Enabled only when the session collects real-time data; SessionChanged also removes
            // this item from the Common group when it does not.
            this.showRealTimeItem.ClickCommand = new DelegateCommand(() =>
            {
                if (this.Session != null && this.Session.CollectRealTime)
                {
                    this.MainPresenter.RealTimePresenter.Activate();
                }
            }, () =>
            {
                return this.Session != null && this.Session.CollectRealTime;
            });

            // Starts with all three items; SessionChanged later replaces the list to match the
            // session.
            commonGroup = TasksGroup.Create();
            commonGroup.Caption = "Common";
            commonGroup.IsExpanded = true;
            commonGroup.Items = new[] { collectSnapshotItem, stopProfilingItem, showRealTimeItem };
            ((INotifyPropertyChanged)commonGroup).PropertyChanged += group_PropertyChanged;

            // Sets the initial pane visibility from the session available at construction.
            UpdateVisibility();
        }

        private void group_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change to IsExpanded on the Common group puts it back to expanded, so the user
            // cannot collapse it.
            if (e.PropertyName == nameof(commonGroup.IsExpanded))
            {
                this.commonGroup.IsExpanded = true;
            }
        }

        public new TasksViewModel ViewModel => (TasksViewModel)base.ViewModel;

        protected internal override void ComparisonVersionChanged()
        {
            base.ComparisonVersionChanged();
            // A comparison change can follow a session state change, so visibility is recomputed
            // here too.
            UpdateVisibility();
        }

        private static readonly ILogger dbgLogger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.TasksPresenter");

        protected internal override void SessionChanged()
        {
            base.SessionChanged();

            UpdateVisibility();

            // Clearing the guide first stops any runner bound to the previous session before the
            // guide list is rebuilt.
            this.ActiveGuide = null;
            this.m_guides.Clear();
            foreach (var g in ProfilerGuidesManager.GetRegisteredGuides())
            {
                // Each registered guide is added only for an ActiveSession; any other session
                // leaves the guide list empty.
                if (this.Session is ActiveSession)
                {
                    // Currently we don't support guides on any snapshot sessions
                    this.m_guides.Add(g);
                }
            }

            this.ViewModel.AvailableGuides = m_guides.ToArray();

            // The real-time item is offered only when the new session collects real-time data.
            if (this.Session != null && this.Session.CollectRealTime)
                commonGroup.Items = new[] { collectSnapshotItem, stopProfilingItem, showRealTimeItem };
            else
                commonGroup.Items = new[] { collectSnapshotItem, stopProfilingItem };

            GenerateTaskGroups();
        }

        public override void Dispose()
        {
            // Items and guides are detached from every group before the list is emptied.
            foreach (var group in this.ViewModel.TaskGroups)
            {
                group.Items = null;
                group.Guide = null;
            }

            // SetGroups still compares against commonGroup while unhooking handlers, so it must
            // run before commonGroup is cleared.
            this.SetGroups(ArrayUtilities<TasksGroup>.Empty);

            if (this.commonGroup != null)
            {
                ((INotifyPropertyChanged)this.commonGroup).PropertyChanged -= this.group_PropertyChanged;
                this.commonGroup = null; 
            }

            base.Dispose();
        }

        /// <summary>
        /// Null whenever no guide is running; ActiveGuide is read from it.
        /// </summary>
        private ProfilerGuideRunner m_guideRunner;

        private TasksGroup commonGroup;

        private TasksItem collectSnapshotItem;
        private TasksItem stopProfilingItem;
        private TasksItem showRealTimeItem;

        private readonly List<IProfilerGuide> m_guides = new List<IProfilerGuide>();
        /// <summary>
        /// Rebuilt on each GenerateTaskGroups call so that step state updates reach the item
        /// currently shown for each step.
        /// </summary>
        private readonly Dictionary<ProfilerGuideStep, TasksItem> stepToItem = new Dictionary<ProfilerGuideStep, TasksItem>();

        private void GenerateTaskGroups()
        {
            var groups = new List<TasksGroup>();

            // The Common group always comes first and is re-expanded on each rebuild.
            groups.Add(this.commonGroup);
            this.commonGroup.IsExpanded = true;

            this.stepToItem.Clear();
            if (this.m_guideRunner != null)
            {
                // Only the running guide gets a group with step items; other guides get an empty
                // group further down.
                var activeGroup = TasksGroup.Create();
                var activeGuide = this.m_guideRunner.Guide;
                activeGroup.Caption = activeGuide.Title;
                List<TasksItem> stepItems = new List<TasksItem>();

                foreach (var step in this.m_guideRunner.AllSteps)
                {
                    var item = TasksItem.Create(step.Image ?? WpfResources.EmptyImageSmall,
                        step.Text);
                    item.Description = step.Description;
                    item.ClickMessage = step.ClickMessage;
                    // Each command captures its own step. It re-checks the runner because the
                    // runner can be replaced while old items are still shown.
                    item.ClickCommand = new DelegateCommand(() =>
                    {
                        if (this.m_guideRunner != null && !this.MainPresenter.HasActiveTask)
                            this.m_guideRunner.HandleStepAction(step);
                    }, () =>
                    {
                        if (this.m_guideRunner != null && !this.MainPresenter.HasActiveTask)
                        {
                            var state = this.m_guideRunner.GetStepState(step);
                            // Only the current step and the steps the runner makes available can
                            // be clicked; the runner ignores clicks on any other step.
                            return state == GuideStepState.Current || state == GuideStepState.Available;
                        }

                        return false;
                    });

                    // Dictionary.Add throws if the runner lists the same step twice.
                    this.stepToItem.Add(step, item);
                    stepItems.Add(item);
                }


                // Runs after the map is filled, so every new item receives its current state
                // before the group is shown.
                this.UpdateStepStates();

                activeGroup.Items = stepItems.ToArray();
                activeGroup.IsExpanded = true;
                activeGroup.Guide = activeGuide;
                groups.Add(activeGroup);
            }

            foreach (var g in this.m_guides)
            {
                // The running guide is skipped here because it already has the step group above.
                if (this.m_guideRunner == null || g != this.m_guideRunner.Guide)
                {
                    var group = TasksGroup.Create();
                    group.Caption = g.Title;
                    group.Guide = g;

                    groups.Add(group);
                }
            }

            this.SetGroups(groups);
        }

        private void SetGroups(IList<TasksGroup> groups)
        {
            // Handlers are removed from the old guide groups and added to the new ones. The Common
            // group is skipped because it has its own handler.
            foreach (var group in this.ViewModel.TaskGroups)
            {
                if (group != this.commonGroup)
                    ((INotifyPropertyChanged)group).PropertyChanged -= guideGroup_PropertyChanged;
            }

            this.ViewModel.TaskGroups.AddRange(groups, true);

            foreach (var group in this.ViewModel.TaskGroups)
            {
                if (group != this.commonGroup)
                    ((INotifyPropertyChanged)group).PropertyChanged += guideGroup_PropertyChanged;
            }
        }

        private void guideGroup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only expanding a guide group activates its guide; collapsing one leaves the running
            // guide alone. Activation rebuilds all groups.
            if (e.PropertyName == nameof(TasksGroup.IsExpanded))
            {
                var group = (TasksGroup)sender;
                if (group.IsExpanded)
                    this.ActiveGuide = group.Guide;
            }
        }

        /// <summary>
        /// Completed marks the item finished, Current marks it active, and any other state clears
        /// both. Steps with no item in view are ignored.
        /// </summary>
        public void UpdateStepState(ProfilerGuideStep step, GuideStepState state)
        {
            TasksItem item = this.GetStepItem(step);
            if (item != null)
            {
                bool active = false;
                bool finished = false;
                switch (state)
                {
                    case GuideStepState.Completed:
                        finished = true;
                        break;
                    case GuideStepState.Current:
                        active = true;
                        break;
                }

                item.IsFinished = finished;
                item.IsActive = active;
            }
        }

        private TasksItem GetStepItem(ProfilerGuideStep step)
        {
            // Returns null for a step with no item, such as one from a runner that has since been
            // replaced.
            this.stepToItem.TryGetValue(step, out var stepItem);
            return stepItem;
        }

        private void UpdateStepStates()
        {
            // Does nothing without a runner; otherwise pushes the runner's state for every step
            // onto the matching items.
            if (this.m_guideRunner != null)
            {
                foreach (var step in this.m_guideRunner.AllSteps)
                {
                    var state = this.m_guideRunner.GetStepState(step);
                    this.UpdateStepState(step, state);
                }
            }
        }


        public IProfilerGuide ActiveGuide
        {
            get
            {
                // Null when no runner exists, including after a guide was refused.
                return this.m_guideRunner?.Guide;
            }
            set
            {
                // Re-setting the same guide instance is ignored, so it does not restart the runner
                // or rebuild the groups.
                if (!ReferenceEquals(value, this.ActiveGuide))
                {
                    dbgLogger.Info($"set_{nameof(this.ActiveGuide)} enter");

                    // The old runner is released before the new guide is checked. A refused guide
                    // therefore still stops the one that was running.
                    if (this.m_guideRunner != null)
                    {
                        this.m_guideRunner.Session = null;
                        this.m_guideRunner.CurrentStepChanged -= this.guideRunner_CurrentStepChanged;
                        this.m_guideRunner = null;
                    }

                    if (value != null)
                    {
                        dbgLogger.Info($"Setting {nameof(this.ActiveGuide)}");
                        bool canCreateRunner = true;
                        string cannotCreateReason = null;
                        var session = this.Session as ActiveSession;
                        // A runner needs a session that is still running. Idle or stopped
                        // sessions are refused with a message.
                        if (session == null || session.State == ActiveSessionState.Idle || session.State == ActiveSessionState.Stopped)
                        {
                            dbgLogger.Warn($"No active session");
                            canCreateRunner = false;
                            cannotCreateReason = "Can only start a profiler guide on an active session.";
                        }
                        else
                        {
                            dbgLogger.Info($"Validating new guide");
                            // The guide can still refuse the session and supplies the reason shown
                            // to the user.
                            canCreateRunner = value.CanCreateRunner(session, out cannotCreateReason);
                        }


                        if (!canCreateRunner)
                        {
                            dbgLogger.Info($"Runner cannot be created");

                            // The warning is shown only if a message box service is attached;
                            // either way no runner is kept.
                            this.ViewModel.MessageBoxService?.ShowMessage(cannotCreateReason,
                                ".NET Memory Profiler", MessageButton.OK, MessageIcon.Warning);

                            this.m_guideRunner = null;
                        }
                        else
                        {
                            dbgLogger.Info($"Creating runner");
                            this.m_guideRunner = value.CreateRunner(this.MainPresenter);
                            // The runner is bound to the same active session that was validated
                            // above.
                            this.m_guideRunner.Session = session;
                        }
                    }
                    else
                    {
                        dbgLogger.Info($"Clearing active guide");
                        this.m_guideRunner = null;
                    }

                    dbgLogger.Info($"Assigning guide to view");

                    // Runs on both success and refusal, so the groups always reflect the runner
                    // actually kept.
                    this.GenerateTaskGroups();
                    this.UpdateStepStates();

                    // The handler is attached after the rebuild, so step changes update the items
                    // that were just created.
                    if (this.m_guideRunner != null)
                        this.m_guideRunner.CurrentStepChanged += this.guideRunner_CurrentStepChanged;
                }
            }
        }

        private void guideRunner_CurrentStepChanged(object sender, EventArgs e)
        {
            this.UpdateStepStates();
        }

        private void UpdateVisibility()
        {
            // Any non-active session hides the pane.
            var session = this.Session as ActiveSession;
            if (session != null)
            {
                // A running session shows the pane. After idle or stop it stays visible only when
                // the current runner asks to be shown after stop.
                if (session.State != ActiveSessionState.Idle && session.State != ActiveSessionState.Stopped)
                    this.ViewModel.Visible = true;
                else
                {
                    if (this.m_guideRunner?.ShowAfterStop == true)
                        this.ViewModel.Visible = true;
                    else
                        this.ViewModel.Visible = false;
                }
            }
            else
            {
                this.ViewModel.Visible = false;
            }
        }
    }
}
