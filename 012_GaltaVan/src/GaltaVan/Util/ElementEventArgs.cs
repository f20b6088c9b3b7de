namespace GaltaVan.Util
{
    using System;


    /// <summary>
    /// Event arguments holding an element value and its index.
    /// </summary>
    public sealed class ElementEventArgs
    {
    /// <summary>
    /// Values are stored as given: value may be null and index is not range-checked.
    /// </summary>
    public ElementEventArgs(int index, object value)
    {
      this.index = index;
      this.value = value;
    } // ElementEventArgs()


    public int Index
    {
      get
      {
        return index;
      }
    } // Index


    public object Value
    {
      get
      {
        return value;
      }
    } // Value


    private  int    index;
    private  object value;

  } // class ElementEventArgs

} // namespace GaltaVan.Util
