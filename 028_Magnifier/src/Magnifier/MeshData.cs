/*
 * Groups a mesh's 3D positions, 2D points and triangle indices. The fields are readonly but hold
 * the caller's own collection objects, so later changes to those collections show through.
 */
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Magnifier
{
    internal sealed class MeshData
    {
        internal readonly Point3DCollection Positions;
        internal readonly PointCollection ShapeGeometry;
        internal readonly Int32Collection Indices;


        internal MeshData(Point3DCollection points3d,
                            PointCollection points2d,
                            Int32Collection triangleIndices)
        {
            this.Positions = points3d;
            this.ShapeGeometry = points2d;
            this.Indices = triangleIndices;
        }
    }
}
