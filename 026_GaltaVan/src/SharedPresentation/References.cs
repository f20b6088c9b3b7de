/*
 * Two immutable key types let referrers be grouped, looked up and sorted, one by a root's flags
 * and one by a type instance id. Each key's equality and hash rest on a single wrapped value.
 * Ordering for flag keys comes from a sort rank derived from the flags rather than the flags
 * themselves. Display text is either computed lazily from the flags or supplied by the caller.
 */
namespace SharedPresentation {
	/// <summary>
	/// Represents a root referrer using it's set of RootFlags as the key.
	/// </summary>
	///
	/// This class is immutable.
	internal sealed class RootFlagsKey :
		System.IComparable<RootFlagsKey>,
		System.IEquatable<RootFlagsKey>,
		System.IComparable {
		private readonly GaltaVan.Profiler.Memory.RootFlags flags;
		/// <summary>
		/// Stays null until ToString fills it, which is why it is not readonly.
		/// </summary>
		private string text;
		
		internal RootFlagsKey(GaltaVan.Profiler.Memory.RootFlags flags) {
			this.flags = flags;
		}
		
		public GaltaVan.Profiler.Memory.RootFlags Flags {
			get { return flags; }
		}
		
		public override string ToString() {
			// Built on first call and cached. Flags never change, so the text stays valid, but it
			// keeps whatever ProfilerCultureInfo.CurrentCulture gave at that first call.
			if (this.text == null)
				this.text = GaltaVan.Profiler.Memory.RootReferrer.GetRootFlagsText(
					GaltaVan.Profiler.Presenters.ProfilerCultureInfo.CurrentCulture, this.flags, true);

			return this.text;
		}

        #region IComparable Members

        int System.IComparable.CompareTo(object obj) {
			return CompareTo(obj as RootFlagsKey);
        }

		public int CompareTo(RootFlagsKey other) {
			if (other == null)
				throw new System.ArgumentException();

			// Ranks come from GetRootSortOrder, so two different flag sets with the same rank
			// compare as 0 while Equals stays false. A null or non-RootFlagsKey argument,
			// including via the non-generic overload, throws ArgumentException.
			return GaltaVan.Profiler.Memory.RootReferrer.GetRootSortOrder(this.flags).CompareTo(
				GaltaVan.Profiler.Memory.RootReferrer.GetRootSortOrder(other.flags));
		}

        #endregion

        #region IEquatable<RootFlagsKey> Members

        public bool Equals(RootFlagsKey other) {
			return (other != null) && (other.flags == this.flags);
        }

        public override bool Equals(object obj) {
			return Equals(obj as RootFlagsKey);
        }

        public override int GetHashCode() {
        	// Matches Equals: both depend only on flags.
        	return this.flags.GetHashCode();
        }

        #endregion
	}

	/// <summary>
	/// Represents a referrer using it's id as the key.
	/// </summary>
	///
	/// This class is immutable.
	internal sealed class TypeInstanceKey :
		System.IComparable<TypeInstanceKey>,
		System.IEquatable<TypeInstanceKey>,
		System.IComparable {
		private readonly GaltaVan.Profiler.Memory.TypeInstanceId id;
		/// <summary>
		/// Only ToString uses this; equality, hashing and ordering ignore it, so keys with the same
		/// id but different text are equal.
		/// </summary>
		private readonly string text;

		internal TypeInstanceKey(GaltaVan.Profiler.Memory.TypeInstanceId id, string text) {
			this.id = id;
			this.text = text;
		}

		internal GaltaVan.Profiler.Memory.TypeInstanceId InstanceId {
			get { return this.id; }
		}

		public override string ToString() {
			return this.text;
		}

		#region IEquatable<TypeInstanceKey> Members

		public bool Equals(TypeInstanceKey other) {
			return (other != null) && (other.id == this.id);
		}

		public override bool Equals(object obj) {
			return this.Equals(obj as TypeInstanceKey);
		}

		public override int GetHashCode() {
			return this.id.GetHashCode();
		}

		#endregion

		#region IComparable<TypeInstanceKey> Members

		public int CompareTo(TypeInstanceKey other) {
			// other must be non-null here; order follows the id's own CompareTo.
			return this.id.CompareTo(other.id);
		}

		#endregion

		#region IComparable Members

		int System.IComparable.CompareTo(object obj) {
			// A non-null object of another type throws InvalidCastException from this cast.
			return this.CompareTo((TypeInstanceKey)obj);
		}

		#endregion

		/// <summary>
		/// Built with null text, so ToString returns null for this key.
		/// </summary>
		internal static readonly TypeInstanceKey Empty = new TypeInstanceKey(GaltaVan.Profiler.Memory.TypeInstanceId.Empty, null);
	}
}
