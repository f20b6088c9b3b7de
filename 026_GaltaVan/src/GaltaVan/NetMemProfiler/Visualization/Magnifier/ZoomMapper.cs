/*
 * Plans a magnifier between an inner and an outer radius, using a series of textures that each
 * cover their own viewport extent. ZoomCoordEvaluator gives the zoom factor at a radius by
 * interpolating the logs of the end zoom factors with a smooth step. The zoomed coordinate is the
 * radius times that factor. The constructor inverts this mapping with SimpleNewtonRaphsonSolver to
 * find the radius at which each intermediate texture's extent is reached, then stores each
 * texture's extent/radius ratio. The other methods use those radii to choose textures for a band,
 * blend them by alpha, turn radii into texture coordinates and list sample radii for meshing.
 */
namespace GaltaVan.NetMemProfiler.Visualization.Magnifier
{
	using System;
	using System.Collections.Generic;
	using System.Windows;

	class ZoomMapper
	{
		private const int ApproxNumSampleRadii = 40;

		private class ZoomCoordEvaluator
		{
			private readonly ScalarFunction m_smoothStep;
			private readonly double m_innerRadius;
			private readonly double m_outerRadius;
			private readonly double m_innerViewportExtent;
			private readonly double m_outerViewportExtent;
			private readonly double m_innerZoomFactor;
			private readonly double m_outerZoomFactor;
			private readonly double m_lnInnerZoomFactor;
			private readonly double m_lnOuterZoomFactor;

			internal ZoomCoordEvaluator(
					ScalarFunction smoothStep,
					double innerRadius,
					double outerRadius,
					double innerViewportExtent,
					double outerViewportExtent )
			{
				m_smoothStep = smoothStep;
				m_innerRadius = innerRadius;
				m_outerRadius = outerRadius;
				m_innerViewportExtent = innerViewportExtent;
				m_outerViewportExtent = outerViewportExtent;

				// Each end factor is extent over radius, e.g. extent 0.05 at radius 0.1 gives 0.5;
				// the logs below need both ratios to be positive.
				m_innerZoomFactor = innerViewportExtent / innerRadius;
				m_outerZoomFactor = outerViewportExtent / outerRadius;

				m_lnInnerZoomFactor = Math.Log(m_innerZoomFactor);
				m_lnOuterZoomFactor = Math.Log(m_outerZoomFactor);
			}

			internal double EvaluateZoomFactor( double radius )
			{
				// normR is 0 at the inner radius and 1 at the outer; interpolating logs makes the
				// factor geometric, e.g. end factors 0.5 and 2 with a step of 0.5 give exp((ln 0.5
				// + ln 2) / 2) = 1.
				double normR = (radius - m_innerRadius) / (m_outerRadius - m_innerRadius);
				double stepR = m_smoothStep(normR);
				double zoomFactor = Math.Exp(m_lnInnerZoomFactor + stepR * (m_lnOuterZoomFactor - m_lnInnerZoomFactor));
				return zoomFactor;
			}

			internal double EvuluateZoomCoord( double radius )
			{
				double zoomFactor = EvaluateZoomFactor(radius);
				return radius * zoomFactor;
			}
		}

		private readonly ScalarFunction m_smoothStep;
		private readonly double m_innerRadius;
		private readonly double m_outerRadius;
		private readonly double[] m_textureViewportExtents;
		private readonly ZoomMapMode m_zoomMapMode;
		private readonly ZoomCoordEvaluator m_zoomCoordEvaluator;
		/// <summary>
		/// Scales EvaluateTextureCoord: a zoomed coordinate equal to a texture's extent maps to
		/// this radius.
		/// </summary>
		private double m_outerTexRadius = 0.5;
		private readonly double[] m_textureRadii;
		private readonly double[] m_textureZoomFactors;

