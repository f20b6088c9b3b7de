/*
 * Base for visual nodes, edges and groups; it holds an optional label and the model object behind
 * the element.
 */
using System;

namespace GaltaVan.NetMemProfiler.Visualization
{
    public abstract class VisualGraphElement
    {
        private string label;
        private object data;

        protected VisualGraphElement(string label, object data)
        {
            this.label = label;
            this.data = data;
        }

        /// <summary>
        /// Leaves label null, which Label still reads as an empty string.
        /// </summary>
        protected VisualGraphElement(object data)
        {
            this.data = data;
        }

        public object Data
        {
            get
            {
                return data;
            }
            // Protected, so only subclasses can replace the data; VisualEdge opens this through
            // SetData.
            protected set
            {
                data = value; 
            }
        }

        public string Label
        {
            get
            {
                return label ?? String.Empty;
            }
            set
            {
                label = value;
            }
        }

        /// <summary>
        /// Returns the data's text when data is present, and the type's default text otherwise.
        /// </summary>
        public override string ToString()
        {
            if (data != null)
            {
                return data.ToString();
            }
            return base.ToString();
        }
    }
}
