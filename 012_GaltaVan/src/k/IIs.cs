using System.Resources;

namespace k{
	/// <summary> 
	/// A read-only double.
	/// </summary>
	public interface IIs{
		/// <summary>
		/// Read-only value exposed by the implementation.
		/// </summary>
		double C{
			get;
		}
	}
}
