/*
 * Declares an enter/leave section that can also be released through Dispose.
 */
using System;

namespace GaltaVan.Util
{
	public interface ICriticalSection : IDisposable
	{
		void Enter();
		void Leave();
	}
}