		internal ZoomMapper(
		  ScalarFunction smoothStep,
		  double innerRadius,
		  double outerRadius,
		  double[] textureViewportExtents,
		  ZoomMapMode zoomMapMode )
		{
			m_smoothStep = smoothStep;
			m_innerRadius = innerRadius;
			m_outerRadius = outerRadius;
			m_textureViewportExtents = textureViewportExtents;
			m_zoomMapMode = zoomMapMode;
			// End factors come from the first and last extents, so the array needs at least one
			// entry; the evaluator must exist before CalculateTextureRadii, which solves through
			// it.
			m_zoomCoordEvaluator = new ZoomCoordEvaluator(smoothStep, innerRadius, outerRadius, textureViewportExtents[0], textureViewportExtents[textureViewportExtents.Length - 1]);
			m_textureRadii = CalculateTextureRadii();
			m_textureZoomFactors = CalculateZoomFactors(m_textureRadii);
		}

		internal ZoomMapper(
				ScalarFunction smoothStep,
				double innerRadius,
				double[] textureViewportExtents,
				ZoomMapMode zoomMapMode ) :
						this(smoothStep, innerRadius, 0.5, textureViewportExtents, zoomMapMode)
		{
		}

		internal int NumTextures
		{
			get
			{
				return m_textureZoomFactors.Length;
			}
		}

		internal double OuterRadius
		{
			get
			{
				return m_outerRadius;
			}
		}

		internal double InnerRadius
		{
			get
			{
				return m_innerRadius;
			}
		}

		internal double OuterTextureRadius
		{
			get
			{
				return m_outerTexRadius;
			}

			set
			{
				m_outerTexRadius = value;
			}
		}


		private double EvaluateZoomFactor( double radius )
		{
			return m_zoomCoordEvaluator.EvaluateZoomFactor(radius);
		}

		private double EvaluateZoomedCoord( double radius )
		{
			return m_zoomCoordEvaluator.EvuluateZoomCoord(radius);
		}

		private double LocateZoomCoord( double zoomCoord )
		{
			// The slope step scales with the outer radius; the first guess is the midpoint of the
			// two radii.
			double epsilon = m_outerRadius * 1e-6;
			double xGuess = (m_innerRadius + m_outerRadius) * 0.5;
			return SimpleNewtonRaphsonSolver.Solve(EvaluateZoomedCoord, zoomCoord, xGuess, epsilon, 20);
		}

		private double CalculateTextureRadius( int indexTexture )
		{
			// The end textures are pinned to the inner and outer radii, matching the evaluator's
			// end extents without solving.
			if ( indexTexture == 0 )
			{
				return m_innerRadius;
			}

			if ( indexTexture == (m_textureViewportExtents.Length - 1) )
			{
				return m_outerRadius;
			}

			double texViewportExtent = this.m_textureViewportExtents[indexTexture];
			// An intermediate texture gets the radius whose zoomed coordinate equals its extent.
			return LocateZoomCoord(texViewportExtent);
		}

		private double[] CalculateTextureRadii()
		{
			double[] textureRadii = new double[m_textureViewportExtents.Length];
			for ( int i = 0; i < textureRadii.Length; ++i )
			{
				textureRadii[i] = CalculateTextureRadius(i);
			}

			return textureRadii;
		}

		private double[] CalculateZoomFactors( double[] textureRadii )
		{
			double[] zoomFactors = new double[textureRadii.Length];
			for ( int i = 0; i < textureRadii.Length; ++i )
			{
				// For intermediate textures this ratio equals the evaluator's zoom factor at that
				// radius, up to solver accuracy.
				double zf = m_textureViewportExtents[i] / textureRadii[i];
				zoomFactors[i] = zf;
			}
			return zoomFactors;
		}


