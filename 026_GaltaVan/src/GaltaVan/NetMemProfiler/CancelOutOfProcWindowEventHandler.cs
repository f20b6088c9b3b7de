namespace GaltaVan.NetMemProfiler
{
	/// <summary>
	/// Signature of the handlers of events that carry CancelOutOfProcWindowEventArgs.
	/// </summary>
	internal delegate void CancelOutOfProcWindowEventHandler(object sender, CancelOutOfProcWindowEventArgs e);
}
