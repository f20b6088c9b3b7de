namespace Magnifier
{
	/// <summary>
	/// How ResponseSampler treats the steps around a bracket end. With JustLinear the step after
	/// the first one at or above the maximum is taken too, for linear interpolation.
	/// </summary>
	internal enum EndpointMode
	{
		JustLinear
	}
}
