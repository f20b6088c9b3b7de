/*
 * Task list presenter whose handlers show an activated object in the profiler view and make a
 * selection the SelectedItem. On a task change, it pushes each key's data from the profiler view
 * into the task list, and a refresh also updates the view.
 */
using System;
using GaltaVan.Diagnostics;
using X;

namespace App.Views
{
    internal sealed partial class TaskListPresenter : ComparisonPresenter, IPresenterHost
    {
        #region Fields

        private static readonly ILogger log = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.TasksPresenter");

        #endregion

        #region Event Handlers

        private void OnObjectActivated(object sender, ObjectEventArgs e)
        {
            m_profilerView.ShowObject(e.Item);
        }

        private void OnSelectionChanged(object sender, SelectionEventArgs e)
        {
            SelectedItem = e.Selection;
        }

        private void OnTasksChanged(object sender, EventArgs e)
        {
            UpdateTasks();
        }

        #endregion

        #region ComparisonPresenter Members

        protected internal override void OnRefresh()
        {
            base.OnRefresh();
            UpdateView();
        }

        #endregion

        /// <summary>
        /// Does nothing without a profiler view; otherwise each key from GetKeys has its current
        /// data passed to the task list's UpdateItem.
        /// </summary>
        private void UpdateTasks()
        {
            if (m_profilerView != null)
            {
                ObjectData data;
                foreach (ObjectKey key in m_profilerView.GetKeys())
                {
                    data = m_profilerView.GetData(key);
                    m_taskList.UpdateItem(key, data);
                }
            }
        }

        public ProfilerView Changed
        {
            get
            {
                // Null until a profiler view exists.
                if (m_profilerView == null)
                    return null;
                return m_profilerView.GetView();
            }
        }
    }
}
