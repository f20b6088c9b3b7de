/*
 * Lays out the rows of a DockLayoutStore tree: cell and editor bounds, grid lines, indent glyphs
 * and row colors. Nodes for which the store's IsRootNode returns true are treated differently
 * throughout. The static constructor reads the indent enum values by reflection, and
 * FillIndentItems places them per level, scoped by CalcRowIndentItems to the nearest root
 * ancestor. CalcRowCellsInfo builds the cells and their lines, and draws lines touching root rows
 * in the background color. CalcRowState tags root rows with a private state bit, which
 * GetRowMixAppearancesCore reads to swap in the cached EvenRowPaint appearance.
 */
using System;
using System.Collections;
using System.Drawing;

namespace ProfilerUi
{
    using DevExpress.Utils;
    using DevExpress.Utils.Drawing.Animation;
    using DevExpress.Utils.Drawing;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.DXErrorProvider;
    using DevExpress.XtraEditors.ViewInfo;
    using DevExpress.XtraTreeList;
    using DevExpress.XtraTreeList.Columns;
    using DevExpress.XtraTreeList.Nodes;
    using DevExpress.XtraTreeList.Nodes.Operations;
    using DevExpress.XtraTreeList.ViewInfo;

    using GaltaVan.Diagnostics;

    /// <summary>
    /// Custom tree list view info subclass.
    /// </summary>
    internal sealed class ProfilerTreeViewInfo : TreeListViewInfo
    {
        /// <summary>
        /// Used only by the static constructor to report a failed enum lookup.
        /// </summary>
        private static readonly ILogger logger =
            LoggerManager.GetLogger("GaltaVan.NetMemProfiler.ProfilerTreeViewInfo");

        /// <summary>
        /// Boxed values of the reflected indent enum, kept as object because the enum type is
        /// reached only through reflection; FillIndentItems inserts them directly into a row's
        /// IndentItems list.
        /// </summary>
        private static readonly Object RightRightValue;
        private static readonly Object RightValue;
        private static readonly Object MiddleValue;
        private static readonly Object OneValue;
        private static readonly Object RightLeftValue;
        private static readonly Object NoneValue;
        private static readonly Object LeftValue;
        private static readonly Object DonwValue;
        private static readonly Object LeftLeftValue;

        static ProfilerTreeViewInfo()
        {
            try
            {
                // With throwOnError false a missing type yields null; Enum.GetValues(null) then
                // throws ArgumentNullException, which the catch logs, leaving every field null.
                Type indentEnum = typeof(TreeList).Assembly.GetType("DevExpress.XtraTreeList.RowIndentItem", false);
                // Enum.GetValues orders members by underlying value, so the fields below are bound
                // by position, not by name. An enum with fewer than eight members makes GetValue
                // throw part way, and the fields assigned before that point keep their values.
                Array values = Enum.GetValues(indentEnum);
                
                NoneValue = values.GetValue(0);
                MiddleValue = values.GetValue(1);
                OneValue = values.GetValue(2);
                LeftValue = values.GetValue(3);
                RightLeftValue = values.GetValue(4);
                LeftLeftValue = values.GetValue(5);
                DonwValue = values.GetValue(6);
                RightRightValue = values.GetValue(7);
            }
            catch (Exception exception)
            {
                logger.Error("Failed to retrieve DevExpress indent enum", exception);
            }
        }

        internal ProfilerTreeViewInfo(DockLayoutStore owner) : base(owner) { }

        /// <summary>
        /// The owning control must be a DockLayoutStore, otherwise every member that reads
        /// OwnerTree throws InvalidCastException.
        /// </summary>
        private DockLayoutStore OwnerTree
        {
            get { return (DockLayoutStore)TreeList; }
        }

        private bool RowFooterSummaryVisible
        {
            get { return OwnerTree.OptionsView.ShowRowFooterSummary; }
        }

        private bool EvenRowAppearanceEnabled
        {
            get { return OwnerTree.OptionsView.EnableAppearanceEvenRow; }
        }

        private bool OddRowAppearanceEnabled
        {
            get { return OwnerTree.OptionsView.EnableAppearanceOddRow; }
        }

