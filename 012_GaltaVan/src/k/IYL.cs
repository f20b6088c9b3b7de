/*
 * Declares one method that takes a start, a count, value and result arrays and an index array, and
 * returns an int.
 */
namespace k{
	public interface IYL{
		int l(int start,int count,double[] values,double[] results,int[] indices);
	}
}
