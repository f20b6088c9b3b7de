/*
 * Turns a graph's namespace, root and node items into canvas draw items, and keeps a map in each
 * direction between every graph item and the draw items made for it. W and Ka each rebuild
 * everything between the canvas's gW and gU calls: they clear both maps, then add namespace items,
 * then root items, then node items, and then raise ItemsCreated. W also takes a highlighter and
 * selection info, which supply target geometry and the Selected and Ir states. Each item's
 * geometry is registered with the canvas as point indices, either one position through KK or a
 * source/target pair through X, and root paths are first brought to equal length by MergePaths.
 * Later calls use the maps: H and o push a new appearance onto existing draw items, Xw maps a
 * hit-tested draw item back to its graph item, and Xu and XJ read an item's draw items.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Collections;
using GaltaVan.UI;

namespace S
{
	public class hoI
	{
		public const float adx = 2f;

		public const float X = 4f;

		public const int ady = 3;

		public const float s = 4f;

		public const Q.Kp C = Q.Kp.kJ;

		public const Q.KR l = Q.KR.oc;

		/// <summary>
		/// Role codes stored for each node draw item in DrawItemSet.Roles. AddNodeItem adds the
		/// same values as the literals 0 to 3, and o acts only on ShapeRole and ShadowRole.
		/// </summary>
		private const int ShapeRole = 0;
		private const int ShadowRole = 1;
		private const int LabelRole = 2;
		private const int ImageRole = 3;

		/// <summary>
		/// adz.Width is the gap between a root label's image and its text, and it is also used in
		/// v. aea pads node images in AddNodeItem and in L.
		/// </summary>
		public readonly SizeD adz = new SizeD(0f, 1f);
		public readonly SizeD aea = new SizeD(2f, 2f);

		private readonly Q.XX canvas;
		/// <summary>
		/// Both maps compare keys by reference and are filled with Dictionary.Add. One build must
		/// therefore register each graph item and each draw item only once, because a repeated key
		/// throws ArgumentException.
		/// </summary>
		private readonly Dictionary<Q.Xd, Q.IT> graphItemsByDrawItem;
		private readonly Dictionary<Q.IT, DrawItemSet> drawItemsByGraphItem;
		private EventHandler itemsCreated;
		private readonly hMz appearanceProvider;
		private Q.IS graph;
		/// <summary>
		/// W resets both points to Empty before it builds. It passes them to the canvas afterwards
		/// only if they were set again during the call, for example by an ItemsCreated handler.
		/// </summary>
		private PointD focusPoint;
		private PointD viewPoint;

		/// <summary>
		/// Holds the draw items made for one graph item, with an optional Roles array that runs
		/// parallel to Items. Only node items get roles, so root and namespace sets leave Roles
		/// null.
		/// </summary>
		private struct DrawItemSet
		{
			internal Q.Xd[] Items;

			internal int[] Roles;

			internal DrawItemSet(ICollection<Q.Xd> items)
			{
				this.Items = M.Iy.bM(items);
				this.Roles = null;
			}

			internal DrawItemSet(Q.Xd[] items)
			{
				this.Items = items;
				this.Roles = null;
			}

			internal DrawItemSet(ICollection<Q.Xd> items, ICollection<int> roles)
			{
				this.Items = M.Iy.bM(items);
				this.Roles = M.Iy.bM(roles);
			}

			internal DrawItemSet(Q.Xd[] items, int[] roles)
			{
				this.Items = items;
				this.Roles = roles;
			}

			/// <summary>
			/// Returns -1 when there are no roles or when index is past the end. That value matches
			/// no case in o, so such items are left unchanged.
			/// </summary>
			internal int GetRole(int index)
			{
				if (Roles != null && Roles.Length > index)
				{
					return Roles[index];
				}

				return -1;
			}
		}

		/// <summary>
		/// Add and remove use a compare-exchange loop. The combined delegate is stored only if the
		/// field still holds the value it was built from; otherwise the loop retries with the newer
		/// value, so concurrent changes are not lost.
		/// </summary>
		public event EventHandler ItemsCreated
		{
			add
			{
				var lastEvent = this.itemsCreated;
				EventHandler newEvent;
				do
				{
					newEvent = lastEvent;
					EventHandler changesBefore = (EventHandler)Delegate.Combine(newEvent, value);
					lastEvent = System.Threading.Interlocked.CompareExchange(ref this.itemsCreated, changesBefore, newEvent);
				} while ((object)lastEvent != (object)newEvent);
			}
			remove
			{
				var lastEvent = this.itemsCreated;
				EventHandler newEvent;
				do
				{
					newEvent = lastEvent;
					EventHandler changesBefore = (EventHandler)Delegate.Remove(newEvent, value);
					lastEvent = System.Threading.Interlocked.CompareExchange(ref this.itemsCreated, changesBefore, newEvent);
				} while ((object)lastEvent != (object)newEvent);
			}
		}

		public hoI(Q.XX canvas, hMz appearanceProvider)
		{
			this.graphItemsByDrawItem = new Dictionary<Q.Xd, Q.IT>(ReferenceEqualityComparer<Q.Xd>.Comparer);
			this.drawItemsByGraphItem = new Dictionary<Q.IT, DrawItemSet>(ReferenceEqualityComparer<Q.IT>.Comparer);

			// Both arguments are checked by lA.md before they are stored. The maps stay empty
			// until W or Ka runs.
			lA.md(canvas, "canvas");
			lA.md(appearanceProvider, "appearanceProvider");
			this.canvas = canvas;
			this.appearanceProvider = appearanceProvider;
		}

		public hMz h
		{
			get
			{
				return this.appearanceProvider;
			}
		}

		public Q.XX B
		{
			get
			{
				return this.canvas;
			}
		}

		public PointD k
		{
			get
			{
				return this.focusPoint;
			}
			set
			{
				this.focusPoint = value;
			}
		}

		public PointD U
		{
			get
			{
				return this.viewPoint;
			}
			set
			{
				this.viewPoint = value;
			}
		}

		public void W(Q.IS graph, Q.Il highlighter, Q.IG selectInfo, hoN visibilityKind, TimeSpan snapshotTime, Q.XC iconDrawContext)
		{
			lA.md(graph, "graph");

			// With hoN.kZ the method returns before the canvas is touched, so the maps and draw
			// items from the previous build stay in place.
			if (visibilityKind == hoN.kZ)
			{
				return;
			}

			this.U = PointD.Empty;
			this.k = PointD.Empty;
			// VI and gW(snapshotTime) open the build. The finally block always closes it with gU
			// and BB, even when an Add call throws part way through.
			this.canvas.VI();
			this.canvas.gW(snapshotTime);

			try
			{
				this.graph = graph;
				this.drawItemsByGraphItem.Clear();
				this.graphItemsByDrawItem.Clear();

				// Items from IC are registered in state Ir before the graph's own namespace items.
				// An item that yU also returns would be added twice, and Dictionary.Add would
				// throw.
				if (selectInfo != null)
				{
					foreach (Q.IQ namespaceItem in selectInfo.IC())
					{
						this.AddNamespaceItem(namespaceItem, highlighter, visibilityKind, Q.Kz.Ir);
					}
				}

				Q.Kz itemState;

				foreach (Q.IQ namespaceItem in graph.yU())
				{
					itemState = Q.Kz.Normal;
					// An item is Selected only if the matching selection list (IL, Im or IB)
					// contains it; otherwise it is Normal.
					if (selectInfo != null && selectInfo.IL().Contains(namespaceItem))
					{
						itemState = Q.Kz.Selected;
					}

					this.AddNamespaceItem(namespaceItem, highlighter, visibilityKind, itemState);
				}

				Q.Kz state;

				foreach (Q.In rootItem in graph.F())
				{
					state = Q.Kz.Normal;
					if (selectInfo != null && selectInfo.Im().Contains(rootItem))
					{
						state = Q.Kz.Selected;
					}

					this.AddRootItem(rootItem, highlighter, visibilityKind, state);
				}

				Q.Kz nodeState;

				foreach (Q.IJ nodeItem in graph.yy())
				{
					nodeState = Q.Kz.Normal;
					if (selectInfo != null && selectInfo.IB().Contains(nodeItem))
					{
						nodeState = Q.Kz.Selected;
					}

					this.AddNodeItem(nodeItem, highlighter, visibilityKind, nodeState);
				}

				// Handlers run after every Normal and Selected item is registered, but before the
				// Ir root and node items below are added.
				if (itemsCreated != null)
				{
					itemsCreated(this, EventArgs.Empty);
				}

				if (selectInfo != null)
				{
					foreach (Q.In selectedRootItem in selectInfo.Ia())
					{
						selectedRootItem.Ay();

						this.AddRootItem(selectedRootItem, highlighter, visibilityKind, Q.Kz.Ir);
					}

					foreach (Q.IJ selectedNodeItem in selectInfo.Ih())
					{
						this.AddNodeItem(selectedNodeItem, highlighter, visibilityKind, Q.Kz.Ir);
					}
				}

				// Any non-empty value here was set during this call, since both points were reset
				// above. Hz receives the focus point and Bk the view point.
				if (k != PointD.Empty)
				{
					this.canvas.Hz(k);
				}

				if (this.U != PointD.Empty)
				{
					this.canvas.Bk(U);
				}
			}
			finally
			{
				this.canvas.gU();
				this.canvas.BB(iconDrawContext);
			}
		}

		/// <summary>
		/// Builds a root item's line and optional label. The path becomes canvas point indices, the
		/// appearance from uV becomes one line item, and non-empty text adds a label item and
		/// possibly an image item. All of these are registered under rootItem.
		/// </summary>
		private void AddRootItem(Q.In rootItem, Q.Il highlighter, hoN visibilityKind, Q.Kz state)
		{
			List<Q.Xd> newDrawItems = new List<Q.Xd>();

			// Ir items start with no flag, and every other state starts with Po. The highlighter
			// branch below adds zh when only the highlighter supplies geometry, and F when it
			// supplies none, so the current geometry also serves as the target.
			Q.XK keyFlags = (state == Q.Kz.Ir) ? Q.XK.None : Q.XK.Po;

			PointD[] points = null;

			PointD[] pointArray;
			int[] pointIndices;

			// The item's own path is read only when AC() is true; otherwise pointArray stays null.
			if (rootItem.AC())
			{
				pointArray = rootItem.Ay();
			}
			else
			{
				pointArray = null;
			}

			Q.XK pointFlags = keyFlags;

			// The four cases work out as follows. With both paths, they are merged and no flag is
			// added. With only the highlighter path, zh is added and that path is merged with
			// itself. With only the own path, F is added and that path is merged with itself. With
			// neither, F is added and the line gets no points. The Ir state never asks the
			// highlighter.
			if (highlighter != null)
			{
				if (state != Q.Kz.Ir)
				{
					points = highlighter.ft(rootItem);
				}

				if (pointArray == null && points != null)
				{
					pointFlags |= Q.XK.zh;
					pointArray = points;
				}
				else if (points == null)
				{
					pointFlags |= Q.XK.F;

					// Set points to item's pointArray instead.
					points = pointArray;
				}
			}
			else
			{
				// Without a highlighter, flags come from the state alone: Selected adds zh, Ir
				// adds F, and Normal keeps only Po. No target path exists in this case.
				if (state == Q.Kz.Selected)
				{
					pointFlags |= Q.XK.zh;
				}

				if (state == Q.Kz.Ir)
				{
					pointFlags |= Q.XK.F;
				}
			}

			// With a target path the source and target are merged to equal length so each canvas
			// point has both ends. Without one, a missing current path gives an empty point list.
			if (points != null)
			{
				PointD[] sourcePoints;
				PointD[] targetPoints;
				MergePaths(pointArray, points, out sourcePoints, out targetPoints);

				// Each merged source/target pair becomes one canvas point through X. pointIndices
				// keeps the returned indices in path order for the line item.
				pointIndices = new int[sourcePoints.Length];

				for (int point = 0; point < sourcePoints.Length; point++)
				{
					pointIndices[point] = this.canvas.X(sourcePoints[point], targetPoints[point], pointFlags);
				}
			}
			else
			{
				pointArray = pointArray ?? new PointD[0];
				pointIndices = new int[pointArray.Length];

				for (int point = 0; point < pointArray.Length; point++)
				{
					pointIndices[point] = this.canvas.KK(pointArray[point], pointFlags);
				}
			}

			// AddRootDrawItem adds no line item when bI() is null, so the set may then hold only
			// label items.
			Q.dC highlightResult = this.appearanceProvider.uV(rootItem);
			this.AddRootDrawItem(visibilityKind, state, newDrawItems, pointIndices, highlightResult.bI());

			// A label is made only when visibilityKind includes x or F and the text is non-empty.
			if ((visibilityKind & (hoN.x | hoN.F)) != 0)
			{
				string text = rootItem.bO();
				if (!string.IsNullOrEmpty(text))
				{
					Q.XK stringFlags = keyFlags;

					SizeD labelButtonSize = new SizeD();

					RectangleD labelRegion = RectangleD.Empty;

					RectangleD labelBounds = rootItem.AN();

					// Unlike the path, the label takes the highlighter region only when AC() is
					// false. When AC() is true and a region exists, AN() stays the label position
					// and no flag is added. When no region exists, F is added and AN() also serves
					// as the target.
					if (highlighter != null)
					{
						if (state != Q.Kz.Ir)
						{
							labelRegion = highlighter.fP(rootItem) ?? RectangleD.Empty;
						}

						if (!rootItem.AC() && !labelRegion.IsEmpty)
						{
							stringFlags |= Q.XK.zh;

							labelBounds = labelRegion;
						}
						else
						{
							labelBounds = rootItem.AN();
							if (labelRegion.IsEmpty)
							{
								stringFlags |= Q.XK.F;

								labelRegion = labelBounds;
							}
						}
					}
					else
					{
						if (state == Q.Kz.Selected)
						{
							stringFlags |= Q.XK.zh;
						}

						if (state == Q.Kz.Ir)
						{
							stringFlags |= Q.XK.F;
						}
					}

					// labelColor holds the canvas point index of the label's center. Both the
					// label and its image are anchored to it.
					int labelColor;

					if (!labelRegion.IsEmpty)
					{
						PointD labelCenter = labelBounds.CenterPoint;
						PointD extCenter = labelRegion.CenterPoint;

						labelColor = this.canvas.X(labelCenter, extCenter, stringFlags);
					}
					else
					{
						PointD labelCenter = labelBounds.CenterPoint;

						labelColor = this.canvas.KK(labelCenter, stringFlags);
					}

					PointD labelButtonOffset = new PointD();

					Q.Xl labelButtonImage = this.appearanceProvider.uz(rootItem);

					if (labelButtonImage != null)
					{
						labelButtonSize = this.canvas.gE(labelButtonImage);
						labelButtonSize = this.canvas.gE(labelButtonImage);
						// The label shifts right by half the image width plus the adz gap.
						// imageOffset.X plus the image width then equals the label's X offset
						// minus half the text width minus the gap. Example: text 40 wide, image
						// 16×16, gap 0 gives a label offset of 8 and an image offset of (-28, -8).
						labelButtonOffset = new PointD((labelButtonSize.Width + this.adz.Width) / 2, 0);

						SizeD textSize = this.canvas.X(text, null);
						PointD imageOffset = new PointD(-textSize.Width / 2 - this.adz.Width - labelButtonSize.Width + labelButtonOffset.X, -labelButtonSize.Height / 2);

						Q.XG imageItem = this.canvas.q(Q.Ko.N, labelButtonImage, labelColor, imageOffset, state);

						newDrawItems.Add(imageItem);
					}

					Q.Xd labelItem;
					// hoN.F selects canvas.r, and otherwise canvas.b is used; both receive the
					// same text, point index, offset and state.
					if ((visibilityKind & hoN.F) != 0)
					{
						labelItem = this.canvas.r(Q.Ko.N, text, null, labelColor, labelButtonOffset, state);
					}
					else
					{
						labelItem = this.canvas.b(Q.Ko.N, text, null, labelColor, labelButtonOffset, state);
					}

					newDrawItems.Add(labelItem);
				}
			}

			// Every draw item maps back to rootItem, and the set keeps them in creation order:
			// line, then image, then label.
			foreach (Q.Xd drawItem in newDrawItems)
			{
				this.graphItemsByDrawItem.Add(drawItem, rootItem);
			}

			this.drawItemsByGraphItem.Add(rootItem, new DrawItemSet(newDrawItems));
		}

		/// <summary>
		/// With hoN.l set and either vL() or vS() present, the whole appearance goes to canvas.H;
		/// otherwise only vB() goes to canvas.x. A null appearance adds nothing.
		/// </summary>
		private void AddRootDrawItem(hoN visibilityKind, Q.Kz state, List<Q.Xd> drawItems, int[] pointIndices, Q.Xv appearance)
		{
			if (appearance != null)
			{
				Q.Xd drawItem;

				if ((visibilityKind & hoN.l) != 0 && (appearance.vL() != null || appearance.vS() != null))
				{
					drawItem = this.canvas.H(Q.Ko.N, appearance, pointIndices, state);
				}
				else
				{
					drawItem = this.canvas.x(Q.Ko.N, appearance.vB(), pointIndices, state);
				}

				drawItems.Add(drawItem);
			}
		}

		/// <summary>
		/// Adds one shape item for a namespace item. The shape spans two canvas points, the
		/// top-left and bottom-right corners of its bounds.
		/// </summary>
		private void AddNamespaceItem(Q.IQ namespaceItem, Q.Il highlighter, hoN visibilityKind, Q.Kz state)
		{
			List<Q.Xd> newDrawItems = new List<Q.Xd>();

			Q.dQ appearance = this.appearanceProvider.o(namespaceItem);

			Q.XK flags = (state == Q.Kz.Ir) ? Q.XK.None : Q.XK.Po;

			RectangleD bounds;
			{
				RectangleD? item = namespaceItem.AH();
				bounds = item ?? RectangleD.Empty;
			}

			RectangleD targetBounds = RectangleD.Empty;

			// Follows the same flag rules as AddRootItem, with the rectangle from AH() in place of
			// the path. An empty current rectangle takes the highlighter rectangle and adds zh; a
			// missing highlighter rectangle makes the current one the target and adds F.
			if (highlighter != null)
			{
				if (state != Q.Kz.Ir)
				{
					RectangleD? item = highlighter.fL(namespaceItem);
					targetBounds = item ?? RectangleD.Empty;
				}

				if (bounds.IsEmpty && !targetBounds.IsEmpty)
				{
					flags |= Q.XK.zh;
					bounds = targetBounds;
				}
				else if (targetBounds.IsEmpty)
				{
					flags |= Q.XK.F;

					targetBounds = bounds;
				}
			}
			else
			{
				if (state == Q.Kz.Selected)
				{
					flags |= Q.XK.zh;
				}

				if (state == Q.Kz.Ir)
				{
					flags |= Q.XK.F;
				}
			}

			double borderWidth;

			// The border width is the pen's BF(), or 1 when BF() has no value, or 0 when there is
			// no pen.
			if (appearance.II() != null)
			{
				borderWidth = appearance.II().BF() ?? 1d;
			}
			else
			{
				borderWidth = 0;
			}

			// Only bounds is inflated by the negated border width; targetBounds is left as it is.
			bounds.Inflate(-borderWidth, -borderWidth);

			int startPt;
			int endPt;

			if (!targetBounds.IsEmpty)
			{
				startPt = this.canvas.X(new PointD(bounds.Left, bounds.Top), new PointD(targetBounds.Left, targetBounds.Top), flags);
				endPt = this.canvas.X(new PointD(bounds.Right, bounds.Bottom), new PointD(targetBounds.Right, targetBounds.Bottom), flags);
			}
			else
			{
				startPt = this.canvas.KK(new PointD(bounds.Left, bounds.Top), flags);
				endPt = this.canvas.KK(new PointD(bounds.Right, bounds.Bottom), flags);
			}

			Q.Xd shapeItem = this.canvas.W(Q.Ko.Kq, Q.Kp.kJ, appearance.II(), appearance.IH(), startPt, endPt, state);

			newDrawItems.Add(shapeItem);

			foreach (Q.Xd drawItem in newDrawItems)
			{
				this.graphItemsByDrawItem.Add(drawItem, namespaceItem);
			}

			this.drawItemsByGraphItem.Add(namespaceItem, new DrawItemSet(newDrawItems));
		}

		/// <summary>
		/// Adds a node's shadow and shape items, optionally repeated as three stacked layers,
		/// followed by an optional label and image. Each item is recorded with its role code, so o
		/// can restyle shapes and shadows later.
		/// </summary>
		private void AddNodeItem(Q.IJ nodeItem, Q.Il highlighter, hoN visibilityKind, Q.Kz state)
		{
			List<Q.Xd> newDrawItems = new List<Q.Xd>();
			List<int> roles = new List<int>();

			Q.dJ appearance = this.appearanceProvider.qC(nodeItem);

			Q.XK keyFlags = (state == Q.Kz.Ir) ? Q.XK.None : Q.XK.Po;

			RectangleD bounds = nodeItem.AP();

			RectangleD targetBounds = RectangleD.Empty;

			if (highlighter != null)
			{
				if (state != Q.Kz.Ir)
				{
					RectangleD? item = highlighter.fK(nodeItem);
					targetBounds = item ?? RectangleD.Empty;
				}
				else
				{
					targetBounds = RectangleD.Empty;
				}

				// The highlighter position is used only when AK() has no value. Only X and Y are
				// taken from it, so the node keeps the size from AP().
				if (!nodeItem.AK().HasValue && !targetBounds.IsEmpty)
				{
					keyFlags |= Q.XK.zh;

					bounds.X = targetBounds.X;
					bounds.Y = targetBounds.Y;
				}
				else if (targetBounds.IsEmpty)
				{
					keyFlags |= Q.XK.F;

					targetBounds = bounds;
				}
			}
			else
			{
				if (state == Q.Kz.Selected)
				{
					keyFlags |= Q.XK.zh;
				}

				if (state == Q.Kz.Ir)
				{
					keyFlags |= Q.XK.F;
				}
			}

			double borderWidth;

			if (appearance.Rv() != null)
			{
				borderWidth = appearance.Rv().BF() ?? 1d;
			}
			else
			{
				borderWidth = 0;
			}

			bounds.Inflate(-borderWidth, -borderWidth);

			double offsetX = appearance.RF();
			double offsetY = appearance.RQ();
			// Stacking needs hoN.O and at least one non-zero offset from RF() or RQ().
			bool stacked = ((visibilityKind & hoN.O) != 0 && (offsetX != 0 || offsetY != 0));

			Q.Xp shadowPen = appearance.RR();

			if (shadowPen != null)
			{
				// A new Q.Xp is built from the shadow pen, and MI is given twice its BF(). o
				// repeats this same step when it restyles a node.
				shadowPen = new Q.Xp(shadowPen);
				shadowPen.MI(shadowPen.BF() * 2);
			}

			int labelColor = 0;

			if (stacked)
			{
				// The first layer's rectangle moves its left and top edges by two offsets and
				// keeps the right and bottom edges. Example: bounds (0,0)-(100,50) with offsets
				// 4,4 give LTRB(8,8,100,50), which is 92×42. X and Y then step back by one offset
				// per layer, so the three layers start at (8,8), (4,4) and (0,0).
				RectangleD shapeBounds = RectangleD.FromLTRB(bounds.X + offsetX * 2, bounds.Y + offsetY * 2, bounds.Right, bounds.Bottom);
				RectangleD targetShapeBounds = RectangleD.Empty;
				if (!targetBounds.IsEmpty)
				{
					targetShapeBounds = RectangleD.FromLTRB(targetBounds.X + offsetX * 2, targetBounds.Y + offsetY * 2, targetBounds.Right, targetBounds.Bottom);
				}

				// labelColor is overwritten on each layer. The label and image therefore use the
				// last layer's center point index.
				for (int layer = 0; layer < 3; layer++)
				{
					if (!targetBounds.IsEmpty)
					{
						labelColor = this.canvas.X(shapeBounds.CenterPoint, targetShapeBounds.CenterPoint, keyFlags);
					}
					else
					{
						labelColor = this.canvas.KK(shapeBounds.CenterPoint, keyFlags);
					}

					RectangleD shadowBounds = shapeBounds;

					// Each layer adds its shadow item first (role 1, kind Kq, shadow pen, no fill)
					// and then its shape item (role 0).
					Q.Xm shadowItem = this.canvas.O(Q.Ko.Kq, appearance.F() ?? Q.Kp.kJ, shadowPen, null, new SizeD(shadowBounds.Width, shadowBounds.Height), labelColor, state);
					newDrawItems.Add(shadowItem);
					roles.Add(1);

					Q.Xm shapeItem = this.canvas.O(Q.Ko.N, appearance.F() ?? Q.Kp.kJ, appearance.Rv(), appearance.Rj(), new SizeD(shapeBounds.Width, shapeBounds.Height), labelColor, state);
					newDrawItems.Add(shapeItem);
					roles.Add(0);

					shapeBounds.X -= offsetX;
					shapeBounds.Y -= offsetY;

					if (!targetBounds.IsEmpty)
					{
						targetShapeBounds.X -= offsetX;
						targetShapeBounds.Y -= offsetY;
					}
				}
			}
			else
			{
				if (!targetBounds.IsEmpty)
				{
					RectangleD shadowTarget = targetBounds;
					labelColor = this.canvas.X(bounds.CenterPoint, shadowTarget.CenterPoint, keyFlags);
				}
				else
				{
					labelColor = this.canvas.KK(bounds.CenterPoint, keyFlags);
				}

				RectangleD shadowBounds = bounds;

				Q.Xm shadowItem = this.canvas.O(Q.Ko.Kq, appearance.F() ?? Q.Kp.kJ, shadowPen, null, new SizeD(shadowBounds.Width, shadowBounds.Height), labelColor, state);
				newDrawItems.Add(shadowItem);
				roles.Add(1);

				Q.Xm shapeItem = this.canvas.O(Q.Ko.N, appearance.F() ?? Q.Kp.kJ, appearance.Rv(), appearance.Rj(), new SizeD(bounds.Width, bounds.Height), labelColor, state);
				newDrawItems.Add(shapeItem);
				roles.Add(0);
			}

			SizeD labelButtonSize = new SizeD();

			PointD labelButtonOffset = new PointD();

			Q.Xl labelButtonImage = this.appearanceProvider.qN(nodeItem);

			if (labelButtonImage != null)
			{
				labelButtonSize = this.canvas.gE(labelButtonImage);

				// The node's gap between image and text is borderWidth plus aea.Width. Example:
				// image 16×16, border 1, text 40 wide gives a label offset of 9.5 and an image
				// offset of (-29.5, -8); the image ends 3 units left of where the text starts at
				// -10.5.
				labelButtonOffset = new PointD((labelButtonSize.Width + borderWidth + this.aea.Width) / 2, 0);
			}

			string text = nodeItem.bO();

			// Without x or F, no label or image is made. With either flag, the image is still
			// placed when the text is empty, using a zero text size; the label (role 2) is always
			// added before the image (role 3).
			if ((visibilityKind & (hoN.x | hoN.F)) != 0)
			{
				SizeD textSize = new SizeD();

				if (!string.IsNullOrEmpty(text))
				{
					Q.Xf fonts = appearance.Ra();
					textSize = this.canvas.X(text, fonts);

					Q.Xd labelItem;

					if ((visibilityKind & hoN.F) != 0)
					{
						labelItem = this.canvas.r(Q.Ko.N, text, appearance.Ra(), labelColor, labelButtonOffset, state);
					}
					else
					{
						labelItem = this.canvas.b(Q.Ko.N, text, appearance.Ra(), labelColor, labelButtonOffset, state);
					}

					newDrawItems.Add(labelItem);
					roles.Add(2);
				}

				if (labelButtonImage != null)
				{
					PointD imageOffset = new PointD(-textSize.Width / 2 - borderWidth - this.aea.Width - labelButtonSize.Width + labelButtonOffset.X,
						-labelButtonSize.Height / 2);

					Q.XG imageItem = this.canvas.q(Q.Ko.N, labelButtonImage, labelColor, imageOffset, state);
					newDrawItems.Add(imageItem);
					roles.Add(3);
				}
			}

			foreach (Q.Xd drawItem in newDrawItems)
			{
				this.graphItemsByDrawItem.Add(drawItem, nodeItem);
			}

			// The roles list has one entry per draw item, so GetRole(index) lines up with
			// Items[index].
			this.drawItemsByGraphItem.Add(nodeItem, new DrawItemSet(newDrawItems, roles));
		}

		/// <summary>
		/// Q.XI items take the whole bI() through j, and any true result makes the method return
		/// true. Other items get only vB() through R, which never affects the result. An
		/// unregistered item returns false.
		/// </summary>
		public bool H(Q.In rootItem, Q.dC result, TimeSpan? snapshotTime)
		{
			bool changed = false;

			DrawItemSet item;

			if (this.drawItemsByGraphItem.TryGetValue(rootItem, out item))
			{
				Q.XI transitionItem;

				foreach (Q.Xd drawItem in item.Items)
				{
					transitionItem = drawItem as Q.XI;
					if (transitionItem != null)
					{
						if (transitionItem.j(result.bI(), snapshotTime))
						{
							changed = true;
						}
					}
					else
					{
						drawItem.R(result.bI().vB(), snapshotTime);
					}
				}

			}
			return changed;
		}

		public void o(Q.IJ nodeItem, Q.dJ result, TimeSpan? snapshotTime)
		{
			DrawItemSet item;

			if (this.drawItemsByGraphItem.TryGetValue(nodeItem, out item))
			{
				for (int index = 0; index < item.Items.Length; index++)
				{
					Q.Xd drawItem = item.Items[index];
					// Only items whose F() is Normal are restyled, so Selected and Ir items keep
					// their look. Labels, images and role -1 items match no case.
					if (drawItem.F() == Q.Kz.Normal)
					{
						int role = item.GetRole(index);
						switch (role)
						{
							case ShapeRole:
								{
									drawItem.R(result.Rv(), snapshotTime);
									drawItem.C(result.Rj(), snapshotTime);
									break;
								}
							case ShadowRole:
								{
									Q.Xp shadowPen = result.RR();
									if (shadowPen != null)
									{
										shadowPen = new Q.Xp(shadowPen);
										shadowPen.MI(shadowPen.BF() * 2);
									}
									drawItem.R(shadowPen, snapshotTime);
									break;
								}
						}
					}
				}
			}
		}

		/// <summary>
		/// Hit-tests with gQ and maps the hit draw item back to its graph item. It returns null on
		/// a miss or for a draw item this object did not register.
		/// </summary>
		public Q.IT Xw(PointD location)
		{
			Q.Xd drawItem = this.canvas.gQ(location);
			Q.IT item;

			if (drawItem != null && this.graphItemsByDrawItem.TryGetValue(drawItem, out item))
			{
				return item;
			}

			return null;
		}

		/// <summary>
		/// Returns kF() of the first Q.Xm in the set. In AddNodeItem that is the first layer's
		/// shadow item, which is added before its shape. Returns null when the node is unregistered
		/// or has no Q.Xm.
		/// </summary>
		public RectangleD? Xu(Q.IJ nodeItem)
		{
			DrawItemSet item;

			if (this.drawItemsByGraphItem.TryGetValue(nodeItem, out item))
			{
				for (int index = 0; index < item.Items.Length; index++)
				{
					Q.Xm shapeItem = item.Items[index] as Q.Xm;
					if (shapeItem != null)
					{
						return shapeItem.kF();
					}
				}
			}

			return null;
		}

		/// <summary>
		/// A null comment is measured as empty. Padding Q.XX.l is added only when the text has a
		/// size. A bitmap widens the result by its width plus adz.Width and raises the height to
		/// the bitmap's height if larger.
		/// </summary>
		public SizeD v(string comment, Q.Xl commentBitmap, Q.Xf fonts)
		{
			comment = comment ?? string.Empty;

			SizeD size = this.canvas.X(comment, fonts);
			if (!size.IsEmpty)
			{
				size.Width += Q.XX.l.Width;
				size.Height += Q.XX.l.Height;
			}

			if (commentBitmap != null)
			{
				SizeD imageSize = this.canvas.gE(commentBitmap);
				size.Width = size.Width + (imageSize.Width + this.adz.Width);
				size.Height = Math.Max(size.Height, imageSize.Height);
			}

			return size;
		}

		public SizeD L(string comment, Q.Xl commentBitmap, Q.dJ result)
		{
			// fonts.OK() and the pen's BF() are read with .Value, so both must have values or an
			// InvalidOperationException is thrown.
			lA.md(result, "appearance");

			comment = comment ?? string.Empty;

			Q.Xf fonts = this.canvas.BY(result.Ra());

			SizeD textSize = this.canvas.X(comment, fonts);
			double verticalPadding = fonts.OK().Value * 0.2;
			double horizontalPadding = fonts.OK().Value * 0.5;

			if (result.Rv() != null)
			{
				Q.Xp pen = this.canvas.Bw(result.Rv());
				double penWidth = pen.BF().Value;
				verticalPadding += penWidth * 2;
				horizontalPadding += penWidth * 2;
			}

			// Example: OK() of 10, text 60×14, no pen, no bitmap and zero offsets give a width of
			// 5+60=65 and a height of 2+14=16.
			double width = horizontalPadding + textSize.Width;
			double height = verticalPadding + textSize.Height;

			if (commentBitmap != null)
			{
				SizeD imageSize = this.canvas.gE(commentBitmap);
				width += (imageSize.Width + this.aea.Width * 2);
				height = Math.Max(imageSize.Height + this.aea.Height * 2, height);
			}

			width += result.RF() * 3;
			height += result.RQ() * 3;

			// For the IW shape, 0.4 of the height is added to the width; in the example above that
			// is 6.4, for a width of 71.4.
			if ((result.F() ?? Q.Kp.kJ) == Q.Kp.IW)
			{
				width += height / 2 * 0.8;
			}

			return new SizeD(width, height);
		}

		/// <summary>
		/// Rebuilds like W but with no highlighter or selection: every item is Normal, so each one
		/// carries only Po. Unlike W, it passes null to gW, calls neither VI nor BB, and does not
		/// touch the focus or view points.
		/// </summary>
		public void Ka(Q.IS graph, hoN visibilityKind)
		{
			lA.md(graph, "graph");

			if (visibilityKind == hoN.kZ)
			{
				return;
			}

			this.canvas.gW(null);
			try
			{
				this.graph = graph;
				this.drawItemsByGraphItem.Clear();
				this.graphItemsByDrawItem.Clear();

				foreach (Q.IQ layerItem in graph.yU())
				{
					AddNamespaceItem(layerItem, null, visibilityKind, Q.Kz.Normal);
				}

				foreach (Q.In rootItem in graph.F())
				{
					AddRootItem(rootItem, null, visibilityKind, Q.Kz.Normal);
				}

				foreach (Q.IJ nodeItem in graph.yy())
				{
					AddNodeItem(nodeItem, null, visibilityKind, Q.Kz.Normal);
				}

				if (itemsCreated != null)
				{
					itemsCreated(this, EventArgs.Empty);
				}
			}
			finally
			{
				this.canvas.gU();
			}
		}

		public void oQ()
		{
			this.canvas.Vj();
		}

		/// <summary>
		/// For an unregistered item, TryGetValue leaves the default DrawItemSet, so the method
		/// returns null instead of throwing.
		/// </summary>
		internal Q.Xd[] XJ(Q.IT graphItem)
		{
			DrawItemSet item;

			this.drawItemsByGraphItem.TryGetValue(graphItem, out item);

			return item.Items;
		}

		/// <summary>
		/// Gives each point's cumulative distance along the path as a fraction of the total.
		/// Example: (0,0), (3,4), (3,10) has lengths 5 and 6, so the fractions are 0, 5/11 and 1.
		/// An empty path throws at index 0, and a path whose points all coincide divides 0 by 0 and
		/// gives NaN.
		/// </summary>
		private static double[] GetLengthFractions(PointD[] path)
		{
			double totalLength = 0;
			double[] fractions = new double[path.Length];
			fractions[0] = 0;

			PointD last = path[0];
			for (int index = 1; index < path.Length; index++)
			{
				PointD point = path[index];

				double dx = point.X - last.X;
				double dy = point.Y - last.Y;
				totalLength += Math.Sqrt(dx * dx + dy * dy);
				fractions[index] = totalLength;

				last = point;
			}
			for (int index = 1; index < fractions.Length; index++)
			{
				fractions[index] /= totalLength;
			}

			return fractions;
		}

		/// <summary>
		/// Q.Xy.None matches any direction; otherwise both directions must be equal.
		/// </summary>
		private static bool IsCompatibleDirection(Q.Xy first, Q.Xy second)
		{
			if (first == Q.Xy.None || second == Q.Xy.None)
			{
				return true;
			}
			else
			{
				return first == second;
			}
		}

		/// <summary>
		/// Walks both paths together in order of length fraction and emits paired points, so the
		/// outputs always have equal length and start with both first points. A source point may be
		/// paired with the target's next point or with its last one, and a target point likewise.
		/// </summary>
		private void MergePaths(PointD[] sourcePath, PointD[] targetPath, out PointD[] mergedSource, out PointD[] mergedTarget)
		{
			double[] sourceFractions = GetLengthFractions(sourcePath);
			double[] targetFractions = GetLengthFractions(targetPath);

			List<PointD> sourcePoints = new List<PointD>();
			List<PointD> targetPoints = new List<PointD>();

			PointD lastSource = sourcePath[0];
			sourcePoints.Add(sourcePath[0]);
			PointD lastTarget = targetPath[0];
			targetPoints.Add(targetPath[0]);

			int sourceIndex = 0;
			int targetIndex = 0;
			while (sourceIndex < sourcePath.Length - 1 && targetIndex < targetPath.Length - 1)
			{
				double nextSourceFraction = sourceFractions[sourceIndex + 1];
				double nextTargetFraction = targetFractions[targetIndex + 1];
				// The path whose next point comes earlier advances. The other path advances too
				// only if its next point lies past that path's current fraction and the segment
				// directions from Q.XX.j are compatible; otherwise the step pairs with the other
				// path's last point.
				if (nextSourceFraction < nextTargetFraction)
				{
					PointD nextSource = sourcePath[sourceIndex + 1];
					Q.Xy direction = Q.XX.j(lastSource, nextSource);

					PointD nextTarget = targetPath[targetIndex + 1];
					if (nextSourceFraction > targetFractions[targetIndex] && IsCompatibleDirection(direction, Q.XX.j(lastTarget, nextTarget)))
					{
						sourcePoints.Add(nextSource);
						targetPoints.Add(nextTarget);
						lastTarget = nextTarget;
						targetIndex++;
					}
					else
					{
						sourcePoints.Add(nextSource);
						targetPoints.Add(lastTarget);
					}
					lastSource = nextSource;
					sourceIndex++;
				}
				else
				{
					PointD nextTarget = targetPath[targetIndex + 1];
					Q.Xy direction = Q.XX.j(lastTarget, nextTarget);

					PointD nextSource = sourcePath[sourceIndex + 1];
					if (nextTargetFraction > sourceFractions[sourceIndex] && IsCompatibleDirection(direction, Q.XX.j(lastSource, nextSource)))
					{
						targetPoints.Add(nextTarget);
						sourcePoints.Add(nextSource);
						lastSource = nextSource;
						sourceIndex++;
					}
					else
					{
						targetPoints.Add(nextTarget);
						sourcePoints.Add(lastSource);
					}
					lastTarget = nextTarget;
					targetIndex++;
				}
			}

			// Once one path is used up, the rest of the other path is paired with the last point
			// reached on the finished path.
			while (sourceIndex < sourcePath.Length - 1)
			{
				PointD nextSource = sourcePath[sourceIndex + 1];
				sourcePoints.Add(nextSource);
				targetPoints.Add(lastTarget);
				sourceIndex++;
			}

			while (targetIndex < targetPath.Length - 1)
			{
				PointD nextTarget = targetPath[targetIndex + 1];
				targetPoints.Add(nextTarget);
				sourcePoints.Add(lastSource);
				targetIndex++;
			}

			mergedSource = sourcePoints.ToArray();
			mergedTarget = targetPoints.ToArray();
		}
	}
}
