/*
 * Defines values for a methods view. MethodNodeKey identifies a tree node by item type, allocator
 * stack and parent key. MethodsCount pairs an inclusive and an exclusive value and uses
 * MethodValueFlag bits to decide which value is shown, formatted and sorted.
 * MethodsViewItemSettings carries the display options. Keys chain through ParentKey, so comparing
 * two keys compares their whole path up to the root.
 */
using System;
using System.Collections.Generic;

using GaltaVan.Collections;
using GaltaVan.Metadata;
using GaltaVan.NetMemProfiler.Presenters;

namespace GaltaVan.NetMemProfiler.ViewModels
{
	public sealed class MethodNodeKey : IEquatable<MethodNodeKey>
	{
		internal MethodNodeKey( MethodsViewItemType type, IList<Object> allocatorsStack, MethodNodeKey parentKey = null )
		{
			this.Type = type;
			this.AllocatorsStack = allocatorsStack;
			this.ParentKey = parentKey;
		}

		internal MethodsViewItemType Type { get; }
		internal IList<Object> AllocatorsStack { get; }
		internal MethodNodeKey ParentKey { get; }

		/// <summary>
		/// Keys are equal when the type matches, the allocator stacks match under
		/// ArrayUtilities.ListEquals, and the parent keys compare equal recursively.
		/// </summary>
		public bool Equals( MethodNodeKey other )
		{
			return other != null &&
				Type == other.Type &&
				ArrayUtilities.ListEquals( this.AllocatorsStack, other.AllocatorsStack ) &&
				Object.Equals( this.ParentKey, other.ParentKey );
		}

		public override bool Equals( object obj )
		{
			return this.Equals( obj as MethodNodeKey );
		}

		/// <summary>
		/// Hashes only the type, the first stack entry and the parent's hash. Keys that differ
		/// deeper in their stacks share a hash but still compare unequal through Equals. The sums
		/// wrap on overflow in the default unchecked context.
		/// </summary>
		public override int GetHashCode()
		{
			Int32 hashCode = this.Type.GetHashCode();
			if( this.AllocatorsStack?.Count > 0 )
			{
				hashCode += this.AllocatorsStack[0].GetHashCode();
			}

			if( this.ParentKey != null )
			{
				hashCode += this.ParentKey.GetHashCode();
			}

			return hashCode;
		}
	}

