/*
 * Holds the three collections of a triangle mesh: vertex positions, the texture coordinate for
 * each vertex, and triangle indices into them. The fields are readonly references set once at
 * construction.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace GaltaVan.NetMemProfiler.Visualization.Magnifier
{
    class MeshData
    {
        internal readonly Point3DCollection Positions;
        internal readonly PointCollection TextureCoordinates;
        internal readonly Int32Collection TriangleIndices;

        internal MeshData(Point3DCollection positions, PointCollection textureCoordinates, Int32Collection triangleIndices)
        {
            this.Positions = positions;
            this.TextureCoordinates = textureCoordinates;
            this.TriangleIndices = triangleIndices;
        }
    }
}
