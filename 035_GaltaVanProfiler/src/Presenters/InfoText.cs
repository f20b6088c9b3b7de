using GaltaVan.Profiler.Memory;

namespace GaltaVan.Profiler.Presenters
{
	/// <summary>
	/// This class represents stylized, multi-level text that can be displayed elsewhere.
	/// The HeldInstancesLink is a special case tag that we are putting in
	/// when we want to get a callback regarding held instances.
	/// </summary>
	public class InfoText
	{
		/// <summary>
		/// Held as object so a caller can store any styled content for the header and body.
		/// </summary>
		private object? headerText;
		private object? contentsText;

		public InfoText()
		{
		}

		public object? HeaderText
		{
			get { return headerText; }
			set { headerText = value; }
		}

		public object? ContentsText
		{
			get { return contentsText; }
			set { contentsText = value; }
		}
	}
	
	/// <summary>
	/// This class is simply a tag that gets hotlinked to display "held instances".
	/// </summary>
	public class HeldInstancesLink
	{
		/// <summary>
		/// The instance whose held instances the link should show.
		/// </summary>
		public TypeInstanceId InstanceId;
	}

	/// <summary>
	/// Similarly to the HeldInstancesLink, this is also a tag that is hotlinked to display
	/// "held instances"
	/// </summary>
	public class FilterHeldInstancesLink
	{
		/// <summary>
		/// The filter that picks the held instances the link should show.
		/// </summary>
		public ITypeInstancesFilter Filter;
	}
}