        /// <summary>
        /// A bit outside the named TreeNodeCellState values, cast into that type to mark root rows:
        /// CalcRowState sets it and GetRowMixAppearancesCore tests it.
        /// </summary>
        private enum RowStateFlags : int
        {
            AlternateRow = 0x10000000
        }

        /// <summary>
        /// Editors with no view info are skipped. Detail level is Full only where ShowButtonMode
        /// shows buttons for this cell; for ShowForFocusedCell, both the row's and the column's
        /// visible index must match the focus. Otherwise it stays Minimum.
        /// </summary>
        private void CalcCellEditorInfo(CellInfo cellInfo) {
            if (cellInfo.EditorViewInfo == null)
                return;

            cellInfo.EditorViewInfo.DetailLevel = DetailLevel.Minimum;
            if (OwnerTree.ShowButtonMode == ShowButtonModeEnum.ShowAlways ||
                (OwnerTree.ShowButtonMode == ShowButtonModeEnum.ShowForFocusedRow && cellInfo.RowInfo.VisibleIndex == OwnerTree.FocusedRowVisibleIndex) ||
                (OwnerTree.ShowButtonMode == ShowButtonModeEnum.ShowForFocusedCell && cellInfo.RowInfo.VisibleIndex == OwnerTree.FocusedRowVisibleIndex && cellInfo.Column.VisibleIndex == OwnerTree.FocusedColumnVisibleIndex)) {
                cellInfo.EditorViewInfo.DetailLevel = DetailLevel.Full;
            }

            if (cellInfo.Item.LookAndFeel.UseDefaultLookAndFeel)
                cellInfo.EditorViewInfo.LookAndFeel = OwnerTree.ActiveLookAndFeel;

            string errorText;
            ErrorType errorType;
            OwnerTree.GetColumnErrorInfo(cellInfo.Column, cellInfo.RowInfo.Node, out errorText, out errorType);
            cellInfo.EditorViewInfo.ErrorIconText = errorText;
            // The error icon is shown only for non-empty error text, and its image follows the
            // reported ErrorType.
            cellInfo.EditorViewInfo.ShowErrorIcon = cellInfo.EditorViewInfo.ErrorIconText != null && cellInfo.EditorViewInfo.ErrorIconText.Length > 0;
            if (cellInfo.EditorViewInfo.ShowErrorIcon)
                cellInfo.EditorViewInfo.ErrorIcon = DXErrorProvider.GetErrorIconInternal(errorType);
        }

        /// <summary>
        /// Returns the entry after colInfo in ColumnsInfo.Columns, or null for the last one. For an
        /// entry not in the list, IndexOf gives -1, so the first column is returned.
        /// </summary>
        private ColumnInfo GetNextColumn(ColumnInfo colInfo) {
            int index = ColumnsInfo.Columns.IndexOf(colInfo);
            if (index + 1 < ColumnsInfo.Columns.Count)
                return (ColumnInfo)ColumnsInfo.Columns[index + 1];
            return null;
        }

