/*
 * Defines a group key that compares by both its source and its text, and a grid group summary item
 * whose display text for double values can take an alternate formatting path depending on the call
 * stack data it was built with.
 */
using System;
using D = DevExpress.XtraGrid;
using DE = DevExpress.XtraEditors;
using s = GaltaVan.NetMemProfiler;

namespace MemoryProfilerUi
{
	internal sealed class GroupKey : IEquatable<GroupKey>
	{
		internal readonly GroupSource Source;
		internal readonly string Key;

		internal GroupKey(GroupSource source, string key)
		{
			this.Source = source;
			this.Key = key;
		}

		public override string ToString()
		{
			return Key;
		}

		/// <summary>
		/// Both fields must match, so keys with equal text but different sources form separate
		/// groups.
		/// </summary>
		public bool Equals(GroupKey other)
		{
			return other != null && other.Key == Key && other.Source == Source;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as GroupKey);
		}

		public override int GetHashCode()
		{
			// Key must be non-null, or hashing throws.
			return Key.GetHashCode() + Source.GetHashCode();
		}
	}

	public class FormattedGroupSummaryItem : D.GridGroupSummaryItem
	{
		s.CallStackData callStackData;

		internal FormattedGroupSummaryItem(s.CallStackData callStackData, DevExpress.Data.SummaryItemType summaryType, string fieldName, DevExpress.XtraGrid.Columns.GridColumn showInGroupColumnFooter, string displayFormat) : base(summaryType, fieldName, showInGroupColumnFooter, displayFormat)
		{
			this.callStackData = callStackData;
		}

		public override string GetDisplayText(object value, bool includeName)
		{
			// Only double values take the alternate formatter, and only when hL() returns true;
			// any other case uses the grid's displayFormat.
			if (callStackData.hL() && value is double) {
				return TypeNameFormatter.e(value as double?, Localization.C);
			}

			return base.GetDisplayText(value, includeName);
		}
	}
}
