/*
 * Base presenter for reference trees of TNode nodes. It walks a path of instance ids down from the
 * top node, loading each level's children and marking nodes expanded, then hands the deepest node
 * reached to OnPathExpandedAsync. Reads run through Comparison.ExecuteReadTask and are tracked in
 * activeOps so they can be cancelled together. Subclasses supply GetPathAsync.
 */
using GaltaVan.Collections;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ViewModels;
using GaltaVan.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GaltaVan.NetMemProfiler.Presenters
{
    internal abstract class RefsPresenterBase<TNode> : DetailsPresenterBase 
        where TNode : RefsNodeBase<TNode>
    {
        private readonly RefsViewModel<TNode> viewModel;
        /// <summary>
        /// Ops started by ExecuteTask that have not finished yet; ExecuteTask's continuations and
        /// CancelActiveOps both change this list.
        /// </summary>
        private readonly List<AsyncOp> activeOps = new List<AsyncOp>();

        protected RefsPresenterBase(ProfilerMainPresenter mainPresenter, RefsViewModel<TNode> viewModel)
            :base(mainPresenter, viewModel)
        {
            this.viewModel = viewModel;
        }

        protected bool EnableGCHandleIdentification => this.Application.Preferences.EnableGCHandleIdentification;

        public Task ExpandPathAsync(TypeInstanceId fromInstance, TypeInstanceId rootInstance)
        {
            // Only the top node is matched, so a path can start only from the instance shown at
            // the top; otherwise nothing runs and a completed task is returned.
            TNode? node = this.FindNodeForInstance(fromInstance);

            if (node != null)
            {
                return ExecuteTask(opInfo => ExpandPathAsync(node, rootInstance, opInfo)).Task;
            }

            return Task.FromResult(true);
        }

        public async Task ExpandPathAsync(TNode fromNode, TypeInstanceId rootInstance, OpInfoToken opInfo)
        {
            var path = await GetPathAsync(fromNode, rootInstance, opInfo);
            opInfo.CheckCancelled();
            if (path != null)
            {
                await ExpandPathAsync(fromNode, path, opInfo);
            }
        }

        protected abstract Task<ReferencesPath<TypeInstanceId>?> GetPathAsync(
            TNode topNode, 
            TypeInstanceId rootInstance, 
            OpInfoToken opInfo);


        protected virtual Task OnPathExpandedAsync(
            TNode node, 
            ReferencesPath<TypeInstanceId> path, 
            OpInfoToken opInfo)
        {
            viewModel.SelectedNode = node;
            return Task.FromResult(true);
        }

        protected async Task ExpandPathAsync(TNode topNode, ReferencesPath<TypeInstanceId> path, OpInfoToken opInfo)
        {
            TNode? node = topNode;

            InstanceRootPath? rootPath = path as InstanceRootPath;
            // Entries are walked from last to first, so the last entry is the child directly below
            // topNode and index 0 is the deepest; with 3 entries, indices 2, 1, 0 descend three
            // levels.
            for (int i = path.Entries.Count - 1; i >= 0; i--)
            {
                RootPathEntry<TypeInstanceId> pathEntry = path.Entries[i];
                // Loading starts before the node is marked expanded and is awaited afterwards, so
                // the node is expanded while its children load.
                Task t = node.UpdateChildrenAsync(pathEntry.Value, opInfo);
                this.ExpandNode(node);

                await t;
                opInfo.CheckCancelled();

                int index = node.Children.FindIndex(n => n.Instance?.InstanceId == pathEntry.Value);

                // If the wanted instance is not among the loaded children, the walk stops and
                // OnPathExpandedAsync is not called.
                if (index >= 0)
                {
                    node = node.Children[index];
                }
                else
                {
                    node = null;
                    break;
                }
            }

            if (node != null)
            {
                await OnPathExpandedAsync(node, rootPath!, opInfo);
            }
        }




        protected AsyncOp ExecuteTask(Func<OpInfoToken, Task> func)
        {
            var op = Comparison.ExecuteReadTask(opInfo => func(opInfo));
            this.activeOps.Add(op);
            // When the task ends, whatever its outcome, the op is removed on the synchronization
            // context captured here, so ExecuteTask must be called on a thread that has one.
            op.Task.ContinueWith(t => this.activeOps.Remove(op), TaskScheduler.FromCurrentSynchronizationContext());
            return op;
        }



        protected AsyncOp<T> ExecuteTask<T>(Func<OpInfoToken, Task<T>> func)
        {
            var op = Comparison.ExecuteReadTask<T>(opInfo => func(opInfo));
            this.activeOps.Add(op);
            op.Task.ContinueWith(t => this.activeOps.Remove(op), TaskScheduler.FromCurrentSynchronizationContext());
            return op;
        }

        protected void CancelActiveOps()
        {
            // The list is copied and cleared before cancelling, so the later removal continuations
            // find nothing left to remove.
            var activeOpsCopy = this.activeOps.ToArray();
            this.activeOps.Clear();
            foreach (var op in activeOpsCopy)
            {
                op.Cancel();
            }
        }

        protected void ClearRootNodes()
        {
            UpdateRootNodes(null, null);
        }

        protected void UpdateRootNodes(TNode? topNode, IList<TNode>? refNodes)
        {
            this.viewModel.TopNode = topNode;
            // Selection and expansion are reset because they refer to nodes of the previous tree;
            // a null node list becomes an empty collection.
            this.viewModel.SelectedNode = null;
            this.viewModel.ExpandedNodes = null;
            this.viewModel.RootNodes = refNodes ?? ArrayUtilities<TNode>.EmptyCollection;
        }

        protected void ExpandNode(TNode node)
        {
            // The node is merged with the already expanded nodes in a set, which drops duplicates,
            // and a new array is assigned rather than changing the old one.
            HashSet<TNode> expandedSet = new HashSet<TNode>();
            expandedSet.Add(node);
            if (this.viewModel.ExpandedNodes != null)
            {
                foreach (TNode n in this.viewModel.ExpandedNodes)
                {
                    expandedSet.Add(n);
                }
            }
            this.viewModel.ExpandedNodes = expandedSet.ToArray();
        }



        protected TNode? FindNodeForInstance(TypeInstanceId instance)
        {
            if (this.viewModel.TopNode != null)
            {
                if (this.viewModel.TopNode.Instance?.InstanceId == instance)
                {
                    return this.viewModel.TopNode;
                }
            }

            return null;
        }
    }
}
