/*
 * Defines the wizard's five routed commands and attaches their handlers to the Wizard class as a
 * whole. The static constructor creates each command and registers a class-level binding, so any
 * Wizard the command routes to answers CanExecute and Executed without per-instance bindings. Each
 * handler casts the sender to Wizard and passes the command parameter to the matching wizard
 * method.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using System.Linq.Expressions;
using DevExpress.Mvvm.UI.Native;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Controls.Native;
using IWizardBackCommand = DevExpress.Mvvm.ISupportWizardBackCommand;
using IWizardCancelCommand = DevExpress.Mvvm.ISupportWizardCancelCommand;
using IWizardFinishCommand = DevExpress.Mvvm.ISupportWizardFinishCommand;
using IWizardNextCommand = DevExpress.Mvvm.ISupportWizardNextCommand;
using DevExpress.Mvvm.UI;
namespace DevExpress.Xpf.Controls {
	public static class WizardCommands {
		readonly static RoutedCommand backCommand;
		readonly static RoutedCommand cancelCommand;
		readonly static RoutedCommand finishCommand;
		readonly static RoutedCommand goToPage;
		readonly static RoutedCommand nextCommand;
		/// <summary>
		/// Each command is created before its binding is registered, because the CommandBinding
		/// needs the command instance. The runtime runs this constructor once, so each binding is
		/// registered a single time for the type.
		/// </summary>
		static WizardCommands() {
			goToPage = new RoutedCommand("GoToPage", typeof(Wizard));
			CommandManager.RegisterClassCommandBinding(typeof(Wizard), new CommandBinding(goToPage, OnGoToPage, CanGoToPage));
			nextCommand = new RoutedCommand("NextCommand", typeof(Wizard));
			CommandManager.RegisterClassCommandBinding(typeof(Wizard), new CommandBinding(nextCommand, OnNextCommand, CanNextCommand));
			backCommand = new RoutedCommand("BackCommand", typeof(Wizard));
			CommandManager.RegisterClassCommandBinding(typeof(Wizard), new CommandBinding(backCommand, OnBackCommand, CanBackCommand));
			cancelCommand = new RoutedCommand("CancelCommand", typeof(Wizard));
			CommandManager.RegisterClassCommandBinding(typeof(Wizard), new CommandBinding(cancelCommand, OnCancelCommand, CanCancelCommand));
			finishCommand = new RoutedCommand("FinishCommand", typeof(Wizard));
			CommandManager.RegisterClassCommandBinding(typeof(Wizard), new CommandBinding(finishCommand, OnFinishCommand, CanFinishCommand));
		}
		public static RoutedCommand BackCommand { get { return backCommand; } }
		public static RoutedCommand CancelCommand { get { return cancelCommand; } }
		public static RoutedCommand FinishCommand { get { return finishCommand; } }
		public static RoutedCommand GoToPage { get { return goToPage; } }
		public static RoutedCommand NextCommand { get { return nextCommand; } }
		/// <summary>
		/// Only four kinds map to a command. GoToPage has no case here, and any unmatched kind
		/// returns null, so callers must handle a null result.
		/// </summary>
		internal static ICommand GetCommand(WizardCommand kind) {
			switch (kind) {
				case WizardCommand.Next:
					return WizardCommands.NextCommand;
				case WizardCommand.Back:
					return WizardCommands.BackCommand;
				case WizardCommand.Finish:
					return WizardCommands.FinishCommand;
				case WizardCommand.Cancel:
					return WizardCommands.CancelCommand;
			}
			return null;
		}
		/// <summary>
		/// If the sender is not a Wizard, the cast yields null and the fallback makes the command
		/// unavailable. Otherwise the wizard decides from the command parameter. The other
		/// CanExecute handlers below follow the same pattern.
		/// </summary>
		static void CanBackCommand(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = (sender as Wizard).Return(x => x.CanGoBack(e.Parameter), () => false);
		}
		static void CanCancelCommand(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = (sender as Wizard).Return(x => x.CanCancel(e.Parameter), () => false);
		}
		static void CanFinishCommand(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = (sender as Wizard).Return(x => x.CanFinish(e.Parameter), () => false);
		}
		static void CanGoToPage(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = (sender as Wizard).Return(x => x.CanGoToPage(e.Parameter), () => false);
		}
		static void CanNextCommand(object sender, CanExecuteRoutedEventArgs e) {
			e.CanExecute = (sender as Wizard).Return(x => x.CanGoNext(e.Parameter), () => false);
		}
		/// <summary>
		/// When the sender is not a Wizard, execution silently does nothing. Otherwise it passes
		/// the parameter to the wizard. The other Executed handlers below work the same way.
		/// </summary>
		static void OnBackCommand(object sender, ExecutedRoutedEventArgs e) {
			(sender as Wizard).Do(x => x.OnBack(e.Parameter));
		}
		static void OnCancelCommand(object sender, ExecutedRoutedEventArgs e) {
			(sender as Wizard).Do(x => x.OnCancel(e.Parameter));
		}
		static void OnFinishCommand(object sender, ExecutedRoutedEventArgs e) {
			(sender as Wizard).Do(x => x.OnFinish(e.Parameter));
		}
		/// <summary>
		/// Unlike the others, this handler calls GoToPage directly rather than an On-prefixed
		/// method. It pairs with CanGoToPage above.
		/// </summary>
		static void OnGoToPage(object sender, ExecutedRoutedEventArgs e) {
			(sender as Wizard).Do(x => x.GoToPage(e.Parameter));
		}
		static void OnNextCommand(object sender, ExecutedRoutedEventArgs e) {
			(sender as Wizard).Do(x => x.OnNext(e.Parameter));
		}
	}
}
