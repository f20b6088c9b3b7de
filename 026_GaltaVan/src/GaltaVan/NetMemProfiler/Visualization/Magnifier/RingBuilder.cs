/*
 * Builds a flat ring mesh whose positions and texture coordinates are sampled on matching rings,
 * so one annulus of texture is drawn onto another. GeneratePointStrip samples ThetaResolution + 1
 * angles around a shape chosen by normPower, which is a circle at 2 and otherwise a
 * SquareCircleFunction with angle redistribution, and emits an inner and an outer point per angle.
 * CreateRing builds one strip for positions and one for texture coordinates, optionally flips the
 * texture strip vertically, and feeds strip indices through a MeshBuilder context, two triangles
 * per angular step.
 */
namespace GaltaVan.NetMemProfiler.Visualization.Magnifier
{
	using System;
	using System.Windows;

	internal class RingBuilder
	{
		private const double DefaultNormPower = 2.0;
		private const int ThetaResolution = 40;

		private readonly Point m_posOrigin;
		private readonly Point m_texOrigin;
		private readonly double m_normPower;
		/// <summary>
		/// When true, CreateRing mirrors texture y as 1 - y; it must be set before CreateRing is
		/// called.
		/// </summary>
		private bool m_flipTextureCoords;

		internal RingBuilder( Point posOrigin, Point texOrigin, double normPower )
		{
			m_posOrigin = posOrigin;
			m_texOrigin = texOrigin;
			m_normPower = normPower;
		}

		internal RingBuilder( Point posOrigin, Point texOrigin ) :
				this(posOrigin, texOrigin, DefaultNormPower)
		{
		}

		internal bool FlipTextureCoords
		{
			get
			{
				return m_flipTextureCoords;
			}

			set
			{
				m_flipTextureCoords = value;
			}
		}

		private static IPolarFunction CreatePolarFunction( double normPower )
		{
			// Exact comparison: only 2.0 selects the plain unit circle.
			if ( normPower == 2.0 )
			{
				return new CircleFunction();
			}
			else
			{
				return new SquareCircleFunction(normPower, true);
			}
		}

		internal static Point[] GeneratePointStrip( double innerRadius, double outerRadius, Point origin, double normPower )
		{
			// The extra angle closes the ring: index 40 gives theta = 2π, repeating the start, so
			// the strip holds 82 points.
			Point[] points = new Point[(ThetaResolution + 1) * 2];
			IPolarFunction polarFunction = CreatePolarFunction(normPower);

			int indexPoint = 0;
			for ( int indexTheta = 0; indexTheta <= ThetaResolution; ++indexTheta )
			{
				double theta = (2 * Math.PI * indexTheta) / ThetaResolution;

				Point p = polarFunction.Evaluate(theta);
				// Inner point at the even index, outer at the odd one; both scale the same shape
				// point, so they lie on one ray from the origin.
				points[indexPoint++] = new Point(p.X * innerRadius + origin.X, p.Y * innerRadius + origin.Y);
				points[indexPoint++] = new Point(p.X * outerRadius + origin.X, p.Y * outerRadius + origin.Y);
			}

			return points;
		}

		internal static Point[] GeneratePointStrip( double innerRadius, double outerRadius, Point origin )
		{

			return GeneratePointStrip(innerRadius, outerRadius, origin, DefaultNormPower);
		}

		private void AddTriangleIndices( CoordinateMapBuilderContext context )
		{
			// Add the mesh indices. Two triangles are added for 
			// each step around the ring
			for ( int indexStrip = 0; indexStrip < ThetaResolution; ++indexStrip )
			{
				// Absolute indices for this rectangle - there are two indices
				// for each angular step, alternating between inner and outer
				// radii.
				int indexA = indexStrip * 2;
				int indexB = indexA + 1;
				int indexC = indexA + 2;
				int indexD = indexB + 2;

				// For step 0, A = 0 and B = 1 are inner and outer at angle 0, and C = 2 and D = 3
				// are at the next angle, giving triangles (0, 1, 2) and (1, 3, 2); the last step
				// uses indices 78 to 81, the duplicated closing angle.
				context.Add(indexA);
				context.Add(indexB);
				context.Add(indexC);
				context.Add(indexB);
				context.Add(indexD);
				context.Add(indexC);
			}
		}

		private static Point[] FlipVertically( Point[] pts )
		{
			Point[] ptsFlipped = new Point[pts.Length];
			for ( int i = 0; i < pts.Length; ++i )
			{
				Point pt = pts[i];
				// Mirrors about 0.5, e.g. y = 0.2 becomes 0.8.
				ptsFlipped[i] = new Point(pt.X, 1.0 - pt.Y);
			}

			return ptsFlipped;
		}

		internal MeshData CreateRing(
				double innerRadius,
				double innerTexRadius,
				double outerRadius,
				double outerTexRadius )
		{
			MeshBuilder meshBuilder = new MeshBuilder();
			Point[] posCoords = GeneratePointStrip(innerRadius, outerRadius, m_posOrigin, m_normPower);
			// Texture points use the same angles and shape as positions, so vertex i of each strip
			// corresponds.
			Point[] texCoords = GeneratePointStrip(innerTexRadius, outerTexRadius, m_texOrigin, m_normPower);
			if( m_flipTextureCoords )
				texCoords = FlipVertically(texCoords);
			CoordinateMapBuilderContext context = meshBuilder.CreateContext(posCoords, texCoords);
			this.AddTriangleIndices(context);
			return meshBuilder.CreateMeshData();
		}
	}
}
