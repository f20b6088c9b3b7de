/*
 * Lists TypeRootPath entries supplied from outside and turns the root path selected in the view
 * into an IgnoreRootPath. SetRootPathAnalysis stores the list and triggers a retrieve, which hands
 * that stored list back synchronously; Reset clears it. The root path view is set to type display
 * mode, and its selection changes are forwarded as SelectedRootPathChanged. ReverseReferences
 * decides how GetIgnoreRootPath writes type names and is passed to the IgnoreRoot it builds.
 */
using System;
using System.Drawing.Design;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils.Drawing;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Draggers;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Handler;
using DevExpress.Utils.Frames;
using GaltaVan.Rpc;
using GaltaVan.Presenters;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.ComponentModel;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Threading;

namespace GaltaVan.NetMemProfiler
{
    internal sealed class RootPathBrowser : GaltaVan.NetMemProfiler.Presenters.ProfilerBrowser<TypeRootPath>
    {
        readonly IRootPathView<ManagedType> rootPathView;

        public event EventHandler SelectedRootPathChanged;

        /// <summary>
        /// No progress view is passed to the base. The selection handler is attached here and
        /// removed in Dispose.
        /// </summary>
        public RootPathBrowser(HeapObserverPresenter mainPresenter, IReachabilityBrowserView<ManagedType> browserView)
            : base(mainPresenter, browserView, null)
        {
            this.rootPathView = browserView.RootPathView;
            this.rootPathView.DisplayMode = RootPathDisplayMode.Types;

            this.rootPathView.SelectedRootPathViewModelChanged += new EventHandler(rootPathView_SelectedRootPathViewModelChanged);
        }


        bool reverseReferences;

        internal bool ReverseReferences
        {
            get { return reverseReferences; }
            set { reverseReferences = value; }
        }

        /// <summary>
        /// Re-raises the view's event with this browser as sender and empty arguments.
        /// </summary>
        void rootPathView_SelectedRootPathViewModelChanged(object sender, EventArgs e)
        {
            if (SelectedRootPathChanged != null)
                SelectedRootPathChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Generates a ignore root path representing the root path selected in the root path view.
        /// </summary>
        internal IgnoreRootPath GetIgnoreRootPath()
        {
            // Returns null when no entry is selected or the view shows no items.
            if (SelectedEntry != null)
            {
                var items = rootPathView.GetRootPathItems();
                if (items.Length > 0)
                {
                    IgnoreRoot ignoreRoot;
                    int entriesCnt;
                    // A trailing RootField item becomes the IgnoreRoot and is left out of the
                    // entries; otherwise every item becomes an entry and the root is null.
                    var lastItem = items[items.Length - 1];
                    if (lastItem.ItemType == RootPathSourceType.RootField)
                    {
                        ignoreRoot = new IgnoreRoot(lastItem.RootReferer, reverseReferences );
                        entriesCnt = items.Length - 1;
                    }
                    else
                    {
                        ignoreRoot = null;
                        entriesCnt = items.Length;
                    }

                    var entries = new IgnoreRootPathEntry[entriesCnt];
                    // Entries are filled in reverse item order: items [A, B, C, RootField] give an
                    // IgnoreRoot from the RootField item and entries [C, B, A].
                    for (int i = 0; i < entriesCnt; i++)
                    {
                        var origItem = items[entriesCnt - i-1];
                        var managedType = origItem.Entry.Value;
                        var fields = origItem.Entry.ReferenceFields;

                        // Reverse references use the shorter name. Otherwise the name also carries
                        // generic argument namespaces and the assembly names of the type and its
                        // generic arguments.
                        string typeName = managedType.ToString(SyntaxLanguage.Raw,
                            reverseReferences
                            ? TypeNameOptions.Namespace | TypeNameOptions.DeclaringTypes | TypeNameOptions.GenericArguments | TypeNameOptions.ArrayRanks
                            : TypeNameOptions.Namespace | TypeNameOptions.DeclaringTypes | TypeNameOptions.GenericArguments | TypeNameOptions.ArrayRanks
                                | TypeNameOptions.GenericArgumentNamespaces | TypeNameOptions.AssemblyName | TypeNameOptions.GenericArgumentAssemblyNames);

                        // One raw full name per reference field, in the field collection's order.
                        string[] fieldNames = new string[fields.Count];
                        int fieldCnt = 0;

                        foreach (var field in fields)
                        {
                            fieldNames[fieldCnt++] = field.GetFullName(SyntaxLanguage.Raw);
                        }
                        entries[i] = new IgnoreRootPathEntry(typeName, fieldNames);
                    }

                    return new IgnoreRootPath(entries, ignoreRoot);
                }
            }
            return null;
        }

        IList<TypeRootPath> rootPathAnalysis;


        /// <summary>
        /// Retrieves at once, and the stored list is exactly what RetrieveEntries returns.
        /// </summary>
        public void SetRootPathAnalysis(IList<TypeRootPath> rootPathAnalysis)
        {
            this.rootPathAnalysis = rootPathAnalysis;
            RetrieveAndUpdateEntries();
        }

        /// <summary>
        /// After the base reset the list is dropped, so a later retrieve returns null until a new
        /// analysis is set.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            rootPathAnalysis = null;
        }

        /// <summary>
        /// Retrieval only returns the stored list, so it is not run asynchronously.
        /// </summary>
        protected override bool UseAsyncRetrieve
        {
            get { return false; }
        }

        protected override IList<TypeRootPath> RetrieveEntries()
        {
            return this.rootPathAnalysis;
        }


        public override void Dispose()
        {
            base.Dispose();
            rootPathView.SelectedRootPathViewModelChanged -= new EventHandler(rootPathView_SelectedRootPathViewModelChanged);
        }
    }
}
