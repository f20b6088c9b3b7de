using System;
using System.Threading;
using GaltaVan.Diagnostics;

namespace GaltaVan.Util
{
	/// <summary>
	/// Thread with exception handling: an exception leaving the thread's method goes to
	/// ExceptionManager instead of ending the process.
	/// </summary>
	public sealed class ThreadEx
	{
		private readonly Thread thread;
		private readonly ThreadStart start;

		public ThreadEx(ThreadStart start)
		{
			this.start = start;
			this.thread = new Thread(Run);
		}

		public string Name
		{
			get { return thread.Name; }
			set { thread.Name = value; }
		}

		public void Start()
		{
			thread.Start();
		}

		private void Run()
		{
			try
			{
				start();
			}
			catch (Exception ex)
			{
				ExceptionManager.UnexpectedException(ex);
			}
		}
	}
}
