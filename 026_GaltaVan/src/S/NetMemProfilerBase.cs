/*
 * Provides presenter-side helpers for a memory profiler view: small data carriers, progress and
 * call-stack navigation controllers, tree nodes for referrer and root-path views, and a text
 * builder. AsyncProgressController subscribes to each AsyncOp it is given and merges their
 * progress into one view, dropping operations as they complete. ReferrerNode and RootPathNode are
 * tree nodes that fetch their children lazily from an owner and cache them, and their nested
 * NodeKey types give each node value equality. CallStackBrowser keeps an index into a list of call
 * stacks and lets a DevExpress navigator move through it. FieldTextBuilder builds the same fields
 * as HTML and as plain text in parallel.
 */
namespace S {
    /// <summary>
    /// A mutable pair of formatted texts with no checks; either slot stays null until it is
    /// assigned.
    /// </summary>
    internal sealed class FormattedTextPair {
        private GaltaVan.Presenters.FormattedText primary;
        private GaltaVan.Presenters.FormattedText secondary;
        internal GaltaVan.Presenters.FormattedText Primary {
            get {
                return primary;
            }
            set {
                primary = value;
            }
        }
        internal GaltaVan.Presenters.FormattedText Secondary {
            get {
                return secondary;
            }
            set {
                secondary = value;
            }
        }
        public FormattedTextPair() {
        }
    }

    /// <summary>
    /// A reference-type box around a TypeInstanceId, so one object can carry the id and have it
    /// reassigned.
    /// </summary>
    public class InstanceIdHolder {
        public GaltaVan.Profiler.Memory.TypeInstanceId InstanceId;
    }

    /// <summary>
    /// An immutable description of one field: its id, the two title options used to build its
    /// display title, and a flag exposed as Flag.
    /// </summary>
    public sealed class FieldDescriptor {
        private string fieldId;
        private bool titleOptionA;
        private bool titleOptionB;
        private bool flag;
        internal FieldDescriptor(string fieldId, bool titleOptionA, bool titleOptionB, bool flag) {
            // An empty id is rejected as well as a null one, and both throw ArgumentNullException.
            if (string.IsNullOrEmpty(fieldId)) {
                throw new System.ArgumentNullException("fieldId");
            }
            this.fieldId = fieldId;
            this.titleOptionA = titleOptionA;
            this.titleOptionB = titleOptionB;
            this.flag = flag;
        }
        public string FieldId {
            get {
                return fieldId;
            }
        }
        public bool Flag {
            get {
                return flag;
            }
        }
        /// <summary>
        /// Gets the title through the same xg.I call, with the same arguments, that
        /// FieldTextBuilder.GetFieldTitle makes by default. A descriptor and a builder with equal
        /// options therefore print the same title.
        /// </summary>
        public override string ToString() {
            return xg.I(fieldId, titleOptionA, titleOptionB);
        }
        internal static byte[] SharedData;
    }

