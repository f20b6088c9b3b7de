/*
 * Accumulates a triangle mesh as positions, texture coordinates and triangle indices, keeping one
 * vertex for each distinct position/texture pair. Each Add appends one index. After every third
 * index, the triangle just completed is dropped if two of its corners are the same vertex.
 * CreateContext pairs this builder with a coordinate set in a CoordinateMapBuilderContext, whose
 * Add receives indices into that set. CreateMeshData snapshots the lists into WPF collections, and
 * CreateGeometry wraps them in a MeshGeometry3D.
 */
namespace GaltaVan.NetMemProfiler.Visualization.Magnifier
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

	class MeshBuilder
	{
		/// <summary>
		/// Key for merging vertices: two pairs are equal only when both the 3D position and the
		/// texture point are equal.
		/// </summary>
		private class PointPair
		{
			private readonly Point3D PosCoord;
			private readonly Point TexCoord;

			internal PointPair( Point3D posCoord, Point texCoord )
			{
				PosCoord = posCoord;
				TexCoord = texCoord;
			}

			public override bool Equals( object obj )
			{
				// Only PointPair instances are expected here; the cast throws for any other type.
				PointPair objPointPair = (PointPair)obj;

				if ( !this.PosCoord.Equals(objPointPair.PosCoord) )
					return false;

				if ( !Point.Equals(this.TexCoord, objPointPair.TexCoord) )
					return false;

				return true;
			}

			public override int GetHashCode()
			{
				// Summing the two hashes gives equal pairs equal hashes, as Equals requires.
				int hash = this.PosCoord.GetHashCode();
				hash += this.TexCoord.GetHashCode();
				return hash;
			}
		}

		/// <summary>
		/// Maps each distinct pair to its index in m_posCoords and m_texCoords, which always grow
		/// together.
		/// </summary>
		private readonly Dictionary<PointPair, int> m_pointIndices = new Dictionary<PointPair, int>();
		private readonly List<Point3D> m_posCoords = new List<Point3D>();
		private readonly List<Point> m_texCoords = new List<Point>();
		/// <summary>
		/// Flat list with three entries per triangle, each an index into the vertex lists.
		/// </summary>
		private readonly List<int> m_triangleIndices = new List<int>();

		public MeshBuilder()
		{
		}

		/// <summary>
		/// Inspects the last three indices, the triangle just completed, and removes all three if
		/// any two match; e.g. 4, 7, 4 is removed and the count stays a multiple of three. Vertices
		/// added for that triangle remain in the vertex lists.
		/// </summary>
		private void CheckNullTriangleAdded()
		{
			int startTriangleIndex = m_triangleIndices.Count - 3;

			for ( int i = 0; i < 2; ++i )
			{
				int indexA = m_triangleIndices[i + startTriangleIndex];

				for ( int j = i + 1; j < 3; ++j )
				{
					int indexB = m_triangleIndices[j + startTriangleIndex];
					if ( indexA == indexB )
					{
						m_triangleIndices.RemoveRange(startTriangleIndex, 3);
						// Abort
						return;
					}
				}
			}
		}

		internal void Add( Point3D posCoord, Point texCoord )
		{
			PointPair pointPair = new PointPair(posCoord, texCoord);

			int index;
			// A repeated pair reuses its earlier index instead of adding a duplicate vertex.
			if ( !m_pointIndices.TryGetValue(pointPair, out index) )
			{
				index = m_posCoords.Count;
				m_posCoords.Add(posCoord);
				m_texCoords.Add(texCoord);
				m_pointIndices.Add(pointPair, index);
			}

			this.m_triangleIndices.Add(index);
			if ( (this.m_triangleIndices.Count % 3) == 0 )
			{
				CheckNullTriangleAdded();
			}
		}

		internal void Add( Point posCoord, Point texCoord )
		{
			Point3D posCoord3d = ConvertTo3D(posCoord);
			this.Add(posCoord3d, texCoord);
		}

		internal CoordinateMapBuilderContext CreateContext( Point3DCollection posCoords, PointCollection texCoords )
		{
			return new CoordinateMapBuilderContext(this, posCoords, texCoords);
		}

		internal CoordinateMapBuilderContext CreateContext( Point3D[] posCoords, Point[] texCoords )
		{
			return this.CreateContext(new Point3DCollection(posCoords), new PointCollection(texCoords));
		}

		internal CoordinateMapBuilderContext CreateContext( Point[] posCoords, Point[] texCoords )
		{
			Point3D[] pos2D = ConvertTo3D(posCoords);
			return CreateContext(pos2D, texCoords);
		}

		/// <summary>
		/// Replays every triangle index of meshData, in order, through a context over meshData's
		/// own positions and texture coordinates.
		/// </summary>
		internal void AddMesh( MeshData meshData )
		{
			CoordinateMapBuilderContext context = this.CreateContext(meshData.Positions, meshData.TextureCoordinates);
			for ( int i = 0; i < meshData.TriangleIndices.Count; ++i )
			{
				context.Add(meshData.TriangleIndices[i]);
			}
		}

		/// <summary>
		/// Flat 2D positions are placed in the z = 0 plane.
		/// </summary>
		private static Point3D ConvertTo3D( Point pt )
		{
			return new Point3D(pt.X, pt.Y, 0);
		}

		private static Point3D[] ConvertTo3D( Point[] pts )
		{
			Point3D[] pts3d = new Point3D[pts.Length];
			for ( int i = 0; i < pts.Length; ++i )
			{
				pts3d[i] = ConvertTo3D(pts[i]);
			}

			return pts3d;
		}

		internal MeshData CreateMeshData()
		{
			// Builds new collections from the lists' current contents, so MeshData reflects only
			// what was added up to this call.
			Point3DCollection posCoords = new Point3DCollection(m_posCoords);
			PointCollection texCoords = new PointCollection(m_texCoords);
			Int32Collection triCoords = new Int32Collection(m_triangleIndices);
			return new MeshData(posCoords, texCoords, triCoords);
		}

		/// <summary>
		/// The static overload builds geometry from any MeshData; the instance overload below first
		/// snapshots this builder.
		/// </summary>
		internal static MeshGeometry3D CreateGeometry( MeshData meshData )
		{
			MeshGeometry3D geo = new MeshGeometry3D();
			geo.Positions = meshData.Positions;
			geo.TextureCoordinates = meshData.TextureCoordinates;
			geo.TriangleIndices = meshData.TriangleIndices;
			return geo;
		}

		internal MeshGeometry3D CreateGeometry()
		{
			MeshData meshData = CreateMeshData();
			return CreateGeometry(meshData);
		}
	}
}
