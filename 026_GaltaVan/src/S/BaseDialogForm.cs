namespace S {
	/// <summary>
	/// Base form of the profiler's small dialogs.
	/// </summary>
	internal class BaseDialogForm : System.Windows.Forms.Form
	{
	}
}