    /// <summary>
    /// Drives one progress view from a list of AsyncOp instances. Each added operation is
    /// subscribed to for progress, completion and pending changes. Completion removes the
    /// operation, and every change refreshes what the view shows.
    /// </summary>
    internal sealed class AsyncProgressController {
        /// <summary>
        /// When false, work descriptions are never sent to the view; only percentages and the
        /// pending state are.
        /// </summary>
        private bool showDescription;
        private Q.KI progressView;
        private bool isActive;
        internal AsyncProgressController(Q.KI view, bool showDescription) {
            lA.md(view, "progressView");
            this.progressView = view;
            this.showDescription = showDescription;
            // The view gets the prioritize and cancel handlers here. Both act on the operations
            // list as it is when the event fires.
            view.I(new System.EventHandler(this.OnPrioritizeRequested));
            view.gA(new System.EventHandler(this.OnCancelRequested));
            // Starts with the same view call that is made when no operation is held.
            this.ShowProgress(null);
        }
        /// <summary>
        /// Holds the operations in the order they were added; that order decides which one a
        /// prioritize request picks.
        /// </summary>
        private System.Collections.Generic.List<GaltaVan.Threading.AsyncOp> operations = new System.Collections.Generic.List<GaltaVan.Threading.AsyncOp>();
        /// <summary>
        /// Calls Cancel on each held operation. The operations stay in the list until their
        /// Completed event removes them.
        /// </summary>
        private void OnCancelRequested(object sender, System.EventArgs e) {
            System.Collections.Generic.List<GaltaVan.Threading.AsyncOp>.Enumerator enumerator = operations.GetEnumerator();
            try {
                while (enumerator.MoveNext()) {
                    GaltaVan.Threading.AsyncOp asyncOp = enumerator.Current;
                    asyncOp.Cancel();
                }
            } finally {
                enumerator.Dispose();
            }
        }
        /// <summary>
        /// Prioritizes only the first operation, in list order, that reports IsPending, then stops.
        /// When none is pending, nothing happens.
        /// </summary>
        private void OnPrioritizeRequested(object sender, System.EventArgs e) {
            System.Collections.Generic.List<GaltaVan.Threading.AsyncOp>.Enumerator enumerator = operations.GetEnumerator();
            try {
                while (enumerator.MoveNext()) {
                    GaltaVan.Threading.AsyncOp asyncOp = enumerator.Current;
                    if (asyncOp.IsPending) {
                        asyncOp.Prioritize();
                        break;
                    }
                }
            } finally {
                enumerator.Dispose();
            }
        }
        /// <summary>
        /// Gives a single-operation view of the list: the getter yields the operation only when
        /// exactly one is held, and null for zero or for two or more.
        /// </summary>
        public GaltaVan.Threading.AsyncOp Operation {
            get {
                if (operations.Count == 1) {
                    return this.operations[0];
                }
                return null;
            }
            set {
                // The value is compared against the getter, so assigning the already-sole
                // operation does nothing. With two or more operations held, the getter is null, so
                // assigning null changes nothing either.
                if (Operation != value) {
                    // Clearing first unhooks every earlier operation, so its events no longer
                    // reach this controller.
                    ClearOperations();
                    if (value != null) {
                        this.AddOperation(value);
                    } else {
                        // With nothing to add, the view is put into the no-progress state
                        // directly, because ClearOperations does not touch the view.
                        this.ShowProgress(null);
                    }
                }
            }
        }
        /// <summary>
        /// Forwards to the view's v member only on an actual change, so assigning the same value
        /// again makes no view call.
        /// </summary>
        public bool IsActive {
            get {
                return isActive;
            }
            set {
                if (isActive != value) {
                    isActive = value;
                    progressView.v(value);
                }
            }
        }
        /// <summary>
        /// Duplicates are not checked. Adding the same operation twice stores it twice and
        /// subscribes its handlers twice, so it then counts twice in the merged average.
        /// </summary>
        public void AddOperation(GaltaVan.Threading.AsyncOp operation) {
            lA.md(operation, "operation");
            operations.Add(operation);
            operation.ProgressChanged += new GaltaVan.Threading.ProfilerProgressChangedEventHandler(OnProgressChanged);
            operation.Completed += new GaltaVan.Threading.OperationCompletedEventHandler(OnOperationCompleted);
            operation.PendingChanged += new System.EventHandler(OnPendingChanged);
            // Refreshes the view at once, so it reflects the new operation's current progress
            // without waiting for an event.
            UpdateProgress();
        }
        /// <summary>
        /// Handlers are unhooked only when the operation was actually in the list; an unknown
        /// operation leaves everything unchanged.
        /// </summary>
        public void RemoveOperation(GaltaVan.Threading.AsyncOp operation) {
            if (operations.Remove(operation)) {
                // Removing a newly built delegate works because delegates compare equal by target
                // and method.
                operation.ProgressChanged -= new GaltaVan.Threading.ProfilerProgressChangedEventHandler(OnProgressChanged);
                operation.Completed -= new GaltaVan.Threading.OperationCompletedEventHandler(OnOperationCompleted);
                operation.PendingChanged -= new System.EventHandler(OnPendingChanged);
                UpdateProgress();
            }
        }
        /// <summary>
        /// Unhooks all handlers before emptying the list. The view is left as it was, so a caller
        /// that needs the view refreshed must do it afterwards, as the Operation setter does.
        /// </summary>
        public void ClearOperations() {
            System.Collections.Generic.List<GaltaVan.Threading.AsyncOp>.Enumerator enumerator = operations.GetEnumerator();
            try {
                while (enumerator.MoveNext()) {
                    GaltaVan.Threading.AsyncOp asyncOp = enumerator.Current;
                    asyncOp.ProgressChanged -= new GaltaVan.Threading.ProfilerProgressChangedEventHandler(OnProgressChanged);
                    asyncOp.Completed -= new GaltaVan.Threading.OperationCompletedEventHandler(OnOperationCompleted);
                    asyncOp.PendingChanged -= new System.EventHandler(OnPendingChanged);
                }
            } finally {
                enumerator.Dispose();
            }
            operations.Clear();
        }
        /// <summary>
        /// Shows one progress value directly. Indeterminate progress is sent as a null percentage
        /// and determinate progress as its own percentage. A null argument makes only the C(false)
        /// call.
        /// </summary>
        private void ShowProgress(GaltaVan.Threading.ProfilerProgress progress) {
            if (progress != null) {
                progressView.j((progress.ProgressType == GaltaVan.Threading.ProgressType.Indeterminate) ? default(int?) : progress.ProgressPercentage);
                if (showDescription) {
                    progressView.R(progress.WorkDescription);
                }
                progressView.C(true);
            } else {
                progressView.C(false);
            }
        }
        /// <summary>
        /// Merges all held operations into one display. Determinate percentages are summed and
        /// divided by the operation count with integer division, and any indeterminate operation
        /// makes the whole display indeterminate. For example, two determinate operations at 40 and
        /// 71 give (40 + 71) / 2 = 55, while adding a third, indeterminate one sends null instead.
        /// </summary>
        private void UpdateProgress() {
            if (operations.Count > 0) {
                int num = 0;
                // Stays true only if every operation is pending; one operation that is not pending
                // clears it.
                bool flag = true;
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                // Set as soon as any operation reports indeterminate progress.
                bool flag2 = false;
                System.Collections.Generic.List<GaltaVan.Threading.AsyncOp>.Enumerator enumerator = operations.GetEnumerator();
                try {
                    while (enumerator.MoveNext()) {
                        GaltaVan.Threading.AsyncOp asyncOp = enumerator.Current;
                        GaltaVan.Threading.ProfilerProgress currentProgress = asyncOp.CurrentProgress;
                        if (currentProgress.ProgressType == GaltaVan.Threading.ProgressType.Determinate) {
                            num += currentProgress.ProgressPercentage;
                        } else {
                            flag2 = true;
                        }
                        // Empty descriptions are skipped and the rest are joined one per line. Two
                        // descriptions give the first, a NewLine and the second, with no trailing
                        // separator.
                        if (showDescription && currentProgress.WorkDescription.Length > 0) {
                            if (stringBuilder.Length > 0) {
                                stringBuilder.Append(System.Environment.NewLine);
                            }
                            stringBuilder.Append(currentProgress.WorkDescription);
                        }
                        if (!asyncOp.IsPending) {
                            flag = false;
                        }
                    }
                } finally {
                    enumerator.Dispose();
                }
                // The divisor counts indeterminate operations too, but in that case null is sent
                // anyway, so an average is only ever shown for an all-determinate list.
                progressView.j(flag2 ? default(int?) : new int?(num / operations.Count));
                if (showDescription) {
                    progressView.R(stringBuilder.ToString());
                }
                progressView.t(flag);
                progressView.C(true);
                return;
            }
            // With no operations, only the C(false) call is made. The percentage, description and
            // pending values sent earlier are not reset.
            progressView.C(false);
        }
        /// <summary>
        /// Completion removes the sender, which also unhooks its events. A sender that is not an
        /// AsyncOp becomes null, and RemoveOperation ignores it.
        /// </summary>
        private void OnOperationCompleted(object sender, GaltaVan.Threading.OperationCompletedEventArgs e) {
            this.RemoveOperation(sender as GaltaVan.Threading.AsyncOp);
        }
        /// <summary>
        /// With exactly one operation, the event's own progress is shown directly and the full
        /// recompute is skipped; events from any other sender are dropped. With several operations,
        /// everything is recomputed from each one's CurrentProgress. The single-operation path does
        /// not send the pending state.
        /// </summary>
        private void OnProgressChanged(object sender, GaltaVan.Threading.ProfilerProgressChangedEventArgs e) {
            if (operations.Count == 1) {
                if (sender == operations[0]) {
                    this.ShowProgress(e.Progress);
                }
            } else {
                UpdateProgress();
            }
        }
        /// <summary>
        /// A change in one operation's pending state can flip the all-pending value, so the whole
        /// display is rebuilt.
        /// </summary>
        private void OnPendingChanged(object sender, System.EventArgs e) {
            UpdateProgress();
        }
    }

