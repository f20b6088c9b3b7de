using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GaltaVan.Serialization;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// An ignore rule: the issue it ignores and the criteria that choose the ignored sources (no
    /// criteria ignore every source). A runtime rule is only applied when runtime issues are
    /// included. A rule is not changed once made; an edit makes a new one.
    /// </summary>
    public class IgnoredIssue : ISessionStorableItem
    {
        internal const string ElementName = "IgnoredIssue";
        private const string IssueIdAttribute = "IssueId";
        private const string RuntimeIssueAttribute = "RuntimeIssue";

        private readonly AnalysisIssueId issueId;
        private readonly ReadOnlyCollection<IssueCriteria> criterias;
        private readonly bool isRuntimeIssue;

        public IgnoredIssue(AnalysisIssueId issueId, IList<IssueCriteria> criterias, bool isRuntimeIssue)
        {
            this.issueId = issueId;
            this.criterias = new ReadOnlyCollection<IssueCriteria>(new List<IssueCriteria>(criterias));
            this.isRuntimeIssue = isRuntimeIssue;
        }

        /// <summary>
        /// Reads a rule written by <see cref="Write"/>.
        /// </summary>
        internal IgnoredIssue(HierarchicalReader reader)
        {
            bool isEmpty = reader.IsEmptyElement;
            string[] values = reader.ReadStartElementAndAttributes(ElementName, new[] { IssueIdAttribute, RuntimeIssueAttribute });
            this.issueId = new AnalysisIssueId(values[0]);
            this.isRuntimeIssue = values[1] != null && bool.Parse(values[1]);

            var list = new List<IssueCriteria>();
            if (!isEmpty)
            {
                while (reader.IsStartElement())
                    list.Add(IssueCriteria.Read(reader));
                reader.ReadEndElement();
            }

            this.criterias = new ReadOnlyCollection<IssueCriteria>(list);
        }

        public AnalysisIssueId IssueId => this.issueId;

        public ReadOnlyCollection<IssueCriteria> Criterias => this.criterias;

        public bool IsRuntimeIssue => this.isRuntimeIssue;

        public string Name
        {
            get
            {
                AnalysisIssue issue = AnalysisIssueManager.GetIssue(this.issueId);
                return issue != null ? issue.Title : this.issueId.ToString();
            }
        }

        public bool IsSessionSpecific => false;

        /// <summary>
        /// A one-line text of the criteria, joined by the culture's list separator; an issue
        /// ignored without criteria is ignored for all instances.
        /// </summary>
        public string GetShortCriteriaText(System.Globalization.CultureInfo culture)
        {
            return this.GetCriteriaText(culture.TextInfo.ListSeparator + " ");
        }

        /// <summary>
        /// The criteria, one to a line (the tooltip of an ignored issue).
        /// </summary>
        public string GetLongCriteriaText(System.Globalization.CultureInfo culture)
        {
            return this.GetCriteriaText(Environment.NewLine);
        }

        private string GetCriteriaText(string separator)
        {
            if (this.criterias.Count == 0)
                return "All instances";

            var texts = new List<string>();
            foreach (IssueCriteria criteria in this.criterias)
                texts.Add(criteria.ToString());
            return string.Join(separator, texts);
        }

        internal void Write(HierarchicalWriter writer)
        {
            writer.WriteStartElement(ElementName);
            writer.WriteAttribute(IssueIdAttribute, this.issueId.ToString());
            if (this.isRuntimeIssue)
                writer.WriteAttribute(RuntimeIssueAttribute, "true");
            foreach (IssueCriteria criteria in this.criterias)
                criteria.Write(writer);
            writer.WriteEndElement();
        }
    }
}
