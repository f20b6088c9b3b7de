using System;
using System.ComponentModel;
using GaltaVan.UI;

namespace d
{
    /// <summary>
    /// Base class for an element placed on a canvas region.
    /// </summary>
    public abstract class CanvasMagnifier
    {
        /// <summary>
        /// A default geometry object always exists, so InnerZoomLevel never sees a null geometry.
        /// </summary>
        private MagnifierSettings geomentry = new MagnifierSettings();
        private PointD location;
        private bool selected;
        private AnimatedCanvas canvas;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="canvasRegion"></param>
        protected CanvasMagnifier(AnimatedCanvas canvasRegion)
        {
            this.canvas = canvasRegion;
        }

        /// <summary>
        /// Called when one of the inner props are modified.
        /// </summary>
        public abstract void Refresh();

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        public PointD Location
        {
            get { return this.location; }
            set
            {
                // The cache is invalidated only when the location actually changes.
                if (this.location != value)
                {
                    this.location = value;
                    Refresh();
                }
            }
        }

        private void OnGeometryChanged(object sender, PropertyChangedEventArgs e)
        {
            this.Refresh();
        }

        /// <summary>
        /// Gets or sets the geometry settings.
        /// </summary>
        public MagnifierSettings Geometry
        {
            get { return this.geomentry; }
            set
            {
                if ((object)this.geomentry != (object)value)
                {
                    // The handler is unhooked from the old geometry before it is replaced, so the
                    // old object no longer triggers invalidation. The initial default geometry is
                    // never hooked, so this removal is a no-op the first time.
                    this.geomentry.PropertyChanged -= OnGeometryChanged;
                    this.geomentry = value;
                    // Assigning null installs a fresh default geometry, so the property never
                    // returns null.
                    if (this.geomentry == null)
                    {
                        this.geomentry = new MagnifierSettings();
                    }
                    this.geomentry.PropertyChanged += OnGeometryChanged;
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Gets the half size derived from the canvas region and the geometry settings.
        /// </summary>
        protected double InnerZoomLevel
        {
            get
            {
                // The smaller canvas side is scaled by SizeRatio and then clamped to the range
                // MinSize to MaxSize. For example, a 600x300 region with ratio 0.8 gives 240, so
                // the result is 120.
                SizeD cpSize = this.canvas.CanvasRegion.Size;
                double cpSizeDouble = Math.Min(cpSize.Width, cpSize.Height);
                double sizeFac = cpSizeDouble * geomentry.SizeRatio;
                if (sizeFac < geomentry.MinSize)
                    sizeFac = geomentry.MinSize;

                // The maximum is applied after the minimum, so it wins when MinSize is greater
                // than MaxSize.
                if (sizeFac > geomentry.MaxSize)
                    sizeFac = geomentry.MaxSize;

                return sizeFac / 2;
            }
        }

      
        /// <summary>
        /// Gets or sets whether the path is currently selected.
        /// </summary>
        public bool Selected
        {
            get { return this.selected; }
            set
            {
                if (this.selected != value)
                {
                    this.selected = value;
                    this.Refresh();
                }
            }
        }

        /// <summary>
        /// Returns the clip area.
        /// </summary>
        /// <param name="clipRect"></param>
        /// <returns>The clip area.</returns>
        public abstract RectangleD? MapRectangle(RectangleD clipRect);

        /// <summary>
        /// Returns the location.
        /// </summary>
        /// <param name="location"></param>
        /// <returns>The location.</returns>
        public abstract PointD? MapPoint(PointD location);
    }

    /// <summary>
    /// Holds geometry settings and notifies about their changes.
    /// </summary>
    public class MagnifierSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// The defaults are 200 to 400 for the clamp range and 0.8 for the ratio.
        /// </summary>
        private double minSize = 200;
        private double maxSize = 400;
        private double sizeRatio = 0.8;
        private double zoomFactor = 1.0;
        private double normPower = 2.0;
        private double innerRatio = 0.5;


        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="name"></param>
        private void OnPropertyChanged(string name)
        {
            // Every setter raises the event only when the value actually changes, so assigning the
            // same value is silent.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Gets or sets the zoom factor.
        /// </summary>
        public double ZoomFactorSize
        {
            get { return this.zoomFactor; }
            set 
            {
                if (zoomFactor != value)
                {
                    zoomFactor = value;
                    // The event name "ZoomFactor" differs from the property name ZoomFactorSize,
                    // so listeners that filter by property name must use "ZoomFactor".
                    OnPropertyChanged("ZoomFactor");
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum size.
        /// </summary>
        public double MinSize
        {
            get { return this.minSize; }
            set
            {
                if (minSize != value)
                {
                    minSize = value;
                    OnPropertyChanged("MinSize");
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum size.
        /// </summary>
        public double MaxSize
        {
            get { return this.maxSize; }
            set
            {
                if (maxSize != value)
                {
                    maxSize = value;
                    OnPropertyChanged("MaxSize");
                }
            }
        }

        /// <summary>
        /// Gets or sets the size ratio.
        /// </summary>
        public double SizeRatio
        {
            get { return this.sizeRatio; }
            set
            {
                if (sizeRatio != value)
                {
                    sizeRatio = value;
                    OnPropertyChanged("SizeRatio");
                }
            }
        }

        /// <summary>
        /// Gets or sets the inner ratio.
        /// </summary>
        public double InnerRatio
        {
            get { return this.innerRatio; }
            set
            {
                if (innerRatio != value)
                {
                    innerRatio = value;
                    OnPropertyChanged("InnerRatio");
                }
            }
        }

        /// <summary>
        /// Gets or sets the norm power.
        /// </summary>
        public double NormPower
        {
            get { return this.normPower; }
            set
            {
                if (normPower != value)
                {
                    normPower = value;
                    OnPropertyChanged("NormPower");
                }
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
