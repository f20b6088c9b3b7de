using Xunit;

// WinForms under Mono (its X11 driver) and the program's own worker threads don't mix well with test
// classes run side by side: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
