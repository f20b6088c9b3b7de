/*
 * Theme resource keys for the wizard footer template and border brush.
 */
namespace DevExpress.Xpf.Controls.ThemeKeys {
	public enum WizardThemeKeys {
		FooterTemplate,
		BorderBrush,
	}
}
