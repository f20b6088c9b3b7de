using System;

namespace GaltaVan.Profiler.Memory.Analysis
{
    /// <summary>
    /// Link in the undisposed-instances text that leads to the help on how disposable types are
    /// classified; Text is the link's text and LinkId names the action.
    /// </summary>
    public class UndisposedInfoIssueLink : IssueLink
    {
        private readonly string text;
        private readonly string linkId;

        public UndisposedInfoIssueLink(string text, string linkId)
        {
            this.text = text;
            this.linkId = linkId;
        }

        public string Text
        {
            get { return this.text; }
        }

        public string LinkId
        {
            get { return this.linkId; }
        }

        public override bool Equals(IssueLink other)
        {
            UndisposedInfoIssueLink link = other as UndisposedInfoIssueLink;
            return link != null && link.text == this.text && link.linkId == this.linkId;
        }
    }
}
