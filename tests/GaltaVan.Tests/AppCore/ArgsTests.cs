using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler;
using Xunit;

namespace GaltaVan.Tests.AppCore
{
    /// <summary>
    /// The command line of NetMemProfiler[Console]: what Start reads before any window exists.
    /// </summary>
    public class ArgsTests
    {
        [Fact]
        public void HelpIsNoErrorAndUsageNamesTheOptions()
        {
            // Help is a request, not an error.
            var args = new Args(new[] { "/?" });

            Assert.False(args.HasError);
            Assert.True(args.IsSet(ProfilerArgument.Help));
            Assert.Contains("/noui", Args.GetUsageText(false));
        }

        [Fact]
        public void ProgramTakesTheRestAsItsArguments()
        {
            // /cr:- turns real-time collection off; the first argument that is not an option is
            // the program, and everything after it goes to the program unparsed.
            var args = new Args(new[] { "/cr:-", "app.exe", "/x", "a b" });

            Assert.False(args.HasError);
            Assert.Equal("app.exe", args.ProgramPath);
            // "a b" is quoted again because it holds a space; /x is passed on as it is.
            Assert.Equal("/x \"a b\"", args.ProcessArguments);
            Assert.Equal(false, args.GetValue(ProfilerArgument.CollectRealtime));
        }

        [Theory]
        [InlineData("Unknown argument: /bogus", "/bogus")]
        [InlineData("You cannot use both the /disposetracker and /attach arguments simultaneously.", "/a", "12", "/dt")]
        [InlineData("The argument /disposetracker should not be used unless a process to profile has been specified.", "/dt")]
        [InlineData("You can only specify one file to open, project to profile, or process to profile.", "/open", "a.prfsession", "b.exe")]
        public void BadArgumentsGiveTheError(string message, params string[] commandLine)
        {
            var args = new Args(commandLine);

            Assert.True(args.HasError);
            Assert.Equal(message, args.ErrorMessage);
        }

        [Fact]
        public void FlagsTellHowTheProcessWasStarted()
        {
            // The text after the colon is the option's value.
            var server = new Args(new[] { "/outofproc:pipe1" });
            var plain = new Args(new[] { "app.exe" });

            Assert.True(server.HasFlag(ArgFlags.OutOfProcServer));
            Assert.Equal("pipe1", server.GetValue(ProfilerArgument.OutOfProc));
            Assert.True(new Args(new[] { "/ra" }).HasFlag(ArgFlags.ServiceProcess));
            Assert.True(new Args(new[] { "/pgo" }).HasFlag(ArgFlags.ApiSamples));
            Assert.False(plain.HasFlag(ArgFlags.OutOfProcServer) || plain.HasFlag(ArgFlags.ServiceProcess));
        }
    }
}
