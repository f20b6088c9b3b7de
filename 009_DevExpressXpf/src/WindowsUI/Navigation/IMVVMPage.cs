/*
 * Page contract returning its view model type from a method.
 */
using System;
namespace DevExpress.Xpf.WindowsUI.Navigation {
	public interface IMVVMPage {
		Type ViewModelType();
	}
}
