namespace GaltaVan.Util.StdMath {
	/// <summary>
	/// Defines the most basic parameter ass general numbers are.
	/// For instance real case.
	/// </summary>
	/// <remarks>
	/// The point of this class is that more complex inherited classes can 
	/// include said basic case but also other things as for instance complex cases.
	/// </remarks>
	abstract public class Parameter {
	}
}
