// Stand-in for DevExpress Data selection: the selected row handles of a grid's data controller; a batch of changes raises one notification.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Data.Selection
{
    public class SelectionController
    {
        readonly SortedSet<int> rows = new SortedSet<int>();
        int lockCount;
        bool changed;

        public event EventHandler SelectionChanged;

        public int Count => rows.Count;

        public bool GetSelected(int rowHandle)
        {
            return rows.Contains(rowHandle);
        }

        public void SetSelected(int rowHandle, bool selected)
        {
            if (selected ? rows.Add(rowHandle) : rows.Remove(rowHandle))
                OnChanged();
        }

        public void Clear()
        {
            if (rows.Count == 0)
                return;
            rows.Clear();
            OnChanged();
        }

        public int[] GetSelectedRows()
        {
            return rows.ToArray();
        }

        /// <summary>Holds the notification until the matching EndSelection.</summary>
        public void BeginSelection()
        {
            lockCount++;
        }

        public void EndSelection()
        {
            if (lockCount > 0 && --lockCount == 0 && changed)
                OnChanged();
        }

        void OnChanged()
        {
            changed = lockCount > 0;
            if (!changed)
                SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