        /// <summary>
        /// Builds one CellInfo per non-zero-width data column, then adds vertical, horizontal and
        /// fixed separators. Rows where this or the next visible node is a root draw their
        /// horizontal lines with the background appearance. Finally it closes indent steps against
        /// the previous row and grows the row by the horizontal line width.
        /// </summary>
        protected override void CalcRowCellsInfo(RowInfo info, ArrayList reusedList) {
            bool showHorzLines = OwnerTree.OptionsView.ShowHorzLines;
            bool showVertLines = OwnerTree.OptionsView.ShowVertLines;
            // Line widths are 1 or 0, so when a line type is hidden every adjustment using it
            // below becomes zero.
            int verticalLineWidth = showVertLines ? 1 : 0;
            int horizontalLineWidth = showHorzLines ? 1 : 0;

            TreeListNode node = info.Node;
            bool isRoot = OwnerTree.IsRootNode(node);

            TreeListNode nextNode = TreeListNodesIterator.GetNextVisible(node);

            bool nextNodeIsRoot = nextNode != null ? OwnerTree.IsRootNode(nextNode) : false;
            
            // If this row or the next visible row is a root, the bottom lines use the background
            // color, so no visible line separates a root row from its neighbors.
            AppearanceObject appearanceObject = (isRoot || nextNodeIsRoot) ? BackgroundPaintAppearance : PaintAppearance.HorzLine;
            AppearanceObject verticalLineAppearance = isRoot ? BackgroundPaintAppearance : PaintAppearance.VertLine;

            Point dataLocation = GetDataBoundsLocation(info.Node, info.Bounds.Top);
            
            // Data area runs from the indent-adjusted data location to the row's right edge, less
            // OwnerTree.LeftCoord.
            info.DataBounds = new Rectangle(dataLocation.X, 
                                            dataLocation.Y, 
                                            info.Bounds.Right - dataLocation.X - OwnerTree.LeftCoord, 
                                            info.Bounds.Height);
            Rectangle textBounds = Rectangle.Empty;

            int currentColumn = 0;
            int textY = info.DataBounds.Top + CellTextIndent;
            // Text is inset by CellTextIndent at top and bottom: a 20-pixel row with an indent of
            // 2 gives text starting 2 below the top and 16 high.
            int textHeight = info.DataBounds.Height - 2 * CellTextIndent;

            foreach(ColumnInfo colInfo in ColumnsInfo.Columns) {
                if(colInfo.Type == ColumnInfo.ColumnInfoType.Column) {
                    Rectangle b = colInfo.Bounds;
                    // Width is the column width minus the indent on both sides, minus one pixel
                    // for the vertical line unless the column is fixed left. For example, width
                    // 100, indent 2 and lines on give 95.
                    textBounds = new Rectangle(b.Left + CellTextIndent, textY,
                                         colInfo.Bounds.Width - 2 * CellTextIndent + (!IsFixedLeft(colInfo) ? -verticalLineWidth : 0), textHeight);
                    // The first visible column holds the tree indent, so its text moves right by
                    // the gap between the data area and the column. Non-root rows move one pixel
                    // more for the vertical line. For example, column left 0, data left 40,
                    // non-root, lines on: X grows by 41 and width shrinks by 41.
                    if(colInfo.Column.VisibleIndex == 0) {
                        int extraIndent = info.DataBounds.Left - colInfo.Bounds.Left;
                        if(!OwnerTree.IsRootNode(info.Node))
                            extraIndent += verticalLineWidth;
                        textBounds.X += extraIndent;
                        textBounds.Width -= extraIndent;
                    }
                    ColumnInfo nextColumn = GetNextColumn(colInfo);
                    // A column just before the fixed-right column gets back the vertical line
                    // pixel when at least FixedLineWidth separates them, since the fixed line
                    // divides them there.
                    if(nextColumn != null && FixedRightColumn == nextColumn.Column && !IsFixed(colInfo)) {
                        Rectangle colBounds = colInfo.Bounds;
                        if(colBounds.Right <= nextColumn.Bounds.Left - OwnerTree.FixedLineWidth) {
                            textBounds.Width += verticalLineWidth;
                        }
                    }
                    // Counts every data column, including zero-width ones, and is used as a
                    // 1-based index into reusedList. Reused entries must therefore line up
                    // one-to-one with the data columns in order.
                    currentColumn++;
                    
                    Rectangle cb = colInfo.Bounds;
                    // Zero-width columns get no cell and no lines.
                    if (cb.Width != 0) {
      
                        var cellInfo = CreateCellInfo(colInfo, info);
                        if (reusedList.Count == 0) {
                            // creating a new CellInfo item since no cellViewInfo elements are available
                            cellInfo.CreateViewInfo();
                        } else {
                            // reuse the existing CellInfo item
                            AutoHeightInfo ahi = (AutoHeightInfo)reusedList[currentColumn - 1];
                            cellInfo.EditorViewInfo = ahi.ViewInfo;
                        }

                        // update cell state
                        cellInfo.State = CalcRowCellState(cellInfo);
                        
                        // update animation
                        EditorAnimationInfo ani = GetAnimation(info.Node, colInfo.Column, cellInfo.EditorViewInfo);
                        // An existing animation is refreshed with the current editor view info; a
                        // new one is registered only when ShouldAddAnimatedItem agrees.
                        if (ani != null)
                            UpdateAnimatedItem(ani, cellInfo.EditorViewInfo);
                        else if (ShouldAddAnimatedItem(info.Node, colInfo.Column, cellInfo.EditorViewInfo))
                            AddAnimatedItem(info.Node, colInfo.Column, cellInfo.EditorViewInfo);

                        // update paint appearance
                        UpdateRowCellPaintAppearance(cellInfo);

                        // update editor view info
                        if (cellInfo.EditorViewInfo != null) {
                            // The editor gets the adjusted text bounds, not the cell bounds, so
                            // the indent and line corrections above apply to what is painted.
                            cellInfo.EditorViewInfo.Bounds = textBounds;
                            cellInfo.EditorViewInfo.PaintAppearance = cellInfo.PaintAppearance;
                            cellInfo.EditorViewInfo.AllowTextToolTip = OwnerTree.OptionsBehavior.ShowToolTips;

                            // customize cell editors
                            CalcCellEditorInfo(cellInfo);

                            // update cell edit based on its type
                            UpdateCell(cellInfo, colInfo.Column, info.Node);
                        }

                        info.Cells.Add(cellInfo);
                        //
                        // calc lines
                        //
                        if (IsFixedRight(colInfo)) {
                            // A fixed-right column gets a separator of FixedLineWidth just left of
                            // the cell, made taller by the horizontal line width so it meets the
                            // bottom line. It is added only if UpdateFixedRange leaves it with a
                            // positive width.
                            Rectangle fixedRightBounds = UpdateFixedRange(new Rectangle(cellInfo.Bounds.Left - OwnerTree.FixedLineWidth, cellInfo.Bounds.Top, OwnerTree.FixedLineWidth, cellInfo.Bounds.Height + horizontalLineWidth), colInfo);
                            if (fixedRightBounds.Width > 0)
                                info.Lines.Add(new LineInfo(fixedRightBounds, PaintAppearance.FixedLine));
                        }

                        if (IsFixedLeft(colInfo)) {
                            // A fixed-left column gets its fixed separator at the cell's right
                            // edge instead of a normal vertical line.
                            info.Lines.Add(new LineInfo(new Rectangle(cellInfo.Bounds.Right, cellInfo.Bounds.Top, OwnerTree.FixedLineWidth, cellInfo.Bounds.Height + horizontalLineWidth), PaintAppearance.FixedLine));
                        } else if (showVertLines) {
                            // A normal vertical line is skipped before the fixed-right column,
                            // whose own fixed separator stands at that edge.
                            if (nextColumn == null || nextColumn.Column == null || nextColumn.Column != FixedRightColumn) {
                                Rectangle fixedLeftBounds = UpdateFixedRange(new Rectangle(cellInfo.Bounds.Right, cellInfo.Bounds.Top, verticalLineWidth, cellInfo.Bounds.Height), colInfo);
                                if(fixedLeftBounds.Width > 0)
                                    info.Lines.Add(new LineInfo(fixedLeftBounds, verticalLineAppearance));
                            }
                        }
                        if (showHorzLines) {
                            // The bottom line runs one vertical-line width past the cell so it
                            // joins the next cell's vertical line.
                            Rectangle botLineFixedBounds = UpdateFixedRange(new Rectangle(cellInfo.Bounds.Left, cellInfo.Bounds.Bottom,
                                                      cellInfo.Bounds.Width + verticalLineWidth, horizontalLineWidth), colInfo);
                            if (botLineFixedBounds.Width > 0)
                                info.Lines.Add(new LineInfo(botLineFixedBounds, appearanceObject));
                        }
                    }
                }
            }

            //
            // extra lines
            //
            int expButtonX = info.DataBounds.Left;
            // For a root row the start point moves left past the select image, state image and
            // checkbox widths, then by one more level width. A horizontal line then runs along the
            // bottom from the image area, or from the expand button when collapsed, to the data
            // left edge.
            if (isRoot) {
                info.FillImagesBackground = true;
                expButtonX -= RC.SelectImageSize.Width + RC.StateImageSize.Width + RC.CheckBoxSize.Width;
                int imageButtonX = expButtonX;
                expButtonX -= RC.LevelWidth;
                if (isRoot) {
                    if (!info.Node.Expanded)
                        imageButtonX = expButtonX;
                    if (verticalLineWidth > 0 && info.Node.Level > 0)
                        info.Lines.Add(new LineInfo(expButtonX, textY, verticalLineWidth, textHeight, verticalLineAppearance));
                    info.Lines.Add(new LineInfo(imageButtonX, info.DataBounds.Bottom, info.DataBounds.Left - imageButtonX + verticalLineWidth,
                                                horizontalLineWidth, appearanceObject));
                }
            } else {
                // A non-root row gets only a vertical line at its data left edge, inset like the
                // text.
                if (verticalLineWidth > 0) info.Lines.Add(new LineInfo(expButtonX, textY, verticalLineWidth, textHeight, verticalLineAppearance));
            }

            // Position within the on-screen RowsInfo list; the first row on screen (0) has no
            // previous row to join.
            int visibleIndex = info.VisibleIndex - OwnerTree.TopVisibleNodeIndex;
            if (horizontalLineWidth > 0 && visibleIndex > 0) {
                RowInfo prevRow = RowsInfo.Rows[visibleIndex - 1] as RowInfo;
                bool prevRootLine = OwnerTree.IsRootNode(prevRow.Node);
                int prevExpLeft = prevRow.DataBounds.Left;
                AppearanceObject prevHorzLine = isRoot ? BackgroundPaintAppearance : PaintAppearance.HorzLine;
                // A previous root row's left edge is shifted past its images, and by one level
                // width more only when it is collapsed, matching the start points used above.
                if (prevRootLine) {
                    prevExpLeft -= RC.SelectImageSize.Width + RC.StateImageSize.Width + RC.CheckBoxSize.Width;
                    if (!prevRow.Node.Expanded)	prevExpLeft -= RC.LevelWidth;
                }
                // When this row starts left of the previous row's indent, a horizontal line closes
                // the step. It goes in the previous row's last footer when footer summaries are
                // shown, above this row when previews are shown, and at the previous row's bottom
                // otherwise. For example, prevExpLeft 80 and expButtonX 60 give a 20-pixel line,
                // or 21 in the last case.
                if(expButtonX < prevExpLeft && OwnerTree.VisibleColumns.Count > 0) {
                    if (RowFooterSummaryVisible && prevRow.LastFooter != null) {
                        prevRow.LastFooter.FloatLines.Add(new LineInfo(new Rectangle(expButtonX, prevRow.LastFooter.IndentInfo.Bounds.Bottom,
                                                                         (prevRow.LastFooter.Level - info.Level + 1) * RC.LevelWidth, horizontalLineWidth), prevHorzLine));
                    } else if (OwnerTree.OptionsView.ShowPreview) {
                        info.Lines.Add(new LineInfo(expButtonX, info.Bounds.Top - horizontalLineWidth, prevExpLeft - expButtonX,
                            horizontalLineWidth, prevHorzLine));
                        }
                        else {
                        prevRow.Lines.Add(new LineInfo(expButtonX, prevRow.Bounds.Bottom - 1, prevExpLeft - expButtonX + verticalLineWidth,
                            horizontalLineWidth, prevHorzLine));
                    }
                }
            }
            // Makes room for the bottom line: a 20-pixel row becomes 21 with horizontal lines on.
            info.SetHeight(info.Bounds.Height + horizontalLineWidth);
        }

