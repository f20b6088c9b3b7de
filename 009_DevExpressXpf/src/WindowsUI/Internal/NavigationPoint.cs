/*
 * Identifies a navigation destination by target view type and parameter. It can be built from an
 * explicit type, from a navigation target description, where ViewLocator resolves the type by name
 * when none is given, or from a journal entry. Equality compares the Type and then the parameter
 * through IsParameterMatch, which treats null and empty-text parameters as equal. TargetTypeName
 * keeps a readable name even when no type could be found, and name-based matching uses it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.WindowsUI.Navigation;
namespace DevExpress.Xpf.WindowsUI.Internal {
	[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
	public class NavigationPoint {
		public Type TargetType { get; }
		public object Parameter { get; }
		public string TargetTypeName { get; }
		public bool IsStubView { get; internal set; }
		/// <summary>
		/// True only for a journal entry that is not kept alive, holds no content and still has a
		/// Source.
		/// </summary>
		internal bool IsClearContentPhase { get; }
		public NavigationPoint(Type targetType, object parameter) {
			TargetType = targetType;
			Parameter = parameter;
			TargetTypeName = GetTargetTypeName(targetType, null);
		}
		public NavigationPoint(ISupportNavigationTarget info) {
			TargetType = info.NavigationTargetType ?? ViewLocator.Default.ResolveViewType(info.NavigationTargetTypeName);
			// When resolution yields no type, the unresolved name is kept as TargetTypeName.
			TargetTypeName = GetTargetTypeName(TargetType, info.NavigationTargetTypeName);
			Parameter = info.NavigationTargetParameter;
		}
		public NavigationPoint(JournalEntry entry) {
			if(entry == null) {
				TargetType = null;
				Parameter = null;
			} else {
				// Uses the content's runtime type when content exists, otherwise Source if Source
				// is itself a Type, else null.
				TargetType = entry.Content.With(x => x.GetType()) ?? entry.Source as Type;
				Parameter = entry.Parameter;
				IsClearContentPhase = !entry.KeepAlive && entry.Content == null && entry.Source != null;
			}
			TargetTypeName = GetTargetTypeName(TargetType, null);
		}
		/// <summary>
		/// Worked cases: null against "" gives true because both have empty text; "" against 5
		/// gives false; 5 against a separate boxed 5 gives true through object.Equals.
		/// </summary>
		public bool IsParameterMatch(object parameter) {
			if(string.IsNullOrEmpty(parameter.With(x => x.ToString()))) {
				if(string.IsNullOrEmpty(Parameter.With(x => x.ToString())))
					return true;
			}
			if(parameter == null || Parameter == null)
				return false;
			if(string.IsNullOrEmpty(parameter.ToString()) || string.IsNullOrEmpty(Parameter.ToString()))
				return false;
			return object.Equals(Parameter, parameter);
		}
		public bool IsMatch(Type type, object parameter) {
			return type == TargetType && IsParameterMatch(parameter);
		}
		public override bool Equals(object obj) {
			return Equals(obj as NavigationPoint);
		}
		public bool Equals(NavigationPoint point) {
			// The other point's parameter is compared against this one's.
			return point != null && TargetType == point.TargetType && IsParameterMatch(point.Parameter);
		}
		public override int GetHashCode() {
			unchecked {
				// A null TargetType, as for a null journal entry, hashes as zero. Equal points
				// can still hash differently, because Equals treats null and an empty-string
				// parameter as equal.
				int result = TargetType != null ? TargetType.GetHashCode() : 0;
				result = (result * 397) ^ (Parameter != null ? Parameter.GetHashCode() : 0);
				return result;
			}
		}
		public static bool operator ==(NavigationPoint point1, NavigationPoint point2) {
			// ReferenceEquals makes two nulls equal, and the object casts keep the null checks
			// from recursing into this operator.
			if(ReferenceEquals(point1, point2))
				return true;
			if((object)point1 == null || (object)point2 == null)
				return false;
			return point1.Equals(point2);
		}
		public static bool operator !=(NavigationPoint point1, NavigationPoint point2) {
			return !(point1 == point2);
		}
		public override string ToString() {
			return String.Format("Target: {0}. Parameter: {1}", TargetTypeName, Parameter == null ? "null" : Parameter);
		}
		/// <summary>
		/// Precedence: the type's Name, then the fallback, then an empty string, so the result is
		/// never null.
		/// </summary>
		static string GetTargetTypeName(Type type, string fallbackValue) {
			if(type != null)
				return type.Name;
			if(fallbackValue != null)
				return fallbackValue;
			return string.Empty;
		}
	}
}