    /// <summary>
    /// A u.BX message that carries one hfq item, set at construction and only readable afterwards.
    /// </summary>
    internal sealed class ItemMessage : u.BX {
        private hfq item;
        internal ItemMessage(hfq item) {
            this.item = item;
        }
        internal hfq Item {
            get {
                return item;
            }
        }
    }

    internal sealed partial class ReferrerNode {
        /// <summary>
        /// Set only by the first constructor; it is null for resource nodes and the root.
        /// </summary>
        private GaltaVan.Profiler.Memory.TypeInstance instance;
        private string name;
        /// <summary>
        /// Set only by the resource constructor. At most one of instance and resourceInstance is
        /// non-null in any node.
        /// </summary>
        private GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceBase resourceInstance;
        private ReferrerNode.NodeKey key;
        private System.Collections.ObjectModel.ReadOnlyCollection<GaltaVan.Metadata.Managed.StructuredField> fields;
        private ReferrerNode parent;
        /// <summary>
        /// Filled on the first GetChildren call and reused afterwards; null means the children have
        /// not been fetched yet.
        /// </summary>
        private System.Collections.Generic.IList<ReferrerNode> children;
        private bool isMarked;
        /// <summary>
        /// One stopwatch shared by all nodes, timing each fetch of a node's children.
        /// </summary>
        private static GaltaVan.Diagnostics.StopwatchEx childStopwatch = new GaltaVan.Diagnostics.StopwatchEx("GetChildReferers");
        /// <summary>
        /// Builds a node for a managed instance. Its key is the instance id alone, so two nodes for
        /// the same instance have equal keys whatever their parent or name.
        /// </summary>
        internal ReferrerNode(hNb owner, ReferrerNode parent, GaltaVan.Profiler.Memory.TypeInstance instance, string name, bool isMarked, System.Collections.ObjectModel.ReadOnlyCollection<GaltaVan.Metadata.Managed.StructuredField> fields) {
            this.x = owner;
            this.parent = parent;
            this.isMarked = isMarked;
            this.instance = instance;
            this.name = name;
            this.key = new ReferrerNode.NodeKey(instance.InstanceId);
            this.fields = fields;
        }
        /// <summary>
        /// Builds a node for an unmanaged resource instance. Name and isMarked keep their defaults,
        /// null and false.
        /// </summary>
        internal ReferrerNode(hNb owner, ReferrerNode parent, GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceBase resourceInstance, System.Collections.ObjectModel.ReadOnlyCollection<GaltaVan.Metadata.Managed.StructuredField> fields) {
            this.x = owner;
            this.parent = parent;
            this.resourceInstance = resourceInstance;
            this.key = new ReferrerNode.NodeKey(resourceInstance.InstanceId);
            this.fields = fields;
        }
        /// <summary>
        /// Builds the tree root, which has no instance, resource, parent or fields; its key is the
        /// root key.
        /// </summary>
        internal ReferrerNode(hNb owner) {
            this.x = owner;
            this.key = new ReferrerNode.NodeKey();
        }
        internal ReferrerNode.NodeKey Key {
            get {
                return key;
            }
        }
        public bool IsRoot {
            get {
                return this.key.IsRoot;
            }
        }
        public GaltaVan.Profiler.Memory.TypeInstance Instance {
            get {
                return instance;
            }
        }
        /// <summary>
        /// Returns the first of three choices: the instance's type name with assembly, the resource
        /// name prefixed by its system name, or an empty string for the root. A resource with
        /// system name A and resource name B gives "A-B"; with an empty system name it gives just
        /// "B".
        /// </summary>
        public string FullName {
            get {
                if (this.Instance != null) {
                    return x.y.GetFullNameWithAssembly(this.Instance.ManagedType);
                }
                if (this.ResourceInstance != null) {
                    GaltaVan.Metadata.Native.UnmanagedResource resource = this.ResourceInstance.Resource;
                    if (!string.IsNullOrEmpty(resource.SystemName)) {
                        return resource.SystemName + "-" + resource.ResourceName;
                    }
                    return resource.ResourceName;
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Follows the same order as FullName, but for a resource only the resource name is used,
        /// never the system name.
        /// </summary>
        public string NestedName {
            get {
                if (instance != null) {
                    return x.y.GetNestedName(instance.ManagedType);
                }
                if (resourceInstance != null) {
                    return resourceInstance.Resource.ResourceName;
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// A null or empty field list yields the fixed hgI.dl text instead of calling hKl.G.
        /// </summary>
        public string FieldsText {
            get {
                System.Collections.ObjectModel.ReadOnlyCollection<GaltaVan.Metadata.Managed.StructuredField> c = Fields;
                if (c == null || c.Count == 0) {
                    return hgI.dl;
                }
                return hKl.G(x.y, c, false, false);
            }
        }
        public string Name {
            get {
                return name;
            }
        }
        public bool IsMarked {
            get {
                return isMarked;
            }
        }
        public GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceBase ResourceInstance {
            get {
                return resourceInstance;
            }
        }
        public System.Collections.ObjectModel.ReadOnlyCollection<GaltaVan.Metadata.Managed.StructuredField> Fields {
            get {
                return fields;
            }
        }
        public ReferrerNode Parent {
            get {
                return parent;
            }
        }
        /// <summary>
        /// Fetches the children from the owner once and caches the list, even an empty one, so
        /// later calls return the same list without timing or fetching again. A null result from
        /// the owner is fetched again on the next call.
        /// </summary>
        public System.Collections.Generic.IList<ReferrerNode> GetChildren() {
            if (children == null) {
                using (GaltaVan.Diagnostics.StopwatchEx.ActiveStopwatch activeStopwatch = childStopwatch.Start()) {
                    children = x.bk(this);
                }
            }
            return children;
        }
        /// <summary>
        /// Asks the owner on every read; the answer is never cached.
        /// </summary>
        public bool HasChildren {
            get {
                return x.bc(this);
            }
        }

        /// <summary>
        /// A value key for a node: two keys are equal when their IsRoot, InstanceId and ResourceId
        /// are all equal. Instance and resource keys leave the other id at its default, and the
        /// root key leaves both ids at their defaults.
        /// </summary>
        internal sealed class NodeKey : System.IEquatable<ReferrerNode.NodeKey> {

            internal readonly GaltaVan.Profiler.Memory.TypeInstanceId InstanceId;
            internal readonly GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceId ResourceId;
            internal readonly bool IsRoot;
            internal NodeKey(GaltaVan.Profiler.Memory.TypeInstanceId instanceId) {
                InstanceId = instanceId;
            }
            internal NodeKey(GaltaVan.Profiler.Memory.ResourceTracker.ResourceInstanceId resourceId) {
                ResourceId = resourceId;
            }
            internal NodeKey() {
                IsRoot = true;
            }
            /// <summary>
            /// A root key matches only another root key, because IsRoot takes part in the
            /// comparison.
            /// </summary>
            public bool Equals(ReferrerNode.NodeKey other) {
                return other != null && IsRoot == other.IsRoot && InstanceId == other.InstanceId && ResourceId == other.ResourceId;
            }
            public override bool Equals(object other) {
                return Equals(other as ReferrerNode.NodeKey);
            }
            /// <summary>
            /// All root keys hash to 1, and other keys add the two id hashes, so equal keys always
            /// get equal hashes. The addition wraps on overflow in C#'s default unchecked context.
            /// </summary>
            public override int GetHashCode() {
                if (!IsRoot) {
                    return InstanceId.GetHashCode() + ResourceId.GetHashCode();
                }
                return 1;
            }
        }
    }

    /// <summary>
    /// Carries one hfq item like ItemMessage but is a distinct type, so a type test tells the two
    /// messages apart.
    /// </summary>
    internal sealed class SecondaryItemMessage : u.BX {
        private hfq item;
        internal SecondaryItemMessage(hfq item) {
            this.item = item;
        }
        internal hfq Item {
            get {
                return item;
            }
        }
    }

    internal sealed partial class RootPathNode {
        /// <summary>
        /// Set only for instance nodes; it is null for root-referrer nodes and the root.
        /// </summary>
        private GaltaVan.Profiler.Memory.TypeInstance instance;
        private RootPathNode.NodeKey key;
        private System.Collections.ObjectModel.ReadOnlyCollection<GaltaVan.Metadata.Managed.StructuredField> fields;
        private bool isMarked;
        private RootPathNode parent;
        private System.Collections.Generic.IList<RootPathNode> children;
        /// <summary>
        /// Set only by the root-referrer constructor.
        /// </summary>
        private RootDescriptor descriptor;
        /// <summary>
        /// Builds an instance node on a path, keyed by its instance id only.
        /// </summary>
        internal RootPathNode(hNY owner, RootPathNode parent, GaltaVan.Profiler.Memory.TypeInstance instance, System.Collections.ObjectModel.ReadOnlyCollection<GaltaVan.Metadata.Managed.StructuredField> fields, bool isMarked) {
            this.b = owner;
            this.parent = parent;
            this.instance = instance;
            this.key = new RootPathNode.NodeKey(instance.InstanceId);
            this.fields = fields;
            this.isMarked = isMarked;
        }
        /// <summary>
        /// Builds a node for a root referrer, with no instance, parent or fields; IsRootReferrer is
        /// true for it.
        /// </summary>
        internal RootPathNode(hNY owner, GaltaVan.Profiler.Memory.RootReferrer referrer, RootDescriptor descriptor) {
            this.b = owner;
            this.key = new RootPathNode.NodeKey(referrer);
            this.descriptor = descriptor;
        }
        internal RootPathNode(hNY owner) {
            this.b = owner;
            this.key = new RootPathNode.NodeKey();
        }
        internal RootPathNode.NodeKey Key {
            get {
                return key;
            }
        }
        /// <summary>
        /// True exactly for nodes built by the referrer constructor, since only they have no
        /// instance and a non-root key.
        /// </summary>
        public bool IsRootReferrer {
            get {
                return instance == null && !key.IsRoot;
            }
        }
        public bool IsRoot {
            get {
                return key.IsRoot;
            }
        }
        public GaltaVan.Profiler.Memory.TypeInstance Instance {
            get {
                return instance;
            }
        }
        /// <summary>
        /// Returns an empty string for root-referrer nodes and the root, which have no instance.
        /// </summary>
        public string FullName {
            get {
                if (this.Instance != null) {
                    return b.y.GetFullNameWithAssembly(this.Instance.ManagedType);
                }
                return string.Empty;
            }
        }
        public string NestedName {
            get {
                if (instance != null) {
                    return b.y.GetNestedName(instance.ManagedType);
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Works the same way as ReferrerNode.FieldsText, except that the last argument passed to
        /// hKl.G is true here.
        /// </summary>
        public string FieldsText {
            get {
                System.Collections.ObjectModel.ReadOnlyCollection<GaltaVan.Metadata.Managed.StructuredField> fields = this.Fields;
                if (fields == null || fields.Count == 0) {
                    return hgI.dl;
                }
                return hKl.G(b.y, fields, false, true);
            }
        }
        /// <summary>
        /// Null for instance nodes and the root, because only the referrer key constructor sets it.
        /// </summary>
        public GaltaVan.Profiler.Memory.RootReferrer RootReferrer {
            get {
                return key.Referrer;
            }
        }
        public RootDescriptor Descriptor {
            get {
                return descriptor;
            }
        }
        public System.Collections.ObjectModel.ReadOnlyCollection<GaltaVan.Metadata.Managed.StructuredField> Fields {
            get {
                return fields;
            }
        }
        public bool IsMarked {
            get {
                return isMarked;
            }
        }
        public RootPathNode Parent {
            get {
                return parent;
            }
        }
        /// <summary>
        /// Root-referrer nodes are leaves: they return the shared empty list without asking the
        /// owner. Other nodes fetch their children from the owner once and cache the result.
        /// </summary>
        public System.Collections.Generic.IList<RootPathNode> GetChildren() {
            if (IsRootReferrer) {
                return GaltaVan.Collections.ArrayUtilities<RootPathNode>.Empty;
            }
            if (children == null) {
                children = b.kF(this);
            }
            return children;
        }
        /// <summary>
        /// Asks the owner on every read; nothing is cached.
        /// </summary>
        public bool HasChildren {
            get {
                return b.ko(this);
            }
        }

        /// <summary>
        /// A value key for a path node, holding an instance id, a root referrer, or the root
        /// marker.
        /// </summary>
        internal sealed class NodeKey : System.IEquatable<RootPathNode.NodeKey> {
            internal readonly GaltaVan.Profiler.Memory.TypeInstanceId InstanceId;
            internal readonly GaltaVan.Profiler.Memory.RootReferrer Referrer;
            internal readonly bool IsRoot;
            internal NodeKey(GaltaVan.Profiler.Memory.TypeInstanceId instanceId) {
                InstanceId = instanceId;
            }
            internal NodeKey(GaltaVan.Profiler.Memory.RootReferrer referrer) {
                Referrer = referrer;
            }
            internal NodeKey() {
                IsRoot = true;
            }
            public bool Equals(RootPathNode.NodeKey other) {
                // object.Equals handles a null Referrer on either side and otherwise uses the
                // referrer's own Equals.
                return other != null && IsRoot == other.IsRoot && InstanceId == other.InstanceId && object.Equals(Referrer, other.Referrer);
            }
            public override bool Equals(object other) {
                return Equals(other as RootPathNode.NodeKey);
            }
            public override int GetHashCode() {
                if (!IsRoot) {
                    // A null referrer adds 0 to the hash, and the root key always hashes to 1.
                    return InstanceId.GetHashCode() + ((Referrer != null) ? Referrer.GetHashCode() : 0);
                }
                return 1;
            }
        }
    }

    /// <summary>
    /// Binds a DevExpress ControlNavigator, passed to the base class, to a grid whose items are
    /// wrapped in an hgb&lt;TItem&gt; source exposed through k.
    /// </summary>
    internal sealed class NavigatorAdapter<TItem> : hIS, hIe<TItem>, hbS, Df {
        private hgb<TItem> source;
        public hNJ<TItem> k {
            get {
                return this.source;
            }
        }
        internal NavigatorAdapter(DM grid, DevExpress.XtraEditors.ControlNavigator navigator) : base(navigator) {
            this.source = new hgb<TItem>(grid);
            grid.jE(hrM.M, hCz.H);
            grid.M = true;
        }
    }

    /// <summary>
    /// Shows one call stack at a time from a list, tracks which one is current, and lets a
    /// DevExpress navigator step through the list. Changed fires when the list, the formatter, or
    /// the index set through CurrentIndex changes.
    /// </summary>
    internal sealed class CallStackBrowser : System.IDisposable {
        private hfV viewer;
        private hbS browserView;
        private hfD formatter;
        private System.Collections.Generic.IList<GaltaVan.Profiler.CallStack> callStacks;
        /// <summary>
        /// The backing delegate for Changed, read and swapped atomically by the add and remove
        /// accessors.
        /// </summary>
        private System.EventHandler changed;
        public event System.EventHandler Changed {
            // Subscribes without a lock: it builds the combined delegate from a snapshot and
            // retries if another thread replaced the field between the read and CompareExchange.
            add {
                System.EventHandler eventHandler = changed;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)System.Delegate.Combine(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref changed, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
            // Uses the same retry loop as add, but with Delegate.Remove; removing a handler that
            // is not subscribed leaves the delegate unchanged.
            remove {
                System.EventHandler eventHandler = changed;
                System.EventHandler eventHandler2;
                do {
                    eventHandler2 = eventHandler;
                    System.EventHandler value2 = (System.EventHandler)System.Delegate.Remove(eventHandler2, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange(ref changed, value2, eventHandler2);
                }
                while (eventHandler != eventHandler2);
            }
        }
        /// <summary>
        /// Starts true, matching the initial options set in the constructor: 390 already includes
        /// the 256 bit that ShowDetails toggles.
        /// </summary>
        private bool showDetails = true;
        /// <summary>
        /// -1 means no call stack is selected; any other value indexes callStacks.
        /// </summary>
        private int currentIndex = -1;
        internal CallStackBrowser(GaltaVan.Profiler.Memory.ProfilerComparison comparison, hbS browserView, hfD formatter) {
            lA.md(browserView, "browserView");
            this.viewer = new hfV(comparison, null, formatter);
            this.formatter = formatter;
            this.browserView = browserView;
            // The browser view gets a NavigatableControl wrapping this browser, so navigator
            // buttons act on currentIndex directly.
            this.browserView.l = new CallStackBrowser.NavigatableControl(this);
            // This subscription keeps a reference from the formatter to the browser until Dispose
            // removes it.
            formatter.L += new System.EventHandler(this.OnFormatterChanged);
            formatter.P = (GaltaVan.Metadata.FunctionStringOptions)390;
        }
        private void OnFormatterChanged(object sender, System.EventArgs e) {
            RaiseChanged();
        }
        /// <summary>
        /// Raises Changed with this browser as the sender and empty event args.
        /// </summary>
        private void RaiseChanged() {
            if (changed != null) {
                changed(this, System.EventArgs.Empty);
            }
        }
        /// <summary>
        /// Chooses between two hgI texts depending on whether a stack is selected, then calls Dy on
        /// the view.
        /// </summary>
        private void UpdateView() {
            if (currentIndex >= 0) {
                browserView.S = hgI.Kz;
            } else {
                browserView.S = hgI.KA;
            }
            browserView.Dy();
        }
        /// <summary>
        /// Pushes the current stack, or null when none is selected, into the viewer, then refreshes
        /// the view text.
        /// </summary>
        private void ShowCurrent() {
            GaltaVan.Profiler.CallStack current = CurrentCallStack;
            if (viewer != null) {
                viewer.d = (current != null) ? current : null;
            }
            UpdateView();
        }
        /// <summary>
        /// Replaces the list with the result of Vx.WG and selects the first stack when there is
        /// one, otherwise none. The view and listeners are updated even when the index does not
        /// change.
        /// </summary>
        public void SetCallStacks(System.Collections.Generic.IList<GaltaVan.Profiler.CallStack> stacks) {
            callStacks = Vx.WG(stacks);
            if (callStacks != null && callStacks.Count > 0) {
                currentIndex = 0;
            } else {
                currentIndex = -1;
            }
            ShowCurrent();
            RaiseChanged();
        }
        public hfx Settings {
            get {
                return formatter.I;
            }
            set {
                formatter.I = value;
            }
        }
        /// <summary>
        /// Sets or clears only the 256 bit of the formatter options and leaves the other bits as
        /// they are. It does not redraw or raise Changed itself.
        /// </summary>
        internal bool ShowDetails {
            get {
                return showDetails;
            }
            set {
                showDetails = value;
                if (value) {
                    this.formatter.P |= (GaltaVan.Metadata.FunctionStringOptions)256;
                } else {
                    this.formatter.P &= ~(GaltaVan.Metadata.FunctionStringOptions)256;
                }
            }
        }
        public int CurrentIndex {
            get {
                return currentIndex;
            }
            // Any negative value means no selection and is stored as -1; a value at or past the
            // end throws. With three stacks, 2 selects the last one, 3 throws and -5 stores -1.
            // Setting the current value again does nothing and raises no Changed.
            set {
                if (currentIndex != value) {
                    if (value < 0) {
                        currentIndex = -1;
                    } else {
                        // A null list accepts only negative values.
                        if (callStacks == null || value >= callStacks.Count) {
                            throw new System.ArgumentOutOfRangeException("value");
                        }
                        currentIndex = value;
                    }
                    ShowCurrent();
                    RaiseChanged();
                }
            }
        }
        /// <summary>
        /// Returns null when nothing is selected. Otherwise the frames come from the formatter's
        /// qj, not from the CallStack object itself.
        /// </summary>
        public GaltaVan.Metadata.CallStackFrame[] GetFrames() {
            GaltaVan.Profiler.CallStack current = CurrentCallStack;
            if (current == null) {
                return null;
            }
            return formatter.qj();
        }
        /// <summary>
        /// Index -1 maps to null; any other index goes into callStacks with no further check,
        /// relying on the range check in the CurrentIndex setter.
        /// </summary>
        public GaltaVan.Profiler.CallStack CurrentCallStack {
            get {
                if (currentIndex < 0) {
                    return null;
                }
                return callStacks[currentIndex];
            }
        }
        /// <summary>
        /// Only unhooks the formatter event; the viewer and the view are left as they are.
        /// </summary>
        public void Dispose() {
            this.formatter.L -= new System.EventHandler(this.OnFormatterChanged);
        }
        /// <summary>
        /// The adapter through which the DevExpress navigator reads and moves the browser's
        /// position.
        /// </summary>
        private sealed class NavigatableControl : DevExpress.XtraEditors.INavigatableControl {
            private CallStackBrowser owner;
            internal NavigatableControl(CallStackBrowser owner) {
                this.owner = owner;
            }
            /// <summary>
            /// Navigator registration is not tracked: both AddNavigator and RemoveNavigator do
            /// nothing.
            /// </summary>
            public void AddNavigator(DevExpress.XtraEditors.INavigatorOwner navigatorOwner) {
            }
            /// <summary>
            /// Works out a target index for the pressed button and applies it only when it is 0 or
            /// more. At position 1 of 4 stacks, First gives 0, Prev 0, Next 2 and Last 3. At the
            /// last stack, Next and Last leave num at -1, so nothing changes.
            /// </summary>
            public void DoAction(DevExpress.XtraEditors.NavigatorButtonType button) {
                int num = -1;
                switch (button) {
                case DevExpress.XtraEditors.NavigatorButtonType.First:
                    num = 0;
                    break;
                case DevExpress.XtraEditors.NavigatorButtonType.Prev:
                    if (Position > 0) {
                        num = Position - 1;
                    }
                    break;
                case DevExpress.XtraEditors.NavigatorButtonType.Next:
                    if (Position + 1 < Count) {
                        num = Position + 1;
                    }
                    break;
                case DevExpress.XtraEditors.NavigatorButtonType.Last:
                    if (Position + 1 < Count) {
                        num = Count - 1;
                    }
                    break;
                }
                // Writes the field directly instead of going through CurrentIndex, so the range
                // check and the Changed event are bypassed; only the viewer and the view are
                // refreshed.
                if (num >= 0) {
                    owner.currentIndex = num;
                    owner.ShowCurrent();
                }
            }
            /// <summary>
            /// First and Prev share the test position &gt; 0, and Next and Last share position + 1
            /// &lt; Count; every other button is disabled. With no selection (-1) and 3 stacks,
            /// Next and Last are enabled while First and Prev are not.
            /// </summary>
            public bool IsActionEnabled(DevExpress.XtraEditors.NavigatorButtonType button) {
                switch (button) {
                case DevExpress.XtraEditors.NavigatorButtonType.First:
                case DevExpress.XtraEditors.NavigatorButtonType.Prev:
                    return Position > 0;
                case DevExpress.XtraEditors.NavigatorButtonType.Next:
                case DevExpress.XtraEditors.NavigatorButtonType.Last:
                    return Position + 1 < Count;
                default:
                    return false;
                }
            }
            public int Position {
                get {
                    return owner.currentIndex;
                }
            }
            /// <summary>
            /// A null list counts as empty.
            /// </summary>
            public int Count {
                get {
                    if (owner.callStacks == null) {
                        return 0;
                    }
                    return owner.callStacks.Count;
                }
            }
            int DevExpress.XtraEditors.INavigatableControl.RecordCount { get { return Count; } }
            public void RemoveNavigator(DevExpress.XtraEditors.INavigatorOwner navigatorOwner) {
            }
        }
    }

    /// <summary>
    /// Builds a field summary twice at once: as HTML through hhD and as plain text in plainText.
    /// Fields on one line are separated by "; ", BreakLine starts new lines, and side items go into
    /// separate left-floating div blocks. Subclasses can override how titles and values are found;
    /// by default values are read by reflection from the source object.
    /// </summary>
    public abstract class FieldTextBuilder {
        private readonly hhD html;
        private System.Globalization.CultureInfo displayCulture;
        /// <summary>
        /// A copy of the current culture with no group separator, so plain-text numbers stay
        /// ungrouped: 12345 formatted with N0 prints as "12345".
        /// </summary>
        private System.Globalization.CultureInfo plainCulture;
        private readonly System.Text.StringBuilder plainText;
        /// <summary>
        /// The number of newlines owed before the next field; BreakLine counts them and the next
        /// field writes them out.
        /// </summary>
        private int pendingLineBreaks;
        /// <summary>
        /// Whether the current line already has a field, which decides whether a "; " separator is
        /// needed.
        /// </summary>
        private bool hasField;
        /// <summary>
        /// True once a div has been opened, so ToFormattedText knows it must close one.
        /// </summary>
        private bool blockOpen;
        /// <summary>
        /// Whether the open div holds side items rather than fields.
        /// </summary>
        private bool inSideBlock;
        private System.TimeSpan period;
        private bool titleOptionA;
        private bool titleOptionB;
        /// <summary>
        /// Applied to every IFormattable value: no decimal places, with group separators taken from
        /// the culture.
        /// </summary>
        private readonly string numberFormat = "N0";
        private bool breakAfterField;
        private readonly object source;
        private System.Type sourceType;
        private readonly System.Collections.Generic.List<string> names;
        protected FieldTextBuilder(object source, System.TimeSpan period, bool titleOptionA, bool titleOptionB) {
            this.html = new hhD();
            this.plainText = new System.Text.StringBuilder();
            this.names = new System.Collections.Generic.List<string>();
            this.source = source;
            if (source != null) {
                this.sourceType = source.GetType();
            }
            this.period = period;
            this.titleOptionA = titleOptionA;
            this.titleOptionB = titleOptionB;
            this.displayCulture = hCJ.W;
            // Cloned because the CurrentCulture instance can be read-only; the clone can have its
            // separator changed without affecting the thread's culture.
            this.plainCulture = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.CurrentCulture.Clone();
            this.plainCulture.NumberFormat.NumberGroupSeparator = "";
        }
        protected System.TimeSpan Period {
            get {
                return period;
            }
        }
        protected bool TitleOptionA {
            get {
                return titleOptionA;
            }
        }
        protected bool TitleOptionB {
            get {
                return titleOptionB;
            }
        }
        protected virtual string GetFieldTitle(string fieldId) {
            return xg.I(fieldId, titleOptionA, titleOptionB);
        }
        /// <summary>
        /// Looks up a public instance property on the source's runtime type whose name equals
        /// fieldId, and reads it. Formattable values use N0 and other values their ToString. No
        /// source, no such property, or a null value each give "N/A".
        /// </summary>
        protected virtual string GetPlainFieldText(string fieldId, System.Globalization.CultureInfo culture) {
            object obj = null;
            if (source != null) {
                System.Reflection.PropertyInfo property = sourceType.GetProperty(fieldId);
                if (property != null) {
                    System.Reflection.MethodInfo getMethod = property.GetGetMethod();
                    obj = getMethod.Invoke(source, null);
                }
            }
            if (obj != null) {
                System.IFormattable formattable = obj as System.IFormattable;
                if (formattable != null) {
                    return formattable.ToString(numberFormat, culture);
                }
                return obj.ToString();
            }
            return "N/A";
        }
        /// <summary>
        /// Both the HTML and the plain output call this, each with its own culture, and subclasses
        /// can override it.
        /// </summary>
        protected virtual GaltaVan.Presenters.FormattedText GetFieldText(string fieldId, System.Globalization.CultureInfo culture) {
            return GaltaVan.Presenters.FormattedText.FromPlain(GetPlainFieldText(fieldId, culture));
        }
        /// <summary>
        /// Opens a new left-floating div when coming from fields, closing the previous div first if
        /// one is open; consecutive side items share one div. Side items do not touch hasField, the
        /// pending line breaks or the plain text.
        /// </summary>
        public void AddSideItem(string name, string value) {
            if (!inSideBlock) {
                if (blockOpen) {
                    html.Ko("</div>");
                }
                html.Ko("<div style=\"float: left;\">");
            }
            blockOpen = true;
            inSideBlock = true;
            html.sx(name, value);
        }
        /// <summary>
        /// Switching from side items to fields closes the side div and opens a new one for fields.
        /// The first field in a fresh builder opens no div, because inSideBlock starts false.
        /// </summary>
        public void AddField(string fieldId) {
            if (inSideBlock) {
                if (blockOpen) {
                    html.Ko("</div>");
                }
                html.Ko("<div style=\"float: left;\">");
                inSideBlock = false;
                blockOpen = true;
            }
            // Without pending breaks, a field that follows another on the same line is preceded by
            // "; ": fields A and then B give "A: 1; B: 2".
            if (pendingLineBreaks == 0) {
                if (hasField) {
                    html.KK("; ");
                    plainText.Append("; ");
                }
            } else {
                // Pending breaks are written only when html.c is positive, but they are cleared
                // either way, so breaks requested before that are dropped.
                if (html.c > 0) {
                    int i = 0;
                    while (i < pendingLineBreaks) {
                        html.KK(System.Environment.NewLine);
                        plainText.Append(System.Environment.NewLine);
                        i++;
                    }
                }
                pendingLineBreaks = 0;
            }
            // The plain text gets "Title: value", and the HTML gets the same title and value
            // through hhD calls.
            string text = GetFieldTitle(fieldId);
            html.KK(text);
            html.Ko("");
            plainText.Append(text);
            plainText.Append(": ");
            // The HTML value uses hCJ.W, the same source as displayCulture, while the plain value
            // uses the ungrouped culture.
            html.Kh(GetFieldText(fieldId, hCJ.W));
            plainText.Append(GetFieldText(fieldId, plainCulture));
            hasField = true;
            // When breakAfterField is set, each field also queues one line break.
            if (breakAfterField) {
                BreakLine();
            }
        }
        /// <summary>
        /// Follows the same layout rules as AddField, but the caller's label replaces the title
        /// from GetFieldTitle; the value is still looked up by fieldId.
        /// </summary>
        public void AddLabeledField(string label, string fieldId) {
            if (inSideBlock) {
                if (blockOpen) {
                    html.Ko("</div>");
                }
                html.Ko("<div style=\"float: left;\">");
                inSideBlock = false;
                blockOpen = true;
            }
            if (pendingLineBreaks == 0) {
                if (hasField) {
                    html.KK("; ");
                    plainText.Append("; ");
                }
            } else {
                if (html.c > 0) {
                    int i = 0;
                    while (i < pendingLineBreaks) {
                        html.KK(System.Environment.NewLine);
                        plainText.Append(System.Environment.NewLine);
                        i++;
                    }
                }
                pendingLineBreaks = 0;
            }
            html.KK(label);
            html.Ko("");
            plainText.Append(label);
            plainText.Append(": ");
            html.Kh(GetFieldText(fieldId, hCJ.W));
            plainText.Append(GetFieldText(fieldId, plainCulture));
            hasField = true;
            if (breakAfterField) {
                BreakLine();
            }
        }
        /// <summary>
        /// Only queues the break, and nothing is written until the next field. Two calls between
        /// fields put two newlines before the next field.
        /// </summary>
        public void BreakLine() {
            hasField = false;
            pendingLineBreaks++;
        }
        /// <summary>
        /// Closes the last open div before producing the HTML; the plain text needs no such step.
        /// </summary>
        public GaltaVan.Presenters.FormattedText ToFormattedText() {
            if (blockOpen) {
                html.Ko("</div>");
            }
            return GaltaVan.Presenters.FormattedText.FromHtml(html.ToString());
        }
        public string ToPlainText() {
            return plainText.ToString();
        }
    }

    /// <summary>
    /// Holds the answer to one InstancesRequest: the ids, the retrieved instances, their total
    /// count, the entries and the summary flags. SetResult fills the first three together, while
    /// Entries and SummaryFlags are set separately.
    /// </summary>
    internal sealed class InstancesResult {
        private InstancesRequest request;
        private System.Collections.Generic.IList<GaltaVan.Profiler.Memory.TypeInstanceId> instanceIds;
        private System.Collections.Generic.List<GaltaVan.NetMemProfiler.Presenters.InstanceEntry> entries;
        private GaltaVan.Profiler.Memory.RetrievedInstances retrievedInstances;
        private int totalCount;
        private GaltaVan.Profiler.Memory.InstancesSummaryFlags summaryFlags;
        internal InstancesRequest Request {
            get {
                return request;
            }
            private set {
                request = value;
            }
        }
        internal System.Collections.Generic.IList<GaltaVan.Profiler.Memory.TypeInstanceId> InstanceIds {
            get {
                return instanceIds;
            }
            set {
                instanceIds = value;
            }
        }
        internal System.Collections.Generic.List<GaltaVan.NetMemProfiler.Presenters.InstanceEntry> Entries {
            get {
                return entries;
            }
            set {
                entries = value;
            }
        }
        internal GaltaVan.Profiler.Memory.RetrievedInstances RetrievedInstances {
            get {
                return retrievedInstances;
            }
            set {
                retrievedInstances = value;
            }
        }
        internal int TotalCount {
            get {
                return totalCount;
            }
            set {
                totalCount = value;
            }
        }
        internal GaltaVan.Profiler.Memory.InstancesSummaryFlags SummaryFlags {
            get {
                return summaryFlags;
            }
            set {
                summaryFlags = value;
            }
        }
        /// <summary>
        /// The request can only be set here, because its setter is private.
        /// </summary>
        internal InstancesResult(InstancesRequest request) {
            Request = request;
        }
        internal void SetResult(System.Collections.Generic.IList<GaltaVan.Profiler.Memory.TypeInstanceId> ids, GaltaVan.Profiler.Memory.RetrievedInstances retrieved, int count) {
            InstanceIds = ids;
            RetrievedInstances = retrieved;
            TotalCount = count;
        }
    }

    /// <summary>
    /// Fixed once built: source, ids and retrieved instances are set at construction through
    /// private setters.
    /// </summary>
    internal sealed class InstancesRequest {
        private object source;
        private System.Collections.Generic.IList<GaltaVan.Profiler.Memory.TypeInstanceId> instanceIds;
        private GaltaVan.Profiler.Memory.RetrievedInstances retrievedInstances;
        internal object Source {
            get {
                return source;
            }
            private set {
                source = value;
            }
        }
        internal System.Collections.Generic.IList<GaltaVan.Profiler.Memory.TypeInstanceId> InstanceIds {
            get {
                return instanceIds;
            }
            private set {
                instanceIds = value;
            }
        }
        internal GaltaVan.Profiler.Memory.RetrievedInstances RetrievedInstances {
            get {
                return retrievedInstances;
            }
            private set {
                retrievedInstances = value;
            }
        }
        internal InstancesRequest(object source, System.Collections.Generic.IList<GaltaVan.Profiler.Memory.TypeInstanceId> ids, GaltaVan.Profiler.Memory.RetrievedInstances retrieved) {
            Source = source;
            InstanceIds = ids;
            RetrievedInstances = retrieved;
        }
    }

    /// <summary>
    /// Names one root with an optional container and a description.
    /// </summary>
    public class RootDescriptor {
        private readonly string containerName;
        private readonly string name;
        private readonly string description;
        public RootDescriptor(string containerName, string name, string description) {
            this.containerName = containerName;
            this.name = name;
            this.description = description;
        }
        /// <summary>
        /// A default descriptor with an empty container and description and the hgI.dG text as its
        /// name.
        /// </summary>
        public RootDescriptor() {
            containerName = "";
            name = hgI.dG;
            description = "";
        }
        public string ContainerName {
            get {
                return containerName;
            }
        }
        public string Name {
            get {
                return name;
            }
        }
        /// <summary>
        /// Joins container and name with "::" for C++ and with "." for every other language; an
        /// empty container gives the bare name. Container Outer and name x give "Outer::x" or
        /// "Outer.x".
        /// </summary>
        public string GetQualifiedName(GaltaVan.Metadata.SyntaxLanguage language) {
            if (containerName.Length > 0) {
                if (language == GaltaVan.Metadata.SyntaxLanguage.CPlusPlus) {
                    return containerName + "::" + name;
                }
                return containerName + "." + name;
            } else {
                return name;
            }
        }
        public string Description {
            get {
                return description;
            }
        }
    }
}