        /// <summary>
        /// No indent glyphs are built when the indent area does not extend past the indicator, when
        /// no columns are visible, or for root rows. Otherwise the nearest root ancestor's children
        /// form the scope, and levels above it get NoneValue. Without such an ancestor, the whole
        /// tree is the scope from level 0.
        /// </summary>
        protected override void CalcRowIndentItems(RowInfo info) {
            if(info.IndentInfo.Bounds.Right < info.IndicatorInfo.Bounds.Right) return;
            if(OwnerTree.VisibleColumns.Count == 0) return;

            if(OwnerTree.IsRootNode(info.Node)) return;

            TreeListNode rootNode = info.Node.ParentNode;

            while(rootNode != null && !OwnerTree.IsRootNode(rootNode))
                rootNode = rootNode.ParentNode;
            TreeListNodes rootNodes;
            int startLevel;
            if(rootNode != null) {
                rootNodes = rootNode.Nodes;
                startLevel = rootNode.Level + 1;
            } else {
                rootNodes = OwnerTree.Nodes;
                startLevel = 0;
            }
            FillIndentItems(info.Node, rootNodes, OwnerTree, info.IndentInfo.IndentItems, startLevel);
        }

        protected override void CalcRowInfo(RowInfo info, ArrayList reusedList) {
            base.CalcRowInfo(info, reusedList);
        }

