/*
 * Tags which side of a comparison applies: Base (0) or Compared (1).
 */
namespace A {
	internal enum ComparisonSide {
		Base = 0, Compared = 1
	}
}
