/*
 * Checks that ProfilerViewControl.InitActivator with null leaves an earlier activator in place.
 * The stub Activator is never active, does nothing on Activate and drops event handlers, so only
 * its identity counts.
 */
using System;
using GaltaVan.NetMemProfiler.Controls;
using GaltaVan.NetMemProfiler.Presenters;
using Xunit;

namespace GaltaVan.Tests.WinForms
{
	public class ProfilerViewControlTests
	{
		sealed class Activator : IViewActivator
		{
			public bool IsActive { get { return false; } }
			public void Activate() { }
			public event EventHandler Activated { add { } remove { } }
		}

		[Fact]
		public void InitActivatorWithNullKeepsTheActivatorSetBefore()
		{
			using (var view = new ProfilerViewControl())
			{
				var activator = new Activator();
				view.InitActivator(activator);
				view.InitActivator(null);

				Assert.Same(activator, view.Activator);
			}
		}
	}
}
