/*
 * Immutable value carriers for layer navigation buttons. One holds a button's state: layer index,
 * position, and which of its two directions is enabled. The other two each hold a pressed button's
 * layer index and direction, once as EventArgs for events and once as a plain object. All fields
 * are readonly and are set only by the constructors.
 */
using System;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public class NavigationButtonState
    {
        /// <summary>
        /// Stores the four values as given, with no range checks on the index or the location.
        /// </summary>
        public NavigationButtonState(int layerIndex, double location,  bool leftEnabled, bool rightEnabled)
        {
            m_layerIndex = layerIndex;
            m_location = location;
            m_leftEnabled = leftEnabled;
            m_rightEnabled = rightEnabled;
        }

        public double Location
        {
            get { return m_location; }
        }

        public int LayerIndex
        {
            get { return m_layerIndex; }
        }

        public bool LeftEnabled
        {
            get { return m_leftEnabled; }
        }

        public bool RightEnabled
        {
            get { return m_rightEnabled; }
        }
   
        private readonly double m_location;
        private readonly int m_layerIndex;
        private readonly bool m_leftEnabled;
        private readonly bool m_rightEnabled;
    }

    /// <summary>
    /// Holds the same data as LayerButtonArgs but derives from EventArgs, so it can be passed
    /// through an EventHandler&lt;T&gt;.
    /// </summary>
    public class LayerButtonEventArgs : EventArgs
    {
        public LayerButtonEventArgs(int layerIndex, LayerButtonDirection direction)
        {
            m_layerIndex = layerIndex;
            m_direction = direction;
        }

        public int LayerIndex
        {
            get { return m_layerIndex; }
        }
        public LayerButtonDirection Direction
        {
            get { return m_direction; }
        }

        private readonly int m_layerIndex;
        private readonly LayerButtonDirection m_direction;
    }

    public class LayerButtonArgs
    {
        public LayerButtonArgs(int layerIndex, LayerButtonDirection direction)
        {
            m_layerIndex = layerIndex;
            m_direction = direction;
        }

        public int LayerIndex
        {
            get { return m_layerIndex; }
        }

        public LayerButtonDirection Direction
        {
            get { return m_direction; }
        }

        private readonly int m_layerIndex;
        private readonly LayerButtonDirection m_direction;

    }
}
