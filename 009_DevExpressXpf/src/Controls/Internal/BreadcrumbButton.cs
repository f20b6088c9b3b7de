/*
 * Defines the small WPF controls that make up a breadcrumb. There is a clickable button that
 * carries a content template or template selector, and an arrow variant of it with a geometry and
 * a rotation. There is also a path editor built on an auto-suggest edit, and a button that shows
 * an image source. Each static constructor registers its dependency properties through
 * DependencyPropertyRegistrator and overrides IsTabStop's metadata with false, so none of these
 * controls is a tab stop by default. The path editor keeps its inner editor's left margin equal to
 * EditorLeftIndent, both on change and once the inner editor is assigned, and then announces the
 * assignment with a routed event.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Mvvm.UI.Native;
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.Controls.Internal {
    /// <summary>
    /// These attributes name the parts a template for this button is expected to supply; nothing in
    /// this class reads either part.
    /// </summary>
    [TemplatePart(Name = "PART_Image", Type = typeof(DXImage))]
    [TemplatePart(Name = "PART_Text", Type = typeof(TextBlock))]
    public class BreadcrumbButton : ClickableButton {
        public static readonly DependencyProperty ContentTemplateProperty;
        public static readonly DependencyProperty ContentTemplateSelectorProperty;
        static BreadcrumbButton() {
            // The out parameters fill the readonly property fields inside the static constructor,
            // so they are set before any instance uses them.
            DependencyPropertyRegistrator<BreadcrumbButton>.New()
                .OverrideDefaultStyleKey()
                .Register(d => d.ContentTemplate, out ContentTemplateProperty)
                .Register(d => d.ContentTemplateSelector, out ContentTemplateSelectorProperty)
                .OverrideMetadata(IsTabStopProperty, false);
        }
        public DataTemplate ContentTemplate {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }
        public DataTemplateSelector ContentTemplateSelector {
            get { return (DataTemplateSelector)GetValue(ContentTemplateSelectorProperty); }
            set { SetValue(ContentTemplateSelectorProperty, value); }
        }
    }
    public class BreadcrumbArrowControl : BreadcrumbButton {
        public static readonly DependencyProperty ArrowGeometryProperty;
        public static readonly DependencyProperty GlyphTransformProperty;
        static BreadcrumbArrowControl() {
            // The arrow overrides the default style key again, so it gets a style of its own
            // rather than reusing the one for BreadcrumbButton.
            DependencyPropertyRegistrator<BreadcrumbArrowControl>.New()
                .OverrideDefaultStyleKey()
                .Register(d => d.GlyphTransform, out GlyphTransformProperty)
                .Register(d => d.ArrowGeometry, out ArrowGeometryProperty)
                .OverrideMetadata(IsTabStopProperty, false);
        }
        public Geometry ArrowGeometry {
            get { return (Geometry)GetValue(ArrowGeometryProperty); }
            set { SetValue(ArrowGeometryProperty, value); }
        }
        /// <summary>
        /// The type is RotateTransform rather than Transform, so only a rotation can be assigned to
        /// the glyph.
        /// </summary>
        public RotateTransform GlyphTransform {
            get { return (RotateTransform)GetValue(GlyphTransformProperty); }
            set { SetValue(GlyphTransformProperty, value); }
        }
    }
    public class BreadcrumbPathEdit : DevExpress.Xpf.Editors.AutoSuggestEdit {
        public static readonly RoutedEvent EditCoreAssignedEvent;
        public static readonly DependencyProperty EditorLeftIndentProperty;
        static BreadcrumbPathEdit() {
            // The indent defaults to 0, and its change callback copies the new value into the
            // inner editor's left margin.
            DependencyPropertyRegistrator<BreadcrumbPathEdit>.New()
                .Register(x => x.EditorLeftIndent, out EditorLeftIndentProperty, 0d, d => d.OnEditorLeftIndentChanged())
                .OverrideMetadata(IsTabStopProperty, false);
            // Direct routing raises the event only on this editor; it never bubbles to ancestors.
            EditCoreAssignedEvent = EventManager.RegisterRoutedEvent("EditCoreAssignedEvent", RoutingStrategy.Direct, typeof(EventHandler<RoutedEventArgs>), typeof(BreadcrumbPathEdit));
        }
        public event EventHandler<RoutedEventArgs> EditCoreAssigned { add { AddHandler(EditCoreAssignedEvent, value); } remove { RemoveHandler(EditCoreAssignedEvent, value); } }
        public double EditorLeftIndent {
            get { return (double)GetValue(EditorLeftIndentProperty); }
            set { SetValue(EditorLeftIndentProperty, value); }
        }
        /// <summary>
        /// Returning true lets keyboard focus leave without whatever check the base editor would
        /// make.
        /// </summary>
        protected override bool CheckAllowLostKeyboardFocus() {
            return true;
        }
        /// <summary>
        /// Every point tested reports a hit on this editor, whatever is drawn there, so its whole
        /// area receives mouse input.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters) {
            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }
        protected override void OnEditCoreAssigned() {
            base.OnEditCoreAssigned();
            // Only a value not coming from the default is pushed, so at the default 0 the inner
            // editor keeps the margin its template gave it.
            if(DependencyPropertyHelper.GetValueSource(this, EditorLeftIndentProperty).BaseValueSource != BaseValueSource.Default)
                OnEditorLeftIndentChanged();
            // The event is raised after the indent is applied, so handlers already see the final
            // margin.
            RaiseEvent(new RoutedEventArgs(EditCoreAssignedEvent));
        }
        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e) {
            base.OnMouseLeftButtonDown(e);
            // Marking the press handled keeps ancestor handlers that ignore handled events from
            // acting on it as well.
            e.Handled = true;
        }
        void OnEditorLeftIndentChanged() {
            // Only the left margin changes; the others keep their values. If EditCore is not yet
            // assigned, the indent is applied once it is.
            if(EditCore == null)
                return;
            EditCore.Margin = new Thickness(EditorLeftIndent, EditCore.Margin.Top, EditCore.Margin.Right, EditCore.Margin.Bottom);
        }
    }
    public class BreadcrumbSelectedItemImage : ClickableButton {
        public static readonly DependencyProperty ImageSourceProperty;
        static BreadcrumbSelectedItemImage() {
            DependencyPropertyRegistrator<BreadcrumbSelectedItemImage>.New()
                .OverrideDefaultStyleKey()
                .Register(x => x.ImageSource, out ImageSourceProperty)
                .OverrideMetadata(IsTabStopProperty, false);
        }
        /// <summary>
        /// The image comes from this dependency property, which the control's style is left to
        /// display.
        /// </summary>
        public ImageSource ImageSource {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
}
}
