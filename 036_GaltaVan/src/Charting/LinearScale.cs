/*
 * Maps values linearly between two coordinate systems for one axis of a LinearScale. SetParameters
 * stores the layout (margin, origin, base range, extent, length, shift), and SetZoomOffset stores
 * zoom and offset. Both then call Recompute, which caches a scale and translation for TransformX,
 * their inverse for TransformY, and the visible range. GetVersion exposes a counter that rises
 * whenever zoom or offset change, or when SetParameters is passed newVersion.
 */
namespace Charting
{
    using T;
    using k;

    public sealed class LinearScale : Scale
    {
        private sealed class LinearTransform : ScaleTransformBase
        {
            internal LinearTransform(LinearScale owner, Axis axis) : base(owner)
            {
                m_zoom = 1.0;
                m_axis = axis;
            }

            public LinearScale GetOwner()
            {
                return (LinearScale)base.T;
            }

            internal void SetParameters(double margin, double origin, Interval baseRange, double extent, double length, double shift, bool newVersion)
            {
                m_margin = margin;
                m_origin = origin;
                m_baseRange = baseRange;
                m_extent = extent;
                m_length = length;
                m_shift = shift;
                if (newVersion)
                {
                    m_version++;
                }
                this.Recompute();
            }

            /// <summary>
            /// Nothing is recomputed and the version stays the same when both zoom and offset equal
            /// the stored values.
            /// </summary>
            internal void SetZoomOffset(double zoom, double offset)
            {
                if ((m_zoom != zoom) || (m_offset != offset))
                {
                    m_zoom = zoom;
                    m_offset = offset;
                    m_version++;
                    this.Recompute();
                }
            }

            internal double GetOffset()
            {
                return m_offset;
            }

            /// <summary>
            /// With zero length, every coefficient is set to 0 and both transforms return 0. For
            /// the X axis with origin, margin, shift and offset 0, extent 100, length 500 and zoom
            /// 1, m_scale is 0.2 and m_inverseScale is 5, so TransformX(250) is 50 and
            /// TransformY(50) is 250. The other branch negates both scales.
            /// </summary>
            private void Recompute()
            {
                if (m_length == 0.0)
                {
                    m_scale = 0.0;
                    m_translation = 0.0;
                    m_inverseScale = 0.0;
                    m_inverseTranslation = 0.0;
                }
                else if (m_axis == Axis.X)
                {
                    m_inverseScale = ((m_length / m_extent) / m_zoom);
                    m_inverseTranslation = m_origin - (((m_offset / m_zoom) + m_shift) * (m_length / m_extent)) - m_margin;
                    m_scale = (m_extent / m_length) * m_zoom;
                    m_translation = (((-m_origin + m_margin) * (m_extent / m_length)) * m_zoom) + (m_shift * m_zoom) + m_offset;
                }
                else
                {
                    m_inverseScale = -(m_length / m_extent) / m_zoom;
                    m_inverseTranslation = m_origin + (((m_offset / m_zoom) + m_shift) * (m_length / m_extent)) + m_margin;
                    m_scale = (-m_extent / m_length) * m_zoom;
                    m_translation = (((m_origin + m_margin) * (m_extent / m_length)) * m_zoom) + (m_shift * m_zoom) + m_offset;
                }
                // The visible range is the base range scaled by zoom and shifted by offset; base
                // [0, 10] with zoom 2 and offset 5 gives [5, 25].
                m_range = new Interval((m_baseRange.KY() * m_zoom) + m_offset, (m_baseRange.KV() * m_zoom) + m_offset);
            }

            public override int GetVersion()
            {
                return m_version;
            }

            public override double TransformX(double value)
            {
                return ((value * m_scale) + m_translation);
            }

            public override double TransformY(double value)
            {
                return ((value * m_inverseScale) + m_inverseTranslation);
            }

            public override Interval GetRange()
            {
                return m_range;
            }

            /// <summary>
            /// Two transforms are equal when they share an owner, zoom and offset; the version and
            /// layout parameters are not compared.
            /// </summary>
            public override bool Equals(ScaleTransformBase other)
            {
                var that = other as LinearTransform;
                return ((that != null) && ((that.GetOwner() == GetOwner()) && ((that.m_zoom == m_zoom) && (that.m_offset == m_offset))));
            }

            private Axis m_axis;
            private double m_zoom;
            private double m_offset;
            private double m_margin;
            private double m_origin;
            private Interval m_baseRange;
            private double m_extent;
            private double m_length;
            private double m_shift;
            private int m_version;
            private double m_scale;
            private double m_translation;
            private double m_inverseScale;
            private double m_inverseTranslation;
            private Interval m_range;
        }
    }
}
