using System;
using System.Windows.Forms;
using GaltaVan.NetMemProfiler.Presenters;

namespace ProfilerUi
{
    /// <summary>
    /// EventArgs for events concerning a call-stack node item.
    /// </summary>
    public class ItemEventArgs : EventArgs
    {
        /// <summary>
        /// Node and name are set only in the constructor; display text, summary and mark may be set
        /// by handlers.
        /// </summary>
        private CallStackNode node;
        private string name;
        private string m_displayText;
        private string m_summary;
        private bool m_isMarked;

        /// <summary>
        /// Creates new ItemEventArgs.
        /// </summary>
        /// <param name="node">The node of the item.</param>
        /// <param name="name">The name of the item.</param>
        public ItemEventArgs(CallStackNode node, string name)
        {
            this.node = node;
            this.name = name;
        }

        /// <summary>
        /// Gets the node of the item.
        /// </summary>
        public CallStackNode Node => this.node;

        /// <summary>
        /// Gets the name of the item.
        /// </summary>
        public string Name => this.name;

        /// <summary>
        /// Gets or sets the display text of the item.
        /// </summary>
        public string DisplayText
        {
            get
            {
                // Null is returned as an empty string, so readers never get null even when no
                // handler set the text.
                if(this.m_displayText == null)
                    return "";
                else
                    return this.m_displayText;
            }
            set => this.m_displayText = value;
        }

        /// <summary>
        /// Gets or sets the summary of the item.
        /// </summary>
        public string Summary
        {
            get
            {
                // As with DisplayText, an unset or null summary is read back as an empty string.
                if(this.m_summary == null)
                    return "";
                else
                    return this.m_summary;
            }
            set => this.m_summary = value;
        }

        /// <summary>
        /// Gets or sets whether the item is marked.
        /// </summary>
        public bool IsMarked
        {
            get => this.m_isMarked;
            set => this.m_isMarked = value;
        }
    }

    /// <summary>
    /// Event arguments for events concerning a call-stack node.
    /// </summary>
    public class NodeEventArgs : EventArgs
    {
        private CallStackNode m_node;

        /// <summary>
        /// Internal constructor, so only this assembly raises events with these arguments.
        /// </summary>
        internal NodeEventArgs(CallStackNode node)
        {
            this.m_node = node;
        }

        /// <summary>
        /// Gets the node.
        /// </summary>
        public CallStackNode Node => this.m_node;
    }
}