        #region Calc Row Indent
        /// <summary>
        /// Null for an empty collection or one with no visible node.
        /// </summary>
        static TreeListNode GetFirstVisibleNode(TreeListNodes nodes) {
            if(nodes.Count == 0) return null;
            for(int i = 0; i < nodes.Count; i++) {
                if(nodes[i].Visible) return nodes[i];
            }
            return null;
        }
        static TreeListNode GetLastVisibleNode(TreeListNodes nodes) {
            if(nodes.Count == 0) return null;
            for(int i = nodes.Count - 1; i >= 0; i--) {
                if(nodes[i].Visible) return nodes[i];
            }
            return null;
        }
        /// <summary>
        /// Fills one item per level, from the node's level down to 0, each inserted at the front,
        /// so the list ends ordered from level 0 to node.Level (Level + 1 items). The node's own
        /// level, when it lies below startLevel in the tree, gets RightRightValue for the last
        /// visible sibling, otherwise DonwValue. Each level between climbs one ancestor and gets
        /// NoneValue when that ancestor is the last visible child or has no grandparent, otherwise
        /// MiddleValue.
        /// </summary>
        internal static void FillIndentItems(TreeListNode node, TreeListNodes nodes, TreeList owner, ArrayList indentItems, int startLevel) {
            TreeListNode parent = node.ParentNode;
            TreeListNode parentParent = parent == null ? null : parent.ParentNode;
            object itemType = NoneValue;
            TreeListNodes levelNodes = (parent != null ? parent.Nodes : owner.Nodes);
            int level = node.Level;
            for(int i = level; i >= 0; i--) {
                if(i < startLevel) {
                    itemType = NoneValue;
                } else if(i == startLevel) {
                    // If the node's own siblings are the scope collection, its item depends on its
                    // place among the visible siblings: an only child gets LeftValue,
                    // first-but-not-last gets OneValue, last gets RightRightValue and any other
                    // gets DonwValue.
                    if(levelNodes == nodes) {
                        if(node == GetFirstVisibleNode(levelNodes)) {
                            if(node != GetLastVisibleNode(levelNodes))
                                itemType = OneValue;
                            else
                                itemType = LeftValue;
                        }
                        else if(node == GetLastVisibleNode(levelNodes))
                            itemType = RightRightValue;
                        else
                            itemType = DonwValue;
                    } else {
                        // For a deeper node, the ancestor sitting in the scope gets MiddleValue
                        // unless it is the last visible entry there. Trace: node at level 2, scope
                        // the top nodes, parent not the last child: the list comes out as [Middle
                        // or None, Middle, RightRight or Donw].
                        int nodeIndex = GetNodeIndex(nodes, GetRootNode(nodes, node));
                        if(nodeIndex > -1 && nodeIndex < GetVisibleNodesCount(nodes) - 1)
                            itemType = MiddleValue;
                        else
                            itemType = NoneValue;
                    }
                } else if(i == level) {
                    if(node == GetLastVisibleNode(levelNodes))
                        itemType = RightRightValue;
                    else
                        itemType = DonwValue;
                } else {
                    if(parentParent == null || parent == GetLastVisibleNode(parentParent.Nodes))
                        itemType = NoneValue;
                    else
                        itemType = MiddleValue;
                    parent = parentParent;
                    parentParent = parentParent == null ? null : parentParent.ParentNode;
                }
                indentItems.Insert(0, itemType);
            }
        }
        /// <summary>
        /// Climbs until the parent is null or the parent's children are rootNodes. It returns the
        /// ancestor lying directly in rootNodes, or the topmost ancestor.
        /// </summary>
        static TreeListNode GetRootNode(TreeListNodes rootNodes, TreeListNode node) {
            TreeListNode rootNode = node;
            while(true) {
                TreeListNode parent = rootNode.ParentNode;
                if(parent == null || parent.Nodes == rootNodes) break;
                rootNode = parent;
            }
            return rootNode;
        }
        static bool IsVisible(TreeListNode node) {
            return node != null && node.Visible;
        }
        /// <summary>
        /// Counts only visible nodes before the match, giving the node's visible position: for [A
        /// visible, B hidden, C], C gets 1. Returns -1 if the node is absent.
        /// </summary>
        static int GetNodeIndex(TreeListNodes nodes, TreeListNode node) {
            int index = 0;
            foreach(TreeListNode n in nodes) {
                if(n == node) return index;
                if(IsVisible(n)) index++;
            }
            return -1;
        }
        static int GetVisibleNodesCount(TreeListNodes nodes) {
            int visCount = 0;
            foreach(TreeListNode n in nodes)
                if(IsVisible(n)) visCount++;
            return visCount;
        }
        #endregion
		
