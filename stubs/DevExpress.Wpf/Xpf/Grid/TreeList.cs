// Stand-in for DevExpress WPF Grid: the tree list view and its nodes. Root nodes are the items of ItemsSource; children come
// from ChildNodesPath (a property of each item holding its children); row handles number the visible nodes in order, and the
// view shows those nodes, indented, with an expander (GridViewPresenter).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using DevExpress.Utils;
using DevExpress.Xpf.Data;
using DevExpress.Xpf.Grid.Native;
using DevExpress.Xpf.Grid.TreeList;

namespace DevExpress.Xpf.Grid
{
    public class TreeListNode
    {
        readonly TreeListNodeCollection nodes;
        bool isExpanded;

        public TreeListNode() : this(null) { }

        public TreeListNode(object content)
        {
            Content = content;
            nodes = new TreeListNodeCollection(this);
        }

        public object Content { get; set; }

        public TreeListNode ParentNode { get; internal set; }

        public TreeListNodeCollection Nodes => nodes;

        public bool HasChildren => nodes.Count > 0;

        public int Level => ParentNode == null ? 0 : ParentNode.Level + 1;

        public DefaultBoolean IsExpandButtonVisible { get; set; } = DefaultBoolean.Default;

        readonly Dictionary<string, object> unboundValues = new Dictionary<string, object>();

        internal object GetUnboundValue(string fieldName)
        {
            object v;
            return unboundValues.TryGetValue(fieldName, out v) ? v : null;
        }

        internal TreeListView View { get; set; }

