/*
 * Turns the generic page into an opening step by giving it its own default style key and hiding
 * Back by default.
 */
namespace DevExpress.Xpf.Controls {
    using DevExpress.Mvvm.UI.Native;
    using System.Windows;

    public class WelcomeWizardPage : WizardPage {
        static WelcomeWizardPage() {
            DependencyPropertyRegistrator<WelcomeWizardPage>.New()
                .OverrideDefaultStyleKey()
                .OverrideMetadata(ShowBackProperty, false);
        }
    }
}
