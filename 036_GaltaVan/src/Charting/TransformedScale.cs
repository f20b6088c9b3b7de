/*
 * Gives a TransformedScale a ScaleTransformBase view that forwards the mappings, range, range
 * application and zoom to the owning scale's GH, Ga, S, L and tP, so it holds no geometry of its
 * own.
 */
namespace Charting
{
    using T;
    using k;

    public abstract class TransformedScale : Scale
    {
        private sealed class ScaleTransform : ScaleTransformBase
        {
            internal ScaleTransform(TransformedScale scale, Axis axis) : base(scale)
            {
                m_scale = scale;
            }

            /// <summary>
            /// This is the only place the version changes, so GetVersion reports how often the
            /// owner has called Increment.
            /// </summary>
            internal void Increment()
            {
                m_version++;
            }

            public override int GetVersion()
            {
                return m_version;
            }

            public override double TransformX(double value)
            {
                return m_scale.GH(value);
            }

            public override double TransformY(double value)
            {
                return m_scale.Ga(value);
            }

            public override Interval GetRange()
            {
                return m_scale.S;
            }

            public override void ApplyRange(DataSampler first, DataSampler second)
            {
                m_scale.L(first, second);
            }

            public override void SetZoom(double zoom)
            {
                m_scale.tP(zoom);
            }

            /// <summary>
            /// Two transforms are equal exactly when they wrap the same scale instance.
            /// </summary>
            public override bool Equals(ScaleTransformBase other)
            {
                var that = other as ScaleTransform;
                return ((that != null) && (m_scale == that.m_scale));
            }

            private TransformedScale m_scale;
            private int m_version;
        }
    }
}
