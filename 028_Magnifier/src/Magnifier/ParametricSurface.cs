/*
 * Builds a flat ring mesh. One angular sweep makes inner and outer rings of positions around one
 * center and of texture coordinates around another, and the texture rings can be flipped
 * vertically. MeshBuilder then joins neighbouring pairs into two triangles per segment. An
 * exponent of exactly 2 gives a circle, and any other exponent gives a superellipse curve.
 */
using System;
using System.Windows;

namespace Magnifier
{
	/// <summary>
	/// Builds a ring-shaped mesh around a center point, with texture coordinates
	/// taken from a second ring around another center point.
	/// </summary>
	internal sealed class ParametricSurface
	{
		private const int Segments = 40;

		private readonly Point positionCenter;
		private readonly Point textureCenter;
		private readonly double exponent;
		private bool mirrored;

		internal ParametricSurface(Point positionCenter, Point textureCenter, double exponent)
		{
			this.positionCenter = positionCenter;
			this.textureCenter = textureCenter;
			this.exponent = exponent;
		}

		internal void SetMirrored(bool value)
		{
			mirrored = value;
		}

		private static IPointMapper CreateMapper(double exponent)
		{
			if (exponent == 2.0)
				return new CirclePoint();
			return new SuperellipseCurve(exponent, true);
		}

		internal static Point[] BuildRingVertices(double innerRadius, double outerRadius, Point center, double exponent)
		{
			// Vertices alternate inner and outer for each of 41 angles. The last angle is 2π,
			// which repeats the first position and closes the ring at a seam.
			Point[] vertices = new Point[(Segments + 1) * 2];
			IPointMapper mapper = CreateMapper(exponent);
			int index = 0;
			for (int i = 0; i <= Segments; i++)
			{
				double angle = 2.0 * Math.PI * i / Segments;
				Point unit = mapper.MapPoint(angle);
				vertices[index++] = new Point(unit.X * innerRadius + center.X, unit.Y * innerRadius + center.Y);
				vertices[index++] = new Point(unit.X * outerRadius + center.X, unit.Y * outerRadius + center.Y);
			}
			return vertices;
		}

		private void AddRingIndices(VertexEmitter emitter)
		{
			for (int i = 0; i < Segments; i++)
			{
				int innerStart = i * 2;
				int outerStart = innerStart + 1;
				int innerEnd = innerStart + 2;
				int outerEnd = outerStart + 2;
				emitter.AddVertex(innerStart);
				emitter.AddVertex(outerStart);
				emitter.AddVertex(innerEnd);
				emitter.AddVertex(outerStart);
				emitter.AddVertex(outerEnd);
				emitter.AddVertex(innerEnd);
			}
		}

		private static Point[] MirrorVertically(Point[] points)
		{
			Point[] result = new Point[points.Length];
			for (int i = 0; i < points.Length; i++)
			{
				Point point = points[i];
				// Flips Y within the 0..1 texture space; for example, 0.2 becomes 0.8.
				result[i] = new Point(point.X, 1.0 - point.Y);
			}
			return result;
		}

		internal MeshData BuildMesh(double positionInner, double textureInner, double positionOuter, double textureOuter)
		{
			MeshBuilder builder = new MeshBuilder();
			Point[] positions = BuildRingVertices(positionInner, positionOuter, positionCenter, exponent);
			Point[] textures = BuildRingVertices(textureInner, textureOuter, textureCenter, exponent);
			if (mirrored)
				textures = MirrorVertically(textures);
			VertexEmitter emitter = builder.CreateSinkFromPoints(positions, textures);
			AddRingIndices(emitter);
			return builder.BuildMeshData();
		}
	}
}
