using System.Collections.Generic;
using GaltaVan.Mvvm;
using Xunit;

namespace GaltaVan.Tests.RealTime
{
    // Direct commands (start profiling, collect snapshot) run the handlers bound to them in
    // DirectCommandManager, without routing.
    public class DirectCommandTests
    {
        [Fact]
        public void Command_RunsItsBindings_UntilOneIsHandled()
        {
            var command = new DirectCommand("Test");
            var other = new DirectCommand("Other");
            var calls = new List<string>();
            var bindings = new[]
            {
                new DirectCommandBinding(other, (s, e) => calls.Add("other")),
                new DirectCommandBinding(command, (s, e) => calls.Add("disabled"), (s, e) => e.CanExecute = false),
                new DirectCommandBinding(command, (s, e) => { calls.Add("first:" + e.Parameter); e.Handled = true; }),
                new DirectCommandBinding(command, (s, e) => calls.Add("second")),
            };
            // The bindings go into the static DirectCommandManager.CommandBindings, so the finally
            // block removes them again to keep them out of other tests.
            foreach (var b in bindings)
                DirectCommandManager.CommandBindings.Add(b);
            try
            {
                Assert.True(command.CanExecute(null));
                command.Execute(1);

                // The binding of the other command and the one whose CanExecute is false don't
                // run, and the handled binding ends the run before "second".
                Assert.Equal(new[] { "first:1" }, calls);
            }
            finally
            {
                foreach (var b in bindings)
                    DirectCommandManager.CommandBindings.Remove(b);
            }
        }

        [Fact]
        public void Command_WithoutBindings_CannotExecute()
        {
            // With no binding for the command, CanExecute is false.
            Assert.False(new DirectCommand("Unbound").CanExecute(null));
        }
    }
}
