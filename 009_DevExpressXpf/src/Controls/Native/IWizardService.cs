/*
 * Wizard contracts: an internal service that shows a wizard dialog and moves through it, plus
 * enums naming buttons, commands and dialog results.
 */
namespace DevExpress.Xpf.Controls.Native {
	internal interface IWizardService2 {
		WizardResult ShowDialog(string title, string documentType, object viewModel, object parameter, object parentViewModel);
		void Back();
		void Next();
		void Finish();
		void Cancel();
		void NavigateTo(object id);
	}
	public enum WizardButtonKind {Back, Next, NavigateTo, Cancel, Finish}
	public enum WizardCommand {Back, Next, Cancel, Finish}
	internal enum WizardResult { Cancel, Finish }
}
