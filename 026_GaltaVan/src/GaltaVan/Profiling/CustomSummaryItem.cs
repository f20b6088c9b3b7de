/*
 * Pairs a summary item type with a display name as a value-equality key, and provides a grid group
 * summary item whose text switches to ZbPlot.FmtWholeNumberUnit when its ShortDataGrid reports
 * that short names are in use and the value is a double.
 */
using System;
using DevExpress.XtraGrid;
using DevExpress.Data;
using DevExpress.XtraGrid.Columns;

namespace GaltaVan.Profiling
{
	internal sealed class CustomSummaryItemName:IEquatable<CustomSummaryItemName>
	{
		internal readonly string DisplayName;
		internal readonly CustomSummaryItemTypes ItemType;

		internal CustomSummaryItemName(CustomSummaryItemTypes itemType, string displayName)
		{
			this.ItemType=itemType;
			this.DisplayName=displayName;
		}

		public override string ToString()
		{
			return this.DisplayName;
		}

		public bool Equals(CustomSummaryItemName other)
		{
			// Equal only when both the display name and the item type match, and a null other
			// gives false.
			return other!=null&&other.DisplayName==this.DisplayName&&other.ItemType==this.ItemType;
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as CustomSummaryItemName);
		}

		public override int GetHashCode()
		{
			// Hashes both fields that Equals compares, so equal keys hash alike.
			return this.DisplayName.GetHashCode()+this.ItemType.GetHashCode();
		}
	}

	public class SDGridGroupSummaryItem:GridGroupSummaryItem
	{
		private readonly ShortDataGrid shortDataGrid;

		internal SDGridGroupSummaryItem(ShortDataGrid shortDataGrid,
			SummaryItemType summaryType, string fieldName, GridColumn column, string displayFormat)
			: base(summaryType, fieldName, column, displayFormat)
		{
			this.shortDataGrid=shortDataGrid;
		}

		public override string GetDisplayText(object val, bool isGroupSummary)
		{
			// Any value other than a double, or short names being off, keeps the grid's default
			// formatting.
			if(this.shortDataGrid.UseShortNames()&&val is double)
			{
				return ZbPlot.FmtWholeNumberUnit((double?)val);
			}
			else
			{
				return base.GetDisplayText(val, isGroupSummary);
			}
		}
	}
}