        /// <summary>The handle of the node among the visible nodes of its view (invalid when hidden).</summary>
        public int RowHandle => View?.GetRowHandleByNode(this) ?? DataControlBase.InvalidRowHandle;

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded == value)
                    return;
                isExpanded = value;
                View?.OnNodeExpandedChanged(this);
            }
        }

        internal IEnumerable<TreeListNode> VisibleSubtree()
        {
            yield return this;
            if (isExpanded)
                foreach (TreeListNode child in nodes)
                    foreach (TreeListNode n in child.VisibleSubtree())
                        yield return n;
        }
    }

    public class TreeListNodeCollection : ObservableCollection<TreeListNode>
    {
        readonly TreeListNode owner;

        internal TreeListNodeCollection(TreeListNode owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, TreeListNode item)
        {
            item.ParentNode = owner;
            item.View = owner?.View;
            base.InsertItem(index, item);
        }
    }

    public class TreeListNodeEventArgs : RoutedEventArgs
    {
        public TreeListNodeEventArgs(TreeListNode node)
        {
            Node = node;
        }

        public TreeListNode Node { get; }
        public object Row => Node?.Content;
    }

    public delegate void TreeListNodeEventHandler(object sender, TreeListNodeEventArgs e);

    /// <summary>What a row of a tree list binds to: its node.</summary>
    public class TreeListRowData
    {
        public TreeListRowData(TreeListNode node)
        {
            Node = node;
        }

        public TreeListNode Node { get; }
        public object Row => Node?.Content;
    }

    /// <summary>Picks the image shown beside a node.</summary>
    public abstract class TreeListNodeImageSelector
    {
        public abstract ImageSource Select(TreeListRowData rowData);
    }

    public class TreeListView : DataViewBase
    {
        public static readonly DependencyProperty KeyFieldNameProperty =
            DependencyProperty.Register("KeyFieldName", typeof(string), typeof(TreeListView), new PropertyMetadata(null));
        public static readonly DependencyProperty ChildNodesPathProperty =
            DependencyProperty.Register("ChildNodesPath", typeof(string), typeof(TreeListView), new PropertyMetadata(null));
        public static readonly DependencyProperty AutoWidthProperty =
            DependencyProperty.Register("AutoWidth", typeof(bool), typeof(TreeListView), new PropertyMetadata(false));

        readonly TreeListNode root;

        public TreeListView()
        {
            root = new TreeListNode { View = this };
        }

        public event TreeListNodeEventHandler NodeExpanded;
        public event TreeListNodeEventHandler NodeCollapsed;

        public string KeyFieldName
        {
            get { return (string)GetValue(KeyFieldNameProperty); }
            set { SetValue(KeyFieldNameProperty, value); }
        }

        public string ChildNodesPath
        {
            get { return (string)GetValue(ChildNodesPathProperty); }
            set { SetValue(ChildNodesPathProperty, value); }
        }

        public bool AutoWidth
        {
            get { return (bool)GetValue(AutoWidthProperty); }
            set { SetValue(AutoWidthProperty, value); }
        }

        /// <summary>The root nodes, rebuilt from the items of the data control.</summary>
        public TreeListNodeCollection Nodes
        {
            get
            {
                SyncNodes();
                return root.Nodes;
            }
        }

        public TreeListNode FocusedNode
        {
            get { return GetNodeByRowHandle(FocusedRowHandle); }
            set { FocusedRowHandle = value == null ? DataControlBase.InvalidRowHandle : GetRowHandleByNode(value); }
        }

        IList lastSource;

        void SyncNodes()
        {
            IList source = DataControl?.DataController.ListSource;
            // Nodes are rebuilt only when the list instance or its count changes, so an item
            // replaced in place keeps its old node, and a rebuild drops expanded state. DevExpress
            // instead follows the list's change notifications.
            if (ReferenceEquals(source, lastSource) && root.Nodes.Count == (source?.Count ?? 0))
                return;
            lastSource = source;
            root.Nodes.Clear();
            if (source != null)
                foreach (object item in source)
                    root.Nodes.Add(CreateNode(item));
        }

        TreeListNode CreateNode(object item)
        {
            var node = new TreeListNode(item) { View = this };
            string path = ChildNodesPath;
            if (!string.IsNullOrEmpty(path) && item != null && item.GetType().GetProperty(path)?.GetValue(item) is IEnumerable children)
                foreach (object child in children)
                    node.Nodes.Add(CreateNode(child));
            return node;
        }

        internal IEnumerable<TreeListNode> VisibleNodes()
        {
            return Nodes.SelectMany(n => n.VisibleSubtree());
        }

        public TreeListNode GetNodeByRowHandle(int rowHandle)
        {
            return rowHandle < 0 ? null : VisibleNodes().Skip(rowHandle).FirstOrDefault();
        }

        internal int GetRowHandleByNode(TreeListNode node)
        {
            int i = 0;
            foreach (TreeListNode n in VisibleNodes())
            {
                if (n == node)
                    return i;
                i++;
            }
            return DataControlBase.InvalidRowHandle;
        }

        /// <summary>The node whose KeyFieldName value equals the key.</summary>
        public TreeListNode GetNodeByKeyValue(object key)
        {
            string keyField = KeyFieldName;
            if (string.IsNullOrEmpty(keyField))
                return null;
            return AllNodes(Nodes).FirstOrDefault(n => n.Content != null && Equals(n.Content.GetType().GetProperty(keyField)?.GetValue(n.Content), key));
        }

        /// <summary>The node that shows the item.</summary>
        public TreeListNode GetNodeByContent(object content)
        {
            return AllNodes(Nodes).FirstOrDefault(n => Equals(n.Content, content));
        }

        static IEnumerable<TreeListNode> AllNodes(IEnumerable<TreeListNode> nodes)
        {
            foreach (TreeListNode n in nodes)
            {
                yield return n;
                foreach (TreeListNode c in AllNodes(n.Nodes))
                    yield return c;
            }
        }

        /// <summary>Rebuilds the nodes from the items of the data control.</summary>
        protected void UpdateRows()
        {
            lastSource = null;
            SyncNodes();
        }

        public void ExpandAllNodes()
        {
            foreach (TreeListNode n in AllNodes(Nodes))
                n.IsExpanded = true;
        }

        public void CollapseAllNodes()
        {
            foreach (TreeListNode n in AllNodes(Nodes))
                n.IsExpanded = false;
        }

        /// <summary>Expands the nodes above the level and collapses the others.</summary>
        public void ExpandToLevel(int level)
        {
            foreach (TreeListNode n in AllNodes(Nodes))
                n.IsExpanded = n.Level < level;
        }

        public void ExpandNode(int rowHandle)
        {
            TreeListNode node = GetNodeByRowHandle(rowHandle);
            if (node != null)
                node.IsExpanded = true;
        }

        internal void OnNodeExpandedChanged(TreeListNode node)
        {
            var e = new TreeListNodeEventArgs(node);
            (node.IsExpanded ? NodeExpanded : NodeCollapsed)?.Invoke(this, e);
        }

        protected override DataViewBehavior CreateViewBehavior()
        {
            return new TreeListViewBehavior(this);
        }

        internal override DataProviderBase CreateDataProviderCore()
        {
            return CreateDataProvider();
        }

        protected virtual TreeListDataProvider CreateDataProvider()
        {
            return new TreeListDataProvider(this);
        }
    }
}

