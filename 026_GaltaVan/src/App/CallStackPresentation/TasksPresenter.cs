/*
 * Presenter for a tasks view that reacts to tab clicks, task commands, connection changes and
 * worker completion. One tab click clears the session mode and the other collects a full snapshot,
 * a task event starts that task in the Visualizer, a connection change records the selected task,
 * and completion refreshes each task's status in the view. ActiveTaskSet and ResetTasks do nothing
 * when Visualizer is null, and LinkToSession runs every time the view is shown.
 */
using System;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Diagnostics;
using GaltaVan.DG;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Native;
using GaltaVan.Threading;
using ProfilerCore;

namespace App.CallStackPresentation
{
    sealed partial class TasksPresenter : PresenterBase, ITasksView
    {
        static readonly ILogger LOG = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.TasksPresenter");

        void MemoryView_TasksTab_Click(object sender, EventArgs e)
        {
            Context.SetSessionMode(SessionMode.None);
        }

        void MemoryView_SettingsTab_Click(object sender, EventArgs e)
        {
            Service.CollectSnapshot(Context, SnapshotCollection.Full);
        }

        void openLogCallStackForm_Execute(object sender, TaskEventArgs e)
        {
            Visualizer.StartTask(e.TaskId);
        }

        void connection_ConnectionChanged(object sender, TaskChangedEventArgs e)
        {
            m_selectedTask = e.Task;
        }

        void Presenter_m_worker_OperationCompleted(object sender, EventArgs e)
        {
            ResetTasks();
        }

        public TaskCollection ActiveTaskSet
        {
            get
            {
                // Read once into a local so the null check and the call use the same instance.
                var visualizer = this.Visualizer;
                if (visualizer != null)
                    return visualizer.GetTaskCollection();
                return null;
            }
        }

        protected internal override void OnShown()
        {
            base.OnShown();

            LinkToSession();
        }

        void ResetTasks()
        {
            // Without a Visualizer the view keeps its current task statuses.
            if (Visualizer != null)
            {
                foreach (TaskId task in Visualizer.GetTaskIds())
                {
                    // Each task's status is fetched and pushed to the view one task at a time, in
                    // the order GetTaskIds returns them.
                    TaskInfo status = Visualizer.GetTaskStatus(task);
                    this.View.UpdateWorkTaskStatus(task, status);
                }
            }
        }
    }
}
