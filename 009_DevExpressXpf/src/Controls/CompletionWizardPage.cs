/*
 * Turns the generic page into a closing step: Next is hidden by default and Finish is shown and
 * enabled by default, under its own default style key.
 */
namespace DevExpress.Xpf.Controls {
    using DevExpress.Mvvm.UI.Native;
    using System.Windows;

    public class CompletionWizardPage : WizardPage {
        static CompletionWizardPage() {
            DependencyPropertyRegistrator<CompletionWizardPage>.New()
                .OverrideDefaultStyleKey()
                .OverrideMetadata(ShowNextProperty, false)
                .OverrideMetadata(ShowFinishProperty, true)
                .OverrideMetadata(AllowFinishProperty, true);
        }
    }
}