namespace DevExpress.Xpf.Grid.TreeList
{
    /// <summary>A cancellable event about a node (expanding, collapsing...).</summary>
    public class TreeListNodeAllowEventArgs : TreeListNodeEventArgs
    {
        public TreeListNodeAllowEventArgs(TreeListNode node) : base(node)
        {
            Allow = true;
        }

        public bool Allow { get; set; }
    }

    /// <summary>Reads a value from a tree list node (not from its row object).</summary>
    public abstract class TreeListNodePropertyDescriptorBase : System.ComponentModel.PropertyDescriptor
    {
        protected TreeListNodePropertyDescriptorBase(string name) : base(name, null) { }

        public override Type ComponentType => typeof(TreeListNode);
        public override bool IsReadOnly => true;
        public override Type PropertyType => typeof(object);
        public override bool CanResetValue(object component) { return false; }
        public override void ResetValue(object component) { }
        public override void SetValue(object component, object value) { }
        public override bool ShouldSerializeValue(object component) { return false; }
    }

    /// <summary>A value kept on the node for an unbound column.</summary>
    public class TreeListUnboundPropertyDescriptor : TreeListNodePropertyDescriptorBase
    {
        public TreeListUnboundPropertyDescriptor(string name) : base(name) { }

        public override object GetValue(object component)
        {
            return (component as TreeListNode)?.GetUnboundValue(Name);
        }
    }

    /// <summary>The display text of a field of the node's row.</summary>
    public class TreeListDisplayTextPropertyDescriptor : TreeListNodePropertyDescriptorBase
    {
        public TreeListDisplayTextPropertyDescriptor(string fieldName) : base(fieldName) { }

        public override object GetValue(object component)
        {
            object row = (component as TreeListNode)?.Content;
            return row == null ? null : System.ComponentModel.TypeDescriptor.GetProperties(row)[Name]?.GetValue(row)?.ToString();
        }
    }

    /// <summary>The display text that a search matches against.</summary>
    public class TreeListSearchDisplayTextPropertyDescriptor : TreeListDisplayTextPropertyDescriptor
    {
        public TreeListSearchDisplayTextPropertyDescriptor(string fieldName) : base(fieldName) { }
    }

    /// <summary>Feeds a tree list view: how many levels are shown, and the refresh of its rows.</summary>
    public class TreeListDataProvider : DataProviderBase
    {
        TreeListDataController controller;
        int updateLock;

        public TreeListDataProvider(TreeListView view) : base(view)
        {
        }

        protected TreeListDataController Controller => controller ?? (controller = new TreeListDataController(this));

        public int MaxVisibleLevel { get; set; } = int.MaxValue;

        public bool IsUpdateLocked => updateLock > 0;

        internal void BeginUpdate() { updateLock++; }

        internal void EndUpdate()
        {
            if (updateLock > 0 && --updateLock == 0)
                UpdateRows();
        }

        protected virtual void UpdateRows()
        {
        }
    }

    /// <summary>Locks the rows of a tree list data provider for a batch of changes and keeps the focused node across them.</summary>
    public class TreeListDataController
    {
        readonly TreeListDataProvider dataProvider;
        TreeListNode savedFocus;

        public TreeListDataController(TreeListDataProvider dataProvider)
        {
            this.dataProvider = dataProvider;
        }

        public void BeginUpdateCore()
        {
            dataProvider.BeginUpdate();
        }

        public void EndUpdateCore()
        {
            dataProvider.EndUpdate();
        }

        public void SaveFocusState()
        {
            savedFocus = (dataProvider.View as TreeListView)?.FocusedNode;
        }

        public void RestoreFocusState()
        {
            if (savedFocus != null && dataProvider.View is TreeListView view)
                view.FocusedNode = savedFocus;
        }
    }
}
