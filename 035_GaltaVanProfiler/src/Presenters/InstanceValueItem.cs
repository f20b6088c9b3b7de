/*
 * Pairs an instance id with the text shown for it. The id is either a TypeInstanceId with a
 * caller-supplied string, or a ResourceInstanceId whose text comes from formatting it with the
 * profiler's current culture. ToString returns only that text, while equality, hashing and
 * ordering use the two ids and ignore it.
 */
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ResourceTracker;
using System;

namespace GaltaVan.Profiler.Presenters
{

	/// <summary>
	/// This class is a reference type storing TypeInstanceId, as well as a formatted string
	/// The instance ids are used for equality comparing, while value is used for displaying.
	/// </summary>
	public sealed class InstanceValueItem :
		IEquatable<InstanceValueItem>, IComparable<InstanceValueItem>, IComparable
	{
		private readonly TypeInstanceId typeInstanceId;
		private readonly ResourceInstanceId resourceInstanceId;
		private readonly string value;


		public InstanceValueItem(TypeInstanceId instanceId, string value)
		{
			this.typeInstanceId = instanceId;
			this.value = value;
		}

		/// <summary>
		/// The type id keeps its default value here, which Equals and GetHashCode still include.
		/// </summary>
		public InstanceValueItem( ResourceInstanceId instanceId )
		{
			resourceInstanceId = instanceId;
			this.value = instanceId.ToString("", ProfilerCultureInfo.CurrentCulture );
		}

		/// <summary>
		/// Its display text is null, so calling ToString on Empty returns null.
		/// </summary>
		public static readonly InstanceValueItem Empty =
			new InstanceValueItem(TypeInstanceId.Empty, null);

		public TypeInstanceId TypeInstanceId
		{
			get { return typeInstanceId; }
		}

		public ResourceInstanceId ResourceInstanceId
		{
			get { return resourceInstanceId; }
		}

		public override string ToString()
		{
			return this.value;
		}

		#region Equality and Comparison
		public bool Equals(InstanceValueItem other)
		{
			return other != null && other.TypeInstanceId == this.TypeInstanceId && ResourceInstanceId == other.ResourceInstanceId;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as InstanceValueItem);
		}

		public override int GetHashCode()
		{
			return this.TypeInstanceId.GetHashCode() + ResourceInstanceId.GetHashCode();
		}

		/// <summary>
		/// Items with a non-Empty type id sort before items with an Empty one, and two non-Empty
		/// items are ordered by type id. Only when both type ids are Empty does the resource id
		/// decide.
		/// </summary>
		public int CompareTo(InstanceValueItem other)
		{
			if (TypeInstanceId != TypeInstanceId.Empty)
			{
				if (other.TypeInstanceId == TypeInstanceId.Empty)
					{ return -1; }

				return this.TypeInstanceId.CompareTo(other.TypeInstanceId);
			} 

			if( other.TypeInstanceId != TypeInstanceId.Empty)
			{
				return 1;
			}

			return ResourceInstanceId.CompareTo( other.ResourceInstanceId );
		}

		int IComparable.CompareTo(object obj)
		{
			return CompareTo((InstanceValueItem)obj);
		}
		#endregion
	}
}