        /// <summary>
        /// Root rows get the AlternateRow bit on top of the base state, which later selects the
        /// even-row coloring.
        /// </summary>
        protected override TreeNodeCellState CalcRowState(RowInfo info) {
            TreeNodeCellState res = base.CalcRowState(info);
            if(OwnerTree.IsRootNode(info.Node)) res |= (TreeNodeCellState)RowStateFlags.AlternateRow;
            return res;
        }

        /// <summary>
        /// Lazily built appearances: evenRowPaint is dropped on each UpdatePaintAppearance so it is
        /// rebuilt from the current Row appearance.
        /// </summary>
        AppearanceObject evenRowPaint = null, backgroundPaint = null;

        protected override void UpdatePaintAppearance() {
            base.UpdatePaintAppearance();
            evenRowPaint = null;
        }

        private AppearanceObject EvenRowPaint {
            get {
                if(evenRowPaint == null) {
                    // Cloning Row keeps its fonts and other settings; only the back color becomes
                    // EvenRowsColor.
                    evenRowPaint = (AppearanceObject)PaintAppearance.Row.Clone();
                    evenRowPaint.BackColor = OwnerTree.EvenRowsColor;
                    
                }
                return evenRowPaint;
            }
        }

        private AppearanceObject BackgroundPaintAppearance {
            get {
                if (backgroundPaint == null) {
                    backgroundPaint = new AppearanceObject();
                    backgroundPaint.BackColor = OwnerTree.BackgroundColor;
                }
                return backgroundPaint;
            }
        }

        protected override AppearanceObject[] GetRowMixAppearancesCore(TreeNodeCellState state, AppearanceObjectEx cellDef, AppearanceObject rowDef, AppearanceObject colDef, AppearanceObject editorDef, AppearanceObjectEx selDef) {
            AppearanceObject[] apps = base.GetRowMixAppearancesCore(
                state, cellDef, rowDef, colDef, editorDef, selDef);
            AppearanceObject defaultAppearance = PaintAppearance.Row;
            // For flagged rows, every array slot that holds the shared Row appearance, compared by
            // reference, is replaced by EvenRowPaint. Other mixed appearances, such as the
            // selection, stay as they were.
            if ((state & (TreeNodeCellState)RowStateFlags.AlternateRow) != 0)
            {
                for (int i = 0; i < apps.Length; i++) {
                    if (apps[i] == defaultAppearance) {
                        apps[i] = this.EvenRowPaint;
                    }
                }
            }
            return apps;
        }

        public override void UpdateRowViewInfo(RowInfo info) {
            base.UpdateRowViewInfo(info);
        }
        public override void UpdateRowPaintAppearance(RowInfo info) {
            base.UpdateRowPaintAppearance(info);
        }
    }
}
