/*
 * Forwards one vertex at a time to a MeshBuilder. AddVertex reads the same index from the 3D and
 * 2D collections and passes both to meshBuilder.u, so the index must be valid in both.
 */
using System.Windows.Media.Media3D;

namespace Magnifier
{
    internal sealed class VertexEmitter
    {
        private readonly MeshBuilder meshBuilder;
        private readonly Point3DCollection points;
        private readonly System.Windows.Media.PointCollection points2;


        internal VertexEmitter(MeshBuilder meshBuilder, Point3DCollection points,
                                         System.Windows.Media.PointCollection points2)
        {
            this.meshBuilder = meshBuilder;
            this.points = points;
            this.points2 = points2;
        }


        internal void AddVertex(int ordinal)
        {
            meshBuilder.u(points[ordinal], points2[ordinal]);
        }
    }
}
