using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using GaltaVan.Serialization;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// The stored ignore rules of the defaults, a project or a session. Every change raises
    /// Changed; between SuspendChange and ResumeChange the changes give one event. Readers that
    /// enumerate the rules while others may change them lock SyncRoot. In XML each rule is an
    /// IgnoredIssue element inside IgnoredIssues.
    /// </summary>
    [XmlRoot("IgnoredIssues")]
    public class IgnoredIssuesCollection : Collection<IgnoredIssue>, ISessionStorage<IgnoredIssue>, IXmlSerializable
    {
        private readonly object syncRoot = new object();
        private int suspendChange;
        private bool pendingChange;

        public event EventHandler Changed;

        public object SyncRoot => this.syncRoot;

        public ICollection<IgnoredIssue> Collection => this;

        public void Assign(ISessionStorage<IgnoredIssue> other)
        {
            // Suspended so that the Clear plus the Adds raise Changed only once.
            this.SuspendChange();
            try
            {
                this.Clear();
                foreach (IgnoredIssue issue in other.Collection)
                    this.Add(issue);
            }
            finally
            {
                // Called in finally, so the suspend count stays balanced and a pending change is
                // still raised if an Add throws.
                this.ResumeChange();
            }
        }

        /// <summary>
        /// The rules are shared: they are not changed after they are made.
        /// </summary>
        public ISessionStorage<IgnoredIssue> Clone()
        {
            var clone = new IgnoredIssuesCollection();
            // Locked so that a change on another thread cannot break the enumeration. The clone
            // has no Changed handlers yet, so its Adds notify no one.
            lock (this.syncRoot)
            {
                foreach (IgnoredIssue issue in this)
                    clone.Add(issue);
            }
            return clone;
        }

        public void SuspendChange()
        {
            // A nesting count: only the ResumeChange that brings it back to 0 can raise the event.
            this.suspendChange++;
        }

        public void ResumeChange()
        {
            this.suspendChange--;
            // The event is raised only if something changed while suspended. Two changes inside
            // one suspension give one event.
            if (this.suspendChange == 0 && this.pendingChange)
            {
                this.pendingChange = false;
                this.Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void InsertItem(int index, IgnoredIssue item)
        {
            // Only the list change is locked. OnChanged runs after the lock is released, so
            // handlers do not run while SyncRoot is held.
            lock (this.syncRoot)
                base.InsertItem(index, item);
            this.OnChanged();
        }

        protected override void SetItem(int index, IgnoredIssue item)
        {
            lock (this.syncRoot)
                base.SetItem(index, item);
            this.OnChanged();
        }

        protected override void RemoveItem(int index)
        {
            lock (this.syncRoot)
                base.RemoveItem(index);
            this.OnChanged();
        }

        protected override void ClearItems()
        {
            lock (this.syncRoot)
                base.ClearItems();
            this.OnChanged();
        }

        private void OnChanged()
        {
            if (this.suspendChange == 0)
                this.Changed?.Invoke(this, EventArgs.Empty);
            else
                this.pendingChange = true;
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            this.SuspendChange();
            try
            {
                this.Clear();
                // Taken before ReadStartElement, which moves past the start tag. An empty
                // IgnoredIssues element then has no end tag to read.
                bool isEmpty = reader.IsEmptyElement;
                reader.ReadStartElement();
                if (!isEmpty)
                {
                    var hierarchicalReader = new HierarchicalReader(reader);
                    // IgnoredIssue elements are read until another node comes; ReadEndElement then
                    // closes IgnoredIssues.
                    while (hierarchicalReader.IsStartElement(IgnoredIssue.ElementName))
                        this.Add(new IgnoredIssue(hierarchicalReader));

                    reader.ReadEndElement();
                }
            }
            finally
            {
                this.ResumeChange();
            }
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            var hierarchicalWriter = new HierarchicalWriter(writer);
            // Locked so that the written list is one consistent state of the rules.
            lock (this.syncRoot)
            {
                foreach (IgnoredIssue issue in this)
                    issue.Write(hierarchicalWriter);
            }
        }
    }
}
