// Stand-in for DevExpress.LookAndFeel: the look-and-feel settings of a control; it keeps what is set and
// paints nothing (the WinForms controls draw themselves).
using System;

namespace DevExpress.LookAndFeel
{
	public enum LookAndFeelStyle { Flat, UltraFlat, Style3D, Office2003, Skin }

	public class UserLookAndFeel
	{
		static readonly UserLookAndFeel defaultLookAndFeel = new UserLookAndFeel(null);
		public UserLookAndFeel(object owner) { Owner = owner; UseDefaultLookAndFeel = true; }
		public static UserLookAndFeel Default { get { return defaultLookAndFeel; } }
		public object Owner { get; private set; }
		public LookAndFeelStyle Style { get; set; }
		public bool UseWindowsXPTheme { get; set; }
		public bool UseDefaultLookAndFeel { get; set; }
		public string SkinName { get; set; }
		public event EventHandler StyleChanged;
		public void Assign(UserLookAndFeel source)
		{
			Style = source.Style; UseWindowsXPTheme = source.UseWindowsXPTheme; UseDefaultLookAndFeel = source.UseDefaultLookAndFeel; SkinName = source.SkinName;
			OnStyleChanged();
		}
		public bool GetTouchUI() { return false; }
		public float GetTouchScaleFactor() { return 1f; }
		protected void OnStyleChanged() { if (StyleChanged != null) StyleChanged(this, EventArgs.Empty); }
	}
}
