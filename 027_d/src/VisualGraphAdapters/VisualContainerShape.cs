/*
 * Wraps a layout node as a group shape whose bounds are written straight into that node and whose
 * child node shapes are kept in a mutable list.
 */
using System.Collections.Generic;

using O;
using GaltaVan.UI;

namespace VisualGraphAdapters
{
    internal sealed class VisualContainerShape : GraphShapeBase
    {
        internal VisualContainerShape(LayoutElement element, LayoutNode node, object tag) : base(tag)
        {
            children = new ChildShapeCollection();
            this.element = element;
            this.node = node;
        }

        #region Internal members

        internal LayoutElement GetLayoutElement()
        {
            return element;
        }

        #endregion

        /// <summary>
        /// Returns null until SetBounds has received a value, even though the node always has
        /// values that could be read.
        /// </summary>
        public override RectangleD? GetBounds()
        {
            if (hasBounds)
                return new RectangleD(node.Dl(), node.DR(), node.Du(), node.DC());

            return null;
        }

        /// <summary>
        /// Null only clears the flag, so the node keeps its last position and size; a later value
        /// overwrites both.
        /// </summary>
        public override void SetBounds(RectangleD? value)
        {
            if (value.HasValue)
            {
                node.p(value.Value.X, value.Value.Y);
                node.G(value.Value.Width, value.Value.Height);
                hasBounds = true;
            }
            else
            {
                hasBounds = false;
            }
        }

        /// <summary>
        /// The live collection is returned, so callers add and remove children on it directly.
        /// </summary>
        public override IList<NodeShapeBase> GetChildren()
        {
            return children;
        }

        #region Nested type: ChildShapeCollection

        private sealed class ChildShapeCollection : System.Collections.ObjectModel.Collection<NodeShapeBase>
        {
            public ChildShapeCollection()
            {
            }
        }

        #endregion

        #region Non-Public members

        private readonly ChildShapeCollection children;

        private readonly LayoutElement element;

        private readonly LayoutNode node;

        private bool hasBounds;

        #endregion
    }
}
