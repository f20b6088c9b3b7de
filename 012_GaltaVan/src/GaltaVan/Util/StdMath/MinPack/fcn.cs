namespace GaltaVan.Util.StdMath.MinPack
{
	/// <summary>
	/// The function that lmdif minimises: fills fvec with the m function values at x (n variables).
	/// Setting iflag[0] negative ends the minimisation.
	/// </summary>
	public interface fcn
	{
		int fcn(int m, int n, double[] x, double[] fvec, int[] iflag);
	}
}
