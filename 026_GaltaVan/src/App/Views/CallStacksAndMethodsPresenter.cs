/*
 * Keeps a call-stacks/methods comparison view current. It reacts to application, diff,
 * view-setting, type-data and filter changes by recomputing included frames or allocations and by
 * refreshing the allocator list or the view, choosing the path by display kind and staleness
 * flags. It builds allocator grouping items through one shared dictionary: managed methods go
 * under assembly, namespace and type, and other functions go under module. A completion from an
 * asynchronous compared-allocators operation is applied only if that operation is still the
 * current one. It also derives the managed and native inclusion flags from resource tracking, and
 * sets the text and enabled state of the detail commands.
 */
using System;
using System.Collections.Generic;

using GaltaVan;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Metadata.Native;
using GaltaVan.Threading;
using GaltaVan.UI;
using GaltaVan.Diagnostics;
using GaltaVan.Util;

namespace App.Views
{
    internal sealed partial class CallStacksAndMethodsPresenter : ComparisonPresenter, ICallStacksAndMethodsPresenter, IBrowserPresenter, IDisposable
    {
        static GaltaVan.Diagnostics.Logger logger = GaltaVan.Diagnostics.LoggerManager.GetLogger("$Performance.GaltaVan.NetMemProfiler.Presenters.CallStacksAndMethodsPresenter");

        /// <summary>
        /// The base refresh runs first. Included frames are then recomputed before the allocator
        /// list is refreshed synchronously.
        /// </summary>
        protected internal override void OnRefresh()
        {
            base.OnRefresh();
            UpdateIncludedFrames();
            RefreshAllocatorListSync();
        }

        /// <summary>
        /// In call-stacks mode a stale frame set causes a full frame update; otherwise only the
        /// included allocations are recomputed. In any other display kind a stale allocator list is
        /// rebuilt; otherwise only the view is refreshed.
        /// </summary>
        private void ApplicationPropertyChanged(object source, EventArgs args)
        {
            if (displayKindSelector.DisplayKind == DisplayKind.CallStacks)
            {
                if (includedFramesStale)
                {
                    UpdateIncludedFrames();
                }
                else
                {
                    UpdateIncludedAllocations();
                }
            }
            else
            {
                if (allocatorListStale)
                {
                    RefreshAllocatorListSync();
                }
                else
                {
                    RefreshViewSync();
                }
            }
        }

        /// <summary>
        /// A diff-setting change only refreshes the view. Included frames and the allocator list
        /// stay as they are.
        /// </summary>
        private void DiffSettingsPropertyChanged(object source, EventArgs args)
        {
            RefreshViewSync();
        }

        /// <summary>
        /// Does nothing while viewUpdater reports an update in progress. The forced setting change
        /// below is made inside a BeginUpdate block.
        /// </summary>
        private void ViewSettingsPropertyChanged(object source, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (!viewUpdater.IsUpdating)
            {
                if (!viewSettings.IncludeNativeAllocations && !viewSettings.IncludeManagedAllocations)
                {
                    // Both types of allocations are excluded - force inclusion of the other type of allocations
                    using (UpdateHandle suspendHandle = viewUpdater.BeginUpdate())
                    {
                        // Both kinds may not be excluded at once, so the kind the user did not
                        // just clear is switched back on. For example, clearing
                        // IncludeNativeAllocations while managed is already off sets
                        // IncludeManagedAllocations to true; any other property name turns native
                        // back on.
                        if (args.PropertyName == "IncludeNativeAllocations")
                        {
                            viewSettings.IncludeManagedAllocations = true;
                        }
                        else
                        {
                            viewSettings.IncludeNativeAllocations = true;
                        }
                    }
                }
                // Only IncludeAllocations marks instance sets stale and recomputes allocations.
                // Every other property name, including the two include flags, recomputes frames
                // and rebuilds the allocator list.
                if (args.PropertyName == "IncludeAllocations")
                {
                    instanceSetsData.MarkStale();
                    UpdateIncludedAllocations();
                } else {
                    UpdateIncludedFrames();
                    RefreshAllocatorListSync();
                }
            }
        }

        /// <summary>
        /// A FramesVisibilityLevel change rebuilds frames and the allocator list at once. Any other
        /// type-data property only clears the call-stack control's dictionaries and marks instance
        /// sets stale, with no immediate refresh.
        /// </summary>
        private void TypesDataPropertyChanged(object source, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "FramesVisibilityLevel")
            {
                UpdateIncludedFrames();
                RefreshAllocatorListSync();
            } else
            {
                callStackViewControl.ClearDictionaries();
                instanceSetsData.MarkStale();
            }
        }

