/*
 * Builds the referrer tree for whichever managed instance or resource instance is currently shown,
 * and passes the nodes to a view. SetTypeInstance and SetResourceInstance store the instance and
 * its selection flag, then rebuild through UpdateNodes. A change in settings also triggers a
 * rebuild. A type instance gets a root node whose children are shown. A resource gets one node per
 * wrapper instance, carrying the wrapper fields that refer to it. Selection and content events
 * from the view are raised again with the presenter as sender.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using GaltaVan.Diagnostics;
using GaltaVan.Metadata.Managed;
using GaltaVan.UI;

using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;

using GaltaVan.NetMemProfiler.Presenters;

using g;

namespace Profiler.Views
{
    internal sealed partial class ReferersPresenter : PresenterBase, IReferersPresenter, IComparisonView, IDisposable
    {
        public event EventHandler ContentChanged;
        public event EventHandler SelectionChanged;

        static ReferersPresenter()
        {
            // The logger is created once per type, under the presenter's fully qualified name.
            logger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Presenters.ReferersPresenter");
        }

        public override IInstanceSelection GetSelectedTarget()
        {
            return view.GetSelectedItem();
        }

        public override void SetSelectedTarget(IInstanceSelection target)
        {
            // If the target is not a ReferenceItem, the 'as' cast passes null to the view.
            view.SetSelectedItem(target as ReferenceItem);
        }

        public ReferersNode[] GetChildNodes()
        {
            return view.GetChildNodes();
        }

        public ReferersNode RootNode
        {
            get { return view.RootNode; }
        }

        public ReferersPresenterSettings Settings
        {
            get { return settings; }
        }

        private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Rebuilds happen only while a valid type instance or a resource instance is shown;
            // otherwise the settings change is ignored.
            if ( ( instance is TypeInstance && ((TypeInstance)instance).IsValid ) || instance is ResourceInstanceBase )
            {
                UpdateNodes(true);
            }
        }

        public void SetTypeInstance(TypeInstance typeInstance, bool isSelected)
        {
            // Nothing is rebuilt when both the object and the flag are unchanged. For example, the
            // same instance with isSelected changing from true to false rebuilds with sameInstance
            // set to true.
            if ( !object.ReferenceEquals(instance, typeInstance) || selected != isSelected )
            {
                // This is computed before 'instance' is overwritten, so the view learns whether it
                // is refreshing the same object.
                bool sameInstance = object.ReferenceEquals(typeInstance, instance);
                instance = typeInstance;
                selected = isSelected;
                UpdateNodes(sameInstance);
            }
        }

        public void SetResourceInstance(ResourceInstanceBase resourceInstance, bool isSelected)
        {
            if ( !object.ReferenceEquals(instance, resourceInstance) || selected != isSelected )
            {
                bool sameInstance = object.ReferenceEquals(resourceInstance, instance);
                instance = resourceInstance;
                selected = isSelected;
                UpdateNodes(sameInstance);
            }
        }

        private void UpdateNodes(bool sameInstance)
        {
            if ( instance is TypeInstance )
            {
                TypeInstance typeInstance = (TypeInstance)instance;
                // The root node itself is not handed to the view; only its children are.
                ReferersNode rootNode = new ReferersNode(this, null, typeInstance, null, false);
                IList<ReferersNode> nodes = CreateChildNodes(rootNode);
                view.SetNodes(nodes, sameInstance);
                return;
            }

            if ( instance is ResourceInstanceBase )
            {
                ResourceInstanceBase resourceInstance = (ResourceInstanceBase)instance;
                IList<WrapperInstance> wrapperInstances = resourceInstance.WrapperInstances;
                List<ReferersNode> nodes = new List<ReferersNode>();
                foreach ( WrapperInstance wrapperInstance in wrapperInstances )
                {
                    // Each wrapper is looked up by its id in the profile model.
                    TypeInstance wrapperTypeInstance = profileModel.GetTypeInstance(wrapperInstance.TypeInstanceId);
                    // Only the wrapper's fields that refer to this resource's id are attached to
                    // its node.
                    StructuredField[] wrapperFields = wrapperTypeInstance.GetResourceWrapperFields(resourceInstance.InstanceId);
                    nodes.Add(new ReferersNode(this, null, wrapperTypeInstance, new ReadOnlyCollection<StructuredField>(wrapperFields), false));
                }
                view.SetNodes(nodes, sameInstance);
                return;
            }

            // Any other value, including null, gives the view null nodes.
            view.SetNodes(null, sameInstance);
        }

        public override void Dispose()
        {
            base.Dispose();
            // Removing with a new delegate works because delegates compare equal when their target
            // and method match.
            view.UpdateUICommand -= new UpdateUICommandEventHandler(view_UpdateUICommand);
            view.ProcessUICommand -= new ProcessUICommandEventHandler(view_ProcessUICommand);
        }

        private void view_ContentChanged(object sender, EventArgs e)
        {
            // A null check covers the case where there are no subscribers; the event is raised
            // again with the presenter as sender.
            if ( ContentChanged != null )
            {
                ContentChanged(this, e);
            }
        }

        private void view_SelectionChanged(object sender, EventArgs e)
        {
            if ( SelectionChanged != null )
            {
                SelectionChanged(this, e);
            }
        }
    }
}
