/*
 * Exposes a layout node as a node shape, writing location and size straight into the node and
 * tracking separately whether a location has been assigned.
 */
using O;
using GaltaVan.UI;

namespace VisualGraphAdapters
{
    internal sealed class VisualNodeShape : NodeShapeBase
    {
        internal VisualNodeShape(LayoutElement element, LayoutNode node, bool hasBounds,
                                 object tag)
            : base(tag)
        {
            this.element = element;
            this.node = node;
            this.hasBounds = hasBounds;
        }

        #region Internal members

        internal LayoutElement GetElement()
        {
            return this.element;
        }

        #endregion

        /// <summary>
        /// Reads the node whatever hasBounds says, unlike GetLocation.
        /// </summary>
        public override RectangleD GetBounds()
        {
            return new RectangleD(node.Dl(), node.DR(), node.Du(), node.DC());
        }

        public override void SetBounds(RectangleD value)
        {
            node.p(value.X, value.Y);
            node.G(value.Width, value.Height);
            hasBounds = true;
        }

        /// <summary>
        /// Null means no location has been set yet, or that it was cleared by SetLocation(null).
        /// </summary>
        public override PointD? GetLocation()
        {
            if (!hasBounds)
                return null;

            return new PointD(node.Dl(), node.DR());
        }

        /// <summary>
        /// Clearing only resets the flag and leaves the node's stored position unchanged.
        /// </summary>
        public override void SetLocation(PointD? value)
        {
            if (value.HasValue)
            {
                node.p(value.Value.X, value.Value.Y);
                hasBounds = true;
            }
            else
            {
                hasBounds = false;
            }
        }

        public override SizeD GetSize()
        {
            return new SizeD(node.Du(), node.DC());
        }

        /// <summary>
        /// Changes only the size and leaves hasBounds as it was, so a node that has a size but no
        /// location still reports null from GetLocation.
        /// </summary>
        public override void SetSize(SizeD value)
        {
            node.G(value.Width, value.Height);
        }

        #region Non-Public members

        private readonly LayoutElement element;

        private readonly LayoutNode node;

        private bool hasBounds;

        #endregion
    }
}
