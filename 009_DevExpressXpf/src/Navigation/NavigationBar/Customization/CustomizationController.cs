/*
 * Plain data classes that describe customization actions. A parameterless base type has three
 * subclasses: one carries a move between two indexes, one is a reset with no data, and one pairs a
 * dependency property with a value. None of them holds logic, and each property just stores what
 * it is given.
 */
using System.Windows;
using DevExpress.Xpf.Core.Native;

namespace DevExpress.Xpf.Navigation.NavigationBar.Customization {
    public class CustomizationAction {
        public CustomizationAction() { }
    }
    public class MoveCustomizationAction : CustomizationAction {
        public int FromIndex { get; set; }
        public int ToIndex { get; set; }
        public MoveCustomizationAction() { }
    }
    public class ResetCustomizationAction : CustomizationAction {
        public ResetCustomizationAction() { }
    }
    public class PropertyCustomizationAction : CustomizationAction {
        [IgnoreDependencyPropertiesConsistencyChecker]
        private DependencyProperty property;
        public DependencyProperty Property {
            get { return property; }
            set {
                property = value;
            }
        }
        public object Value { get; set; }
        public PropertyCustomizationAction() { }
    }
}
