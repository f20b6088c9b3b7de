/*
 * Adds an attached string property that, when it changes on a BaseEditSettings object, copies the
 * new value into that object's DisplayFormat; on any other object the value is only stored.
 */
using System.Windows;
using DevExpress.Xpf.Editors.Settings;

namespace GaltaVan.Mvvm
{
	public static class EditHelper
	{
		public static readonly DependencyProperty OneWayDisplayFormatProperty =
   DependencyProperty.RegisterAttached("OneWayDisplayFormat", typeof(string), typeof(EditHelper), new PropertyMetadata(null,
     (s, e) =>
     {
         // The cast gives null for any other target, and the change is then ignored.
         var edit = s as BaseEditSettings;
         if (edit != null)
                {
		edit.DisplayFormat = (string)e.NewValue;
         }
     }
   ));

		public static string GetOneWayDisplayFormat(DependencyObject obj)
		{
			return (string)obj.GetValue(OneWayDisplayFormatProperty);
		}

		public static void SetOneWayDisplayFormat(DependencyObject obj, string value)
		{
			obj.SetValue(OneWayDisplayFormatProperty, value);
		}
	}
}
