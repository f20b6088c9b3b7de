/*
 * Feeds vertices to a MeshBuilder by index, pairing each position with the texture coordinate at
 * the same index in two parallel collections given at construction.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace GaltaVan.NetMemProfiler.Visualization.Magnifier
{
    class CoordinateMapBuilderContext
    {
        private readonly MeshBuilder m_meshBuilder;
        private readonly Point3DCollection m_posCoords;
        private readonly PointCollection m_texCoords;

        internal CoordinateMapBuilderContext(MeshBuilder meshBuilder, Point3DCollection posCoords, PointCollection texCoords)
        {
            this.m_meshBuilder = meshBuilder;
            this.m_posCoords = posCoords;
            this.m_texCoords = texCoords;
        }

        /// <summary>
        /// One index selects both entries, so the two collections must be in the same order and
        /// both hold an entry at index.
        /// </summary>
        internal void Add(int index)
        {
            this.m_meshBuilder.Add(this.m_posCoords[index], this.m_texCoords[index]);
        }
    }
}
