/*
 * Builds WPF 3D meshes and samples a log-scaled response curve. MeshBuilder turns a stream of
 * corner positions and texture coordinates into shared vertex lists and an index list, where every
 * third corner closes a triangle. CreateSink wraps the builder and a pair of source collections in
 * a VertexEmitter, and AppendMesh feeds such an emitter with an existing mesh's indices.
 * BuildMeshData or BuildGeometry then packs the lists into WPF collections. ResponseSampler
 * inverts its weighted curve with NumericSolver.SolveNewton during construction, so its steps and
 * heights are fixed from then on.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;


namespace Magnifier
{
	/// <summary>
	/// Collects positions, texture coordinates and triangle indices into a mesh.
	/// Vertices that repeat are shared and triangles with repeated corners are dropped.
	/// </summary>
	internal sealed class MeshBuilder
	{
		/// <summary>
		/// Maps each distinct position and texture pair to its index in vertexCoords and
		/// textureCoords; those two lists grow together and stay in step.
		/// </summary>
		private readonly Dictionary<VertexKey, int> vertexIndices = new Dictionary<VertexKey, int>();
		private readonly List<Point3D> vertexCoords = new List<Point3D>();
		private readonly List<Point> textureCoords = new List<Point>();
		/// <summary>
		/// Holds three indices per triangle. Between AddVertex calls, a partial triangle may sit at
		/// the end.
		/// </summary>
		private readonly List<Int32> triangleIndices = new List<Int32>();

		/// <summary>
		/// Checks only the last three indices, so it must run right after a triangle is completed.
		/// It compares the pairs (0,1), (0,2) and (1,2); for example, indices 4,7,4 match on the
		/// first and last, so the whole triangle is removed while its vertices stay in the vertex
		/// lists.
		/// </summary>
		private void RemoveDegenerateTriangle()
		{
			int start = triangleIndices.Count - 3;
			for (int i = 0; i < 2; i++)
			{
				int first = triangleIndices[i + start];
				for (int j = i + 1; j < 3; j++)
				{
					int second = triangleIndices[j + start];
					if (first == second)
					{
						triangleIndices.RemoveRange(start, 3);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Adds a corner to the current triangle. Does only add vertices that doesn't already exist.
		/// </summary>
		internal void AddVertex(Point3D position, Point textureCoord)
		{
			VertexKey key = new VertexKey(position, textureCoord);
			int pointIndex;
			// A repeated position and texture pair reuses its stored index. The same position with
			// a different texture coordinate becomes a new vertex.
			if (!vertexIndices.TryGetValue(key, out pointIndex))
			{
				pointIndex = vertexCoords.Count;
				vertexCoords.Add(position);
				textureCoords.Add(textureCoord);
				vertexIndices.Add(key, pointIndex);
			}

			triangleIndices.Add(pointIndex);
			// The count is a multiple of three only after a triangle's third corner. Removal keeps
			// it a multiple of three, so later triangles stay aligned.
			if (triangleIndices.Count % 3 == 0)
				this.RemoveDegenerateTriangle();
		}

		internal VertexEmitter CreateSink(Point3DCollection positions, PointCollection textures)
		{
			return new VertexEmitter(this, positions, textures);
		}

		internal VertexEmitter CreateSinkFromArrays(Point3D[] positions, Point[] textures)
		{
			return CreateSink(new Point3DCollection(positions), new PointCollection(textures));
		}

		/// <summary>
		/// 2D positions become 3D points with Z = 0, so the mesh lies in the XY plane.
		/// </summary>
		internal VertexEmitter CreateSinkFromPoints(Point[] positions, Point[] textures)
		{
			Point3D[] points = ToPoint3DArray(positions);
			return CreateSinkFromArrays(points, textures);
		}

		/// <summary>
		/// Replays the mesh's index list one index at a time through an emitter over that mesh's
		/// own positions and texture coordinates.
		/// </summary>
		internal void AppendMesh(MeshData mesh)
		{
			VertexEmitter sink = CreateSink(mesh.Positions, mesh.ShapeGeometry);
			for (int i = 0; i < mesh.Indices.Count; i++)
			{
				sink.AddVertex(mesh.Indices[i]);
			}
		}

		private static Point3D ToPoint3D(Point point)
		{
			return new Point3D(point.X, point.Y, 0.0);
		}

		private static Point3D[] ToPoint3DArray(Point[] points)
		{
			Point3D[] result = new Point3D[points.Length];
			for (int i = 0; i < points.Length; i++)
			{
				result[i] = ToPoint3D(points[i]);
			}
			return result;
		}

		/// <summary>
		/// Builds new WPF collections from the current lists, so the builder can keep receiving
		/// corners afterward.
		/// </summary>
		internal MeshData BuildMeshData()
		{
			Point3DCollection points = new Point3DCollection(vertexCoords);
			PointCollection textures = new PointCollection(textureCoords);
			Int32Collection indices = new Int32Collection(triangleIndices);
			return new MeshData(points, textures, indices);
		}

		/// <summary>
		/// Assigns the MeshData collections to the geometry directly, with ShapeGeometry serving as
		/// the texture coordinates.
		/// </summary>
		internal static MeshGeometry3D ToGeometry(MeshData mesh)
		{
			MeshGeometry3D geom = new MeshGeometry3D();
			geom.Positions = mesh.Positions;
			geom.TextureCoordinates = mesh.ShapeGeometry;
			geom.TriangleIndices = mesh.Indices;
			return geom;
		}

		internal MeshGeometry3D BuildGeometry()
		{
			MeshData mesh = BuildMeshData();
			return ToGeometry(mesh);
		}

		private sealed class VertexKey
		{
			private readonly Point3D position;
			private readonly Point textureCoord;

			internal VertexKey(Point3D position, Point textureCoord)
			{
				this.position = position;
				this.textureCoord = textureCoord;
			}

			/// <summary>
			/// Compares position and texture coordinate exactly, with no tolerance, so corners that
			/// differ by rounding remain separate vertices.
			/// </summary>
			public override bool Equals(object obj)
			{
				VertexKey other = (VertexKey)obj;
				if (!position.Equals(other.position))
					return false;
				if (!Point.Equals(textureCoord, other.textureCoord))
					return false;
				return true;
			}

			public override int GetHashCode()
			{
				// Adding the two hashes agrees with Equals: equal keys have equal parts and
				// therefore equal sums.
				int hash = position.GetHashCode();
				hash += textureCoord.GetHashCode();
				return hash;
			}
		}
	}

	/// <summary>
	/// Samples a shaped, logarithmically scaled response between a minimum and a maximum value.
	/// </summary>
	internal sealed class ResponseSampler
	{
		readonly ScaleFunction function;
		readonly double minColorRange;
		readonly double maxColorRange;
		/// <summary>
		/// Holds the target curve values, one per step. The first and last entries also fix the
		/// ratios at both ends of the log transform.
		/// </summary>
		readonly double[] cumulativeStepSize;
		readonly EndpointMode extrapolatorMethod;
		readonly LogTransform transform;
		readonly double[] steps;
		double horizontalSize = 0.5;
		
		/// <summary>
		/// Order matters here: transform must exist before ComputeSteps inverts it, and steps must
		/// exist before ComputeHeights divides by them.
		/// </summary>
		internal ResponseSampler(ScaleFunction function, double minColorRange, double maxColorRange, double[] cumulativeStepSize, EndpointMode extrapolatorMethod)
		{
			this.function = function;
			this.minColorRange = minColorRange;
			this.maxColorRange = maxColorRange;
			this.cumulativeStepSize = cumulativeStepSize;
			this.extrapolatorMethod = extrapolatorMethod;
			transform = new LogTransform(function, minColorRange, maxColorRange, cumulativeStepSize[0], cumulativeStepSize[cumulativeStepSize.Length - 1]);
			steps = ComputeSteps();
			heights = ComputeHeights(steps);
		}

		internal int Count()
		{
			return heights.Length;
		}

		internal double UpperBound()
		{
			return maxColorRange;
		}

		double TotalFunc(double x)
		{
			return transform.Weighted(x);
		}

		/// <summary>
		/// Newton starts at the middle of the range, using a derivative step of one millionth of
		/// the maximum. For example, the range 1 to 100 starts at 50.5 with a delta of 0.0001.
		/// </summary>
		double InvertCurve(double size)
		{
			double minSearchSize = maxColorRange * 0.000001;
			double maxSearchSize = (minColorRange + maxColorRange) * 0.5;
			return NumericSolver.SolveNewton(new ScaleFunction(TotalFunc), size, maxSearchSize, minSearchSize, 20);

		}

		/// <summary>
		/// The endpoints are pinned to the range bounds without solving; only interior entries are
		/// inverted.
		/// </summary>
		private double UnconvertedSize(int i)
		{
			if (i == 0)
				return minColorRange;

			if (i == cumulativeStepSize.Length - 1)
				return maxColorRange;

			double targetSize = cumulativeStepSize[i];
			double convertedSize = InvertCurve(targetSize);
			return convertedSize;
		}

		private double[] ComputeSteps()
		{
			double[] steps = new double[cumulativeStepSize.Length];
			for (int i = 0; i < steps.Length; ++i)
			{
				steps[i] = UnconvertedSize(i);
			}
			return steps;
		}

		readonly double[] heights;

		/// <summary>
		/// Each height is a target value divided by the x that reaches it; at both ends that x is
		/// the range bound itself.
		/// </summary>
		private double[] ComputeHeights(double[] steps)
		{
			double[] heights = new double[steps.Length];
			for (int i = 0; i < heights.Length; ++i)
				heights[i] = cumulativeStepSize[i] / steps[i];

			return heights;
		}

		/// <summary>
		/// Scales the curve value at coordX by horizontalSize relative to the step's target. For
		/// example, a curve value of 8 and a target of 4 give 0.5 * 8 / 4 = 1.
		/// </summary>
		internal double WeightedValue(double coordX, int index)
		{
			double convertedSize = TotalFunc(coordX);
			double size = horizontalSize * convertedSize / cumulativeStepSize[index];
			return size;
		}

		internal double[] SampleGrid()
		{
			List<Double> newX = new List<double>();

			newX.Add(minColorRange);

			// Integer division spreads a budget of about 40 samples over the steps. For example, 5
			// steps give div 8, so each interval gets 7 interior points plus its end point.
			int div = 40 / steps.Length;

			for (int i = 0; i + 1 < steps.Length; ++i)
			{

				double x = steps[i];
				double x1 = steps[i + 1];

				// Stops once a step reaches the maximum, so no samples are added beyond it.
				if (x >= maxColorRange)
					break;

				for (int j = 1; j < div; ++j)
				{
					double posX1 = x + j * (x1 - x) / (div);
					newX.Add(posX1);
				}

				newX.Add(x1);

			}


			return newX.ToArray();
		}
		
		/// <summary>
		/// Returns the first index whose step is at least max. The next index is added only in
		/// JustLinear mode, and only when the first index is interior. An empty array means no step
		/// reaches max.
		/// </summary>
		internal Int32[] FindBracket(double min, double max)
		{
			List<Int32> cs = new List<int>();
			for (int i = 0; i < steps.Length; ++i)
			{
				double size = steps[i];
				if (size >= max)
				{
					cs.Add(i);
					if (this.extrapolatorMethod != EndpointMode.JustLinear || i+1 >= steps.Length || i <= 0)
						break;

					cs.Add(i + 1);
					break;
				}
			}
			return cs.ToArray();
		}

		/// <summary>
		/// Produces geometric spacing: 1 to 100 with 3 steps gives 1, 10, 100, because the middle
		/// logarithm is the mean of the end ones. Both ends are stored directly, so they avoid
		/// rounding through Log and Exp.
		/// </summary>
		internal static Double[] LogSpace(double minColorRange, double maxColorRange, int numSteps)
		{
			Double[] steps = new Double[numSteps];
			
			Double Log1 = Math.Log (minColorRange);
			Double Log2 = Math.Log (maxColorRange);

			steps[0] = minColorRange;
			steps[numSteps-1] = maxColorRange;
			for (int i = 1; i + 1 < numSteps; i++)
			{
				double loginterpol = Log1 + (Log2 - Log1) * i / (numSteps-1);
				double RealValue = Math.Exp(loginterpol);
				steps[i] = RealValue;
			}
			return steps;
		}

		/// <summary>
		/// Returns the value times a ratio whose logarithm moves from log(firstSize/minValue) to
		/// log(lastSize/maxValue) along the shaped position. If the shape maps 0 to 0 and 1 to 1,
		/// minValue gives firstSize and maxValue gives lastSize.
		/// </summary>
		private sealed class LogTransform
		{
			private readonly ScaleFunction function;
			private readonly double minValue;
			private readonly double maxValue;
			private readonly double firstSize;
			private readonly double lastSize;
			private readonly double firstRatio;
			private readonly double lastRatio;
			private readonly double logFirstRatio;
			private readonly double logLastRatio;

			internal LogTransform(ScaleFunction function, double minValue, double maxValue, double firstSize, double lastSize)
			{
				this.function = function;
				this.minValue = minValue;
				this.maxValue = maxValue;
				this.firstSize = firstSize;
				this.lastSize = lastSize;
				firstRatio = firstSize / minValue;
				lastRatio = lastSize / maxValue;
				logFirstRatio = Math.Log(firstRatio);
				logLastRatio = Math.Log(lastRatio);
			}

			internal double Interpolate(double value)
			{
				// Normalizes value to 0..1 over the range before shaping; values outside the range
				// give positions outside 0..1.
				double position = (value - minValue) / (maxValue - minValue);
				double shaped = function(position);
				double logRatio = logFirstRatio + shaped * (logLastRatio - logFirstRatio);
				double ratio = Math.Exp(logRatio);
				return ratio;
			}

			internal double Weighted(double value)
			{
				double ratio = Interpolate(value);
				double weighted = value * ratio;
				return weighted;
			}
		}
	}
}