        /// <summary>
        /// A filter value change recomputes the included allocations only.
        /// </summary>
        void FilterControlValueChanged(object source, FilterControlValueChangedEventArgs args)
        {
            UpdateIncludedAllocations();
        }

        /// <summary>
        /// Any allocator type not listed here, such as Assembly, Namespace, Type or Module, yields
        /// false.
        /// </summary>
        static bool IsManagedType(CallStackItemAllocatorType c)
        {
            switch (c)
            {
                case CallStackItemAllocatorType.Method:
                case CallStackItemAllocatorType.Function:
                case CallStackItemAllocatorType.Frame:
                case CallStackItemAllocatorType.SourceFile:
                case CallStackItemAllocatorType.SourceLine:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The allocators operation currently in flight. The completion handler compares it with
        /// the sender.
        /// </summary>
        ComparedAllocatorsDataOp currentAllocatorsOp;

        private void ComparedAllocatorsCompleted(object sender, OperationCompletedEventArgs<ComparedAllocatorsData> e)
        {
            // Completions from an operation that is no longer current are dropped, so older
            // results cannot overwrite newer ones. The field is cleared before the result is
            // applied, and a completion without a result only clears it.
            if (this.currentAllocatorsOp == sender)
            {
                this.currentAllocatorsOp = null;
                if (e.HasResult)
                {
                    UpdateRetrievedAllocatorsObjects(e.Result.RetrievedAllocatorsDictionary);
                }
            }
        }

        /// <summary>
        /// Returns the grouping item for a method, creating missing levels on the way.
        /// methodTypeDict ensures each assembly, namespace, type or module item is created once per
        /// dictionary. Only top-level items go into incl; lower levels are attached with AddChild.
        /// The allocators dictionary must hold an entry for every key used, because its indexer
        /// throws on a missing key.
        /// </summary>
        CallStackItem GetOrCreateAllocatorItem(FunctionBase methodElement, IDictionary<object, ComparedAllocator> allocators, Dictionary<object, CallStackItem> methodTypeDict, List<CallStackItem> incl)
        {
            if (methodElement is ManagedMethod)
            {
                ManagedMethod managedMethod = (ManagedMethod)methodElement;

                ManagedAssembly asm = null;
                ManagedType type = managedMethod.DeclaringType;

                // Without a declaring type, these stay empty. The namespace key is then built from
                // a null assembly and an empty name, and the type key falls back to
                // MissingTypeAllocator.
                string namespaceName = "";
                string name = "";
                string fullName = "";

                if (type != null)
                {
                    asm = type.Assembly;
                    namespaceName = type.Namespace;
                    name = type.NestedName;
                    fullName = type.GetFullName(SyntaxLanguage.CSharp);
                }

                // A null assembly cannot be a dictionary key, so the MissingAssemblyAllocator
                // placeholder stands in. All type-less methods therefore share one assembly item.
                object asmKeyValue = asm != null ? (object)asm : ProfilerComparison.MissingAssemblyAllocator;

                CallStackItem asmModel;
                if (!methodTypeDict.TryGetValue(asmKeyValue, out asmModel))
                {
                    string asmName = DataUtils.GetItemName(asm);
                    asmModel = new CallStackItem(CallStackItemAllocatorType.Assembly, asmName, asm);
                    methodTypeDict[asmKeyValue] = asmModel;
                    incl.Add(asmModel);
                    asmModel.AddAllocatorInfo(allocators[asmKeyValue]);
                }

                // A fresh NamespaceAllocator is built on each call. The lookup finds an earlier
                // item only if NamespaceAllocator equality compares its assembly and name rather
                // than its reference.
                NamespaceAllocator namespaceAllocator = new NamespaceAllocator(asm, namespaceName);

                CallStackItem namespaceModel;
                if (!methodTypeDict.TryGetValue(namespaceAllocator, out namespaceModel))
                {
                    namespaceModel = new CallStackItem(CallStackItemAllocatorType.Namespace, namespaceName, namespaceAllocator);
                    methodTypeDict[namespaceAllocator] = namespaceModel;
                    asmModel.AddChild(namespaceModel);
                    namespaceModel.AddAllocatorInfo(allocators[namespaceAllocator]);
                }


                object typeKeyValue = type != null ? (object)type : ProfilerComparison.MissingTypeAllocator;
                CallStackItem typeModel;
                if (!methodTypeDict.TryGetValue(typeKeyValue, out typeModel))
                {
                    typeModel = new CallStackItem(CallStackItemAllocatorType.Type, fullName, name, type);
                    methodTypeDict[typeKeyValue] = typeModel;
                    namespaceModel.AddChild(typeModel);
                    typeModel.AddAllocatorInfo(allocators[typeKeyValue]);
                }

                // Managed methods resolve to the type item; no method-level item is created here.
                return typeModel;
            }
            else
            {
                // Any element that is not a ManagedMethod is grouped by module. A null module, or
                // one that is not an UnmanagedModule, maps to MissingModuleAllocator. For a
                // missing module the short module name is used for both texts.
                UnmanagedModule module = methodElement.Module as UnmanagedModule;
                object asmKeyValue = module != null ? (object)module : ProfilerComparison.MissingModuleAllocator;

                CallStackItem asmModel;
                if (!methodTypeDict.TryGetValue(asmKeyValue, out asmModel))
                {
                    string moduleName = DataUtils.GetModuleName(module);
                    string fullyQualifiedName = module != null ? module.FullyQualifiedName : moduleName;
                    asmModel = new CallStackItem(CallStackItemAllocatorType.Module, fullyQualifiedName, moduleName, module);
                    methodTypeDict[asmKeyValue] = asmModel;
                    incl.Add(asmModel);
                    ComparedAllocator asmAllocator = allocators[asmKeyValue];
                    asmModel.AddAllocatorInfo(asmAllocator);
                }

                return asmModel;
            }
        }

        /// <summary>
        /// Cancels and clears both pending operations. Null fields are skipped, so repeated calls
        /// are harmless.
        /// </summary>
        private void CancelPendingOperations()
        {
            if (callStacksOp != null)
            {
                callStacksOp.Cancel();
                callStacksOp = null;
            }
            if (methodsOp != null)
            {
                methodsOp.Cancel();
                methodsOp = null;
            }
        }

        #region ICallStacksAndMethodsPresenter Members

        public CallStacksAndMethodsViewSettings ComparisonSnapshot
        {
            get { return viewSettings; }
        }

        /// <summary>
        /// Without resource tracking, managed allocations are always included and native
        /// allocations are never included, whatever viewSettings holds.
        /// </summary>
        internal bool IncludesManagedAllocations
        {
            get
            {
                if (TrackResources)
                {
                    return viewSettings.IncludeManagedAllocations;
                }
                else
                {
                    return true;
                }
            }
        }

        internal bool IncludesNativeAllocations
        {
            get
            {
                if (TrackResources)
                {
                    return viewSettings.IncludeNativeAllocations;
                } else
                {
                    return false;
                }
            }
        }

        public DisplayKind Changed
        {
            get
            {
                return displayKindSelector.DisplayKind;
            }
            set
            {
                displayKindSelector.DisplayKind = value;
            }
        }
        #endregion

        /// <summary>
        /// Handles only the two detail commands and leaves any other command unhandled.
        /// ShowCallStackDetails is enabled only when a call-stack record is selected. It reads
        /// "Show details" for a type call stack and "Show instance details" otherwise.
        /// </summary>
        void EnableRefreshUICommand(object sender, UpdateUICommandEventArgs args)
        {
            if (args.Command == ItemCommands.ShowCallStackDetails)
            {
                args.Handled = true;
                args.CommandUpdater.Text = "Show details";

                ComparedInstanceSetCallStack selectedCallStack = callStackViewControl.SelectedCallStackRecord;
                if (selectedCallStack != null)
                {
                    if (selectedCallStack is ComparedTypeCallStack)
                    {
                        args.CommandUpdater.Text = "Show details";
                    } else
                    {
                        args.CommandUpdater.Text = "Show instance details";
                    }

                    args.CommandUpdater.enable();
                }
            }
            else if (args.Command == ItemCommands.ShowPerspectiveDetails)
            {
                args.Handled = true;
                ComparedInstanceSetCallStack selectedCallStack = callStackViewControl.SelectedCallStackRecord;
                // ShowPerspectiveDetails is enabled only for type or resource call stacks. With
                // any other selection, or none, only the text is set, reflecting whether resources
                // are tracked.
                if (selectedCallStack is ComparedTypeCallStack)
                {
                    args.CommandUpdater.enable();
                    args.CommandUpdater.Text = "Show Type details";
                }
                else if (selectedCallStack is ComparedResourceCallStack)
                {
                    args.CommandUpdater.enable();
                    args.CommandUpdater.Text = "Show Resource details";
                }
                else
                {
                    if (TrackResources)
                    {
                        args.CommandUpdater.Text = "Show Type/Resource details";
                    }
                    else
                    {
                        args.CommandUpdater.Text = "Show Type details";
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the view only; included frames and the allocator list are not recomputed.
        /// </summary>
        private void IncludeNativeAllocationsPropertyChanged(object sender, EventArgs e)
        {
            RefreshViewSync();
        }
    }
}
