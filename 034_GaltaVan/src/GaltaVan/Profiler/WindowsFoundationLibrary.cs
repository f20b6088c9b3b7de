/*
 * Windows foundation libraries: WCF 0, WPF 1, WF 2, CardSpace 3.
 */
namespace GaltaVan.Profiler
{
	public enum WindowsFoundationLibrary
	{
		WCF, 
		WPF, 
		WF, 
		CardSpace
	}
}
