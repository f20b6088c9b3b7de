namespace S {
	/// <summary>
	/// Base form of the profiler's small dialogs.
	/// </summary>
	internal class xA : System.Windows.Forms.Form
	{
	}
}
