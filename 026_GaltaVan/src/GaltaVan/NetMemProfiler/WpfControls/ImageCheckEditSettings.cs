/*
 * Holds checked and unchecked images and tooltips on an editor-settings object and passes them to
 * an ImageCheckEdit when the settings are applied. The four dependency properties are taken from
 * ImageCheckEdit, not registered anew. Applying the settings runs the base assignment first, then
 * copies the four values.
 */
using System.Windows;
using System.Windows.Media;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;

namespace GaltaVan.NetMemProfiler.WpfControls
{
    public class ImageCheckEditSettings : CheckEditSettings
    {
        public static readonly DependencyProperty CheckedImageProperty;

        public static readonly DependencyProperty UncheckedImageProperty;

        public static readonly DependencyProperty CheckedToolTipProperty;

        public static readonly DependencyProperty UncheckedToolTipProperty;

        /// <summary>
        /// AddOwner reuses the ImageCheckEdit registrations, so each field holds the same
        /// DependencyProperty object as the editor's matching field.
        /// </summary>
        static ImageCheckEditSettings()
        {
            CheckedImageProperty = ImageCheckEdit.CheckedImageProperty.AddOwner(typeof(ImageCheckEditSettings));
            UncheckedImageProperty = ImageCheckEdit.UncheckedImageProperty.AddOwner(typeof(ImageCheckEditSettings));

            CheckedToolTipProperty = ImageCheckEdit.CheckedToolTipProperty.AddOwner(typeof(ImageCheckEditSettings));
            UncheckedToolTipProperty = ImageCheckEdit.UncheckedToolTipProperty.AddOwner(typeof(ImageCheckEditSettings));
        }

        public ImageCheckEditSettings()
        {
        }

        public ImageSource CheckedImage
        {
            get { return (ImageSource)GetValue(CheckedImageProperty); }
            set { SetValue(CheckedImageProperty, value); }
        }

        public ImageSource UncheckedImage
        {
            get { return (ImageSource)GetValue(UncheckedImageProperty); }
            set { SetValue(UncheckedImageProperty, value); }
        }


        /// <summary>
        /// Typed as object, so a tooltip can be text or any other content.
        /// </summary>
        public object CheckedToolTip
        {
            get { return GetValue(CheckedToolTipProperty); }
            set { SetValue(CheckedToolTipProperty, value); }
        }

        public object UncheckedToolTip
        {
            get { return GetValue(UncheckedToolTipProperty); }
            set { SetValue(UncheckedToolTipProperty, value); }
        }

        protected override void AssignToEditCore(IBaseEdit edit)
        {
            base.AssignToEditCore(edit);

            ImageCheckEdit ce = edit as ImageCheckEdit;
            // Other editor types keep only what the base assignment set.
            if (ce == null)
                return;

            // Each copy is a lambda handed to SetValueFromSettings together with its property,
            // rather than a direct assignment.
            SetValueFromSettings(CheckedImageProperty, () => ce.CheckedImage = CheckedImage);
            SetValueFromSettings(UncheckedImageProperty, () => ce.UncheckedImage = UncheckedImage);
            SetValueFromSettings(CheckedToolTipProperty, () => ce.CheckedToolTip = CheckedToolTip);
            SetValueFromSettings(UncheckedToolTipProperty, () => ce.UncheckedToolTip = UncheckedToolTip);
        }
    }
}
