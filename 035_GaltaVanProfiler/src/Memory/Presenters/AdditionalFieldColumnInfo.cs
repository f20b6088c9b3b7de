/*
 * Describes one extra field column by its field path, the parsed parts of that path, and whether
 * the column holds numbers, all fixed at construction. Equality and hashing look only at the
 * path's FieldPath value and the numeric flag, so instances can serve as dictionary or set keys.
 */
using GaltaVan.Metadata;
using System;
using System.Collections.Generic;

namespace GaltaVan.Profiler.Memory.Presenters
{
	public sealed class AdditionalFieldColumnInfo : IEquatable<AdditionalFieldColumnInfo>
	{
		private readonly AdditionalFieldPath fieldPath;
		private readonly IReadOnlyList<ParsedFieldPathPart> fieldPathParts;
		private readonly bool isNumeric;

		public AdditionalFieldColumnInfo(AdditionalFieldPath fieldPath, IReadOnlyList<ParsedFieldPathPart> fieldPathParts, bool isNumeric)
		{
			this.fieldPath = fieldPath;
			this.fieldPathParts = fieldPathParts;
			this.isNumeric = isNumeric;
		}
		
		public AdditionalFieldPath FieldPath
		{
			get { return fieldPath; }
		}

		public IReadOnlyList<ParsedFieldPathPart> FieldPathParts
		{
			get { return fieldPathParts; }
		}
		public bool IsNumeric
		{
			get { return isNumeric; }
		}

		/// <summary>
		/// The parsed parts are not compared, so two infos with the same path and flag but
		/// different part lists are equal.
		/// </summary>
		public bool Equals(AdditionalFieldColumnInfo? other)
		{
			if(other != null && other.FieldPath.FieldPath == FieldPath.FieldPath)
			{
				return other.IsNumeric == IsNumeric;
			}

			return false;
		}

		public override bool Equals(object? obj)
		{
			return Equals(obj as AdditionalFieldColumnInfo);
		}

		public override int GetHashCode()
		{
			return FieldPath.FieldPath.GetHashCode() + IsNumeric.GetHashCode();
		}
	}
}
