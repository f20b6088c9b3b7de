/*
 * Holds six numeric scaling settings for nodes and tells subscribers about changes through
 * INotifyPropertyChanged. Each setter compares the new value with its backing field. Only when
 * they differ does it store the value and raise PropertyChanged with the property's public name,
 * so bound views refresh only on real changes.
 */
using System.ComponentModel;

namespace GraphVisuals
{
    /// <summary>
    /// Observable set of scaling-properties for nodes.
    /// </summary>
    public class LayoutSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Backs MinSize, and the event raised for it carries the name MinSize rather than the
        /// field name.
        /// </summary>
        double size;
        double maxSize;
        double sizeRatio;
        double zoomFactor;
        double normPower;
        double innerRatio;

        public double ZoomFactor
        {
            get { return this.zoomFactor; }
            set
            {
                // An equal value skips both the store and the event; NaN never equals itself, so
                // assigning NaN again still raises the event.
                if (this.zoomFactor != value)
                {
                    this.zoomFactor = value;
                    OnPropertyChanged("ZoomFactor");
                }
            }
        }

        public double MinSize
        {
            get { return this.size; }
            set
            {
                if (this.size != value)
                {
                    this.size = value;
                    OnPropertyChanged("MinSize");
                }
            }
        }

        public double MaxSize
        {
            get { return this.maxSize; }
            set
            {
                if (this.maxSize != value)
                {
                    this.maxSize = value;
                    OnPropertyChanged("MaxSize");
                }
            }
        }

        public double SizeRatio
        {
            get { return this.sizeRatio; }
            set
            {
                if (this.sizeRatio != value)
                {
                    this.sizeRatio = value;
                    OnPropertyChanged("SizeRatio");
                }
            }
        }

        public double InnerRatio
        {
            get { return this.innerRatio; }
            set
            {
                if (this.innerRatio != value)
                {
                    this.innerRatio = value;
                    OnPropertyChanged("InnerRatio");
                }
            }
        }        
        
        public double NormPower
        {
            get { return this.normPower; }
            set
            {
                if (this.normPower != value)
                {
                    this.normPower = value;
                    OnPropertyChanged("NormPower");
                }
            }
        }

        /// <summary>
        /// Raises PropertyChanged with the given name; when no handler is attached, the call does
        /// nothing.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Starting values go straight into the fields, so building an instance raises no
        /// PropertyChanged events; MinSize starts at 200 and MaxSize at 400.
        /// </summary>
        public LayoutSettings()
        {
            size = 200;
            maxSize = 400;
            sizeRatio = 0.8;
            zoomFactor = 1;
            normPower = 2.0;
            innerRatio = 0.5;
        }
    }
}