		/// <summary>
		/// Texture 0 is opaque up to its radius and clear beyond. Texture i is opaque inside the
		/// previous texture's radius, clear outside its own, and falls linearly between them, e.g.
		/// radii 0.2 and 0.3 give 0.5 at 0.25. A zero-width or inverted band counts as opaque.
		/// </summary>
		internal double EvaluateAlpha( double radius, int indexTexture )
		{
			if ( indexTexture == 0 )
			{
				if ( radius <= m_textureRadii[0] )
					return 1;

				return 0;
			}

			double outerRadius = m_textureRadii[indexTexture];
			double innerRadius = m_textureRadii[indexTexture - 1];
			if ( radius < innerRadius )
				return 1;

			if ( radius > outerRadius )
				return 0;

			if ( innerRadius >= outerRadius )
			{
				return 1;
			}

			return (outerRadius - radius) / (outerRadius - innerRadius);
		}

		internal double EvaluateTextureCoord( double radius, int indexTexture )
		{
			double zoomedCoord = EvaluateZoomedCoord(radius);
			// Dividing by this texture's extent makes coordinates per texture, e.g. extent 0.4,
			// zoomed 0.2 and outer texture radius 0.5 give 0.25.
			return (m_outerTexRadius * zoomedCoord) / (m_textureViewportExtents[indexTexture]);
		}

		internal double[] EnumerateSampleRadii()
		{
			List<double> sampleRadii = new List<double>();
			sampleRadii.Add(m_innerRadius);
			// Integer division, e.g. 4 textures give 10 steps per band, so each band adds 9
			// interior points plus its end radius.
			int numInternalSamples = ApproxNumSampleRadii / m_textureRadii.Length;
			for ( int i = 0; (i + 1) < m_textureRadii.Length; ++i )
			{
				double innerTexRadius = this.m_textureRadii[i];
				double outerTexRadius = this.m_textureRadii[i + 1];

				// A band starting at or beyond the outer radius ends the list, and later bands are
				// skipped too.
				if ( innerTexRadius >= m_outerRadius )
					break;

				for ( int index = 1; index < numInternalSamples; ++index )
				{
					double sample = innerTexRadius + (index * (outerTexRadius - innerTexRadius)) / numInternalSamples;
					sampleRadii.Add(sample);
				}

				sampleRadii.Add(outerTexRadius);
			}

			return sampleRadii.ToArray();
		}

		/// <summary>
		/// Picks the first texture whose radius reaches outerRadius; in Alpha mode an interior
		/// match also returns the next texture for blending. Texture 0 and the last texture are
		/// returned alone, and the result is empty when no radius reaches outerRadius.
		/// </summary>
		internal int[] GetTextureIndices( double innerRadius, double outerRadius )
		{
			List<int> indices = new List<int>();
			for ( int i = 0; i < m_textureRadii.Length; ++i )
			{
				if ( m_textureRadii[i] >= outerRadius )
				{
					indices.Add(i);
					if ( (m_zoomMapMode != ZoomMapMode.Alpha) || ((i + 1) >= m_textureRadii.Length) || (i <= 0) )
						break;

					indices.Add(i + 1);
					break;
				}
			}

			return indices.ToArray();
		}

		/// <summary>
		/// Spaces extents geometrically between the ends, e.g. 0.1 to 10 with 3 textures gives 0.1,
		/// 1, 10; numTextures must be at least 1, and with 1 the outer extent overwrites the inner.
		/// </summary>
		internal static double[] CalculateViewportExtents(
				double innerViewportExtent,
				double outerViewportExtent,
				int numTextures )
		{
			double[] viewportExtents = new double[numTextures];

			double logInnerViewportExtent = Math.Log(innerViewportExtent);
			double logOuterViewportExtent = Math.Log(outerViewportExtent);
			viewportExtents[0] = innerViewportExtent;
			viewportExtents[numTextures - 1] = outerViewportExtent;
			for ( int i = 1; (i + 1) < numTextures; ++i )
			{
				double logViewportExtent = logInnerViewportExtent + (logOuterViewportExtent - logInnerViewportExtent) * i / (numTextures - 1);
				double viewportExtent = Math.Exp(logViewportExtent);
				viewportExtents[i] = viewportExtent;
			}

			return viewportExtents;
		}
	}
}
