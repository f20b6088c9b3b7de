using System.Collections;

namespace GaltaVan.Util {
  /// <summary>
  /// A vector of primitive bool's
  /// </summary>
  public interface IBoolVector : IBoolArray, IPrimitiveVector, IList { }

  /// <summary>
  /// An array of primitive bool's
  /// </summary>
  public interface IBoolArray : IPrimitiveArray {

    /// <summary>
    /// Get or set the element at the specified index. No boundary checks.
    /// </summary>
    new bool this[int index] { get; set; }

    /// <summary>
    /// To defined an index or a value in the array or vector
    /// </summary>
    int IndexOf(bool value);

    /// <summary>
    /// Copy another array into this one, changing its size accordingly to the other one.
    /// </summary>
    void Set(IBoolVector source);

    /// <summary>
    /// Take a slice of an array, and copy it into this one, changing size if necessary.
    /// </summary>
    void Set(bool[] src, int start, int length);

    /// <summary>
    /// Copy the elements of this vector into the specified array.
    /// </summary>
    /// <param name="dest">The destination array</param>
    /// <param name="index">The destination array index at which to start copying</param>
    void CopyTo(bool[] dest, int index);

    /// <summary>
    /// If this class uses an underlying array for its element storage then this method can be used
    /// to access that array. If there is no underlying storage array, then this method returns null.
    /// </summary>
    bool[] getElementArray();
  }

}
