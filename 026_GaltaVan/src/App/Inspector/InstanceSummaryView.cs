/*
 * Chooses a summary name for instance items from the current comparison kind and the address,
 * array-usage and value flags. Kind or Flags raise a settings change only when given a different
 * value. GetSummaryName reads both at call time, so a new name appears only after one of them is
 * set.
 */
using System;
using GaltaVan.Profiler.Memory;
using Framework;

namespace App.Inspector
	{
	internal sealed class InstanceSummaryView : SummaryNodeBase
		{
		ComparisonOptions fieldKind;

		InstancesSummaryFlags fieldFlags = new InstancesSummaryFlags();

		public InstanceSummaryView()
			{
			// Allocation stacks start out included; this field is inherited, since it is not
			// declared here.
			this.fieldIncludeAllocationStack = true;
			}

		[System.ComponentModel.Browsable( false )]
		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
		internal ComparisonOptions Kind
			{
			get
				{
				return this.fieldKind;
				}
			set
				{
				// Setting the same kind again skips OnSettingsChanged, so it causes no extra
				// refresh.
				if (this.fieldKind != value)
					{
					this.fieldKind = value;
					OnSettingsChanged();
					}
				}
			}

		public override string GetSummaryName( InstanceItem item )
			{
			switch (Kind)
				{
				case ComparisonOptions.Types:
					// The address flag is checked first, then array usage before value. With
					// address and array usage both set, the result is
					// "ArrayTypeInstances_Address".
					if (this.fieldFlags.HasInstanceAddress)
						{
						if (this.fieldFlags.HasAllArrayUsage)
							return "ArrayTypeInstances_Address";
						if (this.fieldFlags.HasAllInstanceValue)
							return "TypeInstances_Value_Address";
						return "TypeInstances_Address";
						}
					if (this.fieldFlags.HasAllArrayUsage)
						return "ArrayTypeInstances";
					if (this.fieldFlags.HasAllInstanceValue)
						return "TypeInstances_Value";
					return "TypeInstances";

				case ComparisonOptions.GCHandles:
					return "GCHandleTypeInstances";

				case ComparisonOptions.MultiTypes:
					if (this.fieldFlags.HasInstanceAddress)
						{
						if (this.fieldFlags.HasAllArrayUsage)
							return "MultiTypeInstances_Array_Address";
						if (this.fieldFlags.HasAllInstanceValue)
							return "MultiTypeInstances_Value_Address";
						return "MultiTypeInstances_Address";
						}
					if (this.fieldFlags.HasAllArrayUsage)
						return "MultiTypeInstances_Array";
					if (this.fieldFlags.HasAllInstanceValue)
						return "MultiTypeInstances_Value";
					return "MultiTypeInstances";

				case ComparisonOptions.Arrays:
					if (this.fieldFlags.HasInstanceAddress)
						return "ArrayTypeInstances_Address";
					return "ArrayTypeInstances";

				// Any other kind returns null instead of a name.
				default:
					return null;
				}
			}

		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
		[System.ComponentModel.Browsable( false )]
		public InstancesSummaryFlags Flags
			{
			get
				{
				return this.fieldFlags;
				}
			set
				{
				// Flags are replaced, and the change raised, only when the new value is not Equals
				// to the current one.
				if (!this.fieldFlags.Equals( value ))
					{
					this.fieldFlags = value;
					OnSettingsChanged();
					}
				}
			}
		}
	}
