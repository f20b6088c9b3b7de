/*
 * Represents one node in the profiler's project tree, wrapping a data object that may be a
 * project, a session file header, a process header or a snapshot header. The constructor links
 * each new node into its parent's `ChildNodes`, so building the tree is just a series of `Create`
 * calls, parent first. The `Is…` and unload properties are all derived from the runtime type of
 * `Data`. The virtual flags get change notifications from the generated subclass, and their
 * `On…Changed` callbacks also announce the computed `IsActive` and `IsSelectedSnapshot`. Equality
 * compares `Data` and then the parent chain, while the hash uses only `Data`.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Windows.Media;

using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;

using GaltaVan;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.IO;
using GaltaVan.Mvvm;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Client;

#endregion // Using Directives

namespace GaltaVan.NetMemProfiler.ViewModels
{
    public class ProjectTreeItem : ObservableBase, IEquatable<ProjectTreeItem>
    {
        protected ProjectTreeItem( ProjectTreeItem parentNode, object data )
        {
            this.ParentNode = parentNode;
            this.ChildNodes = new List<ProjectTreeItem>();
            this.Data = data;

            // Self-registration has no duplicate check: creating two nodes with the same parent
            // adds two children, even if their data is equal.
            if ( this.ParentNode != null )
                this.ParentNode.ChildNodes.Add( this );
        }

        public static ProjectTreeItem Create( ProjectTreeItem parentNode, object data )
        {
            // Builds the node through `ViewModelSource` so `Name` and the flags raise
            // `PropertyChanged` and call the matching `On…Changed` methods below.
            return ViewModelSource.Create( () => new ProjectTreeItem( parentNode, data ) );
        }

        public ProjectTreeItem Id
        {
            get { return this; }
        }

        public ProjectTreeItem ParentNode { get; private set; }

        public IList<ProjectTreeItem> ChildNodes { get; private set; }

        public ImageSource Image { get; set; }

        public Object Data { get; private set; }

        public virtual string Name { get; set; }

        public bool IsProject
        {
            get { return this.Data is ProfilerProject; }
        }

        public bool IsSession
        {
            get { return this.Data is SessionFileHeader; }
        }

        public bool IsProcess
        {
            get { return this.Data is ProcessHeader; }
        }

        public bool IsSnapshot
        {
            get { return this.Data is ProcessSnapshotHeader; }
        }

        public bool CanUnload
        {
            // Only project and session-file nodes can be unloaded; process and snapshot nodes fall
            // through to the generic text below.
            get { return this.Data is ProfilerProject || this.Data is SessionFileHeader; }
        }

        public string UnloadText
        {
            get
            {
                if ( this.Data is ProfilerProject )
                    return "Unload project";

                if ( this.Data is SessionFileHeader )
                    return "Remove session file";

                return "Unload item";
            }
        }

        public virtual bool IsActiveProject { get; set; }

        public bool IsActive
        {
            get { return this.IsActiveProject || this.IsPrimarySnapshot; }
        }

        public bool IsSelectedSnapshot
        {
            get { return this.IsPrimarySnapshot || this.IsComparisonSnapshot; }
        }

        public virtual bool IsPrimarySnapshot { get; set; }

        public virtual bool IsComparisonSnapshot { get; set; }

        /// <summary>
        /// `IsActive` is computed and has no setter, so the view only learns of a change through
        /// these explicit notifications.
        /// </summary>
        protected void OnIsActiveProjectChanged()
        {
            this.RaisePropertyChanged( t => t.IsActive );
        }

        /// <summary>
        /// The primary snapshot feeds both computed properties; the comparison snapshot affects
        /// only `IsSelectedSnapshot`.
        /// </summary>
        protected void OnIsPrimarySnapshotChanged()
        {
            this.RaisePropertyChanged( t => t.IsActive );
            this.RaisePropertyChanged( t => t.IsSelectedSnapshot );
        }

        protected void OnIsComparisonSnapshotChanged()
        {
            this.RaisePropertyChanged( t => t.IsSelectedSnapshot );
        }

        public override bool Equals( object obj )
        {
            return this.Equals( obj as ProjectTreeItem );
        }

        public bool Equals( ProjectTreeItem other )
        {
            // Nodes match when their `Data` objects are equal (`object.Equals`, so two nulls
            // match) and, unless this node is a root, their parents match recursively all the way
            // up. For a root node, the other node's parent is not examined at all.
            return other != null && object.Equals( this.Data, other.Data ) &&
                ( this.ParentNode == null || this.ParentNode.Equals( other.ParentNode ) );
        }

        public override int GetHashCode()
        {
            // Only `Data` is hashed. Two equal nodes always have equal `Data`, so they get equal
            // hashes; nodes with the same data under different parents share a hash but are not
            // equal.
            if ( this.Data == null )
                return 0;
            else
                return this.Data.GetHashCode();
        }

        /// <summary>
        /// With `includeParent` true, walks up through ancestors until a node whose `Data` is a
        /// `ProfilerProject` is found, returning null at the root. With false, checks only this
        /// node.
        /// </summary>
        internal ProfilerProject GetProject( bool includeParent )
        {
            ProfilerProject project = this.Data as ProfilerProject;

            if ( project != null )
                return project;
            else if ( includeParent && this.ParentNode != null )
                return this.ParentNode.GetProject( true );
            else
                return null;
        }
    }
}
