namespace GaltaVan.Util.Collections
{
	/// <summary>
	/// One entry of a <see cref="LinkedList"/>.
	/// </summary>
	public sealed class LinkedListEntry
	{
		public LinkedListEntry next;
		internal LinkedListEntry prev;

		public object Value;
	}
}
