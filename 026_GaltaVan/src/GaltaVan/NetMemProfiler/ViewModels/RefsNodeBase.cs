/*
 * Base for tree nodes whose children load lazily. Children starts as a shared empty list for
 * leaves, or as an observable collection holding one placeholder from CreateExpandingNode.
 * UpdateChildrenAsync later fetches the real nodes through GetChildrenAsync and adds them. Each
 * call first waits for the task started before it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using GaltaVan.Collections;


namespace GaltaVan.NetMemProfiler.ViewModels
{
    using System;
    using System.Collections;

    using GaltaVan.Profiler.Memory;
    using GaltaVan.Threading;

    public abstract class RefsNodeBase<TNode> : INotifyPropertyChanged where TNode : RefsNodeBase<TNode>
    {
        private Task activeTask;
        /// <summary>
        /// Set after the first fetch; after that, an update refetches only when a requested
        /// instance is hidden.
        /// </summary>
        private bool childrenInitialized;

        private IList<TNode> children;

        public abstract TypeInstance Instance { get; }
        public abstract bool HasChildren { get; }

        protected abstract TNode CreateExpandingNode();

        internal abstract Task<IList<TNode>> GetChildrenAsync(TypeInstanceId importantInstance, GaltaVan.Threading.OpInfoToken opInfo);

        protected RefsNodeBase()
        {
        }

        public IList<TNode> Children
        {
            get
            {
                this.InitChildren();

                return this.children;
            }
        }

        /// <summary>
        /// Set by the derived node on the text row that stands for the children left out.
        /// </summary>
        public bool IsTruncated { get; protected set; }

        private void InitChildren()
        {
            if (this.children == null)
            {
                if (!this.HasChildren)
                {
                    this.children = ArrayUtilities<TNode>.Empty;
                }
                else
                {
                    this.children = new BulkObservableCollection<TNode>();
                    this.children.Add(this.CreateExpandingNode());
                }
            }
        }

        private async Task UpdateChildrenAsyncImpl(TypeInstanceId imporantInstance, OpInfoToken opInfo)
        {
            // Example: the children are already loaded, importantInstance is 42, a truncated row
            // exists, and no non-truncated child holds instance 42, so the node fetches again to
            // bring 42 into view.
            if (!this.childrenInitialized
                || (imporantInstance != TypeInstanceId.Empty
                    && this.Children.Any(c => c.IsTruncated)
                    && !this.Children.Any(c => !c.IsTruncated && (c.Instance?.InstanceId == imporantInstance))))
            {
                IList<TNode> childNodes = await this.GetChildrenAsync(imporantInstance, opInfo);
                // Checked after the await so that a cancelled operation leaves the children
                // unchanged.
                opInfo.CheckCancelled();

                if (childNodes != null)
                {
                    // An observable collection gets the nodes in one bulk call. A plain list, such
                    // as the shared empty one, is replaced.
                    if (this.children is BulkObservableCollection<TNode> bulkChildren)
                    {
                        bulkChildren.AddRange(childNodes, true);
                    }
                    else
                    {
                        this.children = childNodes;
                    }
                }

                this.childrenInitialized = true;
            }
        }

        internal async Task UpdateChildrenAsync(TypeInstanceId imporantInstance, OpInfoToken opInfo)
        {
            // Runs first so the children list exists before the impl inspects or replaces it.
            this.InitChildren();

            await this.AwaitActiveTask();

            Task task = this.UpdateChildrenAsyncImpl(imporantInstance, opInfo);
            this.activeTask = task;

            await task;

            // Clears the field only if no later call has stored its own task.
            if (task == this.activeTask)
                this.activeTask = null;
        }

        private async Task AwaitActiveTask()
        {
            if (this.activeTask != null)
            {
                try
                {
                    // Exceptions of the earlier task are swallowed here; that task's own caller
                    // receives them when it awaits.
                    await this.activeTask;
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The accessors are empty, so added handlers are dropped and never invoked.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { }
            remove { }
        }
    }
}
