using d;
using GaltaVan.UI;
using Xunit;

namespace GaltaVan.Tests.UI
{
	// How the graph view classifies an edge segment (it decides how arrow heads are drawn):
	// coordinates closer than 0.1 count as equal, so nearly aligned segments are straight.
	public class GraphSegmentDirectionTests
	{
		[Fact]
		public void NearlyAlignedSegmentsCountAsStraight()
		{
			var start = new PointD(0, 0);

			Assert.Equal(LineDirection.s, AnimatedCanvas.GetLineSegmentDirection(start, new PointD(10, 0.05)));
			Assert.Equal(LineDirection.A, AnimatedCanvas.GetLineSegmentDirection(start, new PointD(0.05, 10)));
			Assert.Equal(LineDirection.Q, AnimatedCanvas.GetLineSegmentDirection(start, new PointD(10, 10)));
			Assert.Equal(LineDirection.N, AnimatedCanvas.GetLineSegmentDirection(start, new PointD(0.05, -0.05)));
		}
	}
}
