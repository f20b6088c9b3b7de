namespace GaltaVan.NetMemProfiler
{
	/// <summary>
	/// Signature of the handlers of events that carry OutOfProcWindowEventArgs.
	/// </summary>
	internal delegate void OutOfProcWindowEventHandler(object sender, OutOfProcWindowEventArgs e);
}
