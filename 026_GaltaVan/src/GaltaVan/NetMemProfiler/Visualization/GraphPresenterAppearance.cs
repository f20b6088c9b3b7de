/*
 * Holds the colors used to draw graph nodes, groups, edges and node text, as a change-notifying
 * appearance object. Every setter follows the same steps: it compares with the stored value, and
 * only on a difference calls the base CheckFrozen, stores the value and raises PropertyChanged
 * named through CallerMemberName. Clone returns an independent copy made by the private copy
 * constructor, which assigns each of the 22 color fields.
 */
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public class GraphPresenterAppearance : CanvasAppearanceBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Defaults built with FromArgb are unnamed colors. Assigning a named color with the same
        /// ARGB values still counts as a change, because Color equality also compares whether a
        /// color is named.
        /// </summary>
        private Color baseNodeColor = Color.FromArgb(242, 242, 249);
        private Color baseReachableNodeColor = Color.FromArgb(255, 252, 227);
        /// <summary>
        /// These defaults are named colors, so only that same named color, not an ARGB-built equal,
        /// compares as unchanged.
        /// </summary>
        private Color defaultEdgeColor = Color.Gray;
        private Color groupFillColor = Color.FromArgb(240, 255, 255);
        private Color groupOutlineColor = Color.LightBlue;
        private Color hotPathEdgeColor = Color.Red;
        private Color hotReferenceEdgeEndColor = Color.Black;
        private Color hotReferenceEdgeStartColor = Color.Orange;
        private Color nodeOutlineColor = Color.Black;
        private Color nodeTextColor = Color.Black;
        /// <summary>
        /// Has the same ARGB value as shortestNodeColor, so both node kinds look alike until one of
        /// the two is changed.
        /// </summary>
        private Color nonShortestNodeColor = Color.FromArgb(231, 225, 254);
        private Color originBaseNodeColor = Color.FromArgb(255, 241, 236);
        private Color originNodeColor = Color.FromArgb(255, 214, 197);
        private Color reachableNodeColor = Color.FromArgb(255, 245, 159);
        private Color referrerBaseNodeColor = Color.FromArgb(242, 249, 232);
        private Color referrerNodeColor = Color.FromArgb(210, 235, 170);
        private Color rootNodeColor = Color.FromArgb(245, 245, 245);
        private Color secondaryNodeOutlineColor = Color.Gray;
        private Color secondaryNodeTextColor = Color.DimGray;
        private Color shortestNodeColor = Color.FromArgb(231, 225, 254);
        private Color shortestPathEdgeColor = Color.Black;
        private Color weakEdgeColor = Color.DarkGray;

        /// <summary>
        /// Every field keeps its initializer value.
        /// </summary>
        public GraphPresenterAppearance() { }

        /// <summary>
        /// Reachable only through Clone. Color is a struct, so the copy is fully independent.
        /// PropertyChanged subscribers are not carried over. A color field added to the class must
        /// also be copied here, or clones fall back to its default.
        /// </summary>
        GraphPresenterAppearance(GraphPresenterAppearance other)
        {
            this.groupFillColor = other.groupFillColor;
            this.groupOutlineColor = other.groupOutlineColor;
            this.hotPathEdgeColor = other.hotPathEdgeColor;

            this.baseNodeColor = other.baseNodeColor;
            this.baseReachableNodeColor = other.baseReachableNodeColor;
            this.defaultEdgeColor = other.defaultEdgeColor;
            this.hotReferenceEdgeEndColor = other.hotReferenceEdgeEndColor;
            this.hotReferenceEdgeStartColor = other.hotReferenceEdgeStartColor;
            this.nodeOutlineColor = other.nodeOutlineColor;
            this.nodeTextColor = other.nodeTextColor;
            this.nonShortestNodeColor = other.nonShortestNodeColor;
            this.originBaseNodeColor = other.originBaseNodeColor;
            this.originNodeColor = other.originNodeColor;
            this.reachableNodeColor = other.reachableNodeColor;
            this.referrerBaseNodeColor = other.referrerBaseNodeColor;
            this.referrerNodeColor = other.referrerNodeColor;
            this.rootNodeColor = other.rootNodeColor;
            this.secondaryNodeOutlineColor = other.secondaryNodeOutlineColor;
            this.secondaryNodeTextColor = other.secondaryNodeTextColor;
            this.shortestNodeColor = other.shortestNodeColor;
            this.shortestPathEdgeColor = other.shortestPathEdgeColor;
            this.weakEdgeColor = other.weakEdgeColor;
        }

        public Color BaseNodeColor
        {
            get { return this.baseNodeColor; }
            set
            {
                // The comparison comes before CheckFrozen, so assigning the current value to the
                // object raises nothing and skips CheckFrozen.
                if (this.baseNodeColor != value)
                {
                    this.CheckFrozen();
                    this.baseNodeColor = value;
                    // The notification fires only after the field holds the new value, so handlers
                    // that read BaseNodeColor see the update.
                    this.RaisePropertyChanged();
                }
            }
        }

        public Color BaseReachableNodeColor
        {
            get { return this.baseReachableNodeColor; }
            set
            {
                if (this.baseReachableNodeColor != value)
                {
                    this.CheckFrozen();
                    this.baseReachableNodeColor = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        public Color DefaultEdgeColor
        {
            get { return this.defaultEdgeColor; }
            set
            {
                if (this.defaultEdgeColor != value)
                {
                    this.CheckFrozen();
                    this.defaultEdgeColor = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        public Color GroupFillColor
        {
            get { return this.groupFillColor; }
            set
            {
                // Refers to the field without `this.` but uses the same backing field and the same
                // steps as the other setters.
                if (groupFillColor != value)
                {
                    this.CheckFrozen();
                    groupFillColor = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        public Color GroupOutlineColor
        {
            get { return this.groupOutlineColor; }
            set
            {
                if (this.groupOutlineColor != value)
                {
                    this.CheckFrozen();
                    this.groupOutlineColor = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        public Color HotPathEdgeColor
        {
            get { return this.hotPathEdgeColor; }
            set
            {
                if (this.hotPathEdgeColor != value)
                {
                    this.CheckFrozen();
                    this.hotPathEdgeColor = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The end and start edge colors are separate properties, so changing both raises two
        /// notifications, and a listener sees one updated before the other.
        /// </summary>
        public Color HotReferenceEdgeEndColor
        {
            get { return this.hotReferenceEdgeEndColor; }
            set
            {
                if (this.hotReferenceEdgeEndColor != value)
                {
                    this.CheckFrozen();
                    this.hotReferenceEdgeEndColor = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        public Color HotReferenceEdgeStartColor
        {
            get { return this.hotReferenceEdgeStartColor; }
            set
            {
                if (this.hotReferenceEdgeStartColor != value)
                {
                    this.CheckFrozen();
                    this.hotReferenceEdgeStartColor = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        public Color NodeOutlineColor
        {
            get { return this.nodeOutlineColor; }
            set
            {
                // Each property has its own backing field with no fallback between properties, so
                // changing NodeOutlineColor leaves SecondaryNodeOutlineColor unchanged.
                if (this.nodeOutlineColor != value)
                {
                    this.CheckFrozen();
                    this.nodeOutlineColor = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        public Color NodeTextColor
        {
            get { return this.nodeTextColor; }
            set
            {
                if (this.nodeTextColor != value)
                {
                    this.CheckFrozen();
                    this.nodeTextColor = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        public Color NonShortestNodeColor
        {
            get { return this.nonShortestNodeColor; }
            set
            {
                // Changing this color alone ends the default match with ShortestNodeColor; the
                // other property is not updated.
                if (this.nonShortestNodeColor != value)
                {
                    this.CheckFrozen();
                    this.nonShortestNodeColor = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        public Color OriginBaseNodeColor
        {
            get { return this.originBaseNodeColor; }
            set
            {
                // OriginBaseNodeColor and OriginNodeColor are stored separately, and setting one
                // never changes the other.
                if (this.originBaseNodeColor != value)
                {
                    this.CheckFrozen();
                    this.originBaseNodeColor = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        public Color OriginNodeColor
        {
            get { return this.originNodeColor; }
            set
            {
                if (this.originNodeColor != value)
                {
                    this.CheckFrozen();
                    this.originNodeColor = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        public Color ReachableNodeColor
        {
            get { return this.reachableNodeColor; }
            set
            {
                if (this.reachableNodeColor != value)
                {
                    this.CheckFrozen();
                    this.reachableNodeColor = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        public Color ReferrerBaseNodeColor
        {
            get { return this.referrerBaseNodeColor; }
            set
            {
                // Same compare, CheckFrozen, store and notify steps; an unchanged value raises no
                // PropertyChanged.
                if (this.referrerBaseNodeColor != value)
                {
                    this.CheckFrozen();
                    this.referrerBaseNodeColor = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        public Color ReferrerNodeColor
        {
            get { return this.referrerNodeColor; }
            set
            {
                if (this.referrerNodeColor != value)
                {
                    this.CheckFrozen();
                    this.referrerNodeColor = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        public Color RootNodeColor
        {
            get { return this.rootNodeColor; }
            set
            {
                if (this.rootNodeColor != value)
                {
                    this.CheckFrozen();
                    this.rootNodeColor = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        public Color SecondaryNodeOutlineColor
        {
            get { return this.secondaryNodeOutlineColor; }
            set
            {
                // Every property is a plain Color with no validation, so any ARGB value, including
                // a transparent one, is stored as given.
                if (this.secondaryNodeOutlineColor != value)
                {
                    this.CheckFrozen();
                    this.secondaryNodeOutlineColor = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        public Color SecondaryNodeTextColor
        {
            get { return this.secondaryNodeTextColor; }
            set
            {
                if (this.secondaryNodeTextColor != value)
                {
                    this.CheckFrozen();
                    this.secondaryNodeTextColor = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        public Color ShortestNodeColor
        {
            get { return this.shortestNodeColor; }
            set
            {
                // Assigning the ARGB value that ShortestNodeColor already holds, built with
                // FromArgb, counts as no change and raises nothing.
                if (this.shortestNodeColor != value)
                {
                    this.CheckFrozen();
                    this.shortestNodeColor = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        public Color ShortestPathEdgeColor
        {
            get { return this.shortestPathEdgeColor; }
            set
            {
                if (this.shortestPathEdgeColor != value)
                {
                    this.CheckFrozen();
                    this.shortestPathEdgeColor = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        public Color WeakEdgeColor
        {
            get { return this.weakEdgeColor; }
            set
            {
                // The last of the 22 color properties; each is matched by a field line in the copy
                // constructor.
                if (this.weakEdgeColor != value)
                {
                    this.CheckFrozen();
                    this.weakEdgeColor = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// When overridden in the derived class, returns a reasonably deep copy 
        /// of the appearance.
        /// </summary>
        public override CanvasAppearanceBase Clone()
        {
            // Returns the base type, so callers must cast to GraphPresenterAppearance to reach the
            // color properties.
            return new GraphPresenterAppearance(this);
        }

        /// <summary>
        /// Setters call this with no argument, so the compiler supplies the property name, for
        /// example "WeakEdgeColor", and renaming a property renames its notification too.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call reads the event once, and does nothing when no one is
            // subscribed.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
