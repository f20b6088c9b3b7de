/*
 * Builds the ring-shaped mesh that maps one magnifier texture onto the lens. DoGenerateMesh walks
 * the sample radii from the ZoomMapper and makes one ring between each pair of consecutive radii,
 * the first starting at 0. It keeps only rings whose radius span the mapper reports as using the
 * requested texture, and joins them into one MeshData. GenerateMesh calls it once, or, once
 * SetMultiSampling has stored a sub-sample count of 2 or more, joins that many copies with texture
 * lookups shifted by fractions of a pixel. The multisampling fields are shared state, so they must
 * be set before GenerateMesh.
 */
using System.Windows;
using System.Windows.Media.Media3D;

namespace GaltaVan.NetMemProfiler.Visualization.Magnifier
{
    class MagnifierMeshBuilder
    {
        private readonly ZoomMapper m_zoomMapper;
        private readonly double m_normPower;

        /// <summary>
        /// Zero is the off state set by DisableMultiSampling; any value below 2 also gives a single
        /// mesh.
        /// </summary>
        private int m_numSubSamples = 0;
        private double m_pixelSize = 0;

        internal MagnifierMeshBuilder(ZoomMapper zoomMapper, double normPower)
        {
            m_zoomMapper = zoomMapper;
            m_normPower = normPower;
        }

        internal void SetMultiSampling(int numSubSamples, double pixelSize)
        {
            m_numSubSamples = numSubSamples;
            m_pixelSize = pixelSize;
        }

        internal void DisableMultiSampling()
        {
            m_numSubSamples = 0;
            m_pixelSize = 0;
        }

        private static bool Contains(int[] array, int value)
        {
            // Note, index in array is small, so do not worry about linear search
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i] == value)
                    return true;
            }

            return false;
        }

        private MeshData DoGenerateMesh(int indexTexture, double pixelOffset)
        {
            var sampleRadii = m_zoomMapper.EnumerateSampleRadii();

            var meshBuilder = new MeshBuilder();
            var ringBuilder = new RingBuilder(new Point(.5, .5), new Point(.5, .5), m_normPower);
            ringBuilder.FlipTextureCoords = true;

            for (int i = 0; i < sampleRadii.Length; i++)
            {
                // The first ring starts at radius 0, so the innermost piece reaches the centre.
                double radius0 = i == 0 ? 0 : sampleRadii[i - 1];
                double radius1 = sampleRadii[i];
                // Only the texture lookup radii are shifted; the ring geometry below keeps the
                // unshifted radii. The inner radius is clamped at 0 so a negative offset cannot
                // give a negative radius, while the outer one is not clamped.
                double adjustedRadius0 = System.Math.Max(radius0 + pixelOffset, 0);
                double adjustedRadius1 = radius1 + pixelOffset;
                if (Contains(m_zoomMapper.GetTextureIndices(adjustedRadius0, adjustedRadius1), indexTexture))
                {
                    double texCoord0 = m_zoomMapper.EvaluateTextureCoord(adjustedRadius0, indexTexture);
                    double texCoord1 = m_zoomMapper.EvaluateTextureCoord(adjustedRadius1, indexTexture);

                    // The texture coordinates are evaluated at the shifted radii, so each ring
                    // samples the texture slightly inward when the offset is negative.
                    var ringMesh = ringBuilder.CreateRing(radius0, texCoord0, radius1, texCoord1);
                    meshBuilder.AddMesh(ringMesh);
                }
            }

            var mesh = meshBuilder.CreateMeshData();
            return mesh;
        }

        internal MeshData GenerateMesh(int indexTexture)
        {
            if (m_numSubSamples < 2)
                return DoGenerateMesh(indexTexture, 0);

            //Generate a number of overlapping meshes sampling the texture over exactly 1 pixel
            var meshBuilder = new MeshBuilder();

            for (int i = 0; i < m_numSubSamples; i++)
            {
                // Dividing with numSubSamples, to get the requested slight overlap of the sampling
                double pixelOffset = -i * m_pixelSize / m_numSubSamples;
                var mesh = DoGenerateMesh(indexTexture, pixelOffset);
                meshBuilder.AddMesh(mesh);
            }

            var compositeMesh = meshBuilder.CreateMeshData();

            return compositeMesh;
        }
    }
}
