/*
 * Snapshot copies of navigation target descriptions, including a selectable variant that also
 * records selection flags. Extension methods decide emptiness and match a target against a
 * NavigationPoint by type or by name, and optionally by parameter.
 */
using System;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;

namespace DevExpress.Xpf.WindowsUI.Internal {
    /// <summary>
    /// Copies every value once, so later changes to the source description do not reach this copy.
    /// </summary>
    class NavigationTargetInfo : ISupportNavigationTarget {
        public bool ClearNavigationHistory { get; }
        public bool SaveToNavigationJournal { get; }
        public object NavigationTargetParameter { get; }
        public Type NavigationTargetType { get; }
        public string NavigationTargetTypeName { get; }

        public NavigationTargetInfo(ISupportNavigationTarget info) {
            ClearNavigationHistory = info.ClearNavigationHistory;
            SaveToNavigationJournal = info.SaveToNavigationJournal;
            NavigationTargetParameter = info.NavigationTargetParameter;
            NavigationTargetType = info.NavigationTargetType;
            NavigationTargetTypeName = info.NavigationTargetTypeName;
        }
    }

    class SelectableNavigationContainerInfo : NavigationTargetInfo {
        /// <summary>
        /// Returns null for a null or empty description, one with no type and a blank name, so
        /// callers must check for null.
        /// </summary>
        public static SelectableNavigationContainerInfo Create(ISupportNavigationTarget info) {
            if(info.IsEmpty())
                return null;
            return new SelectableNavigationContainerInfo(info);
        }

        public bool IsSelectionAllowed { get; private set; }
        public bool SyncWithActivePage { get; private set; }
        public bool IsSelected { get; private set; }

        SelectableNavigationContainerInfo(ISupportNavigationTarget info) : base(info) {
            // Selection needs ISelectable. SelectOnClick is consulted only when the item is an
            // ISelectableHamburgerMenuItem; otherwise it defaults to true, so a plain ISelectable
            // is allowed.
            IsSelectionAllowed = (info is ISelectable) && (info as ISelectableHamburgerMenuItem).Return(x => x.SelectOnClick, () => true);
            SyncWithActivePage = (info as IHamburgerMenuNavigationItem).Return(x => x.SyncWithActivePage, () => false);
        }
    }

    public static class ISupportNavigationExtensions {
        public static string GetNavigationTargetName(this ISupportNavigationTarget self) {
            // Prefers the type's Name and falls back to the stored name, which may be null.
            return self.NavigationTargetType != null ? self.NavigationTargetType.With(x => x.Name) : self.NavigationTargetTypeName;
        }

        /// <summary>
        /// A whitespace-only name counts as empty here, while the NavigationPoint overload below
        /// treats only null or empty as empty.
        /// </summary>
        public static bool IsEmpty(this ISupportNavigationTarget self) {
            if(self == null)
                return true;
            return self.NavigationTargetType == null && string.IsNullOrWhiteSpace(self.NavigationTargetTypeName);
        }

        public static bool IsEmpty(this NavigationPoint self) {
            if(self == null)
                return true;
            return self.TargetType == null && string.IsNullOrEmpty(self.TargetTypeName);
        }
        
        /// <summary>
        /// Same reference short-circuits. Otherwise the target becomes a point, possibly resolving
        /// its type through ViewLocator, and is compared including its parameter.
        /// </summary>
        internal static bool EqualsTo(this ISupportNavigationTarget self, ISupportNavigationTarget target) {
            if(self == null || target == null)
                return false;
            if(self == target)
                return true;
            return IsSameNavigationPoint(self, new NavigationPoint(target));
        }
        public static bool IsSameNavigationPoint(this ISupportNavigationTarget self, NavigationPoint navigationPoint) {
            return IsSameNavigationPoint(self, navigationPoint, true);
        }
        public static bool IsSameNavigationPoint(this ISupportNavigationTarget self, NavigationPoint navigationPoint, bool useParamterForSync) {
            if(self == null || navigationPoint.IsEmpty())
                return false;
            // A type match counts only when the point has a non-null type; otherwise the names
            // must agree. For example, a target with no type named "Home" matches a point whose
            // TargetTypeName is "Home". The parameter check is skipped when useParamterForSync is
            // false.
            return ((self.NavigationTargetType == navigationPoint.TargetType && navigationPoint.TargetType != null) || self.GetNavigationTargetName() == navigationPoint.TargetTypeName) 
                && (!useParamterForSync || navigationPoint.IsParameterMatch(self.NavigationTargetParameter));
        }
        public static bool IsSameNavigationPoint(this IHamburgerMenuNavigationItem self, NavigationPoint navigationPoint, bool useParamterForSync) {
            // Also requires the item to opt into syncing with the active page.
            return IsSameNavigationPoint((ISupportNavigationTarget)self, navigationPoint, useParamterForSync) && self.SyncWithActivePage;
        }
    }
}
