using System;

namespace GaltaVan.ApplicationFramework
{
	/// <summary>
	/// Event data of <see cref="StartupArgumentsEventHandler"/>.
	/// </summary>
	public class StartupArgumentsEventArgs : EventArgs
	{
	}
}
