/*
 * Two named values, L and N, which IIT.L and EM use as an array index.
 */
namespace k{
	public enum IIL{
		L,
		N
	}
}
