/*
 * Shows, as a tree with name, value and type columns, either the fields of one captured object
 * instance or the static fields of a managed type in a profiler comparison. The view-option
 * setters rebuild through ApplyChanges, which clears the tree and refills the top level from
 * TypeInstance or the managed type; both are read through Comparison, whose setter does not
 * rebuild, so it must be assigned first. Object-valued fields are added collapsed with a
 * PopulatedNodeData tag and filled in by treeList_BeforeExpand on first expansion, while struct
 * fields are expanded at once from their retrieved sub-fields. In the Comparison part, fields are
 * grouped under nested "base" rows by declaring type; other parts list them flat. Long names kept
 * in each tag appear as tooltips when they differ from the cell text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.ComponentModel;

using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Data;

using GaltaVan.Collections;
using GaltaVan.Diagnostics;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;

using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Runtime;

using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Controls
{
    internal sealed class FieldsTreeBuilder: VirtualTreeList, IFieldsTreeBuilder
    {
        /// <summary>
        /// Image index given to static-member group rows built in PopulateStaticValues.
        /// </summary>
        internal const int ImageIndex_GCHandlePseudo = 13;

        /// <summary>
        /// Name-column text of rows that stand for a base-type level.
        /// </summary>
        private const string baseFieldText = "base";

        /// <summary>
        /// Receives the warning raised when a runtime type is not derived from the declared field
        /// type.
        /// </summary>
        private static ILogger logger = LoggerManager.GetLogger("GaltaVan.NetMemProfiler.Controls.FieldsTreeBuilder");
        
        /// <summary>
        /// Index 0 marks the no-instance-data message row; index 1 marks base rows and actual-type
        /// wrapper rows.
        /// </summary>
        private const int ImageIndex_Comparison = 0;
        private const int ImageIndex_Comparison_Part = 1;
        private const int ImageIndex_Instance = 2;
        private const int ImageIndex_Static = 3;
        
        /// <summary>
        /// Source of every data lookup; ApplyChanges shows nothing while this is null.
        /// </summary>
        private ProfilerComparison profilerComparison;
        
        /// <summary>
        /// Root object shown; when set it wins over rootManagedType in ApplyChanges, and the
        /// TypeInstance setter derives rootType and rootManagedType from it.
        /// </summary>
        private TypeInstance typeInstance;
        private RuntimeType rootType;
        private ManagedType rootManagedType;
        private bool showCorlibMetadataHandles;
        /// <summary>
        /// Only the Comparison part adds nested base rows, filters fields by declaring type and
        /// sorts retrieved fields; any other part lists fields flat and unsorted.
        /// </summary>
        private ProfilerComparer.MemoryResult comparisonPart = ProfilerComparer.MemoryResult.Comparison;
        /// <summary>
        /// Drawn in the empty area when the tree has no rows; null or empty leaves default
        /// painting.
        /// </summary>
        private string emptyText;
        private bool allowSorting;
        /// <summary>
        /// Formats every type name and primitive value shown in the tree.
        /// </summary>
        private NameProvider nameProvider = new NameProvider(SyntaxLanguage.CSharp, true);
        /// <summary>
        /// When false, GC-handle pseudo types appear as the native int primitive in type columns
        /// (see FormatTypeText).
        /// </summary>
        private bool showGCHandlePseudoTypes = true;
        /// <summary>
        /// Controls both the pseudo-field rows added by AddForLoopInstance and the extra base-row
        /// check in PopulateInstanceFieldsInternal.
        /// </summary>
        private bool showForLoopFields = true;

        private static readonly object objectRootTag = new object();

        /// <summary>
        /// Wires lazy expansion and empty-area painting, then runs ApplyChanges once; with no
        /// instance or type set yet, that only clears the nodes.
        /// </summary>
        public FieldsTreeBuilder()
        {
            this.BeforeExpand += new BeforeExpandEventHandler(treeList_BeforeExpand);
            this.CustomDrawEmptyArea += new CustomDrawEmptyAreaEventHandler(treeList_CustomDrawEmptyArea);
            this.ApplyChanges(false);
        }

        /// <summary>
        /// Paints EmptyText centred in the ControlDark colour, only when there are no rows; setting
        /// Handled suppresses the grid's own painting of the area.
        /// </summary>
        private void treeList_CustomDrawEmptyArea(object sender, CustomDrawEmptyAreaEventArgs e)
        {
            if(this.RowCount != 0 || String.IsNullOrEmpty(this.emptyText))
                return;
            StringFormat sf = new StringFormat();
            sf.Alignment = sf.LineAlignment = StringAlignment.Center;
            e.Cache.FillRectangle(e.Appearance.BackColor, e.Bounds);
            e.Graphics.DrawString(emptyText, e.Appearance.Font, SystemBrushes.ControlDark, new RectangleF(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height), sf);
            e.Handled = true;
        }

        /// <summary>
        /// After the base class handles a UI command, the tree is rebuilt from scratch with
        /// canAppend false, so no prior node state is carried over.
        /// </summary>
        internal override void CommandSite_UICommandExecuted(UICommand command, UICommandEventArgs e)
        {
            base.CommandSite_UICommandExecuted(command, e);
            this.ApplyChanges(false);
        }

        /// <summary>
        /// Hooks tooltip lookup when the handle is created, only if a controller is assigned by
        /// then; Dispose unhooks it.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if(this.ToolTipController != null)
                this.ToolTipController.GetActiveObjectInfo += new DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventHandler(toolTipController_GetActiveObjectInfo);
        }

        #region IFieldsTreeBuilder Members
        /// <summary>
        /// A selection change rebuilds with canAppend true, so state captured by GetUpdateForget is
        /// passed on to UnboundResetNodes.
        /// </summary>
        protected internal override void OnSelectionChanged()
        {
            this.ApplyChanges(true);
        }

        [DefaultValue("")]
        public string EmptyText
        {
            get { return emptyText ?? String.Empty; }
            set { emptyText = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public ProfilerComparison Comparison
        {
            get { return this.profilerComparison; }
            set { this.profilerComparison = value; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TypeInstance TypeInstance
        {
            get { return this.typeInstance; }
            // The (object) cast makes this a reference comparison, so reassigning the same
            // instance does nothing. Prior node state is reused only when both old and new
            // instances exist and the new one has the old root's runtime type: switching between
            // two instances of one class keeps it, switching to null or to another class rebuilds
            // with canAppend false.
            set
            {
                if((object)typeInstance != value)
                {
                    bool canAppend = false;
                    if(value != null && typeInstance != null && value.RuntimeType == rootType)
                    {
                        canAppend = true;
                    }

                    this.typeInstance = value;
                    // rootType and rootManagedType follow the new instance and become null with
                    // it, so clearing the instance also stops the managed-type branch of
                    // ApplyChanges.
                    this.rootType = typeInstance != null ? typeInstance.RuntimeType : null;
                    this.rootManagedType = rootType != null ? rootType.ManagedType : null;

                    ApplyChanges(canAppend);
                }
            }
        }

        GaltaVan.Metadata.Managed.ManagedType IFieldsTreeBuilder.ManagedType
        {
            get { return rootManagedType; }
            // Switching to the static view clears the instance and rootType, so ApplyChanges takes
            // its managed-type branch; rootType stays null in that view.
            set
            {
                if(rootManagedType != value)
                {
                    this.rootType = null;
                    this.typeInstance = null;

                    this.rootManagedType = value;

                    ApplyChanges(false);
                }
            }
        }

        NameProvider IFieldsTreeBuilder.NameProvider
        {
            get { return nameProvider; }
            // Rebuilds with canAppend true, as do ShowCorlibMetadataHandles, ShowForLoopFields and
            // a selection change; ComparisonPart and ShowGCHandlePseudoTypes rebuild with
            // canAppend false.
            set
            {
                if(nameProvider != value)
                {
                    this.nameProvider = value;
                    ApplyChanges(true);
                }
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TypeInstance FocusedTypeInstance
        {
            // Defined only for a single-node selection; an empty or multiple selection yields
            // null, as does a node without an instance such as a base, group or primitive row.
            get
            {
                if(Selection.Count == 1)
                {
                    TreeListNode focus = Selection[0];
                    TypeInstance typeInstance = GetTypeInstanceForNode(focus);
                    return typeInstance;
                }
                return null;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowCorlibMetadataHandles
        {
            get { return this.showCorlibMetadataHandles; }
            set
            {
                // Affects the value and instance texts produced through nameProvider and
                // GenumHelper.
                if(showCorlibMetadataHandles != value)
                {
                    this.showCorlibMetadataHandles = value;
                    ApplyChanges(true);
                }
            }
        }

        /// <summary>
        /// Gets or sets the comparison part.
        /// </summary>
        /// <value>The comparison part.</value>
        public ProfilerComparer.MemoryResult ComparisonPart
        {
            get { return this.comparisonPart; }
            set
            {
                // Rebuilds with canAppend false, discarding prior node state, since base rows and
                // filtering depend on the part.
                if(this.comparisonPart != value)
                {
                    this.comparisonPart = value;
                    ApplyChanges(false);
                }
            }
        }

        public bool ShowForLoopFields
        {
            get { return this.showForLoopFields; }
            set
            {
                if(showForLoopFields != value)
                {
                    showForLoopFields = value;
                    ApplyChanges(true);
                }
            }
        }

        public bool ShowGCHandlePseudoTypes
        {
            get { return this.showGCHandlePseudoTypes; }
            set
            {
                // Changes only type-column text, but still rebuilds with canAppend false.
                if(showGCHandlePseudoTypes != value)
                {
                    showGCHandlePseudoTypes = value;
                    ApplyChanges(false);
                }
            }
        }

        public bool AllowSorting
        {
            get { return this.allowSorting; }
            // Applies the flag to each current column and, when sorting is turned off, also clears
            // each column's sort order; columns added afterwards are not touched.
            set
            {
                if(allowSorting != value)
                {
                    this.allowSorting = value;
                    this.allowSorting = value;
                    foreach(TreeListColumn col in Columns)
                    {
                        col.OptionsColumn.AllowSort = allowSorting;
                        if(!allowSorting)
                        {
                            col.SortOrder = System.Windows.Forms.SortOrder.None;
                        }
                    }
                }
            }
        }

        UICommandBindingCollection IFieldsTreeBuilder.CommandBindings
        {
            // Bindings are looked up for this control in UICommandManager each time, not stored
            // here.
            get { return UICommandManager.GetCommandBindings(this); }
        }

        #endregion

        /// <summary>
        /// Reads the instance from the node's PopulatedNodeData tag; group rows have no such tag,
        /// and base rows and non-object fields carry a null instance, so all of these yield null.
        /// </summary>
        public TypeInstance GetTypeInstanceForNode(TreeListNode node)
        {
            PopulatedNodeData nodeData = node.Tag as PopulatedNodeData;
            if(nodeData != null)
                return nodeData.TypeInstance;
            return null;
        }

        /// <summary>
        /// Rebuilds the whole tree inside one unbound load. For a managed type, each runtime type
        /// the primary session has for it contributes its static groups, and the top-level nodes
        /// are expanded only on a fresh build. With canAppend, the state taken by GetUpdateForget
        /// before clearing is handed to UnboundResetNodes in the finally block, before
        /// EndUnboundLoad, even when population throws.
        /// </summary>
        private void ApplyChanges(bool canAppend)
        {
            var nodeDataForget = canAppend ? GetUpdateForget() : null;

            BeginUnboundLoad();
            try
            {
                Nodes.Clear();
                if(this.typeInstance != null && this.profilerComparison != null)
                {
                    PopulateInstanceFields(null, this.typeInstance, null);
                }
                else if(this.rootManagedType != null && this.profilerComparison != null)
                {
                    // One managed type can map to several runtime types in the session, and each
                    // adds its own group rows.
                    RuntimeType[] rts = this.profilerComparison.PrimarySession.GetRuntimeTypes(rootManagedType);
                    foreach(RuntimeType rt in rts)
                        PopulateStaticValues(null, rt, false);

                    if(!canAppend)
                    {
                        foreach(TreeListNode node in Nodes)
                            node.Expanded = true;
                    }
                }
            }
            finally
            {
                if(canAppend)
                    UnboundResetNodes(nodeDataForget);

                EndUnboundLoad();
            }
        }

        /// <summary>
        /// Finalize is always set, the instance id is shown as the caller asks, and the
        /// ShowCorlibMetadataHandles flag is passed as InstanceNumber.
        /// </summary>
        private void GetTypeInstanceText(TypeInstance instance, bool showInstanceId, out string key, out string longKey)
        {
            GenumHelper.GetTypeInstanceText(profilerComparison, nameProvider, instance, new GetTextOptions { ShowInstanceId = showInstanceId, Finalize = true, InstanceNumber = showCorlibMetadataHandles }, out key, out longKey);
        }

        /// <summary>
        /// Fills parent, or the top level when null, with an object's fields; a null instance adds
        /// nothing. actualType is the declared-type hint from the field the object came from and is
        /// kept only when the runtime type is assignable to it: a base-class hint for a derived
        /// instance stays, an unrelated hint is replaced by the runtime type.
        /// </summary>
        private void PopulateInstanceFields(TreeListNode parent, TypeInstance instance, RuntimeType actualType)
        {
            if(instance != null)
            {
                String key, longKey;

                GetTypeInstanceText(instance, true, out key, out longKey);

                RuntimeType rt = instance.RuntimeType;
                if(actualType == null || !actualType.IsAssignableFrom(rt))
                    actualType = rt;


                if(instance.HasInstanceData)
                {
                    InstanceDataRetriever iri = new InstanceDataRetriever(profilerComparison);
                    // Retrieved fields are sorted only in the Comparison part and never for
                    // arrays, so array elements keep their retrieved order.
                    bool filterStatic = !rt.IsArray && ComparisonPart == ProfilerComparer.MemoryResult.Comparison;
                    RetrievedFieldData[] loopTypeFields = Nodify(iri.RetrieveFields(instance.InstanceId), filterStatic);
                    // Passing true lets the callee replace an object or interface hint and add the
                    // actual-type wrapper row.
                    PopulateInstanceFieldsInternal(instance, parent, rt, loopTypeFields, actualType, true);
                }
                else
                {
                    // Tells a type that has instance fields but no captured data apart from a type
                    // with no instance fields at all.
                    string msg = instance.RuntimeType.HasFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                        ? "(No instance data collected)"
                        : "(No instance data available)";
                    TreeListNode child = AppendNode(new object[] { msg, "", "" }, parent);
                    child.ImageIndex = ImageIndex_Comparison;
                }
            }
        }

        /// <summary>
        /// Adds one group row per AppDomainThreadId key returned for rt's static fields, labelled
        /// from the app domain and thread the primary session finds: a key with both gives "Thread
        /// static members (Domain:Thread)", one with neither gives "Static members". declaredOnly
        /// limits the lookup to statics declared on rt itself.
        /// </summary>
        private void PopulateStaticValues(TreeListNode parent, RuntimeType rt, bool declaredOnly)
        {
            BindingFlags bindingFlags = BindingFlags.Static;
            if(declaredOnly)
                bindingFlags |= BindingFlags.DeclaredOnly;

            IDictionary<AppDomainThreadId, IList<RetrievedFieldData>> staticValues =
                this.profilerComparison.GetStaticFieldValues(rt, bindingFlags);

            ProfilerSession primarySession = this.profilerComparison.PrimarySession;
            // Unlike instance fields, static values are sorted in the Comparison part even for
            // array types.
            bool filterStatic = this.ComparisonPart == ProfilerComparer.MemoryResult.Comparison;

            foreach(KeyValuePair<AppDomainThreadId, IList<RetrievedFieldData>> pair in staticValues)
            {
                ManagedAppDomain appDomain = primarySession.GetAppDomain(pair.Key);
                ManagedThread thread = primarySession.GetManagedThread(pair.Key);

                string text;
                if(appDomain != null)
                {
                    if(thread != null)
                        text = String.Format(CultureInfo.InvariantCulture, "Thread static members ({0}:{1})",
                            appDomain.Name, GetThreadDisplayText(thread));
                    else
                        text = String.Format(CultureInfo.InvariantCulture, "Static members ({0})",
                            appDomain.Name);
                }
                else
                {
                    if(thread != null)
                        text = String.Format(CultureInfo.InvariantCulture, "Thread static members ({0})",
                            GetThreadDisplayText(thread));
                    else
                        text = String.Format(CultureInfo.InvariantCulture, "Static members");
                }
                TreeListNode child = AppendNode(new object[] { text, "", "" }, parent);
                // Group rows carry no tag, so they have no tooltip, no lazy expansion and no
                // focused instance.
                child.ImageIndex = ImageIndex_GCHandlePseudo;
                child.SelectImageIndex = ImageIndex_GCHandlePseudo;
                RetrievedFieldData[] filteredValues = Nodify(pair.Value, filterStatic);
                PopulateInstanceFields(child, rt, rt, filteredValues, declaredOnly);
            }
        }

        /// <summary>
        /// Prefers the managed thread name; an unnamed thread shows its OS thread id, formatted
        /// with the invariant culture.
        /// </summary>
        private static string GetThreadDisplayText(ManagedThread thread)
        {
            if(!String.IsNullOrEmpty(thread.Name))
                return thread.Name;
            return thread.OsThreadId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Lays out a list of static values under node. In the Comparison part, unless
        /// declaredOnly, it first nests a "base" row per base type, recursing until BaseType is
        /// null; every level receives the same full list and AddSubFields keeps only fields
        /// declared at that level. For a type C whose chain is B then object, this gives base{B}
        /// holding base{object}, each level's own fields after its nested base row. Outside
        /// Comparison, declaringType is passed as null and every field is listed.
        /// </summary>
        private void PopulateInstanceFields(TreeListNode node, RuntimeType rt, RuntimeType declaringType,
            IList<RetrievedFieldData> fields, bool declaredOnly)
        {
            if(this.ComparisonPart == ProfilerComparer.MemoryResult.Comparison && !declaredOnly)
            {
                // Add base class
                if(declaringType.BaseType != null)
                {
                    FieldRow fr = CreateFieldRowForType(declaringType.BaseType, rt);

                    TreeListNode baseNode = AppendNode(fr.Text, node);
                    baseNode.ImageIndex = ImageIndex_Comparison_Part;
                    baseNode.SelectImageIndex = ImageIndex_Comparison_Part;
                    baseNode.Tag = new PopulatedNodeData(null, null, fr.AdditionalText);

                    PopulateInstanceFields(baseNode, rt, declaringType.BaseType, fields, declaredOnly);
                }
            }

            foreach(RetrievedFieldData subFieldData in fields)
            {
                AddSubFields(node, this.ComparisonPart == ProfilerComparer.MemoryResult.Comparison ? declaringType : null, subFieldData);
            }
        }
        

        /// <summary>
        /// Copies the fields into a new array, so sorting never reorders the caller's list; null
        /// yields ArrayUtilities' empty array. When sorting, FieldDataComparer's order applies:
        /// pseudo fields first, then by name.
        /// </summary>
        private static RetrievedFieldData[] Nodify(IList<RetrievedFieldData> fields, bool sortPseudoAtEnd)
        {
            if(fields == null)
                return ArrayUtilities<RetrievedFieldData>.Empty;

            RetrievedFieldData[] result = new RetrievedFieldData[fields.Count];
            fields.CopyTo(result, 0);
            if(sortPseudoAtEnd)
                Array.Sort(result, new FieldDataComparer());

            return result;
        }

        /// <summary>
        /// Type identity check used for wrapper rows and for the braces in type text, relying on
        /// RuntimeType's == operator.
        /// </summary>
        private static bool AreRuntimeTypesSame(RuntimeType expected, RuntimeType other)
        {
            if(expected == other)
                return true;

            return false;
        }

        /// <summary>
        /// True when the first argument is a subclass of the second; callers pass the runtime type
        /// first and the declared hint second.
        /// </summary>
        private static bool IsRuntimeTypeDerivedType(RuntimeType expected, RuntimeType possibleDerivative)
        {
            return expected.IsSubClassOf(possibleDerivative);
        }

        /// <summary>
        /// Adds an object's or struct's fields under parent, where rt is the concrete type and
        /// actualType the level shown, defaulting to rt. In the Comparison part, for a non-array
        /// with an instance, it may first add a wrapper row for the real type or a "base" row that
        /// recurses with actualType moved to the base type. Then come the fields declared at
        /// actualType, the instance's pseudo-field rows and actualType's static groups.
        /// nullIfDecayedArray is true only on the first call for an instance.
        /// </summary>
        private void PopulateInstanceFieldsInternal(TypeInstance typeInstance, TreeListNode parent, RuntimeType rt,
            RetrievedFieldData[] fields, RuntimeType actualType, bool nullIfDecayedArray)
        {
            if(actualType == null)
                actualType = rt;

            if(nullIfDecayedArray)
            {
                // An object-typed or interface hint is replaced by rt, which also skips the
                // wrapper row below: a field declared as object holding an X shows X's fields
                // directly.
                if(actualType.CorElementType == CorElementType.Object || actualType.IsInterface)
                    actualType = rt;
            }

            if(!rt.IsArray && this.ComparisonPart == ProfilerComparer.MemoryResult.Comparison)
            {

                // When the hint is a base class of rt, one wrapper row named after the instance's
                // managed type is added, and layout re-enters under it with actualType set to rt
                // and the flag cleared, so the wrapper appears once.
                if(typeInstance != null && !AreRuntimeTypesSame(actualType, rt))
                {
                    if(nullIfDecayedArray)
                    {
                        if(IsRuntimeTypeDerivedType(rt, actualType))
                        {
                            FieldRow fr = CreateFieldRowForInstance(typeInstance);

                            TreeListNode baseNode = AppendNode(fr.Text, parent);
                            baseNode.ImageIndex = ImageIndex_Comparison_Part;
                            baseNode.SelectImageIndex = ImageIndex_Comparison_Part;
                            baseNode.Tag = new PopulatedNodeData(null, null, fr.AdditionalText);

                            PopulateInstanceFieldsInternal(typeInstance, baseNode, rt, fields, rt, false);
                            return;
                        }
                        else
                        {
                            // The warning is logged and layout continues at the hint's level
                            // unchanged.
                            logger.Warn(String.Format("The actual type ({0}) is not derived from the field type ({1})", rt.ToString(), actualType.ToString()));
                        }
                    }
                }

                // A base row is added only when the base type has instance or static fields or,
                // with ShowForLoopFields, when CheckForLoopBaseHasFields finds a forward reference
                // through a field declared at or above it; the recursion repeats this up the
                // chain.
                if(typeInstance != null && actualType.BaseType != null)
                {
                    bool hasFields = actualType.BaseType.HasFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    if(!hasFields && this.showForLoopFields)
                    {
                        hasFields = CheckForLoopBaseHasFields(typeInstance, actualType.BaseType);
                    }
                    if(hasFields)
                    {
                        FieldRow fr = CreateBaseFieldRow(actualType.BaseType, typeInstance);

                        TreeListNode baseNode = AppendNode(fr.Text, parent);
                        baseNode.ImageIndex = ImageIndex_Comparison_Part;
                        baseNode.SelectImageIndex = ImageIndex_Comparison_Part;
                        baseNode.Tag = new PopulatedNodeData(null, null, fr.AdditionalText);
                        PopulateInstanceFieldsInternal(typeInstance, baseNode, rt, fields, actualType.BaseType, false);
                    }
                }
            }

            // In the Comparison part AddSubFields keeps only fields declared at actualType, so
            // each base row shows just its own fields.
            foreach(RetrievedFieldData subFieldData in fields)
            {
                AddSubFields(parent, actualType, subFieldData);
            }

            if(typeInstance != null)
            {
                if(showForLoopFields)
                {
                    // Pseudo fields come from the instance's reference list, not from the
                    // retrieved field data; AddForLoopInstance applies the same declaring-type
                    // rule.
                    foreach(TypeInstanceAndField instanceAndField in typeInstance.GetReferencesAndFields(ReferencesOption.PseudoFields))
                    {
                        if(instanceAndField.Field != null && instanceAndField.Field.Field.IsPseudoField)
                        {
                            AddForLoopInstance(parent, actualType, instanceAndField);
                        }
                    }
                }
            }

            // In the Comparison part only statics declared at actualType are listed, so each base
            // row shows its own; other parts list inherited statics too.
            PopulateStaticValues(parent, actualType, this.ComparisonPart == ProfilerComparer.MemoryResult.Comparison);
        }

        /// <summary>
        /// True if any ForwardFor reference of the instance goes through a field whose declaring
        /// type is rt or a type rt is assignable to.
        /// </summary>
        private bool CheckForLoopBaseHasFields(TypeInstance typeInstance, RuntimeType rt)
        {
            foreach(TypeInstanceAndField instance in typeInstance.GetReferencesAndFields(ReferencesOption.ForwardFor))
            {
                RuntimeType declType = instance.Field.Field.DeclaringType;
                if(declType != null && declType.IsAssignableFrom(rt))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds a row for a pseudo-field reference, resolving the target instance by id; a null
        /// level type falls back to the target's runtime type. In the Comparison part the row is
        /// kept only when the field's declaring type equals the level type, or, for a field with no
        /// declaring type, when the level is the tree's root type; every other part keeps it. The
        /// row is left collapsed for BeforeExpand to fill.
        /// </summary>
        private void AddForLoopInstance(TreeListNode parent, RuntimeType rootType, TypeInstanceAndField instanceAndField)
        {
            TypeInstance valueInstance = this.profilerComparison.GetTypeInstance(instanceAndField.ToInstanceId);
            if(rootType == null)
                rootType = valueInstance.RuntimeType;
            TypeField field = instanceAndField.Field.Field;

            bool declaredOnly;
            if(ComparisonPart == ProfilerComparer.MemoryResult.Comparison)
            {
                if(field.DeclaringType != null)
                    declaredOnly = field.DeclaringType == rootType;
                else
                    declaredOnly = rootType == this.rootType;
            }
            else
            {
                declaredOnly = true;
            }

            if(declaredOnly)
            {
                RuntimeType fieldType = field.FieldType;

                string key, longKey;
                RuntimeType actualType = fieldType;

                bool hasChildren = false;

                actualType = valueInstance.RuntimeType;

                GetTypeInstanceText(valueInstance, true, out key, out longKey);

                // Reads as (has instance fields and is not a string) or is an array: objects with
                // fields other than strings get an expand arrow, and so does every array.
                if(valueInstance.RuntimeType.HasFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) &&
                    valueInstance.RuntimeType.CorElementType != CorElementType.String || valueInstance.RuntimeType.IsArray)
                {
                    hasChildren = true;
                }

                string fieldTypeText, longFieldTypeText;
                FormatTypeText(fieldType, actualType, out fieldTypeText, out longFieldTypeText);

                TreeListNode childNode = AppendNode(new object[] { field.Name, key, fieldTypeText }, parent);
                int imageIndex = InstanceImageTypes.GetImageIndex(field);
                childNode.ImageIndex = imageIndex;
                childNode.SelectImageIndex = imageIndex;
                // The tag keeps the declared field type so expansion can pass it on as the hint;
                // the name column has no tooltip.
                childNode.Tag = new PopulatedNodeData(valueInstance, fieldType, new string[] { null, longKey, longFieldTypeText });
                childNode.HasChildren = hasChildren;
            }
        }

        /// <summary>
        /// Adds one field row under node, with value text chosen by kind: an object reference shows
        /// the instance text and expands lazily, a struct shows an enum name or a text built from
        /// its sub-fields, and any other element type shows the formatted primitive. A null
        /// declaringType turns off the filter; otherwise, in the Comparison part, a field is kept
        /// only when declared at declaringType, or, with no declaring type, when declaringType is
        /// the root type.
        /// </summary>
        private void AddSubFields(TreeListNode node, RuntimeType declaringType, RetrievedFieldData subFieldData)
        {
            TypeField field = subFieldData.Field;

            bool declaredOnly;
            if(this.ComparisonPart == ProfilerComparer.MemoryResult.Comparison)
            {
                if(field.DeclaringType != null)
                    declaredOnly = declaringType == null || field.DeclaringType == declaringType;
                else
                    declaredOnly = declaringType == null || declaringType == rootType;
            }
            else
            {
                declaredOnly = true;
            }
            if(declaredOnly)
            {
                object value = subFieldData.Value;
                RuntimeType fieldType = field.FieldType;

                RuntimeType actualType = fieldType;

                string text;
                string longText;

                TypeInstance instanceValue = value as TypeInstance;

                bool hasChildren = false;
                bool isEnumWithEnumsFound = false;
                // The value's own retrieved sub-fields, sorted like instance fields in the
                // Comparison part.
                RetrievedFieldData[] fields = Nodify(subFieldData.SubFields, ComparisonPart == ProfilerComparer.MemoryResult.Comparison);

                if(instanceValue != null)
                {
                    actualType = instanceValue.RuntimeType;
                    GetTypeInstanceText(instanceValue, true, out text, out longText);

                    if(instanceValue.RuntimeType.HasFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) &&
                        instanceValue.RuntimeType.CorElementType != CorElementType.String || instanceValue.RuntimeType.IsArray)
                    {
                        hasChildren = true;
                    }
                }
                else
                {
                    if(field.ElementType == CorElementType.ValueType)
                    {
                        if(fieldType != null)
                        {
                            // A struct is treated as an enum when the primary session has enum
                            // values for its managed type and it has exactly one sub-field, whose
                            // element type and raw value are formatted through those values.
                            EnumValueCollection enumValues = this.profilerComparison.PrimarySession.GetEnumValues(fieldType.ManagedType);
                            if(enumValues != null && fields.Length == 1)
                            {
                                isEnumWithEnumsFound = true;
                                CorElementType fieldElementType = subFieldData.SubFields[0].Field.ElementType;
                                object hexOrIntValue = subFieldData.SubFields[0].Value;
                                text = longText = GenumHelper.GetEnumDisplayText(fieldElementType, enumValues, hexOrIntValue, nameProvider, showCorlibMetadataHandles);

                                // No enum name matched, so the raw underlying value is shown.
                                if(text == null)
                                    text = longText = nameProvider.ValueToString(fieldElementType, hexOrIntValue, this.showCorlibMetadataHandles, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                // Any other struct gets one combined text built from all its
                                // sub-fields.
                                GenumHelper.GetValueTypeText(profilerComparison, nameProvider, fields, showCorlibMetadataHandles, out text, out longText);
                            }
                        }
                        else
                        {
                            // With no known field type the value column stays empty.
                            text = longText = String.Empty;
                        }
                    }
                    else
                    {
                        text = longText = nameProvider.ValueToString(field.ElementType, value, showCorlibMetadataHandles, CultureInfo.InvariantCulture);
                    }
                }

                string fieldTypeText, longFieldTypeText;
                FormatTypeText(fieldType, actualType, out fieldTypeText, out longFieldTypeText);

                TreeListNode childNode = AppendNode(new object[] { field.Name, text, fieldTypeText }, node);
                int imageIndex = InstanceImageTypes.GetImageIndex(field);
                childNode.ImageIndex = imageIndex;
                childNode.SelectImageIndex = imageIndex;
                childNode.Tag = new PopulatedNodeData(instanceValue, fieldType, new string[] { null, longText, longFieldTypeText });
                // Struct values with sub-fields are expanded at once from the data already
                // retrieved, with no instance and therefore no base rows; the early return leaves
                // the expand state to the appended children. Enums are excluded, so their single
                // sub-field is not shown as a child.
                if(fields.Length > 0 && fieldType != null && !isEnumWithEnumsFound)
                {
                    PopulateInstanceFieldsInternal(null, childNode, fieldType, fields, null, false);
                    return;
                }

                // Only object references can set this, since other rows have no instance in their
                // tag for BeforeExpand to fill.
                childNode.HasChildren = hasChildren;
            }
        }

        /// <summary>
        /// Builds the type column and its tooltip: built-in names for the cell, full names with
        /// assembly for the tooltip, and the actual type appended in braces when it differs, so a
        /// field declared as A holding a B shows "A {B}". With GC-handle pseudo types hidden, both
        /// types become native int and no braces are added. A null field type shows
        /// "&lt;Unknown&gt;", with the actual type in braces if known.
        /// </summary>
        private void FormatTypeText(RuntimeType fieldType, RuntimeType actualType, out string fieldTypeText, out string longFieldTypeText)
        {
            if(fieldType != null)
            {
                if(fieldType.IsGCHandlePseudoType &&
                    ShowGCHandlePseudoTypes == false)
                {
                    actualType = fieldType = fieldType.Runtime.GetPrimitiveType(CorElementType.I);
                }
                fieldTypeText = nameProvider.GetBuiltInTypeName(fieldType);
                longFieldTypeText = nameProvider.GetFullNameWithAssembly(fieldType);
                if(!AreRuntimeTypesSame(fieldType, actualType))
                {
                    fieldTypeText = String.Format(CultureInfo.InvariantCulture, "{0} {{{1}}}", fieldTypeText, nameProvider.GetBuiltInTypeName(actualType));
                    longFieldTypeText = String.Format(CultureInfo.InvariantCulture, "{0} {{{1}}}", longFieldTypeText, nameProvider.GetFullName(actualType));
                }
            }
            else
            {
                if(actualType != null)
                {
                    fieldTypeText = String.Format(CultureInfo.InvariantCulture, "<Unknown> {{{0}}}", nameProvider.GetBuiltInTypeName(actualType));
                    longFieldTypeText = String.Format(CultureInfo.InvariantCulture, "<Unknown> {{{0}}}", nameProvider.GetFullName(actualType));
                }
                else
                {
                    fieldTypeText = longFieldTypeText = "<Unknown>";
                }
            }
        }

        /// <summary>
        /// Base row for an instance level: "base", the instance's text, and "Base {Instance}" type
        /// names, with full names including assembly as tooltips.
        /// </summary>
        private FieldRow CreateBaseFieldRow(RuntimeType baseType, TypeInstance instance)
        {
            string baseName = nameProvider.GetBuiltInTypeName(baseType);
            string longBaseName = nameProvider.GetFullNameWithAssembly(baseType);
            RuntimeType instanceType = instance.RuntimeType;
            string instanceName = nameProvider.GetBuiltInTypeName(instanceType);
            string longInstanceName = nameProvider.GetFullNameWithAssembly(instanceType);

            string text, longText;
            GetTypeInstanceText(instance, true, out text, out longText);

            FieldRow fr = new FieldRow(
                new object[] { baseFieldText, text, String.Format(CultureInfo.InvariantCulture, "{0} {{{1}}}", baseName, instanceName) },
                new String[] { null, longText, String.Format(CultureInfo.InvariantCulture, "{0} {{{1}}}", longBaseName, longInstanceName) });
            return fr;
        }

        /// <summary>
        /// Base row without an instance, used under static groups: the value column shows only the
        /// concrete type in braces.
        /// </summary>
        private FieldRow CreateFieldRowForType(RuntimeType baseType, RuntimeType instanceType)
        {
                string baseName = nameProvider.GetBuiltInTypeName(baseType);
                string baseTypeFullName = nameProvider.GetFullNameWithAssembly(baseType);
                string instanceName = nameProvider.GetBuiltInTypeName(instanceType);
                string instanceTypeFullName = nameProvider.GetFullNameWithAssembly(instanceType);

                FieldRow fr = new FieldRow(
                    new object[] { baseFieldText, String.Format(CultureInfo.InvariantCulture, "{{{0}}}", instanceName),
                        String.Format(CultureInfo.InvariantCulture, "{0} {{{1}}}", baseName, instanceName) },
                    new String[] { null, String.Format(CultureInfo.InvariantCulture, "{{{0}}}", instanceTypeFullName),
                        String.Format(CultureInfo.InvariantCulture, "{0} {{{1}}}", baseTypeFullName, instanceTypeFullName) });
            return fr;
        }

        /// <summary>
        /// Wrapper row for an instance whose runtime type derives from the declared type; the name
        /// column shows the managed type name in brackets and the type column shows it plainly.
        /// </summary>
        private FieldRow CreateFieldRowForInstance(TypeInstance arrayInstance)
        {
            ManagedType runtimeType = arrayInstance.ManagedType;

            string text, longText;
            GetTypeInstanceText(arrayInstance, true, out text, out longText);

            string arrayName = nameProvider.GetBuiltInTypeName(runtimeType);
            string longArrayName = nameProvider.GetFullNameWithAssembly(runtimeType);

            FieldRow fr = new FieldRow(
                new object[] { String.Format(CultureInfo.InvariantCulture, "[{0}]", arrayName), text, arrayName },
                new String[] { String.Format(CultureInfo.InvariantCulture, "[{0}]", longArrayName), longText, longArrayName });
            return fr;
        }


        /// <summary>
        /// Pairs the cell values given to AppendNode with per-column tooltip texts stored in
        /// PopulatedNodeData; both arrays are indexed by column.
        /// </summary>
        sealed class FieldRow
        {
            internal object[] Text;
            internal string[] AdditionalText;

            internal FieldRow(object[] text, string[] additionalText)
            {
                Text = text;
                AdditionalText = additionalText;
            }
        }

        /// <summary>
        /// Node tag: TypeInstance drives lazy expansion and FocusedTypeInstance and is null for
        /// rows that expand no further, RuntimeType is the declared type passed as hint on
        /// expansion, and AdditionalText holds tooltips by column index, a null entry meaning none.
        /// </summary>
        sealed class PopulatedNodeData
        {
            internal TypeInstance TypeInstance;
            internal RuntimeType RuntimeType;
            internal string[] AdditionalText;

            internal PopulatedNodeData(TypeInstance typeInstance, RuntimeType runtimeType, string[] additionalText)
            {
                this.TypeInstance = typeInstance;
                this.RuntimeType = runtimeType;
                this.AdditionalText = additionalText;
            }
        }

        /// <summary>
        /// Orders pseudo fields before regular ones, then by field name using string.CompareTo,
        /// which compares with the current culture.
        /// </summary>
        sealed class FieldDataComparer: System.Collections.IComparer
        {
            #region IComparer Members

            public int Compare(object x, object y)
            {
                RetrievedFieldData frx = x as RetrievedFieldData;
                RetrievedFieldData fry = y as RetrievedFieldData;
                if(frx == fry)
                    return 0;

                if(frx == null)
                    return 1;

                if(frx.Field.IsPseudoField != fry.Field.IsPseudoField)
                {
                    if(frx.Field.IsPseudoField)
                        return -1;
                    return 1;
                }

                return frx.Field.Name.CompareTo(fry.Field.Name);
            }

            #endregion
        }

        /// <summary>
        /// Fills an object row on its first expansion only; rows that already hold children, or
        /// have no instance in their tag, are left to default behaviour. The stored declared type
        /// becomes the hint passed to PopulateInstanceFields.
        /// </summary>
        private void treeList_BeforeExpand(object sender, BeforeExpandEventArgs e)
        {
            PopulatedNodeData populatedNodeData = e.Node.Tag as PopulatedNodeData;
            TypeInstance instance = populatedNodeData != null ? populatedNodeData.TypeInstance : null;

            if(instance != null && e.Node.Nodes.Count == 0)
            {
                BeginUnboundLoad();
                try
                {
                    if(instance != null)
                    {
                        e.CanExpand = true;
                        PopulateInstanceFields(e.Node, instance, populatedNodeData.RuntimeType);
                    }
                }
                finally
                {
                    EndUnboundLoad();
                }
            }
        }

        /// <summary>
        /// Uses the tag's text for the hovered column, found by the column's absolute index, only
        /// when that text exists and differs from the cell's display text, so a short type name
        /// cell shows its full name with assembly.
        /// </summary>
        private void toolTipController_GetActiveObjectInfo(object sender, DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventArgs e)
        {
            if(e.SelectedControl == this)
            {
                DevExpress.XtraTreeList.TreeListHitInfo info = ((TreeList)e.SelectedControl).CalcHitInfo(e.ControlMousePosition);
                if(info != null && info.Node != null && info.Column != null)
                {
                    PopulatedNodeData pnd = info.Node.Tag as PopulatedNodeData;
                    if(pnd != null && pnd.AdditionalText != null && info.Column.AbsoluteIndex < pnd.AdditionalText.Length)
                    {
                        string newToolTipText = pnd.AdditionalText[info.Column.AbsoluteIndex];
                        string curText = info.Node.GetDisplayText(info.Column);
                        if(newToolTipText != null && newToolTipText != curText)
                        {
                            e.Info = new DevExpress.Utils.ToolTipControlInfo();
                            e.Info.Object = info.Node;
                            e.Info.Text = newToolTipText;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the tooltip handler added in OnHandleCreated; a new delegate instance removes it
        /// because delegates to the same method and target compare equal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing && this.ToolTipController != null)
                this.ToolTipController.GetActiveObjectInfo -= new DevExpress.Utils.ToolTipControllerGetActiveObjectInfoEventHandler(toolTipController_GetActiveObjectInfo);

            base.Dispose(disposing);
        }
    }
}
