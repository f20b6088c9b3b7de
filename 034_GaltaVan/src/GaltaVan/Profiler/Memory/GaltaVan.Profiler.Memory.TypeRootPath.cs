/*
 * Represents a root path whose entries are managed types, plus a truncation marker that takes part
 * in equality and hashing. Matches gives a looser identity test based on the type objects alone.
 * SetTypeRootPathEntryMembers merges another path's per-entry reference fields into this path's
 * entries, keeping each list in CompareFields order and capped in length.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using A;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;

namespace GaltaVan.Profiler.Memory
{
	public sealed class TypeRootPath :
		RootPath<ManagedType>, System.IEquatable<TypeRootPath>
	{
		private RootPathTrunc truncated;

		public TypeRootPath(
			ReadOnlyCollection<RootPathEntry<ManagedType>> classEntries,
			RootReferrer rootReferee,
			RootPathTrunc truncated)
			: base(classEntries, rootReferee)
		{
			this.truncated = truncated;
		}

		public RootPathTrunc Truncated { get { return this.truncated; } }

		public bool Matches(TypeRootPath other)
		{
			// Paths match when their lengths, truncation and root referrer object are the same and
			// each entry's type is the same object. Reference fields are not compared, and a null
			// entry matches only a null entry.
			if (other != null && Entries.Count == other.Entries.Count && this.Truncated == other.Truncated && object.ReferenceEquals(this.RootReferrer, other.RootReferrer))
			{
				for (int i = 0; i < Entries.Count; ++i)
				{
					var entry = Entries[i];
					var otherEntry = other.Entries[i];
					if (entry == null || otherEntry == null)
					{
						if (!object.ReferenceEquals(entry, otherEntry))
						{
							return false;
						}
					}
					else if (!object.ReferenceEquals(entry.Value, otherEntry.Value))
					{
						return false;
					}
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Entries are paired by index, so this path needs at least comparerEntries.Count entries,
		/// each of them a TypeRootPathEntry. If tmpFields is given, it is cleared and reused as
		/// scratch space.
		/// </summary>
		internal void SetTypeRootPathEntryMembers(IList<TypeRootPathEntry> comparerEntries, int maxMembers, List<StructuredField> tmpFields = null)
		{
			List<StructuredField> filteredFields = tmpFields ?? new List<StructuredField>();
			filteredFields.Clear();

			for (int i = 0; i < comparerEntries.Count; ++i)
			{
				var sourceEntry = (TypeRootPathEntry)(object)this.Entries[i];
				var compareEntry = comparerEntries[i];
				if (sourceEntry is null)
					continue;

				sourceEntry.MergeInstances(compareEntry);

				filteredFields.Clear();
				int sourceIndex = 0, compareIndex = 0;
				bool changed = false;
				InlineValueCollection<StructuredField> sourceFields = sourceEntry.StoredReferenceFields;
				InlineValueCollection<StructuredField> compareFields = compareEntry.StoredReferenceFields;

				// Merges two lists expected in CompareFields order, stopping at maxMembers.
				// Example: source [a, c] and compare [b, c] with max 10 give [a, b, c]. With max 2
				// they give [a, b], and because c in compare is left unread the entry is marked
				// truncated.
				while (compareIndex < compareFields.Count && filteredFields.Count < maxMembers)
				{
					StructuredField compareField = compareFields[compareIndex];
					if (sourceIndex < sourceFields.Count)
					{
						StructuredField sourceField = sourceFields[sourceIndex];
						int comparison = CompareFields(sourceField, compareField);
						if (comparison < 0)
						{
							filteredFields.Add(sourceField);
							sourceIndex++;
						}
						else if (comparison > 0)
						{
							filteredFields.Add(compareField);
							changed = true;
							compareIndex++;
						}
						else
						{
							filteredFields.Add(sourceField);
							sourceIndex++;
							compareIndex++;
						}
					}
					else
					{
						filteredFields.Add(compareField);
						changed = true;
						compareIndex++;
					}
				}

				// Stored fields are replaced only when a compare field was taken; if only source
				// fields were read, the entry keeps its own list. When a replacement happens, the
				// unread source fields are appended up to the cap.
				if (changed)
				{
					while (sourceIndex < sourceFields.Count && filteredFields.Count < maxMembers)
					{
						filteredFields.Add(sourceFields[sourceIndex++]);
					}

					var filteredReferences = new InlineValueCollection<StructuredField>(filteredFields);
					sourceEntry.StoredReferenceFields = filteredReferences;
				}

				if (compareIndex < compareFields.Count || compareEntry.ReferenceFieldsTruncated)
				{
					sourceEntry.ReferenceFieldsTruncated = true;
				}
			}
		}

		private static int CompareFields(StructuredField first, StructuredField second)
		{
			// Equal fields are 0; others are ordered by their full names.
			if (first.Equals(second))
			{
				return 0;
			}

			string firstName = first.GetFullName();
			string secondName = second.GetFullName();
			// Ordinal comparison orders by character code. Two unequal fields with the same full
			// name give 0 and are merged as one.
			return string.CompareOrdinal(firstName, secondName);
		}

		public override bool Equals(ReferencesPath<ManagedType> other, bool ignoreFields)
		{
			return other is TypeRootPath otherPath
				&& this.truncated == otherPath.truncated
				&& base.Equals(other, ignoreFields);
		}

		/// <summary>
		/// Adding the truncation hash keeps paths that are equal under the override above hashing
		/// alike.
		/// </summary>
		public override int GetHashCode(bool ignoreFields)
		{
			return base.GetHashCode(ignoreFields) + this.truncated.GetHashCode();
		}

		public bool Equals(TypeRootPath other)
		{
			return this.Equals(other, false);
		}
	}
}