	public class MethodsCount<T> : IComparable<MethodsCount<T>>, IComparable, IEquatable<MethodsCount<T>>, IDualValue, IFormattable
		where T : struct, IFormattable, IComparable<T>, IEquatable<T>
	{
		private readonly MethodValueFlag flags;
		internal MethodsCount( T inclusiveValue, T exclusiveValue, MethodValueFlag flags )
		{
			this.inclusiveValue = inclusiveValue;
			this.exclusiveValue = exclusiveValue;
			this.flags = flags;
		}

		/// <summary>
		/// Shared instance with default values and no flags. Primary, Secondary and SortValue are
		/// all null, and both ToString overloads return an empty string.
		/// </summary>
		public static readonly MethodsCount<T> Empty = new MethodsCount<T>( default( T ), default( T ), 0 );

		public T inclusiveValue { get; }
		public T exclusiveValue { get; }

		/// <summary>
		/// Inclusive wins when both flags are set. For example, inclusive 10 and exclusive 4 with
		/// both flags give 10.
		/// </summary>
		public T? Primary
		{
			get
			{
				if( ( this.flags & MethodValueFlag.Inclusive ) != 0 )
					return this.inclusiveValue;
				if( ( this.flags & MethodValueFlag.Exclusive ) != 0 )
					return this.exclusiveValue;

				return null;
			}
		}

		/// <summary>
		/// Only when both flags are present does the exclusive value become secondary. With a
		/// single flag, that value is Primary and this property is null.
		/// </summary>
		public T? Secondary
		{
			get
			{
				if( ( this.flags & ( MethodValueFlag.Inclusive | MethodValueFlag.Exclusive ) ) == ( MethodValueFlag.Inclusive | MethodValueFlag.Exclusive ) )
					return this.exclusiveValue;

				return null;
			}
		}

		/// <summary>
		/// Sorts by the exclusive value only when both SortExclusive and Exclusive are set, and
		/// otherwise falls back to the inclusive value if that flag is set. Exclusive alone,
		/// without SortExclusive, gives null.
		/// </summary>
		private T? SortValue
		{
			get
			{
				if( ( this.flags & ( MethodValueFlag.SortExclusive | MethodValueFlag.Exclusive ) ) == ( MethodValueFlag.SortExclusive | MethodValueFlag.Exclusive ) )
					return this.exclusiveValue;
				if( ( this.flags & MethodValueFlag.Inclusive ) != 0 )
					return this.inclusiveValue;

				return null;
			}
		}

		/// <summary>
		/// With both flags, inclusive 10 and exclusive 4 give "10/4". The formatted overload below
		/// gives "10 (4)" instead.
		/// </summary>
		public override string ToString()
		{
			if( ( this.flags & ( MethodValueFlag.Inclusive | MethodValueFlag.Exclusive ) ) == ( MethodValueFlag.Inclusive | MethodValueFlag.Exclusive ) )
				return inclusiveValue.ToString() + "/" + exclusiveValue.ToString();
			if( ( this.flags & MethodValueFlag.Inclusive ) != 0 )
				return inclusiveValue.ToString();
			if( ( this.flags & MethodValueFlag.Exclusive ) != 0 )
				return exclusiveValue.ToString();

			return "";
		}

		public string ToString( string format, IFormatProvider formatProvider )
		{
			if( ( this.flags & ( MethodValueFlag.Inclusive | MethodValueFlag.Exclusive ) ) == ( MethodValueFlag.Inclusive | MethodValueFlag.Exclusive ) )
				return inclusiveValue.ToString( format, formatProvider ) + " (" + exclusiveValue.ToString( format, formatProvider ) + ")";
			if( ( this.flags & MethodValueFlag.Inclusive ) != 0 )
				return inclusiveValue.ToString( format, formatProvider );
			if( ( this.flags & MethodValueFlag.Exclusive ) != 0 )
				return exclusiveValue.ToString( format, formatProvider );

			return "";
		}

		string IDualValue.ToPrimaryString( string format, IFormatProvider formatProvider )
		{
			return this.Primary?.ToString( format, formatProvider ) ?? "";
		}

		string IDualValue.ToSecondaryString( string format, IFormatProvider formatProvider )
		{
			return this.Secondary?.ToString( format, formatProvider ) ?? "";
		}

		/// <summary>
		/// Flags take part in equality, so the same numbers shown differently are not equal.
		/// </summary>
		public bool Equals( MethodsCount<T> other )
		{
			return other != null &&
				   other.inclusiveValue.Equals( this.inclusiveValue ) &&
				   other.exclusiveValue.Equals( this.exclusiveValue ) &&
				   other.flags == this.flags;
		}

		public override bool Equals( object obj )
		{
			return Equals( obj as MethodsCount<T> );
		}

		public override int GetHashCode()
		{
			return inclusiveValue.GetHashCode() +
				   exclusiveValue.GetHashCode() +
				   flags.GetHashCode();
		}

		/// <summary>
		/// An item without a sort value compares greater than one with a value, so valueless items
		/// come last in ascending order. A null other counts as valueless, so an item with a value
		/// returns -1 against it. Two valueless items compare as 0.
		/// </summary>
		public int CompareTo( MethodsCount<T> other )
		{
			T? otherVal = other?.SortValue;
			T? thisVal = this.SortValue;

			if( otherVal != null )
			{
				if( thisVal != null )
					return thisVal.Value.CompareTo( otherVal.Value );
				else
					return 1;
			}
			else if( thisVal == null )
				return 0;
			return -1;
		}

		/// <summary>
		/// An argument that is not a MethodsCount becomes null and is treated as having no sort
		/// value.
		/// </summary>
		public int CompareTo( object other )
		{
			return CompareTo( other as MethodsCount<T> );
		}
	}

	internal sealed class MethodsViewItemSettings
	{
		internal Double TimeBetweenSnapshots;
		internal Boolean AssociateMemory;
		internal Boolean ShowPerSec;
		internal Boolean ShowUtilPercent;
		internal NameProvider NameProvider;
		internal MethodValueFlag MethodValueFlag;
		internal double MergeTreshold;

		/// <summary>
		/// Child allocations count as visible exactly when the Inclusive flag is set.
		/// </summary>
		internal Boolean IsChildAllocsVisible => this.MethodValueFlag.HasFlag( MethodValueFlag.Inclusive );
	}
}
