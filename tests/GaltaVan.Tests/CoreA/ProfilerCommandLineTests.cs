using System.IO;
using A;
using GaltaVan.Profiler;
using Xunit;

namespace GaltaVan.Tests.CoreA
{
    /// <summary>
    /// The newer command-line parser, as ProfilerFolders and ProfilerSettings read it at start.
    /// </summary>
    public class ProfilerCommandLineTests
    {
        [Fact]
        public void FoldersTakeTheBasePathFromAResponseFile()
        {
            string file = Path.GetTempFileName();
            try
            {
                // In a response file an option and its value may be separated by spaces, a quoted
                // value keeps its space, and '#' starts a comment.
                File.WriteAllText(file, "/basepath \"/tmp/My Profiler\"   # folders\n/debugmode\n");
                ProfilerFolders.Init(new[] { "@" + file }, typeof(ProfilerFolders).Assembly);

                Assert.Equal("/tmp/My Profiler", ProfilerFolders.GetProfilerBasePath());
            }
            finally
            {
                // Restore the static folders before deleting the file, so later tests see the
                // defaults.
                ProfilerFolders.Init(null, typeof(ProfilerFolders).Assembly);
                File.Delete(file);
            }
        }

        [Fact]
        public void MissingResponseFileIsAnError()
        {
            // An unreadable response file is an error, and the arguments after it are not applied.
            var commandLine = new ProfilerCommandLine(new[] { "@/no/such/file.rsp", "/noui" });

            Assert.True(commandLine.HasError);
            Assert.StartsWith("Failed to read response file", commandLine.ErrorMessage);
            Assert.False(commandLine.IsSet(ProfilerArgument.NoUI));
        }

        /// <summary>
        /// A numeric attach value is parsed to an int (1234); anything else stays a string.
        /// </summary>
        [Theory]
        [InlineData(1234, "/a", "1234")]
        [InlineData("myapp", "/a", "myapp")]
        public void AttachTakesAnIdOrAName(object expected, params string[] args)
        {
            var commandLine = new ProfilerCommandLine(args);

            Assert.Equal(expected, commandLine.GetValue(ProfilerArgument.Attach));
        }

        [Fact]
        public void TwoTargetsOfTheExclusiveGroupConflict()
        {
            // /svc and /a both name a target of the same exclusive group, so giving both is an
            // error.
            var commandLine = new ProfilerCommandLine(new[] { "/svc", "MyService", "/a", "12" });

            Assert.True(commandLine.HasError);
            Assert.Contains("simultaneously", commandLine.ErrorMessage);
        }

        [Fact]
        public void OptionSwitchedOffDoesNotConflict()
        {
            // ":-" switches an option off, giving false. An option switched off does not count
            // toward the exclusive group.
            var commandLine = new ProfilerCommandLine(new[] { "/dt:-", "/a", "12" });

            Assert.False(commandLine.HasError, commandLine.ErrorMessage);
            Assert.Equal(false, commandLine.GetValue(ProfilerArgument.DisposeTracker));
        }

        [Fact]
        public void RepeatedOptionKeepsTheFirstValue()
        {
            // Repeating an option is an error, yet the first value is kept, parsed to the int 10.
            var commandLine = new ProfilerCommandLine(new[] { "/mg", "10", "/mg", "20" });

            Assert.True(commandLine.HasError);
            Assert.Equal(10, commandLine.GetValue(ProfilerArgument.MaxCollectedMemory));
        }
    }
}
