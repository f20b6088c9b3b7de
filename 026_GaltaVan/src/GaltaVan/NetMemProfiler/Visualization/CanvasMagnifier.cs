/*
 * Base for a magnifier drawn over an AnimatedCanvas, plus the observable settings that size it.
 * Every change the magnifier cares about ends in the abstract UpdateMagnifier: a new CenterPoint,
 * a new Visible value, a replaced Settings object, and any PropertyChanged raised by the current
 * settings. Subclasses draw the magnifier and map canvas points and rectangles into magnified
 * space through nullable results. The Radius helper derives the size from the container bounds and
 * the settings.
 */
using System;
using System.ComponentModel;

using GaltaVan.UI;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public abstract class CanvasMagnifier
    {
        private readonly AnimatedCanvas m_canvas;
        private PointD m_centerPoint;
        /// <summary>
        /// Never null. It starts as a default instance, and the Settings setter replaces null with
        /// a fresh one.
        /// </summary>
        private MagnifierSettings m_settings = new MagnifierSettings();

        private bool m_visible;

        protected CanvasMagnifier(AnimatedCanvas canvas)
        {
            m_canvas=canvas ;
            // This subscription ties the default settings to UpdateMagnifier. The Settings setter
            // moves it when the object is swapped.
            m_settings.PropertyChanged += settings_PropertyChanged;
        }


        public PointD CenterPoint
        {
            get
            {
                return m_centerPoint; 
            }
            set
            {
                // Equal assignments are ignored, so UpdateMagnifier runs only when the point
                // really moves. It runs even while Visible is false.
                if (m_centerPoint != value)
                {
                    m_centerPoint = value;
                    UpdateMagnifier();
                }
            }
        }

        public abstract void UpdateMagnifier();

        public abstract RectangleD? ToMagnifiedCanvas(RectangleD canvasRect);
        public abstract PointD? ToMagnifiedCanvas(PointD canvasRect);

        public MagnifierSettings Settings
        {
            get
            {
                return m_settings;
            }
            set
            {
                // Compared by reference. Assigning the current object does nothing. Because the
                // stored value is never null, assigning null always builds a new default instance
                // and triggers an update.
                if (m_settings != value)
                {
                    // The old settings are unhooked first, so later edits to an object no longer
                    // in use do not call UpdateMagnifier.
                    m_settings.PropertyChanged -= settings_PropertyChanged;
                    m_settings = value;
                    if (m_settings == null)
                    {
                        m_settings = new MagnifierSettings();
                    }
                    m_settings.PropertyChanged+=settings_PropertyChanged;
                    UpdateMagnifier();
                }
            }
        }

        protected double Radius
        {
            get
            {
                var containerSize = m_canvas.Container.TargetEffectiveContainerBounds.Size;

                // A 600 by 400 container with SizeRatio 0.8 gives 320, which lies inside 200..400,
                // so the radius is 160. A 200 by 200 container gives 160, which is raised to
                // MinSize 200, so the radius is 100.
                double radius = Math.Min(containerSize.Width, containerSize.Height)*Settings.SizeRatio;
                if (radius < Settings.MinSize)
                {
                    radius = Settings.MinSize;
                }
                // MaxSize is checked last, so if MinSize exceeds MaxSize the result is MaxSize.
                if (radius > Settings.MaxSize)
                {
                    radius = Settings.MaxSize;
                }
                // The clamped value is a diameter; halving it gives the radius.
                return radius/2;
            }
        }
        

        void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateMagnifier();
        }

        public bool Visible
        {
            get
            {
                return m_visible;
            }
            set
            {
                if (m_visible != value)
                {
                    m_visible = value;
                    UpdateMagnifier();
                }
            }
        }
    }
    /// <summary>
    /// Each property raises PropertyChanged with its own name, and only when the value actually
    /// changes. That is what drives CanvasMagnifier updates.
    /// </summary>
    public class MagnifierSettings : INotifyPropertyChanged
    {
        public MagnifierSettings()
        {
        }
        /// <summary>
        /// Defaults clamp the diameter to 200..400 at 0.8 of the container's smaller side.
        /// </summary>
        private double m_minSize = 200;
        private double m_maxSize = 400;
        private double m_sizeRatio = 0.8;
        private double m_zoomFactor = 1;
        private double m_normPower = 2;
        private double m_innerRatio = 0.5;

        public double ZoomFactor
        {
            get
            {
                return m_zoomFactor;
            }
            set
            {
                if (m_zoomFactor != value)
                {
                    m_zoomFactor = value;
                    RaisePropertyChanged("ZoomFactor");
                }
            }
        }

        public double MinSize
        {
            get
            {
                return m_minSize;
            }
            set
            {
                if (m_minSize != value)
                {
                    m_minSize = value;
                    RaisePropertyChanged("MinSize");
                }
            }
        }

        public double MaxSize
        {
            get
            {
                return m_maxSize;
            }
            set
            {
                if (m_maxSize != value)
                {
                    m_maxSize = value;
                    RaisePropertyChanged("MaxSize");
                }
            }
        }

        public double SizeRatio
        {
            get
            {
                return m_sizeRatio;
            }
            set
            {
                if (m_sizeRatio != value)
                {
                    m_sizeRatio = value;
                    RaisePropertyChanged("SizeRatio");
                }
            }
        }

        public double InnerRatio
        {
            get
            {
                return m_innerRatio;
            }
            set
            {
                if (m_innerRatio != value)
                {
                    m_innerRatio = value;
                    RaisePropertyChanged("InnerRatio");
                }
            }
        }

        public double NormPower
        {
            get
            {
                return m_normPower;
            }
            set
            {
                if (m_normPower != value)
                {
                    m_normPower = value;
                    RaisePropertyChanged("NormPower");
                }
            }
        }

        private void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
